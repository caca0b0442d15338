/*
 * Wraps a ModelEditingService so callers can edit a model through plain method calls. Most editing
 * methods check their arguments, build one command object and pass it to ApplyAndNotify. On
 * success, ApplyAndNotify (and Undo, Redo and ApplyTransaction, which use the same steps) marks
 * the session dirty, re-runs ModelValidator on the current model and raises StateChanged.
 * Validation issues are cached, and ValidationChanged fires only when the cached list actually
 * changes. A handler attached at construction also refreshes the cache whenever the service raises
 * ModelChanged. New block ids, alternative ids and scale indices are derived from the current
 * model as the highest existing value plus one.
 */
using System.Collections.Immutable;
using Valnevik.Core.Modeling.Projectors;
using Valnevik.Core.Modeling.Importers;
using Valnevik.Core.Modeling.Support;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Session-style wrapper around the editing service that provides
/// validation feedback and user-friendly editing operations.
/// This is the primary API for CLI/WASM consumers.
/// </summary>
public sealed class ModelSession : IDisposable
{
    /// <summary>
    /// All edits, history, validation and recalculation are delegated to this service. Under the
    /// third constructor it is the caller's instance and may be shared with other code.
    /// </summary>
    private readonly ModelEditingService _service;
    /// <summary>
    /// Set by Dispose so that repeated Dispose calls return early.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Set after each successful edit, undo, redo or transaction and cleared only by MarkSaved.
    /// Recalculation, history loading and ApplyAndRecalculateAsync never set it.
    /// </summary>
    private bool _dirty;
    /// <summary>
    /// Starts empty, so the first refresh that finds issues counts as a change and raises
    /// ValidationChanged. A first refresh that finds no issues raises nothing.
    /// </summary>
    private IReadOnlyList<ValidationIssue> _currentValidationIssues = ImmutableArray<ValidationIssue>.Empty;

    /// <summary>
    /// Delegates with a null history and passes the null straight through to the service
    /// constructor.
    /// </summary>
    public ModelSession(ValnevikModel initialModel) : this(initialModel, null) { }

    public ModelSession(ValnevikModel initialModel, CommandHistory? existingHistory)
    {
        _service = new ModelEditingService(initialModel, existingHistory);
        // Subscribes only after the service exists, so every ModelChanged it raises from now on
        // refreshes this session's validation cache.
        WireEvents();
    }

    public ModelSession(ModelEditingService existingService)
    {
        // A shared service may already hold a model with issues, but the cache stays empty until
        // the first edit, ModelChanged event or ValidateCurrentModel call.
        _service = existingService ?? throw new ArgumentNullException(nameof(existingService));
        WireEvents();
    }

    // -------------------------------------------------------------------------
    // Public state
    // -------------------------------------------------------------------------

    public ValnevikModel CurrentModel => _service.CurrentModel;
    public bool NeedsRecalculation => _service.NeedsRecalculation;
    /// <summary>
    /// Reflects only this session's own bookkeeping, not any comparison of the model with what was
    /// last saved.
    /// </summary>
    public bool HasUnsavedChanges => _dirty;

    /// <summary>
    /// Marks the session as saved (clears the dirty flag).
    /// Call this after successfully writing the model to disk.
    /// </summary>
    public void MarkSaved()
    {
        // Returning early keeps a second save in a row from raising StateChanged again.
        if (!_dirty) return;
        _dirty = false;
        StateChanged?.Invoke(this, EventArgs.Empty);
    }
    public DateTimeOffset LastModifiedUtc => _service.LastModifiedUtc;
    public DateTimeOffset? LastRecalculatedUtc => _service.LastRecalculatedUtc;
    public IReadOnlyList<ValidationIssue> CurrentValidationIssues => _currentValidationIssues;
    /// <summary>
    /// Reads the cached list, so this shows the result of the last refresh rather than a fresh
    /// check of the model.
    /// </summary>
    public bool HasErrors => _currentValidationIssues.Any(i => i.Severity == ValidationSeverity.Error);
    public bool HasWarnings => _currentValidationIssues.Any(i => i.Severity == ValidationSeverity.Warning);
    /// <summary>
    /// Computed afresh from CurrentModel on every read and independent of the cache, so it can
    /// disagree with HasErrors and HasWarnings until the next refresh.
    /// </summary>
    public (int ErrorCount, int WarningCount) ValidationSummary => ModelValidator.GetRuleIssueCounts(CurrentModel);

    // -------------------------------------------------------------------------
    // Events
    // -------------------------------------------------------------------------

    public event EventHandler? StateChanged;
    /// <summary>
    /// Raised with the new cached list whenever UpdateValidationState finds that the issues differ
    /// from the previous ones.
    /// </summary>
    public event EventHandler<IReadOnlyList<ValidationIssue>>? ValidationChanged;
    /// <summary>
    /// Forwards add and remove straight to the service, so handlers attach to the service itself
    /// and run alongside the session's own handler from WireEvents. Removing a handler needs the
    /// same delegate that was added.
    /// </summary>
    public event EventHandler<ModelChangedEvent>? ModelChanged
    {
        add => _service.ModelChanged += value;
        remove => _service.ModelChanged -= value;
    }

