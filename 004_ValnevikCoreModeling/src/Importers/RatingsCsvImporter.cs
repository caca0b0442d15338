/*
 * Turns CSV text and a model into rating data without touching files or changing the model. Plan
 * reads a matrix whose first row names alternatives and whose rows name leaf criteria, resolves
 * each cell against numeric or verbal scales, creates numeric scales for leaves that have none,
 * applies the off-scale, unrated and overwrite options, and returns a plan of ratings to set,
 * ratings to remove, new alternatives, scale bound changes and diagnostics. Parse accepts either a
 * long layout with criterion, alternative and value columns or a matrix, and returns ratings plus
 * any bound resets. Both use the quote-aware row splitter, cell access and number parsing at the
 * end of the class, and pass non-numeric cells to RatingCellResolver.
 */
using System.Collections.Immutable;
using System.Globalization;

using Valnevik.Core.Modeling.Analysis;

namespace Valnevik.Core.Modeling.Importers;

/// <summary>Pure planner and parser for CSV ratings import. Reuses the existing
/// <see cref="RatingCellResolver"/> cell pipeline; adds off-scale and unrated-fill policies,
/// lenient row semantics and overwrite modes. No IO, no UI.</summary>
public static class RatingsCsvImporter
{
  /// <summary>
  /// Works in ordered stages: split rows, build lookup catalogs, read the header, map alternative
  /// columns, collect one (leaf, alternative, raw text) triple per cell, give unscaled leaves a
  /// numeric scale, optionally widen existing scales, then resolve every triple. Later stages read
  /// the rebound leaves and effective scales that earlier stages produce, so reordering the stages
  /// changes the results. Structural problems return an empty plan early, and everything else
  /// becomes a warning.
  /// </summary>
  public static RatingsImportPlan Plan(ValnevikModel model, string csvText, RatingsImportOptions options)
  {
    var warnings = ImmutableArray.CreateBuilder<string>();
    var errors = ImmutableArray.CreateBuilder<string>();

    // Comment rows are dropped before counting, so a header plus at least one data row is
    // required. A header alone gives the error.
    var rows = ParseCsvRows(csvText).Where(r => !IsCommentRow(r)).ToList();
    if (rows.Count < 2)
    {
      errors.Add("The file has no data rows.");
      return EmptyPlan(options, errors, warnings);
    }

    // ---- Catalogs ---------------------------------------------------------
    var leaves = model.Blocks.Where(b => b.Children.IsDefaultOrEmpty || b.Children.Length == 0).ToList();
    // Leaves are blocks without children. Lookups ignore case and surrounding spaces. When two
    // leaves share an XID the first is kept without a warning. When they share a name the first is
    // kept and the name is recorded for a warning later.
    var leafByXid = new Dictionary<string, ValnevikHBlock>(StringComparer.OrdinalIgnoreCase);
    var leafByName = new Dictionary<string, ValnevikHBlock>(StringComparer.OrdinalIgnoreCase);
    var dupLeafNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    foreach (var l in leaves)
    {
      if (!string.IsNullOrWhiteSpace(l.Xid)) leafByXid.TryAdd(l.Xid.Trim(), l);
      if (!leafByName.TryAdd(l.Name.Trim(), l)) dupLeafNames.Add(l.Name.Trim());
    }
    // Alternatives are catalogued the same way: the first XID wins, and duplicate names keep the
    // first alternative and are reported.
    var altByXid = new Dictionary<string, ValnevikAlternative>(StringComparer.OrdinalIgnoreCase);
    var altByName = new Dictionary<string, ValnevikAlternative>(StringComparer.OrdinalIgnoreCase);
    var dupAltNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    foreach (var a in model.Alternatives)
    {
      if (!string.IsNullOrWhiteSpace(a.Xid)) altByXid.TryAdd(a.Xid.Trim(), a);
      if (!altByName.TryAdd(a.Name.Trim(), a)) dupAltNames.Add(a.Name.Trim());
    }
    // Scale indexes must be unique within each kind, since ToDictionary throws on a repeated key.
    var numericScales = model.Scales.OfType<ValnevikNumericScale>().ToDictionary(s => s.Index);
    var verbalScales = model.Scales.OfType<ValnevikVerbalScale>().ToDictionary(s => s.Index);

    // ---- Header -----------------------------------------------------------
    var header = rows[0].Select(h => h.Trim()).ToList();
    // Header matching is exact after trimming and lowercasing. Without a recognised criterion
    // header, column 0 is taken as the criterion column. The XID column is optional and stays -1
    // when absent.
    var lower = header.Select(h => h.ToLowerInvariant()).ToList();
    int critXidCol = lower.FindIndex(h => h == "xid" || h == "criterion xid" || h == "lowest criterion xid");
    int critCol = lower.FindIndex(h => h == "criterion" || h == "criteria" || h == "attributes" || h == "attribute" || h == "node" || h == "lowest criterion");
    if (critCol < 0) critCol = 0;
    var altCols = new List<(int Col, string Name)>();
    // Every other non-blank header becomes an alternative column. For example, the header
    // Criterion,XID,A,,B yields alternative columns 2 and 4.
    for (int c = 0; c < header.Count; c++)
    {
      if (c == critCol || c == critXidCol) continue;
      if (header[c].Length == 0) continue;
      altCols.Add((c, header[c]));
    }
    if (altCols.Count == 0)
    {
      errors.Add("No alternative columns found in the header row.");
      return EmptyPlan(options, errors, warnings);
    }

    // New ids start one above the highest existing id, or at 0 for a model without alternatives.
    int nextAltId = model.Alternatives.IsDefaultOrEmpty ? 0
      : model.Alternatives.Max(a => a.Id) + 1;

    var newAlts = ImmutableArray.CreateBuilder<ValnevikAlternative>();
    var toCreate = ImmutableArray.CreateBuilder<int>();
    var matchedAltNames = ImmutableArray.CreateBuilder<string>();
    var unmatchedAlts = ImmutableArray.CreateBuilder<string>();
    var altIdMap = new Dictionary<int, int>();
    var matchedAltHeaders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    int matchedAltCount = 0;

    foreach (var (col, name) in altCols)
    {
      var existing = Lookup(name, altByXid, altByName);
      // matchedAltCount counts headers that match an existing alternative by XID or name, in every
      // mode, so a repeated header counts twice.
      if (existing != null) matchedAltCount++;

      // The mode decides whether a column reuses an existing alternative id or gets a fresh one.
      // Only columns entered in altIdMap contribute cells later.
      switch (options.OverwriteMode)
      {
        case RatingsOverwriteMode.UpdateOnly:
          if (existing == null)
          {
            unmatchedAlts.Add(name);
            // No matching alternative: the column is skipped.
            continue;
          }
          altIdMap[col] = existing.Id;
          matchedAltHeaders.Add(name);
          break;
        // Full gives every column a fresh alternative, copying the XID of any matched alternative
        // onto it.
        case RatingsOverwriteMode.Full:
          {
            int newId = nextAltId++;
            altIdMap[col] = newId;
            newAlts.Add(new ValnevikAlternative(newId, name, Xid: existing?.Xid));
          }
          break;
        case RatingsOverwriteMode.Append:
          if (existing != null) matchedAltNames.Add(name);
          {
            int newId = nextAltId++;
            altIdMap[col] = newId;
            // Append always creates a new alternative even when the CSV header matches an existing one.
            newAlts.Add(new ValnevikAlternative(newId, name, Xid: existing?.Xid));
          }
          break;
      }
    }
    // In Full mode the plan also lists the id of every alternative already in the model.
    if (options.OverwriteMode == RatingsOverwriteMode.Full)
      toCreate.AddRange(model.Alternatives.Select(a => a.Id));

    var data = new List<(ValnevikHBlock Leaf, int AltId, string Raw)>();

    var unmatched = ImmutableArray.CreateBuilder<string>();
    var matchedLeafIds = new HashSet<int>();
    var matchedLeafNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    // Rows start at 1 to skip the header. A row with neither a name nor an XID is ignored
    // silently.
    for (int r = 1; r < rows.Count; r++)
    {
      var row = rows[r];
      string critName = Cell(row, critCol).Trim();
      string xid = critXidCol >= 0 ? Cell(row, critXidCol).Trim() : "";
      if (critName.Length == 0 && xid.Length == 0) continue;
      // The XID is tried first, and an unknown XID falls back to the name.
      var leaf = LookupLeaf(xid, critName, leafByXid, leafByName);
      if (leaf == null)
      {
        unmatched.Add(critName.Length > 0 ? critName : xid);
        continue;
      }
      matchedLeafIds.Add(leaf.Id);
      matchedLeafNames.Add(leaf.Name);
      // Cells are collected raw, blanks included, in column order. Columns skipped by UpdateOnly
      // have no altIdMap entry and add nothing.
      foreach (var (col, _) in altCols)
      {
        if (!altIdMap.TryGetValue(col, out var altId)) continue;
        data.Add((leaf, altId, Cell(row, col)));
      }
    }

    // ---- Values of leaves without a scale ---------------------------------
    var numericLoose = new Dictionary<int, List<double>>();
    // For leaves without a usable scale, numeric cells that are not unrated markers are gathered
    // per leaf id to size the scale created below. Non-numeric text is left out.
    foreach (var d in data)
    {
      if (HasResolvedScale(d.Leaf, numericScales, verbalScales)) continue;
      if (options.IsUnratedMarker(d.Raw)) continue;
      if (TryNum(d.Raw, out var v)) (numericLoose.TryGetValue(d.Leaf.Id, out var l) ? l : (numericLoose[d.Leaf.Id] = new List<double>())).Add(v);
    }

    // Each distinct leaf that has cells but no resolvable scale gets its own new numeric scale,
    // even when all its cells are text.
    var touchedLeafIds = data
      .Select(d => d.Leaf.Id)
      .Distinct()
      .Where(id => !HasResolvedScale(leaves.First(l => l.Id == id), numericScales, verbalScales))
      .ToList();

    // ---- ScaleBinding fill ------------------------------------------------
    var boundUpdates = ImmutableArray.CreateBuilder<NumericScaleBoundUpdate>();
    // Effective scales start as a copy so the original bounds stay available for the off-scale
    // checks in ResolveCell.
    var numericScalesEffective = numericScales.ToDictionary(kv => kv.Key, kv => kv.Value);
    // New indexes start one above the highest numeric scale index and never below 1. Existing
    // indexes 1 and 4 give 5, and no numeric scales give 1.
    int nextScaleIdx = numericScales.Count == 0 ? 1 : Math.Max(1, numericScales.Keys.Max() + 1);

    foreach (var leafId in touchedLeafIds)
    {
      var leaf = leaves.First(l => l.Id == leafId);
      var values = numericLoose.TryGetValue(leafId, out var vs) ? vs : new List<double>();
      // Default bounds are worst 0 and best 100, so higher values are better.
      double worst = 0.0, best = 100.0;
      if (values.Count > 0)
      {
        double mn = values.Min(), mx = values.Max();
        // Bounds stay 0..100 unless some value falls outside that range. Then they become the data
        // range. For example, values 3 and 250 give best 250 and worst 3.
        if (mn < 0.0 || mx > 100.0) { worst = mn; best = mx; }
        // Equal bounds would give a zero-width scale, so they are padded by 1 or by 1% of the
        // value, whichever is larger. All values 250 give worst 247.5 and best 252.5. Values
        // inside 0..100 keep the default bounds and are never padded.
        if (Math.Abs(best - worst) < 1e-9) { var pad = Math.Max(1.0, Math.Abs(worst) * 0.01); worst -= pad; best += pad; }
      }
      int newIdx = nextScaleIdx++;
      var ns = new ValnevikNumericScale { Index = newIdx, Name = leaf.Name, BestValue = best, WorstValue = worst };
      numericScalesEffective[newIdx] = ns;
      // Triples for this leaf are replaced by a copy bound to the new scale, so ResolveCell later
      // takes the numeric path for them.
      var rebound = leaf with { ScaleType = "Numeric", ScaleIndex = newIdx };
      for (int i = 0; i < data.Count; i++)
        if (data[i].Leaf.Id == leafId) data[i] = (rebound, data[i].AltId, data[i].Raw);
      // Updates for created scales carry true and the leaf id. Widened existing scales below carry
      // false and -1.
      boundUpdates.Add(new NumericScaleBoundUpdate(newIdx, leaf.Name, best, worst, best, worst, true, leaf.Id));
    }

    // ---- Off-scale policy -------------------------------------------------
    if (options.OffScaleMode == OffScaleMode.UpdateScaleBounds)
    {
      // Only scales present in the original model are considered here, because the scales created
      // above already fit their data. The loop tracks the minimum and maximum numeric value per
      // scale index.
      var offScaleBounds = new Dictionary<int, (double Min, double Max)>();
      foreach (var d in data)
      {
        if (options.IsUnratedMarker(d.Raw)) continue;
        if (d.Leaf.ScaleType != "Numeric") continue;
        if (d.Leaf.ScaleIndex is not { } sidx || !numericScales.ContainsKey(sidx)) continue;
        if (!TryNum(d.Raw, out var v)) continue;
        var current = offScaleBounds.TryGetValue(sidx, out var range) ? range : (double.MaxValue, double.MinValue);
        offScaleBounds[sidx] = (Math.Min(current.Item1, v), Math.Max(current.Item2, v));
      }
      foreach (var (sidx, range) in offScaleBounds)
      {
        var ns = numericScales[sidx];
        double origLow = Math.Min(ns.BestValue, ns.WorstValue), origHigh = Math.Max(ns.BestValue, ns.WorstValue);
        // The range grows to include the data and never shrinks, and orientation is kept. A cost
        // scale with best 0 and worst 10, given values -2 and 15, becomes best -2 and worst 15.
        double newLow = Math.Min(origLow, range.Item1), newHigh = Math.Max(origHigh, range.Item2);
        if (newLow < origLow || newHigh > origHigh)
        {
          double newBest, newWorst;
          if (ns.BestValue >= ns.WorstValue) { newBest = newHigh; newWorst = newLow; }
          else { newBest = newLow; newWorst = newHigh; }
          numericScalesEffective[sidx] = ns with { BestValue = newBest, WorstValue = newWorst };
          boundUpdates.Add(new NumericScaleBoundUpdate(sidx, ns.Name, ns.BestValue, ns.WorstValue, newBest, newWorst, false, -1));
        }
      }
    }

    // ---- Result collection -------------------------------------------------
    var resultMap = new Dictionary<RatingKey, ValnevikAlternativeRating>();
    // resultMap holds the last rating per (leaf, alternative). removals holds keys already rated
    // in the model whose cell now yields no rating.
    var removals = new HashSet<RatingKey>();
    int unratedCells = 0, offScaleCells = 0;
    bool verbalEmittedOffScale = false;
    var autoScaledNonNumeric = new Dictionary<int, string>();
    var existingKeys = model.Ratings.IsDefaultOrEmpty ? (HashSet<RatingKey>)new() : model.Ratings.Select(r => new RatingKey(r.CriterionBlockId, r.AlternativeId)).ToHashSet();

    foreach (var d in data)
    {
      var key = new RatingKey(d.Leaf.Id, d.AltId);

      // Unrated markers are filled according to UnratedHandling when the leaf has a numeric scale.
      // Otherwise any existing rating for that cell is queued for removal.
      if (options.IsUnratedMarker(d.Raw))
      {
        unratedCells++;
        var filled = FillUnrated(d.Leaf, d.AltId, options.UnratedHandling, numericScalesEffective);
        if (filled != null)
        {
          resultMap[key] = filled;
        }
        else if (existingKeys.Contains(key))
        {
          removals.Add(key);
        }
        continue;
      }

      // Leaves without a scale in the original model, including those just bound to a new one, are
      // recorded once by id when any numeric value falls outside 0..1.
      if (!HasResolvedScale(d.Leaf, numericScales, verbalScales)
          && double.TryParse(d.Raw.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var preview))
      {
        if (preview < 0 || preview > 1) autoScaledNonNumeric.TryAdd(d.Leaf.Id, d.Leaf.Name);
      }

      // The flag is passed by ref so its state carries from one cell to the next across the whole
      // import.
      var (rating, offScale, mismatched) = ResolveCell(d.Leaf, d.AltId, d.Raw, options, numericScalesEffective, numericScales, verbalScales, warnings, ref verbalEmittedOffScale);

      if (offScale) offScaleCells++;

      // A mismatched cell, such as an off-scale value under SetAsUnrated, sets no rating and
      // removes any existing one.
      if (mismatched)
      {
        if (existingKeys.Contains(key)) removals.Add(key);
      }
      else if (rating != null) resultMap[key] = rating;
    }

    // A key that was both removed and rated, as when a criterion row repeats, keeps the rating.
    removals.ExceptWith(resultMap.Keys);
    foreach (var name in unmatched.Where(n => n.Length > 0).Distinct())
      warnings.Add($"CSV criterion \"{name}\" has no match in the model — its row was ignored.");
    foreach (var name in unmatchedAlts)
      warnings.Add($"CSV alternative \"{name}\" has no match in the model — its column was ignored.");

    if (dupLeafNames.Count > 0)
      foreach (var name in dupLeafNames)
        warnings.Add($"Model criterion name \"{name}\" is not unique — CSV rows matched the first occurrence.");
    if (dupAltNames.Count > 0)
      foreach (var name in dupAltNames)
        warnings.Add($"Model alternative name \"{name}\" is not unique — matched the first occurrence.");

    // Lists leaves that no data row matched, whether or not those rows held values.
    var unmatchedLeaves = leaves
      .Where(b => !matchedLeafIds.Contains(b.Id))
      .Select(b => b.Name)
      .ToImmutableArray();

    // Only UpdateOnly reports model alternatives absent from the CSV. A name or XID equal to a
    // mapped header counts as present.
    var unmatchedModelAlts = options.OverwriteMode == RatingsOverwriteMode.UpdateOnly
      ? model.Alternatives
        .Where(a => !matchedAltHeaders.Contains(a.Name) && (a.Xid == null || !matchedAltHeaders.Contains(a.Xid)))
        .Select(a => a.Name)
        .ToImmutableArray()
      : ImmutableArray<string>.Empty;

    return new RatingsImportPlan(
      resultMap.Values.ToImmutableArray(),
      removals.ToImmutableArray(),
      newAlts.ToImmutable(),
      toCreate.ToImmutable(),
      boundUpdates.ToImmutable(),
      unmatched.Where(n => n.Length > 0).Distinct().ToImmutableArray(),
      unmatchedAlts.ToImmutable(),
      unmatchedLeaves,
      unmatchedModelAlts,
      matchedAltNames.ToImmutable(),
      autoScaledNonNumeric.Values.ToImmutableArray(),
      matchedLeafIds.Count,
      matchedAltCount,
      resultMap.Count,
      removals.Count,
      unratedCells,
      offScaleCells,
      warnings.ToImmutable(),
      errors.ToImmutable(),
      options);
  }

