/*
 * Fuzzy equality test: an exact match scores 1, values more than the fuzziness apart score -1, and
 * closer values ramp on their distance.
 */
using System;

namespace NetWeaver2.Engine
{
  class DEqualsNode : DCompareNode
  {
    #region Constructors (1)
    public DEqualsNode(DNode aParent)
      : base(aParent)
    {
    }
    #endregion

    #region Methods (4)
    public override NW_NodeCodes ClassID()
    {
      return NW_NodeCodes.__EQUALS;
    }

    protected override Double Compare(Double xLeft, Double xRight, Double xFuzzy)
    {
      if (xLeft == xRight)
        return 1.0;
      else if (xLeft < xRight - xFuzzy || xLeft > xRight + xFuzzy)
        return -1.0;
      else
      {
        // Example: left 5, right 4, fuzziness 2 gives ramp(1, 2) = 0.
        return xLeft <= xRight ? ramp(xRight - xLeft, xFuzzy) : ramp(xLeft - xRight, xFuzzy);
      }
    }

    protected override void WriteType(DLegacyStream stream)
    {
      stream.WriteString("==");
    }
    #endregion
  }
}
