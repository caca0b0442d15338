namespace Valnevik.Core.Modeling;

// === ValnevikParentWeightScalePreset ===
// Hidden per-parent weight scale; a null preset on a block means Definable.
public enum ValnevikParentWeightScalePreset { Definable, ZeroToOne, ZeroToTen, ZeroToHundred }

// === ValnevikChildWeightingMode ===
// How a parent's children are weighted.
public enum ValnevikChildWeightingMode { DirectNumeric, LocalScale, PairwiseComparison, SliderComparison }

// === ValnevikValueSlope ===
// Initial slope direction of a value function; 0 is the positive slope in .ixrovik files.
public enum ValnevikValueSlope { Increasing = 0, Declining = 1 }

// === ValnevikDistributionType ===
// Uncertainty distribution; the names are the file and CSV format.
public enum ValnevikDistributionType { None, Normal, Lognormal, Triangle, Uniform }
