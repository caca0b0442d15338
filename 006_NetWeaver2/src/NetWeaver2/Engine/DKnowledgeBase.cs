using System.Collections.Generic;
using System.Data;
using System.IO;
using DorroDex.JalveLia.Stream;
using JalveLia.DotNetHelpers;
using JalveLia.File;

namespace NetWeaver2.Engine
{
    /// <summary>
    /// A knowledge base: its goals, variables, calculated variables and groups, its documents and
    /// hyperlink, the named constants its fuzzy curves use and the data tables its topics link to.
    /// </summary>
    public class DKnowledgeBase : DDocumentObject
    {
        // Shared by every knowledge base, since the session's change lists are.
        private static readonly object fChangeLock = new object();

        private readonly DCustomBossNodeList<DCalcedVarNode> fCalcs = new DCustomBossNodeList<DCalcedVarNode>();
        private readonly List<TDbTableInfo> fDbTables = new List<TDbTableInfo>();
        private readonly List<TDbInfo> fDbs = new List<TDbInfo>();
        private readonly DCustomBossNodeList<DGoalNode> fGoals = new DCustomBossNodeList<DGoalNode>();
        private readonly DCustomBossNodeList<DGoalGroupNode> fGroups = new DCustomBossNodeList<DGoalGroupNode>();
        private int fLastNodeID;
        private string fName = "";
        private readonly DCustomBossNodeList<DSimpleVarNode> fVars = new DCustomBossNodeList<DSimpleVarNode>();

        public DKnowledgeBase()
        {
            ItsConstants = new DConstantList();
        }

        public DConstantList ItsConstants { get; }

        public TDbInfo AddDb(string aFilename, bool suppressLogin)
        {
            TDbInfo db = new TDbInfo(aFilename, suppressLogin);
            fDbs.Add(db);
            return db;
        }

        public TDbTableInfo AddDbTable(TDbInfo aDb, string aTableName, DataTable aDataTable)
        {
            TDbTableInfo table = new TDbTableInfo(aDb, aTableName, aDataTable);
            fDbTables.Add(table);
            return table;
        }

        /// <summary>
        /// Files a boss node under its kind and makes this its knowledge base.
        /// </summary>
        public void AddObject(DBossNode aNode)
        {
            if (aNode is DGoalNode goal)
                fGoals.Add(goal);
            else if (aNode is DGoalGroupNode group)
                fGroups.Add(group);
            else if (aNode is DCalcedVarNode calc)
                fCalcs.Add(calc);
            else if (aNode is DSimpleVarNode simple)
                fVars.Add(simple);
            else
                throw new NetWeaverCreateNodeException($"A knowledge base holds no {aNode.GetType().Name}.");
            if (aNode.ItsKnowledgeBase != this)
                aNode.SetKnowledgeBase(this);
        }

        /// <summary>
        /// Groups, goals, calculated variables, then variables: the order they are saved in.
        /// </summary>
        private IEnumerable<DBossNode> AllObjects()
        {
            return fGroups.Cast<DBossNode>().Concat(fGoals).Concat(fCalcs).Concat(fVars);
        }

        public int CalcCount() { return fCalcs.Count; }
        public int GoalCount() { return fGoals.Count; }
        public int GroupCount() { return fGroups.Count; }
        public int VarCount() { return fVars.Count; }
        public DCalcedVarNode GetCalc(int i) { return fCalcs[i]; }
        public DGoalNode GetGoal(int i) { return fGoals[i]; }
        public DGoalGroupNode GetGroup(int i) { return fGroups[i]; }
        public DSimpleVarNode GetVar(int i) { return fVars[i]; }

        /// <summary>
        /// Drops the data tables and databases, and unlinks the topics from them; the linked field
        /// names stay.
        /// </summary>
        public void CloseDbCfg()
        {
            foreach (DBossNode node in AllObjects())
            {
                node.DbLink.table = null;
                node.DbLink.dataQualityTable = null;
            }
            fDbTables.Clear();
            fDbs.Clear();
        }

        public void CollectTopics(DBossNodeList aList)
        {
            foreach (DBossNode node in AllObjects())
                if (!aList.Includes(node))
                    aList.Add(node);
        }

        public void EvaluateAll()
        {
            foreach (DBossNode node in AllObjects())
                node.Evaluate();
        }

        public TDbTableInfo GetDbTable(int i)
        {
            return fDbTables[i];
        }

        /// <summary>
        /// Null when no table has that name (compared ignoring case).
        /// </summary>
        public TDbTableInfo GetDbTable(string aTableName)
        {
            return fDbTables.Find(t => SysUtils.SameText(t.tableName, aTableName));
        }

        public override string GetDisplayName()
        {
            return fName;
        }

