/*
 * OR node whose value is the highest rank among its non-ignored children. A rank of 1 counts as
 * true and double.MaxValue counts as unknown. The child giving the highest rank becomes
 * fChosenChild, which DataDissatisfaction then follows.
 */
namespace NetWeaver2.Engine;

internal class DOrNode : DNode
{
    public DOrNode(DNode aParent)
        : base(aParent)
    {
    }

    public override NW_NodeCodes ClassID()
    {
        return NW_NodeCodes.__OR;
    }


    public override double DataDissatisfaction()
    {
        if (Ignore) return -1;


        double retVal = fChosenChild == null ? base.DataDissatisfaction() : fChosenChild.DataDissatisfaction();

        return retVal;
    }

    public override double Evaluate()
    {
        if (u != 0)
        {
            double maxRank = -1;
            bool unknown = false;
            bool shortCircuit = false;
            fChosenChild = null;
            u = 0;
            fDataQuality = -1;

            if (fChildren != null)
            {
                int numChildren = 0;
                if (fChildren != null)
                    foreach (DNode child in fChildren)
                    {
                        // An ignored child is skipped, but it marks this node for conditional null
                        // display.
                        if (child.Ignore)
                        {
                            IsConditionalNullOn = true;
                            DisplayAsNull = true;
                            continue;
                        }

                        numChildren += 1;
                        child.DisplayAsNull = false;
                        double childRank = child.Evaluate();


                        if (child.DisplayAsNull) DisplayAsNull = true;

                        // An unknown child stops the scan and makes the result unknown, even after
                        // a true child when full evaluation is on.
                        if (childRank == double.MaxValue)
                        {
                            // bump up to Unknown if unknown
                            unknown = true;
                            break;
                        }


                        if (childRank > maxRank)
                        {
                            fChosenChild = child;
                            maxRank = childRank;
                            // Quality is the highest among the children that raised the running
                            // maximum. For ranks 0.2, -0.5 and 0.7 the value is 0.7, and the third
                            // child is chosen.
                            fDataQuality = Math.Max(fDataQuality, child.DataQuality);
                        }

                        if (childRank == 1)
                            // is true
                            shortCircuit = true;

                        // A true child ends the scan unless DSession.FullEvaluate is set.
                        if (shortCircuit && DSession.FullEvaluate == false)
                            break;
                    }


                if (numChildren == 0) //There are no visible children.
                    fValue = 0;
                else if (unknown)
                    fValue = double.MaxValue;
                else if (!shortCircuit)
                    fValue = maxRank;
                else
                    fValue = 1;
            }
        }


        // If no child set a quality, the starting -1 becomes 1.
        if (fDataQuality == -1) fDataQuality = 1;
        return fValue;
    }

    protected override double Influencability()
    {
        // A value of -1 gives 1, 0 gives 0.5, and 1 gives 0.
        return (1d - fValue) / 2;
    }

    public override bool IsTopNode()
    {
        DBossNode parent = FindFirstDependent();


        // True when the first dependent is a goal node whose network is this node.
        return parent is DGoalNode && this == (parent as DGoalNode).itsNetwork();
    }
}
