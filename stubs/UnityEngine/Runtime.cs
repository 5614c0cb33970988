// Stand-in for Unity's run-time services: coroutine yields, scene loading, Time, Input, Debug,
// Application, PlayerPrefs (a file under persistentDataPath), JsonUtility (Newtonsoft.Json),
// SystemInfo, Physics (no physics world), Resources, the editor attributes and Analytics (printed).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using StandIn;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Engine.Routine routine;
        internal Coroutine(Engine.Routine r) { routine = r; }
    }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public static class Time
    {
        public static float time { get { return Engine.GameTime; } }
        public static float deltaTime { get { return Engine.FrameTime; } }
        public static float timeSinceLevelLoad { get { return Engine.GameTime - Engine.LevelLoadTime; } }
    }

    public enum KeyCode
    {
        Alpha1 = 49, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        D = 100, I = 105, P = 112, R = 114, S = 115,
        F1 = 282,
        Mouse0 = 323,
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public static class Debug
    {
        /// <summary>A release build: nothing makes this true.</summary>
        public static bool isDebugBuild { get { return false; } }
        public static void Log(object message) { Engine.Log(message?.ToString() ?? "Null"); }
        public static void LogError(object message) { Engine.Log("error: " + message); }
        public static void LogException(Exception ex) { Engine.LogException(ex); }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>
        /// Settable here, unlike Unity, where persistentDataPath, internetReachability and version
        /// are read-only and come from the player and device.
        /// </summary>
        public static string persistentDataPath { get; set; }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string version { get; set; } = "1.0";
        public static void Quit()
        {
            PlayerPrefs.Save();
            Engine.Log("application quit");
            Engine.QuitRequested = true;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                // Changing persistentDataPath makes the next access reload from playerprefs.json
                // in the new folder, dropping values not yet saved; Unity keeps one store.
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static bool HasKey(string key) { return Main("HasKey").ContainsKey(key); }
        /// <summary>
        /// Every value is stored as a string, so a key set with SetString to "7" reads back as 7
        /// here, while Unity's GetInt returns the default for a key holding a string.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) { return Main("GetInt").TryGetValue(key, out var v) && int.TryParse(v, out int i) ? i : defaultValue; }
        public static string GetString(string key) { return Main("GetString").TryGetValue(key, out var v) ? v : ""; }
        public static void SetInt(string key, int value) { Main("SetInt")[key] = value.ToString(); }
        public static void SetString(string key, string value) { Main("SetString")[key] = value; }
        public static void DeleteAll() { Main("DeleteAll").Clear(); }

        /// <summary>As in Unity, PlayerPrefs throw when used off the main thread.</summary>
        static Dictionary<string, string> Main(string method)
        {
            if (Environment.CurrentManagedThreadId != Engine.MainThread) throw new UnityException(method + " can only be called from the main thread.");
            return Values;
        }

        /// <summary>Writes the preferences to disk; the player also saves them when it quits.</summary>
        public static void Save()
        {
            Main("Save");
            if (values == null || Application.persistentDataPath == null) return;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
        }

        internal static void Forget() { values = null; }
    }

    public static class JsonUtility
    {
        class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t)
            {
                // Unity's JsonUtility also fills private fields marked SerializeField; this
                // resolver uses public instance fields only, skipping those marked NonSerialized.
                return t.GetFields(BindingFlags.Instance | BindingFlags.Public)
                    .Where(f => !f.IsNotSerialized).Cast<MemberInfo>().ToList();
            }
        }
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };
        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, settings); }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// These are fixed strings, whatever machine runs the code, where Unity reports the real
        /// device.
        /// </summary>
        public static string deviceModel { get { return "Oculus Quest"; } }
        public static string operatingSystem { get { return "Android OS 10 / API-29 (QQ3A.200805.001/1234)"; } }
    }

    public class Collider : Component { }
    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
    }
    public static class Physics
    {
        /// <summary>There is no physics world: nothing is hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            return false;
        }
    }

    public static class Resources
    {
        /// <summary>No resources are bundled.</summary>
        public static T Load<T>(string path) where T : Object { return null; }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Engine.FindAll(typeof(T), true).Cast<T>().ToArray(); }
    }

    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static void LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Engine.LoadScene(name, mode == LoadSceneMode.Additive, null);
        }
        public static AsyncOperation LoadSceneAsync(string name)
        {
            var op = new AsyncOperation();
            Engine.LoadScene(name, false, op);
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string name)
        {
            var op = new AsyncOperation();
            Engine.UnloadScene(name, op);
            return op;
        }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string name) { CustomEvent(name, null); }
        public static void CustomEvent(string name, IDictionary<string, object> data)
        {
            string p = data == null ? "" : " {" + string.Join(", ", data.Select(kv => kv.Key + "=" + (kv.Value ?? "null"))) + "}";
            Engine.Log("analytics: " + name + p);
        }
    }

    public static class AnalyticsEvent
    {
        public static void ScreenVisit(string screenName)
        {
            Analytics.CustomEvent("screen_visit", new Dictionary<string, object> { { "screen_name", screenName } });
        }
    }
}

// Namespaces that the app names in using directives only.
namespace UnityEngine.AI { internal static class NamespaceMarker { } }
namespace UnityEngine.Networking { internal static class NamespaceMarker { } }
namespace UnityEngine.Android { internal static class NamespaceMarker { } }
namespace UnityEngine.VR { internal static class NamespaceMarker { } }
namespace UnityEngine.Rendering { internal static class NamespaceMarker { } }
