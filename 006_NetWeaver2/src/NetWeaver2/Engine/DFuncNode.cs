/*
 * Evaluates a built-in function over a node's children, chosen by fFuncCode. Weighted average,
 * average of non-zero values, minimum and maximum take any number of children. One-argument math
 * functions use the first child, and ATAN, LOG, MOD and POW take one or two children.
 * Double.MaxValue is the unknown marker; when an input is unknown, ignored or outside a function's
 * domain, Calc leaves fValue as it was rather than assigning it. Data quality is the lowest
 * quality of the children read, and ReadBin and WriteBin store the code after the base node data.
 */
using System;
using System.IO;
using JalveLia;
using JalveLia.Lists;

#nullable disable
namespace NetWeaver2.Engine
{
    using StreamExtensions = DorroDex.JalveLia.Stream.StreamExtensions;

    #region DorroDex.Core.DFuncNode
    #pragma warning disable CS8981
    public class DFuncNode : DCalcNode
    {
        /// <summary>
        /// The function code set here, or later by ReadBin, decides the branch Calc takes, the
        /// accepted child counts and the display name.
        /// </summary>
        public DFuncNode(NW_NodeCodes aFuncCode, DNode aParent): base(aParent)
        {
             fFuncCode = aFuncCode;
        }

        /// <summary>
        /// Calc writes only fValue and fDataQuality. Every branch that finds no usable input
        /// returns without touching fValue, so callers see whatever value it held before.
        /// </summary>
        protected override void Calc()
        {
            double d, v;
            DNode c;
            double[] calcValues = null;
            double[] weights = null;
            double extreme = Double.MaxValue;
            fDataQuality = 1.0;
            int len = ChildrenCount();
            // With no children, the node keeps its value and reports full quality.
            if (len == 0)
                return;
            bool hasUnknownChild = false;  // a child returned the Double.MaxValue marker
            int j = 0;
            extreme = Double.MaxValue;
            fDataQuality = 1.0;
            len = ChildrenCount();
            if (len == 0)
                return;
            hasUnknownChild = false;
            j = 0;
            NW_NodeCodes funcCode = fFuncCode;
            switch (funcCode)
            {
                // All four aggregate codes share one pass that collects the values of usable
                // children with their weights, then reduce them according to the code.
                case NW_NodeCodes.__AVE:
                case NW_NodeCodes.__AVENZ:
                case NW_NodeCodes.__MAX:
                case NW_NodeCodes.__MIN:
                    // Both arrays are sized for every child, while j counts only the values kept,
                    // so only the first j slots are read below.
                    Array.Resize(ref calcValues, len);
                    Array.Resize(ref weights, len);
                    foreach (DNode dn in fChildren)
                    {
                        // Ignored children are skipped entirely and do not lower quality.
                        if (!dn.Ignore)
                        {
                            d = dn.Evaluate();
                            fDataQuality = Math.Min(fDataQuality, dn.DataQuality);
                            if (d != Double.MaxValue)
                            {
                                // AVENZ drops zero values before averaging: children 0, 2 and 4,
                                // each with weight 1, give 2 under AVE but 3 under AVENZ.
                                if (d != 0 || funcCode != NW_NodeCodes.__AVENZ)
                                {
                                    calcValues[j] = d;
                                    weights[j] = dn.Weight();
                                    j++;
                                }
                            }
                            else
                            {
                                hasUnknownChild = true;
                            }
                        }
                    }
                    // One unknown child, or no kept values (for example all zeros under AVENZ),
                    // leaves fValue unset.
                    if (hasUnknownChild || j == 0)
                        return;
                    switch (funcCode)
                    {
                        // MIN and MAX ignore the weights.
                        case NW_NodeCodes.__MIN:
                        {
                            extreme = calcValues[0];
                            for (int i = 1; i < j; i++)
                            {
                                if (calcValues[i] < extreme)
                                {
                                    extreme = calcValues[i];
                                }
                            }
                            fValue = extreme;
                            break;
                        }
                        case NW_NodeCodes.__MAX:
                        {
                            extreme = calcValues[0];
                            for (int i = 1; i < j; i++)
                            {
                                if (calcValues[i] > extreme)
                                {
                                    extreme = calcValues[i];
                                }
                            }
                            fValue = extreme;
                            break;
                        }
                        default:
                        {
                            double aveRef = 0;  // Reference for average calculations
                            double aveNorm = 0;  // Normalizing factor for average calculations
                            for (int i = 0; i < j; i++)
                            {
                                aveRef += (calcValues[i] * weights[i]);
                                aveNorm += weights[i];
                            }
                            // If the kept weights sum to zero, fValue is not assigned. Values 2
                            // and 4 with weights 1 and 3 give (2 + 12) / 4 = 3.5.
                            if (aveNorm != 0)
                                fValue = aveRef / aveNorm;
                            break;
                        }
                    }
                    break;

                case NW_NodeCodes.__ABS:
                case NW_NodeCodes.__ACOS:
                case NW_NodeCodes.__ASIN:
                case NW_NodeCodes.__CEIL:
                case NW_NodeCodes.__COS:
                case NW_NodeCodes.__COSH:
                case NW_NodeCodes.__D2R:
                case NW_NodeCodes.__EXP:
                case NW_NodeCodes.__FLOOR:
                case NW_NodeCodes.__LN:
                case NW_NodeCodes.__R2D:
                case NW_NodeCodes.__SIN:
                case NW_NodeCodes.__SINH:
                case NW_NodeCodes.__SQRT:
                case NW_NodeCodes.__TAN:
                case NW_NodeCodes.__TANH:
                case NW_NodeCodes.__ROUND:
                    // Only the first child is read, and ChildLimit allows just one. If it is
                    // ignored, nothing is assigned and quality stays 1.0.
                    c = fChildren[0];  // unary operator first child
                    if (!c.Ignore)
                    {
                        d = c.Evaluate();  // calculate the value once
                        fDataQuality = c.DataQuality;
                        if (d != Double.MaxValue)
                        {
                            try
                            {
                                switch (funcCode)
                                {
                                    case NW_NodeCodes.__COS:
                                    {
                                        fValue = Math.Cos(d);
                                        break;
                                    }
                                    case NW_NodeCodes.__SIN:
                                    {
                                        fValue = Math.Sin(d);
                                        break;
                                    }
                                    case NW_NodeCodes.__TAN:
                                    {
                                        fValue = Math.Tan(d);
                                        break;
                                    }
                                    case NW_NodeCodes.__COSH:
                                    {
                                        fValue = Math.Cosh(d);
                                        break;
                                    }
                                    case NW_NodeCodes.__SINH:
                                    {
                                        fValue = Math.Sinh(d);
                                        break;
                                    }
                                    case NW_NodeCodes.__TANH:
                                    {
                                        fValue = Math.Tanh(d);
                                        break;
                                    }
                                    case NW_NodeCodes.__ACOS:
                                    {
                                        // Inputs outside -1..1 leave fValue unset, since Math.Acos
                                        // and Math.Asin return NaN there.
                                        if (d >= -1 && d <= 1)
                                            fValue = Math.Acos(d);
                                        break;
                                    }
                                    case NW_NodeCodes.__ASIN:
                                    {
                                        if (d >= -1 && d <= 1)
                                            fValue = Math.Asin(d);
                                        break;
                                    }
                                    case NW_NodeCodes.__LN:
                                    {
                                        // A zero input gives the unknown marker instead of the
                                        // negative infinity a logarithm of 0 returns. Negative
                                        // inputs reach Math.Log and give NaN.
                                        if (d == 0)
                                            fValue = Double.MaxValue;
                                        else
                                            fValue = Math.Log(d, 2.718281828);
                                        break;
                                    }
                                    case NW_NodeCodes.__EXP:
                                    {
                                        fValue = Math.Exp(d);
                                        break;
                                    }
                                    case NW_NodeCodes.__SQRT:
                                    {
                                        // Negative inputs leave fValue unset rather than storing
                                        // NaN.
                                        if (d >= 0)
                                            fValue = Math.Sqrt(d);
                                        break;
                                    }
                                    case NW_NodeCodes.__ABS:
                                    {
                                        fValue = Math.Abs(d);
                                        break;
                                    }
                                    case NW_NodeCodes.__CEIL:
                                    {
                                        fValue = Math.Ceiling(d);
                                        break;
                                    }
                                    case NW_NodeCodes.__FLOOR:
                                    {
                                        fValue = Math.Floor(d);
                                        break;
                                    }
                                    case NW_NodeCodes.__ROUND:
                                    {
                                        // Math.Round with no mode rounds halves to even: 2.5 gives
                                        // 2 and 3.5 gives 4.
                                        fValue = Math.Round(d);
                                        break;
                                    }
                                    case NW_NodeCodes.__D2R:
                                    {
                                        // Degrees to radians: 180 gives Math.PI.
                                        fValue = d * Math.PI / 180.0;
                                        break;
                                    }
                                    case NW_NodeCodes.__R2D:
                                    {
                                        fValue = d * 180.0 / Math.PI;
                                        break;
                                    }
                                    default:
                                    {
                                        fValue = 0.0;
                                        break;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Any exception from the math turns the result into the unknown
                                // marker.
                                fValue = Double.MaxValue;
                            }
                        }
                    }
                    break;

                case NW_NodeCodes.__ATAN:
                case NW_NodeCodes.__LOG:
                case NW_NodeCodes.__MOD:
                case NW_NodeCodes.__POW:
                    // This is the first operand; an ignored child counts as unknown.
                    c = fChildren[0];
                    if (!c.Ignore)
                    {
                        d = c.Evaluate();
                        fDataQuality = c.DataQuality;
                    }
                    else
                    {
                        d = Double.MaxValue;
                    }
                    // With one child, only ATAN and LOG compute anything: the arctangent, and a
                    // base-10 logarithm with 0 mapped to the unknown marker. MOD and POW need two
                    // children, as ChildMinimum says, so they assign nothing here.
                    if (len == 1)
                    {
                        if (d != Double.MaxValue)
                        {
                            try
                            {
                                switch (funcCode)
                                {
                                    case NW_NodeCodes.__ATAN:
                                    {
                                        fValue = Math.Atan(d);
                                        break;
                                    }
                                    case NW_NodeCodes.__LOG:
                                    {
                                        if (d == 0)
                                            fValue = Double.MaxValue;
                                        else
                                            fValue = Math.Log10(d);
                                        break;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                fValue = Double.MaxValue;
                            }
                        }
                        else
                            break;
                        break;
                    }
                    // This is the second operand. If either operand is ignored or unknown, fValue
                    // is left unset, and quality is the lower of the children read.
                    c = fChildren[1];
                    if (!c.Ignore)
                    {
                        v = c.Evaluate();
                        fDataQuality = Math.Min(fDataQuality, c.DataQuality);
                    }
                    else
                    {
                        v = Double.MaxValue;
                    }
                    if (d != Double.MaxValue && v != Double.MaxValue)
                    {
                        try
                        {
                            switch (funcCode)
                            {
                                case NW_NodeCodes.__ATAN:
                                {
                                    // Math.Atan2 takes the first child as y and the second as x,
                                    // so (1, 1) gives pi / 4.
                                    fValue = Math.Atan2(d, v);
                                    break;
                                }
                                case NW_NodeCodes.__LOG:
                                {
                                    if (d == 0)
                                        fValue = Double.MaxValue;
                                    else
                                        fValue = Math.Log(d, v);
                                    break;
                                }
                                case NW_NodeCodes.__POW:
                                {
                                    fValue = Math.Pow(d, v);
                                    break;
                                }
                                case NW_NodeCodes.__MOD:
                                {
                                    // Remainder after truncating division, so its sign follows d:
                                    // -7 mod 3 is -7 - (-2 * 3) = -1. A divisor of 0 makes d / v
                                    // infinite or NaN, and the result NaN, without raising an
                                    // exception.
                                    fValue = d - (Math.Truncate(d / v) * v);
                                    break;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            fValue = Double.MaxValue;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Together with ChildMinimum, this gives the accepted counts. ATAN and LOG take one or two
        /// children, MOD and POW exactly two, the aggregates one or more, and every other code
        /// exactly one.
        /// </summary>
        protected override int ChildLimit()
        {
            int result;
            switch (fFuncCode)
            {
                case NW_NodeCodes.__AVE:
                case NW_NodeCodes.__AVENZ:
                case NW_NodeCodes.__MAX:
                case NW_NodeCodes.__MIN:
                    result = 0;  // unlimited
                    break;

                case NW_NodeCodes.__ATAN:
                case NW_NodeCodes.__LOG:
                case NW_NodeCodes.__MOD:
                case NW_NodeCodes.__POW:
                    result = 2;  // exactly 2
                    break;

                default:
                    result = 1;  // exactly one
                    break;
            }
            return result;
        }

        protected override int ChildMinimum()
        {
            int result = fFuncCode != NW_NodeCodes.__MOD && fFuncCode != NW_NodeCodes.__POW ? 1 : 2;
            return result;
        }

        public override NW_NodeCodes ClassID() { return NW_NodeCodes.__FUNC; }

        /// <summary>
        /// The display name comes from the function code, so ReadBin's error message names the
        /// function being read.
        /// </summary>
        public override string GetName() { return TNW_ClassName.ClassName(fFuncCode); }

        /// <summary>
        /// Reads the base node data first, then the function code, then a placeholder int that must
        /// be 0. Any other value means the stream is misaligned and raises
        /// NetWeaverStreamReadException. The order must match WriteBin.
        /// </summary>
        public override void ReadBin(Stream stream)
        {
            base.ReadBin(stream);
            fFuncCode = (NW_NodeCodes)StreamExtensions.ReadInt(stream);
            if (StreamExtensions.ReadInt(stream) != 0)
            {
                throw new NetWeaverStreamReadException(String.Format("{0} is out of sync at DFuncNode::ReadBin place holder.", GetName()));
            }
        }

        /// <summary>
        /// Writes in the order ReadBin expects: base data, the function code as an int, then a 0
        /// placeholder.
        /// </summary>
        public override void WriteBin(ref Stream stream)
        {
            base.WriteBin(ref stream);
            StreamExtensions.WriteInt(stream, (int)fFuncCode);
            StreamExtensions.WriteInt(stream, 0);
        }

        public NW_NodeCodes fFuncCode;
    }
    #endregion
}
