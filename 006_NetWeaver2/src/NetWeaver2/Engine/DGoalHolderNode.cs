namespace NetWeaver2.Engine
{
    class DGoalHolderNode : DProxyNode
    {
        public DGoalHolderNode(DBossNode aBoss, DNode aParent) : base(aBoss, aParent)
        { }

        /// Return the class code for this instance.
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__GOALH;
        }
        //-------------------------------
        // Kept as empty procedure.
        protected override void SetCompareDirectly(bool b)
        { }
        //-------------------------------
        /// Return the Shap ID used by Doc for drawing this instance.
        public override NW_ShapeTypes ShapeCode()
        {
            return NW_ShapeTypes.NW_GOAL_OVAL;
        }
        //-------------------------------
        protected override void WriteType(DLegacyStream stream)
        {
            stream.WriteString("GOAL ");
        }
        //-------------------------------


    }// class DGoalHolderNode
}
