/*
 * Drives a single-scene jump game as one singleton: it loads saved data, builds the character and
 * board, runs each round, and handles ads, purchases, sharing, rating prompts and achievement
 * reports. Awake subscribes to purchase events and loads data. Start builds the character, resets
 * the board, shows the menu and applies pending rewards. A round runs InitGame, then StartGame,
 * then ReadyJump, which charges power every fixed step until input code stops it and calls
 * StartJump, and ends in SetGameOver. Most progress lives in the shared GameData object, which is
 * changed here and then written through DataManager.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Firebase.Messaging;
using PaperPlaneTools;
using PathologicalGames;
using Snow.User;
using Snow.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TapticPlugin;
using UnityEngine;

namespace Snow.Main
{
    public class GameManager : Singleton<GameManager> {
        /// <summary>
        /// Holder for the visible character model. InstantiateChar swaps the model under it and
        /// registers the holder, not the model, as BottleManager.CurrentChar.
        /// </summary>
        [SerializeField]
        public Transform PenguinParent;

        /// <summary>
        /// Prefab that InitFloor instantiates once into currentFloor and then reuses every round.
        /// </summary>
        [SerializeField]
        public GameObject Floor;

        /// <summary>
        /// Local scale given to each new model placed under PenguinParent.
        /// </summary>
        [SerializeField]
        public Vector3 innerPenguinScale = new Vector3(0.05f, 0.05f, 0.05f);

        [SerializeField]
        public Vector3 innerPenguinPosition = new Vector3(0, 0, 0);

        [SerializeField]
        public int GemPerPenguin = 100;

        /// <summary>
        /// Color strings parsed by ColorConverter. SetFloorColor picks a random index into this
        /// array, so it must not be empty.
        /// </summary>
        [SerializeField]
        public string[] FloorColor;

        /// <summary>
        /// Read with the same index chosen for FloorColor, so it needs at least as many entries as
        /// FloorColor.
        /// </summary>
        [SerializeField]
        public string[] GradationColor;

        [SerializeField]
        private GameObject PanelFishEffect;

        /// <summary>
        /// Prefab carrying a CurvedLineRenderer. CheckTutorial instantiates it once as the tutorial
        /// jump guide.
        /// </summary>
        [SerializeField]
        private GameObject tutorialLine;

        [SerializeField]
        private GameObject curvedLinePoint;

        /// <summary>
        /// Stays null until the first tutorial charge step, which spawns the line and its three
        /// pooled points. Later steps only move those points.
        /// </summary>
        private GameObject _tutorialLineGo;

        /// <summary>
        /// Index last picked by SetFloorColor. GetGradationColor reuses it so the gradation matches
        /// the floor.
        /// </summary>
        private int _colorIndex = 0;

        /// <summary>
        /// Master switch for interstitial, banner and reward ads. Pro players are also excluded
        /// wherever ads are requested.
        /// </summary>
        public bool EnableAds = false;

        public bool EnableFensaroAds = false;

        public GameObject PerfectSpot;

        public GameData GameData;

        /// <summary>
        /// Added to BottleManager.JumpPower once per fixed step while charging. At 0.1, thirty
        /// steps add 3.0.
        /// </summary>
        public float PowerPerFixedUpdate = 0.1f;

        /// <summary>
        /// Seconds the quick window stays open after StartQuickTimer. Update counts _quickSum down
        /// from this value.
        /// </summary>
        public float QuickTimer = 0.5f;

        private string _devKey = "YOUR_APPSFLYER_DEV_KEY";

        private IAPManager _iapManager;

        /// <summary>
        /// While true, Update subtracts frame time from _quickSum. ReadyJump clears it, which
        /// freezes QuickActive for the charge.
        /// </summary>
        private bool _runTimer = false;

        private float _quickSum = 0;

        /// <summary>
        /// Round phase. Code here moves it through MAIN_MENU, PLAYING or TUTORIAL, WAITING and
        /// GAME_OVER.
        /// </summary>
        private GameStauts _gameStatus = GameStauts.MAIN_MENU;

        private int _boxCount = 0;

        private GameObject currentFloor;

        /// <summary>
        /// Per-round counts that StartGame resets and SetGameOver sends to StatApiHandler.
        /// </summary>
        private int _perfectCount = 0;

        private int _quickCount = 0;

        /// <summary>
        /// Score at the moment the player continued via a reward ad. Zero means no continue this
        /// round.
        /// </summary>
        private int _continuePoint = 0;

        /// <summary>
        /// Bezier-style control points for the tutorial guide: index 0 is the jump start, 1 is the
        /// raised midpoint, 2 is the predicted landing.
        /// </summary>
        private Vector3[] curveList = new Vector3[3];

        private GameObject[] pointGoList = new GameObject[3];

        /// <summary>
        /// Set only when the player starts a pro purchase, so a failure popup appears for that
        /// attempt and not for other failed callbacks.
        /// </summary>
        private bool waitForPurchase = false;

        /// <summary>
        /// Latched the first time ShowAds takes the alternate ad branch. The shown code never
        /// resets it.
        /// </summary>
        private bool _showFensaroAd = false;

        /// <summary>
        /// Latched when the first-reward game over runs, so the welcome check in SetGameOver
        /// happens once per session.
        /// </summary>
        private bool _showFirstBonus = false;

        /// <summary>
        /// Created in Awake only while the tutorial is unfinished, so GetTutoralSprite returns null
        /// once it is done.
        /// </summary>
        private TutoralManager _tutoralManager;

        [HideInInspector]
        public bool SkipTutorial = false;

        /// <summary>
        /// Counts rounds started outside the tutorial in this session. InitGame preloads an
        /// interstitial once it reaches 2, that is, from the third InitGame after two played
        /// rounds.
        /// </summary>
        private ObscuredInt playCount = 0;

        private bool firstGame;

        /// <summary>
        /// Zero while the first tutorial jump is still pending. CheckTutorialJump increments it on
        /// each accepted tutorial jump.
        /// </summary>
        public int TutorialCount = 0;

        /// <summary>
        /// Read once in Awake. It gates haptics in ReadyJump and the vibration toggle.
        /// </summary>
        public bool SupportTaptic { get; private set; }

        public ObscuredInt GemPerGame { get; set; }

        /// <summary>
        /// True from StartQuickTimer until Update's countdown drops below zero.
        /// </summary>
        public bool QuickActive { get; private set; }

        public bool ContinuePlay { get; private set; }

        /// <summary>
        /// Set by StartJump and cleared by SetGameOver.
        /// </summary>
        public bool IsJumping { get; set; }

        /// <summary>
        /// Guards ReadyJump so a second charge loop cannot start while one is running. StartJump
        /// and InitGame clear it.
        /// </summary>
        public bool IsReady { get; set; }


        public GameStauts GameStatus {
            get { return _gameStatus; }
            set { _gameStatus = value; }
        }

        public int Score { get; set; }


        public int BoxCount {
            get { return _boxCount; }
            set { _boxCount = value; }
        }

        public int QuickCount {
            get { return _quickCount; }
            set { _quickCount = value; }
        }

        /// <summary>
        /// Calls base.Awake first so the singleton is registered before anything else runs.
        /// Purchase events are subscribed before any purchase can be made. GameData.FinishTutorial
        /// is read only after DataManager.InitGameData has run.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            _iapManager = new IAPManager();
            _iapManager.OnPurchased += OnPremiumPurchased;
            _iapManager.onProPurchaseStart += OnProPurchaseStarted;
            _iapManager.onCupponPurchaseStart += OnCupponPurchaseStarted;
            _iapManager.OnTicketPurchased += OnTicketPurchased;

            Application.targetFrameRate = 60;

            SupportTaptic = TapticManager.IsSupport();

            DataManager.Instance.InitGameData();

            if (!GameData.FinishTutorial) {
                _tutoralManager = new TutoralManager();
                _tutoralManager.Init();
            }
        }

        /// <summary>
        /// Builds the model before InitGame so the board is reset with the chosen character in
        /// place, then shows the menu at once.
        /// </summary>
        void Start() {
            InstantiateChar();
            InitGame();
            StartCoroutine(UIController.Instance.ShowMainMenu(0f));
            // The daily bonus flag is cleared after showing, so the popup appears once per grant.
            if (DataManager.Instance.InGameData.dailyReward) {
                UIController.Instance.ShowDailyBouns();
                DataManager.Instance.InGameData.dailyReward = false;
            }

            // Moves the pending reward into the gem total and zeroes it before saving, so the same
            // reward is not added on a later Start.
            if (DataManager.Instance.InGameData.fishReward > 0) {
                GameData.gemCount += (int)DataManager.Instance.InGameData.fishReward;
                DataManager.Instance.InGameData.fishReward = 0;
                DataManager.Instance.UpdateGemCount(GameData.gemCount);
            }

            ShowBanner();

            InitRate();

            CheckCharacterAchievement();

            // Starts AppsFlyer tracking with debug off. Its callbacks go to the object named in
            // the init call.
            AppsFlyer.setIsDebug(false);
            AppsFlyer.setAppsFlyerKey(_devKey);
            AppsFlyer.setAppID("io.example.jumping");
            AppsFlyer.init(_devKey, "AppsFlyerTrackerCallbacks");
        }

        /// <summary>
        /// Recolors the floor whenever the box count is a multiple of 50, including zero. For
        /// example, counts 50 and 100 recolor but 49 does not.
        /// </summary>
        public void CheckFloor() {
            if(_boxCount % 50 == 0) {
                SetFloorColor();
            }
        }

        /// <summary>
        /// The new model is created before the old one is removed. The old child is detached before
        /// Destroy because Destroy only takes effect at the end of the frame; detaching leaves the
        /// new model as the holder's only child right away. Only child 0 is removed.
        /// </summary>
        private void InstantiateChar() {
            Transform penguinTr = Instantiate(BottleManager.Instance.GetPenguinGO(GameData.activeCharacter)).transform;
            if (penguinTr != null) {
                if (PenguinParent.transform.childCount > 0) {
                    Transform tr = PenguinParent.transform.GetChild(0);
                    tr.parent = null;
                    Destroy(tr.gameObject);
                }
                // Material is applied before reparenting, and the local position, scale and
                // rotation are then reset relative to the holder.
                BottleManager.Instance.ApplyMaterial(penguinTr.gameObject, GameData.activeCharacter);
                penguinTr.parent = PenguinParent;
                penguinTr.localPosition = innerPenguinPosition;
                penguinTr.localScale = innerPenguinScale;
                penguinTr.localEulerAngles = Vector3.zero;
                BottleManager.Instance.CurrentChar = PenguinParent.gameObject;
            }
        }

        /// <summary>
        /// Rebuilds the board in dependency order: clear blocks and pooled environment objects,
        /// place the floor, create the first block, pick a direction, create the next block, then
        /// reset the bottle and camera. MoveFloor runs last because it reads the current and next
        /// block positions.
        /// </summary>
        public void InitGame() {
            Score = 0;
            _boxCount = 0;
            BlockGenerator.Instance.DeleteAll();
            PoolManager.Pools[Constants.ENVIRONMENT].DespawnAll();
            InitFloor();
            BlockGenerator.Instance.CreateFirstBlock();
            BlockGenerator.Instance.ChangeDirection();
            BlockGenerator.Instance.CreateNewBlock();
            BottleManager.Instance.Init();
            BottleManager.Instance.Create();
            CameraManager.Instance.MoveCamera(true);
            MoveFloor(false);

            // Preloads an interstitial only after two played rounds, so early rounds never request
            // one.
            if(EnableAds) {
                if (playCount >= 2) {
                    AdsManager.Instance.RequestInterstitial();
                }
            }

            // Cleared so the next ReadyJump is allowed to start charging.
            IsReady = false;

            GameData.newRecordBonus = false;
        }

        /// <summary>
        /// Creates the floor instance only once. Each call moves it back to the origin and picks a
        /// new color.
        /// </summary>
        private void InitFloor() {
            if(Floor != null && currentFloor == null) {
                currentFloor = Instantiate(Floor);
            }

            if(currentFloor != null) {
                currentFloor.transform.position = Vector3.zero;
                SetFloorColor();
            }
        }

        /// <summary>
        /// Random.Range with int bounds excludes the upper bound, so the index runs from 0 to
        /// Length - 1. Each call can repeat the previous color.
        /// </summary>
        private void SetFloorColor() {
            if (currentFloor != null) {
                int colorIndex = UnityEngine.Random.Range(0, FloorColor.Length);
                _colorIndex = colorIndex;
                currentFloor.GetComponent<Renderer>().material.color = ColorConverter.ToColor(FloorColor[_colorIndex]);
            }
        }

        /// <summary>
        /// Returns the floor color with alpha forced to 1, or blue when no floor exists yet.
        /// </summary>
        public Color GetCurrentColor() {
            if(currentFloor != null) {
                Color tmpcolor = currentFloor.GetComponent<Renderer>().material.color;
                tmpcolor.a = 1.0f;
                return tmpcolor;
            }

            return Color.blue;
        }

        /// <summary>
        /// Uses the index of the last floor color pick. Returns blue when no floor exists.
        /// </summary>
        public Color GetGradationColor() {
            if(currentFloor != null) {
                return ColorConverter.ToColor(GradationColor[_colorIndex]);
            }

            return Color.blue;
        }

        /// <summary>
        /// Charge coroutine with no exit of its own. The caller must StopCoroutine it and then call
        /// StartJump, as AutoJump does. The IsReady guard makes a second start a no-op until
        /// StartJump or InitGame clears the flag.
        /// </summary>
        public IEnumerator ReadyJump() {
            if (IsReady) {
                yield break;
            }
            AudioManager.Instance.PrepareJump();
            BottleManager.Instance.ReadyJump();
            BlockGenerator.Instance.ReadyJump();

            // Stops the quick countdown so QuickActive keeps its current value for the whole
            // charge.
            StopQuickTimer();

            IsReady = true;

            if (SupportTaptic && GameData.enableVib) {
                TapticManager.Impact(ImpactFeedback.Light);
            }

            // Adds power once per fixed step regardless of frame rate. During the tutorial it also
            // redraws the predicted path each step.
            while (true) {
                BottleManager.Instance.JumpPower += PowerPerFixedUpdate;
                if(GameStatus == GameStauts.TUTORIAL) {
                    CheckTutorial();
                }
                yield return new WaitForFixedUpdate();
            }
        }

        /// <summary>
        /// Kills the tweens registered under these ids so they stop driving the player and block
        /// transforms before the jump moves them. IsReady is cleared so the next charge can start.
        /// </summary>
        public void StartJump() {
            DOTween.Kill("PlayerScale");
            DOTween.Kill("MoveDown");
            DOTween.Kill("ScaleBlock");
            DOTween.Kill("MoveBlock");

            HidePerfectSpot();
            IsJumping = true;
            IsReady = false;
            AudioManager.Instance.Jumping();
            BottleManager.Instance.StartJump();
            BlockGenerator.Instance.StartJump();
        }

        /// <summary>
        /// Kills the same tweens as StartJump, without starting a jump or changing any flags.
        /// </summary>
        public void PauseJump() {
            DOTween.Kill("PlayerScale");
            DOTween.Kill("MoveDown");
            DOTween.Kill("ScaleBlock");
            DOTween.Kill("MoveBlock");
        }

        /// <summary>
        /// The tutorial branch skips the score display and does not count toward playCount, but
        /// roundsPlayed still increases and is saved in both branches.
        /// </summary>
        public void StartGame() {
            AudioManager.Instance.GameStart();
            _gameStatus = GameStauts.PLAYING;
            UIController.Instance.HideMainMenu();
            UIController.Instance.HideGemPanel();
            
            if (GameData.FinishTutorial || SkipTutorial) {
                ScoreController.instance.UpdateScore();
                StartCoroutine(UIController.Instance.ShowScore());
                playCount++;
            } else {
                ShowTutorial();
            }

            GameData.roundsPlayed++;
            DataManager.Instance.UpdateRoundsPlayed(GameData.roundsPlayed);
            // Per-round stats and the quick window are reset here, not in InitGame, so they cover
            // exactly one started round.
            ContinuePlay = false;
            GemPerGame = 0;
            _perfectCount = 0;
            _quickCount = 0;
            _continuePoint = 0;
            QuickActive = false;

            HideBanner();
        }

        /// <summary>
        /// Measures the horizontal distance from the bottle to the next block's center.
        /// </summary>
        public void StartAuto() {
            Vector3 centerPosition = BottleManager.Instance.transform.position;
            Vector3 nextPosition = BlockGenerator.Instance.NextPosition;

            // Flattening y to the target height makes the distance purely horizontal.
            centerPosition.y = nextPosition.y;

            float distance = (nextPosition - centerPosition).magnitude;

            // Converts the distance into a count of charge steps. For example, distance 3.0
            // divided by 0.1 power per step gives 30 steps.
            float error = distance / PowerPerFixedUpdate;
        }

        /// <summary>
        /// Charges for a fixed number of physics steps and then jumps, giving JumpPower about count
        /// times PowerPerFixedUpdate. A fractional count rounds up: 29.5 runs 30 steps.
        /// </summary>
        IEnumerator AutoJump(float count) {
            IEnumerator routine = ReadyJump();
            StartCoroutine(routine);
            var delay = new WaitForFixedUpdate();
            int ct = 0;
            while (ct < count) {
                yield return delay;
                ct++;
            }
            StopCoroutine(routine);
            StartJump();
        }

        /// <summary>
        /// Pro players earn 2 per pickup instead of 1. Each pickup is saved at once.
        /// </summary>
        public void IncreaseGem() {
            if (GameData.proVersion) {
                GameData.gemCount += 2;
            } else {
                GameData.gemCount += 1;
            }

            DataManager.Instance.UpdateGemCount(GameData.gemCount);
        }

        /// <summary>
        /// Centers the floor in x and z halfway between the current and next block, at y 0. For
        /// example, blocks at (0,0,0) and (4,0,2) put the floor at (2,0,1). The shop flag puts it
        /// at the origin instead.
        /// </summary>
        public void MoveFloor(bool shop = false) {
            if(currentFloor != null) {
                Vector3 centerPosition = shop ? Vector3.zero : 
                    (BlockGenerator.Instance.NextPosition + BlockGenerator.Instance.CurrentPositon) / 2;
                currentFloor.transform.position = new Vector3(centerPosition.x, 0, centerPosition.z);
            }
        }

        /// <summary>
        /// Same reset and start sequence as the first round, with the game over screen hidden
        /// first.
        /// </summary>
        public void OnRetry() {
            AudioManager.Instance.ButtonClick();

            UIController.Instance.HideGameOver();
            InitGame();
            StartGame();
        }

        /// <summary>
        /// Spawns the gem prefab from the environment pool. InitGame despawns these with the rest
        /// of the pool.
        /// </summary>
        public void MakeEgg(Vector3 position) {
            Transform gemTransform = PoolManager.Pools[Constants.ENVIRONMENT].prefabs[Constants.GEM];
            PoolManager.Pools[Constants.ENVIRONMENT].Spawn(gemTransform, position, Quaternion.identity);
        }

        /// <summary>
        /// Returns the object to the environment pool, so it must have been spawned from that pool.
        /// </summary>
        public void DestoryGem(GameObject gameObject) {
            PoolManager.Pools[Constants.ENVIRONMENT].Despawn(gameObject.transform);
        }

        /// <summary>
        /// Counts the quick window down by frame time. At 60 fps a 0.5 s window closes after about
        /// 30 frames. _runTimer stays true after expiry, so the value keeps falling until the next
        /// StartQuickTimer.
        /// </summary>
        void Update() {
            if (_runTimer) {
                _quickSum -= Time.deltaTime;
                if (_quickSum < 0f) {
                    QuickActive = false;
                }
            }
        }

        /// <summary>
        /// The first-reward flag takes priority over the rate prompt and ads: on that game over
        /// neither a rate prompt nor an ad is shown. If the flag is seen again after
        /// _showFirstBonus is set, the method returns here, before the status, high score and
        /// reports below.
        /// </summary>
        public void SetGameOver() {
            if (GameData.firstFishReward) {
                GameData.firstFishReward = false;
                DataManager.Instance.UpdateFirstFishReward(0, false);
                if (_showFirstBonus) {
                    return;
                }
                _showFirstBonus = true;
                // The welcome screen is only offered while some gacha characters are still locked.
                if(GameData.unlockedGachaCharacters != DataManager.Instance.GachaPenguinsCount) {
                    UIController.Instance.ShowWelcome();
                }

            } else if (CheckRateCondition()) {
                ShowPreRate(() => {
                    DataManager.Instance.UpdateShowRate(true);
                }, ShowAds);
            } else {
                ShowAds();
            }
            _gameStatus = GameStauts.GAME_OVER;
            IsJumping = false;
            // Both branches pass the high score read before any update, so the screen gets the old
            // best. For example, best 40 and score 55 sends 40 to the UI and saves 55.
            if (GameData.highScore < Score) {
                StartCoroutine(UIController.Instance.ShowGameOver(false, true, GameData.highScore));
                GameData.highScore = Score;
                DataManager.Instance.UpdateHighScore(GameData.highScore);
            } else {
                StartCoroutine(UIController.Instance.ShowGameOver(false, true, GameData.highScore));
            }
            CheckAchievement();
            SocialLogin.Instance.ReportScore(Score);
            // Sends the round's stats, with the box count reduced by one.
            StatApiHandler.PlayInfo(Score, BlockGenerator.Instance.BoxCount - 1, GemPerGame, _quickCount, _perfectCount, _continuePoint, ContinuePlay);
        }

        /// <summary>
        /// Pro players never see ads. The Fensaro ad plays at most once per session. After that, a
        /// game over that would pick it returns without falling back to the interstitial.
        /// </summary>
        private void ShowAds() {
            if (GameData.proVersion) {
                return;
            }

            if (EnableFensaroAds && FensaroAdManager.Instance.PlayFensaRoAd) {
                if (_showFensaroAd) {
                    return;
                }
                // The banner is hidden before the full-screen ad starts.
                HideBanner();

                _showFensaroAd = true;
                FensaroAdManager.Instance.ShowAd();
            } else if (EnableAds) {
                AdsManager.Instance.ShowInterstitial();
            }
        }

        /// <summary>
        /// Saves the current total without changing it. The overload below adds a delta first, and
        /// a negative delta spends gems.
        /// </summary>
        public void UpdateGemCount() {
            DataManager.Instance.UpdateGemCount(GameData.gemCount);
        }

        public void UpdateGemCount(int gemCount) {
            GameData.gemCount += gemCount;
            DataManager.Instance.UpdateGemCount(GameData.gemCount);
        }

        /// <summary>
        /// WAITING holds the round paused while the continue offer is visible. The banner is shown
        /// again here and hidden once the continue reward is watched.
        /// </summary>
        public void ShowContinue() {
            _gameStatus = GameStauts.WAITING;
            StartCoroutine(UIController.Instance.ShowContinue());
            ShowBanner();
        }

        /// <summary>
        /// Requests a reward ad under the try-again reward id after stopping the gacha sound.
        /// </summary>
        public void OnTryAgainClick() {
            AudioManager.Instance.ButtonClick();
            PenguinListUI.Instance.StopGachaSound();
            AdsManager.Instance.ShowReward(Constants.TRYAGAIN_REWARD);
        }

        /// <summary>
        /// Places the spot marker just above the next block's top face. For example, block center y
        /// 0 and half height 0.5 give y 0.501. It grows to 0.1 over 0.4 s, and HidePerfectSpot
        /// shrinks it when the jump starts.
        /// </summary>
        public void ShowPerfect(int perfectCount) {
            UIController.Instance.ShowPerfectText();
            _perfectCount++;
            if (PerfectSpot != null) {
                Vector3 spawnPosition = BlockGenerator.Instance.NextPosition;
                spawnPosition.y += BlockGenerator.Instance.BlockHalfHeight + 0.001f;
                PerfectSpot.transform.position = spawnPosition;
                PerfectSpot.transform.DOScale(0.1f, 0.4f);
            }
        }

        public void HidePerfectSpot() {
            if(PerfectSpot != null) {
                PerfectSpot.transform.DOScale(0f, 0.2f);
            }
        }

        /// <summary>
        /// Opens the quick window for QuickTimer seconds. ReadyJump stops the countdown, and only a
        /// new StartQuickTimer refills it.
        /// </summary>
        public void StartQuickTimer() {
            _runTimer = true;
            QuickActive = true;
            _quickSum = QuickTimer;
        }

        void StopQuickTimer() {
            _runTimer = false;
        }

        /// <summary>
        /// Modes 0 and 1 pick localized text. Any other mode leaves the text empty, so only the
        /// store links and hashtag are shared. The text is used as a format string with the score
        /// as argument 0.
        /// </summary>
        public void OnShareClick(int mode) {
            AudioManager.Instance.ButtonClick();
            StatApiHandler.ButtonClick("share-" + mode);
            string share = string.Empty;
            if(mode == 0) {
                share = LocalizationManager.instance.GetLocalizedValue("share1");
            }else if(mode == 1) {
                share = LocalizationManager.instance.GetLocalizedValue("share2");
            }
            share = share + "\n" + Constants.ANDROID_ADDRESS;
            share = share + "\n" + Constants.IOS_ADDRESS;
            share = share + "\n" + Constants.HASH_TAG;

            string path = Application.persistentDataPath + "/screenshot.png";
            // Deletes the old screenshot so DelayShare waits for the new capture and does not
            // share last round's image.
            if (File.Exists(path)) {
                File.Delete(path);
            }
            
            // On mobile, Unity writes a relative screenshot path under persistentDataPath, which
            // is the path polled below.
            ScreenCapture.CaptureScreenshot("screenshot.png");
            StartCoroutine(DelayShare(path, string.Format(share, Score)));
        }

        /// <summary>
        /// Polls every 0.05 s until the capture file exists, then opens the native share sheet with
        /// it. It keeps polling for as long as the file is missing.
        /// </summary>
        private IEnumerator DelayShare(string screenShotPath, string text) {
            while(!File.Exists(screenShotPath)) {
                yield return new WaitForSeconds(0.05f);
            }
            NativeShare.Share(text, screenShotPath);
        }

        public void OnShowPremium() {
            if (GameData.proVersion) {
                return;
            }
            StatApiHandler.ButtonClick("premium");
            UIController.Instance.HideMainMenu();
            UIController.Instance.ShowPremium();
        }

        /// <summary>
        /// Players with no login and no earlier purchase get the login popup instead of a purchase.
        /// The purchase is only attempted once the IAP manager reports it is initialized.
        /// </summary>
        public void OnUpgradePro() {
            if (GameData.proVersion) {
                return;
            }

            if(UserDataManager.Instance._userData.loginType == UserDataManager.LoginType.NONE && UserDataManager.Instance._userData.purchase == false) {
                ShowGamecenterPopUp();
                return;
            }

            if(_iapManager.IsInitialized()) {
                waitForPurchase = true;
                _iapManager.PurchasePremium();
            }
        }

        /// <summary>
        /// On Android, button 0 starts the social login before the popup closes. On iOS the popup
        /// only closes, and other platforms leave it open until the cancel callback.
        /// </summary>
        private static void ShowGamecenterPopUp() {
            Debug.LogError($"ShowGameCenterPopUp : {UserDataManager.Instance._userData.loginType}");
            UIController.Instance.ShowPopUp(PopUpType.GAMECENTER, (num) => {
                RuntimePlatform operationSystem = Application.platform;
                if (operationSystem == RuntimePlatform.Android) {
                    if (num == 0) {
                        SocialLogin.Instance.Init();
                    }
                    UIController.Instance.HidePopUp();
                } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                    UIController.Instance.HidePopUp();
                }
            }, UIController.Instance.HidePopUp);
        }

        public void OnRestoreClick() {
            AudioManager.Instance.ButtonClick();
            _iapManager.RestorePurchases();
        }

        public void OnHidePro() {
            AudioManager.Instance.ButtonClick();
            UIController.Instance.HidePremium();
            StartCoroutine(UIController.Instance.ShowMainMenu(0f));
        }

        /// <summary>
        /// Uses the same login gate as OnUpgradePro. Type 0, 1 and 2 map to the small, middle and
        /// large tickets, and any other value falls back to SMALL.
        /// </summary>
        public void OnBuyEggs(int type) {
            if (UserDataManager.Instance._userData.loginType == UserDataManager.LoginType.NONE && UserDataManager.Instance._userData.purchase == false) {
                ShowGamecenterPopUp();
                return;
            }

            EggTicket ticket = EggTicket.SMALL;
            switch (type) {
                case 0:
                    ticket = EggTicket.SMALL;
                    break;
                case 1:
                    ticket = EggTicket.MIDDLE;
                    break;
                case 2:
                    ticket = EggTicket.LARGE;
                    break;
            }

            _iapManager.PurchaseCuppon(ticket);
        }

        /// <summary>
        /// The shop button is re-enabled on both outcomes, undoing OnCupponPurchaseStarted. On
        /// success the ticket count is added and then saved and shown.
        /// </summary>
        public void OnTicketPurchased(bool success, ObscuredInt ticketCount) {
            ShopUI.Instance.EnablePurchaseButton();
            if (!success) {
                UIController.Instance.ShowPopUp(PopUpType.PUR_FAIL, (num) => {
                    UIController.Instance.HidePopUp();
                }, UIController.Instance.HidePopUp);
                return;
            }
            
            GameData.cupponCount += ticketCount;
            UpdateCupponCount();
        }

        /// <summary>
        /// On success, pro status is saved, ads are torn down and the premium buttons are disabled.
        /// tryToPurchase chooses between closing the premium screen with an effect and only
        /// refreshing the upgrade UI.
        /// </summary>
        private void OnPremiumPurchased(bool result, string id, bool tryToPurchase) {

            if (result) {
                GameData.proVersion = true;
                DataManager.Instance.UpdateProVersion(true);
                AdsManager.Instance.DestoryAll();
                UIController.Instance.DisablePremiumButtons();
                if (tryToPurchase) {
                    UIController.Instance.HidePremium();
                    StartCoroutine(UIController.Instance.ShowMainMenu(0f));
                    UIController.Instance.ShowPremiumEffect();
                } else {
                    UIController.Instance.SetUpgrade();
                }

                // The character tied to the product id is granted once and put at the front of the
                // owned list. It counts toward specialPenguinCount, so character achievements are
                // checked again.
                if (!CharacterController.Instance.HasCharacter(id)) {
                    GameData.ownCharacterList.Insert(0, id);
                    GameData.specialPenguinCount++;

                    UpdateCharacters();
                    DataManager.Instance.UpdateSpecialCount(GameData.specialPenguinCount);
                    CheckCharacterAchievement();
                }
                
                
            } else {
                // Buttons come back on failure. The popup only appears if OnUpgradePro started
                // this attempt, and the flag is cleared so it appears once.
                UIController.Instance.EnablePremiumButtons();
                if (waitForPurchase) {
                    waitForPurchase = false;
                    UIController.Instance.ShowPopUp(PopUpType.PUR_FAIL, (num) => {
                        UIController.Instance.HidePopUp();
                    }, UIController.Instance.HidePopUp);
                }
            }
        }

        /// <summary>
        /// Premium buttons stay disabled from purchase start until OnPremiumPurchased re-enables
        /// them on failure.
        /// </summary>
        private void OnProPurchaseStarted() {
            UIController.Instance.DisablePremiumButtons();
        }

        private void OnCupponPurchaseStarted() {
            ShopUI.Instance.DisablePurchaseButton();
        }

        /// <summary>
        /// Banners are only requested for non-pro players with ads enabled.
        /// </summary>
        public void ShowBanner() {
            if (EnableAds && !GameData.proVersion) {
                AdsManager.Instance.RequestBanner();
            }
        }

        private void HideBanner() {
            AdsManager.Instance.HideBanner();
            UIController.Instance.SetBannerHeight(true);
        }

        /// <summary>
        /// Passes the clicked object to the ads manager along with the gem reward id.
        /// </summary>
        public void OnClickReward(GameObject gameObject) {
            AudioManager.Instance.ButtonClick();
            if (EnableAds) {
                string type = gameObject.tag;
                AdsManager.Instance.ShowReward(Constants.GEM_REWARD, null, gameObject);
            }
        }

        public void OnSoundClick() {
            GameData.enableSound = !GameData.enableSound;
            UIController.Instance.ChangeSound();
            DataManager.Instance.UpdateSoundSetting(GameData.enableSound);
        }

        /// <summary>
        /// Does nothing on devices without haptic support, so the saved setting cannot change
        /// there.
        /// </summary>
        public void OnVibrationClick() {
            if (!SupportTaptic) {
                return;
            }

            GameData.enableVib = !GameData.enableVib;
            UIController.Instance.ChangeVib();
            DataManager.Instance.UpdateVibrationSetting(GameData.enableVib);
        }

        /// <summary>
        /// Returns to the menu without starting a round. The menu appears after a 0.1 s delay.
        /// </summary>
        public void OnHomeClick() {
            AudioManager.Instance.ButtonClick();
            _gameStatus = GameStauts.MAIN_MENU;
            UIController.Instance.HideGameOver();
            UIController.Instance.HidePenguins(HideType.NONE);
            InitGame();
            StartCoroutine(UIController.Instance.ShowMainMenu(0.1f));
        }

        /// <summary>
        /// Opens the store page for Android or iOS only. Other platforms do nothing.
        /// </summary>
        public void OnRateClick() {
            StatApiHandler.ButtonClick("rate");
            RuntimePlatform operationSystem = Application.platform;
            if (operationSystem == RuntimePlatform.Android) {
                Application.OpenURL("market://details?id=io.example.jumping");
            } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                Application.OpenURL("https://itunes.apple.com/app/idYOUR_IOS_APP_ID");
            }
        }

        public void OnRankClick() {
            StatApiHandler.ButtonClick("rank");
            SocialLogin.Instance.ShowLeaderBoard();
        }

        public void OnTrophyClick() {
            StatApiHandler.ButtonClick("trophy");
            SocialLogin.Instance.ShowAchievements();
        }

        public void OnPenguinsClick(bool fromWelcome) {
            StatApiHandler.ButtonClick("list");
            UIController.Instance.ShowPenguins(fromWelcome);
        }

        /// <summary>
        /// Ignores the already active id and ids the player does not own. Otherwise it saves the
        /// choice and rebuilds the model.
        /// </summary>
        public void OnSelectPenguin(string id) {
            if(id == GameData.activeCharacter) {
                return;
            }
            if (!CharacterController.Instance.HasCharacter(id)) {
                return;
            }
            AudioManager.Instance.ButtonClick();

            GameData.activeCharacter = id;
            CharacterController.Instance.SetActive(id);
            DataManager.Instance.UpdateActiveCharacterIndex(GameData.activeCharacter);
            InstantiateChar();
        }

        public void OnGemRewardWatched(ObscuredInt gemAmount) {
            GameData.gemCount += gemAmount;
            DataManager.Instance.UpdateGemCount(GameData.gemCount);
        }

        /// <summary>
        /// Records the score at the continue point for the stats, then resumes the bottle and hides
        /// the banner.
        /// </summary>
        public void OnContinueRewardWatched() {
            UIController.Instance.HideContinue();
            ContinuePlay = true;
            _continuePoint = Score;
            BottleManager.Instance.Continue();
            HideBanner();
        }

        public void OnTryAgainRewardWatched() {
            CDebug.Log("OnTryAgainRewardWatched");
            PenguinListUI.Instance.OnPenguinRetry();
        }

        public void UpdateCharacters() {
            DataManager.Instance.UpdateCharacterList();
        }

        public void UpdateCharacterCount() {
            DataManager.Instance.UpdateUnlockedCount(GameData.unlockedGachaCharacters);
        }

        public void UpdateCupponCount() {
            DataManager.Instance.UpdateCupponCount(GameData.cupponCount);
            GemUI.Instance.SetEggCount(GameData.cupponCount);
        }

        /// <summary>
        /// Thresholds add up: each one reached is reported at every game over. For example, score
        /// 120 reports 25, 50 and 100. Only Android and iOS report.
        /// </summary>
        void CheckAchievement() {
            RuntimePlatform operationSystem = Application.platform;

            if (Score >= 25) {
                if (operationSystem == RuntimePlatform.Android) {
                    SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_25_POINTS");
                } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                    SocialLogin.Instance.ReportProgress("25points");
                }
            }

            if (Score >= 50) {
                if (operationSystem == RuntimePlatform.Android) {
                    SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_50_POINTS");
                } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                    SocialLogin.Instance.ReportProgress("50points");
                }
            }

            if (Score >= 100) {
                if (operationSystem == RuntimePlatform.Android) {
                    SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_100_POINTS");
                } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                    SocialLogin.Instance.ReportProgress("100points");
                }
            }

            if (Score >= 200) {
                if (operationSystem == RuntimePlatform.Android) {
                    SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_200_POINTS");
                } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                    SocialLogin.Instance.ReportProgress("200points");
                }
            }

            if (Score >= 500) {
                if (operationSystem == RuntimePlatform.Android) {
                    SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_500_POINTS");
                } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                    SocialLogin.Instance.ReportProgress("500points");
                }
            }

            if (Score >= 1000) {
                if (operationSystem == RuntimePlatform.Android) {
                    SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_1000_POINTS");
                } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                    SocialLogin.Instance.ReportProgress("1000points");
                }
            }

            if (GameData.roundsPlayed >= 10) {
                if (operationSystem == RuntimePlatform.Android) {
                    SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_10_ROUNDS");
                } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                    SocialLogin.Instance.ReportProgress("10rounds");
                }
            }

            if (GameData.roundsPlayed >= 50) {
                if (operationSystem == RuntimePlatform.Android) {
                    SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_50_ROUNDS");
                } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                    SocialLogin.Instance.ReportProgress("50rounds");
                }
            }

            if (GameData.roundsPlayed >= 100) {
                if (operationSystem == RuntimePlatform.Android) {
                    SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_100_ROUNDS");
                } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                    SocialLogin.Instance.ReportProgress("100rounds");
                }
            }

            if (GameData.roundsPlayed >= 1000) {
                if (operationSystem == RuntimePlatform.Android) {
                    SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_1000_ROUNDS");
                } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                    SocialLogin.Instance.ReportProgress("1000rounds");
                }
            }

            if (GameData.roundsPlayed >= 5000) {
                if (operationSystem == RuntimePlatform.Android) {
                    SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_5000_ROUNDS");
                } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                    SocialLogin.Instance.ReportProgress("5000rounds");
                }
            }
        }

        /// <summary>
        /// Counts gacha unlocks plus special characters. For example, 8 + 3 = 11 reports the 1 and
        /// 10 character achievements.
        /// </summary>
        public void CheckCharacterAchievement() {
            RuntimePlatform operationSystem = Application.platform;
            int totalOwnedCharacter = GameData.unlockedGachaCharacters + GameData.specialPenguinCount;
            if (totalOwnedCharacter >= 1) {
                if (operationSystem == RuntimePlatform.Android) {
                    SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_1_CHARACTER");
                } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                    SocialLogin.Instance.ReportProgress("1character");
                }
            }

            if (totalOwnedCharacter >= 10) {
                if (operationSystem == RuntimePlatform.Android) {
                    SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_10_CHARACTERS");
                } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                    SocialLogin.Instance.ReportProgress("10characters");
                }
            }

            if (totalOwnedCharacter >= 25) {
                if (operationSystem == RuntimePlatform.Android) {
                    SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_25_CHARACTERS");
                } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                    SocialLogin.Instance.ReportProgress("25characters");
                }
            }

            if (totalOwnedCharacter >= 50) {
                if (operationSystem == RuntimePlatform.Android) {
                    SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_50_CHARACTERS");
                } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                    SocialLogin.Instance.ReportProgress("50characters");
                }
            }

            if (totalOwnedCharacter >= 75) {
                if (operationSystem == RuntimePlatform.Android) {
                    SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_75_CHARACTERS");
                } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                    SocialLogin.Instance.ReportProgress("75characters");
                }
            }

            if (totalOwnedCharacter >= 100) {
                if (operationSystem == RuntimePlatform.Android) {
                    SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_100_CHARACTERS");
                } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                    SocialLogin.Instance.ReportProgress("100characters");
                }
            }
        }

        /// <summary>
        /// Matches exact combo values only. A combo that jumps from 2 to 4 never reports 3, so
        /// callers must pass each value as it grows.
        /// </summary>
        public void CheckPerfectComboAchievement(int combo) {
            RuntimePlatform operationSystem = Application.platform;

            switch (combo) {
                case 1: {
                    if (operationSystem == RuntimePlatform.Android) {
                        SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_1_PERFECT_COMBO");
                    } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                        SocialLogin.Instance.ReportProgress("1perfectcombo");
                    }
                    break;
                }
                case 3: {
                    if (operationSystem == RuntimePlatform.Android) {
                        SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_3_PERFECT_COMBOS");
                    } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                        SocialLogin.Instance.ReportProgress("3perfectcombos");
                    }
                    break;
                }
                case 5: {
                    if (operationSystem == RuntimePlatform.Android) {
                        SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_5_PERFECT_COMBOS");
                    } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                        SocialLogin.Instance.ReportProgress("5perfectcombos");
                    }
                    break;
                }
                case 10: {
                    if (operationSystem == RuntimePlatform.Android) {
                        SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_10_PERFECT_COMBOS");
                    } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                        SocialLogin.Instance.ReportProgress("10perfectcombos");
                    }
                    break;
                }
                case 30: {
                    if (operationSystem == RuntimePlatform.Android) {
                        SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_30_PERFECT_COMBOS");
                    } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                        SocialLogin.Instance.ReportProgress("30perfectcombos");
                    }
                    break;
                }
                case 50: {
                    if (operationSystem == RuntimePlatform.Android) {
                        SocialLogin.Instance.ReportProgress("ANDROID_ACHIEVEMENT_50_PERFECT_COMBOS");
                    } else if (operationSystem == RuntimePlatform.IPhonePlayer) {
                        SocialLogin.Instance.ReportProgress("50perfectcombos");
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Stores the bonus points in GameData and saves them.
        /// </summary>
        public void UpdateBonusCount(ObscuredInt currentBonusPoint) {
            GameData.bounsPoint = currentBonusPoint;
            DataManager.Instance.UpdateBonusCount(currentBonusPoint);
        }

        /// <summary>
        /// Skipped once the player has rated or declined. All RateBox thresholds are zero, so
        /// CheckRateCondition alone decides when to prompt. The postpone cooldown is 24 × 60 × 60 =
        /// 86400 seconds.
        /// </summary>
        void InitRate() {
            if (GameData.ShowRate) {
                return;
            }
            string store_url = RateBox.GetStoreUrl(Constants.IOS_APPID, Constants.ANDROID_APPID);
            string title = LocalizationManager.instance.GetLocalizedValue("RateTitle");
            string body = LocalizationManager.instance.GetLocalizedValue("RateBody");
            string accept = LocalizationManager.instance.GetLocalizedValue("RateAccept");
            string later = LocalizationManager.instance.GetLocalizedValue("RateLater");
            string reject = LocalizationManager.instance.GetLocalizedValue("RateReject");

            // Builds whose common data name contains qa or dev clear the rating statistics and
            // turn on debug mode.
            if (CommonDataManager.Instance.data.name.Contains("qa") || CommonDataManager.Instance.data.name.Contains("dev")) {
                RateBox.Instance.ClearStatistics();
                RateBox.Instance.DebugMode = true;
            }
            
            RateBox.Instance.Init(store_url, new RateBoxConditions() {
                MinSessionCount = 0,
                MinCustomEventsCount = 0,
                DelayAfterInstallInSeconds = 0,
                DelayAfterLaunchInSeconds = 0,
                PostponeCooldownInSeconds = Mathf.CeilToInt(24f * 60 * 60),
                RequireInternetConnection = true,
            }, new RateBoxTextSettings {
                Title = title.Trim(),
                Message = body.Trim(),
                RateButtonTitle = accept.Trim(),
                PostponeButtonTitle = later.Trim(),
                RejectButtonTitle = reject.Trim(),
            }, new RateBoxSettings() {
                UseIOSReview = false});
        }

        /// <summary>
        /// True only while no rating answer is stored, after at least 10 rounds, for a new best of
        /// at least 30. For example, 12 rounds, old best 25 and score 31 returns true.
        /// </summary>
        bool CheckRateCondition() {
            if (GameData.ShowRate) {
                return false;
            }
            if(GameData.roundsPlayed >= 10 && GameData.highScore < Score && Score >= 30) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows a yes/no dialog first. Yes opens the RateBox prompt. No stores the answer, shows a
        /// toast and runs onRejected, which SetGameOver uses to show ads.
        /// </summary>
        void ShowPreRate(RateBox.OnAccepted onAccepted, RateBox.OnRejected onRejected) {
            string body = LocalizationManager.instance.GetLocalizedValue("RateFavorBody");
            string ok = LocalizationManager.instance.GetLocalizedValue("RateFavorOk");
            string reject = LocalizationManager.instance.GetLocalizedValue("RateFavorReject");
            string favorRejecetMsg = LocalizationManager.instance.GetLocalizedValue("RateFavorRejected");

            RateListener rateListener = new RateListener();
            rateListener.OnAccepted = () => {
                StartCoroutine(ShowRate(onAccepted, onRejected));
            };
            rateListener.OnRejected = () => {
                DataManager.Instance.UpdateShowRate(true);
                ToastMessage.Instance.ShowToastOnUiThread(favorRejecetMsg);
                if (onRejected != null) {
                    onRejected();
                }
            };

            FensaroDialog.Show(null, body, ok, reject, rateListener);
        }

        /// <summary>
        /// Opens the rating prompt 0.1 s later, with the caller's callbacks attached.
        /// </summary>
        IEnumerator ShowRate(RateBox.OnAccepted onAccepted, RateBox.OnRejected onRejected) {
            CDebug.Log("ShowRate");
            yield return new WaitForSeconds(.1f);

            RateListener listener = new RateListener();
            listener.OnAccepted = onAccepted;
            listener.OnRejected = onRejected;
            RateBox.Instance.Show(listener);
        }

        /// <summary>
        /// Sets TUTORIAL, which makes ReadyJump call CheckTutorial on every charge step.
        /// </summary>
        void ShowTutorial() {
            UIController.Instance.ShowTutorial();
            GameStatus = GameStauts.TUTORIAL;
            UIController.Instance.MovePerfectText();
        }

        /// <summary>
        /// Predicts the landing by moving JumpPower units from the current block toward the next
        /// one in the horizontal plane, at InitHeight. For example, current (0,0,0), next (3,0,4)
        /// and power 2.5 give direction (0.6,0,0.8) and landing (1.5, h, 2.0).
        /// </summary>
        void CheckTutorial() {
            Vector3 startPosition = BlockGenerator.Instance.CurrentPositon;
            Vector3 centerPosition = BlockGenerator.Instance.NextPosition;
            Vector3 direction = centerPosition - startPosition;
            direction.y = 0;
            direction = direction.normalized;

            //Position of Destination
            Vector3 destinationPosition = new Vector3(
                startPosition.x + direction.x * BottleManager.Instance.JumpPower,
                BottleManager.Instance.InitHeight,
                startPosition.z + direction.z * BottleManager.Instance.JumpPower
                );

            SpawnPool pointPool = PoolManager.Pools["TutorialPoint"];
            Transform pointTr = pointPool.prefabs["CurvedLinePoint"];
            curveList[0] = BlockGenerator.Instance.CurrentPositon + 
                new Vector3(0, BottleManager.Instance.InitHeight, 0);
            curveList[2] = destinationPosition;
            // The apex sits halfway between start and landing in x and z. Its height is
            // JumpStaticPower plus the start height plus 1.
            curveList[1] = new Vector3((curveList[2].x + curveList[0].x) / 2, 
                BottleManager.Instance.JumpStaticPower + curveList[0].y + 1.0f, (curveList[2].z + curveList[0].z) / 2);

            // The first call spawns the three pooled points as children of the line object. Later
            // calls only move them.
            if (_tutorialLineGo == null) {
                _tutorialLineGo = Instantiate(tutorialLine);
                _tutorialLineGo.GetComponent<CurvedLineRenderer>().DrawLine = true;
                
                for(int i = 0; i < 3; i++) {
                    pointGoList[i] = pointPool.Spawn(pointTr, curveList[i], Quaternion.identity, _tutorialLineGo.transform).gameObject;
                }
            } else {
                for (int i = 0; i < 3; i++) {
                    pointGoList[0].transform.position = curveList[0];
                    pointGoList[1].transform.position = curveList[1];
                    pointGoList[2].transform.position = curveList[2];
                    CDebug.Log($"center : {pointGoList[1].transform.position}");
                    CDebug.Log($"destination : {pointGoList[2].transform.position}");
                }

                // After DisableJumpLine hides the line, the next charge step redraws it and shows
                // it again.
                if (!_tutorialLineGo.activeSelf) {
                    _tutorialLineGo.GetComponent<CurvedLineRenderer>().Draw();
                    _tutorialLineGo.SetActive(true);
                }
            }

            // In the first tutorial, once the predicted landing comes within PerfecetLength of the
            // next block's center, input is stopped and the PERFECT step is shown, so charging
            // ends at a perfect power.
            if(TutorialCount == 0) {
                if (Vector3.Distance(destinationPosition, centerPosition) < BottleManager.Instance.PerfecetLength) {
                    CDebug.Log("Stop Courutine");
                    InputManager.Instance.StopInputCoroutine();
                    TutorialUI.Instance.ShowUi(TutorialSetp.PERFECT);
                }
            }
        }

        /// <summary>
        /// Hides the guide line, if one exists, without destroying it or its points, so
        /// CheckTutorial can reuse them.
        /// </summary>
        public void DisableJumpLine() {
            if (_tutorialLineGo != null) {
                if (_tutorialLineGo.activeSelf) {
                    _tutorialLineGo.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Uses the same landing prediction as CheckTutorial. The first tutorial jump is accepted
        /// only when BottleManager judges that landing perfect; otherwise the retry step is shown
        /// and false is returned. Later tutorial jumps are always accepted.
        /// </summary>
        public bool CheckTutorialJump() {
            if(TutorialCount == 0) { /* First Tutorial */
                Vector3 startPosition = BlockGenerator.Instance.CurrentPositon;
                Vector3 centerPosition = BlockGenerator.Instance.NextPosition;
                Vector3 direction = centerPosition - startPosition;
                direction.y = 0;
                direction = direction.normalized;
                
                //Position of Destination
                Vector3 destinationPosition = new Vector3(
                    startPosition.x + direction.x * BottleManager.Instance.JumpPower,
                    BottleManager.Instance.InitHeight,
                    startPosition.z + direction.z * BottleManager.Instance.JumpPower
                    );

                if (BottleManager.Instance.CanPerfectPosition(destinationPosition)) {
                    TutorialCount++;
                    return true;
                } else {
                    TutorialUI.Instance.ShowUi(TutorialSetp.RETRY);
                    return false;
                }
            } else {
                TutorialCount++;
                return true;
            }
        }

        /// <summary>
        /// Returns null when no tutorial manager exists because the tutorial was already finished
        /// at Awake.
        /// </summary>
        public Sprite GetTutoralSprite(string name) {
            if (_tutoralManager != null) {
                return _tutoralManager.GetSprite(name);
            }
            return null;
        }
    }
}
