/*
 * Checks the F# game core from C#: wrapped coordinates and distance across the field's edge,
 * contact times of moving spheres, sphere queries on the space partition, the binary heap, the
 * parallel array loops and ranges, asteroid breaking and collision scheduling, co-op and
 * deathmatch scoring, and the shield voice levels. F# function values are built from C# lambdas
 * with FromConverter and FuncConvert. Order adapts a two-argument comparison to the tupled form
 * the heap takes. The Arrays helper builds asteroid state that the breaking and collision tests
 * then change in place, so the order of calls inside those tests matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Asteroids;
using Microsoft.FSharp.Core;
using Microsoft.Xna.Framework;
using Talvafen;
using Xunit;

namespace Tests
{
    public class AsteroidsTests
    {
        /// <summary>
        /// The heap takes its ordering as one F# function of a pair; this wraps a C# comparison
        /// that is true when the first value may come before the second, so (a, b) =&gt; a &lt;= b
        /// gives a min-heap.
        /// </summary>
        static FSharpFunc<Tuple<T, T>, bool> Order<T>(Func<T, T, bool> inOrder)
        {
            return FSharpFunc<Tuple<T, T>, bool>.FromConverter(pair => inOrder(pair.Item1, pair.Item2));
        }

        [Fact]
        public void WarpWrapsIntoTheFieldAndDistanceCrossesTheEdge()
        {
            // With half-size 100 each axis spans -100 up to but not including 100: 150 wraps to
            // 150 - 200 = -50, the upper edge 100 becomes -100, and -100 itself stays.
            Assert.Equal(-50f, WarpCoord.warp1(100f, 150f));
            Assert.Equal(-100f, WarpCoord.warp1(100f, 100f));
            Assert.Equal(-100f, WarpCoord.warp1(100f, -100f));
            // Each axis wraps by its own half-size and over any number of periods: x 1050 - 5·200
            // = 50, y -1050 + 5·200 = -50, and z, with half-size 10, -15 + 20 = 5.
            Assert.Equal(new Vector3(50f, -50f, 5f), WarpCoord.warp(new Vector3(100f, 100f, 10f), new Vector3(1050f, -1050f, -15f)));
            // Points at x = 90 and x = -90 are 180 apart directly but only 20 apart across the
            // edge at ±100, so the squared distance is 20² = 400.
            Assert.Equal(400f, WarpCoord.distSq(new Vector3(100f), new Vector3(90f, 0f, 0f), new Vector3(-90f, 0f, 0f)));
        }

        [Fact]
        public void IntersectionTimeOfMovingSpheres()
        {
            Vector3 right = Vector3.UnitX;
            // Unit spheres touch when their centres are 2 apart; the first moves at speed 1 along
            // x toward the second at x = 10, so contact comes at t = (10 - 2) / 1 = 8.
            Assert.Equal(8f, TrajectoryCollision.getIntersectionTime(Vector3.Zero, right, 1f, new Vector3(10f, 0f, 0f), Vector3.Zero, 1f));
            // A grazing pass touches at one instant.
            Assert.Equal(10f, TrajectoryCollision.getIntersectionTime(Vector3.Zero, right, 1f, new Vector3(10f, 2f, 0f), Vector3.Zero, 1f));
            // With a y offset of 3 the centres never get closer than 3, more than the radius sum
            // of 2, so the result is the marker that isNoIntersection recognises.
            Assert.True(TrajectoryCollision.isNoIntersection(TrajectoryCollision.getIntersectionTime(Vector3.Zero, right, 1f, new Vector3(10f, 3f, 0f), Vector3.Zero, 1f)));
            // Contact lying in the past is no contact; spheres overlapping now meet at time 0.
            Assert.True(TrajectoryCollision.isNoIntersection(TrajectoryCollision.getIntersectionTime(new Vector3(10f, 0f, 0f), right, 1f, Vector3.Zero, Vector3.Zero, 1f)));
            // Centres 1 apart already overlap, so the time is 0 and not a negative root.
            Assert.Equal(0f, TrajectoryCollision.getIntersectionTime(Vector3.Zero, right, 1f, new Vector3(1f, 0f, 0f), Vector3.Zero, 1f));
            // Without relative motion only the present overlap counts.
            Assert.Equal(0f, TrajectoryCollision.getIntersectionTime(Vector3.Zero, right, 1f, new Vector3(2f, 0f, 0f), right, 1f));
            // Equal velocities keep the gap fixed at 3, which is more than the radius sum of 2, so
            // the spheres never touch.
            Assert.True(TrajectoryCollision.isNoIntersection(TrajectoryCollision.getIntersectionTime(Vector3.Zero, right, 1f, new Vector3(3f, 0f, 0f), right, 1f)));
        }

        [Fact]
        public void PartitionFindsItemsTouchingTheQuerySphere()
        {
            // 64 small items on a 4x4x4 grid 40 apart, and a big one that the second query reaches across a split.
            var pos = new List<Vector3>();
            var radius = new List<float>();
            for (int i = 0; i < 64; i++)
            {
                // Index i maps to the cell (i % 4, i / 4 % 4, i / 16), so each coordinate runs
                // from 0 to 120; for example, item 21 sits at (40, 40, 40).
                pos.Add(new Vector3(40f * (i % 4), 40f * (i / 4 % 4), 40f * (i / 16)));
                radius.Add(2f);
            }
            pos.Add(new Vector3(-30f, 60f, 60f));
            radius.Add(25f);
            // The partition reads positions and radii only through these index functions, so both
            // lists are filled before it is built over the indices 0 to 64.
            SpacePartitioning.Root root = SpacePartitioning.mkPartition(4, 10, FSharpFunc<int, Vector3>.FromConverter(i => pos[i]), FSharpFunc<int, float>.FromConverter(i => radius[i]), Enumerable.Range(0, pos.Count).ToArray());
            // The root must have split, so that the queries below go through child nodes and do
            // not just scan one leaf.
            Assert.True(root.node.IsInternal);
            // Each query sphere of radius 3 touches one item: item 21 at its centre, the big item
            // 64 (27 away, radius sum 28), and item 15 at (120, 120, 0), which is 2 away.
            foreach (Vector3 center in new[] { new Vector3(40f, 40f, 40f), new Vector3(-30f, 60f, 87f), new Vector3(118f, 120f, 0f) })
            {
                var found = new HashSet<int>();
                // The callback adds each reported index to a set, so an index reported twice
                // counts once; returning null stands for F# unit.
                SpacePartitioning.intersectingItemsOf(center, 3f, root, FSharpFunc<int, Unit>.FromConverter(i => { found.Add(i); return null; }));
                for (int i = 0; i < pos.Count; i++)
                {
                    float gap = Vector3.Distance(center, pos[i]) - 3f - radius[i];
                    // Touching items (gap <= 0) must be reported and items more than 120 away must
                    // not; items in between may come back as nearby candidates without failing the
                    // test.
                    if (gap <= 0f)
                        Assert.Contains(i, found);
                    else if (gap > 120f)
                        Assert.DoesNotContain(i, found);
                }
            }
        }

        [Fact]
        public void HeapKeepsOrderThroughGrowth()
        {
            FSharpFunc<Tuple<int, int>, bool> lessOrEqual = Order<int>((a, b) => a <= b);
            // The heap starts with an empty array and a count of 0, so the very first insert
            // already needs room.
            var heap = new Heap.HeapData<int>(new int[0], 0);
            // A fixed seed keeps the 37 values the same on every run.
            var random = new Random(3);
            var values = new List<int>();
            for (int i = 0; i < 37; i++)
            {
                values.Add(random.Next(100));
                Heap.insert(lessOrEqual, heap, values[i]);
                // The heap order is checked from index 0 after every insert, not only at the end.
                Assert.True(Heap.isHeap(lessOrEqual, heap, 0));
            }
            // After 37 inserts the backing array has 64 slots, more than count, so the array's
            // length is capacity and count tracks the elements.
            Assert.Equal(64, heap.arr.Length);
            Assert.Equal(values.Min(), Heap.first(heap));
            values.Sort();
            foreach (int expected in values)
            {
                // take removes the front element, so with a <= ordering the values come out in
                // ascending order, duplicates included, and the heap stays valid after each
                // removal.
                Assert.Equal(expected, Heap.take(lessOrEqual, heap));
                Assert.True(Heap.isHeap(lessOrEqual, heap, 0));
            }
            Assert.Equal(0, heap.count);
        }

        [Fact]
        public void ParallelLoopsPutResultsAtTheirIndices()
        {
            int[] data = Enumerable.Range(0, 10).Select(i => i * 3).ToArray();
            // Every result must land at its own index, whatever order the parallel work runs in:
            // index i holds 100·i + 3·i, so index 2 holds 206.
            int[] mapped = Util.mapi_parallel(FuncConvert.FromFunc<int, int, int>((i, x) => 100 * i + x), data);
            Assert.Equal(data.Select((x, i) => 100 * i + x), mapped);
            var seen = new int[data.Length];
            // iteri_parallel returns nothing, so its effect shows only through the writes into
            // seen, one per index.
            Util.iteri_parallel(FuncConvert.FromFunc<int, int, Unit>((i, x) => { seen[i] = x + 1; return null; }), data);
            Assert.Equal(data.Select(x => x + 1), seen);
            // Taking 2 at offset 2 from Range(5, 4) gives Range(7, 2); taking 0 gives emptyRange,
            // not a zero-length range at 7.
            Assert.Equal(new Util.Range(7, 2), Util.subRange(new Util.Range(5, 4), 2, 2));
            Assert.Equal(Util.emptyRange, Util.subRange(new Util.Range(5, 4), 2, 0));
        }

        /// <summary>
        /// Builds asteroid arrays with one slot per tuple, copying rank, position, speed and radius
        /// and giving every slot mass 64; the tests use rank -1 for a free slot.
        /// </summary>
        static Asteroid.AsteroidArrays Arrays(params (int rank, Vector3 pos, Vector3 speed, float radius)[] slots)
        {
            Asteroid.AsteroidArrays arr = Asteroid.newDefaultArrays(slots.Length);
            for (int i = 0; i < slots.Length; i++)
            {
                (arr.rank[i], arr.pos[i], arr.speed[i], arr.radius[i]) = slots[i];
                arr.mass[i] = 64f;
            }
            return arr;
        }

        [Fact]
        public void BreakingSpawnsSmallerChildrenIntoFreeSlots()
        {
            // A slot of rank -1 counts as free, so breaking may fill it with a piece.
            var free = (-1, Vector3.Zero, Vector3.Zero, 0f);
            Asteroid.AsteroidArrays arr = Arrays((2, Vector3.Zero, Vector3.Zero, 8f), free, free, (0, new Vector3(50f), Vector3.Zero, 1f), free, free);
            // The children are sorted because breakAsteroids returns them in its own order.
            int[] children = Asteroid.breakAsteroids(new[] { 0 }, arr).OrderBy(i => i).ToArray();
            // The broken slot is reused; the live slot 3 is left alone and only five children fit.
            Assert.Equal(new[] { 0, 1, 2, 4, 5 }, children);
            foreach (int c in children)
            {
                // Each child is one rank lower, with half the radius (8 to 4) and an eighth of the
                // mass (64 to 8).
                Assert.Equal((1, 4f, 8f), (arr.rank[c], arr.radius[c], arr.mass[c]));
                // Only the distance from the parent's centre at the origin is checked: the squared
                // length is 3·16·16 = 768, the same as that of (16, 16, 16).
                Assert.Equal(3f * 16f * 16f, arr.pos[c].LengthSquared());
            }
            // Slot 3 keeps rank 0, so a live asteroid is not overwritten by a piece.
            Assert.Equal(0, arr.rank[3]);
            // A rank-0 asteroid breaks into nothing and keeps the pieces already made in the call.
            Assert.Equal(new[] { 1 }, Asteroid.breakAsteroids(new[] { 1, 3 }, arr));
            // The returned [1] is slot 1's single piece: when slot 1 broke, its own slot was the
            // only free one because slot 3 was still live; slot 3 then broke into nothing and now
            // has rank -1.
            Assert.Equal(-1, arr.rank[3]);
            // Breaking slot 3 again, now that it is free, throws.
            Assert.Throws<Exception>(() => Asteroid.breakAsteroids(new[] { 3 }, arr));
        }

        [Fact]
        public void CollisionMilestonesComeEarliestFirst()
        {
            // Slot 0 meets slot 1 at t=8 and slot 2 at t=3; slot 3 is dead and would touch slot 0 at once.
            Asteroid.AsteroidArrays arr = Arrays((0, Vector3.Zero, Vector3.UnitX, 1f), (0, new Vector3(10f, 0f, 0f), Vector3.Zero, 1f),
                (0, new Vector3(0f, -5f, 0f), new Vector3(1f, 1f, 0f), 1f), (-1, new Vector3(1f, 0f, 0f), Vector3.Zero, 1f));
            // Milestones are ordered by time alone, so entries with equal times come out in either
            // order; that is why the pairs are sorted before they are compared.
            FSharpFunc<Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone>, bool> earlier = Order<Asteroid.CollisionMilestone>((a, b) => a.time <= b.time);
            var heap = new Heap.HeapData<Asteroid.CollisionMilestone>(new Asteroid.CollisionMilestone[0], 0);
            // The third argument is added to every relative contact time: slot 0 meets slot 2 at 3
            // and slot 1 at 8, giving 103 and 108. Slots 1 and 2 never come within 2 of each
            // other, and dead slot 3 is skipped, so four milestones remain.
            Asteroid.updateSelfCollisionHeap(heap, arr, 100f);
            Assert.True(Heap.isHeap(earlier, heap, 0));
            var taken = new List<Asteroid.CollisionMilestone>();
            while (heap.count > 0)
                taken.Add(Heap.take(earlier, heap));
            // Each contact is queued twice, once from each side, so every time appears twice.
            Assert.Equal(new[] { 103f, 103f, 108f, 108f }, taken.Select(m => m.time));
            Assert.Equal(new[] { (0, 2), (2, 0) }, taken.Take(2).Select(m => (m.idx1, m.idx2)).OrderBy(p => p));
            Assert.Equal(new[] { (0, 1), (1, 0) }, taken.Skip(2).Select(m => (m.idx1, m.idx2)).OrderBy(p => p));

            // A new piece in slot 1 is tested against the others but not itself, and queued both ways.
            FSharpFunc<float, float>.InvokeFast(FSharpFunc<Heap.HeapData<Asteroid.CollisionMilestone>, Asteroid.AsteroidArrays>.InvokeFast(Asteroid.updateOneExcludedCollisionHeap, heap, arr, 1, arr.pos[1], arr.speed[1]), 1f, 10f);
            // updateOneExcludedCollisionHeap is a curried F# function of seven arguments and
            // InvokeFast applies at most five at once, hence the nested calls above. With 1 and 10
            // as the last two, slot 1 meets slot 0 at relative time 8, queued at 18; slot 2 misses
            // and dead slot 3 is skipped.
            Assert.Equal(new[] { (0, 1, 18f), (1, 0, 18f) }, new[] { Heap.take(earlier, heap), Heap.take(earlier, heap) }.Select(m => (m.idx1, m.idx2, m.time)).OrderBy(m => m));
            Assert.Equal(0, heap.count);
        }

        [Fact]
        public void CoopScoresAsteroidsLevelsDeathsAndIdleTime()
        {
            // Two players with the second argument false; the idle game below shows that true
            // makes the score fall as time passes.
            Score.CoopScoring coop = new Score.MultiplayerCoop(2, false);
            coop.RegisterStartLevel(1, 5);
            coop.RegisterAsteroid(1f);
            coop.RegisterMissile();
            coop.Update(10f);
            // Hitting one of the level's five asteroids leaves 4 to shoot.
            Assert.Equal((200, 4), (coop.GetScore(), coop.LeftToShoot));
            // Entering level 3 pays its level bonus and raises the worth of an asteroid.
            coop.RegisterStartLevel(3, 10);
            coop.RegisterAsteroid(1f);
            // The count resets to the new level's 10, so one hit leaves 9; the bonus and the
            // dearer asteroid together take the score from 200 to 11200.
            Assert.Equal((11200, 9), (coop.GetScore(), coop.LeftToShoot));
            coop.RegisterKilled(0);
            Assert.False(coop.IsGameOver());
            coop.RegisterKilled(1);
            // The game ends only once both players have died.
            Assert.True(coop.IsGameOver());
            coop.RegisterStartLevel(4, 10);
            // Starting a new level clears the game-over state.
            Assert.False(coop.IsGameOver());

            // One player with the idle option on.
            Score.CoopScoring idle = new Score.MultiplayerCoop(1, true);
            idle.RegisterStartLevel(1, 5);
            idle.RegisterAsteroid(1f);
            // The score holds at 100 after 3 s, drops to 50 after 4.5 s in all, and reaches 0 by
            // 7.5 s.
            idle.Update(3f);
            Assert.Equal(100, idle.GetScore());
            idle.Update(1.5f);
            Assert.Equal(50, idle.GetScore());
            idle.Update(3f);
            Assert.Equal(0, idle.GetScore());
        }

        [Fact]
        public void DeathMatchScoresHitsKillsAndLimits()
        {
            // Three ships, a score limit of 2000 (reached below at exactly 2000) and a time limit
            // of 60 s (the updates below add up to 60).
            Score.DeathMatchScoring match = new Score.MultiplayerDeathMatch(3, 2000, 60f);
            match.RegisterShot(0, 1);
            match.Update(0.5f);
            match.RegisterKill(1);
            // Here the kill comes 0.5 s after the hit: ship 0 earns 1100 for the hit and the kill,
            // and ship 1's score stays 0.
            Assert.Equal((1100, 0), (match.GetScore(0), match.GetScore(1)));
            // A kill more than a second after the hit gives the shooter nothing more.
            match.RegisterShot(2, 0);
            match.Update(1.5f);
            match.RegisterKill(0);
            // Ship 2 earns only the 100 for its hit, and ship 0 drops from 1100 to 900 by dying.
            Assert.Equal((900, 100), (match.GetScore(0), match.GetScore(2)));
            // Ship 0 waits to respawn: hits on it score nothing.
            match.RegisterShot(2, 0);
            // Ship 2's score stays at 100 because ship 0 is waiting to respawn.
            Assert.Equal(100, match.GetScore(2));
            Assert.False(match.IsRespawning(0));
            match.Update(3f);
            // The respawn wait reports true only after 3 s more; right after the kill it was still
            // false.
            Assert.True(match.IsRespawning(0));
            match.RegisterHasRespawned(0);
            Assert.False(match.IsRespawning(0));
            Assert.False(match.IsScoreLimitReached());
            match.RegisterShot(0, 2);
            match.RegisterKill(2);
            // The hit and kill take ship 0 from 900 to 2000, exactly the limit.
            Assert.True(match.IsScoreLimitReached());
            Assert.False(match.IsTimeOver());
            match.Update(55f);
            // Total time is now 0.5 + 1.5 + 3 + 55 = 60, the limit given.
            Assert.True(match.IsTimeOver());
        }

        [Fact]
        public void ShieldLevelsSplitTheHealthInQuarters()
        {
            // The four checks in order; the numbers in level[] are indices into this array.
            Func<float, bool>[] levels = { AssistantVoices.is_critical, AssistantVoices.is_low, AssistantVoices.is_med, AssistantVoices.is_full };
            float[] health = { 0f, 0.01f, 0.25f, 0.26f, 0.5f, 0.51f, 0.75f, 0.76f, 1f };
            // Here -1 means no check matches, so zero health is not critical; each quarter
            // includes its upper bound, so 0.25 is critical, 0.26 and 0.5 low, and 0.51 medium.
            int[] level = { -1, 0, 0, 1, 1, 2, 2, 3, 3 };
            // For each health value exactly the listed check holds and the other three do not.
            for (int h = 0; h < health.Length; h++)
                Assert.Equal(Enumerable.Range(0, 4).Select(l => l == level[h]), levels.Select(isLevel => isLevel(health[h])));
        }
    }
}
