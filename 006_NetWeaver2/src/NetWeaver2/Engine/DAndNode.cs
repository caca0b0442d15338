/*
 * Computes an AND value from a node's non-ignored children. A child value of -1 is fatal and
 * forces -1, and the Double.MaxValue unknown marker forces the marker with data quality 0.
 * Otherwise DSession.AndNodeCalcMethod picks either the smallest child value or that minimum
 * pulled toward the weighted mean, with data quality chosen to match. Evaluate caches fValue,
 * which DataDissatisfaction and Influencability then read.
 */
using System;

#nullable disable
namespace NetWeaver2.Engine
{
    #region DorroDex.Core.DLogicNodes
    #pragma warning disable CS8981
    internal class DAndNode : DNode
    {
        public DAndNode(DNode aParent): base(aParent) { }

        public override NW_NodeCodes ClassID() { return NW_NodeCodes.__AND; }

        public override double DataDissatisfaction()
        {
            // Ignored nodes and nodes already at or below -1 report -1; all others defer to the
            // base rule.
            return Ignore || fValue <= -1 ? -1.0 : base.DataDissatisfaction();
        }

        /// <summary>
        /// Children are evaluated in list order. A fatal child stops the loop early unless
        /// DSession.FullEvaluate is set; in that case each later fatal child can still raise
        /// fDataQuality. With no child list at all, fValue keeps its previous value and
        /// fDataQuality is left at -1.
        /// </summary>
        public override double Evaluate()
        {
            // The result is recomputed only when u is nonzero. Setting it to 0 caches
            // fValue until a change raises u again.
            if (u != 0)
            {
                u = 0;
                fDataQuality = -1;  // force initial assignment
                double opRef = 0;  // Reference for OR, AND calculations
                double dqopRef = 0; // Reference for dataQuality
                double opTot = 0;  // denominator for weighted averaging
                double opMin = Double.MaxValue;
                DNode minChild = null;
                bool fatal = false;
                bool hasUnknownChild = false;
                if (fChildren != null)
                {
                    if (fChildren != null)
                    {
                        foreach (DNode dn in fChildren)
                        {
                            if (dn.Ignore)
                            {
                                continue;
                            }
                            dn.DisplayAsNull = false;
                            double d = dn.Evaluate();
                            double w = dn.Weight();
                            // opMin tracks the smallest value seen, including -1 and the unknown
                            // marker, so minChild is the child whose quality method 1 copies.
                            if (d < opMin)
                            {
                                opMin = d;
                                minChild = dn;
                            }
                            opTot += w;
                            // fDataQuality starts at -1, so the first fatal child sets it and each
                            // further fatal child can only raise it.
                            if (d == -1)
                            {
                                fatal = true;
                                fDataQuality = Math.Max(fDataQuality, dn.DataQuality);
                            }
                            if (fatal)
                            {
                                if (!DSession.FullEvaluate)
                                    break;
                            }
                            if (d != Double.MaxValue)
                            {
                                opRef += (d * w);
                                dqopRef += (dn.DataQuality * w);
                            }
                            else
                            {
                                hasUnknownChild = true;
                            }
                        }
                    }
                    // Outcomes are checked in priority order: fatal, then unknown, then zero total
                    // weight, which gives 0.
                    if (fatal)
                    {
                        fValue = -1;
                    }
                    else if (hasUnknownChild)
                    {
                        fValue = Double.MaxValue;
                        fDataQuality = 0.0;
                    }
                    else if (opTot == 0)
                    {
                        fValue = 0.0;
                    }
                    else
                    {
                        if (DSession.AndNodeCalcMethod == 1)
                        {
                            fValue = opMin;
                            if (minChild != null)
                                fDataQuality = minChild.DataQuality;
                        }
                        else
                        {
                            // The minimum is moved toward the weighted mean by the factor (opMin +
                            // 1) / 2. For children 0.2 and 0.8 with weight 1, the mean is 0.5 and
                            // the factor 0.6, so the result is 0.2 + 0.6 * 0.3 = 0.38. At opMin =
                            // 1 the result equals the mean.
                            fValue = opMin + (((opMin + 1) / 2) * ((opRef / opTot) - opMin));
                            fDataQuality = dqopRef / opTot;
                        }
                    }
                    // Only the zero-total-weight case reaches here still at -1, and it gets full
                    // quality.
                    if (fDataQuality == -1)
                        fDataQuality = 1.0;
                }
            }
            return fValue;
        }

        /// <summary>
        /// Maps fValue from -1..1 onto 0..1: -1 gives 0, 0 gives 0.5 and 1 gives 1.
        /// </summary>
        protected override double Influencability()
        {
            return (1 + fValue) / 2;
        }
    }
    #endregion
}
