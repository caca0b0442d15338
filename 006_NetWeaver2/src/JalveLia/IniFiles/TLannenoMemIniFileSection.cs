/*
 * Holds one ini section's key/value text in memory, matching keys without regard to case; a write
 * replaces any earlier value for the key, and a read returns the caller's default when the key is
 * absent.
 */
using System.Collections.Generic;

namespace JalveLia.IniFiles
{
    /// <summary>
    /// One section of an ini file held in memory as key/value text.
    /// </summary>
    public class TLannenoMemIniFileSection
    {
        private readonly Dictionary<string, string> fValues = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);

        public string ReadString(string key, string defaultValue)
        {
            return fValues.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public void WriteString(string key, string value)
        {
            // A null value is stored as empty text, so a later ReadString returns "" and not the
            // default.
            fValues[key] = value ?? "";
        }

        public void WriteBool(string key, bool value)
        {
            // True is stored as "1" and false as "0".
            WriteString(key, value ? "1" : "0");
        }
    }
}
