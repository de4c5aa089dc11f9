/*
 * Asks the server to open a character, optionally reopening a previous id or paying with goods,
 * and reports the resulting character id and coupon count. If the server first requests a sync, it
 * uploads the local character list through CommonApiHandler.SyncCharacter and then repeats the
 * request with the same arguments. Code 101 clears the login state and the token. Any other code,
 * and every transport failure, reports false with a null id and a count of 0.
 */
using System;
using BestHTTP;
using CodeStage.AntiCheat.ObscuredTypes;
using LitJson;
using Snow.User;
using Snow.Utils;

namespace Snow.Api
{
    public static class OpenCharacterApiHandler
    {
        /// <summary>
        /// Every failure path passes a null id and 0, so those values carry meaning only when
        /// success is true.
        /// </summary>
        public delegate void OnOpenCharacter(bool success, ObscuredString openId, ObscuredInt cupponCount);

        /// <summary>
        /// Every argument has a default, so a plain call sends reopen and useGoods as false with no
        /// previous id; preId is sent as characterId.
        /// </summary>
        public static void OpneCharacter(bool reopen = false, string preId = null, bool useGoods = false, OnOpenCharacter onOpenCharacter = null)
        {
            OpenCharacterParam req = new OpenCharacterParam();
            req.reopen = reopen;
            req.characterId = preId;
            req.useGoods = useGoods;
            req.appVersion = UserDataManager.Instance._userData.appVersion;
            // Uses the callback overload, which has no empty-token check, so the request is posted
            // even when reqToken is empty.
            ApiSender.Send("jumping/open/character", req,
              (request, response) =>
              {
                  switch (request.State)
                  {
                      // The request finished without any problem.
                      case HTTPRequestStates.Finished:

                          // Only a Finished reply is parsed; its code chooses between returning a
                          // result, running the sync and retry, or failing.
                          CodeResponse<OpenCharacterRes> resp = LitJson.JsonMapper.ToObject<CodeResponse<OpenCharacterRes>>(response.DataAsText);

                          if (resp.code == 0)
                          {
                              // The server asked for the client list first. After a successful
                              // upload the same request is repeated with the same arguments; a
                              // failed upload does not repeat it and reports failure.
                              if (resp.result.syncCharacter)
                              {
                                  CommonApiHandler.SyncCharacter(result =>
                                  {
                                      if (result)
                                      {
                                          // Each successful sync leads to one more request, which
                                          // syncs and repeats again if that reply also asks for a
                                          // sync; the callback fires only from the last reply.
                                          OpneCharacter(reopen, preId, useGoods, onOpenCharacter);
                                      }
                                      else if (onOpenCharacter != null)
                                      {
                                          onOpenCharacter(false, null, 0);
                                      }
                                  });
                              }
                              else
                              {
                                  // The values are wrapped in obscured types because the
                                  // callback's delegate takes them in that form.
                                  ObscuredString characterId = resp.result.characterId;
                                  ObscuredInt cupponCount = resp.result.characterGoods;

                                  if (onOpenCharacter != null)
                                  {
                                      onOpenCharacter(true, characterId, cupponCount);
                                  }
                              }
                          }
                          else if (resp.code == 101) //invalidToken
                          {
                              // Clearing the token makes later two-argument ApiSender.Send calls
                              // return early until a new login stores a token.
                              UserDataManager.Instance.UpdateLogin(false);
                              UserDataManager.Instance.UpdateReqToken(string.Empty);

                              if (onOpenCharacter != null)
                              {
                                  onOpenCharacter(false, null, 0);
                              }
                          }
                          else if (onOpenCharacter != null)
                          {
                              onOpenCharacter(false, null, 0);
                          }

                          break;

                      // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                      case HTTPRequestStates.Error:
                          // Every transport failure is reported the same way, and none of them is
                          // retried.
                          if (onOpenCharacter != null)
                          {
                              onOpenCharacter(false, null, 0);
                          }
                          break;

                      // The request aborted, initiated by the user.
                      case HTTPRequestStates.Aborted:
                          if (onOpenCharacter != null)
                          {
                              onOpenCharacter(false, null, 0);
                          }
                          break;

                      // Connecting to the server is timed out.
                      case HTTPRequestStates.ConnectionTimedOut:
                          if (onOpenCharacter != null)
                          {
                              onOpenCharacter(false, null, 0);
                          }
                          break;

                      // The request didn't finished in the given time.
                      case HTTPRequestStates.TimedOut:
                          if (onOpenCharacter != null)
                          {
                              onOpenCharacter(false, null, 0);
                          }
                          break;
                  }
              }
            );
        }
    }

    public class OpenCharacterParam
    {
        public bool reopen;
        public string characterId;
        public string appVersion;

        public bool useGoods;
    }

    /// <summary>
    /// characterGoods is passed to the callback as cupponCount.
    /// </summary>
    public class OpenCharacterRes
    {
        public bool syncCharacter;
        public string characterId;
        public int characterGoods;
    }
}
