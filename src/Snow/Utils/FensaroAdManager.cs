/*
 * Picks a random entry from DataManager's AdsDataList, downloads its file into an "ads" folder
 * under persistentDataPath when it is not yet marked downloaded, and arms a one-shot flag. ShowAd
 * consumes that flag to open the ad through UIController, and GetAdToPlay hands back the entry
 * chosen by the last DownloadAd. Download results are written back on the entry with
 * SetDownloaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Snow.Main;
using UnityEngine;

namespace Snow.Utils
{    
    public class FensaroAdManager : Singleton<FensaroAdManager>
    {
        /// <summary>
        /// Set by DownloadAd whenever the list is non-empty, even while the file is still
        /// downloading, and cleared by ShowAd.
        /// </summary>
        public bool PlayFensaRoAd;
        private int _playIndex;


        protected override void Awake()
        {
            base.Awake();
            DontDestroyOnLoad(this);
        }

        public void DownloadAd()
        {
            List<AdsData> adsDataList = DataManager.Instance.AdsDataList;
            if (adsDataList != null && adsDataList.Count > 0)
            {
                // Random.Range with ints excludes the upper bound, so the index runs from 0 to
                // Count - 1.
                _playIndex = UnityEngine.Random.Range(0, adsDataList.Count);
                if (!adsDataList[_playIndex].downloaded)
                {
                    DownloadFile(adsDataList[_playIndex].url, adsDataList[_playIndex].localPath);
                }
                PlayFensaRoAd = true;
            }
            else
            {
                PlayFensaRoAd = false;
            }

        }

        void DownloadFile(string url, string fileName)
        {
            string localDictionary = Application.persistentDataPath + "/ads";
            if (!Directory.Exists(localDictionary))
                Directory.CreateDirectory(localDictionary);
            // The base path gets exactly one trailing separator so the prefix test cannot match a
            // sibling folder such as "ads2".
            string baseDirectory = Path.GetFullPath(localDictionary).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string localPath = Path.GetFullPath(Path.Combine(localDictionary, fileName));
            // A fileName that resolves outside the ads folder, through ".." or an absolute path,
            // is rejected and its entry marked not downloaded before any request is made.
            if (!localPath.StartsWith(baseDirectory, StringComparison.Ordinal))
            {
                Debug.LogError("DownloadFile : invalid local path : " + fileName);
                DataManager.Instance.AdsDataList[_playIndex].SetDownloaded(false);
                return;
            }
            WebClient client = new WebClient();
            // The entry is kept for this download, since a later DownloadAd may change _playIndex.
            AdsData adsData = DataManager.Instance.AdsDataList[_playIndex];
            // Cancelled or failed downloads mark the captured entry not downloaded, so a later
            // DownloadAd that picks it will try again.
            client.DownloadFileCompleted += (sender, args) =>
            {
                var tmpAdsDataList = DataManager.Instance.AdsDataList;

                if (args.Cancelled == true)
                {
                    adsData.SetDownloaded(false);
                }
                else if (args.Error != null)
                {
                    Debug.LogError("DownloadFileCompleted : Error : " + args.Error.Message);
                    adsData.SetDownloaded(false);
                }
                else
                {
                    adsData.SetDownloaded(true);
                }
            };
            client.DownloadFileAsync(new Uri(url), localPath);
        }

        public void ShowAd()
        {
            if (PlayFensaRoAd)
            {
                // Clearing the flag first means each DownloadAd allows at most one ShowAd.
                PlayFensaRoAd = false;
                UIController.Instance.ShowFensaroAd();
            }
        }

        /// <summary>
        /// Returns the entry at the index from the last DownloadAd, or index 0 if none ran yet;
        /// null only when the list itself is null.
        /// </summary>
        public AdsData GetAdToPlay()
        {
            List<AdsData> adsDataList = DataManager.Instance.AdsDataList;
            if (adsDataList != null)
            {
                return adsDataList[_playIndex];
            }
            else
                return null;
        }

    }
}
