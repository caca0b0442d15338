/*
 * Tests ModelSession editing. Each edit method returns a bool and is recorded as a command in
 * history, where it can be undone and redone. Validation issues are recomputed after every change.
 * History serialises to JSON and can be loaded into another session, and a workspace reports
 * unsaved changes across the sessions it opened.
 */
using System.Collections.Immutable;
using Valnevik.Core.Modeling;
using Valnevik.Core.Modeling.Commands;

namespace ValnevikCoreModeling.Tests;

public class SessionTests
{
    [Fact]
    public void Editing_session_undoes_redoes_validates_and_writes_history()
    {
        var s = TestModels.CarSession();
        Assert.Empty(s.CurrentValidationIssues);

        // The padded name " Price " is stored trimmed, as the later check for "Price" shows.
        Assert.True(s.RenameBlock(1, " Price "));
        Assert.True(s.AddAlternative("C"));
        // C is unrated on both leaves: 2 of 6 cells missing, reported as a warning.
        var issue = Assert.Single(s.CurrentValidationIssues);
        Assert.Equal(ValidationSeverity.Warning, issue.Severity);
        // With three alternatives on two leaves there are 6 cells, and C's 2 are empty.
        Assert.StartsWith("2 of 6", issue.Message);

        // The first Undo removes C, and the missing-ratings warning disappears with it.
        Assert.True(s.Undo());
        Assert.Equal(2, s.CurrentModel.Alternatives.Length);
        Assert.Empty(s.CurrentValidationIssues);
        Assert.True(s.Undo());
        Assert.Equal("Cost", s.CurrentModel.Blocks.Single(b => b.Id == 1).Name);
        Assert.True(s.Redo());
        Assert.Equal("Price", s.CurrentModel.Blocks.Single(b => b.Id == 1).Name);
        // No MarkSaved was called, so the edits still count as unsaved.
        Assert.True(s.HasUnsavedChanges);

        // History holds the commands in effect (13 building the model, then the rename, not the
        // undone "C"); the rename carries the previous name.
        var json = s.GetHistoryAsJson();
        Assert.Contains("\"$type\":\"UpdateBlockNameCommand\"", json);
        Assert.Contains("\"PreviousName\":\"Cost\"", json);
        // 14 is the 13 building commands plus the rename.
        Assert.Equal(14, s.GetHistoryEntries().Count);
        Assert.Equal("Rename block 1 to 'Price'", s.GetHistoryEntries()[^1].Description);
        // A name of only spaces is refused.
        Assert.False(s.RenameBlock(1, "  "));
    }

    [Fact]
    public void History_json_round_trips_every_command_with_its_values()
    {
        var s = TestModels.CarSession();
        // Weights 3 and 1 are given on the ZeroToTen preset.
        Assert.True(s.SetParentChildrenWeights(0, ValnevikParentWeightScalePreset.ZeroToTen, new[] { (1, 3.0), (2, 1.0) }));
        // A Normal distribution with mean 20 and standard deviation 5 is set on Cost for
        // alternative A.
        Assert.True(s.SetUncertainty(1, 0, new ValnevikUncertainty(ValnevikDistributionType.Normal, 20, 5)));
        Assert.True(s.SetValueFunction(2, new ValnevikValueFunction(true, ValnevikValueSlope.Increasing, 8, ExpReferenceX: 5, ExpCoefficient: 1, ExpReferenceValue: 0.5)));
        // Clearing a rating is recorded as a RemoveRatingCommand, as checked below.
        Assert.True(s.ClearRating(2, 1));

        // The restored session starts from the current model, and its history is loaded separately
        // from the JSON.
        var restored = new ModelSession(s.CurrentModel);
        restored.LoadHistoryFromJson(s.GetHistoryAsJson());
        var commands = restored.GetHistoryEntries().Select(e => e.Command).ToList();

        Assert.Equal(s.GetHistoryEntries().Select(e => e.Description), restored.GetHistoryEntries().Select(e => e.Description));
        var weights = Assert.Single(commands.OfType<SetParentChildrenWeightsCommand>());
        Assert.Equal(new[] { (1, 3.0), (2, 1.0) }, weights.Weights.ToArray());
        var unc = Assert.Single(commands.OfType<SetUncertaintyCommand>()).Uncertainty!;
        // HasLower is false because no lower bound was given.
        Assert.Equal((ValnevikDistributionType.Normal, 20.0, 5.0, false), (unc.Type, unc.Mean, unc.StdDev, unc.HasLower));
        Assert.Equal(0.5, Assert.Single(commands.OfType<SetValueFunctionCommand>()).ValueFunction!.ExpReferenceValue);
        Assert.Equal((2, 1), Assert.Single(commands.OfType<RemoveRatingCommand>()) is var r ? (r.CriterionBlockId, r.AlternativeId) : default);
        // The four UpdateRatingCommand entries are the SetRating calls made while building the
        // model.
        Assert.Equal(4, commands.OfType<UpdateRatingCommand>().Count());
    }

