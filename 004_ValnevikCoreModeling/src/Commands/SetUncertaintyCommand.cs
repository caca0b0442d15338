using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Sets or updates uncertainty information for a specific alternative-criterion rating
/// </summary>
public sealed record SetUncertaintyCommand : ValnevikCommand
{
    /// <summary>
    /// The criterion block ID
    /// </summary>
    public int CriterionBlockId { get; init; }
    
    /// <summary>
    /// The alternative ID
    /// </summary>
    public int AlternativeId { get; init; }
    
    /// <summary>
    /// The uncertainty data to set (null to clear)
    /// </summary>
    public ValnevikUncertainty? Uncertainty { get; init; }
    
    /// <summary>
    /// A null Uncertainty selects the clear wording, so set and clear read differently in the undo
    /// history.
    /// </summary>
    public override string Description =>
        Uncertainty != null
            ? $"Set {Uncertainty.Type} uncertainty on criterion {CriterionBlockId} / alternative {AlternativeId}"
            : $"Clear uncertainty on criterion {CriterionBlockId} / alternative {AlternativeId}";
    
    public override CommandValidationResult Validate(ValnevikModel model)
    {
        // Check if rating exists
        var rating = model.Ratings
            .FirstOrDefault(r => r.CriterionBlockId == CriterionBlockId && r.AlternativeId == AlternativeId);
        
        // Clearing also needs an existing rating. The command only edits ratings and never adds
        // one.
        if (rating == null)
            return CommandValidationResult.Failure($"No rating exists for criterion {CriterionBlockId} / alternative {AlternativeId}.");
        
        return CommandValidationResult.Success();
    }
    
    /// <summary>
    /// Every rating matching the criterion/alternative pair gets the value, and a null Uncertainty
    /// removes it. Other ratings are reused as they are.
    /// </summary>
    public override ValnevikModel Apply(ValnevikModel model)
    {
        if (!CanApply(model))
            throw new InvalidOperationException("Cannot apply SetUncertaintyCommand");
            
        // Update the rating with new uncertainty
        var updatedRatings = model.Ratings
            .Select(r => r.CriterionBlockId == CriterionBlockId && r.AlternativeId == AlternativeId
                ? r with { Uncertainty = Uncertainty }
                : r)
            .ToImmutableArray();
            
        return WithUpdatedTimestamp(model with { Ratings = updatedRatings });
    }
}
