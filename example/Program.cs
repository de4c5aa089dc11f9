// The start: does the engine's part and nothing more. Sets the settings, starts the server
// stand-in, loads scene 0, runs frames, and turns typed lines into touches, clicks and keys.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using PaperPlaneTools;
using Snow.Main;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class Program
    {
        /// <summary>Where a bare press lands: a spot no UI covers during play.</summary>
        public static readonly Vector2 PressPoint = new Vector2(540, 500);

        static readonly string[] NotPanels = { "PerfectTextGO", "QuickTextGO", "SpinItImage", "ExitImage", "bannerBackground" };

        const string Usage = "lines: press | release | hold SECONDS | tap NAME | click NAME | alert BUTTON | key escape | wait SECONDS | state | quit";

        public static int Main(string[] args)
        {
            RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
            SystemLanguage language = SystemLanguage.English;
            foreach (string arg in args)
            {
                switch (arg.ToLowerInvariant())
                {
                    case "android": platform = RuntimePlatform.Android; break;
                    case "iphone": case "ios": platform = RuntimePlatform.IPhonePlayer; break;
                    case "desktop": platform = RuntimePlatform.LinuxPlayer; break;
                    default:
                        if (!Enum.TryParse(arg, true, out language)) { Console.WriteLine("usage: [desktop|android|iphone] [English|Korean|Japanese]"); return 2; }
                        break;
                }
            }

            string dataPath = Path.Combine(Path.GetTempPath(), "jumping-example");
            Scenes.Start(dataPath, platform, language, accountsFile: Path.Combine(dataPath, "server-accounts.json"));
            Host.RunUntil(() => Host.SceneIndex == 1, 30);
            Host.RunFor(1);
            Console.WriteLine(Status());

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit") break;
                if (!Run(words[0], words.Length > 1 ? words[1].Trim() : null)) Console.WriteLine(Usage);
                Console.WriteLine(Status());
            }
            Scenes.Server.Dispose();
            return 0;
        }

        /// <summary>Carries out one typed line; false when the line can't be taken.</summary>
        public static bool Run(string verb, string argument)
        {
            float seconds = 0;
            bool hasSeconds = argument != null && float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds);
            switch (verb)
            {
                case "press": Host.Press(PressPoint); Host.Frame(); return true;
                case "release": Host.Release(); Host.RunFor(2.5f); return true;
                case "hold":
                    if (!hasSeconds) return false;
                    Host.Press(PressPoint);
                    Host.RunFor(seconds);
                    Host.Release();
                    Host.RunFor(2.5f);
                    return true;
                case "tap":
                    {
                        GameObject go = argument == null ? null : GameObject.Find(argument);
                        if (go == null || !(go.transform is RectTransform rect)) { Console.WriteLine("no UI object " + argument); return true; }
                        Host.Tap(rect);
                        Host.RunFor(0.5f);
                        return true;
                    }
                case "click":
                    {
                        Button button = argument == null ? null : GameObject.Find(argument)?.GetComponent<Button>();
                        if (button == null) { Console.WriteLine("no button " + argument); return true; }
                        button.Press();
                        Host.RunFor(0.5f);
                        return true;
                    }
                case "alert":
                    if (argument == null) return false;
                    if (Alert.Shown != null) { if (!Alert.Shown.Press(argument)) Console.WriteLine("no alert button " + argument); }
                    else if (AndroidJavaProxy.Last != null) AndroidJavaProxy.Last.Invoke("on" + char.ToUpper(argument[0]) + argument.Substring(1) + "Clicked", null);
                    else Console.WriteLine("no alert shown");
                    Host.RunFor(0.5f);
                    return true;
                case "key":
                    if (argument != "escape") return false;
                    Host.KeyDown(KeyCode.Escape);
                    Host.RunFor(0.2f);
                    return true;
                case "wait":
                    if (!hasSeconds) return false;
                    Host.RunFor(seconds);
                    return true;
                case "state": return true;
            }
            return false;
        }

        /// <summary>One line: game state, score, best, gems, eggs, pro, open panels, the shown alert.</summary>
        public static string Status()
        {
            GameManager game = GameManager.Instance;
            if (game == null) return "[status] splash";
            string panels = string.Join(",", typeof(UIController).GetFields().Where(f => f.FieldType == typeof(GameObject) && !NotPanels.Contains(f.Name))
                .Select(f => (GameObject)f.GetValue(UIController.Instance)).Where(g => g != null && g.activeSelf).Select(g => g.name));
            return $"[status] {game.GameStatus} score={game.Score} best={game.GameData.highScore} gems={game.GameData.gemCount} eggs={game.GameData.cupponCount} " +
                   $"pro={(bool)game.GameData.proVersion} panels={panels} alert={(Alert.Shown == null ? "-" : Alert.Shown.Message + " [" + string.Join("|", Alert.Shown.Buttons.Select(b => b.title)) + "]")}";
        }
    }
}
