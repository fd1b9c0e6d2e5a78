namespace PrirerenStd.SystemExt
{
    using System;
    using System.Globalization;

    public static class ObjectExt
    {
        /// <summary>
        /// Writes a number with the given culture; a string holding a number (read with the invariant culture) is
        /// written again with the given culture, any other string is returned as is.
        /// </summary>
        public static string? NumericToString(this object? value, IFormatProvider culture)
        {
            if (value is string text)
                return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal number) ? number.ToString(culture) : text;
            return value is IFormattable formattable ? formattable.ToString(null, culture) : value?.ToString();
        }
    }
}
