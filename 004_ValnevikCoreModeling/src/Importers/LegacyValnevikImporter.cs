using System.IO;
using System.Text.Json;
using VALNEVIKNet;
using Microsoft.Data.Sqlite;
using LanleVio;

namespace Valnevik.Core.Modeling.Importers;

/// <summary>
/// Converts classic .valnevik models to a temporary .ixrovik and delegates loading to
/// IxrovikImporter.
/// </summary>
public sealed class LegacyValnevikImporter
{
    public async Task<(ValnevikModel? Model, ImportResult Result)> ImportAsync(
        string valnevikPath, CancellationToken ct = default)
    {
        if (!File.Exists(valnevikPath))
            throw new FileNotFoundException("VALNEVIK file not found", valnevikPath);

        // A new GUID in the name keeps concurrent imports from sharing a temp file. The finally
        // block deletes it on every exit, including early returns and exceptions.
        string tempIxrovik = Path.Combine(Path.GetTempPath(), $"valnevik_legacy_{Guid.NewGuid():N}.ixrovik");

        try
        {
            // Full .valnevik converter first (LanleVio); VALNEVIKNet remains the fallback.
            bool converted = false;
            try
            {
                // The converter's success flag alone does not count. A conversion counts only once
                // the file exists on disk, so a null document leaves converted false and the
                // fallback runs.
                if (LanleVio.LegacyValnevikConverter.TryConvertLegacyValnevikFile(
                        valnevikPath, out var legacyXmlDoc, out _))
                {
                    legacyXmlDoc?.Save(tempIxrovik);
                    converted = File.Exists(tempIxrovik);
                }
            }
            catch
            {
                // LanleVio could not open this file — fall through to the VALNEVIKNet path below.
            }

            // Any exception from the primary converter is swallowed so that this fallback still
            // gets a chance.
            if (!converted)
            {
                WdObjectLibrary wdLibrary;
                try
                {
                    wdLibrary = new WdObjectLibrary(valnevikPath);
                }
                catch (Exception ex)
                {
                    // Failures here come back as a failed result, not an exception. Only a missing
                    // input file throws.
                    return (null, Fail($"Could not load the legacy .valnevik model: {ex.Message}"));
                }

                if (!wdLibrary.IsModelLoaded)
                {
                    return (null, Fail($"Could not open '{Path.GetFileName(valnevikPath)}': {wdLibrary.Error?.ErrorDescription}"));
                }

                if (!wdLibrary.SaveModelAsIxrovik(tempIxrovik) || !File.Exists(tempIxrovik))
                {
                    return (null, Fail($"Could not convert '{Path.GetFileName(valnevikPath)}' to .ixrovik: {wdLibrary.Error?.ErrorDescription}"));
                }
            }

            var importer = new IxrovikImporter();
            var (model, result) = await importer.ImportAsync(tempIxrovik, ct);

            // Points the metadata at the original .valnevik rather than the temp file, which is gone
            // once this returns. This happens only on success with metadata present.
            if (model != null && result.Success && model.ImportMetadata != null)
            {
                model = model with
                {
                    ImportMetadata = model.ImportMetadata with
                    {
                        SourceFormat = ".valnevik",
                        SourceFileName = valnevikPath
                    }
                };
            }

            return (model, result);
        }
        finally
        {
            // A delete failure is swallowed so it cannot replace the import result or an exception
            // already in flight.
            try
            {
                if (File.Exists(tempIxrovik))
                    File.Delete(tempIxrovik);
            }
            catch { /* Best-effort cleanup */ }
        }
    }

    internal static ImportResult Fail(string msg)
        => new(false, System.Collections.Immutable.ImmutableArray<string>.Empty,
               System.Collections.Immutable.ImmutableArray<string>.Empty, msg);
}
