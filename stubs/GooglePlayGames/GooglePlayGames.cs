// Stand-in for the Google Play Games plug-in (a sign-in service, not rebuilt): activating it makes
// the engine's Social stand-in the platform; signing out clears the local user.
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled { get; set; }
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();
        public static PlayGamesPlatform Activate() => Instance;
        public void SignOut() { Social.SignOut(); }
    }
}

namespace GooglePlayGames.BasicApi
{
    /// <summary>Holds the namespace the game names; nothing in it is called.</summary>
    internal static class NamespaceHolder { }
}
