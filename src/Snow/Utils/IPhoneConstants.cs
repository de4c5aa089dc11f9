/*
 * Fixed identifiers for game-service achievements and the score leaderboard, plus an EggTicket
 * size enum. Because the identifiers are const, the compiler copies each value into every caller,
 * so changing one means rebuilding the code that uses it.
 */
using Snow.Main;
using UnityEngine;

namespace Snow.Utils
{
    /// <summary>
    /// Three ticket sizes, ordered from SMALL as 0 to LARGE as 2.
    /// </summary>
    public enum EggTicket
    {
        SMALL,
        MIDDLE,
        LARGE
    }

    public static class IPhoneConstants
    {
        /// <summary>
        /// The 23 achievement IDs are in no set order and form four series: perfect combos at 1, 3,
        /// 5, 10, 30 and 50; points at 25, 50, 100, 200, 500 and 1000; characters at 1, 10, 25, 50,
        /// 75 and 100; rounds at 10, 50, 100, 1000 and 5000.
        /// </summary>
        public const string achievement_3_perfect_combos = "3perfectcombos";
        public const string achievement_100_points = "100points";
        public const string achievement_500_points = "500points";
        public const string achievement_10_characters = "10characters";
        public const string achievement_1_character = "1character";
        public const string achievement_50_perfect_combos = "50perfectcombos";
        public const string achievement_50_rounds = "50rounds";
        public const string achievement_1_perfect_combo = "1perfectcombo";
        public const string achievement_200_points = "200points";
        public const string achievement_100_rounds = "100rounds";
        public const string achievement_75_characters = "75characters";
        public const string achievement_1000_points = "1000points";
        public const string achievement_50_characters = "50characters";
        public const string achievement_25_points = "25points";
        public const string achievement_25_characters = "25characters";
        public const string achievement_1000_rounds = "1000rounds";
        public const string achievement_30_perfect_combos = "30perfectcombos";
        public const string achievement_5000_rounds = "5000rounds";
        public const string achievement_10_rounds = "10rounds";
        public const string achievement_10_perfect_combos = "10perfectcombos";
        public const string achievement_50_points = "50points";
        public const string achievement_100_characters = "100characters";
        public const string achievement_5_perfect_combos = "5perfectcombos";
        /// <summary>
        /// Unlike the achievement IDs, this value does not follow its constant name; the
        /// leaderboard ID is just score.
        /// </summary>
        public const string leaderboard_leader_board = "score";
    }
}
