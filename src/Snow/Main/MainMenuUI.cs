/*
 * Drives the main menu: ShowMainMenu sets the game status, shows the high score, slides the main
 * buttons up from below the screen in a stagger and starts a blinking tap-to-jump image, while
 * HideMainMenu reverses this. OnSettingClicked toggles a submenu, tracked by _others, that grays
 * out the main buttons and slides the rate, vibration and sound buttons up into stacked slots; the
 * vibration button takes part only when SupportTaptic is true. ChangeSound and ChangeVib pick
 * sprites from the stored settings, and SetUpgrade swaps in the premium sprite when the pro
 * version flag is set.
 */
using BestHTTP.Extensions;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Snow.Main
{
    public class MainMenuUI : Utils.Singleton<MainMenuUI>, Utils.IGameUI
    {
        private const float _buttonsFinalHeight = 200;
        
        [SerializeField] public GameObject[] MainButtonUIArray;
        public GameObject RateButtonGO;
        public GameObject VibButtonGO;
        public GameObject SoundButtonGO;
        public GameObject TapToJumpGO;
        public GameObject BestScoreGO;

        public TextMeshProUGUI BestScoreMain;

        /// <summary>
        /// Parallel to MainButtonUIArray: entry i is the sprite for button i in the normal and the
        /// grayed state.
        /// </summary>
        public Sprite[] MainEnableImages;
        public Sprite[] MainDisableImages;

        /// <summary>
        /// Layout read by ChangeSound and ChangeVib: entries 0 and 1 are the normal and pressed
        /// sprites for "on", entries 2 and 3 for "off", so each array needs four entries.
        /// </summary>
        public Sprite[] SoundImages;
        public Sprite[] VibImages;

        [SerializeField] private Sprite PreminumSprite;

        /// <summary>
        /// Y slots for the submenu buttons, filled in order rate, vibration (if supported), sound.
        /// </summary>
        private readonly float[] otherButtonsHeight = new[] {319, 439.3f, 558.7f};

        /// <summary>
        /// Resting position the submenu buttons return to when closed, so the next open animates
        /// from it.
        /// </summary>
        private readonly Vector3 initOtherPosition = new Vector3(-267.5f, 200, 0);
        /// <summary>
        /// True while the settings submenu is open.
        /// </summary>
        private bool _others;

        private void Start()
        {
            ChangeSound();
            ChangeVib();

            ChangePremium();
        }

        private void ChangePremium()
        {
            if (GameManager.Instance.GameData.proVersion) {
                SetUpgrade();
            }
        }

        public void Show()
        {
            ShowMainMenu();
        }

        public void Hide()
        {
            HideMainMenu();
        }

        private void ShowMainMenu()
        {
            GameManager.Instance.GameStatus = GameStauts.MAIN_MENU;
            var highScore = GameManager.Instance.GameData.highScore.ToString();

            BestScoreMain.text = highScore;

            BestScoreGO.transform.parent.gameObject.SetActive(true);

            ShowTapToPlay();

            for (var i = 0; i < MainButtonUIArray.Length; i++)
            {
                var gameObjectUI = MainButtonUIArray[i];
                var phase = gameObjectUI.GetComponent<RectTransform>().anchoredPosition;
                // Each button restarts 164 units below the invisible height and rises to Y 200;
                // the extra 0.05s per index staggers them.
                phase.y = UIController.Instance.InvisibleUnderHeight - 164;
                gameObjectUI.GetComponent<RectTransform>().anchoredPosition = phase;
                gameObjectUI.GetComponent<RectTransform>().DOAnchorPosY(_buttonsFinalHeight, UIController.Instance.UIMoveDuration + i * 0.05f);
            }

            FadeInOutButton();
        }
        
        public void FadeInOutButton() {
            MainButtonUIArray[2].GetComponent<Utils.ButtonEffect>().Show(false);
        }

        private void ShowTapToPlay()
        {
            FadeInTapToJump();
        }

        private void FadeInTapToJump()
        {
            TapToJumpGO.GetComponent<Image>().DOFade(1.0f, 0.7f).OnComplete(FadeOutTapToJump).SetId("FadeIn");
        }

        private void FadeOutTapToJump()
        {
            TapToJumpGO.GetComponent<Image>().DOFade(0.0f, 0.7f).OnComplete(FadeInTapToJump).SetId("FadeOut");
        }

        private void HideTapToPlay()
        {
            // DOTween.Kill by id stops every tween carrying these ids, including the tap-to-again
            // blink in GameoverUI, which uses the same ids.
            DOTween.Kill("FadeIn");
            DOTween.Kill("FadeOut");
            // A zero-length fade leaves the image fully transparent at once.
            TapToJumpGO.GetComponent<Image>().DOFade(0.0f, 0.0f);
        }

        public void ChangeSound()
        {
            // Enabled sound picks sprites 0 and 1, disabled picks 2 and 3.
            var index = GameManager.Instance.GameData.enableSound ? 0 : 2;
            SoundButtonGO.GetComponent<Image>().sprite = SoundImages[index];
            var newState = new SpriteState();
            // spriteState is a struct, so it is copied, edited and assigned back for the pressed
            // sprite to take effect.
            newState = SoundButtonGO.GetComponent<Button>().spriteState;
            newState.pressedSprite = SoundImages[index + 1];
            SoundButtonGO.GetComponent<Button>().spriteState = newState;
        }

        public void ChangeVib()
        {
            var index = GameManager.Instance.GameData.enableVib ? 0 : 2;
            VibButtonGO.GetComponent<Image>().sprite = VibImages[index];
            var newState = new SpriteState();
            newState = VibButtonGO.GetComponent<Button>().spriteState;
            newState.pressedSprite = VibImages[index + 1];
            VibButtonGO.GetComponent<Button>().spriteState = newState;
        }

        public void SetUpgrade()
        {
            MainButtonUIArray[1].GetComponent<Image>().sprite = PreminumSprite;
            if (MainEnableImages.Length > 1)
            {
                // Also replacing the enabled sprite keeps the premium look after OnSettingClicked
                // or HideMainMenu restore sprites from MainEnableImages.
                MainEnableImages[1] = PreminumSprite;
            }
        }

        public void OnSettingClicked()
        {
            if (_others)
            {
                _others = false;
                for (int i = 0; i < MainButtonUIArray.Length; i++)
                {
                    // Closing restores every main button's sprite and clickability, then hides the
                    // submenu buttons and snaps them back to initOtherPosition.
                    MainButtonUIArray[i].GetComponent<Image>().sprite = MainEnableImages[i];
                    MainButtonUIArray[i].GetComponent<Button>().interactable = true;
                }
                RateButtonGO.SetActive(false);
                RateButtonGO.GetComponent<RectTransform>().anchoredPosition = initOtherPosition;
                if (GameManager.Instance.SupportTaptic)
                {
                    VibButtonGO.SetActive(false);
                    VibButtonGO.GetComponent<RectTransform>().anchoredPosition = initOtherPosition;
                }

                SoundButtonGO.SetActive(false);
                SoundButtonGO.GetComponent<RectTransform>().anchoredPosition = initOtherPosition;
            }
            else
            {
                _others = true;

                for (var i = 0; i < MainButtonUIArray.Length; i++)
                {
                    MainButtonUIArray[i].GetComponent<Image>().sprite = MainDisableImages[i];
                    
                    // Button 0 keeps its clickability while the others are locked, so it stays
                    // usable with the submenu open.
                    if (i == 0) {
                        continue;
                    }
                    MainButtonUIArray[i].GetComponent<Button>().interactable = false;
                }
                
                RateButtonGO.SetActive(true);
                RateButtonGO.GetComponent<RectTransform>().DOAnchorPosY(otherButtonsHeight[0], 0.15f);
                var index = 1;
                if (GameManager.Instance.SupportTaptic)
                {
                    VibButtonGO.SetActive(true);
                    // Slot and duration follow index: with vibration, vib goes to 439.3 in 0.2s
                    // and sound to 558.7 in 0.4s; without it, sound takes 439.3 in 0.2s.
                    VibButtonGO.GetComponent<RectTransform>().DOAnchorPosY(otherButtonsHeight[index], 0.2f * index);
                    ++index;
                }

                SoundButtonGO.SetActive(true);
                SoundButtonGO.GetComponent<RectTransform>().DOAnchorPosY(otherButtonsHeight[index], 0.2f * index);
            }
        }

        private void HideMainMenu()
        {
            HideTapToPlay();
            for (var i = 0; i < MainButtonUIArray.Length; i++)
            {
                // Restores enabled sprites and clickability in case the submenu was open, while
                // the buttons slide below the screen.
                MainButtonUIArray[i].GetComponent<Image>().sprite = MainEnableImages[i];
                MainButtonUIArray[i].GetComponent<Button>().interactable = true;
                MainButtonUIArray[i].GetComponent<RectTransform>().DOAnchorPosY(UIController.Instance.InvisibleUnderHeight - 164,
                    UIController.Instance.UIMoveDuration);
            }

            BestScoreGO.transform.parent.gameObject.SetActive(false);

            RateButtonGO.SetActive(false);
            if (GameManager.Instance.SupportTaptic)
            {
                VibButtonGO.SetActive(false);
            }

            SoundButtonGO.SetActive(false);
        }
    }
}
