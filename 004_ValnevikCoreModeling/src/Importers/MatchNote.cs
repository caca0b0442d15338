namespace Valnevik.Core.Modeling.Importers;

/// <summary>
/// Record of a (currentName, modelName) pairing the importer made.
/// </summary>
/// <param name="CsvName">The current-criterion name as it appears in the CSV.</param>
/// <param name="ModelName">The model name in the model's Criteria set.</param>
/// <param name="MatchedByXid">True if the two names differ and were linked by an xid;
/// false if they are equal.</param>
public sealed record MatchNote(string CsvName, string ModelName, bool MatchedByXid);
