using System;

namespace NetWeaver2.Engine
{
    class DSubNode : DCalcNode
    {
        public DSubNode(DNode aParent) : base(aParent) { }
        /// <summary>
        /// The first child minus the others that are not ignored; a single child is negated, which
        /// is how the legacy negation is read. Any MaxValue child, or an ignored first child, gives
        /// MaxValue; quality is the lowest quality among the children evaluated.
        /// </summary>
        protected override void Calc()
        {
            bool foundMaxValue = fChildren[0].Ignore;
            double result = 0.0;
            fDataQuality = 1.0;
            for (int i = 0; i < ChildrenCount() && !foundMaxValue; i++)
            {
                DNode item = fChildren[i];
                if (item.Ignore) continue;
                double num = item.Evaluate();
                fDataQuality = Math.Min(fDataQuality, item.DataQuality);
                if (num == double.MaxValue)
                    foundMaxValue = true;
                else if (i == 0 && ChildrenCount() > 1)
                    result = num;
                else
                    result -= num;
            }
            fValue = foundMaxValue ? double.MaxValue : result;
        }
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__SUB;
        }
    }
}
