namespace PrirerenStd.Reflection
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public static class ReflectionExt
    {
        /// <summary>
        /// Every class of the loaded assemblies that derives from the type, at any depth; open generic types included.
        /// </summary>
        public static IEnumerable<Type> GetDerivedTypes(this Type type)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(assembly =>
                {
                    try { return assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException ex) { return ex.Types.OfType<Type>().ToArray(); }
                })
                .Where(derived => derived != type && derived.IsClass && type.IsAssignableFrom(derived));
        }

        /// <summary>
        /// True when the type can hold null: a reference type or a Nullable value type.
        /// </summary>
        public static bool IsNullable(this Type type)
        {
            return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
        }
    }
}
