/*
 * Loads penguin materials and prefabs from asset bundles under StreamingAssets. Material bundles
 * are keyed by "cIndex-tIndex" and only one is held at a time; a different key unloads the
 * previous bundle with all assets loaded from it. The object bundle is opened once and kept for
 * later calls.
 */
using System.IO;
using UnityEngine;
using Snow.Utils;

namespace Snow.Main
{
    public class PenguinAssetBundle : Singleton<PenguinAssetBundle>
    {
        private AssetBundle _MatBundle;
        private AssetBundle _ObjectBundle;

        private string _currentMatName;
        public Material GetMaterial(int cIndex, int tIndex)
        {
            // Example: cIndex 2, tIndex 5 gives "2-5", read from "penguins/penguins2-5" as the
            // asset "2-5".
            var matName = cIndex + "-" + tIndex;
            if (_currentMatName != matName)
            {
                if (_MatBundle != null)
                {
                    // Unload(true) also destroys materials handed out earlier from this bundle, so
                    // old materials stop working after a switch.
                    _MatBundle.Unload(true);
                }
                _MatBundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, "penguins/penguins" + matName));
                _currentMatName = matName;
            }

            return _MatBundle.LoadAsset<Material>(matName);
        }

        public GameObject GetPenguinObject(int cIndex)
        {
            if (_ObjectBundle == null)
            {
                _ObjectBundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, "penguins/penguinobjects"));
            }
            // Example: cIndex 3 loads the prefab "penguin3".
            var objectName = "penguin" + cIndex;
            return _ObjectBundle.LoadAsset<GameObject>(objectName);
        }
    }
}
