/*
 * A typed list of DProxyNode on TLannenoObjectList; the three constructors pass an empty start, a
 * capacity or an initial collection straight to the base list.
 */
using System.Collections.Generic;
using JalveLia.Lists;

#nullable disable
namespace NetWeaver2.Engine
{
    #region DorroDex.Core.DProxyNodeList
    #pragma warning disable CS8981
    public class DProxyNodeList : TLannenoObjectList<DProxyNode>
    {
        public DProxyNodeList(
            int capacity): base(capacity)
        {
            // nothing to do
        }

        public DProxyNodeList(
            IEnumerable<DProxyNode> collection): base(collection)
        {
            // nothing to do
        }

        public DProxyNodeList()
        {
            // nothing to do
        }
    }
    #endregion
}
