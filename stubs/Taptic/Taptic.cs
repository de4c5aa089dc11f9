// Stand-in for the Taptic plug-in (a device feature, not rebuilt): support is a setting; impacts are kept.
using UnityEngine;

namespace TapticPlugin
{
    public enum ImpactFeedback { Light, Medium, Heavy }

    public static class TapticManager
    {
        public static bool Supported { get; set; }
        public static int Impacts { get; private set; }
        static TapticManager() { Host.Resetting += () => { Supported = false; Impacts = 0; }; }
        public static bool IsSupport() => Supported;
        public static void Impact(ImpactFeedback feedback) { Impacts++; }
    }
}
