/*
 * Serializes a ValnevikModel into one XML string, built by hand with a StringBuilder, and can
 * write that string to disk as UTF-8. BuildXml first flattens the model into positional indexes.
 * Criteria blocks take hierarchy indexes 0..n-1 in model order, alternatives follow at n..n+m-1,
 * and leaf criteria get a separate LLIndex sequence. Every later section uses those same
 * dictionaries: store header, levels, hierarchy blocks, leaf criteria with per-alternative
 * ratings, alternative records and scales, so their cross-references agree. Text passes through
 * Esc, doubles are formatted invariantly, and BuildCurveParams supplies the value-function
 * parameter block.
 */
using System.Globalization;
using System.Text;
using Valnevik.Core.Modeling.Support;

namespace Valnevik.Core.Modeling.Exporters;

/// <summary>
/// Produces a .ixrovik XML file in the structure read by the VALNEVIK engine:
/// application header, model store, levels, hierarchy blocks (criteria first,
/// then alternatives), leaf criteria with their ratings, alternatives, scales and notes.
/// </summary>
public sealed class EngineIxrovikExporter
{
    /// <summary>Application name written into the file header.</summary>
    public string AppName { get; init; } = "WDObj5";
    /// <summary>
    /// Version string written, escaped, into the Application header next to AppName.
    /// </summary>
    public string Version { get; init; } = "4.0.6";

    /// <summary>
    /// The whole document is built by BuildXml before File.WriteAllText runs, so an exception while
    /// building leaves the target untouched; an existing file at targetPath is overwritten.
    /// </summary>
    public void Write(ValnevikModel model, string targetPath)
    {
        // UTF-8 without a BOM.
        File.WriteAllText(targetPath, BuildXml(model), new UTF8Encoding(false));
    }

