using System;
using System.Linq;
using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Commands
{
    /// <summary>
    /// Command to remove an alternative from the model.
    /// </summary>
    public sealed record RemoveAlternativeCommand : ValnevikCommand
    {
        /// <summary>
        /// ID of the alternative to remove.
        /// </summary>
        public required int AlternativeId { get; init; }

        /// <summary>
        /// Gets the description of this command.
        /// </summary>
        public override string Description => $"Remove alternative {AlternativeId}";

        /// <summary>
        /// Validates the command against the current model.
        /// </summary>
        public override CommandValidationResult Validate(ValnevikModel model)
        {
            // An empty alternatives list always fails here, since Any finds no match.
            if (!model.Alternatives.Any(a => a.Id == AlternativeId))
            {
                return CommandValidationResult.Failure($"Alternative with ID {AlternativeId} does not exist.");
            }
            return CommandValidationResult.Success();
        }

        /// <summary>
        /// Applies the command to the model.
        /// </summary>
        public override ValnevikModel Apply(ValnevikModel model)
        {
            if (!CanApply(model))
                throw new InvalidOperationException("Cannot apply RemoveAlternativeCommand");

            // Drops every alternative with this ID, so duplicates would all go, and the rest keep
            // their order.
            var alternatives = model.Alternatives
                .Where(a => a.Id != AlternativeId)
                .ToImmutableArray();

            // The with expression builds a new model, leaving the passed-in model's alternatives
            // and ratings as they were; the removed alternative's ratings go with it.
            return WithUpdatedTimestamp(model with
            {
                Alternatives = alternatives,
                Ratings = model.Ratings.Where(r => r.AlternativeId != AlternativeId).ToImmutableArray()
            });
        }
    }
}
