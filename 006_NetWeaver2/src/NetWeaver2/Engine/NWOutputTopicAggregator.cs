/*
 * Holds three Aggregator instances, DD, DQ and XX, created with the object.
 */
namespace NetWeaver2.Engine
{
	internal class NWOutputTopicAggregator
	{
		public Aggregator DD { get; } = new Aggregator();
		public Aggregator DQ { get; } = new Aggregator();
		public Aggregator XX { get; } = new Aggregator();
	}
}
