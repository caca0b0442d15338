/*
 * Conditional node: child 0 is the condition, and its sign and size against its Weight choose
 * either a 1/0 result or which later child supplies the value, with data quality the lower of the
 * condition's and the chosen child's.
 */
using System;

namespace NetWeaver2.Engine
{
  class DIfNode : DCalcNode
  {
    #region Constructors (1)
    public DIfNode(DNode aParent)
      : base(aParent)
    {
    }
    #endregion

    #region Methods (4)
    protected override void Calc()
    {
      // Double.MaxValue stays the result when the condition is ignored or valueless or no branch
      // is chosen.
      fValue = Double.MaxValue;
      fChosenChild = null;
      fDataQuality = 1;
      Int32 childCount = ChildrenCount();
      if (childCount == 0)
        return;
      DNode ifNode = fChildren[0];
      fDataQuality = ifNode.DataQuality;
      if (ifNode.Ignore)
        return;
      Double ifValue = ifNode.Evaluate();
      if (ifValue == Double.MaxValue)
      {
        // With a valueless condition every branch child is still evaluated, but the values are
        // discarded.
        Int32 _to = childCount - 1;
        Int32 k = 1;
        if (k <= _to)
        {
          _to = _to + 1;
          do
          {
            fChildren[k].Evaluate();
            k++;
          } while (!(k == _to));
        }
      }
      else if (childCount == 1)
      {
        //Boss version is negative threshold
        if (ifValue >= ifNode.Weight())
          fValue = 1.0;
        else
          fValue = Convert.ToInt32(false);
      }
      else
      {
        // Magnitudes below the weight count as 0, so with weight 0.2 a condition of 0.1 takes the
        // zero branch.
        if (Math.Abs(ifValue) < ifNode.Weight() )
          ifValue = 0.0;
        switch (childCount)
        {
          case 2:
            if (ifValue <= 0)
              fValue = Convert.ToInt32(false);
            else
              fChosenChild = fChildren[1];
            break;
          case 3:
            if (ifValue > 0)
              fChosenChild = fChildren[1];
            else if (ifValue < 0)
              fChosenChild = fChildren[2];
            break;
          // Four children: positive picks child 1, exactly zero picks child 3, negative picks
          // child 2; with three children a zero condition picks nothing.
          case 4:
            if (ifValue > 0)
              fChosenChild = fChildren[1];
            else if (ifValue >= 0)
              fChosenChild = fChildren[3];
            else
              fChosenChild = fChildren[2];
            break;
        }
        if (fChosenChild != null && !fChosenChild.Ignore)
        {
          fValue = fChosenChild.Evaluate();
          fDataQuality = Math.Min(fDataQuality, fChosenChild.DataQuality);
        }
      }
    }

    protected override Int32 ChildLimit()
    {
      return 4;
    }

    public override NW_NodeCodes ClassID()
    {
      return NW_NodeCodes.__IF;
    }

    public override Boolean HasBooleanOutput()
    {
      Boolean result;
      Int32 childCount = ChildrenCount();
      switch (childCount)
      {
        case 2:
          result = fChildren[1].HasBooleanOutput();
          break;
        case 3:
          result = fChildren[1].HasBooleanOutput() && fChildren[2].HasBooleanOutput();
          break;
        case 4:
          result = fChildren[1].HasBooleanOutput() && fChildren[2].HasBooleanOutput() && fChildren[3].HasBooleanOutput();
          break;
        // Zero or one child counts as boolean, matching the 1-or-0 result of the single-child
        // case.
        default:
          result = true;
          break;
      }
      return result;
    }
    #endregion
  }
}
