/*
 * Holds one ad entry built by SetADList: its url, link, play time, and the local file name and
 * whether that file exists.
 */
using System;

namespace Snow.Main
{
    [Serializable]
    public class AdsData
    {
        public int contentType;
        public string url;
        public string link;
        public int playTime;
        public bool downloaded;
        public string localPath;

        public void SetDownloaded(bool downloaded)
        {
            this.downloaded = downloaded;
        }
    }
}
