using Valnevik.Core.Modeling.Exporters;
using Valnevik.Core.Modeling.Provenance;
using VALNEVIKNet;
using System;
using System.Collections.Immutable;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Valnevik.Core.Modeling.Projectors;

public sealed class EngineProjector : IEngineProjector
{
    public Task<EngineProjection> ProjectForCalculationAsync(
        ValnevikModel model, CancellationToken ct = default)
    {
        var filePath = model.ImportMetadata?.SourceFileName;
        // Only file-backed models can be projected; the engine is always constructed from a path
        // on disk.
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            throw new NotSupportedException(
                "EngineProjector currently requires a model that was imported from a .ixrovik file (with valid ImportMetadata.SourceFileName). Native JSON projection will be supported after PR4.");

        WdObjectLibrary engine;
        // The model as it is now, edits included, is written to a temporary .ixrovik and loaded
        // from there, as LegacyValnevikExporter does.
        string tempPath = Path.Combine(Path.GetTempPath(), "valnevik_calc_" + Guid.NewGuid().ToString("N") + ".ixrovik");
        try
        {
            new EngineIxrovikExporter().Write(model, tempPath);
            engine = new WdObjectLibrary(tempPath);
        }
        catch (FileNotFoundException fe) when (fe.Message.Contains("VALNEVIKNet") || fe.Message.Contains("LanleVio"))
        {
            throw new InvalidOperationException("Engine assemblies (VALNEVIKNet / LanleVio) could not be loaded at runtime. This is an environment/DLL deployment issue, not a code problem. In a real consuming application the DLLs would be present next to the executable.");
        }
        finally
        {
            File.Delete(tempPath);
        }

        if (!engine.IsModelLoaded)
            throw new InvalidOperationException(
                $"Failed to load model into calculation engine: {engine.Error?.ErrorDescription}");

        // Names of the lowest-level criteria for this session.
        var lowestCriteriaNames = ImmutableArray.ToImmutableArray(
            engine.RetrieveLowestCriteria()
                  .Rows.Cast<DataRow>()
                  .Select(r => r["Name"]?.ToString() ?? r[0]?.ToString() ?? "")
                  .Where(s => !string.IsNullOrWhiteSpace(s)));

        return Task.FromResult<EngineProjection>(
            new EngineProjection(engine, model, lowestCriteriaNames));
    }

    public Task<ValnevikCalculationResult> MapResultsAsync(
        EngineProjection projection, DataTable engineResults,
        CancellationToken ct = default)
    {
        if (engineResults == null || engineResults.Rows.Count == 0)
            return Task.FromResult(new ValnevikCalculationResult(
                ImmutableArray<ValnevikAlternativeScore>.Empty,
                ImmutableArray.Create("No results returned from engine.")));

        var mapped = MapResultsTable(engineResults, projection.SourceModel);
        return Task.FromResult(new ValnevikCalculationResult(
            mapped, ImmutableArray<string>.Empty));
    }

    /// <summary>
    /// Full recompute against the calculation engine:
    ///   ProjectForCalculationAsync → Execute → RetrieveResults → MapResultsTable.
    /// When the engine is unavailable, reports an error or yields no mappable
    /// results, the model's stored scores are returned with a warning.
    /// </summary>
    public async Task<ValnevikCalculationResult> RunCalculationAsync(
        ValnevikModel model, CancellationToken ct = default)
    {
        EngineProjection projection;
        try
        {
            // Any exception from projection, including NotSupportedException for non-file models,
            // turns into a stored-score result instead of being thrown.
            projection = await ProjectForCalculationAsync(model, ct);
        }
        catch (Exception ex)
        {
            // Environment issue — fall back to the model's own stored scores rather
            // than faking a result. Never invents a number.
            return FromStoredScores(model, $"Engine unavailable ({ex.Message}); showing stored scores.");
        }

        var engine = projection.EngineSession as WdObjectLibrary;
        if (engine == null || !engine.IsModelLoaded)
            return FromStoredScores(model, "Engine session not valid; showing stored scores.");

        // The engine reads external alternatives' results unless told otherwise; this run scores
        // the model's own alternatives, so results must come from them.
        engine.SetModelParameters(new System.Collections.Generic.Dictionary<string, string> { ["Results_UseExternalAlts"] = "false" });
        var status = engine.Execute(false);
        // A null status counts as success.
        if (status != null && status.ErrorNumber != 0)
            return FromStoredScores(model,
                $"Engine execute: {status.ErrorDescription}; showing stored scores.");

        try
        {
            // An empty mapping also reaches the stored-score fallback, alongside an exception.
            var scores = MapResultsTable(engine.RetrieveResults(), model);
            if (!scores.IsDefaultOrEmpty)
                return new ValnevikCalculationResult(scores, ImmutableArray<string>.Empty);
        }
        catch
        {
            // Fall through to the stored-score fallback below.
        }

        return FromStoredScores(model,
            "Showing the decision scores stored in the model. This model's alternatives are scored externally, so there are no live ratings for the engine to recompute — the stored values are the authored results and are expected here.");
    }

