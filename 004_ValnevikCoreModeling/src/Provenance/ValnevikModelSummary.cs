/*
 * Builds a compact, deterministic JSON summary of a model from the tables a loaded engine reports
 * for its criteria, lowest-level criteria, weights and alternatives. BuildFromFile loads the
 * engine from a path and hands it to Build. Build reads each table through SafeTable, derives
 * parent links from the weight rows, sorts every list and writes the keys in a fixed order. Cells
 * are read through AsInt, AsDouble and AsString, which fall back to 0, 0.0 or an empty string when
 * a column is absent or a value does not parse. Sha256Hex returns a lowercase hex SHA-256 of a
 * byte array.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using VALNEVIKNet;

namespace Valnevik.Core.Modeling.Provenance;

/// <summary>
/// Derives the canonical summary of a .valnevik model from the values the engine
/// reports for it.
/// </summary>
public static class ValnevikModelSummary
{
    /// <summary>Version written as summary_schema_version.</summary>
    public const int SummarySchemaVersion = 1;

    /// <summary>ValnevikModel's native model_kind value, i.e. this is a .valnevik summary.</summary>
    public const string ModelKind = "valnevik";

    /// <summary>
    /// Convert.ToHexString yields uppercase digits, so the lowering is what makes the 64-character
    /// result lowercase.
    /// </summary>
    public static string Sha256Hex(byte[] bytes) =>
        Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();

    /// <summary>
    /// Canonical JSON of the model via the engine's own getters. The model name
    /// and schema version are supplied by the caller. Every list is sorted in
    /// C# (strings on ordinal culture). A getter that fails or returns nothing
    /// yields an empty list.
    /// </summary>
    public static string Build(WdObjectLibrary engine, string modelName, string schemaVersion)
    {
        if (engine == null) throw new ArgumentNullException(nameof(engine));

        // Every getter is wrapped so that one failing engine call empties only its own section
        // rather than aborting the summary.
        var criteria = SafeTable(() => engine.RetrieveAllCriteria(iLevelIndex: -1, suppressPhantoms: true));
        var lowest   = SafeTable(() => engine.RetrieveLowestCriteria());
        var weights  = SafeTable(() => engine.RetrieveWeights());
        var alts     = SafeTable(() => engine.RetrieveAlternatives());

        // The parent map (child -> parent) is built from the weight rows.
        var parentOf = new Dictionary<int, int>();
        // A later weight row for the same child overwrites an earlier one. Only negative ids are
        // skipped, so a missing or unparseable SubCriterionID reads as 0 and is kept.
        foreach (DataRow wr in weights.Rows)
        {
            int childId = AsInt(wr, "SubCriterionID");
            int parentId = AsInt(wr, "CriterionID");
            if (childId >= 0) parentOf[childId] = parentId;
        }

        var critList = criteria.Rows.Cast<DataRow>()
            .Select(r =>
            {
                int id = AsInt(r, "HBlockID");
                string name = AsString(r, "Name");
                int level = AsInt(r, "Level");
                // A criterion that never appears as a child gets null, and its object then carries
                // no parent_hblock_id key.
                int? parent = parentOf.TryGetValue(AsInt(r, "HBlockID"), out int p) ? p : null;
                // A missing ChildCount column reads as 0, so such a criterion is reported as
                // lowest.
                bool leaf = AsInt(r, "ChildCount") == 0;
                return new { hblock_id = id, name, level, parent, is_lowest = leaf };
            })
            .OrderBy(c => c.hblock_id)
            .ToList();

        var lowestList = lowest.Rows.Cast<DataRow>()
            .Select(r => new { hblock_id = AsInt(r, "HBlockID"), name = AsString(r, "Name") })
            .OrderBy(c => c.hblock_id)
            .ToList();

        // Sorting by criterion and then sub-criterion makes the output order independent of the
        // order in which the engine returns rows.
        var weightList = weights.Rows.Cast<DataRow>()
            .Select(r => new
            {
                criterion_id = AsInt(r, "CriterionID"),
                sub_criterion_id = AsInt(r, "SubCriterionID"),
                weight = AsDouble(r, "PriorityValue")
            })
            .OrderBy(w => w.criterion_id)
            .ThenBy(w => w.sub_criterion_id)
            .ToList();

        // Ordinal comparison keeps the order independent of the current culture; for example,
        // "Zeta" sorts before "alpha" because uppercase code points are lower.
        var altList = alts.Rows.Cast<DataRow>()
            .Select(r => AsString(r, "AltHBName"))
            .OrderBy(n => n, StringComparer.Ordinal)
            .ToList();

        // The writer must be disposed, which flushes it into the buffer, before WrittenSpan is
        // read at the end.
        var buffer = new ArrayBufferWriter<byte>();
        using (var w = new Utf8JsonWriter(buffer, new JsonWriterOptions { Indented = false }))
        {
            w.WriteStartObject();
            w.WriteNumber("summary_schema_version", SummarySchemaVersion);
            w.WriteString("model_kind", ModelKind);
            // A null name becomes an empty string, and surrounding whitespace is dropped so that
            // padding does not change the output.
            w.WriteString("name", (modelName ?? string.Empty).Trim());
            w.WriteString("schema_version", schemaVersion);

            w.WritePropertyName("criteria");
            w.WriteStartArray();
            foreach (var c in critList)
            {
                w.WriteStartObject();
                w.WriteNumber("hblock_id", c.hblock_id);
                w.WriteString("name", c.name);
                w.WriteNumber("level", c.level);
                if (c.parent.HasValue) w.WriteNumber("parent_hblock_id", c.parent.Value);
                w.WriteBoolean("is_lowest", c.is_lowest);
                w.WriteEndObject();
            }
            w.WriteEndArray();

            w.WritePropertyName("lowest_criteria");
            w.WriteStartArray();
            foreach (var c in lowestList)
            {
                w.WriteStartObject();
                w.WriteNumber("hblock_id", c.hblock_id);
                w.WriteString("name", c.name);
                w.WriteEndObject();
            }
            w.WriteEndArray();

            w.WritePropertyName("weights");
            w.WriteStartArray();
            foreach (var wgt in weightList)
            {
                w.WriteStartObject();
                w.WriteNumber("criterion_id", wgt.criterion_id);
                w.WriteNumber("sub_criterion_id", wgt.sub_criterion_id);
                w.WritePropertyName("weight");
                // Fixed-6-decimal invariant string, injected raw: bit-stable and
                // immune to Utf8JsonWriter's shortest-round-trip double repr.
                w.WriteRawValue(Fixed6(wgt.weight), skipInputValidation: true);
                w.WriteEndObject();
            }
            w.WriteEndArray();

            w.WritePropertyName("alternatives");
            w.WriteStartArray();
            foreach (var n in altList)
            {
                w.WriteStartObject();
                w.WriteString("name", n);
                w.WriteEndObject();
            }
            w.WriteEndArray();

            // The rules array is always written empty, so the key is present in every summary.
            w.WritePropertyName("rules");
            w.WriteStartArray();
            w.WriteEndArray();

            w.WriteEndObject();
        }

        // This read happens after the using block has disposed and flushed the writer, so the
        // buffer holds the complete object.
        return Encoding.UTF8.GetString(buffer.WrittenSpan);
    }

    /// <summary>
    /// Constructs the engine itself and summarises a .valnevik file from disk.
    /// Throws InvalidOperationException if the engine cannot load the file.
    /// </summary>
    public static string BuildFromFile(string modelPath, string schemaVersion = Registry.RegistryPublisher.ValnevikSchemaVersion)
    {
        // The engine's own HierarchyName becomes the summary name, and the default schema version
        // is taken from the registry publisher constant.
        var engine = new WdObjectLibrary(modelPath);
        if (!engine.IsModelLoaded)
            throw new InvalidOperationException(
                $"Engine could not load '{modelPath}': {engine.Error?.ErrorDescription}");
        return Build(engine, engine.HierarchyName, schemaVersion);
    }

    /// <summary>
    /// A null result or any exception gives a DataTable with no columns, so every later Has check
    /// fails and that section comes out empty.
    /// </summary>
    private static DataTable SafeTable(Func<DataTable> get)
    {
        try { return get() ?? new DataTable(); }
        catch { return new DataTable(); }
    }

    private static bool Has(DataRow r, string col) => r.Table.Columns.Contains(col);

    /// <summary>
    /// A value of "12" gives 12, while "12.5" fails the integer style and gives 0, as do DBNull and
    /// a missing column.
    /// </summary>
    private static int AsInt(DataRow r, string col) =>
        Has(r, col) && r[col] is not null and not DBNull &&
        int.TryParse(Convert.ToString(r[col], CultureInfo.InvariantCulture),
                     NumberStyles.Integer, CultureInfo.InvariantCulture, out var v)
            ? v : 0;

    /// <summary>
    /// Parsing with the invariant culture means "0.25" gives 0.25 whatever the thread culture is.
    /// </summary>
    private static double AsDouble(DataRow r, string col) =>
        Has(r, col) && r[col] is not null and not DBNull &&
        double.TryParse(Convert.ToString(r[col], CultureInfo.InvariantCulture),
                        NumberStyles.Float, CultureInfo.InvariantCulture, out var v)
            ? v : 0.0;

    private static string AsString(DataRow r, string col) =>
        Has(r, col)
            ? (Convert.ToString(r[col], CultureInfo.InvariantCulture) ?? string.Empty).Trim()
            : string.Empty;

    /// <summary>
    /// Rounds, then formats with exactly six decimals using the invariant culture; for example,
    /// 1.0/3 gives "0.333333" and 0.5 gives "0.500000".
    /// </summary>
    private static string Fixed6(double value) =>
        Math.Round(value, 6).ToString("F6", CultureInfo.InvariantCulture);
}
