// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement, and the UnityEngine.Events
// and UnityEngine.Rendering namespaces that the scripts name in using lines). Unity itself is not
// rebuilt: this is a plain engine loop with only the members that src/ and example/ call, and the
// Engine class that lets the console host in example/ play Unity's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    /// <summary>
    /// Not a Unity API: the stand-in's player loop. The host registers scenes, runs frames and moves
    /// the clock; scripts see only the Unity members below.
    /// </summary>
    public static class Engine
    {
        /// <summary>The scene's root objects, in order.</summary>
        public static List<Transform> roots = new List<Transform>();
        internal static int suspendAwake;
        internal static bool buildingAssets;
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static string pendingScene;
        static List<Object> toDestroy = new List<Object>();
        static List<Routine> routines = new List<Routine>();

        /// <summary>The stand-in's clock in seconds; it moves only through Wait.</summary>
        public static double time;
        public static int frameCount;

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        /// <summary>Objects made inside build are prefab assets: outside the scene, never awake.</summary>
        public static void BuildAssets(Action build)
        {
            buildingAssets = true;
            try { build(); } finally { buildingAssets = false; }
        }

        /// <summary>Empties the scene (OnDestroy runs) and sets the clock back, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (Transform t in roots.ToList())
            {
                Object.DestroyImmediate(t.gameObject);
            }
            roots.Clear();
            toDestroy.Clear();
            routines.Clear();
            pendingScene = null;
            time = 0;
            frameCount = 0;
            Application.hasQuit = false;
            Advertisements.Advertisement.initialized = false;
        }

        internal static void LoadPending(string name)
        {
            if (!scenes.ContainsKey(name))
            {
                throw new ArgumentException("Scene '" + name + "' is not registered");
            }
            pendingScene = name;
        }

        /// <summary>One frame: a pending scene load, Start, Update, coroutines, then delayed destroys.</summary>
        public static void Frame()
        {
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                foreach (Transform t in roots.ToList())
                {
                    Object.DestroyImmediate(t.gameObject);
                }
                suspendAwake++;
                try { scenes[name](); } finally { suspendAwake--; }
                foreach (Transform t in roots.ToList())
                {
                    AwakeAll(t.gameObject);
                }
            }
            frameCount++;
            StartNew();
            foreach (MonoBehaviour b in SceneBehaviours())
            {
                if (b != null && b.isActiveAndEnabled)
                {
                    Send(b, "Update");
                }
            }
            foreach (Routine r in routines.ToList())
            {
                if (r.owner == null || !r.owner.gameObject.activeInHierarchy)
                {
                    routines.Remove(r);
                }
                else if (r.lastFrame < frameCount && r.Ready())
                {
                    r.Step();
                }
            }
            foreach (Object o in toDestroy.ToList())
            {
                Object.DestroyImmediate(o);
            }
            toDestroy.Clear();
            StartNew();
        }

        /// <summary>
        /// Start for behaviours that have not started: those made since the last frame, and at the
        /// end of a frame those made during it, so a click between frames finds them started.
        /// </summary>
        static void StartNew()
        {
            foreach (MonoBehaviour b in SceneBehaviours())
            {
                if (b != null && b.isActiveAndEnabled && !b.started)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
        }

        /// <summary>Lets seconds pass on the clock, one frame per second at most.</summary>
        public static void Wait(double seconds)
        {
            // Unity runs frames continuously; here time moves in steps of at most one second with
            // a frame after each, so wait 2.5 runs three frames, at +1, +2 and +2.5 seconds.
            while (seconds > 0)
            {
                double step = Math.Min(1, seconds);
                time += step;
                seconds -= step;
                Frame();
            }
        }

        /// <summary>Prints an exception's type and message, the invoked method's own for a reflected call.</summary>
        public static void Log(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            Console.WriteLine(e.GetType().Name + ": " + e.Message);
        }

        internal static void DestroyLater(Object o)
        {
            toDestroy.Add(o);
        }

        static List<MonoBehaviour> SceneBehaviours()
        {
            return roots.ToList().SelectMany(t => Behaviours(t.gameObject)).ToList();
        }

        internal static IEnumerable<MonoBehaviour> Behaviours(GameObject g)
        {
            foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>())
            {
                yield return b;
            }
            foreach (Transform child in g.transform.children.ToList())
            {
                foreach (MonoBehaviour b in Behaviours(child.gameObject))
                {
                    yield return b;
                }
            }
        }

        /// <summary>Awake, once, for every behaviour of an active scene object in g's hierarchy.</summary>
        internal static void AwakeAll(GameObject g)
        {
            if (suspendAwake > 0 || g.isAsset)
            {
                return;
            }
            foreach (MonoBehaviour b in Behaviours(g).ToList())
            {
                if (b != null && !b.awoken && b.gameObject.activeInHierarchy)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
            }
        }

        /// <summary>Calls a message method by name, private ones and those of base classes too.</summary>
        internal static void Send(MonoBehaviour b, string message)
        {
            for (Type t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    try { m.Invoke(b, null); } catch (Exception e) { Log(e); }
                    return;
                }
            }
        }

        internal static void StartRoutine(MonoBehaviour owner, IEnumerator e)
        {
            Routine r = new Routine { owner = owner, body = e };
            if (r.Step())
            {
                routines.Add(r);
            }
        }

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public object waiting;
            public double since;
            public int lastFrame;

            public bool Ready()
            {
                // Only WaitForSecondsRealtime delays a routine here; any other yielded value
                // resumes it at the next frame, whereas Unity also waits on things such as a
                // nested coroutine or WaitForEndOfFrame.
                if (waiting is WaitForSecondsRealtime w)
                {
                    return time >= since + w.seconds;
                }
                return true;
            }

            public bool Step()
            {
                lastFrame = frameCount;
                bool more;
                try { more = body.MoveNext(); } catch (Exception e) { Log(e); more = false; }
                if (!more)
                {
                    routines.Remove(this);
                    return false;
                }
                waiting = body.Current;
                since = time;
                return true;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class Object
    {
        internal bool destroyed;
        /// <summary>Made while the prefabs are built, as Unity's assets are.</summary>
        internal bool isAsset = Engine.buildingAssets;

        public string name { get; set; }

        /// <summary>As in Unity, a destroyed object compares equal to null.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static GameObject Instantiate(GameObject original)
        {
            return Instantiate(original, null);
        }

        /// <summary>
        /// Deep-copies the hierarchy: new components, serialized fields copied, references into the
        /// original re-pointed at the copy; Awake then runs on the copy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            Engine.suspendAwake++;
            GameObject copy;
            try
            {
                copy = CloneTree(original, parent, map);
                copy.name = original.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            finally
            {
                Engine.suspendAwake--;
            }
            Engine.AwakeAll(copy);
            return copy;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject g = new GameObject(source.name);
            g.tag = source.tag;
            g.active = source.active;
            map[source] = g;
            map[source.transform] = g.transform;
            g.transform.localPosition = source.transform.localPosition;
            g.transform.localScale = source.transform.localScale;
            ((RectTransform)g.transform).sizeDelta = ((RectTransform)source.transform).sizeDelta;
            if (parent != null)
            {
                g.transform.SetParent(parent, false);
            }
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                map[c] = g.AddComponent(c.GetType());
            }
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, g.transform, map);
            }
            return g;
        }

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                    {
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
                    }
                }
            }
        }

        /// <summary>
        /// Only engine objects, arrays and lists are copied or remapped; any other reference, such
        /// as a Dropdown's OptionData items, stays shared with the original, where Unity's
        /// serialization gives the copy its own.
        /// </summary>
        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            return value;
        }

        /// <summary>Destroyed at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                Engine.DestroyLater(obj);
            }
        }

        /// <summary>
        /// Destroyed now, with its children; OnDestroy runs on behaviours that woke. As in Unity, an
        /// asset is left alone unless allowDestroyingAssets is set.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (obj == null || (obj.isAsset && !allowDestroyingAssets))
            {
                return;
            }
            if (obj is GameObject g)
            {
                foreach (Transform child in g.transform.children.ToList())
                {
                    DestroyImmediate(child.gameObject, allowDestroyingAssets);
                }
                foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().Where(b => b.awoken))
                {
                    Engine.Send(b, "OnDestroy");
                }
                g.transform.SetParent(null, false);
                Engine.roots.Remove(g.transform);
                g.components.ForEach(c => c.destroyed = true);
            }
            // A component destroyed on its own is only marked: it stays in its GameObject's
            // component list, so GetComponent can still return it (equal to null), and it gets no
            // OnDestroy, whereas Unity removes it and calls OnDestroy.
            obj.destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return GameObject.ActiveInScene().SelectMany(x => x.components).OfType<T>().FirstOrDefault();
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active = true;

        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform, where Unity gives an object made this way a plain
            // Transform; a cast to RectTransform works on any object here.
            RectTransform t = new RectTransform();
            t.go = this;
            components.Add(t);
            if (!isAsset)
            {
                Engine.roots.Add(t);
            }
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && (transform.parentT is null || transform.parentT.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// No OnEnable or OnDisable is sent, here or elsewhere in this stub; activating only wakes
        /// behaviours that have not yet had Awake.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
            if (value)
            {
                Engine.AwakeAll(this);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour b && Engine.suspendAwake == 0 && !isAsset && activeInHierarchy)
            {
                b.awoken = true;
                Engine.Send(b, "Awake");
            }
            return c;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        /// <summary>This object's or an active descendant's component.</summary>
        public T GetComponentInChildren<T>()
        {
            return Active().SelectMany(g => g.components).OfType<T>().FirstOrDefault();
        }

        /// <summary>This object, if active, and its active descendants, depth first.</summary>
        internal IEnumerable<GameObject> Active()
        {
            if (!active)
            {
                yield break;
            }
            yield return this;
            foreach (Transform child in transform.children.ToList())
            {
                foreach (GameObject g in child.gameObject.Active())
                {
                    yield return g;
                }
            }
        }

        internal static IEnumerable<GameObject> ActiveInScene()
        {
            return Engine.roots.ToList().SelectMany(t => t.gameObject.Active());
        }

        public static GameObject Find(string name)
        {
            return ActiveInScene().FirstOrDefault(g => g.name == name);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return ActiveInScene().Where(g => g.tag == tag).ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject
        {
            get { return go; }
        }

        public Transform transform
        {
            get { return go.transform; }
        }

        public T GetComponent<T>()
        {
            return go.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return go.GetComponentInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;

        public bool isActiveAndEnabled
        {
            get { return enabled && go.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        /// <summary>Runs to the first yield now, then one step a frame.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.StartRoutine(this, routine);
        }
    }

    public class Transform : Component
    {
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent
        {
            get { return parentT; }
        }

        public Vector3 lossyScale
        {
            get { return parentT is null ? localScale : Vector3.Scale(parentT.lossyScale, localScale); }
        }

        /// <summary>
        /// The stub has no rotation: world position is the parent's plus the local position scaled
        /// by the parent's lossy scale, so a parent at (540, 960) scaled 0.5 puts a child at local
        /// y -100 at world y 910.
        /// </summary>
        public Vector3 position
        {
            get { return parentT is null ? localPosition : parentT.position + Vector3.Scale(parentT.lossyScale, localPosition); }
            set
            {
                if (parentT is null)
                {
                    localPosition = value;
                }
                else
                {
                    Vector3 d = value - parentT.position;
                    Vector3 s = parentT.lossyScale;
                    localPosition = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
                }
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        List<Transform> Siblings()
        {
            return parentT is null ? Engine.roots : parentT.children;
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 world = position;
            Siblings().Remove(this);
            parentT = p;
            if (p != null || !gameObject.isAsset)
            {
                Siblings().Add(this);
            }
            if (worldPositionStays)
            {
                position = world;
            }
        }

        /// <summary>The direct child of that name, inactive ones too.</summary>
        public Transform Find(string n)
        {
            // Only a direct child is found and the name is compared whole; Unity's Find also walks
            // a path such as "a/b".
            return children.FirstOrDefault(c => c.gameObject.name == n);
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public int GetSiblingIndex()
        {
            return Siblings().IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> siblings = Siblings();
            siblings.Remove(this);
            siblings.Insert(Math.Min(Math.Max(index, 0), siblings.Count), this);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class Canvas : Behaviour
    {
        /// <summary>
        /// Only a stored value here: Unity scales a screen-space canvas by it, so Scenes.Fit sets
        /// the transform's scale itself.
        /// </summary>
        public float scaleFactor = 1f;
    }

    public enum QueueMode
    {
        CompleteOthers,
        PlayNow
    }

    public enum PlayMode
    {
        StopSameLayer,
        StopAll
    }

    public class Animation : Behaviour
    {
        /// <summary>Nothing is drawn: the clip that plays is printed.</summary>
        public void PlayQueued(string animation, QueueMode queue, PlayMode mode)
        {
            Console.WriteLine("[animation] " + gameObject.name + " plays " + animation);
        }
    }

    public class WaitForSecondsRealtime
    {
        public float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z = 0f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 Scale(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black { get { return new Color(0f, 0f, 0f); } }
        public static Color white { get { return new Color(1f, 1f, 1f); } }
        public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f); } }
        public static Color grey { get { return gray; } }
        public static Color red { get { return new Color(1f, 0f, 0f); } }
        public static Color green { get { return new Color(0f, 1f, 0f); } }
        public static Color blue { get { return new Color(0f, 0f, 1f); } }
        public static Color yellow { get { return new Color(1f, 0.92156863f, 0.015686275f); } }
        public static Color cyan { get { return new Color(0f, 1f, 1f); } }
        public static Color magenta { get { return new Color(1f, 0f, 1f); } }

        public override string ToString()
        {
            // Prints #RRGGBB without alpha, where Unity prints RGBA with decimal channels; yellow
            // gives #FFEB04, as 0.92156863 × 255 rounds to 235 (EB) and 0.015686275 × 255 to 4.
            return "#" + string.Concat(new[] { r, g, b }.Select(c => ((int)Math.Round(Math.Clamp(c, 0f, 1f) * 255)).ToString("X2")));
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Mathf
    {
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static int Max(int a, int b) { return Math.Max(a, b); }
        public static float Clamp01(float value) { return Math.Clamp(value, 0f, 1f); }
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        /// <summary>An integer from min up to, not including, max.</summary>
        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }
    }

    /// <summary>The window or device; the host sets its size.</summary>
    public static class Screen
    {
        /// <summary>
        /// Settable fields defaulting to 1080x1920 at 440 dpi; in Unity they are read-only and set
        /// by the window or device.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
        public static float dpi = 440f;

        public static Resolution currentResolution
        {
            get { return new Resolution { width = width, height = height }; }
        }
    }

    /// <summary>
    /// Kept in one JSON file that lasts between runs: PLAYERPREFS_PATH names it, else
    /// EncounterTracker/PlayerPrefs.json in the user's local application data folder.
    /// </summary>
    public static class PlayerPrefs
    {
        public static string path = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EncounterTracker", "PlayerPrefs.json");
        static Dictionary<string, string> values;
        static string loadedFrom;

        static Dictionary<string, string> Values()
        {
            // A changed path reads that file afresh, so values set but not saved under the old
            // path are dropped.
            if (loadedFrom != path)
            {
                loadedFrom = path;
                values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
            }
            return values;
        }

        public static string GetString(string key)
        {
            return Values().TryGetValue(key, out string value) ? value : "";
        }

        public static void SetString(string key, string value)
        {
            // Kept in memory until Save; Unity also writes preferences to disk when the
            // application quits, which Quit here does not.
            Values()[key] = value;
        }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonSerializer.Serialize(Values()));
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Application
    {
        /// <summary>Not a Unity API: set by Quit, so that the host ends.</summary>
        public static bool hasQuit;

        public static void Quit()
        {
            hasQuit = true;
        }

        /// <summary>Nothing is fetched: the address is printed.</summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("[open url] " + url);
        }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// A plain string, not the system clipboard; Program prints it when it changes.
        /// </summary>
        public static string systemCopyBuffer = "";
    }

    public static class Resources
    {
        /// <summary>
        /// Does nothing here; in Unity it frees assets that nothing refers to.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }
    }

    public class Texture : Object
    {
        internal int w;
        internal int h;
        internal byte[] pixels;

        internal Texture(int width, int height)
        {
            Resize(width, height, new byte[width * height * 4]);
        }

        internal void Resize(int width, int height, byte[] rgba)
        {
            w = width;
            h = height;
            pixels = rgba;
        }

        public int width
        {
            get { return w; }
        }

        public int height
        {
            get { return h; }
        }

        /// <summary>
        /// Copies width x height pixels of source, from (fromX, fromY), to (toX, toY), scaled by
        /// nearest neighbour from the source's full size when scale is set.
        /// </summary>
        internal void CopyFrom(Texture source, int fromX, int fromY, int width, int height, int toX, int toY, bool scale = false)
        {
            for (int y = 0; y < height && toY + y < h; y++)
            {
                for (int x = 0; x < width && toX + x < w; x++)
                {
                    int sx = scale ? x * source.w / width : fromX + x;
                    int sy = scale ? y * source.h / height : fromY + y;
                    if (sx < source.w && sy < source.h)
                    {
                        Array.Copy(source.pixels, (sy * source.w + sx) * 4, pixels, ((toY + y) * w + toX + x) * 4, 4);
                    }
                }
            }
        }
    }

    /// <summary>Pixels in memory; PNG and JPEG handed on to StbImageSharp and StbImageWriteSharp.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : base(width, height)
        {
        }

        /// <summary>Decodes PNG or JPEG data and takes its size; false, and unchanged, otherwise.</summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                ImageResult image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                Resize(image.Width, image.Height, image.Data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public byte[] EncodeToJPG(int quality)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(pixels, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
                return stream.ToArray();
            }
        }

        /// <summary>Copies the rectangle of the active render texture to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            CopyFrom(RenderTexture.active, (int)source.x, (int)source.y, (int)source.width, (int)source.height, destX, destY);
        }

        /// <summary>
        /// Empty: the pixels stay in the managed array, whereas Unity's Apply uploads changed
        /// pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }
    }

    public enum RenderTextureFormat
    {
        Default
    }

    public enum RenderTextureReadWrite
    {
        Default,
        Linear
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        RenderTexture(int width, int height) : base(width, height)
        {
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            // Depth, format and colour space are ignored and each call makes a new texture; Unity
            // may hand back one released earlier from its pool.
            return new RenderTexture(width, height);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            Object.DestroyImmediate(temp);
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            // Nearest neighbour with no filtering, unlike Unity's GPU copy: a 64-wide source
            // blitted into 32 columns reads source column 20 for column 10.
            dest.CopyFrom(source, 0, 0, dest.width, dest.height, 0, 0, true);
        }
    }

    /// <summary>Reads file:// addresses from disk; nothing else is fetched.</summary>
    public class WWW : IDisposable
    {
        byte[] bytes = new byte[0];

        /// <summary>Null once the file is read; what went wrong otherwise.</summary>
        public string error;

        public WWW(string url)
        {
            // Any other scheme gives a null path, which File.Exists reports as absent, so an http
            // address ends with error set instead of being fetched.
            string path = url.StartsWith("file://") ? url.Substring("file://".Length) : null;
            if (File.Exists(path))
            {
                bytes = File.ReadAllBytes(path);
            }
            else
            {
                error = "no file at " + url;
            }
        }

        public void Dispose()
        {
            bytes = new byte[0];
        }

        public void LoadImageIntoTexture(Texture2D tex)
        {
            tex.LoadImage(bytes);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The scene the host registered under that name replaces this one next frame.</summary>
        public static void LoadScene(string sceneName)
        {
            // An unknown name throws here; Unity logs an error and loads nothing.
            Engine.LoadPending(sceneName);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }
}
