namespace PrirerenStd.SystemExt.Utils
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Gives a static property of an extended enum its value: the instance with this number.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EnumValueAttribute : Attribute
    {
        public EnumValueAttribute(int value)
        {
            this.Value = value;
        }

        public int Value { get; }
    }

    /// <summary>
    /// An enum whose values are instances of a class: each subtype declares static properties marked with
    /// <see cref="EnumValueAttribute"/>, and <see cref="Init{T}"/> creates the instances once.
    /// </summary>
    public abstract class ExtendedEnum
    {
        private static readonly ConcurrentDictionary<Type, List<ExtendedEnum>> _values = new ConcurrentDictionary<Type, List<ExtendedEnum>>();

        protected ExtendedEnum(string name, int value)
        {
            this.Name = name;
            this.EnumValue = value;
        }

        public string Name { get; }

        public int EnumValue { get; }

        /// <summary>
        /// The instances of every extended enum initialized so far.
        /// </summary>
        public static IEnumerable<ExtendedEnum> Values => _values.Values.SelectMany(values => values).ToList();

        /// <summary>
        /// Creates one instance of T per static property marked with EnumValue, through T's (name, value)
        /// constructor, assigns it to the property, and fills T's own static Values with them.
        /// </summary>
        public static void Init<T>() where T : ExtendedEnum
        {
            var values = new List<T>();
            foreach (PropertyInfo property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
            {
                var attribute = property.GetCustomAttribute<EnumValueAttribute>();
                if (attribute == null)
                    continue;
                var value = (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { property.Name, attribute.Value }, null)!;
                property.SetValue(null, value);
                values.Add(value);
            }

            typeof(T).GetProperty(nameof(Values), BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)?.SetValue(null, values);
            _values[typeof(T)] = values.Cast<ExtendedEnum>().ToList();
        }

        /// <summary>
        /// The instances of one type, after running its static constructor (which calls Init).
        /// </summary>
        internal static IEnumerable<ExtendedEnum> GetValues(Type type)
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            return _values.TryGetValue(type, out var values) ? values : Enumerable.Empty<ExtendedEnum>();
        }

        public override string ToString() => this.Name;
    }
}
