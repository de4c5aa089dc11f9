using UnityEngine;

namespace Snow.Utils
{    
    public class CDebug : MonoBehaviour
    {
        [SerializeField]
        private string TAG;
        private static string tag;
        private static bool _debug = false;

        void Awake()
        {
            DontDestroyOnLoad(this);
        }

        void Start()
        {
            if (CommonDataManager.Instance.data.name.Contains("dev")
             || CommonDataManager.Instance.data.name.Contains("qa") )
                _debug = true;
            tag = "[" + TAG + "] ";
        }

        public static void Log(string str)
        {
            if (_debug)
                Debug.Log(tag + str);
        }
        public static void LogError(string str)
        {
#if !RELEASE
            Debug.LogError(str);
#endif
        }
    }
}
