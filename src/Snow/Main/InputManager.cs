/*
 * Turns the first touch into game actions according to GameManager's status. In PLAYING a press
 * starts the ReadyJump coroutine and the release calls StartJump. In MAIN_MENU a press on the
 * topmost UI hit tagged "Start" begins the game, and in TUTORIAL a press that hits no UI starts
 * charging, subject to BlockTouchInTutorial. CancelReady undoes an unfinished charge when the app
 * pauses or a tutorial jump fails. The Android back key needs two presses within two seconds to
 * kill the process.
 */
using DG.Tweening;
using Snow.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Snow.Main
{
    public class InputManager : Singleton<InputManager>
    {
        public Canvas canvas;
        /// <summary>
        /// Reused for every UI raycast; only its position is set before each one.
        /// </summary>
        GraphicRaycaster graphicRaycaster;
        PointerEventData pointerEvent;
        /// <summary>
        /// When set, tutorial presses that hit no UI are ignored instead of starting a charge.
        /// </summary>
        [HideInInspector]
        public bool BlockTouchInTutorial = false;

        /// <summary>
        /// True during the two seconds after the first back press, when a second press ends the
        /// app.
        /// </summary>
        bool backPressed = false;

        void Start()
        {
            // The assigned canvas must carry a GraphicRaycaster, or every menu and tutorial
            // raycast fails.
            graphicRaycaster = canvas.GetComponent<GraphicRaycaster>();
            pointerEvent = new PointerEventData(null);
        }

        /// <summary>
        /// Remembers a press made while the bottle was rotating, so the charge can start later in
        /// the same touch.
        /// </summary>
        private bool _touchDuringRotate = false;
        /// <summary>
        /// Handle of the most recent ReadyJump coroutine; it is never reset to null after stopping.
        /// </summary>
        Coroutine coroutine;
        void OnApplicationPause(bool pauseStatus)
        {
            // Going to the background drops any charge in progress, because the release may never
            // arrive.
            if (pauseStatus)
            {
                CancelReady();
            }
        }

        /// <summary>
        /// Does nothing unless a charge is in progress. Otherwise it clears IsReady, stops
        /// ReadyJump, kills the four tweens by id without completing them, and tells the block
        /// generator, bottle and audio managers to leave the ready state.
        /// </summary>
        void CancelReady()
        {
            if (GameManager.Instance.IsReady)
            {
                GameManager.Instance.IsReady = false;
                if (coroutine != null)
                {
                    StopCoroutine(coroutine);
                }
                DOTween.Kill("PlayerScale", false);
                DOTween.Kill("MoveDown", false);
                DOTween.Kill("ScaleBlock", false);
                DOTween.Kill("MoveBlock", false);
                BlockGenerator.Instance.StartJump();
                BottleManager.Instance.ResetReady();
                AudioManager.Instance.CanclePrepare();
            }
        }

        void Update()
        {
            // Only the first touch is read; any other fingers are ignored.
            if (Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(0);
                switch (touch.phase)
                {
                    case TouchPhase.Began:
                        // A press during rotation starts nothing now; the Moved or Stationary
                        // phase of the same touch starts the charge once rotation has let go of
                        // the flags.
                        if (BottleManager.Instance.IsRotate)
                        {
                            _touchDuringRotate = true;
                            return;
                        }
                        // Presses while a jump is in the air are dropped.
                        if (GameManager.Instance.IsJumping)
                        {
                            return;
                        }
                        CDebug.Log("Status : " + GameManager.Instance.GameStatus);
                        switch (GameManager.Instance.GameStatus)
                        {
                            case GameStauts.PLAYING:
                                coroutine = StartCoroutine(GameManager.Instance.ReadyJump());
                                break;
                            case GameStauts.MAIN_MENU:
                                pointerEvent.position = touch.position;
                                var list = new System.Collections.Generic.List<RaycastResult>();
                                graphicRaycaster.Raycast(pointerEvent, list);
                                // list[0] is the topmost UI element under the finger; only it is
                                // checked for the "Start" tag.
                                if (list.Count != 0)
                                {
                                    // 최상위 개체 한 개 선택
                                    var obj = list[0].gameObject;
                                    if (obj.CompareTag("Start"))
                                    {
                                        GameManager.Instance.StartGame();
                                    }
                                }
                                break;
                            case GameStauts.TUTORIAL:
                                pointerEvent.position = touch.position;
                                var l = new System.Collections.Generic.List<RaycastResult>();
                                graphicRaycaster.Raycast(pointerEvent, l);
                                // A tutorial charge starts only when the touch hit no UI element,
                                // so tutorial buttons keep their own clicks.
                                if (l.Count == 0)
                                {
                                    if (BlockTouchInTutorial)
                                    {
                                        return;
                                    }
                                    coroutine = StartCoroutine(GameManager.Instance.ReadyJump());
                                    TutorialUI.Instance.ShowUi(TutorialSetp.PRESS);
                                }
                                break;
                        }
                        break;
                    case TouchPhase.Ended:
                    case TouchPhase.Canceled:
                        switch (GameManager.Instance.GameStatus)
                        {
                            case GameStauts.PLAYING:
                                // A release without a charge in progress, or during a jump, does
                                // nothing.
                                if (!GameManager.Instance.IsReady || GameManager.Instance.IsJumping) return;
                                if (coroutine != null) StopCoroutine(coroutine);
                                GameManager.Instance.StartJump();
                                break;
                            case GameStauts.TUTORIAL:
                                if (GameManager.Instance.IsReady)
                                {
                                    // In the tutorial the release jumps only if CheckTutorialJump
                                    // accepts it; otherwise the charge is rolled back.
                                    if (GameManager.Instance.CheckTutorialJump())
                                    {
                                        if (coroutine != null) StopCoroutine(coroutine);
                                        GameManager.Instance.StartJump();
                                        GameManager.Instance.DisableJumpLine();                                        
                                    }
                                    else
                                    {
                                        CancelReady();
                                    }
                                }
                                break;
                            default:
                                return;
                        }
                        break;
                    // Moved and Stationary phases: a touch that began during rotation starts its
                    // charge here once the game is neither jumping nor ready.
                    default:
                        if (GameManager.Instance.GameStatus == GameStauts.PLAYING)
                        {
                            if (!(GameManager.Instance.IsJumping || GameManager.Instance.IsReady))
                            {
                                if (_touchDuringRotate)
                                {
                                    _touchDuringRotate = false;
                                    coroutine = StartCoroutine(GameManager.Instance.ReadyJump());
                                }
                            }
                        }
                        break;
                }
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                RuntimePlatform platform = Application.platform;
                // The back key only acts on Android; on other platforms Escape is ignored.
                if (platform == RuntimePlatform.Android)
                {
                    if (!backPressed)
                    {
                        // First press: shows the localized "BackKey" toast and opens the
                        // two-second window.
                        ToastMessage.Instance.ShowToastOnUiThread(LocalizationManager.instance.GetLocalizedValue("BackKey"));
                        StartCoroutine(BackButtonPress());
                    }
                    else
                    {
                        // Second press within the window: the quit is cancelled and the process is
                        // killed directly.
                        Application.CancelQuit();
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                        Application.Quit();
                    }
                }
            }
        }

        /// <summary>
        /// Keeps backPressed true for two seconds, the window in which a second back press ends the
        /// app.
        /// </summary>
        System.Collections.IEnumerator BackButtonPress()
        {
            var delay = new WaitForSeconds(2.0f);

            backPressed = true;
            yield return delay;
            backPressed = false;
        }

        /// <summary>
        /// Stops the current ReadyJump and pauses the jump. Because coroutine is never cleared,
        /// once any ReadyJump has started this always calls PauseJump.
        /// </summary>
        public void StopInputCoroutine()
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
                GameManager.Instance.PauseJump();
            }
        }
    }
}
