/*
 * A constant node fixed at -1.0, which child lists write and recreate by its class code.
 */
namespace NetWeaver2.Engine
{
    class DFalseNode : DConstantNode
    {
        /// <summary>
        /// The truth value false, -1.0.
        /// </summary>
        public DFalseNode(DNode aParent) : base(-1.0, aParent) { }
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__FALSE;
        }
    }

}
