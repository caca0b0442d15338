/*
 * Turns arbitrary text into field names that fit a chosen database or output format, and also
 * classifies DataColumn types and maps file names to a TDbType. ConvertToFieldname hands off to
 * ConvertToFieldname_, which first rewrites characters according to the TDbType: a kept set, a
 * replaced set, escaping, or word substitution. It then applies cleanup shared by every type:
 * trimming and collapsing underscores, enforcing the limit from MaxFieldNameLength, substituting
 * "F" for an empty name, and adding a numeric suffix until the name is absent from
 * FieldNamesSoFar. The bitmask character sets are expanded by SetToChars and applied through
 * KeepTheseChars or ReplaceTheseChars.
 */
using JalveLia.DotNetHelpers;
using JalveLia.Math;
using JalveLia.Types;
using System.Data;
using System.Text;

namespace JalveLia.DbUtils
{
    static class TDbUtils
    {
        /// <summary>
        /// Converts a string candidate into a field name that works for different types of databases as well as Delphi compability 
        /// </summary>
        public static string ConvertToFieldname(TDbType dbType, string candidate, List<string>? FieldNamesSoFar,
            bool disallowInteger = false)
        {
            // FieldNamesSoFar is only read, never added to, so the caller must append each
            // returned name for later calls to avoid it; a null list skips the uniqueness step
            // entirely.
            return ConvertToFieldname_(dbType, candidate, FieldNamesSoFar, disallowInteger);
        }

