/*
 * Offers two ways to show a rate prompt. One calls the Android Java class
 * io.fensaro.ratedialog.RateFensaro through JNI, filling its nested Config object with title, body
 * and button labels and passing it with the current Unity activity and the caller's RateListener.
 * The other builds a PaperPlaneTools.Alert with positive and negative buttons that forward to the
 * given delegates.
 */
using Snow.Main;
using UnityEngine;

namespace Snow.Utils
{
    public static class FensaroDialog
    {
        public static void Show(string title, string message, string positiveTitle, string negativeTitle, RateListener rateListener)
        {
            // Each using block disposes its AndroidJavaClass or AndroidJavaObject on exit,
            // releasing the Java references held for this call.
            using (AndroidJavaClass javaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject activity = javaClass.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    using (AndroidJavaClass test = new AndroidJavaClass("io.fensaro.ratedialog.RateFensaro"))
                    {
                        // "$Config" names the nested Java class Config inside RateFensaro, which
                        // holds the dialog texts.
                        using (AndroidJavaObject configObject = new AndroidJavaObject("io.fensaro.ratedialog.RateFensaro$Config"))
                        {
                            Debug.Log("Call configObject");
                            if (configObject != null)
                            {
                                configObject.Call("setTitle", title);
                                configObject.Call("setBody", message);
                                configObject.Call("setAccept", positiveTitle);
                                configObject.Call("setReject", negativeTitle);
                            }

                            if (test != null)
                            {
                                // The listener object is passed to Java as it is; the Java side
                                // calls back through it with the user's choice.
                                test.CallStatic("showDialog", configObject, activity, rateListener);
                                CDebug.Log("Call showRateDialog");
                            }
                        }
                    }
                }
            }
        }

        public static void Show(string title, string message, string positiveTitle, string negativeTitle, PaperPlaneTools.RateBox.OnAccepted onAccepted, PaperPlaneTools.RateBox.OnRejected onRejected)
        {
            // The delegates are invoked without a null check, so a null onAccepted or onRejected
            // throws when its button is pressed.
            new PaperPlaneTools.Alert(title, message).
                            SetPositiveButton(positiveTitle, () =>
                            {
                                onAccepted();
                            })
                            .SetNegativeButton(negativeTitle, () =>
                            {
                                onRejected();

                            })
                            .Show();
        }
    }
}
