/*
 * Wire shapes of the command-line engine: Program reads one EngineRequest as JSON from standard
 * input and writes one EngineResponse as JSON to standard output, matching property names
 * case-sensitively under the default serializer options.
 */
using System.Text.Json;
using System.Collections.Generic;

namespace CDPCLI
{
    public class EngineRequest
    {
        public string Command { get; set; } = "";
        public string? ModelFilePath { get; set; }
        /// <summary>
        /// The input rows, an array of row objects.
        /// </summary>
        public JsonElement? DataJson { get; set; }
        /// <summary>
        /// Values arrive as JsonElement, which ExtractFieldMappings relies on when it reads
        /// field_mappings.
        /// </summary>
        public Dictionary<string, object?>? Parameters { get; set; }
    }

    public class EngineResponse
    {
        public bool Success { get; set; } = false;
        public string? ErrorMessage { get; set; } = null;
        public string? Message { get; set; } = null;
        public object? ResultJson { get; set; } = null;
        public int RowsProcessed { get; set; } = 0;
        public int UnratedCount { get; set; } = 0;
        public int UnknownCount { get; set; } = 0;
        public int OffScaleCount { get; set; } = 0;
    }
}
