/*
 * Tests the Ixrovik parser on a sample file under data/ixrovik in the test output folder and on a
 * missing path. The loaded document exposes its levels, its blocks with child and parent links,
 * and the descendant priorities.
 */
using Valnevik.Ixrovik;

public class IxrovikParserTests
{
    [Fact]
    public void LoadFromFile_ReadsLevelsBlocksAndLinks()
    {
        var doc = IxrovikParser.LoadFromFile(Path.Combine(AppContext.BaseDirectory, "data", "ixrovik", "three-blocks.ixrovik"));

        Assert.Equal("Pick a site", doc.HierarchyModel!.Name);
        Assert.Equal(new[] { "Goal", "Criteria" }, doc.Levels!.LevelList.Select(l => l.Name));
        var blocks = doc.Blocks!.BlockList;
        Assert.Equal(3, blocks.Count);
        var goal = blocks[0];
        Assert.Equal(new[] { "Cost", "Access" }, goal.ChildBlocks.Select(b => b.Name));
        Assert.Equal(0.75, goal.Descendants.DescendantList[0].PVector);
        // Every non-goal block has the goal as its single parent, as the same instance.
        Assert.All(blocks.Skip(1), b => Assert.Same(goal, Assert.Single(b.ParentBlocks)));
        Assert.Equal(1, blocks[2].Cell.Level);
    }

    [Fact]
    public void ParseFile_MissingFileThrowsFileNotFound()
    {
        // A missing path throws FileNotFoundException rather than yielding an empty document.
        Assert.Throws<FileNotFoundException>(() => new IxrovikParser().ParseFile("no-such-model.ixrovik"));
    }
}
