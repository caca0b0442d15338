using System;
using VALNEVIKNet;
using Valnevik.Core.Modeling.Exporters;
using Valnevik.Core.Modeling.Provenance;

namespace Valnevik.Core.Modeling.Registry
{
    /// <summary>
    /// Thin wrapper around <see cref="ModelRegistry"/> that adds VALNEVIK-specific behaviour:
    ///
    ///   1. Converts any .valnevik input to .ixrovik before publishing (engine-native step).
    ///   2. Stamps <c>VALNEVIK6</c> as the authoring tool and <c>"6"</c> as the schema version.
    ///   3. Builds a model summary from the loaded engine document.
    /// </summary>
    public sealed class RegistryPublisher
    {
        public const string AuthoringTool  = "VALNEVIK6";
        public const string ValnevikSchemaVersion = "6";

        private readonly ModelRegistry _registry;
        private readonly string        _authoringToolVersion;

        public RegistryPublisher(ModelRegistry registry, string? authoringToolVersion = null)
        {
            _registry            = registry ?? throw new ArgumentNullException(nameof(registry));
            // Blank or whitespace versions fall back to "1.0", so every published entry carries a
            // non-empty authoring tool version.
            _authoringToolVersion = string.IsNullOrWhiteSpace(authoringToolVersion) ? "1.0" : authoringToolVersion;
        }

        // =====================================================================
        // Publish from a file (.valnevik or .ixrovik)
        // =====================================================================

        /// <summary>
        /// Publish a model from a .valnevik or .ixrovik file path.
        ///
        /// The file is normalised to .ixrovik through the engine before
        /// the bytes are stored, so every registry version is always a .ixrovik blob.
        ///
        /// Pass <c>modelId = null</c> to create a new registry entry, or an existing
        /// ID to append a new version.
        /// </summary>
        public PublishResult PublishFromFile(
            string  modelPath,
            string  name,
            string? modelId      = null,
            string? description  = null,
            string? notes        = null,
            string? createdBy    = null,
            bool    makeBackup   = true)
        {
            if (!System.IO.File.Exists(modelPath))
                throw new System.IO.FileNotFoundException("Model file not found", modelPath);

            // Load the model through the engine so we get a normalised .ixrovik blob
            // and the model summary information.
            var lib = new WdObjectLibrary(modelPath);
            if (!lib.IsModelLoaded)
                throw new InvalidOperationException(
                    $"Engine could not load '{modelPath}': {lib.Error?.ErrorDescription}");

            using var ms = new System.IO.MemoryStream();
            // The engine re-serialises whatever it loaded, so a .valnevik source and a .ixrovik source
            // both end up as the same .ixrovik byte layout before storage.
            if (!lib.SaveModelAsIxrovik(ms))
                throw new InvalidOperationException(
                    $"Could not normalize model to .ixrovik: {lib.Error?.ErrorDescription}");

            // ToArray copies the buffer before the using scope disposes the stream, so the bytes
            // stay valid after this method returns.
            byte[] ixrovikBytes = ms.ToArray();

            // Build model summary from the engine document
            string summaryJson = ValnevikModelSummary.Build(
                lib,
                lib.HierarchyName,
                ValnevikSchemaVersion);

            // Derive a default name
            string resolvedName = string.IsNullOrWhiteSpace(name)
                ? (string.IsNullOrWhiteSpace(lib.HierarchyName) ? "Model" : lib.HierarchyName)
                : name;

            // SourceFormat is always ".ixrovik", even when the caller passed a .valnevik file, because the
            // stored blob is the normalised output and not the original file.
            var req = new PublishRequest
            {
                ModelId               = modelId,
                Name                  = resolvedName,
                Description           = description,
                ContentBlob           = ixrovikBytes,
                SourceFormat          = ".ixrovik",
                SchemaVersion         = ValnevikSchemaVersion,
                AuthoringTool         = AuthoringTool,
                AuthoringToolVersion  = _authoringToolVersion,
                ModelSummaryJson      = summaryJson,
                Notes                 = notes,
                CreatedBy             = createdBy,
                MakeBackup            = makeBackup
            };

            return _registry.Publish(req);
        }

