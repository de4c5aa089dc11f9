/*
 * Runs the character list screen and the egg draw flow that unlocks new characters. Show saves the
 * current game status, switches to SHOP and shows step 1 with an owned-over-total count. An egg
 * click checks the network and the player's gems and coupons, then ShowGachaAnimation spawns an
 * effect object and a result object and asks ShopManager for a result; its callback either puts
 * the drawn model in place or rolls everything back to step 1. The effect's OnFinish event leads
 * to OnGachaFinished, which unlocks the character and opens step 4, where the player can try
 * again, go back, leave or play. The fields gachaPenguin, gachaPrefabIns and _gachaStep3Ins carry
 * the current draw between these calls.
 */
using Snow.Utils;
using TMPro;
using UnityEngine;

namespace Snow.Main {
    public class PenguinListUI : Singleton<PenguinListUI>, IGameUI {

        public GameObject GachaStep1;
        public TextMeshProUGUI PenguinCountText;
        public GameObject GachaParent;
        public GameObject GachaPrefab;
        /// <summary>
        /// Result object made for each draw; it stays hidden until OnGachaFinished, and the drawn
        /// model is parented under its "Penguin" child.
        /// </summary>
        private GameObject gachaPrefabIns;
        public GameObject TryAgainGO;
        public GameObject GachaButton;
        public GameObject Gacha20RewardObejct;
        public GameObject GachaStep3;
        public GameObject GachaStep3Panel;
        /// <summary>
        /// Effect object for the current draw; its OnFinish leads to OnGachaFinished, and its
        /// Animator gets the "Start" and "Skip" triggers.
        /// </summary>
        private GameObject _gachaStep3Ins;
        public GameObject GachaStep4;

        public Sprite[] ButtonSprites;
        [SerializeField]
        private GameObject _buyEggButtonGo;

        [SerializeField]
        public GameObject WelcomePanel;

        /// <summary>
        /// Id of the current draw. A fresh draw clears it, but a retry keeps it so that ShopManager
        /// receives the previous id.
        /// </summary>
        private string gachaPenguin;
        /// <summary>
        /// Set by OnPenguinRetry and cleared by UnpackGacha; while it is true, OnGachaFinished
        /// hides the try-again button.
        /// </summary>
        private bool retryGacha = false;
        /// <summary>
        /// Restored when a draw ends or fails; gachaGravity points along -z while the draw effect
        /// runs.
        /// </summary>
        private readonly Vector3 initGravity = new Vector3(0, -100, 0);
        private readonly Vector3 gachaGravity = new Vector3(0, 0, -30);

        private Coroutine gachaButtonCoroutine;
        private Coroutine adButtonCoroutine;

        public Sprite[] ChangeButtonSprites { get; set; }

        /// <summary>
        /// Status in effect before Show switched to SHOP; OnPenguinsOut and OnPlayFromGacha compare
        /// it with GAME_OVER to decide where to return.
        /// </summary>
        private GameStauts prevPenguinsStatus;

        /// <summary>
        /// Read by Show to decide whether the welcome panel and its egg button appear.
        /// </summary>
        public bool ShowWelcome { get; set; }

        public void Show() {
            GameManager.Instance.MoveFloor(true);
            // Must be read before the next line overwrites it, or the return path would always see
            // SHOP.
            prevPenguinsStatus = GameManager.Instance.GameStatus;
            GameManager.Instance.GameStatus = GameStauts.SHOP;
            GachaStep1.SetActive(true);
            CharacterController.Instance.ActivePenguin();
            CharacterController.Instance.InitList();
            RefreshCount();
            CharacterController.Instance.ShowPenguin();
            WelcomePanel.SetActive(ShowWelcome);

            if (ShowWelcome) {
                WelcomePanel.transform.Find("Panel/EggButton").GetComponent<ButtonEffect>().Show(true);
            }

            // Removing before adding keeps exactly one ChangeImage handler, however often Show
            // runs.
            GachaButton.GetComponent<ButtonEffect>().onFadeIn -= ChangeImage;
            GachaButton.GetComponent<ButtonEffect>().onFadeIn += ChangeImage;
            // Once every gacha character is unlocked, the egg button is hidden and the buy button
            // is disabled instead of being restyled.
            if (GameManager.Instance.GameData.unlockedGachaCharacters == DataManager.Instance.GachaPenguinsCount) {
                GachaButton.SetActive(false);
                _buyEggButtonGo.GetComponent<UnityEngine.UI.Button>().interactable = false;
            } else {
                ChangeButtonImage();
            }
        }