  /// <summary>
  /// Used on early errors: it returns empty collections and zero counts, keeping whatever warnings
  /// and errors were gathered so far.
  /// </summary>
  private static RatingsImportPlan EmptyPlan(RatingsImportOptions options, ImmutableArray<string>.Builder errors, ImmutableArray<string>.Builder warnings)
    => new RatingsImportPlan(
      ImmutableArray<ValnevikAlternativeRating>.Empty, ImmutableArray<RatingKey>.Empty,
      ImmutableArray<ValnevikAlternative>.Empty, ImmutableArray<int>.Empty,
      ImmutableArray<NumericScaleBoundUpdate>.Empty,
      ImmutableArray<string>.Empty, ImmutableArray<string>.Empty, ImmutableArray<string>.Empty, ImmutableArray<string>.Empty, ImmutableArray<string>.Empty, ImmutableArray<string>.Empty,
      0, 0, 0, 0, 0, 0,
      warnings.ToImmutable(),
      errors.ToImmutable(),
      options);

  /// <summary>
  /// The same header text is tried as an XID first, then as a name.
  /// </summary>
  private static ValnevikAlternative? Lookup(string key, IReadOnlyDictionary<string, ValnevikAlternative> byXid, IReadOnlyDictionary<string, ValnevikAlternative> byName)
  {
    if (byXid.TryGetValue(key, out var a)) return a;
    return byName.GetValueOrDefault(key);
  }