        // =====================================================================
        // Publish from an in-memory ValnevikModel (e.g. freshly created template)
        // =====================================================================

        /// <summary>
        /// Publish a model that lives only in memory.
        /// The model is serialised to .ixrovik via <see cref="EngineIxrovikExporter"/>
        /// before the bytes are stored in the registry.
        /// </summary>
        public PublishResult PublishFromModel(
            ValnevikModel model,
            string   name,
            string?  modelId      = null,
            string?  description  = null,
            string?  notes        = null,
            string?  createdBy    = null,
            bool     makeBackup   = true)
        {
            // Serialise to a temp .ixrovik file first so it can be reloaded through the engine
            string tmpPath = System.IO.Path.Combine(
                System.IO.Path.GetTempPath(),
                $"reg_pub_{Guid.NewGuid():N}.ixrovik");

            // The model goes through a real file and a full engine reload instead of being stored
            // directly, so in-memory models get the same normalisation and summary as file
            // uploads.
            try
            {
                // The GUID in the file name keeps concurrent publishes from colliding on the same
                // temp path.
                new EngineIxrovikExporter().Write(model, tmpPath);
                return PublishFromFile(tmpPath, name, modelId, description, notes, createdBy, makeBackup);
            }
            finally
            {
                // Cleanup failures are swallowed so that they never hide the publish result or the
                // exception from the try block.
                try { if (System.IO.File.Exists(tmpPath)) System.IO.File.Delete(tmpPath); }
                catch { /* best-effort */ }
            }
        }

        // =====================================================================
        // Export back to file (.valnevik or .ixrovik)
        // =====================================================================

        /// <summary>
        /// Read a version from the registry and write it to <paramref name="targetPath"/>
        /// as either <c>.valnevik</c> or <c>.ixrovik</c> depending on the extension.
        ///
        /// If the target is .valnevik → load through engine and save as .valnevik.
        /// Otherwise the stored bytes are written directly.
        /// </summary>
        public bool ExportVersionToFile(string versionId, string targetPath)
        {
            var bytes = _registry.GetVersionBytes(versionId);
            if (bytes == null)
                return false;

            // The extension match ignores case, so ".VALNEVIK" also triggers conversion. Any other
            // extension, including none, gets the raw .ixrovik bytes.
            bool wantValnevik = System.IO.Path.GetExtension(targetPath)
                               .Equals(".valnevik", StringComparison.OrdinalIgnoreCase);

            if (wantValnevik)
            {
                // Write .ixrovik first to a temp file, then let engine convert to .valnevik
                string tmp = System.IO.Path.Combine(
                    System.IO.Path.GetTempPath(),
                    $"reg_exp_{Guid.NewGuid():N}.ixrovik");
                // The engine loads from a path, so the stored bytes must be on disk before
                // conversion to .valnevik.
                try
                {
                    System.IO.File.WriteAllBytes(tmp, bytes);
                    var lib = new WdObjectLibrary(tmp);
                    // The target file is written only if the engine both loads the blob and saves
                    // it. A load failure returns false without touching the target path.
                    return lib.IsModelLoaded && lib.SaveModelAsValnevik(targetPath);
                }
                finally
                {
                    try { if (System.IO.File.Exists(tmp)) System.IO.File.Delete(tmp); }
                    catch { /* best-effort */ }
                }
            }
            else
            {
                // Direct write of the stored .ixrovik bytes
                System.IO.File.WriteAllBytes(targetPath, bytes);
                // This branch never checks the target extension against the content, so a path
                // such as "x.bin" still receives .ixrovik bytes.
                return true;
            }
        }
    }
}
