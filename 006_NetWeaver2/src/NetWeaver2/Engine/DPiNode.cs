/*
 * A constant node whose value is fixed at 3.141592654, reporting class code __PI.
 */
namespace NetWeaver2.Engine
{
    class DPiNode : DConstantNode
    {
        public DPiNode(DNode aParent) : base(3.141592654, aParent) { }
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__PI;
        }
    }

}
