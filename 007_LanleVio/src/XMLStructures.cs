/*
 * Declares the enums used for model structure: curve shapes, scale kinds, rule kinds, rating
 * methods, slope signs, weighting and preference techniques, and the error code list. Members with
 * explicit numbers keep those integers. The rest, including every EnValnevikErrCodes member, are
 * numbered by position, so inserting a member in the middle renumbers all that follow.
 */
using System.Runtime;

namespace LanleVio
{
    enum CurveTypes
    {
        /// <summary>
        /// Undefined is 0, so an unset CurveTypes field reads as Undefined.
        /// </summary>
        Undefined = 0,
        Linear = 1,
        Exponential = 2,
        Cutom = 3
    }
    enum ScalesType
    {
        eST_Graphic = 0,
        eST_Numeric = 1,
        eST_Verbal = 2,
        eST_Pairwise = 3,
        eST_None = 4,
        eST_Undefined = 5
    }
    enum RuleTypes
    {
        SimpleRule = 0,
        IfThenRule = 1
    }
    enum RatingTypes
    {
        /// <summary>
        /// Numbering starts at 1, so default(RatingTypes) is 0, which names no member.
        /// </summary>
        eSRT_Direct_Rating = 1,
        eSRT_Pairwise_Rating = 2,
        eSRT_Abbreviated_Rating = 3
    }
    public enum SlopeValues
    {
        /// <summary>
        /// The values -1 and 1 let a cast to int act directly as a sign multiplier.
        /// </summary>
        eSV_Negative = -1,
        eSV_Postive = 1
    }

    enum enLCTechnique
    {
        SMART,
        AHP
    }

    enum enPreferenceTechnique
    {
        Weights,
        Tradeoffs
    }


    /// <summary>
    /// Counted from 0 by position: CercNoError is 0, CercUnknownError is 1 and so on down the list.
    /// </summary>
    public enum EnValnevikErrCodes
    {
        CercNoError,
        CercUnknownError,
        CercNotYetImplementedS1,
        CercErrorValnevikErrorFailure,
        CercErrorValnevikErrCodeUnkownS1,

        // model not loaded
        CercModelNotloadedS1,
        CercXmlLoadValnevik5FileFailEx1S,

        // XML load section error checking
        CercXmlLoadXmlParseFailEx1S,
        CercXmlLoadHierarchyError2P,
        CercXmlLoadLevelError2P,
        CercXmlLoadLevelsError2P,
        CercXmlLoadRectError2P,
        CercXmlLoadHBlockErrorExS1,
        CercXmlLoadHBlocksError2P,
        CercXmlLoadScaleErrorExS1,
        CercXmlLoadScalesErrorExC1,
        CercXmlLoadLlCriterionErrorExS1,
        CercXmlLoadNoteError2P,
        CercXmlLoadNotesError2P,

        // datastructures
        CercDatastructConstructorFailEx1S,
        CercDatastructListFindFailEx1S,
        /// <summary>
        /// The two members on this line still take consecutive values, one each.
        /// </summary>
        CercScales0RangeS3, CercScalesNoItemsS2,
        CercScaleNoMatchFoundS3,
        CercMethodFailedEx,
        CercMethodInvalidparamsS3,
        CercMemberNotfoundS3,
        CercScaleLevelNotFoundS2,
        CercCalcValuefunctionEx,
        CercCalcInversevaluefunctionEx,
        CercCalcPvFailedS2,
        CercCalcInvpvFailedS2,
        CercCalcXFailedS3,
        CercWalkFailedS3,
        CercCalcModelNotReadyS3,
        CercCalcAlternativesNotLoadedS3,
        CercElementNotsavedS3,
        CercCurveConstructS2,

        //notready error checking: requested results not uptodate
        CercNotreadyRequestedAltsNotloadedS3,
        CercNotreadyRequiredcalculationsNotPerformedS3,
        CercNotreadyRequestedresultsNotNotuptodateS3,
        CercNotreadyMappingtableIssueS3
    }
}
