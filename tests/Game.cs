// The one shared helper: each test gets a fresh PlayerPrefs file, an empty engine, the scenes from
// example/Scenes.cs and what the engine prints; it calls what the buttons call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Game : IDisposable
{
    public readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;

    public Game(string scene = "MainScene")
    {
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");
        Screen.width = 1080;
        Screen.height = 1920;
        Screen.dpi = 440f;
        Console.SetOut(output);
        Scenes.Register();
        Load(scene);
    }

    /// <summary>Loads a scene as the program does, from a fresh engine, keeping PlayerPrefs.</summary>
    public void Load(string scene)
    {
        Engine.Reset();
        SceneManager.LoadScene(scene);
        Engine.Frame();
    }

    public BattleHelperManager Manager
    {
        get { return BattleHelperManager.instance; }
    }

    public T Popup<T>(string type) where T : ModularPopup
    {
        ModularPopupManager.instance.Popup(type);
        return Opened<T>();
    }

    /// <summary>The popup just opened, once a frame has run its Start.</summary>
    public static T Opened<T>() where T : ModularPopup
    {
        T popup = (T)ModularPopupManager.instance.LatestPopup;
        Engine.Frame();
        return popup;
    }

    /// <summary>A creature made through the new PC or new NPC popup.</summary>
    public void Add(string type, string name, string hp = "", string initiativeBonus = "")
    {
        ModularPopup popup = Popup<ModularPopup>("MPNew" + type);
        Type(popup, "Name", name);
        Type(popup, "HPMax", hp);
        Type(popup, "InitiativeBonus", initiativeBonus);
        if (popup is MPNewPC pc)
        {
            pc.CreatePC();
        }
        else
        {
            ((MPNewNPC)popup).CreateNPC();
        }
        Engine.Frame();
    }

    public RowController Row(string name)
    {
        return Manager.currentEncounter.First(r => r.entity.Name == name);
    }

    /// <summary>The rows' texts in initiative order, such as "Goblin(1)".</summary>
    public List<string> Shown(string child = "Name")
    {
        return Manager.currentEncounter.Select(r => Text(r, child)).ToList();
    }

    public static string Text(Component c, string child)
    {
        return c.transform.Find(child).GetComponent<Text>().text;
    }

    public static void Type(Component popup, string field, string value)
    {
        popup.transform.Find(field).GetComponent<InputField>().text = value;
    }

    /// <summary>The round counter's text, such as "Round 0".</summary>
    public static string Round()
    {
        return UnityEngine.Object.FindObjectOfType<Canvas>().transform.Find("Foreground").Find("RoundCounter").GetComponent<Text>().text;
    }

    public static Dropdown Dropdown(Component popup, string name)
    {
        return popup.transform.Find(name).GetComponent<Dropdown>();
    }

    /// <summary>Objects under the rows' overlay whose name starts with the prefix.</summary>
    public List<GameObject> InOverlay(string prefix)
    {
        Transform overlay = UnityEngine.Object.FindObjectOfType<Canvas>().transform.Find("OverlayMask").Find("Overlay");
        return Enumerable.Range(0, overlay.childCount).Select(i => overlay.GetChild(i).gameObject).Where(g => g.activeSelf && g.name.StartsWith(prefix)).ToList();
    }

    public void Dispose()
    {
        Engine.Reset();
        Console.SetOut(console);
        File.Delete(PlayerPrefs.path);
    }
}
