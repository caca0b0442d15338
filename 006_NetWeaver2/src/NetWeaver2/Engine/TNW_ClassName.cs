/*
 * Maps node class codes to the short labels used when displaying nodes: logic operators,
 * comparisons, arithmetic operators, function names and constants. Most labels are fixed literals.
 * The truth constants and the error code are read from DSession globals on each call, so they
 * follow whatever strings the session currently holds. Codes not listed, including the two null
 * codes, produce an empty string. Callers therefore cannot tell these cases apart from the label
 * alone.
 */
namespace NetWeaver2.Engine
{
    //-----------------------------------------------------------
    //
    //                   NODE CLASS DISPLAY NAMES
    //
    //-----------------------------------------------------------
    internal class TNW_ClassName
    {
        //---------------
        public static string ClassName(NW_NodeCodes aClassID)
        {
            string retVal;
            switch (aClassID)
            {
                // A coordinate pair is labelled with the plain two-letter text "xy".
                case NW_NodeCodes.__COORPAIR:
                    retVal = "xy";
                    break;
                case NW_NodeCodes.__AND:
                    retVal = "AND";
                    break;
                case NW_NodeCodes.__NOT:
                    retVal = "NOT";
                    break;
                // Both the logical null and the calculation null codes return an empty label.
                case NW_NodeCodes.__NULL:
                    retVal = "";
                    break;
                case NW_NodeCodes.__OR:
                    retVal = "OR";
                    break;
                case NW_NodeCodes.__SOR:
                    retVal = "SOR";
                    break;
                case NW_NodeCodes.__XOR:
                    retVal = "XOR";
                    break;
                case NW_NodeCodes.__UNION:
                    retVal = "U";
                    break;
                // The comparison labels use the Unicode symbols ≤, ≥ and ≠, so any output that
                // shows them must handle characters outside ASCII.
                case NW_NodeCodes.__LT:
                    retVal = "<";
                    break;
                case NW_NodeCodes.__LE:
                    retVal = "≤";
                    break;
                // Equality comparison and equation both return "=", so the label alone cannot
                // distinguish these two node kinds.
                case NW_NodeCodes.__EQUALS:
                    retVal = "=";
                    break;
                case NW_NodeCodes.__GE:
                    retVal = "≥";
                    break;
                case NW_NodeCodes.__GT:
                    retVal = ">";
                    break;
                case NW_NodeCodes.__NOTEQUALS:
                    retVal = "≠";
                    break;
                case NW_NodeCodes.__ADD:
                    retVal = "+";
                    break;
                case NW_NodeCodes.__DIV:
                    // Division uses the ÷ symbol rather than a slash, another non-ASCII label.
                    retVal = "÷";
                    break;
                case NW_NodeCodes.__EQUATION:
                    retVal = "=";
                    break;
                case NW_NodeCodes.__IF:
                    retVal = "if";
                    break;
                // Multiplication is labelled with the letter x, not an asterisk or the × sign.
                case NW_NodeCodes.__MULT:
                    retVal = "x";
                    break;
                case NW_NodeCodes.__SUB:
                    retVal = "-";
                    break;
                case NW_NodeCodes.__NULLCALC:
                    // The calculation null code has no label of its own.
                    retVal = "";
                    break;
                case NW_NodeCodes.__ABS:
                    retVal = "abs";
                    break;
                case NW_NodeCodes.__ACOS:
                    retVal = "acos";
                    break;
                case NW_NodeCodes.__ASIN:
                    retVal = "asin";
                    break;
                case NW_NodeCodes.__ATAN:
                    retVal = "atan";
                    break;
                case NW_NodeCodes.__AVE:
                    retVal = "ave";
                    break;
                case NW_NodeCodes.__AVENZ:
                    // The variant of average gets the hyphenated label "ave-nz", kept separate
                    // from plain "ave".
                    retVal = "ave-nz";
                    break;
                case NW_NodeCodes.__CEIL:
                    retVal = "ceil";
                    break;
                case NW_NodeCodes.__COS:
                    retVal = "cos";
                    break;
                case NW_NodeCodes.__COSH:
                    retVal = "cosh";
                    break;
                case NW_NodeCodes.__D2R:
                    retVal = "deg2rad";
                    break;
                case NW_NodeCodes.__EXP:
                    retVal = "exp";
                    break;
                case NW_NodeCodes.__FLOOR:
                    retVal = "floor";
                    break;
                case NW_NodeCodes.__LN:
                    retVal = "ln";
                    break;
                case NW_NodeCodes.__LOG:
                    retVal = "log";
                    break;
                case NW_NodeCodes.__MAX:
                    retVal = "max";
                    break;
                case NW_NodeCodes.__MIN:
                    retVal = "min";
                    break;
                case NW_NodeCodes.__MOD:
                    retVal = "mod";
                    break;
                case NW_NodeCodes.__POW:
                    // Power is written out as a word, unlike the other arithmetic operators.
                    retVal = "power";
                    break;
                case NW_NodeCodes.__R2D:
                    retVal = "rad2deg";
                    break;
                case NW_NodeCodes.__SIN:
                    retVal = "sin";
                    break;
                case NW_NodeCodes.__SINH:
                    retVal = "sinh";
                    break;
                case NW_NodeCodes.__SQRT:
                    retVal = "sqrt";
                    break;
                case NW_NodeCodes.__TAN:
                    retVal = "tan";
                    break;
                case NW_NodeCodes.__TANH:
                    retVal = "tanh";
                    break;
                case NW_NodeCodes.__ROUND:
                    retVal = "round";
                    break;
                case NW_NodeCodes.__E:
                    retVal = "e";
                    break;
                case NW_NodeCodes.__ERROR:
                    // The error label is taken from the session setting, not a literal, so
                    // changing the session string changes what is displayed.
                    retVal = DSession.gErrorString;
                    break;
                case NW_NodeCodes.__FALSE:
                    // False, true and undetermined follow the same rule: their labels come from
                    // the current session strings.
                    retVal = DSession.gFalseString;
                    break;
                case NW_NodeCodes.__K:
                    retVal = "k";
                    break;
                case NW_NodeCodes.__PI:
                    // The constant pi uses the Greek letter π as its label.
                    retVal = "π";
                    break;
                case NW_NodeCodes.__TRUE:
                    retVal = DSession.gTrueString;
                    break;
                case NW_NodeCodes.__UNDETERMINED:
                    retVal = DSession.gUndeterminedString;
                    break;
                default:
                    // Any code without a case here, including ones added to the enum later, falls
                    // back to the same empty string as the null codes.
                    retVal = string.Empty;
                    break;
            }
            return retVal;
        }
    }
}
