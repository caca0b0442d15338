/*
 * Use markers numbered in sequence from zero, so they are not bit flags.
 */
namespace NetWeaver2.Engine
{
    public enum NW_UseFlags
    {
        use_unknown,
        use_case_sensitive,
        use_numeric,
        use_affirmative,
        use_negative,
        use_constant
    };
}
