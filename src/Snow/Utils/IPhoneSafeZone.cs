/*
 * Converts inspector anchors, given as fractions of the safe area, into screen fractions and
 * applies them once in Awake.
 */
using UnityEngine;

namespace Snow.Utils
{
    public class IPhoneSafeZone : MonoBehaviour
    {
        [SerializeField]
        public Vector2 AnchorMin;
        [SerializeField]
        public Vector2 AnchorMax;

        Vector2 saAnchorMin;
        Vector2 saAnchorMax;

        private void Awake()
        {
            RectTransform rectTransform = GetComponent<RectTransform>();
            Rect SafeArea = Screen.safeArea;

            // Offsets by the safe area origin, then divides by the screen size. On a 1125x2436
            // screen with a safe area at y 102 and height 2202, AnchorMax.y 1 gives 2304/2436 ≈
            // 0.946.
            saAnchorMax.x = (SafeArea.x + AnchorMax.x * SafeArea.width) / Screen.width;
            saAnchorMax.y = (SafeArea.y + AnchorMax.y * SafeArea.height) / Screen.height;

            saAnchorMin.x = (SafeArea.x + AnchorMin.x * SafeArea.width) / Screen.width;
            saAnchorMin.y = (SafeArea.y + AnchorMin.y * SafeArea.height) / Screen.height;

            rectTransform.anchorMin = saAnchorMin;
            rectTransform.anchorMax = saAnchorMax;
        }
    }
}
