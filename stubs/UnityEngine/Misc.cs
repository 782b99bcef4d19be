// Stand-in for Unity's UnityEngine settings and small services: Application, SystemInfo, Screen, Input,
// Time, Random, Debug (to stderr), JsonUtility, yield instructions, AudioClip/AudioSource, Texture2D, Sprite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MPEG = 13, OGGVORBIS = 14, WAV = 20 }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Menu = 319 }

    public static class Application
    {
        public static RuntimePlatform platform;
        public static NetworkReachability internetReachability;
        public static string dataPath, persistentDataPath;
        public static bool runInBackground;
        public static Dictionary<string, string> HostMap = new Dictionary<string, string>();
        public static List<string> OpenedUrls = new List<string>();
        static Application() { Defaults(); }
        public static void Quit() { EngineRuntime.QuitRequested = true; }
        public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("OpenURL " + url); }
        internal static void Defaults()
        {
            platform = RuntimePlatform.LinuxPlayer; internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            dataPath = EngineRuntime.AssetsPath;
            persistentDataPath = Path.Combine(Path.GetTempPath(), "lecture-player-data");
            Directory.CreateDirectory(persistentDataPath);
            runInBackground = false; HostMap.Clear(); OpenedUrls.Clear();
        }
    }

    public static class SystemInfo { public static string deviceUniqueIdentifier = "stand-in-device-0001"; }
    public static class Screen { public static int width = 1080, height = 1920; }

    public static class Input
    {
        public static HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> lastHeld = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode k) => HeldKeys.Contains(k);
        public static bool GetKeyDown(KeyCode k) => HeldKeys.Contains(k) && !lastHeld.Contains(k);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        internal static int frameCount;
    }

    public static class Random
    {
        static System.Random rnd = new System.Random();
        public static int Range(int min, int max) => max <= min ? min : rnd.Next(min, max);
        /// <summary>
        /// The upper bound is never returned here, since NextDouble stays below 1; Unity's float
        /// Range can return max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)rnd.NextDouble() * (max - min);
    }

    public static class Debug
    {
        public static void Log(object m) => Console.Error.WriteLine(m);
        public static void LogFormat(string f, params object[] a) => Console.Error.WriteLine(string.Format(f, a));
        public static void LogWarningFormat(string f, params object[] a) => Console.Error.WriteLine("Warning: " + string.Format(f, a));
        public static void LogError(object m) => Console.Error.WriteLine("Error: " + m);
        public static void LogException(Exception e) => Console.Error.WriteLine("Exception: " + e);
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Serialization here also writes and reads public properties, and it leaves out private
        /// fields marked SerializeField; Unity's JsonUtility uses public fields and SerializeField
        /// fields only, and ignores properties.
        /// </summary>
        static readonly JsonSerializerOptions opt = new JsonSerializerOptions { IncludeFields = true };
        public static string ToJson(object o) => o == null ? "" : JsonSerializer.Serialize(o, o.GetType(), opt);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, opt);
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; protected set; }
    }
    public abstract class CustomYieldInstruction : System.Collections.IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
        internal static AudioClip Create(string name, float length) => new AudioClip { name = name, length = length };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float time { get; set; }
    }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// format and mipChain are dropped here; Unity creates the texture in that format, with
        /// mipmaps when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        // Reads the size from a PNG (IHDR) or JPEG (SOFn) header; false and unchanged for anything else.
        public bool LoadImage(byte[] d)
        {
            if (d == null) return false;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            { width = BE(d, 16, 4); height = BE(d, 20, 4); return true; }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) { i++; continue; }
                int m = d[i + 1];
                if (m == 0xFF) { i++; continue; }
                if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7)) { i += 2; continue; }
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                { height = BE(d, i + 5, 2); width = BE(d, i + 7, 2); return true; }
                i += 2 + BE(d, i + 2, 2);
            }
            return false;
        }
        static int BE(byte[] d, int at, int n) { int v = 0; for (int k = 0; k < n; k++) v = (v << 8) | d[at + k]; return v; }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// rect and pivot are ignored, and the sprite only takes the texture's name; Unity builds
        /// the sprite from that region of the texture, around the pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = texture?.name ?? "" };
    }
}
