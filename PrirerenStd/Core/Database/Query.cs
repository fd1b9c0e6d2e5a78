namespace PrirerenStdDatabase.Query.Queryable
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    /// <summary>
    /// Filters on a queryable built from property names and types known only at run time.
    /// </summary>
    public static class IdbQueryableExt
    {
        /// <summary>
        /// The items whose property equals the value (converted to the property's type).
        /// </summary>
        public static IQueryable<T> WherePropertyEquals<T>(this IQueryable<T> query, string propertyName, object? value)
        {
            var item = Expression.Parameter(typeof(T), "v");
            var property = Expression.Property(item, propertyName);
            var equals = Expression.Equal(property, Expression.Constant(ToType(value, property.Type), property.Type));
            return query.Where(Expression.Lambda<Func<T, bool>>(equals, item));
        }

        /// <summary>
        /// The items whose property equals one of the values (each converted to the property's type: an id object
        /// becomes its text for a string property).
        /// </summary>
        public static IQueryable<T> WherePropertyIn<T>(this IQueryable<T> query, string propertyName, IEnumerable<object> values)
        {
            var item = Expression.Parameter(typeof(T), "v");
            var property = Expression.Property(item, propertyName);
            var typedValues = Array.CreateInstance(property.Type, values.Count());
            int index = 0;
            foreach (object value in values)
                typedValues.SetValue(ToType(value, property.Type), index++);
            var contains = Expression.Call(typeof(Enumerable), nameof(Enumerable.Contains), new[] { property.Type }, Expression.Constant(typedValues), property);
            return query.Where(Expression.Lambda<Func<T, bool>>(contains, item));
        }

        /// <summary>
        /// The items that are of one of the types.
        /// </summary>
        public static IQueryable<T> WhereTypeIn<T>(this IQueryable<T> query, IEnumerable<Type> types)
        {
            var item = Expression.Parameter(typeof(T), "v");
            var isOneOf = types.Select(type => (Expression)Expression.TypeIs(item, type)).Aggregate(Expression.OrElse);
            return query.Where(Expression.Lambda<Func<T, bool>>(isOneOf, item));
        }

        private static object? ToType(object? value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            return target == typeof(string) ? value.ToString() : target.IsEnum ? Enum.ToObject(target, value) : Convert.ChangeType(value, target);
        }
    }
}
