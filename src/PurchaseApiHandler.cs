using BestHTTP;
using CodeStage.AntiCheat.ObscuredTypes;
using LitJson;
using Snow.User;
using Snow.Utils;
using UnityEngine.Purchasing.Security;

/// <summary>
/// Reports store purchases to the server and confirms them for coupons or a premium character.
/// </summary>
public static class PurchaseApiHandler
{
    public delegate void OnPurchase(bool success);

    public delegate void OnConfirmPurchase(bool success, ObscuredInt cupponCount);

    public delegate void OnConfirmPreminumPurchase(bool success, ObscuredString specailId);

    /// <summary>
    /// purchaseTime is whole Unix seconds in UTC. A receipt 90.7 s after the epoch gives 90,
    /// because the long cast truncates.
    /// </summary>
    public static PurchaseItemParam MakePurchaseParm(IPurchaseReceipt receipt)
    {
        long purchaseTime = 0;
        purchaseTime = (long)receipt.purchaseDate.ToUniversalTime().Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds;

        PurchaseItemParam param = new PurchaseItemParam
        {
            productId = receipt.productID,
            transactionId = receipt.transactionID,
            purchaseTime = purchaseTime,
        };

        return param;
    }

    /// <summary>
    /// The first attempt reports true on any finished response without reading the body. Error is
    /// logged and reported without retry. Abort and both timeouts send one retry.
    /// </summary>
    public static void PurchaseItem(PurchaseItemParam param, OnPurchase onPurchase = null)
    {
        ApiSender.Send("purchase/item", param,
          (req, resp) =>
          {
              switch (req.State)
              {
                  // The request finished without any problem.
                  case HTTPRequestStates.Finished:

                      if (onPurchase != null)
                      {
                          onPurchase(true);
                      }

                      break;

                  // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                  case HTTPRequestStates.Error:

                      // Exception may be null here. The log then reads "No Exception".
                      UnityEngine.Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));

                      if (onPurchase != null)
                      {
                          onPurchase(false);
                      }
                      break;

                  // The request aborted, initiated by the user.
                  case HTTPRequestStates.Aborted:
                  // Connecting to the server is timed out.
                  case HTTPRequestStates.ConnectionTimedOut:
                  // The request didn't finished in the given time.
                  case HTTPRequestStates.TimedOut:
                      // request again!
                      ApiSender.Send("purchase/item", param,
                          (request, response) =>
                          {
                              // No further retry is made after this attempt.
                              switch (request.State)
                              {
                                  // The request finished without any problem.
                                  case HTTPRequestStates.Finished:

                                      if (onPurchase != null)
                                      {
                                          onPurchase(true);
                                      }

                                      break;

                                  // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                                  case HTTPRequestStates.Error:
                                      if (onPurchase != null)
                                      {
                                          onPurchase(false);
                                      }
                                      break;

                                  // The request aborted, initiated by the user.
                                  case HTTPRequestStates.Aborted:
                                      if (onPurchase != null)
                                      {
                                          onPurchase(false);
                                      }
                                      break;

                                  // Connecting to the server is timed out.
                                  case HTTPRequestStates.ConnectionTimedOut:
                                      if (onPurchase != null)
                                      {
                                          onPurchase(false);
                                      }
                                      break;

                                  // The request didn't finished in the given time.
                                  case HTTPRequestStates.TimedOut:
                                      if (onPurchase != null)
                                      {
                                          onPurchase(false);
                                      }
                                      break;
                              }
                          }
                      );
                      break;
              }
          }
        );
    }

    /// <summary>
    /// Coupon variant. The delegate is called without a null check, so it is required. The
    /// overloads differ only by delegate type, so a bare lambda or null argument is ambiguous.
    /// </summary>
    public static void ConfirmItem(PurchaseItemParam param, OnConfirmPurchase onConfirmPurchase)
    {
        ApiSender.Send("purchase/confirm", param,
            (req, resp) =>
            {
                switch (req.State)
                {
                    // The request finished without any problem.
                    case HTTPRequestStates.Finished:

                        CodeResponse<PurchaseConfirmResult> confirmResult = LitJson.JsonMapper.ToObject<CodeResponse<PurchaseConfirmResult>>(resp.DataAsText);

                        if (confirmResult.code == 0)
                        {
                            int cupponCount = confirmResult.result.characterGoods;

                            // The int converts implicitly to ObscuredInt.
                            onConfirmPurchase(true, cupponCount);
                        }
                        else if (confirmResult.code == 101)
                        {
                            Snow.Utils.Singleton<Snow.User.UserDataManager>.Instance.UpdateLogin(false);
                            Snow.Utils.Singleton<Snow.User.UserDataManager>.Instance.UpdateReqToken(string.Empty);

                            onConfirmPurchase(false, 0);
                        }

                        break;

                    // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                    case HTTPRequestStates.Error:
                        onConfirmPurchase(false, 0);
                        break;

                    // The request aborted, initiated by the user.
                    case HTTPRequestStates.Aborted:
                        onConfirmPurchase(false, 0);
                        break;

                    // Connecting to the server is timed out.
                    case HTTPRequestStates.ConnectionTimedOut:
                        onConfirmPurchase(false, 0);
                        break;

                    // The request didn't finished in the given time.
                    case HTTPRequestStates.TimedOut:
                        onConfirmPurchase(false, 0);
                        break;
                }
            }
        );
    }

    /// <summary>
    /// Premium variant returning the granted characterId. Failures pass an empty string, not null.
    /// </summary>
    public static void ConfirmItem(PurchaseItemParam param, OnConfirmPreminumPurchase onConfirmPreminumPurchase)
    {
        ApiSender.Send("purchase/confirm", param,
            (req, resp) =>
            {
                switch (req.State)
                {
                    // The request finished without any problem.
                    case HTTPRequestStates.Finished:

                        CodeResponse<PurchaseConfirmResult> confirmResult = LitJson.JsonMapper.ToObject<CodeResponse<PurchaseConfirmResult>>(resp.DataAsText);

                        if (confirmResult.code == 0)
                        {
                            string specialId = confirmResult.result.characterId;

                            onConfirmPreminumPurchase(true, specialId);
                        }
                        else if (confirmResult.code == 101)
                        {
                            UserDataManager.Instance.UpdateLogin(false);
                            UserDataManager.Instance.UpdateReqToken(string.Empty);

                            onConfirmPreminumPurchase(false, string.Empty);
                        }

                        break;

                    // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                    case HTTPRequestStates.Error:
                        onConfirmPreminumPurchase(false, string.Empty);
                        break;

                    // The request aborted, initiated by the user.
                    case HTTPRequestStates.Aborted:
                        onConfirmPreminumPurchase(false, string.Empty);
                        break;

                    // Connecting to the server is timed out.
                    case HTTPRequestStates.ConnectionTimedOut:
                        onConfirmPreminumPurchase(false, string.Empty);
                        break;

                    // The request didn't finished in the given time.
                    case HTTPRequestStates.TimedOut:
                        onConfirmPreminumPurchase(false, string.Empty);
                        break;
                }
            }
        );
    }
}

/// <summary>
/// The same instance can be sent to both purchase/item and purchase/confirm.
/// </summary>
public class PurchaseItemParam
{
    public string productId;
    public string transactionId;
    public long purchaseTime;
}

public class PurchaseConfirmResult
{
    public int characterGoods;
    public string characterId;
}
