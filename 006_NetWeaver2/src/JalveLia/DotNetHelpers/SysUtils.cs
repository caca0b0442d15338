using JalveLia.Math;

namespace JalveLia.DotNetHelpers
{
    public static class SysUtils
    {
        public static string ChangeFileExt(string fn, string newExt)
        {
            return Path.ChangeExtension(fn, newExt);
        }
        public static bool CharInSet(char c, List<char> charSet)
        {
            bool result = false;
            foreach (char ch in charSet)
                if (ch == c)
                {
                    result = true;
                    break;
                }
            return result;
        }
        public static int Compare(string s1, string s2, bool ignoreCase)
        {
            return System.String.Compare(s1, s2, ignoreCase);
        }
        public static int CompareStr(string s1, string s2)
        {
            return Compare(s1, s2, false);
        }
        public static int CompareText(string s1, string s2)
        {
            return Compare(s1, s2, true);
        }
        /// <summary>
        /// Converts a datetime value, defined as a number of Ole Automation dates after Jan.0, 1900,
        /// to a datetime string
        /// </summary>
        public static string DateTimeToStr(double oa)
        {
            return DateTime.FromOADate(oa).ToString();
        }
        public static void DateTimeToString(ref string s, string aFormat, double oa)
        {
            var aDateTime = DateTime.FromOADate(oa);
            s = aDateTime.ToString(aFormat);
        }
        /// <summary>
        /// Converts a date value, defined as a number of Ole Automation dates after Jan.0, 1900,
        /// to a short date string
        /// </summary>
        public static string DateToStr(double oa)
        {
            return DateTime.FromOADate(oa).ToString("d");
        }
        public static bool DirectoryExists(string dir)
        {
            return Directory.Exists(dir);
        }
        /// <summary>
        /// Replaces the relative path or filename in PathAndFilename with a fullt UNC path
        /// </summary>
        public static string ExpandUNCFileName(string fn)
        {
            return Path.GetFullPath(fn);
        }
        public static string ExtractFileExt(string fn)
        {
            return Path.GetExtension(fn);
        }
        public static string ExtractFileName(string fn)
        {
            return Path.GetFileName(fn);
        }
        /// <summary>
        /// Returns the drive and directory part of a filename
        /// </summary>
        public static string ExtractFilePath(string fn)
        {
            string result = Path.GetDirectoryName(fn);
            // Path.GetDirectoryName returns empty for a bare drive such as "C:file", so the drive
            // prefix up to the volume separator is kept instead.
            if ((result?.Length ?? 0) == 0 && (fn?.Length ?? 0) > 0)
            {
                var dc = fn.IndexOf(Path.VolumeSeparatorChar);
                if (dc > 0)
                    result = fn.Substring(0, (dc + 1));
            }
            // The separator is always appended, so a plain "file.txt" yields just the separator.
            result += new System.String(Path.DirectorySeparatorChar, 1);
            return result;
        }
        /// <summary>
        /// Returns a relative filename from fn0 to fn
        /// </summary>
        public static string ExtractRelativePath(string fn0, string fn)
        {
            string p0Full = Path.GetFullPath(fn0);
            string pFull = Path.GetFullPath(fn);
            // Paths on different roots cannot be made relative, so the full target path is
            // returned unchanged.
            if (!SameText(Path.GetPathRoot(p0Full), Path.GetPathRoot(pFull)))
                return pFull;

            var parts0 = p0Full.Trim(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
            var parts = pFull.Trim(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);

            var eqParts = 0;
            // Counts leading folder names shared by both paths, compared case-insensitively.
            for (int i = 0, j = System.Math.Min(parts0.Length, parts.Length) - 1, to = j + 1; i < to; i++)
                if (SameText(parts0[i], parts[i]))
                    eqParts++;
                else
                    break;

            string newFn = "";
            // The last part of fn0 is treated as a file name, so one ".." is emitted per base
            // folder beyond the shared prefix, e.g. base a\b\x.txt and target a\c\y.txt give
            // ..\c\y.txt.
            var doubleDots = parts0.Length - 1;
            for (int i = eqParts, j = doubleDots - 1, to = j + 1; i < to; i++)
            {
                if (i > eqParts)
                    newFn += new System.String(Path.DirectorySeparatorChar, 1);
                newFn += "..";
            }
            // With no ".." needed the path starts at "." so the result still begins with a
            // relative marker.
            if (newFn.Length == 0)
                newFn = ".";
            for (int i = eqParts, j = parts.Length - 1, to = j + 1; i < to; i++)
                newFn += new System.String(Path.DirectorySeparatorChar, 1) + parts[i];
            return newFn;
        }
        /// <summary>
        /// Checks whether a file exists
        /// </summary>
        public static bool FileExists(string fn)
        {
            return System.IO.File.Exists(fn);
        }
        public static string FloatToStr(double x)
        {
            return x.ToString();
        }
        /// <summary>
        /// Creates a directory (including all missing folders on the specified path)
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="UnauthorizedAccessException"></exception>
        /// <exception cref="PathTooLongException"></exception>
        /// <exception cref="DirectoryNotFoundException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        /// <exception cref="IOException"></exception>
        public static void ForceDirectories(string dir)
        {
            // Directory.CreateDirectory also creates every missing parent folder.
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
        }
        public static string Format(string s, object args)
        {
            return System.String.Format(s, args);
        }
        public static string GetEnvironmentVariable(string envVar)
        {
            string? result = Environment.GetEnvironmentVariable(envVar);
            // An unset variable is reported as an empty string rather than null.
            if (result == null) result = "";
            return result;
        }
        /// <summary>
        /// Returns a string with a separator/delimiter appended if it does not end with a path delimiter
        /// </summary>
        public static string IncludeTrailingPathDelimiter(string s)
        {
            var result = (!s.EndsWith(Convert.ToString(Path.DirectorySeparatorChar))
                ? s + new System.String(Path.DirectorySeparatorChar, 1)
                : s);
            return result;
        }
        /// <summary>
        /// Converts an integer into a string containing hex representation of the number
        /// </summary>
        public static string IntToHex(byte x, int minChars)
        {
            // Padding only widens the value; a result already longer than minChars is never cut.
            var result = x.ToString("X");
            while (result.Length < minChars)
                result = "0" + result;
            return result;
        }
        public static string IntToHex(int x, int minChars)
        {
            string result = x.ToString("X");
            while (result.Length < minChars)
                result = "0" + result;
            return result;
        }
        public static string IntToStr(int x)
        {
            return x.ToString();
        }
        public static bool Alpha(char C)
        {
            return Char.IsLetter(C) || (C == '_');
        }
        public static bool AlphaNumeric(char C)
        {
            return Char.IsLetterOrDigit(C) || (C == '_');
        }
        public static bool AlphaNumericDot(char C)
        {
            return (Char.IsLetterOrDigit(C) || (C == '_') || (C == '.'));
        }
        /// <summary>
        /// Returns true if the string contains a valid identifier that is allowed in C++, Pascal(Delphi), BASIC, Fortran, SQL
        /// etc. It must not contain special characters, only letters, underscore and numbers. The first character must not be a number.  
        /// </summary>
        public static bool IsValidIdent(string Ident, bool AllowDots = false)
        {
            // Null or empty input fails, as does a first character that is not a letter or
            // underscore; digits are allowed only from the second character on.
            if ((Ident?.Length ?? 0) == 0 || !Alpha(Ident[0]))
                return false;
            if (!AllowDots)
            {
                int cndb = Ident.Length - 1, cntb = 1;
                // A one-character identifier skips the loop, since the first character was already
                // checked.
                if (!(cntb > cndb))
                {
                    cndb++;
                    do
                    {
                        if (!AlphaNumeric(Ident[cntb]))
                            return false;
                        cntb++;
                    } while (!(cntb == cndb));
                }
            }
            else
            {
                int cndb = Ident.Length - 1, cntb = 1;
                if (!(cntb > cndb))
                {
                    cndb++;
                    do
                    {
                        if (!AlphaNumericDot(Ident[cntb]))
                            return false;
                        cntb++;
                    } while (!(cntb == cndb));
                }
            }
            return true;
        }
        public static string LowerCase(string s)
        {
            return s.ToLower();
        }
        /// <summary>
        /// Returns the current date and time as a datetime value.
        /// A datetime value is the number of Ole Automation dates after Jan.0, 1900
        /// </summary>
        public static double Now()
        {
            return DateTime.Now.ToOADate();
        }
        public static bool SameStr(byte[] s1, byte[] s2)
        {
            // Null and empty arrays compare as equal because both count as length zero.
            if ((s1?.Length ?? 0) != (s2?.Length ?? 0))
                return false;
            int cndb = (s1?.Length ?? 0) - 1, cntb = 0;
            if (!(cntb > cndb))
            {
                cndb++;
                do
                {
                    if (s1[cntb] != s2[cntb])
                        return false;
                    cntb++;
                } while (!(cntb == cndb));
            }
            return true;
        }
        public static bool SameStr(string s1, string s2)
        {
            return Compare(s1, s2, false) == 0;
        }
        public static bool SameText(string s1, string s2)
        {
            return Compare(s1, s2, true) == 0;
        }
        public static string StringReplace(string s, string oldPattern, string newPattern, int flags)
        {
            // The flags argument is ignored; every occurrence is always replaced.
            return s.Replace(oldPattern, newPattern); 
        }

        /// <summary>
        /// Converts a string to a float using the thread's CurrentCulture NumberFormat
        /// </summary>
        public static double StrToFloat(string s)
        {
            return Convert.ToDouble(s);
        }
        public static double StrToFloatDef(string s, double defValue)
        {
            double x = 0;
            // Returns defValue whenever LannenoVal reports the text as not parseable.
            if (!TLannenoMathUtils.LannenoVal(s, ref x))
                x = defValue;
            return x;
        }
        /// <summary>
        /// Converts a string to a signed decimal integer value
        /// </summary>
        public static int StrToInt(string s)
        {
            // A leading "$" marks hexadecimal, so "$1F" gives 31; other text is parsed as decimal
            // in the current culture.
            var result = (!s.StartsWith("$")
                ? Convert.ToInt32(s)
                : Convert.ToInt32(s.Substring(1), 16));
            return result;
        }
        /// <summary>
        /// Returns the string s with leading and trailing blanks (spaces and control characters) removed
        /// </summary>
        public static string Trim(string s)
        {
            return s.Trim();
        }
        /// <summary>
        /// Returns the string s with trailing blanks (spaces and control characters) removed
        /// </summary>
        public static string TrimRight(string s)
        {
            return s.TrimEnd();
        }
        /// <summary>
        /// Returns the string S with all lowercase characters converted to uppercase
        /// </summary>
        public static string UpperCase(string s)
        {
            return s.ToUpper();
        }
    }
}
