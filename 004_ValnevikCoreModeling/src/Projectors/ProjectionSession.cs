using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Projectors;

/// <summary>
/// Represents the mapped configuration for a specific calculation method engine.
/// </summary>
/// <param name="EngineSession">The underlying engine's native session object.</param>
/// <param name="SourceModel">The canonical ValnevikModel this projection was derived from.</param>
/// <param name="MappedLowestCriteria">The resolved generic list of lowest supported criteria supported by this engine.</param>
public sealed record EngineProjection(
    object EngineSession, 
    ValnevikModel SourceModel, 
    IReadOnlyList<string> MappedLowestCriteria
);

/// <summary>
/// Represents a standardized output scoring from a calculation engine.
/// </summary>
/// <param name="Scores">The final alternative scores.</param>
/// <param name="Warnings">Any parsing or execution warnings encountered during evaluation.</param>
public sealed record ValnevikCalculationResult(
    ImmutableArray<ValnevikAlternativeScore> Scores, 
    ImmutableArray<string> Warnings
);
