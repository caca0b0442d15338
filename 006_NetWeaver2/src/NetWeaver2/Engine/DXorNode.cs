/*
 * Exclusive-or node that measures how far the best child rank stands above the runner-up. The
 * measure is shifted so that a lone true winner over a false child gives 1 and a tie gives -1. Any
 * unknown child makes the result unknown with zero quality.
 */
#nullable disable


namespace NetWeaver2.Engine;

internal class DXorNode : DNode
{
    public DXorNode(DNode aParent)
        : base(aParent)
    {
    }


    public override NW_NodeCodes ClassID()
    {
        return NW_NodeCodes.__XOR;
    }


    public override double Evaluate()
    {
        if (u != 0)
        {
            double topRank = -1;
            double runnerUpRank = -1;
            double topQ = 0;
            double runnerUpQ = 0;
            bool unknownChild = false;

            u = 0;
            fDataQuality = 1;

            if (fChildren != null)
            {
                if (fChildren != null)
                    foreach (DNode child in fChildren)
                    {
                        if (child.Ignore) continue;


                        double rank = child.Evaluate();
                        double childQ = child.DataQuality;

                        if (rank == double.MaxValue)
                        {
                            // One unknown child makes the whole XOR unknown
                            unknownChild = true;
                            break;
                        }


                        // Tracks the two highest ranks. A rank equal to the top becomes the
                        // runner-up, so two true children give -1 + 0 = -1.
                        if (rank <= topRank)
                        {
                            if (rank <= runnerUpRank) continue;


                            runnerUpRank = rank;
                            runnerUpQ = childQ;
                        }
                        else
                        {
                            runnerUpRank = topRank;
                            topRank = rank;
                            runnerUpQ = topQ;
                            topQ = childQ;
                        }
                    }


                if (!unknownChild)
                {
                    // Ranks 1 and -1 give 1. A lone child keeps its own rank because the runner-up
                    // stays at -1, but its quality becomes 0 from the unset runner-up quality.
                    fValue = -1 + (topRank - runnerUpRank);
                    fDataQuality = Math.Min(topQ, runnerUpQ);
                }
                else
                {
                    fValue = double.MaxValue;
                    fDataQuality = 0;
                }
            }
        }

        return fValue;
    }
}
