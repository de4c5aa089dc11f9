/*
 * Drives the player character's jump cycle across a row of blocks. Create drops the character onto
 * the current block, ReadyJump sinks it while the jump charges, and StartJump tweens an arc toward
 * the next block that JumpPower scales. CheckCondition runs when the arc ends. Its downward
 * raycast decides the outcome: landing on a new block advances BlockGenerator, turns the character
 * if the direction changed and scores through PrepareNext. Landing on the same block only
 * re-enables input. A miss hands the body to physics and leads to a continue offer, game over or
 * the tutorial failure screen. Character ids of the form "a-b" pick a model and a material from
 * PenguinAssetBundle.
 */
namespace Snow.Main
{
    using BestHTTP.Extensions;
    using DG.Tweening;
    using Snow.Utils;
    using System;
    using TapticPlugin;
    using TMPro;
    using UnityEngine;

    public class BottleManager : Singleton<BottleManager>
    {
        private readonly float defaultDrag;
        private Animator animator;
        public GameObject CurrentChar;
        public TextMeshPro scoreText;
        private readonly Vector3 scoreInitPosition = new Vector3(0f, 0.7f, 0f);
        [SerializeField]
        private EffectHelper effectHelper;
        public GameObject TrailEffect;
        private Vector3 jumpOffset;
        /// <summary>
        /// Direction used for the previous landing. CheckCondition compares it with
        /// BlockGenerator.Direction to decide whether the model must turn 90 degrees before
        /// PrepareNext. It starts at -1 until Create copies the generator's value.
        /// </summary>
        private int lastDirection = -1;
        private float startHeight;
        private int unitScore;
        /// <summary>
        /// Count of consecutive perfect landings. Any non-perfect landing and Init reset it to 0,
        /// and it scales both the perfect effects and the score.
        /// </summary>
        private int perCount;
        /// <summary>
        /// Largest 3D distance between the character's position and a block's root position that
        /// still counts as a perfect landing. CheckPerfectHit and CanPerfectPosition both use it.
        /// </summary>
        private float _perfectLength = 0.707f;
        /// <summary>
        /// Arc height passed to DOJump. It is fixed, because the charge only changes the horizontal
        /// distance.
        /// </summary>
        public float JumpStaticPower = 1.4f;
        /// <summary>
        /// Horizontal jump distance. ReadyJump zeroes it, and it is set from outside through
        /// JumpPower before StartJump reads it.
        /// </summary>
        private float _jumpPower;
        private Rigidbody rb;
        /// <summary>
        /// Height of the top surface of the current block, set in Create. Every jump lands at this
        /// y, and ResetReady snaps back to it.
        /// </summary>
        private float _initHeight;
        /// <summary>
        /// Drag applied once the character falls below y 0. Update also reads it as a marker, so
        /// the falling effect plays only once per fall.
        /// </summary>
        private readonly float underWaterDrag = 30f;
        private Fensaro.SpecialAction _specialAction;

        protected override void Awake()
        {
            base.Awake();
            this.rb = base.GetComponent<Rigidbody>();
        }

        private void ApplyMaterial()
        {
            // The id is expected to be two dash-separated numbers: the first selects the model and
            // the second its material.
            string id = (string) Singleton<GameManager>.Instance.GameData.activeCharacter;
            string[] strArray = SplitId(id);
            Material material = this.GetMaterial(strArray[0].ToInt32(0), strArray[1].ToInt32(0));
            // Only the first child of CurrentChar is treated as the model.
            Transform model = this.CurrentChar.transform.GetChild(0);
            if (model != null)
            {
                SetMaterials(model.gameObject, material);
            }
        }

        public void ApplyMaterial(GameObject go, string id)
        {
            string[] strArray = SplitId(id);
            Material material = this.GetMaterial(strArray[0].ToInt32(0), strArray[1].ToInt32(0));
            SetMaterials(go, material);
        }

        /// <summary>
        /// Puts the same material into every material slot of each direct child of go that has a
        /// Renderer. Grandchildren are not visited, and children named hook or lens keep their own
        /// materials. Renderer.materials returns an array, so the filled array has to be assigned
        /// back to take effect.
        /// </summary>
        public static void SetMaterials(GameObject go, Material material)
        {
            for (int i = 0; i < go.transform.childCount; i++)
            {
                Transform child = go.transform.GetChild(i);
                if (child.GetComponent<Renderer>() == null)
                {
                    continue;
                }
                if (child.name == "hook" || child.name == "lens")
                {
                    continue;
                }
                Material[] materials = child.GetComponent<Renderer>().materials;
                for (int j = 0; j < materials.Length; j++)
                {
                    materials[j] = material;
                }
                child.GetComponent<Renderer>().materials = materials;
            }
        }