    // -------------------------------------------------------------------------
    // Undo / Redo
    // -------------------------------------------------------------------------

    public bool CanUndo => _service.GetUndoHistory().Count > 0;
    public bool CanRedo => _service.GetRedoHistory().Count > 0;

    public string? UndoDescription
    {
        get
        {
            // Returns null when nothing can be undone. GetGlobalAvailableOperations only reads
            // this after checking CanUndo.
            var undo = _service.GetUndoHistory();
            // The most recent undoable command is the first entry of the undo history (newest first).
            return undo.Count > 0 ? undo.First().Description : null;
        }
    }

    public string? RedoDescription
    {
        get
        {
            var redo = _service.GetRedoHistory();
            // The redo description is likewise read from the first entry.
            return redo.Count > 0 ? redo.First().Description : null;
        }
    }

    /// <summary>
    /// An undo counts as an unsaved change even when it brings the model back to the state that was
    /// last saved.
    /// </summary>
    public bool Undo()
    {
        var result = _service.Undo();
        if (result)
        {
            _dirty = true;
            RefreshValidationState();
            StateChanged?.Invoke(this, EventArgs.Empty);
        }
        return result;
    }

    /// <summary>
    /// Follows the same bookkeeping as Undo: dirty flag, validation refresh, then StateChanged, and
    /// only when the service reports success.
    /// </summary>
    public bool Redo()
    {
        var result = _service.Redo();
        if (result)
        {
            _dirty = true;
            RefreshValidationState();
            StateChanged?.Invoke(this, EventArgs.Empty);
        }
        return result;
    }

    // -------------------------------------------------------------------------
    // Block editing
    // -------------------------------------------------------------------------

    public bool RenameBlock(int blockId, string newName)
    {
        // Names that are null, empty or only whitespace are rejected before any command is built.
        // Other names are trimmed, so "  Cost " is stored as "Cost".
        if (string.IsNullOrWhiteSpace(newName)) return false;

        var cmd = new UpdateBlockNameCommand
        {
            BlockId = blockId,
            NewName = newName.Trim()
        };

        return ApplyAndNotify(cmd);
    }

    /// <summary>
    /// The note is passed through unchanged, with no trimming or blank check, so an empty note can
    /// be set.
    /// </summary>
    public bool UpdateBlockNote(int blockId, string note)
    {
        var cmd = new UpdateBlockNoteCommand
        {
            BlockId = blockId,
            NewNote = note
        };

        return ApplyAndNotify(cmd);
    }

    public bool UpdateBlockNoteFields(int blockId, string? note, string? question, string? xid)
    {
        // Null arguments are placed on the command as they are. What a null field means is decided
        // by the command, not here.
        var cmd = new UpdateBlockNoteFieldsCommand
        {
            BlockId = blockId,
            NewNote = note,
            NewQuestion = question,
            NewXid = xid
        };

        return ApplyAndNotify(cmd);
    }

    public bool AddChildCriterion(int parentId, string name, double? pVector = null, int? level = null)
    {
        if (string.IsNullOrWhiteSpace(name)) return false;

        // When no level is given, it is one below the parent. A parent at level 2 gives level 3,
        // and an unknown parent id gives level 1.
        var derivedLevel = level ?? GetChildLevel(parentId);
        // VerticalPos 0 means unpositioned. MoveSiblingVertical and GetBindableHierarchy sort such
        // children after every positioned sibling. When pVector is omitted, both PVector and
        // RawWeight default to 0.1.
        var cmd = new AddBlockCommand
        {
            Id = GenerateNewBlockId(),
            Name = name.Trim(),
            ParentId = parentId,
            Level = derivedLevel,
            VerticalPos = 0,
            PVector = pVector ?? 0.1,
            RawWeight = pVector ?? 0.1
        };

        return ApplyAndNotify(cmd);
    }

    /// <summary>
    /// Adds a new criterion at the given hierarchy level. The criterion is top-level
    /// (parent root) by default: callers must separately attach it to a parent if a
    /// non-root parent is desired.
    /// </summary>
    public bool AddCriterionAtLevel(int level, string name)
    {
        // Negative levels are rejected, while level 0 is accepted here.
        if (string.IsNullOrWhiteSpace(name) || level < 0) return false;

        // Unlike AddChildCriterion, the new block starts with zero weights.
        var cmd = new AddBlockCommand
        {
            Id = GenerateNewBlockId(),
            Name = name.Trim(),
            ParentId = -1, // root
            Level = level,
            VerticalPos = 0,
            PVector = 0,
            RawWeight = 0
        };

        return ApplyAndNotify(cmd);
    }

    public bool RemoveBlock(int blockId)
    {
        var cmd = new RemoveBlockCommand { BlockId = blockId };
        return ApplyAndNotify(cmd);
    }

    // -------------------------------------------------------------------------
    // Hierarchy level editing
    // -------------------------------------------------------------------------

