// Stand-in for UnityEngine's Application, Debug, PlayerPrefs, Resources and ScriptableObject.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>From the environment variable GAME_PERSISTENT_DATA_PATH, else ~/.local/share/airship-game; created on use.</summary>
        public static string persistentDataPath
        {
            // Unity uses a fixed per-platform folder and reads no environment variable; here the
            // folder is GAME_PERSISTENT_DATA_PATH or a folder under the user's home, created on
            // every read.
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "airship-game");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Unlike Unity's player, neither call leaves the process or opens a browser; they only
        /// record the request on EngineLoop.
        /// </summary>
        public static void Quit() => EngineLoop.quitRequested = true;
        public static void OpenURL(string url) => EngineLoop.openedURLs.Add(url);
    }

    // Everything goes to standard error, so the host's standard output stays readable.
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message)
        {
            EngineLoop.errors.Add(message?.ToString());
            Console.Error.WriteLine("Error: " + message);
        }
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => LogError(exception.ToString());
        public static void LogException(Exception exception, Object context) => LogException(exception);
    }

    // Kept in persistentDataPath/PlayerPrefs.json; read on first use, written by Save.
    public static class PlayerPrefs
    {
        class Data
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Data data;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Data D
        {
            get
            {
                string path = FilePath;
                if (data == null || loadedFrom != path)
                {
                    loadedFrom = path;
                    data = File.Exists(path) ? JsonConvert.DeserializeObject<Data>(File.ReadAllText(path)) ?? new Data() : new Data();
                }
                return data;
            }
        }

        internal static void Clear() { data = null; loadedFrom = null; }

        public static bool HasKey(string key) => D.ints.ContainsKey(key) || D.floats.ContainsKey(key) || D.strings.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => D.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => D.floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => D.strings.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) { Remove(key); D.ints[key] = value; }
        public static void SetFloat(string key, float value) { Remove(key); D.floats[key] = value; }
        public static void SetString(string key, string value) { Remove(key); D.strings[key] = value; }
        static void Remove(string key) { D.ints.Remove(key); D.floats.Remove(key); D.strings.Remove(key); }
        /// <summary>
        /// Only Save writes the file; Unity also writes preferences when the application quits.
        /// </summary>
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(D, Formatting.Indented));
    }

    public static class Resources
    {
        /// <summary>
        /// Nothing is unloaded; the returned operation is already done.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { done = true };
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            return so;
        }
    }
}
