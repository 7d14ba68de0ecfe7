// Stand-in for the Unity engine: not Unity, only the members that the game's scripts and the example call.
// One Engine is one running copy of the game (one player's machine); every static works on Engine.Current.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Engine
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        public static readonly Dictionary<string, Func<GameObject>> Prefabs = new Dictionary<string, Func<GameObject>>();
        public static Action<Engine> NetworkDispatch;
        // The scripts' own statics (a scene singleton's Instance) live once per machine: they follow Current.
        static readonly HashSet<FieldInfo> scriptStatics = new HashSet<FieldInfo>();
        static Engine current;

        public readonly string name;
        public string scene;
        internal string pendingScene;
        internal float time;
        internal readonly List<GameObject> objects = new List<GameObject>();
        internal readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>();
        readonly List<(MonoBehaviour owner, IEnumerator routine, float until)> coroutines = new List<(MonoBehaviour, IEnumerator, float)>();
        readonly Dictionary<FieldInfo, object> statics = new Dictionary<FieldInfo, object>();
        Dictionary<string, string> prefs;

        public Engine(string name) { this.name = name; }

        public static Engine Current
        {
            get { return current; }
            set
            {
                if (value == current) return;
                foreach (var f in scriptStatics) { if (current != null) current.statics[f] = f.GetValue(null); f.SetValue(null, value?.statics.GetValueOrDefault(f)); }
                current = value;
            }
        }

        internal bool Loading => pendingScene != null;
        public void Hold(string key) { held.Add(key); down.Add(key); }
        public void Release(string key) => held.Remove(key);

        internal string PrefsFile => Path.Combine(AppContext.BaseDirectory, name + ".prefs");
        internal Dictionary<string, string> Prefs => prefs ??= File.Exists(PrefsFile)
            ? File.ReadAllLines(PrefsFile).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        // One 0.02 s step: network, Start, FixedUpdate, physics, Update, coroutines, then a pending scene load.
        public void Frame()
        {
            Current = this;
            time += Time.deltaTime;
            Guard(() => NetworkDispatch?.Invoke(this));
            foreach (var b in Live()) if (!b.started) { b.started = true; Call(b, "Start"); }
            foreach (var b in Live()) if (b.started) Call(b, "FixedUpdate");
            Physics2D.Step();
            foreach (var b in Live()) if (b.started) Call(b, "Update");
            foreach (var c in coroutines.ToList())
            {
                if (!c.owner.gameObject.activeInHierarchy) coroutines.Remove(c);
                else if (time >= c.until) { coroutines.Remove(c); Guard(() => StartCoroutine(c.owner, c.routine)); }
            }
            if (pendingScene != null)
            {
                foreach (var o in objects) o.destroyed = true;
                objects.Clear();
                coroutines.Clear();
                scene = pendingScene;
                pendingScene = null;
                Scenes[scene]();
                Awake(null);
            }
            down.Clear();
        }

        MonoBehaviour[] Live() => Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.awoken).ToArray();

        internal static void Call(Component c, string method)
        {
            var m = c.GetType().GetMethod(method, Members);
            if (m != null && c.gameObject.activeInHierarchy) Guard(() => m.Invoke(c, null));
        }

        // As Unity does, an exception in a script is logged and the frame goes on.
        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Debug.LogError(e.ToString());
            }
        }

        internal static void Print(string line) => Console.WriteLine((current?.name ?? "") + ": " + line);

        internal static void Track(Type type)
        {
            if (type.Assembly == typeof(Engine).Assembly) return;
            foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsLiteral && !f.IsInitOnly) scriptStatics.Add(f);
        }

        internal void Awake(GameObject root)
        {
            foreach (var o in objects.ToList())
                if (o.activeInHierarchy && (root == null || o.IsUnder(root)))
                    foreach (var b in o.components.OfType<MonoBehaviour>().ToList())
                        if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
        }

        internal void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext()) coroutines.Add((owner, routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
        }
    }

    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public static T FindObjectOfType<T>() => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() =>
            Engine.Current.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToArray();

        /// <summary>
        /// This stub removes the object and its children at once and takes only a GameObject; Unity
        /// destroys at the end of the frame and also accepts components.
        /// </summary>
        public static void Destroy(GameObject root)
        {
            foreach (var o in Engine.Current.objects.Where(o => o.IsUnder(root)).ToList()) { o.destroyed = true; Engine.Current.objects.Remove(o); }
        }
    }

    public class GameObject : Object
    {
        public string tag;
        public int layer;
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        readonly Engine engine = Engine.Current;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            engine.objects.Add(this);
        }

        public GameObject gameObject => this;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        // Activating an object wakes the components that have not woken yet, its children's too.
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value) engine.Awake(this);
        }

        internal bool IsUnder(GameObject root) => this == root || (transform.parent != null && transform.parent.gameObject.IsUnder(root));

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() =>
            engine.objects.Where(o => o.activeInHierarchy && o.IsUnder(this)).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);

        /// <summary>
        /// Adding a component wakes nothing in this stub: Awake runs only on a scene load or
        /// SetActive(true), whereas Unity calls Awake at once when the object is active.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            Engine.Track(typeof(T));
            var c = new T { go = this };
            components.Add(c);
            return c;
        }

        public static GameObject Find(string name) => Engine.Current.objects.Find(o => o.name == name && o.activeInHierarchy);
        /// <summary>
        /// A tag that no object carries gives null in this stub; Unity throws for a tag that is not
        /// defined.
        /// </summary>
        public static GameObject FindWithTag(string tag) => Engine.Current.objects.Find(o => o.tag == tag && o.activeInHierarchy);
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
    }

    public class Transform : Component
    {
        /// <summary>
        /// Setting parent leaves localPosition unchanged in this stub, while Unity's parent setter
        /// keeps the world position; there is also no rotation or scale.
        /// </summary>
        public Transform parent;
        public Vector3 localPosition;

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;
        /// <summary>
        /// This stub returns nothing, and a routine that yields null or anything but WaitForSeconds
        /// can resume in the same frame, while Unity resumes it in the next one.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Current.StartCoroutine(this, routine);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public static readonly Vector3 zero = new Vector3(0, 0, 0);
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        // A critically damped spring towards target, over one frame.
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
        {
            // Unity's SmoothDamp also caps the speed and keeps the result from passing the target;
            // this stub does neither.
            float omega = 2f / smoothTime, x = omega * Time.deltaTime;
            float decay = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            Vector3 change = current - target, temp = (currentVelocity + change * omega) * Time.deltaTime;
            currentVelocity = (currentVelocity - temp * omega) * decay;
            return target + (change + temp) * decay;
        }
    }

    public struct Quaternion
    {
        public static readonly Quaternion identity = new Quaternion();
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color cyan => new Color(0, 1, 1);
        public static Color white => new Color(1, 1, 1);
    }

    public enum KeyCode { A, D, Q, Return }

    public static class Time
    {
        /// <summary>
        /// Every frame lasts exactly 0.02 s in this stub; Unity's deltaTime varies with the frame
        /// rate.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => GetKey(key.ToString().ToLower());
        public static bool GetKey(string name) => Engine.Current.held.Contains(name);
        public static bool GetKeyDown(KeyCode key) => GetKeyDown(key.ToString().ToLower());
        public static bool GetKeyDown(string name) => Engine.Current.down.Contains(name);
        /// <summary>
        /// The button name is ignored in this stub: every button is the space key.
        /// </summary>
        public static bool GetButtonDown(string button) => GetKeyDown("space");

        /// <summary>
        /// The axis name is ignored, and the value jumps straight to -1, 0 or 1 without Unity's
        /// smoothing; holding d and a together gives 0.
        /// </summary>
        public static float GetAxis(string axis) =>
            (GetKey("d") || GetKey("right") ? 1 : 0) - (GetKey("a") || GetKey("q") || GetKey("left") ? 1 : 0);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Print(message.ToString());
        public static void LogError(object message, Object context = null) => Engine.Print("Error: " + message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Engine.Print("Warning: " + string.Format(format, args));
    }

    public static class PlayerPrefs
    {
        public static bool HasKey(string key) => Engine.Current.Prefs.ContainsKey(key);
        /// <summary>
        /// A missing key throws in this stub; Unity returns an empty string.
        /// </summary>
        public static string GetString(string key) => Engine.Current.Prefs[key];

        public static void SetString(string key, string value)
        {
            var prefs = Engine.Current.Prefs;
            prefs[key] = value;
            File.WriteAllLines(Engine.Current.PrefsFile, prefs.Select(p => p.Key + "\t" + p.Value));
        }
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public class Collider2D : Component { }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size;
        internal bool Holds(Vector2 p) => Math.Abs(p.x - transform.position.x) < size.x / 2 && Math.Abs(p.y - transform.position.y) < size.y / 2;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public void AddForce(Vector2 force) { velocity.x += force.x * Time.fixedDeltaTime; velocity.y += force.y * Time.fixedDeltaTime; }
    }

    public static class Physics2D
    {
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) =>
            Object.FindObjectsOfType<BoxCollider2D>().FirstOrDefault(b =>
            {
                Vector2 c = b.transform.position;
                float dx = Math.Max(Math.Abs(point.x - c.x) - b.size.x / 2, 0), dy = Math.Max(Math.Abs(point.y - c.y) - b.size.y / 2, 0);
                return (layerMask & 1 << b.gameObject.layer) != 0 && dx * dx + dy * dy <= radius * radius;
            });

        // Gravity, then the move; a body that would end inside a box lands on its top.
        internal static void Step()
        {
            foreach (var body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                body.velocity.y -= 9.81f * Time.fixedDeltaTime;
                Vector3 p = body.transform.position + (Vector3)body.velocity * Time.fixedDeltaTime;
                foreach (var box in Object.FindObjectsOfType<BoxCollider2D>())
                    if (body.velocity.y <= 0 && box.Holds(p)) { p.y = box.transform.position.y + box.size.y / 2; body.velocity.y = 0; }
                body.transform.position = p;
            }
        }
    }

    public class Animator : Component
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && (bool)v;
    }

    public class SpriteRenderer : Component
    {
        public bool flipX;
    }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip, float volume) => Engine.Print("sound " + clip.name);
        public void Pause() => Engine.Print("pause " + gameObject.name);
    }

    // There is no Scene view: gizmos draw nothing.
    public static class Gizmos
    {
        public static Color color;
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class ExecuteInEditMode : Attribute { }
    public class Tooltip : Attribute { public Tooltip(string tooltip) { } }
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class InputField : Component
    {
        public string text = "";
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class PointerEventData { }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Takes effect at the end of the frame; a scene missing from the build loads nothing.
        public static void LoadScene(string sceneName)
        {
            if (Engine.Scenes.ContainsKey(sceneName)) Engine.Current.pendingScene = sceneName;
            else Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
        }
    }
}
