/*
 * Wraps one ValnevikModelEditor, built in the constructor from an initial model and an optional
 * existing command history, and hands edits, undo, redo and event subscriptions to it. A batch of
 * commands is wrapped in one TransactionCommand so the editor receives it as a single command. The
 * validation, projection and calculation methods all read the editor's current model. The
 * calculation paths mark the model recalculated only after the projector returns, and they turn
 * projector exceptions into null results instead of throwing.
 */
using System.Collections.Immutable;
using Valnevik.Core.Modeling.Projectors;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Thin facade over ValnevikModelEditor that adds validation, projection and calculation around the
/// editor's current model.
/// </summary>
public sealed class ModelEditingService
{
    /// <summary>
    /// The editor holds the model, history and timestamps. This class keeps no state of its own, so
    /// every property below reads through to it.
    /// </summary>
    private readonly ValnevikModelEditor _editor;

    public ValnevikModel CurrentModel => _editor.Current;

    /// <summary>
    /// The accessors forward add and remove straight to the editor's event, so handlers are
    /// registered on the editor itself.
    /// </summary>
    public event EventHandler<ModelChangedEvent>? ModelChanged
    {
        add => _editor.ModelChanged += value;
        remove => _editor.ModelChanged -= value;
    }

    public event EventHandler<string>? TransactionStarted
    {
        add => _editor.TransactionStarted += value;
        remove => _editor.TransactionStarted -= value;
    }

    public event EventHandler<string>? TransactionCompleted
    {
        add => _editor.TransactionCompleted += value;
        remove => _editor.TransactionCompleted -= value;
    }

    public ModelEditingService(ValnevikModel initialModel)
        : this(initialModel, null)
    {
    }

    public ModelEditingService(ValnevikModel initialModel, CommandHistory? existingHistory)
    {
        // With a null history, the editor constructor decides what history to start with.
        _editor = new ValnevikModelEditor(initialModel, existingHistory);
    }

    public bool ApplyCommand(ValnevikCommand command) => _editor.Apply(command);

    public CommandValidationResult ValidateCommand(ValnevikCommand command) => _editor.Validate(command);

    public bool Undo() => _editor.Undo();

    public bool Redo() => _editor.Redo();

    public IReadOnlyCollection<ValnevikCommand> GetUndoHistory() => _editor.GetUndoHistory();

    public IReadOnlyCollection<ValnevikCommand> GetRedoHistory() => _editor.GetRedoHistory();

    public bool ApplyTransaction(string name, params ValnevikCommand[] commands)
    {
        // An empty batch returns true without building a transaction or calling the editor.
        if (commands.Length == 0) return true;

        var tx = new TransactionCommand
        {
            Name = name,
            Commands = commands.ToImmutableArray()
        };

        return ApplyCommand(tx);
    }

    public CommandValidationResult ValidateModelStructure() =>
        ModelValidator.ValidateModel(_editor.Current);

    public (CommandValidationResult Validation, EngineProjection? Projection) ValidateAndProject(IEngineProjector projector)
    {
        var validation = ValidateModelStructure();
        // If the model is invalid, the projector is never called.
        if (!validation.IsValid)
            return (validation, null);

        try
        {
            // Blocks the calling thread until the async projection finishes.
            var projection = projector.ProjectForCalculationAsync(_editor.Current).GetAwaiter().GetResult();
            return (validation, projection);
        }
        catch
        {
            // Any projector exception ends here. A valid result paired with a null projection
            // therefore means projection failed, while an invalid result means the model was
            // rejected.
            return (validation, null);
        }
    }

    public async Task<(CommandValidationResult Validation, EngineProjection? Projection)> ValidateAndProjectAsync(
        IEngineProjector projector, CancellationToken ct = default)
    {
        var validation = ValidateModelStructure();
        if (!validation.IsValid)
            return (validation, null);

        try
        {
            var projection = await projector.ProjectForCalculationAsync(_editor.Current, ct);
            return (validation, projection);
        }
        catch
        {
            // Cancellation through ct is also caught, so it yields a null projection instead of an
            // exception.
            return (validation, null);
        }
    }

    public async Task<ValnevikCalculationResult?> RecalculateAsync(IEngineProjector projector, CancellationToken ct = default)
    {
        // Both an invalid model and a failed calculation return null, so callers cannot tell them
        // apart.
        var validation = ModelValidator.ValidateStructure(_editor.Current);
        if (!validation.IsValid)
            return null;

        try
        {
            var result = await projector.RunCalculationAsync(_editor.Current, ct);
            // Runs only after a successful calculation, so a failure leaves the recalculation
            // state unchanged.
            _editor.MarkAsRecalculated();
            return result;
        }
        catch
        {
            return null;
        }
    }

    public async Task<(bool Success, CommandValidationResult Validation, ValnevikCalculationResult? Result)> ApplyAndProjectAsync(
        ValnevikCommand command, IEngineProjector projector, CancellationToken ct = default)
    {
        var success = ApplyCommand(command);
        // A rejected command is validated again to report why. On success, Success() is returned
        // without validating.
        var validation = success ? CommandValidationResult.Success() : _editor.Validate(command);

        if (!success)
            return (false, validation, null);

        try
        {
            var result = await projector.RunCalculationAsync(_editor.Current, ct);
            _editor.MarkAsRecalculated();
            return (true, validation, result);
        }
        catch
        {
            // The command stays applied even when the calculation fails. Success is true with a
            // null result, and only Undo reverts the change.
            return (true, validation, null);
        }
    }

    public void MarkAsRecalculated() => _editor.MarkAsRecalculated();

    public bool NeedsRecalculation => _editor.NeedsRecalculation;

    public DateTimeOffset LastModifiedUtc => _editor.LastModifiedUtc;

    public DateTimeOffset? LastRecalculatedUtc => _editor.LastRecalculatedUtc;

    public CommandHistory History => _editor.History;
}
