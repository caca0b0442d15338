/*
 * Pass-through node with at most one child. Evaluate copies the child's value and data quality;
 * with no child or an ignored one, the value is 0 with quality 1. Weight returns the child's
 * weight, or 1 when there are no children.
 */
#nullable disable


namespace NetWeaver2.Engine;

internal class DNullNode : DNode
{
    public DNullNode(DNode aParent)
        : base(aParent)
    {
    }

    protected override int ChildLimit()
    {
        return 1;
    }


    public override NW_NodeCodes ClassID()
    {
        return NW_NodeCodes.__NULL;
    }


    public override double Evaluate()
    {
        if (u != 0)
        {
            u = 0;
            fValue = 0;
            fDataQuality = 1;

            if (fChildren != null)
            {
                DNode child = fChildren[0];
                if (child != null && !child.Ignore)
                {
                    fValue = child.Evaluate();
                    fDataQuality = child.DataQuality;
                }
            }
        }

        return fValue;
    }


    public override NW_ShapeTypes ShapeCode()
    {
        return NW_ShapeTypes.NW_NO_SHAPE;
    }


    public override double Weight()
    {
        return fChildren == null ? 1.0 : fChildren[0].Weight();
    }


    protected override void WriteType(DLegacyStream stream)
    {
        stream.WriteString("NULL");
    }
}
