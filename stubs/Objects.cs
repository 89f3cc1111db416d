// A stand-in for the Unity engine: objects, game objects and components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }

    /// <summary>
    /// Base of everything the engine owns. A destroyed object compares equal to null and is false as
    /// a bool, as in Unity; C#'s own ?. and is-null checks do not see that.
    /// </summary>
    public class Object
    {
        private static int nextId;

        private string objectName = "";
        internal readonly int id = ++nextId;
        internal bool destroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public override string ToString() => name;
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => id;

        public static bool operator ==(Object a, Object b)
        {
            bool aMissing = a is null || a.destroyed;
            bool bMissing = b is null || b.destroyed;

            if (aMissing || bMissing)
                return aMissing && bMissing;

            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object exists) => exists != null;

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Engine.Instantiate(original, null, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent)
            where T : Object
        {
            return Engine.Instantiate(original, parent, position, rotation);
        }

        /// <summary>
        /// Removes the object at the end of the frame, or t seconds of game time later.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            Engine.Destroy(obj, t);
        }

        /// <summary>
        /// Keeps the object, with its children, when another scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            // Here, a child object or its component marks its root as kept; Unity applies
            // DontDestroyOnLoad only to root objects and warns when given a child.
            GameObject gameObject = target is Component component ? component.gameObject : (GameObject)target;
            gameObject.transform.root.gameObject.kept = true;
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (T found in Engine.FindAll<T>())
                return found;

            return null;
        }

        /// <summary>
        /// The sort mode is ignored, so objects come in whatever order the engine yields them;
        /// Unity sorts them by instance ID when InstanceID is passed.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return new List<T>(Engine.FindAll<T>()).ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            T instance = new T();
            // The new instance is named after its type in this stub; in Unity a created instance
            // starts with an empty name.
            instance.name = typeof(T).Name;
            return instance;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool kept;

        public string tag = "Untagged";
        public int layer;

        public Transform transform { get; }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.owner = this;
            components.Add(transform);
            Engine.Track(this);
        }

        public bool activeSelf => activeSelfValue;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.activeSelfValue)
                        return false;
                }

                return !destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value)
                return;

            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            Engine.ActiveChanged(this, wasActive);
        }

        /// <summary>
        /// A tag that is not defined just fails the comparison here, whereas Unity logs an error
        /// for it.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in
                     componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in require.Types)
                {
                    if (needed != null && !needed.IsAbstract && GetComponent(needed) == null)
                        AddComponent(needed);
                }
            }

            Component component = (Component)Activator.CreateInstance(componentType, true);
            Engine.Attach(this, component);
            Engine.FillSerializedCollections(component);

            if (activeInHierarchy)
                Engine.Activate(component);

            return component;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component))
                    return component;
            }

            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found)
                    return found;
            }

            return default;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();

            foreach (Component component in components)
            {
                if (component is T found)
                    result.Add(found);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Looks at this object first, then up its parents.
        /// </summary>
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                    continue;

                T found = t.gameObject.GetComponent<T>();

                if (found != null)
                    return found;
            }

            return default;
        }

        /// <summary>
        /// Looks at this object first, then down its children, depth first.
        /// </summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            Collect(transform, includeInactive, result);
            return result.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
                return;

            foreach (Component component in t.gameObject.components)
            {
                if (component is T found)
                    result.Add(found);
            }

            foreach (Transform child in t.children)
                Collect(child, includeInactive, result);
        }

        /// <summary>
        /// The first active object with the tag, or null.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined gives null in this stub, unlike Unity, which throws.
            foreach (GameObject candidate in Engine.Objects)
            {
                if (candidate.tag == tag && candidate.activeInHierarchy)
                    return candidate;
            }

            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;

        public string tag
        {
            get => owner.tag;
            set => owner.tag = value;
        }

        public override string name
        {
            get => owner.name;
            set => owner.name = value;
        }

        public bool CompareTag(string tag) => owner.tag == tag;

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T[] GetComponents<T>() => owner.GetComponents<T>();

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            return owner.GetComponentInParent<T>(includeInactive);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return owner.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }

        /// <summary>
        /// Called by the engine when the component's object becomes active.
        /// </summary>
        internal virtual void Activated()
        {
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value)
                    return;

                enabledValue = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => enabledValue && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool onEnableCalled;

        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Engine.StopCoroutine(routine);
        }
    }
}
