/*
 * Generates a random block layout as a list of BlockMap entries. Each entry draws a (type,
 * variant) pair from BlockList, which becomes an id such as "17-2". The type byte selects a
 * MapDistance row whose side, front and back extents, times the row's scale, set the gap from the
 * previous block. Rotation and direction decide which extent faces that gap, so MakeMap carries
 * the previous row and rotation from each step to the next. No seed is passed in, so each call
 * depends on the current UnityEngine.Random state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Snow.Scripts.multi
{
    public class MapManager
    {
        /// <summary>
        /// Candidate (type, variant) pairs. Some pairs appear more than once, for example 1-1
        /// twice, and because the pick is a uniform index, each repeat raises that pair's odds.
        /// </summary>
        private static readonly Tuple<byte, byte>[] BlockList =
        {
            Tuple.Create<byte, byte>(1, 0),
            Tuple.Create<byte, byte>(1, 4),
            Tuple.Create<byte, byte>(2, 0),
            Tuple.Create<byte, byte>(3, 0),
            Tuple.Create<byte, byte>(3, 4),
            Tuple.Create<byte, byte>(4, 0),
            Tuple.Create<byte, byte>(7, 0),
            Tuple.Create<byte, byte>(7, 4),
            Tuple.Create<byte, byte>(8, 0),
            Tuple.Create<byte, byte>(9, 0),
            Tuple.Create<byte, byte>(11, 0),
            Tuple.Create<byte, byte>(17, 0),
            Tuple.Create<byte, byte>(17, 1),
            Tuple.Create<byte, byte>(17, 2),
            Tuple.Create<byte, byte>(18, 0),
            Tuple.Create<byte, byte>(18, 1),
            Tuple.Create<byte, byte>(18, 2),
            Tuple.Create<byte, byte>(19, 0),
            Tuple.Create<byte, byte>(19, 2),
            Tuple.Create<byte, byte>(19, 3),
            Tuple.Create<byte, byte>(20, 0),
            Tuple.Create<byte, byte>(20, 2),
            Tuple.Create<byte, byte>(20, 3),
            Tuple.Create<byte, byte>(21, 0),
            Tuple.Create<byte, byte>(21, 2),
            Tuple.Create<byte, byte>(21, 3),
            Tuple.Create<byte, byte>(24, 0),
            Tuple.Create<byte, byte>(24, 2),
            Tuple.Create<byte, byte>(25, 0),
            Tuple.Create<byte, byte>(25, 1),
            Tuple.Create<byte, byte>(1, 1),
            Tuple.Create<byte, byte>(2, 1),
            Tuple.Create<byte, byte>(3, 1),
            Tuple.Create<byte, byte>(4, 1),
            Tuple.Create<byte, byte>(7, 1),
            Tuple.Create<byte, byte>(8, 1),
            Tuple.Create<byte, byte>(9, 1),
            Tuple.Create<byte, byte>(11, 1),
            Tuple.Create<byte, byte>(13, 0),
            Tuple.Create<byte, byte>(15, 0),
            Tuple.Create<byte, byte>(15, 1),
            Tuple.Create<byte, byte>(17, 3),
            Tuple.Create<byte, byte>(17, 4),
            Tuple.Create<byte, byte>(25, 2),
            Tuple.Create<byte, byte>(25, 3),
            Tuple.Create<byte, byte>(26, 0),
            Tuple.Create<byte, byte>(26, 1),
            Tuple.Create<byte, byte>(1, 1),
            Tuple.Create<byte, byte>(2, 1),
            Tuple.Create<byte, byte>(3, 1),
            Tuple.Create<byte, byte>(4, 1),
            Tuple.Create<byte, byte>(7, 1),
            Tuple.Create<byte, byte>(8, 1),
            Tuple.Create<byte, byte>(9, 1),
            Tuple.Create<byte, byte>(11, 1),
            Tuple.Create<byte, byte>(13, 0),
            Tuple.Create<byte, byte>(15, 0),
            Tuple.Create<byte, byte>(15, 1),
            Tuple.Create<byte, byte>(17, 3),
            Tuple.Create<byte, byte>(17, 4),
            Tuple.Create<byte, byte>(25, 2),
            Tuple.Create<byte, byte>(25, 3),
            Tuple.Create<byte, byte>(26, 0),
            Tuple.Create<byte, byte>(26, 1),
            Tuple.Create<byte, byte>(1, 2),
            Tuple.Create<byte, byte>(2, 2),
            Tuple.Create<byte, byte>(3, 2),
            Tuple.Create<byte, byte>(4, 2),
            Tuple.Create<byte, byte>(7, 2),
            Tuple.Create<byte, byte>(8, 2),
            Tuple.Create<byte, byte>(9, 2),
            Tuple.Create<byte, byte>(11, 2),
            Tuple.Create<byte, byte>(12, 0),
            Tuple.Create<byte, byte>(12, 1),
            Tuple.Create<byte, byte>(13, 1),
            Tuple.Create<byte, byte>(16, 0),
            Tuple.Create<byte, byte>(16, 1),
            Tuple.Create<byte, byte>(19, 3),
            Tuple.Create<byte, byte>(20, 3),
            Tuple.Create<byte, byte>(21, 3),
            Tuple.Create<byte, byte>(22, 0),
            Tuple.Create<byte, byte>(22, 1),
            Tuple.Create<byte, byte>(23, 0),
            Tuple.Create<byte, byte>(23, 3),
            Tuple.Create<byte, byte>(24, 1),
            Tuple.Create<byte, byte>(24, 3),
            Tuple.Create<byte, byte>(26, 2),
            Tuple.Create<byte, byte>(26, 3),
            Tuple.Create<byte, byte>(1, 3),
            Tuple.Create<byte, byte>(2, 3),
            Tuple.Create<byte, byte>(3, 3),
            Tuple.Create<byte, byte>(4, 3),
            Tuple.Create<byte, byte>(7, 3),
            Tuple.Create<byte, byte>(10, 0),
            Tuple.Create<byte, byte>(10, 1),
            Tuple.Create<byte, byte>(12, 2),
            Tuple.Create<byte, byte>(12, 3),
            Tuple.Create<byte, byte>(13, 2),
            Tuple.Create<byte, byte>(14, 0),
            Tuple.Create<byte, byte>(16, 2),
            Tuple.Create<byte, byte>(16, 3),
            Tuple.Create<byte, byte>(16, 4),
            Tuple.Create<byte, byte>(19, 4),
            Tuple.Create<byte, byte>(20, 4),
            Tuple.Create<byte, byte>(21, 4),
            Tuple.Create<byte, byte>(22, 2),
            Tuple.Create<byte, byte>(22, 3),
            Tuple.Create<byte, byte>(23, 1),
            Tuple.Create<byte, byte>(23, 2),
            Tuple.Create<byte, byte>(10, 2),
            Tuple.Create<byte, byte>(10, 3),
            Tuple.Create<byte, byte>(12, 4),
            Tuple.Create<byte, byte>(14, 2)
        };

        /// <summary>
        /// Per-type extents, matched on the block's type byte as a string; MakeMap and the helpers
        /// read id, side, front, back and scale from the matched row.
        /// </summary>
        private static readonly MapDistance[] MapInfoList =
        {
            new MapDistance("1", 1.2f, 1.2f, 1.2f, 0.7f),
            new MapDistance("2", 1.2f, 1.2f, 1.2f, 0.7f),
            new MapDistance("3", 1.2f, 1.2f, 1.2f, 0.7f),
            new MapDistance("4", 1.2f, 1.2f, 1.2f, 0.7f),
            new MapDistance("7", 1.2f, 1.2f, 1.2f, 0.7f),
            new MapDistance("8", 1.2f, 1.2f, 1.2f, 0.7f),
            new MapDistance("9", 1.2f, 1.2f, 1.2f, 0.7f),
            new MapDistance("10", 1.4f, 1.3f, 1.4f, 0.7f),
            new MapDistance("11", 2f, 1f, 1f, 0.7f),
            new MapDistance("12", 1.4f, 0.7f, 0.7f, 0.7f),
            new MapDistance("13", 1.1f, 2.3f, 0.8f, 0.7f),
            new MapDistance("14", 1.6f, 2.2f, 1.3f, 0.7f),
            new MapDistance("15", 2f, 1.6f, 1f, 0.7f),
            new MapDistance("16", 1.5f, 0.8f, 1.2f, 0.7f),
            new MapDistance("17", 1f, 1f, 1f, 0.55f),
            new MapDistance("18", 1.2f, 1.2f, 1.2f, 0.7f),
            new MapDistance("19", 1.4f, 1.3f, 1.1f, 0.7f),
            new MapDistance("20", 1.4f, 1.2f, 1.2f, 0.7f),
            new MapDistance("22", 1.5f, 1.5f, 1.5f, 0.8f),
            new MapDistance("23", 1f, 1f, 1f, 0.8f),
            new MapDistance("24", 0.8f, 0.7f, 1.3f, 0.8f),
            new MapDistance("25", 1.2f, 1f, 2.1f, 0.5f),
            new MapDistance("26", 1.2f, 2f, 0.8f, 0.6f)
        };

        public MapManager()
        {
        }

        /// <summary>
        /// Builds count entries in order, each measuring its distance from the entry before it; a
        /// count of 0 returns an empty list.
        /// </summary>
        public static List<BlockMap> MakeMap(int count)
        {
            var mapList = new List<BlockMap>(count);

            // Only a starting value: at i == 0 no distance is computed, so these fields are not
            // read.
            var prevMap = new MapDistance();
            var prevRotation = 0;
            for (var i = 0; i < count; i++)
            {
                // The int overload excludes the max, so any index from 0 to Length-1 can be drawn.
                var blockIndex = UnityEngine.Random.Range(0, BlockList.Length);
                var id = BlockList[blockIndex].Item1 + "-" + BlockList[blockIndex].Item2;
                // Rotation, direction and bounce are each 0 or 1; the first block always gets
                // direction 0.
                var rotation = UnityEngine.Random.Range(0, 2);
                var direction = i == 0 ? 0 : UnityEngine.Random.Range(0, 2);
                // The float overload includes both ends, so scale lies in [0.55, 1.1].
                var scale = UnityEngine.Random.Range(0.55f, 1.1f);
                var bounce = UnityEngine.Random.Range(0, 2);
                // Stays 0 for the first block, which has nothing to measure from.
                float distance = 0;

                // Matches on the type byte only, so every variant of a type shares one row.
                var map = MapInfoList.ToList().Find(t => { return t.id == BlockList[blockIndex].Item1.ToString(); });

                if (i > 0)
                {
                    // The gap is the new block's front-or-side extent plus the previous block's
                    // back-or-side extent, each scaled by its own row's scale.
                    var secondMap = GetSecondDistance(map, rotation, direction);
                    var firstMap = GetFirstDistance(prevMap, prevRotation, direction);
                    // The distance is at least the combined extent. A sum of 1.68 draws from
                    // [1.68, 5], while a sum over 5, such as 5.3, gets at most 0.2 of padding,
                    // giving [5.3, 5.5].
                    if (secondMap + firstMap > 5)
                    {
                        distance = UnityEngine.Random.Range(secondMap + firstMap, secondMap + firstMap + 0.2f);
                    }
                    else
                    {
                        distance = UnityEngine.Random.Range(secondMap + firstMap, 5);
                    }
                }

                // Stored after the gap is computed so the next iteration measures from this block.
                prevMap = map;
                prevRotation = rotation;

                var info = new BlockMap
                {
                    id = id,
                    rotation = rotation,
                    bounce = bounce,
                    direction = direction,
                    distance = distance,
                    scale = scale
                };

                mapList.Add(info);
            }

            return mapList;
        }

        private static float GetFirstDistance(MapDistance map, int rotation, int direction)
        {
            // Rotation 0 uses side for direction 0 and back for direction 1; rotation 1 swaps
            // them, using back for direction 0 and side for direction 1.
            var bast = rotation == 0
                ? direction == 0 ? map.side : map.back
                : direction == 0
                    ? map.back
                    : map.side;

            // Scaled by the row's scale, not by the random per-block scale drawn in MakeMap.
            return bast * map.scale;
        }

        private static float GetSecondDistance(MapDistance map, int rotation, int direction)
        {
            // Same table with front in place of back: rotation 0 with direction 0, or rotation 1
            // with direction 1, gives side; the other two pairs give front.
            var bast = rotation == 0
                ? direction == 0 ? map.side : map.front
                : direction == 0
                    ? map.front
                    : map.side;

            return bast * map.scale;
        }
    }
}