  /// <summary>
  /// A blank XID skips the XID lookup. A blank name after a failed XID lookup gives null.
  /// </summary>
  private static ValnevikHBlock? LookupLeaf(string xid, string name, IReadOnlyDictionary<string, ValnevikHBlock> byXid, IReadOnlyDictionary<string, ValnevikHBlock> byName)
  {
    if (xid.Length > 0 && byXid.TryGetValue(xid, out var x)) return x;
    if (name.Length > 0) return byName.GetValueOrDefault(name);
    return null;
  }

  /// <summary>
  /// Returns null for LeaveUnrated and for leaves without a numeric scale in the given dictionary.
  /// Otherwise the value is the scale's low end, its high end, or the midpoint for any other
  /// handling. For example, bounds 0 and 10 give 5, which is then scored through the leaf's value
  /// function.
  /// </summary>
  private static ValnevikAlternativeRating? FillUnrated(ValnevikHBlock leaf, int altId, UnratedHandling handling, IReadOnlyDictionary<int, ValnevikNumericScale> numericScales)
  {
    if (handling == UnratedHandling.LeaveUnrated) return null;
    if (leaf.ScaleType != "Numeric" || leaf.ScaleIndex is not { } idx || !numericScales.TryGetValue(idx, out var ns)) return null;
    double lo = Math.Min(ns.BestValue, ns.WorstValue), hi = Math.Max(ns.BestValue, ns.WorstValue);
    double value = handling switch { UnratedHandling.SetScaleMin => lo, UnratedHandling.SetScaleMax => hi, _ => 0.5 * (lo + hi) };
    double u = ValueFunctionEvaluator.Evaluate(leaf.ValueFunction, ns.BestValue, ns.WorstValue, value);
    return new ValnevikAlternativeRating(leaf.Id, altId, u, value, null);
  }

