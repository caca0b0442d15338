namespace NetWeaver2.Engine
{
    /// <summary>
    /// Pass-through for equations: the value and quality of its single child, or no value
    /// (MaxValue) when that child is ignored.
    /// </summary>
    class DNullCalcNode : DCalcNode
    {
        public DNullCalcNode(DNode aParent) : base(aParent) { }
        protected override void Calc()
        {
            DNode child = fChildren[0];
            fValue = child.Ignore ? double.MaxValue : child.Evaluate();
            fDataQuality = child.Ignore ? 1.0 : child.DataQuality;
        }
        protected override int ChildLimit()
        {
            return 1;
        }
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__NULLCALC;
        }
        protected override void WriteType(DLegacyStream stream)
        {
            stream.WriteString("NULL");
        }
    }
}
