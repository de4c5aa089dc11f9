/*
 * Holds the user's login, device and version details and an update notice. Every field in both
 * structs is an obscured anti-cheat type, so the values stay encrypted in memory.
 */
using CodeStage.AntiCheat.ObscuredTypes;

namespace Snow.User
{
    public struct UserData
    {
        public ObscuredString reqToken;
        public ObscuredString socialId;
        public ObscuredString name;
        public ObscuredInt loginType;
        public ObscuredString pushToken;
        public ObscuredString region;
        public ObscuredString language;
        public ObscuredString osType;
        public ObscuredString osVersion;
        public ObscuredString appVersion;
        public ObscuredString device;
        public ObscuredBool login;
        /// <summary>
        /// Checksum strings are only stored here; nothing in this type computes or compares them.
        /// </summary>
        public ObscuredString charactersChecksum;
        public ObscuredString goodsChecksum;
        public ObscuredBool purchase;
    }

    /// <summary>
    /// Update notice with an enforce flag, a message, a link and the app version it refers to.
    /// </summary>
    public struct UpdateInfo
    {
        public ObscuredBool enforce;
        public ObscuredString message;
        public ObscuredString link;
        public ObscuredString appVersion;
    }
}
