/*
 * Turns a rating on a scale into a linear priority between 0 and 1 and, for numeric scales, turns
 * a priority back into a scale value. Slope direction comes from the scale unless the XML-loaded
 * IsVFDefined flag is set, in which case VFSlope overrides it. The XML constructor therefore
 * decides which direction Priority and InversePriorityNumeric use. Every method resets the public
 * error field first and, instead of throwing, returns a default constant with error set.
 */
using System;
using System.Xml;
using System.Linq;

namespace LanleVio
{
    internal class clsValueFunction
   {
       public EMDSErrorInfo error = new EMDSErrorInfo();

       // XML tags
       public string xmltag_VF_Tag  = "ValueFunction";
       public string xmltag_VF_IsDefined  = "IsDefinedB";
       public string xmltag_VF_IsPostiveSlope  = "IsPositiveSlopeB";
       public string xmltag_VF_CurveP  = "CurveParameters";
       
       public clsValueFunction()
       {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
       }

        public clsValueFunction( XmlNode xmlValueFunction)
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);

            var IsDefinedB = XMLFunctions.xmlGet_IntbyToken(xmlValueFunction, xmltag_VF_IsDefined);

            // Any nonzero flag counts as defined.
            IsVFDefined = IsDefinedB == 0 ? false : true ; 

            var IsPostiveSlopeB = XMLFunctions.xmlGet_IntbyToken(xmlValueFunction, xmltag_VF_IsPostiveSlope);

            // Only -1 selects a positive slope; 0, 1 or any other value gives a negative slope.
            VFSlope = (IsPostiveSlopeB == -1) ? SlopeValues.eSV_Postive : SlopeValues.eSV_Negative;
        }

        public bool IsVFDefined
        {
            get;
            set;
        }

        public SlopeValues VFSlope
        {
            get;
            set;
        }

        // note: only linear function is implemented
       public double Priority(clsScale scale, double dblValue, string strValue)
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            try
            {
               var x = dblValue; // initialize

                // Numeric and unset scales clamp the value to [Min, Max] and scale it linearly.
                // With Min 0 and Max 10, x 7 gives 0.7 on a positive slope and (7-10)/(0-10) = 0.3
                // on a negative one, and x 15 is clamped to 10 first.
                if (scale.ScaleType == ScalesType.eST_Numeric || scale.ScaleType == ScalesType.eST_None)
                {
                    var y1 = scale.Min;
                    var y2 = scale.Max;
                    if (x > y2) x = y2;
                    if (x < y1) x = y1;
                    // tranform scale
                    var effectiveSlope = scale.Slope;

                    if (IsVFDefined)
                    {
                        effectiveSlope = VFSlope;
                    }
                    // Swapping the endpoints reverses the mapping, so Min yields 1 and Max yields
                    // 0.
                    if (effectiveSlope == SlopeValues.eSV_Negative) // negative; not postive; dir = false
                    {
                        y1 = y2;
                        y2 = scale.Min;
                    }
                    return (x - y1)/(y2 - y1);
                }
                if (scale.ScaleType == ScalesType.eST_Verbal)
                {
                    var  lstScaleItems = scale.ScaleItems;
                    var y1 = 0.0;
                    // Verbal scales use item positions: y2 is the last index, and x below is the
                    // matched item's Order, not its place in the list.
                    var y2 = scale.ScaleItems.Count - 1.0; 

                    var matchingItem = lstScaleItems.Find(delegate(clsScaleOrdinal x) { return x.Item == strValue; });
                    // An item text with no exact, case-sensitive match among the scale items gives
                    // 0.5 without setting error.
                    if (matchingItem == null)  // defaults to the mid point
                    {
                        return 0.5;
                    }

                    // note: cannot assume that all matrix elements are consecutive
                    x = Convert.ToDouble( matchingItem.Order , System.Globalization.CultureInfo.InvariantCulture);

                    // tranform scale
                    var direction = SlopeValues.eSV_Postive;
                    if (IsVFDefined)
                    {
                        direction = VFSlope;
                    }

                    // Endpoints are swapped when the scale slope equals the direction, and y2 then
                    // becomes scale.Min rather than 0. For five items, Min 0 and Order 1, a
                    // positive scale slope with no value function gives (1-4)/(0-4) = 0.75, and a
                    // negative one gives (1-0)/(4-0) = 0.25.
                    if (scale.Slope == direction)
                    {
                        y1 = y2;
                        y2 = scale.Min;
                    }

                    return (x - y1)/(y2 - y1);
                }

                // Any other scale type sets a not-implemented error.
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNotYetImplementedS1, "ValueFunctions for pairwise");
                return gCONST.DEFAULT_DBL;
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcValuefunctionEx, ex);
                return gCONST.DEFAULT_DBL;
            }
        }

       // note: only linear function is implemented
       public double InversePriorityNumeric(clsScale numericscale, double dblPV)
       {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            bool bNormilzed = true; // ordinal scale assumed always [0,1]
            try
            {
                var v = dblPV; // initialize
                
                if (bNormilzed)
                {
                    double x1 = numericscale.Min;
                    double x2 = numericscale.Max;

                    // Trap of invalid input
                    if (v < gCONST.PV_MIN)
                    {
                        // Priorities below PV_MIN end here with PV_DEFAULT_DBL, a different
                        // fallback from the other failures. Values above 1 are not clamped, so
                        // they extrapolate past the range.
                        error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcInvpvFailedS2, "InversePriorityNumeric", " PV out of range [0, +) "); 
                        return gCONST.PV_DEFAULT_DBL;
                    }

                    // negative > down-reverted slope
                    var effectiveSlope = numericscale.Slope;

                    if (IsVFDefined)
                    {
                        effectiveSlope = VFSlope;
                    }

                    if (effectiveSlope == SlopeValues.eSV_Negative) // negative
                    {
                        x1 = x2;
                        x2 = numericscale.Min;
                    }

                    // Inverse of the numeric Priority: with Min 0, Max 10 and v 0.3, this gives 3
                    // on a positive slope and 0.3*(0-10)+10 = 7 on a negative one. The scale type
                    // is not checked here.
                    return v * (x2 - x1) + x1;
                }

                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNotYetImplementedS1, " Non-linear ValueFunctions ");
                return gCONST.DEFAULT_DBL;
            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcInversevaluefunctionEx, ex);
                return gCONST.DEFAULT_DBL;
            }
        }

        public double GetNumericScale_midpoint(clsScale numericscale)
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
            try
            {
                var ln_y1 = numericscale.Min;
                var ln_y2 = numericscale.Max;
                // E.g. Min 2 and Max 8 give 5.
                return (ln_y2 + ln_y1) / 2.0;

            }
            catch (Exception ex)
            {
                error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercCalcValuefunctionEx, ex);
                return gCONST.DEFAULT_DBL;
            }
        }

    }
}
