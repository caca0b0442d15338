namespace NetWeaver2.Engine
{
    class DDivNode : DCalcNode
    {
        public DDivNode(DNode aParent) : base(aParent) { }
        /// <summary>
        /// Both children are needed. An ignored child, a MaxValue child or a zero divisor gives
        /// MaxValue instead of an exception or infinity.
        /// </summary>
        protected override void Calc()
        {
            bool foundMaxValue = false;
            double rebirth = 0.0;
            double low = 0.0;
            fDataQuality = 1.0;
            // With the wrong child count this returns with the previous fValue kept and quality
            // set to 1.
            if (ChildrenCount() != 2) return;
            DNode high = fChildren[0];
            DNode numnode2 = fChildren[1];
            if (high.Ignore)
            {
                foundMaxValue = true;
            }
            else
            {
                rebirth = high.Evaluate();
                fDataQuality = high.DataQuality;
                if (rebirth == double.MaxValue)
                    foundMaxValue = true;
            }
            if (numnode2.Ignore)
            {
                foundMaxValue = true;
            }
            else
            {
                low = numnode2.Evaluate();
                fDataQuality = System.Math.Min(fDataQuality, numnode2.DataQuality); // data quality is determined by the least known data data quality in the set
                if (low == 0.0 || low == double.MaxValue)
                    foundMaxValue = true;
            }
            if (foundMaxValue)
                fValue = double.MaxValue;
            else
                fValue = rebirth / low;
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
