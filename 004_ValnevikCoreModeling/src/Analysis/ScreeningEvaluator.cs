using Valnevik.Core.Modeling;

namespace Valnevik.Core.Modeling.Analysis;

/// <summary>
/// Evaluates the model's screening rules against every alternative and reports
/// the per-rule pass/fail flags.
///
/// Each rule is independent, and an alternative passes a rule if all of its
/// clauses pass for the (block, alt) ratings it has.  Missing ratings are
/// treated as failures.
/// </summary>
public static class ScreeningEvaluator
{
    /// <summary>
    /// FailingRules lists rule names in model order; Passes is true exactly when that list is
    /// empty.
    /// </summary>
    public sealed record AlternativeScreening(int AlternativeId, bool Passes, IReadOnlyList<string> FailingRules);

    /// <summary>
    /// Returns one <see cref="AlternativeScreening"/> per alternative in
    /// <paramref name="model"/>.  Rules with no clauses pass trivially.
    /// </summary>
    public static IReadOnlyDictionary<int, AlternativeScreening> Evaluate(ValnevikModel model)
    {
        var result = new Dictionary<int, AlternativeScreening>();
        // With no rules, every alternative passes with an empty failure list and no lookups are
        // built.
        if (model.ScreeningRules.IsDefaultOrEmpty)
        {
            foreach (var alt in model.Alternatives)
                result[alt.Id] = new AlternativeScreening(alt.Id, true, Array.Empty<string>());
            return result;
        }

        // Pre-index blocks and ratings for quick lookup.
        var blocksById = model.Blocks.ToDictionary(b => b.Id);
        // When a (block, alternative) pair has several ratings, only the first one's RawWeight is
        // used.
        var ratingLookup = model.Ratings
            .GroupBy(r => (r.CriterionBlockId, r.AlternativeId))
            .ToDictionary(g => g.Key, g => g.First().RawWeight);

        foreach (var alt in model.Alternatives)
        {
            var failed = new List<string>();
            foreach (var rule in model.ScreeningRules)
            {
                // All returns true for an empty clause list, which is why clause-less rules pass.
                bool allPass = rule.Clauses.All(c => ClausePasses(model, blocksById, ratingLookup, c, alt.Id));
                if (!allPass) failed.Add(rule.Name);
            }
            result[alt.Id] = new AlternativeScreening(alt.Id, failed.Count == 0, failed);
        }
        return result;
    }

    private static bool ClausePasses(ValnevikModel model,
                                     IReadOnlyDictionary<int, ValnevikHBlock> blocksById,
                                     IReadOnlyDictionary<(int, int), double> ratings,
                                     ValnevikRuleClause clause, int altId)
    {
        // A clause naming a block that is not in the model passes rather than fails.
        if (!blocksById.TryGetValue(clause.CriterionBlockId, out var leaf)) return true;
        // A missing rating fails the clause before MustBe is applied, so it still fails when
        // MustBe is false.
        if (!ratings.TryGetValue((clause.CriterionBlockId, altId), out var raw)) return false;

        // Normalize the alternative's measurement onto [0,1]; the clause's
        // threshold goes through the same scale so we compare apples to apples.
        double score = Normalize(model, leaf, raw);
        double threshold = Normalize(model, leaf, clause.Value);

        bool pass = clause.Condition.ToLowerInvariant() switch
        {
            // "no worse than" passes when the alternative's score is at least
            // as good as the cut-off.
            "no worse than" => score >= threshold - 1e-9,
            "no better than" => score <= threshold + 1e-9,
            "better than" => score > threshold + 1e-9,
            "worse than" => score < threshold - 1e-9,
            "equal to" => Math.Abs(score - threshold) <= 1e-6,
            _ => score >= threshold - 1e-9,
        };
        // MustBe false inverts the condition result, turning the rule into an exclusion test.
        return clause.MustBe ? pass : !pass;
    }

    private static double Normalize(ValnevikModel model, ValnevikHBlock leaf, double raw)
    {
        if (leaf.ScaleIndex is not int idx) return raw;
        // The scale must match both index and type name; with no match the raw value is compared
        // unnormalized.
        var scale = model.Scales.FirstOrDefault(s => s.Index == idx && TypeName(s) == leaf.ScaleType);
        return scale switch
        {
            ValnevikNumericScale n => ValueFunctionEvaluator.Evaluate(leaf.ValueFunction, n.BestValue, n.WorstValue, raw),
            ValnevikVerbalScale v when v.Items.Length > 1 => Math.Clamp((v.Items.Length - 1 - raw) / (v.Items.Length - 1), 0, 1),
            _ => raw,
        };
    }

    private static string TypeName(ValnevikScale s) => s switch
    {
        ValnevikNumericScale => "Numeric",
        ValnevikVerbalScale => "Verbal",
        ValnevikPairwiseScale => "Pairwise",
        _ => "Other",
    };
}
