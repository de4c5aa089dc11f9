/*
 * Reads a JSON list of key and value pairs for the system language into a dictionary when the
 * component wakes, then answers text lookups from that dictionary. The last instance to wake is
 * exposed through the static field and survives scene loads. Loading runs synchronously inside
 * Awake, so GetIsReady is already true once Awake returns, even when the file was missing and the
 * dictionary is empty.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Snow.Utils
{
    /// <summary>
    /// Texts of the system language, read in Awake from a LocalizationData file under
    /// StreamingAssets: Korean, Japanese, else English. Kept across scenes.
    /// </summary>
    public class LocalizationManager : MonoBehaviour
    {
        public static LocalizationManager instance;

        private const string MissingTextString = "Localized text not found";

        private Dictionary<string, string> _localizedText;
        private bool _isReady = false;

        private void Awake()
        {
            // A later copy's Awake overwrites instance, and nothing here destroys the earlier
            // copy.
            instance = this;
            DontDestroyOnLoad(gameObject);
            LoadLocalizedText();
        }

        private void LoadLocalizedText()
        {
            string fileName = "localization/eng.json";
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Korean:
                    fileName = "localization/kor.json";
                    break;
                case SystemLanguage.Japanese:
                    fileName = "localization/jpn.json";
                    break;
            }

            _localizedText = new Dictionary<string, string>();
            string filePath = Path.Combine(Application.streamingAssetsPath, fileName);
            if (File.Exists(filePath))
            {
                LocalizationData loadedData = JsonUtility.FromJson<LocalizationData>(File.ReadAllText(filePath));
                for (int i = 0; i < loadedData.items.Length; i++)
                {
                    // The indexer is used rather than Add, so a key that appears twice keeps its
                    // last value instead of throwing.
                    _localizedText[loadedData.items[i].key] = loadedData.items[i].value;
                }
            }
            else
            {
                Debug.LogError("Cannot find file : " + filePath);
            }

            _isReady = true;
        }

        public string GetLocalizedValue(string key)
        {
            string result;
            // Unknown keys, and lookups made before Awake, return the fixed placeholder text
            // rather than null. A null key still throws from TryGetValue once the dictionary
            // exists.
            if (_localizedText == null || !_localizedText.TryGetValue(key, out result))
            {
                return MissingTextString;
            }
            return result;
        }

        public bool GetIsReady()
        {
            return _isReady;
        }
    }
}
