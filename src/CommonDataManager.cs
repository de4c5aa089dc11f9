/*
 * Keeps one instance alive across scene loads and exposes the app id, API domain and log project
 * name read from its assigned data object.
 */
using Snow.Utils;
using UnityEngine;

public class CommonDataManager : Singleton<CommonDataManager>
{
    public CommonDataScriptableObj data;

    protected override void Awake()
    {
        base.Awake();
        DontDestroyOnLoad(gameObject);
    }

    public string getAppId()
    {
        return data.appId;
    }

    public string getApiDomain()
    {
        return data.apiDomain;
    }

    public string getNeloProjectName()
    {
        return data.neloProjectName;
    }
}
