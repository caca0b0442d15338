/*
 * Numeric codes for node kinds. Internal kinds are negative, and __BOGUS is -1 for an unknown
 * code. Positive codes come in blocks of a thousand, so integer division by 1000 gives the block:
 * 1 groups, 2 arguments, 3 score handling, 4 logic, 5 comparisons, 6 equations, 7 functions, 8
 * constants and 9 class handling. For example, __LE is 5001, and 5001 / 1000 = 5 puts it among the
 * comparisons.
 */
namespace NetWeaver2.Engine
{
    public enum NW_NodeCodes
    {
        /// <summary>
        /// Internal kinds all lie at -1001 or below, which keeps them apart from __BOGUS at -1.
        /// </summary>
        __CALC = -1015,
        __COMPARE = -1014,
        __CONSTANT = -1013,
        __VAR = -1012,
        __BOSS = -1011,
        __ARG = -1010,
        __PROXY = -1009,
        __PROJ = -1002,
        __NODE = -1001,
        //local code for unknow code
        __BOGUS = -1,
        //Group Nodes
        __GROUP = 1000,
        __GOAL = 1001,
        __NOTE = 1002,
        __CVAR = 1003,
        __SVAR = 1004,
        //Argument Nodes
        __FCURVE = 2000,
        __GOALH = 2001,
        __GROUPH = 2002,
        __SWITCH = 2003,
        __VARH = 2004,
        //Score Handling Nodes... 
        __CARG = 3000,
        __FARG = 3001,
        __COORPAIR = 3002,
        //And
        __AND = 4000,
        __NOT = 4001,
        __NULL = 4002,
        __OR = 4003,
        __SOR = 4004,
        __XOR = 4005,
        __UNION = 4006,
        //Compare Nodes
        __LT = 5000,
        __LE = 5001,
        __EQUALS = 5002,
        __GE = 5003,
        __GT = 5004,
        __NOTEQUALS = 5005,
        //Equation Nodes
        __ADD = 6000,
        __DIV = 6001,
        __EQUATION = 6002,
        __IF = 6003,
        __MULT = 6004,
        __SUB = 6005,
        __NULLCALC = 6006,
        __FUNC = 6007,
        //Funciton Nodes
        __ABS = 7000,
        __ACOS = 7001,
        __ASIN = 7002,
        __ATAN = 7003,
        __AVE = 7004,
        __AVENZ = 7005,
        __CEIL = 7006,
        __COS = 7007,
        __COSH = 7008,
        __D2R = 7009,
        __EXP = 7010,
        __FLOOR = 7011,
        __LN = 7012,
        __LOG = 7013,
        __MAX = 7014,
        __MIN = 7015,
        __MOD = 7016,
        __POW = 7017,
        __R2D = 7018,
        __SIN = 7019,
        __SINH = 7020,
        __SQRT = 7021,
        __TAN = 7022,
        __TANH = 7023,
        /// <summary>
        /// __ROUND comes last in the function block at 7024, after __TANH rather than in
        /// alphabetical order, so the codes before it keep their values.
        /// </summary>
        __ROUND = 7024,
        //Constant Nodes
        __E = 8000,
        __ERROR = 8001,
        __FALSE = 8002,
        __K = 8003,
        __PI = 8004,
        __TRUE = 8005,
        __UNDETERMINED = 8006,
        //Class handling Nodes
        __DOCOBJ = 9000,
        __CHOICEITEM = 9001,
        __HIEROBJ = 9002,
        //EXTRA NODE
        ___x = 100000
    }
}
