/*
 * Holds one ClsPriority per child, read from a SubCriteria table in ChildCounter order, and
 * normalizes their raw weights into priority values. PrvCalcWeightsPref divides each weight by the
 * total. GetPrimaryScaleValuebyPv runs that division backwards to find the raw weight a child
 * would need for a given priority value. Errors are caught and kept in Error, except in the
 * table-reading constructor, which lets exceptions escape.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace LanleVio
{
    internal class ColPriorities
    {
        public EMDSErrorInfo Error = new();

        /// <summary>
        /// Ordered by ChildCounter when built from a table.
        /// </summary>
        public List<ClsPriority> WeightsPriorities = new();

        public ColPriorities() => Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);

        public ColPriorities(enPreferenceTechnique preftechnique, DataTable subCriteria)
        {
            // create from a data table from the structures file

            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            var strVerbalValue = string.Empty;

            for (var i = 0; i < subCriteria.Rows.Count; i++)
            {
                // Rows are fetched by counter value rather than by position, so counters must run
                // from 0 to n-1 without gaps. A missing counter leaves weightsrow empty, and the
                // indexing throws out of the constructor.
                var weightsrow = subCriteria.Select(@"ChildCounter = " + i);
                var priority = new ClsPriority(preftechnique, weightsrow[0], strVerbalValue);
                WeightsPriorities.Add(priority);
            }

            PreferenceTechnique = preftechnique;
            PrvCalcWeightsPref(ref WeightsPriorities);
        }

        public enPreferenceTechnique PreferenceTechnique { get; set; }

        /// <summary>
        /// Sets each Pv to its weight's share of the total; for example, weights 2, 3 and 5 give
        /// 0.2, 0.3 and 0.5. If the total is 0, or any weight exactly equals the unrated marker,
        /// every child gets the equal share PV_MAX / count instead. An empty list changes nothing
        /// and returns true.
        /// </summary>
        private bool PrvCalcWeightsPref(ref List<ClsPriority> weightspriorities)
        {
            var bSuccess = true;
            var dblSum = 0.0;
            var bUnrated = false;
            try
            {
                var iCount = weightspriorities.Count;

                foreach (var priority in weightspriorities)
                {
                    dblSum = dblSum + priority.WeightNumeric;
                    if (priority.WeightNumeric == gCONST.WEIGHT_DBL_UNRATED)
                    {
                        bUnrated = true; // force a recalc
                    }
                }

                foreach (var priority in weightspriorities)
                {
                    if (dblSum == 0 | bUnrated)
                    {
                        priority.Pv = gCONST.PV_MAX / iCount;
                    }
                    else
                    {
                        priority.Pv = priority.WeightNumeric / dblSum;
                    }
                }

                bSuccess = true;
            }
            catch (Exception ex)
            {
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Inverts the normalization for one child. If pv = w / (w + S), with S the sum of the
        /// other children's weights, then w = pv * S / (1 - pv); for example, pv 0.5 with other
        /// weights 2 and 3 gives 5. If any other child is unrated, PV_DEFAULT_DBL is returned
        /// instead. With pv equal to 1, the double division yields infinity or NaN rather than
        /// throwing.
        /// </summary>
        internal double GetPrimaryScaleValuebyPv(int targetChildCounter, double pv)
        {
            // given pv and target child Counter calculates priority by and sets EMDsErrorInfo if fails

            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            var dblResult = gCONST.PV_DEFAULT_DBL;
            var dblsum = 0.0;
            var bUnrated = false;

            try
            {
                foreach (var priority in WeightsPriorities)
                    if (priority.ChildCounter != targetChildCounter)
                    {
                        // not the target row
                        if (priority.WeightNumeric == gCONST.WEIGHT_DBL_UNRATED)
                        {
                            bUnrated = true;
                        }
                        else
                        {
                            dblsum += priority.WeightNumeric;
                        }
                    }

                if (bUnrated)
                {
                    dblResult = gCONST.PV_DEFAULT_DBL;
                }
                else
                {
                    dblResult = pv * dblsum / (1 - pv);
                }
            }
            catch (Exception ex)
            {
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
            }

            return dblResult;
        }

        /// <summary>
        /// The technique argument is not used; this only renormalizes the current weights.
        /// </summary>
        internal bool RecalcPVs(enPreferenceTechnique preftechnique) => PrvCalcWeightsPref(ref WeightsPriorities);

        /// <summary>
        /// List.Find returns null when no child has that ChildHbIndex, so the default instance is
        /// replaced and the caller receives null.
        /// </summary>
        public ClsPriority GetSubCriterionPriority(int childHbLockId)
        {
            var objReturn = new ClsPriority();
            try
            {
                objReturn = WeightsPriorities.Find(x => x.ChildHbIndex == childHbLockId);
            }
            catch (Exception ex)
            {
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMemberNotfoundS3, ex.Source, $"{childHbLockId.GetType()}{childHbLockId}", "GetSubCriterionPriority");
            }

            return objReturn;
        }
    }

    /// <summary>
    /// One child link: its counter within the parent, the child block index, its raw numeric
    /// weight, its verbal weight text and its normalized Pv.
    /// </summary>
    internal class ClsPriority
    {
        public ClsPriority()
        {
            PreferenceTechnique = enPreferenceTechnique.Weights;
            ChildCounter = gCONST.NOT_FOUND_INT;
            ChildHbIndex = gCONST.NOT_FOUND_INT;
            WeightNumeric = gCONST.DEFAULT_DBL;
            Pv = gCONST.DEFAULT_DBL;
            WeightVerbal = string.Empty;
        }

        public ClsPriority(enPreferenceTechnique preftechnique, DataRow dr, string strVerbalValue = "")
        {
            // assign fields in priority from a data row extracted row from hblocktable

            //"ChildCounter"
            //"ChildHBIndex"
            //"pVector"
            //"RawWeights"

            PreferenceTechnique = preftechnique;
            // Field<T> requires the stored values to be of these types, and the table must contain
            // columns with these names.
            ChildCounter = dr.Field<int>("ChildCounter");
            ChildHbIndex = dr.Field<int>("ChildHBIndex");
            WeightNumeric = dr.Field<double>("RawWeights");
            Pv = dr.Field<double>("pVector");
            WeightVerbal = strVerbalValue;
        }

        public int ChildCounter { get; set; }

        public int ChildHbIndex { get; set; }

        public enPreferenceTechnique PreferenceTechnique { get; set; }

        public double Pv { get; set; }

        public double WeightNumeric { get; set; }

        public string WeightVerbal { get; set; }
    }
}
