/*
 * Builds the chain of platforms the player jumps along: CreateFirstBlock places a block at the
 * origin, then each CreateNewBlock spawns the next one a random gap away along x or z, as last
 * chosen by ChangeDirection. Block type, size and gap depend on a level from 1 to 10, derived from
 * GameManager's box count, which both create methods increment. Blocks come from the "Blocks" pool
 * and get a material from a lazily loaded asset bundle. Each new block enters with a drop or grow
 * tween, and the tween's completion may spawn an egg through GameManager. CheckBlock then promotes
 * the next block to current, and ReadyJump/StartJump squash and restore the current block around a
 * jump.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Snow.Utils;
using PathologicalGames;
using DG.Tweening;
using System.IO;
using Random = UnityEngine.Random;

namespace Snow.Main
{
    /// <summary>
    /// All placement state persists between calls, so CreateFirstBlock must run before
    /// CreateNewBlock, which reads currentBlock's controller.
    /// </summary>
    public class BlockGenerator : Singleton<BlockGenerator>
    {
        /// <summary>
        /// CheckGem raises eggs by this plus 0.08 above the new block's position.
        /// </summary>
        [SerializeField]
        public float BlockHalfHeight = 0.7f;

        /// <summary>
        /// Spawn point of the first block of every chain.
        /// </summary>
        public readonly Vector3 initPosition = new Vector3(0, 0, 0);
        /// <summary>
        /// Position given to the latest block from CreateNewBlock; CheckGem places eggs relative to
        /// it.
        /// </summary>
        private Vector3 _nextPosition;
        public Vector3 NextPosition
        {
            get { return _nextPosition; }
        }
        /// <summary>
        /// Position of the current block; each new gap is measured from here.
        /// </summary>
        private Vector3 _currentPosition;
        public Vector3 CurrentPositon
        {
            get { return _currentPosition; }
        }

        /// <summary>
        /// Counts blocks made by CreateNewBlock since CreateFirstBlock reset it; this is separate
        /// from GameManager.BoxCount, which drives the level.
        /// </summary>
        public int BoxCount { get; private set; }

        /// <summary>
        /// Travel axis for the next block: 0 means +x, any other value +z; it is set only by
        /// ChangeDirection.
        /// </summary>
        public int Direction { get; private set; }

        /// <summary>
        /// Five tiers of block variants: Item1 is the pool prefab name, and Item1 and Item2
        /// together name the material asset. Higher tiers join the pick pool as the level rises.
        /// </summary>
        private Tuple<byte, byte>[] Level1;
        /// <summary>
        /// Each levelNCount is a running total through tier N, which lets GetBlockTuple map one
        /// index across the tiers as if they were one array.
        /// </summary>
        private int level1Count;

        private Tuple<byte, byte>[] Level2;
        private int level2Count;

        private Tuple<byte, byte>[] Level3;
        private int level3Count;

        private Tuple<byte, byte>[] Level4;
        private int level4Count;

        private Tuple<byte, byte>[] Level5;
        private int level5Count;

        /// <summary>
        /// currentBlock is the block being jumped from; nextBlock is the latest spawned target
        /// until CheckBlock promotes it.
        /// </summary>
        private GameObject currentBlock;
        private GameObject nextBlock;

        /// <summary>
        /// Inclusive upper GameManager.BoxCount bounds for levels 1 to 9; anything past LEVEL_9 is
        /// level 10.
        /// </summary>
        private static readonly int LEVEL_1 = 10;
        private static readonly int LEVEL_2 = 30;
        private static readonly int LEVEL_3 = 50;
        private static readonly int LEVEL_4 = 80;
        private static readonly int LEVEL_5 = 120;
        private static readonly int LEVEL_6 = 200;
        private static readonly int LEVEL_7 = 300;
        private static readonly int LEVEL_8 = 500;
        private static readonly int LEVEL_9 = 1000;

        /// <summary>
        /// Colliders toggled together by EnableCollider and DisableCollider.
        /// </summary>
        private List<Collider> currentCollider = new List<Collider>();
        private List<Collider> nextCollider = new List<Collider>();

        /// <summary>
        /// Gems granted since CreateFirstBlock; CheckGem compares it against cumulative per-level
        /// caps.
        /// </summary>
        private int gemCount = 0;

        /// <summary>
        /// Saved by ReadyJump so that StartJump can tween back to them.
        /// </summary>
        private float initScaleY;
        private float initMoveY;

        /// <summary>
        /// Cached after the first successful load; a failed load leaves it null, so the next call
        /// tries again.
        /// </summary>
        private AssetBundle _assetBundle;

        /// <summary>
        /// Counts CheckGem calls made at level 10; an egg is made on every tenth.
        /// </summary>
        private int level10Box;

        protected override void Awake()
        {
            base.Awake();

            // Level1
            Level1 = new Tuple<byte, byte>[] {
                Tuple.Create((byte)1,(byte)0), Tuple.Create((byte)1,(byte)4),
                Tuple.Create((byte)2,(byte)0),
                Tuple.Create((byte)3,(byte)0), Tuple.Create((byte)3,(byte)4),
                Tuple.Create((byte)4,(byte)0),
                Tuple.Create((byte)7,(byte)0), Tuple.Create((byte)7,(byte)4),
                Tuple.Create((byte)8,(byte)0),
                Tuple.Create((byte)9,(byte)0),
                Tuple.Create((byte)11,(byte)0),
                Tuple.Create((byte)17,(byte)0), Tuple.Create((byte)17,(byte)1), Tuple.Create((byte)17,(byte)2),
                Tuple.Create((byte)18,(byte)0), Tuple.Create((byte)18,(byte)1), Tuple.Create((byte)18,(byte)2),
                Tuple.Create((byte)19,(byte)0), Tuple.Create((byte)19,(byte)2), Tuple.Create((byte)19,(byte)3),
                Tuple.Create((byte)20,(byte)0), Tuple.Create((byte)20,(byte)2), Tuple.Create((byte)20,(byte)3),
                Tuple.Create((byte)21,(byte)0), Tuple.Create((byte)21,(byte)2), Tuple.Create((byte)21,(byte)3),
                Tuple.Create((byte)24,(byte)0), Tuple.Create((byte)24,(byte)2),
                Tuple.Create((byte)25,(byte)0), Tuple.Create((byte)25,(byte)1)
            };
            level1Count = Level1.Length;

            // Level2
            Level2 = new Tuple<byte, byte>[]
            {
                Tuple.Create((byte)1,(byte)1),
                Tuple.Create((byte)2,(byte)1),
                Tuple.Create((byte)3,(byte)1),
                Tuple.Create((byte)4,(byte)1),
                Tuple.Create((byte)7,(byte)1),
                Tuple.Create((byte)8,(byte)1),
                Tuple.Create((byte)9,(byte)1),
                Tuple.Create((byte)11,(byte)1),
                Tuple.Create((byte)13,(byte)0),
                Tuple.Create((byte)15,(byte)0), Tuple.Create((byte)15,(byte)1),
                Tuple.Create((byte)17,(byte)3), Tuple.Create((byte)17,(byte)4),
                Tuple.Create((byte)25,(byte)2), Tuple.Create((byte)25,(byte)3),
                Tuple.Create((byte)26,(byte)0), Tuple.Create((byte)26,(byte)1)
            };
            // Cumulative, so it includes Level1's entries as well.
            level2Count = level1Count + Level2.Length;

            // Level3
            Level3 = new Tuple<byte, byte>[]
            {
                Tuple.Create((byte)1,(byte)2),
                Tuple.Create((byte)2,(byte)2),
                Tuple.Create((byte)3,(byte)2),
                Tuple.Create((byte)4,(byte)2),
                Tuple.Create((byte)7,(byte)2),
                Tuple.Create((byte)8,(byte)2),
                Tuple.Create((byte)9,(byte)2),
                Tuple.Create((byte)11,(byte)2),
                Tuple.Create((byte)12,(byte)0), Tuple.Create((byte)12,(byte)1),
                Tuple.Create((byte)13,(byte)1),
                Tuple.Create((byte)16,(byte)0), Tuple.Create((byte)16,(byte)1),
                Tuple.Create((byte)19,(byte)3),
                Tuple.Create((byte)20,(byte)3),
                Tuple.Create((byte)21,(byte)3),
                Tuple.Create((byte)22,(byte)0), Tuple.Create((byte)22,(byte)1),
                Tuple.Create((byte)23,(byte)0), Tuple.Create((byte)23,(byte)3),
                Tuple.Create((byte)24,(byte)1), Tuple.Create((byte)24,(byte)3),
                Tuple.Create((byte)26,(byte)2), Tuple.Create((byte)26,(byte)3)
            };
            level3Count = level2Count + Level3.Length;

            // Level4
            Level4 = new Tuple<byte, byte>[]
            {
                Tuple.Create((byte)1,(byte)3),
                Tuple.Create((byte)2,(byte)3),
                Tuple.Create((byte)3,(byte)3),
                Tuple.Create((byte)4,(byte)3),
                Tuple.Create((byte)7,(byte)3),
                Tuple.Create((byte)10,(byte)0), Tuple.Create((byte)10,(byte)1),
                Tuple.Create((byte)12,(byte)2), Tuple.Create((byte)12,(byte)3),
                Tuple.Create((byte)13,(byte)2),
                Tuple.Create((byte)14,(byte)0),
                Tuple.Create((byte)16,(byte)2), Tuple.Create((byte)16,(byte)3),Tuple.Create((byte)16,(byte)4),
                Tuple.Create((byte)19,(byte)4),
                Tuple.Create((byte)20,(byte)4),
                Tuple.Create((byte)21,(byte)4),
                Tuple.Create((byte)22,(byte)2), Tuple.Create((byte)22,(byte)3),
                Tuple.Create((byte)23,(byte)1), Tuple.Create((byte)23,(byte)2)
            };
            level4Count = level3Count + Level4.Length;

            // Level5
            Level5 = new Tuple<byte, byte>[]
            {
                Tuple.Create((byte)10,(byte)2), Tuple.Create((byte)10,(byte)3),
                Tuple.Create((byte)12,(byte)4),
                Tuple.Create((byte)14,(byte)2)
            };
            level5Count = level4Count + Level5.Length;

        }

        public void DeleteAll()
        {
            // Returns every block spawned from the block pool to it in one call.
            PoolManager.Pools[Constants.BLOCK_POOL].DespawnAll();
        }

        public void ReadyJump()
        {
            if (currentBlock != null)
            {
                // Saves the starting values before squashing; StartJump depends on them, so it
                // must come after this call.
                initScaleY = currentBlock.transform.localScale.y;
                initMoveY = currentBlock.transform.position.y;
                // Squashes the block to half height over 1.5 s at a linear rate; the tween is
                // tagged with the id "ScaleBlock".
                currentBlock.transform.DOScaleY(currentBlock.transform.localScale.y * 0.5f, 1.5f).SetId("ScaleBlock").SetEase(Ease.Linear);
            }
        }

        public void StartJump()
        {
            if (currentBlock != null)
            {
                // Bounces back to the saved height and y over 0.5 s; without an earlier ReadyJump,
                // these fields hold zeros or values from a previous block.
                currentBlock.transform.DOScaleY(initScaleY, 0.5f).SetEase(Ease.OutBounce);
                currentBlock.transform.DOLocalMoveY(initMoveY, 0.5f).SetEase(Ease.OutBounce);
            }
        }

        public bool IsCurrentBlock(GameObject gameObject)
        {
            // Compares references, so another instance of the same prefab gives false.
            if (gameObject == currentBlock)
            {
                return true;
            }
            return false;
        }

        public void CreateFirstBlock()
        {
            // Restarts the gem and local box counts for a new chain; GameManager.BoxCount is not
            // reset here, so the first block's level follows its current value.
            gemCount = 0;
            BoxCount = 0;
            var currentBlockTuple = GetBlockTuple(GetLevel());

            // 0 yaws the block 90 degrees and 1 yaws it 180; the controller's Direction records
            // which, so its distance getters pick the matching edges.
            int currentDirection = Random.Range(0, 2);
            Quaternion quat = (currentDirection == 0) ? Quaternion.Euler(0, 90, 0) : Quaternion.Euler(0, 180, 0);
            var newBlockPrefab = PoolManager.Pools["Blocks"].prefabs[currentBlockTuple.Item1.ToString()];
            var newBlock = PoolManager.Pools["Blocks"].Spawn(newBlockPrefab, initPosition, quat);

            // Material name joins Item1 and Item2 with a hyphen, e.g. items 3 and 4 give "3-4".
            string filename = currentBlockTuple.Item1 + "-" + currentBlockTuple.Item2;
            var newMaterial = LoadMaterial(filename);
            ApplyMaterial(newBlock, newMaterial);

            var newBlockController = newBlock.GetComponent<BlockController>();
            newBlockController.Direction = currentDirection;
            // Fixed scale for the first block; CreateNewBlock multiplies this block's
            // GetFirstDistance by it.
            newBlockController.LevelScale = 1.2f;

            if (newBlockController.Animator != null)
            {
                // Rebind resets the pooled Animator's state before the creation trigger replays.
                newBlockController.Animator.Rebind();
                newBlockController.Animator.SetTrigger("OnCreated");
            }
            Singleton<GameManager>.Instance.BoxCount++;

            _currentPosition = initPosition;
            // Horizontal axes scale by 1.2 while the height stays 1.
            Vector3 newScale = Vector3.one * 1.2f;
            newScale.y = 1;
            newBlock.localScale = newScale;

            // nextBlock is not set here, so CreateNewBlock must run before CheckBlock.
            currentBlock = newBlock.gameObject;
        }

        public void ChangeDirection()
        {
            // Integer Random.Range excludes the upper bound, so the result is 0 or 1.
            Direction = Random.Range(0, 2);
        }

        public void CreateNewBlock()
        {
            // The level is read here before GameManager.BoxCount is incremented, while ScaleBlock
            // and GetNextBlockDistance below read it after; at a count of 10 the type comes from
            // level 1 but the size and gap come from level 2.
            var newBlockTuple = GetBlockTuple(GetLevel());

            int newDirection = Random.Range(0, 2);
            Quaternion quat = (newDirection == 0) ? Quaternion.Euler(0, 90, 0) : Quaternion.Euler(0, 180, 0);
            var newBlockPrefab = PoolManager.Pools["Blocks"].prefabs[newBlockTuple.Item1.ToString()];
            // Spawned at the origin, then moved below once the gap is known.
            var newBlock = PoolManager.Pools["Blocks"].Spawn(newBlockPrefab, Vector3.zero, quat);

            string filename = newBlockTuple.Item1 + "-" + newBlockTuple.Item2;
            var newMaterial = LoadMaterial(filename);
            ApplyMaterial(newBlock, newMaterial);

            var newBlockController = newBlock.GetComponent<BlockController>();
            newBlockController.Direction = newDirection;
            if (newBlockController.Animator != null)
            {
                newBlockController.Animator.SetTrigger("OnCreated");
            }


            Singleton<GameManager>.Instance.BoxCount++;

            float scale = ScaleBlock();
            newBlockController.LevelScale = scale;
            Vector3 newScale = Vector3.one * scale;
            newScale.y = 1;

            // Combines the new block's trailing edge and the current block's leading edge, each
            // scaled again by its block's level scale; their sum is the smallest gap allowed.
            float nextBlockDist = newBlockController.GetSecondDistance(Direction) * scale;
            float currentBlockDist = currentBlock.GetComponent<BlockController>().GetFirstDistance(Direction) * currentBlock.GetComponent<BlockController>().LevelScale;
            float newDistance = GetNextBlockDistance(nextBlockDist, currentBlockDist);

            // Offsets from the current block along the axis chosen by Direction, leaving y
            // unchanged.
            _nextPosition = _currentPosition;
            if (Direction == 0)
            {
                _nextPosition.x += newDistance;
            }
            else
            {
                _nextPosition.z += newDistance;
            }

            // Half the time the block drops from 2 units above with a bounce; otherwise it grows
            // from a small squashed size. Both paths call CheckGem only when the 0.4 s tween ends.
            if (Random.Range(0, 2) == 0)
            {
                Vector3 startPos = new Vector3(_nextPosition.x, _nextPosition.y + 2, _nextPosition.z);
                newBlock.position = startPos;
                newBlock.DOLocalMoveY(_nextPosition.y, 0.4f).SetEase(Ease.OutBounce).OnComplete(CheckGem);
                newBlock.localScale = newScale;
            }
            else
            {
                newBlock.position = _nextPosition;
                newBlock.localScale = new Vector3(0.5f, 0.3f, 0.5f);
                newBlock.DOScale(newScale, 0.4f).SetEase(Ease.OutBounce).OnComplete(CheckGem);
            }

            // Becomes currentBlock only when CheckBlock runs.
            nextBlock = newBlock.gameObject;          

            BoxCount++;
            Singleton<AudioManager>.Instance.CreateBlock();
        }

        /// <summary>
        /// Picks the gap between block centres: sd+fd keeps the two edges apart, and the level's
        /// maxDistance caps the spread. For example, at level 3 (max 3.8) with sd 1.0 and fd 1.2,
        /// the gap is random in 2.2–3.8; if sd+fd were 4.0, it would be 4.0–4.2 instead.
        /// </summary>
        private float GetNextBlockDistance(float sd, float fd)
        {
            float distance = 0;
            int level = GetLevel();

            // GetLevel returns only 1 to 10, so one of the cases below always replaces this value.
            float maxDistance = 3f;
            switch (level)
            {
                case 1:
                    maxDistance = 3.3f;
                    break;
                case 2:
                    maxDistance = 3.5f;
                    break;
                case 3:
                    maxDistance = 3.8f;
                    break;
                case 4:
                    maxDistance = 4f;
                    break;
                case 5:
                    maxDistance = 4.2f;
                    break;
                case 6:
                    maxDistance = 4.5f;
                    break;
                case 7:
                    maxDistance = 4.8f;
                    break;
                case 8:
                    maxDistance = 4.9f;
                    break;
                case 9:
                    maxDistance = 5f;
                    break;
                case 10:
                    maxDistance = 5f;
                    break;
            }

            if ((sd + fd) > maxDistance)
            {
                distance = Random.Range(sd + fd, sd + fd + 0.2f);
            } else
            {
                distance = Random.Range(sd + fd, maxDistance);
            }
            return distance;
        }

        /// <summary>
        /// Loads a material by name from the "blocks" bundle in StreamingAssets; the result is null
        /// if the bundle can't load or if LoadAsset finds no asset with that name.
        /// </summary>
        private Material LoadMaterial(string filename)
        {
            if(_assetBundle == null)
            {
                _assetBundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, "blocks"));
            }

            if (_assetBundle != null)
            {
                var loadedMaterial = _assetBundle.LoadAsset<Material>(filename);
                return loadedMaterial;
            }
            else
            {
                Debug.LogError("Cannot load material");
                return null;
            }

        }

        /// <summary>
        /// Puts the one material into every material slot of every renderer listed on the block's
        /// BlockController; an empty Renderers array leaves the block unchanged.
        /// </summary>
        private void ApplyMaterial(Transform block, Material material)
        {
            BlockController blockController = block.GetComponent<BlockController>();

            var renders = blockController.Renderers;
            if(renders.Length == 1)
            {
                var materials = renders[0].materials;
                if (materials.Length > 1)
                {
                    // A renderer with several slots gets a fresh array of the same length, every
                    // entry the same material.
                    Material[] newMaterials = new Material[materials.Length];
                    for (int i=0; i < materials.Length; i++)
                    {
                        newMaterials[i] = material;
                    }
                    renders [0].materials = newMaterials;

                } else
                {
                    renders [0].material = material;
                }
            } else
            {
                foreach (Renderer renderer in renders)
                {
                    var materials = renderer.materials;
                    if (materials.Length > 1)
                    {
                        Material[] newMaterials = new Material[materials.Length];
                        for (int i = 0; i < materials.Length; i++)
                        {
                            newMaterials[i] = material;
                        }
                        renderer.materials = newMaterials;

                    }
                    else
                    {
                        renderer.material = material;
                    }
                }
            }

        }

        /// <summary>
        /// Runs after a new block's entrance tween and may place an egg on it. Levels 1–9 go
        /// through MakeGem with a cumulative gem cap, a chance value and the level's box threshold;
        /// level 10 skips MakeGem and places an egg on every tenth call.
        /// </summary>
        private void CheckGem()
        {
            int level = GetLevel();
            int maxGem = 0;

            switch (level)
            {
                case 1:
                    maxGem = 1;
                    // Chance value is 10 / 2 = 5.
                    if (!MakeGem(maxGem, LEVEL_1 / 2, LEVEL_1))
                    {
                        return;
                    }
                    break;
                case 2:
                    maxGem = 3;
                    if (!MakeGem(maxGem, 5, LEVEL_2))
                    {
                        return;
                    }
                    break;
                case 3:
                    maxGem = 5;
                    // Chance value is 50 / 10 = 5.
                    if (!MakeGem(maxGem, LEVEL_3 / 10, LEVEL_3))
                    {
                        return;
                    }
                    break;
                case 4:
                    maxGem = 8;
                    if (!MakeGem(maxGem, 5, LEVEL_4))
                    {
                        return;
                    }
                    break;
                case 5:
                    maxGem = 11;
                    if (!MakeGem(maxGem, 6, LEVEL_5))
                    {
                        return;
                    }
                    break;
                case 6:
                    maxGem = 16;
                    // Chance value is (200 - 120) / 10 = 8.
                    if (!MakeGem(maxGem, (LEVEL_6 - LEVEL_5) / 10, LEVEL_6))
                    {
                        return;
                    }
                    break;
                case 7:
                    maxGem = 24;
                    if (!MakeGem(maxGem, 6, LEVEL_7))
                    {
                        return;
                    }
                    break;
                case 8:
                    maxGem = 44;
                    if (!MakeGem(maxGem, 5, LEVEL_8))
                    {
                        return;
                    }
                    break;
                case 9:
                    maxGem = 89;
                    if (!MakeGem(maxGem, 5, LEVEL_9))
                    {
                        return;
                    }
                    break;
                case 10:
                    // Calls 1–9 return early; the 10th, 20th and so on fall through to MakeEgg.
                    level10Box += 1;
                    if (!(level10Box % 10 == 0))
                    {
                        return;
                    }
                    break;
            }

            // Places the egg BlockHalfHeight plus 0.08 above the latest block's position.
            Singleton<GameManager>.Instance.MakeEgg(_nextPosition + new Vector3(0, BlockHalfHeight + 0.08f, 0));

        }

        /// <summary>
        /// Grants a gem only while the running total is under maxGem, and then either by chance or
        /// when the boxes left before the level's threshold are no more than the gems still
        /// allowed, which forces the cap to be reached. For example, with maxGem 3, gemCount 1,
        /// threshold 30 and a box count of 28, the check 2 ≤ 2 grants one.
        /// </summary>
        private bool MakeGem(int maxGem, int maxChance, int level)
        {
            if(gemCount >= maxGem)
            {
                return false;
            }

            int boxCount = Singleton<GameManager>.Instance.BoxCount;

            // Integer Random.Range(0, 2*maxChance) yields 0 to 2*maxChance-1, so hitting maxChance
            // has a 1-in-(2*maxChance) chance, e.g. 1 in 10 for maxChance 5.
            if(Random.Range(0, maxChance * 2) == maxChance || (level - boxCount) <= (maxGem - gemCount))
            {
                gemCount++;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Chooses uniformly among the tiers unlocked at this level: tier 1 always, and tier N from
        /// level N onward, for N up to 5.
        /// </summary>
        private Tuple<byte, byte> GetBlockTuple(int level)
        {
            int arrayLength = Level1.Length;
            arrayLength += level > 1 ? Level2.Length : 0;
            arrayLength += level > 2 ? Level3.Length : 0;
            arrayLength += level > 3 ? Level4.Length : 0;
            arrayLength += level > 4 ? Level5.Length : 0;

            // Maps the index through the running totals; for example, index level1Count + 2 falls
            // in tier 2 and returns Level2[2].
            int randomIndex = Random.Range(0, arrayLength);
            Tuple<byte, byte> blockType;
            if (randomIndex < level1Count)
            {
                blockType = Level1[randomIndex];
            }
            else if (randomIndex < level2Count)
            {
                blockType = Level2[randomIndex - level1Count];
            }
            else if (randomIndex < level3Count)
            {
                blockType = Level3[randomIndex - level2Count];
            }
            else if (randomIndex < level4Count)
            {
                blockType = Level4[randomIndex - level3Count];
            }
            else
            {
                blockType = Level5[randomIndex - level4Count];
            }

            return blockType;
        }


        /// <summary>
        /// Gives a random horizontal size for a new block, with a lower bound that falls each
        /// level: a fixed 1.1 at level 1, down to a range of 0.55–0.8 at level 10.
        /// </summary>
        private float ScaleBlock()
        {
            float scale = 1;
            switch (GetLevel())
            {
                case 1:
                    scale = 1.1f;
                    break;
                case 2:
                    scale = UnityEngine.Random.Range(1f, 1.1f);
                    break;
                case 3:
                    scale = UnityEngine.Random.Range(0.9f, 1.05f);
                    break;
                case 4:
                    scale = UnityEngine.Random.Range(0.85f, 1.05f);
                    break;
                case 5:
                    scale = UnityEngine.Random.Range(0.8f, 1f);
                    break;
                case 6:
                    scale = UnityEngine.Random.Range(0.75f, 0.95f);
                    break;
                case 7:
                    scale = UnityEngine.Random.Range(0.7f, 0.9f);
                    break;
                case 8:
                    scale = UnityEngine.Random.Range(0.65f, 0.9f);
                    break;
                case 9:
                    scale = UnityEngine.Random.Range(0.6f, 0.9f);
                    break;
                case 10:
                    scale = UnityEngine.Random.Range(0.55f, 0.8f);
                    break;
            }

            return scale;
        }

        /// <summary>
        /// Maps GameManager.BoxCount onto levels 1–10 through the inclusive LEVEL_ thresholds: 10
        /// gives level 1, 11 gives 2, 45 gives 3 and 1001 gives 10.
        /// </summary>
        private int GetLevel()
        {
            int boxCount = Singleton<GameManager>.Instance.BoxCount;

            int level = 1;
            if (boxCount <= LEVEL_1)
            {
                level = 1;
            }
            else if (boxCount <= LEVEL_2)
            {
                level = 2;
            }
            else if (boxCount <= LEVEL_3)
            {
                level = 3;
            }
            else if (boxCount <= LEVEL_4)
            {
                level = 4;
            }
            else if (boxCount <= LEVEL_5)
            {
                level = 5;
            }
            else if (boxCount <= LEVEL_6)
            {
                level = 6;
            }
            else if (boxCount <= LEVEL_7)
            {
                level = 7;
            }
            else if (boxCount <= LEVEL_8)
            {
                level = 8;
            }
            else if (boxCount <= LEVEL_9)
            {
                level = 9;
            }
            else
            {
                level = 10;
            }

            return level;
        }

        /// <summary>
        /// Fires OnJumped on the block being left, only when that block has HasJumpedTrigger set.
        /// </summary>
        public void OnJumped()
        {
            var preBlock = currentBlock.GetComponent<BlockController>();
            if (preBlock != null && preBlock.Animator != null && preBlock.HasJumpedTrigger)
            {
                preBlock.Animator.SetTrigger("OnJumped");
            }
        }

        /// <summary>
        /// The latest spawned block becomes current whichever block is passed in; blockObject only
        /// receives the OnLanded trigger.
        /// </summary>
        public void CheckBlock(GameObject blockObject)
        {
            currentBlock = nextBlock;
            // The next gap is measured from this position.
            _currentPosition = nextBlock.transform.position;

            var block = blockObject.GetComponent<BlockController>();

            if (block != null && block.Animator != null)
            {
                block.Animator.SetTrigger("OnLanded");
            }
        }

        public void EnableCollider()
        {
            // Null entries in either list are skipped.
            if(currentCollider != null)
            {
                for(int i=0; i < currentCollider.Count; i++)
                {
                    if(currentCollider[i] != null)
                    {
                        currentCollider[i].enabled = true;
                    }
                }
            }

            if(nextCollider != null)
            {
                for (int i = 0; i < nextCollider.Count; i++)
                {
                    if (nextCollider[i] != null)
                    {
                        nextCollider[i].enabled = true;
                    }
                }
            }
        }

        public void DisableCollider()
        {
            if (currentCollider != null)
            {
                for (int i = 0; i < currentCollider.Count; i++)
                {
                    if (currentCollider[i] != null)
                    {
                        currentCollider[i].enabled = false;
                    }
                }
            }

            if (nextCollider != null)
            {
                for (int i = 0; i < nextCollider.Count; i++)
                {
                    if (nextCollider[i] != null)
                    {
                        nextCollider[i].enabled = false;
                    }
                }
            }
        }

        public float GetTutorialLength()
        {
            // Gives the straight-line distance between the current and next block positions; logs
            // an error and returns 0 if either block is missing.
            if (currentBlock != null && nextBlock != null)
            {
                return Vector3.Distance(nextBlock.transform.position, currentBlock.transform.position);
            } else
            {
                CDebug.LogError("Cannot GetTutorialLength");
                return 0f;
            }
        }
    }
}
