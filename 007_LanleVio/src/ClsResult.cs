/*
 * Holds the outcome for one alternative: its identity, its decision score and whether all rules
 * were satisfied. Its constructors mirror the sources of ClsAlternative: a default, a copy of an
 * existing alternative, a row of an external table, or a name and identifier. The mapping table's
 * GetEmptyTable also reads TagAltName and TagAltIndex from here as field names.
 */
using System;
using System.Data;

namespace LanleVio;

/// <summary>
/// Class handles results for one alternative
/// </summary>
internal class ClsResult
{
    public int VerticalPosition;
    public EMDSErrorInfo Error = new();
    public string TagAltCounter = "AltCounter";
    public string TagAltDs = "DecisionScore";
    public string TagAltHbLockId = "HBLockID";
    public string TagAltIndex = "AltIndex";
    public string TagAltName = "Name";
    public string TagAltPassRules = "AreAllRulesSatisfied";
    public string TagAltXid = "AltXID";

    /// <summary>
    /// constructor
    /// </summary>
    public ClsResult()
    {
        Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        Name = "";
        AltIndex = gCONST.NOT_SET_YET;
        AltCounter = gCONST.NOT_SET_YET;
        HbLockId = gCONST.NOT_SET_YET;
        AltXid = "";
        DecisionScore = gCONST.DEFAULT_DBL;
        // A blank result starts as satisfying all rules, while results built from an alternative,
        // a row or a name start with AreAllRulesSatisfied false.
        AreAllRulesSatisfied = true;
    }
    /// <summary>
    /// constructor.
    /// </summary>
    /// <param name="alt"> source alt as defined in hblockEngineStructure.xml</param>
    public ClsResult(ClsAlternative alt)
    {
        Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        Name = alt.Name;
        AltIndex = alt.AltIndex;
        AltCounter = alt.AltCounter;
        HbLockId = alt.HbLockId;
        AltXid = alt.AltXid;
        DecisionScore = gCONST.DEFAULT_DBL;
        AreAllRulesSatisfied = false;
    }

    /// <summary>
    /// CONSTRUCTOR using externally supplied alternatives
    /// </summary>
    /// <param name="iAltCounter"></param>
    /// <param name="drXAlt"></param>
    public ClsResult(int iAltCounter, DataRow drXAlt)
    {
        Name = drXAlt[TagAltName].ToString();
        AltIndex = Convert.ToInt32(drXAlt[TagAltIndex].ToString());
        AltCounter = iAltCounter;
    }
    /// <summary>
    /// Constructor CONSTRUCTOR using externally supplied alternatives
    /// </summary>
    /// <param name="iAltCounter"></param>
    /// <param name="altName"></param>
    /// <param name="sAltXid"></param>
    public ClsResult(int iAltCounter, string altName, string sAltXid)
    {
        Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        try
        {
            this.Name = altName;
            AltIndex = gCONST.NOT_SET_YET;
            AltCounter = iAltCounter;
            HbLockId = gCONST.NOT_SET_YET;
            // This score uses NOT_SET_YET, whereas the other constructors use DEFAULT_DBL.
            DecisionScore = gCONST.NOT_SET_YET;
            AltXid = sAltXid;
            AreAllRulesSatisfied = false;
        }
        catch (Exception ex)
        {
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercDatastructConstructorFailEx1S,
                "clsResult(int iAltCounter, string AltName, string sAltXID) ",
                "clsResult",
                ex.Message);
        }
    }
    #region data
    public string Name { get; set; }
    public int AltIndex { get; set; }
    public int AltCounter { get; set; }
    public int HbLockId { get; set; }
    public string AltXid { get; set; }
    public double DecisionScore { get; set; }
    public bool AreAllRulesSatisfied { get; set; }
    #endregion
}
