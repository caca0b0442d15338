namespace NetWeaver2.Engine;

/// <summary>
/// The "Sort it Out" node continues to sort its children until it finds
/// one that is satisfied enough that it can be the value for the node,
/// until it can't sort anymore, OR
/// until it has tried every child and still can't find one that satisfies it.
/// If it hasn't found one that it is satisfied with, it takes the value of
/// the one with the lowest weighted dissatisfaction.
/// </summary>
internal class DSorNode : DNode
{
    public DSorNode(DNode aParent)
        : base(aParent)
    {
    }

    public override NW_NodeCodes ClassID()
    {
        return NW_NodeCodes.__SOR;
    }
    public override double DataDissatisfaction()
    {
        if (Ignore) return -1;


        double retVal = -1;

        if (fChosenChild != null)
            retVal = fChosenChild.DataDissatisfaction();
        else if (ChildrenCount() > 0)
            retVal = base.DataDissatisfaction();


        return retVal;
    }

    public override double Evaluate()
    {
        if (u != 0)
        {
            DNode? bestChild = null;
            double bestSatisfaction = 0;

            fChosenChild = null;
            fDataQuality = 1;
            u = 0;

            // Under a non-boolean parent the default is unknown; under a boolean parent it is 0.
            if (WantsBooleanChildren() == false)
                fValue = double.MaxValue;
            else
                fValue = 0;

            if (fChildren != null)
            {
                if (fChildren != null)
                    foreach (DNode child in fChildren)
                    {
                        if (child.Ignore) continue;


                        child.Evaluate();
                        double dissatisfaction = child.DataDissatisfaction();

                        if (dissatisfaction < 0)
                            dissatisfaction = 0;

                        double childWeight = child.Weight();

                        // Satisfaction of 1 or more means the child is acceptable. The first such
                        // child wins, so child order matters.
                        double satisfaction = (1 - dissatisfaction) / childWeight;

                        if (satisfaction < 1)
                        {
                            // Not satisfactory
                            if (childWeight == 0 || satisfaction <= bestSatisfaction)
                                continue;


                            // so far, it's the best one
                            bestSatisfaction = satisfaction;
                            bestChild = child;
                        }
                        else
                        {
                            fChosenChild = child;
                            break;
                        }
                    }


                if (fChosenChild == null)
                {
                    // No child was satisfied.
                    // Seek the child with the lowest weighted dissatisfaction--
                    // the "least unsatisfied" child
                    if (bestChild != null)
                    {
                        // Dissatisfaction is clamped at 0, so bestSatisfaction stays 0 only when
                        // no child scored above 0, and then the default value is kept.
                        fValue = bestChild.Evaluate();
                        fDataQuality = bestChild.DataQuality;
                    }

                    // Evaluate the other children anyway--mostly for error situations.
                    if (fChildren != null)
                        foreach (DNode child in fChildren)
                        {
                            if (child.Ignore) continue;


                            child.Evaluate();
                        }
                }
                else
                {
                    fValue = fChosenChild.Evaluate();
                    fDataQuality = fChosenChild.DataQuality;
                }
            }
        }


        return fValue;
    }


    public override NW_ShapeTypes ShapeCode()
    {
        return NW_ShapeTypes.NW_SOR;
    }


    public override bool WantsBooleanChildren()
    {
        bool result = fParent != null && fParent.WantsBooleanChildren();

        return result;
    }
}
