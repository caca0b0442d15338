namespace JalveLia.Dialog
{
    /// <summary>
    /// All the types of message classes that can be shown in the Dialog...
    /// </summary>
    public enum TMsgDlgType
    {
        /// <summary>
        /// Member order fixes the integer values.
        /// </summary>
        mtConfirmation,
        mtInformation,
        mtWarning,
        mtError
    };
}
