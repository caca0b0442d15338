/*
 * A typed list of plain object entries that adds only three constructors: empty, with a capacity,
 * or from a collection.
 */
using System.Collections.Generic;
using JalveLia.Lists;

namespace NetWeaver2.Engine
{
    class TChangeList : TLannenoObjectList<object>
    {
        public TChangeList(int capacity) : base(capacity) { }
        public TChangeList(IEnumerable<object> collection) : base(collection) { }
        public TChangeList() { }
    }
}
