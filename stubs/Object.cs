// Stand-in for the Unity engine, not Unity's code: the objects, components and frame loop that the game's scripts run in.
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        internal static readonly List<GameObject> all = new();
        internal static readonly List<Object> doomed = new();
        const BindingFlags fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Copies the whole hierarchy; a field that points into it points to the copy, and arrays are copied too.
        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            var map = new Dictionary<Object, Object>();
            var copy = Copy(original, map);
            foreach (var o in map.Values)
                for (var type = o.GetType(); type != null; type = type.BaseType)
                    foreach (var f in type.GetFields(fields))
                        switch (f.GetValue(o))
                        {
                            case Object v when map.TryGetValue(v, out var c): f.SetValue(o, c); break;
                            case Array a: f.SetValue(o, a.Clone()); break;
                        }
            copy.name = original.name + "(Clone)";
            copy.prefab = false;
            copy.transform.SetParent(parent, false);
            return copy;
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = (GameObject)original.MemberwiseClone();
            map[original] = copy;
            all.Add(copy);
            copy.components = original.components.Select(c => (Component)(map[c] = (Component)c.MemberwiseClone())).ToList();
            copy.transform.children = original.transform.children.Select(t => Copy(t.gameObject, map).transform).ToList();
            return copy;
        }

        public static void Destroy(Object o) => doomed.Add(o);
        /// <summary>
        /// A component passed here throws on the cast, unlike Unity, which keeps the component's
        /// object.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) => ((GameObject)o).kept = true;
        public static T FindAnyObjectByType<T>() => FindObjectsByType<T>().FirstOrDefault();
        public static T[] FindObjectsByType<T>() =>
            all.Where(g => g.live).SelectMany(g => g.components).Where(c => !doomed.Contains(c)).OfType<T>().ToArray();

        // The end of a frame: what was destroyed goes, then a scene that was asked for replaces the one there is.
        internal static void EndFrame()
        {
            foreach (var o in doomed)
                if (o is Component c) c.gameObject.components.Remove(c);
                else
                {
                    var t = ((GameObject)o).transform;
                    all.RemoveAll(g => g.transform.IsChildOf(t));
                    t.parent?.children.Remove(t);
                }
            doomed.Clear();
            if (SceneManager.loading is int scene)
            {
                SceneManager.loading = null;
                all.RemoveAll(g => !g.transform.root.gameObject.kept);
                SceneManager.scenes[scene]();
            }
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new();
        internal bool kept;
        public bool prefab;  // stand-in only: a prefab stays out of the scene
        public bool activeSelf { get; private set; } = true;
        internal bool live => activeSelf && !doomed.Contains(this) && (transform.parent == null ? !prefab : transform.parent.gameObject.live);
        public Transform transform => (Transform)components[0];

        public GameObject(string name)
        {
            this.name = name;
            // Every new object gets a RectTransform here, where Unity gives a plain Transform.
            AddComponent<RectTransform>();
            all.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => activeSelf
            ? components.OfType<T>().Concat(transform.children.Select(t => t.gameObject.GetComponentInChildren<T>())).FirstOrDefault(c => c != null)
            : default;
        /// <summary>
        /// Only the flag changes: no OnEnable or OnDisable runs, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    // Stand-in only: Unity's player loop, one frame a call.
    public static class PlayerLoop
    {
        // Each waiting Start, then the input of the frame (as the event system sends it), then each Update, then the end of the frame.
        public static void Step(float deltaTime, Action input = null)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            MonoBehaviour[] waiting;
            while ((waiting = Object.FindObjectsByType<MonoBehaviour>().Where(b => !b.started).ToArray()).Length > 0)
                foreach (var b in waiting)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            if (input != null) Safely(input);
            foreach (var b in Object.FindObjectsByType<MonoBehaviour>().Where(b => b.started)) Call(b, "Update");
            Object.EndFrame();
        }

        static void Call(MonoBehaviour b, string method)
        {
            var m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null) Safely(() => m.Invoke(b, null));
        }

        // As in Unity, what a script throws is logged and the frame goes on.
        public static void Safely(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogError(e.GetBaseException()); }
        }

        // A fresh run: no objects, no time passed.
        public static void Reset()
        {
            Object.all.Clear();
            Object.doomed.Clear();
            SceneManager.loading = null;
            Application.quitRequested = false;
            Time.time = 0;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        public static readonly Dictionary<int, Action> scenes = new();  // stand-in only: what builds each scene
        internal static int? loading;
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => loading = sceneBuildIndex;
    }
}
