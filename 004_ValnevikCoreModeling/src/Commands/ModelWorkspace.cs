using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Manages open models and their associated ModelEditingService instances.
/// Each open model gets its own CommandHistory and ModelSession (undo/redo isolation).
/// </summary>
public sealed class ModelWorkspace
{
    /// <summary>
    /// Returns a snapshot, so later opens and closes do not change a list already handed out.
    /// </summary>
    public IReadOnlyCollection<ModelEditingService> OpenModels =>
        _openEntries.Values.Select(e => e.Service).ToImmutableList();

    public IReadOnlyCollection<ModelSession> OpenSessions =>
        _openEntries.Values.Select(e => e.Session).ToImmutableList();

    /// <summary>
    /// Every open gets a fresh key, so opening the same model twice creates two independent
    /// entries. Keys are never exposed, and lookups scan by service or session.
    /// </summary>
    private readonly Dictionary<Guid, OpenEntry> _openEntries = new();

    /// <summary>
    /// Opens a model and returns its ModelEditingService.
    /// </summary>
    public ModelEditingService OpenModel(ValnevikModel model, string? displayName = null)
    {
        var service = new ModelEditingService(model);
        var entryId = Guid.NewGuid();

        // Models opened here also get a session, so they appear in OpenSessions.
        var session = new ModelSession(service);
        _openEntries[entryId] = new OpenEntry(service, displayName, DateTimeOffset.UtcNow, session);
        return service;
    }

    /// <summary>
    /// Opens a model as a session with its own command history.
    /// </summary>
    public ModelSession OpenSession(ValnevikModel model, string? displayName = null)
    {
        return OpenSession(model, null, displayName);
    }

    /// <summary>
    /// Opens a model as a session with an optional pre-existing command history (e.g. from archive).
    /// </summary>
    public ModelSession OpenSession(ValnevikModel model, CommandHistory? existingHistory, string? displayName = null)
    {
        var service = new ModelEditingService(model, existingHistory);
        var entryId = Guid.NewGuid();
        var session = new ModelSession(service);
        _openEntries[entryId] = new OpenEntry(service, displayName, DateTimeOffset.UtcNow, session);
        return session;
    }

    /// <summary>
    /// Closes an open model.
    /// </summary>
    public bool CloseModel(ModelEditingService service)
    {
        // When nothing matches, the default pair has a null Value, which signals not found. Only
        // the first match is removed.
        var kvp = _openEntries.FirstOrDefault(kvp => kvp.Value.Service == service);
        if (kvp.Value != null)
        {
            _openEntries.Remove(kvp.Key);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Closes a session.
    /// </summary>
    public bool CloseSession(ModelSession session)
    {
        var kvp = _openEntries.FirstOrDefault(kvp => kvp.Value.Session == session);
        if (kvp.Value != null)
        {
            _openEntries.Remove(kvp.Key);
            return true;
        }
        return false;
    }

    public CommandHistory? GetHistoryFor(ModelSession session)
    {
        // Returns null when the session is not open here.
        return _openEntries.Values.FirstOrDefault(e => e.Session == session)?.Session.History;
    }

    public bool HasUnsavedChanges => _openEntries.Values.Any(e => e.Session.HasUnsavedChanges);

    public DateTimeOffset? LastModifiedUtc
    {
        get
        {
            // Returns null when nothing is open.
            var allTimes = _openEntries.Values.Select(e => (DateTimeOffset?)e.Service.LastModifiedUtc).ToList();
            return allTimes.Count > 0 ? allTimes.Max() : null;
        }
    }

    public void CloseAll()
    {
        // Entries are dropped even when HasUnsavedChanges is true.
        _openEntries.Clear();
    }

    private sealed record OpenEntry(ModelEditingService Service, string? DisplayName, DateTimeOffset OpenedAt, ModelSession Session);
}
