// Not Unity's: the stand-in engine's run time and its host-facing API. It holds the loaded scenes
// and objects, runs frames of 1/60 s (Start, Update, tweens, Invoke, coroutines, then the
// destroys and scene loads of the frame) and prints what a player would show in its log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace StandIn
{
    public class SceneSlot
    {
        public string name;
        public override string ToString() { return name; }
    }

    public static class Engine
    {
        /// <summary>
        /// Every frame advances GameTime by exactly this step, unlike Unity, whose frame time
        /// varies with the device; Run(1) rounds 1 / (1/60) to 60 and steps 60 frames.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        public static TextWriter Out = Console.Out;
        public static int Frame { get; private set; }
        public static float GameTime { get; private set; }
        internal static float LevelLoadTime;

        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<SceneSlot> scenes = new List<SceneSlot>();
        public static readonly SceneSlot DontDestroyScene = new SceneSlot { name = "DontDestroyOnLoad" };
        internal static SceneSlot ActiveScene, buildingScene;

        static int buildDepth, assetDepth;
        static readonly List<Component> pendingAwake = new List<Component>();
        static readonly List<UnityEngine.Object> pendingDestroy = new List<UnityEngine.Object>();
        static readonly List<Action> pendingSceneOps = new List<Action>();
        internal static readonly List<Action> tickers = new List<Action>();
        public static bool QuitRequested { get; internal set; }
        /// <summary>The thread that runs the frames: the one that started this run.</summary>
        internal static int MainThread { get; private set; }

        // ------------------------------------------------------------------ host API

        public static void RegisterScene(string name, Action build) { sceneBuilders[name] = build; }

        public static void Log(string line)
        {
            lock (Out) Out.WriteLine(string.Format("[{0,7:0.00}] {1}", GameTime, line));
        }

        /// <summary>Loads the first scene, as the player does at launch.</summary>
        public static void Boot(string firstScene)
        {
            LoadScene(firstScene, false, null);
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            Frame++;
            GameTime += FrameTime;

            var behaviours = AllBehaviours();
            foreach (var b in behaviours)
            {
                if (b.started || !b.awoken || !Runs(b)) continue;
                b.started = true;
                object r = Call(b, "Start");
                if (r is IEnumerator e) StartCoroutine(b, e);
            }
            foreach (var b in behaviours)
                if (b.started && Runs(b)) Call(b, "Update");

            foreach (var t in tickers.ToArray()) Guard(t);
            RunInvokes();
            RunCoroutines();
            EndOfFrame();
            Input.keysDown.Clear();
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / FrameTime);
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        /// <summary>Sends OnApplicationPause(pause) to every running script.</summary>
        public static void ApplicationPause(bool pause)
        {
            foreach (var b in AllBehaviours()) if (b.awoken && Runs(b)) Call(b, "OnApplicationPause", pause);
        }

        /// <summary>Clears every object, scene, tween, timer and routine, as a new process would.</summary>
        public static void Reset()
        {
            MainThread = Environment.CurrentManagedThreadId;
            foreach (var go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            objects.Clear(); scenes.Clear(); pendingAwake.Clear(); pendingDestroy.Clear();
            pendingSceneOps.Clear(); tickers.Clear(); routines.Clear(); invokes.Clear();
            Frame = 0; GameTime = 0; LevelLoadTime = 0; QuitRequested = false;
            ActiveScene = buildingScene = null; buildDepth = assetDepth = 0;
            Input.keysDown.Clear();
            PlayerPrefs.Forget();
            LeanTween.Reset();
            OVRTouchpad.Reset();
            Network.Reset();
            Oculus.Platform.StoreStandIn.Reset();
            RenderSettings.skybox = null;
        }

        /// <summary>Holds a key down for the next frame.</summary>
        public static void PressKey(KeyCode key) { Input.keysDown.Add(key); }

        public static IEnumerable<GameObject> Roots
        {
            get { return objects.Where(o => !o.destroyed && o.transform.parent == null); }
        }

        // ------------------------------------------------------------------ objects

        internal static void Register(GameObject go)
        {
            if (assetDepth > 0) { go.isAsset = true; return; }
            objects.Add(go);
            go.scene = buildingScene ?? ActiveScene;
        }

        /// <summary>Makes a prefab asset: built once, outside every scene, never awoken.</summary>
        public static GameObject Prefab(Func<GameObject> build)
        {
            assetDepth++;
            GameObject root;
            try { root = build(); }
            finally { assetDepth--; }
            root.build = build;
            return root;
        }

        /// <summary>Builds objects as a scene file or prefab does: fields first, then Awake.</summary>
        internal static GameObject Build(Func<GameObject> build, string name)
        {
            buildDepth++;
            GameObject root;
            try { root = build(); }
            finally { buildDepth--; }
            root.name = name + "(Clone)";
            if (buildDepth == 0) AwakePending();
            return root;
        }

        static void AwakePending()
        {
            var list = pendingAwake.ToList();
            pendingAwake.Clear();
            foreach (var c in list) FillSerializedFields(c);
            foreach (var c in list) if (c.gameObject.activeInHierarchy) Wake(c);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.isAsset) return;
            if (buildDepth > 0) pendingAwake.Add(c);
            else if (c.gameObject.activeInHierarchy) Wake(c);
        }

        static void Wake(Component c)
        {
            if (c.awoken || c.destroyed || c.gameObject.destroyed) return;
            c.awoken = true;
            if (c is MonoBehaviour mb) Call(mb, "Awake");
        }

        internal static void WakeTree(GameObject go)
        {
            if (buildDepth > 0 || go.isAsset) return;
            foreach (var c in go.components.ToArray()) if (!c.awoken) Wake(c);
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) WakeTree(child.gameObject);
        }

        /// <summary>Unity's serializer leaves no List, array or [Serializable] class field null.</summary>
        static void FillSerializedFields(Component c)
        {
            if (!(c is MonoBehaviour)) return;
            // Only public fields are filled here, walking up to but not into MonoBehaviour;
            // Unity's serializer also fills private fields marked [SerializeField], which this
            // stub leaves null.
            for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (f.GetValue(c) != null) continue;
                    Type ft = f.FieldType;
                    if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
                    else if (ft.IsClass && ft.IsSerializable && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft != typeof(string))
                        f.SetValue(c, Activator.CreateInstance(ft));
                }
        }

        internal static void QueueDestroy(UnityEngine.Object o)
        {
            if (!ReferenceEquals(o, null) && !pendingDestroy.Contains(o)) pendingDestroy.Add(o);
        }

        internal static void DestroyNow(UnityEngine.Object o)
        {
            if (ReferenceEquals(o, null) || o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) DestroyNow(c);
                go.destroyed = true;
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb && c.awoken) Call(mb, "OnDestroy");
                c.destroyed = true;
                StopCoroutines(c as MonoBehaviour);
                if (!(c is Transform)) c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        internal static IEnumerable<Component> FindAll(Type t, bool includeInactive)
        {
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                foreach (var c in go.components)
                    if (!c.destroyed && t.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static GameObject FindByPath(string path, bool includeInactive)
        {
            string[] parts = path.TrimStart('/').Split('/');
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed || go.name != parts[parts.Length - 1] || (!includeInactive && !go.activeInHierarchy)) continue;
                Transform t = go.transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parent;
                    match = t != null && t.gameObject.name == parts[i];
                }
                if (match && (!path.StartsWith("/") || t.parent == null)) return go;
            }
            return null;
        }

        static List<MonoBehaviour> AllBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in objects.ToArray())
                foreach (var c in go.components)
                    if (c is MonoBehaviour mb) list.Add(mb);
            return list;
        }

        static bool Runs(MonoBehaviour b) { return !b.destroyed && !b.gameObject.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        // ------------------------------------------------------------------ messages

        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo FindMessage(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out var m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return methodCache[(type, name)] = m;
        }

        internal static object Call(MonoBehaviour b, string name, object arg = null)
        {
            MethodInfo m = FindMessage(b.GetType(), name);
            if (m == null) return null;
            object[] args = m.GetParameters().Length == 1 ? new[] { arg } : null;
            try
            {
                object r = m.Invoke(b, args);
                if (r is IEnumerator e && name != "Start") StartCoroutine(b, e);
                return r;
            }
            catch (TargetInvocationException ex) { LogException(ex.InnerException); return null; }
        }

        internal static void LogException(Exception ex)
        {
            Log(ex.GetType().Name + ": " + ex.Message + " " + (ex.StackTrace ?? "").Split('\n').FirstOrDefault()?.Trim());
        }

        static void Guard(Action a)
        {
            try { a(); } catch (Exception ex) { LogException(ex); }
        }

        // ------------------------------------------------------------------ coroutines

        internal class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public float waitUntil;
            public Func<bool> waitFor;
            public int lastFrame = -1;
            public bool done;
        }

        static readonly List<Routine> routines = new List<Routine>();

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator e)
        {
            var r = new Routine { owner = owner };
            r.stack.Push(e);
            routines.Add(r);
            Advance(r);
            return new Coroutine(r);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            if (owner == null) return;
            foreach (var r in routines) if (ReferenceEquals(r.owner, owner)) r.done = true;
        }

        /// <summary>Coroutines stop when their object is deactivated.</summary>
        internal static void StopInactiveCoroutines()
        {
            foreach (var r in routines)
                if (!r.done && !r.owner.gameObject.activeInHierarchy) r.done = true;
        }

        static void Advance(Routine r)
        {
            r.lastFrame = Frame;
            r.waitFor = null;
            r.waitUntil = 0;
            while (r.stack.Count > 0 && !r.done)
            {
                IEnumerator top = r.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { LogException(ex); r.done = true; break; }
                if (!moved) { r.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { r.stack.Push(nested); continue; }
                // The half-frame slack absorbs float error in the summed GameTime. For example,
                // WaitForSeconds(1) yielded at 0.5 s gives a target of about 1.4917, so the
                // routine resumes on the frame where GameTime reads about 1.5 rather than one
                // frame later.
                if (y is WaitForSeconds ws) r.waitUntil = GameTime + ws.seconds - FrameTime / 2;
                else if (y is Coroutine c) r.waitFor = () => c.routine.done;
                else if (y is CustomYieldInstruction cy) r.waitFor = () => !cy.keepWaiting;
                else if (y is AsyncOperation ao) r.waitFor = () => ao.isDone;
                // Any other yielded value resumes on the next frame's coroutine pass, because
                // lastFrame blocks a second advance in the same frame. That includes null,
                // WaitForEndOfFrame and WaitForFixedUpdate, whereas Unity resumes
                // WaitForEndOfFrame later in the same frame.
                return;
            }
            r.done = true;
        }

        static void RunCoroutines()
        {
            foreach (var r in routines.ToArray())
            {
                if (r.done || r.lastFrame == Frame) continue;
                if (r.owner.destroyed || r.owner.gameObject.destroyed) { r.done = true; continue; }
                if (r.waitUntil > GameTime || (r.waitFor != null && !r.waitFor())) continue;
                Advance(r);
            }
            routines.RemoveAll(r => r.done);
        }

        // ------------------------------------------------------------------ Invoke

        class Pending { public MonoBehaviour owner; public string method; public float at; }
        static readonly List<Pending> invokes = new List<Pending>();

        internal static void Invoke(MonoBehaviour owner, string method, float delay)
        {
            invokes.Add(new Pending { owner = owner, method = method, at = GameTime + delay - FrameTime / 2 });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(p => ReferenceEquals(p.owner, owner) && p.method == method);
        }

        static void RunInvokes()
        {
            foreach (var p in invokes.Where(p => p.at <= GameTime).ToList())
            {
                invokes.Remove(p);
                if (p.owner) Call(p.owner, p.method);
            }
        }

        // ------------------------------------------------------------------ scenes

        internal static void LoadScene(string name, bool additive, AsyncOperation op)
        {
            pendingSceneOps.Add(() =>
            {
                if (!sceneBuilders.TryGetValue(name, out var build)) { Log("scene not in build: " + name); return; }
                if (!additive)
                {
                    foreach (var go in objects.ToArray())
                        if (!go.destroyed && go.transform.parent == null && go.transform.root.gameObject.scene != DontDestroyScene) DestroyNow(go);
                    scenes.Clear();
                    LevelLoadTime = GameTime;
                    RenderSettings.skybox = null; // the lighting settings (skybox) come with the scene loaded alone
                }
                var slot = new SceneSlot { name = name };
                scenes.Add(slot);
                if (!additive || ActiveScene == null) ActiveScene = slot;
                Log("scene: " + name + (additive ? " loaded additively" : " loaded"));
                buildingScene = slot;
                buildDepth++;
                try { build(); }
                finally { buildDepth--; buildingScene = null; }
                AwakePending();
                if (op != null) op.isDone = true;
            });
            // Only before the first Step does a load run at once, so Boot leaves a built scene
            // behind. Every later load waits for EndOfFrame, after that frame's queued destroys.
            if (Frame == 0) RunSceneOps();
        }

        internal static void UnloadScene(string name, AsyncOperation op)
        {
            pendingSceneOps.Add(() =>
            {
                var slot = scenes.FirstOrDefault(s => s.name == name);
                if (slot == null) return;
                foreach (var go in objects.ToArray())
                    if (!go.destroyed && go.transform.parent == null && go.scene == slot) DestroyNow(go);
                scenes.Remove(slot);
                if (ActiveScene == slot) ActiveScene = scenes.FirstOrDefault();
                Log("scene: " + name + " unloaded");
                op.isDone = true;
            });
        }

        static void RunSceneOps()
        {
            while (pendingSceneOps.Count > 0)
            {
                var op = pendingSceneOps[0];
                pendingSceneOps.RemoveAt(0);
                Guard(op);
            }
        }

        static void EndOfFrame()
        {
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToList();
                pendingDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            RunSceneOps();
        }
    }
}
