/*
 * Checks the start scene and the first steps out of it, loading PreMainScene through the shared
 * Game helper and reading PlayerPrefs, the printed output and the main scene's rows.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartScreenInitialisesAdsAndStoresProLocked()
    {
        using (Game game = new Game("PreMainScene"))
        {
            // The value is stored before the reload so that start-up must overwrite it; the file
            // check shows the new value reached disk, not only memory.
            PlayerPrefs.SetString("ProUnlocked", "unlocked");
            game.Load("PreMainScene");

            Assert.True(Advertisement.IsReady());
            Assert.Equal("locked", PlayerPrefs.GetString("ProUnlocked"));
            Assert.Contains("\"ProUnlocked\":\"locked\"", File.ReadAllText(PlayerPrefs.path));
        }
    }

    [Fact]
    public void TutorialPrintsItsAddress()
    {
        using (Game game = new Game("PreMainScene"))
        {
            Object.FindObjectOfType<PreMainScene>().Tutorial();

            // Opening the tutorial is seen only as the "[open url]" line the engine prints.
            Assert.Contains("[open url] https://video.example/tutorial", game.output.ToString());
        }
    }

    [Fact]
    public void NewEncounterBringsBackTheSavedEncounterInInitiativeOrder()
    {
        using (Game game = new Game())
        {
            game.Add("PC", "Ann", "12");
            string saved = PlayerPrefs.GetString("currentEncounter");
            // Inserts an NPC before the array's closing bracket, which assumes the saved encounter
            // is a non-empty JSON array; its initiative of 18 must sort it above Ann.
            PlayerPrefs.SetString("currentEncounter", saved.Insert(saved.Length - 1, ",{\"Name\":\"Orc\",\"Initiative\":18,\"type\":\"NPC\"}"));

            game.Load("PreMainScene");
            Object.FindObjectOfType<PreMainScene>().newEncounter();
            Engine.Frame();

            Assert.Equal(new[] { "Orc", "Ann" }, game.Shown());
            Assert.Equal("12/12", Game.Text(game.Row("Ann"), "HP"));
            // Starting a new encounter shows the round counter at zero.
            Assert.Equal("Round 0", Game.Round());
        }
    }
}
