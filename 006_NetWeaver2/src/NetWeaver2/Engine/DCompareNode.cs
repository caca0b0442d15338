/*
 * Shared evaluation for the comparison nodes: two or three children are evaluated, the optional
 * third giving a fuzziness width, and a subclass's Compare turns the pair into 1 for true, -1 for
 * false, or a linear ramp between them, cached until the node is dirtied again.
 */
using System;

namespace NetWeaver2.Engine
{
  abstract class DCompareNode : DNode
  {
    #region Constructors (1)
    protected DCompareNode(DNode aParent)
      : base(aParent)
    {
    }
    #endregion

    #region Methods (7)
    protected override Int32 ChildLimit()
    {
      return 3;
    }

    protected override Int32 ChildMinimum()
    {
      return 2;
    }

    public override NW_NodeCodes ClassID()
    {
      return NW_NodeCodes.__COMPARE;
    }

    public override Double Evaluate()
    {
      // u is nonzero only after a change was propagated here; zeroing it first makes later calls
      // return the cached fValue.
      if (u != 0)
      {
        u = 0;
        fValue = 0;
        fDataQuality = 1;
        // Any early return before the quality is combined leaves the result at 0 with quality 1.
        Int32 childCount = ChildrenCount();
        if (childCount < 2 || childCount > 3)
          return fValue;

        DNode left = GetChild(0);
        if (left.Ignore)
          return fValue;

        DNode right = GetChild(1);
        if (right.Ignore)
          return fValue;

        Double leftV = left.Evaluate();
        // Double.MaxValue is treated as no value, so a comparison with a valueless side also
        // yields 0.
        if (leftV == Double.MaxValue)
          return fValue;
        Double rightV = right.Evaluate();
        if (rightV == Double.MaxValue)
          return fValue;
        fDataQuality = Math.Min(left.DataQuality, right.DataQuality);

        Double fuzzyness = 0;
        if (childCount == 3)
        {
          DNode third = GetChild(2);
          if (!third.Ignore)
          {
            fuzzyness = third.Evaluate();
            fDataQuality = Math.Min(fDataQuality, third.DataQuality);
          }
          else
          {
            fuzzyness = 0;
          }
          // An ignored or valueless fuzziness counts as 0, which makes the comparison crisp.
          if (fuzzyness == Double.MaxValue)
            fuzzyness = 0;
        }
        fValue = Compare(leftV, rightV, fuzzyness);
      }
      return fValue;
    }

    protected abstract Double Compare(Double xLeft, Double xRight, Double xFuzzy);

    protected static Double ramp(Double x, Double y)
    {
      // A zero width would divide by zero, so the no-value marker is returned instead; otherwise
      // the result falls linearly from 1 at x = 0 to -1 at x = y, e.g. x = 1, y = 4 gives 0.5.
      if (y == 0)
        return Double.MaxValue;
      else
        return 1.0 - x / y * 2.0;
    }

    public override Boolean WantsBooleanChildren()
    {
      return false;
    }
    #endregion
  }
}
