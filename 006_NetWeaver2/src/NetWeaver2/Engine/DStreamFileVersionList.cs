/*
 * A typed list of stream-and-version pairs that adds only three constructors: empty, with a
 * capacity, or from a collection.
 */
using System.Collections.Generic;
using JalveLia.Lists;

namespace NetWeaver2.Engine
{
    class DStreamFileVersionList : TLannenoObjectList<DStreamFileVersion>
    {
        public DStreamFileVersionList(int capacity) : base(capacity) { }
        public DStreamFileVersionList(IEnumerable<DStreamFileVersion> collection) : base(collection) { }
        public DStreamFileVersionList() { }
    }

}
