/*
 * Holds one lowest-level criterion, loaded from an XML node: its indexes and name, a value
 * function, and an AltRatings table with one row per alternative. Alternatives are found by
 * filtering AltRatings on the AltCounter column. CalcPV turns a raw rating into a priority through
 * the value function, and SavePV writes that priority back to the PVector column. Each method
 * first resets the public error field to the no-error code and sets it again on failure, returning
 * a fallback value instead of throwing. Callers must therefore read error after every call.
 */
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Linq;

using System;

namespace LanleVio 
{ 
    internal class  clsLLCriterion
    {
        // Constructors
        public clsLLCriterion()
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        }

        public clsLLCriterion(XmlNode xmlNodeLLCriterion)
        {
            // A constructor cannot return the load result, so a failed load shows only through
            // error, which is how colLLCriteria detects it. Error is not reset first here and
            // keeps the field initializer's object until a failure replaces it.
            hrc_bLoadfromXMLNode(xmlNodeLLCriterion);
        }

        // subclasses
        public DataTable AltRatings = new DataTable("AltRatings");
        public clsValueFunction ValueFunction = new clsValueFunction();

        // XML tags
        public string xmltag_AltCount  = "AltCount";  
        public string xmltag_AltTag  = "AltRating"; 
        public string xmltag_Alt_Counter  = "AltCounter";   
        public string xmltag_Alt_RawValue  = "RawWeights";   
        public string xmltag_Alt_Index  = "AltIndex";   
        public string xmltag_Alt_Name  = "AltName";   
        public string xmltag_Alt_PV  = "PVector";   
        public string xmltag_Alt_UncertaintyIndex  = "UncertaintyIndex";   
        public string xmltag_LCName  = "LCName";

        public string xmltag_HBIndex = "HBIndex"; 
        public string xmltag_LLIndex = "LLIndex";  
         
        public string xmltag_ChildComp_Tag  = "Descendant2"; 
        public string xmltag_ChildComp_Counter  = "ChildCounter2"; 
        public string xmltag_ChildComp_PCMatrix  = "RawPCMatrix";


        // Properties
        public int LLIndex {
            get;
            set;
        }

        public int HBIndex
        {
            get;
            set;
        }

        public string LCName
        {
            get;
            set;
        }

        public int AltCount
        {
            get;
            set;
        }

        public double ModelWeight
        {
            get;
            set;
        }

        public EMDSErrorInfo error = new EMDSErrorInfo();

