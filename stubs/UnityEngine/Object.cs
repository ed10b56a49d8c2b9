// A stand-in for the Unity engine, not a rebuild: objects, components and the hierarchy, with only
// the members that the scripts, the start and the tests call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Anything the engine owns. A destroyed object compares equal to null and reads as false.
    /// </summary>
    public class Object
    {
        private bool destroyed;

        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b) => (!Alive(a) && !Alive(b)) || ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object obj) => Alive(obj);

        private static bool Alive(Object obj) => obj is not null && !obj.destroyed;

        /// <summary>
        /// Runs OnDisable and OnDestroy at once, and takes a GameObject's children and components with it.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
            {
                return;
            }

            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                {
                    Destroy(child.gameObject);
                }
                foreach (Component component in go.components.ToArray())
                {
                    Destroy(component);
                }
                go.transform.SetParent(null);
                Player.objects.Remove(go);
            }
            else if (obj is Component component)
            {
                if (component is Behaviour behaviour)
                {
                    behaviour.Refresh(false);
                    behaviour.Send("OnDestroy");
                    Player.behaviours.Remove(behaviour);
                }
                component.gameObject.components.Remove(component);
            }

            obj.destroyed = true;
        }

        /// <summary>
        /// Keeps a root object across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).kept = true;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool kept;

        /// <summary>
        /// With RectTransform among the types, the object's transform is a RectTransform.
        /// </summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) < 0 ? new Transform() : new RectTransform();
            transform.gameObject = this;
            this.components.Add(transform);
            Player.objects.Add(this);
            foreach (Type type in components.Where(type => type != typeof(RectTransform)))
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; }

        public int layer { get; set; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            foreach (Behaviour behaviour in GetComponentsInChildren<Behaviour>(true))
            {
                behaviour.Refresh();
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Runs Awake, then OnEnable while the object is active.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (component is Behaviour behaviour)
            {
                Player.behaviours.Add(behaviour);
                behaviour.Send("Awake");
                behaviour.Refresh();
            }
            return component;
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => includeInactive || activeInHierarchy
            ? GetComponents<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray()
            : Array.Empty<T>();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentsInChildren<T>(false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool enabledSelf = true;

        // True between OnEnable and OnDisable.
        private bool live;

        internal bool started;

        public bool enabled
        {
            get => enabledSelf;
            set
            {
                enabledSelf = value;
                Refresh();
            }
        }

        public bool isActiveAndEnabled => enabledSelf && gameObject.activeInHierarchy;

        // Runs OnEnable or OnDisable where being active and enabled has changed since the last call.
        internal void Refresh(bool alive = true)
        {
            bool wanted = alive && this && isActiveAndEnabled;
            if (wanted != live)
            {
                live = wanted;
                Send(wanted ? "OnEnable" : "OnDisable");
            }
        }

        // Calls a message such as Awake or Update where the script has one, and returns what it returns.
        internal object Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent { get; private set; }

        /// <summary>
        /// The world position, following the parent.
        /// </summary>
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = world;
            }
        }

        public int GetSiblingIndex() => parent == null ? 0 : parent.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            parent.children.Remove(this);
            parent.children.Insert(index, this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin;
        public Vector2 anchorMax = Vector2.one;
        public Vector2 offsetMin;
        public Vector2 offsetMax;
        public Vector2 pivot = new(0.5f, 0.5f);

        // Placed by its anchors and offsets inside its parent's rect, or the screen's for a root.
        private Rect Area()
        {
            Rect outer = parent is RectTransform rect ? rect.Area() : new Rect(0f, 0f, Screen.width, Screen.height);
            return Rect.MinMaxRect(
                outer.x + outer.width * anchorMin.x + offsetMin.x, outer.y + outer.height * anchorMin.y + offsetMin.y,
                outer.x + outer.width * anchorMax.x + offsetMax.x, outer.y + outer.height * anchorMax.y + offsetMax.y);
        }

        /// <summary>
        /// Bottom left, top left, top right and bottom right, in that order.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect area = Area();
            corners[0] = new Vector3(area.xMin, area.yMin);
            corners[1] = new Vector3(area.xMin, area.yMax);
            corners[2] = new Vector3(area.xMax, area.yMax);
            corners[3] = new Vector3(area.xMax, area.yMin);
        }
    }
}
