/*
 * Defines the base node of an evaluation tree, which holds an optional ordered child list, a
 * value, a weight and data quality, and reaches its parent through fParent. Queries run in two
 * directions. Antecedent collection, name lookup, resets and the ignore status recurse down
 * through the children. Dependents, the knowledge base and the database link are found by walking
 * up to the first dependent. The tree is loaded and saved both as a parenthesised legacy text
 * stream, parsed keyword by keyword in Read and ReadChunk, and as a binary stream of class codes,
 * weights, version markers and child blocks. A variable holder subclass evaluates its boss and
 * either passes that value through or takes the largest of its argument values.
 */
namespace NetWeaver2.Engine;

using JvNwEnums = global::NetWeaver2.Engine;

using DorroDex.JalveLia.Stream;
using System.Collections.Generic;
using System.IO;


/// <summary>
/// Base tree node. Children live in a lazily created DNodeList that is null whenever the node has
/// no children, so code that walks children either checks for null or goes through ChildrenCount.
/// </summary>
public class DNode : DDocumentObject
{
    /// <summary>
    /// Null until the first AddChild or a binary read with a positive count. RemoveChild sets it
    /// back to null when the last child goes, and so do DisposeChildren and ReleaseChildren.
    /// </summary>
    protected DNodeList fChildren;
    protected DNode fChosenChild;

    /// <summary>
    /// fWeight starts at 1.0 and is this node's share in its parent's weighted sums. fDataQuality
    /// is only returned here, after an Evaluate when u is nonzero, and is assigned by
    /// DVarHolderNode's Evaluate.
    /// </summary>
    protected double fDataQuality, fValue, fWeight;

    public bool DisplayAsNull { get; set; } = false;

    public bool IsConditionalNullOn { get; set; } = false;

    /// <summary>
    /// Passing a parent bonds the new node into that parent's child list right away. With null the
    /// node stays detached and must be bonded later.
    /// </summary>
    public DNode(DNode aParent)
    { 
        u = 0;
        fValue = 0.0;
        fWeight = 1.0;
        fChildren = null;
        fChosenChild = null;
        aParent?.Bond(this);
    }  // DNode

    public DNode ChosenChild { get { return fChosenChild; } }
    /// <summary>
    /// Reading DataQuality can trigger a full Evaluate first; see GetDataQuality.
    /// </summary>
    public double DataQuality { get { return GetDataQuality(); } }
    public double Evaluate_ { get { return Evaluate(); } }
    /// <summary>
    /// The setter forwards to SetIgnore, which does nothing in this base class, so a plain DNode's
    /// Ignore is derived only from its children.
    /// </summary>
    public bool Ignore { get { return GetIgnore(); } set { SetIgnore(value); } }
    public double Value { get { return fValue; } }

    /// <summary>
    /// Duplicates are rejected through Includes, so adding the same child twice leaves one entry
    /// and raises no second changed_struct notification.
    /// </summary>
    public void AddChild(DNode aChild)
    {
        if (fChildren == null) MakeChildren();
        if (!fChildren.Includes(aChild)) {  
          fChildren.Add(aChild);
          Changed(JvNwEnums.NW_ChangeType.changed_struct);
        }
    }  // AddChild

    /// <summary>
    /// Links both directions: the child joins this node's list and records this node as its parent.
    /// UnBond undoes the pair in the reverse order.
    /// </summary>
    public void Bond(DNode aChild)
    {
        AddChild(aChild);
        aChild.AddParent(this);
    }  // Bond

    /// <summary>
    /// Returns -1 both when the node has no children and when aChild is not among them.
    /// </summary>
    public int ChildIndex(DNode aChild)
    {
        return fChildren == null ? -1 : fChildren.IndexOf(aChild);
    }  // ChildIndex

    protected virtual int ChildLimit() //returns 0 if unlimited children
    {
        return 0;
    }  // ChildLimit

    protected virtual int ChildMinimum()  //returns 2 if binaryOpnode, medians, etc...
    {
        return 0;
    }  // ChildMinimum

    public int ChildrenCount()
    {
        return fChildren == null ? 0 : fChildren.Count;
    }  // ChildrenCount

    public override NW_NodeCodes ClassID()
    {
        return NW_NodeCodes.__NODE;
    }  // ClassID

    /// <summary>
    /// Depth-first recursion with no test of its own. The base class adds nothing to aList, so
    /// entries come only from overriding nodes reached during the walk.
    /// </summary>
    public virtual void CollectAntecedents(DBossNodeList aList)
    {
        if (fChildren != null) {
            foreach (DNode NNode in fChildren) {  
                NNode.CollectAntecedents(aList);
            }
        }
    }  // CollectAntecedents

    public virtual void CollectAntecedents(DBossNodeList aList, int anOrder, bool IncludeIngored)
    {
        if (fChildren != null) {
            foreach (DNode NNode in fChildren) {    
                NNode.CollectAntecedents(aList, anOrder, IncludeIngored);
            }
        }
    }  // CollectAntecedents

    /// <summary>
    /// Walks upward through fParent rather than down. A node with no parent ends the walk without
    /// adding anything.
    /// </summary>
    public virtual void CollectDependents(DBossNodeList aList)
    {
        if (fParent != null) fParent.CollectDependents(aList);
    }  // CollectDependents

    public virtual void CollectDependents(DBossNodeList aList, int anOrder, bool IncludeIngored)
    {
        if (fParent != null) fParent.CollectDependents(aList, anOrder, IncludeIngored);
    }  // CollectDependents

