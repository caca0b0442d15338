/*
 * Tests the model registry in a temporary folder. A publisher stores versions of the car model in
 * a database file, reuses the existing version when an unchanged model is published again, and
 * creates a new version after a rating changes. Version 1 is then exported to an .ixrovik file,
 * imported again, and summarised as JSON from that file.
 */
using System.Text.Json;
using Valnevik.Core.Modeling.Importers;
using Valnevik.Core.Modeling.Provenance;
using Valnevik.Core.Modeling.Registry;

namespace ValnevikCoreModeling.Tests;

public class RegistryTests
{
    [Fact]
    public async Task Registry_publishes_lists_versions_and_exports_in_a_temp_folder()
    {
        var dir = TestModels.TempDir();
        var registry = new ModelRegistry(Path.Combine(dir, "registry.db"));
        var publisher = new RegistryPublisher(registry);
        var session = TestModels.CarSession();

        // makeBackup is false on every publish in this test.
        var first = publisher.PublishFromModel(session.CurrentModel, "Car", makeBackup: false);
        // Publishing the unchanged model under the first model's id returns the first version with
        // ReusedExisting set, rather than a version "2".
        var again = publisher.PublishFromModel(session.CurrentModel, "Car", first.Model.Id, makeBackup: false);
        // B's Cost moves from 60 to 40, so the next publish has different content.
        Assert.True(session.SetRating(1, 1, 40));
        var second = publisher.PublishFromModel(session.CurrentModel, "Car", first.Model.Id, notes: "B cheaper", makeBackup: false);

        // Version labels are strings, numbered from "1".
        Assert.Equal(("1", false), (first.Version.Version, first.ReusedExisting));
        Assert.Equal((first.Version.Id, true), (again.Version.Id, again.ReusedExisting));
        Assert.Equal(("2", false, "B cheaper"), (second.Version.Version, second.ReusedExisting, second.Version.Notes));
        var listed = Assert.Single(registry.ListModels());
        // The model's current version points at the newest publish.
        Assert.Equal(("Car", second.Version.Id), (listed.Name, listed.CurrentVersionId));
        // The version labels are sorted because the order that ListVersions returns is not
        // asserted.
        Assert.Equal(new[] { "1", "2" }, registry.ListVersions(listed.Id).Select(v => v.Version).OrderBy(v => v));

        var exported = Path.Combine(dir, "v1.ixrovik");
        Assert.True(publisher.ExportVersionToFile(first.Version.Id, exported));
        var (v1, _) = await new IxrovikImporter().ImportAsync(exported);
        // The exported version 1 still has B's Cost at 60, the value before the edit.
        Assert.Equal(60, v1.Ratings.Single(r => r.CriterionBlockId == 1 && r.AlternativeId == 1).RawWeight);

        // The summary is JSON with name, lowest_criteria and alternatives arrays; `using` disposes
        // the parsed JsonDocument.
        using var summary = JsonDocument.Parse(ValnevikModelSummary.BuildFromFile(exported));
        Assert.Equal("Car", summary.RootElement.GetProperty("name").GetString());
        Assert.Equal(new[] { "Cost", "Quality" }, summary.RootElement.GetProperty("lowest_criteria").EnumerateArray().Select(c => c.GetProperty("name").GetString()));
        Assert.Equal(new[] { "A", "B" }, summary.RootElement.GetProperty("alternatives").EnumerateArray().Select(c => c.GetProperty("name").GetString()));
    }
}
