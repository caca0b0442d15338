/*
 * Holds a scale's best and worst bounds, optionally marking it new.
 */
namespace Valnevik.Core.Modeling.Commands;

public sealed record ScaleBoundSet(
    int ScaleIndex,
    double BestValue,
    double WorstValue,
    bool IsNew = false,
    int LeafBlockId = -1,
    string? NewName = null);
