/*
 * Builds the ordered collection of alternatives, either from the HBAlternative nodes of the model
 * XML or from a table of externally supplied alternatives. In both cases each source item becomes
 * a ClsAlternative, loading stops at the first item that reports an error, and NameForAlternatives
 * is taken from the last criteria level. For XML input, AltCounter is assigned afterwards from the
 * alternatives' vertical order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

namespace LanleVio;

internal class ColAlternatives
{
    public EMDSErrorInfo Error = new();
    public List<ClsAlternative> LstAlternatives = new();
    public string XmltagAlternativesCount = "AlternativeCount";

    public string XmltagAlternativeTag = "HBAlternative";
    public string XmltagAlternativesTag = "HBAlternatives";
    public ColAlternatives()
    {
        Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
    }

    public ColAlternatives(XmlNode xmlAlternativesNode, ColHBlocks hblocks, colLevels levels)
    {
        try
        {
            // A missing or non-numeric count element throws into the catch before any alternative
            // loads.
            int altcount = int.Parse(xmlAlternativesNode.SelectSingleNode(XmltagAlternativesCount).InnerText);
            // The leading // makes the XPath search the whole owning document, not only this
            // node's descendants.
            foreach (XmlNode altnode in xmlAlternativesNode.SelectNodes("//" + XmltagAlternativeTag))
            {
                ClsAlternative alt = new(altnode, hblocks);
                // The first failing alternative is dropped and ends the loop, but the alternatives
                // before it are kept and are still sorted and named.
                if (alt.Error.ErrorNumber != 0)
                {
                    Error = alt.Error;
                    break;
                }

                LstAlternatives.Add(alt);
            }

            List<ClsAlternative> lstAltsSorted = new();
            // Sorting a copy leaves LstAlternatives in file order, while the counters are written
            // to the same shared objects. Example: vertical positions 30, 10 and 20 in file order
            // get AltCounter 2, 0 and 1. OrderBy is stable, so ties keep file order.
            lstAltsSorted.AddRange(LstAlternatives.OrderBy(x => x.VerticalPosition));

            for (int i = 0; i < lstAltsSorted.Count; i++)
            {
                ClsAlternative alt = lstAltsSorted[i];
                alt.AltCounter = i;
                Console.Write("Alt (" + i.ToString() + ") VerticalPosition = " + alt.VerticalPosition.ToString());
            }

            //NameForAlternatives   //The Name of the lowest level criterion should be obtained from the criteria levels, not HBLocks
            clsLevel llevel = levels.GetLevel(levels.GetList().Count - 1);
            NameForAlternatives = llevel.Name;
        }
        catch (Exception ex)
        {
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercDatastructConstructorFailEx1S,
                "colAlternatives(XmlNode xmlAlternativesNode, colHBlocks hblocks) ",
                "colAlternatives",
                ex.Message);
        }
    }

    /// <summary>
    /// Constructor for Alternative IDS
    /// </summary>
    /// <param name="dtAlts"></param>
    /// <param name="levels"></param>
    public ColAlternatives(DataTable dtAlts, colLevels levels)
    {
        try
        {
            for (int i = 0; i < dtAlts.Rows.Count; i++)
            {
                DataRow drAlt = dtAlts.Rows[i];
                // The row index becomes both AltCounter and VerticalPosition, so external
                // alternatives keep table order without sorting.
                ClsAlternative alt = new(i, drAlt);
                if (alt.Error.ErrorNumber != 0)
                {
                    Error = alt.Error;
                    break;
                }

                LstAlternatives.Add(alt);
            }

            //NameForAlternatives   //The Name of the lowest level criterion should be obtained from the criteria levels, not HBLocks
            clsLevel llevel = levels.GetLevel(levels.GetList().Count - 1);
            NameForAlternatives = llevel.Name;
        }
        catch (Exception ex)
        {
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercDatastructConstructorFailEx1S,
                "colAlternatives(XmlNode xmlAlternativesNode, colHBlocks hblocks) ",
                "colAlternatives",
                ex.Message);
        }
    }

    #region data
    public string NameForAlternatives { get; set; }
    #endregion
}
