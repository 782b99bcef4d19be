// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass): "com.unity3d.player.UnityPlayer"
// gives currentActivity; any other class is the native music player plug-in stand-in, which keeps what
// SetMusicPlayList and StartMusicPlayer hand it and, on StopMusicPlayer, sends the "Player" object
// OnApplicationResumeCallback("[index, milliseconds, paused]").
using System;
using System.Globalization;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        internal readonly string className;
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }
        public void Call(string methodName, params object[] args) => Invoke(methodName, args);
        public T Call<T>(string methodName, params object[] args) => As<T>(Invoke(methodName, args));
        public void CallStatic(string methodName, params object[] args) => Invoke(methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => As<T>(Invoke(methodName, args));
        public T GetStatic<T>(string fieldName) => As<T>(Invoke(fieldName, null));
        /// <summary>
        /// Does nothing here; in Unity, Dispose releases the reference to the underlying Java
        /// object.
        /// </summary>
        public void Dispose() { }

        static T As<T>(object o) => o == null ? default : (T)o;
        object Invoke(string name, object[] a)
        {
            // Any other member of UnityPlayer, and any method name the switch below does not know,
            // gives null here; Unity throws an AndroidJavaException when the Java member does not
            // exist.
            if (className == "com.unity3d.player.UnityPlayer") return name == "currentActivity" ? MusicPlayerStandIn.activity : null;
            return this == MusicPlayerStandIn.activity ? null : MusicPlayerStandIn.Invoke(name, a);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    static class MusicPlayerStandIn
    {
        internal static readonly AndroidJavaObject activity = new AndroidJavaObject("android.app.Activity");
        static AndroidJavaObject instance, context;
        static string playList;
        static int index;
        static float seconds;
        static bool paused, started;

        internal static object Invoke(string name, object[] a)
        {
            switch (name)
            {
                case "getInstance": return instance ??= new AndroidJavaObject("MusicPlayer");
                case "setContext": context = (AndroidJavaObject)a[0]; break;
                case "SetMusicPlayList": playList = (string)a[0]; index = Convert.ToInt32(a[1]); break;
                case "StartMusicPlayer":
                    index = Convert.ToInt32(a[0]); seconds = Convert.ToSingle(a[1]); paused = Convert.ToInt32(a[2]) != 0; started = true;
                    break;
                case "StopMusicPlayer":
                    if (!started) break;
                    started = false;
                    GameObject player = GameObject.Find("Player");
                    if (player != null)
                        player.SendMessage("OnApplicationResumeCallback", string.Format(CultureInfo.InvariantCulture,
                            "[{0}, {1}, {2}]", index, (int)Math.Round(seconds * 1000.0), paused ? 1 : 0));
                    break;
            }
            return null;
        }
    }
}
