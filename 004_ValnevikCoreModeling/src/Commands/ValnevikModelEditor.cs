using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Zaman damgası, komut ve açıklamayı bir arada tutan geçmiş kaydı.
/// </summary>
public sealed record HistoryEntry(DateTimeOffset Timestamp, ValnevikCommand Command, string Description);

/// <summary>
/// Tam Undo desteği için komutla birlikte önceki modeli stack'te tutan editör.
/// Batch/transaction komutları için başlangıç ve bitiş event'leri yayınlar.
/// </summary>
public sealed class ValnevikModelEditor
{
    /// <summary>
    /// Each entry pairs a command with the model as it was before that command ran, so undo can
    /// fall back to a stored snapshot.
    /// </summary>
    private readonly Stack<(ValnevikCommand Command, ValnevikModel PreviousModel)> _undoStack = new();
    private readonly Stack<(ValnevikCommand Command, ValnevikModel PreviousModel)> _redoStack = new();

    private ValnevikModel _currentModel;
    public ValnevikModel Current => _currentModel;

    public CommandHistory History { get; private set; } = new();

    /// <summary>
    /// Starts true because a new editor has not been recalculated yet.
    /// </summary>
    public bool NeedsRecalculation { get; private set; } = true;
    public DateTimeOffset LastModifiedUtc { get; private set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset? LastRecalculatedUtc { get; private set; }

    public event EventHandler<ModelChangedEvent>? ModelChanged;

    // Batch / Transaction desteği için event'ler
    public event EventHandler<string>? TransactionStarted;
    public event EventHandler<string>? TransactionCompleted;

    public ValnevikModelEditor(ValnevikModel initialModel)
        : this(initialModel, existingHistory: null)
    {
    }

    public ValnevikModelEditor(ValnevikModel initialModel, CommandHistory? existingHistory)
    {
        _currentModel = initialModel ?? throw new ArgumentNullException(nameof(initialModel));
        // A null history keeps the empty one created by the property initializer.
        if (existingHistory is not null)
        {
            History = existingHistory;
        }
    }

    /// <summary>
    /// Model'e komut uygular, tam validasyon + ModelValidator ile çift kontrol yapar.
    /// Undo için komut + önceki model saklanır. Batch/transaction komutları (TransactionCommand) için
    /// özel event desteği vardır.
    /// </summary>
    public bool Apply(ValnevikCommand command)
    {
        // Only named transactions raise the started and completed events; an unnamed one is
        // handled like a plain command.
        bool isBatch = command is TransactionCommand tc && !string.IsNullOrEmpty(tc.Name);

        if (isBatch)
        {
            // Raised before validation, so every failure path below also raises
            // TransactionCompleted, with a failure label in place of the name.
            TransactionStarted?.Invoke(this, ((TransactionCommand)command).Name);
        }

        var validation = command.Validate(_currentModel);
        if (!validation.IsValid)
        {
            if (isBatch)
            {
                TransactionCompleted?.Invoke(this, "Failed (validation)");
            }
            return false;
        }

        // Model guard'larını çalıştır (ModelValidator)
        var structural = ModelValidator.ValidateCommandWithStructuralCheck(command, _currentModel);
        if (!structural.IsValid)
        {
            if (isBatch)
            {
                TransactionCompleted?.Invoke(this, "Failed (structural validation)");
            }
            return false;
        }

        // Kept before Apply so the undo entry and the change event hold the model as it was.
        var previousModel = _currentModel;

        try
        {
            var newModel = command.Apply(_currentModel);
            _currentModel = newModel;

            // Undo ve history için kaydedilecek komut
            var commandToRecord = command;

            // UpdateBlockNameCommand için PreviousName otomatik yakalamayı kaydetmeden önce yap
            if (command is UpdateBlockNameCommand nameCmd && string.IsNullOrEmpty(nameCmd.PreviousName))
            {
                // Looked up in the model from before the command ran, so the recorded command
                // carries the old name for undo and history.
                var originalBlock = previousModel.Blocks.FirstOrDefault(b => b.Id == nameCmd.BlockId);
                if (originalBlock is not null)
                {
                    commandToRecord = nameCmd with { PreviousName = originalBlock.Name };
                }
            }

            _undoStack.Push((commandToRecord, previousModel));
            // A new change starts a new branch; redo entries built on the old branch no longer
            // match the model.
            _redoStack.Clear();   // yeni komut redo'yu temizler

            // History'ye de ekle (validated ingestion)
            History.RecordCommand(commandToRecord);

            NeedsRecalculation = true;
            LastModifiedUtc = DateTimeOffset.UtcNow;

            var singleEvent = new ModelChangedEvent
            {
                PreviousModel = previousModel,
                NewModel = newModel,
                Command = commandToRecord
            };

            if (isBatch)
            {
                var tx = (TransactionCommand)command;
                // The batch event wraps the single change as its only sub-event.
                var batchEvent = new ModelChangedEvent
                {
                    PreviousModel = previousModel,
                    NewModel = newModel,
                    Command = commandToRecord,
                    SubEvents = new[] { singleEvent }
                };
                ModelChanged?.Invoke(this, batchEvent);
                TransactionCompleted?.Invoke(this, tx.Name);
            }
            else
            {
                ModelChanged?.Invoke(this, singleEvent);
            }

            return true;
        }
        catch (Exception)
        {
            // If command.Apply throws, the model, stacks and history are unchanged, since they are
            // only updated after Apply returns.
            if (isBatch)
            {
                TransactionCompleted?.Invoke(this, "Failed (application error)");
            }
            return false;
        }
    }

    /// <summary>
    /// Sadece validasyon (uygulamadan) kontrol eder.
    /// </summary>
    public CommandValidationResult Validate(ValnevikCommand command)
    {
        return ModelValidator.ValidateCommandWithStructuralCheck(command, _currentModel);
    }

    public bool Undo()
    {
        if (_undoStack.Count == 0) return false;

        var (command, previousModel) = _undoStack.Pop();
        var current = _currentModel;

        ValnevikModel targetModel;

        // Reversible commands are undone by applying their inverse to the current model; if building
        // or applying the inverse throws, the stored snapshot is restored instead.
        if (command is IReversibleCommand reversible)
        {
            try
            {
                targetModel = reversible.GetInverse().Apply(current);
            }
            catch
            {
                // Fallback
                targetModel = previousModel;
            }
        }
        else
        {
            targetModel = previousModel;
        }

        _currentModel = targetModel;
        // The redo entry stores the model from before the undo, and the redo catch pushes that
        // same model back if re-applying fails.
        _redoStack.Push((command, current));

        History.RecordUndo(command);
        NeedsRecalculation = true;
        LastModifiedUtc = DateTimeOffset.UtcNow;

        var evt = new ModelChangedEvent
        {
            PreviousModel = current,
            NewModel = targetModel,
            Command = command
        };

        ModelChanged?.Invoke(this, evt);
        return true;
    }

    public bool Redo()
    {
        if (_redoStack.Count == 0) return false;

        var (command, previousModel) = _redoStack.Pop();

        var current = _currentModel;

        try
        {
            // Redo applies without calling Validate, so it relies on the model matching the state
            // the command was first applied to.
            _currentModel = command.Apply(current);
            _undoStack.Push((command, current));

            History.RecordCommand(command);
            NeedsRecalculation = true;
            LastModifiedUtc = DateTimeOffset.UtcNow;

            var evt = new ModelChangedEvent
            {
                PreviousModel = current,
                NewModel = _currentModel,
                Command = command
            };

            ModelChanged?.Invoke(this, evt);
            return true;
        }
        catch
        {
            // Redo başarısız olursa mevcut durumu koru
            _redoStack.Push((command, previousModel));   // geri koy
            return false;
        }
    }

    /// <summary>
    /// Stack'lerdeki komutları dışarıya açar (history viewer için).
    /// </summary>
    public IReadOnlyCollection<ValnevikCommand> GetUndoHistory()
        => _undoStack.Select(x => x.Command).ToArray();

    /// <summary>
    /// Like the undo list, ordered most recent first, because a Stack enumerates from its top.
    /// </summary>
    public IReadOnlyCollection<ValnevikCommand> GetRedoHistory()
        => _redoStack.Select(x => x.Command).ToArray();

    /// <summary>
    /// Elektrik/Fonksiyon hesaplaması tamamlandığında çağrılır.
    /// </summary>
    public void MarkAsRecalculated()
    {
        NeedsRecalculation = false;
        LastRecalculatedUtc = DateTimeOffset.UtcNow;
    }
}
