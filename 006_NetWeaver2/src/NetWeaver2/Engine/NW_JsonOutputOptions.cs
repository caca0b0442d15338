/*
 * JSON output options numbered from zero, not as powers of two, so a combination of options needs
 * a set of values rather than a bitwise OR.
 */
namespace NetWeaver2.Engine
{
    public enum NW_JsonOutputOptions
    {
        joPrettyOutput,
        joIncludeID,
        joIncludeName,
        joIncludeHint,
        joIncludeTopicType,
        joIncludeData,
        joIncludeNulls,
        joIncludeConstants,
        joIncludeCalcs,
        joIncludeGoals,
        joIncludeGroups
    }
}
