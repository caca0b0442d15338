using System.Text.Json;
using System.Text.Json.Nodes;

namespace CDPCLI.Tests;

public class ProcessCommandTests
{
    static readonly string DataDir = Path.Combine(AppContext.BaseDirectory, "data", "cdpcli");

    /// <summary>Runs the CLI's Main with the request on standard input and parses its output line.</summary>
    static (int Code, JsonElement Response) Run(JsonNode request)
    {
        TextReader stdin = Console.In;
        TextWriter stdout = Console.Out;
        var output = new StringWriter();
        Console.SetIn(new StringReader(request.ToJsonString()));
        Console.SetOut(output);
        try
        {
            var code = (int)typeof(EngineRequest).Assembly.EntryPoint!.Invoke(null, new object[] { Array.Empty<string>() })!;
            return (code, JsonDocument.Parse(output.ToString()).RootElement);
        }
        finally
        {
            Console.SetIn(stdin);
            Console.SetOut(stdout);
        }
    }

    /// <summary>The README sample request, with the model path made absolute.</summary>
    static JsonNode SampleRequest()
    {
        var request = JsonNode.Parse(File.ReadAllText(Path.Combine(DataDir, "process-request.json")))!;
        request["ModelFilePath"] = Path.Combine(DataDir, "site.ixrovik");
        return request;
    }

    [Fact]
    public void Process_ValidatesAndScoresRows()
    {
        var (code, response) = Run(SampleRequest());

        // Goal weights 3:1 give Area 0.75 and Access 0.25. Area is 0..10 ha, so PV = ha / 10;
        // Access High|Medium|Low gives PV 1, 0.5, 0.
        // North 8, High: .75*.8 + .25*1 = .85. East 14 is clamped to 10, Low: .75.
        // South blank becomes 5 (scale average), Medium: .5.
        // West 2, "Poor" becomes Medium (middle item): .75*.2 + .25*.5 = .275.
        Assert.Equal(0, code);
        Assert.True(response.GetProperty("Success").GetBoolean());
        var rows = response.GetProperty("ResultJson").EnumerateArray()
            .Select(r => (r.GetProperty("ogc_fid").GetInt32(), r.GetProperty("DisplayName").GetString(), r.GetProperty("PriorityScores").GetDouble()));
        Assert.Equal(new[] { (1, "North", 0.85), (2, "East", 0.75), (3, "South", 0.5), (4, "West", 0.275) }, rows);
        Assert.Equal(4, response.GetProperty("RowsProcessed").GetInt32());
        Assert.Equal(1, response.GetProperty("UnratedCount").GetInt32());
        Assert.Equal(1, response.GetProperty("UnknownCount").GetInt32());
        Assert.Equal(1, response.GetProperty("OffScaleCount").GetInt32());
    }

    [Fact]
    public void Process_TakesAColumnFirstSeenInALaterRow()
    {
        var request = SampleRequest();
        request["DataJson"]![0]!.AsObject().Remove("area");
        var (code, response) = Run(request);
        Assert.Equal(0, code);
        // North's area is missing and becomes the scale average 5, as South's does: .75*.5 + .25*1.
        Assert.Equal(0.625, response.GetProperty("ResultJson")[0].GetProperty("PriorityScores").GetDouble());
    }

    [Fact]
    public void Process_FailsOnOffScaleUnderRaiseError_AndOnUnknownCommand()
    {
        var request = SampleRequest();
        request["Parameters"]!["validation_settings"] = new JsonObject { ["offscale"] = 0 };
        var (code, response) = Run(request);
        Assert.Equal(1, code);
        Assert.False(response.GetProperty("Success").GetBoolean());
        Assert.Contains("row 2, column 'area': value 14 is outside [0, 10]", response.GetProperty("ErrorMessage").GetString());

        request["Command"] = "score";
        (code, response) = Run(request);
        Assert.Equal(1, code);
        Assert.Equal("Unknown command: score", response.GetProperty("ErrorMessage").GetString());
    }
}
