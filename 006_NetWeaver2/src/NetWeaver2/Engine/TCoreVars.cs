/*
 * Holds one shared string constant, a parenthesised header record tagged as binary.
 */
namespace NetWeaver2.Engine
{
    class TCoreVars
    {
        public const string NW_KB_BINARY_STR = "(header 6 0 \"binary\" \"NetWeaver2 - Example Software Co\" 0 0 0 0 0)";
    }
}
