// Stand-in for the Unity engine's core: objects, components, hierarchy, lifecycle, coroutines,
// maths, time, logging and Application. Only the members the scripts (and the host) use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum RuntimePlatform { WindowsEditor, WindowsPlayer, Android, IPhonePlayer }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { m_Type0 = type; }
        public Type m_Type0;
    }

    public class Object
    {
        string m_Name = string.Empty;
        /// <summary>
        /// Destroyed objects do not compare equal to null here, unlike Unity's overloaded ==
        /// operator.
        /// </summary>
        internal bool destroyed;
        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            // The clone is rebuilt by running the prefab's builder again, so changes made to the
            // original after it was built are not copied, unlike Unity's Instantiate.
            GameObject clone = Engine.Build(source.prefabBuilder, false);
            clone.name = source.name + "(Clone)";
            clone.transform.SetParent(parent);
            Engine.Awaken(clone);
            return original is GameObject ? clone as T : clone.GetComponent(original.GetType()) as T;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component).gameObject;
            go.transform.root.gameObject.keep = true;
        }

        public override string ToString() { return name; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Func<GameObject> prefabBuilder;
        internal bool template, keep, active = true;
        readonly Transform m_Transform;
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.owner = this;
            components.Add(m_Transform);
            Engine.Created(this);
        }

        public GameObject(string name, params Type[] types) : this(name)
        {
            foreach (Type t in types) AddComponent(t);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            components.Add(c);
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            if (!Engine.Deferred && activeInHierarchy) Engine.Awake(c);
            return c;
        }

        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c)); }
        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> list = new List<T>();
            Collect(this, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> list)
        {
            if (!go.activeInHierarchy) return;
            list.AddRange(go.components.OfType<T>());
            foreach (Transform child in go.transform.children.ToArray()) Collect(child.gameObject, list);
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            if (value && activeInHierarchy) Engine.Awaken(this);
        }

        public static GameObject Find(string name)
        {
            // Only an exact name matches here, while Unity also accepts a slash-separated path
            // through the hierarchy.
            return Engine.Live().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined gives null here, unlike Unity, which throws.
            return Engine.Live().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }
        public string tag { get { return owner.tag; } set { owner.tag = value; } }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so changing it calls no OnEnable or OnDisable, as Unity's
        /// property does.
        /// </summary>
        public bool enabled = true;
        public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal object waitFor;
        internal bool stopped;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartRoutine(this, routine, null); }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Engine.StartRoutine(this, (IEnumerator)m.Invoke(this, null), methodName);
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in Engine.routines.Where(c => c.owner == this && c.methodName == methodName)) c.stopped = true;
        }

    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
                return go == null ? null : go.GetComponent<Camera>();
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform m_Parent;
        Quaternion m_Rotation = Quaternion.identity;
        /// <summary>
        /// Position and rotation are stored as given, with no parent transform applied, so children
        /// do not follow their parent as they do in Unity.
        /// </summary>
        public Vector3 position;

        public Transform parent { get { return m_Parent; } set { SetParent(value); } }
        public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }
        public Quaternion rotation { get { return m_Rotation; } set { m_Rotation = value; } }
        public Vector3 forward { get { return m_Rotation * new Vector3(0, 0, 1); } }

        public void SetParent(Transform p)
        {
            if (m_Parent != null) m_Parent.children.Remove(this);
            else Engine.roots.Remove(gameObject);
            m_Parent = p;
            if (p != null) p.children.Add(this);
            else if (!gameObject.template) Engine.roots.Add(gameObject);
        }

        public void SetAsLastSibling()
        {
            List<Transform> list = m_Parent != null ? m_Parent.children : null;
            if (list != null) { list.Remove(this); list.Add(this); }
            else { Engine.roots.Remove(gameObject); Engine.roots.Add(gameObject); }
        }

        public void Rotate(Vector3 axis, float angle)
        {
            m_Rotation = m_Rotation * Quaternion.AngleAxis(angle, axis);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            m_Rotation = q * m_Rotation;
        }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z); }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float len = axis.magnitude;
            if (len == 0) return identity;
            double half = angle * Math.PI / 360.0;
            float s = (float)Math.Sin(half) / len;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion p = q * new Quaternion(v.x, v.y, v.z, 0) * new Quaternion(-q.x, -q.y, -q.z, q.w);
            return new Vector3(p.x, p.y, p.z);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Math.Abs(target - current) <= maxDelta) return target;
            return current + Math.Sign(target - current) * maxDelta;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) { Write(message, LogType.Log); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogException(Exception e) { Write(e, LogType.Exception); }

        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.OnLog(text, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;
        public static string persistentDataPath { get; internal set; }
        public static string streamingAssetsPath { get; internal set; }
        /// <summary>
        /// This always gives WindowsPlayer, whatever the machine, unlike Unity, which reports the
        /// platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
        internal static bool quitRequested;

        public static void Quit()
        {
            quitRequested = true;
            if (quitting != null) quitting();
        }

        internal static void OnLog(string text, LogType type)
        {
            LogCallback cb = logMessageReceived;
            // The stack trace passed here is always empty, while Unity passes one for errors and
            // exceptions.
            if (cb != null) cb(text, string.Empty, type);
        }
    }

    /// <summary>The engine's object registry, lifecycle and coroutine scheduler.</summary>
    internal static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<List<GameObject>> building = new List<List<GameObject>>();
        static bool buildingTemplate;

        internal static bool Deferred { get { return building.Count > 0; } }

        internal static void Created(GameObject go)
        {
            go.template = buildingTemplate;
            if (building.Count > 0) building[building.Count - 1].Add(go);
            if (!go.template) roots.Add(go);
        }

        /// <summary>Runs a builder with Awake held back until every object of it exists.</summary>
        internal static GameObject Build(Func<GameObject> builder, bool template)
        {
            bool was = buildingTemplate;
            buildingTemplate = template;
            building.Add(new List<GameObject>());
            try
            {
                GameObject root = builder();
                if (template) root.prefabBuilder = builder;
                return root;
            }
            finally
            {
                building.RemoveAt(building.Count - 1);
                buildingTemplate = was;
            }
        }

        internal static void BuildScene(Action builder)
        {
            building.Add(new List<GameObject>());
            List<GameObject> made;
            try { builder(); }
            finally { made = building[building.Count - 1]; building.RemoveAt(building.Count - 1); }
            foreach (GameObject go in made) if (go.activeInHierarchy) AwakeObject(go);
        }

        internal static IEnumerable<GameObject> Live()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject r in roots.ToArray()) Walk(r, list);
            return list;
        }

        static void Walk(GameObject go, List<GameObject> list)
        {
            if (go.destroyed) return;
            list.Add(go);
            foreach (Transform t in go.transform.children.ToArray()) Walk(t.gameObject, list);
        }

        internal static void Awaken(GameObject go)
        {
            if (Deferred || !go.activeInHierarchy) return;
            AwakeObject(go);
            foreach (Transform t in go.transform.children.ToArray()) Awaken(t.gameObject);
        }

        static void AwakeObject(GameObject go)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray()) Awake(mb);
        }

        internal static void Awake(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || mb.awoken) return;
            mb.awoken = true;
            Call(mb, "Awake");
        }

        internal static void Call(MonoBehaviour mb, string method)
        {
            for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(mb, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return;
            }
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = name };
            routines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more || c.stopped) routines.Remove(c);
            else c.waitFor = c.routine.Current;
        }

        internal static void Frame(float dt)
        {
            Time.deltaTime = dt;
            List<MonoBehaviour> live = Live().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour mb in live)
            {
                if (mb.destroyed || !mb.awoken || mb.started || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                Call(mb, "Start");
            }
            foreach (MonoBehaviour mb in live)
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled) Call(mb, "Update");
            foreach (Coroutine c in routines.ToArray())
            {
                if (c.stopped || c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { routines.Remove(c); continue; }
                WWW www = c.waitFor as WWW;
                AsyncOperation op = c.waitFor as AsyncOperation;
                // Only an unfinished WWW or AsyncOperation holds a coroutine back here, and any
                // other yielded value resumes it next frame, while Unity also waits on its other
                // yield instructions.
                if ((www != null && !www.isDone) || (op != null && !op.isDone)) continue;
                Advance(c);
            }
            SceneManagement.SceneManager.Activate();
        }

        internal static void DestroyTree(GameObject go)
        {
            if (go.destroyed) return;
            foreach (Transform t in go.transform.children.ToArray()) DestroyTree(t.gameObject);
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>())
                if (mb.awoken) Call(mb, "OnDestroy");
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            if (go.transform.parent == null) roots.Remove(go);
        }
    }
}