  /// <summary>
  /// Numeric-scale leaves are handled here, and all others go to RatingCellResolver. Returns the
  /// rating, whether the number lay outside the original range, and whether the cell should clear
  /// an existing rating.
  /// </summary>
  private static (ValnevikAlternativeRating? Rating, bool OffScale, bool Mismatched) ResolveCell(
    ValnevikHBlock leaf, int altId, string raw, RatingsImportOptions options,
    IReadOnlyDictionary<int, ValnevikNumericScale> numericScales,
    IReadOnlyDictionary<int, ValnevikNumericScale> originalNumericScales,
    IReadOnlyDictionary<int, ValnevikVerbalScale> verbalScales,
    ImmutableArray<string>.Builder warnings,
    ref bool verbalNoted)
  {
    string trimmed = raw.Trim();

    if (leaf.ScaleType == "Numeric" && leaf.ScaleIndex is { } idx && numericScales.TryGetValue(idx, out var ns))
    {
      if (!TryNum(trimmed, out var num))
      {
        warnings.Add($"\"{leaf.Name}\": value \"{trimmed}\" is not a number — skipped.");
        return (null, false, false);
      }
      // The range check uses the model's original bounds where they exist, so a cell beyond them
      // still counts as off-scale after widening. A newly created scale has no original and uses
      // its own bounds.
      var originalNs = originalNumericScales.TryGetValue(idx, out var origNs) ? origNs : ns;
      double low = Math.Min(originalNs.BestValue, originalNs.WorstValue);
      double high = Math.Max(originalNs.BestValue, originalNs.WorstValue);
      bool offScale = num < low || num > high;

      if (offScale)
      {
        // SetAsUnrated drops the cell. WindowToScale clamps it, so 12 on a 0..10 scale becomes 10.
        // Any other mode keeps the value as read.
        switch (options.OffScaleMode)
        {
          case OffScaleMode.SetAsUnrated:
            return (null, true, true);
          case OffScaleMode.WindowToScale:
            num = Math.Clamp(num, low, high);
            break;
        }
      }

      // Utility is computed on the effective scale, so widened or created bounds apply.
      double u = ValueFunctionEvaluator.Evaluate(leaf.ValueFunction, ns.BestValue, ns.WorstValue, num);
      return (new ValnevikAlternativeRating(leaf.Id, altId, u, num, null), offScale, false);
    }

    // Not a numeric-scale leaf → RatingCellResolver pipeline
    var warn = new List<string>();
    // Always uses PreserveScales with no uncertainty. Resolver warnings are copied in order, and a
    // null rating is reported as mismatched.
    var rating = RatingCellResolver.Resolve(leaf, altId, trimmed, null, numericScales, verbalScales, RatingsCsvImportMode.PreserveScales, warn, ref verbalNoted);
    foreach (var w in warn) warnings.Add(w);
    return (rating, false, rating == null);
  }

