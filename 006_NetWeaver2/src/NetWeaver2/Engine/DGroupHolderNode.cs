/*
 * A proxy node that reports the GROUPH class code and has no direct-compare behaviour of its own.
 */
namespace NetWeaver2.Engine
{
    class DGroupHolderNode : DProxyNode
    {
        public DGroupHolderNode(DBossNode aBoss, DNode aParent) : base(aBoss, aParent)
        { }

        /// Return the class code for this instance.
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__GROUPH;
        }
        //-------------------------------
        // Kept as empty procedure.
        protected override void SetCompareDirectly(bool b)
        { }
        //-------------------------------
        protected override void WriteType(DLegacyStream stream)
        {
            // This is the type keyword written to the legacy text stream. The trailing space
            // separates it from whatever is written next.
            stream.WriteString("GROUP ");
        }
        //-------------------------------


    }// class DGroupHolderNode
}
