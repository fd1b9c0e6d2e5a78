namespace PrirerenStd.SystemExt
{
    using System.Collections.Generic;
    using System.Linq;

    public static class EnumerableExt
    {
        /// <summary>
        /// Splits the sequence into groups of size items in order, the last one holding the rest: 250 items by 100 give
        /// 100, 100 and 50.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int size)
        {
            return source.Chunk(size);
        }
    }
}
