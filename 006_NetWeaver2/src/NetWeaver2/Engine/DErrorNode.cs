/*
 * A constant node whose value is double.MaxValue, which the calculating nodes here treat as
 * unknown.
 */
namespace NetWeaver2.Engine
{
    class DErrorNode : DConstantNode
    {
        public DErrorNode(DNode aParent) : base(double.MaxValue, aParent) { }
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__ERROR;
        }
    }

}
