/*
 * Builds a bundle path from a fixed name plus a language suffix, loads that bundle once in Init,
 * and serves sprites from it by name. GetSprite returns nothing until Init has loaded a bundle.
 */
using System.IO;
using UnityEngine;

namespace Snow.Main
{
    /// <summary>
    /// Loads the tutorial sprite bundle of the system language: Korean, Japanese, else English.
    /// </summary>
    public class TutoralManager
    {
        private const string TUTORIAL_BUNDLE = "tutorial/tutorial";

        private AssetBundle _assetBundle;

        public void Init()
        {
            string language = ".eng";
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Korean:
                    language = ".kor";
                    break;
                case SystemLanguage.Japanese:
                    language = ".jpn";
                    break;
            }

            // For a Korean system this opens tutorial/tutorial.kor under StreamingAssets.
            // LoadFromFile gives null when the file cannot be loaded, and the next lines handle
            // that case.
            _assetBundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, TUTORIAL_BUNDLE + language));
            if (_assetBundle == null)
            {
                Debug.LogError("Tutorial asset bundle load failed : " + TUTORIAL_BUNDLE + language);
            }
        }

        public Sprite GetSprite(string name)
        {
            // A skipped or failed Init leaves the bundle null, so the call yields a null sprite
            // here instead of throwing.
            if (_assetBundle == null)
            {
                return null;
            }
            return _assetBundle.LoadAsset<Sprite>(name);
        }
    }
}