    /// <summary>
    /// Collects this node's own names through the base class first, then every child's, so one
    /// sorted dictionary gathers the names of the whole subtree.
    /// </summary>
    public override void CollectDocNames(System.Collections.Generic.SortedDictionary<string, object> aList)
    {
        base.CollectDocNames(aList);
        if (fChildren != null) {
            foreach (DNode NNode in fChildren) NNode.CollectDocNames(aList);
        }
    }  // CollectDocNames

    /// <summary>
    /// Unlike CollectAntecedents, the descent stops at any node whose u is nonzero, so the subtree
    /// below such a node is not visited.
    /// </summary>
    public virtual void CollectFiredAntecedents(DBossNodeList aList)
    {
        if (u == 0 && fChildren != null) {
            foreach (DNode NNode in fChildren) {   
                NNode.CollectFiredAntecedents(aList);
            }
        }
    }  // CollectFiredAntecedents

    /// <summary>
    /// Uses the stored value without evaluating, together with the weighted data dissatisfaction of
    /// the children.
    /// </summary>
    public System.Drawing.Color Color()
    {
        return Color(fValue, DataDissatisfaction());
    }  // Color

    /// <summary>
    /// DSession.gBooleanColorScheme picks the palette, and the node's output type decides how that
    /// scheme is read. For numeric output the legacy and stop-light schemes all collapse to
    /// NonBoolean, and the legend schemes need only a non-null nearest link. For Boolean output
    /// each scheme has its own palette. There the legend schemes fall back to the session class
    /// colors when the link has no colors, and then to black and white. Unknown schemes give black
    /// and white in both branches.
    /// </summary>
    public System.Drawing.Color Color(double x, double dd)
    {
        TDbLinkInfo dbLink;
        System.Drawing.Color ans;
        if (!HasBooleanOutput()) {   //for numerical output from decision node
            switch (DSession.gBooleanColorScheme) {
                case JvNwEnums.NW_ColorSchemes.nwcs_Legacy:
                case JvNwEnums.NW_ColorSchemes.nwcs_StopLightClasses:
                case JvNwEnums.NW_ColorSchemes.nwcs_StopLightRamp:
                    ans = global::NetWeaver2.Engine.NwColors.NonBoolean(x);
                    break;
                case JvNwEnums.NW_ColorSchemes.nwcs_FromLegend:
                    dbLink = NearestDbLink();
                    if (dbLink != null)
                        ans = global::NetWeaver2.Engine.NwColors.Legend(x, 0, dbLink.colors, dbLink.breaks);
                    else
                        ans = global::NetWeaver2.Engine.NwColors.BW();
                    break;
                // The WDD variant differs from nwcs_FromLegend only in passing dd on to Legend;
                // the plain legend scheme passes 0.
                case JvNwEnums.NW_ColorSchemes.nwcs_FromLegendWDD:
                    dbLink = NearestDbLink();
                    if (dbLink != null)
                        ans = global::NetWeaver2.Engine.NwColors.Legend(x, dd, dbLink.colors, dbLink.breaks);
                    else
                        ans = global::NetWeaver2.Engine.NwColors.BW();
                    break;
                case JvNwEnums.NW_ColorSchemes.nwcs_BW:
                    ans = global::NetWeaver2.Engine.NwColors.BW();
                    break;
                default:
                    ans = global::NetWeaver2.Engine.NwColors.BW();
                    break;
            }
        }
        else {  //has Boolean ouput
            switch (DSession.gBooleanColorScheme) {
                case JvNwEnums.NW_ColorSchemes.nwcs_Legacy:
                    ans = global::NetWeaver2.Engine.NwColors.Legacy(x);
                    break;
                case JvNwEnums.NW_ColorSchemes.nwcs_StopLightClasses:
                    ans = global::NetWeaver2.Engine.NwColors.StopLightClasses(x, dd);
                    break;
                case JvNwEnums.NW_ColorSchemes.nwcs_StopLightRamp:
                    ans = global::NetWeaver2.Engine.NwColors.StopLightRamp(x, dd);
                    break;
                case JvNwEnums.NW_ColorSchemes.nwcs_FromLegend:
                    dbLink = NearestDbLink();
                    // A link that exists but has a null or empty colors array counts as missing
                    // here. The numeric branch above only tests the link itself.
                    if ((dbLink?.colors?.Length ?? 0) > 0) {
                        ans = global::NetWeaver2.Engine.NwColors.Legend(x, 0, dbLink.colors, dbLink.breaks);
                    }
                    else  //fallback to session
                    {
                        if ((DSession.gClassColors?.Length ?? 0) > 0) {
                            ans = global::NetWeaver2.Engine.NwColors.Legend(x, 0, DSession.gClassColors,
                                                     DSession.gClassBreaks);
                        }
                        else {
                            ans = global::NetWeaver2.Engine.NwColors.BW();
                        }
                    }

                    break;
                case JvNwEnums.NW_ColorSchemes.nwcs_FromLegendWDD:
                    dbLink = NearestDbLink();
                    if ((dbLink?.colors?.Length ?? 0) > 0) {
                        ans = global::NetWeaver2.Engine.NwColors.Legend(x, dd, dbLink.colors, dbLink.breaks);
                    }
                    else //fallback to session
                    {
                        if ((DSession.gClassColors?.Length ?? 0) > 0) {
                            ans = global::NetWeaver2.Engine.NwColors.Legend(x, dd, DSession.gClassColors,
                                                     DSession.gClassBreaks);
                        }
                        else {
                            ans = global::NetWeaver2.Engine.NwColors.BW();
                        }
                    }
                    break;
                case JvNwEnums.NW_ColorSchemes.nwcs_BW:
                    ans = global::NetWeaver2.Engine.NwColors.BW();
                    break;
                default:
                    ans = global::NetWeaver2.Engine.NwColors.BW();
                    break;
            }
        }  //else has Boolean output
        return ans;
    }  // Color

