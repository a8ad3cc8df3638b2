// Stand-in for the Unity engine: the frame loop and life cycle (EngineHost, Time, MonoBehaviour, coroutines, Invoke).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host's handle on the engine: it builds the scene with new GameObject/AddComponent, calls
    /// StartScene once, then Frame for each frame of FrameSeconds.
    /// </summary>
    public static class EngineHost
    {
        public const float FrameSeconds = 1f / 60f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour mb, string name, double at)> invokes = new List<(MonoBehaviour, string, double)>();
        internal static readonly List<Object> doomed = new List<Object>();
        static readonly Dictionary<(Type, string), (MethodInfo, bool)> methods = new Dictionary<(Type, string), (MethodInfo, bool)>();
        internal static bool started;

        /// <summary>Awake to every component of active objects, then OnEnable to the enabled ones, then sceneLoaded.</summary>
        public static void StartScene()
        {
            started = true;
            var all = behaviours.ToArray();
            foreach (var mb in all) if (Live(mb)) DoAwake(mb);
            // In this stub every Awake runs before any OnEnable, while Unity calls each
            // component's OnEnable right after that component's own Awake.
            foreach (var mb in all) if (Live(mb) && mb.on && mb.awoken) Enable(mb);
            SceneManagement.SceneManager.Loaded();
        }

        /// <summary>One frame: fixed steps with physics, Start, Update, Invoke and coroutines, LateUpdate, destroys.</summary>
        public static void Frame()
        {
            // Each frame advances exactly 1/60 s of unscaled time in this stub, whatever real time
            // passed, while Unity measures the real length of each frame.
            Time.frameCount++;
            Time.ut += FrameSeconds;
            Time.dt = FrameSeconds * Time.timeScale;
            Time.t += Time.dt;
            RunStarts();
            // This stub puts no cap on fixed steps per frame, unlike Unity, which limits them
            // through Time.maximumDeltaTime.
            while (Time.fixedDeltaTime > 0 && Time.ft + Time.fixedDeltaTime <= Time.t + 1e-7)
            {
                Time.ft += Time.fixedDeltaTime;
                Time.inFixed = true;
                Each("FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
                Time.inFixed = false;
            }
            RunStarts();
            Each("Update");
            foreach (var inv in invokes.OrderBy(i => i.at).ToArray())
            {
                if (Time.t >= inv.at && invokes.Remove(inv) && !Send(inv.mb, inv.name, null, true))
                    Debug.LogError("Trying to Invoke method: " + inv.mb.GetType().Name + "." + inv.name + " couldn't be called.");
            }
            RunCoroutines();
            Each("LateUpdate");
            var now = doomed.ToArray();
            doomed.Clear();
            foreach (var d in now) DestroyNow(d);
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            Input.EndFrame();
        }

        /// <summary>For Resources.Load; a GameObject leaves the scene with its hierarchy (a prefab).</summary>
        public static void RegisterAsset(string path, Object asset)
        {
            Resources.registered[path] = asset;
            if (asset is GameObject g) g.asset = true;
        }

        /// <summary>Sends OnApplicationPause(paused) to every component that has it.</summary>
        public static void ApplicationPause(bool paused)
        {
            foreach (var mb in behaviours.ToArray()) if (mb.awoken && Live(mb)) Send(mb, "OnApplicationPause", paused);
        }

        internal static bool Live(Component c) => !c.destroyed && c.go.inScene && c.go.activeInHierarchy;

        static void Each(string msg)
        {
            foreach (var mb in behaviours.ToArray()) if (mb.started && mb.on && Live(mb)) Send(mb, msg);
        }

        static void RunStarts()
        {
            foreach (var mb in behaviours.ToArray())
                if (!mb.started && mb.awoken && mb.on && Live(mb)) { mb.started = true; Send(mb, "Start"); }
        }

        /// <summary>The most derived method of that name with at most one parameter, public or private; cached per type.</summary>
        internal static (MethodInfo m, bool arg) Method(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out var found))
            {
                MethodInfo m = null;
                for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition);
                methods[(type, name)] = found = (m, m != null && m.GetParameters().Length == 1);
            }
            return found;
        }

        /// <summary>Calls a message by name; an exception is printed and the frame goes on.</summary>
        internal static bool Send(MonoBehaviour mb, string name, object arg = null, bool noArgs = false)
        {
            var (m, takesArg) = Method(mb.GetType(), name);
            if (m == null || noArgs && takesArg) return false;
            try { m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, takesArg ? new[] { arg } : null, null); }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        static void DoAwake(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            mb.awoken = true;
            Send(mb, "Awake");
        }

        static void Enable(MonoBehaviour mb)
        {
            if (mb.enableSent) return;
            mb.enableSent = true;
            Send(mb, "OnEnable");
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.enableSent) return;
            mb.enableSent = false;
            Send(mb, "OnDisable");
        }

        internal static void WakeOne(MonoBehaviour mb)
        {
            if (!started) return;
            DoAwake(mb);
            if (mb.on && Live(mb)) Enable(mb);
        }

        internal static void Wake(GameObject root)
        {
            if (root.activeInHierarchy) ActiveChanged(root, true);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!started || !mb.awoken || !Live(mb)) return;
            if (mb.on) Enable(mb); else Disable(mb);
        }

        /// <summary>Awake (the first time) and OnEnable, or OnDisable and the end of coroutines, down the hierarchy.</summary>
        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (!started || !go.inScene) return;
            var list = new List<GameObject>();
            Subtree(go.transform, list, false);
            foreach (var g in list)
                foreach (var c in g.comps.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                    if (nowActive && g.activeInHierarchy)
                    {
                        DoAwake(mb);
                        if (mb.on && g.activeInHierarchy) Enable(mb);
                    }
                    else if (!nowActive && !g.activeInHierarchy)
                    {
                        Disable(mb);
                        StopCoroutines(mb);
                    }
                }
        }

        static void Subtree(Transform t, List<GameObject> list, bool all)
        {
            list.Add(t.gameObject);
            foreach (var k in t.kids) if (all || k.gameObject.active) Subtree(k, list, all);
        }

        /// <summary>OnDisable and OnDestroy, then the object (and its children) equal null.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (!obj || obj is Transform) return;
            if (obj is GameObject g)
            {
                var list = new List<GameObject>();
                Subtree(g.transform, list, true);
                foreach (var x in list) foreach (var c in x.comps.ToArray()) End(c);
                foreach (var x in list) { x.destroyed = true; foreach (var c in x.comps) c.destroyed = true; }
                g.transform.par?.kids.Remove(g.transform);
            }
            else if (obj is Component c)
            {
                End(c);
                c.destroyed = true;
                c.go.comps.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void End(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            Disable(mb);
            if (mb.awoken) Send(mb, "OnDestroy");
            StopCoroutines(mb);
            invokes.RemoveAll(i => i.mb == mb);
        }

        internal static void AddInvoke(MonoBehaviour mb, string name, float delay) => invokes.Add((mb, name, Time.t + delay));

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (!mb.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour mb, string methodName = null)
        {
            foreach (var c in coroutines) if (c.owner == mb && (methodName == null || c.method == methodName)) c.done = true;
        }

        /// <summary>Runs a coroutine to its next yield.</summary>
        static void Step(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception ex) { Debug.LogException(ex); c.done = true; return; }
            if (c.done) return;
            if (!more) { c.done = true; return; }
            c.frame = Time.frameCount;
            // In this stub any yielded value other than WaitForSeconds waits one frame, including
            // a nested IEnumerator or Coroutine, while Unity waits until the nested routine
            // finishes.
            if (c.routine.Current is WaitForSeconds w) c.until = Time.t + w.seconds;
        }

        /// <summary>Resumes those whose wait is over: WaitForSeconds, else (null or a number) the next frame.</summary>
        static void RunCoroutines()
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { c.done = true; continue; }
                if (Time.frameCount > c.frame && Time.t >= c.until) Step(c);
            }
            coroutines.RemoveAll(c => c.done);
        }
    }

    public static class Time
    {
        internal static double t, ut, ft;
        internal static float dt;
        internal static bool inFixed;
        public static float deltaTime => inFixed ? fixedDeltaTime : dt;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float unscaledTime => (float)ut;
        public static int frameCount { get; internal set; }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string method;
        internal int frame;
        internal double until;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enableSent;

        /// <summary>Runs to the first yield at once; stops when the object is deactivated or destroyed.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);
        public Coroutine StartCoroutine(string methodName)
        {
            // In this stub a name with no matching method throws a NullReferenceException, while
            // Unity logs an error that the coroutine couldn't be started.
            Coroutine c = EngineHost.StartCoroutine(this, (IEnumerator)EngineHost.Method(GetType(), methodName).m.Invoke(this, null));
            if (c != null) c.method = methodName;
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopCoroutine(string methodName) => EngineHost.StopCoroutines(this, methodName);

        /// <summary>Calls the method by name after time seconds of game time.</summary>
        public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time);
    }
}
