/* Stand-in for the Unity player itself: the player loop that a host program or a test drives.
   It keeps the live GameObjects and components, runs the [RuntimeInitializeOnLoadMethod] boot
   methods, and steps frames in simulated time (each frame advances the clock by FrameStep; nothing
   waits on the wall clock). AddComponent on an active object runs Awake and OnEnable at once, as
   Unity does. A frame: drain the main-thread SynchronizationContext; Start before a component's
   first Update; Update; coroutines; LeanTween delayed calls; the Frame event (UI
   Toolkit); then the objects destroyed this frame go; the keys pressed for the frame are released.
   Engine messages are found by reflection by name on the component's runtime type; an exception
   thrown by one is logged through Debug.LogException and the frame goes on, as in Unity. */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>Simulated seconds per frame.</summary>
        public static float FrameStep = 0.02f;

        /// <summary>Raised once per frame after coroutines and LeanTween (UI Toolkit schedulers, layout, repaint).</summary>
        public static event System.Action Frame;

        /// <summary>Raised by Reset once the engine's own state is cleared.</summary>
        public static event System.Action Resetting;

        public static bool QuitRequested { get; private set; }

        static string s_dataPath, s_resourcesRoot;

        /// <summary>Folder for PlayerPrefs and Application.persistentDataPath.</summary>
        public static string DataPath
        {
            get
            {
                if (s_dataPath == null)
                {
                    string local = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                    s_dataPath = System.IO.Path.Combine(string.IsNullOrEmpty(local) ? "/tmp" : local, "ur-client-data");
                }
                System.IO.Directory.CreateDirectory(s_dataPath);
                return s_dataPath;
            }
            set { s_dataPath = value; PlayerPrefs.Unload(); }
        }

        /// <summary>The Resources folder Resources.Load reads (default: the first `Resources/` beside a Game.csproj up from here).</summary>
        public static string ResourcesRoot
        {
            get => s_resourcesRoot ??= FindResourcesFolder();
            set => s_resourcesRoot = value;
        }

        static string FindResourcesFolder()
        {
            foreach (var start in new[] { System.IO.Directory.GetCurrentDirectory(), System.AppContext.BaseDirectory })
                for (var dir = new System.IO.DirectoryInfo(start); dir != null; dir = dir.Parent)
                    if (System.IO.File.Exists(System.IO.Path.Combine(dir.FullName, "Game.csproj"))
                        && System.IO.Directory.Exists(System.IO.Path.Combine(dir.FullName, "Resources")))
                        return System.IO.Path.Combine(dir.FullName, "Resources");
            return System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "Resources");
        }

        // ---- state -----------------------------------------------------------------------------

        static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        static readonly List<Component> s_components = new List<Component>();
        static readonly List<Object> s_destroyQueue = new List<Object>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly EngineSynchronizationContext s_context = new EngineSynchronizationContext();
        static Thread s_mainThread;

        internal static double s_time, s_unscaledTime;
        internal static float s_deltaTime;
        internal static int s_frameCount;
        internal static bool InFrame { get; private set; }
        internal static bool OnMainThread => s_mainThread == null || Thread.CurrentThread == s_mainThread;

        internal static void RegisterGameObject(GameObject go) => s_gameObjects.Add(go);
        internal static void RegisterComponent(Component c) => s_components.Add(c);
        internal static GameObject[] AllGameObjects() => s_gameObjects.ToArray();
        internal static void QueueDestroy(Object o) => s_destroyQueue.Add(o);

        // ---- boot ------------------------------------------------------------------------------

        /// <summary>Invokes the static methods of the given phase marked [RuntimeInitializeOnLoadMethod], whatever their access.</summary>
        public static void RunBootMethods(Assembly game, RuntimeInitializeLoadType phase)
        {
            InstallContext();
            System.Type[] types;
            try { types = game.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = System.Array.FindAll(e.Types, t => t != null); }
            foreach (var t in types)
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>(false);
                    if (attr == null || attr.loadType != phase || m.GetParameters().Length != 0) continue;
                    try { m.Invoke(null, null); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                }
        }

        // ---- frames ----------------------------------------------------------------------------

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Steps frames until done() holds (checked before each frame), sleeping ~1 ms of wall time per frame so real I/O can progress.</summary>
        public static bool RunUntil(System.Func<bool> done, int maxFrames = 20000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                Step();
                Thread.Sleep(1);
            }
            return done();
        }

        static void InstallContext()
        {
            s_mainThread = Thread.CurrentThread;
            if (SynchronizationContext.Current != s_context) SynchronizationContext.SetSynchronizationContext(s_context);
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            if (InFrame) throw new System.InvalidOperationException("EngineHost.Step was called from inside a frame.");
            InstallContext();
            InFrame = true;
            try
            {
                s_frameCount++;
                s_deltaTime = FrameStep * Time.timeScale;
                s_unscaledTime += FrameStep;
                s_time += s_deltaTime;
                Input.BeginFrame();
                s_context.Drain();

                foreach (var c in s_components.ToArray())
                {
                    if (c.m_destroyed || !c.m_enableSent || c.m_started) continue;
                    c.m_started = true;
                    if (SendMessage(c, "Start") is IEnumerator e && c is MonoBehaviour mb && !mb.m_destroyed) mb.StartCoroutine(e);
                }
                foreach (var c in s_components.ToArray())
                    if (!c.m_destroyed && c.m_enableSent && c.m_started) SendMessage(c, "Update");

                foreach (var co in s_coroutines.ToArray())
                    if (!co.m_done && IsReady(co)) Advance(co);
                Safe(global::LeanTween.RunFrame);
                var frame = Frame;
                if (frame != null)
                    foreach (System.Action h in frame.GetInvocationList()) Safe(h);

                while (s_destroyQueue.Count > 0)
                {
                    var batch = s_destroyQueue.ToArray();
                    s_destroyQueue.Clear();
                    foreach (var o in batch) Safe(o.DestroyNow);
                }
            }
            finally
            {
                InFrame = false;
                Input.EndFrame();
            }
        }

        static void Safe(System.Action a)
        {
            try { a(); }
            catch (System.Exception e) { Debug.LogException(e); }
        }

        /// <summary>Awake then OnEnable for a component not yet awake (its object was just activated).</summary>
        internal static void Awaken(Component c)
        {
            if (c.m_awakened || c.m_destroyed) return;
            c.m_awakened = true;
            SendMessage(c, "Awake");
            if (!c.m_destroyed) c.RefreshEnabledState();
        }

        // ---- teardown --------------------------------------------------------------------------

        internal static void TearDownComponent(Component c)
        {
            if (c.m_destroyed || c.m_dying) return;
            c.m_dying = true;
            if (c.m_enableSent)
            {
                c.m_enableSent = false;
                SendMessage(c, "OnDisable");
            }
            if (c.m_awakened) SendMessage(c, "OnDestroy");
            if (c is MonoBehaviour mb) StopAllCoroutines(mb);
            c.m_gameObject?.m_components.Remove(c);
            s_components.Remove(c);
            c.m_destroyed = true;
        }

        internal static void TearDownGameObject(GameObject go)
        {
            if (go.m_destroyed || go.m_dying) return;
            go.m_dying = true;
            foreach (var c in go.m_components.ToArray())
                if (!(c is Transform)) TearDownComponent(c);
            var t = go.transform;
            foreach (var child in t.m_children.ToArray())
                if (child.m_gameObject != null) TearDownGameObject(child.m_gameObject);
            t.m_parent?.m_children.Remove(t);
            t.m_parent = null;
            t.m_destroyed = true;
            s_components.Remove(t);
            go.m_destroyed = true;
            s_gameObjects.Remove(go);
        }

        // ---- messages --------------------------------------------------------------------------

        static readonly ConcurrentDictionary<(System.Type, string, int), MethodInfo> s_methods =
            new ConcurrentDictionary<(System.Type, string, int), MethodInfo>();

        /// <summary>An instance method by name and parameter count on the type or its bases, whatever its access.</summary>
        static MethodInfo FindMethod(System.Type type, string name, int parameterCount) =>
            s_methods.GetOrAdd((type, name, parameterCount), key =>
            {
                for (var t = key.Item1; t != null && t != typeof(Object); t = t.BaseType)
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == key.Item2 && m.GetParameters().Length == key.Item3 && !m.ContainsGenericParameters)
                            return m;
                return null;
            });

        /// <summary>Sends an engine message if the object's type declares it; returns its result.</summary>
        internal static object SendMessage(Object target, string message, params object[] args)
        {
            var m = FindMethod(target.GetType(), message, args.Length);
            if (m == null) return null;
            try { return m.Invoke(target, args.Length > 0 ? args : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
            return null;
        }

        public static void Pause(bool paused) => Broadcast("OnApplicationPause", paused);

        public static void Focus(bool focused) => Broadcast("OnApplicationFocus", focused);

        /// <summary>Sends OnApplicationQuit to every live behaviour and sets QuitRequested (Application.Quit calls it).</summary>
        public static void Quit()
        {
            QuitRequested = true;
            Broadcast("OnApplicationQuit");
        }

        static void Broadcast(string message, params object[] args)
        {
            foreach (var c in s_components.ToArray())
                if (!c.m_destroyed && c.m_enableSent) SendMessage(c, message, args);
        }

        // ---- coroutines ------------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            s_coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            co.m_done = true;
            s_coroutines.Remove(co);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in s_coroutines.ToArray())
                if (ReferenceEquals(co.m_owner, owner)) StopCoroutine(co);
        }

        static bool IsReady(Coroutine co)
        {
            switch (co.m_wait)
            {
                case WaitForSeconds _: return s_time >= co.m_resumeTime - 1e-7;
                case Coroutine other: return other.m_done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction cyi:
                    if (s_frameCount < co.m_resumeFrame) return false;
                    try { return !cyi.keepWaiting; }
                    catch (System.Exception e) { Debug.LogException(e); return true; }
                default: return s_frameCount >= co.m_resumeFrame;
            }
        }

        /// <summary>Runs the coroutine up to its next wait; a nested IEnumerator runs to its end first.</summary>
        static void Advance(Coroutine co)
        {
            co.m_wait = null;
            co.m_resumeFrame = s_frameCount + 1;
            while (!co.m_done)
            {
                if (co.m_owner.m_destroyed) { StopCoroutine(co); return; }
                var top = co.m_stack[co.m_stack.Count - 1];
                bool moved;
                try { moved = top.MoveNext(); }
                catch (System.Exception e)
                {
                    Debug.LogException(e, co.m_owner);
                    StopCoroutine(co);
                    return;
                }
                if (co.m_done) return; // stopped from inside its own step
                if (!moved)
                {
                    co.m_stack.RemoveAt(co.m_stack.Count - 1);
                    if (co.m_stack.Count == 0) { StopCoroutine(co); return; }
                    continue; // the parent goes on at once
                }
                switch (top.Current)
                {
                    case WaitForSeconds w:
                        co.m_wait = w;
                        co.m_resumeTime = s_time + w.m_Seconds;
                        return;
                    case CustomYieldInstruction cyi:
                        bool keep;
                        try { keep = cyi.keepWaiting; }
                        catch (System.Exception e) { Debug.LogException(e); keep = false; }
                        if (!keep) continue;
                        co.m_wait = cyi;
                        return;
                    case IEnumerator nested:
                        co.m_stack.Add(nested);
                        continue;
                    case Coroutine other:
                        if (!other.m_done) co.m_wait = other;
                        return;
                    case AsyncOperation op:
                        co.m_wait = op;
                        return;
                    default: // null and anything else: the next frame
                        return;
                }
            }
        }

        // ---- main thread -----------------------------------------------------------------------

        /// <summary>Queues an action for the main thread; it runs at the start of the next frame.</summary>
        internal static void RunOnMainThread(System.Action action) => s_context.Post(_ => action(), null);

        // ---- reset & input ---------------------------------------------------------------------

        /// <summary>For tests: destroys every GameObject and brings the engine back to a fresh start.</summary>
        public static void Reset()
        {
            foreach (var go in AllGameObjects())
                if (!go.m_destroyed && go.transform.m_parent == null) Safe(() => TearDownGameObject(go));
            foreach (var go in AllGameObjects()) Safe(() => TearDownGameObject(go));
            s_gameObjects.Clear();
            s_components.Clear();
            s_destroyQueue.Clear();
            s_coroutines.Clear();
            s_context.Clear();
            s_time = s_unscaledTime = 0;
            s_deltaTime = 0f;
            s_frameCount = 0;
            QuitRequested = false;
            Time.timeScale = 1f;
            Input.Reset();
            PlayerPrefs.Unload();
            Resources.Clear();
            global::LeanTween.Clear();
            var handlers = Resetting;
            if (handlers != null)
                foreach (System.Action h in handlers.GetInvocationList()) Safe(h);
        }

        /// <summary>The key reads as down (Input.GetKeyDown, Input.anyKeyDown) during the next frame only.</summary>
        public static void PressKey(KeyCode key) => Input.Press(key);

        /// <summary>Where the pointer is, in screen pixels from the bottom left, as Input.mousePosition reads it.</summary>
        public static void MoveMouse(float x, float y) => Input.mousePosition = new Vector3(x, y, 0f);

        sealed class EngineSynchronizationContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback cb, object state, ManualResetEventSlim done)> m_queue =
                new ConcurrentQueue<(SendOrPostCallback, object, ManualResetEventSlim)>();

            public override void Post(SendOrPostCallback d, object state) => m_queue.Enqueue((d, state, null));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == s_mainThread) { d(state); return; }
                using (var done = new ManualResetEventSlim(false))
                {
                    m_queue.Enqueue((d, state, done));
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;

            /// <summary>Runs what was queued before the drain started; later posts wait for the next frame.</summary>
            public void Drain()
            {
                for (int n = m_queue.Count; n > 0 && m_queue.TryDequeue(out var item); n--)
                {
                    try { item.cb(item.state); }
                    catch (System.Exception e) { Debug.LogException(e); }
                    finally { item.done?.Set(); }
                }
            }

            public void Clear()
            {
                while (m_queue.TryDequeue(out var item)) item.done?.Set();
            }
        }
    }
}
