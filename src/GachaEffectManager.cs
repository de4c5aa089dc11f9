/*
 * Holds the egg-breaking particles and sounds of a gacha effect and passes completion on through
 * the OnFinish event. Sounds play and stop only when GameManager's game data has enableSound set.
 */
using Snow.Utils;
using UnityEngine;
using Snow.Main;

public class GachaEffectManager : MonoBehaviour {

    public delegate void OnFinishCallback();
    public event OnFinishCallback OnFinish;

    [SerializeField] Camera mainCamera;
    [SerializeField] Camera gachaCamera;
    [SerializeField] ParticleSystem eggLeftParticle;
    [SerializeField] ParticleSystem eggRightParticle;
    [SerializeField] AudioSource soundOfBroken;
    [SerializeField] AudioSource soundOfFinish;

    private void PlayParticle() {
        this.eggLeftParticle.Play();
        this.eggRightParticle.Play();
    }

    private void AnimationComplete() {
        // The null check skips the call when no handler is subscribed, since invoking an event
        // with no subscribers would throw.
        if (this.OnFinish != null) {
            this.OnFinish();
        }
    }

    private void PlayBrokenSound() {
        if (GameManager.Instance.GameData.enableSound) {
            this.soundOfBroken.Play();
        }
    }

    private void PlayFinishSound() {
        if (GameManager.Instance.GameData.enableSound) {
            this.soundOfFinish.Play();
        }
    }

    public void StopFinishSound() {
        if (GameManager.Instance.GameData.enableSound) {
            this.soundOfFinish.Stop();
        }
    }
}
