// Stand-in for the Unity player loop (Unity engine core; not a Unity API: the host and tests drive it).
// Keeps the registry of live objects, sends the script messages in Unity's order (Awake/OnEnable on
// activation, Start before the first Update, FixedUpdate, Update, LateUpdate, OnDisable/OnDestroy),
// runs coroutines and Invokes, the 2D trigger pass, the tween and input ends of the frame, and the
// destroy queue. One Step call is one frame of the given length. Messages are methods found by name
// (any visibility, inherited too); an exception thrown by a message is logged and kept in Exceptions,
// and the frame goes on, as in Unity. No rendering, no audio, no editor callbacks, no threads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Advances a simulated frame loop over shared static state: the lists of live GameObjects,
    /// root Transforms, behaviours (kept sorted by DefaultExecutionOrder at registration) and
    /// ScriptableObjects. Step moves the clocks and then runs each phase in turn, while the
    /// activation and destroy paths send the lifecycle messages and use per-behaviour flags
    /// (m_Awoken, m_Started, m_OnEnableCalled) so that no message is sent twice. Messages are found
    /// by reflection and their MethodInfo is cached per type, name and argument type. Step must not
    /// be called again from inside a frame.
    /// </summary>
    public static class EngineLoop
    {
        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<Transform> s_Roots = new List<Transform>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
        private static readonly List<Object> s_DestroyQueue = new List<Object>();
        private static readonly List<KeyValuePair<Object, double>> s_TimedDestroy = new List<KeyValuePair<Object, double>>();
        private static readonly List<Exception> s_Exceptions = new List<Exception>();
        private static long s_Seq;
        private static double s_Time, s_UnscaledTime, s_FixedAccumulator;
        private static bool s_InFrame;

        /// <summary>Set by Application.Quit; Run stops when it is true.</summary>
        internal static bool QuitRequested { get; set; }

        /// <summary>Exceptions thrown by messages, coroutines and Invokes that the loop caught and logged.</summary>
        public static IReadOnlyList<Exception> Exceptions => s_Exceptions;

        /// <summary>Called by SceneManager.LoadScene with the scene's name after the old scene's objects are
        /// gone and before sceneLoaded is raised: the host builds the scene's content here.</summary>
        public static Action<string> SceneBuilder { get; set; }

        // ================= driving =================

        /// <summary>Runs one frame of deltaTime seconds (unscaled). Order: a pending scene load; Start of the
        /// behaviours not started yet; FixedUpdate per whole fixed step of scaled time; 2D physics (bodies move
        /// by velocity, trigger messages); Update; due Invokes; coroutines; tweens; LateUpdate; the input
        /// devices' end of frame; the destroy queue (Destroy, and Destroy(obj, t) that came due); a scene
        /// load asked for during the frame.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            if (s_InFrame) throw new InvalidOperationException("EngineLoop.Step called from inside a frame");
            s_InFrame = true;
            try
            {
                if (deltaTime < 0f) deltaTime = 0f;
                Time.s_FrameCount++;
                Time.s_UnscaledDeltaTime = deltaTime;
                s_UnscaledTime += deltaTime;
                Time.s_UnscaledTime = (float)s_UnscaledTime;
                // The frame's time is not clamped to Time.maximumDeltaTime here, unlike Unity, so
                // a long step gives Update, tweens, timers and the fixed-step accumulator its
                // whole scaled length.
                float scaled = deltaTime * Time.timeScale;
                Time.s_DeltaTime = scaled;
                s_Time += scaled;
                Time.s_Time = (float)s_Time;

                SceneManagement.SceneManager.ProcessPendingLoad();

                RunStarts();
                RunFixedSteps(scaled);
                // 2D physics moves once per frame with the frame's scaled time, after all fixed
                // steps; Unity's default 2D simulation mode instead steps the physics once per
                // FixedUpdate with fixedDeltaTime.
                Physics2DWorld.Step(scaled);
                RunMessage("Update");
                InvokeScheduler.Tick();
                CoroutineRunner.RunPhase();
                DG.Tweening.TweenEngine.Update(scaled, deltaTime);
                RunMessage("LateUpdate");
                UnityEngine.InputSystem.InputEngine.EndFrame();
                ProcessDestroyQueue();
                Compact();
                SceneManagement.SceneManager.ProcessPendingLoad();
            }
            finally
            {
                s_InFrame = false;
            }
        }

        /// <summary>Runs up to frames frames (stops early when Application.Quit was called); returns how many ran.</summary>
        public static int Run(int frames, float deltaTime = 1f / 60f)
        {
            int n = 0;
            while (n < frames && !QuitRequested)
            {
                Step(deltaTime);
                n++;
            }
            return n;
        }

        /// <summary>Destroys every object (messages run), clears the queues, coroutines, invokes, physics
        /// contacts, loaded resources and scene state, and sets time back to 0 with timeScale 1.</summary>
        public static void Reset()
        {
            foreach (Transform root in s_Roots.ToArray())
                if (Object.IsAlive(root) && Object.IsAlive(root.m_GameObject)) DestroyNow(root.m_GameObject);
            foreach (GameObject go in s_GameObjects.ToArray())
                if (Object.IsAlive(go)) DestroyNow(go);
            foreach (ScriptableObject so in s_ScriptableObjects.ToArray())
                if (Object.IsAlive(so)) so.m_Destroyed = true;
            s_GameObjects.Clear();
            s_Roots.Clear();
            s_Behaviours.Clear();
            s_ScriptableObjects.Clear();
            s_DestroyQueue.Clear();
            s_TimedDestroy.Clear();
            s_Exceptions.Clear();
            CoroutineRunner.Clear();
            InvokeScheduler.Clear();
            Physics2DWorld.Clear();
            DG.Tweening.TweenEngine.Reset();
            UnityEngine.InputSystem.InputEngine.Reset();
            Resources.Clear();
            SceneManagement.SceneManager.ResetState();
            Time.ResetAll();
            s_Time = s_UnscaledTime = s_FixedAccumulator = 0;
            QuitRequested = false;
        }

        /// <summary>Calls every static method marked [RuntimeInitializeOnLoadMethod] in the assembly
        /// (SubsystemRegistration, AfterAssembliesLoaded, BeforeSplashScreen, BeforeSceneLoad, AfterSceneLoad order).</summary>
        public static void RunRuntimeInitializeMethods(Assembly assembly)
        {
            var found = new List<KeyValuePair<MethodInfo, RuntimeInitializeLoadType>>();
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (Type t in types)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (a != null && m.GetParameters().Length == 0 && !m.ContainsGenericParameters) found.Add(new KeyValuePair<MethodInfo, RuntimeInitializeLoadType>(m, a.loadType));
                }
            RuntimeInitializeLoadType[] order =
            {
                RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad,
                RuntimeInitializeLoadType.AfterSceneLoad,
            };
            foreach (RuntimeInitializeLoadType lt in order)
                foreach (var kv in found)
                    if (kv.Value == lt)
                    {
                        try { kv.Key.Invoke(null, null); }
                        catch (TargetInvocationException e) { ReportException(e.InnerException ?? e); }
                    }
        }

        /// <summary>Turns a root GameObject into a prefab: an asset that Instantiate copies. It and its children
        /// are no longer scene objects: activeInHierarchy is false (no messages, physics, Find or FindObjectsOfType),
        /// while activeSelf keeps its value for the copies, which are ordinary active scene objects.
        /// Mark it before adding the components so that none of its scripts runs.</summary>
        public static GameObject MarkAsPrefab(GameObject go)
        {
            if (!Object.IsAlive(go)) return go;
            if (go.m_Transform.m_Parent != null) go.m_Transform.SetParent(null, true);
            bool was = go.activeInHierarchy;
            go.m_IsPrefab = true;
            go.m_DontDestroyOnLoad = true;
            s_Roots.Remove(go.m_Transform);
            if (was) OnBecameInactive(go);
            return go;
        }

        /// <summary>Names a layer (the project's layer settings): LayerMask.NameToLayer/GetMask/LayerToName use it.
        /// Layers 0-5 have Unity's built-in names.</summary>
        public static void DefineLayer(int layer, string name) => LayerMask.Define(layer, name);

        // ================= frame parts =================

        private static void RunStarts()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Started || !mb.m_Awoken || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    any = true;
                    object r = Send(mb, "Start", null, null);
                    if (r is IEnumerator e && mb.isActiveAndEnabled) mb.StartCoroutine(e);
                }
                if (!any) break;
            }
        }

        private static void RunFixedSteps(float scaled)
        {
            s_FixedAccumulator += scaled;
            float fdt = Time.fixedDeltaTime;
            int steps = 0;
            while (s_FixedAccumulator >= fdt - 1e-7 && steps < 16)
            {
                s_FixedAccumulator -= fdt;
                steps++;
                Time.s_FixedTime += fdt;
                Time.s_InFixedStep = true;
                try { RunMessage("FixedUpdate"); }
                finally { Time.s_InFixedStep = false; }
            }
            // After 16 fixed steps in one frame the rest of the accumulated time is dropped; Unity
            // limits the catch-up instead by clamping the frame's time to Time.maximumDeltaTime.
            if (steps == 16) s_FixedAccumulator = 0;
        }

        private static void RunMessage(string message)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Started || !mb.isActiveAndEnabled) continue;
                MethodInfo m = MessageCache.Find(mb.GetType(), message, null);
                if (m == null) continue;
                Invoke(mb, m, null);
            }
        }

        private static void ProcessDestroyQueue()
        {
            for (int i = s_TimedDestroy.Count - 1; i >= 0; i--)
            {
                if (s_TimedDestroy[i].Value <= s_Time + 1e-6)
                {
                    s_DestroyQueue.Add(s_TimedDestroy[i].Key);
                    s_TimedDestroy.RemoveAt(i);
                }
            }
            for (int guard = 0; guard < 64 && s_DestroyQueue.Count > 0; guard++)
            {
                Object[] batch = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (Object o in batch)
                    if (Object.IsAlive(o)) DestroyNow(o);
            }
        }

        private static void Compact()
        {
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_ScriptableObjects.RemoveAll(s => s.m_Destroyed);
            s_Roots.RemoveAll(t => t.m_Destroyed);
            Physics2DWorld.Compact();
        }

        // ================= registry =================

        internal static void RegisterGameObject(GameObject go)
        {
            s_GameObjects.Add(go);
            if (go.m_Transform.m_Parent == null) s_Roots.Add(go.m_Transform);
        }

        internal static void RegisterComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.m_Seq = ++s_Seq;
                var a = (DefaultExecutionOrder)Attribute.GetCustomAttribute(mb.GetType(), typeof(DefaultExecutionOrder), false);
                mb.m_Order = a?.order ?? 0;
                int i = s_Behaviours.Count;
                while (i > 0 && s_Behaviours[i - 1].m_Order > mb.m_Order) i--;
                s_Behaviours.Insert(i, mb);
            }
            Physics2DWorld.Register(c);
        }

        internal static void RegisterScriptableObject(ScriptableObject so)
        {
            s_ScriptableObjects.Add(so);
            ScriptableObject.Awaken(so);
        }

        internal static List<Transform> RootList() => s_Roots;

        internal static void AddRoot(Transform t)
        {
            if (t.m_GameObject != null && t.m_GameObject.m_IsPrefab) return;
            if (!s_Roots.Contains(t)) s_Roots.Add(t);
        }

        internal static void RemoveRoot(Transform t) => s_Roots.Remove(t);

        internal static void ReplaceRoot(Transform old, Transform now)
        {
            int i = s_Roots.IndexOf(old);
            if (i >= 0) s_Roots[i] = now;
        }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed && !go.InPrefab) yield return go;
        }

        internal static IEnumerable<GameObject> RootGameObjects()
        {
            foreach (Transform t in s_Roots.ToArray())
                if (!t.m_Destroyed && !t.m_GameObject.m_Destroyed) yield return t.m_GameObject;
        }

        internal static IEnumerable<Object> EnumerateObjects(Type type, bool includeInactive)
        {
            if (type.IsAssignableFrom(typeof(GameObject)))
                foreach (GameObject go in AllGameObjects())
                    if (includeInactive || go.activeInHierarchy) yield return go;
            if (type == typeof(Object) || typeof(Component).IsAssignableFrom(type) || type.IsInterface)
                foreach (GameObject go in AllGameObjects())
                {
                    if (!includeInactive && !go.activeInHierarchy) continue;
                    foreach (Component c in go.m_Components.ToArray())
                        if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
                }
            if (type == typeof(Object) || typeof(ScriptableObject).IsAssignableFrom(type))
                foreach (ScriptableObject so in s_ScriptableObjects.ToArray())
                    if (!so.m_Destroyed && type.IsInstanceOfType(so)) yield return so;
        }

        // ================= activation =================

        internal static void OnBecameActive(GameObject root)
        {
            var list = new List<MonoBehaviour>();
            CollectBehaviours(root.m_Transform, list, true);
            foreach (MonoBehaviour mb in list.OrderBy(b => b.m_Order))
            {
                if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) continue;
                ActivateBehaviour(mb);
            }
        }

        internal static void OnBecameInactive(GameObject root)
        {
            var list = new List<MonoBehaviour>();
            CollectBehaviours(root.m_Transform, list, false);
            foreach (MonoBehaviour mb in list)
            {
                if (mb.m_Destroyed || !mb.m_OnEnableCalled) continue;
                if (mb.m_GameObject.activeInHierarchy) continue;
                mb.m_OnEnableCalled = false;
                Send(mb, "OnDisable", null, null);
            }
            foreach (MonoBehaviour mb in list)
                if (!mb.m_GameObject.activeInHierarchy) CoroutineRunner.StopAll(mb);
        }

        /// <summary>Awake (once) then OnEnable (when enabled) for one behaviour on an active GameObject.</summary>
        internal static void ActivateBehaviour(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Send(mb, "Awake", null, null);
                if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) return;
            }
            if (mb.m_Enabled && !mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = true;
                Send(mb, "OnEnable", null, null);
            }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb)) return;
            if (mb.m_Enabled)
            {
                if (mb.m_GameObject.activeInHierarchy) ActivateBehaviour(mb);
            }
            else if (mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                Send(mb, "OnDisable", null, null);
            }
        }

        /// <summary>Behaviours of the subtree in tree order; with activeOnly, only under active GameObjects.</summary>
        private static void CollectBehaviours(Transform t, List<MonoBehaviour> list, bool activeOnly)
        {
            GameObject go = t.m_GameObject;
            if (activeOnly && !go.m_ActiveSelf) return;
            foreach (Component c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed) list.Add(mb);
            foreach (Transform ch in t.m_Children.ToArray())
                CollectBehaviours(ch, list, activeOnly);
        }

        // ================= destroying =================

        internal static void QueueDestroy(Object obj, float t)
        {
            if (t > 0f) s_TimedDestroy.Add(new KeyValuePair<Object, double>(obj, s_Time + t));
            else if (!s_DestroyQueue.Contains(obj)) s_DestroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform tr:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                case ScriptableObject so:
                    Send(so, "OnDisable", null, null);
                    Send(so, "OnDestroy", null, null);
                    so.m_Destroyed = true;
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            var behaviours = new List<MonoBehaviour>();
            CollectBehaviours(go.m_Transform, behaviours, false);
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.m_Destroyed || !mb.m_OnEnableCalled) continue;
                mb.m_OnEnableCalled = false;
                Send(mb, "OnDisable", null, null);
            }
            foreach (MonoBehaviour mb in behaviours)
            {
                CoroutineRunner.StopAll(mb);
                InvokeScheduler.Cancel(mb, null);
                if (!mb.m_Destroyed && mb.m_Awoken) Send(mb, "OnDestroy", null, null);
            }
            if (go.m_Destroyed) return;
            Transform t = go.m_Transform;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            else s_Roots.Remove(t);
            MarkDestroyed(t);
        }

        private static void MarkDestroyed(Transform t)
        {
            foreach (Transform ch in t.m_Children.ToArray()) MarkDestroyed(ch);
            GameObject go = t.m_GameObject;
            foreach (Component c in go.m_Components)
            {
                if (c is MonoBehaviour mb)
                {
                    CoroutineRunner.StopAll(mb);
                    InvokeScheduler.Cancel(mb, null);
                }
                c.m_Destroyed = true;
            }
            go.m_Destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.m_OnEnableCalled)
                {
                    mb.m_OnEnableCalled = false;
                    Send(mb, "OnDisable", null, null);
                }
                CoroutineRunner.StopAll(mb);
                InvokeScheduler.Cancel(mb, null);
                if (mb.m_Awoken && !mb.m_Destroyed) Send(mb, "OnDestroy", null, null);
            }
            if (c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        // ================= messages =================

        /// <summary>Calls a parameterless message on a behaviour or ScriptableObject if it declares it.</summary>
        internal static object SendMessage(Object target, string message) => Send(target, message, null, null);

        /// <summary>Calls a message with one argument (or, if declared so, without it).</summary>
        internal static object Send(Object target, string message, Type argType, object arg)
        {
            if (target == null) return null;
            MethodInfo m = MessageCache.Find(target.GetType(), message, argType);
            if (m == null) return null;
            return Invoke(target, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ReportException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void ReportException(Exception e)
        {
            if (s_Exceptions.Count < 1000) s_Exceptions.Add(e);
            Debug.LogException(e);
        }

        internal static double TimeAsDouble => s_Time;
    }

    /// <summary>Message lookup by name: instance methods of any visibility, the most derived first,
    /// stopping at the engine's own MonoBehaviour/ScriptableObject/Object classes.</summary>
    internal static class MessageCache
    {
        private static readonly Dictionary<(Type, string, Type), MethodInfo> s_Cache = new Dictionary<(Type, string, Type), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, Type argType)
        {
            var key = (type, name, argType);
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(key, out MethodInfo m)) return m;
                m = Lookup(type, name, argType);
                s_Cache[key] = m;
                return m;
            }
        }

        private static MethodInfo Lookup(Type type, string name, Type argType)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo found = null;
                if (argType != null)
                    found = t.GetMethod(name, flags, null, new[] { argType }, null);
                if (found == null)
                    found = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (found != null && !found.ContainsGenericParameters) return found;
            }
            return null;
        }
    }

    /// <summary>Runs the coroutines: each waits for a frame, scaled seconds, the end of the frame, another
    /// coroutine or a nested enumerator / custom yield instruction, and is resumed by RunPhase.</summary>
    internal static class CoroutineRunner
    {
        private const int WaitFrame = 0, WaitTime = 1, WaitCoroutine = 3;
        private static readonly List<Coroutine> s_All = new List<Coroutine>();
        private static long s_Seq;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_Owner = owner, m_Routine = routine, m_Seq = ++s_Seq };
            co.m_Stack.Push(routine);
            s_All.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(Coroutine co)
        {
            if (co.m_Done) return;
            Finish(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            if (s_All.Count == 0) return;
            foreach (Coroutine co in s_All.ToArray())
                if (!co.m_Done && ReferenceEquals(co.m_Owner, owner)) Finish(co);
        }

        internal static void Clear() => s_All.Clear();

        internal static void RunPhase()
        {
            int frame = Time.frameCount;
            double now = EngineLoop.TimeAsDouble;
            foreach (Coroutine co in s_All.ToArray())
            {
                if (co.m_Done || co.m_Running) continue;
                if (!Object.IsAlive(co.m_Owner)) { Finish(co); continue; }
                bool ready;
                switch (co.m_WaitKind)
                {
                    case WaitFrame: ready = frame >= co.m_ResumeFrame; break;
                    case WaitTime: ready = frame >= co.m_ResumeFrame && now + 1e-6 >= co.m_ResumeTime; break;
                    case WaitCoroutine: ready = co.m_WaitFor == null || co.m_WaitFor.m_Done; break;
                    default: ready = true; break;
                }
                if (ready) Advance(co);
            }
            s_All.RemoveAll(c => c.m_Done);
        }

        private static void Advance(Coroutine co)
        {
            if (co.m_Done || co.m_Running) return;
            co.m_Running = true;
            try
            {
                while (!co.m_Done)
                {
                    if (co.m_Stack.Count == 0) { Finish(co); break; }
                    IEnumerator top = co.m_Stack.Peek();
                    bool moved;
                    try
                    {
                        moved = top.MoveNext();
                    }
                    catch (Exception e)
                    {
                        EngineLoop.ReportException(e);
                        Finish(co);
                        break;
                    }
                    if (co.m_Done) break;
                    if (!moved)
                    {
                        co.m_Stack.Pop();
                        continue;
                    }
                    if (top is CustomYieldInstruction)
                    {
                        WaitNextFrame(co);
                        break;
                    }
                    object y = top.Current;
                    if (y is Coroutine other)
                    {
                        if (other.m_Done || other == co) continue;
                        co.m_WaitKind = WaitCoroutine;
                        co.m_WaitFor = other;
                        break;
                    }
                    if (y is IEnumerator nested)
                    {
                        co.m_Stack.Push(nested);
                        continue;
                    }
                    if (y is WaitForSeconds w)
                    {
                        co.m_WaitKind = WaitTime;
                        co.m_ResumeFrame = Time.frameCount + 1;
                        co.m_ResumeTime = EngineLoop.TimeAsDouble + w.m_Seconds;
                        break;
                    }
                    WaitNextFrame(co);
                    break;
                }
            }
            finally
            {
                co.m_Running = false;
            }
        }

        private static void WaitNextFrame(Coroutine co)
        {
            co.m_WaitKind = WaitFrame;
            co.m_ResumeFrame = Time.frameCount + 1;
        }

        private static void Finish(Coroutine co)
        {
            if (co.m_Done) return;
            co.m_Done = true;
            co.m_Stack.Clear();
            foreach (Coroutine w in s_All.ToArray())
            {
                if (w.m_Done || w.m_WaitKind != WaitCoroutine || w.m_WaitFor != co) continue;
                w.m_WaitFor = null;
                if (Object.IsAlive(w.m_Owner)) Advance(w);
                else Finish(w);
            }
        }
    }

    /// <summary>Invoke / InvokeRepeating: calls a behaviour's method by name after scaled seconds.</summary>
    internal static class InvokeScheduler
    {
        private sealed class Entry
        {
            internal MonoBehaviour Target;
            internal string Name;
            internal MethodInfo Method;
            internal double Due;
            internal float Repeat;
            internal bool Cancelled;
        }

        private static readonly List<Entry> s_Entries = new List<Entry>();

        internal static void Add(MonoBehaviour mb, string methodName, float time, float repeat)
        {
            MethodInfo m = methodName == null ? null : MessageCache.Find(mb.GetType(), methodName, null);
            if (m == null || m.GetParameters().Length != 0)
            {
                Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            s_Entries.Add(new Entry { Target = mb, Name = methodName, Method = m, Due = EngineLoop.TimeAsDouble + Math.Max(0f, time), Repeat = repeat });
        }

        internal static void Cancel(MonoBehaviour mb, string methodName)
        {
            if (s_Entries.Count == 0) return;
            foreach (Entry e in s_Entries)
                if (ReferenceEquals(e.Target, mb) && (methodName == null || e.Name == methodName)) e.Cancelled = true;
            s_Entries.RemoveAll(e => e.Cancelled);
        }

        internal static void Clear() => s_Entries.Clear();

        internal static void Tick()
        {
            double now = EngineLoop.TimeAsDouble;
            foreach (Entry e in s_Entries.OrderBy(x => x.Due).ToArray())
            {
                if (e.Cancelled) continue;
                if (!Object.IsAlive(e.Target)) { e.Cancelled = true; continue; }
                if (e.Due > now + 1e-6) continue;
                if (e.Repeat > 0f) e.Due += e.Repeat;
                else e.Cancelled = true;
                EngineLoop.Invoke(e.Target, e.Method, null);
            }
            s_Entries.RemoveAll(e => e.Cancelled);
        }
    }
}