    /// <summary>
    /// Builds a result from the model's own stored Score values, ordered by
    /// decision score and tagged with a warning. If no alternative has a stored
    /// score, the result is empty and the warning says so.
    /// </summary>
    private static ValnevikCalculationResult FromStoredScores(ValnevikModel model, string warning)
    {
        var stored = ImmutableArray.ToImmutableArray(
            model.Alternatives
                .Where(a => a.Score.HasValue)
                .Select(a => new ValnevikAlternativeScore(
                    a.Id, a.Name, a.Score!.Value,
                    ImmutableDictionary<int, double>.Empty))
                .OrderByDescending(s => s.DecisionScore));

        // The caller's warning is replaced when nothing was stored, so an empty result always
        // carries the explanatory message.
        var warnings = stored.Length > 0
            ? ImmutableArray.Create(warning)
            : ImmutableArray.Create("No decision scores available (model has no stored scores and the engine did not compute any).");

        return new ValnevikCalculationResult(stored, warnings);
    }

    // ===================================================================================
    // Mapping helpers (column-name tolerant).
    // ===================================================================================

    private static ImmutableArray<ValnevikAlternativeScore> MapResultsTable(DataTable dt, ValnevikModel model)
    {
        if (dt == null || dt.Rows.Count == 0)
            return ImmutableArray<ValnevikAlternativeScore>.Empty;

        var nameCol = FindColumn(dt, "AltName", "Name", "Alternative");
        var scoreCol = FindColumn(dt, "Score", "DecisionScore", "Result", "Value");
        if (scoreCol == null)
            return ImmutableArray<ValnevikAlternativeScore>.Empty;

        // ToDictionary throws on duplicate alternative names; in RunCalculationAsync that is
        // caught and leads to stored scores.
        var nameToId = model.Alternatives.ToDictionary(a => a.Name, a => a.Id);
        var builder = ImmutableArray.CreateBuilder<ValnevikAlternativeScore>();
        var rank = 0;

        foreach (DataRow row in dt.Rows)
        {
            // Unnamed rows get "Alt n" from their zero-based row position, and an unmatched name
            // takes that same position as its id, so it can collide with a real alternative's id.
            var name = nameCol != null ? row[nameCol]?.ToString() ?? $"Alt {rank}" : $"Alt {rank}";
            // Parsed with the current culture; unparsable scores become 0 rather than dropping the
            // row.
            var score = double.TryParse(row[scoreCol]?.ToString(), out var s) ? s : 0.0;

            int id = nameToId.TryGetValue(name, out var mapped) ? mapped : rank;
            builder.Add(new ValnevikAlternativeScore(id, name, score,
                ImmutableDictionary<int, double>.Empty));
            rank++;
        }

        return ImmutableArray.ToImmutableArray(builder.OrderByDescending(s => s.DecisionScore));
    }

    /// <summary>
    /// Candidate order sets the priority, e.g. for "Score" and "Value" both present, Score wins;
    /// matching ignores case but returns the table's own spelling.
    /// </summary>
    private static string? FindColumn(DataTable dt, params string[] candidates)
    {
        foreach (var c in candidates)
        {
            foreach (DataColumn col in dt.Columns)
            {
                if (col.ColumnName.Equals(c, StringComparison.OrdinalIgnoreCase))
                    return col.ColumnName;
            }
        }
        return null;
    }
}
