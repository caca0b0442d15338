using System.IO;

namespace NetWeaver2.Engine
{
    /// <summary>
    /// A group of goals: its children hold the goals it gathers.
    /// </summary>
    public class DGoalGroupNode : DBossNode
    {
        public DGoalGroupNode(DKnowledgeBase aKB, string aName) : base(aKB, aName) { }

        public override NW_NodeCodes ClassID()
        {
            return NW_NodeCodes.__GROUP;
        }

        public override void ReadChildrenBin(Stream stream)
        {
            DGoalNode.ReadNodesBin(this, stream);
        }

        public override void WriteChildrenBin(Stream stream)
        {
            DGoalNode.WriteNodesBin(this, stream);
        }
    }
}
