/*
 * Plain data holders with no logic: one describes a command with its model, data and parameter
 * inputs, and the other carries its outcome, row count, timing and result outputs.
 */
using System.Text.Json;
using System.Collections.Generic;

namespace NetWeaverCLI
{
    public class EngineRequest
    {
        /// <summary>
        /// Defaults to an empty string rather than null, so a new request never yields null here.
        /// </summary>
        public string Command { get; set; } = "";
        public string? ModelFilePath { get; set; }
        public string? ModelJson { get; set; }
        public string? DataArrowFilePath { get; set; }
        public string? DataArrowBase64 { get; set; }
        /// <summary>
        /// Nullable struct, so absent JSON stays null instead of becoming a default element.
        /// </summary>
        public JsonElement? DataJson { get; set; }
        public string? ResultArrowFilePath { get; set; }
        public Dictionary<string, object?>? Parameters { get; set; }
    }

    public class EngineResponse
    {
        /// <summary>
        /// Starts false, so a response counts as a failure until code sets it.
        /// </summary>
        public bool Success { get; set; } = false;
        public string? ErrorMessage { get; set; } = null;
        public string? Message { get; set; } = null;
        public object? ResultJson { get; set; } = null;
        public string? ResultArrowFilePath { get; set; } = null;
        public string? ResultArrowBase64 { get; set; } = null;
        public int RowsProcessed { get; set; } = 0;
        public long ProcessingTimeMs { get; set; } = 0;
        public object? ModelInfo { get; set; } = null;
        public object? ResultMetadata { get; set; } = null;

        public string? EngineVersion { get; set; }
        public string? ModelSchemaVersion { get; set; }
    }
}