    /// <summary>
    /// Weighted mean of the children's dissatisfaction values, skipping children that are ignored,
    /// report a negative no-data value or have zero weight. Example: children (d 0.5, w 1) and (d
    /// 1.0, w 3) give (0.5 + 3.0) / 4 = 0.875. With no children, an ignored node, or nothing left
    /// after skipping, the weight sum stays 0 and -1.0 is returned, which a parent then skips in
    /// turn.
    /// </summary>
    public virtual double DataDissatisfaction()
    {
        double ans = -1.0;
        double weightSum = 0.0, weightedSum = 0.0;
        if (fChildren != null && !Ignore) {
            if (fChildren != null) {
                foreach (DNode NNode in fChildren) {
                    if (NNode.Ignore) continue;
                    double d = NNode.DataDissatisfaction();
                    if (d < 0.0) continue;  //no data
                    double w = NNode.Weight();
                    if (w == 0.0)
                        continue;
                    weightedSum += d * w;
                    weightSum += w;
                }  // for
            }
        }

        if (weightSum != 0.0) ans = weightedSum / weightSum;
        // Values just under 1, such as 0.9995, are snapped to exactly 1.0. The -1.0 no-data result
        // is not affected.
        if (ans > 0.999) ans = 1.0;
        return ans;
  }  // DataDissatisfaction

    /// <summary>
    /// Static and constant: every call reports true, whatever the state of any node.
    /// </summary>
    public static bool Dirty()
    {
        return true;
    }  // Dirty

    /// <summary>
    /// Clear runs with OwnsObjects switched on, the opposite setting to ReleaseChildren. The
    /// finally block restores false even if Clear throws, but fChildren is set to null only when
    /// Clear returns normally.
    /// </summary>
    public void DisposeChildren()
    {
        if (fChildren != null) {
            try {
                fChildren.OwnsObjects = true;
                fChildren.Clear();
            }
            finally {
                fChildren.OwnsObjects = false;
            } //finally
        }

        fChildren = null;
    }  // DisposeChildren

    /// <summary>
    /// Base nodes evaluate to 0.0 and leave fValue untouched; DVarHolderNode below overrides this.
    /// </summary>
    public virtual double Evaluate()
    {
        return 0.0;
    }  // Evaluate

    /// <summary>
    /// Pre-order depth-first search by exact, case-sensitive comparison against GetName. This node
    /// is tested before its children, and the first match in child order wins, so with duplicate
    /// names the earliest branch is returned. Null when nothing matches.
    /// </summary>
    public virtual DNode FindAntecedent(string s)
    {
        DNode ans = null;
        if (s == GetName()) {
            ans = this;
        }
        else {
            if (fChildren == null) return ans;
            if (fChildren != null) {
                foreach (DNode NNode in fChildren) {
                    var res = NNode.FindAntecedent(s);
                    if (res != null)
                    {
                        ans = res;
                        break;
                    }
                }
            }
        }
        return ans;
    }  // FindAntecedent

    /// <summary>
    /// Walks up the parent chain. In this base class a node without a parent yields null, so a
    /// detached subtree has no first dependent, no knowledge base and no database link.
    /// </summary>
    public virtual DBossNode FindFirstDependent()
    {
        return fParent == null ? null : fParent.FindFirstDependent();
    }  // FindFirstDependent

    /// <summary>
    /// An equal value is ignored entirely, with no Changed call and u left as it was. A different
    /// value is stored, announced as changed_data, and u is set to 1.
    /// </summary>
    public virtual void ForceValue(double aValue)
    {
        if (fValue != aValue) {
            fValue = aValue;
            Changed(JvNwEnums.NW_ChangeType.changed_data);
            u = 1;
        }
    }  // ForceValue

    public virtual void ForceValue(string s)
    {
        double d = 0.0;
        // Text that LannenoVal cannot parse leaves the value unchanged.
        if (JalveLia.Math.TLannenoMathUtils.LannenoVal(s, ref d)) ForceValue(d);
    }  // ForceValue

    /// <summary>
    /// No bounds check of its own: any index goes to the list's indexer, while a childless node
    /// returns null for every index.
    /// </summary>
    public DNode GetChild(int index)
    {
        return fChildren == null ? null : fChildren[index];
    }  // GetChild

    /// <summary>
    /// When u is nonzero the node is evaluated first so that fDataQuality can be refreshed; the
    /// Evaluate result itself is discarded.
    /// </summary>
    private double GetDataQuality()
    {
        if (u != 0) Evaluate();
        return fDataQuality;
    }  // GetDataQuality

    public override string GetDisplayName()
    {
        return GetName();
    }  // GetDisplayName

    public virtual string GetHint()
    {
        return "";
    }  // GetHint

    /// <summary>
    /// A node with no children is never ignored in this base class. A node with children is ignored
    /// only when every child reports Ignore, checked recursively, and the first child that is not
    /// ignored ends the scan with false.
    /// </summary>
    protected virtual bool GetIgnore()
    {
        bool ans = false;
        if (fChildren != null) {
            if (fChildren != null) {
                foreach (DNode NNode in fChildren) {
                    if (NNode.Ignore) continue;
                    return false;
                }
            }

            ans = true;  //if all of my children are ignored, then I am too
        }

        return ans;
    }  // GetIgnore

