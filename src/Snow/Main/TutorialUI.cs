/*
 * Updates the tutorial overlay for each step passed to ShowUi, loading every sprite by name
 * through GameManager. RETRY and NEXT block touch input through InputManager, then timed
 * coroutines switch to follow-up text and release the block. START animates a finger hint until
 * PRESS stops it. FAIL and DONE replace the skip button with the finish button. Both buttons close
 * the tutorial through UIController.HideTutorial(true).
 */
using System.Collections;
using System.Collections.Generic;
using Snow.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Snow.Main {
    public class TutorialUI : Singleton<TutorialUI> {

        /// <summary>
        /// Sprite names passed to GetTutoralSprite.
        /// </summary>
        private const string start = "btn_play_01";
        private const string skip = "btn_skip_01";
        private const string howToPlay = "img_howtoplay_01";
        private const string press = "img_text_01";
        private const string perfect = "img_text_02";
        private const string retry = "img_text_03";
        private const string retry2 = "img_text_04";
        private const string next = "img_text_05";
        private const string next2 = "img_text_06";
        private const string next3 = "img_text_07";
        private const string fail = "img_text_08";
        private const string done = "img_text_09";

        [SerializeField]
        private UnityEngine.UI.Image _subjectImage;

        [SerializeField]
        private UnityEngine.UI.Image _textImage;

        [SerializeField]
        private GameObject _skipButton;

        [SerializeField]
        private GameObject _finishButton;

        [SerializeField]
        private GameObject _fingerGo;

        [SerializeField]
        private Sprite[] _fingerSprites;

        private Coroutine _fingerCoroutine;

        /// <summary>
        /// Sets the initial state, with skip shown and finish hidden, and loads the title and
        /// button sprites.
        /// </summary>
        private void Start() {
            _skipButton.SetActive(true);
            _finishButton.SetActive(false);

            Sprite subjectSprite = GameManager.Instance.GetTutoralSprite(howToPlay);
            _subjectImage.sprite = subjectSprite;

            Sprite skipSprite = GameManager.Instance.GetTutoralSprite(skip);
            _skipButton.GetComponent<Image>().sprite = skipSprite;

            Sprite startSprite = GameManager.Instance.GetTutoralSprite(start);
            _finishButton.GetComponent<Image>().sprite = startSprite;
        }

        public void ShowUi(TutorialSetp step) {
            switch (step) {
                case TutorialSetp.START:
                    SetSprite(press);
                    // The handle is kept so that PRESS can stop this endless loop.
                    _fingerCoroutine = StartCoroutine(ShowFinger());
                    break;
                case TutorialSetp.PRESS:
                    HideFinger();
                    break;
                case TutorialSetp.PERFECT:
                    SetSprite(perfect);
                    break;
                case TutorialSetp.RETRY:
                    BlockTouch(true);
                    SetSprite(retry);
                    StartCoroutine(ShowRetry2());
                    break;
                case TutorialSetp.NEXT:
                    BlockTouch(true);
                    SetSprite(next);
                    StartCoroutine(ShowNext());
                    break;
                case TutorialSetp.FAIL:
                    SetSprite(fail);
                    _skipButton.SetActive(false);
                    _finishButton.SetActive(true);
                    break;
                case TutorialSetp.DONE:
                    SetSprite(done);
                    _skipButton.SetActive(false);
                    _finishButton.SetActive(true);
                    break;
            }
        }

        private void SetSprite(string fileName) {
            Sprite textSprite = GameManager.Instance.GetTutoralSprite(fileName);
            _textImage.sprite = textSprite;
        }

        private void BlockTouch(bool block) {
            InputManager.Instance.BlockTouchInTutorial = block;
        }

        private IEnumerator ShowRetry2() {
            // Touches stay blocked for these 2 seconds, then the second retry text appears and
            // input is released.
            yield return new WaitForSeconds(2f);
            SetSprite(retry2);
            BlockTouch(false);
        }

        private IEnumerator ShowNext() {
            // Two texts at 2.5 seconds each, so touch is blocked for 5 seconds in all.
            yield return new WaitForSeconds(2.5f);
            SetSprite(next2);
            yield return new WaitForSeconds(2.5f);
            SetSprite(next3);
            BlockTouch(false);
        }

        private IEnumerator ShowFinger() {
            WaitForSeconds interval = new WaitForSeconds(0.5f);
            var image = _fingerGo.GetComponent<UnityEngine.UI.Image>();
            int i = 0;
            while (true) {
                // i wraps before indexing, so the sprites cycle 0, 1, 2, 0 every half second;
                // _fingerSprites needs at least three entries. The single WaitForSeconds is reused
                // on each pass.
                i %= 3;
                image.sprite = _fingerSprites[i++];
                yield return interval;
            }
        }

        private void HideFinger() {
            // If START never ran, the handle is null and the finger is only hidden.
            if (_fingerCoroutine != null) {
                StopCoroutine(_fingerCoroutine);
            }
            _fingerGo.SetActive(false);
        }

        public void OnFinishClicked() {
            UIController.Instance.HideTutorial(true);
        }

        public void OnSkipClicked() {
            UIController.Instance.HideTutorial(true);
        }
    }
}
