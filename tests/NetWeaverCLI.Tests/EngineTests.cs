/*
 * Runs NetWeaverEngine against the sample site model: first over a small table that carries a
 * missing depth, then over 40000 rows with one and four threads, and finally through single-value
 * access and table statistics. Execute and CalculateStatistics read and fill a DataTableDictionary
 * keyed by EMDSTableTypes cast to int, and return null when they succeed. The model must be in
 * engine.KB before any call: it is either built by SampleModel.Build or inflated from the saved
 * file. The class runs in the xUnit "Session" collection, so its tests run one at a time with
 * other classes of that collection.
 */
using System.Data;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using EMDS.API;
using NetWeaver2.Engine;

[Collection("Session")]
public class EngineTests
{
    [Fact]
    public void Execute_TwoThreads_ScoresEveryRow_InputStatsWithoutInfluences()
    {
        // Two threads over three rows means the rows are split, so the statistics checked below
        // must be merged across threads.
        var engine = new NetWeaverEngine { ThreadCount = 2 };
        SampleModel.Build(engine.KB);

        var input = new DataTable("input");
        input.Columns.Add("soil_depth", typeof(double));
        input.Columns.Add("slope_pct", typeof(double));
        input.Columns.Add("cover", typeof(string));
        // Row 1: Depth 80 >= 50 and Slope 5 < 10 give deep 1, and Depth plus slope 85 > 60 gives
        // open 1; row 3: 30 and 20 fail both tests (deep -1), but forest gives open 1.
        input.Rows.Add(80, 5, "grass");
        input.Rows.Add(DBNull.Value, 5, "grass");
        input.Rows.Add(30, 20, "forest");
        DataTable Results(string name)
        {
            var table = new DataTable(name);
            table.Columns.Add("deep", typeof(double));
            table.Columns.Add("open", typeof(double));
            return table;
        }
        // No influences table is supplied, which is what leaves input_stats empty at the end.
        var tables = new DataTableDictionary
        {
            [(int)EMDSTableTypes.input] = input,
            [(int)EMDSTableTypes.results_normalized] = Results("xx"),
            [(int)EMDSTableTypes.results_dd] = Results("dd"),
            [(int)EMDSTableTypes.input_stats] = new DataTable("input stats"),
            [(int)EMDSTableTypes.results_stats] = new DataTable("results stats")
        };
        // Binds a knowledge-base topic name to a column, and marks it as either input or output.
        EMDSParameter Topic(string name, string column, bool isInput) =>
            new EMDSParameter_NWTopic(engine.KB, name) { ColumnName = column, IsInput = isInput, IsOutput = !isInput };
        var parameters = new EMDSParameters
        {
            Topic("Depth", "soil_depth", true), Topic("Slope", "slope_pct", true), Topic("Cover", "cover", true),
            Topic("Deep and gentle", "deep", false), Topic("Accessible", "open", false)
        };

        Assert.Null(engine.Execute(parameters, tables));

        // As for the sample request: row 2 lacks Depth.
        string Column(int key, string column) => string.Join(" ", tables[key].Rows.Cast<DataRow>().Select(r => r[column]));
        // The normalized and dd tables hold one value per input row, in input order, joined here
        // with spaces.
        Assert.Equal("1 0.25 -1", Column((int)EMDSTableTypes.results_normalized, "deep"));
        Assert.Equal("0 0.5 0", Column((int)EMDSTableTypes.results_dd, "deep"));
        Assert.Equal("1 0 1", Column((int)EMDSTableTypes.results_normalized, "open"));
        Assert.Equal("0 0.5 0", Column((int)EMDSTableTypes.results_dd, "open"));
        // Output statistics gathered over both threads: deep ranges -1..1 with mean 0.25 / 3.
        DataRow deepStats = tables[(int)EMDSTableTypes.results_stats].Rows[0];
        // Mean of deep is (1 + 0.25 - 1) / 3 = 0.25 / 3, about 0.0833.
        Assert.Equal((-1.0, 1.0, 0.25 / 3), ((double)deepStats["min"], (double)deepStats["max"], (double)deepStats["mean"]));
        // Input statistics need the influences table, so without it none are gathered.
        Assert.Empty(tables[(int)EMDSTableTypes.input_stats].Rows);
        // Progress reads 100 once Execute has returned.
        Assert.Equal(100, engine.Progress);
    }

