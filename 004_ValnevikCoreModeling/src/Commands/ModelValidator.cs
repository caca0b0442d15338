/*
 * Checks a model in two stages: structural checks (duplicate block and alternative IDs, child
 * references to missing blocks, parent and child levels) collect every problem into one result,
 * and rule checks go to one shared rules engine. ValidateModel runs the rules only after the
 * structure passes. ValidateCommandWithStructuralCheck validates a command, applies it, and
 * structure-checks the resulting model. The GetRule methods pass straight to the engine.
 */
using Valnevik.Core.Modeling.Commands.Rules;

namespace Valnevik.Core.Modeling.Commands;

public static class ModelValidator
{
    private static readonly ModelRulesEngine _rulesEngine;

    /// <summary>
    /// Runs once before the class is first used, so every caller shares this engine with its five
    /// registered rules.
    /// </summary>
    static ModelValidator()
    {
        _rulesEngine = new ModelRulesEngine();
        _rulesEngine.RegisterRule(new NoNegativeWeightsRule());
        _rulesEngine.RegisterRule(new EveryLowestLevelCriterionMustHaveScaleRule());
        _rulesEngine.RegisterRule(new ParentChildrenWeightSumRule());
        _rulesEngine.RegisterRule(new SingleGoalAtLevelZeroRule());
        _rulesEngine.RegisterRule(new UnratedAlternativesRule());
    }

    public static CommandValidationResult ValidateStructure(ValnevikModel model)
    {
        var errors = new List<string>();

        // Check for duplicate block IDs
        foreach (var blockId in model.Blocks.GroupBy(b => b.Id)
                                            .Where(g => g.Count() > 1)
                                            .Select(g => g.Key))
        {
            // Each repeated ID is reported once, however often it repeats. For example, IDs A, B,
            // A, A give one error for A.
            errors.Add($"Duplicate block ID found: {blockId}");
        }

        // Check for duplicate alternative IDs
        foreach (var alternativeId in model.Alternatives.GroupBy(a => a.Id)
                                                        .Where(g => g.Count() > 1)
                                                        .Select(g => g.Key))
        {
            errors.Add($"Duplicate alternative ID found: {alternativeId}");
        }

        // Validate parent-child relationships
        var blockIds = model.Blocks.Select(b => b.Id).ToHashSet();

        foreach (var block in model.Blocks)
        {
            foreach (var childRef in block.Children)
            {
                // The set holds every block ID, so each lookup is direct; any child reference with
                // no matching block is reported here.
                if (!blockIds.Contains(childRef.ChildBlockId))
                {
                    errors.Add($"Block {block.Id} references non-existent child {childRef.ChildBlockId}");
                }
            }
        }

        // Validate levels are consistent
        foreach (var block in model.Blocks)
        {
            foreach (var childRef in block.Children)
            {
                // With duplicate IDs the first match is used; a missing child returns null and is
                // skipped, since the earlier loop already reported it.
                var child = model.Blocks.FirstOrDefault(b => b.Id == childRef.ChildBlockId);
                // A child must sit exactly one level below its parent: a parent at level 1 needs
                // its children at level 2.
                if (child != null && child.Level != block.Level + 1)
                {
                    errors.Add($"Level inconsistency: Block {block.Id} (level {block.Level}) has child {child.Id} at level {child.Level}");
                }
            }
        }

        // All errors found are returned together, not just the first.
        return errors.Count > 0
            ? CommandValidationResult.Failure(errors)
            : CommandValidationResult.Success();
    }

    public static CommandValidationResult ValidateCommandWithStructuralCheck(ValnevikCommand command, ValnevikModel model)
    {
        // Validate the command itself
        var commandResult = command.Validate(model);
        // A command that fails its own validation is returned as is and never applied.
        if (!commandResult.IsValid)
            return commandResult;

        // Apply the command and validate the resulting model structure
        try
        {
            var newModel = command.Apply(model);
            var structureResult = ValidateStructure(newModel);

            if (!structureResult.IsValid)
            {
                // The summary line comes first, followed by the structural errors of the applied
                // model.
                return CommandValidationResult.Failure(
                    structureResult.Errors.Prepend("Command would produce an invalid model structure.").ToArray());
            }
        }
        catch (Exception ex)
        {
            // Any exception from applying the command or checking its result becomes a single
            // failure instead of propagating.
            return CommandValidationResult.Failure(new string[] { $"Command application failed: {ex.Message}" });
        }

        return CommandValidationResult.Success();
    }

    public static CommandValidationResult ValidateModel(ValnevikModel model)
    {
        // Validate structure first
        var structureResult = ValidateStructure(model);
        // Rule errors are not reported while structural errors exist.
        if (!structureResult.IsValid)
            return structureResult;

        // Then run rule-based validation
        return _rulesEngine.Validate(model);
    }

    public static IEnumerable<ValidationIssue> GetRuleIssues(ValnevikModel model)
    {
        return _rulesEngine.ValidateAll(model);
    }

    public static IEnumerable<ValidationIssue> GetRuleErrors(ValnevikModel model)
    {
        return _rulesEngine.GetErrors(model);
    }

    public static IEnumerable<ValidationIssue> GetRuleWarnings(ValnevikModel model)
    {
        return _rulesEngine.GetWarnings(model);
    }

    public static (int Errors, int Warnings) GetRuleIssueCounts(ValnevikModel model)
    {
        return _rulesEngine.GetIssueCounts(model);
    }
}
