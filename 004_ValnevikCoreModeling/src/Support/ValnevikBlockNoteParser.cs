namespace Valnevik.Core.Modeling.Support;

/// <summary>
/// Reads a block's note, question and XID from .ixrovik text. Blank fields become null; any other
/// text, numbers included, is kept literally.
/// </summary>
public static class ValnevikBlockNoteParser
{
    public sealed record ParsedBlockNote(string? Note, string? Question, string? Xid);

    public static ParsedBlockNote Parse(string? noteRaw, string? questionRaw, string? xidRaw)
        => new(Clean(noteRaw), Clean(questionRaw), Clean(xidRaw));

    /// <summary>
    /// A block whose note handle (above 0) names an entry of the model's notes takes that entry;
    /// each field it leaves blank falls back to the block's own inline note, question and XID.
    /// </summary>
    public static ParsedBlockNote Resolve(
        string? valnevikHierarchicalModelNote,
        string? legacyInlineQuestionText,
        string? legacyInlineXidText,
        int noteHandle,
        IReadOnlyDictionary<int, ParsedBlockNote> valnevikNotesByHandle)
    {
        var inline = Parse(valnevikHierarchicalModelNote, legacyInlineQuestionText, legacyInlineXidText);
        if (noteHandle <= 0 || !valnevikNotesByHandle.TryGetValue(noteHandle, out var byHandle))
            return inline;
        return new(byHandle.Note ?? inline.Note, byHandle.Question ?? inline.Question, byHandle.Xid ?? inline.Xid);
    }

    private static string? Clean(string? raw) => string.IsNullOrWhiteSpace(raw) ? null : raw;
}
