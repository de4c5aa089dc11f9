/*
 * Checks the block-generation rules directly by setting Game.BoxCount and asking BlockGenerator
 * for new blocks, then measuring each result against the edge distances blocks report. NewBlock is
 * the shared step: it finds the current block, makes the next one and returns it with the real gap
 * and the smallest gap that keeps the two facing edges apart. Colour parsing from hex strings is
 * checked on its own, without a launch.
 */
using System.Collections.Generic;
using System.Linq;
using PathologicalGames;
using Snow.Main;
using Snow.Utils;
using UnityEngine;
using Xunit;
using static Tests.Play;

namespace Tests
{
    /// <summary>The block rules the jumps rest on: stages, gaps, scales, eggs and facing distances.</summary>
    public class RuleTests : Checked
    {
        /// <summary>
        /// Prefab ids allowed at stage one, matched against the number before "(" in a spawned
        /// block's name.
        /// </summary>
        static readonly HashSet<int> Stage1Ids = new HashSet<int> { 1, 2, 3, 4, 7, 8, 9, 11, 17, 18, 19, 20, 21, 24, 25 };

        /// <summary>Creates one block after the box count is set, and returns it with the gap's bounds.</summary>
        static (BlockController block, float gap, float min) NewBlock(int boxCount)
        {
            Game.BoxCount = boxCount;
            // The current block is found by position, within 0.01, among the blocks spawned from
            // the Blocks pool.
            BlockController current = PoolManager.Pools["Blocks"].Spawned.Select(t => t.GetComponent<BlockController>())
                .First(b => Vector3.Distance(b.transform.position, BlockGenerator.Instance.CurrentPositon) < 0.01f);
            BlockGenerator.Instance.ChangeDirection();
            BlockGenerator.Instance.CreateNewBlock();
            // Half a second lets the spawn settle; the last spawned block is then taken as the one
            // just made.
            Host.RunFor(0.5f);
            BlockController next = PoolManager.Pools["Blocks"].Spawned.Last().GetComponent<BlockController>();
            int dir = BlockGenerator.Instance.Direction;
            // The smallest gap is the two facing edges added: the new block's second distance plus
            // the current block's first distance, each scaled by its LevelScale and both taken
            // along the current Direction.
            float min = next.GetSecondDistance(dir) * next.LevelScale + current.GetFirstDistance(dir) * current.LevelScale;
            return (next, Vector3.Distance(BlockGenerator.Instance.NextPosition, BlockGenerator.Instance.CurrentPositon), min);
        }

        /// <summary>
        /// For example, a name "13(Clone)" gives 13.
        /// </summary>
        static int Id(BlockController b) => int.Parse(b.name.Substring(0, b.name.IndexOf('(')));

        [Fact]
        public void StageOneBlocksAreFullSizeFromTheFirstPoolWithinItsGap()
        {
            LaunchPlayer();
            for (int i = 0; i < 10; i++)
            {
                var (block, gap, min) = NewBlock(4);
                Assert.Equal(1.1f, block.LevelScale);
                Assert.Contains(Id(block), Stage1Ids);
                // Below 10 boxes the gap runs from the edge sum up to 3.3, or to 0.2 past the edge
                // sum when that is larger, with 0.001 of float slack at both ends.
                Assert.InRange(gap, min - 0.001f, System.Math.Max(3.3f, min + 0.2f) + 0.001f);
            }
        }

        [Fact]
        public void StagesChangeAfterTheirThresholds()
        {
            LaunchPlayer();
            // Box count 9 still gives stage-one scale 1.1 and 10 does not, which marks the
            // threshold.
            Assert.Equal(1.1f, NewBlock(9).block.LevelScale);
            Assert.NotEqual(1.1f, NewBlock(10).block.LevelScale);
            for (int i = 0; i < 10; i++)
            {
                var (block, gap, min) = NewBlock(1000);
                Assert.InRange(block.LevelScale, 0.55f, 0.8f);
                // Past 1000 boxes blocks shrink to 0.55–0.8 and the gap ceiling rises to 5.
                Assert.InRange(gap, min - 0.001f, System.Math.Max(5f, min + 0.2f) + 0.001f);
            }
        }

        [Fact]
        public void StageOneOwesOneEggAndTheLastStageGivesEveryTenthBlockOne()
        {
            LaunchPlayer();
            SpawnPool environment = PoolManager.Pools[Constants.ENVIRONMENT];
            while (Game.BoxCount < 10) BlockGenerator.Instance.CreateNewBlock();
            Host.RunFor(1);
            Assert.Single(environment.Spawned);

            Game.BoxCount = 1001;
            // From 1001 boxes, twenty more blocks are expected to add two eggs, one per ten
            // blocks, bringing the pool to 3.
            for (int i = 0; i < 20; i++) BlockGenerator.Instance.CreateNewBlock();
            Host.RunFor(1);
            Assert.Equal(3, environment.Spawned.Count());
        }

        [Fact]
        public void BlocksMeasureTheEdgeThatFacesThePath()
        {
            LaunchPlayer();
            var block = Object.Instantiate(PoolManager.Pools["Blocks"].prefabs["13"]).GetComponent<BlockController>();
            float[] Edges() => new[] { block.GetFirstDistance(0), block.GetFirstDistance(1), block.GetSecondDistance(0), block.GetSecondDistance(1) }
                .Select(d => (float)System.Math.Round(d, 3)).ToArray();
            // Turning the block swaps which edge faces the path: the two first distances trade
            // places, and so do the two second distances.
            block.Direction = 0;
            Assert.Equal(new[] { 0.56f, 1.61f, 0.56f, 0.77f }, Edges());
            block.Direction = 1;
            Assert.Equal(new[] { 1.61f, 0.56f, 0.77f, 0.56f }, Edges());
        }

        [Fact]
        public void ColoursAreReadFromSixOrEightHexDigits()
        {
            Assert.Equal(new Color(1, 0, 0, 128 / 255f), ColorConverter.ToColor("FF000080"));
            Assert.Equal(new Color(0, 1, 0, 1), ColorConverter.ToColor("00ff00"));
            // A string of neither six nor eight digits gives white.
            Assert.Equal(Color.white, ColorConverter.ToColor("abc"));
        }
    }
}
