namespace PrirerenStd.SystemExt
{
    using System;
    using System.Collections.Generic;

    public static class DictionaryExt
    {
        /// <summary>
        /// Returns the stored value, adding the factory's value first when the key is missing.
        /// </summary>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> factory)
        {
            if (!dictionary.TryGetValue(key, out TValue? value))
                dictionary[key] = value = factory();
            return value;
        }
    }
}
