using System.Collections.Immutable;

namespace Valnevik.Core.Modeling.Analysis;

/// <summary>
/// Стадия вывода к утверждённой модели и предиктивная поверхность
/// «что если» для веса критерия;
/// чистый query строго постфактум — по утверждённому
/// <see cref="ValnevikModel"/>.
/// Безопасен для фонового потока: только чтение неизменяемого среза
/// модели без записи в дерево.
/// </summary>
public static class DecisionAnalyzer
{
    /// <summary>
    /// Глобальные веса листьев и полные вклады критерий×альтернатива.
    /// Пустая/пустые входные данные → <see cref="DecisionAnalysis.Empty"/>.
    /// </summary>
    public static DecisionAnalysis Analyze(ValnevikModel model)
        => Analyze(model, edgeOverride: null);

    /// <summary>
    /// Предиктивный прогон: глобальные веса и вклады при гипотетическом новом весе
    /// одного узла; веса его соседей перенормируются пропорционально.
    /// Модель не изменяется.
    /// </summary>
    public static DecisionAnalysis AnalyzeWithCriterionWeight(ValnevikModel model, int blockId, double newWeight)
        => Analyze(model, BuildSiblingRenormalizedOverrides(model, blockId, newWeight));

    /// <summary>
    /// Текущий вес узла в векторе его родителя (только чтение).
    /// null, если узел не найден среди детей иерархии.
    /// </summary>
    public static double? CurrentWeightOf(ValnevikModel model, int blockId)
    {
        if (model is null || model.Blocks.IsDefaultOrEmpty)
            return null;
        // Only the first parent that lists the block is used; a block under several parents
        // reports the weight from that edge only.
        ValnevikHBlock? parent = model.Blocks.FirstOrDefault(
            b => b.Children.Any(c => c.ChildBlockId == blockId));
        if (parent is null)
            return null;
        ValnevikChildRef? edge = parent.Children.FirstOrDefault(c => c.ChildBlockId == blockId);
        return edge?.PVector;
    }

    private static IReadOnlyDictionary<int, double>? BuildSiblingRenormalizedOverrides(
        ValnevikModel model, int blockId, double newWeight)
    {
        if (model is null || model.Blocks.IsDefaultOrEmpty)
            return null;
        ValnevikHBlock? parent = model.Blocks.FirstOrDefault(
            b => b.Children.Any(c => c.ChildBlockId == blockId));
        if (parent is null)
            return null;
        // The new weight is clamped to [0, 1]. Siblings share the remaining 1 − w in their old
        // proportions: with siblings at 0.2 and 0.6 and w = 0.5, they become 0.125 and 0.375.
        double w = Math.Clamp(newWeight, 0.0, 1.0);
        double sumOthers = parent.Children.Where(c => c.ChildBlockId != blockId).Sum(c => c.PVector);
        var overrides = new Dictionary<int, double> { [blockId] = w };
        foreach (ValnevikChildRef c in parent.Children.Where(c => c.ChildBlockId != blockId))
            overrides[c.ChildBlockId] = sumOthers > 0
                ? c.PVector * (1.0 - w) / sumOthers
                : 0.0;
        return overrides;
    }