        private void RefreshCount() {
            int totalPenguinsCount = DataManager.Instance.GachaPenguinsCount;
            totalPenguinsCount += DataManager.Instance.DefaultPenguiIds.Length;
            totalPenguinsCount += DataManager.Instance.SpecialPenguiIds.Length;
            int penguinsCount = GameManager.Instance.GameData.ownCharacterList.Count;
            // Total is gacha plus default plus special characters; with 20, 3 and 2 and seven
            // owned, the text reads "7 / 25".
            PenguinCountText.text = penguinsCount + " / " + totalPenguinsCount;
        }

        public void Hide() {
        }

        public void OnPenguinEggClick(int toStep) {
            AudioManager.Instance.ButtonClick();

            bool networkReachable = Application.internetReachability != NetworkReachability.NotReachable;
            // Without a network connection nothing is spent; the popup only closes itself.
            if (!networkReachable) {
                UIController.Instance.ShowPopUp(PopUpType.NETWORK_FAIL, (int num) => {
                    UIController.Instance.HidePopUp();
                });
                return;
            }

            // 재화 체크
            if (GameManager.Instance.GameData.gemCount < GameManager.Instance.GemPerPenguin && GameManager.Instance.GameData.cupponCount < 1) {
                // Reached only when gems are below the price and no coupon is left. Button 0 opens
                // the shop, 1 just closes, 2 plays a rewarded ad; every choice then hides the
                // popup.
                UIController.Instance.ShowPopUp(PopUpType.NOT_ENOUGH, (int num) => {
                    switch (num) {
                        case 0:
                            UIController.Instance.ShowShop();
                            break;
                        case 1:
                            break;
                        case 2:
                            // ads
                            AdsManager.Instance.ShowReward(Constants.GEM_REWARD, "popup");
                            break;
                    }
                    UIController.Instance.HidePopUp();
                }, () => UIController.Instance.HidePopUp());
                return;
            }

            if (WelcomePanel.activeSelf) {
                WelcomePanel.SetActive(false);
            }

            // With both gems and a coupon the PICK popup lets the player choose, and its button
            // index goes to UnpackGacha, where 1 means coupon.
            if (GameManager.Instance.GameData.gemCount >= GameManager.Instance.GemPerPenguin && GameManager.Instance.GameData.cupponCount > 0) {
                // show pick popup
                UIController.Instance.ShowPopUp(PopUpType.PICK, (int num) => {
                    UIController.Instance.HidePopUp();
                    UnpackGacha(num);
                }, () => UIController.Instance.HidePopUp());
            } else if (GameManager.Instance.GameData.gemCount >= GameManager.Instance.GemPerPenguin) {
                // Only gems are enough, so the draw pays with gems (0).
                UnpackGacha(0);
            } else if (GameManager.Instance.GameData.cupponCount > 0) {
                // Only a coupon is available, so the draw uses it (1).
                UnpackGacha(1);
            }
        }
        /// <summary>
        /// A value of 1 draws with a coupon and any other value draws with gems. It clears
        /// retryGacha so that a new paid draw offers try-again again.
        /// </summary>
        private void UnpackGacha(int useMoney) {
            GachaStep1.SetActive(false);
            StopChangeButton();
            CharacterController.Instance.HideOnlyPenguin();
            retryGacha = false;
            ShowGachaAnimation(useMoney == 1);

        }

