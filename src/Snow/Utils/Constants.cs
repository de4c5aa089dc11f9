/*
 * Holds shared string constants: store app ids and share text, prefab paths, pool and object
 * names, a display format and the reward type keys.
 */
namespace Snow.Utils
{
    public static class Constants
    {
        public static readonly string IOS_APPID = "YOUR_IOS_APP_ID";
        public static readonly string ANDROID_APPID = "YOUR_ANDROID_APP_ID";
        public static readonly string IOS_ADDRESS = "iOS : https://itunes.apple.com/app/idYOUR_IOS_APP_ID";
        public static readonly string ANDROID_ADDRESS = "Android : https://play.google.com/store/apps/details?id=YOUR_ANDROID_APP_ID";
        public static readonly string HASH_TAG = "#Jumping #점핑 #ジャンピング";
        public static readonly string CUBE = "Prefabs/Environment/Cube";
        public static readonly string Cylinder = "Prefabs/Environment/Cylinder";
        public static readonly string ENVIRONMENT = "Environment";
        public static readonly string BLOCK_POOL = "Blocks";
        public static readonly string PLANE_POOL = "Planes";
        /// <summary>
        /// Composite format string; {0} is filled with the round count through string.Format.
        /// </summary>
        public static readonly string ROUNDS_PLAYED = "ROUNDS PLAYED : {0}";
        public static readonly string GEM = "Gem";
        /// <summary>
        /// The three reward keys are compared by value against rewardType in AdsManager's reward
        /// handler to pick the payout; any other value pays nothing.
        /// </summary>
        public static readonly string GEM_REWARD = "GemReward";
        public static readonly string CONTINUE_REWARD = "ContinueReward";
        public static readonly string TRYAGAIN_REWARD = "TryAgainReward";

    }
}
