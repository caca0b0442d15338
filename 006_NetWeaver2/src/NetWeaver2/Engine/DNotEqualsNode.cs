/*
 * Fuzzy not-equal test: equal values give -1.0, and values more than the fuzzy width apart give
 * 1.0. Values inside that band give the negated ramp of their distance.
 */
namespace NetWeaver2.Engine
{
    class DNotEqualsNode : DCompareNode
    {
        public DNotEqualsNode(DNode aParent) : base(aParent) { }
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__NOTEQUALS;
        }
        protected override double Compare(double xLeft, double xRight, double xFuzzy)
        {
            if (xLeft == xRight)
                return -1.0;
            if (xLeft < xRight - xFuzzy || xLeft > xRight + xFuzzy)
                return 1.0;
            double result;
            // Both branches pass ramp a nonnegative distance, so the result is symmetric; e.g.
            // left 3 and right 5, or left 5 and right 3, both give -ramp(2, xFuzzy).
            if (xLeft <= xRight)
                result = -ramp(xRight - xLeft, xFuzzy);
            else
                result = -ramp(xLeft - xRight, xFuzzy);
            return result;
        }
        protected override void WriteType(DLegacyStream stream)
        {
            stream.WriteString("!=");
        }
    }
}
