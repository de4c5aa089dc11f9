/*
 * Keeps the player's identity and device profile in _userData and the server's update requirement
 * in _updateInfo, mirroring the persisted fields in ObscuredPrefs. InitUserData runs on each
 * OnEnable. It reloads the stored fields and recomputes device, region, language, app version and
 * OS details. Each Update method, and setUpdateInfo, writes the in-memory field and its prefs key,
 * then saves at once. Several getters read ObscuredPrefs directly instead of the in-memory copies.
 */
using System;
using System.Text.RegularExpressions;
using CodeStage.AntiCheat.ObscuredTypes;
using Snow.Utils;
using UnityEngine;

namespace Snow.User
{
    public class UserDataManager : Singleton<UserDataManager>
    {
        /// <summary>
        /// Values of _userData.loginType that the code names: NONE, the guest's.
        /// </summary>
        public static class LoginType
        {
            public const int NONE = 0;
        }

        public UserData _userData;
        public UpdateInfo _updateInfo;
        /// <summary>
        /// These are prefs key names. Renaming one leaves values already saved under the old name
        /// unread.
        /// </summary>
        private readonly string REQ_TOKEN = "reqToken";
        private readonly string PUSH_TOKEN = "pushToken";
        private readonly string SOCIAL_ID = "socialId";
        private readonly string NAME = "name";
        private readonly string LOGIN_TYPE = "loginType";
        private readonly string LOGIN = "firstLogin";

        private readonly string ENFORCE = "enforce";
        private readonly string UPDATE_MESSAGE = "updateMessage";
        private readonly string UPDATE_LINK = "updateLink";
        private readonly string UPDATE_APPVERSION = "updateAppversion";

        private readonly string CHARACTERS_CHECKSUM = "charactersChecksum";
        private readonly string GOODS_CHECKSUM = "goodsChecksum";

        /// <summary>
        /// Matches a dotted number with two or more parts, such as 9.0 or 12.1.3; a bare 9 does not
        /// match. IsMatch is unanchored, so a token that only contains such a number also matches.
        /// </summary>
        private static string OsVersionPatten = @"\d+(?:\.\d+)+";

        private void OnEnable()
        {
            InitUserData();
        }

        public void InitUserData()
        {
            // Each key is read only if it exists. An absent key leaves the field with whatever
            // value it already held.
            if (ObscuredPrefs.HasKey(SOCIAL_ID))
            {
                _userData.socialId = ObscuredPrefs.GetString(SOCIAL_ID);
            }

            if (ObscuredPrefs.HasKey(NAME))
            {
                _userData.name = ObscuredPrefs.GetString(NAME);
            }
            if (ObscuredPrefs.HasKey(REQ_TOKEN))
            {
                _userData.reqToken = ObscuredPrefs.GetString(REQ_TOKEN);
            }
            if (ObscuredPrefs.HasKey(LOGIN))
            {
                _userData.login = ObscuredPrefs.GetBool(LOGIN);
            }
            if (ObscuredPrefs.HasKey(PUSH_TOKEN))
            {
                _userData.pushToken = ObscuredPrefs.GetString(PUSH_TOKEN);
            }

            
            // These values are recomputed on every call rather than stored.
            _userData.device = UnityEngine.SystemInfo.deviceModel;
            _userData.region = PreciseLocale.GetRegion();
            _userData.language = UnityEngine.Application.systemLanguage.ToString();

            _userData.appVersion = UnityEngine.Application.version;

            if(UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                _userData.osType = "i";
            }
            else if(UnityEngine.Application.platform == RuntimePlatform.Android)
            {
                _userData.osType = "a";

                // For "Android OS 9.0.0 / API-28", upper-casing and removing ANDROID leaves " OS
                // 9.0.0 / API-28". The tokens "", "OS", "9.0.0" are checked in order and "9.0.0"
                // is taken. If no token matches, osVersion keeps its previous value.
                var operatingSystem = UnityEngine.SystemInfo.operatingSystem.ToUpper().Replace("ANDROID", string.Empty);
                string [] osInfo = operatingSystem.Split(' ');
                foreach (var version in osInfo)
                {
                    if(Regex.IsMatch(version, OsVersionPatten))
                    {
                        _userData.osVersion = version;
                        break;
                    }
                }
            }
            else
            {
                _userData.osType = "u";
            }

            // A missing checksum becomes an empty string here, unlike the fields above, which keep
            // their old value.
            _userData.charactersChecksum = ObscuredPrefs.HasKey(CHARACTERS_CHECKSUM) ? ObscuredPrefs.GetString(CHARACTERS_CHECKSUM) : string.Empty;
            _userData.goodsChecksum = ObscuredPrefs.HasKey(GOODS_CHECKSUM) ? ObscuredPrefs.GetString(GOODS_CHECKSUM) : string.Empty;
        }

