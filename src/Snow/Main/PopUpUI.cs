/*
 * Shows one popup at a time from a set of prepared objects and sends its button presses to
 * callbacks supplied by the caller. Show hides whatever popup was current, activates the object
 * for the requested type and then stores the callbacks. OnClickButton passes the pressed index to
 * the closed callback, and OnCancleButton calls the cancel callback. Both then clear both
 * callbacks and hide the current object, so each shown popup answers its caller at most once.
 */
using Snow.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// GAMECENTER picks the Android or iOS object depending on the platform.
/// </summary>
public enum PopUpType {
    PICK,
    NOT_ENOUGH,
    PUR_FAIL,
    EULA,
    NETWORK_FAIL,
    GAMECENTER,
}

namespace Snow.Main {
    public class PopUpUI : Singleton<PopUpUI> {
        [SerializeField]
        private GameObject _pickGo;
        [SerializeField]
        private GameObject _notEnoughGo;
        [SerializeField]
        private GameObject _purchaseFailGo;
        [SerializeField]
        private GameObject _eluaGo;
        [SerializeField]
        private GameObject _networkFailGo;
        [SerializeField]
        private GameObject _googlePlayGo;
        [SerializeField]
        private GameObject _gameCenterGo;

        /// <summary>
        /// Receives the index of the pressed button; the cancel callback is optional and may be
        /// null.
        /// </summary>
        public OnDialogClosed onDialogClosed;
        public OnDialogCancled onDialogCancled;

        /// <summary>
        /// The popup object now shown, or null; each show path hides it first through
        /// DisablePrePopUp.
        /// </summary>
        private GameObject _currentGo;

        private PopUpType _currentType;

        public void Show(PopUpType type, OnDialogClosed callback, OnDialogCancled cancled = null) {
            if (type == PopUpType.PICK) {
                ShowPickPopUp();
            } else if (type == PopUpType.NOT_ENOUGH) {
                ShowNotEnoughPopUp();
            } else if (type == PopUpType.PUR_FAIL) {
                ShowPurchaseFailPopUp();
            } else if (type == PopUpType.EULA) {
                ShowEULAPopUp();
            } else if (type == PopUpType.NETWORK_FAIL) {
                ShowNetworkFailPopUp();
            } else if (type == PopUpType.GAMECENTER) {
                ShowGameCenterPopUp();
            } else {
                Debug.LogError("Unknown popup type : " + type);
            }
            // Callbacks are stored after the object is chosen and replace any earlier ones, even
            // for an unknown type.
            onDialogClosed = callback;
            onDialogCancled = cancled;
        }

        private void ShowPickPopUp() {
            DisablePrePopUp();
            // If the object is missing, _currentGo stays null; a later button press still calls
            // back but hides nothing.
            if (_pickGo != null) {
                _pickGo.SetActive(true);
                _currentGo = _pickGo;
            }
        }

        private void DisablePrePopUp() {
            if (_currentGo != null) {
                if (_currentGo.activeSelf) {
                    _currentGo.SetActive(false);
                }
                _currentGo = null;
            }
        }

        private void ShowNotEnoughPopUp() {
            DisablePrePopUp();
            if (_notEnoughGo != null) {
                _notEnoughGo.SetActive(true);
                _currentGo = _notEnoughGo;
            }
        }

        private void ShowPurchaseFailPopUp() {
            DisablePrePopUp();
            if (_purchaseFailGo != null) {
                _purchaseFailGo.SetActive(true);
                _currentGo = _purchaseFailGo;
            }
        }

        private void ShowEULAPopUp() {

        }

        private void ShowNetworkFailPopUp() {
            DisablePrePopUp();
            if (_networkFailGo != null) {
                _networkFailGo.SetActive(true);
                _currentGo = _networkFailGo;
            }
        }

        private void ShowGameCenterPopUp() {
            DisablePrePopUp();

            RuntimePlatform platform = Application.platform;
            // Only Android and iPhone have an object; any other platform shows nothing and leaves
            // _currentGo null.
            if (platform == RuntimePlatform.Android) {
                ChangeButtonPosition(_googlePlayGo);
                _googlePlayGo.SetActive(true);
                _currentGo = _googlePlayGo;
            } else if (platform == RuntimePlatform.IPhonePlayer) {
                ChangeButtonPosition(_gameCenterGo);
                _gameCenterGo.SetActive(true);
                _currentGo = _gameCenterGo;
            }
        }

        private void ChangeButtonPosition(GameObject buttonParent) {
            // Only for English: each direct child that has a Button gets its anchored y set to
            // -141, and x is kept.
            if (buttonParent != null && LocalizationImageManager.Instance.IsEnglish()) {
                int childCount = buttonParent.transform.GetChildCount();
                for (int i = 0; i < childCount; i++) {
                    var buttonGo = buttonParent.transform.GetChild(i).GetComponent<UnityEngine.UI.Button>();
                    if (buttonGo != null) {
                        var pos = buttonGo.GetComponent<RectTransform>().anchoredPosition;
                        pos.y = -141;
                        buttonGo.GetComponent<RectTransform>().anchoredPosition = pos;
                    }
                }
            }
        }

        public void OnClickButton(int num) {
            // After this call both callbacks are null, so a second press before the next Show does
            // not reach the caller.
            onDialogClosed?.Invoke(num);
            onDialogClosed = null;
            onDialogCancled = null;
            if (_currentGo != null) {
                _currentGo.SetActive(false);
            }
        }

        public void OnCancleButton() {
            // Works like OnClickButton but calls the cancel callback, if one was given, instead of
            // passing an index.
            onDialogCancled?.Invoke();
            onDialogClosed = null;
            onDialogCancled = null;
            if (_currentGo != null) {
                _currentGo.SetActive(false);
            }
        }

        public void Hide() {

        }

        public delegate void OnDialogClosed(int num);
        public delegate void OnDialogCancled();

    }
}
