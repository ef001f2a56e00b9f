// Stand-in for the Unity engine: objects, components and behaviours, plain for this project (not Unity's code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string m_name = "";
        // Set at the end of the frame in which Destroy was called; from then on the object equals null.
        internal bool destroyed;
        internal bool destroyQueued;

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() { return m_name; }
        internal virtual void SetName(string value) { m_name = value; }

        public HideFlags hideFlags { get; set; }

        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            // In this stub the object is destroyed only after the frame's rendering and OnGUI
            // calls. Unity destroys it after the Update loop and before rendering.
            Player.QueueDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (target == null) return;
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            if (go == null) return;
            // The whole hierarchy the object sits in is kept.
            Transform t = go.transform;
            while (t.parent != null) t = t.parent;
            t.gameObject.keepOnLoad = true;
        }

        private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aIsNull = IsNull(a), bIsNull = IsNull(b);
            if (aIsNull || bIsNull) return aIsNull && bIsNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object)) return false;
            return this == o;
        }

        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        private readonly Transform m_transform;

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.gameObject = this;
            components.Add(m_transform);
            Player.objects.Add(this);
        }

        public Transform transform { get { return m_transform; } }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(string className)
        {
            Type t = Player.FindComponentType(className);
            if (t == null)
            {
                Debug.LogError("AddComponent: no component type named '" + className + "'");
                return null;
            }
            return AddComponent(t);
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: " + componentType + " is not a component type that can be added");
                return null;
            }
            if (componentType == typeof(Transform)) return m_transform;

            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            }

            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            components.Add(c);

            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Player.startPending.Add(mb);
                Player.SendMessage(mb, "Awake");
                mb.awoken = true;
                if (mb.enabled && !mb.destroyed && !mb.destroyQueued && !destroyQueued) mb.SetActive(true);
            }
            return c;
        }

        public Component GetComponent(Type type)
        {
            if (type == null) return null;
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in components)
                if (!c.destroyed && c.GetType().Name == type) return c;
            Type t = Player.FindComponentType(type);
            return t == null ? null : GetComponent(t);
        }

        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

        public T GetComponentInChildren<T>() where T : Component
        {
            // Unity's GetComponentInChildren skips inactive objects. This stub has no active
            // state, so it searches every child that is not destroyed.
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in m_transform.children)
            {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return null;
        }

        // "/A/B" follows the path from a root object; a plain name finds any object of that name,
        // roots first.
        public static GameObject Find(string name)
        {
            // Unity's GameObject.Find returns only active objects. This stub has no active state,
            // so it can find any object that is not destroyed.
            if (string.IsNullOrEmpty(name)) return null;
            string[] parts = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            bool rooted = name.StartsWith("/");
            if (parts.Length == 1)
            {
                GameObject any = null;
                foreach (GameObject go in Player.objects)
                {
                    if (go.destroyed || go.name != parts[0]) continue;
                    if (go.transform.parent == null) return go;
                    if (!rooted && any == null) any = go;
                }
                return any;
            }
            foreach (GameObject go in Player.objects)
            {
                if (go.destroyed || go.name != parts[0]) continue;
                if (rooted && go.transform.parent != null) continue;
                Transform t = go.transform;
                for (int i = 1; i < parts.Length && t != null; i++)
                {
                    Transform next = null;
                    foreach (Transform c in t.children)
                        if (!c.gameObject.destroyed && c.gameObject.name == parts[i]) { next = c; break; }
                    t = next;
                }
                if (t != null) return t.gameObject;
            }
            return null;
        }
    }

    public class Component : Object
    {
        private GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } internal set { m_gameObject = value; } }
        public Transform transform { get { return m_gameObject == null ? null : m_gameObject.transform; } }

        internal override string GetName() { return m_gameObject == null ? "" : m_gameObject.name; }
        internal override void SetName(string value) { if (m_gameObject != null) m_gameObject.name = value; }

        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
        public Component GetComponent(string type) { return m_gameObject.GetComponent(type); }
        public T GetComponent<T>() where T : Component { return m_gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() where T : Component { return m_gameObject.GetComponentInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;
        // Awake has returned; OnEnable has been sent and OnDisable not yet.
        internal bool awoken;
        internal bool active;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (!awoken || !Player.Alive(this)) return;
                SetActive(value);
            }
        }

        // Sends OnEnable or OnDisable when the state changes.
        internal void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            MonoBehaviour mb = this as MonoBehaviour;
            if (mb != null) Player.SendMessage(mb, value ? "OnEnable" : "OnDisable");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        // The GUI.depth this behaviour set in its last OnGUI call.
        internal int guiDepth;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            Coroutine c = new Coroutine(this, routine);
            Player.coroutines.Add(c);
            Player.StepCoroutine(c);
            return c;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Player.coroutines)
                if (c.owner == this && c.routine == routine) c.done = true;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) routine.done = true;
        }
    }

    public class Transform : Component
    {
        private Transform m_parent;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform() { }

        public Transform parent
        {
            get { return m_parent; }
            set
            {
                if (m_parent != null) m_parent.children.Remove(this);
                m_parent = value;
                if (value != null) value.children.Add(this);
            }
        }

        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public sealed class Camera : Behaviour
    {
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }

        // The enabled camera on the object named "Main Camera" (scenes have no tags here).
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Player.objects)
                {
                    if (go.destroyed || go.name != "Main Camera") continue;
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        // No projection here: world space equals screen space.
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }

    public sealed class LineRenderer : Component
    {
        internal Vector3[] positions = new Vector3[0];

        public void SetVertexCount(int count) { Array.Resize(ref positions, Math.Max(0, count)); }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length) throw new IndexOutOfRangeException("LineRenderer.SetPosition index " + index);
            positions[index] = position;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        internal float waitUntil = -1;
        internal int resumeFrame;
        internal WWW waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        /// <summary>
        /// This stub drops the menu name, while Unity keeps it and exposes it as componentMenu.
        /// </summary>
        public AddComponentMenu(string menuName) { }
    }
}
