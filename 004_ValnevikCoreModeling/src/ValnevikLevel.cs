namespace Valnevik.Core.Modeling;

/// <summary>
/// One editable row-band in the hierarchy vertical display.
/// </summary>
/// <param name="Index">Stable display index in the model.</param>
/// <param name="Name">User-facing level name.</param>
/// <param name="MinVerticalPos">Minimum vertical position assigned to this row band.</param>
/// <param name="MaxVerticalPos">Maximum vertical position assigned to this row band.</param>
public sealed record ValnevikLevel(int Index, string Name, int MinVerticalPos, int MaxVerticalPos);
