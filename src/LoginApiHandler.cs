/*
 * Runs the client's session handshake and data sync with the game server. prepare fetches an
 * encrypted key without a token, and on success Login sends an encrypted login key plus device
 * details and local checksums; Begin sends the same details using the existing token. Both replies
 * go through onRequestFinished, which stores the token, login flag, update info, ads, rewards and
 * synced character data, may upload the local character list via SyncCharacter, and then reports
 * through onCompleteLogin. LoginMapping is a separate call with no callback, and the Param and
 * Result classes mirror the JSON bodies sent and received.
 */
using System;
using BestHTTP;
using BestHTTP.Extensions;
using CodeStage.AntiCheat.ObscuredTypes;
using LitJson;
using Snow.Main;
using Snow.User;
using Snow.Utils;

public static class CommonApiHandler
{
    public delegate void OnSyncCompleted(bool success);

    /// <summary>
    /// One shared listener for the outcomes of prepare, Login and Begin; each path checks it for
    /// null before calling it, and assigning a new one replaces the previous one.
    /// </summary>
    public static SocialLogin.OnCompleted onCompleteLogin { get; set; }

    /// <summary>
    /// Generated once when the class is first used and sent as syncParam.tid with every Login and
    /// Begin; onRequestFinished drops the first _tid.Length + 1 characters of each decrypted sync
    /// payload.
    /// </summary>
    private static ObscuredString _tid = StringGenerator.GetString();

    /// <summary>
    /// First login step. It is sent without a token and returns an encrypted key. Only code 0 goes
    /// on to Login; any other code and every transport failure report false.
    /// </summary>
    public static void prepare()
    {
        PrepareParam req = new PrepareParam();
        req.appId = CommonDataManager.Instance.getAppId();
        req.language = UserDataManager.Instance._userData.language;

        // No token is attached because prepare runs before one exists, so appId travels in the
        // body instead of in a cookie.
        ApiSender.SendWithoutReqToken("member/prepare", req,
            (request, response) =>
            {
                switch (request.State)
                {
                    // The request finished without any problem.
                    case HTTPRequestStates.Finished:

                        CodeResponse<PrepareResult> resp = LitJson.JsonMapper.ToObject<CodeResponse<PrepareResult>>(response.DataAsText);

                        if (resp.code == 0)
                        {
                            string key;

                            try
                            {
                                // A decrypt failure is logged together with the raw key and ends
                                // the login with false instead of calling Login.
                                key = AesEncrypt.decrypt(resp.result.key);
                            }
                            catch (Exception ex)
                            {
                                UnityEngine.Debug.LogError("[prepare decryt error] key : " + resp.result.key + ", errorMessge : " + ex.Message);

                                if (onCompleteLogin != null)
                                {
                                    onCompleteLogin(false);
                                }

                                return;
                            }

                            // Login's reply goes to onRequestFinished, which makes the final
                            // onCompleteLogin call for this flow.
                            Login(key);
                        }
                        else if (onCompleteLogin != null)
                        {
                            onCompleteLogin(false);
                        }

                        break;

                    // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                    case HTTPRequestStates.Error:
                        if (onCompleteLogin != null)
                        {
                            onCompleteLogin(false);
                        }
                        break;

                    // The request aborted, initiated by the user.
                    case HTTPRequestStates.Aborted:
                        if (onCompleteLogin != null)
                        {
                            onCompleteLogin(false);
                        }
                        break;

                    // Connecting to the server is timed out.
                    case HTTPRequestStates.ConnectionTimedOut:
                        if (onCompleteLogin != null)
                        {
                            onCompleteLogin(false);
                        }
                        break;

                    // The request didn't finished in the given time.
                    case HTTPRequestStates.TimedOut:
                        if (onCompleteLogin != null)
                        {
                            onCompleteLogin(false);
                        }
                        break;
                }
            }
        );
    }