        public override string GetName()
        {
            return fName;
        }

        /// <summary>
        /// The topic with exactly this name, or null.
        /// </summary>
        public DBossNode GetNamedObject(string aName)
        {
            return AllObjects().FirstOrDefault(n => n.GetName() == aName);
        }

        public int GetNextNodeID()
        {
            return ++fLastNodeID;
        }

        public DBossNode GetNodeFromID(int anID)
        {
            return AllObjects().FirstOrDefault(n => n.ID == anID);
        }

        public bool Includes(DBossNode aNode)
        {
            return AllObjects().Contains(aNode);
        }

        /// <summary>
        /// Loads the knowledge base from a (possibly not seekable) stream; the folder of fileName
        /// becomes the one stored paths are relative to.
        /// </summary>
        public void LoadKbFromStream(Stream stream, string fileName)
        {
            TLannenoFileUtils.gFilePath = Path.GetDirectoryName(fileName) ?? "";
            ReadBin(stream);
        }

        /// <summary>
        /// Records the change in the session, where listeners and the impact ranking find it.
        /// </summary>
        public void ObjectChanged(DBossNode aNode, NW_ChangeType changeType)
        {
            lock (fChangeLock)
                DSession.TrackChange(changeType, aNode);
        }

        /// <summary>
        /// Reads what WriteBin writes. Every topic is first built from its id record, so the
        /// bodies read next can find the topics they refer to by id. Afterwards every network is
        /// marked for evaluation.
        /// </summary>
        public override void ReadBin(Stream stream)
        {
            if (stream.ReadString() != TCoreVars.NW_KB_BINARY_STR)
                throw new NetWeaverCorruptFileException("Not a NetWeaver knowledge base.");
            int version = stream.ReadInt();
            DSession.AddStream(stream, version);
            bool wasReading = DSession.GReading;
            DSession.GReading = true;
            DBossNodeList all = new DBossNodeList();
            try
            {
                fName = stream.ReadString();
                base.ReadBin(stream);
                fLastNodeID = stream.ReadInt();
                int count = stream.ReadInt();
                for (int i = 0; i < count; i++)
                {
                    NW_NodeCodes code = (NW_NodeCodes)stream.ReadInt();
                    DBossNode node = TCreateNode.CreateNode(code, null, this) as DBossNode;
                    if (node == null)
                        throw new NetWeaverCorruptFileException($"Node code {(int)code} is not a topic.");
                    node.SetName(stream.ReadString());
                    node.ReadIdBin(stream);
                    AddObject(node);
                    all.Add(node);
                }
                foreach (DBossNode node in all)
                {
                    if (stream.ReadInt() != (int)node.ClassID())
                        throw new NetWeaverCorruptFileException($"The body of \"{node.GetName()}\" is out of place.");
                    node.ReadBin(stream);
                }
                foreach (DBossNode node in all)
                    node.DbLink.ReadBin(stream);
                stream.ReadVersion(0, "DKnowledgeBase.ReadBin");
            }
            finally
            {
                DSession.GReading = wasReading;
                DSession.RemoveStream(stream);
            }
            DSession.gLastDirt++;
            foreach (DBossNode node in all)
                node.PropagateChange(NW_ChangeType.changed_data);
        }

        public void SaveKbToStream(ref Stream stream)
        {
            WriteBin(ref stream);
        }

        /// <summary>
        /// Sets a named constant of the fuzzy curves; the curves using it re-evaluate.
        /// </summary>
        public void SetConstant(string aName, double aValue)
        {
            ItsConstants.SetValue(aName, aValue);
        }

        public override void SetName(string aName)
        {
            fName = aName ?? "";
            Changed(NW_ChangeType.changed_name);
        }

        /// <summary>
        /// Layout: header text, file version, name, documents and hyperlink, last node id, topic
        /// count, each topic's id record, each topic's body, each topic's data link, version 0.
        /// </summary>
        public override void WriteBin(ref Stream stream)
        {
            List<DBossNode> all = AllObjects().ToList();
            stream.WriteString(TCoreVars.NW_KB_BINARY_STR);
            stream.WriteInt(TNW_Constants.CURRENT_BINARY_FILE_VERS);
            stream.WriteString(fName);
            base.WriteBin(ref stream);
            foreach (DBossNode node in all)
                node.GetID();
            stream.WriteInt(fLastNodeID);
            stream.WriteInt(all.Count);
            foreach (DBossNode node in all)
                node.WriteIdBin(stream);
            foreach (DBossNode node in all)
                node.WriteBin(ref stream);
            foreach (DBossNode node in all)
                node.DbLink.WriteBin(stream);
            stream.WriteInt(0);
        }
    }
}
