// Stand-in for the Firebase plug-in (a push service, not rebuilt): dependencies are Available and
// the device token is handed to a token handler when it subscribes.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.Messaging
{
    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; }
        public TokenReceivedEventArgs(string token) { Token = token; }
    }

    public class MessageReceivedEventArgs : EventArgs { }

    public static class FirebaseMessaging
    {
        /// <summary>The token this device is given.</summary>
        public static string Token { get; set; } = "push-token-1";
        static EventHandler<TokenReceivedEventArgs> _tokenReceived;

        /// <summary>A new handler gets the token on the main thread.</summary>
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add { _tokenReceived += value; string token = Token; Host.Post(() => value(null, new TokenReceivedEventArgs(token))); }
            remove { _tokenReceived -= value; }
        }
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
    }
}
