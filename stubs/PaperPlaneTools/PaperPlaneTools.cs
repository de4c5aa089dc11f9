// Stand-in for the PaperPlaneTools Alert and RateBox plug-in (native dialogs, not rebuilt): the
// shown dialog is kept with its buttons, so a player (the host or a test) can press one.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PaperPlaneTools
{
    public class AlertAndroidOptions
    {
        public bool Cancelable { get; set; } = true;
    }

    public class Alert
    {
        /// <summary>The dialog on screen, or null.</summary>
        public static Alert Shown { get; private set; }
        static Alert() { Host.Resetting += () => Shown = null; }

        public string Message { get; }
        public readonly List<(string title, Action action)> Buttons = new List<(string, Action)>();
        Action _dismiss;

        public Alert(string title, string message) { Message = message; }
        public Alert SetPositiveButton(string title, Action action) { Buttons.Add((title, action)); return this; }
        public Alert SetNegativeButton(string title, Action action) { Buttons.Add((title, action)); return this; }
        public Alert SetNeutralButton(string title, Action action) { Buttons.Add((title, action)); return this; }
        public Alert SetOnDismiss(Action action) { _dismiss = action; return this; }
        public Alert AddOptions(AlertAndroidOptions options) { return this; }

        public void Show()
        {
            Shown = this;
            // Only prints a line in this stub, while the plug-in opens a native dialog.
            Console.WriteLine("[Alert] " + Message + " [" + string.Join("] [", Buttons.Select(b => b.title)) + "]");
        }

        /// <summary>Presses the button with that title: its action runs, then the dialog is dismissed.</summary>
        public bool Press(string title)
        {
            var button = Buttons.FirstOrDefault(b => string.Equals(b.title, title, StringComparison.OrdinalIgnoreCase));
            if (button.title == null) return false;
            Shown = null;
            button.action?.Invoke();
            _dismiss?.Invoke();
            return true;
        }
    }

    public class RateBoxConditions
    {
        public int MinSessionCount, MinCustomEventsCount, DelayAfterInstallInSeconds, DelayAfterLaunchInSeconds, PostponeCooldownInSeconds;
        public bool RequireInternetConnection;
    }

    public class RateBoxTextSettings
    {
        public string Title, Message, RateButtonTitle, PostponeButtonTitle, RejectButtonTitle;
    }

    public class RateBoxSettings
    {
        public bool UseIOSReview;
    }

    /// <summary>Shows its rate, postpone and reject choices as an Alert and answers the listener by name.</summary>
    public class RateBox
    {
        public delegate void OnAccepted();
        public delegate void OnRejected();
        public delegate void OnDelayed();

        static RateBox _instance = new RateBox();
        static RateBox() { Host.Resetting += () => _instance = new RateBox(); }
        public static RateBox Instance => _instance;

        public bool DebugMode { get; set; }
        public string StoreUrl { get; private set; }
        public RateBoxTextSettings Texts { get; private set; }

        public static string GetStoreUrl(string iosAppId, string androidAppId) =>
            Application.platform == RuntimePlatform.IPhonePlayer ? "itms-apps://itunes.apple.com/app/id" + iosAppId
                : Application.platform == RuntimePlatform.Android ? "market://details?id=" + androidAppId
                : "https://play.google.com/store/apps/details?id=" + androidAppId;

        /// <summary>
        /// Empty in this stub, while the plug-in resets the counted sessions and events that its
        /// conditions are checked against.
        /// </summary>
        public void ClearStatistics() { }

        /// <summary>
        /// The conditions and settings are dropped here, so Show always prompts, while the plug-in
        /// shows the box only once its conditions are met.
        /// </summary>
        public void Init(string storeUrl, RateBoxConditions conditions, RateBoxTextSettings textSettings, RateBoxSettings settings)
        {
            StoreUrl = storeUrl;
            Texts = textSettings;
        }

        public void Show(AndroidJavaProxy listener)
        {
            new Alert(Texts.Title, Texts.Message)
                .SetPositiveButton(Texts.RateButtonTitle, () => { Application.OpenURL(StoreUrl); listener.Invoke("onAcceptClicked", null); })
                .SetNeutralButton(Texts.PostponeButtonTitle, () => listener.Invoke("onDelayClicked", null))
                .SetNegativeButton(Texts.RejectButtonTitle, () => listener.Invoke("onRejectClicked", null))
                .Show();
        }
    }
}
