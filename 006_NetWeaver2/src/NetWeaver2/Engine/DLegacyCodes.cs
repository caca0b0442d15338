using System;
using System.Linq;

namespace NetWeaver2.Engine
{
    /// <summary>
    ///   Stores the legacy to modern node codes conversion.
    ///   The conversion matrix is stored in the
    ///   legacyToModernMatrix variable.
    ///   If any new node code is added into the system,
    ///   this matrix should be updated accordingly.
    /// </summary>
    internal class DLegacyCodes
    {
        /// <summary>
        /// Sorted in ordinal order, and each entry's position equals its NW_LegacyCodes value.
        /// Insert new names in sorted position and keep both tables aligned.
        /// </summary>
        private static readonly string[] typeStrings;
        /// <summary>
        /// Indexed by NW_LegacyCodes value. ___x marks a legacy code that has no modern node.
        /// Several legacy codes share one target: _NEGATION becomes __SUB, _X becomes __MULT, and
        /// _VAR_BRACKET and _VAR_BLOCK both become __VARH.
        /// </summary>
        private static readonly NW_NodeCodes[] legacyToModernMatrix;
        /// <summary>
        /// The tables are built once, the first time the class is used.
        /// </summary>
        static DLegacyCodes()
        {
            typeStrings = new string[]{
        "", // _UNDEFINED = 0
        "!=", // _NOT_EQUAL_TO = 1
        "#", // _ANYCODE = 2
        "(", // _PARENTHESIS_OPEN = 3
        ")", // _PARENTHESIS_CLOSE = 4
        "*", // _MULT = 5
        "+", // _ADD = 6
        "-", // _SUB = 7
        "/", // _DIV = 8
        "<", // _LESS_THAN = 9
        "<=", // _LESS_THAN_EQUALS = 10
        "=", // _EQUALS = 11
        "==", // _EQUATION = 12
        ">", // _GREATER_THAN = 13
        ">=", // _GREATER_THAN_EQUALS = 14
        "abs", // _ABS_BRACKET = 15
        "acos", // _ACOS = 16
        "affirmation", // _AFFIRMATION = 17
        "alias", // _ALIAS = 18
        "and", // _AND = 19
        "arg", // _ARG_BRACKET = 20
        "asin", // _ASIN = 21
        "assumptions", // _ASSUMPTIONS = 22
        "atan", // _ATAN = 23
        "ave", // _AVERAGE_BRACKET = 24
        "ave-nz", // _AVERAGE_NZ_BRACKET = 25
        "ceil", // _CEIL_BRACKET = 26
        "choices", // _CHOICES = 27
        "cignore", // _CIGNORE = 28
        "citation", // _CITATION = 29
        "class", // _CLASS = 30
        "code", // _CODE = 31
        "comment", // _COMMENT = 32
        "const", // _CONST = 33
        "cos", // _COS_BRACKET = 34
        "cosh", // _COSH = 35
        "created", // _CREATED = 36
        "curve", // _CURVE_BRACKET = 37
        "cvar", // _VAR_BRACKET = 38
        "data", // _DATA = 39
        "debug", // _DEBUG = 40
        "def", // _DEF = 41
        "defaults", // _DEFAULTS = 42
        "deg2rad", // _DEG2RAD_BRACKET = 43
        "domain_src", // _DOMAIN_SRC = 44
        "exp", // _EXP_BRACKET = 45
        "explanation", // _EXPLANATION = 46
        "farg", // _FARG_BRACKET = 47
        "floor", // _FLOOR_BRACKET = 48
        "forced", // _FORCED = 49
        "goal", // _GOAL = 50
        "group", // _GROUP = 51
        "header", // _HEADER = 52
        "if", // _IF_BRACKET = 53
        "ignore", // _IGNORE = 54
        "link", // _LINK = 55
        "ln", // _LN_BRACKET = 56
        "log", // _LOG_BRACKET = 57
        "max", // _MAX_BRACKET = 58
        "min", // _MIN_BRACKET = 59
        "mod", // _MOD_BRACKET = 60
        "modified", // _MODIFIED = 61
        "name", // _BOSS_NAME = 62
        "negation", // _NEGATION = 63
        "not", // _NOT = 64
        "note", // _NOTE = 65
        "null", // _NULL_ = 66
        "object", // _OBJECT = 67
        "or", // _OR = 68
        "pair", // _PAIR_BRACKET = 69
        "pow", // _POW_BRACKET = 70
        "rad2deg", // _RAD2DEG_BRACKET = 71
        "require", // _REQUIRE = 72
        "sin", // _SIN_BRACKET = 73
        "sinh", // _SINH = 74
        "slot", // _SLOT = 75
        "sor", // _SOR_BRACKET = 76
        "sqrt", // _SQRT_BRACKET = 77
        "switch", // _SWITCH = 78
        "tan", // _TAN_BRACKET = 79
        "tanh", // _TANH = 80
        "text", // _TEXT = 81
        "u", // _UNION = 82
        "var", // _VAR_BLOCK = 83
        "weight", // _WEIGHT = 84
        "x", // _X = 85
        "xor", // _XOR = 86
        "z1", // _Z_ = 87
        "z2", // _Z2 = 88
        "z3" // _Z3 = 89
            };

            legacyToModernMatrix = new NW_NodeCodes[]{
        //   To                   From - Legacy Code index
        NW_NodeCodes.___x,	    // _UNDEFINED             = 0           
    NW_NodeCodes.__NOTEQUALS,	// _NOT_EQUAL_TO          = 1           
    NW_NodeCodes.___x,	    // _ANYCODE               = 2                   
    NW_NodeCodes.___x,	    // _PARENTHESIS_OPEN      = 3           
    NW_NodeCodes.___x,	    // _PARENTHESIS_CLOSE     = 4           
    NW_NodeCodes.__MULT,	// _MULT                  = 5           
    NW_NodeCodes.__ADD,	        // _ADD                   = 6           
    NW_NodeCodes.__SUB,	        // _SUB                   = 7           
    NW_NodeCodes.__DIV,	        // _DIV                   = 8           
    NW_NodeCodes.__LT,	        // _LESS_THAN             = 9           
    NW_NodeCodes.__LE,	        // _LESS_THAN_EQUALS      = 10          
    NW_NodeCodes.__EQUALS,	// _EQUALS                = 11          
    NW_NodeCodes.__EQUATION,	// _EQUATION              = 12          
    NW_NodeCodes.__GT,	        // _GREATER_THAN          = 13
    NW_NodeCodes.__GE,	        // _GREATER_THAN_EQUALS   = 14
    NW_NodeCodes.__ABS,	        // _ABS_BRACKET           = 15
    NW_NodeCodes.__ACOS,	// _ACOS                  = 16
    NW_NodeCodes.___x,	    // _AFFIRMATION           = 17
    NW_NodeCodes.___x,	    // _ALIAS                 = 18
    NW_NodeCodes.__AND,		// _AND                   = 19
    NW_NodeCodes.__CARG,	// _ARG_BRACKET           = 20
    NW_NodeCodes.__ASIN,	// _ASIN                  = 21
    NW_NodeCodes.___x,	    // _ASSUMPTIONS           = 22
    NW_NodeCodes.__ATAN,	// _ATAN                  = 23
    NW_NodeCodes.__AVE,	        // _AVERAGE_BRACKET       = 24
    NW_NodeCodes.__AVENZ,	// _AVERAGE_NZ_BRACKET    = 25
    NW_NodeCodes.__CEIL,	// _CEIL_BRACKET          = 26
    NW_NodeCodes.___x,	    // _CHOICES               = 27
    NW_NodeCodes.___x,	    // _CIGNORE               = 28
    NW_NodeCodes.___x,	    // _CITATION              = 29
    NW_NodeCodes.___x,	    // _CLASS                 = 30
    NW_NodeCodes.___x,	    // _CODE                  = 31
    NW_NodeCodes.___x,	    // _COMMENT               = 32
    NW_NodeCodes.___x,	    // _CONST                 = 33
    NW_NodeCodes.__COS,	        // _COS_BRACKET           = 34
    NW_NodeCodes.__COSH,	// _COSH                  = 35
    NW_NodeCodes.___x,	    // _CREATED               = 36
    NW_NodeCodes.__FCURVE,	// _CURVE_BRACKET         = 37
    NW_NodeCodes.__VARH,	// _VAR_BRACKET           = 38
    NW_NodeCodes.___x,	    // _DATA                  = 39
    NW_NodeCodes.___x,	    // _DEBUG                 = 40
    NW_NodeCodes.___x,	    // _DEF                   = 41
    NW_NodeCodes.___x,	    // _DEFAULTS              = 42
    NW_NodeCodes.__D2R,	        // _DEG2RAD_BRACKET       = 43
    NW_NodeCodes.___x,	    // _DOMAIN_SRC            = 44
    NW_NodeCodes.__EXP,	        // _EXP_BRACKET           = 45
    NW_NodeCodes.___x,	    // _EXPLANATION           = 46
    NW_NodeCodes.__FARG,	// _FARG_BRACKET          = 47
    NW_NodeCodes.__FLOOR,	// _FLOOR_BRACKET         = 48
    NW_NodeCodes.___x,	    // _FORCED                = 49
    NW_NodeCodes.__GOALH,	// _GOAL                  = 50
    NW_NodeCodes.__GROUPH,	// _GROUP                 = 51
    NW_NodeCodes.___x,	    // _HEADER                = 52
    NW_NodeCodes.__IF,	        // _IF_BRACKET            = 53
    NW_NodeCodes.___x,	    // _IGNORE                = 54
    NW_NodeCodes.___x,	    // _LINK                  = 55
    NW_NodeCodes.__LN,	        // _LN_BRACKET            = 56
    NW_NodeCodes.__LOG,	        // _LOG_BRACKET           = 57
    NW_NodeCodes.__MAX,	        // _MAX_BRACKET           = 58
    NW_NodeCodes.__MIN,	        // _MIN_BRACKET           = 59
    NW_NodeCodes.__MOD,	        // _MOD_BRACKET           = 60
    NW_NodeCodes.___x,	    // _MODIFIED              = 61
    NW_NodeCodes.___x,	    // _BOSS_NAME             = 62
    NW_NodeCodes.__SUB,	        // _NEGATION              = 63
    NW_NodeCodes.__NOT,	        // _NOT                   = 64
    NW_NodeCodes.__NOTE,	// _NOTE                  = 65
    NW_NodeCodes.___x,	    // _NULL_                 = 66
    NW_NodeCodes.___x,	    // _OBJECT                = 67
    NW_NodeCodes.__OR,	        // _OR                    = 68
    NW_NodeCodes.__COORPAIR,	// _PAIR_BRACKET          = 69
    NW_NodeCodes.__POW,	        // _POW_BRACKET           = 70
    NW_NodeCodes.__R2D,	        // _RAD2DEG_BRACKET       = 71
    NW_NodeCodes.___x,	    // _REQUIRE               = 72
    NW_NodeCodes.__SIN,	        // _SIN_BRACKET           = 73
    NW_NodeCodes.__SINH,	// _SINH                  = 74
    NW_NodeCodes.___x,	    // _SLOT                  = 75
    NW_NodeCodes.__SOR,	        // _SOR_BRACKET           = 76
    NW_NodeCodes.__SQRT,	// _SQRT_BRACKET          = 77
    NW_NodeCodes.__SWITCH,	// _SWITCH                = 78
    NW_NodeCodes.__TAN,	        // _TAN_BRACKET           = 79
    NW_NodeCodes.__TANH,	// _TANH                  = 80
    NW_NodeCodes.___x,	    // _TEXT                  = 81
    NW_NodeCodes.__UNION,	// _UNION                 = 82
    NW_NodeCodes.__VARH,	// _VAR_BLOCK             = 83
    NW_NodeCodes.___x,	    // _WEIGHT                = 84
    NW_NodeCodes.__MULT,	// _X                     = 85
    NW_NodeCodes.__XOR,	        // _XOR                   = 86
    NW_NodeCodes.___x,	    // _Z_                    = 87
    NW_NodeCodes.___x,	    // _Z2                    = 88
    NW_NodeCodes.___x          // _Z3                    = 89 
              };
        }

