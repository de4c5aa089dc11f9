/*
 * Runs the character selection screen. It switches between the game's and the shop's camera and
 * light, shows a preview of the active character, and fills pooled pages of twelve cells from the
 * owned character list. InitList relies on Start having loaded the sprite bundle from
 * StreamingAssets, fetched the cell pool and page prefab, and subscribed to page changes. After
 * InitList has laid out the cells, one dot per page and the starting page, OnPageChanged
 * highlights the dot of the visible page.
 */
namespace Snow.Main
{
    using BestHTTP.Extensions;
    using CodeStage.AntiCheat.ObscuredTypes;
    using PathologicalGames;
    using Snow.Utils;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;

    public class CharacterController : Singleton<CharacterController>
    {
        [SerializeField]
        public Sprite VailImage;
        [SerializeField]
        private Sprite defaultSprite;
        [SerializeField]
        private ScrollSnapRect _scrollSnapRect;
        [SerializeField]
        private GameObject penguinPageParent;
        [SerializeField]
        private GameObject Dot;
        [SerializeField]
        private GameObject _parent;
        [SerializeField]
        private GameObject CurrentPenguin;
        [SerializeField]
        private Camera mainCamera;
        [SerializeField]
        private Camera shopCamemra;
        [SerializeField]
        private Light mainLight;
        [SerializeField]
        private Light shopLight;
        private AssetBundle _assetBundle;
        private SpawnPool _cellPoolManager;
        private Transform _penguinPagePrefab;
        private int _pageCount;
        private List<GameObject> _penguinPageList;
        [SerializeField]
        public string[] PenguinIds;

        public event OnRefreshNeeded OnRefresh;

        /// <summary>
        /// Enters the shop view; HidePenguin reverses every switch made here.
        /// </summary>
        public void ActivePenguin()
        {
            this._parent.SetActive(true);
            this.mainCamera.enabled = false;
            this.shopCamemra.enabled = true;
            this.mainLight.enabled = false;
            this.shopLight.enabled = true;
            this.CurrentPenguin.SetActive(true);
        }

        /// <summary>
        /// Builds the sprite name btn_character_&lt;a&gt;_&lt;b&gt; from the id's two parts,
        /// falling back to defaultSprite when the bundle is not loaded. Ids that are not owned get
        /// VailImage instead. selected is true when the id equals the active character.
        /// </summary>
        private Sprite GetCharImage(string id, out bool selected)
        {
            bool owned = this.HasCharacter(id);
            selected = ((ObscuredString) id) == Singleton<GameManager>.Instance.GameData.activeCharacter;
            Sprite ownedSprite = this.defaultSprite;
            if (this._assetBundle != null)
            {
                string[] strArray = id.Split('-');
                ownedSprite = this._assetBundle.LoadAsset<Sprite>("btn_character_" + strArray[0] + "_" + strArray[1]);
            }
            else
            {
                Debug.LogError("Unvail Image Load Failed!!!");
            }
            return owned ? ownedSprite : this.VailImage;
        }

        public string GetCharacterIdBySortIndex(int sortIndex)
        {
            return Singleton<GameManager>.Instance.GameData.shopSortList[sortIndex];
        }

        /// <summary>
        /// Linear search of the owned list by string equality.
        /// </summary>
        public bool HasCharacter(string id)
        {
            return Singleton<GameManager>.Instance.GameData.ownCharacterList.Any(t => t == id);
        }

        public void HideOnlyPenguin()
        {
            this.CurrentPenguin.SetActive(false);
        }

        public void HidePenguin()
        {
            this.mainCamera.enabled = true;
            this.shopCamemra.enabled = false;
            this.mainLight.enabled = true;
            this.shopLight.enabled = false;
            this.HideOnlyPenguin();
            this._parent.SetActive(false);
        }

        /// <summary>
        /// Blanks every cell on a page with an empty id and VailImage before InitList fills it. A
        /// page without exactly 12 cells is logged but still blanked.
        /// </summary>
        private void InitPage(GameObject page)
        {
            if (page != null)
            {
                int childCount = page.transform.childCount;
                if (childCount != 12)
                {
                    Debug.LogError("Count not 12 => " + childCount);
                }
                for (int i = 0; i < childCount; i++)
                {
                    Transform child = page.transform.GetChild(i);
                    child.GetComponent<PenguinIndexCallback>().SetImage(string.Empty, this.VailImage, false, false);
                }
            }
        }

