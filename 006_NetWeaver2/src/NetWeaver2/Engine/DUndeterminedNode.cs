/*
 * A constant node fixed at 0.0, the same value a goal takes when it has no usable network.
 */
namespace NetWeaver2.Engine
{
    class DUndeterminedNode : DConstantNode
    {
        /// <summary>
        /// The truth value undetermined, 0.0.
        /// </summary>
        public DUndeterminedNode(DNode aParent) : base(0.0, aParent) { }
        public override NW_NodeCodes ClassID()
        {
            // Child lists read this code back to recreate the node.
            return NW_NodeCodes.__UNDETERMINED;
        }
    }

}
