namespace PrirerenStd.SystemExt
{
    public static class StringExt
    {
        /// <summary>
        /// Replaces only the first occurrence (ordinal); the text is returned as is when it holds none.
        /// </summary>
        public static string ReplaceFirst(this string text, string oldValue, string newValue)
        {
            int index = text.IndexOf(oldValue, StringComparison.Ordinal);
            return index < 0 ? text : string.Concat(text.AsSpan(0, index), newValue, text.AsSpan(index + oldValue.Length));
        }
    }
}
