namespace Valnevik.Core.Modeling.Importers;

/// <summary>
/// Reads a .ixrovik file into a <see cref="ValnevikModel"/>.
/// </summary>
public interface IIxrovikImporter
{
    Task<(ValnevikModel Model, ImportResult Result)> ImportAsync(string ixrovikPath, CancellationToken ct = default);
}
