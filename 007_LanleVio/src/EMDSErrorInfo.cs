using System;

namespace LanleVio
{
    /// <summary>
    /// Result of one operation passed back to the calling client; a new instance means success
    /// until its fields are overwritten.
    /// </summary>
    public class EMDSErrorInfo
    {
         /// <summary>
         /// Starts as a success result: number 0, type eeNoError and results kept.
         /// </summary>
         public EMDSErrorInfo()
        {
            try
            {
                ErrorNumber = 0;
                ErrorDescription = "No Error, really!";
                DoesInvalidateEntireResults = false;
                errorTypeInfo = ErrorType.eeNoError;
            }
            catch (Exception ex)
            {
                // Only writes to the console; the object is still returned with whatever fields
                // were set before the failure.
                Console.Write("XX1234 Error message " + ex.Message);
            }
        }


        /// <summary>
        /// True = Clear results relative to this variant
        /// as they are no valid anymore.
        /// </summary>
        public bool DoesInvalidateEntireResults { get; set; }

        /// <summary>
        /// Error message to pass back.
        /// </summary>
        public string ErrorDescription { get; set; }
        /// <summary>
        /// Error Number to pass back.
        /// </summary>
        public int ErrorNumber { get; set; }
        /// <summary>
        /// Error Type.
        /// </summary>
        public ErrorType errorTypeInfo { get; set; }
    }

    /// <summary>
    /// Members have no explicit values, so they number from 0 in order; inserting one shifts every
    /// later code.
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// No error
        /// </summary>
        eeNoError,
        /// <summary>
        /// Exception behaivour
        /// </summary>
        eeGeneralException,
        /// <summary>
        /// Calculation from Workflow not found.
        /// </summary>
        eeCalculationNotFound,
        /// <summary>
        /// Database related exception
        /// </summary>
        eeDatabaseError,
        /// <summary>
        /// Web service related exception.
        /// </summary>
        eeWebServiceError,

        /// <summary>
        /// Workflow related exception
        /// </summary>
        eeWorkflowError,

        eeModelNotFound,

        eeModelNotLoaded,

        /// <summary>
        /// The library was called with no model loaded (same value as eeModelNotLoaded)
        /// </summary>
        LibraryValnevikModel = eeModelNotLoaded
    }
}
