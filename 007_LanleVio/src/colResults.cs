using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace LanleVio
{

    /// <summary>
    /// Holds a generic (non model-specific) collection of results from a decision model.
    /// </summary>
    class ColResults
    {
        /// <summary>
        /// The data table of accumulated Alternative Values for Contributions.
        /// </summary>
        internal  DataTable DtAVs = new DataTable();

        /// <summary>
        /// The data table of Mini Accumulated Weights for Contributions.
        /// </summary>
        internal  DataTable DtMiniAWs = new DataTable();

        /// <summary>
        /// A list of model-specific results of a decision analysis.
        /// </summary>
        public List<ClsResult> LstResults = new List<ClsResult>();

        /// <summary>
        /// The data table of Priority Values for Alternatives.
        /// </summary>
        public DataTable DtPVs = new DataTable();

        /// <summary>
        /// The data table of Alternative Values (AVs) for contributions.
        /// </summary>
        public DataTable DtContributions = new DataTable();

        /// <summary>
        /// The error information associated with the most recent method to run in this class.
        /// </summary>
        public EMDSErrorInfo Error = new EMDSErrorInfo();


        /// <summary>
        /// Initializes a new instance of the <see cref="ColResults" /> class.
        /// </summary>
        public ColResults()
        {
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            AreResultsUpToDate = false;
            AreAlternativesLoaded = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ColResults" /> class.
        /// </summary>
        /// <param name="alternatives">The list of alternatives for which results should be recorded in this list.</param>
        public ColResults (ColAlternatives alternatives)
        {
            try
            {
                AreAlternativesLoaded = false;
                LstResults.Clear();
                foreach (ClsAlternative lalt in alternatives.LstAlternatives)
                {
                    ClsResult lrslt = new ClsResult(lalt);
                    // The loop stops at the first failing alternative, but the loaded flag below
                    // is still set, so the list can be partial.
                    if (lrslt.Error.ErrorNumber !=0)
                    {
                        Error = lrslt.Error;
                        break;
                    }
                    LstResults.Add(lrslt);
                }
                AreAlternativesLoaded = true;
                AreResultsUpToDate = false;
            }
            catch (Exception ex)
            {
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercDatastructConstructorFailEx1S, "colResults(XmlNode xmlResultsNode, colHBlocks hblocks) ", "colResults", ex.Message);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ColResults" /> class.
        /// </summary>
        /// <param name="externalAlts">The external data table from EMDS of alternatives with results of rating alternatives with criteria.</param>
        public ColResults(DataTable externalAlts)
        {
            try
            {
                AreAlternativesLoaded = false;
                LstResults.Clear();
                for (int i = 0; i < externalAlts.Rows.Count; i++)
                {
                    DataRow xtrnalrow = externalAlts.Rows[i];
                    ClsResult lrslt = new ClsResult(i,xtrnalrow);
                    if (lrslt.Error.ErrorNumber != 0)
                    {
                        Error = lrslt.Error;
                        break;
                    }
                    LstResults.Add(lrslt);
                }
                AreAlternativesLoaded = true;
                AreResultsUpToDate = false;
            }
            catch (Exception ex)
            {
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercDatastructConstructorFailEx1S, "colResults(XmlNode xmlResultsNode, colHBlocks hblocks) ", "colResults", ex.Message);              
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether this instance has current results.
        /// </summary>
        public bool AreResultsUpToDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has valid alternatives.  These may not be
        /// originally from the same EMDS file as the hierarchy.
        /// </summary>
        public bool AreAlternativesLoaded { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether PVs for Phantom Alternatives --> Non-Phantom Criteria are OK.
        /// </summary>
        public bool AreAlternativesPVsUpToDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether PVs for Alternatives have been calculated, if the alternatives are phantom and AHP.
        /// </summary>
        public bool AreAltPVsCalculated { get; set; }

        /// <summary>
        /// A properly named string to identify &lt;Alternatives&gt; tag in a control flow event log.
        /// </summary>
        public string TagAlternatives = "Alternatives";

        /// <summary>
        /// Gets the result by searching for a matching a hierarchy block id.
        /// </summary>
        /// <param name="hBlockId">cell id of a hierarchy block.</param>
        /// <returns>ClsResult.</returns>
        public ClsResult GetResult_ByHBlockID(int hBlockId)
        {
            ClsResult result = new ClsResult();
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            try
            {
                // When nothing matches, [0] throws and the empty default result is returned. The
                // error info built in the catch is not stored in Error.
                result = (from ll in LstResults
                          where ll.HbLockId == hBlockId
                          select ll).ToList()[0];
            }
            catch (Exception ex)
            {
                ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMemberNotfoundS3, "GetResult_ByHBlockID", "HBlockID=" + hBlockId.ToString(), "Returns a Result for an Alternative. Specific Error: " + ex.Message);
                return result;
            }
            return result;
        }


        /// <summary>
        /// Gets the result by searching for a matching _index value.-
        /// </summary>
        /// <param name="altIndex">The alt index.</param>
        /// <returns>ClsResult.</returns>
        public ClsResult GetResult_ByAltIndex(int altIndex)
        {
            ClsResult result = new ClsResult();
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            try
            {
                result = (from ll in LstResults
                          where ll.AltIndex == altIndex
                          select ll).ToList()[0];
            }
            catch (Exception ex)
            {
                ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMemberNotfoundS3, "GetResult_ByAltIndex", "AltIndex=" + altIndex.ToString(), "Returns a Result for an Alternative. Specific Error: " + ex.Message);
                return result;
            }
            return result;
        }

        /// <summary>
        /// Gets the result by searching for a matching _counter value.-
        /// </summary>
        /// <param name="altCounter">The alt counter.</param>
        /// <returns>ClsResult.</returns>
        public ClsResult GetResult_ByAltCounter(int altCounter)
        {
            ClsResult result = new ClsResult();
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            try
            {
                result = (from ll in LstResults
                          where ll.AltCounter == altCounter
                          select ll).ToList()[0];
            }
            catch (Exception ex)
            {
                ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMemberNotfoundS3, "GetResult_ByAltCounter", "AltCounter=" + altCounter.ToString(), "Returns a Result for an Alternative. Specific Error: " + ex.Message);
                return result;
            }
            return result;
        }


        /// <summary>
        /// Purpose: Calculates the priority vectors for a matrix of rated alternatives on the
        /// lowest-level criteria in the model,when the alternatives do not have a hierarchy.
        /// </summary>
        /// <returns>The data table of priority values, or <see langword="null" /> on some failures.</returns>
        public DataTable Calculate_PVs(clsHierarchy hierarchy, colLLCriteria llcs, ColHBlocks hblocks, colScales scales, ClsCalcParameters calcParms)
        {
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);

            DataTable dtPVs = new DataTable("AltPVs");
            try
            {
                if (!AreAlternativesLoaded)
                {
                    Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcAlternativesNotLoadedS3, "colResults.Calculate_Contributions ", "List Empty", "");
                    return dtPVs; ;
                }
                AreAlternativesPVsUpToDate = false;

                // Assures PVs are up to date:
                if (!llcs.RecalcPriorityVectors(hierarchy, hblocks, scales))
                {
                    Error = llcs.error;
                    return null;
                }

                string mylevelBlockType; // this level will always be the one above the lowest level

                int collevel = calcParms.ContributionsLevelIndex; // The level of weights from which names should be taken.
                int bottomLLIndex = hierarchy.LevelCount - 1;   // defines the index of the lowest level ( -1) defines the lowest-level objects.
                int mylevel = bottomLLIndex - 1; // defines the index of the lowest line above the lowest-level.
                bool replacePhantomWithAncestorName = true;
                bool butNoCarets = false; // butNoCarets is always false in this method.

                List<ClsHBlock> columnset = hblocks.GetList_BlocksInLevel(hierarchy, mylevel, replacePhantomWithAncestorName, butNoCarets);
                mylevelBlockType = "Alternatives";
                string nameOfDataTable = "AltPVs";
                string altCounterTag = "AltCounter";
                dtPVs = prv_ConfigureTableColsFromList(columnset, nameOfDataTable, mylevelBlockType, typeof(double), altCounterTag);
                // prv_ConfigureTableColsFromList reports failure only through Error, so it is
                // checked here.
                if (Error.ErrorNumber != 0) { return null; };

                // Now fill each row with Alternatives' approximated priority vectors for the lowest-level weights in the hierarchy:
                for (int i = 0; i < LstResults.Count; i++)
                {
                    ClsResult lresult = LstResults[i];
                    DataRow dr = dtPVs.NewRow();
                    dr[mylevelBlockType] = lresult.Name;
                    dr[altCounterTag] = lresult.AltCounter;
                    for (int j = 0; j < columnset.Count; j++)
                    {
                        ClsHBlock lblock = columnset[j];
                        // GetPV(i) is indexed by list position, so LstResults order must match the
                        // order the criteria's PVs were built in.
                        double mypv = llcs.GetLCriterion_ByLLIndex(lblock.LlIndex).GetPV(i);
                        dr[j + 2] = mypv;
                    }
                    dtPVs.Rows.Add(dr);
                }
                AreAlternativesPVsUpToDate = true;
                DtPVs = dtPVs.Copy();
                return dtPVs;
            }
            catch (Exception ex)
            {
                this.Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcXFailedS3, "colResults.Calculate_PVs", "Calculate_PVs", ex.Message);
                return dtPVs;
            }

        }// end Calculate PVs


        /// <summary>
        /// Purpose: Calculates the priority vectors for a matrix of rated alternatives on the
        /// lowest-level criteria in the model,when the alternatives do not have a hierarchy.
        /// </summary>
        /// <returns>The data table of priority values, or <see langword="null" /> on some failures.</returns>
        public DataTable Calculate_PVs(DataTable dtAltRatings, clsHierarchy hierarchy, colLLCriteria llcs, ColHBlocks hblocks, colScales scales)
        {
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);

            DataTable dtPVs = new DataTable("AltPVs");
            try
            {
                AreAlternativesPVsUpToDate = false;
                bool replacePhantomWithAncestorName = true;
                bool butNoCarets = true;
                List<ClsHBlock> mylevelsBlocks = hblocks.GetList_BlocksInLevel(hierarchy, hierarchy.LevelCount - 2, replacePhantomWithAncestorName, butNoCarets);
                string nameOfDataTable = "AltPVs";
                string mylevelBlockType = "Alternatives";  // this level will always be the one above the lowest level
                string altCounterTag = "AltCounter";
                dtPVs = prv_ConfigureTableColsFromList(mylevelsBlocks, nameOfDataTable, mylevelBlockType, typeof(double), altCounterTag);
                if (Error.ErrorNumber != 0) { return null; };

                // Now fill each row with Alternative's PV for the lowest-level weights in the hierarchy:
                ClsResult lr = new ClsResult();
                double mypv = 0;
                string myverbalvalue = "";
                double ratingValue = 0;
                for (int i = 0; i < LstResults.Count; i++)
                {
                    ClsResult result = LstResults[i];
                    DataRow dr = dtPVs.NewRow();
                    // Row i + 1 skips the header row of dtAltRatings, so ratings must be in the
                    // same order as LstResults.
                    DataRow ratingsRow = dtAltRatings.Rows[i + 1];
                    dr[mylevelBlockType] = ratingsRow[lr.TagAltName];
                    dr[result.TagAltCounter] = ratingsRow[lr.TagAltCounter];
                    dr["HBlockID"] = result.HbLockId;
                    for (int j = 0; j < mylevelsBlocks.Count; j++)
                    {
                        ClsHBlock llBlock = mylevelsBlocks[j];
                        ClsHBlock ancestor = hblocks.Walk_GetNonPhantomAncestor(llBlock.HbLockId, hierarchy);
                        clsLLCriterion llc = llcs.GetLCriterion_ByLLIndex(llBlock.LlIndex);
                        // The scale type comes from the nearest non-phantom ancestor, because
                        // phantom blocks carry no ratings view of their own.
                        ScalesType myscaleType = ancestor.RatingsViewsCollection().PrimaryRatingsView(ancestor.RatingsType).ScaleType;
                        clsScale ratingScale = new clsScale();
                        if (myscaleType == ScalesType.eST_Verbal)
                        {
                            // Unrated cells get the average PV instead of being converted, so a
                            // missing rating neither rewards nor penalizes the alternative.
                            if (Convert.ToString(ratingsRow[j + 2]) == gCONST.WEIGHT_VERBAL_UNRATED)
                            {
                                mypv = gCONST.PV_AVG;
                            }
                            else
                            {
                                myverbalvalue = Convert.ToString(ratingsRow[j + 2]);
                                ratingValue = 0;
                                ratingScale = scales.GetScale(myscaleType, ancestor.ScaleIndexVerbal); // not really needed in this case.
                                mypv = llc.CalcPV(ratingScale, ratingValue, myverbalvalue);
                            }

                        }
                        else
                        {
                            ratingValue = Convert.ToDouble(ratingsRow[j + 2], CultureInfo.InvariantCulture);
                            if (ratingValue == gCONST.WEIGHT_DBL_UNRATED)
                            {
                                mypv = gCONST.PV_AVG;
                            }
                            else
                            {
                                myverbalvalue = "";
                                ratingValue = Convert.ToDouble(ratingsRow[j + 2], CultureInfo.InvariantCulture);
                                ratingScale = scales.GetScale(myscaleType, ancestor.ScaleIndexNumeric);
                                mypv = llc.CalcPV(ratingScale, ratingValue, myverbalvalue);
                            }
                        }
                        dr[j + 2] = mypv;
                    }
                    dtPVs.Rows.Add(dr);
                }
                AreAlternativesPVsUpToDate = true;
                DtPVs = dtPVs.Copy();
                return dtPVs;
            }
            catch (Exception ex)
            {
                this.Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcXFailedS3, "colResults.Calculate_Contributions(dtAltRatings)", "Contributions by Criteria", ex.Message);
                return dtPVs;
            }

        }// end Calculate PVs for external data table


        /// <summary>
        /// Purpose: Calculates the overall decision scores for a matrix of rated alternatives on the
        /// lowest-level criteria in the model and stores them in a list rated alternatives and their
        /// overall scores in this class' list.
        /// </summary>
        /// <returns><see langword="true" /> if successful, <see langword="false" /> otherwise.</returns>
        public bool Calculate_DecisionScores(clsHierarchy hierarchy, colLLCriteria llcs, ColHBlocks hblocks, colScales scales, bool isModelReadyToCalc, ClsCalcParameters calcParms)
        {
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            try
            {
                if (!AreAlternativesLoaded)
                {
                    Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcAlternativesNotLoadedS3, "colResults.CalculateDecisionScores ", "List Empty", "");
                    return false;
                }
                if (!isModelReadyToCalc)
                {
                    Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcModelNotReadyS3, "colResults.CalculateDecisionScores ", "PVs not current, or model disconnected.", "");
                    return false;
                }
                // Assures PVs are up to date:
                if (!llcs.RecalcPriorityVectors(hierarchy, hblocks, scales))
                {
                    Error = llcs.error;
                    return false;
                }
                double mydecScore = 0;
                foreach (ClsResult result in LstResults)
                {
                    int altcounter = result.AltCounter;
                    mydecScore = 0;
                    //cycle through the criteria and alternatives (columnsets and results):
                    foreach (clsLLCriterion llcrit in llcs.GetList_LowestLevelCriteria())
                    {
                        DataRow dr = llcrit.GetAltRatingsRow(altcounter);
                        double weight = llcrit.ModelWeight;
                        double pv;
                        // A TryParse failure leaves pv at 0, so an unparsable PV silently adds
                        // nothing to the score.
                        double.TryParse(dr[llcrit.xmltag_Alt_PV].ToString(), out pv);
                        mydecScore = mydecScore + (weight * pv);
                    }

                    // The score is the sum over lowest-level criteria of ModelWeight × PV, rounded
                    // only at the end to avoid accumulated rounding error.
                    result.DecisionScore = Math.Round(mydecScore, calcParms.ResultsDecimalPlaces);
                }
                AreResultsUpToDate = true;
                return true;
            }
            catch (Exception ex)
            {
                this.Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcXFailedS3, "colResults.CalculateDecisionScores", "decision scores", ex.Message);
                return false;
            }

        }// end CalculateDecisionScores


        /// <summary>
        ///  Purpose: Calculates the decision scores and contributions of the selected weight level weights
        ///  and existing alternatives for a hierarchy model.
        /// </summary>
        /// <returns><see langword="true" /> if successful, <see langword="false" /> otherwise.</returns>
        public bool Calculate_Contributions(clsHierarchy hierarchy, colLLCriteria llcs, ColHBlocks hblocks, colScales scales, bool isModelReadyToCalc, ClsCalcParameters calcParms, DataTable dtPVs)
        {
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            try
            {
                if (!AreAlternativesLoaded)
                {
                    Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcAlternativesNotLoadedS3, "colResults.Calculate_Contributions ", "List Empty", "");
                    return false;
                }
                if (!isModelReadyToCalc)
                {
                    Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcModelNotReadyS3, "colResults.Calculate_Contributions ", "PVs not current, or model disconnected.", "");
                    return false;
                }
 
                string mylevelBlockType;

                int collevel = calcParms.ContributionsLevelIndex; // The level of weights from which names should be taken.
                bool replacePhantomWithAncestorName = true;
                List<ClsHBlock> collevelBlocks = hblocks.GetList_BlocksInLevel(hierarchy, collevel, replacePhantomWithAncestorName, false);

                bool useMiniAWs = true;
                int bottomLLIndex = hierarchy.LevelCount - 1; // defines the index of lowest level objects.
                int mylevel = bottomLLIndex - 1; // defines the index of the lowest line above the lowest-level object.
                bool butNoCarets = false; // butNoCarets is always false in this method.

                List <ClsHBlock> miniBlocks = hblocks.GetList_BlocksInLevel(hierarchy, mylevel, replacePhantomWithAncestorName, butNoCarets);
                string nameOfDataTable = "dtMiniAWs";
                mylevelBlockType = "LevelBlocks";
                DtMiniAWs = prv_ConfigureTableColsFromList(miniBlocks, nameOfDataTable, mylevelBlockType, typeof(double), "");
                if (Error.ErrorNumber != 0) { return false; };

                DataTable dtMyPVs;
                foreach (ClsHBlock xhb in collevelBlocks)
                {
                    // Recalculating from each column-level block fills MiniAccWeight on the mini
                    // blocks with weights relative to that block. They are copied straight away,
                    // because the next iteration overwrites them.
                    if (!hblocks.RecalculateAccumulatedWeights(hierarchy, useMiniAWs, xhb.HbLockId))
                    {
                        Error = hblocks.Error;
                        return false;
                    }
                    DataRow dr = DtMiniAWs.NewRow();
                    dr[mylevelBlockType] = xhb.Name;
                    dr[xhb.XmltagHBlockId] = xhb.HbLockId;
                    for (int i = 0; i < miniBlocks.Count; i++)
                    {
                        dr[DtMiniAWs.Columns[2 + i].ColumnName] = miniBlocks[i].MiniAccWeight;
                    }
                    DtMiniAWs.Rows.Add(dr);
                }
                nameOfDataTable = "dtAVs";
                mylevelBlockType = "Alternatives";
                DtAVs = prv_ConfigureTableColsFromList(collevelBlocks, nameOfDataTable, mylevelBlockType, typeof(double), "");
                nameOfDataTable = "dtMyPVs";
                dtMyPVs = prv_ConfigureTableColsFromList(miniBlocks, nameOfDataTable, mylevelBlockType, typeof(double), "");
                if (Error.ErrorNumber != 0) { return false; };


                for (int i = 0; i < LstResults.Count; i++)
                {
                    ClsResult result = LstResults[i];
                    DataRow dr = DtAVs.NewRow();
                    dr[mylevelBlockType] = result.Name;
                    dr[result.TagAltHbLockId] = result.HbLockId;
                    double[] myPVstar = new double[collevelBlocks.Count];
                    DataRow drp = dtMyPVs.NewRow();
                    drp[mylevelBlockType] = result.Name;
                    drp[result.TagAltHbLockId] = result.HbLockId;


                    for (int j = 0; j < collevelBlocks.Count; j++)
                    {
                        myPVstar[j] = 0;
                    }
                    for (int j = 0; j < miniBlocks.Count; j++)
                    {
                        ClsHBlock bloc = miniBlocks[j];
                        double mypv = llcs.GetLCriterion_ByLLIndex(bloc.LlIndex).GetPV(i);
                        drp[j + 2] = mypv;
                        for (int k = 0; k < collevelBlocks.Count; k++)
                        {
                            // DtMiniAWs row 1 + k skips its header row and gives block k's
                            // accumulated weights. Each PV* entry is the alternative's value
                            // within column block k.
                            double myaggvalue = Convert.ToDouble(DtMiniAWs.Rows[1 + k][2 + j], CultureInfo.InvariantCulture);
                            myPVstar[k] = myPVstar[k] + (myaggvalue * mypv);
                        }
                    }
                    dtMyPVs.Rows.Add(drp);
                    for (int k = 0; k < collevelBlocks.Count; k++)
                    {
                        dr[DtAVs.Columns[2 + k].ColumnName] = myPVstar[k];
                    }
                    DtAVs.Rows.Add(dr);
                }
                DtContributions = this.DtAVs.Copy();
                DtContributions.TableName = "dtContributions";
                for (int i = 0; i < collevelBlocks.Count; i++)
                {
                    ClsHBlock xhb = collevelBlocks[i];
                    for (int j = 1; j < this.LstResults.Count + 1; j++)
                    {
                        DataRow dr = DtContributions.Rows[j];
                        // Multiplying by the block's global AccumulatedWeight turns a local value
                        // into a contribution to the overall score. Rows start at 1 to skip the
                        // header row.
                        dr[i + 2] = Math.Round((Convert.ToDouble(dr[i + 2], CultureInfo.InvariantCulture) * xhb.AccumulatedWeight), calcParms.ResultsDecimalPlaces);
                    }
                }

                AreResultsUpToDate = true;
                return true;
            }
            catch (Exception ex)
            {
                this.Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcXFailedS3, "colResults.Calculate_Contributions", "Contributions by Criteria", ex.Message);
                return false;
            }

        }// end Calculate decision scores and contributions


        /// <summary>
        ///  Purpose: Calculates the decision scores and contributions of the selected weight level weights
        ///  and existing alternatives for a hierarchy model.
        /// </summary>
        /// <returns><see langword="true" /> if successful, <see langword="false" /> otherwise.</returns>
        public bool Calculate_Contributions(clsHierarchy hierarchy, DataTable dtPVs, colLLCriteria llcs, ColHBlocks hblocks, colScales scales, bool isModelReadyToCalc, ClsCalcParameters calcParms )
        {
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            try
            {
                if (!AreAlternativesLoaded)
                {
                    Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcAlternativesNotLoadedS3, "colResults.Calculate_Contributions ", "List Empty", "");
                    return false;
                }
                if (!isModelReadyToCalc)
                {
                    Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcModelNotReadyS3, "colResults.Calculate_Contributions ", "PVs not current, or model disconnected.", "");
                    return false;
                }


                string mylevelBlockType;

                int collevel = calcParms.ContributionsLevelIndex; // The level of weights from which names should be taken.
                bool replacePhantomWithAncestorName = true;
                List<ClsHBlock> collevelBlocks = hblocks.GetList_BlocksInLevel(hierarchy, collevel, replacePhantomWithAncestorName, false);

                bool useMiniAWs = true;
                int bottomLLIndex = hierarchy.LevelCount - 1; // defines the index of lowest level objects.
                int mylevel = bottomLLIndex - 1; // defines the index of the lowest line above the lowest-level object.
                bool butNoCarets = false; // butNoCarets is always false in this method.
 
                List<ClsHBlock> miniBlocks = hblocks.GetList_BlocksInLevel(hierarchy, mylevel, replacePhantomWithAncestorName, butNoCarets);
                string nameOfDataTable = "dtMiniAWs";
                mylevelBlockType = "LevelBlocks";
                DtMiniAWs = prv_ConfigureTableColsFromList(miniBlocks, nameOfDataTable, mylevelBlockType, typeof(double), "");
                if (Error.ErrorNumber != 0) { return false; };

                ClsResult lrslt;
                string myaltCounterTag;
                DataTable dtMyPVs;
                foreach (ClsHBlock xhb in collevelBlocks)
                {
                    if (!hblocks.RecalculateAccumulatedWeights(hierarchy, useMiniAWs, xhb.HbLockId))
                    {
                        Error = hblocks.Error;
                        return false;
                    }
                    DataRow dr = DtMiniAWs.NewRow();
                    dr[mylevelBlockType] = xhb.Name;
                    dr[xhb.XmltagHBlockId] = xhb.HbLockId;
                    for (int i = 0; i < miniBlocks.Count; i++)
                    {
                        dr[DtMiniAWs.Columns[2 + i].ColumnName] = miniBlocks[i].MiniAccWeight;
                    }
                    DtMiniAWs.Rows.Add(dr);
                }
                lrslt = new ClsResult();
                nameOfDataTable = "dtAVs";
                mylevelBlockType = "Alternatives";
                myaltCounterTag = lrslt.TagAltCounter;
                DtAVs = prv_ConfigureTableColsFromList(collevelBlocks, nameOfDataTable, mylevelBlockType, typeof(double), myaltCounterTag);
                DtAVs.Columns.Add(lrslt.TagAltDs, typeof(double));
                string dtName = "dtMyPVs";
                dtMyPVs = prv_ConfigureTableColsFromList(miniBlocks, dtName, mylevelBlockType, typeof(double), myaltCounterTag);
                if (Error.ErrorNumber != 0) { return false; };

                for (int i = 0; i < LstResults.Count; i++)
                {
                    ClsResult result = LstResults[i];
                    DataRow dr = DtAVs.NewRow();
                    dr[mylevelBlockType] = result.Name;
                    dr[myaltCounterTag] = result.AltCounter;
                    double[] myPVstar = new double[collevelBlocks.Count];
                    DataRow drp = dtMyPVs.NewRow();
                    drp[mylevelBlockType] = result.Name;
                    drp[myaltCounterTag] = result.AltCounter;
                    drp["HBlockID"] = result.HbLockId;
                    for (int j = 0; j < collevelBlocks.Count; j++)
                    {
                        myPVstar[j] = 0;
                    }

                    for (int j = 0; j < miniBlocks.Count; j++)
                    {
                        ClsHBlock bloc = miniBlocks[j];
                        // The PVs are read by position from the given table. Row 1 + i skips its
                        // header and column 2 + j assumes the same block order as miniBlocks.
                        double mypv = dtPVs.Rows[1 + i].Field<double>(2 + j);
                        for (int k = 0; k < collevelBlocks.Count; k++)
                        {
                            double myaggvalue = Convert.ToDouble(DtMiniAWs.Rows[1 + k][2 + j], CultureInfo.InvariantCulture);
                            myPVstar[k] = myPVstar[k] + (myaggvalue * mypv);
                        }
                    }
                    dtMyPVs.Rows.Add(drp);
                    for (int k = 0; k < collevelBlocks.Count; k++)
                    {
                        dr[DtAVs.Columns[2 + k].ColumnName] = myPVstar[k];
                    }
                    dr[DtAVs.Columns["HBlockID"]] = result.HbLockId;
                    DtAVs.Rows.Add(dr);

                }

                DtContributions = this.DtAVs.Copy();
                DtContributions.TableName =  "dtContributions";
                for (int i = 0; i < collevelBlocks.Count; i++)
                {
                    ClsHBlock xhb = collevelBlocks[i];
                    for (int j = 1; j < this.LstResults.Count+1; j++)
                    {
                        DataRow dr = DtContributions.Rows[j];
                        dr[i + 2] = Math.Round((Convert.ToDouble(dr[i + 2], CultureInfo.InvariantCulture) * xhb.AccumulatedWeight), calcParms.ResultsDecimalPlaces);
                    }
                }
                for (int i = 1; i < this.LstResults.Count + 1; i++)
                {
                    DataRow dr = DtContributions.Rows[i];
                    dr[lrslt.TagAltDs] = 0;
                    for (int j = 0; j < collevelBlocks.Count; j++)
                    {
                        // The decision score is the sum of the rounded contributions, so it can
                        // differ in its last digit from the weighted sum computed in
                        // Calculate_DecisionScores.
                        dr[lrslt.TagAltDs] = Convert.ToDouble(dr[lrslt.TagAltDs]) + Convert.ToDouble(dr[j + 2], CultureInfo.InvariantCulture);
                    }
                    dr[lrslt.TagAltDs] = Math.Round(Convert.ToDouble(dr[lrslt.TagAltDs], CultureInfo.InvariantCulture), calcParms.ResultsDecimalPlaces);
                    // Row i of DtContributions corresponds to LstResults[i - 1] because of the
                    // header row.
                    this.LstResults[i - 1].DecisionScore = Convert.ToDouble(dr[lrslt.TagAltDs], CultureInfo.InvariantCulture);
                }


                AreResultsUpToDate = true;
                return true;
            }
            catch (Exception ex)
            {
                this.Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcXFailedS3, "colResults.Calculate_Contributions", "Contributions by Criteria", ex.Message);
                return false;
            }

        }// end Calculate decision scores and contributions with dtPVs from an external AHP set of rated altenatives on the lowest-level.

        /// <summary>
        /// Calculates the sensitivity to weights. The rank number may be given as 1 (default), 2 or 3 to represent the
        /// row with the highest (1), second (2), or lowest (3) decision score.  All alternatives must have scores such that
        /// the value of 3 is a valid choice, even if the result set contains only one or two alternatives.
        /// </summary>
        /// <returns>DataTable.</returns>
        public DataTable Calculate_SensitivityToWeights(clsHierarchy hierarchy, colLLCriteria llcs, ColHBlocks hblocks, colScales scales, bool isModelReadyToCalc, ClsCalcParameters calcParms, int rank = 1)
        {
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            DataTable sensitiveWtsdt = new DataTable("SensitivityToWeights");
            try
            {
                List<ClsResult> sortedResults = (from x in LstResults orderby x.DecisionScore descending select x).ToList();
                int altRank = rank;
                if (altRank < 1 || altRank > LstResults.Count)
                {
                    altRank = 1;
                }
                // The descending sort puts rank 1 at index 0. An out-of-range rank falls back to
                // 1. An empty LstResults throws here before the loaded check and ends in the outer
                // catch.
                int topAltCounter = sortedResults[altRank-1].AltCounter;// assumes list is sorted correctly!

                if (!AreAlternativesLoaded)
                {

                    Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcAlternativesNotLoadedS3, "colResults.CalculateSensitivityToWeights ", "List Empty", "");
                    return sensitiveWtsdt;
                }
                if (!isModelReadyToCalc)
                {
                    Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcModelNotReadyS3, "colResults.CalculateSensitivityToWeights ", "PVs not current, or model disconnected.", "");
                    return sensitiveWtsdt;
                }


                // Set up the data table to hold sensitivity data
                DataColumn[] mycolset = {
                                            new DataColumn("WeightCounter", typeof(Int32)), //0
                                            new DataColumn("WeightID", typeof(string)),//1
                                            new DataColumn("Criterion", typeof(string)),//2
                                            new DataColumn("CriterionHBlockID", typeof(Int32)),//3
                                            new DataColumn("SubCriterion", typeof(string)),//4
                                            new DataColumn("SubCriterionHBlockID", typeof(Int32)),//5
                                            new DataColumn("RatingType", typeof(string)),//6
                                            new DataColumn("ScaleType", typeof(string)),//7
                                            new DataColumn("WeightValue", typeof(string)),//8
                                            new DataColumn("RawWeightValue", typeof(string)),//9  // Raw weight value is WeightItem._Wt in EMDS
                                            new DataColumn("PriorityValue", typeof(double)),//10 // Local Weight Value is Weight.PV in EMDS
                                            new DataColumn("Criticality%", typeof(double)),//11
                                            new DataColumn("UsurperAltID", typeof(Int32)),//12
                                            new DataColumn("UsurperOID", typeof(string)),//13 
                                            new DataColumn("UsurperName", typeof(string)),//14
                                            new DataColumn("CrossOverWeight", typeof(string))//15
                };
                sensitiveWtsdt.Columns.AddRange(mycolset);


                int weightCounter = -1;
                Console.WriteLine("Starting Calculate_SensitivityToWeights...");

                //cycle through lowest-level criteria and their subcriteria:
                List<ClsHBlock> parentCriteria = hblocks.GetList_AllCriteria(-1, hierarchy, true).Where(x => x.HbLockCell.Level < hierarchy.LevelCount - 2 && x.ChildCount > 1).ToList();
                foreach (ClsHBlock criterion in parentCriteria)
                {
                    clsScale myscale = scales.GetScale(ScalesType.eST_Numeric, criterion.ScaleIndexNumeric);

                    double minVal = myscale.Min;
                    double maxVal = myscale.Max;
                    // Cycle through the weights on this subcriterion:
                    for (int wi = 0; wi < criterion.ChildCount; wi++)
                    {
                        weightCounter++;
                        DataRow dr = sensitiveWtsdt.NewRow();
                        dr["WeightCounter"] = weightCounter;
                        dr["Criterion"] = criterion.Name.Trim();
                        dr["CriterionHBlockID"] = criterion.HbLockId;
                        ClsHBlock subcriterion = hblocks.GetSubCriterionByChildCounter(criterion.HbLockId, wi);
                        // The WeightID joins the two ids zero-padded to four digits, so criterion
                        // 12 with subcriterion 7 gives "00120007".
                        dr["WeightID"] = $"{criterion.HbLockId:0000}{subcriterion.HbLockId:0000}";

                        dr["SubCriterion"] = subcriterion.Name.Trim();
                        dr["SubCriterionHBlockID"] = subcriterion.HbLockId;
                        dr["RatingType"] = criterion.RatingsType.ToString();
                        ScalesType primaryScaleType = criterion.RatingsViewsCollection().PrimaryScaleType;
                        dr["ScaleType"] = primaryScaleType.ToString();
                        ClsPriority myPriority = criterion.WPriorities.GetSubCriterionPriority(subcriterion.HbLockId);
                        switch (primaryScaleType)
                        {
                            case ScalesType.eST_Verbal:
                                dr["WeightValue"] = myPriority.WeightVerbal;
                                break;
                            case ScalesType.eST_Pairwise:
                                dr["WeightValue"] = "{pairwise}";
                                break;
                            default:
                                dr["WeightValue"] = myPriority.WeightNumeric;
                                break;
                        }
                        // The raw weight is saved here so it can be restored after the min/max
                        // probes below. Every early return between here and the restore leaves the
                        // weight at a scale extreme.
                        double oldRawWt = myPriority.WeightNumeric;
                        dr["RawWeightValue"] = oldRawWt;
                        double oldPv = myPriority.Pv;
                        dr["PriorityValue"] = Math.Round(oldPv, calcParms.ResultsDecimalPlaces);

                        Console.WriteLine("   Calculate_SensitivityToWeights ({0} - {1}) [{2}-{3}] with pv {4:0.000} and RawWeight {5}.",  criterion.HbLockId, wi, criterion.Name.Trim(), subcriterion.Name.Trim(), oldPv, oldRawWt.ToString(CultureInfo.InvariantCulture));

                        double xmin = gCONST.PV_DEFAULT_DBL;
                        double xmax = gCONST.PV_DEFAULT_DBL;
                        const Int32 iMax = 2;
                        double[,] pvstar = new double[iMax, LstResults.Count];
                        // Pass 0 sets the weight to the scale minimum and pass 1 to the maximum.
                        // Each pass records the sibling PV that results (xmin/xmax) and every
                        // alternative's score, giving two points per alternative for a straight
                        // line.
                        for (int minmax = 0; minmax < iMax; minmax++)
                        {
                            // Set the weight of interest at the extreme of interest:
                            if (minmax == 0) { myPriority.WeightNumeric = minVal; };
                            if (minmax == 1) { myPriority.WeightNumeric = maxVal; };
                            // Recalculate the tree:
                            if (!hblocks.RecalculateAccumulatedWeights(hierarchy, false, hierarchy.GoalHBlockID))
                            {
                                Error = hblocks.Error;
                                return sensitiveWtsdt;
                            }
                            if (minmax == 0) { xmin = criterion.WPriorities.WeightsPriorities[wi].Pv; }
                            else if (minmax == 1) { xmax = criterion.WPriorities.WeightsPriorities[wi].Pv; }

                            llcs.GetModelWeights(hblocks);
                            if (!llcs.SetModelWeights(hblocks))
                            {
                                Error = llcs.error;
                                return sensitiveWtsdt;
                            }
                            llcs.GetModelWeights(hblocks);


                            // Recalculate scores:
                            double mydecScore = 0;
                            try
                            {
                                foreach (ClsResult result in LstResults)
                                {                                    
                                    int iAlt = result.AltCounter;
                                    mydecScore = 0;
                                    // Advance through the rows in the data table holding pvs for this alternative:
                                    foreach (clsLLCriterion llcrit in llcs.GetList_LowestLevelCriteria())
                                    {
                                        // The PV row is found by AltCounter rather than by
                                        // position, so DtPVs must have been filled beforehand (by
                                        // Calculate_PVs) with the same counters.
                                        DataRow drowpvs = DtPVs.Rows.Cast<DataRow>().Where(x => x["AltCounter"].ToString() == iAlt.ToString()).ToList()[0];
                                        double weight = llcrit.ModelWeight;


                                        // Row 0 is the header row holding HBlockIDs. Its columns
                                        // are searched for llcrit.HBIndex to find which column
                                        // holds this criterion's PV.
                                        DataRow drpvs0 = DtPVs.Rows[0];
                                        int pvColumn = gCONST.NOT_FOUND_INT;
                                        double pv;
                                        for (int i=0; i< DtPVs.Columns.Count; i++)
                                        {
                                            int headerHBIndex;
                                            int.TryParse(drpvs0[i].ToString(), out headerHBIndex);
                                            if ( headerHBIndex == llcrit.HBIndex)
                                            {
                                                pvColumn = i;
                                                break;
                                            } 
                                        }

                                        if (iAlt == 0)
                                        {
                                            Console.WriteLine("       Model weight for i={0} and LLindex {1} [{3}] = {2}.", minmax, llcrit.LLIndex, Math.Round(weight, 3), llcrit.LCName.Trim());
                                        }
                                        
                                        // If no header cell matched, pvColumn stays NOT_FOUND_INT and
                                        // the indexer throws. The inner catch reports this.
                                        double.TryParse(drowpvs[pvColumn].ToString(), out pv);
                                        mydecScore = mydecScore + (weight * pv);
                                    }
                                    // AltCounter is used as the array index, so counters must run
                                    // from 0 to Count - 1.
                                    pvstar[minmax, iAlt] = mydecScore;
                                    Console.WriteLine("       decision score for iAltCounter={0}  [{2}] = {1:0.000}.", iAlt, mydecScore, result.Name);
                                }
                            }
                            catch (Exception ex)
                            {
                                this.Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcXFailedS3, "colResults.CalculateSensitivityToWeights", "recalculating decision scores for weight extremes", ex.Message);
                                return sensitiveWtsdt;
                            }

                        } // end for minmax 
                        // Find the intersection.
                        // Create model for curves based on the decision scores for the alternative at the requested rank and other results at min and max weight values:
                        ColCurves curves = new ColCurves();
                        for (int lr = 0; lr < LstResults.Count; lr++)
                        {
                            // Each alternative's score is taken as linear in the subcriterion's PV
                            // between the two probe points. For example, scores 0.4 at PV 0.1 and
                            // 0.6 at PV 0.5 give a slope of 0.5.
                            ClsCurve curve = new ClsCurve(lr, xmin, pvstar[0, lr], xmax, pvstar[1, lr]);
                            curves.Add(lr, curve);
                        }
                        Dictionary<int, PointD> intersections = curves.IntersectManyLines(topAltCounter);
                        Dictionary<int, double> deltaPvs = new Dictionary<int, double>();
                        double deltaPv = 0;
                        // Hold all the top candidates for corner condition:
                        for (int ialt = 0;ialt < intersections.Count; ialt++)
                        {
                            PointD myp = intersections[ialt];
                            if (myp.IsEverywhere) { deltaPv = 0; };
                            // Criticality is the distance in PV from the current value to the
                            // crossover with the top alternative. For example, old PV 0.30 and
                            // crossover 0.42 give 0.12, reported as 12%. A crossover at infinity
                            // gets the absolute value of DEFAULT_DBL as a sentinel.
                            deltaPv = myp.IsAtInfinity ?  Math.Abs(gCONST.DEFAULT_DBL)  : Math.Abs(oldPv - myp.X);
                            deltaPvs.Add(ialt, deltaPv);

                            ClsResult myresult = LstResults[ialt];
                            Int32 iAltCounter = myresult.AltCounter;
                            string sAltName = myresult.Name.Trim();
                            
                            Console.WriteLine($" Criticality for ialt={ialt} (iAltCounter :{iAltCounter}, Name: {sAltName} ) = {deltaPv:0.000}");
                        }
                        // sort
                        List<KeyValuePair<int,double>> mydeltaPvs = deltaPvs.ToList();
                        // After the ascending sort, the nearest crossover comes first. The top
                        // alternative compared with itself is skipped by taking the next entry,
                        // which needs at least two alternatives.
                        mydeltaPvs.Sort((x, y) => x.Value.CompareTo(y.Value));
                        int iAltUsurper = mydeltaPvs[0].Key;
                        if(iAltUsurper == topAltCounter)
                        {
                            iAltUsurper = mydeltaPvs[1].Key;
                        }
                        ClsResult uresult = this.LstResults.FindAll(x => x.AltCounter == iAltUsurper)[0];
                        string myAltName = uresult.Name;
                        string myAltXid = uresult.AltXid;

                        // The sentinel match means no alternative ever overtakes the top one
                        // within the line model.
                        if (deltaPvs[iAltUsurper] == Math.Abs(gCONST.DEFAULT_DBL) )
                        {
                            // infinite weight change:
                            dr["Criticality%"] = Math.Round(gCONST.PV_MAX, calcParms.ResultsDecimalPlaces);
                            dr["UsurperAltID"] = gCONST.NOT_FOUND_INT;
                            dr["UsurperName"] = "No Usurper exists";
                            double myXpoint = intersections[iAltUsurper].X;
                            dr["CrossOverWeight"] = "infinite weight value";
                        }
                        else
                        {
                            // use double precision for intersection calcs
                            dr["Criticality%"] = Math.Round((100 * deltaPvs[iAltUsurper]), calcParms.ResultsDecimalPlaces);
                            dr["UsurperAltID"] = iAltUsurper;
                            dr["UsurperOID"] = myAltXid;
                            dr["UsurperName"] = myAltName;
                            double myXpoint = intersections[iAltUsurper].X;
                            dr["CrossOverWeight"] = criterion.GetPrimaryScaleWeightValuebyPv(scales, wi, myXpoint, calcParms);
                        }

                        sensitiveWtsdt.Rows.Add(dr);
                        //reset numeric weights
                        myPriority.WeightNumeric = oldRawWt;
                        if (!hblocks.RecalculateAccumulatedWeights(hierarchy, false, hierarchy.GoalHBlockID))
                        {
                            Error = hblocks.Error;
                            return sensitiveWtsdt;
                        }
                        if (!llcs.SetModelWeights(hblocks))
                        {
                            Error = llcs.error;
                            return sensitiveWtsdt;
                        }
                        llcs.GetModelWeights(hblocks);

                    }// end for wi -> i.e. all the weights in this criterion!
                }// end foreach criterion
                // Sort the results 1-by-1 by all criticalities:
                DataView dv = sensitiveWtsdt.DefaultView;
                // Ascending sort, so the weights whose small changes flip the ranking come first.
                dv.Sort = "Criticality%";
                sensitiveWtsdt = dv.ToTable();

                return sensitiveWtsdt;
            }
            catch (Exception ex)
            {
                this.Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcXFailedS3, "colResults.CalculateSensitivityToWeights", "main try catch for method", ex.Message);
                return sensitiveWtsdt;
            }

        }// end Calculate_SensitivityToWeights


        /// <summary>
        /// Cleans the alternatives table for output to EMDS, for existing objectives. Pass in the 
        /// a local data table of alternatives and a new name
        /// Only use this method if alternatives exist in EMDS and they have been loaded into a table in some way, so that this
        /// table is to be returned with corresponding evaluations.  The input table of alternatives must contain the exact rows and columns
        /// (or more columns) required by EMDS.  Call from the tool manager's OnAnalysisCompleted method.  We assume that this table has already
        /// been cleaned of possible redundant column names.
        /// </summary>
        /// <param name="dtAlts">The local data table.</param>
        /// <param name="oTableName">New name of this table.</param>
        /// <returns>A data table for return to the wrapper class in EMDS.</returns>
        public DataTable CleanForOutputToEmds(DataTable dtAlts, string oTableName = "Alternatives table")
        {
            bool oUseNonNumericColumnNames = false;  // Actually, the user runtime selects whether this should be true or false for an executable, but this project 
            //  only works to UseNonNumericColumnNames, so this will only take effect should  SIMILE work in the future.


            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            DataTable dtAlternatives = new DataTable(oTableName);
            ClsResult lr = new ClsResult();
            ClsMappingTable IdMappingTable = new ClsMappingTable();
            try
            {
                dtAlternatives = dtAlts.Copy();

                DataColumnCollection columns = dtAlternatives.Columns;
                // check for existence of OID column:
                if (!columns.Contains(IdMappingTable.TagOid))
                {
                    dtAlternatives.Columns.Add(IdMappingTable.TagOid, typeof(int)).SetOrdinal(0);
                }
                for (int i = 0; i < LstResults.Count; i++)
                {
                    // The row is found by its AltCounter, so header rows and sorted tables both work:
                    DataRow dr = dtAlternatives.Select(lr.TagAltCounter + " = " + i)[0];
                    int iOutValue;
                    ClsResult lresult = GetResult_ByAltCounter(i);
                    // Uses the external id when it is numeric, otherwise the counter.
                    dr[IdMappingTable.TagOid] = int.TryParse(lresult.AltXid, out iOutValue)? iOutValue: i;
                }
                if (oUseNonNumericColumnNames) // NOTE: THis executable will not properly execute if oUseNonNumericColumnNames = true!!
                {
                    DataRow dr = dtAlternatives.Rows[0];
                    if (columns.Contains(lr.TagAltCounter) && (Convert.ToInt32(dr[lr.TagAltCounter], CultureInfo.InvariantCulture) == gCONST.NOT_APPLICABLE))
                    {
                        // EMDS does not like a property column to have a header row label with no letters in the string.  Therefore, I have changed a numerical 
                        // property column header to a string when this option is selected.  Default, so that the executable will work simultaneously with 
                        // EMs and SIMILE (however, SIMILE does not import these to iGrids, although[??] it does calculate correctly with the returned property values.)
                        
                        for (int i = 0; i < dtAlternatives.Columns.Count; i++)
                        {
                            int ichk;
                            if (int.TryParse(dr[i].ToString(), out ichk))
                            {
                                if (ichk > 0)
                                {
                                    columns[i].ColumnName = ichk.ToString() + "__"; // This will convert all the numerical named property columns to non-numerical names before returning the table to EMDS.
                                }
                            }
                        }
                    }
                }
                if (columns.Contains(lr.TagAltCounter))
                {
                    // Remove the first row of the original alternatives table (cannot have property values that are not numerical in EMDS.)  Check that 
                    // the entry is not already a usable entry and has not been deleted in the original table, before deleting it here:
                    DataRow dr = dtAlternatives.Rows[0];
                    // Only the header row marked NOT_APPLICABLE is removed, because EMDS needs
                    // numeric property values.
                    if (Convert.ToInt32(dr[lr.TagAltCounter]) == gCONST.NOT_APPLICABLE) { dr.Delete(); };
                    dtAlternatives.Columns.Remove(lr.TagAltCounter);
                }
                // The EMs.DLL has already prepared the columns list in the imported AHP file, so we renamethe Alternatives columnn for export to the AHP:
                if (columns.Contains(TagAlternatives) )
                {
                    // Renamed so the AHP import expects "DisplayName".
                    dtAlternatives.Columns[TagAlternatives].ColumnName = "DisplayName";
                } 
               
                return dtAlternatives;
            }
            catch (Exception ex)
            {
                this.Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcXFailedS3, "colResults.Calculate_Contributions", "Readying " + oTableName + " for return to external app ", ex.Message);
                return dtAlternatives;
            }

        }//end CleanForOutputToEmds

        /// <summary>
        /// Configures the table columns from a list of hierarchy blocks.
        /// </summary>
        /// <param name="colList">The col list.</param>
        /// <param name="nameofTable">The nameof table.</param>
        /// <param name="rowBlockType">Type of the row block.</param>
        /// <param name="maindatatype">The maindatatype.</param>
        /// <param name="nameCol2">The name col2.</param>
        /// <returns>DataTable.</returns>
        private DataTable prv_ConfigureTableColsFromList(List<ClsHBlock> colList, string nameofTable, string rowBlockType, System.Type maindatatype, string nameCol2 = "")
        {
            // Only used to read the default HBlockID tag name when nameCol2 is empty.
            ClsHBlock x = new ClsHBlock();
            if (string.IsNullOrEmpty(nameofTable))
            {
                nameofTable = "dtUnknown";
            }

            string col1 = rowBlockType;
            string col2 = nameCol2;
            if (string.IsNullOrEmpty(nameCol2))
            {
                col2 = x.XmltagHBlockId;
            }

            DataTable dtx = new DataTable(nameofTable);
            try
            {
                DataColumn[] newcols_LK = { new DataColumn(col1, typeof(string)), new DataColumn(col2, typeof(Int32)) };
                dtx.Columns.AddRange(newcols_LK);

                foreach (ClsHBlock hb in colList)
                {
                    string mycol = hb.Name;
                    if (string.IsNullOrEmpty(mycol.Trim()))
                    {
                        mycol = "<phantom>";
                    }
                    // A duplicate or blank block name gets "***" and then digits appended until it
                    // is unique. The digits build on each other, so a second "A" tries "A***1",
                    // then "A***12", and so on.
                    if (dtx.Columns.Contains(mycol))
                    {
                        mycol = mycol + "***";
                        for (int i = 1; i < colList.Count; i++)
                        {
                            mycol = mycol + i.ToString();
                            if (!dtx.Columns.Contains(mycol))
                            {
                                break;
                            }
                        }
                    }
                    if (maindatatype == typeof(double))
                    {
                        dtx.Columns.Add(mycol, typeof(double));
                    };
                    if (maindatatype == typeof(Int32))
                    {
                        dtx.Columns.Add(mycol, typeof(Int32));
                    };
                    if (maindatatype == typeof(bool))
                    {
                        dtx.Columns.Add(mycol, typeof(bool));
                    };
                    // An unlisted maindatatype still gets a column, typed double, so every block
                    // keeps its slot and the ordinal offsets stay valid.
                    if (!dtx.Columns.Contains(mycol))
                    {
                        dtx.Columns.Add(mycol, typeof(double));
                    }
                }
                // HBlockID is appended after the block columns when neither col2 nor a block name
                // already took it, so it does not shift the block columns that start at ordinal 2.
                if (dtx.Columns["HBlockID"] == null)
                {
                    dtx.Columns.Add("HBlockID", typeof(Int32));
                }

                // Every table built here starts with this header row, so data rows begin at
                // Rows[1]; callers read Rows[1 + k] and Rows[i + 1] for that reason, and header
                // cells hold HBlockIDs instead of values.
                DataRow dr = dtx.NewRow();
                // Block columns start at ordinal 2 because col1 (row label) and col2 (counter or
                // HBlockID) come first; callers index data with [j + 2] on this layout.
                int mycols = 2; // index of position on the row before the list of blocks starts which is a fixed column width, 1 plus label on col 0.
                dr[col1] = "HBlockIDs >>";
                dr[col2] = gCONST.NOT_APPLICABLE;
                for (int i = 0; i < colList.Count; i++)
                {
                    ClsHBlock ukBlock = colList[i];
                    string tagName = dtx.Columns[mycols + i].ColumnName;
                    dr[tagName] = ukBlock.HbLockId;
                }
                dtx.Rows.Add(dr);
            }
            catch (Exception ex)
            {
                // On failure, the partly built table is still returned. Callers check
                // Error.ErrorNumber to find out whether it is complete.
                this.Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcXFailedS3, "prvConfigureTableColsFromList", "Accumalted Values", ex.Message);
            }
            return dtx;
        }
    }
}
