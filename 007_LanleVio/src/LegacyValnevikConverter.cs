/*
 * Reads legacy binary hierarchy models into an IXROVIK XML document, and writes such a document
 * back out in the same binary layout. On the read path, the Try* converters copy the input into
 * memory, Parser.Read walks the file section by section into a Model, and BuildXml emits one XML
 * section per Model list while CreateNote numbers notes into a shared table. On the write path,
 * TryWriteLegacyValnevik rebuilds a Model with ModelFromIxrovik through the Child, Children and
 * Av* helpers, then WriteModel emits it in the field order the Parser reads. Both paths use
 * fixed-size arrays of the Max* constants plus one slots, and XML counters carry slot positions so
 * gaps survive a round trip. The three Try* entry points report failure as a false return with an
 * error message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace LanleVio;

/// <summary>
/// Converts legacy binary Criterium models (3.x / 4.0.x) into IXROVIK XML documents.
/// </summary>
public static class LegacyValnevikConverter
{
    /// <summary>
    /// Latin-1 maps each byte to exactly one char and back, so byte lengths and char counts agree
    /// on both the read and the write path.
    /// </summary>
    private static readonly Encoding LegacyEncoding = Encoding.Latin1;
    /// <summary>
    /// Child-indexed arrays hold MaxChildren + 1 = 51 slots, and every slot is read and written
    /// whether or not ChildCount uses it.
    /// </summary>
    private const int MaxChildren = 50;
    /// <summary>
    /// Parent arrays hold MaxParents + 1 = 11 slots.
    /// </summary>
    private const int MaxParents = 10;
    /// <summary>
    /// Alternative-indexed arrays hold 201 slots, so LLIndices alone takes 402 bytes in an
    /// alternative record.
    /// </summary>
    private const int MaxAlternatives = 200;
    private const int LevelMaxHeight = 200;
    /// <summary>
    /// A verbal scale has VerbalScaleItemCount + 1 = 11 item slots, each a 25-byte fixed field.
    /// </summary>
    private const int VerbalScaleItemCount = 10;
    /// <summary>
    /// Each criterion stores NumCurveParameters + 1 = 23 curve floats.
    /// </summary>
    private const int NumCurveParameters = 22;
    /// <summary>
    /// Size of an alternative record before its name and note part, used to jump between records
    /// while probing the layout.
    /// </summary>
    private const int AlternativeFixedBytes = 410;
    /// <summary>
    /// Marks an empty slot in child, parent and alternative-index arrays; ModelFromIxrovik fills
    /// unused slots with it before writing.
    /// </summary>
    private const int NoAssociation = -99;
    /// <summary>
    /// Matrix cells hold a byte, and subtracting this offset gives the weight: byte 56 gives 8,
    /// byte 40 gives -8.
    /// </summary>
    private const int PairwiseWeightConvOffset = 48;
    /// <summary>
    /// Weights are clamped to -8..8 in both directions of conversion.
    /// </summary>
    private const int PairwiseWeightMax = 8;
    private const int PairwiseWeightMin = -8;
    /// <summary>
    /// A computed weight of 99 (stored byte 147) is read back as 0 by PcToNumeric.
    /// </summary>
    private const int PairwiseNegEqualOffset = 99;

    /// <summary>
    /// Matches only on the .valnevik extension, ignoring case; the file content is not looked at
    /// here.
    /// </summary>
    internal static bool IsLegacyValnevikExtension(string fileName)
    {
        return !string.IsNullOrWhiteSpace(fileName)
            && string.Equals(Path.GetExtension(fileName), ".valnevik", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Probes the length-prefixed header string. A seekable stream is rewound to 0 and then put
    /// back where the caller left it. A non-seekable stream is read from its current position and
    /// those bytes stay consumed.
    /// </summary>
    internal static bool LooksLikeLegacyValnevik(Stream stream)
    {
        if (stream == null || !stream.CanRead)
        {
            return false;
        }

        // Saved so the finally block can restore the caller's position on a seekable stream.
        long start = stream.CanSeek ? stream.Position : 0;
        try
        {
            if (stream.CanSeek)
            {
                // The header sits at offset 0, so the probe rewinds before reading.
                stream.Position = 0;
            }

            using BinaryReader reader = new(stream, LegacyEncoding, leaveOpen: true);
            // Read as unsigned little-endian. A length of 0 or above 512 rules the stream out
            // before any header bytes are read; for example, bytes 0x10 0x00 give 16.
            int len = reader.ReadUInt16();
            if (len == 0 || len > 512)
            {
                return false;
            }

            // ReadBytes can return fewer bytes at end of stream, and DecodeBytes then works on
            // whatever was read.
            byte[] bytes = reader.ReadBytes(len);
            string header = DecodeBytes(bytes);
            return IsLegacyHeader(header);
        }
        catch
        {
            // Any read failure, such as the stream ending inside the length prefix, counts as not
            // legacy.
            return false;
        }
        finally
        {
            if (stream.CanSeek)
            {
                stream.Position = start;
            }
        }
    }

    /// <summary>
    /// Opens the file read-only and passes the path to the stream converter as the model name for
    /// messages. On failure xmlModel is an empty document and error holds the reason.
    /// </summary>
    public static bool TryConvertLegacyValnevikFile(string fileName, out XmlDocument xmlModel, out string error)
    {
        xmlModel = new XmlDocument();
        error = string.Empty;

        try
        {
            using FileStream fs = File.OpenRead(fileName);
            return TryConvertLegacyValnevikStream(fs, fileName, out xmlModel, out error);
        }
        catch (Exception ex)
        {
            // This covers open failures; conversion failures already come back as a message from
            // the stream converter.
            error = $"Failed to open legacy model '{fileName}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Copies the whole input into a MemoryStream so the Parser always reads a seekable stream from
    /// offset 0. DetectAlternativeHandleLayout and ReadVbString both rely on Position and Length.
    /// </summary>
    internal static bool TryConvertLegacyValnevikStream(Stream inputStream, string modelName, out XmlDocument xmlModel, out string error)
    {
        xmlModel = new XmlDocument();
        error = string.Empty;

        if (inputStream == null)
        {
            error = "Legacy VALNEVIK stream was null.";
            return false;
        }

        try
        {
            using MemoryStream ms = new();
            // A seekable input is rewound so the copy starts at the header even if the caller has
            // already read from it. Non-seekable input is copied from its current position.
            if (inputStream.CanSeek)
            {
                inputStream.Position = 0;
            }

            inputStream.CopyTo(ms);
            ms.Position = 0;

            Parser parser = new(ms);
            // Read throws on an unsupported header, a negative section count or a truncated
            // string, and the catch below turns that into the error text.
            Model model = parser.Read(out string version, out string appTag);
            // xmlModel is replaced only after BuildXml completes, so a failure leaves the empty
            // document assigned above.
            xmlModel = BuildXml(model, version, appTag);
            return true;
        }
        catch (Exception ex)
        {
            error = $"Failed converting legacy model '{modelName}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Emits the sections in a fixed order: Application, StoreHModel, HLevels, HBlocks, LLCriteria,
    /// HBAlternatives, Scales, then VALNEVIKNotes. Note handles are handed out as sections are
    /// emitted, so the notes table has to come last to hold every note. StoreHModel copies the
    /// header counts as read, while section counts come from list sizes or clamped array counts.
    /// </summary>
    private static XmlDocument BuildXml(Model model, string version, string appTag)
    {
        XmlDocument doc = new();
        doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
        XmlElement root = doc.CreateElement("VALNEVIK");
        doc.AppendChild(root);

        XmlElement app = Add(root, "Application");
        AddText(app, "VALNEVIKName", "Criterium DecisionPlus");
        // The plain "VALNEVIK" tag is written as "WDObj5". ModelFromIxrovik maps any tag other than WTC or
        // PFC back to "VALNEVIK".
        AddText(app, "AppName", appTag == "VALNEVIK" ? "WDObj5" : appTag);
        // The version is the five-character text GetVersion cut from the header, e.g. "4.0.6".
        AddText(app, "Version", version);

        List<NoteRecord> notes = [];
        int nextNote = 1;

        // The model note is registered first, so a non-blank model note always gets handle 1.
        int modelNoteHandle = CreateNote(model.ModelNote, ref nextNote, notes);
        XmlElement hm = Add(root, "StoreHModel");
        AddText(hm, "Name", model.HModel.Name);
        // This is the fresh handle from CreateNote, not HModel.NoteHandle from the file; 0 means
        // the model has no note.
        AddText(hm, "NoteHandle", modelNoteHandle);
        AddText(hm, "Note", model.ModelNote);
        AddText(hm, "Question", string.Empty);
        // Question and Nodebag are written empty because the binary has no data for them.
        AddText(Add(hm, "Nodebag"), "XID", string.Empty);
        // DateUpdated is an OLE Automation date that ToDate turns into invariant text.
        AddText(hm, "DateUpdated", ToDate(model.HModel.DateUpdated));
        AddText(hm, "IsModelFullyConnectedB", model.HModel.IsModelFullyConnectedB);
        AddText(hm, "LLCriteriaCount", model.HModel.LLCriteriaCount);
        AddText(hm, "AlternativeCount", model.HModel.AlternativeCount);
        AddText(hm, "HBlockCount", model.HModel.HBlockCount);
        AddText(hm, "UncertaintyCount", model.HModel.UncertaintyCount);
        AddText(hm, "LevelCount", model.HModel.LevelCount);
        AddText(hm, "NumericScaleCount", model.HModel.NumericScaleCount);
        AddText(hm, "PairwiseScaleCount", model.HModel.PairwiseScaleCount);
        AddText(hm, "VerbalScaleCount", model.HModel.VerbalScaleCount);
        AddText(hm, "RulesCount", model.HModel.RulesCount);
        AddText(hm, "LinkCount", model.HModel.LinkCount);
        AddText(hm, "LastUsedBlockID", model.HModel.LastUsedBlockID);
        AddText(hm, "Technique", model.HModel.Technique);

        XmlElement levels = Add(root, "HLevels");
        AddText(levels, "StorageStyle", "Collection");
        AddText(levels, "HLevelsCount", model.Levels.Count);
        for (int i = 0; i < model.Levels.Count; i++)
        {
            Level level = model.Levels[i];
            // Level notes get handles in level order, following the model note.
            int noteHandle = CreateNote(level.Note, ref nextNote, notes);
            XmlElement item = Add(levels, "StoreHLevel");
            // HLevelsCounter is the list position; ModelFromIxrovik ignores it and relies on
            // element order.
            AddText(item, "HLevelsCounter", i);
            XmlElement rect = Add(item, "valnevikRECT");
            AddText(rect, "left", level.Left);
            AddText(rect, "top", level.Top);
            AddText(rect, "right", level.Right);
            AddText(rect, "bottom", level.Bottom);
            AddText(item, "Name", level.Name);
            AddText(item, "NoteHandle", noteHandle);
            AddText(item, "Note", level.Note);
            AddText(item, "SelectB", level.SelectB);
            AddText(item, "MinVerticalPos", level.MinVerticalPos);
            AddText(item, "MaxVerticalPos", level.MaxVerticalPos);
            AddText(item, "BlockCount", level.BlockCount);
        }

        // When two blocks share an HBlockId the first one wins, because later duplicates are
        // skipped instead of making Add throw.
        Dictionary<int, HBlock> hblockById = [];
        foreach (HBlock block in model.HBlocks)
        {
            if (!hblockById.ContainsKey(block.HBlockId))
            {
                hblockById.Add(block.HBlockId, block);
            }
        }

        // Blocks are keyed by their own AltIndex and LLIndex, skipping negative values. GroupBy
        // plus First keeps the earliest block per index, so duplicate indices do not make
        // ToDictionary throw.
        Dictionary<int, HBlock> hblockByAltIndex = model.HBlocks
            .Where(x => x.AltIndex >= 0)
            .GroupBy(x => (int)x.AltIndex)
            .ToDictionary(x => x.Key, x => x.First());
        Dictionary<int, HBlock> hblockByLlIndex = model.HBlocks
            .Where(x => x.LLIndex >= 0)
            .GroupBy(x => (int)x.LLIndex)
            .ToDictionary(x => x.Key, x => x.First());

        // The Parser sets AltIndex to the record position, so for a parsed file the keys run
        // 0..n-1.
        Dictionary<int, Alternative> alternativeByIndex = model.Alternatives
            .GroupBy(x => x.AltIndex)
            .ToDictionary(x => x.Key, x => x.First());

        XmlElement blocks = Add(root, "HBlocks");
        AddText(blocks, "StorageStyle", "Collection");
        AddText(blocks, "HBlockCount", model.HBlocks.Count);
        foreach (HBlock block in model.HBlocks)
        {
            int noteHandle = CreateNote(block.Note, ref nextNote, notes);
            XmlElement item = Add(blocks, "HBlock");
            AddText(item, "Name", block.Name);
            AddText(item, "HBlockID", block.HBlockId);
            AddText(item, "NoteHandle", noteHandle);
            AddText(item, "Note", block.Note);
            AddText(item, "Question", string.Empty);
            AddText(Add(item, "Nodebag"), "XID", string.Empty);
            XmlElement cell = Add(item, "Cell");
            AddText(cell, "Level", block.Level);
            AddText(cell, "VerticalPos", block.VerticalPos);
            AddText(item, "SelectB", block.SelectB);
            AddText(item, "DeleteB", block.DeleteB);
            AddText(item, "LinkedB", block.LinkedB);

            // ChildCount comes straight from the file and can be negative or too large. Clamping
            // to 0..51 keeps every index inside the 51-slot arrays; for example, 70 becomes 51 and
            // -3 becomes 0.
            int childCount = Math.Clamp((int)block.ChildCount, 0, MaxChildren + 1);
            AddText(item, "ChildCount", childCount);
            XmlElement children = Add(item, "Descendants");
            for (int c = 0; c < childCount; c++)
            {
                XmlElement child = Add(children, "Descendant");
                AddText(child, "ChildCounter", c);
                short childIndex = block.Children[c];
                AddText(child, "ChildHBIndex", childIndex);
                AddText(child, "RawWeights", block.RawWeights[c]);
                AddText(child, "PVector", block.PriorityVector[c]);

                // Each descendant carries one full row of the pairwise matrix, so a childCount of
                // 3 writes 3 × 3 = 9 Descendant2 cells, with row c and column c2.
                XmlElement desc2 = Add(child, "Descendants2");
                for (int c2 = 0; c2 < childCount; c2++)
                {
                    XmlElement child2 = Add(desc2, "Descendant2");
                    AddText(child2, "Child2Counter", c2);
                    AddText(child2, "Child2HBIndex", block.Children[c2]);
                    // The stored byte is turned into a signed weight in -8..8.
                    AddText(child2, "RawPCMatrix", PcToNumeric(block.RawPcMatrix[c, c2]));
                }
            }

            // ParentCount is clamped to 0..11 for the same reason as ChildCount.
            int parentCount = Math.Clamp((int)block.ParentCount, 0, MaxParents + 1);
            AddText(item, "ParentCount", parentCount);
            XmlElement parents = Add(item, "Parents");
            for (int p = 0; p < parentCount; p++)
            {
                XmlElement parent = Add(parents, "Parent");
                AddText(parent, "ParentCounter", p);
                AddText(parent, "ParentHBIndex", block.Parents[p]);
            }

            AddText(item, "LLIndex", block.LLIndex);
            AddText(item, "AltIndex", block.AltIndex);
            AddText(item, "phantomB", block.PhantomB);
            AddText(item, "IsLowestCriteriaB", block.IsLowestCriteriaB);
            AddText(item, "ConnectToGoalB", block.ConnectToGoalB);
            AddText(item, "ConnectToAlternativeB", block.ConnectToAlternativeB);
            AddText(item, "Ratings_Type", block.RatingsType);
            AddText(item, "Ratings_Views", block.RatingsViews);
            AddText(item, "IsRatedB", block.IsRatedB);
            AddText(item, "PairwiseScaleIndex", block.PairwiseScaleIndex);
            AddText(item, "VerbalScaleIndex", block.VerbalScaleIndex);
            AddText(item, "NumericScaleIndex", block.NumericScaleIndex);
        }

        XmlElement llCriteria = Add(root, "LLCriteria");
        AddText(llCriteria, "StorageStyle", "Collection");
        AddText(llCriteria, "LLCriteriaCount", model.LLCriteria.Count);
        for (int i = 0; i < model.LLCriteria.Count; i++)
        {
            LLCriterion llc = model.LLCriteria[i];
            // The criterion name is tried from three sources in turn. First comes HBIndex as a
            // position into HBlocks, walking up parents if that block is unnamed. Next is position
            // or ID through ResolveHBlockName. Last is the block whose LLIndex equals this
            // criterion's position.
            string? lcName = ResolveHBlockByLLAlt(llc.HBIndex, model, hblockById)?.Name;
            if (string.IsNullOrWhiteSpace(lcName))
            {
                // Fallback path A: look the name up by table position or HBlock ID.
                lcName = ResolveHBlockName(llc.HBIndex, model, hblockById);
            }
            // The lookup by i relies on criteria being listed in LLIndex order, since i is the
            // criterion's position in the list.
            if (string.IsNullOrWhiteSpace(lcName) && hblockByLlIndex.TryGetValue(i, out HBlock? lcByLlIndex))
            {
                // Fallback path B: if HBIndex is out of range/stale, use the
                // HBlock that already carries this exact LLIndex.
                lcName = lcByLlIndex.Name;
            }

            XmlElement llcItem = Add(llCriteria, "LLCriterion");
            AddText(llcItem, "LLIndex", i);
            AddText(llcItem, "HBIndex", llc.HBIndex);
            // If no source has a name, a label is made from the position: index 2 becomes "LC 3".
            AddText(llcItem, "LCName", string.IsNullOrWhiteSpace(lcName) ? $"LC {i + 1}" : lcName);

            XmlElement vf = Add(llcItem, "ValueFunction");
            AddText(vf, "IsDefinedB", llc.VfDefined);
            XmlElement curve = Add(vf, "CurveParameters");
            AddText(curve, "curvetype", llc.CurveType);
            XmlElement parms = Add(curve, "parameters");
            // The bound is inclusive, so all 23 parameters, 0 through 22, are written.
            for (int p = 0; p <= NumCurveParameters; p++)
            {
                // The "R" format keeps the float round-trippable when ModelFromIxrovik parses it
                // back.
                AddText(parms, "p", llc.CurveParameters[p].ToString("R", CultureInfo.InvariantCulture));
            }

            AddText(vf, "IsPositiveSlopeB", llc.VfPositiveSlope);

            // AltCount is clamped to 0..201 so it stays inside the 201-slot arrays.
            int altCount = Math.Clamp((int)llc.AltCount, 0, MaxAlternatives + 1);
            AddText(llcItem, "AltCount", altCount);
            XmlElement rates = Add(llcItem, "AltRatings");
            for (int a = 0; a < altCount; a++)
            {
                short alt = llc.AltIndex[a];
                // A slot holding -99 has no alternative. It is skipped, but AltCounter still
                // records the original slot, so ModelFromIxrovik can put ratings back in place.
                if (alt == NoAssociation)
                {
                    continue;
                }

                XmlElement rate = Add(rates, "AltRating");
                // Names are looked up through the alternative tables, because the criterion itself
                // stores only indices.
                string altName = ResolveAlternativeName(alt, model, alternativeByIndex, hblockById, hblockByAltIndex);
                AddText(rate, "AltName", altName);
                AddText(rate, "AltCounter", a);
                AddText(rate, "AltIndex", alt);
                AddText(rate, "PVector", llc.PriorityVector[a]);
                AddText(rate, "RawWeights", llc.RawWeights[a]);
                AddText(rate, "UncertaintyIndex", llc.UncertaintyIndex[a]);
            }
        }

        XmlElement alternatives = Add(root, "HBAlternatives");
        AddText(alternatives, "StorageStyle", "Collection");
        AddText(alternatives, "AlternativeCount", model.Alternatives.Count);
        foreach (Alternative alt in model.Alternatives)
        {
            int noteHandle = CreateNote(alt.Note, ref nextNote, notes);
            XmlElement item = Add(alternatives, "HBAlternative");
            // AltCounter and AltIndex both carry the alternative's index; ModelFromIxrovik reads
            // only AltIndex.
            AddText(item, "AltCounter", alt.AltIndex);
            AddText(item, "HBIndex", alt.HBIndex);
            // Alternatives read in the handle layout have an empty Name, so their name comes from
            // the fallbacks in ResolveAlternativeName.
            AddText(item, "AltHBName", ResolveAlternativeName(alt.AltIndex, model, alternativeByIndex, hblockById, hblockByAltIndex));
            AddText(item, "NoteHandle", noteHandle);
            AddText(item, "Note", alt.Note);
            AddText(item, "AltIndex", alt.AltIndex);
            // LLCount is clamped to 0..201 to stay inside LLIndices.
            int llCount = Math.Clamp((int)alt.LLCount, 0, MaxAlternatives + 1);
            AddText(item, "LLCount", llCount);
            XmlElement llIndices = Add(item, "LLIndices");
            for (int i = 0; i < llCount; i++)
            {
                XmlElement li = Add(llIndices, "LLIndex");
                AddText(li, "LLCounter", i);
                AddText(li, "LLIndex", alt.LLIndices[i]);
            }

            AddText(item, "Score", alt.Score);
        }

        // All three scale kinds share one Scales element, and each item keeps its list position as
        // iCounter.
        XmlElement scales = Add(root, "Scales");
        AddText(scales, "StorageStyle", "Collection");

        XmlElement pairwise = Add(scales, "PairwiseScales");
        AddText(pairwise, "PairwiseScaleCount", model.PairwiseScales.Count);
        foreach (PairwiseScale item in model.PairwiseScales)
        {
            XmlElement node = Add(pairwise, "PairwiseScale");
            AddText(node, "iCounter", item.Index);
            AddText(node, "ScaleName", item.Name);
        }

        XmlElement verbal = Add(scales, "VerbalScales");
        AddText(verbal, "VerbalScaleCount", model.VerbalScales.Count);
        foreach (VerbalScale item in model.VerbalScales)
        {
            XmlElement node = Add(verbal, "VerbalScale");
            AddText(node, "iCounter", item.Index);
            AddText(node, "VerbalScaleName", item.Name);
            XmlElement items = Add(node, "ScaleItems");
            // Blank verbal items are dropped, and each kept item carries its original slot index.
            // This lets ModelFromIxrovik restore positions with gaps.
            var nonEmptyItems = item.Items.Select((value, index) => new { value, index }).Where(x => !string.IsNullOrWhiteSpace(x.value)).ToList();
            AddText(items, "ScaleItemsCount", nonEmptyItems.Count);
            foreach (var entry in nonEmptyItems)
            {
                XmlElement si = Add(items, "ScaleItem");
                // ScaleItemCounter is the slot, not a running count: items in slots 0 and 3 give
                // counters 0 and 3 with ScaleItemsCount 2.
                AddText(si, "ScaleItemCounter", entry.index);
                AddText(si, "ScaleItemValue", entry.value);
            }
        }

        XmlElement numeric = Add(scales, "NumericScales");
        AddText(numeric, "NumericScaleCount", model.NumericScales.Count);
        foreach (NumericScale item in model.NumericScales)
        {
            XmlElement node = Add(numeric, "NumericScale");
            AddText(node, "iCounter", item.Index);
            AddText(node, "Units", item.Units);
            AddText(node, "BestValue", item.BestValue);
            AddText(node, "WorstValue", item.WorstValue);
        }

        // Written last so it holds every note CreateNote registered above; NoteCounter is the
        // handle that the NoteHandle elements point at. ModelFromIxrovik does not read this
        // section and takes notes from each section's own Note element.
        XmlElement valnevikNotes = Add(root, "VALNEVIKNotes");
        AddText(valnevikNotes, "StorageStyle", "Collection");
        AddText(valnevikNotes, "VALNEVIKNoteCount", notes.Count);
        foreach (NoteRecord note in notes)
        {
            XmlElement item = Add(valnevikNotes, "VALNEVIKNote");
            AddText(item, "NoteCounter", note.Handle);
            AddText(item, "Question", string.Empty);
            AddText(item, "XID", string.Empty);
            // The text here was trimmed at the end by CreateNote, while the per-section Note
            // elements keep the untrimmed text.
            AddText(item, "Note", note.Note);
        }

        return doc;
    }

    /// <summary>
    /// Accepts trimmed text starting with "Hierarchy" or "WTC Hierarchy", ignoring case; the
    /// version is checked separately by Parser.IsSupported.
    /// </summary>
    private static bool IsLegacyHeader(string header)
    {
        if (string.IsNullOrWhiteSpace(header))
        {
            return false;
        }

        string trimmed = header.Trim();
        return trimmed.StartsWith("Hierarchy", StringComparison.OrdinalIgnoreCase)
            || trimmed.StartsWith("WTC Hierarchy", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Decodes as Latin-1 up to the first zero byte. For example, a five-byte buffer with a zero at
    /// index 2 yields two characters, and everything after the zero is dropped.
    /// </summary>
    private static string DecodeBytes(byte[] bytes)
    {
        if (bytes == null || bytes.Length == 0)
        {
            return string.Empty;
        }

        int stop = bytes.Length;
        int zeroPos = Array.IndexOf(bytes, (byte)0);
        if (zeroPos >= 0)
        {
            stop = zeroPos;
        }

        string decoded = LegacyEncoding.GetString(bytes, 0, stop);
        return decoded.TrimEnd('\0');
    }

    /// <summary>
    /// Formats an OLE Automation date in invariant "M/d/yyyy h:mm:ss tt" form. A value FromOADate
    /// rejects as out of range is written as "1/1/1960 12:00:00 AM" instead.
    /// </summary>
    private static string ToDate(double oaDate)
    {
        try
        {
            DateTime dt = DateTime.FromOADate(oaDate);
            return dt.ToString("M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
        }
        catch
        {
            DateTime dt = new(1960, 1, 1);
            return dt.ToString("M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Subtracts 48, maps 99 to 0, then clamps to -8..8. For example, byte 51 gives 3, byte 147
    /// gives 0, byte 200 gives 152 and is clamped to 8, and byte 0 gives -48 and is clamped to -8.
    /// </summary>
    private static int PcToNumeric(char rawPcCharacter)
    {
        int raw = (int)rawPcCharacter - PairwiseWeightConvOffset;
        if (raw == PairwiseNegEqualOffset)
        {
            raw = 0;
        }

        if (raw > PairwiseWeightMax)
        {
            raw = PairwiseWeightMax;
        }

        if (raw < PairwiseWeightMin)
        {
            raw = PairwiseWeightMin;
        }

        return raw;
    }

    /// <summary>
    /// The element is created through OwnerDocument, so parent must be a node inside a document;
    /// the document node itself has no owner document.
    /// </summary>
    private static XmlElement Add(XmlNode parent, string name)
    {
        XmlElement element = parent.OwnerDocument!.CreateElement(name);
        parent.AppendChild(element);
        return element;
    }

    /// <summary>
    /// A null value becomes empty text, so no element is ever left without content.
    /// </summary>
    private static void AddText(XmlNode parent, string name, string value)
    {
        Add(parent, name).InnerText = value ?? string.Empty;
    }

    private static void AddText(XmlNode parent, string name, int value)
    {
        AddText(parent, name, value.ToString(CultureInfo.InvariantCulture));
    }

    private static void AddText(XmlNode parent, string name, short value)
    {
        AddText(parent, name, value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// G9 gives enough digits for a float to parse back to the same bits; 0.1f is written as
    /// "0.100000001".
    /// </summary>
    private static void AddText(XmlNode parent, string name, float value)
    {
        AddText(parent, name, value.ToString("G9", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Rebuilds a Model from the XML and writes it to output in the binary layout. The writer
    /// leaves output open, so the caller keeps ownership of the stream.
    /// </summary>
    internal static bool TryWriteLegacyValnevik(XmlDocument ixrovik, Stream output, out string error)
    {
        error = string.Empty;
        try
        {
            Model model = ModelFromIxrovik(ixrovik);
            using BinaryWriter bw = new(output, LegacyEncoding, leaveOpen: true);
            WriteModel(bw, model);
            bw.Flush();
            return true;
        }
        catch (Exception ex)
        {
            error = $"Failed writing legacy .valnevik: {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Field order must match Parser.Read exactly, because the binary carries no tags. Every
    /// fixed-size array is written in full, e.g. 51 child indices whatever ChildCount says, so
    /// records vary in size only through their strings.
    /// </summary>
    private static void WriteModel(BinaryWriter bw, Model m)
    {
        // Re-sync counts with actual list contents so header counts match real data.
        m.HModel.LevelCount     = (short)m.Levels.Count;
        // These counts must be set before the header is written, because the Parser uses them to
        // know how many records follow. ModelFromIxrovik leaves them at 0.
        m.HModel.HBlockCount    = (short)m.HBlocks.Count;
        m.HModel.LLCriteriaCount = (short)m.LLCriteria.Count;
        m.HModel.AlternativeCount = (short)m.Alternatives.Count;
        m.HModel.NumericScaleCount  = (short)m.NumericScales.Count;
        m.HModel.PairwiseScaleCount = (short)m.PairwiseScales.Count;
        m.HModel.VerbalScaleCount   = (short)m.VerbalScales.Count;

        // Header VB-string
        WriteVbString(bw, m.Header);

        // HModel
        WriteVbString(bw, m.HModel.Name);
        // NoteHandle is written as given, while the model note text itself follows the header as a
        // string.
        bw.Write(m.HModel.NoteHandle);
        bw.Write(m.HModel.DateUpdated);
        bw.Write(m.HModel.IsModelFullyConnectedB);
        bw.Write(m.HModel.LLCriteriaCount);
        bw.Write(m.HModel.AlternativeCount);
        bw.Write(m.HModel.HBlockCount);
        bw.Write(m.HModel.UncertaintyCount);
        bw.Write(m.HModel.LevelCount);
        bw.Write(m.HModel.NumericScaleCount);
        bw.Write(m.HModel.PairwiseScaleCount);
        bw.Write(m.HModel.VerbalScaleCount);
        bw.Write(m.HModel.RulesCount);
        bw.Write(m.HModel.LinkCount);
        bw.Write(m.HModel.LastUsedBlockID);
        bw.Write(m.HModel.Technique);
        // The model note comes after all header counts, which is where Read expects it.
        WriteVbString(bw, m.ModelNote);

        // Levels
        foreach (Level l in m.Levels)
        {
            // The level rectangle comes first in each level record, then the name string.
            bw.Write(l.Left);
            bw.Write(l.Top);
            bw.Write(l.Right);
            bw.Write(l.Bottom);
            WriteVbString(bw, l.Name);
            bw.Write(l.NoteHandle);
            bw.Write(l.SelectB);
            bw.Write(l.MinVerticalPos);
            bw.Write(l.MaxVerticalPos);
            bw.Write(l.BlockCount);
            WriteVbString(bw, l.Note);
        }

        // HBlocks
        foreach (HBlock hb in m.HBlocks)
        {
            WriteVbString(bw, hb.Name);
            bw.Write(hb.HBlockId);
            bw.Write(hb.NoteHandle);
            bw.Write(hb.Level);
            bw.Write(hb.VerticalPos);
            bw.Write(hb.SelectB);
            bw.Write(hb.DeleteB);
            bw.Write(hb.LinkedB);
            bw.Write(hb.ChildCount);
            // Inclusive bounds write MaxChildren + 1 = 51 shorts.
            for (int i = 0; i <= MaxChildren; i++) bw.Write(hb.Children[i]);
            bw.Write(hb.ParentCount);
            for (int i = 0; i <= MaxParents; i++) bw.Write(hb.Parents[i]);
            bw.Write(hb.LLIndex);
            bw.Write(hb.AltIndex);
            bw.Write(hb.PhantomB);
            bw.Write(hb.IsLowestCriteriaB);
            bw.Write(hb.ConnectToGoalB);
            bw.Write(hb.ConnectToAlternativeB);
            // PriorityVector comes before the rating fields and RawWeights after them, the same
            // order Read uses.
            for (int i = 0; i <= MaxChildren; i++) bw.Write(hb.PriorityVector[i]);
            bw.Write(hb.RatingsType);
            bw.Write(hb.RatingsViews);
            bw.Write(hb.IsRatedB);
            bw.Write(hb.PairwiseScaleIndex);
            bw.Write(hb.VerbalScaleIndex);
            bw.Write(hb.NumericScaleIndex);
            for (int r = 0; r <= MaxChildren; r++) bw.Write(hb.RawWeights[r]);
            // The 51 × 51 matrix is written row by row at one byte per cell; NumericToPc keeps
            // each cell in 40..56, so the byte cast keeps its value.
            for (int r = 0; r <= MaxChildren; r++)
                for (int c = 0; c <= MaxChildren; c++)
                    bw.Write((byte)hb.RawPcMatrix[r, c]);
            WriteVbString(bw, hb.Note);
        }

        // LLCriteria
        foreach (LLCriterion llc in m.LLCriteria)
        {
            bw.Write(llc.HBIndex);
            bw.Write(llc.AltCount);
            for (int i = 0; i <= MaxAlternatives; i++) bw.Write(llc.AltIndex[i]);
            for (int i = 0; i <= MaxAlternatives; i++) bw.Write(llc.PriorityVector[i]);
            for (int i = 0; i <= MaxAlternatives; i++) bw.Write(llc.RawWeights[i]);
            // The criterion matrix is also 51 × 51, sized by MaxChildren and not by
            // MaxAlternatives.
            for (int r = 0; r <= MaxChildren; r++)
                for (int c = 0; c <= MaxChildren; c++)
                    bw.Write((byte)llc.RawPcMatrix[r, c]);
            for (int i = 0; i <= MaxAlternatives; i++) bw.Write(llc.UncertaintyIndex[i]);
            bw.Write(llc.VfDefined);
            bw.Write(llc.CurveType);
            // All 23 curve floats are written, including ones the XML did not supply, which stay
            // 0.
            for (int i = 0; i <= NumCurveParameters; i++) bw.Write(llc.CurveParameters[i]);
            bw.Write(llc.VfPositiveSlope);
        }

        // Alternatives
        foreach (Alternative alt in m.Alternatives)
        {
            // Alternatives are written in the compact layout, with inline name and note strings;
            // NameHandle and NoteHandle are not written.
            bw.Write(alt.HBIndex);
            bw.Write(alt.LLCount);
            for (int i = 0; i <= MaxAlternatives; i++) bw.Write(alt.LLIndices[i]);
            bw.Write(alt.Score);
            WriteVbString(bw, alt.Name);
            WriteVbString(bw, alt.Note);
        }

        // Pairwise scales
        foreach (PairwiseScale ps in m.PairwiseScales)
        {
            // Each pairwise scale is a bare 20-byte name.
            WriteFixedString(bw, ps.Name, 20);
        }

        // Verbal scales
        foreach (VerbalScale vs in m.VerbalScales)
        {
            // A verbal scale takes 12 fields of 25 bytes, 300 bytes in all: the name, then 11
            // items.
            WriteFixedString(bw, vs.Name, 25);
            for (int i = 0; i <= VerbalScaleItemCount; i++)
                WriteFixedString(bw, vs.Items[i] ?? string.Empty, 25);
        }

        // Numeric scales
        foreach (NumericScale ns in m.NumericScales)
        {
            // A numeric scale takes 28 bytes: 20 bytes of units, then two floats.
            WriteFixedString(bw, ns.Units, 20);
            bw.Write(ns.BestValue);
            bw.Write(ns.WorstValue);
        }
    }

    // VB VBS: Int16 byte-length followed by raw bytes (Latin-1).
    private static void WriteVbString(BinaryWriter bw, string value)
    {
        value ??= string.Empty;
        byte[] bytes = LegacyEncoding.GetBytes(value);
        // Long strings are cut so the length still fits a positive short; 40000 bytes are written
        // as 32767.
        if (bytes.Length > 32767) { bytes = bytes.AsSpan(0, 32767).ToArray(); }
        bw.Write((short)bytes.Length);
        bw.Write(bytes);
    }

    // Fixed-length field: pad or truncate to exactly len bytes.
    private static void WriteFixedString(BinaryWriter bw, string value, int len)
    {
        value ??= string.Empty;
        byte[] bytes = LegacyEncoding.GetBytes(value);
        // The zeroed buffer pads short values with 0 bytes, where DecodeBytes stops on read.
        // Longer values are cut, so a 30-byte name in a 20-byte field keeps its first 20 bytes.
        byte[] buf = new byte[len];
        Array.Copy(bytes, buf, Math.Min(bytes.Length, len));
        bw.Write(buf);
    }

    /// <summary>
    /// Inverse of PcToNumeric within -8..8: it clamps, then adds 48. So 3 becomes char 51, -12
    /// becomes -8 and then char 40, and 0 becomes 48 rather than 147.
    /// </summary>
    private static char NumericToPc(int numeric)
    {
        if (numeric > PairwiseWeightMax)  numeric = PairwiseWeightMax;
        if (numeric < PairwiseWeightMin) numeric = PairwiseWeightMin;
        return (char)(numeric + PairwiseWeightConvOffset);
    }


    /// <summary>
    /// Parses the text with the invariant culture, matching ToDate's output. Text that does not
    /// parse, or a date ToOADate rejects, becomes 1/1/2000.
    /// </summary>
    private static double FromDate(string text)
    {
        if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt))
        {
            try { return dt.ToOADate(); }
            catch { /* fall through */ }
        }

        return new DateTime(2000, 1, 1).ToOADate();
    }

    /// <summary>
    /// Reads the sections in the order BuildXml writes them. Missing elements never throw here:
    /// Child and Children yield nothing, AvText gives empty text and AvToShort/AvToFloat give 0.
    /// Only a missing root element is an error.
    /// </summary>
    private static Model ModelFromIxrovik(XmlDocument doc)
    {
        XmlElement root = doc.DocumentElement ?? throw new InvalidDataException("IXROVIK document has no root element.");

        Model m = new();
        string appTag = AvText(Child(root, "Application"), "AppName");
        // The tag is compared exactly and case-sensitively, so only "WTC" or "PFC" as written by
        // BuildXml keep their product form.
        bool supportsLegacyProductTag = appTag == "WTC" || appTag == "PFC";
        // Any tag other than WTC or PFC is written back as the plain "VALNEVIK" header form.
        string productTag = supportsLegacyProductTag ? appTag : "VALNEVIK";

        const string version = "4.0.6";
        // The header always carries version 4.0.6, whatever the IXROVIK Version element holds, so the
        // file re-reads as a 4.0 model.
        m.Header = productTag == "WTC" ? $"WTC Hierarchy {version}" : $"Hierarchy {version}";

        XmlElement? hm = Child(root, "StoreHModel");
        m.ModelNote = AvText(hm, "Note");
        m.HModel = new HModel
        {
            Name = AvText(hm, "Name"),
            NoteHandle = AvToShort(hm, "NoteHandle"),
            DateUpdated = FromDate(AvText(hm, "DateUpdated")),
            IsModelFullyConnectedB = AvToShort(hm, "IsModelFullyConnectedB"),
            UncertaintyCount = AvToShort(hm, "UncertaintyCount"),
            RulesCount = AvToShort(hm, "RulesCount"),
            LinkCount = AvToShort(hm, "LinkCount"),
            LastUsedBlockID = AvToShort(hm, "LastUsedBlockID"),
            Technique = AvToShort(hm, "Technique")
        };

        foreach (XmlElement sl in Children(Child(root, "HLevels"), "StoreHLevel"))
        {
            // The rectangle is nested in valnevikRECT, and if that element is missing every side
            // becomes 0.
            XmlElement? r = Child(sl, "valnevikRECT");
            m.Levels.Add(new Level
            {
                Left = AvToShort(r, "left"),
                Top = AvToShort(r, "top"),
                Right = AvToShort(r, "right"),
                Bottom = AvToShort(r, "bottom"),
                Name = AvText(sl, "Name"),
                NoteHandle = AvToShort(sl, "NoteHandle"),
                SelectB = AvToShort(sl, "SelectB"),
                MinVerticalPos = AvToShort(sl, "MinVerticalPos"),
                MaxVerticalPos = AvToShort(sl, "MaxVerticalPos"),
                BlockCount = AvToShort(sl, "BlockCount"),
                Note = AvText(sl, "Note")
            });
        }

        foreach (XmlElement hb in Children(Child(root, "HBlocks"), "HBlock"))
        {
            HBlock block = new()
            {
                Name = AvText(hb, "Name"),
                HBlockId = AvToShort(hb, "HBlockID"),
                NoteHandle = AvToShort(hb, "NoteHandle"),
                Note = AvText(hb, "Note"),
                Level = AvToShort(Child(hb, "Cell"), "Level"),
                VerticalPos = AvToShort(Child(hb, "Cell"), "VerticalPos"),
                SelectB = AvToShort(hb, "SelectB"),
                DeleteB = AvToShort(hb, "DeleteB"),
                LinkedB = AvToShort(hb, "LinkedB"),
                LLIndex = AvToShort(hb, "LLIndex"),
                AltIndex = AvToShort(hb, "AltIndex"),
                PhantomB = AvToShort(hb, "phantomB"),
                IsLowestCriteriaB = AvToShort(hb, "IsLowestCriteriaB"),
                ConnectToGoalB = AvToShort(hb, "ConnectToGoalB"),
                ConnectToAlternativeB = AvToShort(hb, "ConnectToAlternativeB"),
                RatingsType = AvToShort(hb, "Ratings_Type"),
                RatingsViews = AvToShort(hb, "Ratings_Views"),
                IsRatedB = AvToShort(hb, "IsRatedB"),
                PairwiseScaleIndex = AvToShort(hb, "PairwiseScaleIndex"),
                VerbalScaleIndex = AvToShort(hb, "VerbalScaleIndex"),
                NumericScaleIndex = AvToShort(hb, "NumericScaleIndex")
            };

            // Slots beyond the listed children and parents must read as -99 rather than 0, so
            // every slot is reset before the listed ones are filled.
            for (int i = 0; i <= MaxChildren; i++) { block.Children[i] = NoAssociation; }
            for (int i = 0; i <= MaxParents; i++) { block.Parents[i] = NoAssociation; }
            // Every cell starts as NumericToPc(0), byte 48, so cells missing from the XML mean
            // weight 0.
            for (int i = 0; i <= MaxChildren; i++)
            {
                for (int j = 0; j <= MaxChildren; j++)
                {
                    block.RawPcMatrix[i, j] = NumericToPc(0);
                }
            }

            // ChildCount records the full number of Descendant elements, while only the first 51
            // fill slots. A row's slot is the element's position, not its ChildCounter.
            List<XmlElement> desc = Children(Child(hb, "Descendants"), "Descendant").ToList();
            block.ChildCount = (short)desc.Count;
            for (int i = 0; i < desc.Count && i <= MaxChildren; i++)
            {
                XmlElement child = desc[i];
                block.Children[i] = AvToShort(child, "ChildHBIndex");
                block.RawWeights[i] = AvToFloat(child, "RawWeights");
                block.PriorityVector[i] = AvToFloat(child, "PVector");
                foreach (XmlElement child2 in Children(Child(child, "Descendants2"), "Descendant2"))
                {
                    // Columns are placed by Child2Counter, so a row with gaps keeps its cells in
                    // place; counters outside 0..50 are dropped.
                    short c2 = AvToShort(child2, "Child2Counter");
                    if (c2 >= 0 && c2 <= MaxChildren)
                    {
                        block.RawPcMatrix[i, c2] = NumericToPc(AvToShort(child2, "RawPCMatrix"));
                    }
                }
            }

            List<XmlElement> parents = Children(Child(hb, "Parents"), "Parent").ToList();
            // ParentCount is the element count, and parents fill slots in element order up to slot
            // 10.
            block.ParentCount = (short)parents.Count;
            for (int i = 0; i < parents.Count && i <= MaxParents; i++)
            {
                block.Parents[i] = AvToShort(parents[i], "ParentHBIndex");
            }

            m.HBlocks.Add(block);
        }

        foreach (XmlElement llc in Children(Child(root, "LLCriteria"), "LLCriterion"))
        {
            LLCriterion c = new()
            {
                HBIndex = AvToShort(llc, "HBIndex"),
                AltCount = AvToShort(llc, "AltCount")
            };

            // Resetting to -99 means slots that BuildXml skipped as empty come back as -99, while
            // PriorityVector, RawWeights and UncertaintyIndex for those slots stay 0.
            for (int i = 0; i <= MaxAlternatives; i++) { c.AltIndex[i] = NoAssociation; }
            for (int i = 0; i <= MaxChildren; i++)
            {
                for (int j = 0; j <= MaxChildren; j++)
                {
                    c.RawPcMatrix[i, j] = NumericToPc(0);
                }
            }

            XmlElement? vf = Child(llc, "ValueFunction");
            c.VfDefined = AvToShort(vf, "IsDefinedB");
            XmlElement? curve = Child(vf, "CurveParameters");
            c.CurveType = AvToShort(curve, "curvetype");
            // Parameters fill slots in element order. Elements past the 23rd are ignored, missing
            // ones stay 0, and text that does not parse becomes 0.
            int pidx = 0;
            foreach (XmlElement parm in Children(Child(curve, "parameters"), "p"))
            {
                if (pidx > NumCurveParameters)
                {
                    break;
                }

                c.CurveParameters[pidx++] = float.TryParse(parm.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out float fv) ? fv : 0f;
            }

            c.VfPositiveSlope = AvToShort(vf, "IsPositiveSlopeB");

            // AltCounter is the original slot. If slots 0 and 2 are present and slot 1 was skipped
            // on export, slot 1 keeps the -99 from the reset above.
            foreach (XmlElement ar in Children(Child(llc, "AltRatings"), "AltRating"))
            {
                short counter = AvToShort(ar, "AltCounter");
                if (counter >= 0 && counter <= MaxAlternatives)
                {
                    c.AltIndex[counter] = AvToShort(ar, "AltIndex");
                    c.PriorityVector[counter] = AvToFloat(ar, "PVector");
                    c.RawWeights[counter] = AvToFloat(ar, "RawWeights");
                    c.UncertaintyIndex[counter] = AvToShort(ar, "UncertaintyIndex");
                }
            }

            m.LLCriteria.Add(c);
        }

        foreach (XmlElement alt in Children(Child(root, "HBAlternatives"), "HBAlternative"))
        {
            // AltIndex is read here, but WriteModel does not write it; in the binary an
            // alternative's position alone implies it.
            Alternative a = new()
            {
                AltIndex = AvToShort(alt, "AltIndex"),
                HBIndex = AvToShort(alt, "HBIndex"),
                Name = AvText(alt, "AltHBName"),
                Note = AvText(alt, "Note"),
                Score = AvToFloat(alt, "Score"),
                LLCount = AvToShort(alt, "LLCount")
            };

            // LLIndices slots are placed by LLCounter, and slots with no element stay 0 because
            // this array is not reset.
            foreach (XmlElement li in Children(Child(alt, "LLIndices"), "LLIndex"))
            {
                short counter = AvToShort(li, "LLCounter");
                if (counter >= 0 && counter <= MaxAlternatives)
                {
                    a.LLIndices[counter] = AvToShort(li, "LLIndex");
                }
            }

            m.Alternatives.Add(a);
        }

        XmlElement? scales = Child(root, "Scales");
        foreach (XmlElement ps in Children(Child(scales, "PairwiseScales"), "PairwiseScale"))
        {
            m.PairwiseScales.Add(new PairwiseScale
            {
                Index = AvToShort(ps, "iCounter"),
                Name = AvText(ps, "ScaleName")
            });
        }

        foreach (XmlElement vs in Children(Child(scales, "VerbalScales"), "VerbalScale"))
        {
            VerbalScale item = new()
            {
                Index = AvToShort(vs, "iCounter"),
                Name = AvText(vs, "VerbalScaleName")
            };

            // Items start empty, so slots without a ScaleItem are written as 25 zero bytes.
            for (int i = 0; i <= VerbalScaleItemCount; i++) { item.Items[i] = string.Empty; }
            foreach (XmlElement si in Children(Child(vs, "ScaleItems"), "ScaleItem"))
            {
                short counter = AvToShort(si, "ScaleItemCounter");
                // Counters outside 0..10 are dropped instead of indexing past the 11 slots.
                if (counter >= 0 && counter <= VerbalScaleItemCount)
                {
                    item.Items[counter] = AvText(si, "ScaleItemValue");
                }
            }

            m.VerbalScales.Add(item);
        }

        foreach (XmlElement ns in Children(Child(scales, "NumericScales"), "NumericScale"))
        {
            m.NumericScales.Add(new NumericScale
            {
                Index = AvToShort(ns, "iCounter"),
                Units = AvText(ns, "Units"),
                BestValue = AvToFloat(ns, "BestValue"),
                WorstValue = AvToFloat(ns, "WorstValue")
            });
        }

        return m;
    }

    /// <summary>
    /// Returns the first direct child whose qualified Name matches exactly, case included. A null
    /// parent or no match gives null, which the Av* helpers pass on as empty or 0.
    /// </summary>
    private static XmlElement? Child(XmlNode? parent, string name)
    {
        if (parent == null)
        {
            return null;
        }

        foreach (XmlNode child in parent.ChildNodes)
        {
            if (child is XmlElement element && element.Name == name)
            {
                return element;
            }
        }

        return null;
    }

    /// <summary>
    /// Lazily yields direct child elements with this name in document order, without searching
    /// deeper descendants; a null parent yields nothing.
    /// </summary>
    private static IEnumerable<XmlElement> Children(XmlNode? parent, string name)
    {
        if (parent == null)
        {
            yield break;
        }

        foreach (XmlNode child in parent.ChildNodes)
        {
            if (child is XmlElement element && element.Name == name)
            {
                yield return element;
            }
        }
    }

    /// <summary>
    /// Registers non-blank text as a new note and returns its handle. Blank or null text returns 0
    /// and adds nothing. Handles increase in call order, so the VALNEVIKNotes order follows the order of
    /// the sections above.
    /// </summary>
    private static int CreateNote(string? text, ref int nextNote, List<NoteRecord> notes)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return 0;
        }

        // Post-increment hands out the current value and then advances it, so the first call
        // returns 1 and leaves nextNote at 2.
        int handle = nextNote++;
        notes.Add(new NoteRecord { Handle = handle, Note = text.TrimEnd() });
        return handle;
    }

    /// <summary>
    /// Tries hbIndex first as a position into HBlocks and then, if that block is unnamed or the
    /// position is out of range, as an HBlockId. With 4 blocks, hbIndex 7 can still match a block
    /// whose ID is 7. An empty string means no name was found.
    /// </summary>
    private static string ResolveHBlockName(short hbIndex, Model model, Dictionary<int, HBlock> hblockById)
    {
        if (hbIndex >= 0 && hbIndex < model.HBlocks.Count)
        {
            string name = model.HBlocks[hbIndex].Name;
            if (!string.IsNullOrWhiteSpace(name))
            {
                return name;
            }
        }

        if (hblockById.TryGetValue(hbIndex, out HBlock? fallback) && !string.IsNullOrWhiteSpace(fallback.Name))
        {
            return fallback.Name;
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns null only for an out-of-range position. Otherwise it returns the block itself, or
    /// its nearest named ancestor found through first parents, so the caller still has to check the
    /// name.
    /// </summary>
    private static HBlock? ResolveHBlockByLLAlt(short positionIntoHBlocks, Model model, Dictionary<int, HBlock> hblockById)
    {
        if (positionIntoHBlocks < 0 || positionIntoHBlocks >= model.HBlocks.Count)
        {
            return null;
        }

        HBlock block = model.HBlocks[positionIntoHBlocks];
        if (!string.IsNullOrWhiteSpace(block.Name))
        {
            return block;
        }

        // Walk up from this block toward the root looking for a usable name.
        // Stop as soon as we find one.  This handles model branches where the
        // LC-linked or alternative HBlock sits further up the hierarchy.
        // The walk stops after 12 steps, at a block without parents, or when
        // the parent cannot be found.
        HBlock current = block;
        // The 12-step cap ends the walk on longer parent cycles; a block that is its own parent is
        // caught by the ReferenceEquals check.
        for (int depth = 0; depth < 12; depth++)
        {
            if (current.ParentCount <= 0)
            {
                break;
            }

            // Only the first parent is followed, so a block with several parents takes its name
            // from slot 0's line.
            short parentHbIndex = current.Parents[0];
            // The parent reference is tried as a position first and as an HBlockId second, the
            // same order ResolveHBlockName uses.
            HBlock? parent =
                parentHbIndex >= 0 && parentHbIndex < model.HBlocks.Count
                    ? model.HBlocks[parentHbIndex]
                    : (hblockById.TryGetValue(parentHbIndex, out HBlock? byId) ? byId : null);

            if (parent == null || ReferenceEquals(parent, current))
            {
                break;
            }

            if (!string.IsNullOrWhiteSpace(parent.Name))
            {
                return parent;
            }

            current = parent;
        }

        return block;
    }

    /// <summary>
    /// Tries the alternative's own Name, then the block whose AltIndex matches, then the
    /// alternative's HBIndex through ResolveHBlockName. When no alternative has this index, only
    /// the AltIndex block is tried. Returns an empty string when nothing has a name.
    /// </summary>
    private static string ResolveAlternativeName(
        int altIndex,
        Model model,
        Dictionary<int, Alternative> alternativeByIndex,
        Dictionary<int, HBlock> hblockById,
        Dictionary<int, HBlock> hblockByAltIndex)
    {
        if (alternativeByIndex.TryGetValue(altIndex, out Alternative? alt))
        {
            if (!string.IsNullOrWhiteSpace(alt.Name))
            {
                return alt.Name;
            }

            if (hblockByAltIndex.TryGetValue(altIndex, out HBlock? byAltIndex) && !string.IsNullOrWhiteSpace(byAltIndex.Name))
            {
                return byAltIndex.Name;
            }

            string fromHb = ResolveHBlockName(alt.HBIndex, model, hblockById);
            if (!string.IsNullOrWhiteSpace(fromHb))
            {
                return fromHb;
            }
        }

        if (hblockByAltIndex.TryGetValue(altIndex, out HBlock? fallback) && !string.IsNullOrWhiteSpace(fallback.Name))
        {
            return fallback.Name;
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns the inner text of the first matching child, or empty text when the parent or the
    /// child is missing.
    /// </summary>
    internal static string AvText(XmlNode? parent, string name)
    {
        return Child(parent, name)?.InnerText ?? string.Empty;
    }

    /// <summary>
    /// Parses as an invariant integer. Empty text, non-numeric text or a value outside
    /// -32768..32767 gives 0, so "40000" becomes 0.
    /// </summary>
    internal static short AvToShort(XmlNode? parent, string name)
    {
        string text = AvText(parent, name);
        return short.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out short value) ? value : (short)0;
    }

    /// <summary>
    /// NumberStyles.Float accepts a sign, a decimal point and an exponent, so "1.5e3" parses, while
    /// "1,5" gives 0.
    /// </summary>
    internal static float AvToFloat(XmlNode? parent, string name)
    {
        string text = AvText(parent, name);
        return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : 0f;
    }

    /// <summary>
    /// Reads the binary layout in sequence through one BinaryReader that leaves the stream open.
    /// Each section's record count comes from the HModel header read earlier, so every later read
    /// depends on those counts being right.
    /// </summary>
    private sealed class Parser
    {
        private readonly BinaryReader _br;

        internal Parser(Stream stream)
        {
            _br = new BinaryReader(stream, LegacyEncoding, leaveOpen: true);
        }

        /// <summary>
        /// Sections must be read in file order: header string, HModel, model note, levels, blocks,
        /// criteria, alternatives, then pairwise, verbal and numeric scales. The version and app
        /// tag come only from the header text.
        /// </summary>
        internal Model Read(out string version, out string appTag)
        {
            Model m = new();

            // Header-level VB string for legacy 3.x/4.0.x .valnevik files.
            m.Header = ReadVbString();
            if (!IsLegacyHeader(m.Header))
            {
                throw new InvalidDataException("Unsupported file header.");
            }

            version = GetVersion(m.Header);
            appTag = GetAppTag(m.Header);
            if (!IsSupported(m.Header, appTag))
            {
                throw new InvalidDataException("Only 3.x and 4.0 legacy headers are supported.");
            }

            m.HModel = ReadHModel();
            m.ModelNote = ReadVbString();

            // Count runs again on each loop test but only checks the sign, so a negative count
            // throws before any record is read.
            for (int i = 0; i < Count(m.HModel.LevelCount, "LevelCount"); i++)
            {
                Level level = new()
                {
                    Left = _br.ReadInt16(),
                    Top = _br.ReadInt16(),
                    Right = _br.ReadInt16(),
                    Bottom = _br.ReadInt16(),
                    Name = ReadVbString(),
                    NoteHandle = _br.ReadInt16(),
                    SelectB = _br.ReadInt16(),
                    MinVerticalPos = _br.ReadInt16(),
                    MaxVerticalPos = _br.ReadInt16(),
                    BlockCount = _br.ReadInt16(),
                    Note = ReadVbString()
                };
                m.Levels.Add(level);
            }

            int hbCount = Count(m.HModel.HBlockCount, "HBlockCount");
            for (int i = 0; i < hbCount; i++)
            {
                HBlock hb = new()
                {
                    Name = ReadVbString(),
                    HBlockId = _br.ReadInt16(),
                    NoteHandle = _br.ReadInt16(),
                    Level = _br.ReadInt16(),
                    VerticalPos = _br.ReadInt16(),
                    SelectB = _br.ReadInt16(),
                    DeleteB = _br.ReadInt16(),
                    LinkedB = _br.ReadInt16(),
                    ChildCount = _br.ReadInt16()
                };

                // All 51 child slots are read even when ChildCount is smaller, because the record
                // size is fixed.
                for (int c = 0; c <= MaxChildren; c++)
                {
                    hb.Children[c] = _br.ReadInt16();
                }

                hb.ParentCount = _br.ReadInt16();
                for (int p = 0; p <= MaxParents; p++)
                {
                    hb.Parents[p] = _br.ReadInt16();
                }

                hb.LLIndex = _br.ReadInt16();
                hb.AltIndex = _br.ReadInt16();
                hb.PhantomB = _br.ReadInt16();
                hb.IsLowestCriteriaB = _br.ReadInt16();
                hb.ConnectToGoalB = _br.ReadInt16();
                hb.ConnectToAlternativeB = _br.ReadInt16();

                for (int c = 0; c <= MaxChildren; c++)
                {
                    hb.PriorityVector[c] = _br.ReadSingle();
                }

                hb.RatingsType = _br.ReadInt16();
                hb.RatingsViews = _br.ReadInt16();
                hb.IsRatedB = _br.ReadInt16();
                hb.PairwiseScaleIndex = _br.ReadInt16();
                hb.VerbalScaleIndex = _br.ReadInt16();
                hb.NumericScaleIndex = _br.ReadInt16();

                for (int c = 0; c <= MaxChildren; c++)
                {
                    hb.RawWeights[c] = _br.ReadSingle();
                }

                // A block matrix takes 51 × 51 = 2601 bytes, one char per byte.
                for (int r = 0; r <= MaxChildren; r++)
                {
                    for (int c = 0; c <= MaxChildren; c++)
                    {
                        hb.RawPcMatrix[r, c] = (char)_br.ReadByte();
                    }
                }

                hb.Note = ReadVbString();
                m.HBlocks.Add(hb);
            }

            for (int i = 0; i < Count(m.HModel.LLCriteriaCount, "LLCriteriaCount"); i++)
            {
                LLCriterion llc = new()
                {
                    HBIndex = _br.ReadInt16(),
                    AltCount = _br.ReadInt16()
                };

                // A criterion's alternative arrays have 201 entries each, while its matrix is
                // still 51 × 51.
                for (int a = 0; a <= MaxAlternatives; a++)
                {
                    llc.AltIndex[a] = _br.ReadInt16();
                }

                for (int a = 0; a <= MaxAlternatives; a++)
                {
                    llc.PriorityVector[a] = _br.ReadSingle();
                }

                for (int a = 0; a <= MaxAlternatives; a++)
                {
                    llc.RawWeights[a] = _br.ReadSingle();
                }

                for (int r = 0; r <= MaxChildren; r++)
                {
                    for (int c = 0; c <= MaxChildren; c++)
                    {
                        llc.RawPcMatrix[r, c] = (char)_br.ReadByte();
                    }
                }

                for (int a = 0; a <= MaxAlternatives; a++)
                {
                    llc.UncertaintyIndex[a] = _br.ReadInt16();
                }

                llc.VfDefined = _br.ReadInt16();
                llc.CurveType = _br.ReadInt16();
                for (int p = 0; p <= NumCurveParameters; p++)
                {
                    llc.CurveParameters[p] = _br.ReadSingle();
                }

                llc.VfPositiveSlope = _br.ReadInt16();
                m.LLCriteria.Add(llc);
            }

            int altCount = Count(m.HModel.AlternativeCount, "AlternativeCount");
            // The probe runs once, before the first alternative, and its answer applies to every
            // record. It restores the position, so reading starts at the first record.
            bool altHasHandles = DetectAlternativeHandleLayout(altCount);
            for (int i = 0; i < altCount; i++)
            {
                // AltIndex is the record position; the file does not store it.
                Alternative alt = new()
                {
                    AltIndex = i,
                    HBIndex = _br.ReadInt16(),
                    LLCount = _br.ReadInt16()
                };

                for (int l = 0; l <= MaxAlternatives; l++)
                {
                    alt.LLIndices[l] = _br.ReadInt16();
                }

                alt.Score = _br.ReadSingle();

                if (altHasHandles)
                {
                    // Newer layout inserts two 32-bit note handles and keeps
                    // name/note text in the global VALNEVIKNote table.
                    alt.NameHandle = _br.ReadInt32();
                    alt.NoteHandle = _br.ReadInt32();
                    alt.Name = string.Empty;
                    alt.Note = string.Empty;
                }
                else
                {
                    alt.Name = ReadVbString();
                    alt.Note = ReadVbString();
                }

                m.Alternatives.Add(alt);
            }

            // Scales have no length prefixes: 20-byte pairwise names, 25-byte verbal fields, and
            // 20-byte units followed by two floats.
            for (int i = 0; i < Count(m.HModel.PairwiseScaleCount, "PairwiseScaleCount"); i++)
            {
                m.PairwiseScales.Add(new PairwiseScale
                {
                    Index = i,
                    Name = ReadFixedString(20)
                });
            }

            for (int i = 0; i < Count(m.HModel.VerbalScaleCount, "VerbalScaleCount"); i++)
            {
                VerbalScale item = new()
                {
                    Index = i,
                    Name = ReadFixedString(25)
                };

                for (int j = 0; j <= VerbalScaleItemCount; j++)
                {
                    item.Items[j] = ReadFixedString(25);
                }

                m.VerbalScales.Add(item);
            }

            for (int i = 0; i < Count(m.HModel.NumericScaleCount, "NumericScaleCount"); i++)
            {
                m.NumericScales.Add(new NumericScale
                {
                    Index = i,
                    Units = ReadFixedString(20),
                    BestValue = _br.ReadSingle(),
                    WorstValue = _br.ReadSingle()
                });
            }

            return m;
        }

        /// <summary>
        /// Guesses whether the part after the fixed 410 bytes holds two 32-bit handles or two
        /// strings. A short in 1..999 there reads as a string length, meaning strings. A zero short
        /// followed by a plausible second string and next record also means strings. Otherwise up
        /// to six records are sampled, and handles win if enough 8-byte tails are all 0x00 or 0xFF.
        /// </summary>
        private bool DetectAlternativeHandleLayout(int alternativeCount)
        {
            // With no records, or no seeking, there is nothing to probe, so the string layout is
            // assumed.
            if (alternativeCount <= 0 || !_br.BaseStream.CanSeek)
            {
                return false;
            }

            long start = _br.BaseStream.Position;
            try
            {
                // Skip HBIndex(2), LLCount(2), LLIndices[201](402), Score(4).
                _br.BaseStream.Position += AlternativeFixedBytes;

                // Compact layout starts with a VB string, whose length is almost
                // always non-negative and usually not zero for named alternatives.
                short maybePossibleStringLength = _br.ReadInt16();
                // A length in 1..999 is taken as a named alternative in the string layout.
                if (maybePossibleStringLength > 0 && maybePossibleStringLength < 1000)
                {
                    return false;
                }

                // Newer layout starts with two 32-bit handles. For these files,
                // the next 16 bits are commonly zero (high word of handle).
                if (maybePossibleStringLength == 0)
                {
                    // After a zero first length, the next short is taken as the second string's
                    // length.
                    short maybePossibleStringLength2 = _br.ReadInt16();
                    if (maybePossibleStringLength2 >= 0 && maybePossibleStringLength2 < 32000)
                    {
                        // Check whether the bytes after a possible second string
                        // look like the start of the next alternative record.
                        long stringHeaderPos = start + AlternativeFixedBytes + 2 + 2;
                        // The next record is assumed to start after both 2-byte lengths and the
                        // second string's bytes; a second length of 5 puts it at start + 410 + 4 +
                        // 5 = start + 419.
                        long nextRecordPos = stringHeaderPos;
                        if (maybePossibleStringLength2 > 0)
                        {
                            nextRecordPos += maybePossibleStringLength2;
                        }

                        // This test needs a second record to compare against and 4 readable bytes
                        // at the computed spot.
                        if (alternativeCount > 1 && nextRecordPos + 4 <= _br.BaseStream.Length)
                        {
                            _br.BaseStream.Position = nextRecordPos;
                            short nextHBIndex = _br.ReadInt16();
                            short nextLLCount = _br.ReadInt16();
                            // A next record with HBIndex in -1..9999 and LLCount in 0..201
                            // confirms the string layout.
                            if (nextHBIndex >= -1 && nextHBIndex < 10000 && nextLLCount >= 0 && nextLLCount <= (MaxAlternatives + 1))
                            {
                                return false;
                            }
                        }
                    }
                }

                _br.BaseStream.Position = start;

                // Sample a handful of consecutive records and check whether the
                // expected handle positions are zero-filled.
                int sampleCount = Math.Min(alternativeCount, 6);
                int zeroLikeCount = 0;
                long pos = start;
                for (int sample = 0; sample < sampleCount; sample++)
                {
                    pos += AlternativeFixedBytes;
                    // Sampling stops early when the file is too short to hold another 8-byte tail.
                    if (pos + 8 > _br.BaseStream.Length)
                    {
                        break;
                    }

                    _br.BaseStream.Position = pos;
                    byte[] bytes = _br.ReadBytes(8);
                    if (bytes.Length < 8)
                    {
                        break;
                    }

                    // An 8-byte tail counts as zero-like only if every byte is 0x00 or 0xFF.
                    if (bytes.All(static b => b == 0 || b == 0xFF))
                    {
                        zeroLikeCount++;
                    }

                    pos += 8;
                }

                // With one alternative a single zero-like sample is enough; with six sampled,
                // three are needed.
                return zeroLikeCount >= Math.Min(3, sampleCount);
            }
            finally
            {
                // The finally always restores the position, so the probe consumes no bytes
                // whatever it returns.
                _br.BaseStream.Position = start;
            }
        }

        /// <summary>
        /// Reads the fixed header record: the name string, a short note handle, an 8-byte date,
        /// then 13 shorts in the order WriteModel writes them.
        /// </summary>
        private HModel ReadHModel()
        {
            return new HModel
            {
                Name = ReadVbString(),
                NoteHandle = _br.ReadInt16(),
                DateUpdated = _br.ReadDouble(),
                IsModelFullyConnectedB = _br.ReadInt16(),
                LLCriteriaCount = _br.ReadInt16(),
                AlternativeCount = _br.ReadInt16(),
                HBlockCount = _br.ReadInt16(),
                UncertaintyCount = _br.ReadInt16(),
                LevelCount = _br.ReadInt16(),
                NumericScaleCount = _br.ReadInt16(),
                PairwiseScaleCount = _br.ReadInt16(),
                VerbalScaleCount = _br.ReadInt16(),
                RulesCount = _br.ReadInt16(),
                LinkCount = _br.ReadInt16(),
                LastUsedBlockID = _br.ReadInt16(),
                Technique = _br.ReadInt16()
            };
        }

        /// <summary>
        /// Reads a 16-bit length, then that many bytes. A negative length is taken as unsigned, so
        /// -30000 becomes 35536. If that is more than the remaining bytes, it returns empty after
        /// reading only the length.
        /// </summary>
        private string ReadVbString()
        {
            short len = _br.ReadInt16();
            if (len == 0)
            {
                return string.Empty;
            }

            int byteCount;
            if (len > 0)
            {
                byteCount = len;
            }
            else
            {
                // Negative int16: read the raw unsigned value and check it
                // fits in the remaining file.
                int rawLen = (ushort)len;
                if (_br.BaseStream.CanSeek)
                {
                    long remaining = _br.BaseStream.Length - _br.BaseStream.Position;
                    if (rawLen > remaining)
                    {
                        // Too large to be valid — treat as empty rather than losing sync.
                        return string.Empty;
                    }
                }

                byteCount = rawLen;
            }

            if (byteCount == 0)
            {
                return string.Empty;
            }

            byte[] bytes = _br.ReadBytes(byteCount);
            // A short read means the file ended inside the string, and the message reports the
            // length and the current position.
            if (bytes.Length != byteCount)
            {
                string posHint = _br.BaseStream.CanSeek
                    ? _br.BaseStream.Position.ToString(CultureInfo.InvariantCulture)
                    : "unknown";
                throw new EndOfStreamException(
                    $"Unexpected end of file while reading string (len={byteCount}, pos={posHint}).");
            }

            return DecodeBytes(bytes);
        }

        /// <summary>
        /// Fixed fields are cut at their first zero byte and trailing spaces are removed, so
        /// "Units" followed by 15 zero bytes gives "Units".
        /// </summary>
        private string ReadFixedString(int len)
        {
            byte[] bytes = _br.ReadBytes(len);
            if (bytes.Length != len)
            {
                throw new EndOfStreamException("Unexpected end of file while reading fixed string.");
            }

            return DecodeBytes(bytes).TrimEnd();
        }

        /// <summary>
        /// Zero is allowed and gives an empty section; only negative counts are rejected.
        /// </summary>
        private static int Count(short value, string name)
        {
            if (value < 0)
            {
                throw new InvalidDataException($"Invalid {name} value ({value}).");
            }

            return value;
        }

        /// <summary>
        /// Takes five characters from the first "4.", "3." or "2." found, tried in that order, so
        /// "Hierarchy 4.0.6" gives "4.0.6". "Hierarchy 3.1" has no room for five characters after
        /// "3." and falls back to "4.0.0".
        /// </summary>
        private static string GetVersion(string header)
        {
            string trimmed = (header ?? string.Empty).Trim();
            string[] marks = ["4.", "3.", "2."];
            foreach (string mark in marks)
            {
                int pos = trimmed.IndexOf(mark, StringComparison.Ordinal);
                if (pos >= 0 && trimmed.Length >= pos + 5)
                {
                    return trimmed.Substring(pos, 5).Trim();
                }
            }

            return "4.0.0";
        }

        /// <summary>
        /// Searches anywhere in the header, ignoring case; WTC wins if both tags appear.
        /// </summary>
        private static string GetAppTag(string header)
        {
            if (header.IndexOf("WTC", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return "WTC";
            }

            if (header.IndexOf("PFC", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return "PFC";
            }

            return "VALNEVIK";
        }

        /// <summary>
        /// Accepts any header containing "3." or "4.0", and accepts "2.0" only for the WTC or PFC
        /// tags. So "Hierarchy 2.0.1" is rejected and "WTC Hierarchy 2.0.1" is accepted.
        /// </summary>
        private static bool IsSupported(string header, string appTag)
        {
            string trimmed = (header ?? string.Empty).Trim();
            if (trimmed.IndexOf("3.", StringComparison.Ordinal) >= 0)
            {
                return true;
            }

            if (trimmed.IndexOf("4.0", StringComparison.Ordinal) >= 0)
            {
                return true;
            }

            if ((appTag == "WTC" || appTag == "PFC") && trimmed.IndexOf("2.0", StringComparison.Ordinal) >= 0)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// One entry of the notes table BuildXml fills, pairing a handle with its trimmed text.
    /// </summary>
    private sealed class NoteRecord
    {
        internal int Handle;
        internal string Note = string.Empty;
    }

    /// <summary>
    /// In-memory form of a whole model, with every list in file order; both Parser.Read and
    /// ModelFromIxrovik fill it.
    /// </summary>
    private sealed class Model
    {
        internal string Header = string.Empty;
        internal HModel HModel = new();
        internal string ModelNote = string.Empty;
        internal List<Level> Levels = [];
        internal List<HBlock> HBlocks = [];
        internal List<LLCriterion> LLCriteria = [];
        internal List<Alternative> Alternatives = [];
        internal List<PairwiseScale> PairwiseScales = [];
        internal List<VerbalScale> VerbalScales = [];
        internal List<NumericScale> NumericScales = [];
    }

    /// <summary>
    /// The counts here decide how many records the Parser reads; WriteModel overwrites them from
    /// the list sizes.
    /// </summary>
    private sealed class HModel
    {
        internal string Name = string.Empty;
        internal short NoteHandle;
        /// <summary>
        /// An OLE Automation date value, converted by ToDate and FromDate.
        /// </summary>
        internal double DateUpdated;
        internal short IsModelFullyConnectedB;
        internal short LLCriteriaCount;
        internal short AlternativeCount;
        internal short HBlockCount;
        internal short UncertaintyCount;
        internal short LevelCount;
        internal short NumericScaleCount;
        internal short PairwiseScaleCount;
        internal short VerbalScaleCount;
        internal short RulesCount;
        internal short LinkCount;
        internal short LastUsedBlockID;
        internal short Technique;
    }

    private sealed class Level
    {
        internal short Left;
        internal short Top;
        internal short Right;
        internal short Bottom;
        internal string Name = string.Empty;
        internal short NoteHandle;
        internal short SelectB;
        internal short MinVerticalPos;
        internal short MaxVerticalPos;
        internal short BlockCount;
        internal string Note = string.Empty;
    }

    /// <summary>
    /// Arrays have fixed max + 1 sizes that match the binary record, and ChildCount and ParentCount
    /// say how many slots are in use.
    /// </summary>
    private sealed class HBlock
    {
        internal string Name = string.Empty;
        internal short HBlockId;
        internal short NoteHandle;
        internal short Level;
        internal short VerticalPos;
        internal short SelectB;
        internal short DeleteB;
        internal short LinkedB;
        internal short ChildCount;
        internal short ParentCount;
        internal short LLIndex;
        internal short AltIndex;
        internal short PhantomB;
        internal short IsLowestCriteriaB;
        internal short ConnectToGoalB;
        internal short ConnectToAlternativeB;
        internal short RatingsType;
        internal short RatingsViews;
        internal short IsRatedB;
        internal short PairwiseScaleIndex;
        internal short VerbalScaleIndex;
        internal short NumericScaleIndex;
        internal short[] Children = new short[MaxChildren + 1];
        internal short[] Parents = new short[MaxParents + 1];
        internal float[] PriorityVector = new float[MaxChildren + 1];
        internal float[] RawWeights = new float[MaxChildren + 1];
        /// <summary>
        /// Cells keep the raw byte as a char; PcToNumeric and NumericToPc convert them to and from
        /// weights.
        /// </summary>
        internal char[,] RawPcMatrix = new char[MaxChildren + 1, MaxChildren + 1];
        internal string Note = string.Empty;
    }

    private sealed class LLCriterion
    {
        internal short HBIndex;
        internal short AltCount;
        internal short[] AltIndex = new short[MaxAlternatives + 1];
        internal float[] PriorityVector = new float[MaxAlternatives + 1];
        internal float[] RawWeights = new float[MaxAlternatives + 1];
        /// <summary>
        /// The matrix is read and written but never emitted to XML, so after ModelFromIxrovik every
        /// cell is NumericToPc(0).
        /// </summary>
        internal char[,] RawPcMatrix = new char[MaxChildren + 1, MaxChildren + 1];
        internal short[] UncertaintyIndex = new short[MaxAlternatives + 1];
        internal short VfDefined;
        internal short CurveType;
        internal float[] CurveParameters = new float[NumCurveParameters + 1];
        internal short VfPositiveSlope;
    }

    /// <summary>
    /// AltIndex is the record position rather than a stored field. NameHandle and NoteHandle are
    /// filled only in the handle layout and are never written back.
    /// </summary>
    private sealed class Alternative
    {
        internal int AltIndex;
        internal short HBIndex;
        internal short LLCount;
        internal short[] LLIndices = new short[MaxAlternatives + 1];
        internal float Score;
        internal int NameHandle;
        internal int NoteHandle;
        internal string Name = string.Empty;
        internal string Note = string.Empty;
    }

    private sealed class PairwiseScale
    {
        internal int Index;
        internal string Name = string.Empty;
    }

    private sealed class VerbalScale
    {
        internal int Index;
        internal string Name = string.Empty;
        /// <summary>
        /// Eleven item slots, matching the 25-byte fields read after the scale name.
        /// </summary>
        internal string[] Items = new string[VerbalScaleItemCount + 1];
    }

    private sealed class NumericScale
    {
        internal int Index;
        internal string Units = string.Empty;
        /// <summary>
        /// Read and written as raw floats, directly after the 20-byte units field.
        /// </summary>
        internal float BestValue;
        internal float WorstValue;
    }
}
