/*
 * Abstract named argument node: Evaluate returns the stored fValue without recomputing it,
 * subclasses supply the two CompareToVar overloads, and the name is persisted after the base
 * node's binary data.
 */
using System;
using System.IO;
using DorroDex.JalveLia.Stream;

namespace NetWeaver2.Engine
{
  public abstract class DArgNode : DNode
  {
    #region Fields
    protected String fName;
    #endregion

    public DArgNode(DNode aParent)
      : base(aParent)
    {
      fName = "";
      fDataQuality = 1;
    }

    #region Methods
    public abstract void CompareToVar(Double varValue);

    public abstract void CompareToVar(DChoiceItem varValueItem);

    public override NW_NodeCodes ClassID()
    {
      return NW_NodeCodes.__ARG;
    }

    public override Double Evaluate()
    {
      return fValue;
    }

    public override String GetName()
    {
      return fName;
    }

    public override void ReadBin(Stream stream)
    {
      base.ReadBin(stream);
      fName = stream.ReadString();
      // Reads the version integer that WriteBin writes as 0; the node name is included in the
      // label passed with it.
      stream.ReadVersion(0, "DArgNode.ReadBin (\"" + fName + "\")");
    }

    public override void SetName(String aName)
    {
      fName = aName;
    }

    public override void WriteBin(ref Stream stream)
    {
      base.WriteBin(ref stream);
      stream.WriteString(fName);
      stream.WriteInt(0);
    }
    #endregion
  }
}