        private void ShowGachaAnimation(bool useCuppon = false, bool retry = false) {
            CDebug.Log("ShowGachaAnimation");
            GameManager.Instance.GameStatus = GameStauts.GACHA;
            Physics.gravity = gachaGravity;
            GachaStep3Panel.SetActive(true);
            // The panel stays non-interactive until ShopManager answers; the callback turns it
            // back on for both success and failure.
            GachaStep3Panel.GetComponent<UnityEngine.UI.Button>().interactable = false;
            _gachaStep3Ins = Instantiate(GachaStep3);
            _gachaStep3Ins.transform.SetParent(GachaParent.transform, false);
            _gachaStep3Ins.SetActive(true);
            // This subscription is the only route to OnGachaFinished for this draw.
            _gachaStep3Ins.GetComponent<GachaEffectManager>().OnFinish += OnGachaFinished;

            // A retry keeps the previous id so ShopManager can redo the draw for that character.
            if (!retry) {
                gachaPenguin = null;
            }

            ShopManager.Instance.OnClickEgg(retry, gachaPenguin, useCuppon, (success, id) => {
                GachaStep3Panel.GetComponent<UnityEngine.UI.Button>().interactable = true;
                if (success) {
                    // Gems are taken off locally only for a fresh gem draw; retries and coupon
                    // draws leave gemCount alone.
                    if (!retry && !useCuppon) {
                        GameManager.Instance.GameData.gemCount -= GameManager.Instance.GemPerPenguin;
                        GameManager.Instance.UpdateGemCount();
                    }

                    gachaPenguin = id;
                    // Starts the effect animation, which in the end raises OnFinish.
                    _gachaStep3Ins.GetComponent<Animator>().SetTrigger("Start");

                    // The model's transform is reset and then parented with worldPositionStays
                    // false, so it sits at the origin of the "Penguin" child.
                    GameObject bottleGo = Instantiate(BottleManager.Instance.GetPenguinGO(gachaPenguin));
                    BottleManager.Instance.ApplyMaterial(bottleGo, gachaPenguin);
                    bottleGo.transform.localPosition = Vector3.zero;
                    bottleGo.transform.localScale = Vector3.one;
                    bottleGo.transform.localEulerAngles = Vector3.zero;
                    bottleGo.transform.SetParent(gachaPrefabIns.transform.Find("Penguin"), false);
                } else {
                    // Failure undoes everything set up above and returns to step 1 with the egg
                    // button. A failed retry gives back the character it removed.
                    if (retry) {
                        ShopManager.Instance.UnlockPenguin(gachaPenguin);
                    }
                    GameManager.Instance.GameStatus = GameStauts.SHOP;
                    Physics.gravity = initGravity;
                    Destroy(gachaPrefabIns);
                    Destroy(_gachaStep3Ins);
                    GachaStep3Panel.SetActive(false);
                    GachaStep1.SetActive(true);
                    CharacterController.Instance.ShowOnlyPenguin();
                    ChangeButtonImage();
                }
            });
            // Created inactive and left hidden until OnGachaFinished shows it with the result.
            gachaPrefabIns = Instantiate(GachaPrefab);

            gachaPrefabIns.SetActive(false);

            gachaPrefabIns.name = "Gacha";
            gachaPrefabIns.transform.SetParent(GachaParent.transform, false);
        }

        public void OnGachaSkip() {
            // Acts only once the effect exists and ShopManager has returned an id, so skipping
            // before a result is known does nothing.
            if (_gachaStep3Ins != null && !string.IsNullOrEmpty(gachaPenguin)) {
                _gachaStep3Ins.GetComponent<Animator>().SetTrigger("Skip");
                GameManager.Instance.GameStatus = GameStauts.SHOP;
            }
        }

        private void OnGachaFinished() {
            Physics.gravity = initGravity;
            GachaStep3Panel.SetActive(false);
            GachaStep4.SetActive(true);
            // Result screen: restores gravity, shows step 4 and the result model, then unlocks the
            // character and refreshes the count.
            gachaPrefabIns.SetActive(true);

            ShopManager.Instance.UnlockPenguin(gachaPenguin);
            RefreshCount();
            GameManager.Instance.GameStatus = GameStauts.SHOP;

            // Try-again is offered only while some gacha characters remain locked and this draw
            // was not already a retry.
            if (GameManager.Instance.GameData.unlockedGachaCharacters == DataManager.Instance.GachaPenguinsCount) {
                TryAgainGO.SetActive(false);
            } else {
                TryAgainGO.SetActive(true);
            }

            if (retryGacha) {
                TryAgainGO.SetActive(false);
            }
        }

        public void StopGachaSound() {
            if (_gachaStep3Ins != null) {
                CDebug.Log("StopGachaSound");
                _gachaStep3Ins.GetComponent<GachaEffectManager>().StopFinishSound();
            }
        }

        /// <summary>
        /// Removes the objects of the shown result and takes the drawn character away through
        /// ShopManager, then redraws with the same id as a retry, which costs no gems.
        /// </summary>
        public void OnPenguinRetry() {
            retryGacha = true;
            GachaStep4.SetActive(false);
            Destroy(gachaPrefabIns);
            Destroy(_gachaStep3Ins);
            StopADChangeButton();
            ShopManager.Instance.RemovePenguin(gachaPenguin);
            ShowGachaAnimation(false, true);
        }

