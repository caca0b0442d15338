using System.Data;
using EMDS.API;
using NetWeaver2.Engine;

namespace NetWeaver2.Tests;

[Collection("Session")]
public class EngineTests
{
    private static EMDSParameters Parameters()
    {
        var parameters = new EMDSParameters();
        foreach (var name in new[] { "a", "b", "c" })
            parameters.Add(new EMDSParameter { modelTopicName = name, ColumnName = name, IsInput = true });
        foreach (var name in new[] { "G", "H" })
            parameters.Add(new EMDSParameter { modelTopicName = name, ColumnName = name, IsOutput = true });
        return parameters;
    }

    private static DataTable Table(string name, params string[] columns)
    {
        var table = new DataTable(name);
        foreach (var c in columns) table.Columns.Add(c, typeof(double));
        return table;
    }

    [Fact]
    public void ProcessRowWritesResultsAndRejectsUnknownTopics()
    {
        var engine = new NetWeaverEngine();
        KnowledgeBaseTests.Build(engine.KB);
        var bad = new EMDSParameters { new EMDSParameter { modelTopicName = "nope", IsOutput = true } };
        Assert.Equal(EMDSErrorInfo.eeTopicsNotFoundInParameterList, engine.InitDataBindings(bad).ErrorNumber);
        Assert.Null(engine.InitDataBindings(Parameters()));

        var source = Table("input", "a", "b", "c").Rows.Add(2, null, 5);
        var output = Table("out", "G", "H").Rows.Add();
        var dd = Table("dd", "G", "H").Rows.Add();
        var rows = new DataRowDictionary { [1101] = source, [1105] = output, [1106] = dd };
        Assert.Null(engine.ProcessRow(rows));
        Assert.Equal(0.25, (double)output["G"], 10);
        Assert.Equal(1.0, (double)output["H"]);
        Assert.Equal(0.5, (double)dd["G"], 10);
    }
}
