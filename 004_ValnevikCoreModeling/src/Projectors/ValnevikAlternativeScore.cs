/*
 * Holds one alternative's id, name, decision score and read-only contributions keyed by integer.
 */
using System.Collections.Generic;

namespace Valnevik.Core.Modeling.Projectors;

public sealed record ValnevikAlternativeScore(
    int AlternativeId,
    string Name,
    double DecisionScore,
    IReadOnlyDictionary<int, double> CriterionContributions
);
