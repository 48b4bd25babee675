// Stands in for the game engine's runtime services (Application, Time, Debug, PlayerPrefs,
// Resources, JsonUtility, QualitySettings, Screen, GUI). The player runs headless, so there is no
// screen to draw on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isBatchMode => Environment.GetCommandLineArgs().Contains("-batchmode");

        public static int targetFrameRate { get; set; } = -1;

        private static string productName => Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly()?.Location ?? "Player");

        public static string dataPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, productName + "_Data");

        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static string persistentDataPath
        {
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), productName);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static event Action quitting;

        public static void Quit()
        {
            quitting?.Invoke();
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    /// <summary>
    /// Kept in a JSON file in the persistent data folder.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, int> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, int> Values => values ?? (values = File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(FilePath))
            : new Dictionary<string, int>());

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value;

        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
    }

    /// <summary>
    /// Holds the assets the player was built with, by path; a missing path loads null.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        internal static void Add(string path, Object asset) => assets[path] = asset;

        public static Object Load(string path) => assets.TryGetValue(path, out var asset) ? asset : null;

        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class Screen
    {
        public static int width => 0;

        public static int height => 0;
    }

    public enum ScaleMode
    {
        StretchToFill,
        ScaleAndCrop,
        ScaleToFit,
    }

    public static class GUI
    {
        public static void Label(Rect position, string text)
        {
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
        {
        }
    }
}
