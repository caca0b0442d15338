using System.Collections.Immutable;
using Valnevik.Core.Modeling.Support;

namespace Valnevik.Core.Modeling;

/// <summary>
/// Immutable aggregate root for a VALNEVIK v2 save model.
/// </summary>
/// <remarks>
/// This class only models structure, alternatives, screening rules, and import/export metadata.
/// It intentionally excludes pairwise matrix storage and execution state.
/// </remarks>
public sealed record ValnevikModel
{
    /// <summary>Serialized model schema version, currently "1.0".</summary>
    public required string Version { get; init; } = "1.0";
    /// <summary>User-visible model name.</summary>
    public required string Name { get; init; }
    /// <summary>Optional user notes.</summary>
    public string? Note { get; init; }
    /// <summary>User-defined hierarchy vertical display silhouette in top-to-bottom order.</summary>
    public required ImmutableArray<ValnevikLevel> Levels { get; init; }
    /// <summary>Hierarchy blocks in stable creation/input order.</summary>
    public required ImmutableArray<ValnevikHBlock> Blocks { get; init; }
    /// <summary>Scales used by leaf criteria. Scales are not hierarchy nodes.</summary>
    public required ImmutableArray<ValnevikScale> Scales { get; init; }
    /// <summary>Alternative catalog used by rating condition tables.</summary>
    public ImmutableArray<ValnevikAlternative> Alternatives { get; init; } = ImmutableArray<ValnevikAlternative>.Empty;
    /// <summary>One-alternative-one-criterion structured ratings.</summary>
    public ImmutableArray<ValnevikAlternativeRating> Ratings { get; init; } = ImmutableArray<ValnevikAlternativeRating>.Empty;
    /// <summary>Optional v2 metadata for choices that must be re-applied by the core execution/evaluation layer.</summary>
    public ImmutableArray<ValnevikScreeningRule> ScreeningRules { get; init; } = ImmutableArray<ValnevikScreeningRule>.Empty;
    /// <summary>Raw VALNEVIK technique byte. Use this only when round-tripping v1/.ixrovik Technique.technique.</summary>
    public int? RawTechnique { get; init; }
    /// <summary>True when the raw technique belongs to Analytic Hierarchy Process normalization family.</summary>
    public bool UsesAhpNormalization => RawTechnique.HasValue && RawTechnique.Value % 16 == 1;
    /// <summary>True when the raw technique belongs to Analytic Hierarchy Process tradeoffs family.</summary>
    public bool UsesTradeoffsPreference => RawTechnique.HasValue && (RawTechnique.Value / 16) == 1;
    /// <summary>Metadata recorded when this model was imported from or linked to a .ixrovik.</summary>
    public ValnevikImportMetadata? ImportMetadata { get; init; }
    /// <summary>Metadata recorded at the latest .ixrovik export for this model.</summary>
    public ValnevikExportMetadata? LastExportMetadata { get; init; }
    /// <summary>UTC creation timestamp.</summary>
    public DateTimeOffset CreatedUtc { get; init; } = DateTimeOffset.UtcNow;
    /// <summary>UTC update timestamp.</summary>
    public DateTimeOffset UpdatedUtc { get; init; } = DateTimeOffset.UtcNow;

    /// <summary>Creates an empty valid save model with one synthetic goal block and level.</summary>
    public static ValnevikModel CreateEmpty(string name, string goalName = "Goal")
    {
        // Every required member must be set here, Version included despite its default, or the
        // initializer will not compile. A null, empty or whitespace name becomes "New Model" and
        // such a goal name becomes "Goal"; other names are trimmed. The single level covers
        // vertical positions 0 to 0. CreatedUtc and UpdatedUtc each read the clock separately, so
        // they can differ slightly.
        var model = new ValnevikModel
        {
            Version = "1.0",
            Name = string.IsNullOrWhiteSpace(name) ? "New Model" : name.Trim(),
            Levels = ImmutableArray.Create(new ValnevikLevel(0, "Goal", 0, 0)),
            Blocks = ImmutableArray.Create(new ValnevikHBlock(0, string.IsNullOrWhiteSpace(goalName) ? "Goal" : goalName.Trim(), 0, 0)),
            Scales = ImmutableArray<ValnevikScale>.Empty,
            Alternatives = ImmutableArray<ValnevikAlternative>.Empty,
            Ratings = ImmutableArray<ValnevikAlternativeRating>.Empty
        };
        // RawTechnique stays null, so both technique-family checks report false until it is set.
        // For example, a raw value of 17 gives 17 % 16 == 1 and 17 / 16 == 1, so both would be
        // true.
        return model;
    }
}
