namespace NetWeaver2.Engine
{
    /// <summary>
    /// Member order fixes the integer values.
    /// </summary>
    public enum NW_KbGuidMatchType
    {
        // No need to match, just check for definition
        kbgm_None,
        // Match xml in file exactly
        kbgm_Match,
        // Compare just the guid and version from the file
        kbgm_Partial
    }
}
