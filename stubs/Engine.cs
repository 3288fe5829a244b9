// Stand-in for the engine's player loop, time, input, scenes, saved preferences and application,
// with the typed commands that drive it and the one helper that sets serialized fields.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>The player loop: one frame is 1/60 s of real time.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> destroyQueue = new List<GameObject>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        private static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static bool building;
        private static int frameCount;
        private static float fixedClock;
        internal static int activeScene, pendingScene = -1;
        internal static AsyncOperation pendingOperation;

        public static void AddScene(string name, Action build) => scenes.Add((name, build));

        internal static int SceneIndex(string name) => scenes.FindIndex(s => s.name == name);

        /// <summary>Sets a field, private ones too, as the engine does when it loads a scene.</summary>
        public static void Set(object target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public |
                                                BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }
            throw new ArgumentException(target.GetType().Name + " has no field " + field);
        }

        internal static List<T> Live<T>() => objects.Where(o => o.activeInHierarchy)
            .SelectMany(o => o.components.OfType<T>())
            .Where(c => !(c is Behaviour b) || b.enabled).ToList();

        internal static void Awaken(GameObject go)
        {
            if (building || !go.activeInHierarchy)
            {
                return;
            }
            foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Call(behaviour, "Awake");
                }
            }
            foreach (Transform child in go.transform)
            {
                Awaken(child.gameObject);
            }
        }

        internal static void Call(MonoBehaviour behaviour, string method, object value = null)
        {
            var key = (behaviour.GetType(), method);
            if (!messages.TryGetValue(key, out var info))
            {
                for (var type = key.Item1; info == null && type != null; type = type.BaseType)
                {
                    info = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                           BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == method);
                }
                messages[key] = info;
            }
            try
            {
                info?.Invoke(behaviour, info.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }

        private static void Broadcast(string method)
        {
            foreach (var behaviour in Live<MonoBehaviour>())
            {
                if (behaviour.started && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                {
                    Call(behaviour, method);
                }
            }
        }

        internal static void Advance(Coroutine r)
        {
            r.frame = frameCount;
            try
            {
                if (!r.body.MoveNext())
                {
                    routines.Remove(r);
                    return;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                routines.Remove(r);
                return;
            }
            r.until = (r.body.Current as WaitUntil)?.predicate;
            r.resumeAt = Time.time + ((r.body.Current as WaitForSeconds)?.seconds ?? 0);
        }

        public static void Frame()
        {
            frameCount++;
            Time.unscaledDeltaTime = 1 / 60f;
            Time.deltaTime = Time.unscaledDeltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            if (Input.down)
            {
                foreach (var handler in Live<IPointerDownHandler>())
                {
                    handler.OnPointerDown(new PointerEventData());
                }
            }
            foreach (var behaviour in Live<MonoBehaviour>().Where(b => b.awoken && !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            for (fixedClock += Time.deltaTime; fixedClock >= Time.fixedDeltaTime - 1e-6f; fixedClock -= Time.fixedDeltaTime)
            {
                Broadcast("FixedUpdate");
            }
            Broadcast("Update");
            foreach (var r in routines.ToList())
            {
                if (r.owner.destroyed || (r.invoke == null && !r.owner.gameObject.activeInHierarchy))
                {
                    routines.Remove(r);
                }
                else if (r.frame != frameCount && Time.time >= r.resumeAt && (r.until == null || r.until()))
                {
                    if (r.invoke == null)
                    {
                        Advance(r);
                        continue;
                    }
                    routines.Remove(r);
                    Call(r.owner, r.invoke);
                }
            }
            DOTween.Step(Time.deltaTime);
            Broadcast("LateUpdate");
            EndFrame();
        }

        private static void EndFrame()
        {
            foreach (var go in destroyQueue.ToList())
            {
                Kill(go);
            }
            destroyQueue.Clear();
            Input.down = Input.up = false;
            if (pendingScene < 0)
            {
                return;
            }
            foreach (var go in objects.ToList())
            {
                Kill(go);
            }
            routines.Clear();
            DOTween.tweens.Clear();
            activeScene = pendingScene;
            pendingScene = -1;
            building = true;
            scenes[activeScene].build();
            building = false;
            if (pendingOperation != null)
            {
                pendingOperation.progress = 1;
                pendingOperation = null;
            }
            foreach (var go in objects.Where(o => o.transform.parent is null).ToList())
            {
                Awaken(go);
            }
        }

        private static void Kill(GameObject go)
        {
            if (go.destroyed)
            {
                return;
            }
            foreach (Transform child in go.transform)
            {
                Kill(child.gameObject);
            }
            foreach (var behaviour in go.components.OfType<MonoBehaviour>().Where(b => b.awoken))
            {
                Call(behaviour, "OnDestroy");
            }
            go.destroyed = true;
            go.components.ForEach(c => c.destroyed = true);
            go.transform.parent?.children.Remove(go.transform);
            objects.Remove(go);
        }

        /// <summary>Runs one typed command; false once it is quit.</summary>
        public static bool Command(string line)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length > 0 ? words[0] : "";
            string arg = words.Length > 1 ? words[1] : "";
            int frames = 1;
            switch (verb)
            {
                case "quit":
                    return false;
                case "click":
                    var button = Find<Button>(arg);
                    var toggle = Find<Toggle>(arg);
                    if (button)
                    {
                        button.onClick.Invoke();
                    }
                    else if (toggle)
                    {
                        toggle.isOn = !toggle.isOn;
                    }
                    else
                    {
                        Console.WriteLine("no button or toggle " + arg);
                    }
                    break;
                case "type":
                    var field = Find<TMP_InputField>(arg);
                    if (field)
                    {
                        field.text = words.Length > 2 ? words[2] : "";
                    }
                    else
                    {
                        Console.WriteLine("no field " + arg);
                    }
                    break;
                case "down":
                case "drag":
                case "up":
                    if (words.Length < 3 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var x) ||
                        !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                    {
                        Console.WriteLine(verb + " takes X Y");
                        break;
                    }
                    Input.mousePosition = new Vector3(x, y, 0);
                    Input.down = verb == "down";
                    Input.up = verb == "up";
                    Input.held = verb != "up";
                    break;
                case "wait":
                    if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                    {
                        Console.WriteLine("wait takes SECONDS");
                    }
                    frames = (int)Math.Round(seconds * 60);
                    break;
                case "screen":
                    Screen.List();
                    break;
                default:
                    Console.WriteLine("unknown command: " + line.Trim());
                    break;
            }
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
            return true;
        }

        /// <summary>NAME is the first active one of that name, NAME#N the Nth.</summary>
        private static T Find<T>(string name) where T : Component
        {
            var parts = name.Split('#');
            int index = parts.Length > 1 && int.TryParse(parts[1], out var n) ? n - 1 : 0;
            return Live<T>().Where(c => c.name == parts[0]).Skip(index).FirstOrDefault();
        }

        public static void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null && Command(line))
            {
            }
        }
    }

    public static class Time
    {
        public static float timeScale = 1;
        public static float fixedDeltaTime = 0.02f;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1280 x 720 here, whereas Unity reports the actual screen or window
        /// size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;

        /// <summary>Prints every active text, slider, toggle, button, filled image and drawn object.</summary>
        internal static void List()
        {
            var seen = new Dictionary<string, int>();
            var cam = Camera.main;
            foreach (var c in Engine.Live<Component>())
            {
                var (kind, value) = c switch
                {
                    Text t => ("text", ": " + t.text + Faded(t)),
                    TextMeshProUGUI t => ("text", ": " + t.text + Faded(t)),
                    TMP_InputField f => ("field", ": " + f.text),
                    Slider s => ("slider", $": {s.value:0.##} ({s.minValue:0.##}..{s.maxValue:0.##})"),
                    Toggle t => ("toggle", t.isOn ? ": on" : ": off"),
                    Button _ => ("button", ""),
                    Image i when i.type == Image.Type.Filled => ("image", $": {i.fillAmount:0.##}"),
                    MeshRenderer _ when cam => ("object", " at " + Point(cam.WorldToScreenPoint(c.transform.position))),
                    _ => (null, null)
                };
                if (kind == null)
                {
                    continue;
                }
                seen[kind + c.name] = seen.TryGetValue(kind + c.name, out var n) ? n + 1 : 1;
                Console.WriteLine($"{kind} {c.name}{(n > 0 ? "#" + (n + 1) : "")}{value}");
            }
        }

        private static string Faded(Graphic text) => text.color.a < 0.05f ? " (faded)" : "";

        private static string Point(Vector3 p) => p.z > 0 ? $"({p.x:0}, {p.y:0})" : "(behind)";
    }

    public static class Input
    {
        internal static bool down, held, up;

        public static Vector3 mousePosition { get; internal set; }
        /// <summary>
        /// Touch count is always 0 here and GetTouch always throws, whereas Unity reports real
        /// touches on touch devices.
        /// </summary>
        public static int touchCount => 0;

        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static Touch GetTouch(int index) => throw new ArgumentException("no touches");
    }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    /// <summary>Kept in playerprefs.txt in the current folder, written at each Set.</summary>
    public static class PlayerPrefs
    {
        private const string File = "playerprefs.txt";
        private static readonly Dictionary<string, string> values = System.IO.File.Exists(File)
            ? System.IO.File.ReadAllLines(File).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        public static int GetInt(string key, int defaultValue = 0) =>
            values.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) => SetString(key, value.ToString());

        public static void SetString(string key, string value)
        {
            values[key] = value;
            Save();
        }

        public static void DeleteAll()
        {
            values.Clear();
            Save();
        }

        private static void Save() => System.IO.File.WriteAllLines(File, values.Select(p => p.Key + "\t" + p.Value));
    }

    public class AsyncOperation
    {
        public float progress { get; internal set; }
    }

    public static class Application
    {
        public static int targetFrameRate;

        /// <summary>
        /// Here the URL is only printed, whereas Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("open " + url);

        public static AsyncOperation LoadLevelAsync(string name)
        {
            // Here the whole load happens at the end of the current frame and progress then jumps
            // from 0 to 1, whereas Unity loads over several frames with progress rising gradually.
            Engine.pendingScene = Engine.SceneIndex(name);
            return Engine.pendingOperation = new AsyncOperation();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => Engine.pendingScene = sceneBuildIndex;

        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.activeScene };
    }
}