    /// <summary>
    /// Impact shrinks multiplicatively on the way up: Influencability times the parent's impact
    /// times this node's share of the parent's weight. Example: weight 2 under a parent whose
    /// non-ignored children weigh 1, 1 and 2 gives Topology 0.5, so a parent impact of 0.8 yields
    /// 0.4. A nonzero u, a missing parent or a non-positive influencability gives 0. aNode is only
    /// handed up the chain; the base version never compares against it.
    /// </summary>
    public virtual double GetImpact(DNode aNode)
    {
        double ans = 0.0;
        if (u != 0 || fParent == null) return ans;
        double aInfluencibility = Influencability();
        if (aInfluencibility > 0.0)
            ans = aInfluencibility * fParent.GetImpact(aNode) * Topology();
        return ans;
    }  // GetImpact

    protected override DKnowledgeBase GetItsKnowledgeBase()
    {
        var firstDependent = FindFirstDependent();
        return firstDependent == null ? null : firstDependent.ItsKnowledgeBase;
    }  // GetItsKnowledgeBase

    /// <summary>
    /// Derives the name from ClassID alone, so a plain DNode reports its class name.
    /// </summary>
    public override string GetName()
    {
        return TNW_ClassName.ClassName(ClassID());
    }  // GetName

    public virtual bool HasBooleanOutput() //does node output true/false?
    {
        return true;
    }  // HasBooleanOutput

    public virtual bool HasHint()
    {
        return false;
    }  // HasHint

    protected virtual double Influencability() //0.0 causes complete break
									  //Use InfluenceNoData to differentialte missing (but otherwise complete) influences
    {
        return 1.0;
    }  // Influencability

    public bool IsChild(DNode aChild)
    {
        return fChildren != null && fChildren.Includes(aChild);
    }  // IsChild

    public virtual bool IsTopNode()
    {
        return false;
    }  // IsTopNode

    private void MakeChildren()
    {
        if (fChildren == null) fChildren = new DNodeList();
    }  // MakeChildren

    /// <summary>
    /// Returns null when there is no first dependent, and Color then uses its fallbacks.
    /// </summary>
    protected virtual TDbLinkInfo NearestDbLink()
    {
        var firstDependent = FindFirstDependent();
        return firstDependent != null ? firstDependent.DbLink : null;
    }  // NearestDbLink

    /// <summary>
    /// Builds a message from this node's name, the text that could not be parsed, the stream's
    /// current line, the legacy function name and, if one is found above this node, the topic. It
    /// always ends by throwing NetWeaverLegacyParseException.
    /// </summary>
    protected void PostReadError(DLegacyStream stream, string theChunk, NW_LegacyCodes chunkType)
    {
        string s;
        DNode top = FindFirstDependent();
        var s1 = $"The node <<{GetName()}>> could not make sense of <<{theChunk}>> near line {stream.LineNumber}!";
        var s2 = $"The function name was: <<{DLegacyCodes.GetFuncName(chunkType)}>>.\r";
        if (top == null)
            s = "The topic name could not be determined.";
        else
            s = $"The topic is:  <<{top.GetName()}>>.";
        throw new NetWeaverLegacyParseException($"{s1}{s2}{s}");
    }  // PostReadError

    /// <summary>
    /// Consumes keywords one at a time until _END closes this node's block, handing each one to
    /// ReadChunk, and a false result from ReadChunk also ends the read. After a million keywords
    /// without _END the stream counts as corrupt and an exception is thrown, which bounds the loop
    /// on damaged input.
    /// </summary>
    public void Read(DLegacyStream stream)
    {
        for (var i = 0; i < 1000000; i++) {	   //some sort of reasonable limit
            var ch = stream.FindKeyWord();
            if (ch == NW_LegacyCodes._END)   //read until the closing parens
                return;
            else {
                if (!ReadChunk(stream, ch))
                    return;
            }  //else
        }

        throw new NetWeaverLegacyParseException("Corrupt file at \"DNode.Read\"");
    }  // Read

    /// <summary>
    /// Field order must mirror WriteBin without its leading class code: base data, weight, a
    /// version marker expected to be 0, then the children. The class code is consumed by whoever
    /// picks the node type to create, as ReadChildrenBin does before calling CreateNode.
    /// </summary>
    public override void ReadBin(Stream stream)
    {
        base.ReadBin(stream);
        fWeight = stream.ReadDouble();
        stream.ReadVersion(0, "DNode.ReadBin");
        ReadChildrenBin(stream);
    }  // ReadBin

    /// <summary>
    /// Reads the count written by WriteChildrenBin, then for each child a class code followed by
    /// that child's own ReadBin, then the trailing version marker. A count of zero or less reads no
    /// children and creates no list. A positive count only presizes the list: the loop never adds
    /// to fChildren itself and gives each created node this node as its parent argument.
    /// </summary>
    public virtual void ReadChildrenBin(Stream stream)
    {
        var count = stream.ReadInt();
        if (count > 0 && fChildren == null) fChildren = new DNodeList { Capacity = count };
        var k = count - 1;
        for (var i = 0; i <= k; i++) {
            var RefNodeClass = (NW_NodeCodes)stream.ReadInt();
             var childNode = global::NetWeaver2.Engine.TCreateNode.CreateNode(RefNodeClass, this);
            childNode.ReadBin(stream);
        }  // for

        stream.ReadVersion(0, "DNode.ReadChildrenBin");
    }  // ReadChildrenBin