    /// <summary>
    /// Returns the Level index of the final hierarchy level when it is named "Features", or -1 otherwise.
    /// </summary>
    public int FeaturesLevelIndex()
    {
        // Returns the level's own Index field rather than its array position. The name comparison
        // ignores case, so "features" also matches.
        var levels = CurrentModel.Levels;
        if (levels.Length > 0 && string.Equals(levels[levels.Length - 1].Name, "Features",
            StringComparison.OrdinalIgnoreCase))
            return levels[levels.Length - 1].Index;
        return -1;
    }

    /// <summary>
    /// Also true for a level number that does not exist, because no block can have it.
    /// </summary>
    public bool IsLevelEmpty(int level) =>
        !CurrentModel.Blocks.Any(b => b.Level == level);

    /// <summary>
    /// Insert a new hierarchy level BEFORE the Features level (or at the end if no
    /// Features level exists). The new level is named as given.
    /// </summary>
    public bool AddCriteriaLevel(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return false;
        var featuresIdx = FeaturesLevelIndex();
        // Levels Goal, A, Features with Index 2 give an insert position of 2, before Features.
        // With levels Goal, A and no Features level, the position is also 2, the array length.
        var insertIdx = featuresIdx >= 0 ? featuresIdx : CurrentModel.Levels.Length;
        // An empty level list, or a Features level whose Index is 0, would give 0. That is raised
        // to 1 so the first level keeps position 0.
        if (insertIdx <= 0) insertIdx = 1; // never insert at index 0 (Goal level)
        var cmd = new InsertLevelCommand { Index = insertIdx, Name = name.Trim() };
        return ApplyAndNotify(cmd);
    }

    public bool RenameLevel(int level, string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return false;
        var cmd = new RenameLevelCommand { Index = level, NewName = name.Trim() };
        return ApplyAndNotify(cmd);
    }

    public bool RemoveLevel(int level)
    {
        // No emptiness check is made here. Whether a level with blocks can be removed is left to
        // the command.
        var cmd = new RemoveLevelCommand { Index = level };
        return ApplyAndNotify(cmd);
    }

    /// <summary>
    /// Swap two hierarchy levels and update every block's <see cref="ValnevikHBlock.Level"/>
    /// accordingly so parents always precede children.
    /// </summary>
    public bool MoveLevel(int from, int to)
    {
        // Only builds and applies the command. The block level updates described above come from
        // the command itself.
        var cmd = new MoveLevelCommand { From = from, To = to };
        return ApplyAndNotify(cmd);
    }

    // -------------------------------------------------------------------------
    // Weight editing
    // -------------------------------------------------------------------------

    public bool SetChildWeight(int parentId, int childId, double pVector)
    {
        // The same value is written as both PVector and RawWeight, so no separate raw value is
        // kept for this edit.
        var cmd = new SetChildWeightCommand
        {
            ParentId = parentId,
            ChildId = childId,
            PVector = pVector,
            RawWeight = pVector
        };

        return ApplyAndNotify(cmd);
    }

    /// <summary>
    /// Sets one sibling's raw weight while preserving neighbor raw weights and excluding the edited node.
    /// The edited weight is clamped to the feasible lower bound required to keep all siblings non-negative.
    /// Sibling weights are normalized from slider position zero through one inclusive.
    /// </summary>
    public bool SetChildWeightNormalized(int parentId, int childId, double newWeight)
    {
        // Passes the value as given. The clamping and normalisation described above are left to
        // the command.
        var cmd = new SetChildWeightNormalizedCommand
        {
            ParentId = parentId,
            ChildId = childId,
            NewWeight = newWeight
        };

        return ApplyAndNotify(cmd);
    }

    public bool SetParentChildrenWeights(int parentId, ValnevikParentWeightScalePreset scalePreset, IReadOnlyList<(int ChildBlockId, double Weight)> weights)
    {
        // Direct numeric weighting carries no pairwise scale index and no pairwise matrix.
        return SetParentChildWeighting(parentId, ValnevikChildWeightingMode.DirectNumeric, scalePreset, null, weights, null);
    }

    public bool SetParentChildWeighting(int parentId, ValnevikChildWeightingMode mode, ValnevikParentWeightScalePreset scalePreset, int? pairwiseScaleIndex,
        IReadOnlyList<(int ChildBlockId, double Weight)> weights, IReadOnlyList<IReadOnlyList<int>>? pairwiseMatrix)
    {
        // Weights and each matrix row are copied into immutable arrays, so later changes to the
        // caller's lists do not reach the command. A null weights list makes ToImmutableArray
        // throw.
        var cmd = new SetParentChildrenWeightsCommand
        {
            ParentId = parentId,
            WeightingMode = mode,
            ScalePreset = scalePreset,
            PairwiseScaleIndex = pairwiseScaleIndex,
            Weights = weights.ToImmutableArray(),
            PairwiseMatrix = pairwiseMatrix is null ? null : pairwiseMatrix.Select(row => row.ToImmutableArray()).ToImmutableArray()
        };
        return ApplyAndNotify(cmd);
    }

    public bool ReorderChildren(int parentId, IReadOnlyList<int> orderedChildIds)
    {
        // Null or empty orderings are rejected. Whether the ids match the parent's children is
        // left to the command.
        if (orderedChildIds is null || orderedChildIds.Count == 0) return false;

        var cmd = new ReorderChildrenCommand
        {
            ParentId = parentId,
            NewOrder = orderedChildIds.ToImmutableArray()
        };

        return ApplyAndNotify(cmd);
    }

