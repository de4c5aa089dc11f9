/*
 * Runs a continue prompt with a five-second countdown, a radial fill, a blinking new-record label,
 * and a choice between a rewarded ad and ending the game. Show starts the countdown and, if the
 * shared score display left the new-record object active, the blink loop. The countdown starts the
 * fill loop itself. Hide stops whichever of the three coroutines were started and resets the
 * buttons. An expired countdown and declining both call Hide before GameManager.SetGameOver.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Snow.Utils;

namespace Snow.Main
{
    public class ContinueUI : Singleton<ContinueUI>, IGameUI
    {
        public Image MainCanvasBackground;

        public GameObject Continue;
        public GameObject NoThanksGO;
        public Image BackCircle;
        public Image CountCircle;

        public GameObject NewRecordInContinueGO;
        public GameObject BestScoreInContinueGO;

        public TextMeshProUGUI NewRecordInContinueText;
        public TextMeshProUGUI BestScoreInContinueText;

        /// <summary>
        /// Handles kept so Hide can stop each loop; the blink and fill loops never end on their
        /// own.
        /// </summary>
        private Coroutine newRecordCourtine;
        private Coroutine continueCourutine;
        private Coroutine circleCorutine;


        public void Show()
        {
            MainCanvasBackground.enabled = true;
            continueCourutine = StartCoroutine(ShowCountDown());
            UIController.Instance.ShowScore(NewRecordInContinueGO, BestScoreInContinueGO, NewRecordInContinueText,
                BestScoreInContinueText);

            // Checked after ShowScore has been given these objects, so the blink starts only when
            // the new-record label is active at this point.
            if (NewRecordInContinueGO.activeSelf)
            {
                newRecordCourtine = StartCoroutine(ShowNewRecord());
            }
            else
            {
                // Cleared so a later Hide does not stop a blink coroutine left over from an
                // earlier Show.
                newRecordCourtine = null;
            }
        }


        IEnumerator ShowNewRecord()
        {
            var delay = new WaitForSeconds(0.7f);
            var delay2 = new WaitForSeconds(0.2f);
            while (true)
            {
                // One cycle is 0.7 s shown and 0.2 s hidden, repeated until Hide stops it.
                yield return delay;
                NewRecordInContinueGO.SetActive(false);
                yield return delay2;
                NewRecordInContinueGO.SetActive(true);
            }
        }

        IEnumerator ShowCountDown()
        {
            float startCount = 5f;
            var delay = new WaitForSeconds(1.0f);
            circleCorutine = StartCoroutine(DrawCircle());
            while (startCount > 0)
            {
                yield return delay;

                // After the first second startCount is 4, so No thanks appears one second in and
                // stays for the rest of the count.
                startCount--;
                if (startCount >= 4f
                    && !NoThanksGO.activeSelf)
                {
                    // show No thanks button
                    NoThanksGO.SetActive(true);
                }
            }

            // Reached only if nothing stopped this coroutine within the five seconds.
            Hide();
            GameManager.Instance.SetGameOver();
        }

        private IEnumerator DrawCircle()
        {
            BackCircle.fillAmount = 1;
            CountCircle.fillAmount = 0;

            while (true)
            {
                yield return null;
                var interval = Time.deltaTime;

                // 72 degrees per second sweeps 360 in the five-second count, and 0.00278 is about
                // 1/360. For example, a 0.02 s frame gives 1.44 degrees, or a 0.004 fill step;
                // Image clamps fillAmount to 0–1.
                var degreePerUpdate = interval * 72f;

                var amount = degreePerUpdate * 0.00278f;

                BackCircle.fillAmount -= amount;
                CountCircle.fillAmount += amount;
            }
        }


        public void Hide()
        {
            MainCanvasBackground.enabled = false;
            if (newRecordCourtine != null) StopCoroutine(newRecordCourtine);

            if (continueCourutine != null) StopCoroutine(continueCourutine);

            if (circleCorutine != null) StopCoroutine(circleCorutine);

            NoThanksGO.SetActive(false);

            if (Continue.activeSelf) Continue.SetActive(false);
        }

        /// <summary>
        /// true requests the rewarded ad; false ends the game at once, the same way an expired
        /// countdown does.
        /// </summary>
        public void OnContinueClick(bool enable)
        {
            AudioManager.Instance.ButtonClick();
            if (enable)
            {
                // Only requests the ad; the prompt and its countdown keep running here.
                AdsManager.Instance.ShowReward(Constants.CONTINUE_REWARD);
            }
            else
            {
                Hide();
                GameManager.Instance.SetGameOver();
            }
        }
    }
}
