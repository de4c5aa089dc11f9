/*
 * Loads the localized UI sprites for the device language from an asset bundle in streaming assets.
 * It assigns them to the serialized Image references and to Button pressed states. Awake stores
 * the instance in a static field and runs SetLanguage, which picks a bundle suffix, loads every
 * sprite in the bundle and dispatches each by asset name. Several title sprites also resize their
 * Images to the sprite's pixel size through ChangeImageSize. The bundle stays loaded until
 * OnDestroy. IsKorean and IsEnglish answer from the language captured in SetLanguage, so they are
 * only meaningful after Awake.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Snow.Utils
{
    public class LocalizationImageManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so the last instance to wake overwrites any earlier one.
        /// </summary>
        public static LocalizationImageManager Instance;

        /// <summary>
        /// Held from SetLanguage until OnDestroy, and null when the load failed.
        /// </summary>
        private AssetBundle _assetBundle;

        /// <summary>
        /// Bundle path relative to streaming assets, with one of the suffixes below appended. For
        /// example, a Korean device loads language/lan.kor.
        /// </summary>
        private const string LOCALIZATION_BUNDLE = "language/lan";
        private const string KOR = ".kor";
        private const string ENG = ".eng";
        private const string JPN = ".jpn";

        /// <summary>
        /// Asset names matched against each sprite's name in SetLanguage. A bundle sprite whose
        /// name matches none of them is ignored. A name absent from the bundle leaves its Image
        /// with the sprite it already had in the scene.
        /// </summary>
        private const string TapToJump = "img_taptostart_01";
        private const string Setting = "img_setting";
        private const string Premium = "img_premium";
        private const string Penguins = "img_penguin";
        private const string Rank = "img_ranking";
        private const string Achievement = "img_achivement";

        private const string BestScore = "img_bestscore_01";
        private const string NewRecord = "img_newrecord_01";
        private const string TapToAgain = "img_taptorestart_01";

        private const string PenguinsSubject = "img_penguins_01";
        private const string Play = "btn_play_03";
        private const string Shop = "img_buyeggs_01";
        /// <summary>
        /// Change01 becomes the normal sprite of the _tryAgain image, and Change01Pressed becomes
        /// the pressed sprite of its Button.
        /// </summary>
        private const string Change01 = "btn_change_01";
        private const string Change01Pressed = "btn_change_02";

        private const string PremiumSubject = "img_premium_01";
        private const string PreminumImage = "img_premium_02";
        private const string GetPremium = "btn_getpremium_01";
        private const string GetPremiumPressed = "btn_getpremium_02";
        private const string Restore = "btn_restorepurchases_01";
        private const string RestorePressed = "btn_restorepurchases_02";

        private const string Continue = "img_continue_01";
        private const string NoThanks = "btn_nothanks_01";
        private const string NoThanksPressed = "btn_nothanks_02";

        private const string ShopSubject = "img_shop_02";
        private const string ShopImage = "img_shop_01";

        private const string BonusImage = "img_dailypopup_01";
        private const string BonusSpin = "btn_dailypopup_off";        
        private const string BonusSpinPressed = "btn_dailypopup_on";

        /// <summary>
        /// Several popup sprites are shared. NotEnoughButton2 also fills the second Google Play
        /// button, and PurchaseFailButton1 fills the first button of the purchase fail, network
        /// error, Game Center and Google Play popups.
        /// </summary>
        private const string PickImage = "img_popup_01";
        private const string NotEnoughImage = "img_popup_02";
        private const string NotEnoughButton1 = "btn_popup_02_1";
        private const string NotEnoughButton1Pressed = "btn_popup_02_2";
        private const string NotEnoughButton2 = "btn_popup_02_3";
        private const string NotEnoughButton2Pressed = "btn_popup_02_4";
        private const string PurchaseFailImage = "img_popup_03";
        private const string PurchaseFailButton1 = "btn_popup_01_1";
        private const string PurchaseFailButton1Pressed = "btn_popup_01_2";
        private const string WelcomeImage = "img_popup_04";
        private const string NetworkError = "img_error_01";
        private const string GooglePlay = "img_android_googleplay_01";
        private const string GameCenter = "img_ios_gamecenter_01";

        /// <summary>
        /// Scene references filled in the inspector. Every one that SetLanguage touches must be
        /// assigned. Those that receive a pressed sprite must also carry a Button component on the
        /// same object.
        /// </summary>
        [Header("Main Menu")]
        [SerializeField]
        private Image _tapToJump;

        [SerializeField]
        private Image _setting;

        [SerializeField]
        private Image _premium;

        [SerializeField]
        private Image _penguins;

        [SerializeField]
        private Image _rank;

        [SerializeField]
        private Image _achievement;

        /// <summary>
        /// Shares the BestScore sprite and resize with _best and _bestContinue.
        /// </summary>
        [SerializeField]
        private Image _bestScore;

        [Space]
        [Header("Game Over")]
        [SerializeField]
        private Image _newRecord;

        [SerializeField]
        private Image _best;

        [SerializeField]
        private Image _tapToAgain;

        [Space]
        [Header("Penguins")]
        [SerializeField]
        private Image _penguinsSubject;

        [SerializeField]
        private Image _play;

        [SerializeField]
        private Image _shop;

        /// <summary>
        /// Receives the Change01 sprites; no separate try-again asset exists.
        /// </summary>
        [SerializeField]
        private Image _tryAgain;

        [Space]
        [Header("Preminum")]
        [SerializeField]
        private Image _premiumSubject;

        [SerializeField]
        private Image _preminumImage;

        [SerializeField]
        private Image _getPremium;

        [SerializeField]
        private Image _restore;

        [Space]
        [Header("Continue")]
        [SerializeField]
        private Image _newRecordContinue;

        /// <summary>
        /// Mirrors _best and _newRecord on the continue screen, receiving the same sprites and
        /// sizes.
        /// </summary>
        [SerializeField]
        private Image _bestContinue;

        [SerializeField]
        private Image _continue;

        [SerializeField]
        private Image _noThanks;

        [Space]
        [Header("Shop")]
        [SerializeField]
        private Image _shopSubject;

        [SerializeField]
        private Image _shopImage;

        [Space]
        [Header("Bouns")]
        [SerializeField]
        private Image _bonusImage;

        /// <summary>
        /// Receives BonusSpin as its normal sprite, and BonusSpinPressed as both its pressed and
        /// disabled sprite.
        /// </summary>
        [SerializeField]
        private Image _bonusSpin;

        [Space]
        [Header("PopUp")]
        [SerializeField]
        private Image _pickImage;

        [SerializeField]
        private Image _notEnoughImage;

        [SerializeField]
        private Image _notEnoughButton1;

        [SerializeField]
        private Image _notEnoughButton2;

        [SerializeField]
        private Image _purchaseFailImage;

        [SerializeField]
        private Image _purchaseFailButton1;

        [SerializeField]
        private Image _welcomeImage;

        [SerializeField]
        private Image _networkErrorImage;

        /// <summary>
        /// This field and the game center and Google Play buttons below have no constants of their
        /// own. They take the shared popup button sprites.
        /// </summary>
        [SerializeField]
        private Image _networkErrorButton1;

        [SerializeField]
        private Image _gameCenter;

        [SerializeField]
        private Image _gameCenterButton;

        [SerializeField]
        private Image _googePlay;

        [SerializeField]
        private Image _googePlayButton1;

        [SerializeField]
        private Image _googePlayButton2;

        /// <summary>
        /// Captured in SetLanguage and read by IsKorean and IsEnglish.
        /// </summary>
        private SystemLanguage _systemLanguage;

        /// <summary>
        /// Instance is assigned before SetLanguage, so it is set even when the bundle fails to
        /// load.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            SetLanguage();
        }

        /// <summary>
        /// Unloads the bundle, keeping the sprites already in use, so a later instance can load it
        /// again.
        /// </summary>
        private void OnDestroy()
        {
            if (_assetBundle != null)
            {
                _assetBundle.Unload(false);
            }
        }

        /// <summary>
        /// Any language other than Korean or Japanese falls back to the English suffix. For
        /// example, French loads language/lan.eng.
        /// </summary>
        private void SetLanguage()
        {
            string language = ENG;
            _systemLanguage = Application.systemLanguage;

            switch (_systemLanguage)
            {
                case SystemLanguage.Korean:
                    language = KOR;
                    break;
                case SystemLanguage.Japanese:
                    language = JPN;
                    break;
            }
            
            string path = LOCALIZATION_BUNDLE + language;

            // The bundle stays referenced in _assetBundle until OnDestroy unloads it.
            _assetBundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, path));

            // On a failed load nothing is assigned, and every Image keeps the sprite it already
            // had in the scene.
            if (_assetBundle == null)
            {
                Debug.LogError("Localization asset bundle load failed : " + path);
                return;
            }

            // Every sprite is loaded at once and dispatched by name below, so their order in the
            // bundle doesn't matter. If two sprites share a name, the one processed last wins.
            Sprite[] sprites = _assetBundle.LoadAllAssets<Sprite>();

            foreach(var sprite in sprites)
            {
                switch (sprite.name)
                {
                    case TapToJump:
                        _tapToJump.sprite = sprite;
                        break;
                    case Setting:
                        _setting.sprite = sprite;
                        break;
                    case Premium:
                        _premium.sprite = sprite;
                        break;
                    case Penguins:
                        _penguins.sprite = sprite;
                        break;
                    case Rank:
                        _rank.sprite = sprite;
                        break;
                    case Achievement:
                        _achievement.sprite = sprite;
                        break;
                    // One sprite fills three Images and resizes all three. Each parent's layout is
                    // rebuilt so siblings arranged by a layout group pick up the new size right
                    // away.
                    case BestScore:
                        _best.sprite = sprite;
                        _bestContinue.sprite = sprite;
                        _bestScore.sprite = sprite;
                        ChangeImageSize(sprite, true, _best, _bestContinue, _bestScore);
                        break;
                    case NewRecord:
                        _newRecord.sprite = sprite;
                        _newRecordContinue.sprite = sprite;
                        ChangeImageSize(sprite, true, _newRecord, _newRecordContinue);
                        break;
                    case TapToAgain:
                        _tapToAgain.sprite = sprite;
                        // Passing false resizes the Image without forcing a parent layout rebuild.
                        ChangeImageSize(sprite, false, _tapToAgain);
                        break;
                    case PenguinsSubject:
                        _penguinsSubject.sprite = sprite;
                        ChangeImageSize(sprite, false, _penguinsSubject);
                        break;
                    case Play:
                        _play.sprite = sprite;
                        break;
                    case Shop:
                        _shop.sprite = sprite;
                        break;
                    case Change01:
                        _tryAgain.sprite = sprite;
                        break;
                    case Change01Pressed:
                        // SpriteState is a struct, so it is copied, changed and assigned back.
                        // Changing the copy alone would not reach the Button. The same pattern
                        // repeats for every pressed-sprite case below.
                        var tryAgainBtn = _tryAgain.gameObject.GetComponent<Button>();
                        var tryAgainState = tryAgainBtn.spriteState;

                        tryAgainState.pressedSprite = sprite;

                        tryAgainBtn.spriteState = tryAgainState;
                        break;
                    case PremiumSubject:
                        _premiumSubject.sprite = sprite;
                        ChangeImageSize(sprite, false, _premiumSubject);
                        break;
                    case PreminumImage:
                        _preminumImage.sprite = sprite;
                        break;
                    case GetPremium:
                        _getPremium.sprite = sprite;
                        break;
                    case GetPremiumPressed:
                        var getPremiumBtn = _getPremium.gameObject.GetComponent<Button>();
                        var getPremiumState = getPremiumBtn.spriteState;

                        getPremiumState.pressedSprite = sprite;

                        getPremiumBtn.spriteState = getPremiumState;
                        break;
                    case Restore:
                        _restore.sprite = sprite;
                        break;
                    case RestorePressed:
                        var restoreBtn = _restore.gameObject.GetComponent<Button>();
                        var restoreState = restoreBtn.spriteState;

                        restoreState.pressedSprite = sprite;

                        restoreBtn.spriteState = restoreState;
                        break;
                    case Continue:
                        _continue.sprite = sprite;
                        break;
                    case NoThanks:
                        _noThanks.sprite = sprite;
                        break;
                    case NoThanksPressed:
                        var noThanksBtn = _noThanks.gameObject.GetComponent<Button>();
                        var noThanksState = noThanksBtn.spriteState;

                        noThanksState.pressedSprite = sprite;

                        noThanksBtn.spriteState = noThanksState;
                        break;
                    case ShopSubject:
                        _shopSubject.sprite = sprite;
                        ChangeImageSize(sprite, false, _shopSubject);
                        break;
                    case ShopImage:
                        _shopImage.sprite = sprite;
                        break;
                    case BonusImage:
                        _bonusImage.sprite = sprite;
                        break;
                    case BonusSpin:
                        _bonusSpin.sprite = sprite;
                        break;
                    case BonusSpinPressed:
                        var bonusSpinBtn = _bonusSpin.gameObject.GetComponent<Button>();
                        var bonusSpinState = bonusSpinBtn.spriteState;

                        bonusSpinState.pressedSprite = sprite;
                        // The same sprite serves as both the pressed and the disabled state of the
                        // bonus spin button.
                        bonusSpinState.disabledSprite = sprite;

                        bonusSpinBtn.spriteState = bonusSpinState;
                        break;
                    case PickImage:
                        _pickImage.sprite = sprite;
                        break;
                    case NotEnoughImage:
                        _notEnoughImage.sprite = sprite;
                        break;
                    case NotEnoughButton1:
                        _notEnoughButton1.sprite = sprite;
                        break;
                    case NotEnoughButton1Pressed:
                        var notEnougButton1 = _notEnoughButton1.gameObject.GetComponent<Button>();
                        var notEnougState1 = notEnougButton1.spriteState;

                        notEnougState1.pressedSprite = sprite;

                        notEnougButton1.spriteState = notEnougState1;
                        break;
                    case NotEnoughButton2:
                        _notEnoughButton2.sprite = sprite;
                        // The same sprite also becomes the normal sprite of the second Google Play
                        // button.
                        _googePlayButton2.sprite = sprite;
                        break;
                    case NotEnoughButton2Pressed:
                        var notEnoughButton2 = _notEnoughButton2.gameObject.GetComponent<Button>();
                        var notEnoughState2 = notEnoughButton2.spriteState;

                        notEnoughState2.pressedSprite = sprite;

                        notEnoughButton2.spriteState = notEnoughState2;

                        // The second Google Play button gets the same pressed sprite, mirroring
                        // its shared normal sprite.
                        var googlePlayButton2 = _googePlayButton2.gameObject.GetComponent<Button>();
                        var googlePlayState2 = googlePlayButton2.spriteState;

                        googlePlayState2.pressedSprite = sprite;

                        googlePlayButton2.spriteState = googlePlayState2;
                        break;
                    case PurchaseFailImage:
                        _purchaseFailImage.sprite = sprite;
                        break;
                    case PurchaseFailButton1:
                        // One button sprite is reused across the four popups' first buttons.
                        _purchaseFailButton1.sprite = sprite;
                        _networkErrorButton1.sprite = sprite;
                        _gameCenterButton.sprite = sprite;
                        _googePlayButton1.sprite = sprite;
                        break;
                    case PurchaseFailButton1Pressed:
                        // All four objects must carry a Button component, since each receives the
                        // same pressed sprite through its own SpriteState copy.
                        var purchaseFailButton1 = _purchaseFailButton1.gameObject.GetComponent<Button>();
                        var networkErrorButton1 = _networkErrorButton1.gameObject.GetComponent<Button>();
                        var gameCenterButton = _gameCenterButton.gameObject.GetComponent<Button>();
                        var googlePlayButton1 = _googePlayButton1.gameObject.GetComponent<Button>();

                        var purchaseFailState1 = purchaseFailButton1.spriteState;
                        var networkErrorState1 = networkErrorButton1.spriteState;
                        var gameCenterState = gameCenterButton.spriteState;
                        var googlePlayState1 = googlePlayButton1.spriteState;

                        purchaseFailState1.pressedSprite = sprite;
                        networkErrorState1.pressedSprite = sprite;
                        gameCenterState.pressedSprite = sprite;
                        googlePlayState1.pressedSprite = sprite;

                        purchaseFailButton1.spriteState = purchaseFailState1;
                        networkErrorButton1.spriteState = networkErrorState1;
                        gameCenterButton.spriteState = gameCenterState;
                        googlePlayButton1.spriteState = googlePlayState1;
                        break;
                    case NetworkError:
                        _networkErrorImage.sprite = sprite;
                        break;
                    case WelcomeImage:
                        _welcomeImage.sprite = sprite;
                        break;
                    case GooglePlay:
                        _googePlay.sprite = sprite;
                        break;
                    case GameCenter:
                        _gameCenter.sprite = sprite;
                        break;
                }
            }
        }

        /// <summary>
        /// Sets each Image's sizeDelta to the sprite's pixel rect. For example, a 320x64 sprite
        /// gives sizeDelta (320, 64), which equals the on-screen size only when the anchors are not
        /// stretched. The params array allows one call to resize every Image that shares a sprite.
        /// </summary>
        private void ChangeImageSize(Sprite sprite, bool rebuild = false ,params Image[] imageObject)
        {
            float width = sprite.rect.width;
            float height = sprite.rect.height;

            for (int i = 0; i < imageObject.Length; ++i)
            {
                var imageRect = imageObject[i].gameObject.GetComponent<RectTransform>();
                imageRect.sizeDelta = new Vector2(width, height);

                // With rebuild set, the parent layout is rebuilt immediately once per Image. A
                // parent without a RectTransform is skipped.
                if (rebuild == true && imageObject[i].gameObject.transform.parent != null)
                {
                    var parentRect = imageObject[i].gameObject.transform.parent.GetComponent<RectTransform>();
                    if (parentRect != null)
                    {
                        LayoutRebuilder.ForceRebuildLayoutImmediate(parentRect);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the language captured in SetLanguage. Before Awake the field holds the enum's
        /// default value, so this returns false.
        /// </summary>
        public bool IsKorean()
        {
            if (_systemLanguage == SystemLanguage.Korean)
                return true;

            return false;
        }

        /// <summary>
        /// Means the English fallback bundle: any language except Korean and Japanese counts, so
        /// German returns true, as does the default value before Awake.
        /// </summary>
        public bool IsEnglish()
        {
            if (_systemLanguage != SystemLanguage.Korean && _systemLanguage != SystemLanguage.Japanese)
                return true;

            return false;
        }
    }
}
