/*
 * Plain structs for a multiplayer start message. An InitCommand pairs one Player with an array of
 * BlockMap entries, and each BlockMap holds one block's id and placement values.
 */
namespace Snow.Scripts.multi
{
    public struct Player
    {
        public string characterId;
        public string nickName;
        public int win;
        public int lose;
    }
    
    public struct BlockMap
    {
        public string id;
        public int rotation;
        public int direction;
        public float scale;
        public float distance;
        public int bounce;
    }
    public struct InitCommand
    {
        public Player player;
        /// <summary>
        /// Null in a default InitCommand until an array is assigned.
        /// </summary>
        public BlockMap[] blockMaps;
    }
}