    /// <summary>
    /// Swaps the sibling of <paramref name="childId"/> at index ± <paramref name="delta"/> within its
    /// parent's children, updating each block's VerticalPos so the change
    /// persists across recalculation. Returns false if the block is at the boundary or delta=0.
    /// </summary>
    public bool MoveSiblingVertical(int parentId, int childId, int delta)
    {
        // Reads the model once so that the lookup, the ordering and the position reuse all see the
        // same snapshot.
        var model = CurrentModel;
        var parent = model.Blocks.FirstOrDefault(b => b.Id == parentId);
        if (parent is null || delta == 0) return false;

        // ToDictionary throws on duplicate block ids, so this relies on ids being unique.
        var lookup = model.Blocks.ToDictionary(b => b.Id);

        // Current visual order.
        var ids = parent.Children
            .OrderBy(c => lookup.TryGetValue(c.ChildBlockId, out var b) && b.VerticalPos > 0 ? b.VerticalPos : int.MaxValue)
            .ThenBy(c => c.ChildBlockId)
            .Select(c => c.ChildBlockId)
            .ToList();

        var idx = ids.IndexOf(childId);
        // Only the sign of delta is used, so any positive delta moves one slot down and any
        // negative delta moves one slot up.
        var target = idx + Math.Sign(delta);
        // A child id missing from the parent gives idx -1 and is rejected, as is a move past
        // either end.
        if (idx < 0 || target < 0 || target >= ids.Count) return false;

        (ids[idx], ids[target]) = (ids[target], ids[idx]);

        // Reuse existing VerticalPos values to maintain the relative slot layout.
        var originalPositions = ids.Select(id => lookup[id].VerticalPos).Where(p => p > 0).OrderBy(p => p).ToList();
        var newPositions = new List<int>(ids.Count);
        // Sorted existing positions fill the first slots, and further slots continue upward from
        // the last one, or count from 1 when none existed. Moving 5 down in the order 9, 5, 7
        // gives 9, 7, 5. The positive positions are [1, 2], so the new positions are [1, 2, 3]:
        // 9→1, 7→2 and 5→3.
        for (int i = 0; i < ids.Count; i++)
            newPositions.Add(i < originalPositions.Count ? originalPositions[i] : (originalPositions.Count > 0 ? originalPositions[^1] + (i - originalPositions.Count + 1) : i + 1));

        // Every child gets an explicit position in the command, so children that were unpositioned
        // become positioned after any move.
        var cmd = new SetBlockVerticalPositionsCommand
        {
            BlockIds = ids.ToImmutableArray(),
            Positions = newPositions.ToImmutableArray()
        };

        return ApplyAndNotify(cmd);
    }

    public bool ReparentBlock(int blockId, int newParentId, double? newPVector = null)
    {
        // One optional value feeds both weights. Omitting it sends null for both and leaves their
        // handling to the command.
        var cmd = new ReparentBlockCommand
        {
            BlockId = blockId,
            NewParentId = newParentId,
            NewPVector = newPVector,
            NewRawWeight = newPVector
        };

        return ApplyAndNotify(cmd);
    }

    // -------------------------------------------------------------------------
    // Model structure editing
    // -------------------------------------------------------------------------

    public bool UpdateModelName(string newName)
    {
        if (string.IsNullOrWhiteSpace(newName)) return false;

        // Trimmed, like the other names, after the blank check above.
        var cmd = new UpdateModelNameCommand { NewName = newName.Trim() };
        return ApplyAndNotify(cmd);
    }

    // -------------------------------------------------------------------------
    // Scale management
    // -------------------------------------------------------------------------

    public bool AssignScaleToCriterion(int blockId, int scaleIndex, string scaleType = "Numeric")
    {
        // The scale type defaults to "Numeric" and is passed as a string without any check.
        var cmd = new AssignScaleCommand
        {
            BlockId = blockId,
            ScaleIndex = scaleIndex,
            ScaleType = scaleType
        };

        return ApplyAndNotify(cmd);
    }

    public bool ClearScaleFromCriterion(int blockId)
    {
        // Clearing reuses the assign command with index -1 and leaves ScaleType at the command's
        // own default.
        var cmd = new AssignScaleCommand { BlockId = blockId, ScaleIndex = -1 };

        return ApplyAndNotify(cmd);
    }

    // -------------------------------------------------------------------------
    // Value function
    // -------------------------------------------------------------------------

    public bool SetValueFunction(int blockId, ValnevikValueFunction valueFunction)
    {
        var cmd = new SetValueFunctionCommand
        {
            BlockId = blockId,
            ValueFunction = valueFunction
        };

        return ApplyAndNotify(cmd);
    }

    // -------------------------------------------------------------------------
    // Uncertainty
    // -------------------------------------------------------------------------

    public bool SetUncertainty(int criterionBlockId, int alternativeId, ValnevikUncertainty uncertainty)
    {
        var cmd = new SetUncertaintyCommand
        {
            CriterionBlockId = criterionBlockId,
            AlternativeId = alternativeId,
            Uncertainty = uncertainty
        };

        return ApplyAndNotify(cmd);
    }

