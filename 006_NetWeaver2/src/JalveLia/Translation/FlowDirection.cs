namespace JalveLia.Translation
{
    /// <summary>
    /// Enumeration for Windows Forms support of Languages
    /// </summary>
    public enum FlowDirection
    {
        /// <summary>
        /// Direction in which text runs for the current language.
        /// </summary>
        LeftToRight,
        RightToLeft
    }
}