    /// <summary>
    /// Emits every section in a fixed order in one pass; all cross-section references are positions
    /// taken from the dictionaries built below, not the model's own Ids.
    /// </summary>
    public string BuildXml(ValnevikModel model)
    {
        // Doubles must always use '.' as the decimal separator, regardless of
        // the machine's culture.
        static string Inv(double value) => value.ToString("G9", CultureInfo.InvariantCulture);

        // A block is a leaf only when its Children array is empty; a block whose children all
        // point to unknown Ids is still a non-leaf, yet it writes ChildCount 0 below.
        static bool IsLeaf(ValnevikHBlock block) => block.Children.Length == 0;

        var b = new StringBuilder();
        b.AppendLine(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
        b.AppendLine("<VALNEVIK>");

        // ------------------------------------------------------------- Application
        b.AppendLine("  <Application>");
        b.AppendLine("    <VALNEVIKName>Criterium DecisionPlus</VALNEVIKName>");
        b.AppendLine($"    <AppName>{Esc(AppName)}</AppName>");
        b.AppendLine($"    <Version>{Esc(Version)}</Version>");
        b.AppendLine("  </Application>");

        // ------------------------------------------------------------------ flat ID model
        var criteria = model.Blocks.ToList();
        // Maps each criterion's Id to its position in model order, which becomes its HBlockID;
        // with duplicate Ids the later position wins.
        var posOfCriterion = new Dictionary<int, int>();
        // Every lookup of posOfCriterion[...] later in this method depends on this map being
        // filled first.
        for (var i = 0; i < criteria.Count; i++) posOfCriterion[criteria[i].Id] = i;

        var alternatives = model.Alternatives.ToList();
        var hblockIndexOfAlt = new Dictionary<int, int>();   // alternative item id -> engine hblock index
        // Alternatives are numbered after all criteria, e.g. 5 criteria and 2 alternatives give
        // hierarchy indexes 5 and 6.
        for (var a = 0; a < alternatives.Count; a++) hblockIndexOfAlt[alternatives[a].Id] = criteria.Count + a;
        var altPositionOfId = new Dictionary<int, int>(); // alternative item id -> 0-based alt position
        // Zero-based position among alternatives only, used for AltIndex and AltCounter in every
        // section that lists alternatives.
        for (var a = 0; a < alternatives.Count; a++) altPositionOfId[alternatives[a].Id] = a;

        // Feeds both HBlockCount fields and LastUsedBlockID, so those stay consistent with the
        // number of HBlock elements written.
        var totalHierarchyNodes = criteria.Count + alternatives.Count;

        // ------------------------------------------------------------------ levels
        // Alternatives are placed on the last level (at least level 1).
        var alternativesLevel = Math.Max(1, model.Levels.Length - 1);

        // ---- children per parent
        var childParentOf = new Dictionary<int, int>();
        // Records one parent position per child Id, and only for edges whose two ends are both
        // known criteria; a child listed under several parents keeps the last parent in model
        // order.
        foreach (var block in criteria)
            foreach (var child in block.Children)
                if (posOfCriterion.ContainsKey(child.ChildBlockId) && posOfCriterion.ContainsKey(block.Id))
                    childParentOf[child.ChildBlockId] = posOfCriterion[block.Id];

        // ---- LLIndex ledger, in leaf block order
        var leaves = criteria.Where(IsLeaf).ToList();
        // Leaf indexes follow model order among leaves only, e.g. criteria [Goal, Cost(leaf),
        // Risk(leaf)] give Cost 0 and Risk 1.
        var llIndexOf = new Dictionary<int, int>();
        // HBlocks, LLCriteria and HBAlternatives all read this map, so a leaf's LLIndex is the
        // same in all three.
        for (var k = 0; k < leaves.Count; k++) llIndexOf[leaves[k].Id] = k;

        // Header counts are taken from the same lists that drive the later sections, so each count
        // matches the number of records that follow it.
        b.AppendLine("  <StoreHModel>");
        b.AppendLine($"    <Name>{Esc(model.Name)}</Name>");
        b.AppendLine("    <NoteHandle>0</NoteHandle>");
        b.AppendLine($"    <Note>{Esc(model.Note)}</Note>");
        b.AppendLine("    <Question></Question>");
        b.AppendLine("    <Nodebag><XID></XID></Nodebag>");
        b.AppendLine("    <DateUpdated>1/1/2000 12:00:00 AM</DateUpdated>");
        b.AppendLine("    <IsModelFullyConnectedB>-1</IsModelFullyConnectedB>");
        // Counts only leaves, which matches the number of LLCriterion records written below.
        b.AppendLine($"    <LLCriteriaCount>{leaves.Count}</LLCriteriaCount>");
        b.AppendLine($"    <AlternativeCount>{alternatives.Count}</AlternativeCount>");
        b.AppendLine($"    <HBlockCount>{totalHierarchyNodes}</HBlockCount>");
        b.AppendLine("    <UncertaintyCount>0</UncertaintyCount>");
        b.AppendLine($"    <LevelCount>{model.Levels.Length}</LevelCount>");
        // Scales are counted by runtime type, the same tests OfType uses for the Scales section,
        // so each count equals the records emitted there.
        b.AppendLine($"    <NumericScaleCount>{model.Scales.Count(s => s is ValnevikNumericScale)}</NumericScaleCount>");
        b.AppendLine($"    <PairwiseScaleCount>{model.Scales.Count(s => s is ValnevikPairwiseScale)}</PairwiseScaleCount>");
        b.AppendLine($"    <VerbalScaleCount>{model.Scales.Count(s => s is ValnevikVerbalScale)}</VerbalScaleCount>");
        b.AppendLine("    <RulesCount>0</RulesCount>");
        b.AppendLine("    <LinkCount>0</LinkCount>");
        // Highest block index, clamped to 0 for an empty store.
        b.AppendLine($"    <LastUsedBlockID>{Math.Max(0, totalHierarchyNodes - 1)}</LastUsedBlockID>");
        // The raw technique value is written unchanged, falling back to 1 when none was imported.
        b.AppendLine($"    <Technique>{model.RawTechnique ?? 1}</Technique>");
        b.AppendLine("  </StoreHModel>");

        // ------------------------------------------------------------------ HLevels
        b.AppendLine("  <HLevels>");
        b.AppendLine("    <StorageStyle>Collection</StorageStyle>");
        // The count is Levels.Length, while the loop below writes levels sorted by Index rather
        // than in array order.
        b.AppendLine($"    <HLevelsCount>{model.Levels.Length}</HLevelsCount>");
        // The alternatives' level is max(1, Levels.Length - 1), e.g. 3 levels give level 2 and 0
        // to 2 levels give level 1; if no level has that Index, the alternatives are not counted
        // in any BlockCount.
        foreach (var lv in model.Levels.OrderBy(l => l.Index))
        {
            // The alternatives' level also counts the alternatives.
            var blocksOnLevel = lv.Index == alternativesLevel ? (alternatives.Count) + criteria.Count(c => c.Level == lv.Index) : criteria.Count(c => c.Level == lv.Index);
            // BlockCount below counts the criteria whose Level equals this level's Index, plus all
            // alternatives on the alternatives' level.
            b.AppendLine("    <StoreHLevel>");
            b.AppendLine($"      <HLevelsCounter>{lv.Index}</HLevelsCounter>");
            b.AppendLine("      <valnevikRECT>");
            // The rectangle is derived from the level index alone, e.g. index 2 gives left 440 and
            // right 640, with a fixed top 0 and bottom 22.
            b.AppendLine($"        <left>{lv.Index * 220}</left>"); // horizontal position of the level
            b.AppendLine("        <top>0</top>");
            b.AppendLine($"        <right>{lv.Index * 220 + 200}</right>");
            b.AppendLine("        <bottom>22</bottom>");
            b.AppendLine("      </valnevikRECT>");
            b.AppendLine($"      <Name>{Esc(lv.Name)}</Name>");
            b.AppendLine("      <NoteHandle>0</NoteHandle>");
            b.AppendLine("      <Note></Note>");
            b.AppendLine("      <SelectB>0</SelectB>");
            b.AppendLine($"      <MinVerticalPos>{lv.MinVerticalPos}</MinVerticalPos>");
            b.AppendLine($"      <MaxVerticalPos>{lv.MaxVerticalPos}</MaxVerticalPos>");
            b.AppendLine($"      <BlockCount>{blocksOnLevel}</BlockCount>");
            b.AppendLine("    </StoreHLevel>");
        }
        b.AppendLine("  </HLevels>");

        // ------------------------------------------------------------------ HBlocks
        b.AppendLine("  <HBlocks>");
        b.AppendLine("    <StorageStyle>Collection</StorageStyle>");
        b.AppendLine($"    <HBlockCount>{totalHierarchyNodes}</HBlockCount>");
        // Fallback vertical position, used only for criteria whose VerticalPos is 0 or negative
        // and advanced per use, e.g. two such blocks get 370 and 371.
        var nextCriteriaBlank = 370;
        foreach (var block in criteria)
        {
            var isLeaf = IsLeaf(block);
            var numericScaleIndex = 0; var verbalScaleIndex = 0; var pairwiseScaleIndex = 0;
            // Scale slots are filled only for leaves that have a ScaleIndex; non-leaves, leaves
            // without an index and any ScaleType outside the three cases keep all three slots at
            // 0.
            if (isLeaf && block.ScaleIndex is int idx)
            {
                switch (block.ScaleType)
                {
                    // Each type fills its own slot, and each slot is written into the element of the
                    // same name below.
                    case "Numeric": numericScaleIndex = idx; break;
                    case "Verbal": verbalScaleIndex = idx; break;
                    case "Pairwise": pairwiseScaleIndex = idx; break;
                }
            }
            b.AppendLine("    <HBlock>");
            b.AppendLine($"      <Name>{Esc(block.Name)}</Name>");
            // The block's position in model order, not its Id, so references to it elsewhere in
            // the file must use the same position.
            b.AppendLine($"      <HBlockID>{posOfCriterion[block.Id]}</HBlockID>");
            b.AppendLine("      <NoteHandle>0</NoteHandle>");
            b.AppendLine($"      <Note>{Esc(block.Note)}</Note>");
            b.AppendLine($"      <Question>{Esc(block.Question)}</Question>");
            b.AppendLine($"      <Nodebag><XID>{Esc(block.Xid)}</XID></Nodebag>");
            b.AppendLine("      <Cell>");
            b.AppendLine($"        <Level>{block.Level}</Level>");
            // A positive stored VerticalPos is kept; otherwise the next fallback value is taken
            // and the counter moves on.
            b.AppendLine($"        <VerticalPos>{(block.VerticalPos > 0 ? block.VerticalPos : nextCriteriaBlank++)}</VerticalPos>");
            b.AppendLine("      </Cell>");
            b.AppendLine("      <SelectB>0</SelectB>");
            b.AppendLine("      <DeleteB>0</DeleteB>");
            b.AppendLine("      <LinkedB>0</LinkedB>");

            // children
            var children = block.Children.Where(c => posOfCriterion.ContainsKey(c.ChildBlockId)).ToList();
            // Only non-leaf blocks that weight children by pairwise comparison write a full
            // comparison matrix and get Ratings_Type 3.
            var isPairwiseParent = !isLeaf && block.ChildWeightingMode == ValnevikChildWeightingMode.PairwiseComparison;
            // Counts only children that resolve to known criteria, the same filtered list iterated
            // below.
            b.AppendLine($"      <ChildCount>{children.Count}</ChildCount>");
            b.AppendLine("      <Descendants>");
            var ci = 0;
            foreach (var child in children)
            {
                b.AppendLine("        <Descendant>");
                b.AppendLine($"          <ChildCounter>{ci}</ChildCounter>");
                // Children are referenced by hierarchy position, looked up through the child's
                // block Id.
                b.AppendLine($"          <ChildHBIndex>{posOfCriterion[child.ChildBlockId]}</ChildHBIndex>");
                b.AppendLine($"          <RawWeights>{Inv(child.RawWeight)}</RawWeights>");
                b.AppendLine($"          <PVector>{Inv(child.PVector)}</PVector>");
                // For a pairwise parent each child row writes one cell per sibling, including
                // itself, in the filtered children order.
                if (isPairwiseParent)
                {
                    b.AppendLine("          <Descendants2>");
                    var k = 0;
                    foreach (var child2 in children)
                    {
                        // Cell k of this child's PairwiseRow, or 0 when the row is null, empty or
                        // shorter than the child list, e.g. a 2-entry row with 3 children gives 0
                        // for the third cell.
                        var rawCell = child.PairwiseRow?.Length > 0 && k < child.PairwiseRow.Value.Length ? child.PairwiseRow.Value[k] : 0;
                        b.AppendLine("            <Descendant2>");
                        b.AppendLine($"              <Child2Counter>{k}</Child2Counter>");
                        b.AppendLine($"              <Child2HBIndex>{posOfCriterion[child2.ChildBlockId]}</Child2HBIndex>");
                        b.AppendLine($"              <RawPCMatrix>{rawCell}</RawPCMatrix>");
                        b.AppendLine("            </Descendant2>");
                        k++;
                    }
                    b.AppendLine("          </Descendants2>");
                }
                else
                {
                    // Non-pairwise parents and leaves still write an empty Descendants2 element
                    // for each child.
                    b.AppendLine("          <Descendants2></Descendants2>");
                }
                ci++;
                b.AppendLine("        </Descendant>");
            }
            b.AppendLine("      </Descendants>");

            // parents
            var hasParent = childParentOf.TryGetValue(block.Id, out var parentIdx);
            // At most 1, since childParentOf holds a single parent per child; root blocks and
            // blocks attached only through unknown parents write 0.
            b.AppendLine($"      <ParentCount>{(hasParent ? 1 : 0)}</ParentCount>");
            b.AppendLine("      <Parents>");
            if (hasParent)
            {
                b.AppendLine("        <Parent>");
                b.AppendLine("          <ParentCounter>0</ParentCounter>");
                b.AppendLine($"          <ParentHBIndex>{parentIdx}</ParentHBIndex>");
                b.AppendLine("        </Parent>");
            }
            b.AppendLine("      </Parents>");

            // Non-leaf criteria write -99 here, while criteria always write -99 in AltIndex and
            // alternatives write -99 in LLIndex.
            b.AppendLine($"      <LLIndex>{(isLeaf ? llIndexOf[block.Id] : -99)}</LLIndex>");
            b.AppendLine("      <AltIndex>-99</AltIndex>");
            b.AppendLine("      <phantomB>0</phantomB>");
            // Boolean flags throughout the file use -1 for true and 0 for false.
            b.AppendLine($"      <IsLowestCriteriaB>{(isLeaf ? -1 : 0)}</IsLowestCriteriaB>");
            b.AppendLine("      <ConnectToGoalB>-1</ConnectToGoalB>");
            b.AppendLine("      <ConnectToAlternativeB>-1</ConnectToAlternativeB>");

            // ratings type: 1 for a leaf, 3 for a pairwise parent, 2 otherwise.
            var ratingsType = isLeaf ? 1 : (isPairwiseParent ? 3 : 2);
            // The three values depend only on isLeaf and isPairwiseParent, which were computed
            // above.
            b.AppendLine($"      <Ratings_Type>{ratingsType}</Ratings_Type>");
            b.AppendLine("      <Ratings_Views>6</Ratings_Views>");
            b.AppendLine("      <IsRatedB>-1</IsRatedB>");

            // scale-item references: a pairwise parent writes its children's pairwise scale,
            // otherwise the leaf's own scale slot is used.
            b.AppendLine($"      <PairwiseScaleIndex>{(isPairwiseParent ? block.ChildPairwiseScaleIndex ?? 0 : pairwiseScaleIndex)}</PairwiseScaleIndex>");
            // Verbal and numeric indexes come only from the leaf slots, so any non-leaf writes 0
            // for both.
            b.AppendLine($"      <VerbalScaleIndex>{verbalScaleIndex}</VerbalScaleIndex>");
            b.AppendLine($"      <NumericScaleIndex>{numericScaleIndex}</NumericScaleIndex>");

            b.AppendLine("    </HBlock>");
        }
        // alternative blocks follow the criteria
        var nextAltVerticalPos = 370 + 1;
        // Alternatives get no parents or children here and are placed on the alternatives' level;
        // their vertical positions start at 371 and rise by one per alternative.
        foreach (var alt in alternatives)
        {
            b.AppendLine("    <HBlock>");
            b.AppendLine($"      <Name>{Esc(alt.Name)}</Name>");
            // Equals criteria.Count plus the alternative's position, matching the HBIndex written
            // in HBAlternatives.
            b.AppendLine($"      <HBlockID>{hblockIndexOfAlt[alt.Id]}</HBlockID>");
            b.AppendLine("      <NoteHandle>0</NoteHandle>");
            b.AppendLine($"      <Note>{Esc(alt.Note)}</Note>");
            b.AppendLine("      <Question></Question>");
            b.AppendLine("      <Nodebag><XID></XID></Nodebag>");
            b.AppendLine("      <Cell>");
            b.AppendLine($"        <Level>{alternativesLevel}</Level>");
            b.AppendLine($"        <VerticalPos>{nextAltVerticalPos++}</VerticalPos>");
            b.AppendLine("      </Cell>");
            b.AppendLine("      <SelectB>0</SelectB>");
            b.AppendLine("      <DeleteB>0</DeleteB>");
            b.AppendLine("      <LinkedB>0</LinkedB>");
            b.AppendLine("      <ChildCount>0</ChildCount>");
            b.AppendLine("      <Descendants></Descendants>");
            b.AppendLine("      <ParentCount>0</ParentCount>");
            b.AppendLine("      <Parents></Parents>");
            b.AppendLine("      <LLIndex>-99</LLIndex>"); // alternatives are not leaf criteria
            // The alternative's zero-based position, the same value used in AltRatings and
            // HBAlternatives.
            b.AppendLine($"      <AltIndex>{altPositionOfId[alt.Id]}</AltIndex>");
            b.AppendLine("      <phantomB>0</phantomB>");
            b.AppendLine("      <IsLowestCriteriaB>0</IsLowestCriteriaB>");
            b.AppendLine("      <ConnectToGoalB>-1</ConnectToGoalB>");
            b.AppendLine("      <ConnectToAlternativeB>-1</ConnectToAlternativeB>");
            b.AppendLine("      <Ratings_Type>1</Ratings_Type>");
            // Alternatives write fixed rating settings and are marked unrated, with every scale
            // index set to 0.
            b.AppendLine("      <Ratings_Views>30</Ratings_Views>");
            b.AppendLine("      <IsRatedB>0</IsRatedB>");
            b.AppendLine("      <PairwiseScaleIndex>0</PairwiseScaleIndex>");
            b.AppendLine("      <VerbalScaleIndex>0</VerbalScaleIndex>");
            b.AppendLine("      <NumericScaleIndex>0</NumericScaleIndex>");
            b.AppendLine("    </HBlock>");
        }
        b.AppendLine("  </HBlocks>");

        // ------------------------------------------------------------------ LLCriteria
        // One record per leaf criterion, with the hierarchy link (HBIndex), the value
        // function and one AltRating per alternative.
        b.AppendLine("  <LLCriteria>");
        b.AppendLine("    <StorageStyle>Collection</StorageStyle>");
        b.AppendLine($"    <LLCriteriaCount>{leaves.Count}</LLCriteriaCount>");
        foreach (var leaf in leaves)
        {
            // IsDefaultOrEmpty guards a default (uninitialized) array as well as an empty one.
            // Ratings are matched to this leaf by CriterionBlockId, which means one scan over all
            // ratings for each leaf.
            var altRatings = model.Ratings.IsDefaultOrEmpty ? Enumerable.Empty<ValnevikAlternativeRating>() : model.Ratings.Where(r => r.CriterionBlockId == leaf.Id).ToList();
            b.AppendLine("    <LLCriterion>");
            b.AppendLine($"      <LLIndex>{llIndexOf[leaf.Id]}</LLIndex>");
            b.AppendLine($"      <HBIndex>{posOfCriterion[leaf.Id]}</HBIndex>");
            b.AppendLine($"      <LCName>{Esc(leaf.Name)}</LCName>");
            var vf = leaf.ValueFunction;
            // -1 only when a value function exists and reports IsDefined; a missing function
            // writes 0.
            var isDefinedB = vf?.IsDefined == true ? -1 : 0;
            // A missing value function falls back to curve type 9, which carries no parameter
            // list.
            var curveType = vf?.CurveType ?? 9;
            // No value function, or an increasing one, writes -1 in the flag; a declining one 0.
            var isPositiveSlopeB = vf is null || vf.Slope == ValnevikValueSlope.Increasing ? -1 : 0;
            b.Append("      <ValueFunction><IsDefinedB>").Append(isDefinedB).Append("</IsDefinedB><CurveParameters>");
            b.Append("<curvetype>").Append(curveType).Append("</curvetype>");
            // Only curve types 8 and 10 carry a parameter list.
            if (curveType == 8 || curveType == 10)
            {
                b.Append("<parameters>");
                // Curve types 8 and 10 can only come from a non-null value function, since null
                // falls back to 9, so the null-forgiving operator cannot hide a null here.
                var paramArray = BuildCurveParams(vf!);
                for (var i = 0; i < paramArray.Length; i++)
                {
                    var prm = paramArray[i];
                    // BuildCurveParams always returns 23 entries, so 23 p elements are written,
                    // unused slots included.
                    b.Append("<p>").Append(Inv(prm)).Append("</p>");
                }
                b.Append("</parameters>");
            }
            b.Append("</CurveParameters><IsPositiveSlopeB>").Append(isPositiveSlopeB).Append("</IsPositiveSlopeB></ValueFunction>").AppendLine();
            // Every leaf lists every alternative, whether or not a rating exists for it.
            b.AppendLine($"      <AltCount>{alternatives.Count}</AltCount>");

            b.AppendLine("      <AltRatings>");
            int altCounter = 0;
            foreach (var alt in alternatives)
            {
                // With duplicate ratings for the same alternative the first one wins; with none,
                // PVector and RawWeights fall back to 0 and no Uncertainty element is written.
                var altRating = altRatings.FirstOrDefault(x => x.AlternativeId == alt.Id);
                b.AppendLine("        <AltRating>");
                b.AppendLine($"          <AltName>{Esc(alt.Name)}</AltName>");
                b.AppendLine($"          <AltCounter>{altCounter++}</AltCounter>");
                b.AppendLine($"          <AltIndex>{altPositionOfId[alt.Id]}</AltIndex>");
                b.AppendLine($"          <PVector>{Inv(altRating?.PVector ?? 0)}</PVector>");
                b.AppendLine($"          <RawWeights>{Inv(altRating?.RawWeight ?? 0)}</RawWeights>");
                // Always -99, even when an Uncertainty element follows.
                b.AppendLine("          <UncertaintyIndex>-99</UncertaintyIndex>");
                var u = altRating?.Uncertainty;
                // An unspecified uncertainty is not written at all.
                if (u is not null && u.Type != ValnevikDistributionType.None)
                {
                    // Type is an enum appended through ToString, so its member name is written;
                    // Lower and Upper are added only when their flags are set.
                    b.Append("          <Uncertainty><Type>").Append(u.Type).Append("</Type>")
                        .Append("<Mean>").Append(Inv(u.Mean)).Append("</Mean>")
                        .Append("<StdDev>").Append(Inv(u.StdDev)).Append("</StdDev>");
                    if (u.HasLower) b.Append("<Lower>").Append(Inv(u.Lower)).Append("</Lower>");
                    if (u.HasUpper) b.Append("<Upper>").Append(Inv(u.Upper)).Append("</Upper>");
                    b.AppendLine("</Uncertainty>");
                }
                b.AppendLine("        </AltRating>");
            }
            b.AppendLine("      </AltRatings>");
            b.AppendLine("    </LLCriterion>");
        }
        b.AppendLine("  </LLCriteria>");

        // separate HBAlternatives record, referring back into LLCriteria/HBlocks by index.
        b.AppendLine("  <HBAlternatives>");
        b.AppendLine("    <StorageStyle>Collection</StorageStyle>");
        b.AppendLine($"    <AlternativeCount>{alternatives.Count}</AlternativeCount>");
        foreach (var alt in alternatives)
        {
            b.AppendLine("    <HBAlternative>");
            // AltCounter and AltIndex both hold the alternative's position, so the two elements
            // always carry the same number.
            b.AppendLine($"      <AltCounter>{altPositionOfId[alt.Id]}</AltCounter>");
            // Points back to the alternative's HBlock by the same criteria.Count-based index.
            b.AppendLine($"      <HBIndex>{hblockIndexOfAlt[alt.Id]}</HBIndex>");
            b.AppendLine($"      <AltHBName>{Esc(alt.Name)}</AltHBName>");
            b.AppendLine("      <NoteHandle>0</NoteHandle>");
            b.AppendLine($"      <Note>{Esc(alt.Note)}</Note>");
            b.AppendLine($"      <AltIndex>{altPositionOfId[alt.Id]}</AltIndex>");

            // Each alternative lists all leaves in leaf order; because llIndexOf assigns 0, 1,
            // 2... in that same order, LLCounter and LLIndex are always equal.
            b.AppendLine($"      <LLCount>{leaves.Count}</LLCount>");
            b.AppendLine("      <LLIndices>");
            var lli = 0;
            foreach (var leaf in leaves)
            {
                b.AppendLine("        <LLIndex>");
                b.AppendLine($"          <LLCounter>{lli++}</LLCounter>");
                b.AppendLine($"          <LLIndex>{llIndexOf[leaf.Id]}</LLIndex>");
                b.AppendLine("        </LLIndex>");
            }
            b.AppendLine("      </LLIndices>");
            // A missing score is written as 0.
            b.AppendLine($"      <Score>{Inv(alt.Score ?? 0)}</Score>");
            b.AppendLine("    </HBAlternative>");
        }
        b.AppendLine("  </HBAlternatives>");

        // ---------------------------------------------------------------- scales
        b.AppendLine("  <Scales>");
        b.AppendLine("    <StorageStyle>Collection</StorageStyle>");
        // Scales of each type keep model order; iCounter writes the scale's own Index rather than
        // its position in this list.
        var pairwiseScales = model.Scales.OfType<ValnevikPairwiseScale>().ToList();
        b.AppendLine("    <PairwiseScales>");
        b.AppendLine($"      <PairwiseScaleCount>{pairwiseScales.Count}</PairwiseScaleCount>");
        foreach (var s in pairwiseScales)
        {
            b.AppendLine("      <PairwiseScale>");
            b.AppendLine($"        <iCounter>{s.Index}</iCounter>");
            b.AppendLine($"        <ScaleName>{Esc(s.Name)}</ScaleName>");
            b.AppendLine("      </PairwiseScale>");
        }
        b.AppendLine("    </PairwiseScales>");
        var verbalScales = model.Scales.OfType<ValnevikVerbalScale>().ToList();
        b.AppendLine("    <VerbalScales>");
        b.AppendLine($"      <VerbalScaleCount>{verbalScales.Count}</VerbalScaleCount>");
        foreach (var s in verbalScales)
        {
            b.AppendLine("      <VerbalScale>");
            b.AppendLine($"        <iCounter>{s.Index}</iCounter>");
            b.AppendLine($"        <VerbalScaleName>{Esc(s.Name)}</VerbalScaleName>");
            b.AppendLine("        <ScaleItems>");
            // Verbal items are written in array order with a zero-based counter, and each item
            // text is escaped.
            b.AppendLine($"          <ScaleItemsCount>{s.Items.Length}</ScaleItemsCount>");
            var itemIndex = 0;
            foreach (var item in s.Items)
            {
                b.AppendLine("          <ScaleItem>");
                b.AppendLine($"            <ScaleItemCounter>{itemIndex++}</ScaleItemCounter>");
                b.AppendLine($"            <ScaleItemValue>{Esc(item)}</ScaleItemValue>");
                b.AppendLine("          </ScaleItem>");
            }
            b.AppendLine("        </ScaleItems>");
            b.AppendLine("      </VerbalScale>");
        }
        b.AppendLine("    </VerbalScales>");
        var numericScales = model.Scales.OfType<ValnevikNumericScale>().ToList();
        b.AppendLine("    <NumericScales>");
        b.AppendLine($"      <NumericScaleCount>{numericScales.Count}</NumericScaleCount>");
        foreach (var s in numericScales)
        {
            b.AppendLine("      <NumericScale>");
            b.AppendLine($"        <iCounter>{s.Index}</iCounter>");
            // Units falls back to the scale's Name when Units is null, empty or whitespace.
            b.AppendLine($"        <Units>{Esc(string.IsNullOrWhiteSpace(s.Units) ? s.Name : s.Units)}</Units>");
            b.AppendLine($"        <BestValue>{Inv(s.BestValue)}</BestValue>");
            b.AppendLine($"        <WorstValue>{Inv(s.WorstValue)}</WorstValue>");
            b.AppendLine("      </NumericScale>");
        }
        b.AppendLine("    </NumericScales>");
        b.AppendLine("  </Scales>");
        // The notes collection is always written empty, with a count of 0.
        b.AppendLine("  <VALNEVIKNotes>");
        b.AppendLine("    <StorageStyle>Collection</StorageStyle>");
        b.AppendLine("    <VALNEVIKNoteCount>0</VALNEVIKNoteCount>");
        b.AppendLine("  </VALNEVIKNotes>");
        b.AppendLine("</VALNEVIK>");

        return b.ToString();
    }

    // Fills the 23-slot curve parameter block: indices 0-9 hold the X axis,
    // indices 11-20 the value axis, -1313 marks unused slots.
    private static double[] BuildCurveParams(ValnevikValueFunction vf)
    {
        // All 23 slots start at 0; only type 10 overwrites the axis slots with Unused, and type 8
        // sets just three slots, leaving the rest at 0.
        var arr = new double[23];
        const double Unused = -1313;
        if (vf.CurveType == 10)
        {
            // For type 10, slots 0-9 and 11-20 start as Unused, while 10, 21 and 22 stay 0.
            for (var i = 0; i < 23; i++) arr[i] = (i < 10 || (i >= 11 && i < 21)) ? Unused : 0;
            var pts = vf.CustomPoints;
            // At most 10 custom points are copied, X into slot i and Value into slot 11+i, and any
            // extra points are dropped. For example, 3 points fill slots 0-2 and 11-13, leaving
            // 3-9 and 14-20 Unused.
            for (var i = 0; i < pts.Length && i < 10; i++)
            {
                arr[i] = pts[i].X;
                arr[11 + i] = pts[i].Value;
            }
        }
        else if (vf.CurveType == 8)
        {
            // The exponential curve stores its reference X and coefficient on the X axis and its
            // reference value at slot 11.
            arr[0] = vf.ExpReferenceX;
            arr[1] = vf.ExpCoefficient;
            arr[11] = vf.ExpReferenceValue;
        }
        return arr;
    }

    /// <summary>
    /// Turns null into an empty string, then SecurityElement.Escape replaces &lt;, &gt;, &amp;, "
    /// and ' with XML entities so names and notes cannot break the markup.
    /// </summary>
    internal static string Esc(string? s) => System.Security.SecurityElement.Escape(s ?? string.Empty) ?? string.Empty;
}