    public bool SetBulkUncertainty(int criterionBlockId, ValnevikUncertainty uncertainty)
    {
        var cmd = new SetBulkUncertaintyCommand
        {
            CriterionBlockId = criterionBlockId,
            Uncertainty = uncertainty
        };

        return ApplyAndNotify(cmd);
    }

    // -------------------------------------------------------------------------
    // Ratings
    // -------------------------------------------------------------------------

    public bool ImportRatings(ImmutableArray<ValnevikAlternativeRating> ratings)
    {
        // The array goes to the command as is, with no check for a default or empty array.
        var cmd = new ImportRatingsCommand { Ratings = ratings };
        return ApplyAndNotify(cmd);
    }

    public bool ApplyRatingsImport(ScalesImportPlan? scalesPlan, RatingsImportPlan ratingsPlan)
    {
        // Scale commands are collected first, and the ratings command is added after them.
        var commands = ImmutableArray.CreateBuilder<ValnevikCommand>();

        if (scalesPlan is not null)
        {
            foreach (var update in scalesPlan.ScaleUpdates)
            {
                // A new scale is created and then assigned to its leaf block, in that order, so
                // the assignment refers to a scale added earlier in the same batch. NewName is
                // taken as non-null for new scales.
                if (update.IsNew)
                {
                    commands.Add(new CreateNumericScaleCommand
                    {
                        Index = update.ScaleIndex,
                        Name = update.NewName!,
                        BestValue = update.NewBest,
                        WorstValue = update.NewWorst,
                        Units = update.NewUnits
                    });
                    commands.Add(new AssignScaleCommand
                    {
                        BlockId = update.LeafBlockId,
                        ScaleIndex = update.ScaleIndex,
                        ScaleType = "Numeric"
                    });
                }
                else
                {
                    // An existing scale is updated in place and is not reassigned, so its block
                    // links are left untouched.
                    commands.Add(new UpdateNumericScaleCommand
                    {
                        Index = update.ScaleIndex,
                        BestValue = update.NewBest,
                        WorstValue = update.NewWorst,
                        Name = update.NewName,
                        Units = update.NewUnits
                    });
                }
            }
        }

        // Appended after every scale command. With one new scale the list holds three commands:
        // create, assign, then ratings.
        commands.Add(ApplyRatingsImportCommand.FromPlan(ratingsPlan));

        // Apply scale and ratings changes as one atomic batch: build a transaction when scale
        // updates are present, otherwise apply the bare ratings import.
        if (commands.Count == 1)
            return ApplyAndNotify(commands[0]);

        // Goes through ApplyAndNotify as a single command named "Import ratings", so one success
        // or failure result and one notification cover the whole batch.
        return ApplyAndNotify(new TransactionCommand
        {
            Name = "Import ratings",
            Commands = commands.ToImmutable()
        });
    }

    public bool ImportRatingsFromCsvResult(RatingsCsvResult result)
    {
        // With no scale bound updates, whether the array is default or empty, a plain ratings
        // import is used.
        if (result.ScaleBoundUpdates.IsDefaultOrEmpty || result.ScaleBoundUpdates.Length == 0)
        {
            return ApplyAndNotify(new ImportRatingsCommand { Ratings = result.Ratings });
        }

        // Extract scale bound updates as the minimal tuple format needed by the command
        var scaleUpdates = result.ScaleBoundUpdates
            .Select(u => (u.ScaleIndex, u.NewBest, u.NewWorst))
            .ToImmutableArray();

        // The ratings and the bound updates travel in one command, so they are applied as a single
        // step.
        var cmd = new ImportRatingsWithScaleUpdatesCommand
        {
            Ratings = result.Ratings,
            ScaleUpdates = scaleUpdates
        };

        return ApplyAndNotify(cmd);
    }

    // -------------------------------------------------------------------------
    // Alternatives
    // -------------------------------------------------------------------------

    public bool AddAlternative(string name, string? note = null)
    {
        // Blank names are rejected, and other names are trimmed before storage.
        if (string.IsNullOrWhiteSpace(name)) return false;

        // Alternative ids start at 0 in an empty model, while GenerateNewBlockId starts block ids
        // at 1.
        var cmd = new AddAlternativeCommand
        {
            Id = GenerateNewAlternativeId(),
            Name = name.Trim(),
            Note = note
        };

        return ApplyAndNotify(cmd);
    }

    public bool RemoveAlternative(int alternativeId)
    {
        var cmd = new RemoveAlternativeCommand { AlternativeId = alternativeId };
        return ApplyAndNotify(cmd);
    }

    public bool RenameAlternative(int alternativeId, string newName)
    {
        if (string.IsNullOrWhiteSpace(newName)) return false;

        var cmd = new UpdateAlternativeNameCommand
        {
            AlternativeId = alternativeId,
            NewName = newName.Trim()
        };

        return ApplyAndNotify(cmd);
    }

    public bool UpdateAlternativeNote(int alternativeId, string note)
    {
        var cmd = new UpdateAlternativeNoteCommand
        {
            AlternativeId = alternativeId,
            NewNote = note
        };

        return ApplyAndNotify(cmd);
    }

