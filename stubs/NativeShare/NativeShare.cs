// Stand-in for the NativeShare plug-in (the device's share sheet, not rebuilt): the shared text and
// file are printed and kept.
using System;
using UnityEngine;

public static class NativeShare
{
    public static string LastText { get; private set; }
    public static string LastPath { get; private set; }
    static NativeShare() { Host.Resetting += () => LastText = LastPath = null; }

    public static void Share(string text, string path)
    {
        LastText = text;
        LastPath = path;
        Console.WriteLine("[Share] " + text.Replace("\n", " | ") + " <" + path + ">");
    }
}
