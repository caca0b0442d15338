namespace JalveLia.Types
{
    /// <summary>
    /// Possible result by TLannenoForm.ShowModal method. We need to use different logic on Pascal and .Net
    /// </summary>
    public enum TLannenoMsgResultType
    {
        /// <summary>
        /// Numbering starts at 1, so 0 is never a valid result.
        /// </summary>
        msgOK = 1,
        msgCancel = 2,
        msgYes = 3,
        msgNo = 4
    }
}
