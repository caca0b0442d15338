/*
 * Holds an export's outcome: a success flag, applied simplifications, warnings, and optional
 * metadata or error message.
 */
using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Exporters;

public sealed record ExportResult(
    bool Success,
    ImmutableArray<string> AppliedSimplifications,
    ImmutableArray<string> Warnings,
    ValnevikExportMetadata? ExportMetadata = null,
    string? ErrorMessage = null);