    /// <summary>
    /// Dispatches one legacy keyword. Operator and function keywords create the matching modern
    /// node as a child, which then reads its own nested block. Name, link, weight, comment and
    /// explanation keywords set this node's own properties from the stream's read buffer. Anything
    /// unrecognised goes to PostReadError.
    /// </summary>
    public virtual bool ReadChunk(DLegacyStream stream, NW_LegacyCodes chunkType)
    {
        DNode child;
        string nodeText;
        
        double x = 0.0;
        var ans = true;
        switch (chunkType) {
            case NW_LegacyCodes._NEQ:
            case NW_LegacyCodes._MULT:
            case NW_LegacyCodes._ADD:
            case NW_LegacyCodes._SUB:
            case NW_LegacyCodes._DIV:
            case NW_LegacyCodes._LT:
            case NW_LegacyCodes._LE:
            case NW_LegacyCodes._EQQ:
            case NW_LegacyCodes._GT:
            case NW_LegacyCodes._GE:
            case NW_LegacyCodes._ABS:
            case NW_LegacyCodes._ACOS:
            case NW_LegacyCodes._AND:
            case NW_LegacyCodes._ASIN:
            case NW_LegacyCodes._ATAN:
            case NW_LegacyCodes._AVE:
            case NW_LegacyCodes._AVENZ:
            case NW_LegacyCodes._CEIL:
            case NW_LegacyCodes._COS:
            case NW_LegacyCodes._COSH:
            case NW_LegacyCodes._D2R:
            case NW_LegacyCodes._EXP:
            case NW_LegacyCodes._FLOOR:
            case NW_LegacyCodes._IF:
            case NW_LegacyCodes._LN:
            case NW_LegacyCodes._LOG:
            case NW_LegacyCodes._MAX:
            case NW_LegacyCodes._MIN:
            case NW_LegacyCodes._MOD:
            case NW_LegacyCodes._NOT:
            case NW_LegacyCodes._OR:
            case NW_LegacyCodes._PAIR:
            case NW_LegacyCodes._POW:
            case NW_LegacyCodes._R2D:
            case NW_LegacyCodes._SIN:
            case NW_LegacyCodes._SINH:
            case NW_LegacyCodes._SOR:
            case NW_LegacyCodes._SQRT:
            case NW_LegacyCodes._TAN:
            case NW_LegacyCodes._TANH:
            case NW_LegacyCodes._UNION:
            case NW_LegacyCodes._MULT2:
            case NW_LegacyCodes._XOR:
                child = global::NetWeaver2.Engine.TCreateNode.CreateNode(DLegacyCodes.LegacyToModern(chunkType), this);
                child.Read(stream);
                break;
            case NW_LegacyCodes._NULL:
                // A null keyword becomes a Boolean null node under parents that want Boolean
                // children and a calculating null node otherwise, so the same text yields
                // different node types depending on the parent.
                if (WantsBooleanChildren())
                    child = global::NetWeaver2.Engine.TCreateNode.CreateNode(NW_NodeCodes.__NULL, this);
                else
                    child = global::NetWeaver2.Engine.TCreateNode.CreateNode(NW_NodeCodes.__NULLCALC, this);
                child.Read(stream);
                break;
            case NW_LegacyCodes._CURVE:
            case NW_LegacyCodes._GOAL:
            case NW_LegacyCodes._GROUP:
            case NW_LegacyCodes._SWITCH:
                child = global::NetWeaver2.Engine.TCreateNode.CreateNode(DLegacyCodes.LegacyToModern(chunkType), this);
                // These nodes, and the variables below, are registered in stream.Hangers before
                // their own content is read. The cast throws InvalidCastException if the created
                // node is not a DProxyNode.
                stream.Hangers.Add((DProxyNode)child);
                child.Read(stream);
                break;
            case NW_LegacyCodes._CVAR:
            case NW_LegacyCodes._VAR:
                child = global::NetWeaver2.Engine.TCreateNode.CreateNode(DLegacyCodes.LegacyToModern(chunkType), this);
                // Only for files older than version 3: a variable whose first dependent is a goal
                // node has direct comparison turned off. This overrides the default that the
                // DVarHolderNode constructor derived from this parent.
                if (stream.FileVersion < 3) {
                    var firstDependent = FindFirstDependent();
                    if (firstDependent is DGoalNode)
                        ((DVarHolderNode)child).CompareDirectly = false;
                }

                stream.Hangers.Add((DProxyNode)child);
                child.Read(stream);
                break;
            case NW_LegacyCodes._NAME:
                nodeText = stream.ReadBuffer;
                SetName(nodeText);
                break;
            case NW_LegacyCodes._ALIAS:
            case NW_LegacyCodes._LINK:
                nodeText = stream.ReadBuffer;
                SetHyperlink(nodeText);
                break;
            case NW_LegacyCodes._WEIGHT:
                nodeText = stream.ReadBuffer;
                // Text that LannenoVal cannot parse is dropped, and the weight keeps its current
                // value, 1.0 for a freshly created node.
                if (JalveLia.Math.TLannenoMathUtils.LannenoVal(nodeText, ref x)) SetWeight(x);
                break;
            case NW_LegacyCodes._COMMENT:
                nodeText = stream.ReadBuffer;
                // Boss nodes store the comment as their hint. Every other node stores it as the
                // "comment" doc, the same doc that Write emits back as a comment chunk.
                if  (this is DBossNode bossNode)
                    bossNode.SetHint(nodeText);
                else
                    SetDoc("comment", "comment", nodeText);
                break;
            case NW_LegacyCodes._EXPLANATION:
                nodeText = stream.ReadBuffer;
                SetDoc("explanation", "explanation", nodeText);
                break;
            case NW_LegacyCodes._DEFINITION:
            case NW_LegacyCodes._HEADER:
                ReadHeader(stream);
                break;
            case NW_LegacyCodes._CODE:
                ReadCode(stream);
                break;
            case NW_LegacyCodes._NOTE:
                ReadNote(stream);
                break;
            case NW_LegacyCodes._CONST:
                // The constant's text is fetched with ReadMore and matched case-insensitively.
                // Recognised words such as "Pi", "e", "true" or "error" create dedicated constant
                // nodes. Any other text, such as "12.5", becomes a __K node named with the
                // original text, not the lower-cased copy.
                stream.ReadMore();
                nodeText = stream.ReadBuffer;
                switch (nodeText.ToLower()) {
                    case "p":
                    case "¹":
                    case "pi":
                        child = global::NetWeaver2.Engine.TCreateNode.CreateNode(NW_NodeCodes.__PI, this);
                        break;
                    case "e":
                        child = global::NetWeaver2.Engine.TCreateNode.CreateNode(NW_NodeCodes.__E, this);
                        break;
                    case "error":
                        child = global::NetWeaver2.Engine.TCreateNode.CreateNode(NW_NodeCodes.__ERROR, this);
                        break;
                    case "true":
                        child = global::NetWeaver2.Engine.TCreateNode.CreateNode(NW_NodeCodes.__TRUE, this);
                        break;
                    case "undetermined":
                        child = global::NetWeaver2.Engine.TCreateNode.CreateNode(NW_NodeCodes.__UNDETERMINED, this);
                        break;
                    case "false":
                        child = global::NetWeaver2.Engine.TCreateNode.CreateNode(NW_NodeCodes.__FALSE, this);
                        break;
                    default:
                        child = global::NetWeaver2.Engine.TCreateNode.CreateNode(NW_NodeCodes.__K, this);
                        child.SetName(nodeText);
                        break;
                }  // switch
                // Each constant node still reads up to its own closing keyword.
                child.Read(stream);
                break;
            default:
                // PostReadError throws NetWeaverLegacyParseException, which ends the whole read.
                PostReadError(stream, stream.ReadBuffer, chunkType);
                ans = false;
                break;
        }  // switch

        return ans;
    }  // ReadChunk
    