        // Methods
        public double CalcPV(clsScale RatingsScale, double RawRating, string RawRatingItem)
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);

            // A failure is detected through ValueFunction.error, whose object is then copied into
            // this error, and DEFAULT_DBL replaces the result.
            var hrc_res = ValueFunction.Priority(RatingsScale, RawRating, RawRatingItem);
            if (ValueFunction.error.ErrorNumber == 0)
            {
                return hrc_res;
            }
            error = ValueFunction.error;
            return gCONST.DEFAULT_DBL;
        }

        public double CalcInvPVNumeric(clsScale NumericRatingsScale, double PV)
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);

            var res = ValueFunction.InversePriorityNumeric(NumericRatingsScale, PV);
            if (ValueFunction.error.ErrorNumber == 0)
            {
                return res;
            }
            error = ValueFunction.error;
            return gCONST.DEFAULT_DBL;
        }

        public bool SavePV(int AltCounter, double PV)
        {
            // Save in Model
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            try
            {
                // Builds a DataTable filter such as "AltCounter = 3" for counter 3. Only the first
                // matching row is updated; with no match, indexing the empty result throws and is
                // reported as not saved.
                var hin_AltFilterStr = xmltag_Alt_Counter + @" = " + AltCounter;
                var hin_AltRatingRow_dr = AltRatings.Select(hin_AltFilterStr);
                hin_AltRatingRow_dr[0][xmltag_Alt_PV] = PV;

                return true;        
            }
            catch
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercElementNotsavedS3, @"SavePV", @"AltCounter=" + AltCounter, @"AltRatings Table");
                return false;
            }
        }

        // Methods
        public double GetRawWeight(int AltCounter)
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);

            var hin_Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMemberNotfoundS3, @"GetRawWeight", @"AltCounter=" + AltCounter, @"AltRatings Table");
            double hin_Res = gCONST.DEFAULT_DBL;
            try
            {
                var hin_AltFilterStr = xmltag_Alt_Counter + @" = " + AltCounter;
                var hin_AltRatingRow_dr = AltRatings.Select(hin_AltFilterStr);
                
                // If the cell text does not parse as a double, TryParse sets hin_Res to 0, so 0 is
                // returned with error set. DEFAULT_DBL comes back only when the lookup itself
                // throws, e.g. when no row has that counter.
                if (!double.TryParse(hin_AltRatingRow_dr[0][xmltag_Alt_RawValue].ToString(), out hin_Res))
                {
                    error = hin_Error;
                }
            }
            catch(Exception ex)
            {
                error = hin_Error;
                Console.Write("XX1238 GetRawWeight: " + ex.Message);
            }
            return hin_Res;
        }

        // Methods
        public double GetPV(int AltCounter)
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);

            var hin_Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMemberNotfoundS3, @"GetPV", @"AltCounter=" + AltCounter, @"AltRatings Table");
            double hin_Res = gCONST.DEFAULT_DBL;
            try
            {
                var hin_AltFilterStr = xmltag_Alt_Counter + @" = " + AltCounter;
                var hin_AltRatingRow_dr = AltRatings.Select(hin_AltFilterStr);

                // Same fallback rules as GetRawWeight, applied to the PVector column that SavePV
                // writes.
                if (!double.TryParse(hin_AltRatingRow_dr[0][xmltag_Alt_PV].ToString(), out hin_Res))
                {
                    error = hin_Error;
                }
            }
            catch (Exception ex)
            {
                error = hin_Error;
                Console.Write("XX1239 GetPV: " + ex.Message);
            }
            return hin_Res;
        }

        public DataRow GetAltRatingsRow(int AltCounter)
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);

            var hin_Error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercMemberNotfoundS3, @"GetAltRatingsRow", @"AltCounter=" + AltCounter, @"AltRatings Table");
            try
            {
                var hin_AltFilterStr = xmltag_Alt_Counter + @" = " + AltCounter;
                var hin_AltRatingRow_dr = AltRatings.Select(hin_AltFilterStr);

                // The first row matching the counter is returned; with no match the index throws,
                // error is set, and null is returned.
                return hin_AltRatingRow_dr[0];
            }
            catch (Exception ex)
            {
                error = hin_Error;
                Console.Write("XX1239 GetAltRatingsRow: " + ex.Message);
            }
            return null;
        }
        
        public bool hrc_bLoadfromXMLNode(XmlNode xmlLLCriterion)
        {
            try
            {
                LLIndex = XMLFunctions.xmlGet_IntbyToken(xmlLLCriterion, xmltag_LLIndex);
                LCName = XMLFunctions.xmlGet_StringbyToken(xmlLLCriterion, xmltag_LCName);
                HBIndex = XMLFunctions.xmlGet_IntbyToken(xmlLLCriterion, xmltag_HBIndex);

                // Value Function
                var xmlValueFunction = xmlLLCriterion.SelectSingleNode(ValueFunction.xmltag_VF_Tag);
                
                // The tag name above comes from the field-initialized ValueFunction, which is then
                // replaced by one built from the found node.
                ValueFunction = new clsValueFunction(xmlValueFunction);

                AltCount = XMLFunctions.xmlGet_IntbyToken(xmlLLCriterion, xmltag_AltCount);

                // With AltCount of zero or less no ratings are read, and AltRatings keeps its
                // previous table, which is empty for a fresh object.
                if (AltCount > 0)
                {
                    // The container element is the row tag plus "s". Rows are requested by the row
                    // tag, with the six listed names as columns, and the result replaces
                    // AltRatings.
                    var xmlAltRatingNode_Node = xmlLLCriterion.SelectSingleNode(xmltag_AltTag + "s");

                    var Tag_list = new List<string>()
                    {
                        xmltag_Alt_Name ,
                        xmltag_Alt_Counter  ,
                        xmltag_Alt_Index  ,
                        xmltag_Alt_PV ,       
                        xmltag_Alt_RawValue ,       
                        xmltag_Alt_UncertaintyIndex   
                    };

                    AltRatings = XMLFunctions.ihXML_UTIL_dtFromNode(xmlAltRatingNode_Node, xmltag_AltTag, Tag_list);
                }

                // Return
                return true;
            }
            catch (Exception e)
            {
                // LLIndex in the message is whatever was read before the failure, so it is 0 on a
                // fresh object if the first read threw.
                error  = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercXmlLoadLlCriterionErrorExS1, e, LLIndex.ToString());
                return false;
            }
        }
    }
}
