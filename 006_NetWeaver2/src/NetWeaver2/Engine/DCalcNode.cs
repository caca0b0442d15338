/*
 * Abstract base for calculation nodes. Evaluate runs the subclass's Calc only when the child count
 * is within limits. Otherwise it sets the value to double.MaxValue, the engine's unknown mark,
 * with zero data quality. A calc node needs at least one child, and it neither gives nor asks for
 * boolean values.
 */
namespace NetWeaver2.Engine;

public abstract class DCalcNode : DNode
{
    protected abstract void Calc();

    protected DCalcNode(DNode aParent)
        : base(aParent)
    {
    }


    protected override int ChildMinimum()
    {
        return 1;
    }


    public override NW_NodeCodes ClassID()
    {
        return NW_NodeCodes.__CALC;
    }

    public override void CollectFiredAntecedents(DBossNodeList aList)
    {
        if (fChildren != null)
            foreach (DNode child in fChildren)
                child.CollectFiredAntecedents(aList);
    }


    public override double Evaluate()
    {
        // A cached value of exactly zero also causes the node to recalculate.
        if (fValue == 0) u = 92;


        if (u != 0)
        {
            u = 0;
            if (!GenericCalcError())
            {
                Calc();
            }
            else
            {
                fValue = double.MaxValue;
                fDataQuality = 0;
            }
        }


        return fValue;
    }


    protected virtual bool GenericCalcError()
    {
        // A ChildLimit of zero means there is no upper bound. For example, a limit of 2 with 3
        // children is an error, and so is having no children against the minimum of 1.
        return (ChildLimit() != 0 && ChildrenCount() > ChildLimit()) || ChildMinimum() > ChildrenCount();
    }


    public override bool HasBooleanOutput()
    {
        return false;
    }


    public override bool ReadChunk(DLegacyStream stream, NW_LegacyCodes chunkType)
    {
        var result = true;
        // A legacy _NULL chunk becomes a new null-calc child that reads itself from the same
        // stream; any other chunk goes to the base reader.
        if (chunkType == NW_LegacyCodes._NULL)
            TCreateNode.CreateNode(NW_NodeCodes.__NULLCALC, this, null)
                .Read(stream);
        else
            result = base.ReadChunk(stream, chunkType);

        return result;
    }


    public override bool WantsBooleanChildren()
    {
        return false;
    }
}
