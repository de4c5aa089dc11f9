// Stand-in for the Taptic plug-in (a device feature, not rebuilt): support is a setting; impacts are kept.
using UnityEngine;

namespace TapticPlugin
{
    public enum ImpactFeedback { Light }

    public static class TapticManager
    {
        public static bool Supported { get; set; }
        static TapticManager() { Host.Resetting += () => { Supported = false; }; }
        public static bool IsSupport() => Supported;
        public static void Impact(ImpactFeedback feedback) { }
    }
}