    [Fact]
    public void Undo_of_a_block_removal_restores_the_model()
    {
        var s = TestModels.CarSession();
        var before = s.CurrentModel;
        // Removing Quality (block 2) leaves the goal and Cost.
        Assert.True(s.RemoveBlock(2));
        Assert.Equal(2, s.CurrentModel.Blocks.Length);

        Assert.True(s.Undo());
        // Undo brings back the very same model instance, not an equal copy.
        Assert.Same(before, s.CurrentModel);
        Assert.True(s.Redo());
        Assert.DoesNotContain(s.CurrentModel.Blocks, b => b.Id == 2);
    }

    [Fact]
    public void Removed_alternatives_and_blocks_take_their_ratings_along()
    {
        var s = TestModels.CarSession();
        Assert.True(s.RemoveAlternative(1));
        Assert.True(s.AddAlternative("C"));
        Assert.True(s.RemoveBlock(2));
        Assert.True(s.AddChildCriterion(0, "Speed"));
        // C and Speed take the freed ids 1 and 2, unrated.
        Assert.Equal(new[] { (1, 0) }, s.CurrentModel.Ratings.Select(r => (r.CriterionBlockId, r.AlternativeId)));
    }

    [Fact]
    public void Transactions_mark_the_session_unsaved_and_a_child_listed_twice_is_refused()
    {
        var s = TestModels.CarSession();
        // The saved flag is cleared first, so the next check proves that the transaction set it.
        s.MarkSaved();
        Assert.True(s.ApplyTransaction("Rename", new UpdateBlockNameCommand { BlockId = 1, NewName = "Price" }));
        Assert.True(s.HasUnsavedChanges);

        var children = s.CurrentModel.Blocks.Single(b => b.Id == 0).Children;
        // A child id listed twice is refused, and the goal's children stay unchanged.
        Assert.False(s.ReorderChildren(0, new[] { 1, 1 }));
        Assert.Equal(children, s.CurrentModel.Blocks.Single(b => b.Id == 0).Children);
    }

    [Fact]
    public void Undo_and_redo_labels_name_the_newest_command()
    {
        var s = TestModels.CarSession();
        Assert.True(s.RenameAlternative(0, "Alpha"));
        Assert.True(s.UpdateModelName("Cars"));

        // Undo labels name the newest command first.
        Assert.Equal("Rename model to 'Cars'", s.UndoDescription);
        Assert.Equal("Rename model to 'Cars'", s.GetUndoableHistory()[0].Description);
        Assert.Contains(s.GetGlobalAvailableOperations(), o => o.Label == "Undo: Rename model to 'Cars'");
        Assert.True(s.Undo());
        Assert.True(s.Undo());
        // After both undos, Redo would first reapply the alternative rename, the command undone
        // last.
        Assert.Equal("Rename alternative 0 to 'Alpha'", s.RedoDescription);
    }

    [Fact]
    public void Workspace_reports_unsaved_changes_of_its_sessions()
    {
        var ws = new ModelWorkspace();
        // The workspace opens a session on a fresh model and starts with nothing unsaved.
        var session = ws.OpenSession(TestModels.Car(), "car");
        Assert.False(ws.HasUnsavedChanges);
        Assert.True(session.RenameBlock(2, "Comfort"));
        // An edit made in the session is seen by the workspace, and MarkSaved on that session
        // clears it again.
        Assert.True(ws.HasUnsavedChanges);
        session.MarkSaved();
        Assert.False(ws.HasUnsavedChanges);
    }
}
