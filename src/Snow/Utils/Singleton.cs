using UnityEngine;

namespace Snow.Utils
{
    /// <summary>
    /// Base of the managers. Instance is the live component of type T: the one that woke last, or
    /// the one found in the scene when none has woken yet, and null when there is none. Staying
    /// across scenes is left to the classes that call DontDestroyOnLoad.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                }
                return _instance;
            }
        }

        protected virtual void Awake()
        {
            _instance = this as T;
        }

        protected virtual void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }
    }
}
