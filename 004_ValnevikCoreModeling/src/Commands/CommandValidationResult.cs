/*
 * Holds the outcome of validating a command: a validity flag plus two views of the problems, plain
 * error strings and severity-tagged issues. Success carries no messages. The string-based Failure
 * overloads wrap each message as an Error-severity issue. The issue-based overloads keep all
 * issues but put only Error-severity messages into Errors, and derive IsValid from those.
 */
using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Commands;

public sealed record CommandValidationResult
{
    public bool IsValid { get; init; }

    // Düz hata mesajları
    public ImmutableArray<string> Errors { get; init; } = ImmutableArray<string>.Empty;

    // Zengin severity + bilgilendirme desteği için
    public ImmutableArray<ValidationIssue> Issues { get; init; } = ImmutableArray<ValidationIssue>.Empty;

    public static CommandValidationResult Success() => new() { IsValid = true };

    public static CommandValidationResult Failure(params string[] errors)
    {
        return new CommandValidationResult
        {
            IsValid = false,
            Errors = errors.ToImmutableArray(),
            Issues = errors.Select(e => new ValidationIssue(e, ValidationSeverity.Error)).ToImmutableArray()
        };
    }

    public static CommandValidationResult Failure(IEnumerable<string> errors)
    {
        return new CommandValidationResult
        {
            IsValid = false,
            Errors = errors.ToImmutableArray(),
            Issues = errors.Select(e => new ValidationIssue(e, ValidationSeverity.Error)).ToImmutableArray()
        };
    }

    /// <summary>
    /// IsValid is true when no issue has Error severity, so a set of only non-error issues, or an
    /// empty array, yields a valid result.
    /// </summary>
    public static CommandValidationResult Failure(params ValidationIssue[] issues)
    {
        return new CommandValidationResult
        {
            IsValid = !issues.Any(i => i.Severity == ValidationSeverity.Error),
            Errors = issues.Where(i => i.Severity == ValidationSeverity.Error).Select(i => i.Message).ToImmutableArray(),
            Issues = issues.ToImmutableArray()
        };
    }

    public static CommandValidationResult Failure(IEnumerable<ValidationIssue> issues)
    {
        // Converting to an array sends the sequence through the params overload, so the same
        // severity rules apply.
        return Failure(issues.ToArray());
    }
}
