/*
 * Immutable record pairing a reference block and tradeoff mode with an optional alternative id and
 * a fixed array of rows.
 */
using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Analysis;

public sealed record TradeoffResult(
    int ReferenceBlockId,
    string ReferenceName,
    TradeoffMode Mode,
    int? AlternativeId,
    ImmutableArray<TradeoffRow> Rows);
