// Stand-in for the Unity engine, the host program that loads these scripts; Unity is not to be had
// here and is not rebuilt. It holds only the members that src/ and example/ call: the object tree,
// the lifecycle (Awake, Start, Update), coroutines on a clock of 1/60 s frames, scene loading,
// PlayerPrefs in memory, Resources and Input. Rendering, layout, particles, animation and sound
// are not rebuilt: Animator and Animation keep the last trigger or clip, and
// AudioSource.PlayClipAtPoint keeps the names of the clips played. Engine is the host's side.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The host's side of the stand-in: scenes, assets, key presses and the frames.</summary>
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static Dictionary<string, Object> assets = new Dictionary<string, Object>();
        internal static Dictionary<KeyCode, int> keys = new Dictionary<KeyCode, int>();
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string pendingScene;
        internal static bool building = true;
        internal static int frame;
        internal static double time => frame / 60.0;

        /// <summary>SceneManager.LoadScene(name) builds the scene again with this.</summary>
        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>Resources.Load(path) returns this asset; a GameObject leaves the scene as a prefab.</summary>
        public static void RegisterAsset(string path, Object asset)
        {
            assets[path] = asset;
            if (asset is GameObject prefab)
            {
                foreach (var go in prefab.Tree()) objects.Remove(go);
            }
        }

        /// <summary>Holds the key down for the next frames, one unless said; it goes down on the first.</summary>
        public static void Press(KeyCode key, int frames = 1)
        {
            keys[key] = frames;
            keysDown.Add(key);
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds * 60); i++) Frame();
        }

        /// <summary>
        /// Each frame calls only Awake, Start and Update, then steps coroutines. Unlike Unity, it
        /// never calls OnEnable, OnDisable, LateUpdate or OnDestroy, and time always advances 1/60
        /// s per frame whatever Application.targetFrameRate says.
        /// </summary>
        public static void Frame()
        {
            if (pendingScene != null)
            {
                foreach (var go in objects.ToArray())
                {
                    if (!go.Root().kept) Object.Destroy(go);
                }
                building = true;
                scenes[pendingScene]();
                pendingScene = null;
                building = false;
            }
            frame++;
            var live = objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
            foreach (var b in live) b.Wake();
            foreach (var b in live.Where(b => b && b.enabled && !b.started))
            {
                b.started = true;
                b.Call("Start");
            }
            foreach (var b in live.Where(b => b && b.enabled && b.gameObject.activeInHierarchy)) b.Call("Update");
            foreach (var c in coroutines.ToArray()) c.Step();
            keysDown.Clear();
            foreach (var key in keys.Keys.ToList())
            {
                if (--keys[key] == 0) keys.Remove(key);
            }
        }

        internal static void Wake(GameObject go)
        {
            if (building) return;
            foreach (var b in go.Tree().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList()) b.Wake();
        }
    }

    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>A copy of the prefab's tree with its components' field values.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            var go = Copy(original, parent);
            Engine.Wake(go);
            return go;
        }

        static GameObject Copy(GameObject original, Transform parent)
        {
            var go = new GameObject(original.name + "(Clone)");
            go.activeSelf = original.activeSelf;
            go.transform.SetParent(parent);
            go.transform.localPosition = original.transform.localPosition;
            foreach (var c in original.components.Where(c => !(c is Transform))) go.components.Add(c.CopyTo(go));
            foreach (var child in original.transform.children) Copy(child.gameObject, go.transform);
            return go;
        }

        /// <summary>
        /// Takes effect at once, unlike Unity, which delays destruction until after the current
        /// Update loop. A component passed here is ignored, whereas Unity removes it.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!(obj is GameObject go) || go.destroyed) return;
            foreach (var g in go.Tree().ToList())
            {
                g.destroyed = true;
                g.components.ForEach(c => c.destroyed = true);
                Engine.objects.Remove(g);
            }
            go.transform.parent?.children.Remove(go.transform);
        }

        /// <summary>
        /// Keeps the whole root tree of any object it is given and throws for a component. Unity
        /// accepts a component and works only on root objects.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).Root().kept = true;
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool kept;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new RectTransform();
            Attach(transform);
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag. Awake for a newly active object waits for the next frame's pass,
        /// whereas Unity runs it inside SetActive.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            Attach(c);
            // While a scene is being built, Awake is left to the frame loop; Unity's AddComponent
            // runs Awake at once on an active object.
            if (c is MonoBehaviour b && !Engine.building) b.Wake();
            return c;
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        internal GameObject Root() => transform.parent == null ? this : transform.parent.gameObject.Root();

        internal IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.children.SelectMany(t => t.gameObject.Tree()));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal Component CopyTo(GameObject go)
        {
            var c = (Component)MemberwiseClone();
            c.gameObject = go;
            return c;
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;

        public Vector3 position
        {
            // World position here is only the sum of local positions; the rotation and scale that
            // Unity applies do not exist.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p)
        {
            var world = position;
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            position = world;
        }

        public int GetSiblingIndex() => parent.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            parent.children.Remove(this);
            parent.children.Insert(index, this);
        }
    }

    public class RectTransform : Transform { }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(c);
            c.Step();
            return c;
        }

        /// <summary>Stops this behaviour's own coroutines; a running one stops at its next yield.</summary>
        public void StopAllCoroutines()
        {
            foreach (var c in Engine.coroutines.Where(c => ReferenceEquals(c.owner, this))) c.stopped = true;
        }

        internal void Wake()
        {
            if (awoken || !this || !gameObject.activeInHierarchy) return;
            awoken = true;
            Call("Awake");
        }

        internal void Call(string method)
        {
            var m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            m?.Invoke(this, null);
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool stopped;
        int resumeFrame;
        double resumeTime;

        /// <summary>Runs to the next yield once its wait is over: null waits a frame, WaitForSeconds game time.</summary>
        internal void Step()
        {
            // A coroutine ends only when it is stopped or its owner is destroyed. Unity also stops
            // it when the owner's GameObject is deactivated.
            if (stopped || !owner)
            {
                Engine.coroutines.Remove(this);
                return;
            }
            if (Engine.frame < resumeFrame || Engine.time < resumeTime) return;
            if (!routine.MoveNext() || stopped)
            {
                Engine.coroutines.Remove(this);
                return;
            }
            resumeFrame = Engine.frame + 1;
            resumeTime = routine.Current is WaitForSeconds wait ? Engine.time + wait.seconds : 0;
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class HideInInspector : Attribute { }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class ParticleSystem : Component
    {
        public MainModule main;
        public ShapeModule shape;

        public struct MainModule
        {
            public float startSize, startSpeed;
        }

        public struct ShapeModule
        {
            public float radius;
        }
    }

    public class Animator : Behaviour
    {
        public string state;

        public void SetTrigger(string name) => state = name;

        public void Play(string stateName) => state = stateName;
    }

    public class Animation : Behaviour
    {
        public string clip;

        public void Play(string animation) => clip = animation;
    }

    public class AudioSource : Behaviour
    {
        public static List<string> played = new List<string>();

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) => played.Add(clip.name);
    }

    public static class Resources
    {
        /// <summary>The asset the host registered under the path, else a blank placeholder named after it.</summary>
        public static T Load<T>(string path) where T : Object, new()
        {
            // A missing path creates and registers a blank placeholder, where Unity returns null.
            if (!Engine.assets.TryGetValue(path, out var asset))
            {
                Engine.RegisterAsset(path, asset = new T { name = path });
            }
            return asset as T;
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Only int values are stored, and only in memory, so they are lost when the process ends;
        /// Unity saves them.
        /// </summary>
        static Dictionary<string, int> ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0) => ints.TryGetValue(key, out var v) ? v : defaultValue;

        public static void SetInt(string key, int value) => ints[key] = value;

        public static bool HasKey(string key) => ints.ContainsKey(key);

        public static void DeleteAll() => ints.Clear();
    }

    public enum KeyCode { Escape, UpArrow, DownArrow, RightArrow, LeftArrow }

    public static class Input
    {
        public static Vector3 mousePosition;

        public static bool GetKey(KeyCode key) => Engine.keys.ContainsKey(key);

        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
    }

    public static class Application
    {
        public static int targetFrameRate;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed size, unlike Unity, which reports the real screen.
        /// </summary>
        public static int width = 1080, height = 1920;
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static void InitState(int seed) => random = new System.Random(seed);

        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Mathf
    {
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }

        public static Color white => new Color(1, 1, 1);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x; this.y = y;
        }

        public static Vector2 right => new Vector2(1, 0);

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);

        /// <summary>The unsigned angle in degrees, 0 to 180.</summary>
        public static float Angle(Vector2 from, Vector2 to)
        {
            double d = Math.Sqrt((from.x * from.x + from.y * from.y) * (to.x * to.x + to.y * to.y));
            return d == 0 ? 0 : (float)(Math.Acos(Math.Clamp((from.x * to.x + from.y * to.y) / d, -1, 1)) * 180 / Math.PI);
        }

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x; this.y = y; this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static float Distance(Vector3 a, Vector3 b)
        {
            var d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
    }

    public class GridLayoutGroup : Behaviour
    {
        public Vector2 cellSize;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>On the next frame the scene's objects go, but those kept by DontDestroyOnLoad, and the scene is built again.</summary>
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
    }
}
