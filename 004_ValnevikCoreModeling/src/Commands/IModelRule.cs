namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// A named whole-model validation rule run by <see cref="ModelRulesEngine"/>.
/// </summary>
public interface IModelRule
{
    string Name { get; }

    IEnumerable<ValidationIssue> Validate(ValnevikModel model);
}
