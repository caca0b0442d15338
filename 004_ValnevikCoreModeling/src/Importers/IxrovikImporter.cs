/*
 * Imports a .ixrovik file into a ValnevikModel in two layers. The light parser supplies levels and
 * the raw block list, and each Extract helper then reloads the same file as raw XML to pick up
 * what the parser leaves out: notes, child weighting, scales, scale assignments, value functions,
 * alternatives, ratings, screening rules, technique and the uncertainty count. Block ids come from
 * stored BlockID values for files this program wrote and from list position for any other file,
 * and every id-keyed dictionary from the raw XML uses the same choice. Blocks are built first and
 * then refined through non-destructive `with` copies, and ratings and screening rules are read
 * against the final block set because they resolve leaves by id or name. Each raw-XML helper
 * returns empty or default data when loading fails, so the import degrades instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Valnevik.Ixrovik;
using Valnevik.Core.Modeling.Support;

namespace Valnevik.Core.Modeling.Importers;

/// <summary>
/// Importer for light <see cref="Valnevik.Ixrovik"/> .ixrovik files into the canonical <see cref="ValnevikModel"/>.
/// Hierarchy + scale assignments + value-function extraction.
/// </summary>
public sealed class IxrovikImporter : IIxrovikImporter
{
    /// <summary>
    /// A missing file throws, but a parse failure comes back as a failed ImportResult rather than
    /// an exception. The notes and unmapped lists built here are separate from the ones
    /// ConvertToValnevikModel writes into the model's ImportMetadata.
    /// </summary>
    public async Task<(ValnevikModel Model, ImportResult Result)> ImportAsync(string ixrovikPath, CancellationToken ct = default)
    {
        if (!File.Exists(ixrovikPath))
            throw new FileNotFoundException("IXROVIK file not found", ixrovikPath);

        IxrovikDocument ixrovik;
        try
        {
            ixrovik = IxrovikParser.LoadFromFile(ixrovikPath);
        }
        catch (Exception ex)
        {
            // The model slot is null on this path, so callers must check the result's success flag
            // before touching the model.
            return (null!, new ImportResult(false, ImmutableArray<string>.Empty,
                                            ImmutableArray<string>.Empty,
                                            "Failed to parse .ixrovik with light parser: " + ex.Message));
        }

        // The path is passed on as the "file name", and each Extract helper reopens it through
        // ResolveXmlPath to read raw XML.
        var model = ConvertToValnevikModel(ixrovik, ixrovikPath);

        var unmapped = new List<string>();
        var notes = new List<string>
        {
            "PR2 importer: Scale reconstruction and full pairwise matrix support are still limited."
        };

        var result = new ImportResult(true,
                                      ImmutableArray.ToImmutableArray(notes),
                                      ImmutableArray.ToImmutableArray(unmapped),
                                      null);
        // The method does no asynchronous work, so the whole import runs synchronously on the
        // caller's thread before the task completes.
        await Task.CompletedTask;
        return (model, result);
    }

    /// <summary>
    /// A rating whose RawWeights parses to this value or lower is skipped in
    /// ExtractRatingsFromRawXml. A missing or unparseable weight parses as 0.0 and is therefore
    /// kept.
    /// </summary>
    private const double ValnevikUnsetSentinel = -1010100.0;

    /// <summary>
    /// Builds the model from the parsed document and then applies the raw-XML extras in a fixed
    /// order: exclusions, then blocks, then scale assignments, then child weighting, then value
    /// functions, then alternatives and ratings. Ratings and screening rules need the final blocks,
    /// because both look leaves up by id and by trimmed name.
    /// </summary>
    private ValnevikModel ConvertToValnevikModel(IxrovikDocument ixrovik, string fileName)
    {
        // Levels
        var levels = ixrovik.Levels.LevelList
                         .OrderBy(l => l.Counter)
                         .Select(l => new ValnevikLevel(l.Counter, l.Name ?? $"Level {l.Counter}",
                                                   l.MinVerticalPos, l.MaxVerticalPos))
                         .ToImmutableArray();

        // Indexes into this list are the ordinal ids used when the file is not one of this
        // program's exports.
        var rawBlocks = ixrovik.Blocks.BlockList;

        // Files written by this program are keyed by their stored BlockID values;
        // any other file is keyed by the block's position in the list.
        bool useOrdinalIds = !IsOurOwnExport(fileName);
        // The raw-XML extractors below repeat this choice with their own running counter over
        // HBlock elements. Their dictionaries are looked up with the ids produced here.
        int NormalizeId(System.Collections.Generic.List<HBlock> blocks, int index) =>
            useOrdinalIds ? index : blocks[index].BlockID;

        // Divider rows (PhantomB == -1) and rows whose AltIndex is set are not hierarchy blocks.
        var excludeIds = rawBlocks.Select((b, i) => (b, idx: NormalizeId(rawBlocks, i)))
                                  .Where(x => x.b.PhantomB == -1 || x.b.AltIndex != -99)
                                  .Select(x => x.idx)
                                  .ToHashSet();
        // In ordinal mode, every block index that an HBAlternative names in its HBIndex is also
        // excluded. Those blocks then drop out of the hierarchy and out of every child list at the
        // filter below.
        if (useOrdinalIds)
        {
            excludeIds.UnionWith(ExtractAlternativeBlockIds(fileName));
        }
        // The note dictionaries are keyed differently: valnevikNotes by NoteCounter,
        // blockNoteFields by block id. Resolve joins them through each block's NoteHandle.
        var valnevikNotes = ExtractValnevikNotesFromRawXml(fileName);
        var blockNoteFields = ExtractBlockNoteFieldsFromRawXml(fileName, useOrdinalIds);
        var childWeighting = ExtractChildWeightingFromRawXml(fileName, useOrdinalIds);

        // Excluded ids are removed before projection, so the id a block keeps is always its
        // pre-filter key; ids can therefore have gaps.
        var blocks = rawBlocks
                .Select((b, i) => (b, idx: NormalizeId(rawBlocks, i)))
                .Where(x => !excludeIds.Contains(x.idx))
                .Select(x =>
                {
                    var b = x.b;
                    var descendants = b.Descendants?.DescendantList;

                    // A null Descendants collection yields no children, which makes the block a
                    // leaf for the value-function and rating passes. ChildHBIndex is compared
                    // against excludeIds as stored, without renumbering.
                    var hChildren = descendants is not null
                        ? descendants
                            .Where(d => !excludeIds.Contains(d.ChildHBIndex))
                            .Select(d => new ValnevikChildRef(
                                ChildBlockId: d.ChildHBIndex,
                                RawWeight: d.RawWeights,
                                PVector: d.PVector
                            )).ToImmutableArray()
                        : ImmutableArray<ValnevikChildRef>.Empty;

                    // When no entry exists, inlineFields stays default: handle 0 and null question
                    // and XID. Resolve then falls back on the parsed block note alone.
                    blockNoteFields.TryGetValue(x.idx, out var inlineFields);
                    var note = ValnevikBlockNoteParser.Resolve(
                        valnevikHierarchicalModelNote: b.Note,
                        legacyInlineQuestionText: inlineFields.InlineQuestion,
                        legacyInlineXidText:     inlineFields.InlineXid,
                        noteHandle:              inlineFields.NoteHandle,
                        valnevikNotesByHandle:        valnevikNotes);
                    // Value functions are left null here and attached later, only to leaves.
                    return new ValnevikHBlock(
                        Id: x.idx,
                        Name: !string.IsNullOrWhiteSpace(b.Name) ? b.Name : $"Block {x.idx}",
                        Level: b.Cell?.Level ?? 0,
                        VerticalPos: b.Cell?.VerticalPos ?? 0,
                        Note: note.Note,
                        Children: hChildren,
                        ValueFunction: null,
                        Question: note.Question,
                        Xid: note.Xid
                    );
                })
                .ToImmutableArray();

        // Apply scale assignments extracted from HBlocks
        var scales = ExtractScalesFromRawXml(fileName);
        // This compares the scale's runtime type name with "Valnevik" and "Scale" removed. For
        // example, ValnevikNumericScale becomes "Numeric". An assignment naming an index or type
        // that no extracted scale has is dropped, and the block keeps its own scale fields.
        bool IsValidAssignment(int idx, string type) => scales.Any(s =>
            s.Index == idx &&
            s.GetType().Name.Replace("Valnevik", "").Replace("Scale", "") == type);
        // The predicate checks only the per-type index fields inside the extractor. An explicit
        // AssignedScaleIndex/AssignedScaleType pair is stored unchecked, which is why the same
        // check is repeated below.
        var scaleAssignments = ExtractScaleAssignmentsFromRawXml(fileName, useOrdinalIds, IsValidAssignment);
        if (scaleAssignments.Count > 0)
        {
            // For example, an explicit assignment of (7, "Verbal") with no verbal scale at index 7
            // fails IsValidAssignment, and the block is returned unchanged.
            blocks = blocks.Select(b =>
            {
                if (!scaleAssignments.TryGetValue(b.Id, out var assignment))
                    return b;
                if (!IsValidAssignment(assignment.Index, assignment.Type))
                    return b;
                return b with { ScaleIndex = assignment.Index, ScaleType = assignment.Type };
            }).ToImmutableArray();
        }

        // Apply child-weighting modes and pairwise child rows
        if (childWeighting.Count > 0)
        {
            // Only blocks present in childWeighting and having at least one surviving child are
            // rewritten. The extractor stores an entry only for pairwise-weighted blocks.
            blocks = blocks.Select(b =>
            {
                if (!childWeighting.TryGetValue(b.Id, out var weighting))
                    return b;
                if (b.Children.Length == 0)
                    return b;

                // Rows are keyed by the raw ChildHBIndex, the same value stored as ChildBlockId. A
                // child without a row keeps its existing PairwiseRow.
                var childrenWithRows = b.Children.Select(c =>
                {
                    if (!weighting.PairwiseRows.TryGetValue(c.ChildBlockId, out var row))
                        return c;
                    return c with { PairwiseRow = row };
                }).ToImmutableArray();

                // The preset is inferred from the children's raw weights only in LocalScale mode;
                // any other mode keeps the block's current preset.
                return b with
                {
                    Children = childrenWithRows,
                    ChildWeightingMode = weighting.Mode,
                    ChildPairwiseScaleIndex = weighting.PairwiseScaleIndex,
                    ParentWeightScalePreset = weighting.Mode == ValnevikChildWeightingMode.LocalScale
                        ? ParentWeightCalculator.InferPreset(b.Children.Select(ch => ch.RawWeight))
                        : b.ParentWeightScalePreset
                };
            }).ToImmutableArray();
        }

        // Attach value functions from LLCriterion/LCName to matching leaf blocks
        var valueFunctions = ExtractValueFunctionsFromRawXml(fileName);
        if (valueFunctions.Count > 0)
        {
            // Only leaves receive a value function. The lookup uses the block's trimmed name
            // against the LCName keys, with the dictionary's default case-sensitive comparison.
            blocks = blocks.Select(b =>
            {
                if (b.Children.Length != 0)
                    return b;
                if (!valueFunctions.TryGetValue(b.Name.Trim(), out var vf))
                    return b;
                return b with { ValueFunction = vf };
            }).ToImmutableArray();
        }

        var alternatives = ExtractAlternativesFromRawXml(fileName);
        // Ratings are read after all block passes, so leaf detection reflects the excluded
        // children.
        var ratings = ExtractRatingsFromRawXml(fileName, blocks);

        var notes = new List<string>();
        var unmapped = new List<string>();

        notes.Add("PR2: Scale + value-function extraction in place. Uncertainty and full pairwise detection are still basic.");

        // A technique value in the 16..31 range declares the classic Tradeoffs technique,
        // which this editor does not elicit.
        var rawTechnique = ExtractTechnique(fileName);
        // Integer division maps 16..31 to 1. Negative values such as -16 give -1, so they do not
        // trigger the note.
        if (rawTechnique is { } rawTech && rawTech / 16 == 1)
        {
            notes.Add("This model declares the classic Tradeoffs preference technique; this editor elicits preferences via weights (direct/pairwise) only.");
        }

        // A classic <Uncertainties> collection without any rating-level uncertainty is reported as not imported.
        bool hasUncertainty = ratings.Any(r => r.Uncertainty is {} u && u.Type != ValnevikDistributionType.None);
        int classicCount = ExtractClassicUncertaintyCount(fileName);
        // When ratings already carry uncertainty, the classic collection is not reported as
        // omitted, even if its count is non-zero.
        if (classicCount > 0 && !hasUncertainty)
        {
            unmapped.Add($"Classic indexed Uncertainties collection ({classicCount} definition(s)) — not imported");
            notes.Add($"This model defines {classicCount} classic uncertainty distribution(s) in the "
                +  "indexed <Uncertainties> collection, which this importer does not yet resolve. "
                +  "Re-enter them via Model ▸ Uncertainty….");
        }

        // Warnings is a single string made of the notes joined by " | ". HadUncertaintyData is
        // true when either source of uncertainty was seen.
        var metadata = new ValnevikImportMetadata(
            SourceFormat: ".ixrovik",
            SourceFileName: fileName,
            HadUncertaintyData: hasUncertainty || classicCount > 0,
            HadComplexPairwiseMatrices: false,
            HadValueFunctions: valueFunctions.Count > 0,
            OmittedFeatures: unmapped.ToImmutableArray(),
            Warnings: string.Join(" | ", notes));

        // The model name falls back to the file name without its extension when the document has
        // no hierarchy model name.
        return new ValnevikModel
        {
            Version = "1.0",
            Name = ixrovik.HierarchyModel?.Name ?? Path.GetFileNameWithoutExtension(fileName),
            Levels = levels,
            Blocks = blocks,
            Scales = scales,
            Alternatives = alternatives,
            Ratings = ratings,
            RawTechnique = rawTechnique,
            ScreeningRules = ExtractScreeningRulesFromRawXml(fileName, blocks),
            ImportMetadata = metadata
        };
    }

    /// <summary>
    /// Reads every Rule under any Rules element and resolves its clauses to block ids by name. Any
    /// load or parse exception discards all rules.
    /// </summary>
    private ImmutableArray<ValnevikScreeningRule> ExtractScreeningRulesFromRawXml(string sourceFileName, ImmutableArray<ValnevikHBlock> blocks)
    {
        var filePath = ResolveXmlPath(sourceFileName);
        if (filePath is null) return ImmutableArray<ValnevikScreeningRule>.Empty;
        try
        {
            var doc = XDocument.Load(filePath);
            // Rule clauses refer to blocks by name; a clause naming no imported block is dropped.
            var nameToId = blocks
                .GroupBy(b => b.Name.Trim(), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().Id, StringComparer.OrdinalIgnoreCase);
            var builder = ImmutableArray.CreateBuilder<ValnevikScreeningRule>();
            foreach (var rule in doc.Descendants("Rules").Elements("Rule"))
            {
                var clausesBuilder = ImmutableArray.CreateBuilder<ValnevikRuleClause>();
                foreach (var clause in rule.Descendants("RuleClause"))
                {
                    var nameText = clause.Element("RuleHBName")?.Value?.Trim() ?? "";
                    if (!nameToId.TryGetValue(nameText, out var blockId)) continue;
                    // Only the exact text "1" makes mustBeB false. A missing MustBeB element
                    // therefore yields true.
                    var mustBeB = clause.Element("MustBeB")?.Value?.Trim() != "1";
                    var condition = clause.Element("ConditionText")?.Value?.Trim() ?? "no worse than";
                    // An unparseable or missing Value leaves value at 0.
                    double.TryParse(clause.Element("Value")?.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value);
                    clausesBuilder.Add(new ValnevikRuleClause(blockId, nameText, mustBeB, condition, value));
                }
                // A rule whose clauses were all dropped is omitted. The fallback name counts kept
                // rules, so if the first rule is dropped and the second has no name, it becomes
                // "Rule 1".
                if (clausesBuilder.Count > 0)
                    builder.Add(new ValnevikScreeningRule(rule.Element("Name")?.Value?.Trim() is { Length: > 0 } n ? n : $"Rule {builder.Count + 1}", clausesBuilder.ToImmutable()));
            }
            return builder.ToImmutable();
        }
        catch { return ImmutableArray<ValnevikScreeningRule>.Empty; }
    }

    /// <summary>
    /// Reads the first Technique element anywhere in the document. A missing element, non-integer
    /// text or load failure gives null.
    /// </summary>
    private int? ExtractTechnique(string sourceFileName)
    {
        var filePath = ResolveXmlPath(sourceFileName);
        if (filePath is null) return null;
        try
        {
            var doc = XDocument.Load(filePath);
            var techEl = doc.Descendants("Technique").FirstOrDefault();
            return techEl != null && int.TryParse(techEl.Value, out var t) ? t : null;
        }
        catch { return null; }
    }

    /// <summary>
    /// Reads the first UncertaintyCount under an Uncertainties element. Negative counts clamp to 0,
    /// and missing or unreadable data also gives 0.
    /// </summary>
    private int ExtractClassicUncertaintyCount(string sourceFileName)
    {
        var filePath = ResolveXmlPath(sourceFileName);
        if (filePath is null) return 0;
        try
        {
            var doc = XDocument.Load(filePath);
            var countEl = doc.Descendants("Uncertainties").Elements("UncertaintyCount").FirstOrDefault();
            return countEl != null && int.TryParse(countEl.Value, out var n) ? Math.Max(0, n) : 0;
        }
        catch { return 0; }
    }

    /// <summary>
    /// Collects VALNEVIKNote entries by NoteCounter for the note-handle lookup in
    /// ConvertToValnevikModel.
    /// </summary>
    private Dictionary<int, ValnevikBlockNoteParser.ParsedBlockNote> ExtractValnevikNotesFromRawXml(string sourceFileName)
    {
        var result = new Dictionary<int, ValnevikBlockNoteParser.ParsedBlockNote>();
        var filePath = ResolveXmlPath(sourceFileName);
        if (filePath is null)
        {
            return result;
        }

        try
        {
            var doc = XDocument.Load(filePath);
            foreach (var noteEl in doc.Descendants("VALNEVIKNote"))
            {
                // Counters must be positive, so a block whose NoteHandle defaulted to 0 can never
                // match an entry here.
                if (!int.TryParse(noteEl.Element("NoteCounter")?.Value, out var counter) || counter <= 0)
                    continue;

                var noteRaw = noteEl.Element("Note")?.Value;
                var questionRaw = noteEl.Element("Question")?.Value;
                // The XID is taken from a direct child first, then from a Nodebag child.
                var xidRaw = noteEl.Element("XID")?.Value ?? noteEl.Element("Nodebag")?.Element("XID")?.Value;
                var parsed = ValnevikBlockNoteParser.Parse(noteRaw, questionRaw, xidRaw);
                // A repeated counter overwrites the earlier entry, so the last one in document
                // order wins.
                result[counter] = parsed;
            }
        }
        catch
        {
            // best effort only
        }

        return result;
    }

    /// <summary>
    /// Collects per-block NoteHandle, inline Question and inline XID, keyed by the same block ids
    /// as ConvertToValnevikModel.
    /// </summary>
    private Dictionary<int, BlockNoteFields> ExtractBlockNoteFieldsFromRawXml(string sourceFileName, bool useOrdinalIds)
    {
        var result = new Dictionary<int, BlockNoteFields>();
        var filePath = ResolveXmlPath(sourceFileName);
        if (filePath is null)
        {
            return result;
        }

        try
        {
            var doc = XDocument.Load(filePath);
            var hblocksContainer = doc.Root?.Element("HBlocks");
            // HBlock children of the root's HBlocks element are preferred. All HBlock descendants
            // are used only when that container is absent; an empty container gives an empty list
            // rather than a fallback.
            var blocks = hblocksContainer?.Elements("HBlock").ToList() ?? doc.Descendants("HBlock").ToList();
            int? ordinal = useOrdinalIds ? 0 : null;
            foreach (var hb in blocks)
            {
                // The counter is bumped before use, so the first HBlock gets id 0. In ordinal mode
                // every HBlock counts, including ones later excluded, so numbering stays
                // positional.
                if (ordinal is int) ordinal = ordinal.Value + 1;
                int blockId;
                // In stored-id mode, a block without a parseable HBlockID is skipped.
                if (ordinal is int o)
                    blockId = o - 1;
                else if (!int.TryParse(hb.Element("HBlockID")?.Value, out blockId))
                    continue;

                var handleRaw = hb.Element("NoteHandle")?.Value;
                // A missing or non-numeric NoteHandle becomes 0.
                var noteHandle = int.TryParse(handleRaw, out var handle) ? handle : 0;

                var inlineQuestion = hb.Element("Question")?.Value;
                var inlineXid = hb.Element("XID")?.Value ?? hb.Element("Nodebag")?.Element("XID")?.Value;

                result[blockId] = new BlockNoteFields(noteHandle, inlineQuestion, inlineXid);
            }
        }
        catch
        {
            // best effort only
        }

        return result;
    }

    /// <summary>
    /// Tries the path as given, then the same name under the current directory. It returns null
    /// when neither exists. An absolute sourceFileName makes both candidates the same path.
    /// </summary>
    private static string? ResolveXmlPath(string sourceFileName)
    {
        return new[]
        {
            sourceFileName,
            Path.Combine(Directory.GetCurrentDirectory(), sourceFileName)
        }.FirstOrDefault(File.Exists);
    }

    /// <summary>
    /// Records pairwise child weighting for each block that has children, keyed like the other
    /// block extractors.
    /// </summary>
    private Dictionary<int, ChildWeightingFields> ExtractChildWeightingFromRawXml(string sourceFileName, bool useOrdinalIds)
    {
        var result = new Dictionary<int, ChildWeightingFields>();
        var filePath = ResolveXmlPath(sourceFileName);
        if (filePath is null)
        {
            return result;
        }

        try
        {
            var doc = XDocument.Load(filePath);
            var hblocksContainer = doc.Root?.Element("HBlocks");
            var blocks = hblocksContainer?.Elements("HBlock").ToList() ?? doc.Descendants("HBlock").ToList();
            int? ordinal = useOrdinalIds ? 0 : null;
            foreach (var hb in blocks)
            {
                if (ordinal is int) ordinal = ordinal.Value + 1;
                int blockId;
                if (ordinal is int o)
                    blockId = o - 1;
                else if (!int.TryParse(hb.Element("HBlockID")?.Value, out blockId))
                    continue;

                // Blocks with a missing or non-positive ChildCount are skipped entirely, whatever
                // their descendants contain.
                var childCount = int.TryParse(hb.Element("ChildCount")?.Value, out var cc) ? cc : 0;
                if (childCount <= 0)
                    continue;

                var ratingsType = int.TryParse(hb.Element("Ratings_Type")?.Value, out var rt) ? rt : 0;
                // A missing PairwiseScaleIndex becomes 0, not null.
                var pairwiseIdx = int.TryParse(hb.Element("PairwiseScaleIndex")?.Value, out var pw) ? pw : 0;

                // Ratings_Type 3 selects pairwise comparison of the children
                var mode = ratingsType == 3 ? ValnevikChildWeightingMode.PairwiseComparison : ValnevikChildWeightingMode.LocalScale;

                // hasAnyNonZero is reset per block, so one block's matrix entries never affect
                // another block.
                var rows = new Dictionary<int, ImmutableArray<int>>();
                bool hasAnyNonZero = false;
                foreach (var desc in hb.Element("Descendants")?.Elements("Descendant") ?? Enumerable.Empty<XElement>())
                {
                    if (!int.TryParse(desc.Element("ChildHBIndex")?.Value, out var childIdx))
                        continue;

                    var vals = new List<int>();
                    foreach (var d2 in desc.Element("Descendants2")?.Elements("Descendant2") ?? Enumerable.Empty<XElement>())
                    {
                        // Each Descendant2 contributes one RawPCMatrix entry in document order,
                        // and unparseable text becomes 0.
                        vals.Add(int.TryParse(d2.Element("RawPCMatrix")?.Value, out var v) ? v : 0);
                        if (vals[^1] != 0)
                            hasAnyNonZero = true;
                    }

                    // A child with no Descendant2 entries gets no row, not an empty one.
                    if (vals.Count > 0)
                        rows[childIdx] = vals.ToImmutableArray();
                }

                // Any non-zero pairwise matrix entry also marks the block as pairwise-weighted.
                if (mode == ValnevikChildWeightingMode.PairwiseComparison || hasAnyNonZero)
                {
                    // Every stored entry uses PairwiseComparison mode. For example, a block with
                    // Ratings_Type 1 whose rows hold [0, 3, 0] is stored because of the 3, while
                    // the same block with all zeros is not stored at all.
                    result[blockId] = new ChildWeightingFields(
                        ValnevikChildWeightingMode.PairwiseComparison,
                        pairwiseIdx,
                        rows);
                }
            }
        }
        catch
        {
            // best effort only
        }

        return result;
    }

    /// <summary>
    /// Per-block weighting data: the mode, the pairwise scale index, and the matrix row for each
    /// child keyed by ChildHBIndex.
    /// </summary>
    private sealed record ChildWeightingFields(
        ValnevikChildWeightingMode Mode,
        int? PairwiseScaleIndex,
        Dictionary<int, ImmutableArray<int>> PairwiseRows);

    /// <summary>
    /// Per-block note data read from HBlock elements. NoteHandle is 0 when absent.
    /// </summary>
    private readonly record struct BlockNoteFields(
        int NoteHandle,
        string? InlineQuestion,
        string? InlineXid);

    /// <summary>
    /// Reads every HBAlternative and orders the alternatives by the VerticalPos of the HBlock their
    /// HBIndex points at.
    /// </summary>
    private ImmutableArray<ValnevikAlternative> ExtractAlternativesFromRawXml(string sourceFileName)
    {
        var filePath = new[]
        {
            sourceFileName,
            Path.Combine(Directory.GetCurrentDirectory(), sourceFileName)
        }.FirstOrDefault(File.Exists);

        if (filePath is null)
        {
            return ImmutableArray<ValnevikAlternative>.Empty;
        }

        try
        {
            var doc = XDocument.Load(filePath);

            // The list position is the HBlock's position among all HBlock descendants in document
            // order. A null entry means its Cell has no numeric VerticalPos.
            var hblockVerticalPos = doc.Descendants("HBlock")
                .Select(hb => int.TryParse(hb.Element("Cell")?.Element("VerticalPos")?.Value, out var p) ? p : (int?)null)
                .ToList();

            var alternatives = doc.Descendants("HBAlternative")
                .Select(x =>
                {
                    // The id comes from AltIndex, then AltCounter, and is 0 when neither parses.
                    var id = int.TryParse(x.Element("AltIndex")?.Value, out var i) ? i
                             : int.TryParse(x.Element("AltCounter")?.Value, out var c) ? c : 0;
                    var rawName = x.Element("AltHBName")?.Value;
                    var note = x.Element("Note")?.Value;
                    var rawScore = double.TryParse(x.Element("Score")?.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var s) ? s : (double?)null;
                    var hblockIdx = int.TryParse(x.Element("HBIndex")?.Value, out var hb) ? (int?)hb : null;
                    // An HBIndex that is negative, out of range or unparseable gives no position.
                    var vertPos = hblockIdx is { } h && h >= 0 && h < hblockVerticalPos.Count ? hblockVerticalPos[h] : (int?)null;

                    var alt = new ValnevikAlternative(
                        id,
                        string.IsNullOrWhiteSpace(rawName) ? $"Alternative {id}" : rawName.Trim(),
                        string.IsNullOrWhiteSpace(note) ? null : note.Trim(),
                        rawScore,
                        null
                    );
                    // Alternatives without a position sort last. OrderBy is stable, so ties keep
                    // document order; positions 3, none and 1 produce the order 1, 3, none.
                    return (alt, order: vertPos ?? int.MaxValue);
                })
                .OrderBy(t => t.order)
                .Select(t => t.alt)
                .ToImmutableArray();

            return alternatives;
        }
        catch
        {
            return ImmutableArray<ValnevikAlternative>.Empty;
        }
    }

    /// <summary>
    /// Decides the id scheme. Only a trimmed AppName exactly equal to the expected text, with
    /// case-sensitive comparison, counts. A missing file or load failure returns false, which
    /// selects ordinal ids.
    /// </summary>
    private static bool IsOurOwnExport(string sourceFileName)
    {
        var filePath = new[]
        {
            sourceFileName,
            Path.Combine(Directory.GetCurrentDirectory(), sourceFileName)
        }.FirstOrDefault(File.Exists);

        if (filePath is null)
            return false;

        try
        {
            var doc = XDocument.Load(filePath);
            var appName = doc.Root?.Element("Application")?.Element("AppName")?.Value;
            return appName?.Trim() == "Valnevik.Core.Modeling";
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Returns every parseable HBIndex from the HBAlternative elements. An empty set on failure
    /// means nothing extra is excluded.
    /// </summary>
    private HashSet<int> ExtractAlternativeBlockIds(string sourceFileName)
    {
        var filePath = new[]
        {
            sourceFileName,
            Path.Combine(Directory.GetCurrentDirectory(), sourceFileName)
        }.FirstOrDefault(File.Exists);

        if (filePath is null)
        {
            return new HashSet<int>();
        }

        try
        {
            var doc = XDocument.Load(filePath);
            return doc.Descendants("HBAlternative")
                .Select(x => x.Element("HBIndex")?.Value is { } v && int.TryParse(v, out var idx) ? (int?)idx : null)
                .Where(v => v.HasValue)
                .Select(v => v!.Value)
                .ToHashSet();
        }
        catch
        {
            return new HashSet<int>();
        }
    }

    /// <summary>
    /// Collects alternative ratings for leaf blocks from the AltRatings under each LLCriterion.
    /// </summary>
    private ImmutableArray<ValnevikAlternativeRating> ExtractRatingsFromRawXml(
        string sourceFileName,
        ImmutableArray<ValnevikHBlock> blocks)
    {
        var filePath = new[]
        {
            sourceFileName,
            Path.Combine(Directory.GetCurrentDirectory(), sourceFileName)
        }.FirstOrDefault(File.Exists);

        if (filePath is null)
        {
            return ImmutableArray<ValnevikAlternativeRating>.Empty;
        }

        // TryAdd keeps the first leaf for a trimmed name, compared case-insensitively, so later
        // leaves with the same name are never targets of name matching.
        var leafByName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var b in blocks.Where(b => b.Children.Length == 0))
            leafByName.TryAdd(b.Name.Trim(), b.Id);

        var leafIds = new HashSet<int>(blocks.Where(b => b.Children.Length == 0).Select(b => b.Id));

        try
        {
            var doc = XDocument.Load(filePath);
            var criteriaEls = doc.Descendants("LLCriterion").ToList();

            var ratings = ImmutableArray.CreateBuilder<ValnevikAlternativeRating>();
            // Each (criterion block, alternative index) pair is taken once. The first accepted
            // rating wins.
            var seen = new HashSet<(int, int)>();

            void AddFrom(XElement crit, int critBlockId)
            {
                var altRatings = crit.Element("AltRatings");
                if (altRatings is null)
                    return;

                foreach (var ar in altRatings.Elements("AltRating"))
                {
                    // A missing, unparseable or negative AltIndex skips the rating.
                    var altIdx = ParseIntNullable(ar.Element("AltIndex")?.Value) ?? -1;
                    if (altIdx < 0)
                        continue;

                    var rawWeight = ParseDoublePlain(ar.Element("RawWeights")?.Value);
                    // The sentinel test runs before seen.Add, so a skipped sentinel rating does
                    // not reserve its pair for a later criterion.
                    if (rawWeight <= ValnevikUnsetSentinel || !seen.Add((critBlockId, altIdx)))
                        continue;

                    ratings.Add(new ValnevikAlternativeRating(
                        critBlockId,
                        altIdx,
                        ParseDoublePlain(ar.Element("PVector")?.Value),
                        rawWeight,
                        ParseUncertainty(ar.Element("Uncertainty"))));
                }
            }

            // The first pass takes criteria whose HBIndex is itself a leaf id. Running it first
            // means a direct index match beats a name match for the same pair.
            foreach (var crit in criteriaEls)
            {
                var hbIdx = int.TryParse(crit.Element("HBIndex")?.Value, out var idx) ? idx : -1;
                if (!leafIds.Contains(hbIdx))
                    continue;
                AddFrom(crit, hbIdx);
            }
            // The second pass maps the remaining criteria to leaves by trimmed LCName. For
            // example, a criterion whose HBIndex 9 was excluded but whose name matches leaf 4
            // rates leaf 4.
            foreach (var crit in criteriaEls)
            {
                var hbIdx = int.TryParse(crit.Element("HBIndex")?.Value, out var idx) ? idx : -1;
                if (leafIds.Contains(hbIdx))
                    continue;
                var name = crit.Element("LCName")?.Value?.Trim();
                if (string.IsNullOrEmpty(name) || !leafByName.TryGetValue(name, out var mappedId))
                    continue;
                AddFrom(crit, mappedId);
            }

            return ratings.ToImmutable();
        }
        catch
        {
            return ImmutableArray<ValnevikAlternativeRating>.Empty;
        }
    }

    /// <summary>
    /// Builds value functions keyed by trimmed LCName. A repeated name overwrites the earlier
    /// entry, so the last one in document order wins.
    /// </summary>
    private Dictionary<string, ValnevikValueFunction> ExtractValueFunctionsFromRawXml(string sourceFileName)
    {
        var result = new Dictionary<string, ValnevikValueFunction>();
        var filePath = new[]
        {
            sourceFileName,
            Path.Combine(Directory.GetCurrentDirectory(), sourceFileName)
        }.FirstOrDefault(File.Exists);
        if (filePath is null)
        {
            return result;
        }

        try
        {
            var doc = XDocument.Load(filePath);
            foreach (var crit in doc.Descendants("LLCriterion"))
            {
                var name = crit.Element("LCName")?.Value?.Trim();
                if (string.IsNullOrEmpty(name))
                    continue;

                var vfEl = crit.Element("ValueFunction");
                if (vfEl is null)
                    continue;

                // IsDefinedB must parse to a non-zero integer; anything else skips the criterion.
                var isDefined = int.TryParse(vfEl.Element("IsDefinedB")?.Value, out var definedFlag) ? definedFlag != 0 : false;
                if (!isDefined)
                    continue;

                // A missing flag becomes -1, and only -1 maps to Increasing. For example, 0 or 1
                // yields Declining.
                var positiveSlopeFlag = int.TryParse(vfEl.Element("IsPositiveSlopeB")?.Value, out var slopeFlag) ? slopeFlag : -1;
                var curveParams = vfEl.Element("CurveParameters");
                // A missing curvetype becomes 9, which produces neither custom points nor
                // exponential parameters.
                var curveType = int.TryParse(curveParams?.Element("curvetype")?.Value, out var ct) ? ct : 9;
                var parametersEl = curveParams?.Element("parameters");
                var pars = parametersEl?.Elements("p")
                    .Select(e => double.TryParse(e.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : 0.0)
                    .ToList() ?? new List<double>();

                // Out-of-range indexes read as 0.0, so a short parameter list never throws.
                double P(int i) => i >= 0 && i < pars.Count ? pars[i] : 0.0;

                ImmutableArray<ValnevikCurvePoint> points = ImmutableArray<ValnevikCurvePoint>.Empty;
                double a = 0, b = 0, c = 0;

                // A parameter within 1.0 of the constant counts as unset.
                bool IsSet(double v) => Math.Abs(v - (-1313.0)) > 1.0;
                if (curveType == 10)
                {
                    var pts = ImmutableArray.CreateBuilder<ValnevikCurvePoint>();
                    // Point i pairs p[i] as x with p[11 + i] as y, for up to ten points. A missing
                    // y reads as 0.0, which counts as set, so with only five parameters p[0] still
                    // yields the point (p[0], 0).
                    for (int i = 0; i <= 9; i++)
                    {
                        if (IsSet(P(i)) && IsSet(P(11 + i)))
                            pts.Add(new ValnevikCurvePoint(P(i), P(11 + i)));
                    }
                    points = pts.ToImmutable();
                }
                else if (curveType == 8)
                {
                    // The curve type 8 parameters are p[0], p[1] and p[11]. For all other types a,
                    // b and c stay 0.
                    a = P(0); b = P(1); c = P(11);
                }

                result[name] = new ValnevikValueFunction(
                    IsDefined: true,
                    Slope: positiveSlopeFlag == -1 ? ValnevikValueSlope.Increasing : ValnevikValueSlope.Declining,
                    CurveType: curveType,
                    CustomPoints: points,
                    ExpReferenceX: a,
                    ExpCoefficient: b,
                    ExpReferenceValue: c
                );
            }
        }
        catch
        {
            // best effort only
        }

        return result;
    }

    /// <summary>
    /// Produces at most one (index, type) per block id. The type strings match the shortened class
    /// names that IsValidAssignment compares against.
    /// </summary>
    private Dictionary<int, (int Index, string Type)> ExtractScaleAssignmentsFromRawXml(string sourceFileName, bool useOrdinalIds, Func<int, string, bool> hasScale)
    {
        // An index counts when the model has a scale of that type with that index; 0 is a real
        // index.
        int? ScaleIdx(XElement r, string name, string type)
        {
            var v = r.Element(name)?.Value;
            return int.TryParse(v, out var i) && hasScale(i, type) ? i : null;
        }

        var result = new Dictionary<int, (int, string)>();
        var filePath = new[]
        {
            sourceFileName,
            Path.Combine(Directory.GetCurrentDirectory(), sourceFileName)
        }.FirstOrDefault(File.Exists);

        if (filePath is null)
        {
            return result;
        }

        try
        {
            var doc = XDocument.Load(filePath);
            var hblocksContainer = doc.Root?.Element("HBlocks");
            var blocks = hblocksContainer?.Elements("HBlock").ToList() ?? doc.Descendants("HBlock").ToList();

            int? ordinal = useOrdinalIds ? 0 : null;
            foreach (var hb in blocks)
            {
                if (ordinal is int) ordinal = ordinal.Value + 1;
                int blockId;
                if (ordinal is int o)
                {
                    blockId = o - 1;
                }
                else if (!int.TryParse(hb.Element("HBlockID")?.Value, out blockId))
                {
                    continue;
                }

                var assignedType = hb.Element("AssignedScaleType")?.Value;

                // An explicit AssignedScaleIndex with a non-blank type wins and is stored without
                // checking; the caller checks it again.
                if (int.TryParse(hb.Element("AssignedScaleIndex")?.Value, out var assignedIdx) && !string.IsNullOrWhiteSpace(assignedType))
                {
                    result[blockId] = (assignedIdx, assignedType.Trim());
                    continue;
                }

                var isLowest = hb.Element("IsLowestCriteriaB")?.Value?.Trim();
                // Only blocks whose IsLowestCriteriaB is exactly "-1" take the per-type index
                // fields.
                if (isLowest != "-1")
                {
                    continue;
                }

                var numIdx = ScaleIdx(hb, "NumericScaleIndex", "Numeric");
                var verIdx = ScaleIdx(hb, "VerbalScaleIndex", "Verbal");
                var pairIdx = ScaleIdx(hb, "PairwiseScaleIndex", "Pairwise");

                if (numIdx == null && verIdx == null && pairIdx == null)
                {
                    continue;
                }

                // Numeric beats Verbal, which beats Pairwise. For example, NumericScaleIndex 5
                // with no numeric scale 5, plus a valid VerbalScaleIndex 2, gives (2, "Verbal").
                var (idx, type) = numIdx != null ? (numIdx.Value, "Numeric")
                                  : verIdx != null ? (verIdx.Value, "Verbal")
                                  : (pairIdx!.Value, "Pairwise");

                result[blockId] = (idx, type);
            }
        }
        catch
        {
            // best effort only
        }

        return result;
    }

    /// <summary>
    /// Reads numeric, verbal and pairwise scales in that order. It falls back to a single default
    /// 0-100 numeric scale only when the file is missing or a failure leaves the list empty.
    /// </summary>
    private ImmutableArray<ValnevikScale> ExtractScalesFromRawXml(string sourceFileName)
    {
        static int? IndexOf(XElement e)
        {
            var v = e.Element("ScaleIndex")?.Value;
            return int.TryParse(v, out var i) ? i : (int?)null;
        }
        static int? CounterOf(XElement e)
        {
            var v = e.Element("iCounter")?.Value;
            return int.TryParse(v, out var i) ? i : (int?)null;
        }

        var filePath = new[]
        {
            sourceFileName,
            Path.Combine(Directory.GetCurrentDirectory(), sourceFileName)
        }.FirstOrDefault(File.Exists);

        var scales = new List<ValnevikScale>();
        // Without a file the model still gets one scale, at index 0. With a file but no scale
        // elements, the list stays empty.
        if (filePath is null)
        {
            scales.Add(new ValnevikNumericScale { Index = 0, Name = "Default (0-100)", BestValue = 100.0, WorstValue = 0.0 });
            return scales.ToImmutableArray();
        }

        try
        {
            var doc = XDocument.Load(filePath);
            // The scale key is <iCounter>, then <ScaleIndex>, then the position among scales of its kind.
            var numericEls = doc.Root?.Descendants("NumericScale") ?? Enumerable.Empty<XElement>();
            int nIdx = 0;
            foreach (var s in numericEls)
            {
                // The fallback index counts scales of this kind only, so the first numeric and the
                // first verbal scale can both end up at index 0 when neither has an explicit
                // index.
                var scaleIndex = CounterOf(s) ?? IndexOf(s) ?? nIdx;
                var name = s.Element("ScaleName")?.Value;
                var units = s.Element("Units")?.Value;
                // The name comes from ScaleName, then Units, then "Numeric-n" with n counting from
                // 1.
                var itemName = !string.IsNullOrWhiteSpace(name) ? name.Trim()
                             : !string.IsNullOrWhiteSpace(units) ? units.Trim()
                             : $"Numeric-{nIdx + 1}";
                scales.Add(new ValnevikNumericScale
                {
                    Index = scaleIndex,
                    Name = itemName,
                    BestValue = ParseDouble(s.Element("BestValue")?.Value, 100.0),
                    WorstValue = ParseDouble(s.Element("WorstValue")?.Value, 0.0),
                    Units = string.IsNullOrWhiteSpace(units) ? null : units.Trim()
                });
                nIdx++;
            }

            var verbalEls = doc.Root?.Descendants("VerbalScale") ?? Enumerable.Empty<XElement>();
            int vIdx = 0;
            foreach (var s in verbalEls)
            {
                var scaleIndex = CounterOf(s) ?? IndexOf(s) ?? vIdx;
                var name = s.Element("VerbalScaleName")?.Value;
                // Items are the trimmed, non-empty ScaleItemValue texts anywhere inside the scale,
                // in document order.
                var items = s.Descendants("ScaleItemValue")
                             .Select(x => x.Value?.Trim())
                             .Where(x => !string.IsNullOrEmpty(x))
                             .ToImmutableArray();
                scales.Add(new ValnevikVerbalScale
                {
                    Index = scaleIndex,
                    Name = string.IsNullOrWhiteSpace(name) ? $"Verbal-{vIdx + 1}" : name.Trim(),
                    Items = items
                });
                vIdx++;
            }

            var pairEls = doc.Root?.Descendants("PairwiseScale") ?? Enumerable.Empty<XElement>();
            int pIdx = 0;
            foreach (var s in pairEls)
            {
                var scaleIndex = CounterOf(s) ?? IndexOf(s) ?? pIdx;
                var name = s.Element("ScaleName")?.Value;
                scales.Add(new ValnevikPairwiseScale
                {
                    Index = scaleIndex,
                    Name = string.IsNullOrWhiteSpace(name) ? $"Pairwise-{pIdx + 1}" : name.Trim()
                });
                pIdx++;
            }
        }
        catch
        {
            // Scales read before the failure are kept, and the default is added only when none
            // were read.
            if (!scales.Any())
            {
                scales.Add(new ValnevikNumericScale { Index = 0, Name = "Default (0-100)", BestValue = 100.0, WorstValue = 0.0 });
            }
        }

        return scales.ToImmutableArray();
    }

    // --- Static element/value parsers ---

    internal static int? ParseInt(string? s)
        => int.TryParse(s, out var i) ? i : null;

    internal static int? ParseIntNullable(string? s)
        => int.TryParse(s, out var i) ? i : null;

    /// <summary>
    /// Uses invariant culture, so "1.5" always parses with a dot. Empty or invalid text returns
    /// 0.0.
    /// </summary>
    internal static double ParseDoublePlain(string? s)
        => double.TryParse(s, System.Globalization.NumberStyles.Float,
                           System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0.0;

    /// <summary>
    /// Builds an uncertainty from a rating's Uncertainty element. Null is returned for a missing
    /// element.
    /// </summary>
    internal static ValnevikUncertainty? ParseUncertainty(XElement? u)
    {
        if (u is null) return null;
        var discriminator = u.Element("Type")?.Value;
        // The Type text must name a ValnevikDistributionType member, ignoring case. None or an unknown
        // name yields no uncertainty.
        if (!Enum.TryParse<ValnevikDistributionType>(discriminator, ignoreCase: true, out var t) || t == ValnevikDistributionType.None)
            return null;
        // Bounds return NaN instead of 0 when absent or unparseable, so a missing bound is
        // distinguishable from a zero bound. Mean and StdDev default to 0.0.
        static double P(XElement u, string n)
        {
            var e = u.Element(n);
            return e != null && double.TryParse(e.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : double.NaN;
        }
        return new ValnevikUncertainty(t,
            ParseDoublePlain(u.Element("Mean")?.Value),
            ParseDoublePlain(u.Element("StdDev")?.Value),
            P(u, "Lower"), P(u, "Upper"));
    }

    internal static int? ParseIntNullableForVf(string? s)
        => int.TryParse(s, out var i) ? i : null;

    internal static double ParseDoublePlainForVf(string? s)
        => double.TryParse(s, System.Globalization.NumberStyles.Float,
                           System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0.0;

    /// <summary>
    /// Same invariant-culture parse as ParseDoublePlain, but with a caller-chosen fallback, such as
    /// 100.0 for a scale's best value.
    /// </summary>
    internal static double ParseDouble(string? s, double fallback)
        => double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : fallback;
}