    /// <summary>
    /// Skips every keyword of a code block up to its _END and keeps nothing. The same
    /// million-keyword limit as Read guards against a missing terminator, and overrides can read
    /// the content instead.
    /// </summary>
    protected virtual void ReadCode(DLegacyStream stream)
    {
        var i = 0;
        while (stream.FindKeyWord() != NW_LegacyCodes._END) {
            i++;
            if (i <= 1000000) {
            }    //need a reasonable limit
            else
                throw new NetWeaverLegacyParseException("Corrupt file at \"DNode::ReadCode\"");
        }
    }  // ReadCode

    /// <summary>
    /// Definition and header blocks are discarded the same way as code blocks.
    /// </summary>
    protected virtual void ReadHeader(DLegacyStream stream)
    {
        var i = 0;	//this is a reasonable limit
        while (stream.FindKeyWord() != NW_LegacyCodes._END) {
            i++;
            if (i <= 1000000) {
            }
            else {
                throw new NetWeaverLegacyParseException("Corrupt file at \"DNode::ReadHeader\"");
            }
        }
    }  // ReadHeader

    /// <summary>
    /// Note blocks are discarded the same way as code blocks.
    /// </summary>
    protected virtual void ReadNote(DLegacyStream stream)
    {
        var i = 0;    //need a reasonable limit
        while (stream.FindKeyWord() != NW_LegacyCodes._END) {
            i++;
            if (i <= 1000000) {
            }
            else
                throw new NetWeaverLegacyParseException("Corrupt file at \"DNode::ReadNote\"");
        }
    }  // ReadNote

    /// <summary>
    /// Drops the child list with OwnsObjects turned off, the opposite setting to DisposeChildren.
    /// Either way the node ends up childless, with fChildren null.
    /// </summary>
    public void ReleaseChildren()
    {
        if (fChildren == null) return;
        fChildren.OwnsObjects = false;
        fChildren.Free();
        fChildren = null;
    }  // ReleaseChildren

    /// <summary>
    /// Removing a child that is not in the list still raises changed_create. When the last child
    /// goes the list is set to null, so the node counts as a leaf again for GetIgnore and
    /// DataDissatisfaction.
    /// </summary>
    public void RemoveChild(DNode aChild)
    {
        if (fChildren != null) {
            fChildren.Remove(aChild);
            if (fChildren.Count == 0)
                fChildren = null;
            Changed(JvNwEnums.NW_ChangeType.changed_create);
        }
    }  // RemoveChild

    /// <summary>
    /// Clears the value and chosen child of this node only. It announces changed_data even if both
    /// were already cleared.
    /// </summary>
    public virtual void Reset()
    {
        fValue = 0;
        fChosenChild = null;
        Changed(JvNwEnums.NW_ChangeType.changed_data);
    }  // Reset

    /// <summary>
    /// Pre-order: this node is reset before its children.
    /// </summary>
    public virtual void ResetAll()
    {
        Reset();
        if (fChildren != null) {
            foreach (DNode NNode in fChildren) {
                NNode.ResetAll();
            }
        }
    }  // ResetAll

    /// <summary>
    /// No-op here, so setting Ignore on a base node has no effect and the getter stays derived from
    /// the children.
    /// </summary>
    protected virtual void SetIgnore(bool anIgnorance)
    {
    }  // SetIgnore

