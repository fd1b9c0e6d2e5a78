namespace PrirerenStd.SystemExt
{
    using System;

    public static class DateTimeExt
    {
        /// <summary>
        /// Unspecified values are taken as already UTC; local ones are converted.
        /// </summary>
        public static DateTime SetUtc(this DateTime dateTime)
        {
            return dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
        }
    }
}
