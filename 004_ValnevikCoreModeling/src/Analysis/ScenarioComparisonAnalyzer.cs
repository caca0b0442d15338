using System.Collections.Immutable;
using Valnevik.Core.Modeling;
using Valnevik.Core.Modeling.Scenarios;

namespace Valnevik.Core.Modeling.Analysis;

/// <summary>
/// Runs the decision analysis for every named scenario in a workbook
/// (the "Scenarios" / "Summary of Scenarios" cloud) and consolidates the
/// per-alternative scores side-by-side.  Because each scenario only varies
/// the leaf-block ratings, the structural pieces of the model (hierarchy,
/// scales, FYIs, priorities) are reused unchanged — only the ratings cloud is
/// swapped, which keeps the per-scenario analysis cheap.
/// </summary>
public static class ScenarioComparisonAnalyzer
{
    /// <summary>
    /// Analyses <paramref name="baseModel"/> once per scenario in
    /// <paramref name="import"/> and merges the per-alternative scores.
    /// Alternatives that prefer a different scenario's rating profile show up
    /// with different scores across columns; the cross-comparison shows
    /// rankings too.
    /// </summary>
    public static ScenarioComparisonResult Compare(ValnevikModel baseModel, ScenarioWorkbookImport import)
    {
        // A default or empty scenario list returns the shared empty result before any analysis
        // runs, so the indexing of the first scenario below never sees an empty array.
        if (import.Scenarios.IsDefaultOrEmpty)
            return ScenarioComparisonResult.Empty;

        // Default the comparison-time "current" pick to the baseline scenario
        // when present; otherwise the first scenario in the worksheet.
        var defaultName =
            import.Scenarios.Select(s => s.Name)
                  .FirstOrDefault(n => string.Equals(n, "Baseline", StringComparison.OrdinalIgnoreCase))
            ?? import.Scenarios[0].Name;

        var summaries = ImmutableArray.CreateBuilder<ScenarioSummary>();
        // Keyed case-insensitively to match the baseline lookup; two scenarios whose names differ
        // only in case share one entry, and the later analysis replaces the earlier one.
        var analyses = new Dictionary<string, DecisionAnalysis>(StringComparer.OrdinalIgnoreCase);

        foreach (var s in import.Scenarios)
        {
            var analysis = AnalyzeWithRatings(baseModel, s.Ratings);
            analyses[s.Name] = analysis;
            // With no alternatives the leader is null and the summary falls back to id -1, a dash
            // for the name and a score of 0.
            var leader = analysis.Alternatives.OrderByDescending(a => a.Score).FirstOrDefault();
            summaries.Add(new ScenarioSummary(
                s.Name, analysis,
                leader?.AlternativeId ?? -1,
                leader?.Name ?? "—",
                leader?.Score ?? 0));
        }

        var alternatives = ImmutableArray.CreateBuilder<AlternativeScenarioRow>();
        foreach (var alt in baseModel.Alternatives)
        {
            var scores = ImmutableArray.CreateBuilder<ScenarioAltScore>();
            foreach (var s in import.Scenarios)
            {
                var analysis = analyses[s.Name];
                // An alternative missing from a scenario's analysis gets score 0 here, and RankOf
                // places it one past the last ranked entry.
                var altAnalysis = analysis.Alternatives.FirstOrDefault(a => a.AlternativeId == alt.Id);
                var rank = RankOf(analysis.Alternatives, alt.Id);
                scores.Add(new ScenarioAltScore(s.Name, altAnalysis?.Score ?? 0, rank));
            }
            alternatives.Add(new AlternativeScenarioRow(alt.Id, alt.Name, scores.ToImmutable()));
        }

        return new ScenarioComparisonResult(summaries.ToImmutable(), alternatives.ToImmutable(), defaultName);
    }

    /// <summary>Analyses the base model with a single scenario's rating cloud
    /// substituted for its own — useful when the user wants to peek at "what
    /// happens if we apply Scenario B's ratings to the editable model" without
    /// touching the saved baseline ratings.</summary>
    public static DecisionAnalysis AnalyzeWithRatings(ValnevikModel baseModel, ImmutableArray<ValnevikAlternativeRating> ratings)
        => DecisionAnalyzer.Analyze(baseModel with { Ratings = ratings });

    private static int RankOf(ImmutableArray<AlternativeAnalysis> alternatives, int alternativeId)
    {
        var ranked = alternatives.OrderByDescending(a => a.Score).ToList();
        // Repeat the previous rank for ties so small float noise doesn't shuffle
        // positions across a 1e-9 epsilon.
        int rank = 0;
        for (int i = 0; i < ranked.Count; i++)
        {
            // Scores within 1e-9 of the previous one share its rank, giving competition ranking:
            // scores 0.8, 0.8, 0.5 rank 1, 1, 3.
            if (i == 0 || Math.Abs(ranked[i].Score - ranked[i - 1].Score) > 1e-9)
                rank = i + 1;
            if (ranked[i].AlternativeId == alternativeId)
                return rank;
        }
        // Only reached when the id is absent, so such an alternative ranks after every analysed
        // one.
        return ranked.Count + 1;
    }
}
