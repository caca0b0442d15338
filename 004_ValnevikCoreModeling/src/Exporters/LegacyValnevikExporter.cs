using System.IO;
using System.Threading;
using System.Threading.Tasks;
using VALNEVIKNet;

namespace Valnevik.Core.Modeling.Exporters
{
    /// <summary>
    /// Saves the current model to a legacy .valnevik file through VALNEVIKNet's <c>WdObjectLibrary.SaveModelAsValnevik</c>.
    ///
    /// The current model is first written to a temporary .ixrovik with <see cref="EngineIxrovikExporter"/>. That
    /// file is loaded as a <see cref="WdObjectLibrary"/> and saved to the target path, so in-memory edits
    /// are carried into the saved file.
    ///
    /// Fallback: if that fails, the model is saved from the original source file it was imported from.
    /// </summary>
    public sealed class LegacyValnevikExporter
    {
        public Task<bool> ExportAsync(ValnevikModel model, string targetPath, CancellationToken ct = default)
        {
            // The GUID suffix keeps concurrent exports and probes from sharing a temp file.
            string tempPath = Path.Combine(Path.GetTempPath(), "valnevik_save_" + System.Guid.NewGuid().ToString("N") + ".ixrovik");
            try
            {
                // Writing the in-memory model first is what carries unsaved edits into the target;
                // the original source only serves when this path fails.
                new EngineIxrovikExporter().Write(model, tempPath);

                // A false result here is not thrown, so it also falls through to the
                // original-source save.
                if (TryWriteFromSource(tempPath, targetPath))
                {
                    return Task.FromResult(true);
                }
            }
            catch
            {
                // Fall through to the original-source save below.
            }
            finally
            {
                // Runs on success, failure and exception alike, so the temp .ixrovik is never left
                // behind by this method.
                TryDelete(tempPath);
            }

            // Fallback: the original file the model was imported from.
            string? source = model.ImportMetadata?.SourceFileName;
            // The fallback drops any in-memory edits: the target receives the imported file's
            // contents as loaded by WdObjectLibrary.
            if (!string.IsNullOrWhiteSpace(source) && File.Exists(source)
                && TryWriteFromSource(source, targetPath))
            {
                return Task.FromResult(true);
            }

            // No saveable source at all.
            return Task.FromResult(false);
        }

        /// <summary>True when <paramref name="model"/> can be written through <see cref="EngineIxrovikExporter"/>
        /// to a temporary file that loads as a model in <see cref="WdObjectLibrary"/>. No target file is
        /// saved.</summary>
        public bool CanCaptureEditsFor(ValnevikModel model)
        {
            string probe = Path.Combine(Path.GetTempPath(), "valnevik_probe_" + System.Guid.NewGuid().ToString("N") + ".ixrovik");
            try
            {
                new EngineIxrovikExporter().Write(model, probe);
                // A model that writes but does not load counts as not capturable, matching the
                // check in TryWriteFromSource.
                return new WdObjectLibrary(probe).IsModelLoaded;
            }
            catch
            {
                return false;
            }
            finally
            {
                TryDelete(probe);
            }
        }

        private static bool TryWriteFromSource(string enginePath, string targetPath)
        {
            try
            {
                WdObjectLibrary lib = new WdObjectLibrary(enginePath);
                // Short-circuits, so nothing is saved when the library fails to load the model.
                return lib.IsModelLoaded && lib.SaveModelAsValnevik(targetPath);
            }
            catch
            {
                // Any exception counts as failure so callers can try the next source.
                return false;
            }
        }

        private static void TryDelete(string path)
        {
            try
            {
                // Failures are swallowed so cleanup never masks the export result.
                if (File.Exists(path)) File.Delete(path);
            }
            catch
            {
                // Best-effort temp cleanup.
            }
        }
    }
}