        /// <summary>
        /// Despawns earlier pages and dots from the pool, then walks the owned list and starts a
        /// new page at every index divisible by 12. Example: 14 owned ids give two pages, the
        /// second with cells 0 and 1 filled and 10 left blank. startingPage is the zero-based page
        /// holding the selected id, and an empty list spawns no page or dot.
        /// </summary>
        public void InitList()
        {
            if (this.penguinPageParent.transform.childCount > 0)
            {
                this._cellPoolManager.DespawnAll();
            }
            List<ObscuredString> ownCharacterList = Singleton<GameManager>.Instance.GameData.ownCharacterList;
            int pageCount = 0;
            int startingPage = 0;
            this._penguinPageList = new List<GameObject>();
            Transform page = null;
            for (int index = 0; index < ownCharacterList.Count; index++)
            {
                if ((index % 12) == 0)
                {
                    page = this._cellPoolManager.Spawn(this._penguinPagePrefab, Vector3.zero, Quaternion.identity, this.penguinPageParent.transform);
                    this._penguinPageList.Add(page.gameObject);
                    pageCount++;
                    this.InitPage(page.gameObject);
                }
                ObscuredString id = ownCharacterList[index];
                Sprite charImage = this.GetCharImage(id, out bool selected);
                if (selected)
                {
                    startingPage = pageCount - 1;
                }
                // The cell index within the page is index mod 12, matching the page break above.
                page.GetChild(index % 12).GetComponent<PenguinIndexCallback>().SetImage(id, charImage, selected, true);
            }
            this._pageCount = pageCount;
            Transform prefab = this._cellPoolManager.prefabs["InactiveDot"];
            for (int i = 0; i < this._pageCount; i++)
            {
                this._cellPoolManager.Spawn(prefab, this.Dot.transform);
            }
            this._scrollSnapRect.startingPage = startingPage;
            this._scrollSnapRect.Init();
        }

        /// <summary>
        /// Sets the dot at pageNum to full white and every other dot to white at 30% alpha.
        /// </summary>
        private void OnPageChanged(int pageNum)
        {
            Color white = Color.white;
            Color faded = Color.white;
            faded.a = 0.3f;
            if (this.Dot != null)
            {
                for (int index = 0; index < this.Dot.transform.childCount; index++)
                {
                    this.Dot.transform.GetChild(index).GetComponent<Image>().color = (index != pageNum) ? faded : white;
                }
            }
        }

        /// <summary>
        /// Sends the new id to every cell on every page through SendMessage; cells with no
        /// SetActive handler are skipped without error. Then it rebuilds the preview.
        /// </summary>
        public void SetActive(string id)
        {
            for (int index = 0; index < this.penguinPageParent.transform.childCount; index++)
            {
                Transform child = this.penguinPageParent.transform.GetChild(index);
                for (int cell = 0; cell < child.childCount; cell++)
                {
                    child.GetChild(cell).SendMessage("SetActive", id, SendMessageOptions.DontRequireReceiver);
                }
            }
            this.ShowPenguin();
        }

        public void ShowOnlyPenguin()
        {
            this.CurrentPenguin.SetActive(true);
        }

        /// <summary>
        /// Instantiates a new model for the active character and paints it with the material from
        /// the id's two parts. It destroys the old preview, which is the first child of
        /// CurrentPenguin, and parents the new model at 0.9 scale with zero local position and
        /// rotation. Detaching the old child before Destroy keeps it out of childCount, since
        /// Destroy runs at the end of the frame.
        /// </summary>
        public void ShowPenguin()
        {
            this.CurrentPenguin.SetActive(true);
            string id = Singleton<GameManager>.Instance.GameData.activeCharacter;
            string[] strArray = id.Split('-');
            if (strArray.Length != 2)
            {
                Debug.LogError("GetPenguinGO() : " + strArray.Length);
                foreach (string part in strArray)
                {
                    Debug.LogError("GetPenguinGO() : " + part);
                }
            }
            GameObject penguinObject = Singleton<PenguinAssetBundle>.Instance.GetPenguinObject(strArray[0].ToInt32(0));
            Material material = Singleton<PenguinAssetBundle>.Instance.GetMaterial(strArray[0].ToInt32(0), strArray[1].ToInt32(0));
            Transform model = Instantiate(penguinObject).transform;
            if (model != null)
            {
                BottleManager.SetMaterials(model.gameObject, material);
                if ((this.CurrentPenguin != null) && (this.CurrentPenguin.transform.childCount > 0))
                {
                    Transform child = this.CurrentPenguin.transform.GetChild(0);
                    child.parent = null;
                    UnityEngine.Object.Destroy(child.gameObject);
                }
                model.parent = this.CurrentPenguin.transform;
                model.localScale = new Vector3(0.9f, 0.9f, 0.9f);
                model.localEulerAngles = Vector3.zero;
                model.localPosition = Vector3.zero;
            }
        }

        private void Start()
        {
            if (this._assetBundle == null)
            {
                // Loaded only once. If the load fails the bundle stays null, and GetCharImage
                // falls back to defaultSprite.
                this._assetBundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, "unvail_penguins"));
            }
            this._cellPoolManager = PoolManager.Pools["PenguinCellPool"];
            this._penguinPagePrefab = this._cellPoolManager.prefabs["PenguinPage"];
            this._scrollSnapRect.PageChanged += new ScrollSnapRect.OnPageChanged(this.OnPageChanged);
        }

        public delegate void OnRefreshNeeded();
    }
}
