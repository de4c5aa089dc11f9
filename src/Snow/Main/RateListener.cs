/*
 * Receives callbacks from the Java rate dialog through an AndroidJavaProxy. Java finds the three
 * lowercase methods by name, so they must match the Java callback interface. Each one logs and
 * forwards to the matching RateBox delegate; when the delegate is unset the click is ignored.
 */
using PaperPlaneTools;
using Snow.Utils;
using UnityEngine;

namespace Snow.Main
{
    public class RateListener : AndroidJavaProxy
    {
        /// <summary>
        /// The string names the Java interface this proxy implements.
        /// </summary>
        public RateListener() : base("io.fensaro.ratedialog.RateFensaro$Callback")
        {
        }

        public void onAcceptClicked()
        {
            if (this.OnAccepted != null)
            {
                CDebug.Log("OnAccepted");
                this.OnAccepted();
            }
        }

        public void onRejectClicked()
        {
            if (this.OnRejected != null)
            {
                CDebug.Log("OnRejected");
                this.OnRejected();
            }
        }

        public void onDelayClicked()
        {
            if (this.OnDelayed != null)
            {
                CDebug.Log("OnDelayed");
                this.OnDelayed();
            }
        }

        public RateBox.OnAccepted OnAccepted { get; set; }
        public RateBox.OnRejected OnRejected { get; set; }
        public RateBox.OnDelayed OnDelayed { get; set; }
    }
}
