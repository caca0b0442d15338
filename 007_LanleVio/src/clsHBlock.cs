/*
 * Holds one block of a weighted hierarchy read from XML, with its parent and child links kept as
 * DataTables, and turns child weights into normalized priority values and back into display
 * values. hrc_bLoadfromXMLNode fills the fields, builds the ratings-view set from the stored view
 * code and scale indices, and leaves WPriorities empty. CalculatePVs later builds WPriorities from
 * SubCriteria, attaches a verbal weight to each child through ConvertValuesBetweenScales, and
 * renormalizes. GetPrimaryScaleWeightValuebyPv goes the other way: it asks WPriorities for the raw
 * weight behind a priority value and formats it on the primary scale. Most methods catch their
 * exceptions and report them through the public Error field, so callers check it after a call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Xml;

namespace LanleVio
{
    internal class ClsHBlock
    {
        /// <summary>
        /// Built at load time from the rating type, view code and scale indices. It is returned by
        /// RatingsViewsCollection and read by GetPrimaryScaleWeightValuebyPv to choose between
        /// verbal and numeric output. It stays null until loading reaches that step.
        /// </summary>
        private ColHBlockRatingsViews _prvHBlockRatingsViews;
        /// <summary>
        /// Used only to supply the XML tag names of the question, XID and note elements.
        /// </summary>
        private clsNote _prvNote = new clsNote();
        /// <summary>
        /// Holds the outcome of the most recent call. Several methods reset it to the no-error
        /// value on entry, so an older error does not survive them.
        /// </summary>
        public EMDSErrorInfo Error = new();
        public CELL HbLockCell = new();
        /// <summary>
        /// Stays an empty table unless the loaded ParentCount is above zero. Its rows carry the
        /// ParentCounter and ParentHBIndex columns.
        /// </summary>
        public DataTable ParentCriteria = new("Parentcriteria");

        /// <summary>
        /// Stays empty unless ChildCount is above zero. ColPriorities reads each child from this
        /// table by its ChildCounter value, so counters are expected to run from 0 to n-1.
        /// </summary>
        public DataTable SubCriteria = new("Subcriteria");
        public string XmltagAltIndex = "AltIndex";
        public string XmltagCell = "Cell";
        public string XmltagChildCompCounter = "ChildCounter2";
        public string XmltagChildCompPcMatrix = "RawPCMatrix";

        public string XmltagChildCompTag = "Descendant2";
        public string XmltagChildCount = "ChildCount";
        public string XmltagChildCounter = "ChildCounter";
        public string XmltagChildHbIndex = "ChildHBIndex";
        public string XmltagChildPv = "PVector";
        public string XmltagChildRawValue = "RawWeights";
        public string XmltagChildTag = "Descendant";

        public string XmltagHBlockId = "HBlockID";
        public string XmltagIsConnectedoGoal = "ConnectToGoalB";
        public string XmltagIsConnectedToAlternatives = "ConnectToAlternativeB";
        public string XmltagIsDeleted = "DeleteB";
        public string XmltagIsLinked = "LinkedB";
        public string XmltagIsLowestCriterion = "IsLowestCriteriaB";
        public string XmltagIsPhantom = "phantomB";
        public string XmltagIsRatedB = "IsRatedB";
        public string XmltagIsSelected = "SelectB";
        public string XmltagLLindex = "LLIndex";
        public string XmltagName = "Name";
        public string XmltagNoteHandle = "NoteHandle";
        public string XmltagParentCount = "ParentCount";
        public string XmltagParentCounter = "ParentCounter";

        public string XmltagParentHbIndex = "ParentHBIndex";
        public string XmltagParentTag = "Parent";
        public string XmltagRatingsType = "Ratings_Type";
        public string XmltagRatingsViews = "Ratings_Views";
        public string XmltagScaleNumericIndex = "NumericScaleIndex";
        public string XmltagScalePairwiseIndex = "PairwiseScaleIndex";
        public string XmltagScaleVerbalIndex = "VerbalScaleIndex";

        public string XmltagXid = "XID";

        /// <summary>
        /// A block built this way has no id until it is loaded; NOT_FOUND_INT marks the id as
        /// unset, and the other fields keep their defaults.
        /// </summary>
        public ClsHBlock() => HbLockId = gCONST.NOT_FOUND_INT;

        /// <summary>
        /// A constructor cannot return the load result, so the caller must inspect Error to learn
        /// whether loading stopped early.
        /// </summary>
        public ClsHBlock(XmlNode xmlNodeHBlock) => hrc_bLoadfromXMLNode(xmlNodeHBlock);

        /// <summary>
        /// Stored view code. Divisibility by 2, 3, 5 and 7 switches the graphic, numeric, verbal
        /// and descriptive-sentence views on in ColHBlockRatingsViews.
        /// </summary>
        private int RatingsViews { get; set; }

        public double AccumulatedWeight { get; set; }

        public int AltIndex { get; set; }

        public int ChildCount { get; set; }

        public bool DeleteB { get; set; }

        public int HbLockId { get; set; }

        public bool IsConnectedToAlternative { get; set; }

        public bool IsConnectedToGoal { get; set; }

        public bool IsLowestCriterion { get; set; }

        public bool IsPhantom { get; set; }

        public bool IsRated { get; set; }

        public bool LinkedB { get; set; }

        public int LlIndex { get; set; }

        public int MaxVerticalPos { get; set; }

        public double MiniAccWeight { get; set; }

        public int MinVerticalPos { get; set; }

        public string Name { get; set; }

        public int NoteHandle { get; set; }

        public int ParentCount { get; set; }

        public RatingTypes RatingsType { get; set; }

        public int ScaleIndexNumeric { get; set; }

        public int ScaleIndexPairwise { get; set; }

        public int ScaleIndexVerbal { get; set; }

        public bool SelectB { get; set; }

        /// <summary>
        /// Empty after loading; CalculatePVs builds it from SubCriteria on its first call.
        /// </summary>
        public ColPriorities WPriorities { get; set; }

        public string Xid { get; set; }

        /// <summary>
        /// Maps a value to its position along a scale as a fraction of the scale's span, multiplied
        /// by the numeric value of scale.Slope. Numeric and undefined scales use the clamped value,
        /// and verbal scales use the matching item's Order. Any other scale type records a
        /// not-implemented error and returns DEFAULT_DBL.
        /// </summary>
        private double PrvScalesPriority(clsScale scale, double dblValue, string strValue)
        {
            var dblResult = dblValue; // numeric

            if (scale.ScaleType == ScalesType.eST_Numeric || scale.ScaleType == ScalesType.eST_Undefined)
            {
                var dblMin = scale.Min;
                var dblMax = scale.Max;
                // Clamping first puts out-of-range inputs on an end of the scale: on a 0..10
                // scale, 12 is treated as 10.
                if (dblResult > dblMax)
                {
                    dblResult = dblMax;
                }

                if (dblResult < dblMin)
                {
                    dblResult = dblMin;
                }

                // Swapping the ends reverses the direction. On 0..10 with value 8, the fraction
                // becomes (8-10)/(0-10) = 0.2 instead of 0.8, before the slope factor is applied.
                if (scale.Slope == SlopeValues.eSV_Negative)
                {
                    dblMin = scale.Max;
                    dblMax = scale.Min;
                }

                // dblResult is on scale from scale.min -> scale.max;
                return Convert.ToDouble(scale.Slope, CultureInfo.InvariantCulture) *
                       (dblResult - dblMin) / (dblMax - dblMin);
            }

            if (scale.ScaleType == ScalesType.eST_Verbal)
            {
                var items = scale.ScaleItems;
                double dblRangeStart = 0;
                // The range is taken as 0..Count-1. On a five-item scale, an item whose Order is 1
                // gives (1-0)/(4-0) = 0.25 before the slope factor.
                double dblRangeEnd = scale.ScaleItems.Count - 1;
                var tempScaleItem = items.Find(x => x.Item == strValue);
                if (tempScaleItem == null)
                {
                    // Text that matches no item yields the midpoint 0.5, without the slope factor.
                    return 0.5;
                }

                dblResult = Convert.ToDouble(tempScaleItem.Order, CultureInfo.InvariantCulture);
                if (scale.Slope == SlopeValues.eSV_Negative)
                {
                    // With a negative slope the range runs from the last position down to
                    // scale.Min.
                    dblRangeStart = dblRangeEnd;
                    dblRangeEnd = scale.Min;
                }

                return Convert.ToDouble(scale.Slope, CultureInfo.InvariantCulture) *
                       (dblResult - dblRangeStart) / (dblRangeEnd - dblRangeStart);
            }

            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNotYetImplementedS1, "ValueFunctions for pairwise");
            return gCONST.DEFAULT_DBL;
        }

        /// <summary>
        /// Reads the fields from the block's XML in a fixed order and returns false on the first
        /// failure. A bad Cell stops the load right after HbLockId is set, and later fields keep
        /// their previous values. Any exception, such as one from a missing Name element, is caught
        /// and reported with the block id.
        /// </summary>
        public bool hrc_bLoadfromXMLNode(XmlNode xmlHbLock)
        {
            try

            {
                HbLockId = XMLFunctions.xmlGet_IntbyToken(xmlHbLock, XmltagHBlockId);

                // Parse problems in the cell are read from its error member. A nonzero error
                // number is copied into Error and ends the load.
                var celltemp = new CELL(xmlHbLock.SelectSingleNode(XmltagCell));

                if (celltemp.error.ErrorNumber != 0)
                {
                    Error = celltemp.error;
                    return false;
                }
                else
                {
                    HbLockCell = celltemp;
                }

                // SelectSingleNode returns null when the Name element is absent, so InnerText
                // throws and the catch block reports the load as failed.
                Name = xmlHbLock.SelectSingleNode(XmltagName).InnerText;
                NoteHandle = XMLFunctions.xmlGet_IntbyToken(xmlHbLock, XmltagNoteHandle);

                var strQuestion = XMLFunctions.xmlGet_StringbyToken(xmlHbLock, _prvNote.xmltag_Question);
                var strXid =  XMLFunctions.xmlGet_StringbyToken(xmlHbLock, _prvNote.xmltag_XID);
                // When no XID is found directly under the block, the same tag is looked up again
                // under the Nodebag child.
                if (strXid == "")
                {
                    //FAStructs puts it in the nodebag!!
                    strXid = XMLFunctions.xmlGet_StringbyToken(xmlHbLock, "Nodebag/"+_prvNote.xmltag_XID);
                }
                Xid = strXid;
                var strNote = XMLFunctions.xmlGet_StringbyToken(xmlHbLock, _prvNote.xmltag_Note);
                // Flags are stored as integers, and any nonzero value counts as true.
                var isSelected = XMLFunctions.xmlGet_IntbyToken(xmlHbLock, XmltagIsSelected);
                SelectB = isSelected != 0;
                var iIsDeleted = XMLFunctions.xmlGet_IntbyToken(xmlHbLock, XmltagIsDeleted);
                DeleteB = iIsDeleted != 0;
                var iIsLinked = XMLFunctions.xmlGet_IntbyToken(xmlHbLock, XmltagIsLinked);
                LinkedB = iIsLinked != 0;
                ParentCount = XMLFunctions.xmlGet_IntbyToken(xmlHbLock, XmltagParentCount);
                // The list element's name is the item tag with "s" appended. The item tag and the
                // column names are passed on to build the table.
                if (ParentCount > 0)
                {
                    var xmlNodeParentsList = xmlHbLock.SelectSingleNode(XmltagParentTag + "s");
                    var columnnames = new List<string>
                    {
                        XmltagParentCounter,
                        XmltagParentHbIndex
                    };
                    ParentCriteria = XMLFunctions.ihXML_UTIL_dtFromNode(xmlNodeParentsList, XmltagParentTag, columnnames);
                }
                LlIndex = XMLFunctions.xmlGet_IntbyToken(xmlHbLock, XmltagLLindex);
                AltIndex = XMLFunctions.xmlGet_IntbyToken(xmlHbLock, XmltagAltIndex);
                ChildCount = XMLFunctions.xmlGet_IntbyToken(xmlHbLock, XmltagChildCount);
                if (ChildCount > 0)
                {
                    var xmlNodeDescendantsList = xmlHbLock.SelectSingleNode(XmltagChildTag + "s");
                    var columnnames = new List<string>
                    {
                        XmltagChildCounter,
                        XmltagChildHbIndex,
                        XmltagChildRawValue,
                        XmltagChildPv
                    };
                    SubCriteria = XMLFunctions.ihXML_UTIL_dtFromNode(xmlNodeDescendantsList, XmltagChildTag, columnnames);
                }
                var iIsPhantom = XMLFunctions.xmlGet_IntbyToken(xmlHbLock, XmltagIsPhantom);
                IsPhantom = iIsPhantom != 0;
                var iIsLowestCriterion = XMLFunctions.xmlGet_IntbyToken(xmlHbLock, XmltagIsLowestCriterion);
                IsLowestCriterion = iIsLowestCriterion != 0;
                var iIsConnectedToGoal = XMLFunctions.xmlGet_IntbyToken(xmlHbLock, XmltagIsConnectedoGoal);
                IsConnectedToGoal = iIsConnectedToGoal != 0;
                var iIsConnectedToAlterntives = XMLFunctions.xmlGet_IntbyToken(xmlHbLock, XmltagIsConnectedToAlternatives);
                IsConnectedToAlternative = iIsConnectedToAlterntives != 0;
                var iRatingsType = XMLFunctions.xmlGet_IntbyToken(xmlHbLock, XmltagRatingsType);
                // The stored integer is cast straight to RatingTypes; C# accepts values outside
                // the named members without complaint.
                RatingsType = (RatingTypes)iRatingsType;
                RatingsViews = XMLFunctions.xmlGet_IntbyToken(xmlHbLock, XmltagRatingsViews);
                var iIsRated = XMLFunctions.xmlGet_IntbyToken(xmlHbLock, XmltagIsRatedB);
                IsRated = iIsRated != 0;
                ScaleIndexPairwise = XMLFunctions.xmlGet_IntbyToken(xmlHbLock, XmltagScalePairwiseIndex);
                ScaleIndexVerbal = XMLFunctions.xmlGet_IntbyToken(xmlHbLock, XmltagScaleVerbalIndex);
                ScaleIndexNumeric = XMLFunctions.xmlGet_IntbyToken(xmlHbLock, XmltagScaleNumericIndex);
                // Built only after the rating type, view code and all three scale indices are
                // read, because the views take their scale indices and their primary choice from
                // these values.
                _prvHBlockRatingsViews = new ColHBlockRatingsViews(RatingsType, RatingsViews, ScaleIndexVerbal,
                    ScaleIndexNumeric, ScaleIndexPairwise);

                // Left empty so that CalculatePVs builds priorities from SubCriteria on its first
                // call.
                WPriorities = new ColPriorities();

                return true;
            }
            catch (Exception ex)
            {
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercXmlLoadHBlockErrorExS1, ex,
                    HbLockId.ToString());
                return false;
            }
        }


        /// <summary>
        /// Returns the views built during loading, or null if loading never reached that step.
        /// </summary>
        public ColHBlockRatingsViews RatingsViewsCollection() => _prvHBlockRatingsViews;

        /// <summary>
        /// Takes the SubCriteria row whose ChildCounter is 0 and returns its ChildHBIndex. If there
        /// is no such row, indexing the empty Select result throws, Error is set and NOT_FOUND_INT
        /// is returned. A value that does not parse as an integer gives 0. Error is not reset on
        /// entry, so a successful call leaves any earlier error in place.
        /// </summary>
        public int GetFirstChild_HBLockID()
        {
            // gets HbLockID of first child in priority order of HbLock
            // This function has to look through the ChildHBLock_(Weight) table
            // and order it by Priority, the return the ChildHBLock_ID

            var hbFirstChild = gCONST.NOT_FOUND_INT;

            try
            {
                var strFilter = "ChildCounter = 0";
                int.TryParse(SubCriteria.Select(strFilter)[0]["ChildHBIndex"].ToString(), out hbFirstChild);
            }
            catch (Exception ex)
            {
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMemberNotfoundS3, "GetFirstChild_HBLockID", $"HBlock={HbLockId}",
                    "SubCriteria Table");
                Console.Write(@"GetFirstChild_HBLockID: " + ex.Message);
            }

            return hbFirstChild;
        }

        /// <summary>
        /// Performs the same lookup over ParentCriteria with ParentCounter = 0, but resets Error
        /// first. An empty ParentCriteria, as left when ParentCount was 0, returns NOT_FOUND_INT
        /// with Error set.
        /// </summary>
        public int GetFirstParent_HBLockID()
        {
            var hbFirstParent = gCONST.NOT_FOUND_INT;

            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            try
            {
                var strFilter = XmltagParentCounter + " = 0";
                int.TryParse(ParentCriteria.Select(strFilter)[0][XmltagParentHbIndex].ToString(), out hbFirstParent);
            }
            catch (Exception ex)
            {
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMemberNotfoundS3, "GetFirstParent_HBLockID", $"HBlock={HbLockId}",
                    "SubCriteria Table");
                Console.Write(@"GetFirstParent_HBLockID: " + ex.Message);
            }

            return hbFirstParent;
        }

        /// <summary>
        /// Makes sure WPriorities exists, fills each priority's verbal weight from its numeric
        /// weight, and returns the result of renormalizing the priority values. The renormalization
        /// runs even after a caught exception. A false return therefore comes from normalization,
        /// while conversion problems show only in Error.
        /// </summary>
        public bool CalculatePVs(enPreferenceTechnique preferanceTechnique, colScales allscales)
        {
            var strMethod = System.Reflection.MethodBase.GetCurrentMethod().Name; // "CalculatePVs"
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);

            try
            {
                // Building from SubCriteria also computes the first priority values. An existing
                // non-empty list is kept, so its current weights are used instead of being reread
                // from the table.
                if (WPriorities == null || WPriorities.WeightsPriorities.Count == 0)
                {
                    //build it
                    WPriorities = new ColPriorities(preferanceTechnique, SubCriteria);
                }

                // recalc weights for scale of the requested type
                foreach (var itempriority in WPriorities.WeightsPriorities)
                {
                    var dblNumericWeight = itempriority.WeightNumeric;
                    var strVerbalWeight = string.Empty;
                    // A weight within 1e-6 of the unrated marker gets the unrated verbal text
                    // instead of a scale lookup.
                    if (Math.Abs(dblNumericWeight - gCONST.WEIGHT_DBL_UNRATED) < 0.000001)
                        strVerbalWeight = gCONST.WEIGHT_VERBAL_UNRATED;
                    else
                    {
                        // ok now go and get the verbal weight value that corresponds to the new scale file primary numeric value

                        if (!ConvertValuesBetweenScales(allscales, ScalesType.eST_Numeric, ScalesType.eST_Verbal,
                                ref dblNumericWeight, ref strVerbalWeight))
                        {
                            // A failed conversion is recorded and written to the console but does
                            // not stop the loop. ConvertValuesBetweenScales resets Error on every
                            // call, so a later successful item clears this record.
                            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcPvFailedS2, strMethod,
                                $"Failed to calculate verbal item value for {{HblockID, ChildHblockID) ({HbLockId}. {itempriority.ChildHbIndex})");
                            Console.Write($"Failed to calculate verbal item value for {{HblockID, ChildHblockID) ({HbLockId}. {itempriority.ChildHbIndex})");
                        }
                    }

                    // strVerbalWeight starts empty and is only overwritten by the unrated text or
                    // by a successful conversion.
                    itempriority.WeightVerbal = strVerbalWeight;
                }
            }
            catch (Exception ex)
            {
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcPvFailedS2, strMethod,
                    "General Failure", ex.Message);
            }

            return WPriorities.RecalcPVs(preferanceTechnique);
        }

        /// <summary>
        /// Renormalizes the existing weights without touching the verbal weights. WPriorities must
        /// already exist, as it does after loading.
        /// </summary>
        public bool CalculatePVsOnly(enPreferenceTechnique preferanceTechnique) =>
            WPriorities.RecalcPVs(preferanceTechnique);

        /// <summary>
        /// Turns one child's priority value back into that child's raw weight and formats it for
        /// the primary scale. Outside the numeric scale's Min..Max it returns an off-scale marker,
        /// and for pairwise rating it returns "pairwise". When the primary view is verbal it
        /// returns the matching verbal item. Otherwise it returns the number rounded to
        /// ResultsDecimalPlaces followed by the scale's Units; for example, 7.456 with 2 places and
        /// units m gives "7.46 m".
        /// </summary>
        public string GetPrimaryScaleWeightValuebyPv(colScales allscales, int childCounter, double pv,
            ClsCalcParameters calcParms)
        {
            const string strMethod = "GetPrimaryScaleWeightValuebyPV";
            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            var strReturnvalue = "NotYetSet";

            try
            {
                var dblValue = WPriorities.GetPrimaryScaleValuebyPv(childCounter, pv);
                // A failure inside WPriorities becomes this block's Error, and a fixed error text
                // is returned instead of a value.
                if (WPriorities.Error.ErrorNumber != 0)
                {
                    Error = WPriorities.Error;
                    return "Error_495";
                }

                var activeScale = allscales.GetScale(ScalesType.eST_Numeric, ScaleIndexNumeric);

                // The range test uses the numeric scale even when the primary view is verbal, so
                // an out-of-range weight never reaches the verbal lookup.
                if (dblValue > activeScale.Max)
                {
                    strReturnvalue = "Off Scale +";
                }
                else if (dblValue < activeScale.Min)
                {
                    strReturnvalue = "Off Scale -";
                }
                else if (RatingsType == RatingTypes.eSRT_Pairwise_Rating)
                {
                    strReturnvalue = "pairwise";
                }
                else if (_prvHBlockRatingsViews.PrimaryScaleType == ScalesType.eST_Verbal)
                {
                    //convert to verbal value
                    ConvertValuesBetweenScales(allscales, ScalesType.eST_Numeric, ScalesType.eST_Verbal, ref dblValue,
                        ref strReturnvalue);
                }
                else
                {
                    strReturnvalue = Convert.ToString(Math.Round(dblValue, calcParms.ResultsDecimalPlaces),
                                        CultureInfo.InvariantCulture) +
                                     @" " + activeScale.Units;
                }
            }
            catch (Exception ex)
            {
                Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcPvFailedS2, strMethod,
                    $"Failed to calculate weight value value for {{HblockID, ChildHblockID) ({HbLockId}. {childCounter}).  Error: {ex.Message}");
            }

            return strReturnvalue;
        }

        /// <summary>
        /// Only a conversion from a numeric (or undefined) type to verbal is supported: the value's
        /// fraction on the numeric scale picks a verbal item. Any other pair of types sets the
        /// not-implemented error and returns false, leaving strValue untouched. dblValue is read
        /// but never changed.
        /// </summary>
        public bool ConvertValuesBetweenScales(colScales allScales, ScalesType fromtype, ScalesType totype,
            ref double dblValue, ref string strValue)
        {
            var bSuccess = true;

            Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);

            var pairwiseError = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNotYetImplementedS1,
                "scale conversions to pairwise");

            if (fromtype == ScalesType.eST_Numeric || fromtype == ScalesType.eST_Undefined)
            {
                // e.g. 0.8125
                // from scale = numeric
                var priorityScale = allScales.GetScale(ScalesType.eST_Numeric, ScaleIndexNumeric);
                // dblPriority is a fraction of the numeric scale's span, not a value in scale
                // units.
                var dblPriority = PrvScalesPriority(priorityScale, dblValue,
                    strValue); // ScalePriority value between 0 and 1 inclusive

                if (totype == ScalesType.eST_Verbal)
                {
                    // ok verbal can only be an item in the scale
                    var scale = allScales.GetScale(ScalesType.eST_Verbal, ScaleIndexVerbal);
                    var scalecount = scale.ScaleItems.Count;
                    // The highest fraction maps to the first item. With five items, 0.8125 gives
                    // (1-0.8125)*4 = 0.75, which rounds to index 1. A fraction of 1 gives index 0
                    // and a fraction of 0 gives the last index. Ties round away from zero, so 0.5
                    // becomes 1.
                    var intScaleIndex =
                        Convert.ToInt32(Math.Round((1 - dblPriority) * (scalecount - 1), 0, MidpointRounding.AwayFromZero),
                            CultureInfo.InvariantCulture);
                    strValue = scale.ScaleItems[intScaleIndex].Item;
                }
                else
                {
                    bSuccess = false;
                    Error = pairwiseError;
                }
            }
            else
            {
                bSuccess = false;
                Error = pairwiseError;
            }

            return bSuccess;
        }
    }
}
