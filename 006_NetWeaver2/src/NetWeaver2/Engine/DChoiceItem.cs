using System;
using System.IO;
using System.Text.RegularExpressions;
using DorroDex.JalveLia.Stream;
using JalveLia.DotNetHelpers;
using JalveLia.Math;
using JalveLia.TranslatedText;

namespace NetWeaver2.Engine
{
    /// <summary>
    /// A value, a choice of a variable, or an operand of a crisp argument: a number or a text, with
    /// its choice label, hint, comparison operator and data quality. A text that reads as a number
    /// is held as that number too; a text that does not has the value double.MaxValue.
    /// </summary>
    public class DChoiceItem
    {
        private string fText;
        private double fValue;
        private string fHint;

        public DChoiceItem(double aValue, string aChoice, string aHint, NW_ArgumentOperators anOp)
        {
            fValue = aValue;
            fText = SysUtils.FloatToStr(aValue);
            Init(aChoice, aHint, anOp, NW_UseFlags.use_numeric);
        }

        public DChoiceItem(string aValue, string aChoice, string aHint, bool caseSensitive, NW_ArgumentOperators anOp, bool isConstant)
        {
            fText = aValue ?? "";
            fValue = double.MaxValue;
            bool numeric = TLannenoMathUtils.LannenoVal(fText, ref fValue);
            Init(aChoice, aHint, anOp, numeric ? NW_UseFlags.use_numeric : isConstant ? NW_UseFlags.use_constant
                : caseSensitive ? NW_UseFlags.use_case_sensitive : NW_UseFlags.use_unknown);
        }

        public DChoiceItem(DChoiceItem anItem, DNode anOwner)
        {
            fText = anItem.fText;
            fValue = anItem.fValue;
            Init(anItem.Choice.GetOriginal(), anItem.fHint, anItem.Op, anItem.Use);
            Choice = TranslatedInformation.CopyFrom(anItem.Choice);
            DataQuality = anItem.DataQuality;
        }

        /// <summary>
        /// Reads what WriteBin writes.
        /// </summary>
        public DChoiceItem(Stream stream, DNode anOwner)
        {
            fText = stream.ReadString();
            fValue = stream.ReadDouble();
            fHint = stream.ReadString();
            Op = (NW_ArgumentOperators)stream.ReadInt();
            Use = (NW_UseFlags)stream.ReadInt();
            DataQuality = stream.ReadDouble();
            Choice = TranslatedInformation.LoadFromStream(stream);
            stream.ReadVersion(0, "DChoiceItem.ReadBin (\"" + fText + "\")");
        }

        private void Init(string aChoice, string aHint, NW_ArgumentOperators anOp, NW_UseFlags aUse)
        {
            fHint = aHint ?? "";
            Op = anOp;
            Use = aUse;
            DataQuality = 1.0;
            Choice = new TranslatedInformation();
            Choice.SetOriginal(string.IsNullOrEmpty(aChoice) ? fText : aChoice);
        }

        /// <summary>
        /// The choice label, which defaults to the value's text.
        /// </summary>
        public TranslatedInformation Choice { get; private set; }
        public double DataQuality { get; set; }
        public NW_ArgumentOperators Op { get; set; }
        public NW_UseFlags Use { get; set; }

        public double AsFloat()
        {
            return fValue;
        }

        public string AsString()
        {
            return fText;
        }

        public bool HasValue()
        {
            return fValue != double.MaxValue || fText.Length > 0;
        }

        /// <summary>
        /// Whether a numeric variable value stands in the relation Op to this operand. No value
        /// (double.MaxValue) only satisfies the null operator.
        /// </summary>
        public bool Compare(double varValue)
        {
            if (Op == NW_ArgumentOperators._NULL_ || varValue == double.MaxValue)
                return Op == NW_ArgumentOperators._NULL_ && varValue == double.MaxValue;
            if (fValue == double.MaxValue)
                return Compare(new DChoiceItem(varValue, "", "", NW_ArgumentOperators.EQ));
            return CompareOrder(varValue.CompareTo(fValue));
        }

        /// <summary>
        /// Numbers are compared as numbers; otherwise the texts are compared, ignoring case unless
        /// the operand is case sensitive.
        /// </summary>
        public bool Compare(DChoiceItem varItem)
        {
            if (varItem == null || !varItem.HasValue())
                return Op == NW_ArgumentOperators._NULL_;
            if (fValue != double.MaxValue && varItem.fValue != double.MaxValue)
                return Compare(varItem.fValue);
            StringComparison how = Use == NW_UseFlags.use_case_sensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            RegexOptions options = how == StringComparison.Ordinal ? RegexOptions.None : RegexOptions.IgnoreCase;
            string s = varItem.fText;
            switch (Op)
            {
                case NW_ArgumentOperators.IS_IN:
                    return Array.Exists(fText.Split(','), t => string.Equals(t.Trim(), s, how));
                case NW_ArgumentOperators.CONTAINS:
                    return s.IndexOf(fText, how) >= 0;
                case NW_ArgumentOperators.IS_LIKE:
                    return Regex.IsMatch(s, "^" + Regex.Escape(fText).Replace("\\*", ".*").Replace("\\?", ".") + "$", options);
                case NW_ArgumentOperators.SOUNDS_LIKE:
                    return SoundsLike(s, fText);
                case NW_ArgumentOperators.REGEX:
                    return Regex.IsMatch(s, fText, options);
                case NW_ArgumentOperators._NULL_:
                    return false;
                default:
                    return CompareOrder(string.Compare(s, fText, how));
            }
        }

        private bool CompareOrder(int c)
        {
            switch (Op)
            {
                case NW_ArgumentOperators.LT: return c < 0;
                case NW_ArgumentOperators.LE: return c <= 0;
                case NW_ArgumentOperators.EQ: return c == 0;
                case NW_ArgumentOperators.GE: return c >= 0;
                case NW_ArgumentOperators.GT: return c > 0;
                case NW_ArgumentOperators.NE: return c != 0;
                default: return false;
            }
        }

        /// <summary>
        /// Texts sound alike when at most a quarter of the longer one must change to turn it into
        /// the other.
        /// </summary>
        private static bool SoundsLike(string s, string t)
        {
            int distance = JalveLia.String.TLevenshteinDistance.LevenshteinDistance(s.ToLower(), t.ToLower());
            return distance * 4 <= Math.Max(s.Length, t.Length);
        }

        /// <summary>
        /// Layout: text, value, hint, operator, use flag, data quality, choice label, version 0.
        /// </summary>
        public void WriteBin(Stream stream)
        {
            stream.WriteString(fText);
            stream.WriteDouble(fValue);
            stream.WriteString(fHint);
            stream.WriteInt((int)Op);
            stream.WriteInt((int)Use);
            stream.WriteDouble(DataQuality);
            TranslatedInformation.SaveToStream(Choice, stream);
            stream.WriteInt(0);
        }
    }
}
