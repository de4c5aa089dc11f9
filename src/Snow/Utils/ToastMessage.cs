/*
 * Uses Unity's JNI helpers to get the current activity from UnityPlayer and post a runnable to the
 * activity's UI thread. There, Toast.makeText builds a short toast from the text and shows it.
 */
using UnityEngine;

namespace Snow.Utils
{
    /// <summary>
    /// Shows a short Android toast, made on the activity's UI thread.
    /// </summary>
    public class ToastMessage : Singleton<ToastMessage>
    {
        public void ShowToastOnUiThread(string text)
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                AndroidJavaClass toastClass = new AndroidJavaClass("android.widget.Toast");
                // The C# text is wrapped as a java.lang.String so that it matches makeText's
                // CharSequence parameter.
                AndroidJavaObject javaString = new AndroidJavaObject("java.lang.String", text);
                AndroidJavaObject toast = toastClass.CallStatic<AndroidJavaObject>("makeText", activity, javaString, toastClass.GetStatic<int>("LENGTH_SHORT"));
                toast.Call("show");
            }));
        }
    }
}