    [Fact] // rows were read outside the table's lock, and data quality was written under the row's lock
    public void Execute_FourThreads_GivesTheOneThreadTables()
    {
        // Builds a fresh engine and the same input for each thread count, then returns every
        // output row as text, so the runs can be compared exactly.
        string Run(int threads)
        {
            var engine = new NetWeaverEngine { ThreadCount = threads };
            SampleModel.Build(engine.KB);
            var input = new DataTable("input");
            input.Columns.Add("soil_depth", typeof(double));
            input.Columns.Add("slope_pct", typeof(double));
            input.Columns.Add("cover", typeof(string));
            for (int i = 0; i < 40000; i++)
                input.Rows.Add(i % 7 == 0 ? DBNull.Value : i % 100, i % 13, i % 3 == 0 ? "forest" : "grass");
            var tables = new DataTableDictionary { [(int)EMDSTableTypes.input] = input };
            // results_dq is included here, so the data-quality values are compared across thread
            // counts as well.
            int[] outputs = { (int)EMDSTableTypes.results_normalized, (int)EMDSTableTypes.results_dd, (int)EMDSTableTypes.results_dq };
            foreach (int key in outputs)
            {
                tables[key] = new DataTable();
                tables[key].Columns.Add("deep", typeof(double));
                tables[key].Columns.Add("open", typeof(double));
            }
            EMDSParameter Topic(string name, string column, bool isInput) =>
                new EMDSParameter_NWTopic(engine.KB, name) { ColumnName = column, IsInput = isInput, IsOutput = !isInput };
            Assert.Null(engine.Execute(new EMDSParameters
            {
                Topic("Depth", "soil_depth", true), Topic("Slope", "slope_pct", true), Topic("Cover", "cover", true),
                Topic("Deep and gentle", "deep", false), Topic("Accessible", "open", false)
            }, tables));
            return string.Join("\n", outputs.SelectMany(key => tables[key].Rows.Cast<DataRow>()).Select(r => string.Join(" ", r.ItemArray)));
        }

        // Four threads must reproduce the one-thread tables row for row and value for value.
        Assert.Equal(Run(1), Run(4));
    }

    [Fact]
    public void Values_Statistics()
    {
        var engine = new NetWeaverEngine();
        // The stored model is deflate-compressed, and InflaterInputStream unpacks it before
        // LoadKbFromStream reads it.
        using (var file = new InflaterInputStream(File.OpenRead(Path.Combine(AppContext.BaseDirectory, SampleModel.File))))
            engine.KB.LoadKbFromStream(file, SampleModel.File);

        Assert.True(engine.SetValue("Depth", 80.0) && engine.SetValue("Slope", 5) && engine.SetValue("Cover", "forest"));
        // SetValue returns false for a name the model does not contain.
        Assert.False(engine.SetValue("Nope", 1.0));
        // With 80 and 5, the AND of Depth >= 50 and Slope < 10 gives 1, and the calculated node
        // gives 80 + 5 = 85.
        Assert.Equal((1.0, 85.0, "forest"), ((double)engine.GetValue("Deep and gentle"), (double)engine.GetValue("Depth plus slope"), engine.GetValue("Cover")));
        Assert.True(engine.ClearValue("Cover"));
        Assert.Null(engine.GetValue("Cover"));

        var input = new DataTable();
        input.Columns.Add("a");
        input.Columns.Add("b");
        var weights = new DataTable();
        weights.Columns.Add("w", typeof(double));
        foreach (double w in new[] { 1.0, 3.0, 2.0 })
        {
            // Three empty input rows in two untyped columns, with weights 1, 3 and 2.
            input.Rows.Add(input.NewRow());
            weights.Rows.Add(w);
        }
        var stats = new DataTable();
        foreach (string name in new[] { "RowCount", "ColumnCount", "HighestWeightedRow" })
            stats.Columns.Add(name, typeof(int));
        Assert.Null(engine.CalculateStatistics(new DataTableDictionary
        {
            [(int)EMDSTableTypes.input] = input, [(int)EMDSTableTypes.weights] = weights, [(int)EMDSTableTypes.results_stats] = stats
        }));
        // RowCount 3 and ColumnCount 2 come from the input table, and HighestWeightedRow is 1, the
        // zero-based index of weight 3.0.
        Assert.Equal("3 2 1", string.Join(" ", stats.Rows[0].ItemArray));
    }
}
