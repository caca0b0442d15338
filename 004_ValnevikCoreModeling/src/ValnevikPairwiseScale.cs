using System.Collections.Immutable;

namespace Valnevik.Core.Modeling;

/// <summary>
///     Pairwise scale.
/// </summary>
public sealed record ValnevikPairwiseScale() : ValnevikScale;
