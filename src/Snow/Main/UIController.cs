/*
 * Runs the game's UI panels. Each Show/Hide pair switches a scene GameObject on or off, calls that
 * panel's singleton controller, and moves or fades elements with DOTween. Awake computes an
 * off-screen height; the title (MainNameUI) and score bar slide in from it and back out to it.
 * Timed sequences such as the menu, continue, game over and score reveal are coroutines that
 * callers start. The high score captured before a result is kept in _lastHighScore and later
 * decides between the best-score and new-record displays. The daily-bonus roulette converts a
 * random stop angle into a gem reward.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Snow.Utils;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Snow.Main
{
    /// <summary>
    /// Other code reaches this controller through Singleton&lt;UIController&gt;.Instance, and this
    /// class reaches other panels the same way.
    /// </summary>
    public class UIController : Singleton<UIController>
    {
        /// <summary>
        /// Callback type that ShowGemAnimation passes on to GemEffect.ShowMiniSize. The roulette
        /// uses it to add the won gems.
        /// </summary>
        public delegate void OnAnimationCompleted();

        /// <summary>
        /// Public fields are set on the component in Unity; the methods below toggle these objects
        /// with SetActive.
        /// </summary>
        public GameObject MainMenu;
        public GameObject GameOver;
        public GameObject Continue;
        public GameObject Premium;
        public GameObject Penguins;
        public GameObject ShopPanel;
        public GameObject GemPanel;
        public GameObject WelcomePanel;
        public GameObject PopUpPanel;
        public GameObject AdPanel;
        public GameObject PreminumEffect;
        public GameObject Tutorial;
        public RectTransform MainNameUI;
        public RectTransform ScoreUI;
        public GameObject PerfectTextGO;
        public GameObject QuickTextGO;
        /// <summary>
        /// Used only by the HideMainMenu slide-out; the other slides use a fixed 0.2 s.
        /// </summary>
        public float UIMoveDuration = 0.2f;
        public GameObject DailyBonus;
        public Image Roulette;
        public GameObject SpinItImage;
        public GameObject ExitImage;
        public GameObject GetFishPanel;
        public GameObject bannerBackground;
        public Image MainCanvasBackground;
        /// <summary>
        /// High score from before the current result. ShowContinue sets it from saved data and
        /// ShowGameOver from its preHighScore argument. The four-argument ShowScore and
        /// HidePenguins read it back.
        /// </summary>
        private ObscuredLong _lastHighScore;
        private float[] _bestScoreWidth = new float[]
        {
            230.5f,
            158.5f,
            196.5f
        };
        private float[] _newRecordWidth = new float[]
        {
            273f,
            142.5f,
            142.5f
        };
        /// <summary>
        /// These initializers use integer division of the screen height and are only a first value;
        /// Awake overwrites both.
        /// </summary>
        public float InvisibleUnderHeight = -(Screen.height / 2);
        private float invisibleTopHeight = Screen.height / 2;

        protected override void Awake()
        {
            base.Awake();
            // Screens shorter than 1920 pixels use a fixed 960. Taller screens use half the height
            // plus 100, so 2400 gives 1300. Both hidden positions use that magnitude, below and
            // above.
            float offScreen = 0f;
            if (Screen.height < 1920)
            {
                offScreen = 960f;
            }
            else
            {
                offScreen = Screen.height / 2 + 100f;
            }
            this.InvisibleUnderHeight = -offScreen;
            this.invisibleTopHeight = offScreen;
            // Parks the title 250 and the score bar 150 above the hidden height, so both start out
            // of view.
            this.MainNameUI.anchoredPosition = new Vector2(0f, this.invisibleTopHeight + 250f);
            this.ScoreUI.anchoredPosition = new Vector2(0f, this.invisibleTopHeight + 150f);
        }
        /// <summary>
        /// Coroutine that waits delay seconds if it is positive, then shows the menu and gem panel.
        /// The title is snapped back above the screen before it slides to y 420.7 over 0.2 s, so
        /// every slide starts from the same spot.
        /// </summary>
        public IEnumerator ShowMainMenu(float delay = 0f)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            this.MainMenu.SetActive(true);
            Singleton<MainMenuUI>.Instance.Show();
            this.MainCanvasBackground.enabled = true;
            this.ShowGemPanel();
            this.MainNameUI.anchoredPosition = new Vector2(0f, this.invisibleTopHeight + 250f);
            this.MainNameUI.DOAnchorPosY(420.7f, 0.2f, false);
        }
        /// <summary>
        /// Acts only while the menu is active. The object is switched off in the tween's
        /// OnComplete, so it stays active during the UIMoveDuration slide-out.
        /// </summary>
        public void HideMainMenu()
        {
            if (this.MainMenu.activeSelf)
            {
                this.MainCanvasBackground.enabled = false;
                Singleton<MainMenuUI>.Instance.Hide();
                this.MainNameUI.DOAnchorPosY(this.invisibleTopHeight + 250f, this.UIMoveDuration, false).OnComplete(delegate
                {
                    this.MainMenu.SetActive(false);
                });
            }
        }
        /// <summary>
        /// Shows the shared dimming image with the given alpha. RestoreBackground hides it and
        /// resets alpha to 0.2, so later code that only toggles enabled sees 0.2.
        /// </summary>
        private void SetBackground(float alpha)
        {
            this.MainCanvasBackground.enabled = true;
            Color color = this.MainCanvasBackground.color;
            color.a = alpha;
            this.MainCanvasBackground.color = color;
        }
        private void RestoreBackground()
        {
            this.MainCanvasBackground.enabled = false;
            Color color = this.MainCanvasBackground.color;
            color.a = 0.2f;
            this.MainCanvasBackground.color = color;
        }
        /// <summary>
        /// Waits 0.5 s, then shows the gem panel and the continue screen. The saved high score is
        /// captured into _lastHighScore at this moment, before ContinueUI.Show runs.
        /// </summary>
        public IEnumerator ShowContinue()
        {
            yield return new WaitForSeconds(0.5f);
            this.ShowGemPanel();
            if (!this.Continue.activeSelf)
            {
                this.Continue.SetActive(true);
            }
            this._lastHighScore = Singleton<GameManager>.Instance.GameData.highScore;
            Singleton<ContinueUI>.Instance.Show();
            yield break;
        }
        public void HideContinue()
        {
            Singleton<ContinueUI>.Instance.Hide();
        }
        /// <summary>
        /// When showImmediate is true the 0.2 s wait is skipped. GameoverUI gets the current score
        /// and the bonus-slide flag before its Show is called, so those values are set when it
        /// displays.
        /// </summary>
        public IEnumerator ShowGameOver(bool showImmediate, bool showBonus, long preHighScore)
        {
            this.MainCanvasBackground.enabled = true;
            if (!showImmediate)
            {
                yield return new WaitForSeconds(0.2f);
            }
            if (!this.GameOver.activeSelf)
            {
                this.GameOver.SetActive(true);
            }
            this._lastHighScore = preHighScore;
            Singleton<GameoverUI>.Instance.CurrentPoint = Singleton<GameManager>.Instance.Score;
            Singleton<GameoverUI>.Instance.ShowSlide = showBonus;
            Singleton<GameoverUI>.Instance.Show();
            yield break;
        }
        /// <summary>
        /// The background is turned off on every call, but GameoverUI.Hide and the score slide-out
        /// run only if the panel is active.
        /// </summary>
        public void HideGameOver()
        {
            this.MainCanvasBackground.enabled = false;
            if (this.GameOver.activeSelf)
            {
                Singleton<GameoverUI>.Instance.Hide();
                this.HideScore();
            }
        }
        /// <summary>
        /// Slides the score bar up to invisibleTopHeight; the coroutine ShowScore starts from this
        /// same height.
        /// </summary>
        private void HideScore()
        {
            this.ScoreUI.DOAnchorPosY(this.invisibleTopHeight, 0.2f, false);
        }
        /// <summary>
        /// Snaps the bar to the hidden height, waits 0.2 s, then slides it to y 452 over 0.2 s.
        /// </summary>
        public IEnumerator ShowScore()
        {
            this.ScoreUI.anchoredPosition = new Vector2(0f, this.invisibleTopHeight);
            yield return new WaitForSeconds(0.2f);
            this.ScoreUI.DOAnchorPosY(452f, 0.2f, false);
            yield break;
        }
        /// <summary>
        /// Fades the image in over 0.1 s, then HideText holds it 0.5 s and fades it out over 0.4 s,
        /// about 1 s in all. Each call starts its own chain.
        /// </summary>
        public void ShowPerfectText()
        {
            if (this.PerfectTextGO != null)
            {
                this.PerfectTextGO.GetComponent<Image>().DOFade(1f, 0.1f).OnComplete(delegate
                {
                    base.StartCoroutine(this.HideText(this.PerfectTextGO));
                });
            }
        }
        /// <summary>
        /// Uses a zero-duration tween, so the text jumps to y 184. RestorPerfectText jumps it back
        /// to y 306.7.
        /// </summary>
        public void MovePerfectText()
        {
            if (this.PerfectTextGO != null)
            {
                this.PerfectTextGO.GetComponent<RectTransform>().DOAnchorPosY(184f, 0f, false);
            }
        }
        public void RestorPerfectText()
        {
            if (this.PerfectTextGO != null)
            {
                this.PerfectTextGO.GetComponent<RectTransform>().DOAnchorPosY(306.7f, 0f, false);
            }
        }
        public void ShowQuickText()
        {
            if (this.QuickTextGO != null)
            {
                this.QuickTextGO.GetComponent<Image>().DOFade(1f, 0.1f).OnComplete(delegate
                {
                    base.StartCoroutine(this.HideText(this.QuickTextGO));
                });
            }
        }
        private IEnumerator HideText(GameObject textObject)
        {
            yield return new WaitForSeconds(0.5f);
            textObject.GetComponent<Image>().DOFade(0f, 0.4f);
            yield break;
        }
        /// <summary>
        /// This call and the other forwarding methods below do nothing when the target singleton's
        /// Instance is null.
        /// </summary>
        public void ChangeSound()
        {
            if (Singleton<MainMenuUI>.Instance != null)
            {
                Singleton<MainMenuUI>.Instance.ChangeSound();
            }
        }
        public void ChangeVib()
        {
            if (Singleton<MainMenuUI>.Instance != null)
            {
                Singleton<MainMenuUI>.Instance.ChangeVib();
            }
        }
        /// <summary>
        /// Activates the panel, dims the background to alpha 0.5 and slides the panel to x 0.
        /// HidePremium slides it to -Screen.width and switches it off when that 0.2 s tween ends.
        /// </summary>
        public void ShowPremium()
        {
            if (!this.Premium.activeSelf)
            {
                this.Premium.SetActive(true);
            }
            Singleton<PreminumUI>.Instance.Show();
            this.SetBackground(0.5f);
            this.Premium.GetComponent<RectTransform>().DOAnchorPosX(0f, 0.2f, false);
        }
        public void HidePremium()
        {
            Singleton<PreminumUI>.Instance.Hide();
            this.RestoreBackground();
            this.Premium.GetComponent<RectTransform>().DOAnchorPosX(-Screen.width, 0.2f, false).OnComplete(delegate
            {
                this.Premium.SetActive(false);
            });
        }
        /// <summary>
        /// Picks the result display. If the score is at most _lastHighScore, only the best-score
        /// object shows, holding GameData.highScore. Otherwise both show: the record text holds the
        /// new score and the best text holds the old high score. For example, an old best of 120
        /// and a score of 150 gives record 150 and best 120, while a score of 100 shows only the
        /// best object.
        /// </summary>
        public void ShowScore(GameObject newRecordGO, GameObject bestScoreGO, TextMeshProUGUI recordText, TextMeshProUGUI bestText)
        {
            if (Singleton<GameManager>.Instance.Score <= this._lastHighScore)
            {
                this.ShowHighScore(newRecordGO, bestScoreGO, bestText, Singleton<GameManager>.Instance.GameData.highScore.ToString());
            }
            else
            {
                this.ShowAll(bestScoreGO, newRecordGO, recordText, bestText, Singleton<GameManager>.Instance.Score.ToString());
            }
        }
        /// <summary>
        /// Switches enableGo on and disableGo off, checking activeSelf so only objects whose state
        /// changes are toggled. It then writes the score text.
        /// </summary>
        private void ShowHighScore(GameObject disableGo, GameObject enableGo, TextMeshProUGUI text, string score)
        {
            if (!enableGo.activeSelf)
            {
                enableGo.SetActive(true);
            }
            if (disableGo.activeSelf)
            {
                disableGo.SetActive(false);
            }
            text.text = score;
        }
        /// <summary>
        /// Leaves both objects active; nothing is switched off here.
        /// </summary>
        private void ShowAll(GameObject bestGO, GameObject newRecordGO, TextMeshProUGUI recordText, TextMeshProUGUI bestText, string score)
        {
            if (!bestGO.activeSelf)
            {
                bestGO.SetActive(true);
            }
            if (!newRecordGO.activeSelf)
            {
                newRecordGO.SetActive(true);
            }
            recordText.text = score;
            bestText.text = this._lastHighScore.ToString();
        }
        private static void CalculateTextWidth(TextMeshProUGUI text, string score)
        {
            int fontSize = (int)text.fontSize;
            Vector2 sizeDelta = text.gameObject.GetComponent<RectTransform>().sizeDelta;
            float width = 0f;
            float scale = 1.4f;
            if (fontSize == 29)
            {
                scale = 1f;
            }
            for (int i = 0; i < score.Length; i++)
            {
                switch (score[i])
                {
                    case '0':
                        width += 25.9f;
                        break;
                    case '1':
                        width += 12f;
                        break;
                    case '2':
                    case '3':
                        width += 22.1f;
                        break;
                    case '4':
                        width += 25.2f;
                        break;
                    case '5':
                    case '6':
                    case '7':
                    case '9':
                        width += 21.4f;
                        break;
                    case '8':
                        width += 22.7f;
                        break;
                }
            }
            width += 15f;
            width *= scale;
            sizeDelta.x = width;
            text.gameObject.GetComponent<RectTransform>().sizeDelta = sizeDelta;
        }
        public void HideGemPanel()
        {
            this.GemPanel.SetActive(false);
        }
        /// <summary>
        /// Refreshes the shown gem count from GameData on every show.
        /// </summary>
        private void ShowGemPanel()
        {
            this.GemPanel.SetActive(true);
            Singleton<GemUI>.Instance.SetGemCount(Singleton<GameManager>.Instance.GameData.gemCount);
        }
        /// <summary>
        /// The penguin list and the displayed penguin are hidden while the shop is open. HideShop
        /// restores them and refreshes the list's button image.
        /// </summary>
        public void ShowShop()
        {
            this.Penguins.SetActive(false);
            Singleton<CharacterController>.Instance.HideOnlyPenguin();
            this.ShopPanel.SetActive(true);
            Singleton<ShopUI>.Instance.Show();
        }
        public void HideShop()
        {
            this.ShopPanel.SetActive(false);
            this.Penguins.SetActive(true);
            Singleton<PenguinListUI>.Instance.ChangeButtonImage();
            Singleton<CharacterController>.Instance.ShowOnlyPenguin();
        }
        /// <summary>
        /// Clears the score bar, main menu and game over first. With fromWelcome, the welcome panel
        /// closes and PenguinListUI.ShowWelcome is set before its Show runs.
        /// </summary>
        public void ShowPenguins(bool fromWelcome = false)
        {
            this.HideScore();
            this.HideMainMenu();
            this.HideGameOver();
            if (fromWelcome)
            {
                this.WelcomePanel.SetActive(false);
            }
            this.Penguins.SetActive(true);
            Singleton<PenguinListUI>.Instance.ShowWelcome = fromWelcome;
            Singleton<PenguinListUI>.Instance.Show();
        }
        /// <summary>
        /// Does nothing if the list is inactive. GAMEOVER brings back the score bar and game over
        /// at once, reusing _lastHighScore as the previous high score. MAIN reopens the menu with
        /// no delay. Any other HideType only hides the list.
        /// </summary>
        public void HidePenguins(HideType type)
        {
            if (this.Penguins.activeSelf)
            {
                this.Penguins.SetActive(false);
                if (type == HideType.GAMEOVER)
                {
                    base.StartCoroutine(this.ShowScore());
                    base.StartCoroutine(this.ShowGameOver(true, false, this._lastHighScore));
                }
                else
                {
                    if (type == HideType.MAIN)
                    {
                        base.StartCoroutine(this.ShowMainMenu(0f));
                    }
                }
            }
        }
        public void DisablePremiumButtons()
        {
            if (Singleton<PreminumUI>.Instance != null)
            {
                Singleton<PreminumUI>.Instance.DisablePremiumButtons();
            }
        }
        public void EnablePremiumButtons()
        {
            if (Singleton<PreminumUI>.Instance != null)
            {
                Singleton<PreminumUI>.Instance.EnablePremiumButtons();
            }
        }
        public void SetUpgrade()
        {
            if (Singleton<MainMenuUI>.Instance != null)
            {
                Singleton<MainMenuUI>.Instance.SetUpgrade();
            }
        }
        /// <summary>
        /// Activates the panel before PopUpUI.Show and hands that controller both callbacks.
        /// HidePopUp only switches the panel off.
        /// </summary>
        public void ShowPopUp(PopUpType type, PopUpUI.OnDialogClosed callback, PopUpUI.OnDialogCancled cancled = null)
        {
            this.PopUpPanel.SetActive(true);
            Singleton<PopUpUI>.Instance.Show(type, callback, cancled);
        }
        public void HidePopUp()
        {
            this.PopUpPanel.SetActive(false);
        }
        public void ShowWelcome()
        {
            this.WelcomePanel.SetActive(true);
            Singleton<WelcomeUI>.Instance.Show();
        }
        public void HideWelcome()
        {
            Singleton<WelcomeUI>.Instance.Hide();
            this.WelcomePanel.SetActive(false);
        }
        /// <summary>
        /// Type 0 enables the panel's image as a backdrop and plays the full-size effect with count
        /// as text. Any other type disables that image and plays the mini effect from startPosition
        /// to the gem panel's direct child GemImage, passing onAnimationCompleted on. That child
        /// must exist, because its GetComponent result is used directly.
        /// </summary>
        public void ShowGemAnimation(int type, int count, RectTransform startPosition = null, OnAnimationCompleted onAnimationCompleted = null, bool showText = true)
        {
            this.GetFishPanel.SetActive(true);
            if (type == 0)
            {
                this.GetFishPanel.GetComponent<Image>().enabled = true;
                base.StartCoroutine(Singleton<GemEffect>.Instance.ShowFullSize(count.ToString()));
            }
            else
            {
                this.GetFishPanel.GetComponent<Image>().enabled = false;
                base.StartCoroutine(Singleton<GemEffect>.Instance.ShowMiniSize(count, startPosition, this.GemPanel.transform.Find("GemImage").GetComponent<RectTransform>()
                                          , showText, onAnimationCompleted));
            }
        }
        /// <summary>
        /// Runs only when AdPanel is assigned. The ad to play is fetched and given to FensaroAdUI
        /// before Show, and HideFensaroAd is hooked to its onBackClicked event.
        /// </summary>
        public void ShowFensaroAd()
        {
            if (this.AdPanel != null)
            {
                this.AdPanel.SetActive(true);
                Singleton<FensaroAdUI>.Instance.AdsData = Singleton<FensaroAdManager>.Instance.GetAdToPlay();
                // Each call adds another subscription. A second Show without a Hide leaves one
                // handler still attached after HideFensaroAd.
                Singleton<FensaroAdUI>.Instance.onBackClicked += new FensaroAdUI.OnBackClicked(this.HideFensaroAd);
                Singleton<FensaroAdUI>.Instance.Show();
            }
        }
        /// <summary>
        /// ShowBanner is called even when AdPanel is unassigned.
        /// </summary>
        public void HideFensaroAd()
        {
            if (this.AdPanel != null)
            {
                Singleton<FensaroAdUI>.Instance.Hide();
                // A new delegate for the same method and target compares equal, so this removes
                // the one added in ShowFensaroAd.
                Singleton<FensaroAdUI>.Instance.onBackClicked -= new FensaroAdUI.OnBackClicked(this.HideFensaroAd);
                this.AdPanel.SetActive(false);
            }
            Singleton<GameManager>.Instance.ShowBanner();
        }
        public void ShowDailyBouns()
        {
            this.DailyBonus.SetActive(true);
        }
        /// <summary>
        /// After the bonus closes, the menu button effect runs only when the player has at least
        /// GemPerPenguin gems and the menu is active.
        /// </summary>
        public void OnBonusExitClick()
        {
            this.DailyBonus.SetActive(false);
            if (Singleton<GameManager>.Instance.GameData.gemCount >= Singleton<GameManager>.Instance.GemPerPenguin && this.MainMenu.activeSelf)
            {
                Singleton<MainMenuUI>.Instance.FadeInOutButton();
            }
        }
        /// <summary>
        /// Both buttons are locked for the spin; only Exit is re-enabled when the spin completes.
        /// </summary>
        public void OnSpinItClick()
        {
            Singleton<AudioManager>.Instance.SpinRoulette();
            this.SpinItImage.GetComponent<Button>().interactable = false;
            this.ExitImage.GetComponent<Button>().interactable = false;
            // The integer Random.Range excludes its maximum, so turns is 5 to 10. The float ranges
            // can return either end, so angle may be 0 to 360.
            int turns = UnityEngine.Random.Range(5, 11);
            float angle = UnityEngine.Random.Range(0f, 360f);
            float duration = UnityEngine.Random.Range(2f, 3f);
            // The target is an absolute angle, so the wheel ends at angle degrees whatever its
            // start. The prize is read from angle, not from the wheel's transform.
            this.Roulette.rectTransform.DOLocalRotate(new Vector3(0f, 0f, 360f * turns + angle), duration, RotateMode.FastBeyond360).SetEase(Ease.OutCubic).OnComplete(delegate
            {
                this.ExitImage.GetComponent<Button>().interactable = true;
                int gemCount = this.GetGem(angle);
                Singleton<AudioManager>.Instance.GetBonusFishes();
                // Gems are not added here but in the callback given to the mini animation, which
                // starts at the wheel's RectTransform.
                this.ShowGemAnimation(1, gemCount, this.Roulette.rectTransform, delegate
                {
                    Singleton<GameManager>.Instance.UpdateGemCount(gemCount);
                });
            });
        }
        public void ShowPremiumEffect()
        {
            this.PreminumEffect.SetActive(true);
            Singleton<TextureAnimation>.Instance.StartAnimation();
        }

        /// <summary>
        /// With hide set, this only hides the background. Otherwise the background is shown and
        /// sized only outside PLAYING and TUTORIAL. The AdsManager banner height is divided by the
        /// scaleFactor of the GameObject named Canvas to get canvas units; for example, 150 at
        /// scale 1.5 gives 100.
        /// </summary>
        public void SetBannerHeight(bool hide = false)
        {
            if (hide)
            {
                this.bannerBackground.SetActive(false);
            }
            else
            {
                if (Singleton<GameManager>.Instance.GameStatus != GameStauts.PLAYING && Singleton<GameManager>.Instance.GameStatus != GameStauts.TUTORIAL)
                {
                    this.bannerBackground.SetActive(true);
                    Canvas canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
                    Vector2 sizeDelta = this.bannerBackground.GetComponent<RectTransform>().sizeDelta;
                    float bannerHeight = Singleton<AdsManager>.Instance.GetBannerHeight();
                    CDebug.Log("height : " + bannerHeight);
                    sizeDelta.y = bannerHeight / canvas.scaleFactor;
                    this.bannerBackground.GetComponent<RectTransform>().sizeDelta = sizeDelta;
                }
            }
        }
        public void ShowTutorial()
        {
            if (this.Tutorial != null)
            {
                this.Tutorial.SetActive(true);
                Singleton<TutorialUI>.Instance.ShowUi(TutorialSetp.START);
            }
        }
        /// <summary>
        /// With finish true, the tutorial is marked done in GameData and DataManager. With false,
        /// SkipTutorial is set and the tutorial is saved as unfinished. In both cases the game
        /// returns to MAIN_MENU, InitGame runs, the perfect text returns to its normal height, and
        /// the menu appears after 0.1 s.
        /// </summary>
        public void HideTutorial(bool finish)
        {
            if (this.Tutorial != null)
            {
                this.Tutorial.SetActive(false);
                if (finish)
                {
                    Singleton<GameManager>.Instance.GameData.FinishTutorial = true;
                    Singleton<DataManager>.Instance.UpdateTutorial(true);
                }
                else
                {
                    Singleton<GameManager>.Instance.SkipTutorial = true;
                    Singleton<GameManager>.Instance.GameData.FinishTutorial = false;
                    Singleton<DataManager>.Instance.UpdateTutorial(false);
                }
                Singleton<GameManager>.Instance.GameStatus = GameStauts.MAIN_MENU;
                Singleton<GameManager>.Instance.InitGame();
                this.RestorPerfectText();
                base.StartCoroutine(this.ShowMainMenu(0.1f));
                Singleton<GameManager>.Instance.DisableJumpLine();
            }
        }
        /// <summary>
        /// Checks the angle against rising bounds, and the first bound it is below sets the prize.
        /// Angles from 337.5 up to 360 give 20, the same as below 22.5. For example, 100 is below
        /// 112.5 and gives 10, and 140 is below 157.6 and gives 50.
        /// </summary>
        private int GetGem(float degree)
        {
            int result = 0;
            if (degree < 22.5f)
            {
                result = 20;
            }
            else
            {
                if (degree < 67.5f)
                {
                    result = 30;
                }
                else
                {
                    if (degree < 112.5f)
                    {
                        result = 10;
                    }
                    else
                    {
                        if (degree < 157.6f)
                        {
                            result = 50;
                        }
                        else
                        {
                            if (degree < 202.6f)
                            {
                                result = 10;
                            }
                            else
                            {
                                if (degree < 247.6f)
                                {
                                    result = 30;
                                }
                                else
                                {
                                    if (degree < 292.6f)
                                    {
                                        result = 20;
                                    }
                                    else
                                    {
                                        if (degree < 337.5f)
                                        {
                                            result = 10;
                                        }
                                        else
                                        {
                                            result = 20;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
