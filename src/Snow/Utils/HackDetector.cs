/*
 * Shows a localized "HackDetected" alert when the anti-cheat reports a memory cheat, and kills the
 * game's process whether the player presses OK or the alert is dismissed in any other way.
 */
using Snow.Main;
using UnityEngine;

namespace Snow.Utils
{
    /// <summary>
    /// Class receive callback when a memory cheat is detected
    /// </summary>
    public class HackDetector : MonoBehaviour
    {
        /// <summary>
        /// It will be called when ACTk detect memory cheater.
        /// </summary>
        /// <param name="name">Name of game object which detect hack</param>
        public void OnDetect(string name)
        {
            new PaperPlaneTools.Alert(null, LocalizationManager.instance.GetLocalizedValue("HackDetected")).
            SetPositiveButton("OK", () =>
            {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            })
            .SetOnDismiss(() =>
            {
                // Dismissal also kills the process, so closing the alert never lets the game go
                // on.
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            })
            .AddOptions(new PaperPlaneTools.AlertAndroidOptions
            {
                Cancelable = false
            })
            .Show();
        }
    }
}