        /// <summary>
        /// Takes a string and returns a copy of it with all the characters the character band replaced by the underscore_
        /// </summary>
        public static string ReplaceTheseChars(string s, string chars)
        {
            string result = "";
            // Builds the copy one character at a time, so the result always has the same length as
            // s and an empty s gives an empty string; a character is replaced when it occurs
            // anywhere in chars.
            for (int i = 0, to = s.Length - 1; i <= to; i++)
            {
                char c = s[i];
                if ((chars.IndexOf(c)) > (-1))
                    result += "_";
                else
                    result += c;
            }
            return result;
        }
        /// <summary>
        /// Takes a string and returns a copy of it with all the characters the character band replaced by the underscore_
        /// </summary>
        public static string ReplaceTheseChars(string s, List<char> chars)
        {
            string result = "";
            for (int i = 0, to = s.Length - 1; i <= to; i++)
            {
                char c = s[i];
                // CharInSet scans the list linearly, so each input character costs one pass over
                // chars.
                if (SysUtils.CharInSet(c, chars))
                    result += "_";
                else
                    result += c;
            }
            return result;
        }
        /// <summary>
        /// Substitutes invalid filesystem charaters _ (Identifier Syntax)
        /// </summary>
        public static string ReplaceInvalidFileSystemChars(string s)
        {
            string result = string.Empty;
            foreach (var ch in s)
            {
                // Here result is always a valid identifier, so the test in effect checks only ch:
                // the first character must be a letter or underscore, and later ones may also be
                // digits. Because the check uses Char.IsLetter, letters from any script are kept.
                // For "1a-b", "1" fails and becomes "_", "a" is kept, "-" becomes "_" and "b" is
                // kept, giving "_a_b".
                if (SysUtils.IsValidIdent(result + ch))
                    result += ch;
                else
                    result += '_';
            }
            return result;
        }
        /// <summary>
        /// Keep only these characters, all others are replaced by the underscore_
        /// </summary>
        public static string KeepTheseChars(string s, List<char> chars)
        {
            string result = "";
            for (int i = 0, to = s.Length - 1; i <= to; i++)
            {
                char c = s[i];
                // The inverse of ReplaceTheseChars: a character survives only if it is in chars,
                // and the output length still equals the input length.
                if (!SysUtils.CharInSet(c, chars))
                    result += "_";
                else
                    result += c;
            }
            return result;
        }
        /// <summary>
        /// Reads mask as a bit set over character codes: bit (i &amp; 7) of byte i &gt;&gt; 3
        /// selects the character with code i, so an n-byte mask covers codes 0 to 8n-1; for
        /// example, bit 3 of byte 1 selects code 11.
        /// </summary>
        private static char[] SetToChars(byte[] mask)
        {
            var chars = new List<char>();
            for (int i = 0; i < mask.Length * 8; i++)
                if ((mask[i >> 3] & (1 << (i & 7))) != 0)
                    chars.Add((char)i);
            return chars.ToArray();
        }
        private static string ConvertToFieldname_(TDbType dbType, string candidate, List<string>? FieldNamesSoFar,
            bool disallowInteger)
        {
            string result;
            int i;
            int n = 0;
            var f = candidate;
            // When LannenoVal reports that the candidate parses as a number, an underscore is
            // appended before the type-specific rewrite.
            if (disallowInteger && TLannenoMathUtils.LannenoVal(f, ref n))
                f += "_";
            // Read once and used by both the length trimming and the suffix step below.
            var MaxSize = MaxFieldNameLength(dbType);
            // Passed as the flags argument of StringReplace, which replaces every occurrence of
            // the pattern whatever the flags value.
            var rfAll = 1;
            switch (dbType)
            {
                case TDbType.dbtDBase:
                {
                    // Uppercasing first means lower-case input is tested against the kept set in
                    // its upper-case form; any character outside the set becomes "_".
                    string stb = f.ToUpper();
                    var keptChars = SetToChars([
                        0x00, 0x00,
                        0x00, 0x00,
                        0x00, 0x00,
                        0xFF, 0x03,
                        0xFE, 0xFF,
                        0xFF, 0x87
                    ]);
                    result = KeepTheseChars(stb, new List<char>(keptChars));
                    break;
                }
                case TDbType.dbtParadox:
                {
                    // Characters whose bits are set here are replaced by "_" and all others pass
                    // through. This table is byte-for-byte the same as the dbtSql one, so both
                    // types rewrite text identically.
                    byte[] replacedCharSet =
                    [
                        0xFF, 0xFF,
                        0xFF, 0xFF,
                        0x02, 0x70,
                        0x00, 0x00,
                        0x00, 0x00,
                        0x00, 0x28,
                        0x01, 0x00,
                        0x00, 0x10
                    ];
                    char[] replacedChars = SetToChars(replacedCharSet);
                    result = ReplaceTheseChars(f, new List<char>(replacedChars));
                    break;
                }
                case TDbType.dbtAccess:
                {
                    // Uses the same replace-by-bitmask scheme as Paradox but with its own table,
                    // so for the same candidate the Access result can differ from the Paradox and
                    // Sql results.
                    byte[] replacedCharSet =
                    [
                        0xFF, 0xFF,
                        0xFF, 0xFF,
                        0x42, 0xF0,
                        0x00, 0x80,
                        0x00, 0x00,
                        0x00, 0x38,
                        0x01, 0x00,
                        0x00, 0x10
                    ];
                    char[] replacedChars = SetToChars(replacedCharSet);
                    result = ReplaceTheseChars(f, new List<char>(replacedChars));
                    break;
                }
                case TDbType.dbtSql:
                {
                    byte[] replacedCharSet =
                    [
                        0xFF, 0xFF,
                        0xFF, 0xFF,
                        0x02, 0x70,
                        0x00, 0x00,
                        0x00, 0x00,
                        0x00, 0x28,
                        0x01, 0x00,
                        0x00, 0x10
                    ];
                    char[] replacedChars = SetToChars(replacedCharSet);
                    result = ReplaceTheseChars(f, new List<char>(replacedChars));
                    break;
                }
                case TDbType.dbtXml:
                    result = f;
                    // Spaces become "_" before the escapes so that "&amp;" and similar entities
                    // are not split afterwards; "&" is escaped first so the other entities are not
                    // escaped twice.
                    result = SysUtils.StringReplace(result, " ", "_", rfAll);
                    result = SysUtils.StringReplace(result, "&", "&amp;", rfAll);
                    result = SysUtils.StringReplace(result, "<", "&lt;", rfAll);
                    result = SysUtils.StringReplace(result, ">", "&gt;", rfAll);
                    break;
                case TDbType.dbtDokuWiki:
                {
                    result = f;
                    result = result.ToLower();
                    result = SysUtils.StringReplace(result, " ", "_", rfAll);
                    result = SysUtils.StringReplace(result, "+", "_plus_", rfAll);
                    result = SysUtils.StringReplace(result, "++", "_inc_", rfAll);
                    // Where the order allows, two-character operators are replaced before their
                    // one-character parts: "a<>b" becomes "a_ne_b" rather than "a_lt__gt_b", and
                    // "x>=1" becomes "x_ge_1".
                    result = SysUtils.StringReplace(result, "<>", "_ne_", rfAll);
                    result = SysUtils.StringReplace(result, "<=", "_le_", rfAll);
                    result = SysUtils.StringReplace(result, "<", "_lt_", rfAll);
                    result = SysUtils.StringReplace(result, ">=", "_ge_", rfAll);
                    result = SysUtils.StringReplace(result, ">", "_gt_", rfAll);
                    result = SysUtils.StringReplace(result, "==", "_eq_", rfAll);
                    result = SysUtils.StringReplace(result, "=", "_eq_", rfAll);
                    result = SysUtils.StringReplace(result, "!=", "_ne_", rfAll);
                    result = SysUtils.StringReplace(result, "%", "_pct_", rfAll);
                    result = SysUtils.StringReplace(result, "#", "_cnt_", rfAll);
                    result = SysUtils.StringReplace(result, "$", "_dollar_", rfAll);
                    result = SysUtils.StringReplace(result, "&", "_and_", rfAll);
                    result = SysUtils.StringReplace(result, "*", "_x_", rfAll);
                    result = SysUtils.StringReplace(result, "—", "", rfAll);
                    // The bytes are decoded as UTF-16 and each resulting character is replaced by
                    // "_".
                    var replacedChars = Encoding.Unicode.GetChars([
                        0xff, 0xff, 0xff, 0xff
                    ]);
                    result = ReplaceTheseChars(result, new List<char>(replacedChars));
                    // Each listed character becomes "_". This runs after the word substitutions,
                    // so the underscores they introduce stay, and any doubled ones are collapsed
                    // in the shared cleanup below.
                    result = ReplaceTheseChars(result,
                        "\u001A\u001B\u001C\u001D\u001E\u001F !\"#$%&'()+,/;<=>?@[\\]^`{|}~\u007F\u0080\u0081" +
                        "\u0082\u0083\u0084\u0085\u0086\u0087\u0088\u0089\u008A\u008B\u008C\u008D\u008E" +
                        "\u008F\u0090\u0091\u0092\u0093\u0094\u0095\u0096\u0097\u0098\u0099\u009A\u009B\u009C\u009D" +
                        "\u009E\u009F\u00A0¡¢£¤¥¦§¨©ª«¬\u00AD®¯°±²³´µ¶·¸¹º»¼½¾¿×÷ˇ˘˙˚˛˜˝̣̀́̃̉΄΅·φϑϒϕϖְֱֲֳִֵֶַָֹֻּֽ־ֿ׀ׁׂ׃׳״،؛؟ـًٌٍَُِّْ٪฿" +
                        "\u200C\u200D\u200E\u200F–—―‗‘’‚“”„†‡•…‰′″‹›⁄₧₪₫€№℘™Ωℵ←↑→↓↔" +
                        "↕↵⇐⇑⇒⇓⇔∀∂∃∅∆∇∈∉∋∏∑−∕∗∙√∝∞∠∧∨∩∪∫∴∼≅≈≠≡≤≥⊂⊃⊄⊆⊇⊕⊗⊥⋅⌐⌠⌡〈〉⑩─│┌┐└┘" +
                        "├┤┬┴┼═║╒╓╔╕╖╗╘╙╚╛╜╝╞╟╠╡╢╣╤╥╦╧╨╩╪╫╬▀▄█▌▐░▒▓■▲▼◆◊●◗★☎☛☞♠♣♥♦✁" +
                        "✂✃✄✆✇✈✉✌✍✎✏✐✑✒✓✔✕✖✗✘✙✚✛✜✝✞✟✠✡✢✣✤✥✦✧✩✪✫✬✭✮✯✰✱✲✳✴✵✶✷✸✹✺✻✼✽✾✿❀❁❂❃❄❅❆❇❈❉❊❋❍" +
                        "❏❐❑❒❖❘❙❚❛❜❝❞❡❢❣❤❥❦❧❿➉➓➔➘➙➚➛➜➝➞➟➠➡➢➣➤➥➦➧➨➩➪➫➬➭➮➯➱➲➳➴➵➶➷➸➹➺➻➼➽➾" +
                        "\u3000、。〃〈〉《》「」『』【】〒〔〕〖〗〘〙〚〛〶" +
                        "\uF6D9\uF6DA\uF6DB\uF8D7\uF8D8\uF8D9\uF8DA\uF8DB\uF8DC\uF8DD\uF8DE\uF8DF\uF8E0\uF8E1\uF8E2\uF8E3" +
                        "\uF8E4\uF8E5\uF8E6\uF8E7\uF8E8\uF8E9\uF8EA\uF8EB\uF8EC\uF8ED\uF8EE\uF8EF\uF8F0\uF8F1\uF8F2\uF8F3" +
                        "\uF8F4\uF8F5\uF8F6\uF8F7\uF8F8\uF8F9\uF8FA\uF8FB\uF8FC\uF8FD\uF8FEﹼﹽ！＂＃＄％＆＇（））＊＋，－．／：；＜＝＞？＠" +
                        "［＼］＾｀｛｜｝～｟｠｡｢｣､･￠￡￢￣￤￥￦￨￩￪￫￬￭￮" +
                        "훼훽훾훿휀휁휂휃휄휅휆휇휈휉휊휋휌휍휎휏휐휑휒휓휔휕휖휗휘휙휚휛슠");
                    break;
                }
                case TDbType.dbtXHTML:
                    // Uses identifier rules rather than a table, so a leading digit and any
                    // punctuation turn into "_".
                    result = ReplaceInvalidFileSystemChars(f);
                    break;
                default:
                    // Other types, including file-based ones returned by GetDbType, keep the
                    // candidate unchanged and rely only on the shared cleanup and the 10-character
                    // default limit.
                    result = f;
                    break;
            }
            // The cleanup shared by every type starts here; a result made only of underscores ends
            // up empty and is later replaced by "F".
            while (result.StartsWith("_"))
                result = result.Substring(1);
            while (result.EndsWith("_"))
                result = result.Substring(0, (result?.Length ?? 0) - 1);
            // Replace does not rescan the text it produces, so a loop is needed: "a___b" becomes
            // "a__b" after one pass and "a_b" after the second.
            while (result.Contains("__"))
            {
                i = 0;
                result = SysUtils.StringReplace(result, "__", "_", i);
            }
            // StringReplace removes every underscore at once, so this loop makes at most one pass.
            // With MaxSize 10, "customer_name" (13 chars) becomes "customername" (12) and is then
            // cut to "customerna" below.
            while ((result?.Length ?? 0) > MaxSize && result.Contains('_'))
            {
                i = 0;
                result = SysUtils.StringReplace(result, "_", "", i);
            }
            if (result.Length > MaxSize)
                result = result.Substring(0, MaxSize);
            // Guarantees a non-empty name, for example when the candidate was empty or consisted
            // only of replaced characters.
            if ((result?.Length ?? 0) == 0)
                result = "F";
            if (FieldNamesSoFar != null)
            {
                i = 0;
                // List.Contains compares strings ordinally and case-sensitively, so "Name" and
                // "NAME" count as different. Each pass increments i and appends "_" plus i to the
                // current name, shortening it first so the total stays within MaxSize: with
                // MaxSize 10 and "CUSTOMERNA" taken, u is "_1" and the result becomes
                // "CUSTOMER_1".
                while (FieldNamesSoFar.Contains(result))
                {
                    i++;
                    var u = "_" + SysUtils.IntToStr(i);
                    result = result.Substring(0, System.Math.Min(result.Length, System.Math.Max(0, MaxSize - (u?.Length ?? 0))));
                    result += u;
                }
            }
            return result;
        }
        /// <summary>
        /// Returns a TDbType corresponding to the file or database filename or alias
        /// </summary>
        public static TDbType GetDbType(string fn)
        {
            TDbType result;
            // Path.GetExtension includes the dot, so "Data.MDB" gives ".mdb" and maps to
            // dbtAccess. A name without an extension gives an empty string; only a name equal to
            // "%memory%", ignoring case, then maps to dbtInMemory, and every other unmatched name
            // yields dbtOther3.
            string ext = SysUtils.ExtractFileExt(fn).ToLower();
            if (ext == ".mdb" || ext == ".mde")
                result = TDbType.dbtAccess;
            else if (ext == ".dbf" || ext == ".shp")
                result = TDbType.dbtDBase;
            else if (ext == ".xml")
                result = TDbType.dbtXml;
            else if (ext == ".xls" || ext == ".xlsx" || ext == ".xlsm" || ext == ".xlsb")
                result = TDbType.dbtExcel;
            else if (ext == ".fbd")
                result = TDbType.dbtFireBird;
            else if (ext == ".gdb")
                result = TDbType.dbtInterbase;
            else if (ext == ".db" || ext == ".sdb" || ext == ".db3" || ext == ".sq3" || ext == ".sqlite" ||
                     ext == ".sqlite3")
                result = TDbType.dbtSqlite;
            else 
                result = (fn.ToLower() == "%memory%") ? TDbType.dbtInMemory : TDbType.dbtOther3;
            return result;
        }
        /// <summary>
        /// Checks whether a field is a boolean field
        /// </summary>
        public static bool IsBoolField(DataColumn aField)
        {
            // Types are compared by FullName, so only columns whose DataType is exactly
            // System.Boolean match.
            return aField.DataType.FullName == typeof(bool).FullName;
        }
        /// <summary>
        /// Checks if a DataColumn is a datetime/timespan field
        /// </summary>
        public static bool IsDateTimeField(DataColumn aField)
        {
            // TimeSpan columns count as date/time here, alongside DateTime.
            return aField.DataType.FullName == typeof(DateTime).FullName ||
                   aField.DataType.FullName == typeof(TimeSpan).FullName;
        }
        /// <summary>
        /// Checks whether a field is a floating point or decimal value field
        /// </summary>
        public static bool IsFloatField(DataColumn aField)
        {
            // Covers double, float and decimal; integer types are handled by IsIntField.
            return (aField.DataType.FullName == typeof(double).FullName ||
                    aField.DataType.FullName == typeof(float).FullName ||
                    aField.DataType.FullName == typeof(decimal).FullName);
        }
        /// <summary>
        /// Checks whether a field is a integer field
        /// </summary>
        public static bool IsIntField(DataColumn aField)
        {
            bool result = false;
            // Matches Int32 and Int64 column types by Type identity.
            if (aField.DataType == Type.GetType("System.Int32") ||
                aField.DataType == Type.GetType("System.Int32") || aField.DataType == Type.GetType("System.Int64"))
                result = true;
            return result;
        }
        /// <summary>
        /// Checks whether a field is a numeric field: boolean, integer or floating point value/decimal
        /// </summary>
        public static bool IsNumericField(DataColumn aField)
        {
            // Booleans count as numeric here, so a bool column passes this check even though
            // IsIntField and IsFloatField both reject it.
            return IsFloatField(aField) || IsIntField(aField) || IsBoolField(aField);
        }
        /// <summary>
        /// Checks whether a datacolumn field is a string field
        /// </summary>
        public static bool IsStringField(DataColumn aField)
        {
            // A char column is treated as a string field.
            return (aField.DataType.FullName == typeof(string).FullName ||
                    aField.DataType.FullName == typeof(char).FullName);
        }

        public static bool IsUnusableField(DataColumn aField)
        {
            // Only byte[] columns are flagged.
            return (aField.DataType.FullName == typeof(byte[]).FullName);
        }
        /// <summary>
        /// Returns maximum length of a field name for different types of databases
        /// </summary>
        public static int MaxFieldNameLength(TDbType dbType)
        {
            int result;
            // Types not listed, including file-based ones such as dbtSqlite and dbtExcel, fall to
            // the default branch and get the same 10-character limit as dBase.
            switch (dbType)
            {
                case TDbType.dbtDBase:
                    result = 10;
                    break;
                case TDbType.dbtParadox:
                    result = 25;
                    break;
                case TDbType.dbtAccess:
                    result = 32;
                    break;
                case TDbType.dbtSql:
                    result = 32;
                    break;
                case TDbType.dbtXml:
                    result = 255;
                    break;
                case TDbType.dbtDokuWiki:
                    result = 255;
                    break;
                case TDbType.dbtXHTML:
                    result = 255;
                    break;
                default:
                    result = 10;
                    break;
            }
            return result;
        }
    }
}
