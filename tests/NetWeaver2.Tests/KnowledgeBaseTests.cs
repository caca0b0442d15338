/*
 * Builds a small NetWeaver knowledge base from the engine's node classes and checks that its goals
 * evaluate row by row. It also checks that the base survives saving and loading through zlib and
 * gzip streams, plus a few single behaviours: fuzzy curves, crisp argument names, legacy text
 * parsing and sorting by value. Build makes the variables, goals and group, registers them with
 * AddObject, then wires arguments and holder nodes under the goals. Row sets or clears the three
 * simple variables, and Eval reads a named node's Evaluate result, so each test sets a row first
 * and then evaluates.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using DorroDex.JalveLia.Stream;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using NetWeaver2.Engine;

namespace NetWeaver2.Tests;

// The engine keeps session state (reading flag, dirt counter) in statics, so these tests do not
// run in parallel.
[Collection("Session")]
public class KnowledgeBaseTests
{
    // Goal G = AND(a "< 5", b on the fuzzy curve (0,-1)-(10,1)); goal H = OR(c ">= 2", s "> 8"),
    // with s = a + b calculated; group T holds G and H.
    internal static DKnowledgeBase Build(DKnowledgeBase? into = null)
    {
        // Passing an existing knowledge base builds the sample into it; otherwise a new one is
        // made and returned.
        var kb = into ?? new DKnowledgeBase();
        kb.SetName("Sample");
        var a = new DSimpleVarNode(kb, "a");
        var b = new DSimpleVarNode(kb, "b");
        var c = new DSimpleVarNode(kb, "c");
        var s = new DCalcedVarNode(kb, "s");
        var g = new DGoalNode(kb, "G");
        var h = new DGoalNode(kb, "H");
        var t = new DGoalGroupNode(kb, "T");
        foreach (DBossNode n in new DBossNode[] { a, b, c, s, g, h, t })
            kb.AddObject(n);
        new DCrispArgNode(a, "< 5");
        new DCrispArgNode(c, ">= 2");
        new DCrispArgNode(s, "> 8");
        // The fuzzy argument takes its name and points from the stream, so it is read here before
        // Hold looks it up as "b good".
        new DFuzzyArgNode(b).ReadBin(FuzzyArg("b good", 0, -1, 10, 1));
        // The addition sits under s's equation, making s = a + b; its two holders carry no
        // argument.
        DNode sum = TCreateNode.CreateNode(NW_NodeCodes.__ADD, s.Equation());
        Hold(sum, a, null);
        Hold(sum, b, null);
        // Under the goals each holder carries the argument that scores its variable: a against "<
        // 5", b against its fuzzy curve.
        DNode and = TCreateNode.CreateNode(NW_NodeCodes.__AND, g);
        Hold(and, a, "< 5");
        Hold(and, b, "b good");
        DNode or = TCreateNode.CreateNode(NW_NodeCodes.__OR, h);
        Hold(or, c, ">= 2");
        Hold(or, s, "> 8");
        ((DProxyNode)TCreateNode.CreateNode(NW_NodeCodes.__GOALH, t)).SetItsBoss(g);
        ((DProxyNode)TCreateNode.CreateNode(NW_NodeCodes.__GOALH, t)).SetItsBoss(h);
        return kb;
    }

    /// <summary>
    /// Creates a variable holder under parent that points at boss; given a name, it also attaches
    /// boss's argument of that name, which must already exist because the lookup is forced
    /// non-null.
    /// </summary>
    private static void Hold(DNode parent, DVarNode boss, string? arg)
    {
        var holder = (DProxyNode)TCreateNode.CreateNode(NW_NodeCodes.__VARH, parent);
        holder.SetItsBoss(boss);
        if (arg != null)
            holder.AddArg(boss.GetArg(arg)!);
    }

    // Fuzzy points are only ever read, so they are written in DFuzzyArgNode.ReadBin's layout.
    private static MemoryStream FuzzyArg(string name, params double[] xy)
    {
        var ms = new MemoryStream();
        ms.WriteString(""); ms.WriteInt(0); ms.WriteInt(0);   // no link, no documents, version
        ms.WriteDouble(1.0); ms.WriteInt(0);                   // weight, version
        ms.WriteInt(0); ms.WriteInt(0);                        // no children, version
        ms.WriteString(name); ms.WriteInt(0);                  // argument name, version
        // The count is of pairs, so (0, -1, 10, 1) writes 2 followed by four doubles.
        ms.WriteInt(xy.Length / 2);
        foreach (double v in xy) ms.WriteDouble(v);
        ms.WriteInt(0);                                        // no text form of the points
        // Rewound so ReadBin starts at the first field.
        ms.Position = 0;
        return ms;
    }

    /// <summary>
    /// Gives a, b and c a value with the EQ operator, or clears one passed as null, so a test can
    /// present a row with missing data.
    /// </summary>
    internal static void Row(DKnowledgeBase kb, double? a, double? b, double? c)
    {
        foreach (var (name, v) in new[] { ("a", a), ("b", b), ("c", c) })
        {
            var node = (DVarNode)kb.GetNamedObject(name);
            if (v == null) node.ClearValue();
            else node.SetValue(new DChoiceItem(v.Value, "", "", NW_ArgumentOperators.EQ));
        }
    }

    internal static double Eval(DKnowledgeBase kb, string name) => kb.GetNamedObject(name).Evaluate();

    [Fact]
    public void EvaluatesGoalsForRowsIncludingMissingData()
    {
        var kb = Build();
        // a=3 true; b=8 on the curve -1 + 2*0.8 = 0.6; AND = 0.6 + (1.6/2)*(0.8 - 0.6) = 0.76.
        // s = 11 > 8, so H is true.
        Row(kb, 3, 8, 1);
        Assert.Equal(0.76, Eval(kb, "G"), 10);
        Assert.Equal(11, Eval(kb, "s"), 10);
        Assert.Equal(1, Eval(kb, "H"));
        // a=7 is false, which is fatal to the AND; c=1 and s=8 are both false.
        Row(kb, 7, 1, 1);
        Assert.Equal(-1, Eval(kb, "G"));
        Assert.Equal(-1, Eval(kb, "H"));
        // b missing: its holder is undetermined (0), AND = 0 + 0.5*(0.5 - 0) = 0.25; half the
        // goal's inputs lack data. s has no value, c=5 makes H true.
        Row(kb, 2, null, 5);
        Assert.Equal(0.25, Eval(kb, "G"), 10);
        Assert.Equal(0.5, kb.GetNamedObject("G").DataDissatisfaction(), 10);
        // A calculated variable with a missing input evaluates to double.MaxValue rather than to a
        // score.
        Assert.Equal(double.MaxValue, Eval(kb, "s"));
        Assert.Equal(1, Eval(kb, "H"));
    }

    [Fact]
    public void SavesThroughZlibAndLoadsBackTheSame()
    {
        var kb = Build();
        var g = kb.GetNamedObject("G");
        // Hint, display name, units and the ignore flag are set so the round trip covers fields
        // beyond the node structure.
        g.SetHint("G hint");
        g.DisplayName.SetOriginal("Goal G");
        kb.GetNamedObject("s").SetUnits("pts");
        kb.GetNamedObject("c").PersistentIgnore = true;

        var file = new MemoryStream();
        // IsStreamOwner is false so disposing the deflater leaves file open for ToArray; Finish
        // writes the compressed tail before that.
        using (var deflater = new DeflaterOutputStream(file) { IsStreamOwner = false })
        {
            // A using variable is read-only and cannot be passed by ref, so the deflater is copied
            // into a local.
            Stream save = deflater;
            kb.SaveKbToStream(ref save);
            deflater.Finish();
        }
        var loaded = new DKnowledgeBase();
        using (var inflater = new InflaterInputStream(new MemoryStream(file.ToArray())))
            loaded.LoadKbFromStream(inflater, "sample.nw2");

        Assert.Equal("Sample", loaded.GetName());
        // Two goals G and H, one calculated s, three simple variables a, b, c and one group T.
        Assert.Equal((2, 1, 3, 1), (loaded.GoalCount(), loaded.CalcCount(), loaded.VarCount(), loaded.GroupCount()));
        Assert.Equal("G hint", loaded.GetNamedObject("G").GetHint());
        Assert.Equal("Goal G", loaded.GetNamedObject("G").GetDisplayName());
        Assert.Equal("pts", loaded.GetNamedObject("s").GetUnits());
        Assert.True(loaded.GetNamedObject("c").PersistentIgnore);
        Assert.False(loaded.GetNamedObject("a").PersistentIgnore);
        // With c ignored, H rests on s alone: true at s = 11, undetermined when s has no value.
        foreach (var k in new[] { kb, loaded })
        {
            Row(k, 3, 8, 1);
            Assert.Equal(0.76, Eval(k, "G"), 10);
            Assert.Equal(1, Eval(k, "H"));
            Row(k, 2, null, 5);
            Assert.Equal(0.25, Eval(k, "G"), 10);
            Assert.Equal(0, Eval(k, "H"));
        }
        // These bytes are still deflate-compressed, so reading them with ReadBin directly must
        // fail as a corrupt file.
        Assert.Throws<NetWeaverCorruptFileException>(() => new DKnowledgeBase().ReadBin(new MemoryStream(file.ToArray())));
    }

    [Fact] // a clean curve used to return 0 (its local result was set only on a recompute)
    public void FuzzyCurveGoalKeepsItsValueWhenEvaluatedAgain()
    {
        var kb = new DKnowledgeBase();
        var flow = new DSimpleVarNode(kb, "Flow");
        var goal = new DGoalNode(kb, "Flow suitable");
        kb.AddObject(flow);
        kb.AddObject(goal);
        // The curve under the goal reads Flow; each coordinate pair holds two constant children
        // whose names are the x and y values.
        var curve = (DProxyNode)TCreateNode.CreateNode(NW_NodeCodes.__FCURVE, goal);
        curve.SetItsBoss(flow);
        // The points give -1 at 0.5, rise to 1 from 2 through 8, and fall back to -1 at 12.
        foreach (var (x, y) in new[] { ("0.5", "-1"), ("2", "1"), ("8", "1"), ("12", "-1") })
        {
            DNode pair = TCreateNode.CreateNode(NW_NodeCodes.__COORPAIR, curve);
            TCreateNode.CreateNode(NW_NodeCodes.__K, pair).SetName(x);
            TCreateNode.CreateNode(NW_NodeCodes.__K, pair).SetName(y);
        }
        // Flow = 3 lies on the flat top of the curve, so the goal scores 1.
        flow.SetValue(new DChoiceItem(3, "", "", NW_ArgumentOperators.EQ));
        Assert.Equal(1, goal.Evaluate());
        // Marking the goal dirty makes the second Evaluate run again, and it must still give 1.
        goal.SetDirty(true);
        Assert.Equal(1, goal.Evaluate());
    }

    [Fact]
    public void CrispArgumentKeepsTheOperatorAfterAnd()
    {
        var kb = new DKnowledgeBase();
        var a = new DSimpleVarNode(kb, "a");
        kb.AddObject(a);
        // The name keeps the whole compound text, including the operator after AND.
        Assert.Equal("> 2 AND < 5", new DCrispArgNode(a, "> 2 AND < 5").GetName());
    }

    [Fact]
    public void LegacyKeywordAfterACommentLineIsRead()
    {
        // The legacy reader takes UTF-16 text; the keyword must still be found after a line
        // starting with #, and ReadBuffer then holds the unquoted name.
        var legacy = new DLegacyStream(new MemoryStream(Encoding.Unicode.GetBytes("# a note\r\n(name \"x\")")));
        Assert.NotEqual(NW_LegacyCodes._BOGUS, legacy.FindKeyWord());
        Assert.Equal("x", legacy.ReadBuffer);
    }

    [Fact]
    public void LegacyPiConstantIsPi()
    {
        var kb = new DKnowledgeBase();
        var s = new DCalcedVarNode(kb, "s");
        kb.AddObject(s);
        // The text begins after the constant keyword, so ReadChunk under _CONST reads only the
        // quoted name and the closing parenthesis.
        var legacy = new DLegacyStream(new MemoryStream(Encoding.Unicode.GetBytes("\"pi\")")));
        s.Equation().ReadChunk(legacy, NW_LegacyCodes._CONST);
        Assert.Equal(NW_NodeCodes.__PI, s.Equation().GetChild(0).ClassID());
        // The expected value is pi to nine decimals, compared exactly.
        Assert.Equal(3.141592654, s.Evaluate());
    }

    [Fact]
    public void OpensAKnowledgeBaseFromAGzippedStream()
    {
        var file = new MemoryStream();
        // leaveOpen true keeps file usable after disposing the gzip stream, which is what writes
        // the gzip trailer.
        using (var gzip = new GZipStream(file, CompressionMode.Compress, true))
        {
            Stream save = gzip;
            Build().SaveKbToStream(ref save);
        }
        // The session opener takes the still-compressed bytes and must decompress them itself
        // before loading.
        var loaded = DSession.OpenKnowledgeBaseFromCompressedStream(new MemoryStream(file.ToArray()));
        Row(loaded, 3, 8, 1);
        Assert.Equal(0.76, Eval(loaded, "G"), 10);
    }

    [Fact]
    public void SortsNodesOnValueInBothDirections()
    {
        var kb = Build();
        // With a=7, b=1 and c=3 the ascending order is b, c, a, and descending must reverse it
        // exactly.
        Row(kb, 7, 1, 3);
        var list = new DBossNodeList();
        foreach (var name in new[] { "b", "a", "c" })
            list.Add(kb.GetNamedObject(name));
        list.SortOnValueAscending();
        Assert.Equal(new[] { "b", "c", "a" }, list.Select(n => n.GetName()));
        list.SortOnValueDescending();
        Assert.Equal(new[] { "a", "c", "b" }, list.Select(n => n.GetName()));
    }
}
