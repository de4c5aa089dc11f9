/*
 * Forwards each Error and Exception log message to a remote log collector as JSON. Each message is
 * tagged with the project name, app version, device, OS and request token taken from the user
 * data. The handler is attached in OnEnable and detached in OnDisable, and the object survives
 * scene loads.
 */
using System.Text;
using BestHTTP;
using Snow.User;
using UnityEngine;

public class LogForwarder : MonoBehaviour
{
    private string neloProjectName;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    void OnEnable()
    {
        Application.logMessageReceived += HandleLog;
    }

    void OnDisable()
    {
        Application.logMessageReceived -= HandleLog;
    }

    private void Start()
    {
        // Set only in Start, so errors logged between OnEnable and Start carry a null project
        // name.
        neloProjectName = Snow.Utils.Singleton<CommonDataManager>.Instance.getNeloProjectName();
    }

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        // Warnings, asserts and ordinary logs are dropped, so only failures generate network
        // traffic.
        if ((type != LogType.Error) && (type != LogType.Exception))
            return;

        NeloParam param = new NeloParam();
        param.projectName = neloProjectName;
        param.projectVersion = UserDataManager.Instance._userData.appVersion;
        param.body = logString + ", " + stackTrace;
        param.device = UserDataManager.Instance._userData.device;
        param.osType = UserDataManager.Instance._userData.osType;
        param.osVersion = UserDataManager.Instance._userData.osVersion;
        param.token = UserDataManager.Instance._userData.reqToken;

        Send(param);
    }

    private void Send(NeloParam data)
    {
        HTTPRequest request = new HTTPRequest(new System.Uri("https://log-collector.example/_store"), HTTPMethods.Post);
        request.SetHeader("Content-Type", "application/json; charset=UTF-8");
        request.RawData = System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(data));

        // No callback is given, so a failed log upload is neither reported nor retried.
        request.Send();
    }
}

public class NeloParam
{
    public string projectName;
    public string projectVersion;
    public string body;
    public string osType;
    public string osVersion;
    public string device;
    public string token;
}
