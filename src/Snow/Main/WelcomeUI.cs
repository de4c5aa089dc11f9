/*
 * Runs the welcome screen. Show grants the first-fish gem reward, animates it and reveals an exit
 * button three seconds later. Hide cancels that pending reveal and hides the button. The gem total
 * lives in GameManager's GameData and is passed to DataManager after each change.
 */
using System.Collections;
using System.Collections.Generic;
using Snow.Utils;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using Snow.User;

namespace Snow.Main
{
    public class WelcomeUI : Singleton<WelcomeUI>, IGameUI
    {
		[SerializeField]
		public GameObject ExitButton;
        [SerializeField]
        public GameObject Button;

        private Coroutine _coroutine;

        

        public WelcomeUI()
        {
        }

        public void Show()
        {
            // The handle is kept so Hide can stop the delayed reveal. If Hide runs before three
            // seconds pass, the exit button stays hidden.
            _coroutine = StartCoroutine(ShowExitButton());
            ShowEffect();
            Button.GetComponent<ButtonEffect>().Show(true);
        }

		IEnumerator ShowExitButton()
		{
            WaitForSeconds delay = new WaitForSeconds(3);

			yield return delay;

			ExitButton.SetActive(true);
		}


        public void Hide()
        {
            // Guards the case where Hide runs before any Show, when no coroutine handle exists
            // yet.
            if(_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }
            ExitButton.SetActive(false);
        }

        private void ShowEffect()
        {
            int gem = GameManager.Instance.GameData.firstFishCount;
            UIController.Instance.ShowGemAnimation(0, gem, null, null, true);
            // The in-memory total is raised first, and then the whole new total, not the
            // increment, is handed to DataManager.
            GameManager.Instance.GameData.gemCount += gem;
            DataManager.Instance.UpdateGemCount(GameManager.Instance.GameData.gemCount);
        }

        private IEnumerator Get100Gem()
        {
            // Ten frames of +10 on the displayed count show 100 in all. The stored total is raised
            // by the same 100 only after the loop ends.
            for(int i = 0; i < 10; i++)
            {
                var count = GemUI.Instance.GetGemCount();
                count += 10;
                GemUI.Instance.SetGemCount(count);
                yield return null;
            }

            GameManager.Instance.GameData.gemCount += 100;
            DataManager.Instance.UpdateGemCount(GameManager.Instance.GameData.gemCount);
        }
    }        
}