    /// <summary>
    /// Only a real change is stored and announced. The notification kind is changed_create, the
    /// same one RemoveChild uses, not changed_data.
    /// </summary>
    public void SetWeight(double aWeight)
    {
        if (fWeight != aWeight) {
            fWeight = aWeight;
            Changed(JvNwEnums.NW_ChangeType.changed_create);
        }
    }  // SetWeight

    public virtual JvNwEnums.NW_ShapeTypes ShapeCode()
    {
        return JvNwEnums.NW_ShapeTypes.NW_DEFAULT_SHAPE;
    }  // ShapeCode

    /// <summary>
    /// Sum of the weights of the non-ignored children, used as the denominator in Topology. A zero
    /// total, from no children, all children ignored or zero weights, becomes 1.0 so the division
    /// is always defined. Example: weights 1, 1 and 2 with the last one ignored give 2.
    /// </summary>
    public double SubWeight()
    {
        double ans = 0.0;
        if (fChildren != null) {
            foreach (DNode NNode in fChildren) {
                if (NNode.Ignore) continue;
                ans += NNode.Weight();
            }
        }

        if (ans == 0.0) ans = 1.0;
        return ans;
    }  // SubWeight

    /// <summary>
    /// A childless node ignores the call; otherwise the indices go straight to Exchange.
    /// </summary>
    public void SwapChildren(int i, int j)
    {
        fChildren?.Exchange(i, j);
    }  // SwapChildren

    /// <summary>
    /// A detached node has topology 0.
    /// </summary>
    protected virtual double Topology()
    {
        double ans = 0.0;
        if (fParent != null) ans = Topology(fParent);
        return ans;
    }  // Topology

    /// <summary>
    /// Example: fWeight 3 under a SubWeight of 4 gives 0.75. An ignored child still gets a share
    /// here, because its own weight is used even though SubWeight leaves it out.
    /// </summary>
    protected virtual double Topology(DNode aParent)
    {
        double denom, ans = 0.0;
        denom = aParent.SubWeight();
        if (denom != 0.0) ans = fWeight / denom;
        return ans;
    }  // Topology

    /// <summary>
    /// A null or omitted parent makes this a no-op. Otherwise the parent link is removed before the
    /// parent drops this node, so the parent's changed_create notification follows the unlinking.
    /// </summary>
    public void UnBond(DNode aParent = null)
    {
        if (aParent != null) {
            RemoveParent(aParent);  //NOTE: Not symetrical!
            aParent.RemoveChild(this);
        }
    }  // UnBond

    /// <summary>
    /// This answer decides both which null node type ReadChunk creates and whether a new
    /// DVarHolderNode compares directly.
    /// </summary>
    public virtual bool WantsBooleanChildren()
    {
        return true;
    }  // WantsBooleanChildren

    public virtual double Weight()
    {
        return fWeight;
    }  // Weight

    //-virtual-----------------------------------------------------------------
    // Write()
    // big block of leaves; gets overloaded since no central way of telling
    // what kind of node it is...
    //-------------------------------------------------------------
    public virtual void Write(DLegacyStream stream)
    {
        // Output shape: a new tab-indented line, "(" and the type keyword, then optional header,
        // dates, link, comment, explanation and doc chunks, the weight only when it differs from
        // 1.0, the children one level deeper, and a closing ")".
        stream.WriteEOL();
        stream.WriteTab();
        stream.WriteString("(");
        WriteType(stream);
        WriteHeader(stream);
        WriteDates(stream);
        var HL = GetHyperLink();
        if  (HL != null && HL.Length != 0)
        {
            stream.WriteEOL();
            stream.WriteTab();
            stream.WriteString("  (link \"");
            stream.WriteString(GetHyperLink());
            stream.WriteString("\")");
        }
        if (HasDoc("comment"))
        {
            stream.WriteEOL();
            stream.WriteTab();
            stream.WriteString("  (comment \"");
            var doc = GetDoc("comment");
            var hint = doc.Translated.Text;
            stream.WriteString(hint);
            stream.WriteString("\")");
        }

        if (HasDoc("explanation"))
        {
            stream.WriteEOL();
            stream.WriteTab();
            stream.WriteString("  (explanation \"");
            var doc = GetDoc("explanation");
            var exp = doc.Translated.Text;
            stream.WriteString(exp);
            stream.WriteString("\")");
        }
        WriteDocs(stream);
        // Leaving out the default loses nothing, because a node created while reading starts with
        // weight 1.0.
        if (fWeight != 1.0) 
        {
            stream.WriteEOL();
            stream.WriteTab();
            // The weight is formatted with the current culture, so the text must parse again with
            // LannenoVal on read.
            stream.WriteString($"  (weight {fWeight})");
        }

        WriteChildren(stream);
        stream.WriteString(")");
    }  // Write

    /// <summary>
    /// Binary layout: class code, base data, weight, a 0 version marker, then the children block.
    /// ReadBin reads the same fields without the class code, which the reader of the enclosing list
    /// takes first.
    /// </summary>
    public override void WriteBin(ref Stream stream)
    {
        stream.WriteInt((int)ClassID());
        base.WriteBin(ref stream);
        stream.WriteDouble(fWeight);
        stream.WriteInt(0);
        WriteChildrenBin(stream);
    }  // WriteBin

    /// <summary>
    /// Children are written one indentation level deeper, in list order and each preceded by a
    /// space. ReadChunk recreates them in that order on load.
    /// </summary>
    protected virtual void WriteChildren(DLegacyStream stream)
    {
        stream.NextLevel();
        var k = ChildrenCount() - 1;
        for (var i = 0; i <= k; i++) {
            stream.WriteString(" ");
            GetChild(i).Write(stream);
        }

        stream.PrevLevel();
    }  // WriteChildren

