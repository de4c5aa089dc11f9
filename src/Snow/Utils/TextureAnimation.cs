/*
 * StartAnimation launches a coroutine that swaps the image's sprite every _frameTime seconds and
 * deactivates the GameObject after the last frame's delay. For example, 20 frames at 0.05 s hide
 * it after about one second. The object must be active again before the next call, because Unity
 * cannot start a coroutine on an inactive GameObject.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Snow.Utils
{
    /// <summary>
    /// Plays the premium effect's frames once on its image, then hides the effect.
    /// </summary>
    public class TextureAnimation : Singleton<TextureAnimation>
    {
        [SerializeField]
        private Image _image;

        [SerializeField]
        private Sprite[] _frames;

        [SerializeField]
        private float _frameTime = 0.05f;

        public void StartAnimation()
        {
            StartCoroutine(PlayFrames());
        }

        private IEnumerator PlayFrames()
        {
            // One WaitForSeconds object is reused for every frame instead of creating a new one
            // each frame.
            WaitForSeconds delay = new WaitForSeconds(_frameTime);
            for (int i = 0; i < _frames.Length; i++)
            {
                _image.sprite = _frames[i];
                yield return delay;
            }
            gameObject.SetActive(false);
        }
    }
}
