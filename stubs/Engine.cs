// Stand-in for Unity's API, not Unity: the engine's loop. It calls the scripts' messages, runs
// frames, fixed steps and coroutines, copies prefabs, destroys objects and loads scenes.
// Engine's public members are the stand-in's own entry points, for the program that plays the
// engine's part; scripts use Unity's API only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static int? sceneToLoad;

        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static bool building;
        static float fixedTimeOwed;
        static int frameCount;

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float resumeAt;
            public int frame;
        }

        /// <summary>
        /// Registers the code that builds the scene with that build index.
        /// </summary>
        public static void RegisterScene(int buildIndex, Action build) => scenes[buildIndex] = build;

        /// <summary>
        /// Starts the engine afresh on the scene with that build index: time starts from zero,
        /// whatever is loaded is unloaded, and the scene is built now.
        /// </summary>
        public static void Start(int buildIndex)
        {
            Time.timeScale = 1f;
            Time.time = Time.realtimeSinceStartup = fixedTimeOwed = 0f;
            Physics.touching.Clear();
            LoadScene(buildIndex);
        }

        static void LoadScene(int buildIndex)
        {
            sceneToLoad = null;
            foreach (GameObject go in objects.Where(o => o.transform.parent == null).ToList())
                Destroy(go);
            FlushDestroys();
            building = true;
            try
            {
                scenes[buildIndex]();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject go in objects.Where(o => o.transform.parent == null).ToList())
                if (go.activeInHierarchy)
                    Enable(go);
        }

        /// <summary>
        /// One frame of deltaTime unscaled seconds: the fixed steps owed, Start, Update,
        /// coroutines, then the frame's destructions and scene load.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.realtimeSinceStartup += deltaTime;
            float scaled = deltaTime * Time.timeScale;
            fixedTimeOwed += scaled;
            // Every owed fixed step is run in the same frame. Unlike Unity, which caps catch-up
            // with Time.maximumDeltaTime, this stub has no upper limit.
            while (fixedTimeOwed >= Time.fixedDeltaTime - 1e-5f)
            {
                fixedTimeOwed -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                RunStarts();
                Broadcast("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
            }
            Time.time += scaled;
            Time.deltaTime = scaled;
            frameCount++;
            RunStarts();
            // This stub sends no LateUpdate, unlike Unity, which calls it on every enabled script
            // after Update each frame.
            Broadcast("Update");
            RunCoroutines();
            FlushDestroys();
            if (sceneToLoad.HasValue)
                LoadScene(sceneToLoad.Value);
        }

        static bool Runs(Component c) =>
            !c.destroyed && c.awoken && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled);

        static void RunStarts()
        {
            Component next;
            while ((next = components.FirstOrDefault(c => c is MonoBehaviour && !c.started && Runs(c))) != null)
            {
                next.started = true;
                Send(next, "Start");
            }
        }

        static void Broadcast(string message)
        {
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour && c.started && Runs(c))
                    Send(c, message);
        }

        /// <summary>
        /// Calls a script's message method, found by name whatever its access; a script's
        /// exception is logged and the frame goes on, as in Unity.
        /// </summary>
        internal static void Send(Component target, string message, object argument = null)
        {
            var key = (target.GetType(), message);
            if (!messages.TryGetValue(key, out MethodInfo method))
                messages[key] = method = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
                return;
            try
            {
                // The method's return value is dropped. A Start declared as IEnumerator therefore
                // never runs its body here, unlike Unity, which runs such a Start as a coroutine.
                method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine("[exception] " + e.InnerException);
            }
        }

        /// <summary>
        /// Sends a message to every script on the object.
        /// </summary>
        internal static void SendToObject(GameObject go, string message, object argument)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour && !c.destroyed && go.activeInHierarchy)
                    Send(c, message, argument);
        }

        internal static void Attach(GameObject go, Component component)
        {
            component.owner = go;
            go.components.Add(component);
            components.Add(component);
        }

        internal static void Added(Component component)
        {
            FillSerializedDefaults(component);
            if (!building && component.gameObject.activeInHierarchy)
                Wake(component);
        }

        static void Wake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (!c.enableSent && Runs(c))
            {
                c.enableSent = true;
                Send(c, "OnEnable");
            }
        }

        static void Enable(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (go.activeInHierarchy)
                    Wake(c);
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeInHierarchy)
                    Enable(child.gameObject);
        }

        static void Disable(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                Stop(c);
            foreach (Transform child in go.transform.children.ToArray())
                Disable(child.gameObject);
        }

        /// <summary>
        /// Ends the component's coroutines and disables it, as deactivation and Destroy do.
        /// </summary>
        static void Stop(Component c)
        {
            routines.RemoveAll(r => r.owner == (object)c);
            Disable(c);
        }

        static void Disable(Component c)
        {
            if (c.enableSent)
            {
                c.enableSent = false;
                Send(c, "OnDisable");
            }
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (!wasActive && go.activeInHierarchy && !building)
                Enable(go);
            else if (wasActive && !go.activeInHierarchy)
                Disable(go);
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (!behaviour.awoken || !behaviour.gameObject.activeInHierarchy)
                return;
            if (behaviour.enabled)
                Wake(behaviour);
            else
                Disable(behaviour);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            var routine = new Routine { owner = owner, body = body };
            Advance(routine);
            return new Coroutine();
        }

        /// <summary>
        /// Runs the routine to its next yield; an ended routine is dropped.
        /// </summary>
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
                Console.WriteLine("[exception] " + e);
                return;
            }
            // Only WaitForSeconds delays the resume in this stub; any other yielded value resumes
            // on the next frame. Unity treats some yielded values differently, for example a
            // yielded Coroutine waits until that coroutine ends.
            routine.resumeAt = routine.body.Current is WaitForSeconds wait ? Time.time + wait.seconds : Time.time;
            routine.frame = frameCount;
            routines.Add(routine);
        }

        static void RunCoroutines()
        {
            foreach (Routine routine in routines.ToArray())
                if (routines.Contains(routine) && routine.frame < frameCount && Time.time >= routine.resumeAt - 1e-5f)
                    Advance(routine);
        }

        internal static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null) && !obj.destroyed && !destroyQueue.Contains(obj))
                destroyQueue.Add(obj);
        }

        static void FlushDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                if (obj.destroyed)
                    continue;
                var doomed = new List<Component>();
                if (obj is GameObject go)
                    Collect(go, doomed);
                else
                    doomed.Add((Component)obj);
                foreach (Component c in doomed)
                {
                    Stop(c);
                    if (c.awoken)
                        Send(c, "OnDestroy");
                }
                foreach (Component c in doomed)
                {
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                    components.Remove(c);
                }
                if (obj is GameObject root)
                {
                    root.transform.parent?.children.Remove(root.transform);
                    MarkDestroyed(root);
                }
            }
        }

        static void Collect(GameObject go, List<Component> into)
        {
            into.AddRange(go.components);
            foreach (Transform child in go.transform.children)
                Collect(child.gameObject, into);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            objects.Remove(go);
            foreach (Transform child in go.transform.children)
                MarkDestroyed(child.gameObject);
        }

        /// <summary>
        /// Copies the whole hierarchy with every component's serialized fields; references into
        /// the copied hierarchy point at the copies.
        /// </summary>
        internal static GameObject Instantiate(GameObject original, Vector3? position, Quaternion? rotation)
        {
            var copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneTree(original, null, copies);
            foreach (KeyValuePair<object, object> pair in copies)
                if (pair.Key is Component source)
                    CopyFields(source, pair.Value, typeof(Component), copies);
            copy.name = original.name + "(Clone)";
            if (position.HasValue)
            {
                copy.transform.localPosition = position.Value;
                copy.transform.localRotation = rotation.Value;
            }
            if (!building && copy.activeInHierarchy)
                Enable(copy);
            return copy;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> copies)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer, activeSelfValue = source.activeSelf };
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            if (parent != null)
            {
                copy.transform.parentTransform = parent;
                parent.children.Add(copy.transform);
            }
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                var component = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(copy, component);
                copies[c] = component;
            }
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, copy.transform, copies);
            return copy;
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type, Type stop)
        {
            for (; type != null && type != stop && type != typeof(Object); type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        yield return f;
        }

        static bool Serializable(Type type) => (type.Attributes & TypeAttributes.Serializable) != 0;

        static void CopyFields(object source, object target, Type stop, Dictionary<object, object> copies)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType(), stop))
                f.SetValue(target, CopyValue(f.GetValue(source), copies));
        }

        static object CopyValue(object value, Dictionary<object, object> copies)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return copies.TryGetValue(o, out object copy) ? copy : o;
                case UnityEvent e:
                    return e.CopyFor(o => copies.TryGetValue(o, out object copy) ? (Object)copy : o);
                case Array array:
                    Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                        newArray.SetValue(CopyValue(array.GetValue(i), copies), i);
                    return newArray;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list)
                        newList.Add(CopyValue(item, copies));
                    return newList;
            }
            Type type = value.GetType();
            // A reference to a class without [Serializable] is shared with the copy. Unity does
            // not serialize such a field, so its copy keeps its default value instead.
            if (type.IsValueType || !Serializable(type) || value is string)
                return value;
            object instance = Activator.CreateInstance(type, true);
            CopyFields(value, instance, null, copies);
            return instance;
        }

        /// <summary>
        /// Serialized list, array and [Serializable] class fields left null get an empty
        /// instance, as Unity's serializer gives them.
        /// </summary>
        internal static void FillSerializedDefaults(object target)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType(), typeof(Component)))
            {
                Type type = f.FieldType;
                if (f.GetValue(target) != null || typeof(Object).IsAssignableFrom(type) || type == typeof(string) || !Serializable(type) && !type.IsArray)
                    continue;
                if (type.IsArray)
                {
                    f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (!type.IsValueType)
                {
                    object instance = Activator.CreateInstance(type, true);
                    FillSerializedDefaults(instance);
                    f.SetValue(target, instance);
                }
            }
        }
    }
}