    private int GenerateNewAlternativeId()
    {
        var alts = CurrentModel.Alternatives;
        // A default or empty array gives 0. Otherwise the result is the highest id plus one, so
        // ids 0 and 3 give 4. Gaps are never reused.
        if (alts.IsDefaultOrEmpty) return 0;
        return alts.Max(a => a.Id) + 1;
    }

    // -------------------------------------------------------------------------
    // Single rating editing
    // -------------------------------------------------------------------------

    public bool SetRating(int criterionBlockId, int alternativeId, double rawWeight, double? pVector = null)
    {
        // pVector is optional and goes to the command as null when omitted.
        var cmd = new UpdateRatingCommand
        {
            CriterionBlockId = criterionBlockId,
            AlternativeId = alternativeId,
            RawWeight = rawWeight,
            PVector = pVector
        };
        return ApplyAndNotify(cmd);
    }

    public bool ClearRating(int criterionBlockId, int alternativeId)
    {
        var cmd = new RemoveRatingCommand
        {
            CriterionBlockId = criterionBlockId,
            AlternativeId = alternativeId
        };
        return ApplyAndNotify(cmd);
    }

    // -------------------------------------------------------------------------
    // Scale CRUD
    // -------------------------------------------------------------------------

    public bool AddNumericScale(string name, double bestValue, double worstValue, string? units = null)
    {
        // Blank names are rejected before the scale index is computed.
        if (string.IsNullOrWhiteSpace(name)) return false;

        // The index is counted among numeric scales only. With numeric scales 0 and 1 and verbal
        // scale 0, the next numeric index is 2 and the next verbal index is 1.
        var cmd = new CreateNumericScaleCommand
        {
            Index = NextScaleIndex<ValnevikNumericScale>(),
            Name = name.Trim(),
            BestValue = bestValue,
            WorstValue = worstValue,
            Units = units
        };
        return ApplyAndNotify(cmd);
    }

    public bool AddVerbalScale(string name, IEnumerable<string> items)
    {
        if (string.IsNullOrWhiteSpace(name)) return false;

        // Blank items are dropped and the others trimmed. If nothing is left, the scale is not
        // created. A null sequence makes Where throw.
        var clean = items.Where(i => !string.IsNullOrWhiteSpace(i)).Select(i => i.Trim()).ToImmutableArray();
        if (clean.Length == 0) return false;

        var cmd = new CreateVerbalScaleCommand
        {
            Index = NextScaleIndex<ValnevikVerbalScale>(),
            Name = name.Trim(),
            Items = clean
        };
        return ApplyAndNotify(cmd);
    }

    public bool DeleteScale(int index, string scaleType)
    {
        // The index and the type string are passed unchecked. Both identify the scale, because
        // numeric and verbal indices can overlap.
        var cmd = new DeleteScaleCommand
        {
            Index = index,
            ScaleType = scaleType
        };
        return ApplyAndNotify(cmd);
    }

    private int NextScaleIndex<T>() where T : ValnevikScale
    {
        var existing = CurrentModel.Scales.OfType<T>().ToList();
        // Gives 0 when no scale of that type exists, and the highest index plus one otherwise.
        return existing.Count == 0 ? 0 : existing.Max(s => s.Index) + 1;
    }

    // -------------------------------------------------------------------------
    // Generic command application
    // -------------------------------------------------------------------------

    public bool ApplyRawCommand(ValnevikCommand command) => ApplyAndNotify(command);

    public bool ApplyTransaction(string name, params ValnevikCommand[] commands)
    {
        // Uses the service's transaction call instead of ApplyAndNotify, then does the same dirty,
        // validation and StateChanged steps on success.
        var result = _service.ApplyTransaction(name, commands);
        if (result)
        {
            _dirty = true;
            RefreshValidationState();
            StateChanged?.Invoke(this, EventArgs.Empty);
        }
        return result;
    }

    // -------------------------------------------------------------------------
    // Validation
    // -------------------------------------------------------------------------

    public CommandValidationResult ValidateCurrentModel()
    {
        // Runs the service's structural validation, while edits use ModelValidator.ValidateModel.
        // The cache holds whichever result was produced last. The dirty flag is not touched.
        var result = _service.ValidateModelStructure();
        UpdateValidationState(result);
        return result;
    }

    // -------------------------------------------------------------------------
    // Recalculation
    // -------------------------------------------------------------------------

    public async Task<ValnevikCalculationResult?> RecalculateAsync(IEngineProjector projector, CancellationToken ct = default)
    {
        // Raises StateChanged only for a non-null result. The dirty flag and the validation cache
        // are not changed here.
        var result = await _service.RecalculateAsync(projector, ct);
        if (result is not null)
            StateChanged?.Invoke(this, EventArgs.Empty);
        return result;
    }

    // -------------------------------------------------------------------------
    // Apply + recalculate
    // -------------------------------------------------------------------------

