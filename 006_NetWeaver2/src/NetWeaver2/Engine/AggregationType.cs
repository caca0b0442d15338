/*
 * Aggregation choices, with none first at zero as the default.
 */
namespace NetWeaver2.Engine
{
    public enum AggregationType
    {
        none,
        avg,
        count,
        max,
        min,
        stdev,
        sum,
        var_
    };
}
