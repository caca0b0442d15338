using System;

namespace Valnevik.Core.Modeling.Registry
{
    /// <summary>
    /// Represents a stored model version identified by the SHA256 of its content.
    /// </summary>
    public sealed record RegistryVersion
    (
        string Id,
        string ModelId,
        string Version,
        string ContentSha256,
        string SourceFormat,
        string SchemaVersion,
        string AuthoringTool,
        string AuthoringToolVersion,
        string Notes,
        string CreatedAt,
        string CreatedBy
    );
}