    /// <summary>
    /// Writes the child count, each child's full binary record and a trailing 0 version marker that
    /// ReadChildrenBin checks with ReadVersion. A childless node writes 0 twice.
    /// </summary>
    public virtual void WriteChildrenBin(Stream stream)
    {
        var count = ChildrenCount();
        stream.WriteInt(count);
        var k = count - 1;
        for (var i = 0; i <= k; i++) fChildren[i].WriteBin(ref stream);
        count = 0;
        stream.WriteInt(count);
    }  // WriteChildrenBin

    protected virtual void WriteDates(DLegacyStream stream)
    {
    }  // WriteDates

    protected virtual void WriteDocs(DLegacyStream stream)
    {
    }  // WriteDocs

    protected virtual void WriteHeader(DLegacyStream stream)
    {
    }  // WriteHeader

    /// <summary>
    /// Writes a name chunk holding the current GetName in quotes, the form that ReadChunk maps back
    /// to SetName.
    /// </summary>
    protected virtual void WriteName(DLegacyStream stream)
    {
        stream.WriteEOL();
        stream.WriteTab();
        stream.WriteString("  (name \"");
        stream.WriteString(GetName());
        stream.WriteString("\")");
    }  // WriteName

    /// <summary>
    /// Writes the keyword that opens the node's block; base nodes use their name, which for a plain
    /// DNode is its class name.
    /// </summary>
    protected virtual void WriteType(DLegacyStream stream)
    {
        stream.WriteString(GetName());
    }  // WriteType
}  // DNode

/// <summary>
/// A plain List of NWInputTopicAggregator that passes the three usual List constructors to the base
/// and adds nothing else.
/// </summary>
internal class NWInputTopicAggregatorList : List<NWInputTopicAggregator>
{
    public NWInputTopicAggregatorList(int capacity) : base(capacity)
    {
    }

    public NWInputTopicAggregatorList(IEnumerable<NWInputTopicAggregator> collection) : base(collection)
    {
    }

    public NWInputTopicAggregatorList()
    {
    }
}
//------------------------------------------------------------------------------
internal class DVarHolderNode : DProxyNode
{
    /// <summary>
    /// The parent must be non-null. A parent that does not want Boolean children makes the variable
    /// compare directly, passing the boss value through unchanged.
    /// </summary>
    public DVarHolderNode(DBossNode aBoss, DNode aParent) : base(aBoss, aParent)
    {
        fCompareDirectly = !aParent.WantsBooleanChildren();
    }

    public override NW_NodeCodes ClassID()
    {
        return NW_NodeCodes.__VARH;
    }  // ClassID

    /// <summary>
    /// A stored value of 0.0 forces a fresh evaluation even when u is clear. Evaluation clears u,
    /// evaluates the boss and copies its data quality. In direct mode the boss value becomes this
    /// node's value. Otherwise the value is the largest argument value, starting from -1.0, or 0.0
    /// when there are no arguments or, without fZeroIfBogusBoss, when no choice is selected and the
    /// boss gave Double.MaxValue. A required variable with no choice and that boss value gets
    /// Double.MaxValue itself.
    /// </summary>
    public override double Evaluate()
    {
        if (fValue == 0.0) u = 90;	//override the delayed behavior of the art of ignorance,
						//for now...
            
        if (u != 0) {
            u = 0;
            var evaluatedBossVal = ItsBoss().Evaluate();
            fDataQuality = ItsBoss().DataQuality;
            // With fZeroIfBogusBoss set, a boss result of Double.MaxValue is treated as 0.0, so
            // none of the MaxValue tests below can match.
            if (fZeroIfBogusBoss && (evaluatedBossVal == Double.MaxValue)) evaluatedBossVal = 0.0;
            if (!CompareDirectly) {
                // The boss must be a DVarNode here; otherwise the cast throws
                // InvalidCastException.
                var selectedChoice = ((DVarNode)ItsBoss()).GetValue();
                if (!(selectedChoice == null && Required) || (evaluatedBossVal != Double.MaxValue)) {
                    var args = ArgCount();
                    if ((!fZeroIfBogusBoss && selectedChoice == null && evaluatedBossVal == Double.MaxValue) || args <= 0) {
                        fValue = 0.0;
                    }
                    else {
                        fValue = -1.0;
                        if (fArgs != null) {
                            foreach (DArgNode arg in fArgs) {
                                double argVal = arg.Evaluate();
                                if (argVal > fValue)
                                    fValue = argVal;
                                // Unless DSession.FullEvaluate is on, the scan stops at the first
                                // argument equal to 1.0. Example: arguments 0.2, 1.0 and 0.7 give
                                // 1.0 without evaluating the third. With FullEvaluate all three
                                // run and the result is still 1.0.
                                if (argVal == 1.0 && !DSession.FullEvaluate) {
                                    break;
                                }
                            }  //foreach
                        }
                    }
                }

                else {
                    fValue = Double.MaxValue;
                }
            }  //if compareDirectly
            else {
                fValue = evaluatedBossVal;
            }

        }

        return fValue;
    }  // evaluate

    /// <summary>
    /// Every variable holder writes the keyword "VAR " with its trailing space, whatever its class
    /// code.
    /// </summary>
    protected override void WriteType(DLegacyStream stream)
    {
        stream.WriteString("VAR ");
    }  // WriteType
}  // DVarHolderNode
