
/*
 * Carries a registry model, its version and a reuse flag as one value-equal record.
 */
namespace Valnevik.Core.Modeling.Registry;

public record PublishResult(RegistryModel Model, RegistryVersion Version, bool ReusedExisting);
