namespace CDPCLI;

/// <summary>
/// What validation does with a blank cell ("unrated") or an unknown verbal item ("unknown").
/// Callers send the number in parameters.validation_settings.
/// </summary>
internal enum ValnevikMissingValuePolicy
{
	RaiseError = 0,
	TreatAsUnrated = 1,
	SetToScaleAverage = 2,
	SetToScaleHigh = 3,
	SetToScaleLow = 4
}

/// <summary>
/// What validation does with a number outside its numeric scale ("offscale").
/// </summary>
internal enum ValnevikOffScalePolicy
{
	RaiseError = 0,
	TreatAsUnrated = 1,
	WindowToScaleLimits = 2
}
