// Stand-in for the engine's (Unity's) Social API and Android Java bridge. Social signs the local
// user in from a setting and keeps reported achievements and scores; Java calls are recorded and
// a proxy handed to a call can be answered by method name, as the Java side would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string id { get; }
        string userName { get; }
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public class LocalUser : ILocalUser
        {
            public string id { get; internal set; } = "";
            public string userName { get; internal set; } = "";
            public bool authenticated { get; internal set; }
            /// <summary>Signing in answers on the next frame with this result and identity.</summary>
            public void Authenticate(Action<bool> callback)
            {
                Host.Post(() =>
                {
                    authenticated = SignInSucceeds;
                    if (authenticated) { id = SignInId; userName = SignInName; }
                    callback(authenticated);
                });
            }
        }

        public static bool SignInSucceeds { get; set; } = true;
        public static string SignInId { get; set; } = "player-1";
        public static string SignInName { get; set; } = "Player One";
        public static readonly Dictionary<string, double> Achievements = new Dictionary<string, double>();
        public static readonly List<(long score, string board)> Scores = new List<(long, string)>();
        public static int LeaderboardShown { get; private set; }
        public static int AchievementsShown { get; private set; }

        static LocalUser _user = new LocalUser();
        public static ILocalUser localUser => _user;

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Achievements[achievementID] = progress;
            callback?.Invoke(_user.authenticated);
        }
        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Scores.Add((score, board));
            callback?.Invoke(_user.authenticated);
        }
        public static void ShowLeaderboardUI() { LeaderboardShown++; }
        public static void ShowAchievementsUI() { AchievementsShown++; }
        public static void SignOut() { _user = new LocalUser(); }

        static Social()
        {
            Host.Resetting += () =>
            {
                _user = new LocalUser();
                SignInSucceeds = true; SignInId = "player-1"; SignInName = "Player One";
                Achievements.Clear(); Scores.Clear();
                LeaderboardShown = AchievementsShown = 0;
            };
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        /// <summary>Every call made on the Java side: class, method and arguments.</summary>
        public static readonly List<(string className, string method, object[] args)> Calls = new List<(string, string, object[])>();
        protected readonly string _className;

        static AndroidJavaObject() { Host.Resetting += () => { Calls.Clear(); AndroidJavaProxy.Last = null; }; }

        public AndroidJavaObject(string className, params object[] args) { _className = className; Record("<init>", args); }

        void Record(string method, object[] args)
        {
            Calls.Add((_className, method, args));
            foreach (AndroidJavaProxy p in args.OfType<AndroidJavaProxy>()) AndroidJavaProxy.Last = p;
            // Any runnable argument runs at once on this thread, whatever the method is; in Unity
            // it runs only if the Java side calls it.
            foreach (AndroidJavaRunnable r in args.OfType<AndroidJavaRunnable>()) r();
        }

        public void Call(string methodName, params object[] args) => Record(methodName, args);
        public void CallStatic(string methodName, params object[] args) => Record(methodName, args);
        /// <summary>
        /// Only the call is recorded, and nothing runs on a Java side. The result is the type's
        /// default, or an empty object named after the method (or after the field, in GetStatic),
        /// where Unity returns what Java returns.
        /// </summary>
        public T CallStatic<T>(string methodName, params object[] args)
        {
            Record(methodName, args);
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(methodName) : default(T);
        }
        public T GetStatic<T>(string fieldName)
        {
            Record("get:" + fieldName, new object[0]);
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(fieldName) : default(T);
        }
        /// <summary>
        /// Does nothing here; in Unity, Dispose releases the Java reference.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public delegate void AndroidJavaRunnable();

    public class AndroidJavaProxy
    {
        /// <summary>The proxy most recently handed to a Java call.</summary>
        public static AndroidJavaProxy Last { get; internal set; }
        public AndroidJavaProxy(string javaInterface) { }

        /// <summary>Calls the C# method of that name, as the Java side does.</summary>
        public virtual object Invoke(string methodName, object[] args)
        {
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return m?.Invoke(this, args);
        }
    }
}
