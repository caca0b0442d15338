/*
 * Writes a decision model to a single XML file at the target path and reports the outcome as an
 * ExportResult. ExportAsync first records the fidelity messages, then streams fixed sections in
 * order: header, levels, hierarchy blocks with their child weights, lowest-level criteria grouped
 * from the model's ratings, scales, alternatives and an empty uncertainties element. All writing
 * happens synchronously, and the method hands back an already completed task. Any exception during
 * the export is turned into a failed result that still carries the messages gathered so far, while
 * success adds metadata tagged with the ".ixrovik" extension.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Valnevik.Core.Modeling.Contracts;
using Valnevik.Core.Modeling.Support;

namespace Valnevik.Core.Modeling.Exporters;

public sealed class IxrovikExporter : IIxrovikExporter
{
    /// <summary>
    /// These codes are compared against ValnevikValueFunction.CurveType. They decide whether a
    /// curve writes a parameters block and how BuildCurveParams fills it.
    /// </summary>
    private const int ExponentialCurveType = 8;
    private const int CustomPointsCurveType = 10;

    /// <summary>
    /// Every step, including reading model, sits inside the try, so a null model, a duplicate block
    /// id or an I/O error comes back as a failed ExportResult with ex.Message rather than a thrown
    /// exception.
    /// </summary>
    public Task<ExportResult> ExportAsync(ValnevikModel model, string targetPath, CancellationToken ct = default)
    {
        // Formats numbers with the invariant culture, so the written decimal separator is always
        // '.', whatever the thread culture. For example, 0.5 becomes "0.5" and never "0,5".
        static string Inv(double v) =>
            v.ToString(CultureInfo.InvariantCulture);

        // Escapes XML special characters in names, notes and scale items. SecurityElement.Escape
        // returns null for null input, and the fallback turns that into an empty element body.
        static string Esc(string s) =>
            SecurityElement.Escape(s) ?? string.Empty;

        // Both lists are created outside the try so that the catch branch can still return
        // whatever messages were recorded before the failure.
        var simplifications = new List<string>();
        var warnings = new List<string>();
        ValnevikExportMetadata? metadata;

        try
        {
            // This runs before the file is opened, so its messages appear in both the success and
            // the failure result.
            RecordFidelityDecisions(model, simplifications, warnings);

            // Passing false overwrites any existing file. Because 'using var' is scoped to the try
            // block, the flush and dispose also happen inside it, so an error there still reaches
            // the catch. A failure partway through can leave a partly written file behind.
            using var writer = new StreamWriter(targetPath, false);
            writer.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            writer.WriteLine("<VALNEVIK>");
            writer.WriteLine("  <Application>");
            writer.WriteLine("    <VALNEVIKName>Criterium DecisionPlus</VALNEVIKName>");
            writer.WriteLine("    <AppName>Valnevik.Core.Modeling</AppName>");
            writer.WriteLine("    <Version>1.0</Version>");
            writer.WriteLine("  </Application>");
            writer.WriteLine("  <StoreHModel>");
            writer.WriteLine("    <Name>" + Esc(model.Name) + "</Name>");
            writer.WriteLine($"    <LevelCount>{model.Levels.Length}</LevelCount>");
            writer.WriteLine($"    <HBlockCount>{model.Blocks.Length}</HBlockCount>");
            // This counts blocks whose Level equals the last level index, for example Level 2 when
            // there are three levels. The LLCriteria section below counts something else: the
            // distinct blocks that have ratings.
            writer.WriteLine($"    <LLCriteriaCount>{model.Blocks.Count(b => b.Level == model.Levels.Length - 1)}</LLCriteriaCount>");
            writer.WriteLine($"    <AlternativeCount>{model.Alternatives.Length}</AlternativeCount>");
            writer.WriteLine("  </StoreHModel>");

            // HLevels
            writer.WriteLine("  <HLevels>");
            writer.WriteLine($"    <HLevelsCount>{model.Levels.Length}</HLevelsCount>");
            foreach (var level in model.Levels)
            {
                writer.WriteLine("    <StoreHLevel>");
                writer.WriteLine($"      <HLevelsCounter>{level.Index}</HLevelsCounter>");
                writer.WriteLine("      <valnevikRECT>");
                // Each level gets a fixed-size box laid out side by side with 220-unit spacing and
                // a width of 200. Level index 2, for example, gets left 440 and right 640.
                writer.WriteLine($"        <left>{level.Index * 220}</left>");
                writer.WriteLine("        <top>0</top>");
                writer.WriteLine($"        <right>{level.Index * 220 + 200}</right>");
                writer.WriteLine("        <bottom>22</bottom>");
                writer.WriteLine("      </valnevikRECT>");
                writer.WriteLine("      <Name>" + Esc(level.Name) + "</Name>");
                writer.WriteLine($"      <MinVerticalPos>{level.MinVerticalPos}</MinVerticalPos>");
                writer.WriteLine($"      <MaxVerticalPos>{level.MaxVerticalPos}</MaxVerticalPos>");
                writer.WriteLine("    </StoreHLevel>");
            }
            writer.WriteLine("  </HLevels>");

            // HBlocks
            writer.WriteLine("  <HBlocks>");
            writer.WriteLine($"    <HBlockCount>{model.Blocks.Length}</HBlockCount>");
            foreach (var hb in model.Blocks)
            {
                writer.WriteLine("    <HBlock>");
                writer.WriteLine($"      <HBlockID>{hb.Id}</HBlockID>");
                writer.WriteLine("      <Name>" + Esc(hb.Name) + "</Name>");
                if (!string.IsNullOrEmpty(hb.Note))
                    writer.WriteLine("      <Note>" + Esc(hb.Note) + "</Note>");
                if (!string.IsNullOrEmpty(hb.Question))
                    writer.WriteLine("      <Question>" + Esc(hb.Question) + "</Question>");
                if (!string.IsNullOrEmpty(hb.Xid))
                    writer.WriteLine("      <XID>" + Esc(hb.Xid) + "</XID>");
                writer.WriteLine("      <Cell>");
                writer.WriteLine($"        <Level>{hb.Level}</Level>");
                writer.WriteLine($"        <VerticalPos>{hb.VerticalPos}</VerticalPos>");
                writer.WriteLine("      </Cell>");
                if (hb.ScaleIndex.HasValue && !string.IsNullOrEmpty(hb.ScaleType))
                {
                    writer.WriteLine($"      <AssignedScaleIndex>{hb.ScaleIndex.Value}</AssignedScaleIndex>");
                    writer.WriteLine("      <AssignedScaleType>" + Esc(hb.ScaleType) + "</AssignedScaleType>");
                }

                // A block with no children counts as a leaf, whatever its Level value is.
                var isLeaf = hb.Children.Length == 0;
                var numeric = 0;
                var verbal = 0;
                var pairwise = 0;
                // Only a leaf with a scale index fills one of the three per-kind indexes. A
                // ScaleType other than "Numeric", "Verbal" or "Pairwise" leaves all three at 0,
                // even though AssignedScaleIndex was already written above.
                if (isLeaf && hb.ScaleIndex.HasValue)
                {
                    switch (hb.ScaleType)
                    {
                        case "Numeric": numeric = hb.ScaleIndex.Value; break;
                        case "Verbal": verbal = hb.ScaleIndex.Value; break;
                        case "Pairwise": pairwise = hb.ScaleIndex.Value; break;
                    }
                }

                var pairwiseParent = !isLeaf && hb.ChildWeightingMode == ValnevikChildWeightingMode.PairwiseComparison;
                // The code is 1 for a leaf, 3 for a parent weighted by pairwise comparison and 2
                // for any other parent.
                var ratingsType = isLeaf ? 1 : pairwiseParent ? 3 : 2;

                // Leaves write -1 and all other blocks write 0.
                writer.WriteLine($"      <IsLowestCriteriaB>{(isLeaf ? -1 : 0)}</IsLowestCriteriaB>");
                writer.WriteLine($"      <Ratings_Type>{ratingsType}</Ratings_Type>");
                writer.WriteLine($"      <NumericScaleIndex>{numeric}</NumericScaleIndex>");
                writer.WriteLine($"      <VerbalScaleIndex>{verbal}</VerbalScaleIndex>");
                // A pairwise parent writes its own ChildPairwiseScaleIndex, or 0 when that is
                // null. A leaf writes the index from its "Pairwise" scale. Any other parent writes
                // 0.
                writer.WriteLine($"      <PairwiseScaleIndex>{(pairwiseParent ? hb.ChildPairwiseScaleIndex ?? 0 : pairwise)}</PairwiseScaleIndex>");
                writer.WriteLine($"      <ChildCount>{hb.Children.Length}</ChildCount>");

                if (hb.Children.Length > 0)
                {
                    writer.WriteLine("      <Descendants>");
                    var childIdx = 0;
                    foreach (var child in hb.Children)
                    {
                        writer.WriteLine("        <Descendant>");
                        // ChildCounter is the child's position within this parent. ChildHBIndex is
                        // the referenced block's id.
                        writer.WriteLine($"          <ChildCounter>{childIdx++}</ChildCounter>");
                        writer.WriteLine($"          <ChildHBIndex>{child.ChildBlockId}</ChildHBIndex>");
                        writer.WriteLine("          <RawWeights>" + Inv(child.RawWeight) + "</RawWeights>");
                        writer.WriteLine("          <PVector>" + Inv(child.PVector) + "</PVector>");
                        // The pairwise matrix row is nested only under pairwise parents, and only
                        // when the child carries a non-empty row.
                        if (pairwiseParent && child.PairwiseRow is { Length: > 0 } row)
                        {
                            writer.WriteLine("          <Descendants2>");
                            var inner = 0;
                            foreach (var other in hb.Children)
                            {
                                // The row is aligned to the sibling list by position. If there are
                                // three children and a row of length 2, the third entry is written
                                // as 0. Row entries beyond the child count are never written.
                                var raw = inner < row.Length ? row[inner] : 0;
                                writer.WriteLine("            <Descendant2>");
                                writer.WriteLine($"              <Child2Counter>{inner}</Child2Counter>");
                                writer.WriteLine($"              <Child2HBIndex>{other.ChildBlockId}</Child2HBIndex>");
                                writer.WriteLine($"              <RawPCMatrix>{raw}</RawPCMatrix>");
                                writer.WriteLine("            </Descendant2>");
                                inner++;
                            }

                            writer.WriteLine("          </Descendants2>");
                        }

                        writer.WriteLine("        </Descendant>");
                    }

                    writer.WriteLine("      </Descendants>");
                }

                writer.WriteLine("    </HBlock>");
            }
            writer.WriteLine("  </HBlocks>");

            // IsDefaultOrEmpty also covers a default ImmutableArray, on which GroupBy would throw.
            // Each key collects all ratings for one criterion block, keeping the ratings in their
            // original order.
            var ratingsByBlock = model.Ratings.IsDefaultOrEmpty
                ? new Dictionary<int, List<ValnevikAlternativeRating>>()
                : model.Ratings.GroupBy(r => r.CriterionBlockId)
                    .ToDictionary(g => g.Key, g => g.ToList());

            // ToDictionary throws on duplicate block ids, and the catch turns that into a failed
            // export.
            var blockNamesById = model.Blocks.ToDictionary(b => b.Id, b => b.Name);

            // LLCriteria
            writer.WriteLine("  <LLCriteria>");
            // Only blocks that actually have ratings appear here. LLIndex numbers them in the
            // dictionary's enumeration order.
            writer.WriteLine($"    <LLCriteriaCount>{ratingsByBlock.Count}</LLCriteriaCount>");
            var llIndex = 0;
            foreach (var kv in ratingsByBlock)
            {
                writer.WriteLine("    <LLCriterion>");
                writer.WriteLine($"      <LLIndex>{llIndex++}</LLIndex>");
                writer.WriteLine($"      <HBIndex>{kv.Key}</HBIndex>");
                // A rating that points to an unknown block id gets an empty name and no
                // ValueFunction element.
                var leafName = blockNamesById.TryGetValue(kv.Key, out var nm) ? nm : string.Empty;
                writer.WriteLine("      <LCName>" + Esc(leafName) + "</LCName>");
                var leafBlock = model.Blocks.FirstOrDefault(b => b.Id == kv.Key);
                if (leafBlock?.ValueFunction is { } vf)
                {
                    // -1 means true and 0 means false, the same convention used by the other
                    // B-suffixed flags in this format.
                    var defined = vf.IsDefined ? -1 : 0;
                    var curveType = vf.CurveType;
                    // An increasing value function writes -1 here, a declining one 0.
                    var positiveSlopeFlag = vf.Slope == ValnevikValueSlope.Increasing ? -1 : 0;
                    writer.WriteLine("      <ValueFunction>");
                    writer.WriteLine($"        <IsDefinedB>{defined}</IsDefinedB>");
                    writer.WriteLine("        <CurveParameters>");
                    writer.WriteLine($"          <curvetype>{curveType}</curvetype>");
                    // All other curve types write only the curvetype element with no parameters.
                    if (curveType == ExponentialCurveType || curveType == CustomPointsCurveType)
                    {
                        writer.WriteLine("          <parameters>");
                        foreach (var p in BuildCurveParams(vf))
                            writer.WriteLine("            <p>" + Inv(p) + "</p>");
                        writer.WriteLine("          </parameters>");
                    }
                    writer.WriteLine("        </CurveParameters>");
                    writer.WriteLine($"        <IsPositiveSlopeB>{positiveSlopeFlag}</IsPositiveSlopeB>");
                    writer.WriteLine("      </ValueFunction>");
                }
                writer.WriteLine("      <AltRatings>");
                foreach (var r in kv.Value)
                {
                    writer.WriteLine("        <AltRating>");
                    writer.WriteLine($"          <AltIndex>{r.AlternativeId}</AltIndex>");
                    writer.WriteLine("          <PVector>" + Inv(r.PVector) + "</PVector>");
                    writer.WriteLine("          <RawWeights>" + Inv(r.RawWeight) + "</RawWeights>");
                    writer.WriteLine("        </AltRating>");
                }
                writer.WriteLine("      </AltRatings>");
                writer.WriteLine("    </LLCriterion>");
            }
            writer.WriteLine("  </LLCriteria>");

            // Scales
            writer.WriteLine("  <Scales>");
            // Any scale that is not one of the three handled types is skipped without any output
            // or warning.
            foreach (var scale in model.Scales)
            {
                switch (scale)
                {
                    case ValnevikNumericScale ns:
                        writer.WriteLine("    <NumericScale>");
                        writer.WriteLine($"      <iCounter>{ns.Index}</iCounter>");
                        // iCounter and ScaleIndex both take the scale's Index, so the counter
                        // follows the model's own indexes rather than the loop position.
                        writer.WriteLine($"      <ScaleIndex>{ns.Index}</ScaleIndex>");
                        writer.WriteLine("      <ScaleName>" + Esc(ns.Name) + "</ScaleName>");
                        writer.WriteLine("      <BestValue>" + Inv(ns.BestValue) + "</BestValue>");
                        writer.WriteLine("      <WorstValue>" + Inv(ns.WorstValue) + "</WorstValue>");
                        if (!string.IsNullOrEmpty(ns.Units))
                            writer.WriteLine("      <Units>" + Esc(ns.Units) + "</Units>");
                        writer.WriteLine("    </NumericScale>");
                        break;
                    case ValnevikVerbalScale vs:
                        writer.WriteLine("    <VerbalScale>");
                        writer.WriteLine($"      <iCounter>{vs.Index}</iCounter>");
                        writer.WriteLine($"      <ScaleIndex>{vs.Index}</ScaleIndex>");
                        writer.WriteLine("      <VerbalScaleName>" + Esc(vs.Name) + "</VerbalScaleName>");
                        // Each verbal item becomes its own ScaleItemValue element, in list order.
                        foreach (var item in vs.Items)
                            writer.WriteLine("      <ScaleItemValue>" + Esc(item) + "</ScaleItemValue>");
                        writer.WriteLine("    </VerbalScale>");
                        break;
                    case ValnevikPairwiseScale ps:
                        writer.WriteLine("    <PairwiseScale>");
                        writer.WriteLine($"      <iCounter>{ps.Index}</iCounter>");
                        writer.WriteLine($"      <ScaleIndex>{ps.Index}</ScaleIndex>");
                        writer.WriteLine("      <ScaleName>" + Esc(ps.Name) + "</ScaleName>");
                        writer.WriteLine("    </PairwiseScale>");
                        break;
                }
            }
            writer.WriteLine("  </Scales>");

            // Alternatives
            writer.WriteLine("  <HBAlternatives>");
            foreach (var alt in model.Alternatives)
            {
                writer.WriteLine("    <HBAlternative>");
                writer.WriteLine($"      <AltIndex>{alt.Id}</AltIndex>");
                writer.WriteLine("      <AltHBName>" + Esc(alt.Name) + "</AltHBName>");
                if (!string.IsNullOrEmpty(alt.Note))
                    writer.WriteLine("      <Note>" + Esc(alt.Note) + "</Note>");
                // The Score element is written only when the alternative has a value, so an
                // unscored alternative has no Score element at all.
                if (alt.Score.HasValue)
                    writer.WriteLine("      <Score>" + Inv(alt.Score.Value) + "</Score>");
                writer.WriteLine("    </HBAlternative>");
            }
            writer.WriteLine("  </HBAlternatives>");

            // This is always written empty, which matches the uncertainty simplification recorded
            // when the import carried such data.
            writer.WriteLine("  <Uncertainties />");
            writer.WriteLine("</VALNEVIK>");
        }
        catch (Exception ex)
        {
            return Task.FromResult(new ExportResult(
                false,
                simplifications.ToImmutableArray(),
                warnings.ToImmutableArray(),
                null,
                ex.Message));
        }

        // This point is reached only after the try block has finished and the writer has been
        // disposed. That means metadata exists only for a file that was written completely.
        metadata = new ValnevikExportMetadata(
            ".ixrovik",
            simplifications.ToImmutableArray(),
            warnings.ToImmutableArray());

        return Task.FromResult(new ExportResult(
            true,
            simplifications.ToImmutableArray(),
            warnings.ToImmutableArray(),
            metadata,
            null));
    }

    /// <summary>
    /// Fills the simplification list from the model's import metadata and the fidelity matrix.
    /// Nothing is added to warnings here.
    /// </summary>
    private static void RecordFidelityDecisions(
        ValnevikModel model,
        List<string> simplifications,
        List<string> warnings)
    {
        // The comparison with true treats missing ImportMetadata the same as false.
        if (model.ImportMetadata?.HadUncertaintyData == true)
        {
            simplifications.Add("Uncertainty distributions are omitted on export.");
        }

        // With the set as declared, "RichTextNotes" is in Omitted, so this message is added on
        // every export.
        if (V1FidelityMatrix.Omitted.Contains("RichTextNotes"))
        {
            simplifications.Add("Rich-text notes are exported as plain text only.");
        }
    }

    /// <summary>
    /// Returns a fixed 23-slot array. For custom points, slots 0–9 hold up to ten X values and
    /// slots 11–20 the matching values. Unfilled slots in those ranges keep -1313, and slots 10, 21
    /// and 22 stay 0. Any curve type that is neither custom nor exponential gets all zeros.
    /// </summary>
    private static double[] BuildCurveParams(ValnevikValueFunction vf)
    {
        const int paramCount = 23;
        var p = new double[paramCount];
        if (vf.CurveType == CustomPointsCurveType)
        {
            for (var i = 0; i < paramCount; i++)
                p[i] = (i <= 9 || (i >= 11 && i <= 20)) ? -1313 : 0;
            var pts = vf.CustomPoints;
            // Only the first ten points are copied. With three points, slots 0–2 and 11–13 are
            // filled, while 3–9 and 14–20 keep -1313.
            for (var i = 0; i < pts.Length && i <= 9; i++)
            {
                p[i] = pts[i].X;
                p[11 + i] = pts[i].Value;
            }
        }
        else if (vf.CurveType == ExponentialCurveType)
        {
            // The exponential curve uses slot 0 for the reference X, slot 1 for the coefficient
            // and slot 11 for the reference value. All other slots remain 0.
            p[0] = vf.ExpReferenceX;
            p[1] = vf.ExpCoefficient;
            p[11] = vf.ExpReferenceValue;
        }
        return p;
    }

    private static bool IsExportAllowed(string feature) =>
        !V1FidelityMatrix.Omitted.Contains(feature);

    /// <summary>
    /// Holds fixed sets of feature names, all compared with ordinal, case-sensitive matching. A
    /// feature name therefore matches only when its spelling and casing are exact.
    /// </summary>
    private static class V1FidelityMatrix
    {
        public static readonly HashSet<string> FullySupported = new(StringComparer.Ordinal)
        {
            "HierarchyStructure",
            "BasicNumericScales",
            "BasicVerbalScales",
            "BasicPairwiseScales",
            "PlainTextNotes",
            "AlternativesList",
        };

        public static readonly HashSet<string> Simplified = new(StringComparer.Ordinal)
        {
            "UncertaintyDistributions",
        };

        public static readonly HashSet<string> Omitted = new(StringComparer.Ordinal)
        {
            "UncertaintyDistributions",
            "AdvancedTradeOffs",
            "RichTextNotes",
        };
    }
}
