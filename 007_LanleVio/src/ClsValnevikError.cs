namespace LanleVio
{
    /// <summary>
    /// One catalogue entry: a number plus a format string whose {n} placeholders are filled by the
    /// ValnevikErrors.GetEmdsErrorInfo overloads.
    /// </summary>
    internal class ClsValnevikError
    {


        #region Constructor(s)
        internal ClsValnevikError()
        {
            Errnum = 0;
            Desc = string.Empty;
        }
        internal ClsValnevikError(int errnumber, string description)
        {

            Errnum = errnumber;
            Desc = description;
        }
        #endregion Constructor(s)

        #region Properites

        internal string Desc
        {
            get;
            set;
        }
        internal int Errnum
        {
            get;
            set;

        }

        internal string Publicmethod
        {
            get;
            set;
        }

        internal string Sourcefunction
        {
            get;
            set;
        }
        #endregion Properites
    }
}
