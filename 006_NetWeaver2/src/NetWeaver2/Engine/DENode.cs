/*
 * A constant node whose value is fixed at 2.718281828, reporting class code __E.
 */
namespace NetWeaver2.Engine
{
    class DENode : DConstantNode
    {
        public DENode(DNode aParent) : base(2.718281828, aParent) { }
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__E;
        }
    }

}
