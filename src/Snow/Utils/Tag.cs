/*
 * String constants for the Block and Gem tags, each value equal to its name.
 */
using UnityEngine;

namespace Snow.Utils
{
    public static class Tag
    {
        public const string Block = "Block";
        public const string Gem = "Gem";
    }
}
