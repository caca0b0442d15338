/*
 * Fuzzy greater-or-equal test scoring 1 when left reaches right and -1 when it falls short by more
 * than the fuzziness; left 3, right 4, fuzziness 2 ramps to 0.
 */
using System;

namespace NetWeaver2.Engine
{
  class DGENode : DCompareNode
  {
    #region Constructors (1)
    public DGENode(DNode aParent)
      : base(aParent)
    {
    }
    #endregion

    #region Methods (5)
    public override NW_NodeCodes ClassID()
    {
      return NW_NodeCodes.__GE;
    }

    protected override Double Compare(Double xLeft, Double xRight, Double xFuzzy)
    {
      if (xLeft >= xRight)
        return 1.0;
      else if (xLeft < xRight - xFuzzy)
        return -1.0;
      else
        return ramp(xRight - xLeft, xFuzzy);
    }

    protected override void WriteType(DLegacyStream stream)
    {
      stream.WriteString(">=");
    }
    #endregion
  }
}
