namespace NetWeaver2.Engine
{
    public enum NW_LegacyCodes
    {
        /// <summary>
        /// _BOGUS is pinned at -1, so _TEXT is 0 and every later code counts up by one. Inserting a
        /// member shifts all the codes after it.
        /// </summary>
        _BOGUS = -1, //_BOGUS        
        _TEXT, //_TEXT
        /// <summary>
        /// Slot 0 of the DLegacyCodes tables, where the keyword search starts; the same code as _TEXT.
        /// </summary>
        _UNDEFINED = _TEXT,
        _NEQ, //_NEQ
        _SCRIPT_COMMENT, //_SCRIPT_COMMENT
        _BEGIN, //_BEGIN
        _END, //_END
        _MULT, //_MULT
        _ADD, //_ADD
        _SUB, //_SUB
        _DIV, //_DIV
        _LT, //_LT
        _LE, //_LE
        _EQ, //_EQ
        _EQQ, //_EQQ
        _GT, //_GT
        _GE, //_GE
        _ABS, //_ABS
        _ACOS, //_ACOS
        _AFFIRMATION, //_AFFIRMATION
        _ALIAS, //_ALIAS
        _AND, //_AND
        _ARG, //_ARG
        _ASIN, //_ASIN
        _ASSUMPTIONS, //_ASSUMPTIONS
        _ATAN, //_ATAN
        _AVE, //_AVE
        _AVENZ, //_AVENZ
        _CEIL, //_CEIL
        _CHOICES, //_CHOICES
        _CIGNORE, //_CIGNORE
        _CITATION, //_CITATION
        _CLASS, //_CLASS
        _CODE, //_CODE
        _COMMENT, //_COMMENT
        _CONST, //_CONST
        _COS, //_COS
        _COSH, //_COSH
        _CREATED, //_CREATED
        _CURVE, //_CURVE
        _CVAR, //_CVAR
        _DATA, //_DATA
        _DEBUGNW, //_DEBUGNW
        _DEFINITION, //_DEFINITION
        _DEFAULTS, //_DEFAULTS
        _D2R, //_D2R
        _DOMAINSRC, //_DOMAINSRC
        _EXP, //_EXP
        _EXPLANATION, //_EXPLANATION
        _FARG, //_FARG
        _FLOOR, //_FLOOR
        _FORCED, //_FORCED
        _GOAL, //_GOAL
        _GROUP, //_GROUP
        _HEADER, //_HEADER
        _IF, //_IF
        _IGNORE, //_IGNORE
        _LINK, //_LINK
        _LN, //_LN
        _LOG, //_LOG
        _MAX, //_MAX
        _MIN, //_MIN
        _MOD, //_MOD
        _MODIFIED, //_MODIFIED
        _NAME, //_NAME
        _NEGATION, //_NEGATION
        _NOT, //_NOT
        _NOTE, //_NOTE
        _NULL, //_NULL
        _OBJECT, //_OBJECT
        _OR, //_OR
        _PAIR, //_PAIR
        _POW, //_POW
        _R2D, //_R2D
        _REQUIRE, //_REQUIRE
        _SIN, //_SIN
        _SINH, //_SINH
        _SLOT, //_SLOT
        _SOR, //_SOR
        _SQRT, //_SQRT
        _SWITCH, //_SWITCH
        _TAN, //_TAN
        _TANH, //_TANH
        _TXT, //_TXT
        _UNION, //_UNION
        _VAR, //_VAR
        _WEIGHT, //_WEIGHT
        /// <summary>
        /// Two members share this line, so _XOR is one more than _MULT2, and the filler codes
        /// follow after _XOR.
        /// </summary>
        _MULT2, _XOR, //_MULT2
        _ZFILLER1, //_ZFILLER1
        _ZFILLER2, //_ZFILLER2
        _ZFILLER3, //_ZFILLER3
        /// <summary>
        /// Kept last, so its value is one more than the final real code.
        /// </summary>
        _LAST, //_LAST
        /// <summary>
        /// Keywords of older files that FindKeyWord's switch names. They lie past _LAST, outside the
        /// DLegacyCodes tables, so GetFuncIndex never returns them and they name no node.
        /// </summary>
        _RESTART, _SHAPETYPE, _OPERATOR, _STATEMENT, _TERM, _DOMAIN, _VARIABLE, _INCOMING, _CONSTANT,
        _FIRED, _PASSED, _EVOKED
    }
}
