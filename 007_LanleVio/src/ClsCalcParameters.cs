/*
 * Collects the calculation options for a run: output precision, whether alternatives come from an
 * external source, and the targets for contribution and tradeoff results. Defaults come from the
 * field initializers and the parameterless constructor. The list constructor keeps those defaults
 * and overwrites only the options found in an EMDS parameter list. Conversion reports failure
 * through Error and its bool result rather than by throwing.
 */
using System;
using System.Collections.Generic;

namespace LanleVio;

internal class ClsCalcParameters
{
    public int ContributionsLevelIndex = 1; //default to level 1... 
    public int ContributionsTargetHBlockId;
    public EMDSErrorInfo Error = new();
    public int ResultsDecimalPlaces = 3;
    /// <summary>
    /// The conversion does not read ResultsScaleType or ResultsScaleTypedIndex, so both keep these
    /// defaults.
    /// </summary>
    public ScalesType ResultsScaleType = ScalesType.eST_Numeric;

    public int ResultsScaleTypedIndex;
    public string TagContributionsLevelIndex = "Contributions_LevelIndex";
    public string TagContributionsTargetHBlock = "Contributions_TargetHBlock";
    public string TagResultsDecimalPlaces = "Results_Decimal_places";
    public string TagResultsScaleType = "Results_ScaleType";
    public string TagResultsScaleTypedIndex = "Results_ScaleTypedIndex";


    public string TagResultsUseXAlts = "Results_UseExternalAlts";
    public string TagTradeoffsReferenceLcIndex = "Tradeoffs_ReferenceLCIndex";
    public int TradeoffsReferenceLcIndex; //corresponds to hblock SlotIndex for this design.
    public bool UseExternalAlternatives = true;
    public ClsCalcParameters()
    {
        Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        ResultsScaleType = ScalesType.eST_Numeric;
        ResultsScaleTypedIndex = 0;
        ResultsDecimalPlaces = 3;
        ContributionsTargetHBlockId = 0;
        ContributionsLevelIndex = 1;
        TradeoffsReferenceLcIndex = 0;
    }

    /// <summary>
    /// The conversion's bool result is dropped here, so callers learn of a failure only from Error.
    /// </summary>
    public ClsCalcParameters(List<EMDSParameter_VALNEVIK> parameters)
    {
        Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        PrvConvertemdsParameterstoCalcParametrs(parameters);
    }

    internal bool PrvConvertemdsParameterstoCalcParametrs(List<EMDSParameter_VALNEVIK> parameters)
    {
        Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        bool ret;
        try
        {
            int iParm = gCONST.NOT_FOUND_INT;
            // Parameters are visited in list order, so when the same option appears twice the
            // later one wins. A null list throws inside the try and the method returns false.
            foreach (EMDSParameter_VALNEVIK p in parameters)
            {
                iParm = gCONST.NOT_FOUND_INT;
                // Only engine-option and results-option parameter types are read; any other type,
                // and any topic not listed in the switches, is ignored.
                if (p.ParemType == cdpparamtypes.cdppt_engineoptions)
                {
                    switch ((cdppt_engoptions)p.modelTopicID)
                    {
                        case cdppt_engoptions.cdppt_eos_altsSourceext:
                            // Values are parsed from their string form. Text that is not a valid
                            // bool or int leaves the current setting, so "abc" for output
                            // precision keeps 3.
                            if (bool.TryParse(p.Value.ToString(), out bool useExtAlts))
                            {
                                UseExternalAlternatives = useExtAlts;
                            }

                            break;
                        case cdppt_engoptions.cdppt_eos_outputprecision:
                            if (int.TryParse(p.Value.ToString(), out iParm))
                            {
                                ResultsDecimalPlaces = iParm;
                            }

                            break;
                        default:
                            break;
                    }
                }

                if (p.ParemType == cdpparamtypes.cdppt_resultsoptions)
                {
                    switch ((cdppt_resoptions)p.modelTopicID)
                    {
                        case cdppt_resoptions.cdppt_ros_contributions_TargetBlock:
                            // The target block comes from the parameter's HBlockID, not from its
                            // Value.
                            ContributionsTargetHBlockId = p.HBlockID;
                            break;
                        case cdppt_resoptions.cdppt_ros_contributions_SourceLevelID:
                            if (int.TryParse(p.Value.ToString(), out iParm))
                            {
                                ContributionsLevelIndex = iParm;
                            }

                            break;
                        case cdppt_resoptions.cdppt_ros_tradeoffs_HBlockID:
                            if (int.TryParse(p.Value.ToString(), out iParm))
                            {
                                TradeoffsReferenceLcIndex = iParm;
                            }

                            break;
                        default:
                            break;
                    }
                }
            }

            ret = true;
        }
        catch (Exception ex)
        {
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMethodFailedEx, ex);
            ret = false;
        }

        return ret;
    }
}
