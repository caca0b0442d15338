/*
 * A typed list of knowledge bases that adds only three constructors, building the list empty, with
 * a capacity, or from a collection.
 */
using System.Collections.Generic;
using JalveLia.Lists;

namespace NetWeaver2.Engine
{
    public class DKnowledgeBaseList : TLannenoObjectList<DKnowledgeBase>
    {
        public DKnowledgeBaseList(int capacity) : base(capacity) { }
        public DKnowledgeBaseList(IEnumerable<DKnowledgeBase> collection) : base(collection) { }
        public DKnowledgeBaseList() { }
    }
}
