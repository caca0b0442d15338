/*
 * Loads a model's rating scales from XML and serves lookups over them. The XML constructor reads
 * the numeric group and then the verbal group, each from a container element named after the scale
 * tag plus "s", with a Count child whose value is only printed. Scales are kept in one list,
 * tagged by type. GetScale finds one scale by type and typed index, and GetList_Scales returns all
 * scales of one type ordered by typed index. Failures are reported through the public error field
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace LanleVio;

internal class colScales
{
    public EMDSErrorInfo error = new();
    private readonly List<clsScale> prvListScales = new();

    public colScales()
    {
    }

    /// <summary>
    /// Loads numeric scales, then verbal scales; loopName records which loop was running so the error
    /// names the failing group.
    /// </summary>
    public colScales(XmlNode xmlScalesNode)
    {
        // Total scales loaded across both groups; the load error reports it to show how far
        // loading got.
        int iScaleCount = 0;
        clsScale tagSource = new();
        string loopName = "";
        try
        {
            loopName = "Numeric";
            XmlNode nodeNumScales = xmlScalesNode.SelectSingleNode(tagSource.xmltag_NumericScale + "s");
            // A missing container or Count element, or a count that is not an integer, throws and
            // is reported together with the loop name.
            int iScl = int.Parse(nodeNumScales.SelectSingleNode(tagSource.xmltag_NumericScale + "Count").InnerText);

            Console.Write("There are " + iScl.ToString() + " Numeric scales in the model file.");
            foreach (XmlNode scalenode in nodeNumScales.SelectNodes(tagSource.xmltag_NumericScale))
            {
                clsScale scl = new(ScalesType.eST_Numeric, scalenode);
                // A bad scale stops only the current group. The verbal group still loads after a
                // numeric failure, and error keeps the numeric error unless a verbal scale also
                // fails.
                if (scl.error.ErrorNumber != 0)
                {
                    error = scl.error;
                    break;
                }

                iScaleCount++;
                prvListScales.Add(scl);
            }

            loopName = "Verbal";
            XmlNode nodeVerbal = xmlScalesNode.SelectSingleNode(tagSource.xmltag_VerbalScale + "s");
            iScl = int.Parse(nodeVerbal.SelectSingleNode(tagSource.xmltag_VerbalScale + "Count").InnerText);

            Console.Write("There are " + iScl.ToString() + " Verbal scales in the model file.");
            foreach (XmlNode vscalenode in nodeVerbal.SelectNodes(tagSource.xmltag_VerbalScale))
            {
                clsScale scl = new(ScalesType.eST_Verbal, vscalenode);
                if (scl.error.ErrorNumber != 0)
                {
                    error = scl.error;
                    break;
                }

                iScaleCount++;
                prvListScales.Add(scl);
            }

            loopName = "Pairwise";
        }
        catch (Exception ex)
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercXmlLoadScalesErrorExC1, ex, iScaleCount.ToString() + " (" + loopName + " Loop)");
        }
    }

    /// <summary>
    /// gets the numeric rating scale from the collection by its type and ordinal index
    /// </summary>
    /// <param name="scaletype"></param>
    /// <param name="ScaleTypedIndex"></param>
    /// <returns></returns>
    internal clsScale GetScale(ScalesType scaletype, int ScaleTypedIndex)
    {
        // error is reset on each call, so it describes only the latest lookup.
        error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        string thisMethodName = MethodBase.GetCurrentMethod().Name;
        try
        {
            // Find returns the first match, so a duplicate type and index pair hides any later
            // scale with the same pair.
            clsScale scl = prvListScales.Find(x => x.ScaleType == scaletype && x.TypedIndex == ScaleTypedIndex);
            if (scl == null) /* is null if it couldn't be found */
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercScaleNoMatchFoundS3, thisMethodName, scaletype.ToString(), ScaleTypedIndex.ToString());
            }

            return scl;
        }
        catch
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercScaleNoMatchFoundS3, thisMethodName, scaletype.ToString(), ScaleTypedIndex.ToString());
            return null;
        }
    }

    public List<clsScale> GetList_Scales(ScalesType enScaleType)
    {
        // Always returns a new list, empty when no scale of the type exists and otherwise sorted
        // ascending by TypedIndex.
        List<clsScale> lstScales = prvListScales.Where(x => x.ScaleType == enScaleType).ToList();
        List<clsScale> lst = new();
        if (lstScales != null)
        {
            lst.AddRange(lstScales.OrderBy(x => x.TypedIndex));
        }

        return lst;
    }

    #region internal ENUMS
    private enum Rating_Factor
    {
        enRatingFactor_GRAPHIC = 2, //"Graphic"
        enRatingFactor_NUMERIC = 3, //"Numeric"
        enRatingFactor_VERBAL = 5, //"Verbal"
        enRatingFactor_DESC_SENTANCE = 7
    }
    #endregion
}
