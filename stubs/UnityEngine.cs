// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Transform, MonoBehaviour) and for the player loop that sends the scripts their messages. It is
// no renderer and no physics engine; the host program (example/) drives it through Engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }

        internal Object Copy() { return (Object)MemberwiseClone(); }

        static bool Dead(Object o) { return o is null || o.destroyed; }

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b) { return ReferenceEquals(a, b) || (Dead(a) && Dead(b)); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !Dead(o); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name; }

        public static T Instantiate<T>(T original) where T : Object { return Engine.Clone(original, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return Engine.Clone(original, position, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Engine.Clone(original, null, parent); }
        public static void Destroy(Object obj, float t = 0f) { Engine.Destroy(obj, t); }
        public static void DontDestroyOnLoad(Object target) { Engine.KeepOnLoad(target); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool asset, keep, active = true;
        public int layer;

        public GameObject(string name = "GameObject", params Type[] types) : this(name, false, types) { }

        internal GameObject(string name, bool asset, Type[] types)
        {
            this.name = name;
            this.asset = asset;
            if (types == null)
                return;
            Add(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            if (!asset)
                Engine.scene.Add(this);
            foreach (var type in types.Where(t => t != typeof(RectTransform) && t != typeof(Transform)))
                AddComponent(type);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        internal void Add(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(required.type) == null)
                    AddComponent(required.type);
            var component = (Component)Activator.CreateInstance(type, true);
            Engine.FillSerializedLists(component);
            Add(component);
            if (!asset && component is MonoBehaviour behaviour)
                Engine.Awaken(behaviour);
            return component;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }

        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (var child in transform.children.ToList())
                foreach (var g in child.gameObject.Tree())
                    yield return g;
        }

        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return Tree().SelectMany(g => g.components).Where(c => !c.destroyed).OfType<T>().ToArray(); }

        /// <summary>
        /// Only the flag changes here; Unity also sends OnEnable or OnDisable to the object's
        /// behaviours when SetActive changes its state.
        /// </summary>
        public void SetActive(bool value) { active = value; }

        /// <summary>
        /// Matching is by whole name only; Unity's Find also takes a slash-separated path through
        /// the hierarchy.
        /// </summary>
        public static GameObject Find(string name) { return Engine.scene.FirstOrDefault(g => !g.destroyed && g.name == name && g.activeInHierarchy); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field in this stub: setting it sends no OnEnable or OnDisable, unlike Unity's
        /// enabled property.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public void Invoke(string methodName, float time) { Engine.Schedule(this, methodName, time, 0f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.Schedule(this, methodName, time, repeatRate); }
        public bool IsInvoking(string methodName) { return Engine.invokes.Any(i => ReferenceEquals(i.Target, this) && i.Method == methodName); }
        public void CancelInvoke(string methodName) { Engine.invokes.RemoveAll(i => ReferenceEquals(i.Target, this) && i.Method == methodName); }
    }

    /// <summary>Children move with their parent: the world position is the parent's plus the local one.</summary>
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return parentTransform; } }

        public Vector3 position
        {
            // Only positions add up here; Unity's world position also applies the parents'
            // rotation and scale.
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var world = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
                position = world;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        /// <summary>
        /// Here the same as localPosition; in Unity it is measured from the anchors' reference
        /// point.
        /// </summary>
        public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = value; } }
    }

    public static class RectTransformUtility
    {
        /// <summary>The rect is in screen pixels around its position; one scaled to 0 contains nothing.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            Vector2 centre = rect.position;
            float halfWidth = rect.sizeDelta.x * rect.localScale.x / 2, halfHeight = rect.sizeDelta.y * rect.localScale.y / 2;
            // The rect is taken as centred on its position, so its pivot plays no part, unlike
            // Unity, which places the rect by its pivot.
            return halfWidth > 0 && halfHeight > 0
                && Math.Abs(screenPoint.x - centre.x) <= halfWidth && Math.Abs(screenPoint.y - centre.y) <= halfHeight;
        }
    }

    /// <summary>
    /// The player loop, driven by the host: builds scenes through SceneBuilder, runs frames of
    /// 0.02 s, sends messages, runs invokes and destroys, and hands on application events.
    /// </summary>
    public static class Engine
    {
        internal class Invocation
        {
            public MonoBehaviour Target;
            public string Method;
            public float Due, Repeat;
        }

        public static Action<int> SceneBuilder;
        public static int CurrentScene { get; private set; } = -1;
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, GameObject> resources = new Dictionary<string, GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static List<MonoBehaviour> pendingAwake;
        static bool inFrame;
        static int? pendingScene;

        /// <summary>The live objects of the scene, in the order they were made.</summary>
        public static IEnumerable<GameObject> Objects { get { return scene.Where(g => !g.destroyed).ToList(); } }

        /// <summary>A prefab: an asset that gets no messages; only its clones live in the scene.</summary>
        public static GameObject Prefab(string name, params Type[] types) { return new GameObject(name, true, types); }

        public static void Register(string path, GameObject prefab) { resources[path] = prefab; }

        internal static T Load<T>(string path) where T : Object
        {
            if (!resources.TryGetValue(path, out var prefab))
                return null;
            return prefab as T ?? prefab.GetComponent<T>();
        }

        public static Component FindComponent(Type type)
        {
            return Objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            return Objects.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
        }

        static bool Live(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        public static void Frame()
        {
            inFrame = true;
            Time.time += Time.deltaTime;
            var behaviours = Behaviours().Where(Live).ToList();
            foreach (var b in behaviours)
                if (!b.started && Live(b))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            // FixedUpdate runs exactly once per frame here, while Unity runs it on its own fixed
            // step, zero or more times a frame.
            foreach (var b in behaviours)
                if (Live(b))
                    Send(b, "FixedUpdate");
            foreach (var b in behaviours)
                if (Live(b))
                    Send(b, "Update");
            foreach (var call in invokes.Where(i => i.Due <= Time.time + 0.0001f).ToList())
            {
                if (call.Repeat > 0)
                    call.Due += call.Repeat;
                else
                    invokes.Remove(call);
                if (!call.Target.destroyed)
                    Call(call.Target, call.Method);
            }
            foreach (var pair in doomed.Where(p => p.Value <= Time.time + 0.0001f).ToList())
            {
                doomed.Remove(pair);
                DestroyNow(pair.Key);
            }
            inFrame = false;
            if (pendingScene is int next)
            {
                pendingScene = null;
                LoadScene(next);
            }
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / Time.deltaTime); i++)
                Frame();
        }

        /// <summary>The current scene's objects are destroyed, but those kept on load; then the host builds scene n.</summary>
        public static void LoadScene(int n)
        {
            if (inFrame)
            {
                pendingScene = n;
                return;
            }
            foreach (var g in Objects.Where(g => !g.keep && g.transform.parent == null))
                DestroyNow(g);
            CurrentScene = n;
            // As a scene file is read whole before its first Awake, messages wait for the build.
            pendingAwake = new List<MonoBehaviour>();
            try
            {
                SceneBuilder?.Invoke(n);
            }
            finally
            {
                var built = pendingAwake;
                pendingAwake = null;
                foreach (var b in built)
                    if (!b.destroyed)
                        Awaken(b);
            }
        }

        public static void ApplicationPause(bool paused)
        {
            SendAll("OnApplicationPause", paused);
            if (paused)
                PlayerPrefs.Save();
        }

        public static void Quit()
        {
            SendAll("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        /// <summary>Clears the whole state of the engine, for a fresh start in the same process.</summary>
        public static void Reset()
        {
            foreach (var g in Objects.Where(g => g.transform.parent == null))
                DestroyNow(g);
            scene.Clear();
            invokes.Clear();
            doomed.Clear();
            resources.Clear();
            pendingScene = null;
            CurrentScene = -1;
            Time.time = 0f;
            Input.touches = new Touch[0];
            PlayerPrefs.Reload();
        }

        static void SendAll(string message, params object[] args)
        {
            foreach (var b in Behaviours().Where(b => b.awoken && Live(b)))
                Send(b, message, args);
        }

        internal static void Awaken(MonoBehaviour b)
        {
            if (pendingAwake != null)
            {
                pendingAwake.Add(b);
                return;
            }
            // Awake and OnEnable go out here even when the object is inactive; Unity holds both
            // back until the object first becomes active.
            b.awoken = true;
            Send(b, "Awake");
            Send(b, "OnEnable");
        }

        /// <summary>A message is found by name on the script's class or a base class, public or private.</summary>
        static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var found))
                return found;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && !m.IsAbstract && m.GetParameters().Length <= 1);
            return methods[(type, name)] = found;
        }

        static void Send(MonoBehaviour b, string message, params object[] args)
        {
            var method = Method(b.GetType(), message);
            if (method == null)
                return;
            try
            {
                method.Invoke(b, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                // As in Unity, an exception is logged and the frame goes on.
                Debug.Log(e.InnerException);
            }
        }

        static void Call(MonoBehaviour b, string method)
        {
            if (Method(b.GetType(), method) == null)
                Debug.Log("Trying to Invoke method: " + b.GetType().Name + "." + method + " couldn't be called.");
            else
                Send(b, method);
        }

        internal static void Schedule(MonoBehaviour b, string method, float time, float repeat)
        {
            invokes.Add(new Invocation { Target = b, Method = method, Due = Time.time + time, Repeat = repeat });
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj)
                doomed.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void KeepOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.gameObject;
            while (g.transform.parent != null)
                g = g.transform.parent.gameObject;
            g.keep = true;
        }

        static void DestroyNow(Object obj)
        {
            if (!obj)
                return;
            if (obj is Component component)
            {
                // Destroying a Transform is silently ignored here; Unity refuses it with an error
                // in the log.
                if (component is Transform)
                    return;
                if (component is MonoBehaviour b && b.awoken)
                    Send(b, "OnDestroy");
                component.destroyed = true;
                component.gameObject.components.Remove(component);
                invokes.RemoveAll(i => ReferenceEquals(i.Target, component));
                return;
            }
            var g = (GameObject)obj;
            foreach (var child in g.transform.children.ToList())
                DestroyNow(child.gameObject);
            foreach (var b in g.components.OfType<MonoBehaviour>().Where(b => b.awoken).ToList())
                Send(b, "OnDestroy");
            foreach (var c in g.components)
                c.destroyed = true;
            g.destroyed = true;
            g.transform.SetParent(null);
            invokes.RemoveAll(i => ReferenceEquals(i.Target.gameObject, g));
            scene.Remove(g);
        }

        /// <summary>A public or [SerializeField] List or array left null starts empty, as Unity's serializer leaves it.</summary>
        internal static void FillSerializedLists(Component c)
        {
            for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                    bool list = f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>);
                    if (serialized && f.GetValue(c) == null && (list || f.FieldType.IsSZArray))
                        f.SetValue(c, list ? Activator.CreateInstance(f.FieldType) : Array.CreateInstance(f.FieldType.GetElementType(), 0));
                }
        }

        /// <summary>
        /// Clones the whole tree; component fields are copied, and references that point inside the
        /// cloned tree point to the clones.
        /// </summary>
        internal static T Clone<T>(T original, Vector3? position, Transform parent) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = CopyTree(source, map);
            root.name = source.name + "(Clone)";
            // References held inside the copied lists and arrays are not remapped and still point
            // into the original tree, whereas Unity's Instantiate redirects those to the clones
            // too.
            foreach (var c in map.Values.OfType<Component>())
                for (var t = c.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = f.GetValue(c);
                        // Each clone gets lists and arrays of its own, as Unity's serializer copies them.
                        if (value is Array array)
                            f.SetValue(c, array.Clone());
                        else if (value is System.Collections.IList && f.FieldType.IsGenericType)
                            f.SetValue(c, Activator.CreateInstance(f.FieldType, value));
                        else if (value is Object o && map.TryGetValue(o, out var copy))
                            f.SetValue(c, copy);
                    }
            if (parent != null)
                root.transform.SetParent(parent, false);
            if (position.HasValue)
                root.transform.position = position.Value;
            foreach (var b in root.Tree().SelectMany(g => g.components).OfType<MonoBehaviour>().ToList())
                Awaken(b);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, false, null) { layer = source.layer, active = source.active };
            map[source] = copy;
            scene.Add(copy);
            foreach (var c in source.components)
            {
                var clone = (Component)c.Copy();
                if (clone is Transform t)
                {
                    t.parentTransform = null;
                    t.children = new List<Transform>();
                }
                if (clone is MonoBehaviour b)
                    b.awoken = b.started = false;
                copy.Add(clone);
                map[c] = clone;
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }
    }
}
