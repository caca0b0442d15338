/*
 * Holds an x/y pair as exactly two children, and its own value is the second child's value.
 * Evaluate recomputes only when u is nonzero and then resets u to 0; otherwise it returns the
 * stored fValue.
 */
using System;

namespace NetWeaver2.Engine
{
    class DCoordinatePairNode : DNode 
    {
        public DCoordinatePairNode(DNode aParent) : base(aParent) { }
        protected override int ChildLimit()
        {
            return 2;
        }
        protected override int ChildMinimum()
        {
            return 2;
        }
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__COORPAIR;
        }
        public override double Evaluate()
        {
            if (u != 0)
            {
                u = 0;
                fValue = 0.0;
                int count = ChildrenCount();
                // With one child there is no y, so the value stays 0.0 and only that child's
                // quality carries over. In neither branch is child 0 evaluated here; its quality
                // is simply read.
                if (count == 1)
                {
                    fDataQuality = GetChild(0).DataQuality;
                }
                else if (count == 2)
                {
                    fValue = GetChild(1).Evaluate();
                    fDataQuality = Math.Min(GetChild(0).DataQuality, GetChild(1).DataQuality);
                }
                else
                {
                    // With no children the pair reports 0.0 at full quality 1.0.
                    fDataQuality = 1.0;
                }

            }
            return fValue;
        }
        public override bool WantsBooleanChildren()
        {
            return false;
        }
        protected override void WriteType(DLegacyStream stream)
        {
            stream.WriteString("PAIR ");
        }
    }

}
