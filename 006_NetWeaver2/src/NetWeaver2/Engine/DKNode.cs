using System.IO;
using DorroDex.JalveLia.Stream;
using JalveLia.Math;

namespace NetWeaver2.Engine
{
    /// <summary>
    /// A number written into an equation. Its text is its name, and the value is parsed from it,
    /// so the text is what the file keeps.
    /// </summary>
    class DKNode : DConstantNode
    {
        private string fName = "";
        public DKNode(DNode aParent) : base(0.0, aParent) { }
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__K;
        }
        public override string GetName()
        {
            return fName;
        }
        public override void SetName(string aName)
        {
            fName = aName;
            TLannenoMathUtils.LannenoVal(aName, ref fValue);
        }
        public override void ReadBin(Stream stream)
        {
            base.ReadBin(stream);
            SetName(stream.ReadString());
        }
        public override void WriteBin(ref Stream stream)
        {
            base.WriteBin(ref stream);
            stream.WriteString(fName);
        }
    }
}
