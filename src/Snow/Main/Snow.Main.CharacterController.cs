namespace Snow.Main
{
    using PathologicalGames;
    using Snow.Utils;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Shop screen listing only owned skins, 12 per pooled page, with one dot per page.
    /// </summary>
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
        /// Skins not owned show VailImage. Owned ones load "btn_character_&lt;c&gt;_&lt;m&gt;" from
        /// the bundle, and defaultSprite is used only if the bundle failed to load.
        /// </summary>
        private Sprite GetCharImage(string id, out bool selected)
        {
            bool flag = this.HasCharacter(id);
            // The comparison goes through ObscuredString so it uses the toolkit's equality against
            // the stored active id.
            selected = ((CodeStage.AntiCheat.ObscuredTypes.ObscuredString) id) == Singleton<GameManager>.Instance.GameData.activeCharacter;
            Sprite defaultSprite = this.defaultSprite;
            if (this._assetBundle != null)
            {
                string[] strArray = id.Split(new char[] { '-' });
                string name = "btn_character_" + strArray[0] + "_" + strArray[1];
                defaultSprite = this._assetBundle.LoadAsset<Sprite>(name);
            }
            else
            {
                Debug.LogError("Unvail Image Load Failed!!!");
            }
            return !flag ? this.VailImage : defaultSprite;
        }

        public string GetCharacterIdBySortIndex(int sortIndex)
        {
            List<CodeStage.AntiCheat.ObscuredTypes.ObscuredString> shopSortList = Singleton<GameManager>.Instance.GameData.shopSortList;
            // sortIndex must be within shopSortList; out-of-range values throw.
            return shopSortList[sortIndex];
        }

        public bool HasCharacter(string id)
        {
            List<CodeStage.AntiCheat.ObscuredTypes.ObscuredString> ownCharacterList = Singleton<GameManager>.Instance.GameData.ownCharacterList;
            return ownCharacterList.Any<CodeStage.AntiCheat.ObscuredTypes.ObscuredString>(t => t == id);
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
        /// Pooled pages can still hold cells from an earlier build, so every cell is blanked before
        /// it is filled.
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
        /// Rebuilds all pages and dots. It needs Start to have set up the pool and prefab first.
        /// </summary>
        public void InitList()
        {
            int childCount = this.penguinPageParent.transform.childCount;
            if (childCount > 0)
            {
                // Pages and dots come from the same pool, so this clears both before anything is
                // respawned.
                this._cellPoolManager.DespawnAll();
            }
            List<CodeStage.AntiCheat.ObscuredTypes.ObscuredString> ownCharacterList = Singleton<GameManager>.Instance.GameData.ownCharacterList;
            int num2 = 0;
            int num3 = 0;
            this._penguinPageList = new List<GameObject>();
            Transform transform = null;
            int index = 0;
            int count = ownCharacterList.Count;
            while (index < count)
            {
                // A new page opens at every 12th owned skin: indexes 0 to 11 go on page 0, 12 to
                // 23 on page 1.
                if ((index % 12) == 0)
                {
                    transform = this._cellPoolManager.Spawn(this._penguinPagePrefab, Vector3.zero, Quaternion.identity, this.penguinPageParent.transform);
                    this._penguinPageList.Add(transform.gameObject);
                    num2++;
                    this.InitPage(transform.gameObject);
                }
                CodeStage.AntiCheat.ObscuredTypes.ObscuredString id = ownCharacterList[index];
                bool flag2 = false;
                Sprite charImage = this.GetCharImage(id, out flag2);
                if (flag2)
                {
                    // Remembers the page of the active skin so the scroller opens there. For
                    // example, 30 owned skins with the active one at index 14 give 3 pages,
                    // starting at page 1.
                    num3 = num2 - 1;
                }
                int num6 = index % 12;
                Transform transform3 = transform.transform.GetChild(num6);
                transform3.GetComponent<PenguinIndexCallback>().SetImage(id, charImage, flag2, true);
                index++;
            }
            this._pageCount = num2;
            // One dot per page, spawned under Dot, which OnPageChanged recolors.
            Transform prefab = this._cellPoolManager.prefabs["InactiveDot"];
            int num7 = 0;
            int num8 = this._pageCount;
            while (num7 < num8)
            {
                this._cellPoolManager.Spawn(prefab, this.Dot.transform);
                num7++;
            }
            this._scrollSnapRect.startingPage = num3;
            this._scrollSnapRect.Init();
        }

        private void OnPageChanged(int pageNum)
        {
            Color white = Color.white;
            Color color2 = Color.white;
            color2.a = 0.3f;
            if (this.Dot != null)
            {
                int childCount = this.Dot.transform.childCount;
                int index = 0;
                int num3 = childCount;
                while (index < num3)
                {
                    // The current page's dot is opaque white; the others use alpha 0.3.
                    this.Dot.transform.GetChild(index).GetComponent<Image>().color = (index != pageNum) ? color2 : white;
                    index++;
                }
            }
        }

        public void SetActive(string id)
        {
            int childCount = this.penguinPageParent.transform.childCount;
            int index = 0;
            int num3 = childCount;
            while (index < num3)
            {
                Transform child = this.penguinPageParent.transform.GetChild(index);
                int num5 = child.transform.childCount;
                int num6 = 0;
                int num7 = num5;
                while (num6 < num7)
                {
                    // Every cell gets the new id. DontRequireReceiver lets cells without a
                    // SetActive handler pass silently.
                    child.transform.GetChild(num6).SendMessage("SetActive", id, SendMessageOptions.DontRequireReceiver);
                    num6++;
                }
                index++;
            }
            this.ShowPenguin();
        }

        public void ShowOnlyPenguin()
        {
            this.CurrentPenguin.SetActive(true);
        }

        /// <summary>
        /// Rebuilds the preview model for the active skin each time it is called.
        /// </summary>
        public void ShowPenguin()
        {
            this.CurrentPenguin.SetActive(true);
            string id = (string) Singleton<GameManager>.Instance.GameData.activeCharacter;
            string[] strArray = id.Split(new char[] { '-' });
            if (strArray.Length != 2)
            {
                Debug.LogError("GetPenguinGO() : " + strArray.Length);
                string[] strArray3 = strArray;
                int index = 0;
                int length = strArray3.Length;
                while (index < length)
                {
                    string str2 = strArray3[index];
                    Debug.LogError("GetPenguinGO() : " + str2);
                    index++;
                }
            }
            GameObject penguinObject = Singleton<PenguinAssetBundle>.Instance.GetPenguinObject(BestHTTP.Extensions.Extensions.ToInt32(strArray[0], 0));
            Material material = Singleton<PenguinAssetBundle>.Instance.GetMaterial(BestHTTP.Extensions.Extensions.ToInt32(strArray[0], 0), BestHTTP.Extensions.Extensions.ToInt32(strArray[1], 0));
            Transform transform = Instantiate<GameObject>(penguinObject).transform;
            if (transform != null)
            {
                BottleManager.SetMaterials(transform.gameObject, material);
                if ((this.CurrentPenguin != null) && (this.CurrentPenguin.transform.childCount > 0))
                {
                    Transform child = this.CurrentPenguin.transform.GetChild(0);
                    // Destroy is deferred to the end of the frame, so the old model is detached
                    // first. That way the new model becomes child 0 at once.
                    child.parent = null;
                    UnityEngine.Object.Destroy(child.gameObject);
                }
                transform.parent = this.CurrentPenguin.transform;
                transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
                transform.localEulerAngles = Vector3.zero;
                transform.localPosition = Vector3.zero;
            }
        }

        private void Start()
        {
            if (this._assetBundle == null)
            {
                // The bundle is loaded only once and reused by GetCharImage.
                this._assetBundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, "unvail_penguins"));
            }
            // The pool "PenguinCellPool" and its "PenguinPage" and "InactiveDot" prefabs must
            // exist; the prefab lookups throw if they are missing.
            this._cellPoolManager = PoolManager.Pools["PenguinCellPool"];
            this._penguinPagePrefab = this._cellPoolManager.prefabs["PenguinPage"];
            this._scrollSnapRect.PageChanged += new ScrollSnapRect.OnPageChanged(this.OnPageChanged);
        }

        public delegate void OnRefreshNeeded();
    }
}
