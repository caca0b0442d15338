/*
 * Holds one decision alternative, built from one of three sources: an alternative node of the
 * model XML matched against the criteria blocks, a row of an externally supplied alternatives
 * table, or a name and identifier passed directly. Every constructor first sets Error to the
 * no-error code and then catches any failure into Error instead of throwing, so callers check
 * Error.ErrorNumber after construction. VerticalPosition carries the display order that
 * ColAlternatives sorts on to assign AltCounter. Fields that a source does not supply keep the
 * gCONST.NOT_SET_YET marker.
 */
using System;
using System.Data;
using System.Xml;

namespace LanleVio;

/// <summary>
/// Model structure of an alternative.
/// </summary>
internal class ClsAlternative
{
    /// <summary>
    /// Display order used for sorting. It comes from the matched block's cell, falls back to
    /// AltIndex, and for external alternatives equals AltCounter.
    /// </summary>
    public int VerticalPosition;
    public EMDSErrorInfo Error = new();

    #region XMLTAGS
    /// <summary>
    /// These are the child element names for the XML form. The XML constructor reads the name,
    /// index, block index, criterion count and score through them, and XmltagAltTossDs supplies
    /// DecisionScore.
    /// </summary>
    public string XmltagAltCounter = "AltCounter";
    public string XmltagAltHbIndex = "HBIndex";
    public string XmltagAltIndex = "AltIndex";
    public string XmltagAltLlCount = "LLCount";
    public string XmltagAltLlCounter = "LLCounter";
    public string XmltagAltLlIndex = "LLIndex";
    public string XmltagAltLlIndices = "LLIndices";
    public string XmltagAltName = "AltHBName";
    public string XmltagAltTossDs = "Score";
    #endregion

    #region hblockAltsTags
    /// <summary>
    /// Column names read from a DataRow by the external-alternatives constructor, which uses Name
    /// and AltID.
    /// </summary>
    public string TagAltName = "Name";
    public string TagAltIndex = "AltIndex";
    public string TagAltXid = "AltID";
    #endregion

    public ClsAlternative()
    {
        Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        Name = "";
        AltIndex = gCONST.NOT_SET_YET;
        AltCounter = gCONST.NOT_SET_YET;
        HbLockId = gCONST.NOT_SET_YET;
        AltXid = "";
        DecisionScore = gCONST.DEFAULT_DBL;
    }

    /// <summary>
    /// The block lookup runs after the XML reads because it needs AltIndex and HbLockId from the
    /// file. Example: a node with a blank name, index 4 and a matching block takes the block's
    /// name, Xid and cell position. Without a match, AltXid is empty and VerticalPosition is 4.
    /// </summary>
    public ClsAlternative(XmlNode xmlHbAlt, ColHBlocks hblocks)
    {
        Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        try
        {
            Name = XMLFunctions.xmlGet_StringbyToken(xmlHbAlt, XmltagAltName);
            AltIndex = XMLFunctions.xmlGet_IntbyToken(xmlHbAlt, XmltagAltIndex);
            AltCounter = gCONST.NOT_SET_YET; //No Counter in file
            HbLockId = XMLFunctions.xmlGet_IntbyToken(xmlHbAlt, XmltagAltHbIndex);
            LlCount = XMLFunctions.xmlGet_IntbyToken(xmlHbAlt, XmltagAltLlCount);
            DecisionScore = XMLFunctions.xmlGet_DblbyToken(xmlHbAlt, XmltagAltTossDs);
            //a new model file does not have a guid associated with this alternative.  The model document must first be saved to access the xid of this alt.
            ClsHBlock alt = hblocks.GetAlternativeCriterion(AltIndex, HbLockId);
            if (alt != null)
            {
                HbLockId = alt.HbLockId;   //probably redundant
                AltXid = alt.Xid;
                VerticalPosition = alt.HbLockCell.VerticalPosition;
                // The name from the file wins; the block's name fills in only a blank or
                // whitespace name.
                if (string.IsNullOrWhiteSpace(Name))
                {
                    Name = alt.Name;
                }
            }
            else
            {
                AltXid = string.Empty;
                VerticalPosition = AltIndex; //Fallback
            }
        }
        catch (Exception ex)
        {
            // Any exception thrown during the reads or the block lookup becomes Error. Fields
            // assigned before the exception keep their values.
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercDatastructConstructorFailEx1S,
                "clsAlternative(XmlNode xmlHBAlt, colHBlocks hblocks) ",
                "clsAlternative",
                ex.Message);
        }
    }

    /// <summary>
    /// Constructor for Alternative IDs
    /// </summary>
    /// <param name="iAltCounter"></param>
    /// <param name="drXAlt"></param>
    public ClsAlternative(int iAltCounter, DataRow drXAlt)
    {
        Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        try
        {
            // A missing Name or AltID column throws, and the catch below records it in Error.
            Name = drXAlt[TagAltName].ToString();
            AltIndex = gCONST.NOT_SET_YET;
            AltCounter = iAltCounter;
            HbLockId = gCONST.NOT_SET_YET;
            LlCount = gCONST.NOT_SET_YET;
            DecisionScore = gCONST.NOT_SET_YET;
            AltXid = drXAlt[TagAltXid].ToString();
            // External alternatives have no cell position, so their row order becomes their
            // display order.
            VerticalPosition = AltCounter;
        }
        catch (Exception ex)
        {
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercDatastructConstructorFailEx1S,
                "clsAlternative(XmlNode xmlHBAlt, colHBlocks hblocks) ",
                "clsAlternative",
                ex.Message);
        }
    }

    /// <summary>
    /// Same layout as the row constructor, but the name and Xid are passed in directly;
    /// VerticalPosition again follows the counter.
    /// </summary>
    public ClsAlternative(int iAltCounter, string altName, string sAltXid)
    {
        Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        try
        {
            Name = altName;
            AltIndex = gCONST.NOT_SET_YET;
            AltCounter = iAltCounter;
            HbLockId = gCONST.NOT_SET_YET;
            LlCount = gCONST.NOT_SET_YET;
            DecisionScore = gCONST.NOT_SET_YET;
            AltXid = sAltXid;
            VerticalPosition = AltCounter;
        }
        catch (Exception ex)
        {
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercDatastructConstructorFailEx1S,
                "clsAlternative(XmlNode xmlHBAlt, colHBlocks hblocks) ",
                "clsAlternative",
                ex.Message);
        }
    }

    #region Data
    public string Name { get; set; }
    public int AltIndex { get; set; }
    public int AltCounter { get; set; }
    public int HbLockId { get; set; }
    public int LlCount { get; set; }
    public string AltXid { get; set; }
    public double DecisionScore { get; set; }
    #endregion
}