    public async Task<(bool IsValid, CommandValidationResult Validation, ValnevikCalculationResult? Result)>
        ApplyAndRecalculateAsync(ValnevikCommand command, IEngineProjector projector, CancellationToken ct = default)
    {
        // Bypasses ApplyAndNotify, so a successful edit here does not set the dirty flag.
        // Validation is refreshed only through any ModelChanged event the service raises. The
        // service's tuple is returned unchanged.
        var result = await _service.ApplyAndProjectAsync(command, projector, ct);
        if (result.Success)
            StateChanged?.Invoke(this, EventArgs.Empty);
        return result;
    }

    // -------------------------------------------------------------------------
    // Raw service access (for advanced scenarios)
    // -------------------------------------------------------------------------

    public ModelEditingService RawService => _service;
    /// <summary>
    /// Exposes the service's history object directly. Changes made through it skip this session's
    /// bookkeeping.
    /// </summary>
    public CommandHistory History => _service.History;

    // -------------------------------------------------------------------------
    // History / Undo/Redo UX support
    // -------------------------------------------------------------------------

    /// <summary>
    /// Gets the applied history entries.
    /// </summary>
    public IReadOnlyList<HistoryEntry> GetHistoryEntries()
    {
        // Returns whatever list the history object provides, without copying or reordering it.
        return _service.History.GetAllAppliedEntries();
    }

    /// <summary>
    /// Gets a formatted list of recent history entries (up to maxEntries).
    /// </summary>
    public IReadOnlyList<HistoryEntry> GetRecentHistory(int maxEntries = 20)
    {
        var all = GetHistoryEntries();
        // The list is returned as is when it fits. Otherwise the last maxEntries items are copied,
        // so 25 entries with the default limit keep the final 20. Zero or a negative limit on a
        // non-empty list gives an empty result.
        return all.Count <= maxEntries 
            ? all 
            : all.TakeLast(maxEntries).ToImmutableArray();
    }

    /// <summary>
    /// Gets the reverse history (most recent undoable commands first).
    /// </summary>
    public IReadOnlyList<HistoryEntry> GetUndoableHistory()
    {
        // Each entry is stamped with the time of this call, not the time its command was applied.
        // Every entry in one call gets the current time.
        return _service.GetUndoHistory()
            .Select(cmd => new HistoryEntry(DateTimeOffset.UtcNow, cmd, cmd.Description))
            .ToImmutableArray();
    }

    /// <summary>
    /// Serializes the current history to JSON for persistence.
    /// </summary>
    public string GetHistoryAsJson()
    {
        // Serialisation is done entirely by the history object. This session adds nothing to the
        // JSON.
        return _service.History.ToJson();
    }

    /// <summary>
    /// Loads history from JSON (e.g., when restoring a session).
    /// </summary>
    public void LoadHistoryFromJson(string json)
    {
        // Only the history is replaced. No dirty flag, validation refresh or event is raised here,
        // so callers must refresh their UI themselves.
        _service.History.LoadFromJson(json);
    }

    // -------------------------------------------------------------------------
    // Event wiring (private)
    // -------------------------------------------------------------------------

    private void WireEvents()
    {
        // The handler ignores its sender and arguments. Because the lambda is not stored, it stays
        // attached for the life of the service.
        _service.ModelChanged += (_, _) =>
        {
            RefreshValidationState();
            StateChanged?.Invoke(this, EventArgs.Empty);
        };
    }

    // -------------------------------------------------------------------------
    // Helpers (private)
    // -------------------------------------------------------------------------

    private bool ApplyAndNotify(ValnevikCommand command)
    {
        // Shared by every single-command editor. A false result leaves the dirty flag, the cache
        // and any listeners untouched.
        var result = _service.ApplyCommand(command);
        if (result)
        {
            _dirty = true;
            RefreshValidationState();
            StateChanged?.Invoke(this, EventArgs.Empty);
        }
        return result;
    }

    private void RefreshValidationState()
    {
        // Revalidates the whole model on every successful edit, not only the part that changed.
        var result = ModelValidator.ValidateModel(CurrentModel);
        UpdateValidationState(result);
    }

