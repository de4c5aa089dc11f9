/*
 * Premium purchase screen. Show displays the policy panel only when the Korean language is active,
 * and OnClickEula opens the policy page in the browser. The buy and restore buttons are always
 * enabled or disabled together.
 */
using Snow.Utils;
using UnityEngine;

namespace Snow.Main {
    public class PreminumUI : Singleton<PreminumUI>, IGameUI {
        public GameObject PremiumBuy;
        public GameObject PremiumResotre;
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

        public void DisablePremiumButtons() {
            PremiumBuy.GetComponent<UnityEngine.UI.Button>().interactable = false;
            PremiumResotre.GetComponent<UnityEngine.UI.Button>().interactable = false;
        }
        public void EnablePremiumButtons() {
            PremiumBuy.GetComponent<UnityEngine.UI.Button>().interactable = true;
            PremiumResotre.GetComponent<UnityEngine.UI.Button>().interactable = true;
        }
    }
}
