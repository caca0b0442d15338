using Valnevik.Core.Modeling;
using Valnevik.Core.Modeling.Commands;

namespace ValnevikCoreModeling.Tests;

/// <summary>
/// Builds the small model the tests share, through the library's own editing session:
/// levels Goal, Level 1 and Alternatives (the engine keeps alternatives on the last level);
/// Goal(0) with Cost(1, weight 0.6, scale 0..100 where 0 is best) and Quality(2, weight 0.4,
/// scale 0..10 where 10 is best); alternatives A(0) rated Cost 20, Quality 4 and B(1) rated
/// Cost 60, Quality 9. Linear values: A = 0.6*0.8 + 0.4*0.4 = 0.64, B = 0.6*0.4 + 0.4*0.9 = 0.60.
/// </summary>
internal static class TestModels
{
    public static ModelSession CarSession()
    {
        var s = new ModelSession(ValnevikModel.CreateEmpty("Car", "Best car"));
        Assert.True(s.AddChildCriterion(0, "Cost", 0.6));
        Assert.True(s.AddChildCriterion(0, "Quality", 0.4));
        Assert.True(s.AddCriteriaLevel("Alternatives"));
        Assert.True(s.AddNumericScale("Cost", 0, 100, "EUR"));
        Assert.True(s.AddNumericScale("Quality", 10, 0));
        Assert.True(s.AssignScaleToCriterion(1, 0));
        Assert.True(s.AssignScaleToCriterion(2, 1));
        Assert.True(s.AddAlternative("A"));
        Assert.True(s.AddAlternative("B"));
        Assert.True(s.SetRating(1, 0, 20, 0.8));
        Assert.True(s.SetRating(2, 0, 4, 0.4));
        Assert.True(s.SetRating(1, 1, 60, 0.4));
        Assert.True(s.SetRating(2, 1, 9, 0.9));
        return s;
    }

    public static ValnevikModel Car() => CarSession().CurrentModel;

    public static string TempDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "vcm-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
