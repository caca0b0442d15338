/*
 * Turns an optional parameter dictionary into validation policies for unrated, unknown and
 * off-scale values, falling back to LegacyDefaults when the "validation_settings" entry is absent,
 * unparseable or not a JSON object. ReadEnum reads each policy separately, so one bad field falls
 * back alone.
 */
using System.Text.Json;

namespace CDPCLI;

internal sealed record ValnevikValidationSettings(
	ValnevikMissingValuePolicy Unrated,
	ValnevikMissingValuePolicy Unknown,
	ValnevikOffScalePolicy OffScale
)
{
	internal static ValnevikValidationSettings LegacyDefaults { get; } = new(
		ValnevikMissingValuePolicy.SetToScaleAverage,
		ValnevikMissingValuePolicy.SetToScaleAverage,
		ValnevikOffScalePolicy.WindowToScaleLimits
	);

	internal static ValnevikValidationSettings FromParameters(Dictionary<string, object>? parameters)
	{
		// A missing dictionary, missing key or null value all yield the defaults.
		if(parameters == null || !parameters.TryGetValue("validation_settings", out object? rawSettings) || rawSettings == null)
		{
			return LegacyDefaults;
		}

		try
		{
			// Non-string values are serialized first, so both forms go through one parser.
			string json = rawSettings is string text
				? text
				: JsonSerializer.Serialize(rawSettings);
			using JsonDocument document = JsonDocument.Parse(json);
			if(document.RootElement.ValueKind != JsonValueKind.Object)
			{
				return LegacyDefaults;
			}
			JsonElement root = document.RootElement;
			return new ValnevikValidationSettings(
				ReadEnum(root, "unrated", LegacyDefaults.Unrated),
				ReadEnum(root, "unknown", LegacyDefaults.Unknown),
				ReadEnum(root, "offscale", LegacyDefaults.OffScale)
			);
		}
		catch
		{
			// Any serialization or parse failure ends here, so callers get defaults instead of an
			// exception.
			return LegacyDefaults;
		}
	}

	private static TEnum ReadEnum<TEnum>(JsonElement root, string key, TEnum defaultValue)
		where TEnum : struct, Enum
	{
		if(!root.TryGetProperty(key, out JsonElement value))
		{
			return defaultValue;
		}
		int numeric;
		if(value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out numeric))
		{
			return Enum.IsDefined(typeof(TEnum), numeric) ? (TEnum)Enum.ToObject(typeof(TEnum), numeric) : defaultValue;
		}
		// Accepts 2 or "2" only if defined in TEnum; enum names such as "SetToScaleAverage" fail
		// int.TryParse and fall back.
		if(value.ValueKind == JsonValueKind.String && int.TryParse(value.GetString(), out numeric)
			&& Enum.IsDefined(typeof(TEnum), numeric))
		{
			return (TEnum)Enum.ToObject(typeof(TEnum), numeric);
		}
		return defaultValue;
	}
}

internal sealed record ValnevikValidationResult(
	global::System.Data.DataTable ValidatedInput,
	ValnevikValidationSettings Settings,
	int UnratedCount,
	int UnknownCount,
	int OffScaleCount
);