    /// <summary>
    /// Sends the full profile without a token; onRequestFinished stores any reqToken that the reply
    /// carries.
    /// </summary>
    private static void Login(string key)
    {
        LoginParam req = new LoginParam();
        req.loginType = UserDataManager.Instance._userData.loginType;
        req.socialId = UserDataManager.Instance._userData.socialId;
        req.name = UserDataManager.Instance._userData.name;
        req.appId = CommonDataManager.Instance.getAppId();
        // The plain text joins loginType, socialId, appId and the prepare key with tildes before
        // encryption; for example loginType 2, socialId "abc", appId "x1" and key "k" give
        // "2~abc~x1~k".
        req.loginKey = AesEncrypt.encrypt(UserDataManager.Instance._userData.loginType + "~" + UserDataManager.Instance._userData.socialId + "~" + CommonDataManager.Instance.getAppId() + "~" + key);
        req.appVersion = UserDataManager.Instance._userData.appVersion;
        req.device = UserDataManager.Instance._userData.device;
        req.osType = UserDataManager.Instance._userData.osType;
        req.osVersion = UserDataManager.Instance._userData.osVersion;
        req.pushToken = UserDataManager.Instance._userData.pushToken;
        req.region = UserDataManager.Instance._userData.region;
        req.language = UserDataManager.Instance._userData.language;
        req.syncParam = new SyncParam();
        // These are the local checksums, not the data itself; onRequestFinished replaces them with
        // the checksums returned in the sync section.
        req.syncParam.characters = UserDataManager.Instance._userData.charactersChecksum;
        req.syncParam.characterGoods = UserDataManager.Instance._userData.goodsChecksum;
        req.syncParam.tid = _tid;
        ApiSender.SendWithoutReqToken("member/login", req, onRequestFinished);
    }

    public static void LoginMapping()
    {
        LoginMappingParam req = new LoginMappingParam();
        req.loginType = UserDataManager.Instance._userData.loginType;
        req.socialId = UserDataManager.Instance._userData.socialId;
        req.name = UserDataManager.Instance._userData.name;

        // Uses the two-argument Send, so the call is skipped without a token and only a code 101
        // reply has any effect.
        ApiSender.Send("member/loginMapping", req);
    }

    /// <summary>
    /// Same device and sync fields as Login but without the login key; it is sent with the stored
    /// reqToken cookie instead.
    /// </summary>
    public static void Begin()
    {
        BeginParam req = new BeginParam();
        req.appVersion = UserDataManager.Instance._userData.appVersion;
        req.device = UserDataManager.Instance._userData.device;
        req.osType = UserDataManager.Instance._userData.osType;
        req.osVersion = UserDataManager.Instance._userData.osVersion;
        req.pushToken = UserDataManager.Instance._userData.pushToken;
        req.region = UserDataManager.Instance._userData.region;
        req.language = UserDataManager.Instance._userData.language;
        req.syncParam = new SyncParam();
        req.syncParam.characters = UserDataManager.Instance._userData.charactersChecksum;
        req.syncParam.characterGoods = UserDataManager.Instance._userData.goodsChecksum;
        req.syncParam.tid = _tid;
        ApiSender.Send("member/begin", req, onRequestFinished);
    }

