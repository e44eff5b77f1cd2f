/*
 * Tests build an octree of sphere indices inside a cube from -100 to 100 and query it with
 * spheres. They check that a crowded root splits, that queries find the spheres they touch, and
 * that items which can't be separated stop splitting at the depth limit. A second class checks
 * that a job queue runs its init job and every added job in order on one thread other than the
 * caller's.
 */
using System.Collections.Generic;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.Xna.Framework;
using Xunit;
using XNAUtils;

namespace Tests
{
    public class OctreeTests
    {
        /// <summary>
        /// Indices are inserted one at a time into a depth-0 leaf. Box membership is judged by each
        /// index's sphere, so one sphere can sit in several child boxes.
        /// </summary>
        static Octree.Node<int> Build(BoundingSphere[] spheres, int maxDepth, int maxItemsPerLeaf)
        {
            var boxTouchesItem = FSharpFunc<BoundingBox, FSharpFunc<int, bool>>.FromConverter(box => FSharpFunc<int, bool>.FromConverter(i => box.Intersects(spheres[i])));
            var node = Octree.Node<int>.NewLeaf(new BoundingBox(new Vector3(-100f), new Vector3(100f)), 0, FSharpList<int>.Empty);
            for (int i = 0; i < spheres.Length; i++)
                node = Octree.insert(maxDepth, maxItemsPerLeaf, boxTouchesItem, node, i, 0);
            return node;
        }

        static bool Touches(BoundingSphere[] spheres, Octree.Node<int> node, BoundingSphere query)
        {
            // Boxes the query misses are skipped, and items in the boxes it reaches are tested
            // against their own spheres.
            return Octree.checkIntersection(FSharpFunc<BoundingBox, bool>.FromConverter(box => box.Intersects(query)), FSharpFunc<int, bool>.FromConverter(i => spheres[i].Intersects(query)), node);
        }

        [Fact]
        public void FindsTouchingItemsOnlyAfterLeavesSplit()
        {
            // A 4x4x4 grid of small spheres, 40 apart, with one more sphere across the center.
            var spheres = new List<BoundingSphere> { new BoundingSphere(Vector3.Zero, 5f) };
            for (int x = 0; x < 4; x++)
                for (int y = 0; y < 4; y++)
                    for (int z = 0; z < 4; z++)
                        spheres.Add(new BoundingSphere(new Vector3(-60f + 40f * x, -60f + 40f * y, -60f + 40f * z), 2f));
            BoundingSphere[] items = spheres.ToArray();
            // 65 spheres against a limit of 16 per leaf force the root to split.
            Octree.Node<int> root = Build(items, 20, 16);

            Assert.False(root.IsLeaf);
            // (21, 21, -59) is about 1.73 from the sphere at (20, 20, -60), within the radius sum
            // of 3. (0, 20, 40) is about 28 from the nearest grid centre and 44.7 from the origin,
            // beyond 7 and 10.
            Assert.True(Touches(items, root, new BoundingSphere(new Vector3(21f, 21f, -59f), 1f)));
            Assert.False(Touches(items, root, new BoundingSphere(new Vector3(0f, 20f, 40f), 5f)));
            // The center sphere lies in every child box it touches, so it is found from each side.
            Assert.True(Touches(items, root, new BoundingSphere(new Vector3(3f, 3f, 3f), 1f)));
            Assert.True(Touches(items, root, new BoundingSphere(new Vector3(-3f, -3f, -3f), 1f)));
        }

        [Fact]
        public void StopsSplittingAtMaxDepth()
        {
            // Items that all overlap can never be parted; only the depth limit ends the splits.
            var items = new BoundingSphere[5];
            for (int i = 0; i < items.Length; i++)
                items[i] = new BoundingSphere(new Vector3(10f), 1f);
            // Five copies of one sphere with one item per leaf; only depth 3 caps the splits.
            Octree.Node<int> root = Build(items, 3, 1);

            Assert.True(Touches(items, root, new BoundingSphere(new Vector3(10.5f), 0.5f)));
        }
    }

    public class JobQueueProcessorTests
    {
        [Fact]
        public void RunsJobsInOrderOnItsThreadAfterInitAndKillWaitsForThem()
        {
            var ran = new List<string>();
            var threads = new HashSet<int>();
            // Each job sleeps first, then records its name and thread under the lock, because jobs
            // run on the processor's thread.
            FSharpFunc<Unit, Unit> Record(string name, int sleep) => FSharpFunc<Unit, Unit>.FromConverter(_ =>
            {
                Thread.Sleep(sleep);
                lock (ran)
                {
                    ran.Add(name);
                    threads.Add(Thread.CurrentThread.ManagedThreadId);
                }
                return null;
            });
            var processor = new JobQueueProcessor.Processor(Record("init", 0));
            processor.AddJob(Record("slow", 100));
            for (int i = 0; i < 20; i++)
                processor.AddJob(Record(i.ToString(), 0));
            processor.KillAndWait();

            var expected = new List<string> { "init", "slow" };
            for (int i = 0; i < 20; i++)
                expected.Add(i.ToString());
            // The 100 ms sleep of the slow job must not let any later job overtake it.
            Assert.Equal(expected, ran);
            Assert.Single(threads);
            Assert.DoesNotContain(Thread.CurrentThread.ManagedThreadId, threads);
        }
    }
}
