/*
 * Holds the setup of one pooled platform block: its renderers, an optional animator, and three
 * edge distances that the generator uses to space blocks. While the game is playing, a block that
 * leaves the view returns itself to the block pool. Direction records which of two yaw
 * orientations the block was spawned with, and the distance getters swap the side and front/back
 * measures to match it.
 */
using UnityEngine;
using Snow.Utils;
using PathologicalGames;
using Random = UnityEngine.Random;

namespace Snow.Main
{
    public class BlockController : MonoBehaviour
    {
        [SerializeField]
        public Renderer[] Renderers;

        [SerializeField]
        public Animator Animator;

        [SerializeField]
        public float FrontDistance;

        [SerializeField]
        public float BackDistance;

        [SerializeField]
        public float SideDistnace;

        [SerializeField]
        private float _localScale = 0.7f;

        [SerializeField]
        public bool HasJumpedTrigger;

        public float LevelScale { get; set; }

        public int Direction { get; set; }

        private void OnBecameInvisible()
        {
            if (Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.GameStatus == GameStauts.PLAYING)
            {
                if (Animator != null)
                {
                    Animator.SetTrigger("OnReset");
                    // Animated blocks get the reset trigger first and leave the pool only after 3
                    // seconds; blocks without an Animator are despawned at once.
                    PoolManager.Pools[Constants.BLOCK_POOL].Despawn(transform,3f);
                } else
                {
                    PoolManager.Pools[Constants.BLOCK_POOL].Despawn(transform);
                }
            }
        }

        /// <summary>
        /// Returns SideDistnace when this block's Direction and the travel direction are both zero
        /// or both non-zero, and BackDistance otherwise, times _localScale; for example,
        /// SideDistnace 1.5 gives 1.05 at the default 0.7.
        /// </summary>
        public float GetFirstDistance(int direction)
        {
            float distance;
            if (Direction == 0)
            {
                if (direction == 0)
                {
                    distance = SideDistnace;
                } else
                {
                    distance = BackDistance;
                }
            } else
            {
                if (direction == 0)
                {
                    distance = BackDistance;
                }
                else
                {
                    distance = SideDistnace;
                }
            }
            return distance * _localScale;        
        }

        /// <summary>
        /// Same choice as GetFirstDistance, but with FrontDistance in place of BackDistance.
        /// </summary>
        public float GetSecondDistance(int direction)
        {
            float distance;
            if (Direction == 0)
            {
                if(direction == 0)
                {
                    distance = SideDistnace;
                }
                else
                {
                    distance = FrontDistance;
                }
            } else
            {
                if (direction == 0)
                {
                    distance = FrontDistance;
                }
                else
                {
                    distance = SideDistnace;
                }
            }
            return distance * _localScale;
        }

    }
}
