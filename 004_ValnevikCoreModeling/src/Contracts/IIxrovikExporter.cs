using Valnevik.Core.Modeling.Exporters;

namespace Valnevik.Core.Modeling.Contracts;

/// <summary>
/// Writes a <see cref="ValnevikModel"/> to a .ixrovik file.
/// </summary>
public interface IIxrovikExporter
{
    Task<ExportResult> ExportAsync(ValnevikModel model, string targetPath, CancellationToken ct = default);
}
