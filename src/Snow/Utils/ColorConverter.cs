/*
 * Turns a hex string without a leading '#' into a Color: "RRGGBBAA" gives four channels, "RRGGBB"
 * gives three with alpha 1, and any other length gives white. Each two-digit pair is parsed base
 * 16 and divided by 255, so "FF8000" yields (1, 0.502, 0, 1).
 */
using System;
using UnityEngine;

namespace Snow.Utils
{    
    public static class ColorConverter
    {
        public static Color ToColor(string color)
        {
            // A string with a '#' is 7 or 9 characters long and falls through to white; non-hex
            // characters make Convert.ToInt32 throw FormatException.
            if (color.Length == 8)
            {
                string ss = "" + color[0] + color[1];
                string sss = "" + color[2] + color[3];
                string ssss = "" + color[4] + color[5];
                string sssss = "" + color[6] + color[7];
                return new Color(Convert.ToInt32(ss, 16) / 255f,
                Convert.ToInt32(sss, 16) / 255f,
                Convert.ToInt32(ssss, 16) / 255f,
                Convert.ToInt32(sssss, 16) / 255f);
            }
            else if (color.Length == 6)
            {
                string ss = "" + color[0] + color[1];
                string sss = "" + color[2] + color[3];
                string ssss = "" + color[4] + color[5];
                return new Color(Convert.ToInt32(ss, 16) / 255f,
                Convert.ToInt32(sss, 16) / 255f,
                Convert.ToInt32(ssss, 16) / 255f);
            }
            return Color.white;
        }
    }
}
