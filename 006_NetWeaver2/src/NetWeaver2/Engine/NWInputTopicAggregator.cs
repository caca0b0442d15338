/*
 * Holds three Aggregator instances, DQ, Influence and XX, created with the object.
 */
namespace NetWeaver2.Engine
{
	internal class NWInputTopicAggregator
	{
		public Aggregator DQ { get; } = new Aggregator();
		public Aggregator Influence { get; } = new Aggregator();
		public Aggregator XX { get; } = new Aggregator();
	}
}
