namespace PrirerenStd.Mapping
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;

    using PrirerenStd.Reflection;
    using PrirerenStd.SystemExt;
    using PrirerenStd.SystemExt.Utils;

    /// <summary>
    /// Says how extended enums are stored: as their number alone, or with their type name so that a value
    /// read back through a base type comes back as its own subtype.
    /// </summary>
    public class ExtendedEnumMapper
    {
        public static ExtendedEnumMapper Instance { get; } = new ExtendedEnumMapper();

        private readonly ConcurrentDictionary<Type, bool> _mapped = new ConcurrentDictionary<Type, bool>();

        private readonly ConcurrentDictionary<string, Type> _types = new ConcurrentDictionary<string, Type>();

        /// <summary>
        /// Maps T and its subtypes; with storeTypeName false they are stored as their number alone.
        /// </summary>
        public void MapExtendedEnum<T>(bool storeTypeName = true) where T : ExtendedEnum
        {
            this._mapped[typeof(T)] = storeTypeName;
            if (!storeTypeName)
                return;
            foreach (Type type in typeof(T).GetDerivedTypes().Where(type => !type.ContainsGenericParameters).Append(typeof(T)))
                this._types[type.ReadableName()] = type;
        }

        /// <summary>
        /// The name stored with values of the type, or null when they are stored as a plain number
        /// (types not mapped, or mapped without their type name).
        /// </summary>
        public string? GetSerializationTypeName(Type type)
        {
            for (Type? mapped = type; mapped != null; mapped = mapped.BaseType)
            {
                if (this._mapped.TryGetValue(mapped, out bool storeTypeName))
                {
                    if (!storeTypeName)
                        return null;
                    string name = type.ReadableName();
                    this._types[name] = type;
                    return name;
                }
            }

            return null;
        }

        public Type GetTypeFromName(string name)
        {
            return this._types.TryGetValue(name, out Type? type) ? type : throw new ArgumentException($"Extended enum type '{name}' is not mapped");
        }
    }

    public static class ExtendedEnumConverter
    {
        /// <summary>
        /// The instance of the extended enum type that has this number.
        /// </summary>
        public static object GetValue(Type extendedEnumType, int value)
        {
            return ExtendedEnum.GetValues(extendedEnumType).FirstOrDefault(v => v.EnumValue == value)
                ?? throw new ArgumentException($"{extendedEnumType.ReadableName()} has no value {value}");
        }
    }
}
