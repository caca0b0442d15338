using System.Globalization;

namespace JalveLia.Math
{
    /// <summary>
    /// Number parsing that ignores the current culture, so numbers stored as text read back the
    /// same on every machine.
    /// </summary>
    public static class TLannenoMathUtils
    {
        /// <summary>
        /// Leaves x unchanged and returns false when s is not a number.
        /// </summary>
        public static bool LannenoVal(string s, ref double x)
        {
            if (!double.TryParse(s?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
                return false;
            x = v;
            return true;
        }

        public static bool LannenoVal(string s, ref int n)
        {
            if (!int.TryParse(s?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v))
                return false;
            n = v;
            return true;
        }

        public static bool IsValidDouble(string s)
        {
            double x = 0;
            return LannenoVal(s, ref x);
        }

        public static double StrToFloat(string s)
        {
            return double.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
