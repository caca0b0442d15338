/*
 * Describes a rating scale of one of three kinds: numeric with min, max, units and slope; verbal
 * with an ordered item list; or pairwise with an indexed dictionary of labels. Instances come from
 * defaults, from an XML scale node handled by ScalesType, or from one typed constructor per kind.
 * The typed constructors validate their input and record problems in error, while the XML
 * constructor has no try block, so any exception it meets reaches the caller. Every successful
 * path fills both collections.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace LanleVio
{
    internal class clsScale
    {
        /// <summary>
        /// Min_Default has no initializer, so it is 0; default bounds therefore span 0 to 100.
        /// </summary>
        private readonly double Min_Default;
        private readonly double Max_Default = 100;

        private readonly string Name_Default = "Default";
        private readonly string Units_Default = "DefaultUnit";

        public EMDSErrorInfo error = new EMDSErrorInfo();
        
        public string xmltag_BestValue = "BestValue";
        public string xmltag_NamePW = "ScaleName";
        public string xmltag_NumericScale = "NumericScale";
        public string xmltag_PairwiseScale = "PairwiseScale";
        public string xmltag_TypedCounter = "iCounter";
        public string xmltag_Units = "Units";
        public string xmltag_VerbalItem = "ScaleItem";
        public string xmltag_VerbalItemCounter = "ScaleItemCounter";
        public string xmltag_VerbalItemsCount = "ScaleItemsCount";
        public string xmltag_VerbalItemValue = "ScaleItemValue";
        public string xmltag_VerbalName = "VerbalScaleName";
        public string xmltag_VerbalScale = "VerbalScale";
        public string xmltag_WorstValue = "WorstValue";

        /// <summary>
        /// ScaleType is not set here, so it holds the enum's zero value.
        /// </summary>
        public clsScale()
        {
            Name = Name_Default;
            TypedIndex = gCONST.NOT_SET_YET;
            Min = Min_Default;
            Max = Max_Default;
            Units = Units_Default;
            Slope = SlopeValues.eSV_Postive;
            ScaleItems = new List<clsScaleOrdinal>();
            PairwiseItems = new Dictionary<int, string>();
        }

        public clsScale(ScalesType enScaleType, XmlNode xmlScalesNode)
        {
            Name = Name_Default;
            Min = Min_Default;
            Max = Max_Default;
            Units = Units_Default;
            Slope = SlopeValues.eSV_Postive;
            ScaleItems = new List<clsScaleOrdinal>();
            PairwiseItems = new Dictionary<int, string>();
            // TypedIndex is read before the switch, so it is set for every scale kind.
            TypedIndex = XMLFunctions.xmlGet_IntbyToken(xmlScalesNode, xmltag_TypedCounter);
            ScaleType = enScaleType;

            switch (enScaleType)
            {
                case ScalesType.eST_Numeric:
                    {
                        Units = XMLFunctions.xmlGet_StringbyToken(xmlScalesNode, xmltag_Units);
                        // A numeric scale reuses its units as its name.
                        Name = Units;
                        Min = XMLFunctions.xmlGet_DblbyToken(xmlScalesNode, xmltag_WorstValue);
                        Max = XMLFunctions.xmlGet_DblbyToken(xmlScalesNode, xmltag_BestValue);
                        // A WorstValue above BestValue means higher raw values are worse. The
                        // bounds are swapped so Min stays at most Max, and BestValue is re-read
                        // into Min because Min was already copied into Max. For example, worst 80
                        // and best 20 give Min 20, Max 80 and a negative slope.
                        if (Min > Max)
                        {
                            Max = Min;
                            Min = XMLFunctions.xmlGet_DblbyToken(xmlScalesNode, xmltag_BestValue);
                            Slope = SlopeValues.eSV_Negative;
                        }
                        else
                        {
                            Slope = SlopeValues.eSV_Postive;
                        }
                        break;
                    }

                case ScalesType.eST_Verbal:
                    {
                        Name = XMLFunctions.xmlGet_StringbyToken(xmlScalesNode, xmltag_VerbalName);
                        // The items sit under a wrapper element whose tag is the item tag plus
                        // "s".
                        XmlNode xmlVScale = (xmlScalesNode.SelectSingleNode(xmltag_VerbalItem + "s"));
                        int iNItems = XMLFunctions.xmlGet_IntbyToken(xmlVScale, xmltag_VerbalItemsCount);
                        foreach (XmlNode xmlNode in (xmlVScale.SelectNodes(xmltag_VerbalItem)))
                        {
                            string itm = (XMLFunctions.xmlGet_StringbyToken(xmlNode, xmltag_VerbalItemValue));
                            // Each item keeps its own ScaleItemCounter as its order; items are
                            // added in document order, not sorted.
                            clsScaleOrdinal so = new clsScaleOrdinal(XMLFunctions.xmlGet_IntbyToken(xmlNode, xmltag_VerbalItemCounter), itm);
                            ScaleItems.Add(so);
                        }
                        break;
                    }

                case ScalesType.eST_Pairwise:
                    {
                        Name = XMLFunctions.xmlGet_StringbyToken(xmlScalesNode, xmltag_NamePW);
                        PairwiseItems = new Dictionary<int, string>(); //don't have a list to get yet
                        break;
                    }
            }
        }

        //Numeric Constructor
        public clsScale(int Index, string sName, double dblMin, double dblMax, SlopeValues enSlope, string sUnits = "")
        {
            // Equal bounds give a zero-width range. Only error is set, so the name, units, bounds,
            // index and both collections stay at their type defaults, which makes the lists null.
            if (dblMin == dblMax)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercScales0RangeS3, "clsScale Numeric Constructor", sName, dblMax.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else
            {
                // Reversed bounds are swapped so Min never exceeds Max, but the slope is still
                // taken from enSlope as given, unlike in the XML path. For example, 50 and 10
                // become Min 10, Max 50.
                if (dblMin > dblMax)
                {
                    Min = dblMax;
                    Max = dblMin;
                }
                else
                {
                    Min = dblMin;
                    Max = dblMax;
                }
                Name = sName;
                TypedIndex = Index;
                Units = sUnits;
                // An empty units argument, including the default parameter, falls back to
                // DefaultUnit.
                if (Units == "")
                {
                    Units = Units_Default;
                }
                ScaleType = ScalesType.eST_Numeric;
                Slope = enSlope;
                ScaleItems = new List<clsScaleOrdinal>();
                PairwiseItems = new Dictionary<int, string>();
            }
        }

        //Verbal Constructor
        public clsScale(int Index, string sName, List<clsScaleOrdinal> lstItems)
        {
            // An empty name or an empty item list sets only error and leaves every property at its
            // type default; a null list throws here instead.
            if (sName == "" || lstItems.Count == 0)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercScalesNoItemsS2, "clsScale Verbal Constructor", sName);
            }
            else
            {
                Name = sName;
                // The caller's list is stored by reference, so later changes to it show through
                // this scale.
                ScaleItems = lstItems;
                TypedIndex = Index;
                Min = Min_Default;
                Max = Max_Default;
                Units = Units_Default;
                ScaleType = ScalesType.eST_Verbal;
                Slope = SlopeValues.eSV_Postive;
                PairwiseItems = new Dictionary<int, string>();
            }
        }

        //Pairwise Constructor
        public clsScale(int Index, string sName, Dictionary<int, string> dctPairwiseItems)
        {
            // Applies the same validation as the verbal constructor, here to the pairwise
            // dictionary.
            if (sName == "" || dctPairwiseItems.Count == 0)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercScalesNoItemsS2, "clsScale Pairwise Constructor", sName);
            }
            else
            {
                Name = sName;
                TypedIndex = Index;
                // The dictionary is kept by reference, as with the verbal list.
                PairwiseItems = dctPairwiseItems;
                Min = Min_Default;
                Max = Max_Default;
                Units = Units_Default;
                ScaleType = ScalesType.eST_Pairwise;
                Slope = SlopeValues.eSV_Postive;
                ScaleItems = new List<clsScaleOrdinal>();
            }
        }

        public string Name { get; set; }
        public string Units { get; set; }
        public ScalesType ScaleType { get; set; }
        public int TypedIndex { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public SlopeValues Slope { get; set; }
        public List<clsScaleOrdinal> ScaleItems { set; get; } //verbal scales have multiple items
        public Dictionary<int, string> PairwiseItems { get; set; } //pairwise scales have multiple items
    }
}
