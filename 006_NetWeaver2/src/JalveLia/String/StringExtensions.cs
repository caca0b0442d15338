namespace JalveLia.String
{
    public static class StringExtensions
    {
        /// <summary>
        /// Splits "key=value" at the first '='; false when there is no '='.
        /// </summary>
        public static bool SplitKeyValuePair(this string s, out string key, out string value, bool trim)
        {
            int i = s.IndexOf('=');
            key = i < 0 ? s : s.Substring(0, i);
            value = i < 0 ? "" : s.Substring(i + 1);
            if (trim)
            {
                key = key.Trim();
                value = value.Trim();
            }
            return i >= 0;
        }
    }
}
