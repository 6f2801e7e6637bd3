/*
 * Drives the encounter screen through xUnit. Each test builds a fresh Game inside a using block,
 * adds PC and NPC rows or opens popups, types into named input fields and calls the popup's
 * confirm method. It then reads back row text, colours, entity fields, stored prefs or the round
 * counter. Engine.Frame() advances one frame between some steps and their assertions. The static
 * Turn helper tells which row holds the turn.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EncounterTests
{
    /// <summary>
    /// Rows appear in the order they were added, and HP reads current/max starting full. NPC names
    /// are red and PC names blue, and no popup may be left open once a row is created.
    /// </summary>
    [Fact]
    public void NewPCAndNPCGetRowsWithColouredNamesAndFullHP()
    {
        using (Game game = new Game())
        {
            game.Add("NPC", "Orc", "15");
            game.Add("PC", "Ann", "12");

            Assert.Equal(new[] { "Orc", "Ann" }, game.Shown());
            Assert.Equal(new[] { "15/15", "12/12" }, game.Shown("HP"));
            Assert.Equal(RowController.red, game.Row("Orc").transform.Find("Name").GetComponent<Text>().color);
            Assert.Equal(RowController.blue, game.Row("Ann").transform.Find("Name").GetComponent<Text>().color);
            Assert.True(ModularPopupManager.instance.LatestPopup == null);
        }
    }

    /// <summary>
    /// With only HPMax typed, CreatePC must add nothing and leave the creation popup open so the
    /// missing name can still be entered.
    /// </summary>
    [Fact]
    public void EmptyNameAddsNothingAndKeepsThePopup()
    {
        using (Game game = new Game())
        {
            MPNewPC popup = game.Popup<MPNewPC>("MPNewPC");
            Game.Type(popup, "HPMax", "12");
            popup.CreatePC();
            Engine.Frame();

            Assert.Empty(game.Manager.currentEncounter);
            Assert.True(ModularPopupManager.instance.LatestPopup != null);
        }
    }

    /// <summary>
    /// The second Goblin gets the suffix (1), and the edit popup title quotes that numbered name.
    /// After initiative 10 moves that row to index 0, the shown names are still Goblin then
    /// Goblin(1), so the suffix follows row position and the moved row now reads plain Goblin.
    /// </summary>
    [Fact]
    public void SameNamesAreNumberedInInitiativeOrderOnRowsAndTitles()
    {
        using (Game game = new Game())
        {
            game.Add("NPC", "Goblin");
            game.Add("NPC", "Goblin");
            Assert.Equal(new[] { "Goblin", "Goblin(1)" }, game.Shown());

            RowController second = game.Manager.currentEncounter[1];
            second.OpenEditAC();
            Assert.Equal("Edit AC of \"Goblin(1)\"", Game.Text(ModularPopupManager.instance.LatestPopup, "Title"));

            second.entity.Initiative = 10;
            game.Manager.ReOrderEncounter();
            Assert.Same(second, game.Manager.currentEncounter[0]);
            Assert.Equal(new[] { "Goblin", "Goblin(1)" }, game.Shown());
        }
    }

    [Fact]
    public void RenameShowsTheNewName()
    {
        using (Game game = new Game())
        {
            game.Add("NPC", "Orc");
            game.Row("Orc").OpenEditName();
            // The rename popup is expected to open pre-filled with the current name.
            MPEditName popup = Game.Opened<MPEditName>();
            Assert.Equal("Orc", popup.transform.Find("Name").GetComponent<InputField>().text);

            Game.Type(popup, "Name", "Orc Chief");
            popup.ConfirmEditName();

            Assert.Equal(new[] { "Orc Chief" }, game.Shown());
        }
    }

    /// <summary>
    /// Ann starts at 10 of 20 HP, and only the first filled field counts. Gain 5 gives 10+5=15.
    /// With gain empty, reduce 4 gives 10-4=6. With only the set field filled, HP becomes 3.
    /// </summary>
    [Theory]
    [InlineData("5", "4", "3", "15/20")]
    [InlineData("", "4", "3", "6/20")]
    [InlineData("", "", "3", "3/20")]
    public void HPChangeTakesGainThenReduceThenSet(string gain, string reduce, string set, string shown)
    {
        using (Game game = new Game())
        {
            game.Add("PC", "Ann", "20");
            game.Row("Ann").entity.HP = 10;
            game.Row("Ann").OpenEditHP();
            MPEditHP popup = Game.Opened<MPEditHP>();
            Game.Type(popup, "GainHP", gain);
            Game.Type(popup, "ReduceHP", reduce);
            Game.Type(popup, "HP", set);
            popup.ConfirmEditHP();

            Assert.Equal(new[] { shown }, game.Shown("HP"));
        }
    }

    [Fact]
    public void StatusAndMaxHPComeFromThePopupAndColourTheHP()
    {
        using (Game game = new Game())
        {
            game.Add("PC", "Ann", "20");
            game.Row("Ann").OpenEditHP();
            MPEditHP popup = Game.Opened<MPEditHP>();
            Dropdown status = Game.Dropdown(popup, "StatusEffect");
            // The status dropdown starts on Normal for a new row.
            Assert.Equal("Normal", status.options[status.value].text);

            // Show builds the option list, and after a frame the Confused entry, item 3, must have
            // a yellow label, the same colour the HP text takes below.
            status.Show();
            Engine.Frame();
            Text label = status.transform.Find("Dropdown List").Find("Viewport").Find("Content").Find("Item 3: Confused").Find("Item Label").GetComponent<Text>();
            Assert.Equal(Color.yellow, label.color);

            // Index 3 picks Confused, and MaxHP 30 raises the maximum while current HP stays 20,
            // giving 20/30.
            status.value = 3;
            Game.Type(popup, "MaxHP", "30");
            popup.ConfirmEditHP();

            Text hp = game.Row("Ann").transform.Find("HP").GetComponent<Text>();
            Assert.Equal("20/30", hp.text);
            Assert.Equal(Color.yellow, hp.color);
            Assert.Equal(StatusEffect.Confused, game.Row("Ann").entity.StatusEffect);
        }
    }

    [Fact]
    public void HPAtZeroIsRedAndNormalIsGrey()
    {
        using (Game game = new Game())
        {
            game.Add("PC", "Ann", "20");
            // A row at positive HP with Normal status shows its HP in grey 200/200/200.
            Assert.Equal(new Color(200f / 255f, 200f / 255f, 200f / 255f), game.Row("Ann").transform.Find("HP").GetComponent<Text>().color);

            game.Row("Ann").entity.HP = 0;
            // HP is set straight on the entity, so Repopulate is needed before the text colour
            // reflects zero HP.
            game.Row("Ann").Repopulate();
            Assert.Equal(Color.red, game.Row("Ann").transform.Find("HP").GetComponent<Text>().color);
        }
    }

    [Fact]
    public void ACFieldsThatAreNotNumbersKeepTheirValue()
    {
        using (Game game = new Game())
        {
            game.Add("NPC", "Orc");
            game.Row("Orc").entity.Touch = 11;
            game.Row("Orc").OpenEditAC();
            MPEditAC popup = Game.Opened<MPEditAC>();
            Game.Type(popup, "AC", "16");
            // "x" is not a number, so Touch must keep its earlier 11 while the valid AC of 16 is
            // still applied.
            Game.Type(popup, "Touch", "x");
            popup.ConfirmEditAC();

            Assert.Equal(new[] { "16" }, game.Shown("AC"));
            Assert.Equal(11, game.Row("Orc").entity.Touch);
        }
    }

    [Fact]
    public void EditedInitiativeReSortsTheRows()
    {
        using (Game game = new Game())
        {
            game.Add("NPC", "Orc");
            game.Add("PC", "Ann");
            game.Row("Ann").OpenEditInitiative();
            MPEditInitiative popup = Game.Opened<MPEditInitiative>();
            // Initiative 17 must lift Ann above Orc once confirmed, and the modifier 3 is stored
            // on the entity.
            Game.Type(popup, "Initiative", "17");
            Game.Type(popup, "InitiativeMod", "3");
            popup.ConfirmEditInitiative();

            Assert.Equal(new[] { "Ann", "Orc" }, game.Shown());
            Assert.Equal(3, game.Row("Ann").entity.InitiativeMod);
        }
    }

    [Fact]
    public void RollingInitiativeRollsOnlyThatTypeAndPlaysTheDie()
    {
        using (Game game = new Game())
        {
            // The fourth argument sets the modifier. With modifier 30 the Orc's roll lands in 31
            // to 50, and with 2 Ann's lands in 3 to 22, which is one to twenty plus the modifier.
            game.Add("PC", "Ann", "", "2");
            game.Add("NPC", "Orc", "", "30");

            game.Manager.RollForEncounterNPCInitiative();
            int orc = game.Row("Orc").entity.Initiative;
            Assert.InRange(orc, 31, 50);
            // Rolling for NPCs leaves the PC at 0, and the higher NPC roll sorts Orc above Ann.
            Assert.Equal(0, game.Row("Ann").entity.Initiative);
            Assert.Equal(new[] { "Orc", "Ann" }, game.Shown());

            game.Manager.RollForEncounterPCInitiative();
            Assert.InRange(game.Row("Ann").entity.Initiative, 3, 22);
            // Rolling for PCs must not reroll the Orc.
            Assert.Equal(orc, game.Row("Orc").entity.Initiative);

            game.Manager.RollDie();
            // The die animation is only checked through the log text the host writes.
            Assert.Contains("[animation] RollingDie plays RollingDie", game.output.ToString());
        }
    }

    /// <summary>
    /// The row holding the turn is the one whose Image is enabled. FindIndex returns -1 when none
    /// is, as after stopping.
    /// </summary>
    static int Turn(Game game)
    {
        return game.Manager.currentEncounter.FindIndex(r => r.GetComponent<Image>().enabled);
    }

    [Fact]
    public void TurnsMoveAndRoundsWrapBothWays()
    {
        using (Game game = new Game())
        {
            game.Add("NPC", "Orc");
            game.Add("PC", "Ann");
            BattleHelperManager manager = game.Manager;

            // Starting highlights row 0, shows Next and Stop and hides Start.
            manager.StartEncounter();
            Engine.Frame();
            Assert.Equal(0, Turn(game));
            Assert.True(manager.NextButton.activeSelf && manager.StopEncounterButton.activeSelf);
            Assert.False(manager.StartEncounterButton.activeSelf);

            manager.HighlightNext();
            Assert.Equal(1, Turn(game));
            // Stepping past the last of two rows wraps to row 0 and counts round 1.
            manager.HighlightNext();
            Assert.Equal(0, Turn(game));
            Assert.Equal("Round 1", Game.Round());

            // From row 0 in round 1, three steps back wrap backwards twice, ending on row 1 with
            // the counter at Round -1.
            manager.HighlightPrevious();
            manager.HighlightPrevious();
            manager.HighlightPrevious();
            Assert.Equal(1, Turn(game));
            Assert.Equal("Round -1", Game.Round());

            // Stopping clears the highlight, resets the counter to Round 0 and leaves only the
            // Start button visible.
            manager.StopEncounter();
            Engine.Frame();
            Assert.Equal(-1, Turn(game));
            Assert.Equal("Round 0", Game.Round());
            Assert.True(manager.StartEncounterButton.activeSelf);
            Assert.False(manager.NextButton.activeSelf || manager.PreviousButton.activeSelf || manager.StopEncounterButton.activeSelf);
        }
    }

    [Fact]
    public void AnEmptyEncounterStopsItself()
    {
        using (Game game = new Game())
        {
            // With no rows, a started encounter must turn itself off within a frame and bring back
            // the Start button.
            game.Manager.StartEncounter();
            Engine.Frame();

            Assert.False(game.Manager.encounterActive);
            Assert.True(game.Manager.StartEncounterButton.activeSelf);
        }
    }

    [Fact]
    public void ClearingTheListEmptiesEncounterStorageAndRound()
    {
        using (Game game = new Game())
        {
            game.Add("NPC", "Orc");
            game.Add("PC", "Ann");
            game.Manager.StartEncounter();
            game.Manager.HighlightNext();
            // Two steps put the encounter in round 1 before clearing, so the reset to Round 0 is
            // observable.
            game.Manager.HighlightNext();

            game.Popup<MPAreYouSureYouWantToClearTheList>("MPAreYouSureYouWantToClearTheList").ClearTheList();
            Engine.Frame();

            Assert.Empty(game.Manager.currentEncounter);
            Assert.Empty(game.InOverlay("Row"));
            // Clearing also overwrites the stored encounter with an empty JSON array.
            Assert.Equal("[]", PlayerPrefs.GetString("currentEncounter"));
            Assert.Equal("Round 0", Game.Round());
        }
    }

    [Fact]
    public void QuitEndsTheHost()
    {
        using (Game game = new Game())
        {
            // The script opens the quit popup and confirms it, and the trailing show must produce
            // no RoundCounter output once the application has quit.
            Program.Run(new StringReader(string.Join("\n",
                "click PreMainScene PreMainScene.newEncounter",
                "click ModularPopupManager ModularPopupManager.Popup MPAreYouSureYouWantToQuit",
                "click Canvas/ModularPopup/MPAreYouSureYouWantToQuit(Clone) MPAreYouSureYouWantToQuit.QuitApplication",
                "show")));

            Assert.True(Application.hasQuit);
            Assert.DoesNotContain("RoundCounter", game.output.ToString());
        }
    }

    [Fact]
    public void AResolutionChangeLaysTheRowsOutAgain()
    {
        using (Game game = new Game())
        {
            game.Add("NPC", "Orc");
            game.Add("PC", "Ann");
            // With the default screen, rows sit 100 units apart vertically, within three decimal
            // places.
            Assert.Equal(100f, game.Row("Orc").transform.position.y - game.Row("Ann").transform.position.y, 3);

            Screen.width = 1440;
            Screen.height = 2880;
            // Fit is called by hand after changing Screen, and the rows are expected to re-space
            // to 150 apart.
            Scenes.Fit(Object.FindObjectOfType<Canvas>());
            Engine.Frame();

            Assert.Equal(150f, game.Row("Orc").transform.position.y - game.Row("Ann").transform.position.y, 3);
        }
    }

    [Fact]
    public void ALargeScreenGetsTheTabletPrefabs()
    {
        // The game starts in PreMainScene so the screen size and dpi are set before MainScene
        // loads. A 2048x1536 screen at 264 dpi is expected to switch on tablet mode and use the
        // RowTablet prefab.
        using (Game game = new Game("PreMainScene"))
        {
            Screen.width = 2048;
            Screen.height = 1536;
            Screen.dpi = 264f;
            game.Load("MainScene");
            game.Add("NPC", "Orc");

            Assert.True(game.Manager.tabletMode);
            Assert.Equal("RowTablet(Clone)", game.Row("Orc").gameObject.name);
        }
    }
}
