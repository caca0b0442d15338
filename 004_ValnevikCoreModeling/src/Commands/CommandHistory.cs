using System.Collections.Immutable;
using System.Text.Json;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Ordered record of the commands applied to a model, oldest first. An undo takes the command's
/// latest entry back out and a redo records it again, so the entries are always the commands in
/// effect. Serializes with the $type polymorphism declared on <see cref="ValnevikCommand"/>.
/// </summary>
public sealed class CommandHistory
{
    private readonly List<HistoryEntry> _entries = new();

    public void RecordCommand(ValnevikCommand command)
        => _entries.Add(new HistoryEntry(DateTimeOffset.UtcNow, command, command.Description));

    public void RecordUndo(ValnevikCommand command)
    {
        var index = _entries.FindLastIndex(e => e.Command.Equals(command));
        if (index >= 0) _entries.RemoveAt(index);
    }

    public IReadOnlyList<HistoryEntry> GetAllAppliedEntries() => _entries.ToImmutableArray();

    /// <summary>
    /// Tuple arrays such as SetParentChildrenWeightsCommand.Weights are fields to the serializer,
    /// and absent uncertainty bounds are NaN, so both need options beyond the defaults.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        IncludeFields = true,
        NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals
    };

    public string ToJson() => JsonSerializer.Serialize(_entries, Options);

    /// <summary>Replaces the entries with those read from <paramref name="json"/>.</summary>
    public void LoadFromJson(string json)
    {
        var entries = JsonSerializer.Deserialize<List<HistoryEntry>>(json, Options) ?? new();
        _entries.Clear();
        _entries.AddRange(entries);
    }
}
