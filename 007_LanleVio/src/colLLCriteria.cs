/*
 * Loads every LLCriterion element into a list and then works on that list together with the
 * hierarchy blocks and scales. Each criterion is tied to a block by its HBIndex, falling back to a
 * lowest-level block with the same LlIndex. RecalcPriorityVectors uses that block's numeric scale
 * to turn each alternative's raw weight into a stored priority. SetModelWeights copies the block's
 * accumulated weight, which GetModelWeights then reports, so SetModelWeights must run before the
 * report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using System.Xml;

using LanleVio;

namespace LanleVio
{
    internal class colLLCriteria
    {
        public EMDSErrorInfo error = new EMDSErrorInfo();
        private readonly List<clsLLCriterion> prvListLLCriteria = new List<clsLLCriterion>();
        public string xmltag_colLLCriteria_LLCriteriaCount = "LLCriteriaCount";
        public string xmltag_colLLCriteria_LLCriterionTag = "//LLCriterion";

        // null constructor
        public colLLCriteria()
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        }

        // constructor
        public colLLCriteria(XmlNode xmlLLCriteriaNode)
        {
            var Cnt = 0;
            try
            {
                // The count is read only for the log line; a missing node or non-integer text
                // throws and leaves the list empty with error set.
                var varLLCsCnt = int.Parse(xmlLLCriteriaNode.SelectSingleNode(xmltag_colLLCriteria_LLCriteriaCount).InnerText);

                Console.Write("XX1237 There are " + varLLCsCnt + " LLC nodes in the model file.");

                // decode each LLC node
                foreach (XmlNode nodeCurrentLLC in xmlLLCriteriaNode.SelectNodes(xmltag_colLLCriteria_LLCriterionTag))
                {
                    // The loop's XPath starts with //, so it selects every LLCriterion in the
                    // whole owner document, not just those under this node.
                    var hrcl_curLLCriterion = new clsLLCriterion(nodeCurrentLLC);

                    // Loading stops at the first criterion whose load failed: it is not added, the
                    // ones before it stay, and error takes its error.
                    if (hrcl_curLLCriterion.error.ErrorNumber != 0)
                    {
                        error = hrcl_curLLCriterion.error;
                        break;
                    }
                    Cnt++;

                    prvListLLCriteria.Add(hrcl_curLLCriterion);
                }
            }
            catch (Exception e)
            {
                // Cnt is the number of criteria added before the exception.
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercXmlLoadLlCriterionErrorExS1, e, Cnt.ToString());
            }
        }


        public clsLLCriterion GetLCriterion_ByLLIndex(int LLIndex)
        {
            var hin_LLCriterionbyLLid = new clsLLCriterion();

            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            try
            {
                // With duplicates the first in list order wins. With no match, indexing the empty
                // list throws, error is set, and an empty criterion object, not null, is returned.
                hin_LLCriterionbyLLid =
                    prvListLLCriteria.Where(ll => ll.LLIndex == LLIndex)
                        .ToList()[0];
            }
            catch (Exception e)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMemberNotfoundS3, "GetLCriterion_ByLLIndex",
                    "LLIndex=" + LLIndex, "Returns a LowestLevelCriteria. " + e.Message);
            }
            return hin_LLCriterionbyLLid;
        }

        public bool RecalcPriorityVectors(clsHierarchy hierarchy, ColHBlocks hblocks, colScales scales)
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            var Cnt = 0;
            try
            {
                foreach (var loopLLcriteria in prvListLLCriteria)
                {
                    // A criterion with no matching block by either index is skipped without
                    // setting error.
                    var mBlock = hblocks.GetCriterion(loopLLcriteria.HBIndex);

                    if (mBlock == null)
                    {
                        mBlock = hblocks.GetList_LowestCriteria().FirstOrDefault( x =>x.LlIndex == loopLLcriteria.LLIndex);
                        if(mBlock==null)
                            continue;
                    }
                    var loopScale = new clsScale();

                    if (!mBlock.IsPhantom)
                        loopScale = scales.GetScale(ScalesType.eST_Numeric, mBlock.ScaleIndexNumeric);
                    else
                    {
                        // Phanton nodes need to ask parent for Scale.
                        var actualBlock = hblocks.Walk_GetNonPhantomAncestor(mBlock.HbLockId, hierarchy);
                        loopScale = scales.GetScale(ScalesType.eST_Numeric, actualBlock.ScaleIndexNumeric);
                    }

                    Cnt = 0;
                    // Counters are taken as 0 to AltCount-1, so rows must carry AltCounter values
                    // in that range; e.g. AltCount 3 reads counters 0, 1 and 2.
                    for (; Cnt < loopLLcriteria.AltCount; Cnt++)
                    {
                        var hin_AltRating = "";
                        loopLLcriteria.GetAltRatingsRow(Cnt);

                        var hin_RawWeight = loopLLcriteria.GetRawWeight(Cnt);
                        // Only a failed SavePV ends the run with false, and criteria handled
                        // earlier keep their new values. Whatever GetRawWeight and CalcPV return,
                        // including their fallbacks on error, is saved as the PV.
                        var hin_PV = loopLLcriteria.CalcPV(loopScale, hin_RawWeight, hin_AltRating);
                        if (!loopLLcriteria.SavePV(Cnt, hin_PV))
                        {
                            error = loopLLcriteria.error;
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercElementNotsavedS3, "RecalcPriorityVectors",
                    "AltCounter=" + Cnt,
                    "AltRatings TableError: " + e.Message);
                return false;
            }
        }

        public List<clsLLCriterion> GetList_LowestLevelCriteria()
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);

            // Only criteria with at least one alternative are kept, sorted ascending by LLIndex.
            // OrderBy is stable, so equal indexes keep list order, and a new list is returned on
            // each call.
            var hin_LCsWithAlts = prvListLLCriteria.Where(x => x.AltCount > 0).ToList();

            var hin_SortedLLCs = new List<clsLLCriterion>();
            if (hin_LCsWithAlts != null)
                hin_SortedLLCs.AddRange(hin_LCsWithAlts.OrderBy(x => x.LLIndex));

            return hin_SortedLLCs;
        }

        public  bool SetModelWeights(ColHBlocks hblocks)
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);

            try
            {
                foreach (var loopLLcriteria in prvListLLCriteria)
                {
                    // Criteria without a matching block keep their previous ModelWeight, which is
                    // 0 if never set.
                    var mBlock = hblocks.GetCriterion(loopLLcriteria.HBIndex);
                    if (mBlock == null)
                    {
                        mBlock = hblocks.GetList_LowestCriteria().FirstOrDefault(x => x.LlIndex == loopLLcriteria.LLIndex);
                    }

                    if (mBlock != null)
                        loopLLcriteria.ModelWeight = mBlock.AccumulatedWeight;
                }

                return true;
            }
            catch(Exception e)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, e);
                return false;
            }
        }

                // Report
        public DataRow GetModelWeights(ColHBlocks hblocks)
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);

            var dtModelWeights = new DataTable( "ModelWeights");
            try
            {
                // Column order follows the block list. Two blocks with the same LlIndex, or a
                // block with no criterion of that LLIndex, throw and end in the catch.
                var lstLLCs2 = hblocks.GetList_LowestCriteria();
                foreach (var llc in lstLLCs2)
                {
                    var loopindex = llc.LlIndex;
                    // Looks up the criterion whose LLIndex matches the block's LlIndex,
                    // whatever its position in the list.
                    var loopLLcriterion = prvListLLCriteria.First(ll => ll.LLIndex == loopindex);
                    // Names are the three-digit LlIndex, an underscore and the trimmed LCName,
                    // e.g. LlIndex 7 and " Slope " give "007_Slope".
                    var col_name = $"{loopindex:000}" + @"_" + @loopLLcriterion.LCName.Trim();

                    dtModelWeights.Columns.Add(col_name, typeof (String));
                }

                var drModelWeights = dtModelWeights.NewRow();

                foreach (var llc in lstLLCs2)
                {
                    var loopindex = llc.LlIndex;
                    var loopLLcriterion = prvListLLCriteria.First(ll => ll.LLIndex == loopindex);
                    var col_name = $"{loopindex:000}" + @"_" + @loopLLcriterion.LCName.Trim();

                    // Weights are rounded to four places, e.g. 0.123456 becomes 0.1235, and stored
                    // in a string column.
                    drModelWeights[col_name] = Math.Round(loopLLcriterion.ModelWeight, 4);
                }

                dtModelWeights.Rows.Add(drModelWeights);

                return drModelWeights;
            }
            catch (Exception e)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, e);
                // On failure the returned row is detached and empty, from a table that may hold
                // only some of the columns.
                return dtModelWeights.NewRow();
            }
        }
    }
}