        public void UpdateReqToken(ObscuredString reqToken)
        {
            _userData.reqToken = reqToken;
            // Every setter writes the field and the prefs key and then calls Save, so each change
            // persists on its own.
            ObscuredPrefs.SetString(REQ_TOKEN, reqToken);
            ObscuredPrefs.Save();
        }

        public void UpdatePushToken(ObscuredString pushToken)
        {
            _userData.pushToken = pushToken;
            ObscuredPrefs.SetString(PUSH_TOKEN, pushToken);
            ObscuredPrefs.Save();
        }

        public void UpdateLogin(ObscuredBool login)
        {
            _userData.login = login;
            ObscuredPrefs.SetBool(LOGIN, login);
            ObscuredPrefs.Save();
        }

        public void UpdateCharacterChecksum(string checksum)
        {
            _userData.charactersChecksum = checksum;
            ObscuredPrefs.SetString(CHARACTERS_CHECKSUM, checksum);
            ObscuredPrefs.Save();
        }

        public void UpdateGoodsChecksum(string checksum)
        {
            _userData.goodsChecksum = checksum;
            ObscuredPrefs.SetString(GOODS_CHECKSUM, checksum);
            ObscuredPrefs.Save();
        }

        public bool isFirstLogin()
        {
            // This reads prefs rather than _userData.login. It returns true whenever the stored
            // value under the LOGIN key is false.
            return !ObscuredPrefs.GetBool(LOGIN);
        }

        public void UpdateLoginType(ObscuredInt loginType)
        {
            _userData.loginType = loginType;
            ObscuredPrefs.SetInt(LOGIN_TYPE, loginType);
            ObscuredPrefs.Save();
        }

        public void UpdateSocialId(ObscuredString socialId)
        {
            _userData.socialId = socialId;
            ObscuredPrefs.SetString(SOCIAL_ID, socialId);
            ObscuredPrefs.Save();
        }

        public void UpdateName(ObscuredString name)
        {
            _userData.name = name;
            ObscuredPrefs.SetString(NAME, name);
            ObscuredPrefs.Save();
        }

        public int getCurrentLoginType()
        {
            // Read straight from prefs. SocialLogin calls this before UpdateLoginType(1) so it
            // sees the previous session's type.
            return ObscuredPrefs.GetInt(LOGIN_TYPE);
        }

        public void setUpdateInfo(UpdateResult updateResult)
        {
            // Each value goes to both prefs and _updateInfo. A single Save at the end commits all
            // four together.
            ObscuredPrefs.SetBool(ENFORCE, updateResult.enforce);
            _updateInfo.enforce = updateResult.enforce;

            ObscuredPrefs.SetString(UPDATE_MESSAGE, updateResult.message);
            _updateInfo.message = updateResult.message;

            ObscuredPrefs.SetString(UPDATE_LINK, updateResult.link);
            _updateInfo.link = updateResult.link;

            ObscuredPrefs.SetString(UPDATE_APPVERSION, updateResult.appVersion);
            _updateInfo.appVersion = updateResult.appVersion;

            ObscuredPrefs.Save();
        }

        public string getUpdateMessage()
        {
            // Because this reads prefs, it returns the last saved message even in a session where
            // setUpdateInfo has not run.
            return ObscuredPrefs.GetString(UPDATE_MESSAGE);
        }
        public string getUpdateLink()
        {
            return ObscuredPrefs.GetString(UPDATE_LINK);
        }

        /// <summary>
        /// Only three-part versions count. Any other shape on either side means no block. Parts are
        /// weighted 1000000/1000/1, so "1.2.10" gives 1002010 and "1.3.0" gives 1003000, and each
        /// part may run to 999. The app is blocked when its number is below the required one. A
        /// non-numeric part makes int.Parse throw.
        /// </summary>
        public bool isEnforceUpdate()
        {
            // With enforcement off, no version is parsed, so malformed version strings only matter
            // when ENFORCE is set.
            if (!ObscuredPrefs.GetBool(ENFORCE))
                return false;

            var enforceAppVersion = ObscuredPrefs.GetString(UPDATE_APPVERSION);
            var enforceVersionCode = enforceAppVersion.Split('.');

            if (enforceVersionCode.Length != 3)
                return false;

            int enforceVersion = int.Parse(enforceVersionCode[0]) * 1000000 + int.Parse(enforceVersionCode[1]) * 1000 + int.Parse(enforceVersionCode[2]);

            var appVersion = UnityEngine.Application.version;
            var currentVersionCode = appVersion.Split('.');

            if (currentVersionCode.Length != 3)
                return false;

            int currentVersion = int.Parse(currentVersionCode[0]) * 1000000 + int.Parse(currentVersionCode[1]) * 1000 + int.Parse(currentVersionCode[2]);

            return currentVersion < enforceVersion;
        }
    }
}
