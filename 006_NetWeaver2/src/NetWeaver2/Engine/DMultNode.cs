using System;

namespace NetWeaver2.Engine
{
    class DMultNode : DCalcNode
    {
        public DMultNode(DNode aParent) : base(aParent) { }
        /// <summary>
        /// Product of the children that are not ignored. Any MaxValue child makes the product
        /// MaxValue; quality is the lowest quality among the children evaluated.
        /// </summary>
        protected override void Calc()
        {
            double product = 1.0;
            bool foundMaxValue = false;
            fDataQuality = 1.0;
            if (fChildren != null)
            {
                foreach (DNode item in fChildren)
                {
                    if (item.Ignore) continue;
                    double num = item.Evaluate();
                    fDataQuality = Math.Min(fDataQuality, item.DataQuality);
                    if (num != double.MaxValue)
                        product = product * num;
                    else
                        foundMaxValue = true;
                }
            }
            fValue = foundMaxValue ? double.MaxValue : product;
        }
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__MULT;
        }
    }
}
