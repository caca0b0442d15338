namespace Valnevik.Core.Modeling.Analysis;

/// <summary>
/// Reference point of a tradeoff analysis.
/// </summary>
public enum TradeoffMode { ModelMidpoint, Alternative }