    /// <summary>
    /// Shared completion handler for Login and Begin. Transport failures and any code other than 0
    /// report false, and code 101 also clears the login flag and the token.
    /// </summary>
    private static void onRequestFinished(HTTPRequest request, HTTPResponse response)
    {
        switch (request.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:

                CodeResponse<LoginResult> resp = LitJson.JsonMapper.ToObject<CodeResponse<LoginResult>>(response.DataAsText);

                if (resp.code == 0)
                {
                    // Applied in order: purchase flag, then the token, then the login flag, then
                    // the optional update, ads and sync sections. The token is stored only when
                    // present, so a Begin reply without one keeps the current token.
                    UserDataManager.Instance._userData.purchase = resp.result.purchase;

                    if (resp.result.reqToken != null)
                    {
                        UserDataManager.Instance.UpdateReqToken(resp.result.reqToken);
                    }

                    UserDataManager.Instance.UpdateLogin(true);

                    if (resp.result.update != null)
                    {
                        UserDataManager.Instance.setUpdateInfo(resp.result.update);

                        // An enforced update opens the update popup, but the flow carries on and
                        // still reports through onCompleteLogin.
                        if (UserDataManager.Instance.isEnforceUpdate())
                        {
                            SocialLogin.Instance.updatePopup();
                        }
                    }

                    if (resp.result.ads != null)
                    {
                        DataManager.Instance.SetADList(resp.result.ads);
                    }

                    if (resp.result.sync != null)
                    {
                        if (resp.result.sync.reward != null)
                        {
                            // Any non-empty daily value only raises the dailyReward flag; its
                            // content is never read.
                            if (!string.IsNullOrEmpty(resp.result.sync.reward.daily))
                            {
                                DataManager.Instance.InGameData.dailyReward = true;
                            }

                            if (!string.IsNullOrEmpty(resp.result.sync.reward.firstFish))
                            {
                                string decrypt = AesEncrypt.decrypt(resp.result.sync.reward.firstFish);
                                // The decrypted text loses a prefix of _tid.Length + 1 characters;
                                // with a 10-character _tid, for example, Substring(11) keeps the
                                // rest. A remainder that is not a number is logged and skipped
                                // instead of failing the login.
                                string reward = decrypt.Substring(_tid.Length + 1);

                                try
                                {
                                    DataManager.Instance.UpdateFirstFishReward(reward.ToInt32(), true);
                                }
                                catch (Exception e)
                                {
                                    UnityEngine.Debug.LogError("First Reward Error : " + reward);
                                }
                            }

                            if (!string.IsNullOrEmpty(resp.result.sync.reward.fish))
                            {
                                string decrypt = AesEncrypt.decrypt(resp.result.sync.reward.fish);
                                string reward = decrypt.Substring(_tid.Length + 1);

                                try
                                {
                                    // Unlike the first-fish reward, this value is written directly
                                    // to the in-game data.
                                    DataManager.Instance.InGameData.fishReward = reward.ToInt32();
                                }
                                catch (Exception e)
                                {
                                    UnityEngine.Debug.LogError("First Reward Error : " + reward);
                                }
                            }
                        }

                        if (resp.result.sync.characters != null)
                        {
                            string checksum = resp.result.sync.characters.checksum;
                            // The checksum is saved as received and is sent back as
                            // syncParam.characters on the next Login or Begin.
                            UserDataManager.Instance.UpdateCharacterChecksum(checksum);

                            string dataString = resp.result.sync.characters.data;
                            dataString = AesEncrypt.decrypt(dataString);

                            // Uses the same prefix strip as the rewards; the remaining text is
                            // passed unparsed to SetPenguinList.
                            string data = dataString.Substring(_tid.Length + 1);

                            DataManager.Instance.SetPenguinList(data);
                        }

                        if (resp.result.sync.characterGoods != null)
                        {
                            string checksum = resp.result.sync.characterGoods.checksum;
                            UserDataManager.Instance.UpdateGoodsChecksum(checksum);

                            string dataString = resp.result.sync.characterGoods.data;
                            dataString = AesEncrypt.decrypt(dataString);

                            string data = dataString.Substring(_tid.Length + 1);


                            try
                            {
                                // The goods payload is a single count; a value that is not a
                                // number is logged, and UpdateCupponCount is not called.
                                DataManager.Instance.UpdateCupponCount(data.ToInt32());
                            }
                            catch (Exception e)
                            {
                                UnityEngine.Debug.LogError("Cuppont Exception : " + data);
                            }
                        }

                        // When the server asks for the client list, the SyncCharacter result, not
                        // true, becomes the login outcome. The return skips the success call
                        // below, so onCompleteLogin fires only once.
                        if (resp.result.sync.syncCharacter)
                        {
                            SyncCharacter(result =>
                            {
                                if (onCompleteLogin != null)
                                {
                                    onCompleteLogin(result);
                                }
                            });

                            return;
                        }
                    }

                    // Reached with code 0 when no upload was requested, including when the sync
                    // section is missing.
                    if (onCompleteLogin != null)
                    {
                        onCompleteLogin(true);
                    }
                }
                else if (resp.code == 101)
                {
                    // Clearing the token makes later two-argument ApiSender.Send calls return
                    // early until a new token is stored.
                    UserDataManager.Instance.UpdateLogin(false);
                    UserDataManager.Instance.UpdateReqToken(string.Empty);

                    if (onCompleteLogin != null)
                    {
                        onCompleteLogin(false);
                    }
                }
                else if (onCompleteLogin != null)
                {
                    onCompleteLogin(false);
                }

                break;

            // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
            case HTTPRequestStates.Error:
                if (onCompleteLogin != null)
                {
                    onCompleteLogin(false);
                }
                break;

            // The request aborted, initiated by the user.
            case HTTPRequestStates.Aborted:
                if (onCompleteLogin != null)
                {
                    onCompleteLogin(false);
                }
                break;

            // Connecting to the server is timed out.
            case HTTPRequestStates.ConnectionTimedOut:
                if (onCompleteLogin != null)
                {
                    onCompleteLogin(false);
                }
                break;

            // The request didn't finished in the given time.
            case HTTPRequestStates.TimedOut:
                if (onCompleteLogin != null)
                {
                    onCompleteLogin(false);
                }
                break;
        }
    }

