// The console host: it plays Unity's part for the scripts in src/. It loads PreMainScene, then reads
// commands until the input ends or the application quits, and runs one frame after each:
//   click <path> <Component>.<Method> [argument]   what a button does
//   set <path> <Component>.<member> <value>        typing, choosing, focusing
//   show                                           the screen as text
//   wait <seconds>                                 time passes, frames run
//   screen <width> <height> <dpi>                  the window or device changes size
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        Run(Console.In);
    }

    public static void Run(TextReader input)
    {
        // Scenes must be registered before LoadScene, which throws for a name it does not know;
        // the load waits for the next Engine.Frame, so this first frame builds PreMainScene and
        // runs its Awake and Start before any command is read.
        Scenes.Register();
        SceneManager.LoadScene("PreMainScene");
        Engine.Frame();
        // The clipboard is compared after each frame, so text a script copies is printed once per
        // change; copying the same text again prints nothing.
        string clipboard = GUIUtility.systemCopyBuffer;
        string line;
        // hasQuit is checked again after the command so that a quit skips the frame that would
        // otherwise follow it.
        while (!Application.hasQuit && (line = input.ReadLine()) != null)
        {
            // A failing command is printed and the loop goes on; its frame still runs, so anything
            // the command changed before throwing is seen by Update.
            try
            {
                Execute(line.Trim());
            }
            catch (Exception e)
            {
                Engine.Log(e);
            }
            if (Application.hasQuit)
            {
                break;
            }
            Engine.Frame();
            if (GUIUtility.systemCopyBuffer != clipboard)
            {
                clipboard = GUIUtility.systemCopyBuffer;
                Console.WriteLine("[clipboard] " + clipboard);
            }
        }
    }

    static void Execute(string line)
    {
        // Only the first space splits: for "set Canvas/Name InputField.text Ann Lee" the verb is
        // "set" and rest keeps "Canvas/Name InputField.text Ann Lee" whole for the regex below.
        string[] words = line.Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "":
                break;
            case "show":
                Show();
                break;
            case "wait":
                // Invariant culture, so "0.5" reads as half a second whatever the machine's
                // locale.
                Engine.Wait(double.Parse(rest, CultureInfo.InvariantCulture));
                break;
            case "screen":
                // Three whole numbers in any spacing: "screen 1536 2048 264" sets width 1536,
                // height 2048 and dpi 264.
                int[] size = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
                Screen.width = size[0];
                Screen.height = size[1];
                Screen.dpi = size[2];
                // PreMainScene has no Canvas, so there the new size only shows once MainScene's
                // builder calls Scenes.Fit.
                Canvas canvas = UnityEngine.Object.FindObjectOfType<Canvas>();
                if (canvas != null)
                {
                    Scenes.Fit(canvas);
                }
                break;
            case "click":
            case "set":
                // The lazy path stops at the first space followed by Name.member, so a path may
                // hold spaces, as in "HorizontalDivider (1)"; for "set Canvas/Name#2
                // InputField.text Bo" the groups are the path, "InputField", "text" and "Bo", and
                // the value group is empty when absent.
                Match m = Regex.Match(rest, @"^(.+?) ([A-Za-z_]\w*)\.([A-Za-z_]\w*)(?: (.*))?$");
                if (!m.Success)
                {
                    throw new ArgumentException("expected: " + words[0] + " <path> <Component>.<member> [value]");
                }
                Component target = FindComponent(m.Groups[1].Value, m.Groups[2].Value);
                if (words[0] == "click")
                {
                    Click(target, m.Groups[3].Value, m.Groups[4].Value);
                }
                else
                {
                    Set(target, m.Groups[3].Value, m.Groups[4].Value);
                }
                break;
            default:
                throw new ArgumentException("unknown command: " + words[0]);
        }
    }

    /// <summary>Object names from a scene root joined by '/'; Name#2 is the second sibling of that name.</summary>
    static Component FindComponent(string path, string componentName)
    {
        // The walk starts among the scene roots; each segment picks one object by name and index,
        // and that object's children become the candidates for the next segment.
        IEnumerable<Transform> candidates = Engine.roots;
        Transform found = null;
        foreach (string segment in path.Split('/'))
        {
            // The optional #n suffix uses the numbering that Collect prints, so a path copied from
            // show finds the same object: #2 gives index 1, no suffix index 0.
            Match m = Regex.Match(segment, @"^(.*?)(?:#(\d+))?$");
            List<Transform> named = candidates.Where(t => t.gameObject.name == m.Groups[1].Value).ToList();
            int index = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) - 1 : 0;
            if (index >= named.Count)
            {
                throw new ArgumentException("no object " + segment + " in " + path);
            }
            found = named[index];
            candidates = Enumerable.Range(0, found.childCount).Select(found.GetChild);
        }
        // A component matches when its own type or any base type has that name, so "RowController"
        // also finds a RowPCController, and "Component" finds the object's transform, which is
        // first in its component list.
        Component component = found.gameObject.GetComponents<Component>().FirstOrDefault(c => TypeNames(c.GetType()).Contains(componentName));
        if (component == null)
        {
            throw new ArgumentException("no " + componentName + " on " + path);
        }
        return component;
    }

    static IEnumerable<string> TypeNames(Type type)
    {
        for (; type != null; type = type.BaseType)
        {
            yield return type.Name;
        }
    }

    /// <summary>The text as the parameter's type: a string as it is, anything else as JSON.</summary>
    static object Convert(string text, Type type)
    {
        return type == typeof(string) ? text : JsonConvert.DeserializeObject(text, type);
    }

    static void Click(Component target, string method, string argument)
    {
        // First a method whose parameter count fits the argument (one with it, none without);
        // failing that, one whose parameters are all optional, so a bare click can call a method
        // that has defaults.
        MethodInfo m = target.GetType().GetMethods().FirstOrDefault(x => x.Name == method && x.GetParameters().Length == (argument == "" ? 0 : 1))
            ?? target.GetType().GetMethods().FirstOrDefault(x => x.Name == method && x.GetParameters().All(p => p.IsOptional))
            ?? throw new ArgumentException("no method " + method + " taking " + (argument == "" ? "no argument" : "one argument"));
        // Without an argument every parameter takes its declared default; with one, the text is
        // converted to the parameter's type, so "3" for an int parameter becomes 3 through JSON.
        object[] arguments = m.GetParameters().Select(p => argument == "" ? p.DefaultValue : Convert(argument, p.ParameterType)).ToArray();
        object result = m.Invoke(target, arguments);
        if (m.ReturnType != typeof(void))
        {
            Console.WriteLine(JsonConvert.SerializeObject(result));
        }
    }

    static void Set(Component target, string member, string value)
    {
        // A public field is tried before a public property of the same name; setting
        // Dropdown.value to 9 with three options goes through the property setter, which keeps it
        // at 2.
        FieldInfo field = target.GetType().GetField(member);
        if (field != null)
        {
            field.SetValue(target, Convert(value, field.FieldType));
            return;
        }
        PropertyInfo property = target.GetType().GetProperty(member);
        property.SetValue(target, Convert(value, property.PropertyType));
    }

    /// <summary>
    /// The screen top to bottom: each active Text, InputField, Dropdown and RawImage with its path,
    /// and the row whose turn it is; then the open popup.
    /// </summary>
    static void Show()
    {
        List<(bool popup, float y, string line)> items = new List<(bool, float, string)>();
        foreach (Transform root in Engine.roots.ToList())
        {
            Collect(root, root.gameObject.name, items);
        }
        bool popupShown = false;
        // Screen entries sort before popup entries (false first), then higher y before lower; y is
        // rounded so float noise does not split a row, and OrderBy is stable, so entries at the
        // same rounded y keep their tree order.
        foreach ((bool popup, float y, string line) item in items.OrderBy(i => i.popup).ThenByDescending(i => Math.Round(i.y)))
        {
            if (item.popup && !popupShown)
            {
                popupShown = true;
                Console.WriteLine("-- popup --");
            }
            Console.WriteLine(item.line);
        }
    }

    static void Collect(Transform t, string path, List<(bool, float, string)> items)
    {
        // An inactive object ends the walk for its whole subtree, so checking activeSelf here is
        // enough.
        if (!t.gameObject.activeSelf)
        {
            return;
        }
        // Popup membership comes from the path, so anything under Canvas/ModularPopup is listed
        // after the rest of the screen.
        bool popup = path.StartsWith("Canvas/ModularPopup/");
        // World y includes the canvas scale that Scenes.Fit sets, so the order still holds after a
        // screen command.
        float y = t.position.y;
        foreach (Component c in t.gameObject.GetComponents<Component>())
        {
            string shown = null;
            if (c is Text text)
            {
                // Newlines are escaped to keep one object per output line; the colour prints in
                // the stub's #RRGGBB form.
                shown = "\"" + text.text.Replace("\n", "\\n") + "\" " + text.color;
            }
            else if (c is InputField field)
            {
                shown = "[" + field.text + "]" + (field.isFocused ? " focused" : "");
            }
            else if (c is Dropdown dropdown)
            {
                // The chosen option is named only when there are options, since value then indexes
                // into them.
                shown = "options: " + string.Join(", ", dropdown.options.Select(o => o.text)) + (dropdown.options.Any() ? "; chosen: " + dropdown.options[dropdown.value].text : "");
            }
            else if (c is RawImage image)
            {
                // Every stub object carries a RectTransform, so this cast holds; the drawn size is
                // the sizeDelta, not the texture's own size.
                Vector2 size = ((RectTransform)t).sizeDelta;
                shown = (image.texture == null ? "no texture" : "texture " + image.texture.width + "x" + image.texture.height) + ", drawn " + size.x + "x" + size.y + " " + image.color;
            }
            else if (c is RowController && t.gameObject.GetComponent<Image>().enabled)
            {
                shown = "<- turn";
            }
            if (shown != null)
            {
                items.Add((popup, y, path + "  " + shown));
            }
        }
        // Counting names per parent gives the second child called Name the path Name#2, the form
        // FindComponent reads back.
        Dictionary<string, int> seen = new Dictionary<string, int>();
        for (int i = 0; i < t.childCount; i++)
        {
            string name = t.GetChild(i).gameObject.name;
            seen[name] = seen.TryGetValue(name, out int n) ? n + 1 : 1;
            Collect(t.GetChild(i), path + "/" + name + (seen[name] > 1 ? "#" + seen[name] : ""), items);
        }
    }
}
