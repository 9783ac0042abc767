// Stand-in for the Unity engine's value types and static services (UnityEngine: Vector2/3,
// Quaternion, Color, Mathf, Random, Time, Input, Application, Screen, Debug, PlayerPrefs,
// Resources, WaitForSeconds, SceneManagement). Headless and plain: only what the scripts call.
using System;
using System.Collections.Generic;
using System.IO;
using EngineHost;
using Newtonsoft.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public float sqrMagnitude => x * x + y * y;
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override bool Equals(object o) => o is Vector2 v && this == v;
        public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode();
        public override string ToString() => $"({x:F1}, {y:F1})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public float sqrMagnitude => x * x + y * y + z * z;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public override bool Equals(object o) => o is Vector3 v && this == v;
        public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity => new Quaternion { w = 1 };
        /// <summary>Kept as the Euler angles; nothing here rotates.</summary>
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { x = x, y = y, z = z, w = 1 };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color grey => new Color(0.5f, 0.5f, 0.5f);
        public static Color red => new Color(1, 0, 0);
        public static Color white => new Color(1, 1, 1);
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Mathf
    {
        public static float Round(float f) => (float)Math.Round(f, MidpointRounding.ToEven);
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static float Clamp01(float f) => Math.Clamp(f, 0, 1);
    }

    public static class Random
    {
        private static readonly System.Random generator = new System.Random();
        public static int Range(int min, int max) => max <= min ? min : generator.Next(min, max);
        public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);
    }

    public static class Time
    {
        /// <summary>Game time in seconds since the start; advanced by the host's frames.</summary>
        public static float time;
        public static float deltaTime;
    }

    public enum KeyCode { None, Tab, Escape, LeftShift, Return }

    public static class Input
    {
        /// <summary>Keys the host presses for the next frame.</summary>
        public static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetKey(KeyCode key) => Held.Contains(key) || Down.Contains(key);
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>
        /// Always reports a local network, unlike Unity, which reports the device's actual
        /// connection.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>
        /// Only reports the link to the host, and no browser opens as it would in Unity.
        /// </summary>
        public static void OpenURL(string url) => Engine.Report("open " + url);
        /// <summary>
        /// Sets a flag for the host and reports it instead of closing the program as Unity does.
        /// </summary>
        public static void Quit() { Engine.QuitRequested = true; Engine.Report("quit"); }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; }

    /// <summary>
    /// A plain field here, so setting it has no effect on the device, unlike Unity.
    /// </summary>
    public static class Screen { public static int sleepTimeout; }

    public static class Handheld { public static void Vibrate() => Engine.Report("vibrate"); }

    public static class Debug { public static void Log(object message) => Engine.Report("log " + message); }

    public class Camera : Behaviour
    {
        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        /// <summary>The screen is 1920 by 1080 here and the camera looks at its centre.</summary>
        public Vector3 WorldToViewportPoint(Vector3 p) => new Vector3(p.x / 1920f + 0.5f, p.y / 1080f + 0.5f, p.z);
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private static string file;

        /// <summary>Keeps the values in a file between runs, as the engine does: reads it once and
        /// writes it on every change. Left unnamed (tests), the values stay in memory.</summary>
        public static void Open(string path)
        {
            file = path;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (!File.Exists(path)) return;
            var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
            foreach (var pair in JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path), settings))
                values[pair.Key] = pair.Value is long l ? (int)l : pair.Value is double d ? (float)d : pair.Value;
        }

        private static void Set(string key, object value)
        {
            values[key] = value;
            if (file != null) File.WriteAllText(file, JsonConvert.SerializeObject(values));
        }

        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static string GetString(string key) => values.TryGetValue(key, out var v) && v is string s ? s : "";
        public static int GetInt(string key) => values.TryGetValue(key, out var v) && v is int i ? i : 0;
        public static float GetFloat(string key) => values.TryGetValue(key, out var v) && v is float f ? f : 0;
        public static bool HasKey(string key) => values.ContainsKey(key);
        /// <summary>
        /// Clears memory only, so the file keeps the old values until the next Set rewrites it,
        /// whereas Unity's DeleteAll removes them from its stored preferences.
        /// </summary>
        public static void DeleteAll() => values.Clear();
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class Sprite : Object { }

    public class RuntimeAnimatorController : Object { }

    public static class Resources
    {
        /// <summary>A TextAsset from the Resources folder when the file is there; any other asset is a
        /// blank placeholder named after its path.</summary>
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(GameObject));

        private static Object Load(string path, Type type)
        {
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                foreach (string ext in new[] { ".json", ".txt", "" })
                {
                    string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                    if (File.Exists(file)) return new TextAsset { name = path, text = File.ReadAllText(file) };
                }
                if (type == typeof(TextAsset)) return null;
            }
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                var prefab = new GameObject(Path.GetFileName(path));
                Engine.Unregister(prefab);
                return prefab;
            }
            var asset = (Object)Activator.CreateInstance(type);
            asset.name = path;
            return asset;
        }
    }

    public class AsyncOperation
    {
        public virtual bool isDone { get; protected set; }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        internal float until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
        public static Scene GetActiveScene() => new Scene { name = Engine.ActiveScene };
    }
}
