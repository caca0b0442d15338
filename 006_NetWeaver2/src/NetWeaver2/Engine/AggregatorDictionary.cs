/*
 * Gives a named type to a string-keyed dictionary of Aggregator values. Every constructor passes
 * its arguments unchanged to the matching Dictionary constructor, so capacity, key comparer and
 * copying behave as in the base class.
 */
namespace NetWeaver2.Engine
{
	public class AggregatorDictionary : Dictionary<string, Aggregator>
	{
		/// <summary>
		/// Serialization constructor: the stored state goes straight to the base dictionary.
		/// </summary>
		public AggregatorDictionary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}

		public AggregatorDictionary(int capacity, IEqualityComparer<string>? comparer) : base(capacity, comparer)
		{
		}

		public AggregatorDictionary(int capacity) : base(capacity)
		{
		}

		public AggregatorDictionary(IEqualityComparer<string>? comparer) : base(comparer)
		{
		}

		public AggregatorDictionary(IDictionary<string, Aggregator> dictionary, IEqualityComparer<string>? comparer) : base(dictionary, comparer)
		{
		}

		public AggregatorDictionary(IDictionary<string, Aggregator> dictionary) : base(dictionary)
		{
		}

		public AggregatorDictionary()
		{
		}
	}
}