  public static RatingsCsvResult Parse(ValnevikModel model, string csvText) => Parse(model, csvText, RatingsCsvImportMode.PreserveScales);

  /// <summary>
  /// Detects the layout from the header: the long format when criterion, alternative and value
  /// columns are all present, otherwise a matrix. Ratings are then built in two passes. Non-numeric
  /// cells are resolved first while numeric values are gathered per scale index. After optional
  /// bound resetting, numeric cells are resolved against the effective scales.
  /// </summary>
  public static RatingsCsvResult Parse(ValnevikModel model, string csvText, RatingsCsvImportMode mode)
  {
    var warnings = ImmutableArray.CreateBuilder<string>();
    var errors = ImmutableArray.CreateBuilder<string>();

    var rows = ParseCsvRows(csvText);
    rows = rows.Where(r => !IsCommentRow(r)).ToList();
    if (rows.Count == 0)
    {
      errors.Add("The file is empty (no data rows).");
      return EmptyResult(warnings, errors, mode);
    }

    // Unlike Plan, names here are matched without trimming the model names and without XIDs.
    // Duplicate names keep the first leaf or alternative.
    var leaves = new Dictionary<string, ValnevikHBlock>(StringComparer.OrdinalIgnoreCase);
    var dupLeafNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    foreach (var b in model.Blocks)
    {
      if (b.Children.IsDefaultOrEmpty || b.Children.Length == 0)
      {
        if (!leaves.TryAdd(b.Name, b)) dupLeafNames.Add(b.Name);
      }
    }
    var alts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    var dupAltNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    foreach (var a in model.Alternatives)
    {
      if (!alts.TryAdd(a.Name, a.Id)) dupAltNames.Add(a.Name);
    }

    foreach (var name in dupLeafNames)
      warnings.Add($"Criterion name \"{name}\" is not unique — rows for it used the first match.");
    foreach (var name in dupAltNames)
      warnings.Add($"Alternative name \"{name}\" is not unique — rows for it used the first match.");

    var numericScales = model.Scales.OfType<ValnevikNumericScale>().ToDictionary(s => s.Index);
    var verbalScales = model.Scales.OfType<ValnevikVerbalScale>().ToDictionary(s => s.Index);

    var header = rows[0].Select(h => h.Trim()).ToList();
    var lower = header.Select(h => h.ToLowerInvariant()).ToList();
    int critCol = Col("criterion", "criteria", "node");
    int altCol = Col("alternative", "alt", "feature");
    int valueCol = Col("value", "rating", "score");

    var data = new List<(ValnevikHBlock Leaf, int AltId, string Value, ValnevikUncertainty? Unc)>();
    var byLeaf = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    var byAlt = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    if (critCol >= 0 && altCol >= 0 && valueCol >= 0)
    {
      // Uncertainty columns are optional. A row needs both names to match, and the first missing
      // name is recorded for a single warning.
      int distCol = Col("distribution", "dist"), meanCol = Col("mean"), stdCol = Col("stddev", "std", "sd"), lowerCol = Col("lower", "min"), upperCol = Col("upper", "max");
      for (int r = 1; r < rows.Count; r++)
      {
        var row = rows[r];
        string crit = Cell(row, critCol).Trim();
        string alt = Cell(row, altCol).Trim();
        if (crit.Length == 0 && alt.Length == 0) continue;
        if (!leaves.TryGetValue(crit, out var leaf)) { byLeaf.Add(crit); continue; }
        if (!alts.TryGetValue(alt, out var altId)) { byAlt.Add(alt); continue; }
        var unc = ReadUncertainty(row, distCol, meanCol, stdCol, lowerCol, upperCol, warnings, crit, alt);
        data.Add((leaf, altId, Cell(row, valueCol), unc));
      }
    }
    else
    {
      // Matrix: column 0 = criterion name, header row 0 = alternative names, one cell per intersection.
      var altCellCols = new List<(int Col, int AltId)>();
      // Column 0 is taken to hold criterion names. Only headers that name a model alternative
      // become value columns.
      for (int c = 1; c < header.Count; c++)
      {
        string altName = header[c].Trim();
        if (altName.Length == 0) continue;
        if (alts.TryGetValue(altName, out var altId)) altCellCols.Add((c, altId));
        else byAlt.Add(altName);
      }
      if (altCellCols.Count == 0)
      {
        errors.Add("Could not recognize the layout. Expected either a header with Criterion/Alternative/Value columns, or a matrix whose header cells are alternative names matching the model.");
        return EmptyResult(warnings, errors, mode);
      }
      for (int r = 1; r < rows.Count; r++)
      {
        var row = rows[r];
        string crit = Cell(row, 0).Trim();
        if (crit.Length == 0) continue;
        if (!leaves.TryGetValue(crit, out var leaf)) { byLeaf.Add(crit); continue; }
        foreach (var (col, altId) in altCellCols)
          data.Add((leaf, altId, Cell(row, col), (ValnevikUncertainty?)null));
      }
    }

    foreach (var n in byLeaf.Where(n => n.Length > 0))
      warnings.Add($"No criterion named \"{n}\" in the model — its rows were skipped.");
    foreach (var n in byAlt.Where(n => n.Length > 0))
      warnings.Add($"No alternative named \"{n}\" in the model — its values were skipped.");

    var numericLoose = new Dictionary<int, List<double>>();
    bool verbalNoted = false;
    var ratingMap = new Dictionary<(int CritId, int AltId), ValnevikAlternativeRating>();
    // First pass: blank cells are skipped, numeric-scale cells only add their values to
    // numericLoose for bound fitting, and all other cells are resolved now.
    foreach (var d in data)
    {
      string t = d.Value.Trim();
      if (t.Length == 0) continue;
      if (d.Leaf.ScaleType == "Numeric" && d.Leaf.ScaleIndex is { } idx && numericScales.ContainsKey(idx))
      {
        if (!TryNum(t, out var num))
        {
          warnings.Add($"\"{d.Leaf.Name}\": value \"{t}\" is not a number (numeric scale) — skipped.");
          continue;
        }
        if (!numericLoose.TryGetValue(idx, out var list))
        {
          list = new List<double>();
          numericLoose[idx] = list;
        }
        list.Add(num);
        continue;
      }
      var r = BuildRating(d.Leaf, d.AltId, t, d.Unc, numericScales, verbalScales, mode, warnings, ref verbalNoted);
      if (r != null) ratingMap[(r.CriterionBlockId, r.AlternativeId)] = r;
    }

    ImmutableArray<NumericScaleBoundUpdate> bounds = ImmutableArray<NumericScaleBoundUpdate>.Empty;
    var numericScalesEffective = numericScales.ToDictionary(kv => kv.Key, kv => kv.Value);
    // Bounds are refit only in ResetScaleBounds mode, and each scale with numeric values is set to
    // its data range.
    if (mode == RatingsCsvImportMode.ResetScaleBounds && numericLoose.Count > 0)
    {
      var b = ImmutableArray.CreateBuilder<NumericScaleBoundUpdate>();
      foreach (var (idx, values) in numericLoose)
      {
        if (!numericScales.TryGetValue(idx, out var ns)) continue;
        var (nb, nw) = FitBounds(ns, values.Min(), values.Max());
        numericScalesEffective[idx] = ns with { BestValue = nb, WorstValue = nw };
        b.Add(new NumericScaleBoundUpdate(idx, ns.Name, ns.BestValue, ns.WorstValue, nb, nw, false, -1));
      }
      bounds = b.ToImmutable();
      if (bounds.Length > 0)
        warnings.Add($"Reset scale bounds on {bounds.Length} numeric scale(s) to fit imported data ranges.");
    }

    // The second pass builds numeric ratings only after the bounds are final, so utilities use the
    // reset bounds. A later cell for the same pair overwrites an earlier one.
    foreach (var d in data)
    {
      string t = d.Value.Trim();
      if (t.Length == 0) continue;
      if (d.Leaf.ScaleType != "Numeric") continue;
      if (d.Leaf.ScaleIndex is not { } idx) continue;
      if (!numericScalesEffective.ContainsKey(idx)) continue;
      var r = BuildRating(d.Leaf, d.AltId, t, d.Unc, numericScalesEffective, verbalScales, mode, warnings, ref verbalNoted);
      if (r != null) ratingMap[(r.CriterionBlockId, r.AlternativeId)] = r;
    }

    // Reported only when nothing was imported and no error already explains why.
    if (ratingMap.Count == 0 && errors.Count == 0)
      warnings.Add("No rows matched the model — nothing was imported. Check that the Criterion and Alternative names match exactly.");
    return new RatingsCsvResult(ratingMap.Values.ToImmutableArray(), warnings.ToImmutable(), errors.ToImmutable(), bounds, mode);

    // Returns the first header whose lowercased text equals one of the names, or -1.
    int Col(params string[] names) => lower.FindIndex(h => names.Contains(h));
  }

