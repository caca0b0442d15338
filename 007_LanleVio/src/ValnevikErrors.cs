/*
 * Maps each EnValnevikErrCodes value to a public error number and a composite format template,
 * built once in the static constructor. The GetEmdsErrorInfo overloads turn a code into an
 * EMDSErrorInfo record. Each overload looks the code up, uses the fixed 2901 record if the lookup
 * throws, and fills the template with string.Format. It then sets the invalidation flag and error
 * type. The overloads differ in which arguments fill the placeholders and which error type they
 * set. A failed table build leaves ErrorSystemConstructorErrorDescription non-empty, and only the
 * one-argument overload acts on that.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanleVio
{
    /// <summary>
    /// Static catalogue that maps each EnValnevikErrCodes value to a number and a format string. Every
    /// lookup here catches its own failure and falls back to the 2901 record, so callers get an
    /// error record back instead of an exception from the lookup.
    /// </summary>
    internal static class ValnevikErrors
    {

        #region fields
        /// <summary>
        /// Returned in place of any code the table does not hold.
        /// </summary>
        private static ClsValnevikError _valnevikErrorsSystemFailure;
        /// <summary>
        /// Keyed by the enum's integer value, not by Errnum. Repeated public numbers such as 2030,
        /// 2032 and 2304 therefore do not collide; Add throws only if two enum members share an
        /// underlying value.
        /// </summary>
        private static Dictionary<int, ClsValnevikError> _dictValnevikErrors;
        /// <summary>
        /// Stays empty while the table loads in full; only the catch in the static constructor sets
        /// it.
        /// </summary>
        public static string ErrorSystemConstructorErrorDescription;
        #endregion fields

        #region STATIC Membnethods
        /// <summary>
        /// Mathod%Desc=Static Constuctor
        /// </summary>
        static ValnevikErrors()
        {
            #region ClsClsValnevikError constants
            // Built before the try, so the fallback exists even if filling the table throws.
            _valnevikErrorsSystemFailure = new ClsValnevikError(2901, "The VALNEVIK error reporting system has itself failed.");

            #endregion ClsClsValnevikError constants

            _dictValnevikErrors = new Dictionary<int, ClsValnevikError>();
            ErrorSystemConstructorErrorDescription = string.Empty;
            #region Static variables for the errors
            // Entries are added one at a time. A throw part-way keeps the entries added so far,
            // and lookups of the later codes fall back to the 2901 record.
            try
            {
                // A template's highest {n} index decides which overload can serve it.
                // string.Format throws FormatException when a template names an index beyond the
                // arguments given, and no overload's try covers that call. Extra arguments are
                // ignored.
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercNotYetImplementedS1), SetError(-2, "This function not yet implemented - {0}"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercUnknownError), SetError(-1, "An unknown error was encountered."));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercNoError), SetError(0, "No error has occured."));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercErrorValnevikErrorFailure), SetError(2901, "The VALNEVIK Error reporting system has itself failed."));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercErrorValnevikErrCodeUnkownS1), SetError(2904, "The error code supplied - {0} - is not recognized by the VALNEVIKError system"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercModelNotloadedS1), SetError(2000, "A call was made to a method - {0} - that requires a loaded model, but no model is loaded."));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercXmlLoadValnevik5FileFailEx1S), SetError(2005, "Function {0} failed to load VALNEVIK5 ixrovik file [{2}]; /n Message:{1}"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercXmlLoadXmlParseFailEx1S), SetError(2007, "Function {0} failed to Parse the XML in VALNEVIK5 ixrovik file [{2}]; /n Message:{1}"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercXmlLoadHierarchyError2P), SetError(2010, "Function {0} failed to load VALNEVIK5 Hierarchy xml Node; {1}"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercXmlLoadLevelError2P), SetError(2015, "Function {0} failed to load VALNEVIK5 Levels xml Node; {1}"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercXmlLoadLevelsError2P), SetError(2020, "Function {0} failed to load VALNEVIK5 Levels xml Node; {1}"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercXmlLoadRectError2P), SetError(2025, "Function {0} failed to load VALNEVIK5 RECT xml Node; {1}"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercXmlLoadHBlockErrorExS1), SetError(2030, "Function {0} failed to load VALNEVIK5 Note xml Node; {1}"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercXmlLoadHBlocksError2P), SetError(2032, "Function {0} failed to load VALNEVIK5 Notess xml Node; {1}"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercXmlLoadScaleErrorExS1), SetError(2030, "Function {0} failed to load VALNEVIK5 Scales xml Node; {1}"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercXmlLoadScalesErrorExC1), SetError(2032, "Function {0} failed to load VALNEVIK5 Scale xml Node - failed at counter {2}; {1}"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercXmlLoadLlCriterionErrorExS1), SetError(2032, "Function {0} failed to load VALNEVIK5 Lowest Level Criterion xml Node - failed at counter {2}; {1}"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercXmlLoadNoteError2P), SetError(2085, "Function {0} failed to load VALNEVIK5 HBlock xml Node; {1}"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercXmlLoadNotesError2P), SetError(2087, "Function {0} failed to load VALNEVIK5 HBlcks xml Node; {1}"));

                // Served by the (code, Exception, string) overload: {0} gets the exception's
                // TargetSite, {1} its message and {2} the caller's class name.
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercDatastructConstructorFailEx1S), SetError(2100, "The constructor {0} of the Class {2} failed to complete; {1}"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercDatastructListFindFailEx1S), SetError(2050, "The property with value {2} could not be found when called by Function {0};  Error Message {1}"));
               _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercMemberNotfoundS3), SetError(2250, "Issue in Function {0}; Error: The element with key {1} could not be found in the collection {2}."));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercScalesNoItemsS2), SetError(2252, "Scale Issue in Function {0}; Error: The verbal scale {1} could not be created because no scale items were provided.   "));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercScaleNoMatchFoundS3), SetError(2254, "Scale Issue in Function {0}; Error: The  scale of type {1} could and index {2} not be found in the list of scales."));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercMethodFailedEx), SetError(2300, "Problem in call to Public Method {0}; Error: {1}"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercMethodInvalidparamsS3), SetError(2302, "Unable to calculate results in {0} because the input parametrs are invalid for this calculation; Error:  {1}.  {2}"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercScaleLevelNotFoundS2), SetError(2304, "Problem in call to Method {0}; Error: The LevelIndex specified - {1} - does not exist in this Hierarchy."));

                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercCalcValuefunctionEx), SetError(2310, "Problem with calculation in valuefunctions; Error:  {1} ."));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercCalcInversevaluefunctionEx), SetError(2311, "Problem with calculation of the inverse valuefunction; Error:  {1} ."));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercCalcPvFailedS2), SetError(2312, "Problem with calculation of Priority Vectors in function {0}; Error:  {1} ."));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercCalcInvpvFailedS2), SetError(2314, "Problem with calculation of Inverse Priority Value in function {0}; Error:  {1} ."));

                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercWalkFailedS3), SetError(2320, "Unable to navigate through the hierarchy -failed in function {0}; Error:  {1}.  {2}"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercCalcModelNotReadyS3), SetError(2324, "Unable to calculate results in {0} because the hierarchy is not ready.; Error:  {1}.  {2}"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercCalcAlternativesNotLoadedS3), SetError(2328, "Unable to calculate results in {0} because no alternatives have been loaded.; Error:  {1}.  {2}"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercCalcXFailedS3), SetError(2330, "Problem with calculation of {1} in function {0}; Error:  {2} ."));

                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercCurveConstructS2), SetError(2304, "Problem creating curves in method {0}; Error: {1}"));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercNotreadyRequestedAltsNotloadedS3), SetError(2500, "The call for {1} results via the the method {0} failed because no {2} alternatives were loaded."));

                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercNotreadyRequiredcalculationsNotPerformedS3), SetError(2502, "The call for {1} results via the the method {0} failed because the required {2} calculations have not been performed."));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercNotreadyRequestedresultsNotNotuptodateS3), SetError(2508, "The call for {1} results via the the method {0} failed because the results are out of date.  You should {2}."));
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercNotreadyMappingtableIssueS3), SetError(2510, "The call to the method {0} failed because {1}.  You should {2}."));
                
                _dictValnevikErrors.Add(Convert.ToInt32(EnValnevikErrCodes.CercElementNotsavedS3), SetError(2800, "Save error in Function {0}; Error: The element with key {1} could not be saved in the collection {2}."));

            }
            catch (Exception ex)
            {
               
                // Stays −1 when the text after the last space of the stack trace is not an integer
                // or the trace is null. The empty catch swallows either failure, so the
                // description below is still set.
                int emline = -1;
                try
                {
                    emline = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(' '))); // tortured way to get line number from the stacktrace.
                }
                catch { }

                // Once this is non-empty, the one-argument GetEmdsErrorInfo takes its failure
                // branch from then on, because nothing clears it.
                ErrorSystemConstructorErrorDescription = $"XX1235 The VALNEVIKError Constructor failed in line {emline} - typically you are loading two items to list with same key.  Exception: {ex.Message}";
                Console.Write("XX1235 " + ErrorSystemConstructorErrorDescription);
            }
            #endregion Static variables for the errors
        }

        #region Private methods
        /// <summary>
        /// Writes a function name and a message into the two ref outputs, replacing what they held.
        /// A null exception gives both placeholder texts. An exception with no TargetSite gives
        /// only the function placeholder.
        /// </summary>
        private static void SaveEx(Exception ex, ref string retsFunction, ref string retsErrMes)
        {
            string sysTargetSite = "UNKNOWN FUNCTION";
            string sysMessage = "NO ERROR MESSAGE AVAILABLE";

            if (ex != null)
            {
                if (ex.TargetSite != null)
                {
                    sysTargetSite = ex.TargetSite.ToString();
                }
                sysMessage = ex.Message;
            }
            retsErrMes = sysMessage;
            retsFunction = sysTargetSite;
        }

        private static ClsValnevikError SetError(int errnumber, string description)
        {
            return new ClsValnevikError(errnumber, description);
        }
        #endregion Private methods

        #region Public Methods
        /// <summary>
        /// Returns the raw template with its {n} placeholders unfilled. An unknown code returns the
        /// 2901 description.
        /// </summary>
        public static string GetErrMsg(EnValnevikErrCodes ec)
        {
            try
            {
                return _dictValnevikErrors[Convert.ToInt32(ec)].Desc;
            }
            catch
            {
                return _valnevikErrorsSystemFailure.Desc;
            }
        }
        /// <summary>
        /// Same lookup as GetErrMsg, but returns the number. An unknown code gives 2901, the same
        /// number that CercErrorValnevikErrorFailure maps to.
        /// </summary>
        public static int GetErrNum(EnValnevikErrCodes ec)
        {
            try
            {
                return _dictValnevikErrors[Convert.ToInt32(ec)].Errnum;
            }
            catch
            {
                return _valnevikErrorsSystemFailure.Errnum;
            }

        }
        /// <summary>
        /// Once the constructor failure text is set, every call returns the 2901 record with that
        /// text appended, whatever code is asked for.
        /// </summary>
        public static EMDSErrorInfo GetEmdsErrorInfo(EnValnevikErrCodes ec)
        {
            EMDSErrorInfo emdsError;

            if (!string.IsNullOrEmpty(ErrorSystemConstructorErrorDescription))
            {
                #region HandlingWhenValnevikErrorsSystemConstructorFails
                ClsValnevikError cdpe = _valnevikErrorsSystemFailure;
                EMDSErrorInfo emdsErrError = new EMDSErrorInfo();
                emdsErrError.ErrorNumber = cdpe.Errnum;
                emdsErrError.ErrorDescription = cdpe.Desc + " Specific Error : " + ErrorSystemConstructorErrorDescription;
                emdsErrError.DoesInvalidateEntireResults = true;
                emdsErrError.errorTypeInfo = ErrorType.eeGeneralException;
                return emdsErrError;

                #endregion HandlingWhenValnevikErrorsSystemConstructorFails
            }
            else
            {
                ClsValnevikError cdpe;

                try
                {
                    // No formatting is applied here, so any {n} placeholders stay in the
                    // description as literal text.
                    cdpe = _dictValnevikErrors[Convert.ToInt32(ec)];
                }
                catch
                {
                    cdpe = _valnevikErrorsSystemFailure;
                }

                emdsError = new EMDSErrorInfo();
                emdsError.ErrorNumber = cdpe.Errnum;
                emdsError.ErrorDescription = cdpe.Desc;
                emdsError.DoesInvalidateEntireResults = true;
                emdsError.errorTypeInfo = ErrorType.eeGeneralException;
                return emdsError;
            }


        }
        /// <summary>
        /// For a call with one string, C# picks this overload over the next one because it needs no
        /// default argument. This overload is the one that sets eeCalculationNotFound.
        /// </summary>
        public static EMDSErrorInfo GetEmdsErrorInfo(EnValnevikErrCodes ec, string s1)
        {
            EMDSErrorInfo emdsError;
            ClsValnevikError cdpe;

            try
            {
                cdpe = _dictValnevikErrors[Convert.ToInt32(ec)];
            }
            catch
            {
                cdpe = _valnevikErrorsSystemFailure;
            }

            emdsError = new EMDSErrorInfo
            {
                ErrorNumber = cdpe.Errnum,
                ErrorDescription = string.Format(cdpe.Desc, s1),
                DoesInvalidateEntireResults = true,
                errorTypeInfo = ErrorType.eeCalculationNotFound
            };
            return emdsError;
        }
        /// <summary>
        /// Used when two strings are passed; errorTypeInfo keeps its value from the new
        /// EMDSErrorInfo. Example: CercCurveConstructS2 with "colCurves.Add" and a message gives
        /// "Problem creating curves in method colCurves.Add; Error: " followed by that message.
        /// </summary>
        public static EMDSErrorInfo GetEmdsErrorInfo(EnValnevikErrCodes ec, string s1, string s2 = "")
        {
            EMDSErrorInfo emdsError;
            ClsValnevikError cdpe;

            try
            {
                cdpe = _dictValnevikErrors[Convert.ToInt32(ec)];
            }
            catch
            {
                cdpe = _valnevikErrorsSystemFailure;
            }


            emdsError = new EMDSErrorInfo
            {
                ErrorNumber = cdpe.Errnum,
                ErrorDescription = string.Format(cdpe.Desc, s1, s2),
                DoesInvalidateEntireResults = true
            };

            return emdsError;
        }
        /// <summary>
        /// An exception that was created but never thrown has no TargetSite; SaveEx writes the
        /// placeholder text for it.
        /// </summary>
        public static EMDSErrorInfo GetEmdsErrorInfo(EnValnevikErrCodes ec, Exception ex)
        {
            EMDSErrorInfo emdsError;
            ClsValnevikError cdpe;

            try
            {
                cdpe = _dictValnevikErrors[Convert.ToInt32(ec)];
            }
            catch
            {
                cdpe = _valnevikErrorsSystemFailure;
            }

            // {0} gets the exception's TargetSite text and {1} its message. As in the two-string
            // overload, errorTypeInfo is not set.
            string sFunction = string.Empty;
            string sMessage = string.Empty;
            SaveEx(ex, ref sFunction, ref sMessage);
            emdsError = new EMDSErrorInfo
            {
                ErrorNumber = cdpe.Errnum,
                ErrorDescription = string.Format(cdpe.Desc, sFunction, sMessage),
                DoesInvalidateEntireResults = true
            };

            return emdsError;
        }
        /// <summary>
        /// Fills {0} and {1} from the exception and {2} from s1, and sets eeGeneralException.
        /// Example: CercDatastructConstructorFailEx1S with "colTradeOffs" gives "The constructor
        /// &lt;TargetSite&gt; of the Class colTradeOffs failed to complete; &lt;message&gt;".
        /// </summary>
        public static EMDSErrorInfo GetEmdsErrorInfo(EnValnevikErrCodes ec, Exception ex, string s1)
        {
            EMDSErrorInfo emdsError;
            ClsValnevikError cdpe;

            try
            {
                cdpe = _dictValnevikErrors[Convert.ToInt32(ec)];
            }
            catch
            {
                cdpe = _valnevikErrorsSystemFailure;
            }

            emdsError = new EMDSErrorInfo();
            emdsError.ErrorNumber = cdpe.Errnum;

            string localFunction = string.Empty;
            string localErrMes = string.Empty;
            SaveEx(ex, ref localFunction, ref localErrMes);
            emdsError.ErrorDescription = string.Format(cdpe.Desc, localFunction, localErrMes, s1);
            emdsError.DoesInvalidateEntireResults = true;
            emdsError.errorTypeInfo = ErrorType.eeGeneralException;
            return emdsError;
        }

        /// <summary>
        /// This is the one overload that reports why the lookup failed. The fallback template has
        /// no placeholders, so the three strings are dropped and " Specific Error: " plus the
        /// lookup exception's message is appended.
        /// </summary>
        public static EMDSErrorInfo GetEmdsErrorInfo(EnValnevikErrCodes ec, string sFunction, string s2, string s3)
        {
            EMDSErrorInfo emdsError;
            ClsValnevikError cdpe;
            string sSystemError = string.Empty;
            try
            {
                cdpe = _dictValnevikErrors[Convert.ToInt32(ec)];
            }
            catch (Exception sysException)
            {
                cdpe = _valnevikErrorsSystemFailure;
                sSystemError = " Specific Error: " + sysException.Message;
            }


            emdsError = new EMDSErrorInfo();
            emdsError.ErrorNumber = cdpe.Errnum;
            emdsError.ErrorDescription = string.Format(cdpe.Desc, sFunction, s2, s3) + sSystemError;
            emdsError.DoesInvalidateEntireResults = true;
            emdsError.errorTypeInfo = ErrorType.eeGeneralException;
            return emdsError;
        }
        /// <summary>
        /// Formats the same way as the (code, Exception, string) overload, but the caller chooses
        /// the error type.
        /// </summary>
        public static EMDSErrorInfo GetEmdsErrorInfo(EnValnevikErrCodes ec, Exception ex, string s1, ErrorType et)
        {
            EMDSErrorInfo emdsError;
            ClsValnevikError cdpe;

            try
            {
                cdpe = _dictValnevikErrors[Convert.ToInt32(ec)];
            }
            catch
            {
                cdpe = _valnevikErrorsSystemFailure;
            }

            emdsError = new EMDSErrorInfo();
            emdsError.ErrorNumber = cdpe.Errnum;

            string localFunction = string.Empty;
            string localErrMes = string.Empty;
            SaveEx(ex, ref localFunction, ref localErrMes);
            emdsError.ErrorDescription = string.Format(cdpe.Desc, localFunction, localErrMes, s1);
            emdsError.DoesInvalidateEntireResults = true;
            emdsError.errorTypeInfo = et;
            return emdsError;
        }
        /// <summary>
        /// The only overload where the caller sets DoesInvalidateEntireResults; every other
        /// overload sets it to true.
        /// </summary>
        public static EMDSErrorInfo GetEmdsErrorInfo(EnValnevikErrCodes ec, Exception ex, string s1, ErrorType et, bool bInvaidatesResults)
        {
            EMDSErrorInfo emdsError;
            ClsValnevikError cdpe;

            try
            {
                cdpe = _dictValnevikErrors[Convert.ToInt32(ec)];
            }
            catch
            {
                cdpe = _valnevikErrorsSystemFailure;
            }

            emdsError = new EMDSErrorInfo();
            emdsError.ErrorNumber = cdpe.Errnum;

            string localFunction = string.Empty;
            string localErrMes = string.Empty;
            SaveEx(ex, ref localFunction, ref localErrMes);
            emdsError.ErrorDescription = string.Format(cdpe.Desc, localFunction, localErrMes, s1);
            emdsError.DoesInvalidateEntireResults = bInvaidatesResults;
            emdsError.errorTypeInfo = et;
            return emdsError;
        }
        #endregion Public Methods
        #endregion STATIC methods
    }
}
