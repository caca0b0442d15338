/*
 * Runs NetWeaverCLI.dll as a child process for each request and checks the responses of the
 * process, model-inspection, ignore-editing, row-evaluation and document commands, plus their
 * error messages. Run returns the exit code, the parsed response and everything written to
 * standard error; Ok further demands Success and exit code 0 and returns the response. Several
 * tests write files (in.arrow, out.arrow, edited.nw2, cleared.nw2, pi.nw2) into the test output
 * folder, which is also the child's working directory, so relative paths in requests resolve
 * there.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;
using Apache.Arrow;
using Apache.Arrow.Ipc;
using NetWeaver2.Engine;

/// <summary>
/// Each command through the program's Main: one request on standard input, one response line out.
/// Values are those of the sample model (see SampleModel) worked out by hand.
/// </summary>
[Collection("Session")]
public class CommandTests
{
    /// <summary>
    /// The CLI assembly, the sample request data and every file these tests write all sit in this
    /// folder.
    /// </summary>
    static readonly string Dir = AppContext.BaseDirectory;

    static (int code, JsonElement response, string errors) Run(object request)
    {
        // DOTNET_HOST_PATH, when set, names the host running the tests; otherwise "dotnet" is
        // looked up on the path. Setting the working directory makes relative request paths such
        // as "out.arrow" land in Dir.
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", Path.Combine(Dir, "NetWeaverCLI.dll"))
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Dir
        };
        using var process = Process.Start(start)!;
        // A string is written as it stands; serializing it would wrap the already-built JSON in
        // quotes and send a JSON string instead of an object.
        process.StandardInput.Write(request is string s ? s : JsonSerializer.Serialize(request));
        // Closing standard input ends the stream, so the CLI's read of the request can finish.
        process.StandardInput.Close();
        // Standard error is drained in the background while standard output is read, so neither
        // pipe can fill and stall the child while the test waits on the other.
        var errors = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // The whole of standard output is parsed as one JSON document, so any other text printed
        // there would make the parse throw.
        return (process.ExitCode, JsonDocument.Parse(output).RootElement, errors.Result);
    }

    static JsonElement Ok(object request)
    {
        var (code, response, _) = Run(request);
        // The response text is the failure message, so a failing command shows its error.
        Assert.True(response.GetProperty("Success").GetBoolean(), response.ToString());
        Assert.Equal(0, code);
        return response;
    }

    /// <summary>
    /// Parameters stays null when not given and is serialized as null; the model defaults to the
    /// sample model file.
    /// </summary>
    static object Request(string command, object? parameters = null, string model = SampleModel.File) =>
        new { Command = command, ModelFilePath = model, Parameters = parameters };

    /// <summary>
    /// JsonElement.ToString gives a string's value without quotes and a number's JSON text, so
    /// names compare as plain comma-joined text.
    /// </summary>
    static string Names(JsonElement array, string property = "name") =>
        string.Join(",", array.EnumerateArray().Select(e => e.GetProperty(property).ToString()));

    /// <summary>
    /// Numbers appear as their JSON text, so an integral score prints as "1" and a fraction as
    /// "0.25".
    /// </summary>
    static string Row(JsonElement row, params string[] columns) =>
        string.Join(" ", columns.Select(c => row.GetProperty(c).ToString()));

    [Fact]
    public void Process_SampleRequest_ScoresEachRowWithDissatisfaction()
    {
        // The README's sample request. Row 1: Depth 80, Slope 5 make the AND 1; Depth plus slope
        // 85 > 60 makes the OR 1. Row 2 lacks Depth (its holder 0, dissatisfaction 1): AND of 0 and
        // 1 = 0 + (0+1)/2 * (0.5 - 0) = 0.25, dissatisfaction (1+0)/2; the OR takes the sum's
        // holder, 0 with the same 0.5. Row 3: Depth 30 fails (-1, fatal for the AND); forest is 1.
        var request = JsonNode.Parse(File.ReadAllText(Path.Combine(Dir, "data/netweaver/process-request.json")))!;
        // The sample request's own model path is replaced so the child loads the test's sample
        // model.
        request["ModelFilePath"] = SampleModel.File;
        var (code, response, errors) = Run(request.ToJsonString());

        Assert.Equal(0, code);
        var rows = response.GetProperty("ResultJson").EnumerateArray().ToList();
        string[] columns = { "RowID", "nw_deep_and_gentle", "nw_deep_and_gentle__dd", "nw_accessible", "nw_accessible__dd" };
        // Columns are row ID, each goal's score and its "__dd" dissatisfaction.
        Assert.Equal("1 1 0 1 0", Row(rows[0], columns));
        Assert.Equal("2 0.25 0.5 0 0.5", Row(rows[1], columns));
        Assert.Equal("3 -1 0 1 0", Row(rows[2], columns));
        Assert.Equal("grass", rows[1].GetProperty("cover").GetString());
        // Progress goes to standard error; after the last of three rows it reads 3 of 3 at 100.
        Assert.Contains("PROGRESS:3/3:100", errors);
    }

    [Fact]
    public void Process_ArrowInAndOut_WithSelectedTopicPrefixAndSchema2()
    {
        // The column names differ from the model's variable names, so the request must map them;
        // slope is stored as Int32 and depth as double.
        var schema = new Schema.Builder()
            .Field(f => f.Name("soil_depth").DataType(Apache.Arrow.Types.DoubleType.Default))
            .Field(f => f.Name("slope_pct").DataType(Apache.Arrow.Types.Int32Type.Default))
            .Field(f => f.Name("cover").DataType(Apache.Arrow.Types.StringType.Default)).Build();
        var batch = new RecordBatch(schema, new IArrowArray[]
        {
            new DoubleArray.Builder().Append(80).Append(30).Build(),
            new Int32Array.Builder().Append(5).Append(20).Build(),
            new StringArray.Builder().Append("grass").Append("grass").Build()
        }, 2);
        using var input = new MemoryStream();
        using (var writer = new ArrowStreamWriter(input, schema, leaveOpen: true))
        {
            writer.WriteRecordBatch(batch);
            writer.WriteEnd();
        }
        // The same bytes are saved for the second request, which reads them back by relative path.
        File.WriteAllBytes(Path.Combine(Dir, "in.arrow"), input.ToArray());
        // The prefix "Site-" shows up in the output as "site_", as the column names asserted below
        // show; selecting only accessible leaves the other goal out.
        var parameters = new Dictionary<string, object>
        {
            ["selected_topics"] = new[] { "accessible" },
            ["output_column_prefix"] = "Site-",
            ["output_schema_version"] = 2,
            ["field_mappings"] = new[]
            {
                new { source_column = "soil_depth", target_variable = "Depth" },
                new { source_column = "slope_pct", target_variable = "Slope" },
                new { source_column = "cover", target_variable = "cover" }
            }
        };

        // Arrow base64 in, Arrow file out; then the Arrow file in, Arrow inline out.
        var toFile = Ok(new { Command = "process", ModelFilePath = SampleModel.File, DataArrowBase64 = Convert.ToBase64String(input.ToArray()), ResultArrowFilePath = "out.arrow", Parameters = parameters });
        // With no result file path, the Arrow result comes back inline as base64.
        var inline = Ok(new { Command = "process", ModelFilePath = SampleModel.File, DataArrowFilePath = "in.arrow", Parameters = parameters });

        // When the result goes to a file, the inline field is present but null.
        Assert.Equal(JsonValueKind.Null, toFile.GetProperty("ResultArrowBase64").ValueKind);
        // Both the file and the inline result must pass the same checks.
        foreach (byte[] bytes in new[] { File.ReadAllBytes(Path.Combine(Dir, "out.arrow")), Convert.FromBase64String(inline.GetProperty("ResultArrowBase64").GetString()!) })
        {
            using var reader = new ArrowStreamReader(new MemoryStream(bytes));
            var result = reader.ReadNextRecordBatch();
            // Accessible: 80 + 5 = 85 > 60 gives 1; 30 + 20 = 50 fails (-1) and grass fails (-1).
            Assert.Equal(new double?[] { 1, -1 }, ((DoubleArray)result.Column("site_accessible")).ToArray());
            // The "__dd" column is the dissatisfaction; both rows have none.
            Assert.Equal(new double?[] { 0, 0 }, ((DoubleArray)result.Column("site_accessible__dd")).ToArray());
            // GetFieldIndex returns -1 for a missing column: the unselected goal gets no output
            // column.
            Assert.Equal(-1, result.Schema.GetFieldIndex("site_deep_and_gentle"));
        }
    }

    [Fact]
    public void Process_ReadsEveryArrowBatch_AndKeysFirstSeenInALaterJsonRow()
    {
        // Same schema as the previous test, but each row is written as its own batch, so a reader
        // that stopped after the first batch would lose the second row.
        var schema = new Schema.Builder()
            .Field(f => f.Name("soil_depth").DataType(Apache.Arrow.Types.DoubleType.Default))
            .Field(f => f.Name("slope_pct").DataType(Apache.Arrow.Types.Int32Type.Default))
            .Field(f => f.Name("cover").DataType(Apache.Arrow.Types.StringType.Default)).Build();
        using var input = new MemoryStream();
        using (var writer = new ArrowStreamWriter(input, schema, leaveOpen: true))
        {
            // One row a batch: accessible gives 1 for 80 + 5 and -1 for 30 + 20 on grass.
            foreach (var (depth, slope) in new[] { (80.0, 5), (30.0, 20) })
                writer.WriteRecordBatch(new RecordBatch(schema, new IArrowArray[]
                {
                    new DoubleArray.Builder().Append(depth).Build(),
                    new Int32Array.Builder().Append(slope).Build(),
                    new StringArray.Builder().Append("grass").Build()
                }, 1));
            writer.WriteEnd();
        }
        // The same mappings are reused by the JSON request further down.
        var mappings = new
        {
            field_mappings = new[]
            {
                new { source_column = "soil_depth", target_variable = "Depth" },
                new { source_column = "slope_pct", target_variable = "Slope" },
                new { source_column = "cover", target_variable = "Cover" }
            }
        };
        // No result path and no result_format are given, and the result is read from the inline
        // base64 field.
        var arrow = Ok(new { Command = "process", ModelFilePath = SampleModel.File, DataArrowBase64 = Convert.ToBase64String(input.ToArray()), Parameters = mappings });
        using var reader = new ArrowStreamReader(new MemoryStream(Convert.FromBase64String(arrow.GetProperty("ResultArrowBase64").GetString()!)));
        // Only the first output batch is read, and it holds both rows, so the rows of both input
        // batches end up in it.
        Assert.Equal(new double?[] { 1, -1 }, ((DoubleArray)reader.ReadNextRecordBatch().Column("nw_accessible")).ToArray());

        // The first row has no soil_depth, so its depth is missing as in the sample's row 2.
        var json = Ok(new
        {
            Command = "process", ModelFilePath = SampleModel.File, Parameters = new { result_format = "json", mappings.field_mappings },
            DataJson = new object[] { new { RowID = 1, slope_pct = 5, cover = "grass" }, new { RowID = 2, soil_depth = 80, slope_pct = 5, cover = "grass" } }
        });
        // Row 1 has no soil_depth, yet row 2's soil_depth still binds to Depth, giving 1 with no
        // dissatisfaction.
        var rows = json.GetProperty("ResultJson").EnumerateArray().ToList();
        Assert.Equal("1 0.25 0.5", Row(rows[0], "RowID", "nw_deep_and_gentle", "nw_deep_and_gentle__dd"));
        Assert.Equal("2 1 0", Row(rows[1], "RowID", "nw_deep_and_gentle", "nw_deep_and_gentle__dd"));
    }

    [Fact]
    public void ValidateModel_CountsGoalsAndVariables()
    {
        // The message counts the sample model's two goals and three variables.
        Assert.Equal("Model 'Site suitability' is valid: 2 goals, 3 variables", Ok(Request("validate_model")).GetProperty("Message").GetString());
    }

    [Fact]
    public void GetModelInfo_ListsGoalsAndVariables()
    {
        var info = Ok(Request("get_model_info")).GetProperty("ModelInfo");
        // Name and group count are joined into one string, so one assertion checks both.
        Assert.Equal("Site suitability 1", info.GetProperty("Name") + " " + info.GetProperty("group_count"));
        Assert.Equal("Deep and gentle,Accessible", Names(info.GetProperty("goals")));
        Assert.Equal("Depth,Slope,Cover", Names(info.GetProperty("variables")));
    }

    [Fact]
    public void GetTopicTree_GroupThenItsGoals()
    {
        var tree = Ok(Request("get_topic_tree")).GetProperty("ModelInfo").GetProperty("tree");
        // Each entry is ID:ParentID:Name; the group has parent 0 and both goals sit under group 1.
        Assert.Equal("1:0:Site 2:1:Deep and gentle 3:1:Accessible",
            string.Join(" ", tree.EnumerateArray().Select(e => $"{e.GetProperty("ID")}:{e.GetProperty("ParentID")}:{e.GetProperty("Name")}")));
    }

    [Fact]
    public void GetTopicVariables_VariablesUnderTheTopic()
    {
        // Accessible = OR(Cover, Depth plus slope), and the calculated variable adds Depth and Slope.
        var info = Ok(Request("get_topic_variables", new { topics = new[] { "Accessible" } })).GetProperty("ModelInfo");
        // Depth and Slope are reached only through the calculated variable, yet they are listed
        // with Cover.
        Assert.Equal(new[] { "Cover", "Depth", "Slope" }, info.GetProperty("variables").EnumerateArray().Select(e => e.GetString()));
    }

    [Fact]
    public void GetModelSummary_TopicsAndDataLinks()
    {
        var summary = Ok(Request("get_model_summary")).GetProperty("ModelInfo").GetProperty("summary");
        Assert.Equal("topic://accessible,topic://deep-and-gentle,topic://depth-plus-slope,topic://site", Names(summary.GetProperty("topics"), "id"));
        Assert.Equal("dl://cover,dl://depth,dl://slope", Names(summary.GetProperty("data_links"), "id"));
    }

    [Fact]
    public void GetEditableNodes_SortedByTypeAndName()
    {
        var nodes = Ok(Request("get_editable_nodes")).GetProperty("ModelInfo").GetProperty("nodes");
        // The calculated variable comes first, then the two goals, then the three variables, each
        // group in name order.
        Assert.Equal("Depth plus slope,Accessible,Deep and gentle,Cover,Depth,Slope", Names(nodes));
    }

    [Fact]
    public void SetNodeIgnore_FlagSurvivesSaveAndReload_AliasClearsIt()
    {
        string edited = Path.Combine(Dir, "edited.nw2"), cleared = Path.Combine(Dir, "cleared.nw2");
        // One node changes; "Nope" matches no node and is reported rather than failing the
        // command.
        var info = Ok(Request("set_node_ignore", new { ignore_nodes = new[] { "Accessible", "Nope" }, output_path = edited })).GetProperty("ModelInfo");
        Assert.Equal("1 Nope", info.GetProperty("changed") + " " + string.Join(",", info.GetProperty("not_found_nodes").EnumerateArray()));
        // After the edit, the returned summary no longer lists the accessible topic.
        Assert.Equal("topic://deep-and-gentle,topic://depth-plus-slope,topic://site", Names(info.GetProperty("model_summary").GetProperty("topics"), "id"));

        // Loads a saved model and reads Accessible's persistent_ignore flag, so the flag is
        // checked after a save and reload.
        bool Ignored(string model) => Ok(Request("get_editable_nodes", model: model)).GetProperty("ModelInfo").GetProperty("nodes")
            .EnumerateArray().Single(n => n.GetProperty("name").GetString() == "Accessible").GetProperty("persistent_ignore").GetBoolean();
        Assert.True(Ignored(edited));
        // The plural command name is accepted too; it reads the edited file and writes the cleared
        // one.
        Ok(Request("set_node_ignores", new { clear_nodes = new[] { "Accessible" }, output_path = cleared }, edited));
        Assert.False(Ignored(cleared));
    }

    [Fact]
    public void GetNodeNetwork_TopicNetworkWithDataFields()
    {
        var info = Ok(Request("get_node_network", new { topic_name = "Deep and gentle" })).GetProperty("ModelInfo");
        // Each node prints as name:label:children, where children are positions in this same list:
        // the goal at 0 points to the AND at 1, which points to Depth at 2 and Slope at 3.
        Assert.Equal("Deep and gentle:Deep and gentle:1 AND:AND:2,3 Depth:Depth: Slope:Slope:",
            string.Join(" ", info.GetProperty("nodes").EnumerateArray().Select(n =>
                $"{n.GetProperty("name")}:{n.GetProperty("label")}:{string.Join(",", n.GetProperty("children").EnumerateArray())}")));
        // Depth, third in the list, reports the data column it is linked to.
        Assert.Equal("soil_depth", info.GetProperty("nodes")[2].GetProperty("db_field").GetString());
    }

    [Fact]
    public void GetNodeNetwork_LabelsPiNodes()
    {
        // Builds a model in memory: a calculated variable whose equation gets a PI node. The node
        // returned by CreateNode is discarded, since attaching it to the equation is left to the
        // node's constructor.
        var engine = new NetWeaverEngine();
        var pi = new DCalcedVarNode(engine.KB, "Half turn");
        engine.KB.AddObject(pi);
        TCreateNode.CreateNode(NW_NodeCodes.__PI, pi.Equation());
        string file = Path.Combine(Dir, "pi.nw2");
        // The model must save before the CLI can load it from the file.
        Assert.True(engine.SaveModel(file));

        var nodes = Ok(Request("get_node_network", new { topic_name = "Half turn" }, file)).GetProperty("ModelInfo").GetProperty("nodes");
        // The third node in the network is the PI node; its type name and its label are both
        // reported.
        Assert.Equal("DPiNode PI", nodes[2].GetProperty("type") + " " + nodes[2].GetProperty("label"));
    }

    [Fact]
    public void EvaluateRow_MissingDepthMappingsAndIgnoreOverride()
    {
        // Depth (through its data link soil_depth) is null and Cover absent: the AND of 0 and 1 gives
        // 0.25; the OR of Cover (no data, 0) and the sum (no value, 0) gives 0. Slope comes through
        // the field mapping.
        var info = Ok(Request("evaluate_row", new
        {
            row = new { soil_depth = (double?)null, slope = 5 },
            field_mappings = new { Slope = "slope" },
            ignore_overrides = new { Accessible = new { persistent = true }, Nope = new { persistent = true } },
            topic_name = "Deep and gentle"
        })).GetProperty("ModelInfo");

        var nodes = info.GetProperty("nodes");
        // Values are read by node name from the "nodes" object.
        Assert.Equal("0.25 0 5 0", $"{nodes.GetProperty("Deep and gentle")} {nodes.GetProperty("Accessible")} {nodes.GetProperty("Slope")} {nodes.GetProperty("Site")}");
        // Nodes that got no data are listed by name.
        Assert.Equal("Depth plus slope,Depth,Cover", string.Join(",", info.GetProperty("no_data").EnumerateArray()));
        // Cover has neither a mapping nor a column in the row.
        Assert.Equal("Cover", info.GetProperty("inputs_unresolved")[0].GetString());
        // Accessible exists and is ignored; "Nope" is returned unresolved instead of causing an
        // error.
        Assert.Equal("Accessible|Nope", info.GetProperty("ignored_nodes")[0] + "|" + info.GetProperty("ignore_overrides_unresolved")[0]);
        // These are the values of the focus nodes of the chosen topic, in the order returned.
        Assert.Equal("0.25 0.25 0 1", string.Join(" ", info.GetProperty("focus_nodes").EnumerateArray().Select(n => n.GetProperty("value"))));
    }

    [Fact]
    public void GetDocuments_ModelAndNodeDocsAndHints()
    {
        var info = Ok(Request("get_documents", new { topic_name = "Deep and gentle" })).GetProperty("ModelInfo");
        var model = info.GetProperty("model");
        // The model's hyperlink and the key of its first document are joined into one string.
        Assert.Equal("https://example.org/site overview", model.GetProperty("hyperlink") + " " + model.GetProperty("docs")[0].GetProperty("key"));
        var node = info.GetProperty("nodes").EnumerateArray().Single();
        // The single node returned carries its hint and the text of its first document.
        Assert.Equal("Deep and gentle|At least 50 cm of soil on a slope under 10 %|Thresholds from the soil survey.",
            $"{node.GetProperty("name")}|{node.GetProperty("hint")}|{node.GetProperty("docs")[0].GetProperty("text")}");
    }

    [Fact]
    public void Commands_RejectWhatTheirCodeRejects()
    {
        // Every error case must exit with code 1 and report Success false; the message is returned
        // for comparison.
        string Error(object request)
        {
            var (code, response, _) = Run(request);
            Assert.Equal(1, code);
            Assert.False(response.GetProperty("Success").GetBoolean());
            return response.GetProperty("ErrorMessage").GetString()!;
        }

        Assert.Equal("Unknown command: explode", Error(Request("explode")));
        // With no model path, process gives one message; validate_model gives a message of its
        // own.
        Assert.Equal("No model provided (ModelFilePath required)", Error(new { Command = "process" }));
        Assert.Equal("ModelFilePath required for validation", Error(new { Command = "validate_model" }));
        // A model alone is not enough for process; it also needs input rows.
        Assert.Equal("No input data provided", Error(Request("process")));
        Assert.Equal("get_node_network requires parameters.topic_name", Error(Request("get_node_network")));
        Assert.Equal("evaluate_row requires parameters.row (column -> value map)", Error(Request("evaluate_row")));
        Assert.Equal("Topic 'Nope' not found in model 'Site suitability'", Error(Request("get_documents", new { topic_name = "Nope" })));
        // A mapping whose target is missing from the model fails the whole process request, with
        // the message behind a "Processing error:" prefix.
        Assert.StartsWith("Processing error: NetWeaver input mappings reference variables that were not found in the model: Nope",
            Error(new { Command = "process", ModelFilePath = SampleModel.File, DataJson = new[] { new { a = 1 } },
                Parameters = new { field_mappings = new[] { new { source_column = "a", target_variable = "Nope" } } } }));
    }
}
