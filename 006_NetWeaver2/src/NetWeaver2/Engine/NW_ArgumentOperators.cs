namespace NetWeaver2.Engine
{
    /// <summary>
    /// Comparison operators. Member order fixes their values, so new ones belong at the end.
    /// </summary>
    public enum NW_ArgumentOperators
    {
        LT, //_LT
        LE, //_LE
        EQ, //_EQ
        GE, //_GE
        GT, //_GT
        NE, //_NE
        IS_IN, //_IS_IN
        CONTAINS, //_CONTAINS
        IS_LIKE, //_IS_LIKE
        SOUNDS_LIKE, //_SOUNDS_LIKE
        REGEX, //_REGEX
        _NULL_ //_NULL_
    }
}
