/*
 * Turns a node class code into a new, unattached-by-the-caller node object. A switch covers each
 * named code, a range test sends __FUNC and every code from __ABS through __ROUND to one
 * function-node class, and any other code raises NetWeaverCreateNodeException. The constructor
 * argument pattern splits the codes three ways: knowledge-base nodes get aKB and an empty name,
 * holder nodes get null and the parent, and all the rest get only the parent.
 */
namespace NetWeaver2.Engine
{
    /// <summary>
    /// Node factory: builds the node class for a class code. Child nodes are bonded to aParent by
    /// their constructors; boss nodes are built for aKB, with no name and no parent.
    /// </summary>
    public static class TCreateNode
    {
        /// <summary>
        /// aKB is used only by the first five cases; every other case passes aParent and ignores
        /// aKB, so a caller building a boss node may pass a null parent.
        /// </summary>
        public static DNode CreateNode(NW_NodeCodes aClassID, DNode aParent, DKnowledgeBase aKB = null)
        {
            // A matched case returns at once, so control reaches the function-code test below only
            // for codes the switch does not name.
            switch (aClassID)
            {
                // These nodes are built without aParent, so the parent argument has no effect on
                // them.
                case NW_NodeCodes.__GROUP: return new DGoalGroupNode(aKB, "");
                case NW_NodeCodes.__GOAL: return new DGoalNode(aKB, "");
                case NW_NodeCodes.__NOTE: return new DNoteNode(aKB, "");
                case NW_NodeCodes.__CVAR: return new DCalcedVarNode(aKB, "");
                case NW_NodeCodes.__SVAR: return new DSimpleVarNode(aKB, "");
                // The null first argument goes to the constructor in place of a knowledge base;
                // the parent comes second.
                case NW_NodeCodes.__FCURVE: return new DFuzzyCurveNode(null, aParent);
                case NW_NodeCodes.__GOALH: return new DGoalHolderNode(null, aParent);
                case NW_NodeCodes.__GROUPH: return new DGroupHolderNode(null, aParent);
                case NW_NodeCodes.__SWITCH: return new DSwitchNode(null, aParent);
                case NW_NodeCodes.__VARH: return new DVarHolderNode(null, aParent);
                // From here on each node takes only its parent.
                case NW_NodeCodes.__CARG: return new DCrispArgNode(aParent);
                case NW_NodeCodes.__FARG: return new DFuzzyArgNode(aParent);
                case NW_NodeCodes.__COORPAIR: return new DCoordinatePairNode(aParent);
                case NW_NodeCodes.__AND: return new DAndNode(aParent);
                case NW_NodeCodes.__NOT: return new DNotNode(aParent);
                case NW_NodeCodes.__NULL: return new DNullNode(aParent);
                case NW_NodeCodes.__OR: return new DOrNode(aParent);
                case NW_NodeCodes.__SOR: return new DSorNode(aParent);
                case NW_NodeCodes.__XOR: return new DXorNode(aParent);
                case NW_NodeCodes.__UNION: return new DUnionNode(aParent);
                case NW_NodeCodes.__LT: return new DLTNode(aParent);
                case NW_NodeCodes.__LE: return new DLENode(aParent);
                case NW_NodeCodes.__EQUALS: return new DEqualsNode(aParent);
                case NW_NodeCodes.__GE: return new DGENode(aParent);
                case NW_NodeCodes.__GT: return new DGTNode(aParent);
                case NW_NodeCodes.__NOTEQUALS: return new DNotEqualsNode(aParent);
                case NW_NodeCodes.__ADD: return new DAddNode(aParent);
                case NW_NodeCodes.__DIV: return new DDivNode(aParent);
                case NW_NodeCodes.__EQUATION: return new DEquationNode(aParent);
                case NW_NodeCodes.__IF: return new DIfNode(aParent);
                case NW_NodeCodes.__MULT: return new DMultNode(aParent);
                case NW_NodeCodes.__SUB: return new DSubNode(aParent);
                case NW_NodeCodes.__NULLCALC: return new DNullCalcNode(aParent);
                case NW_NodeCodes.__E: return new DENode(aParent);
                case NW_NodeCodes.__ERROR: return new DErrorNode(aParent);
                case NW_NodeCodes.__FALSE: return new DFalseNode(aParent);
                case NW_NodeCodes.__K: return new DKNode(aParent);
                case NW_NodeCodes.__PI: return new DPiNode(aParent);
                case NW_NodeCodes.__TRUE: return new DTrueNode(aParent);
                case NW_NodeCodes.__UNDETERMINED: return new DUndeterminedNode(aParent);
            }
            // The function codes and __FUNC itself are one class; a stored __FUNC node reads its
            // function code from its body.
            if (aClassID == NW_NodeCodes.__FUNC || (aClassID >= NW_NodeCodes.__ABS && aClassID <= NW_NodeCodes.__ROUND))
                return new DFuncNode(aClassID, aParent);
            // The message carries the numeric value of the code, which also covers values that are
            // not named members of the enum.
            throw new NetWeaverCreateNodeException($"No node class for code {(int)aClassID}.");
        }
    }
}
