namespace Valnevik.Core.Modeling.Projectors;

/// <summary>
/// Projects a model into the calculation engine and runs it.
/// </summary>
public interface IEngineProjector
{
    Task<EngineProjection> ProjectForCalculationAsync(ValnevikModel model, CancellationToken ct = default);

    Task<ValnevikCalculationResult> RunCalculationAsync(ValnevikModel model, CancellationToken ct = default);
}
