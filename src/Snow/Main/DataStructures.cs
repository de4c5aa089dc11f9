/*
 * Plain data types with no logic: saved player progress, per-session rewards, UI hide and popup
 * choices, shop character entries and tutorial steps. Most saved fields use Anti-Cheat Toolkit
 * obscured types, which keep values encrypted in memory rather than as raw numbers or strings.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using UnityEngine;
namespace Snow.Main
{
    public struct GameData
    {
        public ObscuredLong highScore;
        public ObscuredLong gemCount;
        public ObscuredLong roundsPlayed;
        public ObscuredBool proVersion;
        public ObscuredString activeCharacter;
        /// <summary>
        /// In a default GameData, this list and shopSortList are null and must be assigned before
        /// items are added.
        /// </summary>
        public List<ObscuredString> ownCharacterList;
        public ObscuredInt unlockedGachaCharacters;
        public ObscuredBool enableSound;
        public ObscuredBool enableVib;
        public List<ObscuredString> shopSortList;
        public ObscuredInt cupponCount;
        public ObscuredInt bounsPoint;
        public ObscuredBool firstFishReward;
        public ObscuredInt firstFishCount;
        public ObscuredInt specialPenguinCount;

        /// <summary>
        /// These three flags are plain bools, unlike the obscured fields above, so they are held
        /// unencrypted in memory.
        /// </summary>
        public bool newRecordBonus;
        public bool ShowRate;
        public bool FinishTutorial;
    }
    /// <summary>
    /// Obscured per-session reward state, kept apart from the saved GameData.
    /// </summary>
    public struct InGameData
    {
        public ObscuredBool dailyReward;
        public ObscuredInt fishReward;
    }

    public enum HideType
    {
        MAIN,
        GAMEOVER,
        NONE
    }
    public enum PopUpType
    {
        PICK,
        NOT_ENOUGH,
        PUR_FAIL,
        EULA,
        NETWORK_FAIL,
        GAMECENTER
    }
    /// <summary>
    /// Because this is a struct, changing show or selected on a copy taken from a list or array
    /// leaves the stored entry unchanged unless the copy is written back.
    /// </summary>
    public struct CharacterItem
    {
        public Sprite sprite;
        public string id;
        public bool show;
        public bool selected;
    }

    public enum TutorialSetp
    {
        START,
        PRESS,
        PERFECT,
        RETRY,
        NEXT,
        FAIL,
        DONE
    }
}
