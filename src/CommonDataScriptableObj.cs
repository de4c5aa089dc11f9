using UnityEngine;

/// <summary>
/// Field defaults only seed newly created assets. Values saved in an existing asset override them.
/// </summary>
[CreateAssetMenu(fileName = "Snow/Scripts/Properties/data", menuName = "Phase/data")]
public class CommonDataScriptableObj : ScriptableObject
{
    /// <summary>
    /// api server domain
    /// </summary>
    public string apiDomain;

    /// <summary>
    /// Project App Id
    /// </summary>
    public string appId = "jumping";

    /// <summary>
    /// nelo project name
    /// </summary>
    public string neloProjectName = "jumping";
}
