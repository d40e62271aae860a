// Stand-in for the Unity engine's object model: UnityEngine.Object, GameObject, Component, Behaviour and
// MonoBehaviour. Not Unity: plain C# objects that the player loop stand-in (EngineLoop) drives.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;

        public override int GetHashCode() => base.GetHashCode();

        // Takes effect at the end of the current step of the player loop.
        public static void Destroy(Object obj) => EngineLoop.pendingDestroys.Add(obj);

        // Clones a GameObject with its children and components; the original stands for a prefab, so the clone is active.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Only a GameObject can be cloned here; Unity also accepts a component, clones its
            // GameObject and returns the copied component, while here any other Object reaches
            // Clone as null.
            GameObject copy = Clone(original as GameObject, null);
            copy.name = original.name + "(Clone)";
            copy.activeSelf = true;
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            if (EngineLoop.running)
                EngineLoop.WakeHierarchy(copy);
            return copy as T;
        }

        static GameObject Clone(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name);
            copy.layer = original.layer;
            copy.activeSelf = original.activeSelf;
            copy.transform.AttachLocal(parent);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component component in original.components)
            {
                if (component is Transform)
                    continue;
                // The copy is shallow, so fields that point at objects in the original hierarchy
                // still point at the originals, unlike Unity, which redirects them to the matching
                // copies.
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                if (clone is MonoBehaviour behaviour)
                    behaviour.awake = behaviour.started = false;
                copy.components.Add(clone);
            }
            foreach (Transform child in original.transform.children)
                Clone(child.gameObject, copy.transform);
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            EngineLoop.objects.Add(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public int layer { get; set; }
        public bool activeSelf { get; internal set; } = true;

        internal bool activeInHierarchy =>
            !destroyed && activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag is set here; Unity also calls OnEnable or OnDisable on the object's
        /// scripts at once.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        // While the loop runs, the new component wakes at once, as in Unity.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (EngineLoop.running && activeInHierarchy && component is MonoBehaviour behaviour)
                EngineLoop.Wake(behaviour);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
                if (component is T found)
                    return found;
            return default;
        }

        // As in Unity, inactive objects are left out.
        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            Collect(this, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found)
        {
            if (!go.activeSelf || go.destroyed)
                return;
            foreach (Component component in go.components)
                if (component is T match)
                    found.Add(match);
            foreach (Transform child in go.transform.children)
                Collect(child.gameObject, found);
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineLoop.objects)
                if (go.name == name && go.activeInHierarchy)
                    return go;
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        // A component is named after its GameObject.
        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag in this stub; in Unity, setting it calls OnEnable or OnDisable.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awake;
        internal bool started;

        // Runs the routine to its first yield now; the player loop resumes it when its wait is over.
        public void StartCoroutine(IEnumerator routine) => EngineLoop.StartRoutine(this, routine);
    }
}
