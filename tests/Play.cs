using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using Server;
using Snow.Main;
using UnityEngine;
using UnityEngine.UI;

namespace Tests
{
    /// <summary>Starts the game as the example does, one engine and data folder a test.</summary>
    public static class Play
    {
        public static string DataPath { get; private set; }
        /// <summary>What the engine logged as exceptions since the launch (one thrown by a message, say).</summary>
        internal static readonly List<string> Exceptions = new List<string>();

        public static GameServer Launch(RuntimePlatform platform = RuntimePlatform.LinuxPlayer, SystemLanguage language = SystemLanguage.English,
            Action<GameServer> configure = null, bool sameData = false, GameServer server = null, bool keepAccounts = false)
        {
            if (!sameData) DataPath = Path.Combine(Path.GetTempPath(), "jumping-tests", Guid.NewGuid().ToString("N"));
            Debug.Quiet = true;
            GameServer s = Scenes.Start(DataPath, platform, language, server, keepAccounts ? Path.Combine(DataPath, "server-accounts.json") : null);
            Exceptions.Clear();
            Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Exception) Exceptions.Add(message); };
            configure?.Invoke(s);
            Host.RunUntil(() => Host.SceneIndex == 1 && GameManager.Instance != null, 30);
            Host.RunFor(0.5f);
            return s;
        }

        /// <summary>A player who has done the tutorial, on the main menu with the daily bonus closed.</summary>
        public static GameServer LaunchPlayer(Action<GameServer> configure = null)
        {
            GameServer s = Launch(configure: configure);
            GameManager.Instance.GameData.FinishTutorial = true;
            if (UIController.Instance.DailyBonus.activeSelf) Click("BonusExitButton");
            return s;
        }

        public static void Click(string name) => Program.Run("click", name);
        public static void Tap(string name) => Program.Run("tap", name);
        public static bool Active(string name) => GameObject.Find(name) != null;
        public static GameManager Game => GameManager.Instance;

        /// <summary>Taps the start area, so a round begins.</summary>
        public static void StartRound()
        {
            Tap("StartArea");
            Host.RunFor(1f);
        }

        /// <summary>Holds until the charge reaches power, releases and lets the jump end.</summary>
        public static void Jump(float power)
        {
            Host.Press(Program.PressPoint);
            Charge(power);
            Host.Release();
            Host.RunFor(1.5f);
        }

        /// <summary>Runs frames of one fixed step each, so every frame adds one step of power, and
        /// stops one step before power: the release frame adds the last.</summary>
        public static void Charge(float power)
        {
            Host.Frame(0.02f);
            Host.RunUntil(() => BottleManager.Instance.JumpPower >= power - 0.15f, 10, 0.02f);
        }

        /// <summary>Jumps far past the blocks and waits for the continue screen's No thanks.</summary>
        public static void Fall()
        {
            Jump(9);
            Host.RunUntil(() => Active("NoThanksButton"), 5);
        }

        /// <summary>Falls and declines the continue, so the round is over.</summary>
        public static void EndRound()
        {
            Fall();
            Click("NoThanksButton");
            Host.RunFor(1);
        }

        /// <summary>The charge that lands the player on the next block's centre.</summary>
        public static float PowerToNext()
        {
            Vector3 offset = BlockGenerator.Instance.NextPosition - BottleManager.Instance.transform.position;
            offset.y = 0;
            return offset.magnitude;
        }

        public static string[] Paths(GameServer s) => s.Received.Select(r => r.path).ToArray();
    }

    /// <summary>After each test: a job that logged an exception fails.</summary>
    public abstract class Checked : IDisposable
    {
        public void Dispose() => Xunit.Assert.Empty(Play.Exceptions);
    }
}
