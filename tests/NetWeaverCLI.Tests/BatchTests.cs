using System.Data;
using EMDS.API;
using NetWeaver2.Engine;

public class BatchTests
{
    [Fact]
    public void Execute_TwoThreads_ScoresEveryRow_InputStatsWithoutInfluences()
    {
        var engine = new NetWeaverEngine { ThreadCount = 2 };
        Stream saved = new MemoryStream();
        SampleModel.Build().SaveKbToStream(ref saved);
        saved.Position = 0;
        engine.KB.ReadBin(saved);

        var input = new DataTable("input");
        input.Columns.Add("soil_depth", typeof(double));
        input.Columns.Add("slope_pct", typeof(double));
        input.Columns.Add("cover", typeof(string));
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
        var tables = new DataTableDictionary
        {
            [(int)EMDSTableTypes.input] = input,
            [(int)EMDSTableTypes.results_normalized] = Results("xx"),
            [(int)EMDSTableTypes.results_dd] = Results("dd"),
            [(int)EMDSTableTypes.input_stats] = new DataTable("input stats"),
            [(int)EMDSTableTypes.results_stats] = new DataTable("results stats")
        };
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
        Assert.Equal("1 0.25 -1", Column((int)EMDSTableTypes.results_normalized, "deep"));
        Assert.Equal("0 0.5 0", Column((int)EMDSTableTypes.results_dd, "deep"));
        Assert.Equal("1 0 1", Column((int)EMDSTableTypes.results_normalized, "open"));
        Assert.Equal("0 0.5 0", Column((int)EMDSTableTypes.results_dd, "open"));
        // Output statistics gathered over both threads: deep ranges -1..1 with mean 0.25 / 3.
        DataRow deepStats = tables[(int)EMDSTableTypes.results_stats].Rows[0];
        Assert.Equal((-1.0, 1.0, 0.25 / 3), ((double)deepStats["min"], (double)deepStats["max"], (double)deepStats["mean"]));
        // Input statistics need the influences table, so without it none are gathered.
        Assert.Empty(tables[(int)EMDSTableTypes.input_stats].Rows);
        Assert.Equal(100, engine.Progress);
    }
}
