using System;

namespace Valnevik.Core.Modeling.Importers;

/// <summary>
/// Proposed update to a numeric scale's native bounds based on observed ratings during import.
/// Used for transparency / audit: caller decides whether to accept the update or preserve existing bounds.
/// </summary>
/// <param name="ScaleIndex">Index of the scale in the loaded NumericScales collection.</param>
/// <param name="ScaleName">Name of the scale (for information / audit).</param>
/// <param name="OldBest">Previous best bound.</param>
/// <param name="OldWorst">Previous worst bound.</param>
/// <param name="NewBest">Observed best value in the import.</param>
/// <param name="NewWorst">Observed worst value in the import.</param>
/// <param name="IsNew">True if this represents a scale that did not exist in the loaded model
/// (caller might want to add it as new numeric scale).</param>
/// <param name="LeafBlockId">For new scales, the alternative ID (leaf block) where these bounds were observed.</param>
public sealed record NumericScaleBoundUpdate(
    int ScaleIndex,
    string ScaleName,
    double OldBest,
    double OldWorst,
    double NewBest,
    double NewWorst,
    bool IsNew = false,
    int LeafBlockId = -1);