    /// <summary>
    /// Encrypts the list from GetOwnPenguinList and posts it with the token. Success means only
    /// that the request reached Finished, because the reply's code is never parsed.
    /// </summary>
    public static void SyncCharacter(OnSyncCompleted onSyncCompleted)
    {
        string ownPenguinList = DataManager.Instance.GetOwnPenguinList();

        SyncCharacterParam req = new SyncCharacterParam();
        req.data = AesEncrypt.encrypt(ownPenguinList);

        ApiSender.Send("jumping/sync/character", req,
            (request, response) =>
            {
                switch (request.State)
                {
                    // The request finished without any problem.
                    case HTTPRequestStates.Finished:

                        if (onSyncCompleted != null)
                        {
                            onSyncCompleted(true);
                        }

                        break;

                    // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                    case HTTPRequestStates.Error:

                        if (onSyncCompleted != null)
                        {
                            onSyncCompleted(false);
                        }
                        break;

                    // The request aborted, initiated by the user.
                    case HTTPRequestStates.Aborted:

                        if (onSyncCompleted != null)
                        {
                            onSyncCompleted(false);
                        }
                        break;

                    // Connecting to the server is timed out.
                    case HTTPRequestStates.ConnectionTimedOut:

                        if (onSyncCompleted != null)
                        {
                            onSyncCompleted(false);
                        }
                        break;

                    // The request didn't finished in the given time.
                    case HTTPRequestStates.TimedOut:

                        if (onSyncCompleted != null)
                        {
                            onSyncCompleted(false);
                        }
                        break;
                }
            }
        );
    }
}

/// <summary>
/// JSON body for Begin; LoginParam extends it, so login requests carry every field here as well.
/// </summary>
public class BeginParam
{
    public string region;
    public string language;
    public string pushToken;
    public string osType;
    public string osVersion;
    public string appVersion;
    public string device;
    public SyncParam syncParam;
}

public class UpdateResult
{
    public bool enforce;
    public string message;
    public string link;
    public string appVersion;
}

/// <summary>
/// Parsed by LitJson from the result field of the reply; onRequestFinished skips any section that
/// is null.
/// </summary>
public class BeginResult
{
    public string reqToken;
    public UpdateResult update;
    public AdsResult[] ads;
    public SyncResult sync;
    public bool purchase;
}

public class LoginParam : BeginParam
{
    public string loginKey;
    public int loginType;
    public string socialId;
    public string name;
    public string appId;
}

/// <summary>
/// Adds nothing to BeginResult, so Login and Begin replies share one shape and one handler.
/// </summary>
public class LoginResult : BeginResult
{

}

/// <summary>
/// Marked Serializable because it is nested inside the request bodies, and Unity's JsonUtility
/// writes nested custom classes only when they carry this attribute.
/// </summary>
[System.Serializable]
public class SyncParam
{
    public string tid;
    public string characters;
    public string characterGoods;
}

public class LoginMappingParam
{
    public int loginType;
    public string socialId;
    public string name;
}

public class PrepareResult
{
    public string key;
}

public class PrepareParam
{
    public string appId;
    public string language;
}

public class SyncCharacterParam
{
    public string data;
}

public class AdsResult
{
    public int contentType;
    public string url;
    public string link;
    public int playTime;
}

/// <summary>
/// syncCharacter asks the client to upload its character list; each of the other parts is optional
/// and is checked for null.
/// </summary>
public class SyncResult
{
    public bool syncCharacter;
    public RewardResult reward;
    public CharactersResult characters;
    public CharacterGoodsResult characterGoods;
}

/// <summary>
/// daily is only tested for being non-empty, while firstFish and fish are encrypted numbers behind
/// the _tid prefix.
/// </summary>
public class RewardResult
{
    public string daily;
    public string firstFish;
    public string fish;
}

/// <summary>
/// data is encrypted text behind the _tid prefix; checksum is stored as received.
/// </summary>
public class CharactersResult
{
    public string data;
    public string checksum;
}

public class CharacterGoodsResult
{
    public string data;
    public string checksum;
}