  private static RatingsCsvResult EmptyResult(ImmutableArray<string>.Builder warnings, ImmutableArray<string>.Builder errors, RatingsCsvImportMode mode)
    => new RatingsCsvResult(ImmutableArray<ValnevikAlternativeRating>.Empty, warnings.ToImmutable(), errors.ToImmutable(), ImmutableArray<NumericScaleBoundUpdate>.Empty, mode);

  private static (double Best, double Worst) FitBounds(ValnevikNumericScale ns, double dataMin, double dataMax)
  {
    // Expand to fit the data, preserving orientation. Degenerate (all values equal): pad symmetrically.
    if (Math.Abs(dataMax - dataMin) < 1e-9)
    {
      var pad = Math.Max(1.0, Math.Abs(dataMin) * 0.01);
      dataMin -= pad;
      dataMax += pad;
    }
    if (ns.BestValue >= ns.WorstValue)
    {
      // Conventionally benefit (best ≥ worst).
      return (dataMax, dataMin);
    }
    // Cost orientation.
    return (dataMin, dataMax);
  }

  private static ValnevikAlternativeRating? BuildRating(ValnevikHBlock leaf, int altId, string rawValue, ValnevikUncertainty? unc,
    IReadOnlyDictionary<int, ValnevikNumericScale> numericScales,
    IReadOnlyDictionary<int, ValnevikVerbalScale> verbalScales,
    RatingsCsvImportMode mode,
    ImmutableArray<string>.Builder warnings,
    ref bool verbalOrientationNoted)
  {
    // Passes every argument straight to RatingCellResolver.Resolve.
    return RatingCellResolver.Resolve(leaf, altId, rawValue, unc, numericScales, verbalScales, mode, warnings, ref verbalOrientationNoted);
  }

