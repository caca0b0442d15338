using System.Data;
using System.Xml;
using LanleVio;
using VALNEVIKNet;

namespace VALNEVIKNet.Tests;

/// <summary>
/// car.ixrovik: goal "Best car" (HBlockID 5, listed last) weights Cost 60 and Comfort 40 (PVs 0.6 / 0.4).
/// Cost is numeric, k$ worst 50 best 10: PV = (50 - x) / 40. Comfort is shown on the verbal scale
/// High|Medium|Low and rated on the 0..100 "pts" scale: PV = x / 100 (High 1, Medium 0.5, Low 0).
/// Alpha 20 k$ / 50 pts, Beta 40 / 100, Gamma 30 / 0 give
/// 0.6*0.75 + 0.4*0.5 = 0.65, 0.6*0.25 + 0.4*1 = 0.55, 0.6*0.5 + 0 = 0.30.
/// </summary>
public class WdObjectLibraryTests
{
    static readonly string ModelPath = Path.Combine(AppContext.BaseDirectory, "data", "valnevik", "car.ixrovik");
    const string Expected = "Alpha=0.65 Beta=0.55 Gamma=0.3";

    static string Dump(DataTable t) =>
        string.Join("\n", t.Select().Select(r => string.Join("|", r.ItemArray)));

    static string Score(WdObjectLibrary lib)
    {
        Assert.True(lib.SetModelParameters(new Dictionary<string, string> { { "Results_UseExternalAlts", "false" } }));
        Assert.Equal(0, lib.Execute(false).ErrorNumber);
        return string.Join(" ", lib.RetrieveResults().Select().Select(r => $"{r["Name"]}={r["DecisionScore"]}"));
    }

    static XmlDocument ModelXml(Action<XmlDocument> edit)
    {
        var doc = new XmlDocument();
        doc.Load(ModelPath);
        edit(doc);
        return doc;
    }

    static List<EMDSParameter_VALNEVIK> Mapping() => new()
    {
        new(0, "fid", "AltIndex", -1, true, false, 0),
        new(1, "label", "Name", -1, false, true, 0),
        new(2, "cost_k", "Cost", 3, false, false, 0),
        new(3, "comfort", "Comfort", 4, false, false, 0)
    };

    // X: cost PV 1, Low 0 -> 0.6; Y: 0, High 1 -> 0.4; Z: 0.5, Medium 0.5 -> 0.5
    static DataTable Externals()
    {
        var t = new DataTable();
        t.Columns.Add("fid", typeof(int));
        t.Columns.Add("label", typeof(string));
        t.Columns.Add("cost_k", typeof(double));
        t.Columns.Add("comfort", typeof(string));
        t.Rows.Add(101, "X", 10.0, "Low");
        t.Rows.Add(102, "Y", 50.0, "High");
        t.Rows.Add(103, "Z", 30.0, "Medium");
        return t;
    }

    [Fact] // the Stream constructor used to leave IsModelLoaded false
    public void LoadsFromFileXmlDocumentAndStream_AndScoresTheOwnAlternatives()
    {
        using var stream = File.OpenRead(ModelPath);
        var loads = new[]
        {
            new WdObjectLibrary(ModelPath),
            new WdObjectLibrary(ModelXml(_ => { }), "car"),
            new WdObjectLibrary(stream, new List<EMDSParameter_VALNEVIK>())
        };
        foreach (var lib in loads)
        {
            Assert.True(lib.IsModelLoaded);
            Assert.Equal("Car choice", lib.HierarchyName);
            Assert.Equal(Expected, Score(lib));
        }
    }

    [Fact] // with the legacy .valnevik load
    public void SavedModelsLoadAgainWithTheSameTables()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var lib = new WdObjectLibrary(ModelPath);
            Assert.True(lib.SaveModelAsIxrovik(Path.Combine(dir, "a.ixrovik")));
            Assert.True(lib.SaveModelAsValnevik(Path.Combine(dir, "b.valnevik")));
            var ixStream = new MemoryStream();
            var legacyStream = new MemoryStream();
            Assert.True(lib.SaveModelAsIxrovik(ixStream));
            Assert.True(lib.SaveModelAsValnevik(legacyStream));
            ixStream.Position = legacyStream.Position = 0; // the Stream constructor reads from the current position