        /// <summary>
        /// A part count other than two is only logged; the split array is returned as it is.
        /// </summary>
        private static string[] SplitId(string id)
        {
            string[] strArray = id.Split('-');
            if (strArray.Length != 2)
            {
                Debug.LogError("GetPenguinGO() : " + strArray.Length);
                foreach (string part in strArray)
                {
                    Debug.LogError("GetPenguinGO() : " + part);
                }
            }
            return strArray;
        }

        /// <summary>
        /// Runs as the OnComplete of the jump tween started in StartJump. It ends the trail and the
        /// special action, then decides among new block, same block and miss.
        /// </summary>
        private void CheckCondition()
        {
            RaycastHit hit;
            Singleton<AudioManager>.Instance.Landing();
            this.TrailEffect.SetActive(false);
            if (this._specialAction != null)
            {
                this._specialAction.StopAction();
            }
            hit = new RaycastHit();
            // The ray starts 0.11 above the landing point and reaches 1 unit down, so only a
            // Block-tagged collider just beneath the feet counts as ground. The collider's parent
            // is treated as the block itself.
            if (Physics.Raycast(base.transform.position + new Vector3(0f, 0.11f, 0f), Vector3.down, out hit, 1f) && hit.collider.CompareTag(Tag.Block))
            {
                if (Singleton<GameManager>.Instance.SupportTaptic && Singleton<GameManager>.Instance.GameData.enableVib)
                {
                    TapticManager.Impact(ImpactFeedback.Light);
                }
                this.effectHelper.PlayLandingEffect();
                if (this.animator != null)
                {
                    this.animator.SetTrigger("Land");
                }
                // A block other than the current one means a successful hop. The generator is told
                // first, before it changes direction and builds the next block.
                if (!Singleton<BlockGenerator>.Instance.IsCurrentBlock(hit.transform.parent.gameObject))
                {
                    Singleton<BlockGenerator>.Instance.OnJumped();
                    // In the tutorial, once TutorialCount is above 1 the DONE screen shows and the
                    // method returns without a new block or any score. Earlier steps show NEXT and
                    // carry on normally.
                    if (Singleton<GameManager>.Instance.GameStatus == GameStauts.TUTORIAL)
                    {
                        if (Singleton<GameManager>.Instance.TutorialCount > 1)
                        {
                            Singleton<TutorialUI>.Instance.ShowUi(TutorialSetp.DONE);
                            return;
                        }
                        else
                        {
                            Singleton<TutorialUI>.Instance.ShowUi(TutorialSetp.NEXT);
                        }
                    }
                    Singleton<BlockGenerator>.Instance.ChangeDirection();
                    Singleton<BlockGenerator>.Instance.CheckBlock(hit.transform.parent.gameObject);
                    Singleton<BlockGenerator>.Instance.CreateNewBlock();
                    // The direction is read after ChangeDirection. If it differs from
                    // lastDirection, the model turns +90 degrees about Y for direction 0 and -90
                    // otherwise, over 0.2 s. PrepareNext waits for that turn to finish, and
                    // IsRotate stays true until then.
                    int direction = Singleton<BlockGenerator>.Instance.Direction;
                    if (this.lastDirection != direction)
                    {
                        this.IsRotate = true;
                        this.CurrentChar.transform.DORotate((direction == 0) ? new Vector3(0f, 90f, 0f) : new Vector3(0f, -90f, 0f), 0.2f, RotateMode.WorldAxisAdd).OnComplete(delegate {
                            this.IsRotate = false;
                            this.PrepareNext(direction, hit);
                        });
                    }
                    else
                    {
                        this.PrepareNext(direction, hit);
                    }
                    return;
                }
                // Landing back on the same block gives no score; it only re-enables input and
                // restarts the quick timer.
                if (Singleton<BlockGenerator>.Instance.IsCurrentBlock(hit.transform.parent.gameObject))
                {
                    Singleton<GameManager>.Instance.IsJumping = false;
                    Singleton<GameManager>.Instance.StartQuickTimer();
                    return;
                }
            }
            // Reached on a miss: gravity and a non-kinematic body let the character fall under
            // physics.
            this.rb.useGravity = true;
            this.rb.isKinematic = false;
            this.rb.drag = this.defaultDrag;
            Singleton<AudioManager>.Instance.Failing();
            if (this.animator != null)
            {
                this.animator.SetTrigger("Drop");
            }
            // Tutorial misses show FAIL only after the first step. Outside the tutorial, a miss
            // offers a continue while ContinuePlay is false and ends the game once it is true.
            if (Singleton<GameManager>.Instance.GameStatus == GameStauts.TUTORIAL)
            {
                if (Singleton<GameManager>.Instance.TutorialCount > 1)
                {
                    Singleton<TutorialUI>.Instance.ShowUi(TutorialSetp.FAIL);
                }
            }
            else if (!Singleton<GameManager>.Instance.ContinuePlay)
            {
                Singleton<GameManager>.Instance.ShowContinue();
            }
            else
            {
                Singleton<GameManager>.Instance.SetGameOver();
            }
        }

