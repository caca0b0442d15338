/*
 * Validates and retypes the input columns that a mapping table ties to the model's lowest
 * criteria. Apply first builds scale descriptors from the criteria table, then resolves mappings
 * against those descriptors and the input's columns. It then validates a loosely typed copy of the
 * input cell by cell, applying the configured policies for missing, unknown and off-scale values.
 * Every error is collected before any exception is thrown. Only when no errors remain is the copy
 * rebuilt with double columns for numeric scales and string columns for verbal ones.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;

#pragma warning disable IL2026, IL2070, IL2087, IL3050

namespace CDPCLI;

/// <summary>
/// Validates mapped input columns against the scales of the model's lowest criteria
/// and converts them to the matching column types.
/// </summary>
internal static class ValnevikInputValidation
{
    /// <summary>
    /// Returns the retyped copy together with the settings and three counters. The input table
    /// itself is never written to. A cell is counted when its problem is found, even if a policy
    /// then replaces it. Validation runs over all mappings and rows first, so a single failure
    /// message can report many cells.
    /// </summary>
    internal static ValnevikValidationResult Apply(
        DataTable input,
        DataTable lowestCriteria,
        DataTable mappingTable,
        Dictionary<string, object?> parameters)
    {
        var settings = ValnevikValidationSettings.FromParameters(parameters);
        var descriptors = ReadDescriptors(lowestCriteria);
        var mappings = ReadMappings(mappingTable, descriptors, input);
        var working = CopyForValidation(input, mappings.Select(mapping => mapping.SourceColumn));
        var errors = new List<string>();
        int unratedCount = 0, unknownCount = 0, offScaleCount = 0;

        foreach (var mapping in mappings)
        {
            // The lookup cannot miss, because ReadMappings keeps only mappings whose model field
            // is a key in descriptors.
            var descriptor = descriptors[mapping.ModelField];
            for (int rowIndex = 0; rowIndex < working.Rows.Count; rowIndex++)
            {
                var row = working.Rows[rowIndex];
                var value = row[mapping.SourceColumn];
                // Missing cells use the Unrated policy for both scale kinds. The scale check is
                // skipped for them, so a value the policy fills in is never rechecked.
                if (IsMissing(value))
                {
                    unratedCount++;
                    ApplyMissingPolicy(
                        row,
                        mapping.SourceColumn,
                        descriptor,
                        settings.Unrated,
                        "unrated",
                        rowIndex,
                        errors);
                    continue;
                }

                switch (descriptor)
                {
                    case VerbalScale verbal:
                        // Verbal items must match exactly with ordinal comparison, so case and
                        // surrounding spaces matter. The items themselves are not trimmed when
                        // parsed.
                        string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
                        if (!verbal.Items.Contains(text, StringComparer.Ordinal))
                        {
                            unknownCount++;
                            ApplyMissingPolicy(
                                row,
                                mapping.SourceColumn,
                                descriptor,
                                settings.Unknown,
                                $"unknown value '{text}'",
                                rowIndex,
                                errors);
                        }
                        break;
                    case NumericScale numeric:
                        if (!TryConvertDouble(value, out double number))
                        {
                            offScaleCount++;
                            // A non-numeric value has nothing to clamp. Any policy other than
                            // TreatAsUnrated, including WindowToScaleLimits, therefore records an
                            // error.
                            if (settings.OffScale == ValnevikOffScalePolicy.TreatAsUnrated)
                                row[mapping.SourceColumn] = DBNull.Value;
                            else
                                errors.Add($"row {rowIndex + 1}, column '{mapping.SourceColumn}': value '{value}' is not numeric and cannot be compared with model criterion '{mapping.ModelField}'");
                            continue;
                        }
                        // Both bounds are inclusive. With a scale of [1 - 5], the value 5 passes,
                        // while 5.5 is clamped to 5 under WindowToScaleLimits. In-range values
                        // stay in their original form until ConvertValidatedColumnTypes.
                        if (number < numeric.Minimum || number > numeric.Maximum)
                        {
                            offScaleCount++;
                            switch (settings.OffScale)
                            {
                                case ValnevikOffScalePolicy.RaiseError:
                                    errors.Add($"row {rowIndex + 1}, column '{mapping.SourceColumn}': value {number.ToString(CultureInfo.InvariantCulture)} is outside [{numeric.Minimum.ToString(CultureInfo.InvariantCulture)}, {numeric.Maximum.ToString(CultureInfo.InvariantCulture)}] for model criterion '{mapping.ModelField}'");
                                    break;
                                case ValnevikOffScalePolicy.TreatAsUnrated:
                                    row[mapping.SourceColumn] = DBNull.Value;
                                    break;
                                case ValnevikOffScalePolicy.WindowToScaleLimits:
                                    row[mapping.SourceColumn] = Math.Clamp(number, numeric.Minimum, numeric.Maximum);
                                    break;
                            }
                        }
                        break;
                }
            }
        }

        if (errors.Count > 0)
        {
            // Only the first 8 messages are listed. With 11 errors the text ends with " (3 more
            // validation error(s) omitted.)".
            string extra = errors.Count > 8 ? $" ({errors.Count - 8} more validation error(s) omitted.)" : string.Empty;
            throw new InvalidOperationException(
                "VALNEVIK input validation failed: " + string.Join("; ", errors.Take(8)) + extra);
        }


        // ToDictionary cannot hit a duplicate key here. ReadMappings already drops repeated source
        // columns using the same case-insensitive comparison.
        var targetTypes = mappings.ToDictionary(mapping => mapping.SourceColumn, mapping => descriptors[mapping.ModelField], StringComparer.OrdinalIgnoreCase);
        return new ValnevikValidationResult(ConvertValidatedColumnTypes(working, targetTypes), settings, unratedCount, unknownCount, offScaleCount);
    }

    /// <summary>
    /// Returns an empty list when either required column is absent, which leaves every input column
    /// unvalidated.
    /// </summary>
    private static List<FieldMapping> ReadMappings(
        DataTable mappingTable,
        IReadOnlyDictionary<string, ScaleDescriptor> descriptors,
        DataTable input)
    {
        if (!mappingTable.Columns.Contains("ModelFieldName") ||
            !mappingTable.Columns.Contains("DataSourcesFieldNames"))
            return [];
        var result = new List<FieldMapping>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (DataRow row in mappingTable.Rows)
        {
            string model = row.IsNull("ModelFieldName")
                ? string.Empty : row["ModelFieldName"]?.ToString()?.Trim() ?? string.Empty;
            // When the trimmed ModelFieldName names no known criterion, the Misc cell is tried as
            // an alternative key. It replaces the name only if it does match a descriptor.
            if (!descriptors.ContainsKey(model) &&
                mappingTable.Columns.Contains("Misc") && !row.IsNull("Misc"))
            {
                string aliasOrLabel = row["Misc"]?.ToString()?.Trim() ?? string.Empty;
                if (descriptors.ContainsKey(aliasOrLabel)) model = aliasOrLabel;
            }
            string source = row.IsNull("DataSourcesFieldNames")
                ? string.Empty : row["DataSourcesFieldNames"]?.ToString()?.Trim() ?? string.Empty;
            // A mapping is kept only if its criterion has a usable scale and its source column
            // exists in the input. The first mapping per source column wins. Several source
            // columns may still share one model field.
            if (descriptors.ContainsKey(model) && input.Columns.Contains(source) && seen.Add(source))
                result.Add(new FieldMapping(source, model));
        }
        return result;
    }

    /// <summary>
    /// Builds a case-insensitive map from criterion label to scale. Without PrimaryScaleType,
    /// ScaleDetails or any recognised label column, it returns an empty map and nothing is
    /// validated.
    /// </summary>
    private static Dictionary<string, ScaleDescriptor> ReadDescriptors(DataTable? criteria)
    {
        var result = new Dictionary<string, ScaleDescriptor>(StringComparer.OrdinalIgnoreCase);
        if (criteria is null || !criteria.Columns.Contains("PrimaryScaleType") ||
            !criteria.Columns.Contains("ScaleDetails"))
            return result;
        // The label column is the first of these candidates that the criteria table contains,
        // checked in this order.
        string? topicColumn = new[] { "ModelFieldName", "Name", "Topic", "Criterion" }
            .FirstOrDefault(criteria.Columns.Contains);
        if (topicColumn is null) return result;
        foreach (DataRow row in criteria.Rows)
        {
            string label = row.IsNull(topicColumn) ? string.Empty : row[topicColumn]?.ToString()?.Trim() ?? string.Empty;
            string type = row.IsNull("PrimaryScaleType") ? string.Empty : row["PrimaryScaleType"]?.ToString() ?? string.Empty;
            string details = row.IsNull("ScaleDetails") ? string.Empty : row["ScaleDetails"]?.ToString() ?? string.Empty;
            if (string.IsNullOrEmpty(label)) continue;
            // Scale types are matched by substring, ignoring case. A Numeric type whose details
            // fail to parse yields no descriptor unless the type text also contains Verbal. A
            // later row with the same label overwrites an earlier one.
            if (type.Contains("Numeric", StringComparison.OrdinalIgnoreCase) &&
                TryParseNumericScale(details, out double minimum, out double maximum))
                result[label] = new NumericScale(minimum, maximum);
            else if (type.Contains("Verbal", StringComparison.OrdinalIgnoreCase))
            {
                // Verbal details are '|'-separated items, for example "high|medium|low" gives
                // three items. Empty segments are dropped, and a scale with no items is skipped.
                var items = details.Split('|', StringSplitOptions.RemoveEmptyEntries);
                if (items.Length > 0) result[label] = new VerbalScale(items);
            }
        }
        return result;
    }

    /// <summary>
    /// Mapped columns become object-typed so the policies can store a double, a string or DBNull
    /// whatever the original column type was. Other columns keep their types. Every column allows
    /// DBNull.
    /// </summary>
    private static DataTable CopyForValidation(DataTable source, IEnumerable<string> mappedColumns)
    {
        var mapped = new HashSet<string>(mappedColumns, StringComparer.OrdinalIgnoreCase);
        var result = new DataTable(source.TableName)
        {
            CaseSensitive = source.CaseSensitive,
            Locale = source.Locale,
        };
        foreach (DataColumn column in source.Columns)
            result.Columns.Add(new DataColumn(column.ColumnName, mapped.Contains(column.ColumnName) ? typeof(object) : column.DataType)
            {
                AllowDBNull = true,
                Caption = column.Caption,
                ColumnMapping = column.ColumnMapping,
            });
        foreach (DataRow row in source.Rows)
        {
            var copy = result.NewRow();
            foreach (DataColumn column in source.Columns)
                copy[column.ColumnName] = row[column] is DBNull ? DBNull.Value : row[column];
            result.Rows.Add(copy);
        }
        return result;
    }

    /// <summary>
    /// Rebuilds the table with final types: double for numeric-scale columns, string for verbal
    /// ones, and the unchanged type for the rest. It relies on Apply having already turned every
    /// non-numeric cell in a numeric column into DBNull or an error.
    /// </summary>
    private static DataTable ConvertValidatedColumnTypes(
        DataTable source,
        IReadOnlyDictionary<string, ScaleDescriptor> descriptorsByColumn)
    {
        var result = new DataTable(source.TableName)
        {
            CaseSensitive = source.CaseSensitive,
            Locale = source.Locale,
        };
        foreach (DataColumn column in source.Columns)
        {
            Type type = descriptorsByColumn.TryGetValue(column.ColumnName, out ScaleDescriptor? descriptor)
                ? descriptor is NumericScale ? typeof(double) : typeof(string)
                : column.DataType;
            result.Columns.Add(new DataColumn(column.ColumnName, type)
            {
                AllowDBNull = true,
                Caption = column.Caption,
                ColumnMapping = column.ColumnMapping,
            });
        }
        foreach (DataRow row in source.Rows)
        {
            var converted = result.NewRow();
            foreach (DataColumn column in source.Columns)
            {
                object value = row[column];
                if (value is DBNull)
                {
                    converted[column.ColumnName] = DBNull.Value;
                    continue;
                }
                // If the column has no descriptor, TryGetValue leaves descriptor null. The
                // VerbalScale test then fails and the value is copied as is.
                if (descriptorsByColumn.TryGetValue(column.ColumnName, out ScaleDescriptor? descriptor) &&
                    descriptor is NumericScale)
                    converted[column.ColumnName] = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                else if (descriptor is VerbalScale)
                    converted[column.ColumnName] = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
                else
                    converted[column.ColumnName] = value;
            }
            result.Rows.Add(converted);
        }
        return result;
    }

    /// <summary>
    /// The problem text is used only in the error message. TreatAsUnrated clears the cell, while
    /// the scale policies write the descriptor's Average, High or Low value. A policy value not
    /// listed here leaves the cell untouched.
    /// </summary>
    private static void ApplyMissingPolicy(
        DataRow row,
        string sourceColumn,
        ScaleDescriptor descriptor,
        ValnevikMissingValuePolicy policy,
        string problem,
        int rowIndex,
        List<string> errors)
    {
        switch (policy)
        {
            case ValnevikMissingValuePolicy.RaiseError:
                errors.Add($"row {rowIndex + 1}, column '{sourceColumn}': {problem}");
                break;
            case ValnevikMissingValuePolicy.TreatAsUnrated:
                row[sourceColumn] = DBNull.Value;
                break;
            case ValnevikMissingValuePolicy.SetToScaleAverage:
                row[sourceColumn] = descriptor.Average;
                break;
            case ValnevikMissingValuePolicy.SetToScaleHigh:
                row[sourceColumn] = descriptor.High;
                break;
            case ValnevikMissingValuePolicy.SetToScaleLow:
                row[sourceColumn] = descriptor.Low;
                break;
        }
    }

    /// <summary>
    /// Whitespace-only strings count as missing, just like null and DBNull.
    /// </summary>
    private static bool IsMissing(object? value)
        => value is null || value is DBNull || (value is string text && string.IsNullOrWhiteSpace(text));

    private static bool TryConvertDouble(object value, out double number)
    {
        try
        {
            number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return double.IsFinite(number);
        }
        catch
        {
            return double.TryParse(
                Convert.ToString(value, CultureInfo.InvariantCulture),
                NumberStyles.Float | NumberStyles.AllowThousands,
                CultureInfo.InvariantCulture,
                out number) && double.IsFinite(number);
        }
    }

    /// <summary>
    /// Matches a bracketed range such as "[0 - 10]" or "[-2.5 - 1e3]". Whitespace is allowed around
    /// the parts, and signs, decimals and exponents are allowed on both bounds.
    /// </summary>
    private static readonly Regex NumericScalePattern = new(
        @"^\s*\[\s*(?<min>[-+]?(?:\d+(?:\.\d*)?|\.\d+)(?:[eE][-+]?\d+)?)\s*-\s*(?<max>[-+]?(?:\d+(?:\.\d*)?|\.\d+)(?:[eE][-+]?\d+)?)\s*\]\s*$",
        RegexOptions.CultureInvariant | RegexOptions.Compiled);

    /// <summary>
    /// Both outputs stay 0 when the details do not match. The bounds are parsed with the invariant
    /// culture, so "." is the decimal separator.
    /// </summary>
    private static bool TryParseNumericScale(string details, out double minimum, out double maximum)
    {
        minimum = maximum = 0d;
        var match = NumericScalePattern.Match(details);
        return match.Success &&
            double.TryParse(match.Groups["min"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out minimum) &&
            double.TryParse(match.Groups["max"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out maximum);
    }

    /// <summary>
    /// Pairs an input column name with the criterion label it is validated against.
    /// </summary>
    private sealed record FieldMapping(string SourceColumn, string ModelField);

    /// <summary>
    /// Supplies the replacement values the missing-value policies write into a cell.
    /// </summary>
    private abstract record ScaleDescriptor
    {
        internal abstract object Average { get; }
        internal abstract object High { get; }
        internal abstract object Low { get; }
    }

    private sealed record NumericScale(double Minimum, double Maximum) : ScaleDescriptor
    {
        /// <summary>
        /// Midpoint of the range, for example [1 - 5] gives 3.
        /// </summary>
        internal override object Average => Minimum + (Maximum - Minimum) / 2d;
        internal override object High => Maximum;
        internal override object Low => Minimum;
    }

    private sealed record VerbalScale(IReadOnlyList<string> Items) : ScaleDescriptor
    {
        /// <summary>
        /// Picks the middle item, rounding half away from zero. Four items give index 1.5, which
        /// rounds to 2, the third item. Three items give index 1. High is the first item and Low
        /// the last, so item order sets what counts as high.
        /// </summary>
        internal override object Average => Items[(int)Math.Round((Items.Count - 1) / 2d, MidpointRounding.AwayFromZero)];
        internal override object High => Items[0];
        internal override object Low => Items[^1];
    }
}
