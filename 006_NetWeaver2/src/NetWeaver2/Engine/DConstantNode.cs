/*
 * A leaf node that holds a fixed number. Evaluate returns the stored value as it is and needs no
 * children. The binary form adds the value only when the stream's file version is 1, and then an
 * int 0 that is checked on read to confirm the stream is still in step.
 */
using System.IO;
using DorroDex.JalveLia.Stream;

namespace NetWeaver2.Engine
{
    class DConstantNode : DCalcNode
    {
        public DConstantNode(DNode aParent) : base(aParent)
        { }
        public DConstantNode(double aValue, DNode aParent) : base(aParent)
        {
            fValue = aValue;
            u = 0;
            fDataQuality = 1.0;
        }
        protected override void Calc()
        { }
        protected override int ChildMinimum()
        {
            return 0;
        }
        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__CONSTANT;
        }
        public override double Evaluate()
        {
            return fValue;
        }
        public override void ReadBin(Stream stream)
        {
            base.ReadBin(stream);
            // Reading and writing must make the same version test, or a stored double would be
            // read in place of the marker that follows it.
            if (DSession.StreamFileVersion(stream) == 1)
                fValue = stream.ReadDouble();
            // ReadBin expects the 0 that WriteBin writes; any other int means the read position no
            // longer matches the layout, and loading stops with an exception that names this node.
            if (stream.ReadInt() != 0)
                throw new NetWeaverStreamReadException(string.Format("{0} is out of sync at DConstantNode::ReadBin place holder.", GetName()));
        }
        public override NW_ShapeTypes ShapeCode()
        {
            return NW_ShapeTypes.NW_VALUE_ROUND_RECT;
        }
        public override void WriteBin(ref Stream stream)
        {
            base.WriteBin(ref stream);
            if (DSession.StreamFileVersion(stream) == 1)
                stream.WriteDouble(fValue);
            stream.WriteInt(0);
        }
        protected override void WriteType(DLegacyStream stream)
        {
            stream.WriteString("const \"");
            stream.WriteString(GetName());
            stream.WriteString("\"");
        }
    }

}
