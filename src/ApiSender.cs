/*
 * Builds JSON POST requests to the configured API domain and sends them through BestHTTP, in three
 * variants that differ in how they handle the token. The two-argument Send does not report back to
 * the caller. It does nothing when no reqToken is stored, and it only watches the reply for code
 * 101, which clears the login state and the token. The callback overload attaches appId and
 * reqToken cookies and leaves all response handling to the caller. SendWithoutReqToken attaches no
 * cookies at all, for calls made before a token exists. CodeResponse is the envelope every handler
 * parses replies into.
 */
using System.Text;
using BestHTTP;
using BestHTTP.Cookies;
using LitJson;
using Snow.User;
using Snow.Utils;
using UnityEngine;

public static class ApiSender
{
    public static void Send(string apiName, object data)
    {
        if (string.IsNullOrEmpty(UserDataManager.Instance._userData.reqToken))
        {
            return;
        }

        // The URL is plain string concatenation of the domain and apiName, so the domain value
        // must already carry any separator the endpoint path needs.
        HTTPRequest request = new HTTPRequest(new System.Uri(CommonDataManager.Instance.getApiDomain() + apiName), HTTPMethods.Post, (req, resp) =>
        {
            switch (req.State)
            {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:

                    CodeResponse<object> response = LitJson.JsonMapper.ToObject<CodeResponse<object>>(resp.DataAsText);
                    // Code 101 is read here as an invalid token, as in the other handlers; every
                    // other code and every state other than Finished is ignored.
                    if (response.code == 101)
                    {
                        UserDataManager.Instance.UpdateLogin(false);
                        UserDataManager.Instance.UpdateReqToken(string.Empty);
                    }

                    break;
            }
        });

        request.SetHeader("Content-Type", "application/json; charset=UTF-8");
        request.Cookies.Add(new Cookie("appId", CommonDataManager.Instance.getAppId()));
        request.Cookies.Add(new Cookie("reqToken", UserDataManager.Instance._userData.reqToken));
        // Unity's JsonUtility writes the public fields of data, and the UTF-8 bytes of that JSON
        // become the request body.
        request.RawData = System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(data));

        request.Send();
    }

    public static void Send(string apiName, object data, OnRequestFinishedDelegate onRequestFinishedDelegate)
    {
        HTTPRequest request = new HTTPRequest(new System.Uri(CommonDataManager.Instance.getApiDomain() + apiName), HTTPMethods.Post, onRequestFinishedDelegate);

        request.SetHeader("Content-Type", "application/json; charset=UTF-8");
        request.Cookies.Add(new Cookie("appId", CommonDataManager.Instance.getAppId()));
        request.Cookies.Add(new Cookie("reqToken", UserDataManager.Instance._userData.reqToken));
        request.RawData = System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(data));

        request.Send();
    }

    public static void SendWithoutReqToken(string apiName, object data, OnRequestFinishedDelegate onRequestFinishedDelegate)
    {
        HTTPRequest request = new HTTPRequest(new System.Uri(CommonDataManager.Instance.getApiDomain() + apiName), HTTPMethods.Post, onRequestFinishedDelegate);

        request.SetHeader("Content-Type", "application/json; charset=UTF-8");
        request.RawData = System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(data));

        request.Send();
    }
}

[System.Serializable]
public class CodeResponse<T>
{
    /// <summary>
    /// Stays 0 when the reply has no code field; handlers read 0 as success and 101 as an invalid
    /// token.
    /// </summary>
    public int code = 0;
    public string message;
    public T result;
}
