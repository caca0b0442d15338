/*
 * A constant node created with the value 1.0, which reports the __TRUE node code as its ClassID.
 */
namespace NetWeaver2.Engine
{
    class DTrueNode : DConstantNode
    {
        /// <summary>
        /// The truth value true, 1.0.
        /// </summary>
        public DTrueNode(DNode aParent) : base(1.0, aParent) { }
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__TRUE;
        }
    }

}
