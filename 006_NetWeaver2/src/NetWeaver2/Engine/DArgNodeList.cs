/*
 * A typed list of DArgNode on TLannenoObjectList; the three constructors pass an empty start, a
 * capacity or an initial collection straight to the base list.
 */
using System.Collections.Generic;
using JalveLia.Lists;

#nullable disable
namespace NetWeaver2.Engine
{
    #region DorroDex.Core.DArgNodeList
    #pragma warning disable CS8981
    public class DArgNodeList : TLannenoObjectList<DArgNode>
    {
        public DArgNodeList(
            int capacity): base(capacity)
        {
            // nothing to do
        }

        public DArgNodeList(
            IEnumerable<DArgNode> collection): base(collection)
        {
            // nothing to do
        }

        public DArgNodeList()
        {
            // nothing to do
        }
    }
    #endregion
}