        /// <summary>
        /// Return the index of the reference from typeStrings array
        /// After receiving index is typecasted to NW_LegacyCodes
        /// </summary>
        /// <param name="aChunk">string name from the 'legacy' class</param>
        /// <returns></returns>
        public static NW_LegacyCodes GetFuncIndex(string aChunk)
        {
            // Matching ignores case because the input is lowered first, and every table entry is
            // lowercase.
            string funcName = aChunk.ToLower();

            int i, c;
            // Searches indices 0 up to _LAST - 1, so both tables must have at least _LAST entries.
            c = (int)NW_LegacyCodes._LAST - 1;
            i = (int)NW_LegacyCodes._UNDEFINED;

                int cmp;
                if (i <= c)
                {
                    c = c + 1;
                  do
                    {
                        // string.Compare here is culture-sensitive. Only a result of 0 counts as a
                        // match, so the order of the table is not relied on.
                        cmp = string.Compare(funcName, typeStrings[i]);
                        if (0 == cmp)
                        {
                            return (NW_LegacyCodes)i;
                        }
                        i = i + 1;
                    } while (i != c);
                }
             // Any name that is not in the table is treated as plain text.
             return NW_LegacyCodes._TEXT;
        }

        /// <summary>
        /// String representation of node type name
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static string GetFuncName(NW_LegacyCodes code)
        {
            int anIndex = (int)code;
            // Returns an empty string for codes outside the table instead of throwing.
            return (0 <= anIndex && anIndex < (int)NW_LegacyCodes._LAST
                   ? typeStrings[anIndex]
                   : "");
        }

        // Convert legacy index to modern enumeration for each modern node type
        public static NW_NodeCodes LegacyToModern(NW_LegacyCodes aLegacyCode)
        {
            // Throws for codes outside the table, and also for codes that have no modern
            // equivalent.
            if ((int)aLegacyCode<0 || (int)aLegacyCode>=(int)NW_LegacyCodes._LAST)
                throw new NetWeaverLegacyParseException(
                    $"Bad index for legacy to modern node code conversion: {(int)aLegacyCode}");
            NW_NodeCodes aCode;
            aCode = legacyToModernMatrix[(int)aLegacyCode];
            if (aCode == NW_NodeCodes.___x)
                throw new NetWeaverLegacyParseException(
                    $"Index not in array for legacy to modern node code conversion: {(int)aLegacyCode}");
            return aCode;
        }
    }
}
