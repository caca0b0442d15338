/*
 * Keeps a named, empty AltRatings table beside a public error field. Each of the three
 * constructors, whatever collections it is given, only resets that error to the no-error code, and
 * nothing in the class fills the table.
 */
using System.Data;

namespace LanleVio
{
    internal class clsAlternativesRatings
    {
        public clsAlternativesRatings()
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        }
        // constructor
        public clsAlternativesRatings(ColHBlocks HBlocks, colScales Scales)
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        }

        // constructor
        public clsAlternativesRatings(ColHBlocks HBlocks, colScales Scales, colLLCriteria LLCriteria)
        {
            error = ValnevikErrors.GetEmdsErrorInfo(EnValnevikErrCodes.CercNoError);
        }
        private DataTable dtAltRatings = new DataTable("AltRatings");

        public EMDSErrorInfo error = new EMDSErrorInfo();
    }

}