        /// <summary>
        /// Measures the 3D distance between the character and the block's root. At or under
        /// _perfectLength it extends the combo and plays effects with the new count; otherwise the
        /// combo goes back to 0. Example: a 0.5 offset with perCount 2 makes perCount 3.
        /// </summary>
        private bool CheckPerfectHit(GameObject hitObject)
        {
            bool perfect = false;
            if (Vector3.Distance(base.transform.position, hitObject.transform.position) <= this._perfectLength)
            {
                perfect = true;
                this.perCount++;
                this.effectHelper.PlayPerfectEffect(this.perCount);
                Singleton<GameManager>.Instance.ShowPerfect(this.perCount);
            }
            else
            {
                this.perCount = 0;
            }
            return perfect;
        }

        /// <summary>
        /// Reports whether GameManager's QuickActive flag is set at landing time. If it is, the
        /// method shows the quick text and counts one more quick landing.
        /// </summary>
        private bool CheckQuickHit()
        {
            bool quickActive = Singleton<GameManager>.Instance.QuickActive;
            if (quickActive)
            {
                Singleton<UIController>.Instance.ShowQuickText();
                Singleton<GameManager>.Instance.QuickCount++;
            }
            return quickActive;
        }

        /// <summary>
        /// Uses the same ray test as CheckCondition, but at any destination and without side
        /// effects. It returns true only if the point lies over a block other than the current one
        /// and within _perfectLength of that block's root.
        /// </summary>
        public bool CanPerfectPosition(Vector3 destination)
        {
            RaycastHit hit = new RaycastHit();
            if (Physics.Raycast(destination + new Vector3(0f, 0.11f, 0f), Vector3.down, out hit, 1f) && hit.collider.CompareTag(Tag.Block))
            {
                if (!Singleton<BlockGenerator>.Instance.IsCurrentBlock(hit.transform.parent.gameObject))
                {
                    if (Vector3.Distance(destination, hit.transform.parent.position) <= this._perfectLength)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Resumes play after a miss. The body goes back to kinematic with no gravity or
        /// constraints, and the character is placed on top of the current block with identity
        /// rotation. Resetting drag also re-arms the falling check in Update.
        /// </summary>
        public void Continue()
        {
            if (this.animator != null)
            {
                this.animator.Rebind();
            }
            this.rb.useGravity = false;
            this.rb.isKinematic = true;
            this.rb.constraints = RigidbodyConstraints.None;
            this.rb.drag = this.defaultDrag;
            Vector3 currentPositon = Singleton<BlockGenerator>.Instance.CurrentPositon;
            currentPositon.y += Singleton<BlockGenerator>.Instance.BlockHalfHeight;
            base.transform.position = currentPositon;
            base.transform.rotation = Quaternion.identity;
            Singleton<GameManager>.Instance.IsJumping = false;
            Singleton<GameManager>.Instance.StartQuickTimer();
            Singleton<GameManager>.Instance.GameStatus = GameStauts.PLAYING;
        }

        /// <summary>
        /// Spawns the character on the current block. It starts 5 units above the top surface at
        /// zero scale, grows over 0.5 s and bounces down to _initHeight. IsJumping stays true until
        /// the drop ends. Example: a block at y 1 with half height 0.5 gives _initHeight 1.5 and a
        /// start y of 6.5.
        /// </summary>
        public void Create()
        {
            Singleton<GameManager>.Instance.IsJumping = true;
            if (this.animator != null)
            {
                this.animator.Rebind();
            }
            this._specialAction = this.CurrentChar.transform.GetChild(0).GetComponent<Fensaro.SpecialAction>();
            this.TrailEffect.SetActive(false);
            this.lastDirection = Singleton<BlockGenerator>.Instance.Direction;
            this.animator = base.GetComponentInChildren<Animator>();
            this.CurrentChar.transform.localScale = Vector3.zero;
            Vector3 currentPositon = Singleton<BlockGenerator>.Instance.CurrentPositon;
            this._initHeight = currentPositon.y + Singleton<BlockGenerator>.Instance.BlockHalfHeight;
            currentPositon.y += 5f + Singleton<BlockGenerator>.Instance.BlockHalfHeight;
            base.transform.position = currentPositon;
            // Faces the model 90 degrees about Y for direction 0 and 0 degrees otherwise.
            this.CurrentChar.transform.rotation = Quaternion.Euler(0f, (this.lastDirection == 0) ? 90f : 0f, 0f);
            this.CurrentChar.transform.DOScale(Vector3.one, 0.5f);
            base.transform.DOMoveY(currentPositon.y - 5f, 0.5f, false).SetEase(Ease.OutBounce).OnComplete(delegate {
                Singleton<GameManager>.Instance.IsJumping = false;
            });
            this.rb.drag = this.defaultDrag;
            this.rb.constraints = RigidbodyConstraints.None;
        }

        private Material GetMaterial(int cIndex, int tIndex) => 
            Singleton<PenguinAssetBundle>.Instance.GetMaterial(cIndex, tIndex);

        private GameObject GetObject(int cIndex) => 
            Singleton<PenguinAssetBundle>.Instance.GetPenguinObject(cIndex);

        /// <summary>
        /// Only the first part of the id is used, since the model prefab is looked up by character
        /// index alone.
        /// </summary>
        public GameObject GetPenguinGO(string id)
        {
            return this.GetObject(SplitId(id)[0].ToInt32(0));
        }

        /// <summary>
        /// Resets the transform, the body and the combo for a new game, then reapplies the active
        /// character's material. The body stays kinematic, so tweens move it.
        /// </summary>
        public void Init()
        {
            base.transform.position = Vector3.zero;
            base.transform.rotation = Quaternion.identity;
            this.CurrentChar.transform.localRotation = Quaternion.identity;
            this.rb.isKinematic = true;
            this.rb.useGravity = false;
            this.perCount = 0;
            this.ApplyMaterial();
        }

        /// <summary>
        /// Gem-tagged triggers touched by the character are collected. Each is removed through
        /// GameManager, counted for this game and added to the gem total.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag(Tag.Gem))
            {
                Singleton<GameManager>.Instance.DestoryGem(other.gameObject);
                this.effectHelper.PlayCatchingEffect();
                Singleton<AudioManager>.Instance.CatchingFish();
                Singleton<GameManager>.Instance.GemPerGame++;
                Singleton<GameManager>.Instance.IncreaseGem();
            }
        }

        /// <summary>
        /// Score per landing is 1 for a plain landing, 2 for a quick one, perCount + 1 for a
        /// perfect one, and double that when both. CheckPerfectHit has already incremented
        /// perCount, so a first perfect gives 2, or 4 with quick. The text turns to face the
        /// camera, rises to local y 1.1 over 0.3 s, then fades over another 0.3 s.
        /// </summary>
        private void PopupScore(bool quickHit, bool perfectHit)
        {
            if (!perfectHit)
            {
                this.unitScore = quickHit ? 2 : 1;
            }
            else if (quickHit)
            {
                this.unitScore = (this.perCount + 1) * 2;
            }
            else
            {
                this.unitScore = this.perCount + 1;
            }
            if (this.scoreText != null)
            {
                this.scoreText.text = "+" + this.unitScore.ToString();
                this.scoreText.transform.rotation = Singleton<CameraManager>.Instance.MainCamera.transform.rotation;
                this.scoreText.transform.localPosition = this.scoreInitPosition;
                this.scoreText.alpha = 0.66f;
                this.scoreText.transform.DOLocalMoveY(1.1f, 0.3f, false).OnComplete(delegate {
                    this.scoreText.DOFade(0f, 0.3f).OnComplete(delegate {
                        this.scoreText.alpha = 0f;
                    });
                });
                Singleton<GameManager>.Instance.Score += this.unitScore;
                ScoreController.instance.UpdateScore();
            }
            this.unitScore = 0;
        }

        /// <summary>
        /// Finishes a successful hop: it records the direction, moves the camera and floor to the
        /// new pair of blocks, then scores. Quick status is read before StartQuickTimer is called.
        /// CheckPerfectHit runs before PopupScore because the score uses the updated combo.
        /// </summary>
        private void PrepareNext(int dir, RaycastHit hit)
        {
            this.lastDirection = dir;
            Singleton<GameManager>.Instance.IsJumping = false;
            Singleton<CameraManager>.Instance.MoveCamera(false);
            Singleton<GameManager>.Instance.MoveFloor(false);
            bool quickHit = this.CheckQuickHit();
            bool perfectHit = this.CheckPerfectHit(hit.transform.parent.gameObject);
            this.PopupScore(quickHit, perfectHit);
            Singleton<GameManager>.Instance.StartQuickTimer();
            if (perfectHit)
            {
                Singleton<GameManager>.Instance.CheckPerfectComboAchievement(this.perCount);
            }
            Singleton<GameManager>.Instance.CheckFloor();
        }

        /// <summary>
        /// Starts a charge. Killing tweens on both transforms stops a drop or turn still in
        /// progress. The jump distance is zeroed, and the character sinks 0.35 units over 1.5 s in
        /// a tween tagged MoveDown.
        /// </summary>
        public void ReadyJump()
        {
            base.transform.DOKill(false);
            this.CurrentChar.transform.DOKill(false);
            this._jumpPower = 0f;
            base.transform.DOLocalMoveY(base.transform.position.y - 0.35f, 1.5f, false).SetId("MoveDown").SetEase(Ease.Linear);
            this.effectHelper.ShowChargingEffect(true);
            if (this.animator != null)
            {
                this.animator.SetTrigger("Ready");
            }
        }

        /// <summary>
        /// Cancels a charge by snapping back to _initHeight with a zero-length tween.
        /// </summary>
        public void ResetReady()
        {
            this.effectHelper.ShowChargingEffect(false);
            this.animator.SetTrigger("Reset");
            base.transform.DOLocalMoveY(this._initHeight, 0f, false);
        }

        private void RotateX()
        {
            this.CurrentChar.transform.DORotate(new Vector3(180f, 0f, 0f), 0.4f, RotateMode.WorldAxisAdd).SetEase(Ease.Linear);
        }

        private void RotateZ()
        {
            this.CurrentChar.transform.DORotate(new Vector3(0f, 0f, -180f), 0.4f, RotateMode.WorldAxisAdd).SetEase(Ease.Linear);
        }

        /// <summary>
        /// Launches the jump. The direction is the flat unit vector toward
        /// BlockGenerator.NextPosition, and the landing point lies _jumpPower along it at
        /// _initHeight. It is reached in 0.6 s with arc height JumpStaticPower. Example: with the
        /// next block 3 units along +x and _jumpPower 2.5, the character lands 0.5 short, and
        /// CheckCondition judges the result.
        /// </summary>
        public void StartJump()
        {
            this.effectHelper.ShowChargingEffect(false);
            if (this._specialAction != null)
            {
                this._specialAction.StartAction();
            }
            this.CurrentChar.transform.DOScale(Vector3.one, 0.2f);
            Vector3 nextPosition = Singleton<BlockGenerator>.Instance.NextPosition;
            this.jumpOffset = nextPosition - base.transform.position;
            this.jumpOffset.y = 0f;
            this.jumpOffset = this.jumpOffset.normalized;
            if (this.animator != null)
            {
                // Random.Range with int bounds excludes the upper bound, so JumpType is 1 to 5.
                this.animator.SetInteger("JumpType", UnityEngine.Random.Range(1, 6));
                this.animator.SetTrigger("Jump");
            }
            this.TrailEffect.SetActive(true);
            base.transform.DOJump(new Vector3(base.transform.position.x + (this.jumpOffset.x * this._jumpPower), this._initHeight, base.transform.position.z + (this.jumpOffset.z * this._jumpPower)), this.JumpStaticPower, 1, 0.6f, false).OnComplete(this.CheckCondition).SetEase(Ease.Linear);
        }

        /// <summary>
        /// Detects a fall into water. The first frame at or below y 0 plays the falling effect and
        /// sets high drag with frozen rotation; later frames skip it because drag already equals
        /// underWaterDrag.
        /// </summary>
        private void Update()
        {
            if (base.transform.position.y <= 0f)
            {
                if (this.rb.drag != this.underWaterDrag)
                {
                    this.effectHelper.PlayFallingEffect();
                    this.rb.drag = this.underWaterDrag;
                    this.rb.constraints = RigidbodyConstraints.FreezeRotation;
                }
            }
        }

        public float PerfecetLength =>
            this._perfectLength;

        public float JumpPower
        {
            get => 
                this._jumpPower;
            set => 
                this._jumpPower = value;
        }

        public float InitHeight =>
            this._initHeight;

        /// <summary>
        /// True while the 90-degree turn after a direction change is running.
        /// </summary>
        public bool IsRotate { get; private set; }
    }
}
