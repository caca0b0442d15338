/*
 * Value kinds for database link items; vtBogus is zero, so it is the default for an unset kind.
 */
namespace NetWeaver2.Engine
{
    public enum TDbLinkInfoValueItemType
    {
        vtBogus,
        vtGroup,
        vtCalc,
        vtGoal,
        vtGlobalString,
        vtGlobalFloat,
        vtString,
        vtFloat,
        vtInt,
        vtBool,
        vtDateTime
    };
}
