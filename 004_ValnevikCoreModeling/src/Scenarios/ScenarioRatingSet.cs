using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Scenarios;

/// <summary>
/// A named scenario's full rating set — one rating per alternative
/// in the problem's current alternative set, mirrored by name.
/// </summary>
public sealed record ScenarioRatingSet(
    string Name,
    ImmutableArray<ValnevikAlternativeRating> Ratings);
