namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Severity of a <see cref="ValidationIssue"/>.
/// </summary>
public enum ValidationSeverity { Error, Warning }
