/*
 * A typed list of DChoiceItem on TLannenoObjectList; the three constructors pass an empty start, a
 * capacity or an initial collection straight to the base list unchanged.
 */
using System.Collections.Generic;
using JalveLia.Lists;

#nullable disable
namespace NetWeaver2.Engine
{
    #region DorroDex.Core.DChoiceItemList
    #pragma warning disable CS8981
    public class DChoiceItemList : TLannenoObjectList<DChoiceItem>
    {
        public DChoiceItemList(
            int capacity): base(capacity)
        {
            // nothing to do
        }

        public DChoiceItemList(
            IEnumerable<DChoiceItem> collection): base(collection)
        {
            // nothing to do
        }

        public DChoiceItemList()
        {
            // nothing to do
        }
    }
    #endregion
}
