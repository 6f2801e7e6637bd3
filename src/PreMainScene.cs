/*
 * Start-screen actions. Awake initializes advertising and writes "locked" to the ProUnlocked
 * preference, and the buttons load MainScene or open the tutorial page.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;

public class PreMainScene : MonoBehaviour
{
    private void Awake()
    {
        Advertisement.Initialize("YOUR_GAME_ID");
        PlayerPrefs.SetString("ProUnlocked", "locked");
        PlayerPrefs.Save();
    }

    public void newEncounter()
    {
        SceneManager.LoadScene("MainScene");
    }

    public void Tutorial()
    {
        Application.OpenURL("https://video.example/tutorial");
    }
}
