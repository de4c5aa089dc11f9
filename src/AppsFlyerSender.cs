/*
 * Reports a finished play to AppsFlyer as rich events that carry the score under the point key; a
 * first play sends first_play and then play, so play is counted for every round.
 */
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyerSender
{
    private static readonly string FIRST_PLAY = "first_play";
    private static readonly string PLAY = "play";
    private static readonly string POINT = "point";

    public static void SendPlay(int point, bool first = false)
    {
        if (first)
        {
            AppsFlyer.trackRichEvent(FIRST_PLAY, new Dictionary<string, string>
            {
                { POINT, point.ToString() }
            }
            );
        }

        AppsFlyer.trackRichEvent(PLAY, new Dictionary<string, string>
        {
            { POINT, point.ToString() }
        }
        );
    }
}
