// Stand-in for UnityEngine's Application, Time, Screen, Resources, PlayerPrefs, Debug and small settings classes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }
    public enum LogType { Error, Warning, Log, Exception }
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown, LandscapeLeft, LandscapeRight }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        internal static LogCallback logCallback;

        public static string loadedLevelName { get; internal set; } = "";
        public static int loadedLevel { get; internal set; }
        public static void LoadLevel(string name) => EngineLoop.LoadLevel(name, false);

        public static string persistentDataPath
        {
            get
            {
                // Unlike Unity's per-platform application folder, this path comes from
                // ISLAND_DATA_PATH or a folder under the system temp directory, and every read
                // creates the folder if it is missing.
                var p = Environment.GetEnvironmentVariable("ISLAND_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "island-data");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        /// <summary>
        /// This is a fixed folder under the system temp directory, not the application's data
        /// folder as in Unity.
        /// </summary>
        public static string dataPath => Path.Combine(Path.GetTempPath(), "island-app", "Assets");
        public static bool isPlaying => true;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static void Quit() => EngineLoop.Quit();
        /// <summary>
        /// OpenURL and CaptureScreenshot only log their argument, so unlike Unity nothing is opened
        /// and no image file is written.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        public static void CaptureScreenshot(string filename) => Debug.Log("CaptureScreenshot: " + filename);
        public static void RegisterLogCallback(LogCallback handler) => logCallback = handler;
    }

    public static class Time
    {
        public static float time => (float)EngineLoop.time;
        /// <summary>
        /// Unlike Unity, which measures each frame, deltaTime is the fixed step times timeScale,
        /// and realtimeSinceStartup counts fixed steps rather than wall-clock time.
        /// </summary>
        public static float deltaTime => EngineLoop.frameCount == 0 ? 0f : EngineLoop.FixedDeltaTime * timeScale;
        public static float realtimeSinceStartup => (float)EngineLoop.unscaledTime;
        public static float timeSinceLevelLoad => (float)(EngineLoop.time - EngineLoop.levelLoadTime);
        public static int frameCount => EngineLoop.frameCount;
        public static float timeScale { get; set; } = 1f;
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 640;
        public static int height { get; set; } = 1136;
        public static float dpi { get; set; } = 326f;
        public static bool fullScreen { get; set; } = true;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
        internal static void Reset() { width = 640; height = 1136; dpi = 326f; }
    }

    public static class SystemInfo
    {
        public static string graphicsDeviceName => "Stand-in GPU";
        public static string deviceUniqueIdentifier => "00000000-0000-0000-0000-000000000000";
    }

    public static class QualitySettings { public static float shadowDistance { get; set; } = 150f; }

    public static class Caching
    {
        public static bool enabled { get; set; } = true;
        public static bool ready => true;
    }

    public static class Resources
    {
        public static Object Load(string path) => EngineLoop.LoadResource(path);
        public static T Load<T>(string path) where T : Object => Load(path) as T;
        public static Object[] LoadAll(string path) => EngineLoop.ResourcePaths(path).Select(Load).Where(o => o != null).ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance) => LoadAll(path).Where(systemTypeInstance.IsInstanceOfType).ToArray();
        /// <summary>A project path, as the editor has it: under Assets/BundleResources/ lie the assets the bundles are built from.</summary>
        public static Object LoadAssetAtPath(string assetPath, Type type)
        {
            const string bundles = "Assets/BundleResources/";
            var o = assetPath.StartsWith(bundles) ? EngineLoop.LoadBundleAsset(Path.ChangeExtension(assetPath.Substring(bundles.Length), null)) : null;
            return type.IsInstanceOfType(o) ? o : null;
        }
        /// <summary>
        /// The operation returned is already done, and UnloadAsset has an empty body, so unlike
        /// Unity nothing is ever unloaded.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
        public static void UnloadAsset(Object assetToUnload) { }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        /// <summary>
        /// Unlike Unity's platform storage, prefs are kept in a JSON file under persistentDataPath,
        /// which only Save writes.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, object>();
                try
                {
                    if (File.Exists(FilePath))
                        foreach (var kv in System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath)))
                            prefs[kv.Key] = kv.Value[0] == "i" ? int.Parse(kv.Value[1], CultureInfo.InvariantCulture)
                                : kv.Value[0] == "f" ? float.Parse(kv.Value[1], CultureInfo.InvariantCulture) : (object)kv.Value[1];
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message); }
                return prefs;
            }
        }

        internal static void Clear(bool reload) => prefs = reload ? null : new Dictionary<string, object>();
        public static void Save()
        {
            var d = Prefs.ToDictionary(kv => kv.Key, kv => new[] { kv.Value is int ? "i" : kv.Value is float ? "f" : "s", Convert.ToString(kv.Value, CultureInfo.InvariantCulture) });
            File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(d));
        }
        public static void DeleteKey(string key) => Prefs.Remove(key);
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void SetInt(string key, int value) => Prefs[key] = value;
        public static void SetString(string key, string value) => Prefs[key] = value ?? "";
        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    }

    public static class Debug
    {
        static void Write(string text, LogType type)
        {
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : "Error: ";
            Console.Out.WriteLine(prefix + text);
            EngineLoop.Log(text, type);
            // The callback always gets an empty stack trace, whereas Unity passes the real one.
            try { Application.logCallback?.Invoke(text, "", type); } catch { }
        }
        static string Text(object message) => message == null ? "Null" : message.ToString();

        public static void Log(object message) => Write(Text(message), LogType.Log);
        public static void LogWarning(object message) => Write(Text(message), LogType.Warning);
        public static void LogError(object message) => Write(Text(message), LogType.Error);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            var frames = (exception.StackTrace ?? "").Split('\n').Select(s => s.Trim()).Where(s => s != "" && !s.StartsWith("at System.Reflection.")).Take(3);
            Write(exception.GetType().FullName + ": " + exception.Message + (frames.Any() ? " | " + string.Join(" | ", frames) : ""), LogType.Exception);
        }
    }
}
