using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Executes model validation rules and reports issues.
/// The rules engine orchestrates validation by running rules against the model.
/// </summary>
public sealed class ModelRulesEngine
{
    private readonly List<IModelRule> _rules = new();
    
    /// <summary>
    /// Registers a rule for validation.
    /// </summary>
    public void RegisterRule(IModelRule rule)
    {
        // Duplicates are detected with the rule's own equality, so registering the same rule twice
        // leaves one entry and its issues are not reported twice.
        if (!_rules.Contains(rule))
        {
            _rules.Add(rule);
        }
    }
    
    /// <summary>
    /// Registers multiple rules.
    /// </summary>
    public void RegisterRules(IEnumerable<IModelRule> rules)
    {
        foreach (var rule in rules)
        {
            RegisterRule(rule);
        }
    }
    
    /// <summary>
    /// Validates a model against all registered rules.
    /// </summary>
    public IEnumerable<ValidationIssue> ValidateAll(ValnevikModel model)
    {
        // Lazy: rules run only when the result is enumerated, and again on every enumeration, in
        // registration order.
        return _rules.SelectMany(rule => rule.Validate(model));
    }
    
    /// <summary>
    /// Validates and returns a command validation result.
    /// </summary>
    public CommandValidationResult Validate(ValnevikModel model)
    {
        var issues = ValidateAll(model).ToImmutableArray();
        // An empty result, including when no rules are registered, counts as success.
        return issues.Length == 0
            ? CommandValidationResult.Success()
            : CommandValidationResult.Failure(issues);
    }
    
    /// <summary>
    /// Gets only error-level issues.
    /// </summary>
    public IEnumerable<ValidationIssue> GetErrors(ValnevikModel model)
    {
        // Issues of any severity other than Error or Warning are left out of both filters and
        // counts.
        return ValidateAll(model).Where(i => i.Severity == ValidationSeverity.Error);
    }
    
    /// <summary>
    /// Gets only warning-level issues.
    /// </summary>
    public IEnumerable<ValidationIssue> GetWarnings(ValnevikModel model)
    {
        return ValidateAll(model).Where(i => i.Severity == ValidationSeverity.Warning);
    }

    /// <summary>
    /// Gets both error and warning counts.
    /// </summary>
    public (int ErrorCount, int WarningCount) GetIssueCounts(ValnevikModel model)
    {
        // Materialized once so every rule runs a single time and both counts come from the same
        // set of issues; counting the lazy sequence twice would validate the model twice.
        var allIssues = ValidateAll(model).ToArray();
        return (
            allIssues.Count(i => i.Severity == ValidationSeverity.Error),
            allIssues.Count(i => i.Severity == ValidationSeverity.Warning));
    }
}