    /// <param name="edgeOverride">
    /// Если задан — для указанных ребёнок-идентификаторов глобальный вектор
    /// считается по override-весу вместо фактического <c>ValnevikChildRef.PVector</c>
    /// из иерархии (без записи).
    /// </param>
    private static DecisionAnalysis Analyze(
        ValnevikModel model,
        IReadOnlyDictionary<int, double>? edgeOverride)
    {
        // B*(корень)=1; обходим все корни иерархии и рекурсивно умножаем
        // вес ребра ребенка на родительский вес. Вес передаётся только по
        // фактическому ребру иерархии — несуществующий узел пропускается.
        if (model is null || model.Blocks.IsDefaultOrEmpty)
            return DecisionAnalysis.Empty;

        var byId = model.Blocks.ToDictionary(b => b.Id);
        var globalWeight = new Dictionary<int, double>();
        var leaves = new List<ValnevikHBlock>();
        var leafSeen = new HashSet<int>();

        void AccumulateWeight(ValnevikHBlock b, double weight)
        {
            // A block reached through several parents (a shared sub-tree) accumulates the weight
            // of every path, so its global weight is the sum over all paths rather than the last
            // one visited.
            globalWeight[b.Id] = globalWeight.GetValueOrDefault(b.Id) + weight;

            if (b.Children.Length == 0)
            {
                // The leaf set keeps each shared leaf once even though it is visited once per
                // path; its weight is still summed in globalWeight.
                if (leafSeen.Add(b.Id))
                    leaves.Add(b);
                return;
            }

            foreach (ValnevikChildRef c in b.Children)
            {
                // Child ids with no matching block are skipped, so their share of the parent's
                // weight is lost and the leaf weights can total less than 1.
                if (byId.TryGetValue(c.ChildBlockId, out ValnevikHBlock? child))
                {
                    // An override replaces the edge weight wherever that child id appears, under
                    // any parent, not only under the parent used to build the overrides.
                    double pv = edgeOverride is not null && edgeOverride.TryGetValue(c.ChildBlockId, out double w)
                        ? w
                        : c.PVector;
                    AccumulateWeight(child, weight * pv);
                }
            }
        }

        // Every level-0 block is treated as a root with weight 1, so several roots add up to a
        // total weight above 1.
        foreach (ValnevikHBlock r in model.Blocks.Where(b => b.Level == 0))
            AccumulateWeight(r, 1.0);

        // Leaves come out in traversal order, so they are sorted by level and then name to give
        // the same order in the result and in each option's contributions.
        leaves = leaves
            .OrderBy(l => l.Level)
            .ThenBy(l => l.Name)
            .ToList();

        ImmutableArray<LeafWeight> leafWeights = leaves
            .Select(l => new LeafWeight(l.Id, l.Name, l.Level, globalWeight[l.Id]))
            .ToImmutableArray();

        var ratingByKey = new Dictionary<(int, int), ValnevikAlternativeRating>();
        if (!model.Ratings.IsDefaultOrEmpty)
            foreach (ValnevikAlternativeRating r in model.Ratings)
                ratingByKey[(r.CriterionBlockId, r.AlternativeId)] = r;

        // ToDictionary throws on a duplicate numeric scale index.
        Dictionary<int, ValnevikNumericScale> numericScales = model.Scales.IsDefaultOrEmpty
            ? new Dictionary<int, ValnevikNumericScale>()
            : model.Scales.OfType<ValnevikNumericScale>().ToDictionary(s => s.Index);

        double LeafValue(ValnevikHBlock leaf, int altId)
        {
            // A missing rating adds nothing to the total but the leaf still appears in the
            // contributions.
            if (!ratingByKey.TryGetValue((leaf.Id, altId), out ValnevikAlternativeRating? r))
                // Отсутствующая оценка — 0.
                return 0.0;

            // Для числовых шкал значение считается функцией ценности
            // по сырому весу оценки и границам шкалы.
            if (leaf.ScaleIndex is int si
                && leaf.ScaleType == "Numeric"
                && numericScales.TryGetValue(si, out ValnevikNumericScale? ns))
            {
                return ValueFunctionEvaluator.Evaluate(
                    leaf.ValueFunction,
                    ns.BestValue,
                    ns.WorstValue,
                    r.RawWeight);
            }

            // Для остальных шкал используется PVector оценки.
            return r.PVector;
        }

        ImmutableArray<AlternativeAnalysis> alternatives = (model.Alternatives.IsDefaultOrEmpty
                ? Enumerable.Empty<ValnevikAlternative>()
                : model.Alternatives)
            .Select(a =>
            {
                // Вклад критерия = глобальный вес листа × локальное значение.
                ImmutableArray<CriterionContribution> contributions = leaves
                    .Select(l =>
                    {
                        double lv = LeafValue(l, a.Id);
                        double gw = globalWeight[l.Id];
                        return new CriterionContribution(l.Id, l.Name, gw, lv, gw * lv);
                    })
                    .ToImmutableArray();

                // The total equals the sum of global weight × leaf value over all leaves, for
                // example 0.4 × 0.5 + 0.6 × 1.0 = 0.8.
                double total = contributions.Sum(c => c.Value);
                return new AlternativeAnalysis(a.Id, a.Name, total, contributions);
            })
            .ToImmutableArray();

        return new DecisionAnalysis(leafWeights, alternatives);
    }
}
