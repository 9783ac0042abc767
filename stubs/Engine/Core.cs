// Stand-in for the Unity engine's object model (UnityEngine: Object, GameObject, Component,
// Transform, MonoBehaviour). Headless and plain: only the members the game's scripts call.
// A loaded scene holds whatever its scripts look up: Transform.Find, GetChild, GameObject.Find,
// FindGameObjectWithTag, GetComponent<T> and GetComponentInChildren<T> create the named child,
// object or component when it is missing, as the scene built for these scripts would hold it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        /// <summary>Takes effect at the end of the frame, as in Unity.</summary>
        public static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null)) EngineHost.Engine.ScheduleDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keptOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Instantiate<Object>(original, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = (T)Clone(original, null);
            GameObject go = copy as GameObject ?? (copy as Component)?.gameObject;
            // Only the position is applied; the rotation argument is ignored, while Unity sets
            // both.
            if (go != null) go.transform.position = position;
            return copy;
        }

        private static Object Clone(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>();
            GameObject copy = source.CopyTree(map);
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, false);
            copy.Wake();
            return original is GameObject ? copy : (Object)map[original];
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;
        private bool active = true;

        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            // Every new object gets a RectTransform as its transform, whereas Unity gives a plain
            // Transform outside UI.
            components.Add(new RectTransform { gameObject = this });
            EngineHost.Engine.Register(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            EngineHost.Engine.Report("active", this, value ? "shown" : "hidden");
            if (was != activeInHierarchy) EngineHost.Engine.ActivationChanged(this, value);
        }

        public T AddComponent<T>() where T : Component, new() => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour) EngineHost.Engine.Awaken(behaviour);
            return component;
        }

        internal Component FindComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c));

        public T GetComponent<T>() where T : Component
        {
            var found = FindComponent(typeof(T));
            // A missing component with a public parameterless constructor is added and returned;
            // Unity returns null.
            if (found == null && !typeof(T).IsAbstract && typeof(T).GetConstructor(Type.EmptyTypes) != null) found = AddComponent(typeof(T));
            return (T)found;
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            var found = FindInChildren(typeof(T));
            if (found != null) return (T)found;
            // When no active child has the component, a child named after the type is created and
            // given it; Unity returns null.
            var child = transform.Find(typeof(T).Name);
            return child.gameObject.GetComponent<T>();
        }

        internal Component FindInChildren(Type type)
        {
            if (!activeInHierarchy) return null;
            var found = FindComponent(type);
            if (found != null) return found;
            foreach (Transform child in transform.Children)
            {
                found = child.gameObject.FindInChildren(type);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>An object by name or by path; an active one first, else the one that the scene
        /// holds inactive, else the scene gets it.</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            var roots = EngineHost.Engine.Live.Where(g => g.transform.parent == null || parts.Length == 1).ToList();
            // A name not found creates a new root object; Unity returns null. An inactive match is
            // also returned when no active one exists, which Unity's Find never does.
            var match = roots.Where(g => g.name == parts[0]).OrderByDescending(g => g.activeInHierarchy).FirstOrDefault()
                        ?? new GameObject(parts[0]);
            return parts.Length == 1 ? match : match.transform.Find(string.Join("/", parts.Skip(1))).gameObject;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            var found = FindGameObjectsWithTag(tag);
            // With no active object carrying the tag, a new object with that tag is made; Unity
            // returns null.
            return found.Length > 0 ? found[0] : new GameObject(tag) { tag = tag };
        }

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineHost.Engine.Live.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();

        internal GameObject CopyTree(Dictionary<object, object> map)
        {
            var copy = new GameObject(name) { tag = tag, active = active };
            map[this] = copy;
            map[transform] = copy.transform;
            foreach (Transform child in transform.Children)
            {
                child.gameObject.CopyTree(map).transform.SetParent(copy.transform, false);
            }
            foreach (var component in components.Skip(1))
            {
                var clone = (Component)Activator.CreateInstance(component.GetType());
                clone.gameObject = copy;
                copy.components.Add(clone);
                map[component] = clone;
            }
            ((Transform)copy.components[0]).CopyPlacement(transform);
            foreach (var component in components.Skip(1))
            {
                CopyFields(component, (Component)map[component], map);
            }
            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                // All instance fields are copied, private and non-serialized ones included;
                // Unity's Instantiate copies only serialized fields.
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.Name == "<gameObject>k__BackingField") continue;
                    object value = field.GetValue(from);
                    // Listeners added at run time are not part of a prefab, as in Unity.
                    if (value is Events.UnityEventBase) continue;
                    if (value != null && map.TryGetValue(value, out object mapped)) value = mapped;
                    field.SetValue(to, value);
                }
            }
        }

        internal void Wake()
        {
            if (!activeInHierarchy) return;
            foreach (var component in components.ToList())
            {
                if (component is MonoBehaviour behaviour) EngineHost.Engine.Awaken(behaviour);
            }
            foreach (Transform child in transform.Children.ToList()) child.gameObject.Wake();
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                EngineHost.Engine.Report("enabled", gameObject, value ? "on" : "off");
            }
        }
    }

    public class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal object waitingOn;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.Engine.StartCoroutine(this, routine);
        public void StopAllCoroutines() => EngineHost.Engine.StopCoroutines(this);
    }

    public class Transform : Component, IEnumerable
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Quaternion localRotation = Quaternion.identity;

        internal IEnumerable<Transform> Children => children.Where(c => !c.gameObject.destroyed);

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public Transform root => parentTransform == null ? this : parentTransform.root;
        public int childCount => children.Count;

        public Vector3 position
        {
            // World position is just the parents' positions summed, ignoring parent rotation and
            // scale, which Unity applies.
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        /// <summary>
        /// Rotation is the local rotation only, whereas Unity's rotation combines the parents'
        /// rotations.
        /// </summary>
        public Quaternion rotation { get => localRotation; set => localRotation = value; }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) position = world;
        }

        /// <summary>The child at that path; the scene gets it when it is missing.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = current.Children.FirstOrDefault(c => c.name == part);
                if (next == null)
                {
                    // A missing child is created; Unity's Transform.Find returns null.
                    next = new GameObject(part).transform;
                    next.SetParent(current, false);
                }
                current = next;
            }
            return current;
        }

        /// <summary>The child at that index; the scene gets the ones missing up to it.</summary>
        public Transform GetChild(int index)
        {
            if (index < 0) throw new UnityException("Transform child out of bounds");
            while (children.Count <= index)
            {
                // Children up to the index are created; Unity throws for an index past the last
                // child.
                new GameObject(name + " " + children.Count).transform.SetParent(this, false);
            }
            return children[index];
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal void CopyPlacement(Transform from)
        {
            localPosition = from.localPosition;
            localScale = from.localScale;
            localRotation = from.localRotation;
            if (this is RectTransform rect && from is RectTransform source) rect.sizeDelta = source.sizeDelta;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 anchoredPosition { get => new Vector2(localPosition.x, localPosition.y); set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        /// <summary>
        /// The rect is always centred, as with a fixed pivot of 0.5, 0.5; Unity places it by the
        /// RectTransform's pivot.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMin => x;
        public float xMax => x + width;
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }
}
