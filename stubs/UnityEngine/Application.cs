// Stand-in for the engine's (Unity's) application services: Application, Debug, PlayerPrefs,
// Screen, SystemInfo, JsonUtility, scene loading, screenshots and the inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// These enums keep Unity's member names but not its numbers: here each starts at 0 in
    /// declaration order (LogType.Log is 1, RuntimePlatform.LinuxPlayer is 0), whereas Unity
    /// numbers them differently (its LogType.Log is 3, its RuntimePlatform starts with OSXEditor at
    /// 0). A cast to int, or a number stored by the game, therefore does not match the engine's
    /// values.
    /// </summary>
    public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }
    public enum SystemLanguage { English, Korean, Japanese, German }
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }
    public enum LogType { Error, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "jumping");
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string version { get; set; } = "1.0.0";
        public static string identifier { get; set; } = "io.example.jumping";
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; }
        /// <summary>Every address OpenURL was given, in order.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>
        /// Nothing is opened here: the address is only recorded and printed, whereas Unity hands it
        /// to the system to open.
        /// </summary>
        public static void OpenURL(string url) { OpenedUrls.Add(url); Console.WriteLine("[OpenURL] " + url); }
        /// <summary>
        /// Quit does nothing here, so the program keeps running; in a Unity player it ends the
        /// application.
        /// </summary>
        public static void Quit() { }
        public static void CancelQuit() { }

        internal static void Raise(string message, string stack, LogType type) => logMessageReceived?.Invoke(message, stack, type);

        static Application()
        {
            Host.Resetting += () =>
            {
                platform = RuntimePlatform.LinuxPlayer;
                systemLanguage = SystemLanguage.English;
                internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                OpenedUrls.Clear();
                logMessageReceived = null;
            };
        }
    }

    public static class Debug
    {
        public static bool Quiet { get; set; }
        public static void Log(object message) => Write(message?.ToString(), LogType.Log);
        public static void LogError(object message) => Write(message?.ToString(), LogType.Error);
        public static void LogException(Exception e) => Write(e.GetType().Name + ": " + e.Message, LogType.Exception, e.StackTrace);

        static void Write(string message, LogType type, string stack = null)
        {
            if (!Quiet) Console.WriteLine("[" + type + "] " + message);
            Application.Raise(message, stack ?? Environment.StackTrace, type);
        }
    }

    /// <summary>Kept in one file under persistentDataPath, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values;
        static string _path;

        static Dictionary<string, string> Values()
        {
            string path = Path.Combine(Application.persistentDataPath, "playerprefs.txt");
            if (_values == null || _path != path)
            {
                _path = path;
                _values = new Dictionary<string, string>();
                if (File.Exists(path))
                    foreach (string line in File.ReadAllLines(path))
                    {
                        string[] kv = line.Split('\t');
                        if (kv.Length == 2) _values[Unescape(kv[0])] = Unescape(kv[1]);
                    }
            }
            return _values;
        }

        static string Unescape(string s) => Encoding.UTF8.GetString(Convert.FromBase64String(s));
        static string Escape(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));

        public static bool HasKey(string key) => Values().ContainsKey(key);
        public static string GetString(string key, string defaultValue = "") => Values().TryGetValue(key, out string v) ? v : defaultValue;
        /// <summary>
        /// Every SetString rewrites the whole file at once here, so a change is on disk before the
        /// call returns; Unity keeps changes in memory until Save is called or the application
        /// quits.
        /// </summary>
        public static void SetString(string key, string value) { Values()[key] = value ?? ""; Save(); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(Path.Combine(Application.persistentDataPath, "playerprefs.txt"), Values().Select(kv => Escape(kv.Key) + "\t" + Escape(kv.Value)));
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static Rect safeArea { get; set; } = new Rect(0, 0, 1080, 1920);
        static Screen()
        {
            Host.Resetting += () => { width = 1080; height = 1920; safeArea = new Rect(0, 0, 1080, 1920); };
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get; set; } = "Desktop";
        public static string operatingSystem { get; set; } = "Linux";
    }

    /// <summary>Public fields of plain values, arrays and [Serializable] objects.</summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj);
            return sb.ToString();
        }

        static void WriteObject(StringBuilder sb, object obj)
        {
            sb.Append('{');
            bool first = true;
            // Only public instance fields are written here, and the same set is read back; Unity's
            // JsonUtility also takes private fields marked [SerializeField] and skips fields
            // marked [NonSerialized].
            foreach (FieldInfo f in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object v = f.GetValue(obj);
                if (!Serializable(f.FieldType)) continue;
                if (!first) sb.Append(',');
                first = false;
                sb.Append('"').Append(f.Name).Append("\":");
                WriteValue(sb, v, f.FieldType);
            }
            sb.Append('}');
        }

        static bool Serializable(Type t) => t.IsPrimitive || t == typeof(string) || t.IsEnum || t.IsArray
            || t.GetCustomAttribute<SerializableAttribute>() != null || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));

        static void WriteValue(StringBuilder sb, object v, Type t)
        {
            if (t == typeof(string)) sb.Append(v == null ? "\"\"" : System.Text.Json.JsonSerializer.Serialize((string)v));
            else if (t == typeof(bool)) sb.Append((bool)v ? "true" : "false");
            else if (t.IsPrimitive) sb.Append(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
            else if (t.IsEnum) sb.Append(Convert.ToInt32(v));
            else if (v is IEnumerable list)
            {
                sb.Append('[');
                bool first = true;
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                foreach (object e in list) { if (!first) sb.Append(','); first = false; WriteValue(sb, e, et); }
                sb.Append(']');
            }
            else if (v == null) WriteObject(sb, Activator.CreateInstance(t));
            else WriteObject(sb, v);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        static object FromJson(string json, Type t)
        {
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            return Read(doc.RootElement, t);
        }

        static object Read(System.Text.Json.JsonElement e, Type t)
        {
            if (t == typeof(string)) return e.ValueKind == System.Text.Json.JsonValueKind.Null ? null : e.GetString();
            if (t == typeof(bool)) return e.GetBoolean();
            if (t.IsPrimitive) return Convert.ChangeType(e.GetDouble(), t);
            if (t.IsArray)
            {
                Type et = t.GetElementType();
                var items = e.EnumerateArray().Select(x => Read(x, et)).ToArray();
                Array a = Array.CreateInstance(et, items.Length);
                for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i);
                return a;
            }
            // A List<T> field is read back empty here: the list is created, but List has no public
            // fields for the loop below to fill, so the JSON array's items are dropped. Unity
            // fills the list from the array.
            object obj = Activator.CreateInstance(t);
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (e.TryGetProperty(f.Name, out var p)) f.SetValue(obj, Read(p, f.FieldType));
            return obj;
        }
    }

    /// <summary>Writes a blank PNG at the end of the frame, as a capture of a picture nobody draws.</summary>
    public static class ScreenCapture
    {
        /// <summary>
        /// The file gets a blank image of Screen.width by Screen.height rather than the rendered
        /// frame that Unity would capture.
        /// </summary>
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.IsPathRooted(filename) ? filename : Path.Combine(Application.persistentDataPath, filename);
            Action write = null;
            write = () =>
            {
                Host.EndOfFrame -= write;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, Texture2D.BlankPng(Screen.width, Screen.height));
            };
            Host.EndOfFrame += write;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public class RequireComponent : Attribute { public RequireComponent(Type t) { } }
    [AttributeUsage(AttributeTargets.Class)] public class CreateAssetMenuAttribute : Attribute { public string fileName; public string menuName; }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The registered builder runs once allowSceneActivation is true.</summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Host.LoadSceneAsync(sceneBuildIndex);
    }
}

namespace UnityEngine.Networking
{
    /// <summary>Holds the namespace the game names; nothing in it is called.</summary>
    internal static class NamespaceHolder { }
}