            string Tables(WdObjectLibrary l) => string.Join("\n#\n", Dump(l.RetrieveLevels()), Dump(l.RetrieveAllCriteria(-1)),
                Dump(l.RetrieveLowestCriteria()), Dump(l.RetrieveLlCriteria()), Dump(l.RetrieveAlternatives()),
                Dump(l.RetrieveAltRawRatings(true)), Dump(l.RetrieveWeights()), l.HierarchyName, l.HierarchyNote, Score(l));
            var original = Tables(lib);
            foreach (var copy in new[]
                     {
                         new WdObjectLibrary(Path.Combine(dir, "a.ixrovik")), new WdObjectLibrary(Path.Combine(dir, "b.valnevik")),
                         new WdObjectLibrary(ixStream, null), new WdObjectLibrary(legacyStream, null)
                     })
            {
                Assert.True(copy.IsModelLoaded, copy.Error.ErrorDescription);
                Assert.Equal(original, Tables(copy));
            }
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact] // the goal is neither block 0 nor the first block, so weights need GoalHBlockID set on load
    public void DescribesTheModel()
    {
        var lib = new WdObjectLibrary(ModelPath);
        Assert.Equal("Goal|Criteria|Cars", string.Join("|", lib.RetrieveLevels().Select().Select(r => r["Name"])));
        Assert.Equal("Cost|3|0.6|Numeric|k$|[10 - 50]\nComfort|4|0.4|Verbal|Comfort|High|Medium|Low",
            string.Join("\n", lib.RetrieveLowestCriteria().Select().Select(r =>
                $"{r["Name"]}|{r["HBlockID"]}|{r["ModelWeights"]}|{r["PrimaryScaleType"]}".Replace("eST_", "") + $"|{r["PrimaryScaleName"]}|{r["ScaleDetails"]}")));
        Assert.Equal("Best car|Cost|Comfort|Alpha|Beta|Gamma", string.Join("|", lib.RetrieveAllCriteria(-1).Select().Select(r => r["Name"])));
        Assert.Equal("Cost|Comfort", string.Join("|", lib.RetrieveLlCriteria().Select().Select(r => r["LCName"])));
        Assert.Equal("Alpha|Beta|Gamma", string.Join("|", lib.RetrieveAlternatives().Select().Select(r => r["AltHBName"])));
        Assert.Equal("Alpha|0|0|20|Medium\nBeta|1|1|40|High\nGamma|2|2|30|Low", Dump(lib.RetrieveAltRawRatings(true)));
        Assert.Equal("00050003|Cost|60|0.6\n00050004|Comfort|40|0.4",
            string.Join("\n", lib.RetrieveWeights().Select().Select(r => $"{r["WeightID"]}|{r["SubCriterion"]}|{r["WeightValue"]}|{r["PriorityValue"]}")));
        Assert.Equal("Name|AltIndex|3__|4__", string.Join("|", lib.GetEmptyMappingTable().Select().Select(r => r["ModelFieldName"])));
        Assert.Equal("Pick a car", lib.HierarchyNote);
        Assert.Equal("LanleVio 6.0e", lib.GetWdObjVersion());
    }

    [Fact]
    public void ContributionsTradeOffsAndSensitivity()
    {
        var lib = new WdObjectLibrary(ModelPath);
        Score(lib);
        int target = 5, level = 1;
        var contributions = lib.RetrieveContributions(ref target, ref level);
        // contribution = PV x accumulated weight, summing to the score
        Assert.Equal("Alpha|0.45|0.2|0.65\nBeta|0.15|0.4|0.55\nGamma|0.3|0|0.3",
            string.Join("\n", contributions.Select().Skip(1).Select(r => $"{r["Alternatives"]}|{r["Cost"]}|{r["Comfort"]}|{r["DecisionScore"]}")));
        target = 1; // an alternative: reset to the goal block and the level below it
        lib.RetrieveContributions(ref target, ref level);
        Assert.Equal((5, 1, 2302), (target, level, lib.Error.ErrorNumber));

        // reference Cost: +1 k$ costs 0.6/40 of score; Comfort makes it up with 0.6/40/0.4*100 = 3.75 pts (sign: lower)
        int reference = 3;
        Assert.Equal("3|Cost|1|k$|1\n4|Comfort|-3.75|Comfort(%)|0.667",
            string.Join("\n", lib.RetrieveTradeOffs(ref reference).Select().Select(r =>
                $"{r["Target Criterion HBlockID"]}|{r["Target Criterion Name"]}|{r["Target Tradeoff Value"]}|{r["Target Tradeoff Units"]}|{r["Relative Weights"]}")));

        // Alpha = 0.5 + 0.25p and Beta = 1 - 0.75p in Cost's PV p cross at p = 0.5 (Cost weight 40 against Comfort 40),
        // 0.1 away from 0.6; likewise for Comfort at 0.5 (Comfort weight 60)
        Assert.Equal("Comfort|0.4|10|Beta|60 pts\nCost|0.6|10|Beta|40 pts",
            string.Join("\n", lib.RetrieveSensitivity(0).Select().Select(r =>
                $"{r["SubCriterion"]}|{r["PriorityValue"]}|{r["Criticality%"]}|{r["UsurperName"]}|{r["CrossOverWeight"]}").OrderBy(x => x)));
    }

    [Fact] // each output row carries its own key (CleanForOutputToEmds used to shift them by a row)
    public void ScoresAnExternalTableMappedByParameters()
    {
        var lib = new WdObjectLibrary(ModelPath);
        Assert.True(lib.UpdateEmdsParameters(Mapping()));
        var scored = lib.ExecuteAgainstDataTable(Externals());
        Assert.Equal("X=0.6 Y=0.4 Z=0.5", string.Join(" ", scored.Select().Select(r => $"{r["DisplayName"]}={r["PriorityScores"]}")));
        Assert.Equal("101|X|0.6\n103|Z|0.5\n102|Y|0.4",
            string.Join("\n", lib.RetrieveResults().Select().Select(r => $"{r["ogc_fid"]}|{r["Name"]}|{r["DecisionScore"]}")));
    }

    [Fact] // ConvertParametersToMappingTable's table now reaches the one-table ExecuteAgainstDataTable
    public void ConvertedParameterMappingIsUsedByExecuteAgainstDataTable()
    {
        var lib = new WdObjectLibrary(ModelPath, Mapping());
        lib.ConvertParametersToMappingTable("ogc_fid");
        var scored = lib.ExecuteAgainstDataTable(Externals());
        Assert.Equal(0, lib.Error.ErrorNumber);
        Assert.Equal("X=0.6 Y=0.4 Z=0.5", string.Join(" ", scored.Select().Select(r => $"{r["DisplayName"]}={r["PriorityScores"]}")));
    }

    [Fact] // a block under two parents passes each parent's share down once
    public void SharedBlockPassesEachParentsShareDownOnce()
    {
        // Goal: Near and Safe 50/50. Near: Ground and Dry 50/50; Safe: Ground alone. Ground weighs
        // 0.25 + 0.5 = 0.75 and splits 50/50 into Soil and Slope; Dry (0.25) leads to Damp.
        var lib = new WdObjectLibrary(Path.Combine(AppContext.BaseDirectory, "data", "valnevik", "shared-block.ixrovik"));
        Assert.Equal("Soil=0.375 Slope=0.375 Damp=0.25",
            string.Join(" ", lib.RetrieveLowestCriteria().Select().Select(r => $"{r["Name"]}={r["ModelWeights"]}")));
    }

    [Fact]
    public void NoModelLoadedIsReported()
    {
        foreach (var lib in new[] { new WdObjectLibrary(new List<EMDSParameter_VALNEVIK>()), new WdObjectLibrary("missing.ixrovik") })
        {
            Assert.False(lib.IsModelLoaded);
            var results = lib.RetrieveResults();
            Assert.Equal((0, 0, 2000), (results.Rows.Count, results.Columns.Count, lib.Error.ErrorNumber));
            Assert.Null(lib.ExecuteAgainstDataTable(Externals()));
        }
    }

    [Fact] // the engine's input checks build their error from an exception that is never thrown (no TargetSite)
    public void EmptyFileNameIsReportedNotThrown()
    {
        var lib = new WdObjectLibrary("");
        Assert.False(lib.IsModelLoaded);
        Assert.Equal((2300, "Problem in call to Public Method UNKNOWN FUNCTION; Error: Model file name was not supplied. (Parameter 'FileName')"),
            (lib.Error.ErrorNumber, lib.Error.ErrorDescription));
    }

    [Fact] // a failed alternatives section fails the load; a pairwise lowest criterion is listed, not thrown
    public void ModelVariants()
    {
        var badAlts = new WdObjectLibrary(ModelXml(d => d.SelectSingleNode("//HBAlternatives/AlternativeCount")!.InnerText = "x"), "bad");
        Assert.Equal((false, 2100), (badAlts.IsModelLoaded, badAlts.Error.ErrorNumber));

        var pairwise = new WdObjectLibrary(ModelXml(d => d.SelectSingleNode("//HBlock[Name='Comfort']/Ratings_Type")!.InnerText = "2"), "pw");
        var comfort = pairwise.RetrieveLowestCriteria().Rows[1];
        Assert.Equal("(pairwise)|", $"{comfort["PrimaryScaleName"]}|{comfort["ScaleDetails"]}");
    }

    [Fact] // "not yet implemented" is -2, and a failing parameter update sets the error it returns false for
    public void ErrorsAreReportedWithTheirOwnCodes()
    {
        var lib = new WdObjectLibrary(ModelPath);
        var notImplemented = lib.Execute(true);
        Assert.Equal((-2, "This function not yet implemented - Load model from stream"), (notImplemented.ErrorNumber, notImplemented.ErrorDescription));
        lib.UpdateEmdsParameters(null);
        Assert.Equal(2300, lib.Error.ErrorNumber);
    }

    [Fact] // an unknown trade-off reference is reset to the first lowest criterion and used
    public void TradeOffsUseTheResetReference()
    {
        var lib = new WdObjectLibrary(ModelPath);
        Score(lib);
        int reference = 99;
        var tradeoffs = lib.RetrieveTradeOffs(ref reference);
        Assert.Equal((3, 2302, 2), (reference, lib.Error.ErrorNumber, tradeoffs.Rows.Count));
    }
}
