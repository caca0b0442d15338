/*
 * Carries the inputs for publishing a model as an immutable record: callers must set Name and
 * ContentBlob when creating it, while every other property may stay null and MakeBackup defaults
 * to false.
 */
namespace Valnevik.Core.Modeling.Registry
{
    public sealed record PublishRequest
    {
        /// <summary>
        /// Nullable, so a request can be built without a model identifier.
        /// </summary>
        public string?       ModelId                { get; init; }
        public required string             Name                   { get; init; }
        public string?       Description            { get; init; }
        /// <summary>
        /// Record equality compares this array by reference, so two requests holding identical
        /// bytes in separate arrays are not equal.
        /// </summary>
        public required byte[]             ContentBlob            { get; init; }
        public string?       SourceFormat           { get; init; }
        public string?       SchemaVersion          { get; init; }
        public string?       AuthoringTool          { get; init; }
        public string?       AuthoringToolVersion   { get; init; }
        public string?       ModelSummaryJson       { get; init; }
        public string?       Notes                  { get; init; }
        public string?       CreatedBy              { get; init; }
        /// <summary>
        /// When true, a backup is requested before publishing. Off by default.
        /// </summary>
        public bool          MakeBackup             { get; init; } = false;
    }
}
