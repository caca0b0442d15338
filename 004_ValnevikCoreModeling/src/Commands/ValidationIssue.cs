namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Human-readable validation diagnostic.
/// </summary>
public sealed record ValidationIssue(string Message, ValidationSeverity Severity = ValidationSeverity.Error);
