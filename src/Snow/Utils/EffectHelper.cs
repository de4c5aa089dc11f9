/*
 * Plays the character's charging, landing, perfect-landing, catching and falling effects using
 * objects assigned in the inspector. The charging, landing and catching systems are reused, with
 * emission and playback switched on each call. Perfect-landing and falling effects are new
 * instances created at this object's position.
 */
using UnityEngine;

namespace Snow.Utils {
    public class EffectHelper : MonoBehaviour {
        [SerializeField] ParticleSystem chargingParticleSystem;
        [SerializeField] ParticleSystem landingParticleSystem;
        [SerializeField] GameObject perfectLandingEffectPrefab;
        [SerializeField] ParticleSystem catchingParticleSystem;
        [SerializeField] ParticleSystem fallingParticleSystemPrefab;

        [SerializeField] int maxPerfectComboEffect = 3;
        [SerializeField] float termPerfectComboEffect = 0.2f;
        private readonly Vector3 initPosition = new Vector3(0f, 0.01f, 0f);
        private readonly Quaternion initRotation = Quaternion.Euler(90f, 0f, 0f);

        /// <summary>
        /// チャージ中エフェクトの表示の切り替え
        /// </summary>
        /// <param name="show"></param>
        public void ShowChargingEffect(bool show) {
            // パーティクルシステムを有効化
            // 常時Enableだとエフェクトをとめても再生され続けてしまうため
            if (show) {
                this.chargingParticleSystem.transform.gameObject.SetActive(true);
                EnableEmission(this.chargingParticleSystem, true);
                this.chargingParticleSystem.Play();
            } else {
                // When hiding, the object is deactivated first and emission is turned off after
                // Stop.
                this.chargingParticleSystem.transform.gameObject.SetActive(false);
                this.chargingParticleSystem.Stop();
                EnableEmission(this.chargingParticleSystem, false);
            }

        }

        /// <summary>
        /// 着地時、通常の着地のエフェクト
        /// </summary>
        public void PlayLandingEffect() {
            EnableEmission(this.landingParticleSystem, true);
            this.landingParticleSystem.Play();
        }

        /// <summary>
        /// 着地時、パーフェクトランディングの着地のエフェクト
        /// </summary>
        public void PlayPerfectEffect(int combo) {
            // The combo sets the number of effects, capped at the maximum; combo 5 with a max of 3
            // gives 3 effects, and combo 0 or less gives none.
            int effectNum = (combo > this.maxPerfectComboEffect) ? this.maxPerfectComboEffect : combo;
            // The coroutine is started by name with a single argument, so this string must match
            // the StartPerfectEffect method name.
            StartCoroutine("StartPerfectEffect", effectNum);
        }

        /// <summary>
        /// パーフェクトエフェクトの連続発生処理
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        private System.Collections.IEnumerator StartPerfectEffect(int count) {
            for (int i = 0; i < count; i++) {
                // The small y offset in initPosition lifts each instance just above this object's
                // position.
                Instantiate(this.perfectLandingEffectPrefab, this.transform.position + initPosition, Quaternion.identity);
                // With the default 0.2 s gap, three effects spawn at 0, 0.2 and 0.4 s.
                yield return new WaitForSeconds(this.termPerfectComboEffect);
            }
        }

        /// <summary>
        /// 釣れた時のエフェクトを再生する
        /// </summary>
        public void PlayCatchingEffect() {
            EnableEmission(this.catchingParticleSystem, true);
            this.catchingParticleSystem.Play();
        }

        /// <summary>
        /// エフェクトを表示する
        /// </summary>
        public void PlayFallingEffect() {
            // A new instance is created on every call, and this code keeps no reference to it.
            var fallingParticleSystem = Instantiate(this.fallingParticleSystemPrefab, this.transform.position, Quaternion.identity);
            fallingParticleSystem.Play();
        }

        /// <summary>
        /// パーティクルシステムのエミッターのEnableを切り替える
        /// </summary>
        /// <param name="particleSystem"></param>
        /// <param name="enable"></param>
        private void EnableEmission(ParticleSystem particleSystem, bool enable) {
            var emission = particleSystem.emission;
            // The emission flag is written only when it actually changes.
            if (emission.enabled != enable) {
                emission.enabled = enable;
            }
        }
    }
}
