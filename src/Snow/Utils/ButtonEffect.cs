/*
 * Makes a button's Image pulse by chaining two DOTween sequences that call each other: fade to
 * full alpha, hold, fire onFadeIn, fade to 0.2, repeat. Both sequences carry ids built from the
 * parent object's name, so Show and OnDisable can kill the loop by id.
 */
using DG.Tweening;
using Snow.Main;
using UnityEngine;
using UnityEngine.UI;

namespace Snow.Utils
{
    public class ButtonEffect : MonoBehaviour
    {
        public delegate void OnFadeIn();
        public event OnFadeIn onFadeIn;

        private Image _image;
        private string _id;

        private Coroutine _coroutine;

        private void Awake()
        {
            // Tween ids come from the parent's name, so two effects under parents with the same
            // name share ids and kill each other's tweens.
            _id = transform.parent.name;
            _image = GetComponent<Image>();
        }

        public void Show(bool force = false)
        {
            // Killing both ids before starting keeps repeated Show calls from stacking a second
            // loop on the first.
            DOTween.Kill(_id + "FadeIn", false);
            DOTween.Kill(_id + "FadeOut", false);

            if (force)
                FadeIn();
            else
            {
                // Without force, the pulse runs only when gemCount is at least 100 or cupponCount
                // is above zero; otherwise alpha snaps to 1 through a zero-duration fade.
                if (GameManager.Instance.GameData.gemCount >= 100 || GameManager.Instance.GameData.cupponCount > 0)
                {
                    FadeIn();
                }

                else
                {
                    _image.DOFade(1, 0);
                }

            }
        }

        void OnDisable()
        {
            DOTween.Kill(_id + "FadeIn", false);
            DOTween.Kill(_id + "FadeOut", false);
        }

        void FadeIn()
        {

            // One cycle is 0.3 s fade in, 0.3 s hold, the callback, then 0.3 s fade to 0.2 and
            // back into FadeIn, so about 0.9 s per pulse.
            Sequence seq = DOTween.Sequence();
            seq.Append(_image.DOFade(1, 0.3f));
            seq.AppendInterval(0.3f);
            seq.SetId(_id + "FadeIn");
            seq.AppendCallback(() =>
            {
  
                if (onFadeIn != null)
                    onFadeIn();

                  FadeOut();
            });

        }
        void FadeOut()
        {
            Sequence seq = DOTween.Sequence();
            seq.Append(_image.DOFade(0.2f, 0.3f));
            seq.SetId(_id + "FadeOut");
            seq.AppendCallback(FadeIn);
        }
    }
}
