// Stand-in for the AppsFlyer plug-in (an analytics service, not rebuilt): calls are printed and kept.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyer
{
    public static readonly List<(string name, Dictionary<string, string> values)> Events = new List<(string, Dictionary<string, string>)>();
    public static bool Started { get; private set; }

    static AppsFlyer() { Host.Resetting += () => { Events.Clear(); Started = false; }; }

    /// <summary>
    /// These setters store nothing, and init only sets Started and prints a line, whereas the
    /// plug-in configures and starts its SDK.
    /// </summary>
    public static void setIsDebug(bool debug) { }
    public static void setAppsFlyerKey(string key) { }
    public static void setAppID(string appId) { }
    public static void init(string key, string callbackObject) { Started = true; Console.WriteLine("[AppsFlyer] init"); }
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Events.Add((eventName, eventValues));
        Console.WriteLine("[AppsFlyer] " + eventName + " " + string.Join(",", eventValues));
    }
}
