// Stand-in for Unity's player loop (not a Unity API): the host and tests step frames through EngineRuntime.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineRuntime
    {
        public static string AssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");
        public static bool QuitRequested { get; internal set; }
        public static IEnumerable<GameObject> RootObjects => SceneObjects().Where(g => g.transform.parent == null).ToList();

        internal static List<GameObject> all = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> routines = new List<Coroutine>();
        internal static List<Object> doomed = new List<Object>();
        internal static string pendingScene;
        internal static int suspend; // > 0 while a view is being built: no Awake yet

        internal static IEnumerable<GameObject> SceneObjects() => all.Where(g => !g.destroyed && !g.transform.root.gameObject.prefab);

        public static void Reset()
        {
            foreach (var g in all.Where(g => !g.destroyed && g.transform.parent == null).ToList()) DestroyNow(g);
            all.Clear(); behaviours.Clear(); routines.Clear(); doomed.Clear();
            pendingScene = null; suspend = 0; QuitRequested = false;
            Views.Clear();
            // Time.time and deltaTime advance only by the delta passed to Step, so frame timing is
            // fixed by the caller, whereas in Unity they follow the real time between frames.
            Time.time = 0; Time.deltaTime = 0; Time.frameCount = 0;
            Application.Defaults();
            // A fixed identifier after every Reset, unlike Unity, where it differs from device to
            // device.
            SystemInfo.deviceUniqueIdentifier = "stand-in-device-0001";
            // Screen size is a fixed 1080 by 1920 after Reset, unlike Unity, where it follows the
            // actual window or display.
            Screen.width = 1080; Screen.height = 1920;
            Input.HeldKeys.Clear(); Input.lastHeld.Clear();
            Type.GetType("UnityEngine.Purchasing.StoreStandIn")?.GetProperty("Paid")?.SetValue(null, false);
        }

        public static void Step(float deltaSeconds)
        {
            Time.frameCount++;
            Time.deltaTime = deltaSeconds;
            Time.time += deltaSeconds;
            LoadPending();
            behaviours.RemoveAll(b => b.destroyed);
            var now = behaviours.ToList();
            foreach (var b in now)
                if (!b.destroyed && !b.started && b.awoken && b.isActiveAndEnabled)
                {
                    b.started = true;
                    if (Call(b, "Start") is IEnumerator e) b.StartCoroutine(e);
                }
            foreach (var b in now)
                if (!b.destroyed && b.started && b.isActiveAndEnabled) Call(b, "Update");
            RunRoutines(false);
            RunRoutines(true);
            while (doomed.Count > 0)
            {
                var d = doomed.ToList(); doomed.Clear();
                foreach (var o in d) DestroyNow(o);
            }
            LoadPending();
            Input.lastHeld = new HashSet<KeyCode>(Input.HeldKeys);
        }

        public static bool RunUntil(Func<bool> condition, float limitSeconds, float delta = 0.1f)
        {
            for (float t = 0; ; t += delta)
            {
                if (condition()) return true;
                if (t >= limitSeconds - delta * 0.001f) return false;
                Step(delta);
                Thread.Sleep(1);
            }
        }

        public static void ApplicationPause(bool paused)
        {
            foreach (var b in behaviours.ToList())
                if (!b.destroyed && b.awoken && b.gameObject.activeInHierarchy) Call(b, "OnApplicationPause", paused);
        }

        // Awake / OnEnable / OnDisable and coroutine ends after a change of activity under go.
        internal static void Sync(GameObject go)
        {
            if (suspend > 0 || go == null || go.destroyed) return;
            foreach (var g in go.transform.Walk().ToList())
                foreach (var b in g.comps.OfType<MonoBehaviour>().ToList())
                {
                    if (b.destroyed) continue;
                    if (!b.awoken && g.activeInHierarchy) { b.awoken = true; Call(b, "Awake"); }
                    bool act = g.activeInHierarchy, on = act && b.enabled && b.awoken;
                    if (on && !b.onState) { b.onState = true; Call(b, "OnEnable"); }
                    else if (!on && b.onState) { b.onState = false; Call(b, "OnDisable"); }
                    if (!act) b.StopAllCoroutines();
                }
        }

        internal static void MarkDestroy(Object o)
        {
            if (o && !doomed.Contains(o)) doomed.Add(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                var tree = go.transform.Walk().ToList();
                foreach (var g in tree)
                    foreach (var c in g.comps.ToList()) if (c is MonoBehaviour) DestroyNow(c);
                go.transform.parentT?.children.Remove(go.transform);
                go.transform.parentT = null;
                foreach (var g in tree) { foreach (var c in g.comps) c.destroyed = true; g.destroyed = true; all.Remove(g); }
            }
            else if (o is MonoBehaviour b)
            {
                if (b.onState) { b.onState = false; Call(b, "OnDisable"); }
                b.StopAllCoroutines();
                if (b.awoken) Call(b, "OnDestroy");
                b.destroyed = true;
                b.gameObject.comps.Remove(b);
            }
            else if (o is Transform) Debug.LogError("Can't destroy Transform component");
            else if (o is Component c) { c.destroyed = true; c.gameObject.comps.Remove(c); }
            else o.destroyed = true;
        }

        static void LoadPending()
        {
            if (pendingScene == null) return;
            string n = pendingScene; pendingScene = null;
            foreach (var g in RootObjects.Where(g => !g.dontDestroy)) DestroyNow(g);
            Views.LoadScene(n);
        }

        static void RunRoutines(bool endOfFrame)
        {
            foreach (var co in routines.ToList())
            {
                if (co.done) continue;
                var w = co.wait;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) co.done = true;
                else if (endOfFrame ? w is WaitForEndOfFrame : co.frame != Time.frameCount && !(w is WaitForEndOfFrame) && Ready(co)) Advance(co);
            }
            routines.RemoveAll(c => c.done);
        }

        static bool Ready(Coroutine co) => co.wait switch
        {
            WaitForSeconds _ => Time.time >= co.until - 1e-4f,
            Coroutine c => c.done,
            AsyncOperation a => a.isDone,
            _ => true
        };

        // Runs the coroutine on to its next yield; a yielded IEnumerator (incl. CustomYieldInstruction) runs nested.
        internal static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count > 0) continue;
                    co.done = true; // a routine waiting on this one resumes at once
                    foreach (var w in routines.Where(r => r.wait == co && !r.done).ToList()) Advance(w);
                    return;
                }
                var y = top.Current;
                if (y is IEnumerator inner) { co.stack.Push(inner); continue; }
                co.wait = y;
                co.frame = Time.frameCount;
                if (y is WaitForSeconds ws) co.until = Time.time + ws.seconds;
                return;
            }
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo Method(Type t, string name)
        {
            if (methods.TryGetValue((t, name), out var m)) return m;
            for (var k = t; k != null && m == null; k = k.BaseType)
                m = k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return methods[(t, name)] = m;
        }

        // A message method called by name (any visibility); exceptions are logged like Unity does.
        internal static object Call(MonoBehaviour b, string name, object arg = null)
        {
            var m = Method(b.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }
    }
}
