/*
 * A top node that takes at most one child and passes that child's value and quality straight
 * through. With no child list, or with an ignored first child, it yields double.MaxValue at
 * quality 1.0.
 */
namespace NetWeaver2.Engine
{
    class DEquationNode : DCalcNode
    {
        public DEquationNode(DNode aParent) : base(aParent) { }
        protected override void Calc()
        {
            if ((fChildren == null) || fChildren[0].Ignore)
            {
                fValue = double.MaxValue;
                fDataQuality = 1.0;
            }
            else
            {
                fValue = fChildren[0].Evaluate();
                fDataQuality = fChildren[0].DataQuality;
            }
        }
        protected override int ChildLimit()
        {
            return 1;
        }
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__EQUATION;
        }
        public override bool IsTopNode()
        {
            return true;
        }
    }
}
