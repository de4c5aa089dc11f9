/*
 * Displays a downloaded ad from the app's persistent "ads" folder, either as a still image loaded
 * from disk or as a video played through StreamVideo. Callers assign AdsData before Show. Show
 * raises onBackClicked instead of displaying anything when there is no data, the file is not
 * downloaded, the image fails to load or the video fails to prepare. Subscribers therefore receive
 * that one event both for a user exit and for a failed display. Hide stops the player and closes
 * both panels.
 */
using System.IO;
using Snow.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Snow.Main
{
    public class FensaroAdUI : Singleton<FensaroAdUI>, IGameUI
    {
        /// <summary>
        /// Write-only from outside: callers assign the ad, and only this class reads it.
        /// </summary>
        public AdsData AdsData
        {
            private get;
            set;
        }


        public delegate void OnBackClicked();

        [SerializeField] public GameObject MoviePanel;

        [SerializeField] public GameObject ImagePanel;

        [SerializeField] public Image BackGround;

        [SerializeField] public RawImage RawImage;

        [SerializeField] public Image ImageAd;

        /// <summary>
        /// Exit button of whichever panel is showing, found by its child name Button each time.
        /// </summary>
        private GameObject _exitButton;

        public event OnBackClicked onBackClicked;

        public void Show()
        {
            if (AdsData == null || !AdsData.downloaded)
            {
                if (onBackClicked != null)
                {
                    onBackClicked();
                }

                return;
            }

            var localPath = Path.Combine(Application.persistentDataPath, "ads");
            localPath = Path.Combine(localPath, AdsData.localPath);

            // contentType 0 selects the image path; any other value is handled as video.
            if (AdsData.contentType == 0)
            {
                ImagePanel.SetActive(true);
                _exitButton = ImagePanel.transform.Find("Button").gameObject;
                Texture2D tex = LoadTexture(localPath);
                if (tex != null)
                {
                    // The sprite covers the whole texture with a bottom-left pivot.
                    Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0f, 0f));
                    ImageAd.sprite = sprite;

                    BackGround.enabled = true;
                    if (_exitButton != null)
                    {
                        _exitButton.SetActive(true);
                    }
                }
                else
                {
                    if (onBackClicked != null)
                    {
                        onBackClicked();
                    }
                }
            }
            else
            {
                MoviePanel.SetActive(true);
               
                // The player gets the local file path, not the ad's link.
                StreamVideo.Instance.Url = localPath;

                // ShowMovie runs once the player reports whether preparation succeeded. The earlier
                // subscription is dropped first, so it runs once per Show.
                StreamVideo.Instance.Prepared -= ShowMovie;
                StreamVideo.Instance.Prepared += ShowMovie;
                StartCoroutine(StreamVideo.Instance.PreParePlayer());
            }
        }

        public void Hide()
        {
            if (StreamVideo.Instance != null)
            {
                StreamVideo.Instance.StopPlayer();
            }

            ImagePanel.SetActive(false);
            MoviePanel.SetActive(false);
        }

        /// <summary>
        /// Prepared callback: the exit button, background and video surface are shown only after
        /// preparation succeeds.
        /// </summary>
        void ShowMovie(bool success)
        {
            if (success)
            {
                _exitButton = MoviePanel.transform.Find("Button").gameObject;
                if (_exitButton != null)
                {
                    _exitButton.SetActive(true);
                }


                BackGround.enabled = true;
                RawImage.enabled = true;
                StreamVideo.Instance.StartPlayer();
            }
            else
            {
                if (onBackClicked != null)
                {
                    onBackClicked();
                }
            }
        }

        /// <summary>
        /// Does nothing when the ad has no link.
        /// </summary>
        public void OnAdClick()
        {
            if (!string.IsNullOrEmpty(AdsData.link))
            {
                Application.OpenURL(AdsData.link);
            }
        }

        /// <summary>
        /// Only raises the event; closing the panels is left to subscribers.
        /// </summary>
        public void OnBackClick()
        {
            if (onBackClicked != null)
            {
                onBackClicked();
            }
        }

        public static Texture2D LoadTexture(string FilePath)
        {
            if (System.IO.File.Exists(FilePath))
            {
                var fileData = System.IO.File.ReadAllBytes(FilePath);
                // The 2x2 size is a placeholder, because LoadImage resizes the texture to the
                // decoded image. A missing file, or bytes LoadImage rejects, yields null.
                var texture = new Texture2D(2, 2);
                if (texture.LoadImage(fileData))
                {
                    return texture;
                }
            }

            return null;
        }
    }
}
