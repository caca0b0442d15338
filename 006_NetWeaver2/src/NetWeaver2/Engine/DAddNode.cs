/*
 * Sums the values of all non-ignored children and treats double.MaxValue as an unknown marker: one
 * child that yields it makes the whole result MaxValue. The node's data quality is the lowest
 * quality among the children it evaluates.
 */
using System;

namespace NetWeaver2.Engine
{
    class DAddNode : DCalcNode
    {
        public DAddNode(DNode aParent) : base(aParent) { }
        protected override void Calc()
        {
            double runningTotal = 0.0;
            bool foundMaxValue = false;
            // Quality starts at 1.0 and the total starts at 0.0, so a node with no children, or
            // with every child ignored, reports 0.0 at quality 1.0.
            fDataQuality = 1.0;
            if (fChildren != null)
            {
                foreach (DNode item in fChildren)
                {
                    if (item.Ignore) continue;
                    double num = item.Evaluate();
                    fDataQuality = Math.Min(fDataQuality, item.DataQuality); // data quality is determined by the least known data data quality in the set
                    // Keeping MaxValue out of the total stops it from mixing with real numbers;
                    // e.g. children 2, MaxValue and 3 give MaxValue rather than 5.
                    if (num != double.MaxValue)
                        runningTotal = runningTotal + num;
                    else
                        foundMaxValue = true;
                }
            }
            if (foundMaxValue)
                fValue = double.MaxValue;
            else
                fValue = runningTotal;
        }
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__ADD;
        }
    }

}
