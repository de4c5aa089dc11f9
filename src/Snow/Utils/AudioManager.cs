/*
 * Plays one-shot game sound effects from AudioSources assigned in the inspector, each gated by
 * GameManager's enableSound flag read at call time. The jump-charge sound is special: PrepareJump
 * starts a coroutine that keeps it alive until CanclePrepare or Jumping stops both the coroutine
 * and the source. Most play methods skip a source left unassigned, but GameStart and the gacha,
 * roulette and bonus methods call Play directly on theirs.
 */
using System.Collections;
using System.Collections.Generic;
using Snow.Main;
using UnityEngine;

namespace Snow.Utils
{    
    public class AudioManager : Singleton<AudioManager>
    {
        [SerializeField]
        private AudioSource uiButton;
        [SerializeField]
        private AudioSource starting;
        [SerializeField]
        private AudioSource preparing;
        [SerializeField]
        private AudioSource jumping;
        [SerializeField]
        private AudioSource landing;
        [SerializeField]
        private AudioSource falling;
        [SerializeField]
        private AudioSource generatingBlock;
        [SerializeField]
        private AudioSource catchingFish;
        [SerializeField]
        private AudioSource gachaBrokenEgg;
        [SerializeField]
        private AudioSource gachaShowCharacter;
        [SerializeField]
        private AudioSource roulette;
        [SerializeField]
        private AudioSource bonusFishes;

        /// <summary>
        /// Handle of the running Preparing coroutine, kept so CanclePrepare can stop it;
        /// PrepareJump replaces it on every call.
        /// </summary>
        private Coroutine prepareCoroutine;

        public void ButtonClick()
        {
            if (!GameManager.Instance.GameData.enableSound)
                return;
            if (uiButton != null)
                uiButton.Play();
        }
        public void GameStart()
        {
            if (!GameManager.Instance.GameData.enableSound)
                return;
            starting.Play();
        }
        public void PrepareJump()
        {
            if (!GameManager.Instance.GameData.enableSound)
                return;
            // Stops any earlier charge first, so repeated PrepareJump calls never leave two
            // Preparing coroutines running.
            CanclePrepare();
            prepareCoroutine = StartCoroutine(Preparing());
        }
        /// <summary>
        /// Starts the charge sound once and then yields every frame forever, so the coroutine lives
        /// until StopCoroutine ends it; with no source assigned it ends at once.
        /// </summary>
        IEnumerator Preparing()
        {
            if (preparing != null)
            {
                preparing.Play();
                while (true)
                {
                    yield return null;
                }
            }
        }
        /// <summary>
        /// Stops the source as well as the coroutine, because the coroutine only started playback
        /// and halting it alone would let the sound run on.
        /// </summary>
        public void CanclePrepare()
        {
            if (prepareCoroutine != null)
            {
                if (preparing != null)
                    preparing.Stop();
                StopCoroutine(prepareCoroutine);
            }
        }
        public void Jumping()
        {
            // Runs before the sound check, so a charge sound already playing is cut off on jump
            // even if sound was turned off in the meantime.
            CanclePrepare();
            if (!GameManager.Instance.GameData.enableSound)
                return;
            if (jumping != null)
                jumping.Play();
        }
        public void Landing()
        {
            if (!GameManager.Instance.GameData.enableSound)
                return;
            if (landing != null)
                landing.Play();
        }
        public void Failing()
        {
            if (!GameManager.Instance.GameData.enableSound)
                return;
            if (falling != null)
                falling.Play();
        }
        public void CreateBlock()
        {
            if (!GameManager.Instance.GameData.enableSound)
                return;
            if (generatingBlock != null)
                generatingBlock.Play();
        }
        public void CatchingFish()
        {
            if (!GameManager.Instance.GameData.enableSound)
                return;
            if (catchingFish != null)
                catchingFish.Play();
        }
        public void GachaBrokenEgg()
        {
            if (!GameManager.Instance.GameData.enableSound)
                return;
            gachaBrokenEgg.Play();
        }
        public void GachaShowCharacter()
        {
            if (!GameManager.Instance.GameData.enableSound)
                return;
            gachaShowCharacter.Play();
        }
        public void SpinRoulette()
        {
            if (!GameManager.Instance.GameData.enableSound)
                return;
            roulette.Play();
        }
        public void GetBonusFishes()
        {
            if (!GameManager.Instance.GameData.enableSound)
                return;
            bonusFishes.Play();
        }

    }
}
