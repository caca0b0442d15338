namespace Valnevik.Core.Modeling.Importers;

// === RatingsCsvImportMode ===
public enum RatingsCsvImportMode { PreserveScales, ResetScaleBounds, WindowValues }

// === RatingsOverwriteMode ===
public enum RatingsOverwriteMode { Full, UpdateOnly, Append }

// === UnratedHandling ===
public enum UnratedHandling { LeaveUnrated, SetScaleMin, SetScaleMax }

// === OffScaleMode ===
public enum OffScaleMode { UpdateScaleBounds, WindowToScale, SetAsUnrated }
