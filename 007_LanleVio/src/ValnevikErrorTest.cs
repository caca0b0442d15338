namespace LanleVio
{
    class ValnevikErrorTest
    {
        /// <summary>
        /// Both fields read the static catalogue, so creating this class runs the ValnevikErrors static
        /// constructor first.
        /// </summary>
        private int _ierrNum = ValnevikErrors.GetErrNum(EnValnevikErrCodes.CercUnknownError);
        private string _ierrDesc = ValnevikErrors.GetErrMsg(EnValnevikErrCodes.CercUnknownError);

    }
}
