// A stand-in for the Unity engine: the frame loop, the object lifecycle and the messages it sends.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Runs the game a frame at a time as Unity's player loop does: Start, FixedUpdate with one physics
    /// step, Update, coroutines, LateUpdate, then the destroys and scene load of that frame.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// Seconds of one frame, and of one physics step.
        /// </summary>
        public const float FrameTime = 0.02f;

        private const BindingFlags MemberFlags =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> waitingForStart = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(Object target, double due)> destroyQueue = new List<(Object, double)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages =
            new Dictionary<(Type, string), MethodInfo>();

        private static bool building;
        private static int fixedSteps;

        internal static List<GameObject> Objects => objects;

        /// <summary>
        /// Runs one frame of the game.
        /// </summary>
        public static void Step()
        {
            Time.Advance();
            Keyboard.current.Update();
            Mouse.current.Update();

            RunStarts();

            if (Time.timeScale > 0f)
            {
                // Exactly one FixedUpdate and one physics step run each frame whenever timeScale
                // is above zero. Unity instead runs as many fixed steps as the elapsed time calls
                // for, which can be none or several in one frame.
                Send("FixedUpdate");
                Physics2D.Simulate(Time.fixedDeltaTime);
                fixedSteps++;
                ResumeCoroutines(true);
            }

            Send("Update");
            ResumeCoroutines(false);
            Send("LateUpdate");

            DestroyDue();
            SceneManager.LoadPending();
        }

        internal static void Track(GameObject gameObject)
        {
            objects.Add(gameObject);
        }

        internal static void Attach(GameObject gameObject, Component component)
        {
            component.owner = gameObject;
            gameObject.components.Add(component);

            if (component is MonoBehaviour behaviour)
                behaviours.Add(behaviour);
            else if (component is Collider2D collider)
                Physics2D.colliders.Add(collider);
            else if (component is Rigidbody2D body)
                Physics2D.bodies.Add(body);
        }

        internal static IEnumerable<T> FindAll<T>() where T : Object
        {
            foreach (GameObject gameObject in objects.ToArray())
            {
                if (!gameObject.activeInHierarchy)
                    continue;

                foreach (Component component in gameObject.components)
                {
                    if (component is T found && !found.destroyed)
                        yield return found;
                }
            }
        }

        // ---- lifecycle ----

        /// <summary>
        /// Awake (once) and OnEnable for a script whose object is active; the engine's own components
        /// get their activation hook.
        /// </summary>
        internal static void Activate(Component component)
        {
            if (building || component.destroyed || !component.gameObject.activeInHierarchy)
                return;

            if (!(component is MonoBehaviour behaviour))
            {
                component.Activated();
                return;
            }

            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                waitingForStart.Add(behaviour);
                Call(behaviour, "Awake");
            }

            if (behaviour.enabledValue && !behaviour.onEnableCalled && !behaviour.destroyed &&
                behaviour.gameObject.activeInHierarchy)
            {
                behaviour.onEnableCalled = true;
                Call(behaviour, "OnEnable");
            }
        }

        private static void Deactivate(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                StopCoroutines(behaviour);

                if (behaviour.onEnableCalled)
                {
                    behaviour.onEnableCalled = false;
                    Call(behaviour, "OnDisable");
                }
            }
            else if (component is Collider2D collider)
            {
                Physics2D.ColliderGone(collider);
            }
        }

        private static void WakeTree(GameObject gameObject)
        {
            if (!gameObject.activeInHierarchy)
                return;

            foreach (Component component in gameObject.components.ToArray())
                Activate(component);

            foreach (Transform child in gameObject.transform.children.ToArray())
                WakeTree(child.gameObject);
        }

        private static void SleepTree(GameObject gameObject)
        {
            foreach (Component component in gameObject.components.ToArray())
                Deactivate(component);

            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                    SleepTree(child.gameObject);
            }
        }

        internal static void ActiveChanged(GameObject gameObject, bool wasActive)
        {
            bool isActive = gameObject.activeInHierarchy;

            if (building || wasActive == isActive)
                return;

            if (isActive)
                WakeTree(gameObject);
            else
                SleepTree(gameObject);
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (building || !behaviour.gameObject.activeInHierarchy)
                return;

            if (behaviour.enabledValue)
                Activate(behaviour);
            else if (behaviour is MonoBehaviour script && script.onEnableCalled)
            {
                script.onEnableCalled = false;
                Call(script, "OnDisable");
            }
            else if (behaviour is Collider2D collider)
                Physics2D.ColliderGone(collider);
        }

        private static void RunStarts()
        {
            bool ranAny = true;

            while (ranAny)
            {
                ranAny = false;

                foreach (MonoBehaviour behaviour in waitingForStart.ToArray())
                {
                    if (behaviour.destroyed)
                    {
                        waitingForStart.Remove(behaviour);
                        continue;
                    }

                    if (!behaviour.enabledValue || !behaviour.gameObject.activeInHierarchy)
                        continue;

                    waitingForStart.Remove(behaviour);
                    behaviour.started = true;
                    ranAny = true;
                    Call(behaviour, "Start");
                }
            }
        }

        private static void Send(string message)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.started && behaviour.enabledValue && !behaviour.destroyed &&
                    behaviour.gameObject.activeInHierarchy)
                {
                    Call(behaviour, message);
                }
            }
        }

        /// <summary>
        /// Sends a trigger message to the scripts on the object, awake ones only, as Unity sends it
        /// to disabled scripts too.
        /// </summary>
        internal static void SendTrigger(GameObject target, string message, Collider2D other)
        {
            if (target.destroyed || !target.activeInHierarchy)
                return;

            foreach (Component component in target.components.ToArray())
            {
                if (component is MonoBehaviour behaviour && behaviour.awoken && !behaviour.destroyed)
                    Call(behaviour, message, other);
            }
        }

        private static void Call(MonoBehaviour behaviour, string message, params object[] arguments)
        {
            MethodInfo method = FindMessage(behaviour.GetType(), message);

            if (method == null)
                return;

            try
            {
                method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : arguments);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogError(exception.InnerException);
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (messages.TryGetValue((type, message), out MethodInfo cached))
                return cached;

            MethodInfo found = null;

            for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(MemberFlags))
                {
                    if (method.Name == message && method.GetParameters().Length <= 1)
                    {
                        found = method;
                        break;
                    }
                }
            }

            messages[(type, message)] = found;
            return found;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError(
                    $"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }

            Coroutine coroutine = new Coroutine(owner, routine);
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine == null)
                return;

            coroutine.done = true;
            coroutines.Remove(coroutine);
        }

        private static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.owner == owner)
                    StopCoroutine(coroutine);
            }
        }

        /// <summary>
        /// Runs the routine to its next yield and records what it waits for. A nested routine starts
        /// at once; the outer one goes on as soon as it ends.
        /// </summary>
        private static void Advance(Coroutine coroutine)
        {
            while (!coroutine.done)
            {
                bool more;

                try
                {
                    more = coroutine.routine.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogError(exception);
                    more = false;
                }

                if (coroutine.done)
                    return;

                if (!more)
                {
                    Finish(coroutine);
                    return;
                }

                object current = coroutine.routine.Current;
                coroutine.wait = Coroutine.Wait.Frame;
                coroutine.frame = Time.frameCount;

                if (current is WaitForSeconds seconds)
                {
                    coroutine.wait = Coroutine.Wait.Seconds;
                    coroutine.resumeAt = Time.timeValue + seconds.seconds;
                }
                else if (current is WaitForSecondsRealtime realtime)
                {
                    coroutine.wait = Coroutine.Wait.Realtime;
                    coroutine.resumeAt = Time.unscaledTimeValue + realtime.waitTime;
                }
                else if (current is WaitForFixedUpdate)
                {
                    coroutine.wait = Coroutine.Wait.Fixed;
                    coroutine.frame = fixedSteps;
                }
                else if (current is IEnumerator nested)
                {
                    Coroutine child = StartCoroutine(coroutine.owner, nested);

                    if (child == null || child.done)
                        continue;

                    coroutine.wait = Coroutine.Wait.Other;
                    child.waiters.Add(coroutine);
                }
                else if (current is Coroutine other)
                {
                    if (other.done)
                        continue;

                    coroutine.wait = Coroutine.Wait.Other;
                    other.waiters.Add(coroutine);
                }

                return;
            }
        }

        private static void Finish(Coroutine coroutine)
        {
            coroutine.done = true;
            coroutines.Remove(coroutine);

            foreach (Coroutine waiter in coroutine.waiters)
            {
                if (!waiter.done)
                    Advance(waiter);
            }
        }

        private static void ResumeCoroutines(bool afterPhysics)
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.done)
                    continue;

                bool due = coroutine.wait switch
                {
                    Coroutine.Wait.Fixed => afterPhysics && fixedSteps > coroutine.frame,
                    Coroutine.Wait.Frame => !afterPhysics && Time.frameCount > coroutine.frame,
                    Coroutine.Wait.Seconds => !afterPhysics && Time.timeValue + 1e-6 >= coroutine.resumeAt,
                    Coroutine.Wait.Realtime => !afterPhysics && Time.unscaledTimeValue + 1e-6 >= coroutine.resumeAt,
                    _ => false
                };

                if (due)
                    Advance(coroutine);
            }
        }

        // ---- instantiate and destroy ----

        internal static T Instantiate<T>(T original, Transform parent, Vector3 position, Quaternion rotation)
            where T : Object
        {
            GameObject source = original is Component component ? component.gameObject : original as GameObject;

            if (source == null)
                throw new ArgumentException("The Object you want to instantiate is null.");

            bool wasBuilding = building;
            building = true;

            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, copies);
            copy.name = source.name + "(Clone)";

            foreach (KeyValuePair<Object, Object> pair in copies)
            {
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, (Component)pair.Value, copies);
            }

            if (parent != null)
                copy.transform.SetParent(parent, false);

            copy.transform.position = position;
            copy.transform.rotation = rotation;

            building = wasBuilding;
            WakeTree(copy);
            return (T)copies[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.activeSelfValue = source.activeSelfValue;
            copies[source] = copy;
            copies[source.transform] = copy.transform;

            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;

            foreach (Component component in source.components)
            {
                if (component is Transform)
                    continue;

                Component fresh = (Component)Activator.CreateInstance(component.GetType(), true);
                Attach(copy, fresh);
                copies[component] = fresh;
            }

            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, copies);
                childCopy.transform.SetParent(copy.transform, false);
            }

            return copy;
        }

        /// <summary>
        /// Copies what Unity serializes: a script's public and [SerializeField] fields, and all the
        /// state of the engine's own components. References into the copied hierarchy point at the
        /// copy.
        /// </summary>
        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> copies)
        {
            if (from is Behaviour behaviour)
                ((Behaviour)to).enabledValue = behaviour.enabledValue;

            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) &&
                                          t != typeof(Component); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Engine).Assembly;

                foreach (FieldInfo field in t.GetFields(MemberFlags))
                {
                    if (!engineType && !IsSerialized(field))
                        continue;

                    if (field.IsInitOnly || typeof(Delegate).IsAssignableFrom(field.FieldType))
                        continue;

                    field.SetValue(to, CopyValue(field.GetValue(from), copies));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> copies)
        {
            if (value is Object reference)
                return copies.TryGetValue(reference, out Object copy) ? copy : reference;

            if (value is Array array)
            {
                Array result = Array.CreateInstance(array.GetType().GetElementType(), array.Length);

                for (int i = 0; i < array.Length; i++)
                    result.SetValue(CopyValue(array.GetValue(i), copies), i);

                return result;
            }

            if (value is IList list && value.GetType().IsGenericType)
            {
                IList result = (IList)Activator.CreateInstance(value.GetType());

                foreach (object item in list)
                    result.Add(CopyValue(item, copies));

                return result;
            }

            // Any other value is handed over as the same reference, so the original and its copy
            // share it. That includes an instance of a plain [Serializable] class, whether it sits
            // in a field or in a copied list. Unity's serializer instead gives the clone its own
            // instance of such a value.
            return value;
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsNotSerialized)
                return false;

            return field.IsPublic || field.IsDefined(typeof(SerializeField), true);
        }

        /// <summary>
        /// Unity's serializer never leaves a serialized array or list null.
        /// </summary>
        internal static void FillSerializedCollections(Component component)
        {
            if (!(component is MonoBehaviour))
                return;

            for (Type t = component.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(MemberFlags))
                {
                    if (!IsSerialized(field) || field.IsInitOnly || field.GetValue(component) != null)
                        continue;

                    if (field.FieldType.IsArray)
                        field.SetValue(component, Array.CreateInstance(field.FieldType.GetElementType(), 0));
                    else if (field.FieldType.IsGenericType &&
                             field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                        field.SetValue(component, Activator.CreateInstance(field.FieldType));
                }
            }
        }

        internal static void Destroy(Object target, float delay)
        {
            if (target == null)
                return;

            destroyQueue.Add((target, delay > 0f ? Time.timeValue + delay : double.MinValue));
        }

        private static void DestroyDue()
        {
            bool destroyedAny = true;

            while (destroyedAny)
            {
                destroyedAny = false;

                foreach ((Object target, double due) entry in destroyQueue.ToArray())
                {
                    if (entry.due > Time.timeValue + 1e-6)
                        continue;

                    destroyQueue.Remove(entry);
                    DestroyNow(entry.target);
                    destroyedAny = true;
                }
            }
        }

        private static void DestroyNow(Object target)
        {
            if (target.destroyed)
                return;

            if (target is Component component && !(component is Transform))
            {
                Deactivate(component);
                Remove(component);
                component.gameObject.components.Remove(component);
                return;
            }

            // Destroying a Transform here takes down its whole object and hierarchy. Unity refuses
            // to destroy a Transform, logs an error and leaves the object in place.
            GameObject gameObject = target as GameObject ?? ((Transform)target).gameObject;

            if (gameObject.activeInHierarchy)
                SleepTree(gameObject);

            List<GameObject> tree = new List<GameObject>();
            CollectTree(gameObject, tree);

            foreach (GameObject member in tree)
            {
                foreach (Component part in member.components.ToArray())
                    Remove(part);
            }

            foreach (GameObject member in tree)
            {
                member.destroyed = true;
                objects.Remove(member);
            }

            gameObject.transform.Detach();
        }

        private static void CollectTree(GameObject gameObject, List<GameObject> tree)
        {
            tree.Add(gameObject);

            foreach (Transform child in gameObject.transform.children)
                CollectTree(child.gameObject, tree);
        }

        private static void Remove(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                StopCoroutines(behaviour);

                if (behaviour.awoken)
                    Call(behaviour, "OnDestroy");

                behaviours.Remove(behaviour);
                waitingForStart.Remove(behaviour);
            }
            else if (component is Collider2D collider)
            {
                Physics2D.ColliderGone(collider);
                Physics2D.colliders.Remove(collider);
            }
            else if (component is Rigidbody2D body)
            {
                Physics2D.bodies.Remove(body);
            }

            component.destroyed = true;
        }

        // ---- scenes ----

        /// <summary>
        /// Replaces every object with the scene that build makes, then wakes the new scene's active
        /// objects, as after loading a scene file.
        /// </summary>
        internal static void LoadScene(Action build)
        {
            Physics2D.ForgetContacts();

            foreach (GameObject gameObject in objects.ToArray())
            {
                if (gameObject.transform.parent == null && !gameObject.kept)
                    DestroyNow(gameObject);
            }

            // Pending delayed destroys, running coroutines and not-yet-run Starts are all dropped
            // here, including those belonging to kept objects. Unity keeps them for objects that
            // survive the load, so a kept script's coroutine keeps running and its Start still
            // comes.
            destroyQueue.Clear();
            coroutines.Clear();
            waitingForStart.Clear();

            building = true;

            try
            {
                build();
            }
            finally
            {
                building = false;
            }

            foreach (GameObject gameObject in objects.ToArray())
            {
                if (gameObject.transform.parent == null && !gameObject.kept)
                    WakeTree(gameObject);
            }
        }
    }
}
