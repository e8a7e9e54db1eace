// A plain stand-in for the Unity engine, not the engine: objects, components, the scene and its
// frame loop, coroutines, time, input, random numbers and the log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // As in Unity, a destroyed object compares equal to null.
        static bool Gone(Object o) => o is null || o.destroyed || o is Component c && c.gameObject.destroyed;
        public static bool operator ==(Object a, Object b) => Gone(a) || Gone(b) ? Gone(a) && Gone(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();

        // Copies the object with its children and components; references to the original's own
        // parts point at the copy's parts.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject root = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            foreach (Transform t in root.transform.Subtree()) {
                map[t.gameObject] = (Object)t.gameObject.MemberwiseClone();
                foreach (Component c in t.gameObject.components) map[c] = (Object)c.MemberwiseClone();
            }
            foreach (Object copy in map.Values) {
                for (Type type = copy.GetType(); type != typeof(Object); type = type.BaseType)
                    foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(copy, Remap(f.GetValue(copy), map));
                // Copies get Awake and Start at the next Engine.Frame, unlike Unity, which calls
                // Awake inside Instantiate.
                if (copy is MonoBehaviour b) { b.started = false; b.routines = new List<Routine>(); }
                if (copy is GameObject g) Engine.objects.Add(g);
            }
            var top = (GameObject)map[root];
            top.name = root.name + "(Clone)";
            top.transform.parent = null;
            top.transform.position = position;
            top.transform.rotation = rotation;
            return (T)map[original];
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
            Type e = value?.GetType().GetElementType() ?? value?.GetType().GetGenericArguments().FirstOrDefault();
            if (value is IList && e != null && typeof(Object).IsAssignableFrom(e)) {
                IList copy = value is Array a ? (IList)a.Clone() : (IList)Activator.CreateInstance(value.GetType(), value);
                for (int i = 0; i < copy.Count; i++) copy[i] = Remap(copy[i], map);
                return copy;
            }
            return value;
        }

        // Gone at the end of the frame, with its children.
        public static void Destroy(Object obj) => Engine.doomed.Add((GameObject)obj);
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public Transform transform;
        internal List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.objects.Where(g => !g.destroyed && g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);
        internal Transform parent;
        internal List<Transform> children = new List<Transform>();

        public Transform GetChild(int index) => children[index];

        // Keeps the local values, as Unity does with worldPositionStays false.
        public void SetParent(Transform p, bool worldPositionStays)
        {
            // worldPositionStays is never read, so true acts like false too; Unity keeps the world
            // position when it is true.
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        public Vector3 position {
            get => parent is null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent is null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation {
            get => parent is null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent is null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(localScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        internal IEnumerable<Transform> Subtree() => children.SelectMany(c => c.Subtree()).Prepend(this);
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal List<Routine> routines = new List<Routine>();

        // Runs the routine at once up to its first yield.
        public void StartCoroutine(IEnumerator routine)
        {
            var r = new Routine { body = routine, owner = this };
            routines.Add(r);
            r.Step();
        }
    }

    public class ScriptableObject : Object { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class HideInInspector : Attribute { }

    public class YieldInstruction { }
    public class WaitForFixedUpdate : YieldInstruction { }
    public class WaitForEndOfFrame : YieldInstruction { }
    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    class Routine
    {
        internal IEnumerator body;
        internal MonoBehaviour owner;
        internal int phase;
        internal float until;

        internal void Step()
        {
            if (!body.MoveNext()) { owner.routines.Remove(this); return; }
            phase = Engine.phase;
            until = body.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
        }

        // 0: null and WaitForSeconds (after Update), 1: WaitForFixedUpdate, 2: WaitForEndOfFrame.
        internal int Kind => body.Current is WaitForFixedUpdate ? 1 : body.Current is WaitForEndOfFrame ? 2 : 0;
    }

    // Stand-in only: the engine's frame loop, driven by the example.
    public static class Engine
    {
        public static List<GameObject> objects = new List<GameObject>();
        internal static List<GameObject> doomed = new List<GameObject>();
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static string activeScene, pendingScene;
        internal static int phase;
        public static int frame;

        public static void Register(string scene, Action build) => scenes[scene] = build;

        // A fresh start of the program: time, input and frame count from zero, then the scene.
        public static void Start(string scene)
        {
            frame = 0;
            Time.time = 0;
            Time.timeScale = 1;
            Input.Next(new KeyCode[0]);
            Load(scene);
        }

        public static void Load(string scene)
        {
            foreach (GameObject g in objects) g.destroyed = true;
            objects.Clear();
            activeScene = scene;
            scenes[scene]();
        }

        // Keeps an object and its children out of the scene: not updated, not found, not hit.
        public static void Prefab(GameObject g)
        {
            foreach (Transform t in g.transform.Subtree()) objects.Remove(t.gameObject);
        }

        static IEnumerable<T> All<T>() => objects.ToArray().Where(g => !g.destroyed).SelectMany(g => g.components.OfType<T>().ToArray());

        // Calls the method on every started script, or on every script of the scene.
        public static void Call(string method, bool startedOnly = true)
        {
            foreach (MonoBehaviour b in All<MonoBehaviour>().Where(b => b.started || !startedOnly).ToArray()) Call(b, method);
        }

        static void Call(MonoBehaviour b, string method)
        {
            var key = (b.GetType(), method);
            if (!methods.TryGetValue(key, out MethodInfo m))
                methods[key] = m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            m?.Invoke(b, null);
        }

        static void Resume(int kind)
        {
            foreach (Routine r in All<MonoBehaviour>().SelectMany(b => b.routines.ToArray()).ToArray())
                if (r.Kind == kind && r.phase < phase && Time.time >= r.until) r.Step();
        }

        public static void Frame(IEnumerable<KeyCode> keys)
        {
            Input.Next(keys);
            frame++;
            Time.unscaledDeltaTime = 1 / 60f;
            Time.deltaTime = Time.unscaledDeltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            foreach (MonoBehaviour b in All<MonoBehaviour>().Where(b => !b.started)) {
                b.started = true;
                Call(b, "Awake");
                Call(b, "Start");
            }
            phase++;
            // FixedUpdate runs exactly once per frame with Time.deltaTime as its step, unlike
            // Unity, whose fixed step is independent of the frame rate and may run zero or several
            // times a frame.
            Call("FixedUpdate");
            foreach (Rigidbody2D rb in All<Rigidbody2D>()) rb.transform.position += (Vector3)rb.velocity * Time.deltaTime;
            Resume(1);
            phase++;
            Call("Update");
            Resume(0);
            Call("LateUpdate");
            foreach (ParticleSystem ps in All<ParticleSystem>()) ps.time += Time.deltaTime;
            phase++;
            Resume(2);
            foreach (GameObject g in doomed)
                foreach (Transform t in g.transform.Subtree()) {
                    t.gameObject.destroyed = true;
                    objects.Remove(t.gameObject);
                }
            doomed.Clear();
            if (pendingScene != null) {
                Load(pendingScene);
                pendingScene = null;
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale = 1;
    }

    public enum KeyCode { None, UpArrow, LeftArrow, RightArrow, LeftControl, C, R, V, X, Z }

    public static class Input
    {
        static HashSet<KeyCode> now = new HashSet<KeyCode>(), before = now;

        internal static void Next(IEnumerable<KeyCode> keys)
        {
            before = now;
            now = new HashSet<KeyCode>(keys);
        }

        public static bool GetKey(KeyCode key) => now.Contains(key);
        public static bool GetKeyDown(KeyCode key) => now.Contains(key) && !before.Contains(key);
        /// <summary>
        /// Only "Horizontal" is read here, and only from the arrow keys; every other axis gives 0.
        /// In Unity, axes come from the Input Manager settings.
        /// </summary>
        public static float GetAxisRaw(string axis) => axis == "Horizontal" ? (GetKey(KeyCode.RightArrow) ? 1 : 0) - (GetKey(KeyCode.LeftArrow) ? 1 : 0) : 0;
    }

    public static class Random
    {
        static System.Random rng = new System.Random();
        public static void InitState(int seed) => rng = new System.Random(seed);
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
        public static float value => (float)rng.NextDouble();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name; }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
        // Rebuilt at the end of the frame.
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
    }
}
