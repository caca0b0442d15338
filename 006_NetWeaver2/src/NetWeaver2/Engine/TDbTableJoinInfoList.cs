/*
 * Names a TLannenoObjectList of TDbTableJoinInfo entries. Each of the three constructors just
 * forwards an optional capacity or initial collection to the base list.
 */
using JalveLia.Lists;
using System.Collections.Generic;

namespace NetWeaver2.Engine
{
    internal class TDbTableJoinInfoList : TLannenoObjectList<TDbTableJoinInfo>
    {
        public TDbTableJoinInfoList(int capacity)
            : base(capacity)
        {
        }

        public TDbTableJoinInfoList(IEnumerable<TDbTableJoinInfo> collection)
            : base(collection)
        {
        }

        public TDbTableJoinInfoList()
            : base()
        {
        }
    }
}
