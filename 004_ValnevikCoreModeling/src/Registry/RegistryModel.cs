namespace Valnevik.Core.Modeling.Registry
{
    /// <summary>
    /// A model entry in the registry, pointing at its current version.
    /// </summary>
    public sealed record RegistryModel(
        string Id,
        string ModelKind,
        string Name,
        string Description,
        string CreatedAt,
        string CreatedBy,
        string CurrentVersionId
    );
}
