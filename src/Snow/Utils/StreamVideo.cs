/*
 * Wraps a serialized VideoPlayer. A caller sets Url, runs PreParePlayer as a coroutine, and after
 * Prepared(true) calls StartPlayer. StartPlayer puts the player's texture on the RawImage and
 * starts playback, and StopPlayer halts it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Snow.Utils
{
    /// <summary>
    /// Plays the video ad at Url on its RawImage. PreParePlayer raises Prepared(true) once the
    /// player is ready, and Prepared(false) on an error or when the time-out passes.
    /// </summary>
    public class StreamVideo : Singleton<StreamVideo>
    {
        public delegate void OnPrepared(bool success);
        public event OnPrepared Prepared;

        [SerializeField]
        private VideoPlayer _videoPlayer;

        [SerializeField]
        private RawImage _rawImage;

        [SerializeField]
        private float _prepareTimeout = 5f;

        public string Url { get; set; }

        public IEnumerator PreParePlayer()
        {
            bool failed = false;
            // The handler is kept in a variable so the same delegate can be removed after the
            // wait. Without that, every call would leave another handler attached.
            VideoPlayer.ErrorEventHandler onError = (source, message) => failed = true;
            _videoPlayer.errorReceived += onError;
            _videoPlayer.url = Url;
            _videoPlayer.Prepare();

            float waited = 0f;
            while (!_videoPlayer.isPrepared && !failed && waited < _prepareTimeout)
            {
                // Unscaled time keeps the time-out counting while timeScale is 0, for example
                // while the game is paused.
                waited += Time.unscaledDeltaTime;
                yield return null;
            }
            _videoPlayer.errorReceived -= onError;

            if (Prepared != null)
            {
                // The result is read from isPrepared, not from the loop's exit reason.
                Prepared(_videoPlayer.isPrepared);
            }
        }

        public void StartPlayer()
        {
            _rawImage.texture = _videoPlayer.texture;
            _videoPlayer.Play();
        }

        public void StopPlayer()
        {
            _videoPlayer.Stop();
        }
    }
}
