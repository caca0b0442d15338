using System.Collections.Generic;

namespace NetWeaver2.Engine
{
    /// <summary>
    /// List of boss nodes of any kind.
    /// </summary>
    public class DBossNodeList : DCustomBossNodeList<DBossNode>
    {
        public DBossNodeList(int capacity) : base(capacity) { }
        public DBossNodeList(IEnumerable<DBossNode> collection) : base(collection) { }
        public DBossNodeList() { }
    }
}
