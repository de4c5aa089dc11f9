/*
 * Reports gameplay statistics to the server through requests that get no callback and are skipped
 * when no reqToken is stored; PlayInfo also forwards the score to AppsFlyer.
 */
using Snow.Main;
using Snow.Utils;

public static class StatApiHandler
{
    /// <summary>
    /// relayPoint and relay default to 0 and false for plays without a relay.
    /// </summary>
    public static void PlayInfo(int score, int distance, int goods, int quickCount, int perfectCount, int relayPoint = 0, bool relay = false)
    {
        PlayInfoParam param = new PlayInfoParam
        {
            score = score,
            distance = distance,
            goods = goods,
            relay = relay,
            relayPoint = relayPoint,
            quickCount = quickCount,
            perfectCount = perfectCount
        };

        // The stat is skipped when there is no token, but the AppsFlyer event below is still sent.
        ApiSender.Send("jumping/stat/playInfo", param);

        // A roundsPlayed of exactly 1 marks the first round: 1 sends first_play and then play,
        // while 2 sends only play.
        bool first = GameManager.Instance.GameData.roundsPlayed == 1;
        AppsFlyerSender.SendPlay(score, first);
    }

    public static void ShowReward(string id)
    {
        RewardParam param = new RewardParam
        {
            id = id
        };

        ApiSender.Send("jumping/stat/showReward", param);
    }

    public static void ShowInterstitialAd()
    {
        ApiSender.Send("jumping/stat/showInterstitialAd", null);
    }

    public static void ButtonClick(string id)
    {
        ButtonParam param = new ButtonParam
        {
            id = id
        };

        ApiSender.Send("jumping/stat/buttonClick", param);
    }

    public static void GaugeBonus()
    {
        ApiSender.Send("jumping/stat/gaugeBonus", null);
    }
}

public class PlayInfoParam
{
    public int score;
    public int distance;
    public int goods;
    public bool relay;
    public int relayPoint;
    public int quickCount;
    public int perfectCount;
}

public class ButtonParam
{
    public string id;
}

public class RewardParam
{
    public string id;
}
