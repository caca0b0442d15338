/*
 * Divides the first child by the second. The result is double.MaxValue, the unknown marker, when
 * either child is ignored, when either yields MaxValue, or when the denominator is zero. Quality
 * is the lower of the two children's qualities, counting only the children that are evaluated.
 */
namespace NetWeaver2.Engine
{
    class DDivNode : DCalcNode
    {
        public DDivNode(DNode aParent) : base(aParent) { }
        protected override void Calc()
        {
            bool foundMaxValue = false;
            double numerator = 0.0;
            double denominator = 0.0;
            fDataQuality = 1.0;
            // With any child count other than two the method returns here, leaving fValue as it
            // was and quality at 1.0.
            if (ChildrenCount() != 2) return;
            DNode numeratorNode = fChildren[0];
            DNode denominatorNode = fChildren[1];
            if (numeratorNode.Ignore)
            {
                foundMaxValue = true;
            }
            else
            {
                numerator = numeratorNode.Evaluate();
                // When the numerator is ignored this step is skipped, so the quality then comes
                // only from the denominator.
                fDataQuality = numeratorNode.DataQuality;
                if (numerator == double.MaxValue)
                    foundMaxValue = true;
            }
            if (denominatorNode.Ignore)
            {
                foundMaxValue = true;
            }
            else
            {
                denominator = denominatorNode.Evaluate();
                fDataQuality = System.Math.Min(fDataQuality, denominatorNode.DataQuality); // data quality is determined by the least known data data quality in the set
                // A zero denominator counts as unknown, which keeps infinities and NaN out of the
                // result; e.g. 6 and 3 give 2, but 6 and 0 give MaxValue.
                if (denominator == 0.0 || denominator == double.MaxValue)
                    foundMaxValue = true;
            }
            if (foundMaxValue)
                fValue = double.MaxValue;
            else
                fValue = numerator / denominator;
        }
        protected override int ChildLimit()
        {
            return 2;
        }
        protected override int ChildMinimum()
        {
            return 2;
        }
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__DIV;
        }
    }

}
