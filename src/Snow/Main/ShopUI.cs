/*
 * Shop screen. Show displays the policy panel only when the Korean language is active, and
 * OnClickEula opens the policy page. The enable and disable methods switch every button in Buttons
 * at once.
 */
using Snow.Utils;
using UnityEngine;

namespace Snow.Main {
    public class ShopUI : Singleton<ShopUI>, IGameUI {
        public UnityEngine.UI.Button[] Buttons;
        public GameObject EulaPanel;

        public void Show() {
            bool isKorean = LocalizationImageManager.Instance.IsKorean();
            EulaPanel.SetActive(isKorean);
        }
        public void Hide() {

        }

        public void OnClickEula() {
            Application.OpenURL("http://api.studio.example/static/policies/index.htm");
        }

        public void DisablePurchaseButton() {
            // An empty Buttons array makes this do nothing.
            for (int i = 0; i < Buttons.Length; i++) {
                Buttons[i].interactable = false;
            }
        }

        public void EnablePurchaseButton() {
            for (int i = 0; i < Buttons.Length; i++) {
                Buttons[i].interactable = true;
            }
        }
    }
}