  private static ValnevikUncertainty? ReadUncertainty(List<string> row, int distCol, int meanCol, int stdCol, int lowCol, int upCol,
    ImmutableArray<string>.Builder warnings, string crit, string alt)
  {
    // Returns null when there is no distribution column or the cell is blank or "none". Unknown
    // names and None give a warning and null. Missing or non-numeric parameters default to mean 0,
    // std 0 and NaN bounds.
    if (distCol < 0) return null;
    string d = Cell(row, distCol).Trim();
    if (d.Length == 0 || string.Equals(d, "none", StringComparison.OrdinalIgnoreCase)) return null;
    var ok = Enum.TryParse<ValnevikDistributionType>(d, ignoreCase: true, out var type);
    if (!ok || type == ValnevikDistributionType.None) { warnings.Add($"\"{crit}\"/\"{alt}\": unknown distribution \"{d}\" — uncertainty skipped."); return null; }
    double mean = 0, std = 0, lo = double.NaN, up = double.NaN, t;
    if (meanCol >= 0 && TryNum(Cell(row, meanCol), out t)) mean = t;
    if (stdCol >= 0 && TryNum(Cell(row, stdCol), out t)) std = t;
    if (lowCol >= 0 && TryNum(Cell(row, lowCol), out t)) lo = t;
    if (upCol >= 0 && TryNum(Cell(row, upCol), out t)) up = t;
    return new ValnevikUncertainty(type, mean, std, lo, up);
  }

