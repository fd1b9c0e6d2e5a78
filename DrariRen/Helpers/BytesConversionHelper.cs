/*
 * Converts decimal megabytes to bytes, rounding to a whole number.
 */
using System;

namespace DrariRen.Helpers
{
    public static class BytesConversionHelper
    {
        /// <summary>
        /// One megabyte is 1,000,000 bytes here, so 1.5 becomes 1,500,000.
        /// </summary>
        public static long FromMegaBytesToBytes(double megaBytesValue) => Convert.ToInt64(megaBytesValue * 1000000);
    }
}
