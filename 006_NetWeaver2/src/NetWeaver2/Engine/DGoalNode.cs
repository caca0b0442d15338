using System.IO;
using DorroDex.JalveLia.Stream;

namespace NetWeaver2.Engine
{
    /// <summary>
    /// A goal: a topic whose truth is that of its logic network, held as its child.
    /// </summary>
    public class DGoalNode : DBossNode
    {
        public DGoalNode(DKnowledgeBase aKB, string aName) : base(aKB, aName) { }

        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__GOAL;
        }

        /// <summary>
        /// A forced value stands. Otherwise, while dirty, the goal takes its network's value and
        /// quality; with no network, or an ignored one, it is undetermined (0) with quality 0.
        /// </summary>
        public override double Evaluate()
        {
            if (u != 0)
            {
                u = 0;
                if (!fForced)
                {
                    DNode network = itsNetwork();
                    fValue = 0.0;
                    fDataQuality = 0.0;
                    if (network != null && !network.Ignore)
                    {
                        fValue = network.Evaluate();
                        fDataQuality = network.DataQuality;
                    }
                }
            }
            return fValue;
        }

        public override bool HasBooleanOutput()
        {
            return true;
        }

        public DNode itsNetwork()
        {
            return GetChild(0);
        }

        public override void ReadChildrenBin(Stream stream)
        {
            ReadNodesBin(this, stream);
        }

        public override void WriteChildrenBin(Stream stream)
        {
            WriteNodesBin(this, stream);
        }

        /// <summary>
        /// The child layout of DNode.WriteChildrenBin: count, each child with its class code, then
        /// version 0.
        /// </summary>
        internal static void WriteNodesBin(DNode owner, Stream stream)
        {
            stream.WriteInt(owner.ChildrenCount());
            for (int i = 0; i < owner.ChildrenCount(); i++)
                owner.GetChild(i).WriteBin(ref stream);
            stream.WriteInt(0);
        }

        internal static void ReadNodesBin(DNode owner, Stream stream)
        {
            int count = stream.ReadInt();
            for (int i = 0; i < count; i++)
                TCreateNode.CreateNode((NW_NodeCodes)stream.ReadInt(), owner).ReadBin(stream);
            stream.ReadVersion(0, "ReadChildrenBin (\"" + owner.GetName() + "\")");
        }
    }
}
