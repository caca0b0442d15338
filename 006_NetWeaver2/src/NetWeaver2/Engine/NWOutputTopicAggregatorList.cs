/*
 * A List of NWOutputTopicAggregator entries under its own type name. Its three constructors only
 * pass a capacity or initial items to List and add no behaviour.
 */
namespace NetWeaver2.Engine
{
    internal class NWOutputTopicAggregatorList : List<NWOutputTopicAggregator>

    {
        public NWOutputTopicAggregatorList(int capacity)
            : base(capacity)
        {
        }

        public NWOutputTopicAggregatorList(IEnumerable<NWOutputTopicAggregator> collection)
            : base(collection)
        {
        }

        public NWOutputTopicAggregatorList()
            : base()
        {
        }
    }

}
