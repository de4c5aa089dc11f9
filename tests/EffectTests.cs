/*
 * Runs the game's effect and audio helpers through the simulated host and checks what they leave
 * in the scene. It covers the perfect-landing rings, the fish particles and pooled fish icons, the
 * curved line, billboards and the FPS label, safe-area anchors, button blinking, the charge,
 * propeller and rocket effects, block pooling and the sound switch. Each test first starts the
 * game with Launch or LaunchPlayer from Play, then advances simulated time with Host.RunFor,
 * Host.RunUntil or Host.Frame and reads the resulting objects. The time spans in the asserts are
 * tied to how long each effect runs, so changing an effect's duration can break them.
 */
using System.Linq;
using PathologicalGames;
using Snow.Main;
using Snow.Utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Play;

namespace Tests
{
    /// <summary>Job 31: the game's effect helpers.</summary>
    public class EffectTests : Checked
    {
        /// <summary>
        /// One ring is still animating at 0.45 s, with its scale between 1 and 2 and its alpha at
        /// most 0.5, and it is gone by 0.65 s, so a ring lasts between 0.45 and 0.65 s. A combo of
        /// 5 still produces only three rings.
        /// </summary>
        [Fact]
        public void PerfectRingsGrowFadeAndGoOnePerComboUpToThree()
        {
            LaunchPlayer();
            BottleManager.Instance.GetComponentInChildren<EffectHelper>().PlayPerfectEffect(1);
            Host.RunFor(0.45f);
            Transform first = Object.FindObjectOfType<PerfectEffector>().transform;
            Assert.InRange(first.localScale.x, 1f, 2f);
            Assert.InRange(first.GetComponent<MeshRenderer>().material.color.a, 0f, 0.5f);
            Host.RunFor(0.2f);
            Assert.Null(Object.FindObjectOfType<PerfectEffector>());

            BottleManager.Instance.GetComponentInChildren<EffectHelper>().PlayPerfectEffect(5);
            Host.RunFor(0.45f);
            int rings = 0;
            // FindObjectOfType finds only active objects, so hiding each ring it returns lets the
            // next call find another one. The loop ends when none are left, and rings then holds
            // the count.
            for (PerfectEffector ring; (ring = Object.FindObjectOfType<PerfectEffector>()) != null; rings++) ring.gameObject.SetActive(false);
            Assert.Equal(3, rings);
        }

        /// <summary>
        /// About 0.9 s after the spin opens the fish panel, every live particle sits exactly at (3,
        /// 3, 0), where the controller pulls them. The finish callback has not yet run at that
        /// point and has run 0.5 s later. One more second empties the fish pool and hides the
        /// panel.
        /// </summary>
        [Fact]
        public void WonFishFlyToTheCounterAndTheirParticlesArePulledToTheTarget()
        {
            Launch();
            var fish = UIController.Instance.GetFishPanel.transform.Find("FishParticles").GetComponent<FishEffectController>();
            var particles = fish.GetComponent<ParticleSystem>();
            bool finished = false;
            fish.FinishCallback = () => finished = true;
            Click("SpinItButton");
            Host.RunUntil(() => UIController.Instance.GetFishPanel.activeSelf, 5);
            Assert.NotEmpty(PoolManager.Pools["FishPool"].Spawned);
            Host.RunFor(0.9f);
            // The buffer is sized to the current particle count, so GetParticles fills every slot.
            // If there are no particles, the array is empty and Assert.All passes without checking
            // anything.
            var buffer = new ParticleSystem.Particle[particles.particleCount];
            particles.GetParticles(buffer);
            Assert.All(buffer, p => Assert.Equal(new Vector3(3, 3, 0), p.position));
            Assert.False(finished);
            Host.RunFor(0.5f);
            Assert.True(finished);
            // The fish icons flew to the counter, faded and went back to the pool
            Host.RunFor(1);
            Assert.Empty(PoolManager.Pools["FishPool"].Spawned);
            Assert.False(UIController.Instance.GetFishPanel.activeSelf);
        }

