/*
 * Fuzzy less-than test: 1 when left is below right, -1 from right plus the fuzziness upward; left
 * 5, right 4, fuzziness 2 ramps to 0.
 */
using System;

namespace NetWeaver2.Engine
{
  class DLTNode : DCompareNode
  {
    #region Constructors (1)
    public DLTNode(DNode aParent)
      : base(aParent)
    {
    }
    #endregion

    #region Methods (2)
    public override NW_NodeCodes ClassID()
    {
      return NW_NodeCodes.__LT;
    }

    protected override Double Compare(Double xLeft, Double xRight, Double xFuzzy)
    {
      if (xLeft < xRight)
        return 1.0;
      else if (xLeft >= xRight + xFuzzy)
        return -1.0;
      else
        return ramp(xLeft - xRight, xFuzzy);
    }
    #endregion
  }
}
