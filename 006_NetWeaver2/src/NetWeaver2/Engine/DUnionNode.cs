/*
 * Node whose value is the weighted average of its known children's ranks, with data quality
 * averaged by the same weights. Ignored children and unknown children (double.MaxValue) are left
 * out of both sums.
 */
namespace NetWeaver2.Engine;

internal class DUnionNode : DNode
{
    public DUnionNode(DNode aParent)
        : base(aParent)
    {
    }

    public override NW_NodeCodes ClassID()
    {
        return NW_NodeCodes.__UNION;
    }


    public override double Evaluate()
    {
        if (u != 0)
        {
            double accum = 0;
            double accumQ = 0;
            double totalWeight = 0;
            u = 0;
            fDataQuality = 1;

            if (fChildren != null)
            {
                if (fChildren != null)
                    foreach (DNode child in fChildren)
                    {
                        if (child.Ignore) continue;


                        double rank = child.Evaluate();
                        if (rank == double.MaxValue)
                        {
                            continue;
                        }


                        double localWeight = child.Weight();
                        totalWeight += localWeight;
                        // Ranks of 1 with weight 2 and -1 with weight 1 give (2 - 1) / 3, about
                        // 0.33.
                        accum += rank * localWeight;
                        accumQ += child.DataQuality * localWeight;
                    }


                // With no known weight, the value falls back to 0 and the quality stays at 1.
                if (totalWeight == 0)
                {
                    // This indicates that all children are unknown.
                    fValue = 0;
                }
                else
                {
                    fValue = accum / totalWeight;
                    fDataQuality = accumQ / totalWeight;
                }
            }
        }

        return fValue;
    }
}
