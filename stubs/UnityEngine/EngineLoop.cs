// The host's frame loop for the engine stand-in: lifecycle messages, coroutines, Invoke, Destroy, scenes, resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public static float FixedDeltaTime { get; set; } = 1 / 30f;
        public static event Action BeforeUpdate, AfterLateUpdate;
        /// <summary>Every Debug line (message, type), for hosts and tests.</summary>
        public static event Action<string, LogType> Logged;
        public static bool HasQuit { get; private set; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<(Object obj, double at)> destroyQueue = new List<(Object, double)>();
        static readonly List<MonoBehaviour> pending = new List<MonoBehaviour>();
        internal static int deferDepth, assetDepth;
        internal static double time, unscaledTime, levelLoadTime;
        internal static int frameCount;
        internal static bool inFrame;

        static readonly List<string> sceneNames = new List<string>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static (string name, bool additive, AsyncOperation op)? pendingLoad;
        internal static readonly Dictionary<string, Func<Object>> resources = new Dictionary<string, Func<Object>>(StringComparer.OrdinalIgnoreCase);
        internal static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Func<string, Object>> bundleAssets = new Dictionary<string, Func<string, Object>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> bundleLoaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        internal class Invocation { public MonoBehaviour mb; public string name; public double at; public float repeat; public int frame; }

        // ---- host API ----
        public static void Reset() => Reset(false);
        /// <summary>reloadSavedPrefs: like a restart, PlayerPrefs are read again from the saved file instead of starting empty.</summary>
        public static void Reset(bool reloadSavedPrefs)
        {
            foreach (var mb in Live()) if (mb.m_awoken) Call(mb, "OnDestroy");   // the old world is torn down as at quit
            foreach (var g in objects.ToArray()) { foreach (var c in g.m_components) c.m_destroyed = true; g.m_destroyed = true; }
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); pending.Clear();
            sceneNames.Clear(); scenes.Clear(); resources.Clear(); loaded.Clear(); bundleAssets.Clear(); bundleLoaded.Clear(); pendingLoad = null;
            deferDepth = assetDepth = 0; time = unscaledTime = levelLoadTime = 0; frameCount = 0; Time.timeScale = 1; HasQuit = false; Random.seed = 0;
            Application.loadedLevelName = ""; Application.loadedLevel = 0;
            PlayerPrefs.Clear(reloadSavedPrefs); Input.Reset(); Screen.Reset(); WWW.Reset(); GUILayout.Clear();
        }

        public static void Run(int frames) { for (int i = 0; i < frames && !HasQuit; i++) Step(); }

        public static bool RunUntil(Func<bool> cond, int maxFrames = 10000)
        {
            for (int i = 0; i < maxFrames && !HasQuit; i++) { if (cond()) return true; Step(); }
            return cond();
        }

        public static void RegisterScene(string name, Action build) { if (!scenes.ContainsKey(name)) sceneNames.Add(name); scenes[name] = build; }
        public static void RegisterResource(string path, Func<Object> make) { resources[path] = make; loaded.Remove(path); }
        /// <summary>
        /// What the built asset bundles hold: the asset at path, or, for a path ending in '/', every asset under that
        /// folder, made from its path. A bundle hands out those under the folder it was built from.
        /// </summary>
        public static void RegisterBundleAsset(string path, Func<string, Object> make) { bundleAssets[path] = make; bundleLoaded.Clear(); }

        /// <summary>Builds a prefab: objects made inside are assets (no messages, not in the scene) until Instantiate'd.</summary>
        public static GameObject Prefab(Func<GameObject> build) { assetDepth++; try { return build(); } finally { assetDepth--; } }

        public static void Pause(bool paused) { foreach (var mb in Live()) Invoke(mb, "OnApplicationPause", paused, true); }

        public static void Quit()
        {
            if (HasQuit) return;
            HasQuit = true;
            foreach (var mb in Live()) Invoke(mb, "OnApplicationQuit", null, false);
            PlayerPrefs.Save();
        }

        public static void Step()
        {
            inFrame = true;
            try
            {
                frameCount++;
                // Each frame advances both clocks by the fixed step, not by measured wall-clock
                // time as in Unity.
                unscaledTime += FixedDeltaTime;
                time += FixedDeltaTime * Time.timeScale;
                Input.BeginFrame();
                WWW.CompletePending();
                Raise(BeforeUpdate);
                foreach (var mb in Live()) if (!mb.m_started && mb.m_live) { mb.m_started = true; if (Invoke(mb, "Start", null, false) is IEnumerator e) StartCoroutine(mb, e, "Start"); }
                // Unity runs FixedUpdate zero or more times per frame to keep pace with elapsed
                // time, but here it runs exactly once per frame.
                Each("FixedUpdate");
                Each("Update");
                RunInvokes();
                RunCoroutines(false);
                Each("LateUpdate");
                Raise(AfterLateUpdate);
                // OnPreRender and OnPostRender are called back to back with nothing rendered
                // between them, unlike Unity.
                foreach (var mb in Live()) if (mb.m_started && mb.m_live && !mb.m_destroyed && mb.GetComponent<Camera>() is Camera c && c.enabled) { Call(mb, "OnPreRender"); Call(mb, "OnPostRender"); }
                foreach (var cam in Object.FindObjectsOfType<Camera>().Where(c => c.enabled && c.gameObject.activeInHierarchy).OrderBy(c => c.depth)) RenderImage(cam);
                // OnGUI runs once per frame, whereas Unity calls it once for each GUI event, such
                // as layout and repaint.
                Each("OnGUI");
                GUILayout.Clear();
                RunCoroutines(true);
                RunDestroys();
                if (pendingLoad.HasValue) { var (n, add, op) = pendingLoad.Value; pendingLoad = null; DoLoad(n, add); op.isDone = true; }
                Input.EndFrame();
            }
            finally { inFrame = false; }
        }

        static void Raise(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList())
                try { h(); } catch (Exception e) { Debug.LogException(e); }
        }

        // The camera's image effects, as Unity runs them once it has rendered: each script's OnRenderImage in component
        // order, the image handed from one to the next, the last one writing to the camera's target (null: the screen).
        static void RenderImage(Camera cam)
        {
            var effects = cam.GetComponents<MonoBehaviour>().Where(mb => mb.m_started && mb.m_live && !mb.m_destroyed)
                .Select(mb => (mb, m: Methods(mb.GetType(), "OnRenderImage").FirstOrDefault(m => m.GetParameters().Length == 2))).Where(e => e.m != null).ToList();
            if (effects.Count == 0) return;
            // The first source is a new temporary texture, not an image of the scene as in Unity,
            // because no camera draws anything here.
            var source = RenderTexture.GetTemporary(cam.pixelWidth, cam.pixelHeight, 24);
            for (int i = 0; i < effects.Count; i++)
            {
                var destination = i == effects.Count - 1 ? cam.targetTexture : RenderTexture.GetTemporary(cam.pixelWidth, cam.pixelHeight, 0);
                Run(effects[i].mb, effects[i].m, source, destination);
                RenderTexture.ReleaseTemporary(source);
                source = destination;
            }
        }

        static void Each(string message) { foreach (var mb in Live()) if (mb.m_started && mb.m_live && !mb.m_destroyed) Call(mb, message); }
        static MonoBehaviour[] Live() => behaviours.Where(b => !b.m_destroyed && b.m_live).ToArray();

        // ---- lifecycle ----
        internal static void Wake(MonoBehaviour mb)
        {
            var go = mb.m_go;
            if (mb.m_destroyed || go == null || go.m_asset || !go.activeInHierarchy) return;
            if (deferDepth > 0) { if (!pending.Contains(mb)) pending.Add(mb); return; }
            if (!mb.m_awoken) { mb.m_awoken = true; Call(mb, "Awake"); }
            if (mb.m_enabled && !mb.m_live && !mb.m_destroyed && go.activeInHierarchy) { mb.m_live = true; Call(mb, "OnEnable"); }
        }

        internal static void EndDefer()
        {
            if (--deferDepth > 0) return;
            var p = pending.ToArray(); pending.Clear();
            foreach (var mb in p) Wake(mb);
        }

        internal static void Propagate(GameObject g, bool on)
        {
            foreach (var c in g.m_components.ToArray())
            {
                if (g.activeInHierarchy != on) return;
                if (!(c is MonoBehaviour mb)) continue;
                if (on) Wake(mb);
                else { StopCoroutines(mb, x => true); if (mb.m_live) { mb.m_live = false; Call(mb, "OnDisable"); } }
            }
            foreach (var ch in g.transform.m_children.ToArray()) if (ch.gameObject.m_active) Propagate(ch.gameObject, on);
        }

        internal static void QueueDestroy(Object o, float t) => destroyQueue.Add((o, time + t));

        static void RunDestroys()
        {
            while (true)
            {
                var due = destroyQueue.Where(d => d.at <= time + 1e-6).ToList();
                if (due.Count == 0) break;
                destroyQueue.RemoveAll(d => d.at <= time + 1e-6);
                foreach (var d in due) DestroyNow(d.obj);
            }
            objects.RemoveAll(g => g.m_destroyed);
            behaviours.RemoveAll(b => b.m_destroyed);
        }

        internal static void DestroyNow(Object o)
        {
            if (Object.IsNull(o)) return;
            switch (o)
            {
                case GameObject g:
                    if (g.activeInHierarchy) Propagate(g, false);
                    DestroyTree(g);
                    g.transform.m_parent?.m_children.RemoveAll(t => ReferenceEquals(t, g.transform));
                    g.transform.m_parent = null;
                    if (!inFrame) objects.RemoveAll(x => x.m_destroyed);
                    break;
                case Transform _: Debug.LogError("Destroying the transform component is not allowed."); break;
                case Component c:
                    if (c is MonoBehaviour mb) { EndScripts(mb, true); }
                    c.m_go?.m_components.RemoveAll(x => ReferenceEquals(x, c));
                    c.m_destroyed = true;
                    break;
                default: o.m_destroyed = true; break;
            }
        }

        static void DestroyTree(GameObject g)
        {
            foreach (var c in g.m_components.ToArray()) if (c is MonoBehaviour mb) EndScripts(mb, false);
            foreach (var ch in g.transform.m_children.ToArray()) DestroyTree(ch.gameObject);
            foreach (var c in g.m_components) c.m_destroyed = true;
            g.m_destroyed = true;
        }

        static void EndScripts(MonoBehaviour mb, bool disable)
        {
            StopCoroutines(mb, x => true);
            invokes.RemoveAll(i => ReferenceEquals(i.mb, mb));
            if (disable && mb.m_live) { mb.m_live = false; Call(mb, "OnDisable"); }
            mb.m_live = false;
            if (mb.m_awoken) Call(mb, "OnDestroy");
        }

        // ---- messages by name ----
        static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();

        static MethodInfo[] Methods(Type t, string name)
        {
            if (methodCache.TryGetValue((t, name), out var r)) return r;
            var l = new List<MethodInfo>();
            for (var b = t; b != null && b != typeof(MonoBehaviour); b = b.BaseType)
                l.AddRange(b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 2 && !m.IsGenericMethodDefinition));
            return methodCache[(t, name)] = l.ToArray();
        }

        static MethodInfo Pick(MonoBehaviour mb, string name, object arg, bool hasArg)
        {
            var ms = Methods(mb.GetType(), name);
            if (hasArg)
                foreach (var m in ms)
                {
                    var ps = m.GetParameters();
                    if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) return m;
                }
            return ms.FirstOrDefault(m => m.GetParameters().Length == 0);
        }

        internal static object Call(MonoBehaviour mb, string name) => Invoke(mb, name, null, false);

        internal static object Invoke(MonoBehaviour mb, string name, object arg, bool hasArg)
        {
            var m = Pick(mb, name, arg, hasArg);
            return m == null ? null : Run(mb, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
        }

        static object Run(MonoBehaviour mb, MethodInfo m, params object[] args)
        {
            try { return m.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
            catch (ArgumentException e) { Debug.LogException(e, mb); }
            return null;
        }

        internal static bool Send(MonoBehaviour mb, string name, object arg)
        {
            if (Pick(mb, name, arg, true) == null) return false;
            if (Invoke(mb, name, arg, true) is IEnumerator e) StartCoroutine(mb, e, name);
            return true;
        }

        internal static Type FindType(string name)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] ts;
                try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types.Where(x => x != null).ToArray(); }
                var t = ts.FirstOrDefault(x => (x.Name == name || x.FullName == name) && typeof(Component).IsAssignableFrom(x));
                if (t != null) return t;
            }
            return null;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (mb.m_go == null || !mb.m_go.activeInHierarchy || mb.m_destroyed)
            {
                Debug.LogWarning("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_owner = mb, m_root = routine, m_name = name };
            c.m_stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines) if (ReferenceEquals(c.m_owner, mb) && which(c)) c.m_done = true;
        }

        static void Advance(Coroutine c)
        {
            while (!c.m_done)
            {
                var top = c.m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, c.m_owner); c.m_done = true; return; }
                if (c.m_done) return;
                if (!more) { c.m_stack.Pop(); if (c.m_stack.Count == 0) c.m_done = true; continue; }
                var y = top.Current;
                if (y is IEnumerator inner) { c.m_stack.Push(inner); continue; }
                c.m_wait = y; c.m_frame = frameCount;
                if (y is WaitForSeconds w) c.m_until = time + w.m_seconds;
                return;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.m_wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || c.m_frame >= frameCount) return false;
            switch (c.m_wait)
            {
                case WaitForSeconds _: return time + 1e-6 >= c.m_until;
                case Coroutine o: return o.m_done;
                case WWW w: return w.isDone;
                case AsyncOperation a: return a.isDone;
                default: return true;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.m_done) continue;
                var o = c.m_owner;
                if (o.m_destroyed || o.m_go == null || !o.m_go.activeInHierarchy) { c.m_done = true; continue; }
                if (Ready(c, endOfFrame)) Advance(c);
            }
            coroutines.RemoveAll(c => c.m_done);
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour mb, string name, float t, float repeat) =>
            invokes.Add(new Invocation { mb = mb, name = name, at = time + t, repeat = repeat, frame = frameCount });

        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (!invokes.Contains(i)) continue;
                if (i.mb.m_destroyed) { invokes.Remove(i); continue; }
                if (i.frame >= frameCount || time + 1e-6 < i.at) continue;
                if (i.repeat > 0) i.at += i.repeat; else invokes.Remove(i);
                Call(i.mb, i.name);
            }
        }

        // ---- scenes ----
        internal static AsyncOperation LoadLevel(string name, bool additive)
        {
            var op = new AsyncOperation();
            if (!inFrame) { DoLoad(name, additive); op.isDone = true; }
            else pendingLoad = (name, additive, op);
            return op;
        }

        static void DoLoad(string name, bool additive)
        {
            if (!additive)
            {
                foreach (var g in GameObject.Roots()) if (!g.m_keep) DestroyNow(g);
                destroyQueue.RemoveAll(d => Object.IsNull(d.obj));
                objects.RemoveAll(g => g.m_destroyed); behaviours.RemoveAll(b => b.m_destroyed);
            }
            int index = sceneNames.IndexOf(name);
            Application.loadedLevelName = name; Application.loadedLevel = index;
            levelLoadTime = time;
            if (index < 0) Debug.LogWarning("Level '" + name + "' couldn't be loaded because it has not been registered.");
            else
            {
                deferDepth++;
                try { scenes[name](); }
                catch (Exception e) { Debug.LogException(e); }
                finally { EndDefer(); }
            }
            foreach (var mb in Live()) Invoke(mb, "OnLevelWasLoaded", index, true);
        }

        // ---- resources ----
        internal static Object LoadResource(string path)
        {
            if (loaded.TryGetValue(path, out var o) && o != null) return o;
            if (!resources.TryGetValue(path, out var make)) return null;
            assetDepth++;
            try { o = make(); }
            catch (Exception e) { Debug.LogException(e); o = null; }
            finally { assetDepth--; }
            loaded[path] = o;
            return o;
        }
        internal static Object LoadBundleAsset(string path)
        {
            if (bundleLoaded.TryGetValue(path, out var o) && o != null) return o;
            var key = bundleAssets.ContainsKey(path) ? path
                : bundleAssets.Keys.Where(k => k.EndsWith("/") && path.StartsWith(k, StringComparison.OrdinalIgnoreCase)).OrderByDescending(k => k.Length).FirstOrDefault();
            if (key == null) return null;
            assetDepth++;
            try { o = bundleAssets[key](path); }
            catch (Exception e) { Debug.LogException(e); o = null; }
            finally { assetDepth--; }
            if (o != null && o.name == "") o.name = path.Substring(path.LastIndexOf('/') + 1);
            return bundleLoaded[path] = o;
        }

        internal static IEnumerable<string> ResourcePaths(string folder) =>
            resources.Keys.Where(k => folder == "" || string.Equals(k, folder, StringComparison.OrdinalIgnoreCase) || k.StartsWith(folder.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase)).ToList();

        internal static void Log(string message, LogType type) => Logged?.Invoke(message, type);
    }
}