        /// <summary>
        /// The points (0,0,0), (1,2,0) and (2,0,0) give the quadratic Bezier x = 2t, y = 4t(1 − t).
        /// Index 3 gives (0.5, 0.75) at t = 0.25 and index 6 gives (1, 1) at t = 0.5, so the
        /// samples are one twelfth apart in t and start at the first point.
        /// </summary>
        [Fact]
        public void TheCurvedLineFollowsTheBezierOfItsThreePoints()
        {
            Launch();
            var line = new GameObject("Line");
            var renderer = line.AddComponent<LineRenderer>();
            Vector3[] points = { Vector3.zero, new Vector3(1, 2, 0), new Vector3(2, 0, 0) };
            foreach (Vector3 p in points)
            {
                var point = new GameObject("Point").AddComponent<CurvedLinePoint>();
                point.transform.SetParent(line.transform, false);
                point.transform.position = p;
            }
            line.AddComponent<CurvedLineRenderer>().DrawLine = true;
            Host.Frame();
            // The positions are read only after the one Host.Frame that follows setting DrawLine.
            Assert.Equal(Vector3.zero, renderer.GetPosition(0));
            Assert.Equal(new Vector3(0.5f, 0.75f, 0), renderer.GetPosition(3));
            Assert.Equal(new Vector3(1, 1, 0), renderer.GetPosition(6));
        }

        /// <summary>
        /// The billboard's forward vector must equal the normalized direction from the board to
        /// MainCamera. After 1.1 s the FPS label shows the host's rate as 60.00, formatted with two
        /// decimals.
        /// </summary>
        [Fact]
        public void BillboardsFaceTheCameraAndTheFpsLabelCounts()
        {
            Launch();
            var board = new GameObject("Board");
            board.transform.position = new Vector3(3, 0, 2);
            board.AddComponent<Billboard>();
            Host.RunFor(1.1f);
            Vector3 toCamera = (GameObject.Find("MainCamera").transform.position - board.transform.position).normalized;
            Assert.Equal(toCamera, board.transform.rotation * Vector3.forward);
            Assert.Equal("60.00", GameObject.Find("FPS").GetComponent<Text>().text);
        }

        /// <summary>
        /// With a 2436-pixel-high screen and a safe area running from 102 up to 102 + 2202 = 2304,
        /// the bottom anchor is 102 / 2436 ≈ 0.0419 and the top anchor is 2304 / 2436 ≈ 0.9458,
        /// which rounds to 0.946 at three places.
        /// </summary>
        [Fact]
        public void SafeZoneAnchorsAreFractionsOfTheSafeArea()
        {
            Launch(configure: s =>
            {
                Screen.height = 2436;
                Screen.width = 1125;
                Screen.safeArea = new Rect(0, 102, 1125, 2202);
            });
            var rect = (RectTransform)UIController.Instance.MainMenu.transform;
            Assert.Equal(0.946, rect.anchorMax.y, 3);
            Assert.Equal(102f / 2436, rect.anchorMin.y, 4);
        }

        /// <summary>
        /// At 0.32 s the button image has fully faded in, with alpha 1. At 0.94 s exactly one
        /// fade-in has been signalled, and the alpha lies between 0.2 and 0.6, so the button is
        /// partway through fading out again.
        /// </summary>
        [Fact]
        public void ButtonsBlinkAndSignalEachFadeIn()
        {
            LaunchPlayer();
            var effect = GameObject.Find("PenguinsButton").GetComponent<ButtonEffect>();
            var image = effect.GetComponent<Image>();
            int fadeIns = 0;
            effect.onFadeIn += () => fadeIns++;
            effect.Show(true);
            Host.RunFor(0.32f);
            Assert.Equal(1f, image.color.a, 2);
            Host.RunFor(0.62f);
            Assert.Equal(1, fadeIns);
            Assert.InRange(image.color.a, 0.2f, 0.6f);
        }

