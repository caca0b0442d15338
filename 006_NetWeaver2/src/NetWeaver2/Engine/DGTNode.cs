/*
 * Fuzzy greater-than test: it returns 1.0 when left exceeds right, and -1.0 when left is at or
 * below right minus the fuzzy width. Between those bounds it returns ramp of the gap (right -
 * left) and the width.
 */
namespace NetWeaver2.Engine
{
    class DGTNode : DCompareNode
    {
        public DGTNode(DNode aParent) : base(aParent) { }
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__GT;
        }
        protected override double Compare(double xLeft, double xRight, double xFuzzy)
        {
            if (xLeft > xRight)
                return 1.0;
            else if (xLeft <= xRight - xFuzzy)
                return -1.0;
            else
                return ramp(xRight - xLeft, xFuzzy);
        }
    }

}
