/*
 * Opens gacha eggs through the API and changes the owned penguin list. OnClickEgg reports the
 * result to the caller's callback and, on failure, shows a network popup that closes itself on any
 * button. UnlockPenguin and RemovePenguin keep ownCharacterList and unlockedGachaCharacters in
 * step, then refresh the dependent UI.
 */
using Snow.Api;
using Snow.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Snow.Main
{
    public class ShopManager : Singleton<ShopManager>
    {
        /// <summary>
        /// id is null whenever success is false.
        /// </summary>
        public delegate void OnOpenCharacter(bool success, ObscuredString id);
        public void OnClickEgg(bool retry, string prevId, bool useCuppon, OnOpenCharacter onOpenCharacter)
        {
            // The API callback passes the opened character id and the coupon count the server now
            // reports.
            OpenCharacterApiHandler.OpneCharacter(retry, prevId, useCuppon, (success, id, count) =>
            {
                if (!success)
                {
                    onOpenCharacter?.Invoke(false, null);
                    UIController.Instance.ShowPopUp(PopUpType.NETWORK_FAIL, (int num) =>
                    {
                        UIController.Instance.HidePopUp();
                    }, null);
                    return;
                }

                onOpenCharacter?.Invoke(true, id);
                // Retries leave the coupon count alone; only a first open stores the returned
                // count and refreshes its display.
                if (!retry)
                {
                    GameManager.Instance.GameData.cupponCount = count;
                    GameManager.Instance.UpdateCupponCount();
                }
            });
        }

        public void UnlockPenguin(string id)
        {
            // Null or empty ids are logged and ignored.
            if (string.IsNullOrEmpty(id))
            {
                Debug.LogError("UnlockPenguin Error");
                return;
            }

            if (!CharacterController.Instance.HasCharacter(id))
            {
                // Inserting at index 0 puts the newest penguin first in the owned list.
                GameManager.Instance.GameData.ownCharacterList.Insert(0, id);
                ++GameManager.Instance.GameData.unlockedGachaCharacters;
                GameManager.Instance.UpdateCharacters();
                GameManager.Instance.UpdateCharacterCount();
                // Only unlocking checks achievements; removal does not.
                GameManager.Instance.CheckCharacterAchievement();
            }
            else
            {
                Debug.LogError("Alreay Has Character : " + id);
            }
        }

        /// <summary>
        /// Unowned ids are ignored silently, unlike UnlockPenguin, which logs duplicates.
        /// </summary>
        public void RemovePenguin(string id)
        {
            if (CharacterController.Instance.HasCharacter(id))
            {
                GameManager.Instance.GameData.ownCharacterList.Remove(id);
                --GameManager.Instance.GameData.unlockedGachaCharacters;
                GameManager.Instance.UpdateCharacters();
                GameManager.Instance.UpdateCharacterCount();
            }
        }
    }
}
