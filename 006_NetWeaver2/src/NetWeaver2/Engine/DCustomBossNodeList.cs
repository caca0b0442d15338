/*
 * Provides a list of boss nodes that can sort itself in place by name or by evaluated value. The
 * value sorts call Evaluate on both elements for every comparison, so any pending recalculation
 * runs while the list is being sorted.
 */
using JalveLia.DotNetHelpers;
using JalveLia.Lists;
using System.Collections.Generic;

namespace NetWeaver2.Engine
{
    //
    //-----------------------------------------------------------
    //
    //               CUSTOMIZED BOSSNODELIST
    //
    //-----------------------------------------------------------
    //
    public class DCustomBossNodeList<T> : TLannenoObjectList<T> where T : DBossNode
    {
        //---------------
        public DCustomBossNodeList(int capacity) : base(capacity) { }
        public DCustomBossNodeList(IEnumerable<T> collection) : base(collection) { }
        public DCustomBossNodeList() { }
        //---------------
        public void SortOnNameAscending()
        {
            // Orders by node name using SysUtils.CompareText. The comparer's result sign decides
            // the order.
            this.Sort((T L, T R) => SysUtils.CompareText(L.GetName(), R.GetName()));
        }
        //---------------
        public void SortOnValueAscending()
        {
            this.Sort((T L, T R) =>
            {
                // The difference is reduced to -1, 0 or 1. For example, values 0.3 and 0.7 give
                // -0.4, which returns -1, so the 0.3 node sorts first.
                double diff = L.Evaluate() - R.Evaluate();
                return ((diff > 0.0d) ? (1) : ((diff < 0.0d) ? (-1) : 0));
            });
        }
        //---------------
        public void SortOnValueDescending()
        {
            this.Sort((T L, T R) =>
            {
                // The operands are swapped compared with the ascending sort, so larger values come
                // first.
                double diff = R.Evaluate() - L.Evaluate();
                return ((diff > 0.0d) ? (1) : ((diff < 0.0d) ? (-1) : 0));
            });
        }
    }

}
