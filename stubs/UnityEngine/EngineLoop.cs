// Stand-in for Unity's player loop, the host's part: a fixed step of 0.02 s and one frame per fixed step.
// A step advances Time; wakes (Awake, then OnEnable) the behaviours not yet awake; calls Start on those not
// yet started; FixedUpdate; moves the Rigidbodies; Update; resumes the coroutines whose wait is over; and
// applies the pending Destroys. Objects built before the first step wake together at that step, as a loaded
// scene does. Callbacks are found by name, private ones too; an exception in one is logged and the loop goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<(Type, string), MethodInfo> callbacks = new Dictionary<(Type, string), MethodInfo>();
        internal static bool running;

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float resumeAt;
            public int yieldedAt;
        }

        // Unloads the scene: every object is destroyed, time, keys and the Photon room start again.
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                go.components.ForEach(component => component.destroyed = true);
            }
            objects.Clear();
            pendingDestroys.Clear();
            routines.Clear();
            running = false;
            Time.steps = 0;
            Input.keys.Clear();
            Input.axes.Clear();
            Photon.Pun.PhotonNetwork.Reset();
        }

        public static void Run(float seconds)
        {
            int steps = (int)Math.Round(seconds / Time.fixedDeltaTime);
            for (int i = 0; i < steps; i++)
                Step();
        }

        /// <summary>
        /// Unlike Unity, this step calls no LateUpdate and no collision or trigger messages. A
        /// Rigidbody moves by its velocity alone, with no gravity, drag or collisions.
        /// </summary>
        public static void Step()
        {
            running = true;
            Time.steps++;
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>(false))
                if (!behaviour.awake && behaviour.gameObject.activeInHierarchy)
                    Wake(behaviour);
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>())
                if (!behaviour.started && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            Update("FixedUpdate");
            foreach (Rigidbody body in Live<Rigidbody>())
                body.transform.position += body.velocity * Time.fixedDeltaTime;
            Update("Update");
            ResumeRoutines();
            ApplyDestroys();
        }

        static void Update(string callback)
        {
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>())
                if (behaviour.started && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                    Call(behaviour, callback);
        }

        // The components of type T on active objects (and, for behaviours, enabled ones), as a snapshot.
        internal static List<T> Live<T>(bool enabledOnly = true)
        {
            List<T> found = new List<T>();
            foreach (GameObject go in objects.ToArray())
                if (go.activeInHierarchy)
                    foreach (Component component in go.components)
                        if (component is T match && !(enabledOnly && component is Behaviour b && !b.enabled))
                            found.Add(match);
            return found;
        }

        internal static void Wake(MonoBehaviour behaviour)
        {
            behaviour.awake = true;
            Call(behaviour, "Awake");
            if (behaviour.enabled)
                Call(behaviour, "OnEnable");
        }

        internal static void WakeHierarchy(GameObject root)
        {
            foreach (MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>())
                if (!behaviour.awake)
                    Wake(behaviour);
        }

        internal static void Call(MonoBehaviour behaviour, string name, params object[] args)
        {
            Type type = behaviour.GetType();
            if (!callbacks.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(Object); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                callbacks[(type, name)] = method;
            }
            if (method != null)
                Invoke(behaviour, method, args);
        }

        internal static void Invoke(object target, MethodInfo method, object[] args)
        {
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }

        internal static void StartRoutine(MonoBehaviour owner, IEnumerator body) => Advance(new Routine { owner = owner, body = body });

        static void Advance(Routine routine)
        {
            routines.Remove(routine);
            try
            {
                if (!routine.body.MoveNext())
                    return;
            }
            catch (Exception e)
            {
                Debug.Log(e);
                return;
            }
            // Any yield other than WaitForSeconds, including WaitForFixedUpdate or a nested
            // coroutine, resumes one step later here. Unity instead waits for the fixed update or
            // for the nested coroutine to finish.
            float wait = routine.body.Current is WaitForSeconds w ? w.seconds : 0f;
            routine.resumeAt = Time.time + wait;
            routine.yieldedAt = Time.steps;
            routines.Add(routine);
        }

        static void ResumeRoutines()
        {
            foreach (Routine routine in routines.ToArray())
            {
                if (routine.owner == null || !routine.owner.gameObject.activeInHierarchy)
                    routines.Remove(routine);
                else if (Time.steps > routine.yieldedAt && Time.time + 1e-4f >= routine.resumeAt)
                    Advance(routine);
            }
        }

        static void ApplyDestroys()
        {
            while (pendingDestroys.Count > 0)
            {
                Object[] batch = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (Object obj in batch)
                {
                    if (obj is GameObject go)
                        DestroyGameObject(go);
                    else if (obj is Component component && !component.destroyed)
                    {
                        component.gameObject.components.Remove(component);
                        DestroyComponent(component);
                    }
                }
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed)
                return;
            foreach (Transform child in go.transform.children.ToArray())
                DestroyGameObject(child.gameObject);
            go.transform.AttachLocal(null);
            go.destroyed = true;
            objects.Remove(go);
            foreach (Component component in go.components)
                DestroyComponent(component);
        }

        /// <summary>
        /// Only OnDestroy is called here. Unity first calls OnDisable on an enabled behaviour of an
        /// active object being destroyed.
        /// </summary>
        static void DestroyComponent(Component component)
        {
            component.destroyed = true;
            if (component is MonoBehaviour behaviour && behaviour.awake)
                Call(behaviour, "OnDestroy");
        }
    }
}
