namespace NetWeaver2.Engine
{
    /// <summary>
    /// A variable calculated from its equation, which is always child 0; its arguments follow.
    /// </summary>
    public class DCalcedVarNode : DVarNode
    {
        public DCalcedVarNode(DKnowledgeBase aKB, string aName) : base(aKB, aName)
        {
            new DEquationNode(this);
            fFirstArg = 1;
        }

        public override bool AlwaysNumeric()
        {
            return true;
        }

        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__CVAR;
        }

        public override DNode Equation()
        {
            return GetChild(0);
        }
    }
}
