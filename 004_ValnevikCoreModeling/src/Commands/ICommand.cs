using System;
using System.Collections.Immutable;
using System.Text.Json.Serialization;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Base interface for all model mutation commands.
/// </summary>
public interface ICommand
{
    /// <summary>
    /// Gets a human-readable description of what this command does.
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Validates whether this command can be applied to the given model.
    /// </summary>
    /// <param name="model">The model to validate against.</param>
    /// <returns>Validation result indicating success or failure with error messages.</returns>
    CommandValidationResult Validate(ValnevikModel model);

    /// <summary>
    /// Checks whether this command can be applied to the given model without errors.
    /// </summary>
    /// <param name="model">The model to check against.</param>
    /// <returns>True if the command can be applied; otherwise, false.</returns>
    bool CanApply(ValnevikModel model);

    /// <summary>
    /// Applies this command to the model, producing a new model state.
    /// </summary>
    /// <param name="model">The model to transform.</param>
    /// <returns>A new model with the command applied.</returns>
    /// <exception cref="InvalidOperationException">Thrown if the command cannot be applied.</exception>
    ValnevikModel Apply(ValnevikModel model);
}

/// <summary>
/// Base record for concrete command implementations.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
[JsonDerivedType(typeof(AddBlockCommand), "AddBlockCommand")]
[JsonDerivedType(typeof(RemoveBlockCommand), "RemoveBlockCommand")]
[JsonDerivedType(typeof(UpdateBlockNameCommand), "UpdateBlockNameCommand")]
[JsonDerivedType(typeof(UpdateBlockNoteCommand), "UpdateBlockNoteCommand")]
[JsonDerivedType(typeof(UpdateBlockNoteFieldsCommand), "UpdateBlockNoteFieldsCommand")]
[JsonDerivedType(typeof(ReparentBlockCommand), "ReparentBlockCommand")]
[JsonDerivedType(typeof(SetChildWeightCommand), "SetChildWeightCommand")]
[JsonDerivedType(typeof(ReorderChildrenCommand), "ReorderChildrenCommand")]
[JsonDerivedType(typeof(SetBlockVerticalPositionsCommand), "SetBlockVerticalPositionsCommand")]
[JsonDerivedType(typeof(AddAlternativeCommand), "AddAlternativeCommand")]
[JsonDerivedType(typeof(RemoveAlternativeCommand), "RemoveAlternativeCommand")]
[JsonDerivedType(typeof(UpdateAlternativeNameCommand), "UpdateAlternativeNameCommand")]
[JsonDerivedType(typeof(UpdateAlternativeNoteCommand), "UpdateAlternativeNoteCommand")]
[JsonDerivedType(typeof(UpdateModelNameCommand), "UpdateModelNameCommand")]
[JsonDerivedType(typeof(AssignScaleCommand), "AssignScaleCommand")]
[JsonDerivedType(typeof(CreateVerbalScaleCommand), "CreateVerbalScaleCommand")]
[JsonDerivedType(typeof(DeleteScaleCommand), "DeleteScaleCommand")]
[JsonDerivedType(typeof(TransactionCommand), "TransactionCommand")]
[JsonDerivedType(typeof(InsertLevelCommand), "InsertLevelCommand")]
[JsonDerivedType(typeof(RemoveLevelCommand), "RemoveLevelCommand")]
[JsonDerivedType(typeof(RenameLevelCommand), "RenameLevelCommand")]
[JsonDerivedType(typeof(MoveLevelCommand), "MoveLevelCommand")]
[JsonDerivedType(typeof(SetChildWeightNormalizedCommand), "SetChildWeightNormalizedCommand")]
[JsonDerivedType(typeof(SetParentChildrenWeightsCommand), "SetParentChildrenWeightsCommand")]
[JsonDerivedType(typeof(ApplyRatingsImportCommand), "ApplyRatingsImportCommand")]
[JsonDerivedType(typeof(UpdateNumericScaleCommand), "UpdateNumericScaleCommand")]
[JsonDerivedType(typeof(CreateNumericScaleCommand), "CreateNumericScaleCommand")]
[JsonDerivedType(typeof(SetValueFunctionCommand), "SetValueFunctionCommand")]
[JsonDerivedType(typeof(SetUncertaintyCommand), "SetUncertaintyCommand")]
[JsonDerivedType(typeof(SetBulkUncertaintyCommand), "SetBulkUncertaintyCommand")]
[JsonDerivedType(typeof(ImportRatingsCommand), "ImportRatingsCommand")]
[JsonDerivedType(typeof(ImportRatingsWithScaleUpdatesCommand), "ImportRatingsWithScaleUpdatesCommand")]
[JsonDerivedType(typeof(UpdateRatingCommand), "UpdateRatingCommand")]
[JsonDerivedType(typeof(RemoveRatingCommand), "RemoveRatingCommand")]
[JsonDerivedType(typeof(BatchCommand), "BatchCommand")]
public abstract record ValnevikCommand : ICommand
{
    public abstract string Description { get; }

    // The defaults of Validate and CanApply call each other, so every derived record must override
    // at least one of them; otherwise the first call recurses until the stack overflows.
    public virtual CommandValidationResult Validate(ValnevikModel model)
    {
        // This fallback reports one generic message; overriding Validate gives callers specific
        // errors.
        return CanApply(model) ? CommandValidationResult.Success() : CommandValidationResult.Failure(new[] { "Command cannot be applied to the current model." });
    }

    public virtual bool CanApply(ValnevikModel model)
    {
        // Records that override only Validate get CanApply from here, and their Apply methods use
        // it as the guard before building a new model.
        return Validate(model).IsValid;
    }

    // Implementations return a changed copy built with a with-expression and leave the passed
    // model as it was, so an earlier state can be kept for undo.
    public abstract ValnevikModel Apply(ValnevikModel model);

    // Each shown Apply ends here, so UpdatedUtc marks the last applied change; nested commands
    // stamp it once each and the last stamp wins.
    protected static ValnevikModel WithUpdatedTimestamp(ValnevikModel model)
    {
        return model with { UpdatedUtc = DateTimeOffset.UtcNow };
    }
}
