/*
 * Enum listing the game's screen and play states, from main menu to tutorial.
 */
namespace Snow.Main
{

    public enum GameStauts
    {
        MAIN_MENU,
        SHOP,
        PLAYING,
        GAME_OVER,
        WAITING,
        GACHA,
        TUTORIAL,
    }
}