  /// <summary>
  /// A row is a comment when its first cell, after leading whitespace, starts with '#'.
  /// </summary>
  private static bool IsCommentRow(List<string> row) => row.Count > 0 && row[0].TrimStart().StartsWith('#');

  /// <summary>
  /// Missing or negative columns read as empty, so short rows are tolerated.
  /// </summary>
  private static string Cell(List<string> row, int col) => col < 0 || col >= row.Count ? "" : row[col];

  /// <summary>
  /// Uses invariant culture with Float style: "1.5" and "1e3" parse, but "1,5" does not.
  /// </summary>
  private static bool TryNum(string s, out double value) => double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);

  /// <summary>
  /// Splits text into rows of cells with a quote state machine. A quote opens quoted text at any
  /// position, a doubled quote inside it adds one quote, and commas and line breaks inside quotes
  /// stay in the cell. Outside quotes, carriage returns are dropped and newlines end rows. For
  /// example, a,"b,""c""" gives the cells a and b,"c".
  /// </summary>
  private static List<List<string>> ParseCsvRows(string text)
  {
    // A leading byte order mark is stripped so it does not stick to the first header.
    if (text.Length > 0 && text[0] == '\uFEFF') text = text.Substring(1);
    var rows = new List<List<string>>();
    List<string> row = new List<string>();
    var sb = new System.Text.StringBuilder();
    bool q = false;
    for (int i = 0; i < text.Length; i++)
    {
      char ch = text[i];
      if (q) { if (ch == '"') { if (i + 1 < text.Length && text[i + 1] == '"') { sb.Append('"'); i++; } else q = false; } else sb.Append(ch); continue; }
      if (ch == '"') { q = true; continue; }
      if (ch == ',') { row.Add(sb.ToString()); sb.Clear(); continue; }
      if (ch == '\r') continue;
      if (ch == '\n') { row.Add(sb.ToString()); sb.Clear(); rows.Add(row); row = new List<string>(); continue; }
      sb.Append(ch);
    }
    // The last row is kept even without a trailing newline.
    if (sb.Length > 0 || row.Count > 0) { row.Add(sb.ToString()); rows.Add(row); }
    // Rows whose cells are all blank are removed, including empty lines.
    rows.RemoveAll(r => r.All(string.IsNullOrWhiteSpace));
    return rows;
  }

  /// <summary>
  /// True only when the scale type is Numeric or Verbal and its index exists in the matching
  /// dictionary. Any other type or a missing index gives false.
  /// </summary>
  internal static bool HasResolvedScale(ValnevikHBlock leaf, IReadOnlyDictionary<int, ValnevikNumericScale> numeric, IReadOnlyDictionary<int, ValnevikVerbalScale> verbal)
  {
    if (leaf.ScaleType == "Numeric" && leaf.ScaleIndex is { } n) return numeric.ContainsKey(n);
    if (leaf.ScaleType == "Verbal" && leaf.ScaleIndex is { } v) return verbal.ContainsKey(v);
    return false;
  }
}
