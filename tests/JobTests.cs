// One test a job of ../shared/jobs.md, and the rules those jobs rest on, run through the mod as
// the stand-in game loads and patches it.
using System.IO;
using System.Linq;
using KeepStocked;
using KeepStocked.Example;
using Multiplayer.API;
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    // The mod is loaded before a test body, which uses its types, is compiled.
    public JobTests() => World.StartGame();

    /// <summary>
    /// Finds the Apply button by its translated label, so it follows the keyed text for
    /// KeepStocked_Apply, or the bare key when no text is loaded.
    /// </summary>
    private static Drawn Apply() => Screen.Get("Button", "KeepStocked_Apply".Translate());

    [Fact]
    public void CommandGizmoOnPlayerStorageAndStockpilesOpensTheDialogOnTheRecord()
    {
        World w = World.Create();
        // The mod's command is expected last, after the storage's own gizmo, and otherShelf is
        // expected to get only its own.
        Assert.Equal(new[] { "Copy settings", "Keep stocked" }, w.shelf.GetGizmos().OfType<Command>().Select(c => c.defaultLabel));
        Assert.Equal(new[] { "Delete zone", "Keep stocked" }, w.stockpile.GetGizmos().OfType<Command>().Select(c => c.defaultLabel));
        Assert.Equal(new[] { "Copy settings" }, w.otherShelf.GetGizmos().OfType<Command>().Select(c => c.defaultLabel));

        Screen.Open(w.shelf.GetGizmos());
        Assert.IsType<Dialog_KeepStockedSettings>(Find.WindowStack.Windows.Single());
        Assert.Equal("Storage: Shelf", Screen.Get("Label").text);
        // As these asserts read a record, "on: " is an enabled record with no entries, "off: " a
        // disabled one, and "none" no record at all; opening the dialog leaves the record empty.
        Assert.Equal("on: ", World.Record(w.shelf));
    }

    [Fact]
    public void DialogSelectsAThingAndAppliesItsTypedCount()
    {
        World w = World.Create();
        Screen.Open(w.shelf.GetGizmos());
        // Apply is expected to stay disabled until something in the dialog differs from the
        // record.
        Assert.False(Apply().enabled);
        // Clicking the texture drawn just ahead of the Resources row opens that category, which
        // the tree strings below show by its "+" turning into "-".
        Screen.Click(Screen.Before("Resources", "Texture"));
        Screen.Click(Screen.After("Steel", "Checkbox"));
        Screen.Type(Screen.After("Steel", "TextField"), "120");
        // The tip on the Steel row is expected to give the amount held, 80 in this world, next to
        // the count typed for it.
        Assert.Equal("Current amount: 80", Screen.After("Steel", "Tip").text);
        Screen.Click(Apply());

        Assert.Equal("on: Steel|120", World.Record(w.shelf));
        // After a successful apply nothing differs from the record, so Apply is disabled again.
        Assert.False(Apply().enabled);
        Screen.Click(Screen.Get("Button", "Close".Translate()));
        Assert.Empty(Find.WindowStack.Windows);
    }

    [Fact]
    public void DialogTreeCategoriesSearchAndBulkButtons()
    {
        World w = World.Create();
        Screen.Open(w.shelf.GetGizmos());
        Screen.Click(Screen.Before("Resources", "Texture"));
        Screen.Click(Screen.After("Steel", "Checkbox"));
        Screen.Type(Screen.After("Steel", "TextField"), "500000");
        Screen.Click(Screen.After("Foods", "Checkbox"));
        // Typing 500000 leaves =99999 on the Steel row, so the count is expected to cap at 99999.
        // With only Steel ticked out of Silver, Steel and Wood log, Resources shows the partial
        // mark [~].
        Assert.Equal("+ Foods [x] - Resources [~] Silver [ ] Steel [x] =99999 Wood log [ ]", Tree());

        Screen.Click(Screen.After("Foods", "Checkbox"));
        Assert.Equal("+ Foods [ ] - Resources [~] Silver [ ] Steel [x] =99999 Wood log [ ]", Tree());
        Screen.Click(Screen.Get("Button", "ClearAll".Translate()));
        // ClearAll unticks every row and every category, and also drops Steel's count: after
        // AllowAll it shows the same =75 as the rows that never had one.
        Assert.Equal("+ Foods [ ] - Resources [ ] Silver [ ] Steel [ ] Wood log [ ]", Tree());
        Screen.Click(Screen.Get("Button", "AllowAll".Translate()));
        Assert.Equal("+ Foods [x] - Resources [x] Silver [x] =75 Steel [x] =75 Wood log [x] =75", Tree());
        Screen.Type(Screen.Get("TextField"), "WO");
        // The search "WO" matches "Wood log" regardless of case, hides Foods and the other rows,
        // and keeps Resources open around the match.
        Assert.Equal("- Resources [x] Wood log [x] =75", Tree());
        Screen.Click(Screen.Before("Resources", "Texture"));
        Assert.Equal("- Resources [x] Wood log [x] =75", Tree());
        Screen.Type(Screen.Get("TextField"), "zzz");
        Assert.Equal(string.Empty, Tree());
        Screen.Type(Screen.Get("TextField"), string.Empty);
        // Once the search is emptied both categories show collapsed, Resources included, though it
        // was open before the search.
        Assert.Equal("+ Foods [x] + Resources [x]", Tree());

        Find.WindowStack.Windows.Clear();
        Screen.Open(w.emptyStockpile.GetGizmos());
        Assert.NotNull(Screen.Get("Label", "No available items"));
    }

    /// <summary>
    /// Keeps the words of the shown screen after the token "listed." and up to "&lt;Close&gt;",
    /// i.e. the tree rows, which are joined back with spaces. For "… listed. + Foods [x]
    /// &lt;Close&gt;" it gives "+ Foods [x]".
    /// </summary>
    private static string Tree() => string.Join(" ", Screen.Shown().Split(' ').SkipWhile(t => t != "listed.").Skip(1).TakeWhile(t => t != "<Close>"));

    [Fact]
    public void OpenDialogReloadsOnOutsideChangeAndClosingRechecksHaulables()
    {
        World w = World.Create();
        KeepStockedActions.ApplySettings(w.shelf, true, "Steel|40");
        Screen.Open(w.shelf.GetGizmos());
        Screen.Click(Screen.Before("Resources", "Texture"));
        KeepStockedActions.SetTargetCount(w.shelf, w.steel, 200);
        Screen.Draw();
        // The count is changed outside the dialog while it is open, and the next draw is expected
        // to show 200 in the field.
        Assert.Equal("=200", "=" + Screen.After("Steel", "TextField").text);

        w.shelf.settings.filter.SetAllow(w.steel, false);
        // ThingFilter here calls no callback when SetAllow runs, so disallowing steel does not yet
        // make Steel x50 haulable. Only closing the dialog is expected to recheck the haulables.
        Assert.DoesNotContain("Steel x50", w.Haulables());
        Screen.Click(Screen.Get("Button", "Close".Translate()));
        Assert.Contains("Steel x50", w.Haulables());
    }

    [Fact]
    public void ApplySettingsSkipsBadPiecesAndSingleEditsChangeTheRecord()
    {
        World w = World.Create();
        KeepStockedActions.ApplySettings(w.stockpile, true, "Steel|100;Bogus|5;WoodLog|x;Steel|20;Silver;WoodLog|40");
        // From the six pieces the record keeps Steel|100 and WoodLog|40. The unknown def, the
        // non-numeric count and the piece with no count are skipped, and the second Steel piece
        // loses to the first.
        Assert.Equal("on: Steel|100;WoodLog|40", World.Record(w.stockpile));

        KeepStockedActions.SetEnabled(w.stockpile, false);
        KeepStockedActions.AddEntry(w.stockpile, w.steel);
        KeepStockedActions.AddEntry(w.stockpile, w.silver);
        KeepStockedActions.SetTargetCount(w.stockpile, w.silver, 10);
        KeepStockedActions.SetTargetCount(w.stockpile, w.rice, 10);
        KeepStockedActions.RemoveEntry(w.stockpile, w.wood);
        // AddEntry leaves Steel at 100. SetTargetCount changes nothing for RawRice, which has no
        // entry, and RemoveEntry drops WoodLog while the record stays disabled.
        Assert.Equal("off: Steel|100;Silver|10", World.Record(w.stockpile));

        KeepStockedActions.ApplySettings(w.stockpile, true, string.Empty);
        // An empty entry string clears the entries but keeps the record, now enabled.
        Assert.Equal("on: ", World.Record(w.stockpile));
    }

    [Fact]
    public void InspectStringShowsActiveCountOrDisabledNotice()
    {
        World w = World.Create();
        Assert.Equal("Holding 3 stacks", w.shelf.GetInspectString());
        KeepStockedActions.ApplySettings(w.shelf, true, "Steel|40;RawRice|10;Silver|0");
        // Silver|0 is not counted, so three entries give "2 things". The line is appended to
        // whatever the storage or zone already reports.
        Assert.Equal("Holding 3 stacks\nKeeping stocked: 2 things", w.shelf.GetInspectString());
        KeepStockedActions.ApplySettings(w.stockpile, true, "Steel|40;RawRice|10");
        Assert.Equal("3 cells\nKeeping stocked: 1 things", w.stockpile.GetInspectString());
        KeepStockedActions.SetEnabled(w.shelf, false);
        Assert.Equal("Holding 3 stacks\nKeep stocked: disabled", w.shelf.GetInspectString());
        KeepStockedActions.ApplySettings(w.shelf, true, "Steel|0");
        // A record whose only entry is zero adds nothing, and the growing zone, which has no
        // record, keeps its own text.
        Assert.Equal("Holding 3 stacks", w.shelf.GetInspectString());
        Assert.Equal("1 cells", w.growing.GetInspectString());
    }

    [Fact]
    public void KeptStackIsNotRehauledBelowItsCount()
    {
        World w = World.Create();
        KeepStockedActions.ApplySettings(w.shelf, true, "Steel|40");
        // With 40 steel kept on the shelf, Steel x50 is expected to be missing from the haulables.
        Assert.Equal("Steel x30, WoodLog x40, Steel x20, Silver x100", w.Haulables());
    }

    [Fact]
    public void HaulProtectionCountsHaulJobsAndYieldsToDesignationsAndSettings()
    {
        World w = World.Create();
        KeepStockedActions.ApplySettings(w.shelf, true, "Steel|40");
        w.SetHaulJob(w.groundSteel, new IntVec3(1, 1), 20);
        // Cell (1,1) is the shelf's cell, as the resolver test finds. A haul of 20 steel headed
        // there makes both steel stacks haulable again, while a haul of the 30-stack to (6,0) does
        // not.
        Assert.StartsWith("Steel x50, Steel x30,", w.Haulables());
        w.SetHaulJob(w.steel30, new IntVec3(6, 0), 30);
        Assert.StartsWith("WoodLog x40", w.Haulables());
        w.SetHaulJob(w.steel30, new IntVec3(1, 1), 30);
        Assert.StartsWith("Steel x50, Steel x30,", w.Haulables());

        w.hauler.CurJob = null;
        w.map.designationManager.AddDesignation(new Designation(w.steel50, DesignationDefOf.Haul));
        w.map.listerHaulables.Notify_SlotGroupChanged(w.shelf.GetSlotGroup());
        // A haul designation on the kept stack makes it haulable even though the record still asks
        // for 40 steel.
        Assert.StartsWith("Steel x50, Steel x30,", w.Haulables());

        w = World.Create();
        KeepStockedActions.ApplySettings(w.shelf, true, "Steel|40");
        w.shelf.settings.filter.SetAllow(w.steel, false);
        w.map.listerHaulables.Notify_SlotGroupChanged(w.shelf.GetSlotGroup());
        Assert.StartsWith("Steel x50, Steel x30,", w.Haulables());
        KeepStockedActions.SetEnabled(w.shelf, false);
        // Disallowing steel in the shelf's filter, or disabling the record, also lets the steel
        // stacks be hauled.
        Assert.StartsWith("Steel x50, Steel x30,", w.Haulables());
    }

    [Fact]
    public void RecordsRoundTripThroughASaveFile()
    {
        World w = World.Create();
        string path = Path.GetTempFileName();
        KeepStockedActions.ApplySettings(w.shelf, false, "Steel|40;WoodLog|10");
        Scribe.SaveGame(path);
        KeepStockedActions.ApplySettings(w.shelf, true, string.Empty);
        Scribe.LoadGame(path);
        File.Delete(path);
        // The disabled flag and both entries come back from the save, overwriting the empty record
        // applied before loading.
        Assert.Equal("off: Steel|40;WoodLog|10", World.Record(w.shelf));
    }

    [Fact]
    public void OldSaveIsMigratedAndTheGameRecordWinsAClash()
    {
        World w = World.Create();
        string path = Path.GetTempFileName();
        File.WriteAllText(path, w.OldSave(150));
        Scribe.LoadGame(path);
        Assert.Equal("on: Silver|5", World.Record(w.shelf));
        // The old save's data turns into records: Silver|5 on the shelf and a count of 150 for
        // each stockpile entry.
        Assert.Equal("on: Steel|150;WoodLog|150", World.Record(w.stockpile));
        KeepStockedActions.ApplySettings(w.stockpile, true, string.Empty);
        Scribe.SaveGame(path);
        Scribe.LoadGame(path);
        // Once saved in the new form, the cleared record is what loads back, not the old data.
        Assert.Equal("on: ", World.Record(w.stockpile));

        w = World.Create();
        File.WriteAllText(path, w.OldSave(0));
        Scribe.LoadGame(path);
        File.Delete(path);
        // With a count of 0 in the old save, the stockpile is expected to get an enabled record
        // with no entries.
        Assert.Equal("on: ", World.Record(w.stockpile));
    }

    [Fact]
    public void RecordIsRemovedWhenItsStorageGoes()
    {
        World w = World.Create();
        KeepStockedActions.ApplySettings(w.shelf, true, "Steel|40");
        KeepStockedActions.ApplySettings(w.stockpile, true, "Steel|40");
        w.shelf.Destroy();
        ((Command)w.stockpile.GetGizmos().First()).ProcessInput();
        Assert.Equal("none", World.Record(w.shelf));
        Assert.Equal("none", World.Record(w.stockpile));
    }

    [Fact]
    public void TargetsResolveByIdOnAMapAcrossMapsAndAtACell()
    {
        World w = World.Create();
        string farId = KeepStockedTargetResolver.GetLoadId(w.farStockpile);
        Assert.True(KeepStockedTargetResolver.TryResolve(w.map, KeepStockedTargetResolver.GetLoadId(w.shelf), out ISlotGroupParent shelf));
        Assert.Same(w.shelf, shelf);
        // A load ID resolves only on the map that holds the target; TryResolveGlobal finds the far
        // stockpile on any map. An ID of a thing that is not storage fails.
        Assert.False(KeepStockedTargetResolver.TryResolve(w.map, farId, out _));
        Assert.False(KeepStockedTargetResolver.TryResolve(w.map, "Pawn_1", out _));
        Assert.True(KeepStockedTargetResolver.TryResolveGlobal(farId, out ISlotGroupParent far));
        Assert.Same(w.farStockpile, far);
        Assert.True(KeepStockedTargetResolver.TryGetTargetAtCell(w.map, new IntVec3(1, 1), out ISlotGroupParent atCell));
        Assert.Same(w.shelf, atCell);
        Assert.False(KeepStockedTargetResolver.TryGetTargetAtCell(w.map, new IntVec3(3, 0), out _));
    }

    [Fact]
    public void ApplySettingsSyncsInASessionAndAppliesLocallyOtherwise()
    {
        World w = World.Create();
        MP.IsInMultiplayer = true;
        KeepStockedActions.ApplySettings(w.shelf, true, "Steel|40");
        Assert.Equal("on: Steel|40", World.Record(w.shelf));
        KeepStockedActions.ApplySettings(w.shelf, false, null);
        // In a session the second call is expected to leave the record unchanged, while outside
        // one the same call applies at once; the null entries give an empty, disabled record.
        Assert.Equal("on: Steel|40", World.Record(w.shelf));
        // MP.IsInMultiplayer is static, so it is set back before the test ends.
        MP.IsInMultiplayer = false;
        KeepStockedActions.ApplySettings(w.shelf, false, null);
        Assert.Equal("off: ", World.Record(w.shelf));
    }
}