        public void OnPenguinBack() {
            AudioManager.Instance.ButtonClick();
            // Does nothing unless step 4 is showing.
            DestoryGacha();
            if (GameManager.Instance.GameData.unlockedGachaCharacters == DataManager.Instance.GachaPenguinsCount) {
                GachaButton.SetActive(false);
            }
            GachaStep1.SetActive(true);
            ChangeButtonImage();
            CharacterController.Instance.ShowPenguin();
            CharacterController.Instance.InitList();
        }

        private void DestoryGacha() {
            // The step 4 check lets this run from any exit without destroying objects when no
            // result is on screen.
            if (GachaStep4.activeSelf) {
                CDebug.Log("DestoryGacha");
                StopADChangeButton();
                GachaStep4.SetActive(false);
                Destroy(gachaPrefabIns);
                Destroy(_gachaStep3Ins);
            }
        }

        public void OnPenguinsOut() {
            // Read before anything else changes state; GAME_OVER returns to the game over screen,
            // and any other status returns to main with rebuilt bottles.
            bool isGameOver = prevPenguinsStatus == GameStauts.GAME_OVER;

            AudioManager.Instance.ButtonClick();
            CharacterController.Instance.HidePenguin();
            DestoryGacha();
            if (isGameOver) {
                UIController.Instance.HidePenguins(HideType.GAMEOVER);
                GameManager.Instance.MoveFloor(false);
                GameManager.Instance.GameStatus = GameStauts.GAME_OVER;
            } else {
                UIController.Instance.HidePenguins(HideType.MAIN);
                BottleManager.Instance.Init();
                BottleManager.Instance.Create();
            }
        }

        public void OnPlayFromGacha(bool fromGacha) {
            bool isGameOver = prevPenguinsStatus == GameStauts.GAME_OVER;
            DestoryGacha();

            UIController.Instance.HidePenguins(HideType.NONE);

            // Selects the drawn character only when play was pressed from a result and a draw
            // exists.
            if (fromGacha && gachaPenguin != null) {
                GameManager.Instance.OnSelectPenguin(gachaPenguin);
            }

            CharacterController.Instance.HidePenguin();

            // After a game over, the game restarts through OnRetry; otherwise bottles are rebuilt
            // and a new game starts.
            if (isGameOver) {
                GameManager.Instance.OnRetry();
            } else {
                BottleManager.Instance.Init();
                BottleManager.Instance.Create();
                AudioManager.Instance.ButtonClick();
                GameManager.Instance.StartGame();
            }
        }

        public void ChangeButtonImage() {
            GachaButton.GetComponent<ButtonEffect>().Show(false);
            // With coupons, the sprite is left to ChangeImage, which alternates it; without them,
            // the button is fixed to sprites 0 and 1.
            if (GameManager.Instance.GameData.cupponCount > 0) {
            } else {
                // Change 1 penguin image
                GachaButton.GetComponent<UnityEngine.UI.Image>().sprite = ButtonSprites[0];
                var btnImage = GachaButton.GetComponent<UnityEngine.UI.Button>();
                var spriteState = btnImage.spriteState;
                spriteState.pressedSprite = ButtonSprites[1];
                btnImage.spriteState = spriteState;
            }
        }

        private void StopChangeButton() {
            if (gachaButtonCoroutine != null) {
                StopCoroutine(gachaButtonCoroutine);
            }
        }

        /// <summary>
        /// Toggles between 0 and 1 on each fade-in of the egg button.
        /// </summary>
        private int lastIndex = 0;

        private void ChangeAdButtonImage() {
        }

        private void StopADChangeButton() {
            if (adButtonCoroutine != null) {
                StopCoroutine(adButtonCoroutine);
            }
        }

        /// <summary>
        /// Runs on every onFadeIn of the egg button, but only with coupons and while this object is
        /// active. If lastIndex goes from 0 to 1, index is 2, which uses sprites 2 and 3; the next
        /// call uses 0 and 1. ButtonSprites therefore needs at least four entries.
        /// </summary>
        private void ChangeImage() {
            if (GameManager.Instance.GameData.cupponCount > 0) {
                UnityEngine.UI.Image targetImage = GachaButton.GetComponent<UnityEngine.UI.Image>();
                UnityEngine.UI.Button btn = targetImage.GetComponent<UnityEngine.UI.Button>();
                UnityEngine.UI.SpriteState btnState = btn.spriteState;
                if (gameObject.activeSelf) {
                    lastIndex++;
                    lastIndex %= 2;

                    int index = (lastIndex % 2) * 2;
                    targetImage.sprite = ButtonSprites[index];
                    btnState.pressedSprite = ButtonSprites[index + 1];
                    btn.spriteState = btnState;
                }
            }
        }
    }
}
