namespace JalveLia.Dialog
{
    /// <summary>
    /// Buttons that can be set on Dialogs
    /// </summary>
    internal enum TLannenoMsgButtonGroup { OK, OKCancel, YesNoCancel, YesNo }
}
