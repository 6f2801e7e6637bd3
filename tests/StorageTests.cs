/*
 * Exercises saving and loading through the popups the buttons open: entity options for targets,
 * local saves and removal, the PC and NPC load lists, list save and load, raw list code, and
 * parties and mobs. Each test builds creatures with Game.Add and opens a popup through a row or
 * the popup manager. It then calls the handler a button would, runs a frame, and checks the rows,
 * the overlays and the stored lists on BattleHelperManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StorageTests
{
    static MPEntityOptions Options(Game game, string name)
    {
        // Opens the row's options and lets a frame run the popup's Start before it is used.
        game.Row(name).OpenOptions();
        return Game.Opened<MPEntityOptions>();
    }

    static List<string> Offered(MPEntityOptions popup, string dropdown)
    {
        return Game.Dropdown(popup, dropdown).options.Select(o => o.text).ToList();
    }

    static List<string> TargetLines(Game game)
    {
        // Target lines are overlay children whose name starts with Target; hidden ones are
        // filtered out by the activeSelf check in InOverlay.
        return game.InOverlay("Target").Select(t => Game.Text(t.transform, "Name")).ToList();
    }

    [Fact]
    public void TargetsAreDrawnUnderTheRowAndOfferedByTheDropdowns()
    {
        using (Game game = new Game())
        {
            game.Add("NPC", "Goblin");
            game.Add("NPC", "Goblin");
            game.Add("PC", "Ann");
            MPEntityOptions popup = Options(game, "Ann");
            // The second Goblin is shown as Goblin(1), and Ann is not offered to herself; the
            // blank first option is index 0, so value 1 picks Goblin.
            Assert.Equal(new[] { "", "Goblin", "Goblin(1)" }, Offered(popup, "AddTarget"));
            Assert.Equal(new[] { "" }, Offered(popup, "RemoveTarget"));

            Game.Dropdown(popup, "AddTarget").value = 1;
            popup.AddTargetChangedHandler();
            Engine.Frame();
            // A chosen target leaves the add list and joins the remove list.
            Assert.Equal(new[] { "", "Goblin(1)" }, Offered(popup, "AddTarget"));
            Assert.Equal(new[] { "", "Goblin" }, Offered(popup, "RemoveTarget"));
            Assert.Equal(new[] { "Goblin" }, TargetLines(game));
            // The target line must sit 100 units below its row.
            Assert.Equal(game.Row("Ann").transform.position.y - 100f, game.InOverlay("Target")[0].transform.position.y, 3);

            // ShowHideTargets toggles, so a second call brings the lines back.
            game.Manager.ShowHideTargets();
            Engine.Frame();
            Assert.Empty(TargetLines(game));
            game.Manager.ShowHideTargets();
            Engine.Frame();
            Assert.Equal(new[] { "Goblin" }, TargetLines(game));

            // A repeated call with the dropdown as it was must add nothing. Afterwards index 1
            // means Goblin(1) in the add list and Goblin in the remove list, which leaves only
            // Goblin(1).
            popup.AddTargetChangedHandler();
            Game.Dropdown(popup, "AddTarget").value = 1;
            popup.AddTargetChangedHandler();
            Game.Dropdown(popup, "RemoveTarget").value = 1;
            popup.RemoveTargetChangedHandler();
            Engine.Frame();
            Assert.Equal(new[] { "Goblin(1)" }, TargetLines(game));

            popup.ClearAllTargets();
            Engine.Frame();
            Assert.Empty(TargetLines(game));
            // Clearing puts every creature back into the add list.
            Assert.Equal(new[] { "", "Goblin", "Goblin(1)" }, Offered(popup, "AddTarget"));
        }
    }

    [Fact]
    public void SavingACreatureStoresPCsAndNPCsApartAndReplacesByID()
    {
        using (Game game = new Game())
        {
            game.Add("PC", "Ann", "12");
            game.Add("NPC", "Orc");
            // Saving Ann twice with a changed HPMax must replace her stored copy, matched by id,
            // rather than add a second one; PCs and NPCs go to separate stores.
            Options(game, "Ann").SaveLocally();
            game.Row("Ann").entity.HPMax = 14;
            Options(game, "Ann").SaveLocally();
            Options(game, "Orc").SaveLocally();

            Assert.Equal(14, game.Manager.GetLocalPCs().Single().HPMax);
            Assert.Equal("Orc", game.Manager.GetLocalNPCs().Single().Name);
            // Saving closes the options popup; the == null check uses Unity's comparison, under
            // which a destroyed object equals null.
            Assert.True(ModularPopupManager.instance.LatestPopup == null);
        }
    }

    [Fact]
    public void RemovingACreatureDropsItsRowAndTheTargetsOnIt()
    {
        using (Game game = new Game())
        {
            game.Add("NPC", "Orc");
            game.Add("PC", "Ann");
            MPEntityOptions options = Options(game, "Ann");
            Game.Dropdown(options, "AddTarget").value = 1;
            options.AddTargetChangedHandler();
            Engine.Frame();
            Assert.Equal(new[] { "Orc" }, TargetLines(game));

            // Removing Orc must also strip him from Ann's targets and take both his target line
            // and his row object out of the overlay.
            Options(game, "Orc").RemoveFromEncounter();
            Engine.Frame();

            Assert.Equal(new[] { "Ann" }, game.Shown());
            Assert.Single(game.InOverlay("Row"));
            Assert.Empty(game.Row("Ann").entity.targets);
            Assert.Empty(TargetLines(game));
        }
    }

    [Fact]
    public void LoadPCAndNPCListStoredOnesAddCopiesAndDelete()
    {
        using (Game game = new Game())
        {
            game.Add("PC", "Ann", "12");
            game.Add("NPC", "Orc");
            Options(game, "Ann").SaveLocally();
            Options(game, "Orc").SaveLocally();

            MPLoadPC pcs = game.Popup<MPLoadPC>("MPLoadPC");
            RowPCController ann = pcs.GetComponentInChildren<RowPCController>();
            // Two adds append the numbered copies Ann(1) and Ann(2), each with Ann's stored 12 HP;
            // Orc was made without HP and shows -/-.
            ann.AddToEncounter();
            ann.AddToEncounter();
            Engine.Frame();
            Assert.Equal("Ann\n2 already in list", Game.Text(ann, "Name"));
            Assert.Equal(new[] { "Ann", "Orc", "Ann(1)", "Ann(2)" }, game.Shown());
            Assert.Equal(new[] { "12/12", "-/-", "12/12", "12/12" }, game.Shown("HP"));
            // Dividers cloned into the popup's overlay and into the main overlay must line up
            // horizontally with their rows.
            Assert.Equal(ann.transform.position.x, pcs.transform.Find("OverlayMask").Find("Overlay").Find("HorizontalDivider (1)(Clone)").position.x, 3);
            Assert.Equal(game.Row("Ann").transform.position.x, game.InOverlay("HorizontalDivider (1)(Clone)")[0].transform.position.x, 3);

            // Deleting from storage empties the stored PCs and removes the row from the open
            // popup.
            ann.DeleteFromLocalStorage();
            Engine.Frame();
            Assert.Empty(game.Manager.GetLocalPCs());
            Assert.Null(pcs.GetComponentInChildren<RowPCController>());
            pcs.ClosePopup();

            MPLoadNPC npcs = game.Popup<MPLoadNPC>("MPLoadNPC");
            RowNPCController orc = npcs.GetComponentInChildren<RowNPCController>();
            orc.AddToEncounter();
            // No frame runs between the add and this check, so the label must update inside
            // AddToEncounter itself.
            Assert.Equal("Orc\n1 already in list", Game.Text(orc, "Name"));
            orc.DeleteFromLocalStorage();
            Engine.Frame();
            Assert.Empty(game.Manager.GetLocalNPCs());
            Assert.Null(npcs.GetComponentInChildren<RowNPCController>());
        }
    }

    [Fact]
    public void SaveListShowsTheCodeWithoutImagesAndNamesAnEmptyOneEncounter()
    {
        using (Game game = new Game())
        {
            game.Add("PC", "Ann");
            game.Row("Ann").entity.ImageID = Guid.NewGuid();
            MPSaveList popup = game.Popup<MPSaveList>("MPSaveList");
            // The raw code is the encounter serialised as an EntityList; ImageID is left out even
            // though Ann has one.
            string code = popup.transform.Find("RawCode").GetComponent<InputField>().text;
            Assert.Equal("Ann", JsonConvert.DeserializeObject<EntityList>(code).list.Single().Name);
            Assert.DoesNotContain("ImageID", code);

            // A list saved with an empty name is stored as Encounter.
            Game.Type(popup, "Name", "");
            popup.Save();
            popup = game.Popup<MPSaveList>("MPSaveList");
            Game.Type(popup, "Name", "Cave");
            popup.Save();

            Assert.Equal(new[] { "Encounter", "Cave" }, game.Manager.GetLocalLists().Select(l => l.Name));
        }
    }

    static List<RowListController> Lists(MPLoadList popup)
    {
        Transform overlay = popup.transform.Find("OverlayMask").Find("Overlay");
        // Keeps only the overlay children that carry a RowListController and skips every other
        // child.
        return Enumerable.Range(0, overlay.childCount).Select(i => overlay.GetChild(i).GetComponent<RowListController>()).Where(r => r != null).ToList();
    }

    [Fact]
    public void LoadListNumbersTwinsReplacesMergesByIDAndDeletes()
    {
        using (Game game = new Game())
        {
            game.Add("NPC", "Orc");
            // The round reached here is saved with the list and restored: the test expects Round 2
            // after loading and Round 3 one turn later.
            game.Manager.StartEncounter();
            game.Manager.HighlightNext();
            game.Manager.HighlightNext();
            game.Popup<MPSaveList>("MPSaveList").Save();
            game.Manager.StopEncounter();
            game.Add("PC", "Ann");
            game.Popup<MPSaveList>("MPSaveList").Save();
            // Both lists were saved without a name, so both are called Encounter, and the second
            // is shown as Encounter(1).
            game.Popup<MPAreYouSureYouWantToClearTheList>("MPAreYouSureYouWantToClearTheList").ClearTheList();
            game.Add("NPC", "Wolf");

            MPLoadList popup = game.Popup<MPLoadList>("MPLoadList");
            Assert.Equal(new[] { "Encounter", "Encounter(1)" }, Lists(popup).Select(r => Game.Text(r, "Name")));
            // Loading replaces the encounter, so Wolf disappears.
            Lists(popup)[0].LoadListIntoEncounter();
            Engine.Frame();
            Assert.Equal(new[] { "Orc" }, game.Shown());
            Assert.Equal("Round 2", Game.Round());
            game.Manager.StartEncounter();
            game.Manager.HighlightNext();
            Assert.Equal("Round 3", Game.Round());

            popup = game.Popup<MPLoadList>("MPLoadList");
            // Merging adds Ann but matches Orc by id, so he is not doubled, and the popup closes.
            Lists(popup)[1].MergeListWithEncounter();
            Engine.Frame();
            Assert.Equal(new[] { "Orc", "Ann" }, game.Shown());
            Assert.True(popup == null);

            popup = game.Popup<MPLoadList>("MPLoadList");
            // After the first list is deleted, the remaining one is shown as plain Encounter, so
            // the suffix appears only while names clash on display.
            Lists(popup)[0].DeleteFromLocalStorage();
            Engine.Frame();
            Assert.Equal(new[] { "Encounter" }, Lists(popup).Select(r => Game.Text(r, "Name")));
            Assert.Single(game.Manager.GetLocalLists());
        }
    }

    [Fact]
    public void LoadRawReplacesTheEncounterAndLeavesItOnBadText()
    {
        using (Game game = new Game())
        {
            game.Add("NPC", "Orc");
            MPLoadList popup = game.Popup<MPLoadList>("MPLoadList");
            Game.Type(popup, "RawCode", "not a list");
            // Text that is not JSON throws out of LoadRaw and leaves the encounter untouched.
            Assert.ThrowsAny<JsonException>(() => popup.LoadRaw());
            Assert.Equal(new[] { "Orc" }, game.Shown());

            Game.Type(popup, "RawCode", "{\"list\":[{\"Name\":\"Wolf\",\"Initiative\":3,\"type\":\"NPC\"},{\"Name\":\"Ann\",\"Initiative\":9,\"type\":\"PC\"}]}");
            // Valid code replaces the encounter, sorts it by initiative so 9 comes before 3, and
            // closes the popup.
            popup.LoadRaw();
            Engine.Frame();
            Assert.Equal(new[] { "Ann", "Wolf" }, game.Shown());
            Assert.True(popup == null);
        }
    }

    [Fact]
    public void AFocusedRawCodeFieldSelectsAllAndCopiesIt()
    {
        using (Game game = new Game())
        {
            game.Add("NPC", "Orc");
            InputField code = game.Popup<MPSaveList>("MPSaveList").transform.Find("RawCode").GetComponent<InputField>();
            // Clearing the clipboard first shows that opening the popup alone copies nothing.
            GUIUtility.systemCopyBuffer = "";
            Engine.Frame();
            Assert.Equal("", GUIUtility.systemCopyBuffer);

            // Once the field is focused, a frame selects the whole text from anchor 0 to its
            // length and copies it.
            code.isFocused = true;
            Engine.Frame();

            Assert.Equal(0, code.selectionAnchorPosition);
            Assert.Equal(code.text.Length, code.selectionFocusPosition);
            Assert.Equal(code.text, GUIUtility.systemCopyBuffer);
        }
    }

    [Fact]
    public void PartiesAndMobsAreStoredAndReadBack()
    {
        using (Game game = new Game())
        {
            Party party = new Party();
            party.PCs.Add(new Entity("PC") { Name = "Ann" });
            game.Manager.SaveParty(party);
            Mob mob = new Mob();
            mob.NPCs.Add(new Entity("NPC") { Name = "Rat" });
            mob.NPCs.Add(new Entity("NPC") { Name = "Rat" });
            game.Manager.SaveMob(mob);
            // An empty mob is stored too and must be read back with zero NPCs, after the mob of
            // two rats.
            game.Manager.SaveMob(new Mob());

            Assert.Equal("Ann", game.Manager.GetLocalParties().Single().PCs.Single().Name);
            Assert.Equal(new[] { 2, 0 }, game.Manager.GetLocalMobs().Select(m => m.NPCs.Count));
        }
    }
}