        /// <summary>
        /// The Charging object exists only while the press is held. The propeller blades turn
        /// during the jump, shown by their y angle changing over 0.1 s, and stand still once the
        /// jump is over. The rocket's fire is on 0.2 s after the release and off 1.5 s later.
        /// </summary>
        [Fact]
        public void ChargingShowsItsParticlesAndPropellerAndRocketRunOnlyDuringAJump()
        {
            LaunchPlayer();
            Transform model = Game.PenguinParent.GetChild(0);
            var propeller = model.gameObject.AddComponent<PropellerAction>();
            GameObject blades = new GameObject("Blades");
            blades.transform.SetParent(model, false);
            // The private propeller field is set by reflection to the Blades object, so the test
            // has a transform whose rotation it can watch.
            typeof(PropellerAction).GetField("propeller", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(propeller, blades);
            BottleManager.Instance.Create();
            Host.RunFor(1);
            StartRound();
            Host.Press(Example.Program.PressPoint);
            Charge(0.3f);
            Assert.True(GameObject.Find("Charging") != null);
            Host.Release();
            Host.RunFor(0.2f);
            Assert.Null(GameObject.Find("Charging"));
            Quaternion turning = blades.transform.localRotation;
            Host.RunFor(0.1f);
            Assert.NotEqual(turning.eulerAngles.y, blades.transform.localRotation.eulerAngles.y);
            Host.RunFor(1.5f);
            Quaternion stopped = blades.transform.localRotation;
            Host.RunFor(0.2f);
            Assert.Equal(stopped.eulerAngles.y, blades.transform.localRotation.eulerAngles.y);

            Object.Destroy(propeller);
            var rocket = model.gameObject.AddComponent<RocketAction>();
            GameObject fire = new GameObject("Fire");
            fire.SetActive(false);
            typeof(RocketAction).GetField("fire", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(rocket, fire);
            // Host.Frame runs after Destroy so that the propeller has gone before the rocket's
            // jump. Init followed by Create then sets up the bottles again for that jump.
            Host.Frame();
            BottleManager.Instance.Init();
            BottleManager.Instance.Create();
            Host.RunFor(1);
            Host.Press(Example.Program.PressPoint);
            Charge(0.3f);
            Host.Release();
            Host.RunFor(0.2f);
            Assert.True(fire.activeSelf);
            Host.RunFor(1.5f);
            Assert.False(fire.activeSelf);
        }

        /// <summary>
        /// Outside a round, OnBecameInvisible leaves a block active. During a round, after 12
        /// scoring jumps and 3.1 s for the last landing, fewer than 14 blocks are still spawned, so
        /// blocks that were passed have gone back to the Blocks pool.
        /// </summary>
        [Fact]
        public void BlocksOutOfSightReturnToTheirPoolWhilePlaying()
        {
            LaunchPlayer();
            SpawnPool blocks = PoolManager.Pools["Blocks"];
            Transform first = blocks.Spawned.First();
            first.Find("Model").SendMessage("OnBecameInvisible");
            Assert.True(first.gameObject.activeSelf);

            // In play, blocks left out of view go back to the pool
            StartRound();
            for (int i = 0; i < 12; i++) Jump(PowerToNext() + 0.3f);
            Host.RunFor(3.1f);
            Assert.Equal(12, Game.Score);
            Assert.True(blocks.Spawned.Count() < 14);
        }

        /// <summary>
        /// PlayCount counts the Play calls made on the landing source. Landing adds one only while
        /// GameData.enableSound is true.
        /// </summary>
        [Fact]
        public void SoundsPlayOnlyWithSoundOn()
        {
            LaunchPlayer();
            AudioSource landing = GameObject.Find("landing").GetComponent<AudioSource>();
            Game.GameData.enableSound = false;
            AudioManager.Instance.Landing();
            Assert.Equal(0, landing.PlayCount);
            Game.GameData.enableSound = true;
            AudioManager.Instance.Landing();
            Assert.Equal(1, landing.PlayCount);
        }
    }
}
