/*
 * For one reference criterion, computes how far each target criterion's numeric scale must move to
 * balance a one-unit move on the reference scale, and lays the results out as a DataTable.
 * ColTradeOffs walks the hierarchy to find blocks, scales and lowest-level criteria, then builds
 * one ClsTradeOff per target into LstTradeoffs. GetTradeoffs reads that list, so it must run after
 * construction. Both classes catch failures into a public Error field rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace LanleVio
{
    /// <summary>
    /// Describes a tradeoff between two terminal criteria
    /// </summary>
    class ClsTradeOff
    {
        /// <summary>
        /// Leaves most values at their defaults. GetTradeoffs creates one of these only to read the
        /// Tag column names.
        /// </summary>
        public ClsTradeOff()
        {
            TargetHBlockId = gCONST.NOT_SET_YET;
            TargetPerCentToff = gCONST.DEFAULT_DBL;
            TargetScaleToffValue = gCONST.DEFAULT_DBL;
            TargetScaleUnits = "";
            TargetModelWeight = gCONST.DEFAULT_DBL;
        }
        // hblocklc is for lowest level nodeso there would never be a need to  walk down from this node
        public ClsTradeOff(ClsHBlock hblockRefLc, clsLLCriterion lcriterionRef, clsScale numericscaleRef, 
            ClsHBlock  hblockTargetLc, clsLLCriterion lcriterionTarget, clsScale numericscaleTarget)
        {
            try
            {
                // The ids are copied first, so they stay set even when a later step throws into
                // the catch.
                RefHBlockId = hblockRefLc.HbLockId;
                TargetHBlockId = hblockTargetLc.HbLockId;

                double refMidPointValue = lcriterionRef.ValueFunction.GetNumericScale_midpoint(numericscaleRef);
                double refModelWeight = lcriterionRef.ModelWeight;
                double targetMidPointValue = lcriterionTarget.ValueFunction.GetNumericScale_midpoint(numericscaleTarget);
                double targetModelWeight = lcriterionTarget.ModelWeight;

                string sTopTier = "dummy";
                // delta is how much the reference criterion's value changes when its scale value
                // rises by _refDeltaValue from the midpoint. Field initializers run before this
                // constructor body, so _refDeltaValue is already 1 here.
                double delta = lcriterionRef.CalcPV(numericscaleRef, refMidPointValue + _refDeltaValue, sTopTier) -
                                                lcriterionRef.CalcPV(numericscaleRef, refMidPointValue, sTopTier);
                // Rescales delta by the ratio of model weights. Example: weights 0.2 and 0.4 with
                // delta 0.05 give (0.2/0.4)·0.05 = 0.025. A target weight of 0 gives infinity or
                // NaN in double arithmetic, not an exception.
                double toffIncrement = (refModelWeight / targetModelWeight) * delta;


                double refPvval = lcriterionRef.CalcPV(numericscaleTarget, targetMidPointValue, sTopTier);

                // The inverse value function maps the raised value back to a target scale value.
                // Subtracting the midpoint next turns it into a move away from the midpoint.
                // Example: an inverse result of 62 with midpoint 50 gives 12.
                double invPv = lcriterionTarget.CalcInvPVNumeric(numericscaleTarget, refPvval + toffIncrement);

                invPv = invPv - targetMidPointValue; // calculate around the mid

                RefName = hblockRefLc.Name;
                // The reference move is one unit, so this is that unit as a share of the scale
                // range; for example 1/(100 − 0) = 0.01. A scale whose Max equals Min gives
                // infinity here, not an exception.
                RefPerCentToff = 1 / (numericscaleRef.Max - numericscaleRef.Min);
                RefScaleToffValue = _refDeltaValue;
                RefScaleUnits = numericscaleRef.Units;
                RefModelWeight = refModelWeight;

                TargetName = hblockTargetLc.Name;
                // The same share for the target move: 12 on a 0–100 scale gives 0.12.
                TargetPerCentToff = invPv / (numericscaleTarget.Max - numericscaleTarget.Min);
                TargetScaleToffValue = invPv;
                TargetScaleUnits = numericscaleTarget.Units;
                TargetModelWeight = targetModelWeight;

            }
            catch (Exception ex)
            {
                // Only the tradeoff values and units are reset to markers. Names, ids and model
                // weights keep whatever the try had set before the throw.
                RefPerCentToff = gCONST.DEFAULT_DBL ;
                RefScaleToffValue = gCONST.DEFAULT_DBL;
                RefScaleUnits = "N/A";
                TargetPerCentToff = gCONST.DEFAULT_DBL;
                TargetScaleToffValue = gCONST.DEFAULT_DBL;
                TargetScaleUnits = "N/A";

                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercDatastructConstructorFailEx1S, ex, "clsTradeOffs");

            }
        }
        /// <summary>
        /// Set before either constructor body runs. On success it stays a fresh EMDSErrorInfo, not
        /// the no-error catalogue record that ColTradeOffs uses.
        /// </summary>
        public EMDSErrorInfo Error = new EMDSErrorInfo();
        public int RefHBlockId { get; set; }
        public string RefName { get; set; }
        public double RefPerCentToff { get; set; }
        public double RefScaleToffValue { get; set; }
        public double RefModelWeight { get; set; }
        public string RefScaleUnits { get; set; }

        public int TargetHBlockId { get; set; }

        public string TargetName { get; set; }
        public double TargetPerCentToff { get; set; }
        public double TargetScaleToffValue { get; set; }
        public double TargetModelWeight { get; set; }
        public string TargetScaleUnits { get; set; }

        public int RefLlcHBlockId { get; set; }
        public int TargetLlcHBlockId { get; set; }

        /// <summary>
        /// These instance fields serve as DataTable column names in GetTradeoffs, so renaming one
        /// renames a column.
        /// </summary>
        public string  TagHbLockRefId = "Reference Criterion HBLockID";
        public string TagHbLockRefName = "Reference Criterion Name";
        public string TagHbLockRefValue = "Ref Tradeoff Value";
        public string TagHbLockRefMw = "Ref ModelWeight";
        public string TagHbLockRefUnits = "Ref Tradeoff Units";
        public string TagHbLockTargetId = "Target Criterion HBlockID";
        public string TagHbLockTargetName = "Target Criterion Name";
        public string TagHbLockTargetValue = "Target Tradeoff Value";
        public string TagHbLockTargetMw = "Target ModelWeight";
        public string TagHbLockTargetUnits = "Target Tradeoff Units";
        private readonly double _refDeltaValue = 1;
    }

    /// <summary>
    /// colection of tradoffs between two clicked criteria for ALL pairwise alternatives
    /// </summary>
    internal class ColTradeOffs
    {

        public EMDSErrorInfo Error = new EMDSErrorInfo();
        public ColTradeOffs()
        {
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            ReferenceHbLockId = gCONST.NOT_SET_YET;
        }
        public ColTradeOffs(clsHierarchy hierarchy, ColHBlocks hblocks, colLLCriteria llcriteria, colScales scales, 
                            int refLcHBlockId)
        {
            // Replaced only if the whole build throws. A failure inside one ClsTradeOff stays in
            // that tradeoff's own Error, and the tradeoff is still added to the list.
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            try
            {
                ReferenceHbLockId = refLcHBlockId;
                ClsHBlock hblockRefLc = hblocks.GetCriterion(refLcHBlockId);

                clsScale modelWeightsNumericScale = scales.GetScale(ScalesType.eST_Numeric, hblockRefLc.ScaleIndexNumeric);
                // The reference criterion comes from the non-phantom descendant, while its numeric
                // scale comes from the reference block itself.
                ClsHBlock hblockRefLcToUse = hblocks.Walk_GetNonPhantomDescendant(hblockRefLc.HbLockId, hierarchy);
                clsLLCriterion lcriterionRef = llcriteria.GetLCriterion_ByLLIndex(hblockRefLcToUse.LlIndex); // want original ll crit from user


                // Targets are the blocks at level index LevelCount − 2. Each is replaced by its
                // non-phantom ancestor for ids, names and scales, but its own LlIndex selects the
                // criterion.
                foreach (ClsHBlock hblockTargetLc in hblocks.GetList_BlocksInLevel(hierarchy, hierarchy.LevelCount - 2, true, true))
                {
                    ClsHBlock HblTarget = hblocks.Walk_GetNonPhantomAncestor(hblockTargetLc.HbLockId, hierarchy);

                    ScalesType targetScaleType = HblTarget.RatingsViewsCollection().PrimaryRatingsView(HblTarget.RatingsType).ScaleType;
                    clsScale targetscale = scales.GetScale(ScalesType.eST_Numeric, HblTarget.ScaleIndexNumeric);

                    clsLLCriterion lcriterionTarget = llcriteria.GetLCriterion_ByLLIndex(hblockTargetLc.LlIndex);


                    ClsTradeOff tradeoff = new ClsTradeOff(hblockRefLc, lcriterionRef, modelWeightsNumericScale,
                                                            HblTarget, lcriterionTarget, targetscale);
                    
                    // A verbal target keeps the numeric tradeoff value and has its units
                    // relabelled as the verbal scale name followed by "(%)".
                    if (targetScaleType == ScalesType.eST_Verbal)
                    {
                        clsScale verbalscale = scales.GetScale(targetScaleType, HblTarget.ScaleIndexVerbal);
                        string vScaleName = verbalscale.Name;
                        tradeoff.TargetScaleUnits = vScaleName + "(%)";
                    }
                    else
                    {
                        clsScale numericScale = scales.GetScale(targetScaleType, HblTarget.ScaleIndexNumeric);
                    }



                  

                    // A throw stops the loop, but tradeoffs already added stay in LstTradeoffs.
                    LstTradeoffs.Add(tradeoff);
                }
            }
            catch (Exception ex)
            {
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercDatastructConstructorFailEx1S, ex, "colTradeOffs");
            }

        }
        public int ReferenceHbLockId { get; set; }
        /// <summary>
        /// Its initializer runs before either constructor, so the list is never null and is empty
        /// after the default constructor.
        /// </summary>
        public List<ClsTradeOff> LstTradeoffs = new List<ClsTradeOff>();
        /// <summary>
        /// Error is written only on failure, so a value left by the constructor remains after a
        /// successful call.
        /// </summary>
        public DataTable GetTradeoffs(ClsCalcParameters calcParameters)
        {
            DataTable dt = new DataTable("Tradeoffs");
            try
            {
                ClsTradeOff asample = new ClsTradeOff();
                // Declare DataColumn and DataRow variables.
                DataColumn[] cols =
                    {
                    new DataColumn(asample.TagHbLockTargetId, typeof(string)),  // 6 must havfor a unique key because we click though categories and they are different
                    new DataColumn(asample.TagHbLockTargetName, typeof(string)),
                    new DataColumn(asample.TagHbLockTargetValue, typeof(double)),
                    new DataColumn(asample.TagHbLockTargetUnits, typeof(string)),
                    new DataColumn(asample.TagHbLockRefMw, typeof(double)),
                    new DataColumn(asample.TagHbLockTargetMw, typeof(double)),
                    new DataColumn("Relative Weights", typeof(double))

                };

                // Add the DataColumns into the DataTable.
                dt.Columns.AddRange(cols);

                // Fill the DataTable with the tradeoffs.
                foreach (ClsTradeOff toff in LstTradeoffs)
                {
                    DataRow row = dt.NewRow();
                    // The column is typed string, so the integer id is stored as its text.
                    row[asample.TagHbLockTargetId] = toff.TargetHBlockId;
                    row[asample.TagHbLockTargetName] = toff.TargetName;
                    // Math.Round throws if ResultsDecimalPlaces is outside 0–15. The catch then
                    // returns the table with the rows added so far.
                    row[asample.TagHbLockTargetValue] = Math.Round(toff.TargetScaleToffValue, calcParameters.ResultsDecimalPlaces);
                    row[asample.TagHbLockTargetUnits] = toff.TargetScaleUnits;
                    row[asample.TagHbLockRefMw] = Math.Round(toff.RefModelWeight, calcParameters.ResultsDecimalPlaces);
                    row[asample.TagHbLockTargetMw] = Math.Round(toff.TargetModelWeight, calcParameters.ResultsDecimalPlaces);
                    // Target weight over reference weight; for example 0.4/0.2 = 2. A zero
                    // reference weight gives infinity or NaN, which Math.Round returns unchanged.
                    row["Relative Weights"] = Math.Round(toff.TargetModelWeight / toff.RefModelWeight, calcParameters.ResultsDecimalPlaces);

                    dt.Rows.Add(row);
                }
                return dt;
            }
            catch (Exception ex)
            {
                // The (code, Exception) overload fills the description with the failing method's
                // TargetSite and the exception message.
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
                return dt;
            }
        }

    }
}
