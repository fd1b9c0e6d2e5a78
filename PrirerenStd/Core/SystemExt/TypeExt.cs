namespace PrirerenStd.SystemExt
{
    using System;
    using System.Linq;
    using System.Reflection;

    public static class TypeExt
    {
        /// <summary>
        /// The type's short name with its generic arguments, e.g. "Dictionary&lt;Int32,String&gt;"; it is stored as the
        /// database type discriminator, so it must stay stable.
        /// </summary>
        public static string ReadableName(this Type type)
        {
            if (!type.IsGenericType)
                return type.Name;
            return type.Name[..type.Name.IndexOf('`')] + "<" + string.Join(",", type.GetGenericArguments().Select(ReadableName)) + ">";
        }

        public static bool HasCustomAttribute(this MemberInfo member, Type attributeType, bool inherit)
        {
            return Attribute.IsDefined(member, attributeType, inherit);
        }

        /// <summary>
        /// True for the integral and floating-point types and decimal (not for enums).
        /// </summary>
        public static bool IsNumeric(this Type type)
        {
            return !type.IsEnum && Type.GetTypeCode(type) is TypeCode.Byte or TypeCode.SByte or TypeCode.UInt16 or TypeCode.UInt32
                or TypeCode.UInt64 or TypeCode.Int16 or TypeCode.Int32 or TypeCode.Int64 or TypeCode.Decimal or TypeCode.Double or TypeCode.Single;
        }

        /// <summary>
        /// Closes the generic method over the argument and invokes it.
        /// </summary>
        public static TResult InvokeGeneric<TResult>(MethodInfo method, object? target, Type genericArgument, object?[] args)
        {
            return (TResult)method.MakeGenericMethod(genericArgument).Invoke(target, args)!;
        }
    }
}
