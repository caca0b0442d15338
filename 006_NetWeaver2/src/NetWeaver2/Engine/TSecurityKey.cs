/*
 * Turns a key string into a 32-character code and compares it with a lock string. For each
 * position n from 0 to 31 it adds the key character at n mod the key length to the alphabet
 * character at (key length + n) mod 29. It takes that sum mod 65535 and appends it as a character.
 * A null or empty key gives an empty string.
 */
using JalveLia.DotNetHelpers;

namespace NetWeaver2.Engine
{
    class TSecurityKey
    {
        const string gKs = "SECURITY_KEY_ALPHABET_PLACEHOLDER";
        const int gKeyBase2 = 29;
        public static string DecodeSecurityKey(string aKey)
        {
            int il;
            string result = "";
            string teststr = aKey;
            if (teststr == null)
                il = 0;
            else
                il = teststr.Length;
            int len = il;
            if (len > 0)
            {
                // E.g. a two-character key uses key indices 0, 1, 0, 1, and so on, with alphabet
                // indices 2, 3, 4 and onward that wrap after 28.
                for (int n = 0; n < 32; n++)
                    result = result + System.Convert.ToString(System.Convert.ToChar((System.Convert.ToInt32(aKey[n % len])
                            + System.Convert.ToInt32(gKs[(len + n) % gKeyBase2])) % int.Parse("FFFF", System.Globalization.NumberStyles.HexNumber)));
            }
            return result;
        }
        public static bool TrySecurityKey(string theLock, string aKey)
        {
            return SysUtils.SameStr(theLock, DecodeSecurityKey(aKey));
        }
    }

}
