/*
 * Persists the player's progress and settings through ObscuredPrefs, and keeps an ad list in step
 * with the files on disk. Awake installs the platform keys before any stored data is touched.
 * InitGameData then copies stored values into GameManager's GameData and fills in defaults where
 * keys are missing. Each Update method writes one value and saves at once. The owned and sort
 * character lists go to Base64 BinaryFormatter files, with a prefs flag marking that the file was
 * written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using Snow.Utils;
using UnityEngine;

namespace Snow.Main
{
    public class DataManager : Singleton<DataManager>
    {
        /// <summary>
        /// File names under Application.persistentDataPath for the owned and shop-sort character
        /// lists that SaveString writes.
        /// </summary>
        const string ownName = "sn001.bf";
        const string sortName = "sn002.bf";

        [SerializeField] public int GachaPenguinsCount;
        /// <summary>
        /// Id lists set in the Inspector. SetPenguinList subtracts matches in both lists from its
        /// unlocked count and counts matches in the special list separately.
        /// </summary>
        [SerializeField] public string[] SpecialPenguiIds;
        [SerializeField] public string[] DefaultPenguiIds;

        /// <summary>
        /// These values, spelling included, are the keys stored in prefs, so changing one leaves
        /// data saved under the old key unread.
        /// </summary>
        const string HighScore = "HighScore";
        const string RoundsPlayed = "RoundsPlayed";
        const string GemCount = "GemCount";
        const string ProVersion = "ProVersion";
        const string ActiveCharacterId = "ActiveCharacterId";
        const string CharacterIdList = "CharacterIds";
        const string SoundSettings = "SoundSettings";
        const string VibrationSettings = "VibrationSettings";
        const string PenguinSortList = "PenguinSortList";
        const string UnlockedCharacters = "UnlockedCharacters";
        const string SpecialPenguinCount = "SpecailPenguinCount";
        const string CupponCount = "CupponCount";
        const string BonusPoint = "BounsPoint";
        const string FirstReward = "FirstReward";
        const string FirstRewardCount = "FirstRewardCound";
        const string ShowRate = "ShowRate";
        const string FinishTutorial = "FinishTutorial";


        /// <summary>
        /// Rebuilt from scratch by each SetADList call. DeleteData keeps only the disk files whose
        /// names match a localPath in this list.
        /// </summary>
        public List<AdsData> AdsDataList;

        public InGameData InGameData;


        /// <summary>
        /// Native entry points from the "common" library, called by ChangeEncrypt on iOS and
        /// Android. The two string functions return unmanaged pointers, which ChangeEncrypt copies
        /// and then frees.
        /// </summary>
        [DllImport("common")]
        private static extern IntPtr getPrefKey();

        [DllImport("common")]
        private static extern byte getBoolKey();

        [DllImport("common")]
        private static extern IntPtr getStringKey();

        [DllImport("common")]
        private static extern int getLongKey();


        protected override void Awake()
        {
            base.Awake();
            // Keys are set before anything here reads or writes stored data, because prefs and
            // obscured values are encoded with whichever keys are current. DontDestroyOnLoad keeps
            // this instance across scene loads.
            ChangeEncrypt();
            DontDestroyOnLoad(gameObject);
        }
        void ChangeEncrypt()
        {
            string prefKey = null;
            string stringKey = null;
            byte boolKey = 0x00;
            int intKey = 0;

            // On other platforms all four values stay null or 0, so SetKey changes nothing and the
            // keys already in place are kept.
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                var iPtr = getPrefKey();
                var aaa = Marshal.PtrToStringAnsi(iPtr);
                Marshal.FreeHGlobal(iPtr);
                prefKey = aaa;

                iPtr = getStringKey();
                aaa = Marshal.PtrToStringAnsi(iPtr);
                Marshal.FreeHGlobal(iPtr);
                stringKey = aaa;

                boolKey = getBoolKey();
                intKey = getLongKey();
            }

            SetKey(prefKey, stringKey, boolKey, intKey);
        }

        /// <summary>
        /// Needs the keys from Awake and live GameManager, CharacterController and UIController
        /// instances. A stored value is copied only when its key exists, so a missing key leaves
        /// GameData's current value, except where a default is set below.
        /// </summary>
        public void InitGameData()
        {
            if (ObscuredPrefs.HasKey(HighScore))
            {
                Singleton<GameManager>.Instance.GameData.highScore = ObscuredPrefs.GetLong(HighScore);
            }

            if (ObscuredPrefs.HasKey(RoundsPlayed))
            {
                Singleton<GameManager>.Instance.GameData.roundsPlayed = ObscuredPrefs.GetLong(RoundsPlayed);
            }

            if (ObscuredPrefs.HasKey(GemCount))
            {
                Singleton<GameManager>.Instance.GameData.gemCount = ObscuredPrefs.GetLong(GemCount);
            }
            // With no saved id, the first entry of CharacterController's PenguinIds is used; it is
            // not written back.
            var id = ObscuredPrefs.HasKey(ActiveCharacterId) ? ObscuredPrefs.GetString(ActiveCharacterId) : Singleton<CharacterController>.Instance.PenguinIds[0];
            Singleton<GameManager>.Instance.GameData.activeCharacter = id;

            if (ObscuredPrefs.HasKey(ProVersion))
            {
                // UpdateProVersion stores 1 or 0. Only 1 counts as pro, and it also applies the
                // upgraded UI through SetUpgrade.
                if (ObscuredPrefs.GetInt(ProVersion) == 1)
                {
                    Singleton<GameManager>.Instance.GameData.proVersion = true;
                    Singleton<UIController>.Instance.SetUpgrade();
                }
                else
                {
                    Singleton<GameManager>.Instance.GameData.proVersion = false;
                }
            }

            if (ObscuredPrefs.HasKey(UnlockedCharacters))
            {
                Singleton<GameManager>.Instance.GameData.unlockedGachaCharacters = ObscuredPrefs.GetInt(UnlockedCharacters);
            }

            if (ObscuredPrefs.HasKey(SpecialPenguinCount))
            {
                Singleton<GameManager>.Instance.GameData.specialPenguinCount = ObscuredPrefs.GetInt(SpecialPenguinCount);
            }


            // A fresh list is made on every call, so entries from an earlier call are dropped
            // before the saved ones are added.
            Singleton<GameManager>.Instance.GameData.ownCharacterList = new List<ObscuredString>();

            // The CharacterIds flag marks that the owned-list file was written. Without it, or when
            // the file cannot be read, the list starts with "0-0" and is saved at once.
            var list = ObscuredPrefs.HasKey(CharacterIdList) ? LoadString(ownName) : null;
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    Singleton<GameManager>.Instance.GameData.ownCharacterList.Add(list[i]);
                }

            }
            else
            {
                Singleton<GameManager>.Instance.GameData.ownCharacterList.Add("0-0");
                // Writes both the flag and the file, so the next start finds this "0-0" list
                // saved.
                UpdateCharacterList();
            }

            // Sound and vibration default to on when never saved; these defaults are not written
            // back.
            if (ObscuredPrefs.HasKey(SoundSettings))
            {
                Singleton<GameManager>.Instance.GameData.enableSound = ObscuredPrefs.GetBool(SoundSettings);
            }
            else
            {
                Singleton<GameManager>.Instance.GameData.enableSound = true;
            }

            if (ObscuredPrefs.HasKey(VibrationSettings))
            {
                Singleton<GameManager>.Instance.GameData.enableVib = ObscuredPrefs.GetBool(VibrationSettings);
            }
            else
            {
                Singleton<GameManager>.Instance.GameData.enableVib = true;
            }

            if (ObscuredPrefs.HasKey(CupponCount))
            {
                Singleton<GameManager>.Instance.GameData.cupponCount = ObscuredPrefs.GetInt(CupponCount);
            }

            if (ObscuredPrefs.HasKey(BonusPoint))
            {
                Singleton<GameManager>.Instance.GameData.bounsPoint = ObscuredPrefs.GetInt(BonusPoint);
            }

            if (ObscuredPrefs.HasKey(FirstReward))
            {
                Singleton<GameManager>.Instance.GameData.firstFishReward = ObscuredPrefs.GetBool(FirstReward);
            }

            if (ObscuredPrefs.HasKey(FirstRewardCount))
            {
                Singleton<GameManager>.Instance.GameData.firstFishCount = ObscuredPrefs.GetInt(FirstRewardCount);
            }

            if (ObscuredPrefs.HasKey(ShowRate))
            {
                Singleton<GameManager>.Instance.GameData.ShowRate = ObscuredPrefs.GetBool(ShowRate);
            }

            if (ObscuredPrefs.HasKey(FinishTutorial))
            {
                Singleton<GameManager>.Instance.GameData.FinishTutorial = ObscuredPrefs.GetBool(FinishTutorial);
            }
            else
            {
                // roundsPlayed was loaded above, so a player with rounds but no tutorial flag
                // counts as having finished it. Either way the result is saved, and the return
                // only skips the not-finished branch.
                if (Singleton<GameManager>.Instance.GameData.roundsPlayed > 0)
                {
                    Singleton<GameManager>.Instance.GameData.FinishTutorial = true;
                    UpdateTutorial(true);
                    return;
                }
                Singleton<GameManager>.Instance.GameData.FinishTutorial = false;
                UpdateTutorial(false);
            }
        }

        /// <summary>
        /// Each argument is applied only when set; a null string or 0 skips it. The byte value goes
        /// to both ObscuredBool and ObscuredByte, and the int value to both ObscuredLong and
        /// ObscuredInt.
        /// </summary>
        private void SetKey(string prefKey, string stringKey, byte byteKey, int intKey)
        {
            if (prefKey != null)
            {
                ObscuredPrefs.CryptoKey = prefKey;
            }

            if (stringKey != null)
            {
                ObscuredString.SetNewCryptoKey(stringKey);
            }

            if (byteKey != 0x00)
            {
                ObscuredBool.SetNewCryptoKey(byteKey);
                ObscuredByte.SetNewCryptoKey(byteKey);
            }

            if (intKey != 0)
            {
                ObscuredLong.SetNewCryptoKey(intKey);
                ObscuredInt.SetNewCryptoKey(intKey);
            }
        }

        /// <summary>
        /// Like most Update methods, this writes and saves one pref but leaves GameData as it is.
        /// </summary>
        public void UpdateHighScore(ObscuredLong score)
        {
            ObscuredPrefs.SetLong(HighScore, score);
            ObscuredPrefs.Save();
        }

        public void UpdateRoundsPlayed(ObscuredLong rounds)
        {
            ObscuredPrefs.SetLong(RoundsPlayed, rounds);
            ObscuredPrefs.Save();
        }

        public void UpdateGemCount(ObscuredLong gem)
        {
            ObscuredPrefs.SetLong(GemCount, gem);
            ObscuredPrefs.Save();

            // Also shows the same value in the gem UI.
            Singleton<GemUI>.Instance.SetGemCount(gem);
        }

        public void UpdateBonusCount(ObscuredInt count)
        {
            ObscuredPrefs.SetInt(BonusPoint, count);
            ObscuredPrefs.Save();
        }

        public void UpdateProVersion(ObscuredBool pro)
        {
            // Stored as an int, 1 for pro and 0 otherwise, which InitGameData reads back with
            // GetInt.
            ObscuredPrefs.SetInt(ProVersion, pro ? 1 : 0);
            ObscuredPrefs.Save();
        }

        public void UpdateActiveCharacterIndex(ObscuredString s)
        {
            ObscuredPrefs.SetString(ActiveCharacterId, s);
            ObscuredPrefs.Save();
        }

        /// <summary>
        /// Sets the flag before writing the file. If SaveString throws, the flag stays set; a later
        /// LoadString then fails and returns null, and the "0-0" default is used.
        /// </summary>
        public void UpdateCharacterList()
        {
            ObscuredPrefs.SetBool(CharacterIdList, true);
            ObscuredPrefs.Save();
            SaveString(Singleton<GameManager>.Instance.GameData.ownCharacterList, ownName);
        }
        /// <summary>
        /// Saves the given list instead of GameData's list, which stays unchanged.
        /// </summary>
        void UpdateCharacterList(List<ObscuredString> list)
        {
            ObscuredPrefs.SetBool(CharacterIdList, true);
            ObscuredPrefs.Save();
            SaveString(list, ownName);
        }

        public void UpdateUnlockedCount(ObscuredInt count)
        {
            ObscuredPrefs.SetInt(UnlockedCharacters, count);
            ObscuredPrefs.Save();
        }

        public void UpdateSoundSetting(ObscuredBool enable)
        {
            ObscuredPrefs.SetBool(SoundSettings, enable);
            ObscuredPrefs.Save();
        }

        public void UpdateVibrationSetting(ObscuredBool enable)
        {
            ObscuredPrefs.SetBool(VibrationSettings, enable);
            ObscuredPrefs.Save();
        }

        public void UpdateSpecialCount(ObscuredInt count)
        {
            ObscuredPrefs.SetInt(SpecialPenguinCount, count);
            ObscuredPrefs.Save();
        }

        public void UpdateCupponCount(ObscuredInt cuppon)
        {
            ObscuredPrefs.SetInt(CupponCount, cuppon);
            ObscuredPrefs.Save();
        }

        /// <summary>
        /// Unlike most Update methods, this also puts the same list object into
        /// GameData.shopSortList before writing it to its own file.
        /// </summary>
        void UpdatePenguinSortList(List<ObscuredString> list)
        {
            Singleton<GameManager>.Instance.GameData.shopSortList = list;
            ObscuredPrefs.SetBool(PenguinSortList, true);
            ObscuredPrefs.Save();
            SaveString(list, sortName);
        }


        /// <summary>
        /// Serializes the list to memory with BinaryFormatter, Base64-encodes the bytes and writes
        /// them as one text line, replacing any earlier file with that name.
        /// </summary>
        void SaveString(List<ObscuredString> myList, string fileName)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            StreamWriter writer = null;
            try
            {
                writer = new StreamWriter(Application.persistentDataPath + "/" + fileName);
                MemoryStream stream = new MemoryStream();
                formatter.Serialize(stream, myList);
                string data = System.Convert.ToBase64String(stream.ToArray());
                writer.WriteLine(data);
            }
            catch (Exception e)
            {
                // Logs the error and rethrows, so the caller sees the failure; the finally block
                // still closes the writer.
                Debug.LogError("SaveOwnCharacter exception : " + e.StackTrace);
                throw;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Reverses SaveString. Any failure, such as a missing file, bad Base64 or a type the
        /// binder rejects, is logged and returns null, as does data that is not a
        /// List&lt;ObscuredString&gt;. Callers treat null as no saved list.
        /// </summary>
        List<ObscuredString> LoadString(string fileName)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new ObscuredStringListBinder();

            try
            {
                using (StreamReader reader = new StreamReader(Application.persistentDataPath + "/" + fileName))
                {
                    // The newline added by WriteLine is whitespace, which FromBase64String skips.
                    string data = reader.ReadToEnd();
                    MemoryStream stream = new MemoryStream(System.Convert.FromBase64String(data));
                    return formatter.Deserialize(stream) as List<ObscuredString>;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("LoadOwnCharacter exception : " + e);
                return null;
            }
        }

        /// <summary>
        /// Passes only the type names found in a saved List&lt;ObscuredString&gt;: the element
        /// type, its array (the list's backing store) and the list type, which is matched by
        /// prefix. Returning null lets the formatter resolve the type as usual. Any other name
        /// throws, and LoadString turns that into null.
        /// </summary>
        sealed class ObscuredStringListBinder : SerializationBinder
        {
            const string ElementTypeName = "CodeStage.AntiCheat.ObscuredTypes.ObscuredString";
            const string ListTypePrefix = "System.Collections.Generic.List`1[[CodeStage.AntiCheat.ObscuredTypes.ObscuredString,";

            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == ElementTypeName
                    || typeName == ElementTypeName + "[]"
                    || typeName.StartsWith(ListTypePrefix, StringComparison.Ordinal))
                {
                    return null;
                }

                throw new SerializationException("Unexpected type in saved data : " + typeName);
            }
        }

        /// <summary>
        /// Replaces the saved owned list with the ids in a comma-separated string, the form
        /// GetOwnPenguinList builds, and stores counts derived from it. Only the file and prefs
        /// change; GameData keeps its lists and counts.
        /// </summary>
        public void SetPenguinList(ObscuredString penguinString)
        {
            var list = new List<ObscuredString>();
            var splited = ((string)penguinString).Split(',');
            foreach (var s in splited)
            {
                list.Add(s);
            }
            UpdateCharacterList(list);
            // Unlocked counts the ids that are in neither configured list. Example: "0-0,a,b",
            // with "0-0" in DefaultPenguiIds and "b" in SpecialPenguiIds, gives 3 - 1 - 1 = 1
            // unlocked and 1 special. Each configured id subtracts at most once, because Contains
            // is used.
            var unlocked = list.Count;
            var special = 0;
            for (int i = 0; i < DefaultPenguiIds.Length; i++)
            {
                if (list.Contains(DefaultPenguiIds[i]))
                {
                    unlocked--;
                }
            }
            for (int i = 0; i < SpecialPenguiIds.Length; i++)
            {
                if (list.Contains(SpecialPenguiIds[i]))
                {
                    unlocked--;
                    special++;
                }
            }
            // If both configured lists hold the same id, it is subtracted twice; this floor keeps
            // the stored count at 0 or above.
            if (unlocked < 0)
            {
                unlocked = 0;
            }
            UpdateUnlockedCount(unlocked);
            UpdateSpecialCount(special);
        }

        /// <summary>
        /// Builds the same comma-separated form that SetPenguinList reads, e.g. ["0-0","a"] becomes
        /// "0-0,a". With no saved list, or one that cannot be read, it returns the same "0-0"
        /// default that InitGameData seeds.
        /// </summary>
        public string GetOwnPenguinList()
        {
            var sb = new StringBuilder();

            var list = ObscuredPrefs.HasKey(CharacterIdList) ? LoadString(ownName) : null;
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    sb.Append(list[i]);
                    sb.Append(",");
                }

                // Drops the trailing comma. A saved list with no entries returns an empty string,
                // not the "0-0" default.
                if (sb.Length > 0)
                {
                    return sb.ToString(0, sb.Length - 1);
                }

                return string.Empty;
            }

            sb.Append("0-0");

            return sb.ToString();
        }

        /// <summary>
        /// A count above 0 records the reward as given with that count; reward false then writes
        /// false with the same count. For example, (3) stores true and 3, (3, false) ends with
        /// false and 3, (0) writes nothing, and (0, false) stores false and 0.
        /// </summary>
        public void UpdateFirstFishReward(int count, bool reward = true)
        {
            if (count > 0)
            {
                ObscuredPrefs.SetBool(FirstReward, true);
                ObscuredPrefs.SetInt(FirstRewardCount, count);
                ObscuredPrefs.Save();
            }
            if (!reward)
            {
                ObscuredPrefs.SetBool(FirstReward, false);
                ObscuredPrefs.SetInt(FirstRewardCount, count);
                ObscuredPrefs.Save();
            }
        }

        /// <summary>
        /// The list must be rebuilt before DeleteData, which keeps only the files it names, and the
        /// download starts last. downloaded is checked before cleanup, but files that match a
        /// localPath are kept, so it stays accurate afterwards.
        /// </summary>
        public void SetADList(AdsResult[] ads)
        {
            AdsDataList = new List<AdsData>();
            for (int i = 0; i < ads.Length; i++)
            {
                var localPath = GetPath(ads[i].url);
                AdsDataList.Add(new AdsData() { contentType = ads[i].contentType, link = ads[i].link, playTime = ads[i].playTime, url = ads[i].url, localPath = localPath, downloaded = IsDownloaded(localPath) });
            }
            DeleteData();
            FensaroAdManager.Instance.DownloadAd();
        }

        /// <summary>
        /// Deletes each file directly inside persistentDataPath/ads whose name exactly equals no
        /// entry's localPath. A missing folder leaves nothing to clean. Any exception is logged and
        /// ends the pass, so the remaining files are left in place.
        /// </summary>
        void DeleteData()
        {
            try
            {
                var adPath = Path.Combine(Application.persistentDataPath, "ads");
                var dir = new DirectoryInfo(adPath);
                if (!dir.Exists)
                {
                    return;
                }

                var files = dir.GetFiles();

                for (int i = files.Length - 1; i >= 0; --i)
                {
                    var found = false;
                    AdsDataList.ForEach(data =>
                        {
                            if (data.localPath == files[i].Name)
                            {
                                found = true;
                            }
                        });
                    if (!found)
                    {
                        files[i].Delete();
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace);
            }
        }

        private bool IsDownloaded(string filePath)
        {
            var f = Path.Combine(Application.persistentDataPath, "ads");
            f = Path.Combine(f, filePath);
            return File.Exists(f);
        }

        private string GetPath(string url)
        {
            if (url.StartsWith("http://"))
            {
                url = url.Substring(7);
            }
            else if (url.StartsWith("https://"))
            {
                url = url.Substring(8);
            }
            url = url.Replace("/", "_");

            // Long urls keep their last 40 characters, where ads of one host and folder differ.
            if (url.Length > 50)
            {
                // A 51-character name is cut to its last 40 characters; one of exactly 50 stays
                // whole.
                url = url.Substring(url.Length - 40);
            }

            return url;
        }

        /// <summary>
        /// Unlike most Update methods, this also sets GameData.ShowRate.
        /// </summary>
        public void UpdateShowRate(bool showRate)
        {
            Singleton<GameManager>.Instance.GameData.ShowRate = showRate;
            ObscuredPrefs.SetBool(ShowRate, showRate);
            ObscuredPrefs.Save();
        }

        /// <summary>
        /// Writes only the pref. InitGameData sets GameData.FinishTutorial itself before calling
        /// this.
        /// </summary>
        public void UpdateTutorial(bool finised)
        {
            ObscuredPrefs.SetBool(FinishTutorial, finised);
            ObscuredPrefs.Save();
        }
    }
}
