/*
 * Two parallel tables of twelve crisp comparison operators that share indexes: display text, and
 * parse text with a trailing space. Index five displays as "<>" but parses as "!= ".
 */
#nullable disable

namespace NetWeaver2.Engine;

internal class TCrispArgOps
{
    public static readonly string[] opStr;


    public static readonly string[] opParseStr;

    static TCrispArgOps()
    {
        opStr = new[]
        {
            "<", "<=", "=", ">=", ">", "<>", "is in", "contains", "is like", "sounds like", "regex", "null"
        };
        opParseStr = new[]
        {
            "< ", "<= ", "= ", ">= ", "> ", "!= ", "is in ", "contains ", "is like ", "sounds like ", "regex ", "null "
        };
    }
}
