using NetWeaver2.Engine;

/// <summary>
/// The sample model of tests/data/netweaver/site.nw2 (built into a NetWeaverEngine's KB and written
/// with its SaveModel), made with the engine's own classes:
/// goal "Deep and gentle" = AND(Depth >= 50, Slope < 10); goal "Accessible" = OR(Cover = forest,
/// "Depth plus slope" > 60), where "Depth plus slope" is calculated as Depth + Slope; group "Site"
/// holds both goals. Depth, Slope and Cover link to the columns soil_depth, slope_pct and cover.
/// </summary>
static class SampleModel
{
    public const string File = "data/netweaver/site.nw2";

    public static void Build(DKnowledgeBase kb)
    {
        kb.SetName("Site suitability");
        kb.SetHyperlink("https://example.org/site");
        kb.SetDoc("overview", "", "Scores sites for planting.");
        DSimpleVarNode depth = Var(kb, "Depth", "soil_depth"), slope = Var(kb, "Slope", "slope_pct"), cover = Var(kb, "Cover", "cover");

        var sum = new DCalcedVarNode(kb, "Depth plus slope");
        kb.AddObject(sum);
        DNode add = TCreateNode.CreateNode(NW_NodeCodes.__ADD, sum.Equation());
        Holder(add, depth, null);
        Holder(add, slope, null);

        var deep = new DGoalNode(kb, "Deep and gentle");
        kb.AddObject(deep);
        deep.SetHint("At least 50 cm of soil on a slope under 10 %");
        deep.SetDoc("citation", "", "Thresholds from the soil survey.");
        DNode and = TCreateNode.CreateNode(NW_NodeCodes.__AND, deep);
        Holder(and, depth, ">= 50");
        Holder(and, slope, "< 10");

        var open = new DGoalNode(kb, "Accessible");
        kb.AddObject(open);
        DNode or = TCreateNode.CreateNode(NW_NodeCodes.__OR, open);
        Holder(or, cover, "= forest");
        Holder(or, sum, "> 60");

        var site = new DGoalGroupNode(kb, "Site");
        kb.AddObject(site);
        ((DProxyNode)TCreateNode.CreateNode(NW_NodeCodes.__GOALH, site)).SetItsBoss(deep);
        ((DProxyNode)TCreateNode.CreateNode(NW_NodeCodes.__GOALH, site)).SetItsBoss(open);
    }

    static DSimpleVarNode Var(DKnowledgeBase kb, string name, string field)
    {
        var v = new DSimpleVarNode(kb, name);
        v.DbLink.fieldname = field;
        kb.AddObject(v);
        return v;
    }

    /// <summary>
    /// A holder of the variable under parent; with an argument it scores that argument of the variable.
    /// </summary>
    static void Holder(DNode parent, DVarNode boss, string? argument)
    {
        var holder = (DProxyNode)TCreateNode.CreateNode(NW_NodeCodes.__VARH, parent);
        holder.SetItsBoss(boss);
        if (argument != null)
            holder.AddArg(new DCrispArgNode(boss, argument));
    }
}