    private void UpdateValidationState(CommandValidationResult result)
    {
        // The issues are copied so later changes to the result's collection cannot alter the
        // cache. They are compared element by element using the issue type's default equality.
        var current = result.Issues.ToImmutableArray();
        if (!_currentValidationIssues.SequenceEqual(current))
        {
            _currentValidationIssues = current;
            ValidationChanged?.Invoke(this, _currentValidationIssues);
            // Listeners get StateChanged here when issues change, and again from the caller right
            // after, so one edit can raise it twice.
            StateChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    private int GetChildLevel(int parentId)
    {
        var parentBlock = CurrentModel.Blocks.FirstOrDefault(b => b.Id == parentId);
        // An unknown parent gives level 1, matching the default in AddChildCriterion.
        return parentBlock is not null ? parentBlock.Level + 1 : 1;
    }

    private int GenerateNewBlockId()
    {
        // Gives 1 for an empty model and the highest id plus one otherwise, so ids 1 and 4 give 5.
        var maxId = CurrentModel.Blocks.Length > 0 ? CurrentModel.Blocks.Max(b => b.Id) : 0;
        return maxId + 1;
    }

    public void Dispose()
    {
        // Dispose only sets the flag. The service and its ModelChanged subscription are left as
        // they are.
        if (_disposed) return;
        _disposed = true;
    }

    // -------------------------------------------------------------------------
    // UI helpers — available operations and bindable hierarchy
    // -------------------------------------------------------------------------

    /// <summary>
    /// Operations applicable to the model as a whole (no block selection needed).
    /// </summary>
    public IReadOnlyList<AvailableOperation> GetGlobalAvailableOperations()
    {
        // Renaming is always enabled. Adding a top-level criterion is enabled only when some block
        // sits at level 0.
        var ops = new List<AvailableOperation>
        {
            new("RenameModel", "Rename Model", true),
            new("AddTopLevelCriterion", "Add Top-Level Criterion", CurrentModel.Blocks.Any(b => b.Level == 0))
        };
        // Undo and Redo entries are added only when available, and their labels include the
        // command description, for example "Undo: " followed by that description.
        if (CanUndo)
            ops.Add(new("Undo", $"Undo: {UndoDescription}", true));
        if (CanRedo)
            ops.Add(new("Redo", $"Redo: {RedoDescription}", true));
        return ops;
    }

    /// <summary>
    /// Operations applicable to a specific block, with disable-reason metadata.
    /// </summary>
    public IReadOnlyList<AvailableOperation> GetAvailableOperationsForBlock(int blockId)
    {
        // An unknown block id gives an empty list rather than an error.
        var block = CurrentModel.Blocks.FirstOrDefault(b => b.Id == blockId);
        if (block is null) return ImmutableArray<AvailableOperation>.Empty;

        var hasChildren = block.Children.Length > 0;
        var isLeaf = !hasChildren;
        // A block counts as the root when its level is 0, whatever its parent id.
        var isRoot = block.Level == 0;

        var ops = new List<AvailableOperation>
        {
            new("Rename", "Rename", true),
            new("EditNote", "Edit Note", true),
            new("Delete", hasChildren ? "Delete (has children)" : "Delete",
                !hasChildren, hasChildren ? "Cannot delete blocks that have children" : null),
        };

        // Adding a child is always offered, even for the root.
        ops.Add(new("AddChild", "Add Child Criterion", true));
        if (hasChildren)
            ops.Add(new("WeightSubcriteria", "Weight Subcriteria…", true));
        // Enabled only for leaves that are not the root. The reason is filled in only for
        // non-leaves, so a root with no children is disabled with a null reason.
        ops.Add(new("AssignScale", "Assign Scale…",
            IsEnabled: isLeaf && !isRoot,
            DisabledReason: isLeaf ? null : "Only lowest-level criteria (no sub-criteria) can have scales"));

        return ops;
    }

    /// <summary>
    /// Builds a bindable hierarchy tree from the current model with p-vector and raw weight values.
    /// </summary>
    public IReadOnlyList<HierarchyNode> GetBindableHierarchy()
    {
        var model = CurrentModel;
        var blocks = model.Blocks;
        if (blocks.Length == 0) return ImmutableArray<HierarchyNode>.Empty;

        var lookup = blocks.ToDictionary(b => b.Id);
        // Uses the last array position as the lowest level, unlike FeaturesLevelIndex, which
        // checks the name and reads Index. With no levels this is -1, so no node is marked lowest.
        var featuresLevelIdx = model.Levels.Length - 1;

        // The tree starts from level-0 blocks, so blocks that cannot be reached from them are left
        // out.
        return blocks
            .Where(b => b.Level == 0)
            .Select(BuildNode)
            .ToImmutableArray();

        HierarchyNode BuildNode(ValnevikHBlock block)
        {
            // Uses the same ordering as MoveSiblingVertical. Child references to missing blocks
            // become null and are dropped by OfType.
            var children = block.Children
                .OrderBy(c => lookup.TryGetValue(c.ChildBlockId, out var b) && b.VerticalPos > 0 ? b.VerticalPos : int.MaxValue)
                .ThenBy(c => c.ChildBlockId)
                .Select(c => lookup.TryGetValue(c.ChildBlockId, out var childBlock) ? BuildNode(childBlock) : null)
                .OfType<HierarchyNode>()
                .ToImmutableArray();

            // Weights come from the first child reference found anywhere that points at this
            // block. Roots have no such reference and show 0 for both. The search scans every
            // block's children for each node.
            var childRef = blocks.SelectMany(b => b.Children).FirstOrDefault(c => c.ChildBlockId == block.Id);
            var pVector = childRef?.PVector ?? 0.0;
            var rawWeight = childRef?.RawWeight ?? 0.0;

            // IsLowestLevel compares the block level with the last level's array position computed
            // above.
            return new HierarchyNode(
                block.Id, block.Name, block.Level, pVector, rawWeight,
                block.Note, block.Question, block.Xid,
                IsLowestLevel: block.Level == featuresLevelIdx,
                Children: children);
        }
    }

    /// <summary>
    /// Describes an operation available on a block or model, including whether it is
    /// currently actionable and why it is disabled (if applicable).
    /// </summary>
    public sealed record AvailableOperation(
        string Id,
        string Label,
        bool IsEnabled,
        string? DisabledReason = null);
}
