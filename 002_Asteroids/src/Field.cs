/*
 * Runs the frame-by-frame simulation of an asteroid field with ships, fireballs, missiles and
 * powerups, and builds its first state. newField places the ships, then the static asteroids, then
 * the dynamic asteroids through createAsteroids and tryPlaceAsteroids, and wraps everything in a
 * State record with read-only properties. update turns one State into the next. It steers missiles
 * and handles missile triggers, gathers impulses and hits in checkCollisions, and applies pushes,
 * blasts and damage. It then breaks hot or shot asteroids, retires and spawns projectiles, moves
 * everything in moveObjects and repartitions the dynamic asteroids. Many steps build new arrays,
 * but heat levels, one per-frame ship-missile array and the two collision heaps are written in
 * place, and handleCollisionHeap drains a heap under a lock on that heap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System.Diagnostics;
using Microsoft.Xna.Framework.Graphics;

using Operators = Microsoft.FSharp.Core.Operators;

namespace Asteroids
{
    using AsteroidArrays = Asteroid.AsteroidArrays;
    using CollisionMilestone = Asteroid.CollisionMilestone;
    using Root = SpacePartitioning.Root;
    using NodeData = SpacePartitioning.NodeData;
    using FSList = Microsoft.FSharp.Collections.FSharpList<Util.Pair<int, Microsoft.Xna.Framework.Vector3>>;

    public static partial class Field
    {
        /// <summary>
        /// Names of the profiler timers, read from static storage. checkPrintProf zips them with
        /// timers by position, so entry k names stopwatch k.
        /// </summary>
        public static string[] timer_names
        {
            get
            {
                return global::StartupCode.Field.timer_names;
            }
        }
        /// <summary>
        /// Stopwatches shared by the whole class. update starts and stops slots 0 to 4 around its
        /// phases, checkCollisions touches slots 5 and 6, and checkPrintProf reads and resets every
        /// one.
        /// </summary>
        public static Stopwatch[] timers
        {
            get
            {
                return global::StartupCode.Field.timers;
            }
        }
        internal static string[] timerLabels
        {
            get
            {
                return global::StartupCode.Field.timerLabels;
            }
        }
        internal static int timerCount
        {
            get
            {
                return global::StartupCode.Field.timerCount;
            }
        }
        internal static Stopwatch[] timerWatches
        {
            get
            {
                return global::StartupCode.Field.timerWatches;
            }
        }
        /// <summary>
        /// Seconds of dt added up since the last profiling report. checkPrintProf raises it once
        /// per update and sets it back to 0 after it prints.
        /// </summary>
        public static double acc_time
        {
            get
            {
                return global::StartupCode.Field.acc_time;
            }
            set
            {
                global::StartupCode.Field.acc_time = value;
            }
        }
        /// <summary>
        /// Called at the end of every update with that frame's dt. Nothing is printed until the
        /// running total passes 10 seconds. Then each stopwatch's total and its share of the period
        /// go to Trace, and every watch is reset, so each report covers only the interval since the
        /// previous one.
        /// </summary>
        public static void checkPrintProf(float dt)
        {
            Field.acc_time = Field.acc_time + (double)dt;
            double timeElapsed;
            double fracTime;
            string str;

            if (Field.acc_time > 10)
            {
                // Zip pairs names and watches by position and needs both arrays to have the same
                // length.
                Tuple<string, Stopwatch>[] named = ArrayModule.Zip<string, Stopwatch>(Field.timer_names, Field.timers);
                for (int tIndex = 0; tIndex < named.Length; tIndex++)
                {
                    Stopwatch watch = named[tIndex].Item2;
                    timeElapsed = watch.Elapsed.TotalSeconds;
                    // Share of the reporting period spent in this timer, as a percentage. For
                    // example, 2.5 s measured over 10.2 s of accumulated dt prints about 24.5.
                    fracTime = 100.0 * watch.Elapsed.TotalSeconds / Field.acc_time;
                    str = string.Format("{0} {1} {2}%", named[tIndex].Item1, timeElapsed, fracTime);
                    Trace.WriteLine(str);
                    // Reset stops the watch and zeroes it, so the next Start in update begins a
                    // fresh measurement for the next report.
                    watch.Reset();
                }
                // Setting the total to zero rather than subtracting 10 drops any overshoot, so the
                // next report waits for another full 10 seconds of dt.
                Field.acc_time = 0;
            }
        }
        /// <summary>
        /// Tries up to depth+1 passes to give every asteroid a position. Each pass draws new random
        /// positions only for entries whose rank is negative, and placed ones keep theirs. Returns
        /// null once depth drops below zero with some still unplaced.
        /// </summary>
        internal static FSharpOption<AsteroidArrays> tryPlaceAsteroids(float field_size, Vector3 field_vec, int rank, FSharpFunc<BoundingSphere, bool> checkSelf, FSharpRef<XNAUtils.Octree.Node<int>> octree, int depth, AsteroidArrays asteroids)
        {
            // Each turn of this loop is one placement pass. asteroids is replaced at the end of
            // the pass, so the next pass starts from the ranks and positions this one produced.
            while (true)
            {
                // rank holds the rank an asteroid was placed with, or -1 while it is unplaced.
                if (ArrayModule.ForAll<int>(new Field.IsPlaced(), asteroids.rank))
                    return FSharpOption<AsteroidArrays>.Some(asteroids);
                // This runs after the all-placed test, so a pass that places the last asteroid
                // still succeeds even if it used the final depth. Starting from depth 10, eleven
                // passes run before null is returned.
                if (depth < 0)
                    return null;
                // Placed asteroids keep their positions and only unplaced ones get a fresh random
                // point, so earlier successes are never moved by later passes.
                Vector3[] positions_not_warped = ArrayModule.Map2<Vector3, int, Vector3>(new Field.RandomPositionIfUnplaced(field_size, field_vec), asteroids.pos, asteroids.rank);
                // Spheres are rebuilt for every asteroid from this pass's positions. For placed
                // asteroids they equal the old spheres, because position and radius did not
                // change.
                BoundingSphere[] bounding_spheres = ArrayModule.Map2<Vector3, float, BoundingSphere>(new Field.MakeSphere(), positions_not_warped, asteroids.radius);
                // MapIndexed visits the spheres in index order, and TryInsert adds each newly
                // accepted one to the shared octree right away, so a later asteroid in the same
                // pass is tested against the earlier ones from that pass. The result holds rank
                // for accepted or already placed entries and -1 for rejected ones.
                int[] new_used = ArrayModule.MapIndexed<BoundingSphere, int>(new Field.TryInsert(rank, checkSelf, octree, asteroids, bounding_spheres), bounding_spheres);
                depth -= 1;
                // Between passes only the positions, spheres and ranks change. Every other array
                // is passed on as the same reference.
                asteroids = new AsteroidArrays(asteroids.num_asteroid_models, positions_not_warped, asteroids.speed, asteroids.wspeed, asteroids.wpos, bounding_spheres, asteroids.heat_level, asteroids.mass, asteroids.radius, new_used, asteroids.model_type, asteroids.heat_rate, asteroids.color, asteroids.rank_color);
            }
        }
        /// <summary>
        /// Builds num_asteroids asteroids, each value drawn from the supplied generators, and
        /// places them without overlap through tryPlaceAsteroids. It then passes the placed arrays
        /// and num_slots to Asteroid.growArrays. rank is the value stored for every placed
        /// asteroid: newField passes 0 for static asteroids and its own rank argument for dynamic
        /// ones.
        /// </summary>
        internal static AsteroidArrays createAsteroids<a>(float field_size, Vector3 field_vec, int rank, int num_models, int num_asteroids, int num_slots, FSharpFunc<Unit, float> newMass, FSharpFunc<Unit, float> newRadius, FSharpFunc<Unit, Vector3> newColor, FSharpFunc<Unit, Vector3> newSpeed, FSharpFunc<Unit, Vector3> newRotSpeed, FSharpFunc<BoundingSphere, bool> checkSelf, a check)
        {
            // The octree starts as one empty leaf covering the cube from -field_vec to field_vec.
            // It sits in a reference cell so TryInsert can replace the root after each insertion,
            // and every placement attempt in this call works on that same cell.
            FSharpRef<XNAUtils.Octree.Node<int>> octree = new FSharpRef<XNAUtils.Octree.Node<int>>(XNAUtils.Octree.Node<int>.NewLeaf(new BoundingBox(-field_vec, field_vec), 0, FSharpList<int>.Empty));
            // Zero positions are placeholders. Every rank starts at -1, so the first pass replaces
            // all of them with random points.
            Vector3[] positions = ArrayModule.ZeroCreate<Vector3>(num_asteroids);
            Vector3[] asteroid_speeds = new Vector3[num_asteroids];
            for (int idx = 0; idx < num_asteroids; ++idx)
                asteroid_speeds[idx] = newSpeed.Invoke((Unit)null);
            Vector3[] asteroid_rot_speeds = new Vector3[num_asteroids];
            for (int idx = 0; idx < num_asteroids; ++idx)
                asteroid_rot_speeds[idx] = newRotSpeed.Invoke((Unit)null);
            float[] asteroid_radiuses = new float[num_asteroids];
            for (int idx = 0; idx < num_asteroids; ++idx)
                asteroid_radiuses[idx] = newRadius.Invoke((Unit)null);
            Vector3[] asteroid_colors = new Vector3[num_asteroids];
            for (int idx = 0; idx < num_asteroids; ++idx)
                asteroid_colors[idx] = newColor.Invoke((Unit)null);
            float[] asteroid_masses = new float[num_asteroids];
            for (int idx = 0; idx < num_asteroids; ++idx)
                asteroid_masses[idx] = newMass.Invoke((Unit)null);
            // Stored in the heat_rate slot of AsteroidArrays: applyHeat adds 5·dt·rate and
            // Cooldown subtracts dt·rate, so heavier asteroids heat up and cool down more slowly.
            // A mass of 50000 gives a rate of 2 and a mass of 100000 gives 1.
            float[] asteroid_shock_factors = new float[asteroid_masses.Length];
            for (int idx = 0; idx < asteroid_masses.Length; ++idx)
                asteroid_shock_factors[idx] = 100000f / asteroid_masses[idx];
            // Random starting orientations go into the wpos slot, and the rotation speeds above go
            // into wspeed.
            Quaternion[] asteroid_orientations = new Quaternion[positions.Length];
            for (int idx = 0; idx < positions.Length; ++idx)
                asteroid_orientations[idx] = Util.rndRot();
            BoundingSphere[] bounding_spheres = ArrayModule.ZeroCreate<BoundingSphere>(positions.Length);
            float[] heat_levels = ArrayModule.ZeroCreate<float>(num_asteroids);
            // -1 marks every asteroid as unplaced. tryPlaceAsteroids and TryInsert treat any
            // negative rank this way.
            int[] used = ArrayModule.Create<int>(num_asteroids, -1);
            int[] model_indices = new int[num_asteroids];
            for (int idx = 0; idx < num_asteroids; ++idx)
                model_indices[idx] = Util.rnd.Next(num_models);
            // rank_color starts empty here. newField later rebuilds the arrays with the palette
            // converted to vectors.
            AsteroidArrays asteroids = new AsteroidArrays(num_models, positions, asteroid_speeds, asteroid_rot_speeds, asteroid_orientations, bounding_spheres, heat_levels, asteroid_masses, asteroid_radiuses, used, model_indices, asteroid_shock_factors, asteroid_colors, new Vector3[0]);
            // Depth 10 allows eleven passes per attempt. When an attempt returns null, the loop
            // below starts again from these same initial arrays, with every asteroid unplaced, and
            // reuses the same octree cell.
            FSharpRef<FSharpOption<AsteroidArrays>> placed = new FSharpRef<FSharpOption<AsteroidArrays>>(Field.tryPlaceAsteroids(field_size, field_vec, rank, checkSelf, octree, 10, asteroids));
            while (placed.contents == null)
                placed.contents = Field.tryPlaceAsteroids(field_size, field_vec, rank, checkSelf, octree, 10, asteroids);
            // GetValue is reached only after the loop has seen Some, so it always has a value to
            // return.
            return Asteroid.growArrays(num_slots, OptionModule.GetValue<AsteroidArrays>(placed.contents));
        }
        /// <summary>
        /// The sphere's extent along one axis lies within [-field_size, field_size].
        /// </summary>
        internal static bool withinFieldOnAxis(float field_size, float radius, float coord)
        {
            // Example with field_size 100 and radius 5: a coordinate of 95 spans 90 to 100 and
            // passes, but 96 reaches 101 and fails. A sphere that exactly touches the boundary
            // still counts as inside.
            return coord - radius >= -field_size && coord + radius <= field_size;
        }
        /// <summary>
        /// Sum of the impulses that every asteroid, static or dynamic, touching sph gives obj.
        /// </summary>
        internal static Vector3 computeImpulse<T>(FSharpFunc<T, FSharpFunc<Vector3, FSharpFunc<Vector3, FSharpFunc<float, Vector3>>>> collide, AsteroidArrays static_asts, Root static_asts_part, AsteroidArrays dynamic_asts, Root dynamic_asts_part, T obj, BoundingSphere sph)
        {
            // The callback below adds to this local each time an asteroid qualifies.
            Vector3 impulse = Vector3.Zero;
            // Static asteroids are scanned first and dynamic ones second, each with its own
            // partition.
            foreach (Tuple<AsteroidArrays, Root> asts in new[] { Tuple.Create(static_asts, static_asts_part), Tuple.Create(dynamic_asts, dynamic_asts_part) })
            {
                AsteroidArrays arr = asts.Item1;
                // The partition only narrows down the candidates. Each candidate is still tested
                // below against its own stored bounding sphere before it contributes.
                SpacePartitioning.intersectingItemsOf(sph.Center, sph.Radius, asts.Item2, FSharpFunc<int, Unit>.FromConverter(i =>
                {
                    // A negative rank marks a slot that is not in play, so such an entry never
                    // pushes, even if its stored sphere still overlaps sph.
                    if (arr.rank[i] >= 0 && arr.bsph[i].Intersects(sph))
                        impulse += FSharpFunc<T, Vector3>.InvokeFast(collide, obj, arr.pos[i], arr.speed[i], arr.mass[i]);
                    return null;
                }));
            }
            return impulse;
        }
        /// <summary>
        /// Only the position changes, passed through WarpCoord.warp with V. Lifetime, speed, radius
        /// and owner are copied as they are.
        /// </summary>
        internal static Fireball.State warpFireball(Vector3 V, Fireball.State fb)
        {
            return new Fireball.State(fb.life_time_left, WarpCoord.warp(V, fb.pos), fb.speed, fb.radius, fb.owner);
        }
        /// <summary>
        /// Empty ship-missile slots stay empty, and filled ones are advanced with moveMissile.
        /// </summary>
        internal static FSharpOption<Missile.State> moveShipMissile(Vector3 V, float dt, FSharpOption<Missile.State> m)
        {
            return m == null ? null : FSharpOption<Missile.State>.Some(Field.moveMissile(V, dt, m.Value));
        }
        /// <summary>
        /// Reports a field missile whose is_detonating flag is set in this frame's steered state.
        /// </summary>
        internal static void reportIfDetonating(FSharpFunc<Missile.State, Unit> onMissileDetonation, Missile.State m)
        {
            if (m.is_detonating)
                onMissileDetonation.Invoke(m);
        }
        /// <summary>
        /// True when no ship sphere intersects the asteroid sphere. With no ships it is always
        /// true.
        /// </summary>
        internal static bool clearOfShips(BoundingSphere[] ships_sph, BoundingSphere ast_sph)
        {
            return !SeqModule.Exists<BoundingSphere>(new Field.ShipTouches(ast_sph), ships_sph);
        }
        /// <summary>
        /// All three axes go through withinFieldOnAxis, so the whole sphere, not just its centre,
        /// must fit inside the cube.
        /// </summary>
        internal static bool insideField(float field_size, BoundingSphere bsph)
        {
            Vector3 center = bsph.Center;
            float radius = bsph.Radius;
            if (Field.withinFieldOnAxis(field_size, radius, center.X) && Field.withinFieldOnAxis(field_size, radius, center.Y))
                return Field.withinFieldOnAxis(field_size, radius, center.Z);
            return false;
        }
        /// <summary>
        /// Returns a predicate that is true for spheres that do not intersect ast1. SpheresApart
        /// and DynamicPlacementCheck use it.
        /// </summary>
        internal static FSharpFunc<BoundingSphere, bool> apartFrom(BoundingSphere ast1)
        {
            return new Field.Apart(ast1);
        }
        /// <summary>
        /// Builds the starting State. Ships are placed first because both asteroid placement checks
        /// keep asteroids off the ship spheres. Static asteroids come next because dynamic
        /// placement must also keep clear of every static sphere. Each asteroid set then gets its
        /// palette as rank_color and a partition from the matching function, and the per-ship
        /// arrays are sized to the ship count.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 })]
        public static Field.State newField(FSharpFunc<AsteroidArrays, Root> partition_stat, FSharpFunc<AsteroidArrays, Root> partition_dyn, float field_size, float max_speed, float collision_response, Asteroid.Properties asteroid_props, int num_asteroids, int num_max, int rank, int num_asts_models, Asteroid.Properties static_ast_props, int num_static_asts, int num_static_asts_models, Ship.Properties[] ship_props, Powerup.Setup powerups_setup, bool has_repair_powerups, float missile_countdown)
        {
            Vector3 field_vec = new Vector3(field_size, field_size, field_size);
            FSharpFunc<Unit, Vector3> no_speed = new Field.ZeroSpeed();
            FSharpFunc<Unit, Vector3> no_rot_speed = new Field.ZeroRotSpeed();
            FSharpFunc<int, Vector3> ship_position;
            // Switches on the ship count minus one. One ship sits at the origin, two go to
            // opposite corners of the half-size cube, and three or four use FourShipPositions.
            // Zero ships gives -1 and five or more give 4 or more, and both reach the throw.
            switch (ship_props.Length - 1)
            {
                case 0:
                    ship_position = new Field.OriginPosition();
                    break;
                case 1:
                    ship_position = new Field.TwoShipPositions(field_vec);
                    break;
                case 2:
                case 3:
                    ship_position = new Field.FourShipPositions(field_size);
                    break;
                default:
                    throw new Exception("Unsupported number of ships. Must be between 1 and 4.");
            }
            Ship.State[] ships = ArrayModule.MapIndexed<Ship.Properties, Ship.State>(new Field.PlaceShip(ship_position), ship_props);
            BoundingSphere[] ships_bspheres = new BoundingSphere[ships.Length];
            // Spheres use each ship's radius at its start position. The placement checks keep
            // asteroids out of these spheres.
            for (int idx = 0; idx < ships.Length; ++idx)
                ships_bspheres[idx] = new BoundingSphere(ships[idx].physx.pos, ships[idx].props.radius);
            FSharpFunc<BoundingSphere, FSharpFunc<BoundingSphere, bool>> check = new Field.SpheresApart();
            // New static asteroids take the last palette entry as their colour.
            Vector3 static_color = static_ast_props.colors[static_ast_props.colors.Length - 1].ToVector3();
            // Static asteroids get rank 0, zero speed and zero spin, and a slot count equal to
            // their number.
            AsteroidArrays static_asteroids = Field.createAsteroids<FSharpFunc<BoundingSphere, FSharpFunc<BoundingSphere, bool>>>(field_size, field_vec, 0, num_static_asts_models, num_static_asts, num_static_asts, new Field.StaticMass(static_ast_props), new Field.StaticRadius(static_ast_props), new Field.StaticColor(static_color), no_speed, no_rot_speed, new Field.StaticPlacementCheck(field_size, ships_bspheres), check);
            Vector3 dynamic_color = asteroid_props.colors[asteroid_props.colors.Length - 1].ToVector3();
            // Dynamic asteroids get the caller's rank and num_max slots. DynamicPlacementCheck
            // also keeps them apart from every static asteroid placed above.
            AsteroidArrays dynamic_asteroids = Field.createAsteroids<FSharpFunc<BoundingSphere, FSharpFunc<BoundingSphere, bool>>>(field_size, field_vec, rank, num_asts_models, num_asteroids, num_max, new Field.DynamicMass(asteroid_props), new Field.DynamicRadius(asteroid_props), new Field.DynamicColor(dynamic_color), new Field.RandomSpeed(max_speed), new Field.RandomRotSpeed(), new Field.DynamicPlacementCheck(field_size, ships_bspheres, static_asteroids), check);

            // Runs a full garbage collection and blocks until pending finalizers have run, before
            // the rest of the state is assembled.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Color[] dynamic_palette = asteroid_props.colors;
            Vector3[] dynamic_colors = new Vector3[dynamic_palette.Length];
            for (int idx = 0; idx < dynamic_palette.Length; ++idx)
                dynamic_colors[idx] = dynamic_palette[idx].ToVector3();
            // Uses the same arrays as dynamic_asteroids, except that rank_color is now the whole
            // palette as vectors.
            AsteroidArrays asteroids = new AsteroidArrays(dynamic_asteroids.num_asteroid_models, dynamic_asteroids.pos, dynamic_asteroids.speed, dynamic_asteroids.wspeed, dynamic_asteroids.wpos, dynamic_asteroids.bsph, dynamic_asteroids.heat_level, dynamic_asteroids.mass, dynamic_asteroids.radius, dynamic_asteroids.rank, dynamic_asteroids.model_type, dynamic_asteroids.heat_rate, dynamic_asteroids.color, dynamic_colors);
            // The partition is built from dynamic_asteroids, whose arrays are shared with
            // asteroids, so it indexes the same slots.
            Root asts_part = partition_dyn.Invoke(dynamic_asteroids);

            Color[] static_palette = static_ast_props.colors;
            Vector3[] static_colors = new Vector3[static_palette.Length];
            for (int idx = 0; idx < static_palette.Length; ++idx)
                static_colors[idx] = static_palette[idx].ToVector3();
            AsteroidArrays static_asts = new AsteroidArrays(static_asteroids.num_asteroid_models, static_asteroids.pos, static_asteroids.speed, static_asteroids.wspeed, static_asteroids.wpos, static_asteroids.bsph, static_asteroids.heat_level, static_asteroids.mass, static_asteroids.radius, static_asteroids.rank, static_asteroids.model_type, static_asteroids.heat_rate, static_asteroids.color, static_colors);
            // Same as for the dynamic set: the partition indexes the slots shared with
            // static_asts.
            Root static_asts_part = partition_stat.Invoke(static_asteroids);

            // One missile slot per ship, all empty at the start. ShipMissileTrigger and
            // getThreateningMissiles pair slot i with ship i.
            FSharpOption<Missile.State>[] ship_missiles = ArrayModule.Create<FSharpOption<Missile.State>>(ships.Length, null);
            Fireball.State[] fireballs = new Fireball.State[0];
            Powerup.State[] initial_powerups = powerups_setup.init_func.Invoke(field_size);
            // Without repair powerups, every FullShield powerup is removed from the initial set.
            Powerup.State[] powerups = !has_repair_powerups ? ArrayModule.Filter<Powerup.State>(new Field.NotFullShield(), initial_powerups) : initial_powerups;
            Missile.State[] missiles = new Missile.State[0];
            // The first countdown runs for missile_countdown seconds, and the same value becomes
            // the initial missile period.
            Util.Timer countdown = Util.Timer.NewTimer(missile_countdown);
            Camera.CameraState[] cameras = new Camera.CameraState[ships.Length];
            for (int idx = 0; idx < ships.Length; ++idx)
                cameras[idx] = Camera.CameraState.Normal;
            float[] shock_levels = new float[ships.Length];
            for (int idx = 0; idx < ships.Length; ++idx)
                shock_levels[idx] = 0f;
            // total_time starts at 0, and update adds dt to it every frame.
            return new Field.State(asteroids, asts_part, static_asts, static_asts_part, ships, ship_missiles, fireballs, powerups, missiles, countdown, missile_countdown, collision_response, field_size, cameras, shock_levels, 0f);
        }
        /// <summary>
        /// Copies items[0..len) into result, skipping the positions listed in ordered, which must
        /// be sorted ascending, and returns how many were skipped. shift counts the skips so far
        /// and is the gap between source and target index. Example: items a,b,c,d,e with ordered
        /// 1,3 fills result with a,c,e, leaves two slots unused, and returns 2.
        /// </summary>
        internal static int copyExcluding<a>(a[] items, int[] ordered, int len, a[] result, int i_items, int i_idxs, int shift)
        {
            while (true)
            {
                if (i_items >= len)
                    return shift;
                bool keep_item;
                // Once the index list is used up, every remaining item is kept.
                if (!(i_idxs < ordered.Length))
                    keep_item = true;
                else
                    keep_item = i_items < ordered[i_idxs];

                if (keep_item)
                {
                    result[i_items - shift] = items[i_items];
                    i_items = i_items + 1;
                }
                else if (i_items == ordered[i_idxs])
                {
                    // The current item is the next index, so it is skipped, and the gap between
                    // source and target grows by one.
                    i_items = i_items + 1;
                    i_idxs = i_idxs + 1;
                    shift = shift + 1;
                }
                else
                {
                    // Reached when the next index is already behind the current item, as with a
                    // repeated index such as 1,1 or a negative one. That index is passed over
                    // without skipping any item.
                    if (i_items <= ordered[i_idxs])
                        break;
                    i_idxs = i_idxs + 1;
                }
            }
            throw new Exception("supposedly unreachable code");
        }
        /// <summary>
        /// Returns a new array without the items at the given positions and leaves items unchanged.
        /// Indices may come unsorted and may repeat. Repeats, negative indices and indices past the
        /// end remove nothing extra, so removing 3,1,3 from five items leaves three.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static a[] removeFrom<a>(IEnumerable<int> idxs, a[] items)
        {
            int[] sorted_idxs = ArrayModule.OfSeq<int>(idxs);
            // copyExcluding walks the indices once alongside the items, so they must be in
            // ascending order.
            ArrayModule.SortInPlaceWith<int>(new Field.IntCompare(), sorted_idxs);
            int length = items.GetLength(0);
            // Full-size scratch array. Only its first length-minus-removed entries are filled, and
            // those are copied into the right-sized result below.
            a[] kept = ArrayModule.ZeroCreate<a>(length);
            int removed = Field.copyExcluding<a>(items, sorted_idxs, length, kept, 0, 0, 0);
            int last = length - removed - 1;
            a[] result = ArrayModule.ZeroCreate<a>(last + 1);
            int i = last;
            // When every item was removed, i is -1 and the empty array above is returned as
            // is.
            if (i >= 0)
            {
                do
                {
                    result[i] = kept[i];
                    --i;
                }
                while (i >= 0);
            }
            return result;
        }
        /// <summary>
        /// Returns a copy of items that is one longer, with item in the last slot. An empty array
        /// gives a one-element array. Every call copies the whole input, so appending many items
        /// this way costs quadratic time.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static a[] appendTo<a>(a item, a[] items)
        {
            int length = items.GetLength(0);
            a[] result = ArrayModule.ZeroCreate<a>(length + 1);
            int i = 0;
            int last = length - 1;
            if (last >= i)
            {
                do
                {
                    result[i] = items[i];
                    ++i;
                }
                while (i != last + 1);
            }
            result[length] = item;
            return result;
        }
        /// <summary>
        /// Sums collision_fun over the asteroids in the partition boxes that the sphere touches,
        /// counting only those whose bounding sphere actually intersects ob_sph. Unlike
        /// computeImpulse it does not check rank. The box item lists are concatenated as they are,
        /// so an index that appears in more than one box is counted each time it appears.
        /// </summary>
        internal static Vector3 impulseFromPartition<a>(FSharpFunc<a, FSharpFunc<Vector3, FSharpFunc<Vector3, FSharpFunc<float, Vector3>>>> collision_fun, a ob, BoundingSphere ob_sph, AsteroidArrays asts, Root partition)
        {
            List<NodeData> boxes = SpacePartitioning.intersectingBoxesOf(ob_sph.Center, ob_sph.Radius, partition);
            int[] candidates = ArrayModule.Concat<int>(SeqModule.Map<NodeData, int[]>(new Field.NodeItems(partition), boxes));
            return SeqModule.Fold<int, Vector3>(new Field.AccumulateImpulse<a>(collision_fun, ob, asts, ob_sph), Vector3.Zero, candidates);
        }
        /// <summary>
        /// Strictly earlier. With equal times, siftDown moves the child up, so a parent stays in
        /// place only when it is strictly earlier than its children.
        /// </summary>
        internal static bool earlierMilestone(CollisionMilestone cm1, CollisionMilestone cm2)
        {
            return cm1.time < cm2.time;
        }
        /// <summary>
        /// Restores min-heap order from idx down, with earlier time on top. last is the live element
        /// count, so children at or past it are ignored.
        /// </summary>
        internal static void siftDown(Talvafen.Heap.HeapData<CollisionMilestone> heap, int last, int idx)
        {
            // Example with times 9,3,5,4,8 at slots 0 to 4 and last 5. Slot 0 swaps with slot 1
            // (time 3). Slot 1 then holds 9, compares it with 4 and 8, and swaps with slot 3. Slot
            // 3 has no children, so the walk stops with 3,4,5,9,8.
            while (true)
            {
                // Child slots in the usual array layout: slot 2 has children 5 and 6.
                int left = idx * 2 + 1;
                int right = left + 1;
                int earliest;
                // No child below last, so idx is a leaf and the heap is in order from here down.
                if (left >= last)
                {
                    earliest = idx;
                }
                else if (right >= last)
                {
                    // Only the left child exists, so the earlier of the parent and that child
                    // wins.
                    if (Field.earlierMilestone(heap.arr[idx], heap.arr[left]))
                        earliest = idx;
                    else
                        earliest = left;
                }
                else if (Field.earlierMilestone(heap.arr[idx], heap.arr[left]))
                {
                    // The parent beats the left child, so only the right child can still be
                    // earlier.
                    if (Field.earlierMilestone(heap.arr[idx], heap.arr[right]))
                        earliest = idx;
                    else
                        earliest = right;
                }
                else if (Field.earlierMilestone(heap.arr[left], heap.arr[right]))
                {
                    // The left child beats the parent, so the earlier of the two children moves
                    // up. On equal child times the right one is chosen.
                    earliest = left;
                }
                else
                {
                    earliest = right;
                }
                // The walk stops once the parent is earlier than every existing child. Otherwise
                // the earlier child swaps up and the walk continues from the slot it left.
                if (earliest == idx)
                    break;
                Talvafen.Heap.swap<CollisionMilestone>(heap, idx, earliest);
                idx = earliest;
            }
        }
        /// <summary>
        /// Pops every milestone whose time is at or before t and returns impulses with one entry
        /// added per confirmed collision. The heap array is not resized; only count shrinks, so
        /// entries at or beyond count are no longer part of the heap.
        /// </summary>
        internal static FSList drainCollisionHeap(float response, Talvafen.Heap.HeapData<CollisionMilestone> heap, float t, AsteroidArrays asts1, AsteroidArrays asts2, FSList impulses)
        {
            while (true)
            {
                // An empty heap ends the drain and returns the list built so far.
                if (heap.count == 0)
                    return impulses;
                CollisionMilestone first = heap.arr[0];
                // The root is the earliest milestone, so once it lies after t nothing else in the
                // heap is due yet, and the milestone stays for a later call.
                if (!(first.time <= t))
                    break;
                int last = heap.count - 1;
                // Pop: the last live entry replaces the root, count drops by one, and siftDown
                // restores order over the remaining count entries.
                heap.arr[0] = heap.arr[last];
                heap.count = last;
                Field.siftDown(heap, last, 0);
                bool both_in_play;
                // A negative rank marks an asteroid slot that is not in play. Such pairs are dropped
                // without a collision test.
                if (!(asts1.rank[first.idx1] < 0))
                    both_in_play = asts2.rank[first.idx2] >= 0;
                else
                    both_in_play = false;
                // The milestone supplies only a time and a pair of indices. The collision itself
                // is confirmed here from the current positions, velocities and radii of both
                // asteroids.
                if (both_in_play)
                {
                    Vector3 position_a = asts1.pos[first.idx1];
                    Vector3 velocity_a = asts1.speed[first.idx1];
                    float radius_a = asts1.radius[first.idx1];
                    Vector3 position_b = asts2.pos[first.idx2];
                    Vector3 velocity_b = asts2.speed[first.idx2];
                    float radius_b = asts2.radius[first.idx2];
                    if (Util.checkCollision_Spheres(position_a, radius_a, velocity_a, position_b, radius_b, velocity_b))
                    {
                        float mass_a = asts1.mass[first.idx1];
                        float mass_b = asts2.mass[first.idx2];
                        // Only Item1 of collide_AA's result, the impulse for the first asteroid,
                        // is recorded, keyed by idx1. This pair adds nothing for idx2.
                        Vector3 impulse_a = Collision.collide_AA(response, position_a, velocity_a, mass_a, position_b, velocity_b, mass_b).Item1;
                        // New entries go to the front, so the list ends up in reverse pop order
                        // after any entries the caller passed in.
                        impulses = FSList.Cons(new Util.Pair<int, Vector3>(first.idx1, impulse_a), impulses);
                    }
                }
            }
            return impulses;
        }
        /// <summary>
        /// Drains heap up to time t while holding the Monitor lock on the heap object. Any other
        /// code that locks the same object waits until the drain is done. impulses is the list to
        /// extend, and the extended list is returned.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1 })]
        public static FSList handleCollisionHeap(float response, Talvafen.Heap.HeapData<CollisionMilestone> heap, float t, FSList impulses, AsteroidArrays asts1, AsteroidArrays asts2)
        {
            FSList returned;

            Monitor.Enter(heap);
            try
            {
                returned = Field.drainCollisionHeap(response, heap, t, asts1, asts2, impulses);
            }
            finally
            {
                // The lock is released in finally, so an exception inside the drain does not leave
                // the heap locked.
                Monitor.Exit(heap);
            }
            return returned;
        }

        /// <summary>
        /// A single shared list, returned by checkCollisions whenever no fireball hit a static
        /// asteroid. Callers must not add to it, or the additions would reappear as plinks in later
        /// frames.
        /// </summary>
        public static List<Vector3> emptyPlink
        {
            get
            {
                return global::StartupCode.Field.emptyPlink;
            }
        }
        /// <summary>
        /// The two responses are multiplied. update passes 0.9 and 0.11, which gives about 0.099.
        /// The ship's radius at its current position forms the sphere tested against both asteroid
        /// sets.
        /// </summary>
        internal static Vector3 shipAsteroidImpulse(float ast_response, float ship_response, Root static_asts_part, AsteroidArrays static_asts, Root dynamic_asts_part, AsteroidArrays dynamic_asts, Ship.State ship)
        {
            float response = ast_response * ship_response;
            return Field.computeImpulse<Ship.State>(new Field.ShipCollision(response), static_asts, static_asts_part, dynamic_asts, dynamic_asts_part, ship, new BoundingSphere(ship.physx.pos, ship.props.radius));
        }
        /// <summary>
        /// Hidden powerups take no push. Visible ones are tested with a fixed sphere of radius 8,
        /// not with their own radius field.
        /// </summary>
        internal static Vector3 powerupAsteroidImpulse(float powerup_response, Root static_asts_part, AsteroidArrays static_asts, Root dynamic_asts_part, AsteroidArrays dynamic_asts, Powerup.State pwr)
        {
            if (!pwr.hidden)
                return Field.computeImpulse<Powerup.State>(new Field.PowerupCollision(powerup_response), static_asts, static_asts_part, dynamic_asts, dynamic_asts_part, pwr, new BoundingSphere(pwr.physx.pos, 8f));
            else
                return Vector3.Zero;
        }
        /// <summary>
        /// Indices of the powerups this ship reaches this frame, in increasing order. Choose with
        /// the identity KeepCaught drops the None entries.
        /// </summary>
        internal static int[] caughtPowerups(Powerup.State[] powerups, Ship.State ship)
        {
            return ArrayModule.Choose<FSharpOption<int>, int>(new Field.KeepCaught(), ArrayModule.MapIndexed<Powerup.State, FSharpOption<int>>(new Field.PowerupInReach(ship), powerups));
        }
        /// <summary>
        /// Returns Some i when missile i touches an asteroid or is reached by a fireball this
        /// frame, and None otherwise. The missile's ship position and radius form its sphere. The
        /// asteroid test counts a hit only when the summed impulse with response 1 is not exactly
        /// zero.
        /// </summary>
        internal static FSharpOption<int> missileHit(Vector3 V, float dt, Root static_asts_part, AsteroidArrays static_asts, Root dynamic_asts_part, AsteroidArrays dynamic_asts, Fireball.State[] fireballs, int i, Missile.State m)
        {
            BoundingSphere missile_sph = new BoundingSphere(m.ship.physx.pos, m.ship.props.radius);
            Vector3 impulse = Field.computeImpulse<Ship.State>(new Field.MissileCollision(), static_asts, static_asts_part, dynamic_asts, dynamic_asts_part, m.ship, missile_sph);

            if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Vector3>(impulse, Vector3.Zero))
            {
                // Checked only when no asteroid pushed the missile. Exists stops at the first
                // fireball that reaches it.
                if (ArrayModule.Exists<Fireball.State>(new Field.FireballHitsMissile(V, dt, m, missile_sph), fireballs))
                    return FSharpOption<int>.Some(i);
                else
                    return null;
            }
            return FSharpOption<int>.Some(i);
        }
        /// <summary>
        /// Starts from the missiles already found by missileHit and, taking ships in order, appends
        /// the missile each ship's laser hits, if any. The same index can appear more than once,
        /// and removeFrom later tolerates the repeats.
        /// </summary>
        internal static int[] laserHitMissiles(Vector3 V, AsteroidArrays static_asts, AsteroidArrays dynamic_asts, Ship.State[] ships, Missile.State[] missiles, int[] collided_missiles)
        {
            return ArrayModule.Fold<Ship.State, int[]>(new Field.LaserMissileHits(V, static_asts, dynamic_asts, missiles), collided_missiles, ships);
        }
        /// <summary>
        /// Gathers this frame's collisions from the state as given. RegisterShot is called as each
        /// fireball-ship hit is found. The result holds, in order: dynamic asteroids to break, ship
        /// impulses, fireballs that hit asteroids, plink points, fireball-ship hits, powerup
        /// impulses with per-ship caught lists, destroyed field missiles, and destroyed
        /// ship-missile slots.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1, 2, 2, 1, 1, 1, 1, 1 })]
        public static Tuple<int[], Vector3[], int[], List<Vector3>, List<Util.Pair<int, Util.Pair<Vector3, Vector3>>>, Tuple<Vector3[], int[][]>, int[], Tuple<int[]>> checkCollisions(Vector3 V, float dt, float ast_response, float ship_response, float powerup_response, Score.DeathMatchScoring deathmatch_reporter, AsteroidArrays static_asts, Root static_asts_part, AsteroidArrays dynamic_asts, Root dynamic_asts_part, Missile.State[] missiles, FSharpOption<Missile.State>[] ship_missiles, Fireball.State[] fireballs, Ship.State[] ships, Powerup.State[] powerups)
        {
            timers[5].Start();
            timers[5].Stop();
            timers[6].Start();
            timers[6].Stop();
            // Asteroid pushes come first, and fireball and ship-ship pushes are added on top.
            Vector3[] impulses = new Vector3[ships.Length];
            for (int i = 0; i < ships.Length; ++i)
                impulses[i] = Field.shipAsteroidImpulse(ast_response, ship_response, static_asts_part, static_asts, dynamic_asts_part, dynamic_asts, ships[i]);
            List<Util.Pair<int, Util.Pair<Vector3, Vector3>>> fireballShipHits = new List<Util.Pair<int, Util.Pair<Vector3, Vector3>>>();
            for (int fireballIdx = 0; fireballIdx < fireballs.Length; ++fireballIdx)
            {
                Fireball.State fireball = fireballs[fireballIdx];
                for (int shipIdx = 0; shipIdx < ships.Length; ++shipIdx)
                {
                    Ship.State ship = ships[shipIdx];
                    // A Some result carries the contact point, which is used below as the
                    // fireball's position in the push and reported as the hit point.
                    FSharpOption<Vector3> hit = Util.checkFastCollision(dt, ship.physx.pos, ship.physx.speed, ship.props.radius, fireball.pos, fireball.speed, fireball.radius);
                    if (hit != null)
                    {
                        Vector3 hitPoint = hit.Value;
                        // A fireball hit is reported as a shot from the fireball's owner on ship
                        // shipIdx before the push is added.
                        deathmatch_reporter.RegisterShot(fireball.owner, shipIdx);
                        // The fireball acts as a body of mass 5 at the hit point, moving with its
                        // own velocity, against the ship with the ship response.
                        Vector3 push = Collision.collide_gen(ship_response, ship.physx.pos, ship.physx.speed, ship.props.physx.mass, hitPoint, fireball.speed, 5f);
                        impulses[shipIdx] = impulses[shipIdx] + push;
                        // Records the fireball index together with the hit point and the ship's
                        // velocity. update reports these and retires the fireball. A fireball that
                        // hits two ships is listed twice.
                        fireballShipHits.Add(new Util.Pair<int, Util.Pair<Vector3, Vector3>>(fireballIdx, new Util.Pair<Vector3, Vector3>(hitPoint, ship.physx.speed)));
                    }
                }
            }
            for (int i = 0; i < ships.Length; ++i)
            {
                Ship.State ship1 = ships[i];
                // Each unordered pair of ships is tested once, with j always above i.
                for (int j = i + 1; j < ships.Length; ++j)
                {
                    Ship.State ship2 = ships[j];
                    if (Util.checkFastCollision(dt, ship1.physx.pos, ship1.physx.speed, ship1.props.radius, ship2.physx.pos, ship2.physx.speed, ship2.props.radius) != null)
                    {
                        Vector3 impulse1 = Collision.collide_gen(ship_response, ship1.physx.pos, ship1.physx.speed,
                                                                  ship1.props.physx.mass, ship2.physx.pos, ship2.physx.speed,
                                                                  ship2.props.physx.mass);
                        // The second ship's push is the first one reversed and scaled by
                        // mass1/mass2. With masses 2 and 1 it is twice as large, so mass times
                        // push cancels between the two ships.
                        Vector3 impulse2 = -impulse1 * ship1.props.physx.mass / ship2.props.physx.mass;
                        impulses[i] = impulses[i] + impulse1;
                        impulses[j] = impulses[j] + impulse2;
                    }
                }
            }
            // Set by FireballAsteroidHit when any fireball hits a static asteroid, so that plink
            // points are computed only in frames that have such a hit.
            FSharpRef<bool> hitStatic = new FSharpRef<bool>(false);
            // Works per fireball, in index order. Static asteroids are tried first, so a fireball
            // touching both kinds counts only the static hit. Static index s is encoded as -s-1,
            // for example 0 as -1 and 3 as -4, so the sign tells the two kinds apart. Unzip yields
            // the asteroid codes and the matching fireball indices, the latter in increasing
            // order.
            Tuple<int[], int[]> hits = ArrayModule.Unzip<int, int>(ArrayModule.OfSeq<Tuple<int, int>>(SeqModule.Choose<Tuple<int, Fireball.State>, Tuple<int, int>>(new Field.FireballAsteroidHit(dt, static_asts, static_asts_part, dynamic_asts, dynamic_asts_part, hitStatic), SeqModule.MapIndexed<Fireball.State, Tuple<int, Fireball.State>>(new Field.IndexFireball(), fireballs))));
            int[] fireballsOnAsteroids = hits.Item2;
            int[] asteroidHits = hits.Item1;
            List<Vector3> plinks;
            if (hitStatic.contents)
            {
                plinks = new List<Vector3>();
                for (int hitIdx = 0; hitIdx < fireballsOnAsteroids.Length; ++hitIdx)
                {
                    int asteroidHit = asteroidHits[hitIdx];
                    if (asteroidHit < 0)
                    {
                        int fireballIdx = fireballsOnAsteroids[hitIdx];
                        // Decodes -s-1 back to s: -4 gives 3.
                        int staticIdx = -(asteroidHit + 1);
                        BoundingSphere staticSphere = static_asts.bsph[staticIdx];
                        Vector3 direction = fireballs[fireballIdx].speed;
                        direction.Normalize();
                        // The ray starts 100 units behind the fireball along its flight direction.
                        // Its first intersection with the static sphere is therefore normally the
                        // point where the path enters the sphere.
                        Ray ray = new Ray(fireballs[fireballIdx].pos - Vector3.Multiply(direction, 100f), direction);

                        float? rayDistance = ray.Intersects(staticSphere);

                        if (rayDistance.HasValue)
                        {
                            plinks.Add(ray.Position + Vector3.Multiply(ray.Direction, rayDistance.Value));
                        }
                        else
                        {
                            // With no intersection, the plink falls back to a point one sphere
                            // radius behind the fireball along its direction.
                            plinks.Add(fireballs[fireballIdx].pos - Vector3.Multiply(direction, staticSphere.Radius));
                        }
                    }
                }
            }
            else
                plinks = Field.emptyPlink;
            // Non-negative codes are dynamic asteroid indices. An asteroid hit by two fireballs
            // appears twice here, and update removes the repeats before breaking anything.
            int[] toExplode = ArrayModule.Filter<int>(new Field.IsDynamicHit(), asteroidHits);
            Vector3[] pwr_imps = new Vector3[powerups.Length];
            for (int i = 0; i < powerups.Length; ++i)
                pwr_imps[i] = Field.powerupAsteroidImpulse(powerup_response, static_asts_part, static_asts, dynamic_asts_part, dynamic_asts, powerups[i]);
            // A powerup within reach of two ships appears in both ships' lists.
            int[][] powerups_caught_per_ship = new int[ships.Length][];
            for (int i = 0; i < ships.Length; ++i)
                powerups_caught_per_ship[i] = Field.caughtPowerups(powerups, ships[i]);
            FSharpFunc<int, FSharpFunc<Missile.State, FSharpOption<int>>> checkMissile = new Field.CheckMissile(V, dt, static_asts, static_asts_part, dynamic_asts, dynamic_asts_part, fireballs);
            // Indices into missiles of field missiles hit by an asteroid or a fireball.
            int[] missileHits = ArrayModule.Choose<FSharpOption<int>, int>(new Field.KeepHit(), ArrayModule.MapIndexed<Missile.State, FSharpOption<int>>(checkMissile, missiles));
            // Slot numbers, which are also ship indices, of ship missiles hit in the same way.
            // Empty slots give nothing.
            int[] explo_ship_missiles = ArrayModule.Choose<FSharpOption<int>, int>(new Field.KeepShipMissileHit(), ArrayModule.MapIndexed<FSharpOption<Missile.State>, FSharpOption<int>>(new Field.CheckShipMissile(V, dt, static_asts, static_asts_part, dynamic_asts, dynamic_asts_part, fireballs), ship_missiles));
            // Laser hits are appended after the asteroid and fireball hits.
            int[] explo_missiles = Field.laserHitMissiles(V, static_asts, dynamic_asts, ships, missiles, missileHits);
            // The last members are packed into nested tuples, which update reads as Item6 and
            // Rest.Item1.
            Tuple<Vector3[], int[][]> powerupResults = new Tuple<Vector3[], int[][]>(pwr_imps, powerups_caught_per_ship);
            Tuple<int[]> shipMissileResults = new Tuple<int[]>(explo_ship_missiles);
            return new Tuple<int[], Vector3[], int[], List<Vector3>, List<Util.Pair<int, Util.Pair<Vector3, Vector3>>>, Tuple<Vector3[], int[][]>, int[], Tuple<int[]>>(toExplode, impulses, fireballsOnAsteroids, plinks, fireballShipHits, powerupResults, explo_missiles, shipMissileResults);
        }
        /// <summary>
        /// Traces the ship's laser from its position along its heading through the static and
        /// dynamic asteroids, with no missiles passed in. The new heat level is written into
        /// asts.heat_level in place, so the caller sees the change through that array rather than
        /// through a return value.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1, 1 })]
        public static void applyHeat<a, b>(float dt, Vector3 V, Ship.State ship, a part, AsteroidArrays asts, b static_part, AsteroidArrays static_asts)
        {
            // Static hits and misses fall past the single case and change nothing.
            switch (Laser.getHit(V, static_asts, asts, new Missile.State[0], ship.physx.pos, ship.direction))
            {
                case Laser.LaserHit.DynamicAsteroid hit:
                    int index = hit.item;
                    float heat_level = asts.heat_level[index];
                    float heat_rate = asts.heat_rate[index];
                    // The laser heats the dynamic asteroid it hits by 5 times dt times that
                    // asteroid's heat_rate rate. Other hit kinds do nothing.
                    asts.heat_level[index] = heat_level + 5f * dt * heat_rate;
                    break;
            }
        }
        /// <summary>
        /// Returns a new array and does not write heat_levels. Example: level 0.5, rate 2 and dt
        /// 0.1 give 0.3, while level 0.1 with the same rate gives 0, not -0.1.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static float[] applyCooldown(float dt, float[] heat_rates, float[] heat_levels)
        {
            return ArrayModule.Map2<float, float, float>(new Field.Cooldown(dt), heat_levels, heat_rates);
        }
        /// <summary>
        /// Ship i gets impulses[i] and powerup j gets pwr_imps[j], so each pair of arrays must line
        /// up by index. A powerup with a zero impulse comes back as the same instance.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 2, 2 })]
        public static Tuple<Ship.State[], Powerup.State[]> applyImpulses(Ship.State[] ships, Vector3[] impulses, Powerup.State[] powerups, Vector3[] pwr_imps)
        {
            return new Tuple<Ship.State[], Powerup.State[]>(ArrayModule.MapIndexed<Ship.State, Ship.State>(new Field.PushShip(impulses), ships), ArrayModule.MapIndexed<Powerup.State, Powerup.State>(new Field.PushPowerup(pwr_imps), powerups));
        }
        /// <summary>
        /// Pushes the ship away from the missile. The strength falls linearly from explosion_damage at distance 0
        /// to 0 at distance explosion_radius. With explosion_radius 10 and explosion_damage 8, a ship 5 away gets 4. The push goes into both
        /// the ship state and the returned impulse.
        /// </summary>
        internal static Tuple<Ship.State, Vector3> applyBlast(Vector3 V, Missile.State m, Ship.State ship, Vector3 impulse, float distance, Unit unitVar)
        {
            // Offset from the missile to the ship, passed through WarpCoord.warp with V like other
            // field positions.
            Vector3 offset = WarpCoord.warp(V, ship.physx.pos - m.ship.physx.pos);

            Vector3 direction;
            // A ship sitting on the missile has no usable direction, so it is pushed along +Y
            // instead of dividing by a distance near zero.
            if (distance > 0.001f)
                direction = offset / distance;
            else
                direction = Vector3.UnitY;

            float strength = MathHelper.Lerp(1f, 0f, distance / m.props.explosion_radius) * m.props.explosion_damage;
            Vector3 push = direction * strength;
            Ship.State pushed = new Ship.State(ship.props, ship.physx.ApplyCenterImpulse(push), ship.jet_forward, ship.jet_right, ship.jet_up, ship.pulling, ship.rolling, ship.turning, ship.direction, ship.up, ship.right, ship.shooting, ship.laser_on, ship.shooting_cooldown, ship.health, ship.fast_fireballs_ammo, ship.fast_cooldown_ammo, ship.multiple_fire_ammo, ship.large_fire_ammo, ship.missile_ammo, ship.missile_trigger, ship.fire_depressed, ship.laser_time, ship.afterburner);
            return new Tuple<Ship.State, Vector3>(pushed, impulse + push);
        }
        /// <summary>
        /// Ships farther than the blast radius explosion_radius are returned unchanged.
        /// </summary>
        internal static Tuple<Ship.State, Vector3> blastShip(Vector3 V, Missile.State m, Ship.State ship, Vector3 impulse)
        {
            // Distance comes from WarpCoord.dist with V. A ship exactly at explosion_radius is
            // still blasted, but with strength 0.
            float distance = WarpCoord.dist(V, ship.physx.pos, m.ship.physx.pos);
            if (distance <= m.props.explosion_radius)
                return Field.applyBlast(V, m, ship, impulse, distance, (Unit)null);
            else
                return new Tuple<Ship.State, Vector3>(ship, impulse);
        }

        /// <summary>
        /// Applies every detonating missile, in order, to every ship. Each blast changes the ship's
        /// physics state and is also added to its impulse, so the damage step afterwards counts
        /// blasts as well as collisions. Missiles that are not detonating pass the pairs on
        /// unchanged.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
        public static Tuple<Ship.State[], Vector3[]> applyMissileDamage(Vector3 V, Ship.State[] ships, Vector3[] ship_impulses, Missile.State[] missiles)
        {
            Tuple<Ship.State, Vector3>[] ships_and_impulses = ArrayModule.Zip<Ship.State, Vector3>(ships, ship_impulses);
            return ArrayModule.Unzip<Ship.State, Vector3>(ArrayModule.Fold<Missile.State, Tuple<Ship.State, Vector3>[]>(new Field.MissileBlast(V), ships_and_impulses, missiles));
        }
        /// <summary>
        /// Damage is damage_factor times the impulse length. Amounts under 0.1 are treated as 0 and do not
        /// call onCollision. The returned float is the health lost.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static Tuple<Ship.State, float> damageShip(FSharpFunc<Vector3, FSharpFunc<float, Unit>> onCollision, Vector3 impulse, Ship.State ship)
        {
            float damage;
            float raw_damage = ship.props.damage_factor * impulse.Length();
            if (raw_damage < 0.1f)
                damage = 0.0f;
            else
                damage = raw_damage;
            // Health may drop below 0 here. update counts a move from above 0 to below 0 as a
            // kill.
            float health = ship.health - damage;
            // The test is strictly above 0.1, so a damage of exactly 0.1 lowers health without
            // calling onCollision. Example: damage_factor 0.02 and an impulse of length 10 give
            // 0.2, so health 1 becomes 0.8 and onCollision receives 0.2.
            if (damage > 0.1f)
            {
                FSharpFunc<Vector3, float>.InvokeFast<Unit>(onCollision, impulse, damage);
            }

            Ship.State damaged = new Ship.State(ship.props, ship.physx, ship.jet_forward, ship.jet_right, ship.jet_up, ship.pulling, ship.rolling, ship.turning, ship.direction, ship.up, ship.right, ship.shooting, ship.laser_on, ship.shooting_cooldown, health, ship.fast_fireballs_ammo, ship.fast_cooldown_ammo, ship.multiple_fire_ammo, ship.large_fire_ammo, ship.missile_ammo, ship.missile_trigger, ship.fire_depressed, ship.laser_time, ship.afterburner);
            return new Tuple<Ship.State, float>(damaged, damage);
        }
        /// <summary>
        /// Removes by index first, because idxs refer to positions in missiles as given; filtering
        /// first would shift the positions they point at. Every missile still detonating is then
        /// dropped as well.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static Missile.State[] retireMissiles(Missile.State[] missiles, IEnumerable<int> idxs)
        {
            return ArrayModule.Filter<Missile.State>(new Field.MissileActive(), Field.removeFrom<Missile.State>(idxs, missiles));
        }
        /// <summary>
        /// Same pattern as retireMissiles: the given positions are removed first, then fireballs
        /// with no lifetime left are dropped.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static Fireball.State[] retireFireballs(Fireball.State[] fbs, IEnumerable<int> idxs)
        {
            return ArrayModule.Filter<Fireball.State>(new Field.FireballActive(), Field.removeFrom<Fireball.State>(idxs, fbs));
        }
        /// <summary>
        /// Creates one missile of the pebble class at Util.rndVec scaled by field_size and appends
        /// it. Speed, impulses and force keep the class defaults.
        /// </summary>
        internal static Missile.State[] spawnPebble(float field_size, Missile.State[] missiles, Unit unitVar)
        {
            Missile.State pebble = Missile.newState(Missile.pebble_class);
            Missile.Properties missile_props = pebble.props;
            Ship.State pebble_ship = pebble.ship;
            Ship.Properties ship_props = pebble_ship.props;
            HeavyObject.State physx = pebble_ship.physx;
            FSharpOption<Vector3> maybePos = FSharpOption<Vector3>.Some(Util.rndVec() * field_size);
            FSharpOption<Vector3> maybeVel = null;
            FSharpOption<Vector3> maybeImpulses = null;
            FSharpOption<Vector3> maybeForce = null;
            Missile.State spawned = new Missile.State(missile_props, new Ship.State(ship_props, new HeavyObject.State(physx.props, Operators.DefaultArg<Vector3>(maybePos, physx.pos), Operators.DefaultArg<Vector3>(maybeVel, physx.speed), Operators.DefaultArg<Vector3>(maybeImpulses, physx.impulses), Operators.DefaultArg<Vector3>(maybeForce, physx.force)), pebble_ship.jet_forward, pebble_ship.jet_right, pebble_ship.jet_up, pebble_ship.pulling, pebble_ship.rolling, pebble_ship.turning, pebble_ship.direction, pebble_ship.up, pebble_ship.right, pebble_ship.shooting, pebble_ship.laser_on, pebble_ship.shooting_cooldown, pebble_ship.health, pebble_ship.fast_fireballs_ammo, pebble_ship.fast_cooldown_ammo, pebble_ship.multiple_fire_ammo, pebble_ship.large_fire_ammo, pebble_ship.missile_ammo, pebble_ship.missile_trigger, pebble_ship.fire_depressed, pebble_ship.laser_time, pebble_ship.afterburner), pebble.fuel, pebble.is_detonating);
            return Field.appendTo<Missile.State>(spawned, missiles);
        }
        /// <summary>
        /// Adds at most one pebble per call, and only when there are fewer than 3 field missiles
        /// and the countdown is at 0 or below. update restarts the countdown in the same frame, so
        /// at most one pebble appears per period.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static Missile.State[] createMissiles(float field_size, Missile.State[] missiles, Util.Timer countdown)
        {
            if (missiles.Length >= 3)
                return missiles;
            if (!(countdown.item > 0f))
                return Field.spawnPebble(field_size, missiles, (Unit)null);
            else
                return missiles;
        }
        /// <summary>
        /// Fireball lifetime is fireball_lifetime divided by 1.5 when fast_fireballs_ammo is active and by 2 when multiple_fire_ammo is active, so
        /// 3 when both are. Damage fireball_radius is tripled while large_fire_ammo is active. The fireball starts 1.5 units
        /// behind the ship along up, and fast_fireballs_ammo doubles its speed along the heading.
        /// </summary>
        internal static void fireFrom(List<Fireball.State> fireballs_out, int i, Ship.State ship, Unit unitVar)
        {
            float fast_divisor;
            if (ship.fast_fireballs_ammo > 0)
                fast_divisor = 1.5f;
            else
                fast_divisor = 1f;
            float multiple_divisor;
            if (ship.multiple_fire_ammo > 0)
                multiple_divisor = 2f;
            else
                multiple_divisor = 1f;
            // The divisors multiply. Fast ammo (1.5) with multiple ammo (2) gives 3, so a lifetime
            // of 3 s drops to 1 s.
            float lifetime_divisor = fast_divisor * multiple_divisor;
            float base_radius = ship.props.fireball_radius;
            float radius_factor;
            if (ship.large_fire_ammo > 0)
                radius_factor = 3f;
            else
                radius_factor = 1f;
            float radius = base_radius * radius_factor;
            float lifetime = ship.props.fireball_lifetime / lifetime_divisor;
            Vector3 pos = ship.physx.pos - 1.5f * ship.up;
            Vector3 ship_speed = ship.physx.speed;
            Vector3 direction = ship.direction;
            float speed_factor;
            if (ship.fast_fireballs_ammo > 0)
                speed_factor = 2f;
            else
                speed_factor = 1f;
            // The ship's velocity is added, so fireballs inherit its motion. With fireball_speed
            // 40, fast ammo and a still ship, the fireball moves at 80 along the heading.
            Vector3 speed = ship_speed + direction * speed_factor * ship.props.fireball_speed;
            Fireball.State fireball = new Fireball.State(lifetime, pos, speed, radius, i);
            // With multiple_fire_ammo active, three fireballs go out, the straight one plus two tilted about up by
            // small random angles of opposite sign.
            if (ship.multiple_fire_ammo > 0)
            {
                // The angle is 0.005 plus 0.0025 times a random value in [0, π), so it lies
                // between 0.005 and about 0.0129 radians. The counter rotation below draws its own
                // random value, so the two tilts need not be equal.
                Quaternion rotation = Quaternion.CreateFromAxisAngle(ship.up, 0.005f + 0.0025f * ((float)Util.rnd.NextDouble() * MathHelper.Pi));
                Fireball.State tilted = new Fireball.State(fireball.life_time_left, fireball.pos, Vector3.Transform(fireball.speed, rotation), fireball.radius, fireball.owner);
                Quaternion counter_rotation = Quaternion.CreateFromAxisAngle(ship.up, -0.005f - 0.0025f * ((float)Util.rnd.NextDouble() * MathHelper.Pi));
                Fireball.State counter_tilted = new Fireball.State(fireball.life_time_left, fireball.pos, Vector3.Transform(fireball.speed, counter_rotation), fireball.radius, fireball.owner);
                // Added in the order tilted, straight, counter-tilted, all with the firing ship's
                // index as owner.
                fireballs_out.Add(tilted);
                fireballs_out.Add(fireball);
                fireballs_out.Add(counter_tilted);
            }
            else
                fireballs_out.Add(fireball);
        }
        /// <summary>
        /// New fireballs are appended after the existing ones, so the indices of fireballs already
        /// present do not change. Each new fireball's owner is the index of the ship that fired it.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static Fireball.State[] createFireballs(Ship.State[] ships, Fireball.State[] fireballs)
        {
            List<Fireball.State> fireballs_out = new List<Fireball.State>(fireballs);
            ArrayModule.IterateIndexed<Ship.State>(new Field.ShipFire(fireballs_out), ships);
            return fireballs_out.ToArray();
        }
        /// <summary>
        /// Applies the caught powerups to the ship one after another in the order of idxs. Catching
        /// two of the same kind applies that kind twice.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static Ship.State applyPowerups(Powerup.State[] powerups, IEnumerable<int> idxs, Ship.State ship)
        {
            return SeqModule.Fold<int, Ship.State>(new Field.ApplyPowerup(powerups), ship, idxs);
        }
        /// <summary>
        /// True when any coordinate lies outside [-V, V] on its axis. A point exactly on a face
        /// counts as inside. Example: with V 100 on each axis, (50, -101, 0) is outside.
        /// </summary>
        internal static bool outsideField(Vector3 V, Vector3 pos)
        {
            bool out_x;
            if (pos.X > V.X)
                out_x = true;
            else
                out_x = pos.X < -V.X;

            bool out_x_or_high_y;
            if (!out_x)
                out_x_or_high_y = pos.Y > V.Y;
            else
                out_x_or_high_y = true;
            bool out_xy;
            if (!out_x_or_high_y)
                out_xy = pos.Y < -V.Y;
            else
                out_xy = true;
            bool out_xy_or_high_z;
            if (!out_xy)
                out_xy_or_high_z = pos.Z > V.Z;
            else
                out_xy_or_high_z = true;
            if (out_xy_or_high_z)
                return true;
            else
                return pos.Z < -V.Z;
        }
        /// <summary>
        /// Advances the ship with Ship.update, then passes its position through WarpCoord.warp.
        /// Everything else comes from the updated state unchanged.
        /// </summary>
        internal static Ship.State moveShip(Vector3 V, float dt, Ship.State ship)
        {
            Ship.State updatedState = Ship.update(dt, ship);
            Ship.Properties properties = updatedState.props;
            HeavyObject.State physx = updatedState.physx;
            FSharpOption<Vector3> maybePos = FSharpOption<Vector3>.Some(WarpCoord.warp(V, updatedState.physx.pos));
            FSharpOption<Vector3> maybeVel = null;
            FSharpOption<Vector3> maybeImpulses = null;
            FSharpOption<Vector3> maybeForce = null;
            HeavyObject.State moved_physx = new HeavyObject.State(physx.props, Operators.DefaultArg<Vector3>(maybePos, physx.pos), Operators.DefaultArg<Vector3>(maybeVel, physx.speed), Operators.DefaultArg<Vector3>(maybeImpulses, physx.impulses), Operators.DefaultArg<Vector3>(maybeForce, physx.force));
            return new Ship.State(properties, moved_physx, updatedState.jet_forward, updatedState.jet_right, updatedState.jet_up, updatedState.pulling, updatedState.rolling, updatedState.turning, updatedState.direction, updatedState.up, updatedState.right, updatedState.shooting, updatedState.laser_on, updatedState.shooting_cooldown, updatedState.health, updatedState.fast_fireballs_ammo, updatedState.fast_cooldown_ammo, updatedState.multiple_fire_ammo, updatedState.large_fire_ammo, updatedState.missile_ammo, updatedState.missile_trigger, updatedState.fire_depressed, updatedState.laser_time, updatedState.afterburner);
        }
        /// <summary>
        /// Only the position changes here. update's caller, moveObjects, has already advanced the
        /// powerup with Powerup.updateStates.
        /// </summary>
        internal static Powerup.State movePowerup(Vector3 V, Powerup.State s)
        {
            Vector3 warped_pos = WarpCoord.warp(V, s.physx.pos);
            FSharpOption<HeavyObject.State> maybeHO;
            HeavyObject.State physx = s.physx;
            FSharpOption<Vector3> maybePos = FSharpOption<Vector3>.Some(warped_pos);
            FSharpOption<Vector3> maybeVel = null;
            FSharpOption<Vector3> maybeImpulses = null;
            FSharpOption<Vector3> maybeForce = null;
            maybeHO = FSharpOption<HeavyObject.State>.Some(new HeavyObject.State(physx.props, Operators.DefaultArg<Vector3>(maybePos, physx.pos), Operators.DefaultArg<Vector3>(maybeVel, physx.speed), Operators.DefaultArg<Vector3>(maybeImpulses, physx.impulses), Operators.DefaultArg<Vector3>(maybeForce, physx.force)));
            FSharpOption<float> maybeAge = null;
            FSharpOption<float> maybeRadius = null;
            FSharpOption<bool> maybeHidden = null;
            return new Powerup.State(Operators.DefaultArg<HeavyObject.State>(maybeHO, s.physx), Operators.DefaultArg<float>(maybeAge, s.age), s.kind, Operators.DefaultArg<float>(maybeRadius, s.radius), Operators.DefaultArg<bool>(maybeHidden, s.hidden));
        }
        /// <summary>
        /// Same steps as moveShip, applied to the missile's ship state. Fuel and is_detonating are
        /// kept as they are.
        /// </summary>
        internal static Missile.State moveMissile(Vector3 V, float dt, Missile.State m)
        {
            Missile.State updated = new Missile.State(m.props, Ship.update(dt, m.ship), m.fuel, m.is_detonating);
            Missile.Properties missile_props = updated.props;
            Ship.State ship = updated.ship;
            Ship.Properties ship_props = ship.props;
            HeavyObject.State physx = ship.physx;
            FSharpOption<Vector3> maybePos = FSharpOption<Vector3>.Some(WarpCoord.warp(V, ship.physx.pos));
            FSharpOption<Vector3> maybeVel = null;
            FSharpOption<Vector3> maybeImpulses = null;
            FSharpOption<Vector3> maybeForce = null;
            HeavyObject.State moved_physx = new HeavyObject.State(physx.props, Operators.DefaultArg<Vector3>(maybePos, physx.pos), Operators.DefaultArg<Vector3>(maybeVel, physx.speed), Operators.DefaultArg<Vector3>(maybeImpulses, physx.impulses), Operators.DefaultArg<Vector3>(maybeForce, physx.force));
            Ship.State moved_ship = new Ship.State(ship_props, moved_physx, ship.jet_forward, ship.jet_right, ship.jet_up, ship.pulling, ship.rolling, ship.turning, ship.direction, ship.up, ship.right, ship.shooting, ship.laser_on, ship.shooting_cooldown, ship.health, ship.fast_fireballs_ammo, ship.fast_cooldown_ammo, ship.multiple_fire_ammo, ship.large_fire_ammo, ship.missile_ammo, ship.missile_trigger, ship.fire_depressed, ship.laser_time, ship.afterburner);
            return new Missile.State(missile_props, moved_ship, updated.fuel, updated.is_detonating);
        }
        /// <summary>
        /// Advances every moving object by dt and returns them in a tuple. Dynamic asteroids are
        /// integrated with the drained impulses. Any that left the field box are put back inside it
        /// and get their milestones recomputed in both collision heaps at time t0. Static asteroids
        /// are only read, as the other side of those milestones.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 })]
        public static Tuple<AsteroidArrays, Ship.State[], Powerup.State[], Fireball.State[], Missile.State[], FSharpOption<Missile.State>[]> moveObjects(Vector3 V, FSharpFunc<Powerup.State, Powerup.State> mutate, float dt, float t0, AsteroidArrays dynamic_asts, AsteroidArrays static_asts, FSList dyn_impulses, Ship.State[] ships, Powerup.State[] powerups, Fireball.State[] fireballs, Missile.State[] missiles, FSharpOption<Missile.State>[] ship_missiles, Talvafen.Heap.HeapData<CollisionMilestone> heap_dyn, Talvafen.Heap.HeapData<CollisionMilestone> heap_sta)
        {
            AsteroidArrays integrated = Asteroid.integrate(dt, dyn_impulses, dynamic_asts);
            Vector3[] rawPos = integrated.pos;
            // Flags are taken from the raw positions before warping, because after warping every
            // position is inside the box and the crossing could no longer be seen.
            bool[] warpedFlags = new bool[rawPos.Length];
            for (int i = 0; i < rawPos.Length; ++i)
                warpedFlags[i] = Field.outsideField(V, rawPos[i]);

            Vector3[] normalizedPos = new Vector3[rawPos.Length];
            for (int i = 0; i < rawPos.Length; ++i)
                normalizedPos[i] = WarpCoord.warp(V, rawPos[i]);

            AsteroidArrays normalized = new AsteroidArrays(integrated.num_asteroid_models, normalizedPos, integrated.speed, integrated.wspeed, integrated.wpos, integrated.bsph, integrated.heat_level, integrated.mass, integrated.radius, integrated.rank, integrated.model_type, integrated.heat_rate, integrated.color, integrated.rank_color);
            // Runs on the calling thread for each flagged asteroid and writes into heap_dyn and
            // heap_sta.
            ArrayModule.IterateIndexed<bool>(new Field.RequeueWarped(t0, static_asts, heap_dyn, heap_sta, normalizedPos, normalized), warpedFlags);

            Ship.State[] ships_upd = new Ship.State[ships.Length];
            for (int i = 0; i < ships.Length; ++i)
                ships_upd[i] = Field.moveShip(V, dt, ships[i]);

            Powerup.State[] updated_powerups = Powerup.updateStates(mutate, dt, powerups);
            Powerup.State[] powerups_upd = new Powerup.State[updated_powerups.Length];
            for (int i = 0; i < updated_powerups.Length; ++i)
                powerups_upd[i] = Field.movePowerup(V, updated_powerups[i]);

            Fireball.State[] updated_fireballs = Fireball.updateMany(dt, fireballs);
            Fireball.State[] fireballs_upd = new Fireball.State[updated_fireballs.Length];
            for (int i = 0; i < updated_fireballs.Length; ++i)
                fireballs_upd[i] = Field.warpFireball(V, updated_fireballs[i]);

            Missile.State[] missiles_upd = new Missile.State[missiles.Length];
            for (int i = 0; i < missiles.Length; ++i)
                missiles_upd[i] = Field.moveMissile(V, dt, missiles[i]);

            FSharpOption<Missile.State>[] ship_missiles_upd = new FSharpOption<Missile.State>[ship_missiles.Length];
            for (int i = 0; i < ship_missiles.Length; ++i)
                ship_missiles_upd[i] = Field.moveShipMissile(V, dt, ship_missiles[i]);

            return new Tuple<AsteroidArrays, Ship.State[], Powerup.State[], Fireball.State[], Missile.State[], FSharpOption<Missile.State>[]>(normalized, ships_upd, powerups_upd, fireballs_upd, missiles_upd, ship_missiles_upd);
        }

        /// <summary>
        /// Applies the commands in list order. A non-Steer command anywhere marks the missile as
        /// detonating, and later Steer commands still steer it and burn fuel.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static Missile.State reactMissile(float dt, Missile.State missile, FSharpList<Missile.Control> cmds)
        {
            return SeqModule.Fold<Missile.Control, Missile.State>(new Field.MissileCommand(dt), missile, cmds);
        }
        /// <summary>
        /// Squared distance is enough to pick the nearest ship and avoids a square root.
        /// </summary>
        internal static float missileDistSq(Vector3 V, Missile.State m, Ship.State ship)
        {
            return WarpCoord.distSq(V, m.ship.physx.pos, ship.physx.pos);
        }
        /// <summary>
        /// Each asteroid is added at most once per search. results grows at the front, so it lists
        /// asteroids in reverse order of discovery.
        /// </summary>
        internal static void markOnce(bool[] marked, FSharpRef<FSharpList<int>> results, int idx)
        {
            if (!marked[idx])
            {
                marked[idx] = true;
                results.contents = FSharpList<int>.Cons(idx, results.contents);
            }
        }
        /// <summary>
        /// Walks the static partition tree and marks every static asteroid whose leaf may lie
        /// within radius of pos. A side is skipped only when the sphere, widened by the node margin
        /// radius, lies wholly on the other side of the split.
        /// </summary>
        internal static void collectNearby(Root static_asts_part, bool[] marked, FSharpRef<FSharpList<int>> results, Vector3 pos, float radius, SpacePartitioning.Node node)
        {
            // Follows one side in the loop and recurses into lower only when the sphere straddles
            // the split, so the stack grows only at straddling nodes.
            while (true)
            {
                if (node is SpacePartitioning.Node.Leaf)
                {
                    SpacePartitioning.Node.Leaf leaf = (SpacePartitioning.Node.Leaf)node;
                    NodeData nodeData = leaf.item;
                    int i = nodeData.first;
                    int last = nodeData.first + nodeData.count - 1;
                    // Leaf items are the count entries of items starting at first. markOnce keeps an
                    // asteroid found in several leaves from being listed twice.
                    for (; i <= last; ++i)
                        Field.markOnce(marked, results, static_asts_part.items[i]);
                    return;
                }
                SpacePartitioning.Node.Internal internalNode = (SpacePartitioning.Node.Internal)node;
                SpacePartitioning.Node upper = internalNode.item5;
                SpacePartitioning.Plane plane = internalNode.item2;
                SpacePartitioning.Node lower = internalNode.item4;
                float split = internalNode.item3;
                NodeData splitData = internalNode.item1;
                float coord;
                if (plane.Tag == SpacePartitioning.Plane.Tags.PlaneX)
                    coord = pos.X;
                else if (plane.Tag == SpacePartitioning.Plane.Tags.PlaneY)
                    coord = pos.Y;
                else
                    coord = pos.Z;

                // Example with split 50, node margin 5 and radius 3. A coordinate of 40 gives 48,
                // below 50, so only lower is visited. A coordinate of 45 gives 53, and 45 - 8 = 37
                // is not above 50, so both sides are visited.
                if (coord + radius + splitData.radius < split)
                {
                    node = lower;
                }
                else if (coord - radius - splitData.radius > split)
                {
                    node = upper;
                }
                else
                {
                    Field.collectNearby(static_asts_part, marked, results, pos, radius, lower);
                    node = upper;
                }
            }
        }
        /// <summary>
        /// Aims missile m at the nearest ship, measured with WarpCoord, and hands Missile.autoPilot
        /// the static asteroids near the missile as obstacles. On a tie in distance the lower ship
        /// index wins, because only a strictly smaller distance replaces the current pick.
        /// </summary>
        internal static Missile.State steerMissile(Vector3 V, AsteroidArrays static_asts, Root static_asts_part, Ship.State[] ships, float dt, Missile.State m)
        {
            // With no ships there is no target, so this throws an ArgumentException with the
            // standard empty-input message.
            if (ships.Length == 0)
                throw new ArgumentException(LanguagePrimitives.ErrorStrings.InputArrayEmptyString, "array");
            Ship.State nearest = ships[0];
            float nearest_dist = Field.missileDistSq(V, m, nearest);
            for (int i = 1; i < ships.Length; ++i)
            {
                Ship.State candidate = ships[i];
                float dist = Field.missileDistSq(V, m, candidate);
                if (dist < nearest_dist)
                {
                    nearest_dist = dist;
                    nearest = candidate;
                }
            }
            int length = static_asts.pos.Length;
            // Fresh for each missile, so each missile's nearby list is built independently of the
            // others.
            bool[] marked = new bool[length];
            for (int i = 0; i < length; ++i)
                marked[i] = false;
            FSharpRef<FSharpList<int>> results = new FSharpRef<FSharpList<int>>(FSharpList<int>.Empty);

            // The search radius is the missile's own radius, and collectNearby widens it by each
            // node's margin.
            Field.collectNearby(static_asts_part, marked, results, m.ship.physx.pos, m.ship.props.radius, static_asts_part.node);
            BoundingSphere[] nearby_spheres = ArrayModule.OfList<BoundingSphere>(ListModule.Map<int, BoundingSphere>(new Field.StaticSphere(static_asts), results.contents));
            return Field.reactMissile(dt, m, Missile.autoPilot(V, nearby_spheres, nearest, m));
        }
        /// <summary>
        /// Steers each field missile on its own. The result has the same length and order as
        /// missiles, so an index into one is valid in the other.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1 })]
        public static Missile.State[] steerMissiles(Vector3 V, AsteroidArrays static_asts, Root static_asts_part, Ship.State[] ships, float dt, Missile.State[] missiles)
        {
            int length = missiles.Length;
            Missile.State[] steered = new Missile.State[length];
            int i = 0;
            int last = length - 1;
            if (last >= i)
            {
                do
                {
                    steered[i] = Field.steerMissile(V, static_asts, static_asts_part, ships, dt, missiles[i]);
                    ++i;
                }
                while (i != last + 1);
            }
            return steered;
        }
        /// <summary>
        /// Builds a toothless-class missile 2 units ahead of ship i. It moves with the ship's
        /// velocity plus 20 along the heading and faces the same way as the ship. The trigger
        /// becomes Fired with the chosen target.
        /// </summary>
        internal static Tuple<Ship.MissileTriggerState, FSharpOption<Missile.State>> launchMissile(Ship.State[] ships, int i, int target, Unit unitVar)
        {
            Ship.MissileTriggerState fired = Ship.MissileTriggerState.NewFired(target);
            Missile.State missile = Missile.newState(Missile.toothless_class);
            Ship.State shooter = ships[i];
            Missile.Properties missile_props = missile.props;
            Ship.State missile_ship = missile.ship;
            Ship.Properties ship_props = missile_ship.props;
            HeavyObject.State physx = missile_ship.physx;
            FSharpOption<Vector3> maybePos = FSharpOption<Vector3>.Some(shooter.physx.pos + 2f * shooter.direction);
            FSharpOption<Vector3> maybeVel = FSharpOption<Vector3>.Some(shooter.physx.speed + 20f * shooter.direction);
            FSharpOption<Vector3> maybeImpulses = null;
            FSharpOption<Vector3> maybeForce = null;
            Missile.State launched = new Missile.State(missile_props, new Ship.State(ship_props, new HeavyObject.State(physx.props, Operators.DefaultArg<Vector3>(maybePos, physx.pos), Operators.DefaultArg<Vector3>(maybeVel, physx.speed), Operators.DefaultArg<Vector3>(maybeImpulses, physx.impulses), Operators.DefaultArg<Vector3>(maybeForce, physx.force)), missile_ship.jet_forward, missile_ship.jet_right, missile_ship.jet_up, missile_ship.pulling, missile_ship.rolling, missile_ship.turning, shooter.direction, shooter.up, shooter.right, missile_ship.shooting, missile_ship.laser_on, missile_ship.shooting_cooldown, missile_ship.health, missile_ship.fast_fireballs_ammo, missile_ship.fast_cooldown_ammo, missile_ship.multiple_fire_ammo, missile_ship.large_fire_ammo, missile_ship.missile_ammo, missile_ship.missile_trigger, missile_ship.fire_depressed, missile_ship.laser_time, missile_ship.afterburner), missile.fuel, missile.is_detonating);
            return new Tuple<Ship.MissileTriggerState, FSharpOption<Missile.State>>(fired, FSharpOption<Missile.State>.Some(launched));
        }
        /// <summary>
        /// Empty slots and missiles that are not detonating are ignored.
        /// </summary>
        internal static void reportDetonation(FSharpFunc<Missile.State, Unit> onMissileDetonation, FSharpOption<Missile.State> ship_missile)
        {
            if (ship_missile != null && ship_missile.Value.is_detonating)
            {
                onMissileDetonation.Invoke(ship_missile.Value);
            }
        }
        /// <summary>
        /// Tries one random spot. The ship respawns only if no in-play asteroid, static or dynamic,
        /// touches its sphere there. On success the deathmatch reporter is told, velocity becomes
        /// zero, health becomes 1 and the five ammo counters go to 0. Otherwise the ship comes back
        /// unchanged, and RespawnShip calls this again on any later update while IsRespawning(i)
        /// holds.
        /// </summary>
        internal static Ship.State respawnShip(Score.DeathMatchScoring deathmatch_reporter, Field.State field, Vector3 V, int i, Ship.State ship, Unit unitVar)
        {
            // V times a random vector, passed through WarpCoord.warp with V.
            Vector3 spawn_pos = WarpCoord.warp(V, V * Util.rndVec());
            // The asteroid data comes from field as it was at the start of this frame.
            Vector3 impulse = Field.computeImpulse<Ship.State>(new Field.RespawnCollision(), field._static_asts, field._static_asts_part, field._asteroids, field._asts_part, Ship.setPos(spawn_pos, ship), new BoundingSphere(spawn_pos, ship.props.radius));

            if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Vector3>(impulse, Vector3.Zero))
            {
                deathmatch_reporter.RegisterHasRespawned(i);
                Ship.Properties properties = ship.props;
                HeavyObject.State physx = ship.physx;
                FSharpOption<Vector3> maybePos = FSharpOption<Vector3>.Some(spawn_pos);
                FSharpOption<Vector3> maybeVel = FSharpOption<Vector3>.Some(Vector3.Zero);
                FSharpOption<Vector3> maybeImpulses = null;
                FSharpOption<Vector3> maybeForce = null;
                HeavyObject.State respawned_physx = new HeavyObject.State(physx.props, Operators.DefaultArg<Vector3>(maybePos, physx.pos), Operators.DefaultArg<Vector3>(maybeVel, physx.speed), Operators.DefaultArg<Vector3>(maybeImpulses, physx.impulses), Operators.DefaultArg<Vector3>(maybeForce, physx.force));
                return new Ship.State(properties, respawned_physx, ship.jet_forward, ship.jet_right, ship.jet_up, ship.pulling, ship.rolling, ship.turning, ship.direction, ship.up, ship.right, ship.shooting, ship.laser_on, ship.shooting_cooldown, 1f, 0, 0, 0, 0, 0, ship.missile_trigger, ship.fire_depressed, ship.laser_time, ship.afterburner);
            }
            else
                return ship;
        }

        /// <summary>
        /// Computes the next State from field for one step of dt. The steps run in this order:
        /// steer field missiles and handle ship-missile triggers; detect collisions; push, blast
        /// and damage ships; score kills and respawn; heat and break asteroids; retire and create
        /// projectiles; apply caught powerups; move everything; repartition; and advance the
        /// missile timer, shock levels and total time. Callbacks report events as they are found.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 })]
        public static Field.State update(FSharpFunc<FSharpFunc<Unit, Unit>, Unit> breakInBackground, FSharpFunc<Powerup.State, Powerup.State> powerup_mutate, float missile_period_k, Score.CoopScoring coop_reporter, Score.DeathMatchScoring deathmatch_reporter, FSharpFunc<AsteroidArrays, Root> partition, FSharpFunc<Tuple<Vector3, Vector3>, Unit> onAsteroidBreak, FSharpFunc<Vector3, Unit> onFireballPlink, FSharpFunc<int, FSharpFunc<Vector3, FSharpFunc<float, Unit>>> onCollision, FSharpFunc<Missile.State, Unit> onMissileDetonation, FSharpFunc<Missile.State, Unit> onMissileDestroyed, FSharpFunc<Powerup.Kind, Unit> onPowerupCaught, FSharpFunc<Tuple<Vector3, Vector3>, Unit> onFireballShipHit, Talvafen.Heap.HeapData<CollisionMilestone> heap_dyn, Talvafen.Heap.HeapData<CollisionMilestone> heap_sta, float dt, FSList dynamic_impulses, Field.State field)
        {
            // Timers 0 to 4 bracket this method's phases in sequence, and checkPrintProf reports
            // them.
            timers[0].Start();
            Vector3 V = new Vector3(field._field_size, field._field_size, field._field_size);
            coop_reporter.Update(dt);
            deathmatch_reporter.Update(dt);
            // Field missiles are steered toward the ships as they were at the start of the frame.
            Missile.State[] steeredMissiles = Field.steerMissiles(V, field._static_asts, field._static_asts_part, field._ships, dt, field._missiles);

            Ship.State[] oldShips = field._ships;
            // Start-of-frame positions of all ships, given to each ship's missile acquisition.
            Vector3[] targs = new Vector3[oldShips.Length];
            for (int i = 0; i < oldShips.Length; ++i)
                targs[i] = oldShips[i].physx.pos;

            Ship.State[] ships_targ = new Ship.State[oldShips.Length];
            for (int i = 0; i < oldShips.Length; ++i)
                ships_targ[i] = Ship.updateMissileAquisition(dt, V, targs, oldShips[i]);

            // Slot i of ship_missiles belongs to ship i. ShipMissileTrigger reads
            // ships_targ[i].missile_trigger and returns the new trigger state and the new slot
            // content for that ship.
            Tuple<Ship.MissileTriggerState[], FSharpOption<Missile.State>[]> triggers_and_missiles = ArrayModule.Unzip<Ship.MissileTriggerState, FSharpOption<Missile.State>>(ArrayModule.MapIndexed<FSharpOption<Missile.State>, Tuple<Ship.MissileTriggerState, FSharpOption<Missile.State>>>(new Field.ShipMissileTrigger(dt, V, ships_targ), field._ship_missiles));
            Ship.MissileTriggerState[] triggers = triggers_and_missiles.Item1;
            FSharpOption<Missile.State>[] missiles = triggers_and_missiles.Item2;
            // The new trigger states are written into the ships, and nothing else about them
            // changes.
            Ship.State[] ships_triggered = ArrayModule.Map2<Ship.State, Ship.MissileTriggerState, Ship.State>(new Field.SetTrigger(), ships_targ, triggers);

            // Detonations are reported before collisions are checked, for both field missiles and
            // ship missiles.
            for (int i = 0; i < steeredMissiles.Length; ++i)
                Field.reportIfDetonating(onMissileDetonation, steeredMissiles[i]);
            for (int idx = 0; idx < missiles.Length; ++idx)
                Field.reportDetonation(onMissileDetonation, missiles[idx]);
            timers[0].Stop();
            timers[1].Start();
            // The responses are fixed: 0.9 for asteroids, 0.11 for ships and 0.9 for powerups.
            // Collisions use the ships after trigger handling together with the asteroids,
            // fireballs and powerups from the start of the frame.
            Tuple<int[], Vector3[], int[], List<Vector3>, List<Util.Pair<int, Util.Pair<Vector3, Vector3>>>, Tuple<Vector3[], int[][]>, int[], Tuple<int[]>> collisions = Field.checkCollisions(V, dt, 0.9f, 0.11f, 0.9f, deathmatch_reporter, field._static_asts, field._static_asts_part, field._asteroids, field._asts_part, steeredMissiles, missiles, field._fireballs, ships_triggered, field._powerups);
            Vector3[] ship_impulses = collisions.Item2;
            Vector3[] pwr_imps = collisions.Item6.Item1;
            int[][] powerups_caught_per_ship = collisions.Item6.Item2;
            List<Util.Pair<int, Util.Pair<Vector3, Vector3>>> fbShipHits = collisions.Item5;
            List<Vector3> fbPlinks = collisions.Item4;
            int[] fireballsOnAsteroids = collisions.Item3;
            int[] toExplode = collisions.Item1;
            int[] explo_ship_missiles = collisions.Rest.Item1;
            int[] explo_missiles = collisions.Item7;

            // Each fireball-ship hit reports its point and the ship's velocity.
            foreach (Util.Pair<int, Util.Pair<Vector3, Vector3>> hit in fbShipHits)
                onFireballShipHit.Invoke(new Tuple<Vector3, Vector3>(hit.snd.fst, hit.snd.snd));
            // Fireballs that hit a ship or an asteroid are retired. Both index lists are already
            // in increasing order when they are merged.
            int[] fireballsToRetire = Util.mergeSorted<int>(ArrayModule.OfSeq<int>(SeqModule.Map<Util.Pair<int, Util.Pair<Vector3, Vector3>>, int>(new Field.HitFireball(), fbShipHits)), fireballsOnAsteroids);

            for (int idx = 0; idx < explo_missiles.Length; ++idx)
            {
                int explo_missile = explo_missiles[idx];
                // Indices from checkCollisions refer to steeredMissiles, which has the same order
                // as field._missiles, so the missile reported is its start-of-frame state.
                onMissileDestroyed.Invoke(field._missiles[explo_missile]);
                coop_reporter.RegisterMissile();
            }
            for (int idx = 0; idx < explo_ship_missiles.Length; ++idx)
            {
                int explo_ship_missile = explo_ship_missiles[idx];
                // Ship-missile indices are slot numbers into this frame's missiles array.
                onMissileDestroyed.Invoke(missiles[explo_ship_missile].Value);
            }

            // Collision impulses act on the ships and powerups first. Blasts are then applied on
            // top of the pushed ships.
            Tuple<Ship.State[], Powerup.State[]> pushed = Field.applyImpulses(ships_triggered, ship_impulses, field._powerups, pwr_imps);
            Ship.State[] pushed_ships = pushed.Item1;
            Powerup.State[] powerups = pushed.Item2;
            // Field missiles blast first, then ship missiles. Both add to the per-ship impulse
            // that is used for damage.
            Tuple<Ship.State[], Vector3[]> missile_blasts = Field.applyMissileDamage(V, pushed_ships, ship_impulses, steeredMissiles);
            Ship.State[] blasted_ships = missile_blasts.Item1;
            Vector3[] blasted_impulses = missile_blasts.Item2;

            // Empty slots are dropped, so only ship missiles actually in flight can blast.
            FSharpOption<Missile.State>[] launched = ArrayModule.Filter<FSharpOption<Missile.State>>(new Field.IsSome(), missiles);
            Missile.State[] unMissiles = new Missile.State[launched.Length];
            for (int idx = 0; idx < launched.Length; ++idx)
                unMissiles[idx] = OptionModule.GetValue<Missile.State>(launched[idx]);
            Tuple<Ship.State[], Vector3[]> ship_missile_blasts = Field.applyMissileDamage(V, blasted_ships, blasted_impulses, unMissiles);
            Ship.State[] shipsNew = ship_missile_blasts.Item1;
            Vector3[] ship_impulses2 = ship_missile_blasts.Item2;

            // Damage comes from the total impulse, including blasts. field_hitsArr holds the
            // health each ship lost, which later drives the camera shake and the shock levels.
            Tuple<Ship.State[], float[]> damaged = ArrayModule.Unzip<Ship.State, float>(ArrayModule.MapIndexed<Ship.State, Tuple<Ship.State, float>>(new Field.DamageShip(onCollision, ship_impulses2), shipsNew));
            Ship.State[] damaged_ships = damaged.Item1;
            float[] field_hitsArr = damaged.Item2;

            timers[1].Stop();
            timers[2].Start();
            for (int i = 0; i < shipsNew.Length; ++i)
            {
                // A kill is a ship going from above 0 to below 0 in this frame. A ship already
                // below 0 is not counted again, and one landing exactly on 0 is not counted.
                if (shipsNew[i].health > 0f && damaged_ships[i].health < 0f)
                {
                    coop_reporter.RegisterKilled(i);
                    deathmatch_reporter.RegisterKill(i);
                }
            }
            // Respawn checks use the asteroids in field as they were at the start of the frame.
            Ship.State[] respawnedShips = ArrayModule.MapIndexed<Ship.State, Ship.State>(new Field.RespawnShip(deathmatch_reporter, field, V), damaged_ships);
            // Cooling runs before heating. It returns a new array, and applyHeat below writes into
            // that array through cooled_asteroids.heat_level.
            float[] cooledHeats = Field.applyCooldown(dt, field._asteroids.heat_rate, field._asteroids.heat_level);
            AsteroidArrays asteroids = field._asteroids;
            AsteroidArrays cooled_asteroids = new AsteroidArrays(asteroids.num_asteroid_models, asteroids.pos, asteroids.speed, asteroids.wspeed, asteroids.wpos, asteroids.bsph, cooledHeats, asteroids.mass, asteroids.radius, asteroids.rank, asteroids.model_type, asteroids.heat_rate, asteroids.color, asteroids.rank_color);
            for (int i = 0; i < respawnedShips.Length; ++i)
            {
                Ship.State ship = respawnedShips[i];
                // Each ship with its laser on heats the dynamic asteroid it hits, so several
                // lasers on one asteroid add up within the frame.
                if (ship.laser_on)
                    Field.applyHeat<Root, Root>(dt, V, ship, field._asts_part, cooled_asteroids, field._static_asts_part, field._static_asts);
            }
            // Asteroids at heat level 1 or above break in this frame. Example: rate 1 and dt 0.1
            // under one laser give 0.5, then 0.9, then 1.3, so the asteroid breaks on the third
            // frame.
            Util.Pair<int, float>[] overheated = ArrayModule.Filter<Util.Pair<int, float>>(new Field.Overheated(), ArrayModule.MapIndexed<float, Util.Pair<int, float>>(new Field.IndexHeat(), cooledHeats));
            int[] newAsteroids = new int[overheated.Length];
            for (int i = 0; i < overheated.Length; ++i)
                newAsteroids[i] = overheated[i].fst;
            // Shot and overheated asteroids are merged, sorted and de-duplicated. For example,
            // shot 7,2,7 with overheated 2,5 gives 2,5,7.
            int[] i_asteroids = Util.sortedArrayUniq<int>(ArrayModule.Sort<int>(ArrayModule.Concat<int>(FSharpList<int[]>.Cons(toExplode, FSharpList<int[]>.Cons(newAsteroids, FSharpList<int[]>.Empty)))));

            for (int idx = 0; idx < i_asteroids.Length; ++idx)
            {
                int at = i_asteroids[idx];
                Vector3 position = cooled_asteroids.pos[at];
                Vector3 velocity = cooled_asteroids.speed[at];
                onAsteroidBreak.Invoke(new Tuple<Vector3, Vector3>(position, velocity));
                // Each breaking asteroid is reported once with its position and velocity, and its
                // radius goes to the coop score.
                coop_reporter.RegisterAsteroid(cooled_asteroids.radius[at]);
            }
            AsteroidArrays broken_asteroids;
            // Fresh copies of rank and model_type are handed to breakAsteroids, so it does not
            // receive the arrays held by field._asteroids. With nothing to break, the cooled
            // arrays are used as they are.
            if (i_asteroids.Length > 0)
                broken_asteroids = new AsteroidArrays(cooled_asteroids.num_asteroid_models, cooled_asteroids.pos, cooled_asteroids.speed, cooled_asteroids.wspeed, cooled_asteroids.wpos, cooled_asteroids.bsph, cooled_asteroids.heat_level, cooled_asteroids.mass, cooled_asteroids.radius, ArrayModule.Copy<int>(cooled_asteroids.rank), ArrayModule.Copy<int>(cooled_asteroids.model_type), cooled_asteroids.heat_rate, cooled_asteroids.color, cooled_asteroids.rank_color);
            else
                broken_asteroids = cooled_asteroids;

            FSharpList<int> new_asteroids = Asteroid.breakAsteroids(i_asteroids, broken_asteroids);
            // A non-empty F# list has a non-null tail. Only then is the requeue of the new
            // asteroids passed to breakInBackground.
            if (new_asteroids.TailOrNull != null)
                breakInBackground.Invoke(new Field.RequeueBroken(heap_dyn, heap_sta, field, broken_asteroids, new_asteroids));

            // Plink points are reported after the asteroid breaks.
            foreach (Vector3 fbPlink in fbPlinks)
                onFireballPlink.Invoke(fbPlink);

            // Field missiles are removed by hit index, and any detonating ones are dropped as
            // well.
            Missile.State[] steeredMissiles2 = Field.retireMissiles(steeredMissiles, explo_missiles);
            // The start-of-frame fireballs lose those that hit something and those whose lifetime
            // is over.
            Fireball.State[] remainingFireballs = Field.retireFireballs(field._fireballs, fireballsToRetire);

            // Destroyed ship missiles are cleared in the array made by this frame's Unzip.
            // field._ship_missiles is a different array and stays as it was.
            for (int i = 0; i < explo_ship_missiles.Length; ++i)
                missiles[explo_ship_missiles[i]] = null;

            Missile.State[] newMissiles;
            // A new pebble can appear only while at least one ship has health 0 or more.
            // createMissiles then checks the count and the countdown.
            if (SeqModule.Exists<Ship.State>(new Field.Alive(), respawnedShips))
                newMissiles = Field.createMissiles(field._field_size, steeredMissiles2, field._missile_countdown);
            else
                newMissiles = steeredMissiles2;

            // Ships fire after respawning, so a ship that has just respawned can fire in the same
            // frame.
            Fireball.State[] fb_states = Field.createFireballs(respawnedShips, remainingFireballs);
            int[] flat_caught = ArrayModule.Concat<int>(powerups_caught_per_ship);
            for (int idx = 0; idx < flat_caught.Length; ++idx)
            {
                int caught_idx = flat_caught[idx];
                // A powerup caught by two ships is reported twice.
                onPowerupCaught.Invoke(field._powerups[caught_idx].kind);
            }
            // Each ship gets the powerups listed for it, so two ships can both benefit from one
            // powerup.
            Ship.State[] collided_states1 = ArrayModule.MapIndexed<Ship.State, Ship.State>(new Field.ApplyCaught(field, powerups_caught_per_ship), respawnedShips);
            FSharpFunc<int, bool> isCaught;
            // A single catch uses one comparison. Any other count, including none, scans the flat
            // list with AnyCaught.
            if (flat_caught.Length == 1)
                isCaught = new Field.SingleCaught(flat_caught);
            else
                isCaught = new Field.AnyCaught(flat_caught);
            Powerup.State[] collided_states2;
            // powerups_caught_per_ship has one entry per ship, so its length is 0 only when there
            // are no ships. Caught powerups are hidden, not removed, so indices stay stable.
            if (powerups_caught_per_ship.Length == 0)
                collided_states2 = powerups;
            else
                collided_states2 = ArrayModule.MapIndexed<Powerup.State, Powerup.State>(new Field.MarkCaught(isCaught), powerups);

            timers[2].Stop();
            timers[3].Start();
            // t0 is the time at the end of this step, used when asteroids that crossed the field
            // edge are requeued.
            Tuple<AsteroidArrays, Ship.State[], Powerup.State[], Fireball.State[], Missile.State[], FSharpOption<Missile.State>[]> moved = Field.moveObjects(V, powerup_mutate, dt, field._total_time + dt, broken_asteroids, field._static_asts, dynamic_impulses, collided_states1, collided_states2, fb_states, newMissiles, missiles, heap_dyn, heap_sta);
            Ship.State[] ships_next = moved.Item2;
            FSharpOption<Missile.State>[] missiles_next = moved.Item6;
            Powerup.State[] powerups_next = moved.Item3;
            Missile.State[] field_missiles_next = moved.Item5;
            Fireball.State[] fireballs_next = moved.Item4;
            AsteroidArrays asteroids_next = moved.Item1;
            // Each ship's camera shakes from its total impulse this frame and the health it lost.
            Camera.CameraState[] cameras_next = ArrayModule.MapIndexed<Ship.State, Camera.CameraState>(new Field.UpdateCamera(dt, field, ship_impulses2, field_hitsArr), ships_next);
            timers[3].Stop();
            timers[4].Start();
            // The dynamic partition is rebuilt every frame from the moved asteroids, while the
            // static partition is carried over unchanged.
            Root asts_part = partition.Invoke(asteroids_next);

            Tuple<Util.Timer, float> countdown_and_period;
            Util.Timer missile_countdown = field._missile_countdown;
            // While the countdown is positive it ticks down with dt. Once it has run out, a new
            // countdown starts with the period scaled by missile_period_k; period 30 and k 0.9
            // give a new period and countdown of 27. createMissiles saw the run-out countdown
            // earlier in this same frame.
            if (missile_countdown.item > 0f)
            {
                countdown_and_period = new Tuple<Util.Timer, float>(Util.updateTimer(dt, field._missile_countdown), field._missile_period);
            }
            else
            {
                float new_missile_period = field._missile_period * missile_period_k;
                countdown_and_period = new Tuple<Util.Timer, float>(Util.Timer.NewTimer(new_missile_period), new_missile_period);
            }
            float new_period = countdown_and_period.Item2;
            Util.Timer new_countdown = countdown_and_period.Item1;
            // Shock levels fall by 0.33 per second of dt and rise by the health each ship lost
            // this frame.
            float[] updatedShockLevels = ArrayModule.MapIndexed<float, float>(new Field.UpdateShock(dt, field_hitsArr), field._shock_levels);
            timers[4].Stop();

            Field.checkPrintProf(dt);

            // total_time grows by dt. The static asteroids, collision response and field size
            // carry over unchanged.
            return new Field.State(asteroids_next, asts_part, field._static_asts, field._static_asts_part, ships_next, missiles_next, fireballs_next, powerups_next, field_missiles_next, new_countdown, new_period, field._collision_response, field._field_size, cameras_next, updatedShockLevels, field._total_time + dt);
        }
        /// <summary>
        /// Returns the ship missiles fired at ship self, in ship order. Map2 pairs slot j with ship
        /// j, so missiles and ships must have the same length. Slot j is kept when it holds a
        /// missile and ship j's trigger is Fired with target self.
        /// </summary>
        public static Missile.State[] getThreateningMissiles(int self, FSharpOption<Missile.State>[] missiles, Ship.State[] ships)
        {
            return ArrayModule.Choose<FSharpOption<Missile.State>, Missile.State>(new Field.KeepMissile(), ArrayModule.Map2<FSharpOption<Missile.State>, Ship.State, FSharpOption<Missile.State>>(new Field.ThreatFor(self), missiles, ships));
        }
        /// <summary>
        /// Complete simulation state for one frame. newField builds the first one and update builds
        /// each next one. Fields are set only in the constructor and are read through the
        /// properties.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class State
        {
            /// <summary>
            /// Dynamic asteroids, including the rank_color palette.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal AsteroidArrays _asteroids;
            /// <summary>
            /// Partition of the dynamic asteroids, rebuilt by every update.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Root _asts_part;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal AsteroidArrays _static_asts;
            /// <summary>
            /// Partition of the static asteroids, built once in newField and carried over by
            /// update.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Root _static_asts_part;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Ship.State[] _ships;
            /// <summary>
            /// One slot per ship for that ship's own missile. A slot is empty when the ship has
            /// none in flight.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<Missile.State>[] _ship_missiles;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Fireball.State[] _fireballs;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Powerup.State[] _powerups;
            /// <summary>
            /// Field missiles, such as pebbles. Each update steers them toward the nearest ship.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Missile.State[] _missiles;
            /// <summary>
            /// Counts down to the next pebble. update restarts it once it reaches 0 or below.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Util.Timer _missile_countdown;
            /// <summary>
            /// Length of the next countdown. update multiplies it by missile_period_k each time the
            /// countdown runs out.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal float _missile_period;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal float _collision_response;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal float _field_size;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Camera.CameraState[] _cameras;
            /// <summary>
            /// Shock level per ship, never below 0.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal float[] _shock_levels;
            /// <summary>
            /// Sum of dt over all updates so far.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal float _total_time;
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public AsteroidArrays asteroids
            {
                get
                {
                    return this._asteroids;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public Root asts_part
            {
                get
                {
                    return this._asts_part;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public AsteroidArrays static_asts
            {
                get
                {
                    return this._static_asts;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public Root static_asts_part
            {
                get
                {
                    return this._static_asts_part;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public Ship.State[] ships
            {
                get
                {
                    return this._ships;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public FSharpOption<Missile.State>[] ship_missiles
            {
                get
                {
                    return this._ship_missiles;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 6)]
            public Fireball.State[] fireballs
            {
                get
                {
                    return this._fireballs;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 7)]
            public Powerup.State[] powerups
            {
                get
                {
                    return this._powerups;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 8)]
            public Missile.State[] missiles
            {
                get
                {
                    return this._missiles;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 9)]
            public Util.Timer missile_countdown
            {
                get
                {
                    return this._missile_countdown;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 10)]
            public float missile_period
            {
                get
                {
                    return this._missile_period;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 11)]
            public float collision_response
            {
                get
                {
                    return this._collision_response;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 12)]
            public float field_size
            {
                get
                {
                    return this._field_size;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 13)]
            public Camera.CameraState[] cameras
            {
                get
                {
                    return this._cameras;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 14)]
            public float[] shock_levels
            {
                get
                {
                    return this._shock_levels;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 15)]
            public float total_time
            {
                get
                {
                    return this._total_time;
                }
            }
            public State(AsteroidArrays asteroids, Root asts_part, AsteroidArrays static_asts, Root static_asts_part, Ship.State[] ships, FSharpOption<Missile.State>[] ship_missiles, Fireball.State[] fireballs, Powerup.State[] powerups, Missile.State[] missiles, Util.Timer missile_countdown, float missile_period, float collision_response, float field_size, Camera.CameraState[] cameras, float[] shock_levels, float total_time)
            {
                this._asteroids = asteroids;
                this._asts_part = asts_part;
                this._static_asts = static_asts;
                this._static_asts_part = static_asts_part;
                this._ships = ships;
                this._ship_missiles = ship_missiles;
                this._fireballs = fireballs;
                this._powerups = powerups;
                this._missiles = missiles;
                this._missile_countdown = missile_countdown;
                this._missile_period = missile_period;
                this._collision_response = collision_response;
                this._field_size = field_size;
                this._cameras = cameras;
                this._shock_levels = shock_levels;
                this._total_time = total_time;
            }
        }
        /// <summary>
        /// A rank of 0 or more means placed.
        /// </summary>
        [Serializable]
        internal class IsPlaced : FSharpFunc<int, bool>
        {
            internal IsPlaced()
            {
            }
            public override bool Invoke(int x)
            {
                return x >= 0;
            }
        }
        /// <summary>
        /// Keeps the position of an asteroid that is already placed. For an unplaced one it draws
        /// Util.rndVec, scales it by ten times field_size and passes it through WarpCoord.warp with
        /// field_vec.
        /// </summary>
        [Serializable]
        internal class RandomPositionIfUnplaced : OptimizedClosures.FSharpFunc<Vector3, int, Vector3>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public float field_size;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Vector3 field_vec;
            internal RandomPositionIfUnplaced(float field_size, Vector3 field_vec)
            {
                this.field_size = field_size;
                this.field_vec = field_vec;
            }
            public override Vector3 Invoke(Vector3 pos, int rank)
            {
                if (rank >= 0)
                    return pos;
                else
                    return WarpCoord.warp(this.field_vec, 10f * this.field_size * Util.rndVec());
            }
        }
        [Serializable]
        internal class MakeSphere : OptimizedClosures.FSharpFunc<Vector3, float, BoundingSphere>
        {
            internal MakeSphere()
            {
            }
            public override BoundingSphere Invoke(Vector3 pos, float radius)
            {
                return new BoundingSphere(pos, radius);
            }
        }
        /// <summary>
        /// Octree box test against the sphere being placed.
        /// </summary>
        [Serializable]
        internal class BoxTouchesSphere : FSharpFunc<BoundingBox, bool>
        {
            public BoundingSphere bsph;
            internal BoxTouchesSphere(BoundingSphere bsph)
            {
                this.bsph = bsph;
            }
            public override bool Invoke(BoundingBox bbox)
            {
                return bbox.Intersects(this.bsph);
            }
        }
        /// <summary>
        /// Octree item test: whether stored item i's sphere from this pass touches the new sphere.
        /// </summary>
        internal class ItemTouchesSphere : FSharpFunc<int, bool>
        {
            public BoundingSphere[] spheres;
            public BoundingSphere bsph;
            internal ItemTouchesSphere(BoundingSphere[] spheres, BoundingSphere bsph)
            {
                this.spheres = spheres;
                this.bsph = bsph;
            }
            public override bool Invoke(int i)
            {
                return this.spheres[i].Intersects(this.bsph);
            }
        }
        /// <summary>
        /// Used on insertion to decide which octree boxes item i belongs to.
        /// </summary>
        internal class BoxTouchesItem : OptimizedClosures.FSharpFunc<BoundingBox, int, bool>
        {
            public BoundingSphere[] spheres;
            internal BoxTouchesItem(BoundingSphere[] spheres)
            {
                this.spheres = spheres;
            }
            public override bool Invoke(BoundingBox bbox, int i)
            {
                return bbox.Intersects(this.spheres[i]);
            }
        }
        /// <summary>
        /// Placement step for one asteroid within a pass. An asteroid that is already placed
        /// returns its rank unchanged. Any other must first pass checkSelf and then touch no sphere
        /// already in the octree. On success its index goes into the shared octree and this pass's
        /// rank is returned; otherwise the result is -1.
        /// </summary>
        internal class TryInsert : OptimizedClosures.FSharpFunc<int, BoundingSphere, int>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int rank;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<BoundingSphere, bool> checkSelf;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpRef<XNAUtils.Octree.Node<int>> octree;
            public AsteroidArrays asteroids;
            public BoundingSphere[] spheres;
            internal TryInsert(int rank, FSharpFunc<BoundingSphere, bool> checkSelf, FSharpRef<XNAUtils.Octree.Node<int>> octree, AsteroidArrays asteroids, BoundingSphere[] spheres)
            {
                this.rank = rank;
                this.checkSelf = checkSelf;
                this.octree = octree;
                this.asteroids = asteroids;
                this.spheres = spheres;
            }
            public override int Invoke(int i, BoundingSphere bsph)
            {
                // Ranks come from the arrays as they were before this pass, so asteroids placed
                // earlier in the same pass are seen only through the octree.
                int placed_rank = this.asteroids.rank[i];
                if (placed_rank >= 0)
                    return placed_rank;
                if (this.checkSelf.Invoke(bsph))
                {
                    if (!XNAUtils.Octree.checkIntersection<int>(new Field.BoxTouchesSphere(bsph), new Field.ItemTouchesSphere(this.spheres, bsph), this.octree.contents))
                    {
                        // spheres holds this pass's spheres, so the boxes for the new item come
                        // from its new position.
                        this.octree.contents = XNAUtils.Octree.insert<int>(20, 16, new Field.BoxTouchesItem(this.spheres), this.octree.contents, i, 0);
                        return this.rank;
                    }
                    return -1;
                }
                return -1;
            }
        }
        [Serializable]
        internal class ZeroSpeed : FSharpFunc<Unit, Vector3>
        {
            internal ZeroSpeed()
            {
            }
            public override Vector3 Invoke(Unit unitVar0)
            {
                return Vector3.Zero;
            }
        }
        [Serializable]
        internal class ZeroRotSpeed : FSharpFunc<Unit, Vector3>
        {
            internal ZeroRotSpeed()
            {
            }
            public override Vector3 Invoke(Unit unitVar0)
            {
                return Vector3.Zero;
            }
        }
        [Serializable]
        internal class OriginPosition : FSharpFunc<int, Vector3>
        {
            internal OriginPosition()
            {
            }
            public override Vector3 Invoke(int idx)
            {
                return Vector3.Zero;
            }
        }
        /// <summary>
        /// Ship 0 goes to half of field_vec and any other index to the opposite point. With field
        /// size 200 these are (100,100,100) and (-100,-100,-100).
        /// </summary>
        [Serializable]
        internal class TwoShipPositions : FSharpFunc<int, Vector3>
        {
            public Vector3 field_vec;
            internal TwoShipPositions(Vector3 field_vec)
            {
                this.field_vec = field_vec;
            }
            public override Vector3 Invoke(int idx)
            {
                switch (idx)
                {
                    case 0:
                        return 0.5f * this.field_vec;
                    default:
                        return -0.5f * this.field_vec;
                }
            }
        }
        /// <summary>
        /// Indices 0 to 2 each flip the sign of one axis, and index 3 or higher uses all positive
        /// values. With field size 200, ship 0 is at (100,100,-100).
        /// </summary>
        [Serializable]
        internal class FourShipPositions : FSharpFunc<int, Vector3>
        {
            public float field_size;
            internal FourShipPositions(float field_size)
            {
                this.field_size = field_size;
            }
            public override Vector3 Invoke(int idx)
            {
                switch (idx)
                {
                    case 0:
                        return 0.5f * new Vector3(this.field_size, this.field_size, -this.field_size);
                    case 1:
                        return 0.5f * new Vector3(this.field_size, -this.field_size, this.field_size);
                    case 2:
                        return 0.5f * new Vector3(-this.field_size, this.field_size, this.field_size);
                    default:
                        return 0.5f * new Vector3(this.field_size, this.field_size, this.field_size);
                }
            }
        }
        /// <summary>
        /// Creates ship i from its properties and places it where ship_position says for that
        /// index.
        /// </summary>
        [Serializable]
        internal class PlaceShip : OptimizedClosures.FSharpFunc<int, Ship.Properties, Ship.State>
        {
            public FSharpFunc<int, Vector3> ship_position;
            internal PlaceShip(FSharpFunc<int, Vector3> ship_position)
            {
                this.ship_position = ship_position;
            }
            public override Ship.State Invoke(int i, Ship.Properties props)
            {
                Ship.State ship = Ship.newState(props);
                return Ship.setPos(this.ship_position.Invoke(i), ship);
            }
        }
        [Serializable]
        internal class ShipTouches : FSharpFunc<BoundingSphere, bool>
        {
            public BoundingSphere ast_sph;
            internal ShipTouches(BoundingSphere ast_sph)
            {
                this.ast_sph = ast_sph;
            }
            public override bool Invoke(BoundingSphere ship_sph)
            {
                return this.ast_sph.Intersects(ship_sph);
            }
        }
        [Serializable]
        internal class Apart : FSharpFunc<BoundingSphere, bool>
        {
            public BoundingSphere ast1;
            internal Apart(BoundingSphere ast1)
            {
                this.ast1 = ast1;
            }
            public override bool Invoke(BoundingSphere ast2)
            {
                return !this.ast1.Intersects(ast2);
            }
        }
        /// <summary>
        /// Two-argument form of apartFrom: true when the two spheres do not intersect.
        /// </summary>
        [Serializable]
        internal class SpheresApart : OptimizedClosures.FSharpFunc<BoundingSphere, BoundingSphere, bool>
        {
            internal SpheresApart()
            {
            }
            public override bool Invoke(BoundingSphere ast1, BoundingSphere ast2)
            {
                return Field.apartFrom(ast1).Invoke(ast2);
            }
        }
        [Serializable]
        internal class StaticMass : FSharpFunc<Unit, float>
        {
            public Asteroid.Properties static_ast_props;
            /// <summary>
            /// Static asteroid radius is radius times a random factor in [0.5, 1.5).
            /// </summary>
            internal StaticMass(Asteroid.Properties static_ast_props)
            {
                this.static_ast_props = static_ast_props;
            }
            public override float Invoke(Unit unitVar0)
            {
                return this.static_ast_props.mass;
            }
        }
        [Serializable]
        internal class StaticRadius : FSharpFunc<Unit, float>
        {
            public Asteroid.Properties static_ast_props;
            internal StaticRadius(Asteroid.Properties static_ast_props)
            {
                this.static_ast_props = static_ast_props;
            }
            /// <summary>
            /// Example: a base radius of 20 gives radii from 10 up to just under 30.
            /// </summary>
            public override float Invoke(Unit unitVar0)
            {
                return this.static_ast_props.radius * (0.5f + (float)Util.rnd.NextDouble());
            }
        }
        [Serializable]
        internal class StaticColor : FSharpFunc<Unit, Vector3>
        {
            public Vector3 color;
            internal StaticColor(Vector3 color)
            {
                this.color = color;
            }
            public override Vector3 Invoke(Unit unitVar0)
            {
                return this.color;
            }
        }
        /// <summary>
        /// Static placement rule: the sphere must lie wholly inside the field and touch no ship.
        /// </summary>
        internal class StaticPlacementCheck : FSharpFunc<BoundingSphere, bool>
        {
            public float field_size;
            public BoundingSphere[] ships_sph;
            internal StaticPlacementCheck(float field_size, BoundingSphere[] ships_sph)
            {
                this.field_size = field_size;
                this.ships_sph = ships_sph;
            }
            public override bool Invoke(BoundingSphere ast)
            {
                if (Field.insideField(this.field_size, ast))
                    return Field.clearOfShips(this.ships_sph, ast);
                else
                    return false;
            }
        }
        [Serializable]
        internal class DynamicMass : FSharpFunc<Unit, float>
        {
            public Asteroid.Properties asteroid_props;
            internal DynamicMass(Asteroid.Properties asteroid_props)
            {
                this.asteroid_props = asteroid_props;
            }
            public override float Invoke(Unit unitVar0)
            {
                return this.asteroid_props.mass;
            }
        }
        [Serializable]
        internal class DynamicRadius : FSharpFunc<Unit, float>
        {
            public Asteroid.Properties asteroid_props;
            internal DynamicRadius(Asteroid.Properties asteroid_props)
            {
                this.asteroid_props = asteroid_props;
            }
            public override float Invoke(Unit unitVar0)
            {
                return this.asteroid_props.radius;
            }
        }
        [Serializable]
        internal class DynamicColor : FSharpFunc<Unit, Vector3>
        {
            public Vector3 color;
            internal DynamicColor(Vector3 color)
            {
                this.color = color;
            }
            public override Vector3 Invoke(Unit unitVar0)
            {
                return this.color;
            }
        }
        /// <summary>
        /// A random direction from Util.rndVec, scaled by a random fraction in [0, 1) of max_speed.
        /// </summary>
        [Serializable]
        internal class RandomSpeed : FSharpFunc<Unit, Vector3>
        {
            public float max_speed;
            internal RandomSpeed(float max_speed)
            {
                this.max_speed = max_speed;
            }
            public override Vector3 Invoke(Unit unitVar0)
            {
                return (float)Util.rnd.NextDouble() * this.max_speed * Util.rndVec();
            }
        }
        [Serializable]
        internal class RandomRotSpeed : FSharpFunc<Unit, Vector3>
        {
            internal RandomRotSpeed()
            {
            }
            public override Vector3 Invoke(Unit unitVar0)
            {
                return Util.rndRotSpeed(0.7853982f);
            }
        }
        /// <summary>
        /// Dynamic placement rule: the sphere must be inside the field, clear of every ship, and
        /// apart from every static asteroid, found by a scan of all static spheres.
        /// </summary>
        internal class DynamicPlacementCheck : FSharpFunc<BoundingSphere, bool>
        {
            public float field_size;
            public BoundingSphere[] ships_sph;
            public AsteroidArrays static_asts;
            internal DynamicPlacementCheck(float field_size, BoundingSphere[] ships_sph, AsteroidArrays static_asts)
            {
                this.field_size = field_size;
                this.ships_sph = ships_sph;
                this.static_asts = static_asts;
            }
            public override bool Invoke(BoundingSphere ast)
            {
                if (Field.insideField(this.field_size, ast))
                {
                    if (Field.clearOfShips(this.ships_sph, ast))
                        return SeqModule.ForAll<BoundingSphere>(Field.apartFrom(ast), this.static_asts.bsph);
                    else
                        return false;
                }
                else
                    return false;
            }
        }
        /// <summary>
        /// Used to drop FullShield powerups when repair powerups are turned off.
        /// </summary>
        [Serializable]
        internal class NotFullShield : FSharpFunc<Powerup.State, bool>
        {
            internal NotFullShield()
            {
            }
            public override bool Invoke(Powerup.State state)
            {
                return !state.kind.Equals((object)Powerup.Kind.FullShield, LanguagePrimitives.GenericEqualityComparer);
            }
        }
        /// <summary>
        /// Orders integers ascending by their difference.
        /// </summary>
        [Serializable]
        internal class IntCompare : OptimizedClosures.FSharpFunc<int, int, int>
        {
            internal IntCompare()
            {
            }
            public override int Invoke(int x, int y)
            {
                return x - y;
            }
        }
        /// <summary>
        /// Returns the part of partition.items that belongs to one node: count entries starting at
        /// first.
        /// </summary>
        [Serializable]
        internal class NodeItems : FSharpFunc<NodeData, int[]>
        {
            public Root partition;
            internal NodeItems(Root partition)
            {
                this.partition = partition;
            }
            public override int[] Invoke(NodeData data)
            {
                return ArrayModule.GetSubArray<int>(this.partition.items, data.first, data.count);
            }
        }
        /// <summary>
        /// Fold step for impulseFromPartition. It adds collision_fun's result for asteroid idx when
        /// that asteroid's sphere intersects ob_sph, and otherwise passes the sum on unchanged.
        /// </summary>
        [Serializable]
        internal class AccumulateImpulse<a> : OptimizedClosures.FSharpFunc<Vector3, int, Vector3>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<a, FSharpFunc<Vector3, FSharpFunc<Vector3, FSharpFunc<float, Vector3>>>> collision_fun;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public a ob;
            public AsteroidArrays asts;
            public BoundingSphere ob_sph;
            internal AccumulateImpulse(FSharpFunc<a, FSharpFunc<Vector3, FSharpFunc<Vector3, FSharpFunc<float, Vector3>>>> collision_fun, a ob, AsteroidArrays asts, BoundingSphere ob_sph)
            {
                this.collision_fun = collision_fun;
                this.ob = ob;
                this.asts = asts;
                this.ob_sph = ob_sph;
            }
            public override Vector3 Invoke(Vector3 impulses, int idx)
            {
                BoundingSphere ast_sph = this.asts.bsph[idx];
                if (this.ob_sph.Intersects(ast_sph))
                {
                    Vector3 position_b = this.asts.pos[idx];
                    Vector3 velocity_b = this.asts.speed[idx];
                    float mass_b = this.asts.mass[idx];
                    return impulses + FSharpFunc<a, Vector3>.InvokeFast<Vector3, float, Vector3>(this.collision_fun, this.ob, position_b, velocity_b, mass_b);
                }
                else
                    return impulses;
            }
        }
        /// <summary>
        /// Ship-asteroid push through Collision.collide_AS with the combined response.
        /// </summary>
        [Serializable]
        internal class ShipCollision : OptimizedClosures.FSharpFunc<Ship.State, Vector3, Vector3, float, Vector3>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public float response;
            internal ShipCollision(float response)
            {
                this.response = response;
            }
            public override Vector3 Invoke(Ship.State ship, Vector3 pos, Vector3 speed, float mass)
            {
                return Collision.collide_AS(this.response, ship, pos, speed, mass);
            }
        }
        /// <summary>
        /// Hit test for one fireball. It returns Some (code, fireball index), where code is -s-1
        /// for static asteroid s or the plain dynamic index, and None when the fireball hits
        /// nothing. It writes true into fb_hits_static on any static hit and never writes false.
        /// </summary>
        [Serializable]
        internal class FireballAsteroidHit : FSharpFunc<Tuple<int, Fireball.State>, FSharpOption<Tuple<int, int>>>
        {
            public float dt;
            public AsteroidArrays static_asts;
            public Root static_asts_part;
            public AsteroidArrays dynamic_asts;
            public Root dynamic_asts_part;
            public FSharpRef<bool> fb_hits_static;
            internal FireballAsteroidHit(float dt, AsteroidArrays static_asts, Root static_asts_part, AsteroidArrays dynamic_asts, Root dynamic_asts_part, FSharpRef<bool> fb_hits_static)
            {
                this.dt = dt;
                this.static_asts = static_asts;
                this.static_asts_part = static_asts_part;
                this.dynamic_asts = dynamic_asts;
                this.dynamic_asts_part = dynamic_asts_part;
                this.fb_hits_static = fb_hits_static;
            }
            public override FSharpOption<Tuple<int, int>> Invoke(Tuple<int, Fireball.State> indexed_fireball)
            {
                int fb_idx = indexed_fireball.Item1;
                Fireball.State fb = indexed_fireball.Item2;
                FSharpOption<int> static_hit = Fireball.findHitAsteroid(this.dt, this.static_asts, this.static_asts_part, fb);
                if (static_hit != null)
                {
                    int static_idx = static_hit.Value;
                    this.fb_hits_static.contents = true;
                    return FSharpOption<Tuple<int, int>>.Some(new Tuple<int, int>(-static_idx - 1, fb_idx));
                }
                FSharpOption<int> dynamic_hit = Fireball.findHitAsteroid(this.dt, this.dynamic_asts, this.dynamic_asts_part, fb);
                if (dynamic_hit != null)
                {
                    int dynamic_idx = dynamic_hit.Value;
                    return FSharpOption<Tuple<int, int>>.Some(new Tuple<int, int>(dynamic_idx, fb_idx));
                }
                return null;
            }
        }
        [Serializable]
        internal class IndexFireball : OptimizedClosures.FSharpFunc<int, Fireball.State, Tuple<int, Fireball.State>>
        {
            internal IndexFireball()
            {
            }
            public override Tuple<int, Fireball.State> Invoke(int i, Fireball.State fb)
            {
                return new Tuple<int, Fireball.State>(i, fb);
            }
        }
        /// <summary>
        /// Keeps non-negative codes, which are dynamic asteroid hits.
        /// </summary>
        [Serializable]
        internal class IsDynamicHit : FSharpFunc<int, bool>
        {
            internal IsDynamicHit()
            {
            }
            public override bool Invoke(int x)
            {
                return x >= 0;
            }
        }
        [Serializable]
        internal class PowerupCollision : OptimizedClosures.FSharpFunc<Powerup.State, Vector3, Vector3, float, Vector3>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public float powerup_response;
            internal PowerupCollision(float powerup_response)
            {
                this.powerup_response = powerup_response;
            }
            public override Vector3 Invoke(Powerup.State pwr, Vector3 pos, Vector3 speed, float mass)
            {
                return Collision.collide_AP(this.powerup_response, pwr, pos, speed, mass);
            }
        }
        [Serializable]
        internal class KeepCaught : FSharpFunc<FSharpOption<int>, FSharpOption<int>>
        {
            internal KeepCaught()
            {
            }
            public override FSharpOption<int> Invoke(FSharpOption<int> x)
            {
                return x;
            }
        }
        /// <summary>
        /// A powerup counts as reached when it is visible and checkCollision_Spheres reports
        /// contact with a sphere three times the ship's radius.
        /// </summary>
        [Serializable]
        internal class PowerupInReach : OptimizedClosures.FSharpFunc<int, Powerup.State, FSharpOption<int>>
        {
            public Ship.State ship;
            internal PowerupInReach(Ship.State ship)
            {
                this.ship = ship;
            }
            public override FSharpOption<int> Invoke(int i, Powerup.State pwr)
            {
                if (!pwr.hidden)
                {
                    if (Util.checkCollision_Spheres(this.ship.physx.pos, this.ship.props.radius * 3f, this.ship.physx.speed, pwr.physx.pos, pwr.radius, pwr.physx.speed))
                        return FSharpOption<int>.Some(i);
                    else
                        return null;
                }
                else
                    return null;
            }
        }
        /// <summary>
        /// Missile-asteroid test with response 1. missileHit only checks whether the result is
        /// non-zero.
        /// </summary>
        [Serializable]
        internal class MissileCollision : OptimizedClosures.FSharpFunc<Ship.State, Vector3, Vector3, float, Vector3>
        {
            internal MissileCollision()
            {
            }
            public override Vector3 Invoke(Ship.State ship, Vector3 pos, Vector3 speed, float mass)
            {
                return Collision.collide_AS(1f, ship, pos, speed, mass);
            }
        }
        /// <summary>
        /// True when fireball fb overlaps the missile now, by warped distance, or will enter the
        /// missile's sphere along its velocity within dt.
        /// </summary>
        [Serializable]
        internal class FireballHitsMissile : FSharpFunc<Fireball.State, bool>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Vector3 V;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public float dt;
            public Missile.State m;
            public BoundingSphere sph;
            internal FireballHitsMissile(Vector3 V, float dt, Missile.State m, BoundingSphere sph)
            {
                this.V = V;
                this.dt = dt;
                this.m = m;
                this.sph = sph;
            }
            public override bool Invoke(Fireball.State fb)
            {
                float dist_sq = WarpCoord.distSq(this.V, this.m.ship.physx.pos, fb.pos);
                float radii = this.m.ship.props.radius + fb.radius;
                if (dist_sq < radii * radii)
                    return true;
                float speed = fb.speed.Length();
                Vector3 direction = fb.speed / speed;
                // reach is how far the fireball travels this frame. Speed 50 and dt 0.02 give 1,
                // so a sphere entered within 1 unit ahead counts as a hit.
                float reach = speed * this.dt;
                Ray ray = new Ray(fb.pos, direction);

                FSharpOption<float> hit = Util.toFSharpOption<float>(ray.Intersects(this.sph));
                if (hit != null)
                {
                    float hit_dist = hit.Value;
                    return hit_dist <= reach;
                }
                else
                    return false;
            }
        }
        /// <summary>
        /// Adapter that lets MapIndexed call missileHit with each missile's index.
        /// </summary>
        internal class CheckMissile : OptimizedClosures.FSharpFunc<int, Missile.State, FSharpOption<int>>
        {
            public Vector3 V;
            public float dt;
            public AsteroidArrays static_asts;
            public Root static_asts_part;
            public AsteroidArrays dynamic_asts;
            public Root dynamic_asts_part;
            public Fireball.State[] fireballs;
            internal CheckMissile(Vector3 V, float dt, AsteroidArrays static_asts, Root static_asts_part, AsteroidArrays dynamic_asts, Root dynamic_asts_part, Fireball.State[] fireballs)
            {
                this.V = V;
                this.dt = dt;
                this.static_asts = static_asts;
                this.static_asts_part = static_asts_part;
                this.dynamic_asts = dynamic_asts;
                this.dynamic_asts_part = dynamic_asts_part;
                this.fireballs = fireballs;
            }
            public override FSharpOption<int> Invoke(int i, Missile.State m)
            {
                return Field.missileHit(this.V, this.dt, this.static_asts_part, this.static_asts, this.dynamic_asts_part, this.dynamic_asts, this.fireballs, i, m);
            }
        }
        /// <summary>
        /// Identity used with Choose to keep only the Some results.
        /// </summary>
        [Serializable]
        internal class KeepHit : FSharpFunc<FSharpOption<int>, FSharpOption<int>>
        {
            internal KeepHit()
            {
            }
            public override FSharpOption<int> Invoke(FSharpOption<int> x)
            {
                return x;
            }
        }
        [Serializable]
        internal class KeepShipMissileHit : FSharpFunc<FSharpOption<int>, FSharpOption<int>>
        {
            internal KeepShipMissileHit()
            {
            }
            public override FSharpOption<int> Invoke(FSharpOption<int> x)
            {
                return x;
            }
        }
        /// <summary>
        /// Same test for ship-missile slots. Empty slots return None.
        /// </summary>
        internal class CheckShipMissile : OptimizedClosures.FSharpFunc<int, FSharpOption<Missile.State>, FSharpOption<int>>
        {
            public Vector3 V;
            public float dt;
            public AsteroidArrays static_asts;
            public Root static_asts_part;
            public AsteroidArrays dynamic_asts;
            public Root dynamic_asts_part;
            public Fireball.State[] fireballs;
            internal CheckShipMissile(Vector3 V, float dt, AsteroidArrays static_asts, Root static_asts_part, AsteroidArrays dynamic_asts, Root dynamic_asts_part, Fireball.State[] fireballs)
            {
                this.V = V;
                this.dt = dt;
                this.static_asts = static_asts;
                this.static_asts_part = static_asts_part;
                this.dynamic_asts = dynamic_asts;
                this.dynamic_asts_part = dynamic_asts_part;
                this.fireballs = fireballs;
            }
            public override FSharpOption<int> Invoke(int i, FSharpOption<Missile.State> m)
            {
                if (m != null)
                    return Field.missileHit(this.V, this.dt, this.static_asts_part, this.static_asts, this.dynamic_asts_part, this.dynamic_asts, this.fireballs, i, m.Value);
                else
                    return null;
            }
        }
        internal class LaserMissileHits : OptimizedClosures.FSharpFunc<int[], Ship.State, int[]>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Vector3 V;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public AsteroidArrays static_asts;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public AsteroidArrays dynamic_asts;
            public Missile.State[] missiles;
            internal LaserMissileHits(Vector3 V, AsteroidArrays static_asts, AsteroidArrays dynamic_asts, Missile.State[] missiles)
            {
                this.V = V;
                this.static_asts = static_asts;
                this.dynamic_asts = dynamic_asts;
                this.missiles = missiles;
            }
            /// <summary>
            /// Only ships with laser_on set fire a laser. A missile it hits is added to the list of
            /// exploded missiles.
            /// </summary>
            public override int[] Invoke(int[] collided_missiles, Ship.State ship)
            {
                if (ship.laser_on)
                {
                    switch (Laser.getHit(this.V, this.static_asts, this.dynamic_asts, this.missiles, ship.physx.pos, ship.direction))
                    {
                        case Laser.LaserHit.Missile hit:
                            int missile = hit.item;
                            return Field.appendTo<int>(missile, collided_missiles);
                        default:
                            return collided_missiles;
                    }
                }
                else
                {
                    return collided_missiles;
                }
            }
        }
        [Serializable]
        internal partial class Cooldown : OptimizedClosures.FSharpFunc<float, float, float>
        {
            public float dt;
            internal Cooldown(float dt)
            {
                this.dt = dt;
            }
            /// <summary>
            /// An asteroid loses heat at its own rate, down to 0.
            /// </summary>
            public override float Invoke(float heat_level, float heat_rate)
            {
                // Example: level 0.5, rate 2 and dt 0.1 give 0.3. A level too low to cover the
                // loss stops at 0.
                return Math.Max(0f, heat_level - this.dt * heat_rate);
            }
        }
        /// <summary>
        /// Applies impulses[i] to ship i through ApplyCenterImpulse and copies all other state.
        /// </summary>
        internal class PushShip : OptimizedClosures.FSharpFunc<int, Ship.State, Ship.State>
        {
            public Vector3[] impulses;
            internal PushShip(Vector3[] impulses)
            {
                this.impulses = impulses;
            }
            public override Ship.State Invoke(int i, Ship.State ship)
            {
                return new Ship.State(ship.props, ship.physx.ApplyCenterImpulse(this.impulses[i]), ship.jet_forward, ship.jet_right, ship.jet_up, ship.pulling, ship.rolling, ship.turning, ship.direction, ship.up, ship.right, ship.shooting, ship.laser_on, ship.shooting_cooldown, ship.health, ship.fast_fireballs_ammo, ship.fast_cooldown_ammo, ship.multiple_fire_ammo, ship.large_fire_ammo, ship.missile_ammo, ship.missile_trigger, ship.fire_depressed, ship.laser_time, ship.afterburner);
            }
        }
        /// <summary>
        /// A zero impulse returns the same instance. Otherwise only the physics state changes.
        /// </summary>
        internal class PushPowerup : OptimizedClosures.FSharpFunc<int, Powerup.State, Powerup.State>
        {
            public Vector3[] pwr_imps;
            internal PushPowerup(Vector3[] pwr_imps)
            {
                this.pwr_imps = pwr_imps;
            }
            public override Powerup.State Invoke(int i, Powerup.State pwr)
            {
                Vector3 impulse = this.pwr_imps[i];
                if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Vector3>(impulse, Vector3.Zero))
                    return pwr;
                HeavyObject.State pushed_physx = pwr.physx.ApplyCenterImpulse(impulse);
                FSharpOption<HeavyObject.State> maybeHO = FSharpOption<HeavyObject.State>.Some(pushed_physx);
                FSharpOption<float> maybeAge = null;
                FSharpOption<float> maybeRadius = null;
                FSharpOption<bool> maybeHidden = null;
                return new Powerup.State(Operators.DefaultArg<HeavyObject.State>(maybeHO, pwr.physx), Operators.DefaultArg<float>(maybeAge, pwr.age), pwr.kind, Operators.DefaultArg<float>(maybeRadius, pwr.radius), Operators.DefaultArg<bool>(maybeHidden, pwr.hidden));
            }
        }
        /// <summary>
        /// Fold step for applyMissileDamage: one missile blasts every ship.
        /// </summary>
        [Serializable]
        internal class MissileBlast : OptimizedClosures.FSharpFunc<Tuple<Ship.State, Vector3>[], Missile.State, Tuple<Ship.State, Vector3>[]>
        {
            public Vector3 V;
            internal MissileBlast(Vector3 V)
            {
                this.V = V;
            }
            public override Tuple<Ship.State, Vector3>[] Invoke(Tuple<Ship.State, Vector3>[] ships_and_impulses, Missile.State m)
            {
                // Only detonated missiles, those with is_detonating set, push ships.
                if (m.is_detonating)
                {
                    int length = ships_and_impulses.Length;
                    // Builds a new array, so the array from the previous fold step stays as it
                    // was.
                    Tuple<Ship.State, Vector3>[] blasted = new Tuple<Ship.State, Vector3>[length];
                    int i = 0;
                    int last = length - 1;
                    if (last >= i)
                    {
                        do
                        {
                            Tuple<Ship.State, Vector3> ship_and_impulse = ships_and_impulses[i];
                            blasted[i] = Field.blastShip(this.V, m, ship_and_impulse.Item1, ship_and_impulse.Item2);
                            ++i;
                        }
                        while (i != last + 1);
                    }
                    return blasted;
                }
                else
                    return ships_and_impulses;
            }
        }
        [Serializable]
        internal partial class MissileActive : FSharpFunc<Missile.State, bool>
        {
            internal MissileActive()
            {
            }
            /// <summary>
            /// A detonating missile is dropped in the same update in which it blasted the ships.
            /// </summary>
            public override bool Invoke(Missile.State m)
            {
                return !m.is_detonating;
            }
        }
        [Serializable]
        internal partial class FireballActive : FSharpFunc<Fireball.State, bool>
        {
            internal FireballActive()
            {
            }
            /// <summary>
            /// Fireballs with no lifetime left are dropped. A lifetime of exactly 0 counts as
            /// expired.
            /// </summary>
            public override bool Invoke(Fireball.State fb)
            {
                return fb.life_time_left > 0f;
            }
        }
        /// <summary>
        /// Fires for ship i into the shared output list; the index becomes the owner of each new
        /// fireball.
        /// </summary>
        [Serializable]
        internal class ShipFire : OptimizedClosures.FSharpFunc<int, Ship.State, Unit>
        {
            public List<Fireball.State> fireballs_out;
            internal ShipFire(List<Fireball.State> fireballs_out)
            {
                this.fireballs_out = fireballs_out;
            }
            public override Unit Invoke(int i, Ship.State ship)
            {
                // A shooting ship fires once its cooldown has run out.
                if (ship.shooting && ship.shooting_cooldown <= 0f)
                {
                    Field.fireFrom(this.fireballs_out, i, ship, (Unit)null);
                    return null;
                }
                else
                    return (Unit)null;
            }
        }
        /// <summary>
        /// Fold step that applies the kind of powerup i to the ship.
        /// </summary>
        internal class ApplyPowerup : OptimizedClosures.FSharpFunc<Ship.State, int, Ship.State>
        {
            public Powerup.State[] powerups;
            internal ApplyPowerup(Powerup.State[] powerups)
            {
                this.powerups = powerups;
            }
            public override Ship.State Invoke(Ship.State state, int i)
            {
                return Ship.applyPowerup(this.powerups[i].kind, state, null);
            }
        }
        /// <summary>
        /// For an asteroid flagged as having crossed the field edge, recomputes its milestones from
        /// its new position and velocity at time t0. The excluded variant runs against the dynamic
        /// arrays in heap_dyn, then the included variant runs against the static asteroids in
        /// heap_sta.
        /// </summary>
        internal class RequeueWarped : OptimizedClosures.FSharpFunc<int, bool, Unit>
        {
            public float t0;
            public AsteroidArrays static_asts;
            public Talvafen.Heap.HeapData<CollisionMilestone> heap_dyn;
            public Talvafen.Heap.HeapData<CollisionMilestone> heap_sta;
            public Vector3[] pos;
            public AsteroidArrays asts;
            internal RequeueWarped(float t0, AsteroidArrays static_asts, Talvafen.Heap.HeapData<CollisionMilestone> heap_dyn, Talvafen.Heap.HeapData<CollisionMilestone> heap_sta, Vector3[] pos, AsteroidArrays asts)
            {
                this.t0 = t0;
                this.static_asts = static_asts;
                this.heap_dyn = heap_dyn;
                this.heap_sta = heap_sta;
                this.pos = pos;
                this.asts = asts;
            }
            public override Unit Invoke(int idx, bool warped)
            {
                if (warped)
                {
                    // pos is the warped position array, the same one that asts holds.
                    Vector3 position = this.pos[idx];
                    Vector3 velocity = this.asts.speed[idx];
                    float r = this.asts.radius[idx];
                    FSharpFunc<Talvafen.Heap.HeapData<CollisionMilestone>, FSharpFunc<AsteroidArrays, FSharpFunc<int, FSharpFunc<Vector3, FSharpFunc<Vector3, FSharpFunc<float, FSharpFunc<float, Unit>>>>>>> update_excluded = Asteroid.updateOneExcludedCollisionHeap;
                    FSharpFunc<float, float>.InvokeFast<Unit>(FSharpFunc<Talvafen.Heap.HeapData<CollisionMilestone>, AsteroidArrays>.InvokeFast<int, Vector3, Vector3, FSharpFunc<float, FSharpFunc<float, Unit>>>(update_excluded, this.heap_dyn, this.asts, idx, position, velocity), r, this.t0);
                    FSharpFunc<Talvafen.Heap.HeapData<CollisionMilestone>, FSharpFunc<AsteroidArrays, FSharpFunc<int, FSharpFunc<Vector3, FSharpFunc<Vector3, FSharpFunc<float, FSharpFunc<float, Unit>>>>>>> update_included = Asteroid.updateOneIncludedCollisionHeap;
                    return FSharpFunc<float, float>.InvokeFast<Unit>(FSharpFunc<Talvafen.Heap.HeapData<CollisionMilestone>, AsteroidArrays>.InvokeFast<int, Vector3, Vector3, FSharpFunc<float, FSharpFunc<float, Unit>>>(update_included, this.heap_sta, this.static_asts, idx, position, velocity), r, this.t0);
                }
                else
                    return (Unit)null;
            }
        }
        [Serializable]
        internal class MissileCommand : OptimizedClosures.FSharpFunc<Missile.State, Missile.Control, Missile.State>
        {
            public float dt;
            internal MissileCommand(float dt)
            {
                this.dt = dt;
            }
            /// <summary>
            /// Forward uses up fuel by the absolute thrust times dt. For example, thrust 0.5 over 0.1
            /// s costs 0.05. Any command other than Steer sets is_detonating, which detonates the missile.
            /// </summary>
            public override Missile.State Invoke(Missile.State m, Missile.Control cmd)
            {
                switch (cmd)
                {
                    case Missile.Control.Steer steer:
                        Ship.Control control = steer.item;
                        Missile.State steered = new Missile.State(m.props, Ship.sendControl(control, m.ship), m.fuel, m.is_detonating);
                        Missile.Properties props = steered.props;
                        Ship.State ship = steered.ship;
                        float fuel;
                        switch (control)
                        {
                            case Ship.Control.Forward forward:
                                fuel = steered.fuel - Math.Abs(forward.item) * this.dt;
                                break;
                            default:
                                fuel = steered.fuel;
                                break;
                        }
                        return new Missile.State(props, ship, fuel, steered.is_detonating);
                    default:
                        return new Missile.State(m.props, m.ship, m.fuel, true);
                }
            }
        }
        /// <summary>
        /// Maps a static asteroid index to its sphere, for the autopilot's obstacle list.
        /// </summary>
        [Serializable]
        internal class StaticSphere : FSharpFunc<int, BoundingSphere>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public AsteroidArrays static_asts;
            internal StaticSphere(AsteroidArrays static_asts)
            {
                this.static_asts = static_asts;
            }
            public override BoundingSphere Invoke(int idx)
            {
                return this.static_asts.bsph[idx];
            }
        }
        /// <summary>
        /// Decides each ship's trigger state and missile slot for this frame from the trigger in
        /// ships[i] and the slot's current missile.
        /// </summary>
        internal class ShipMissileTrigger : OptimizedClosures.FSharpFunc<int, FSharpOption<Missile.State>, Tuple<Ship.MissileTriggerState, FSharpOption<Missile.State>>>
        {
            public float dt;
            public Vector3 V;
            public Ship.State[] ships;
            internal ShipMissileTrigger(float dt, Vector3 V, Ship.State[] ships)
            {
                this.dt = dt;
                this.V = V;
                this.ships = ships;
            }
            public override Tuple<Ship.MissileTriggerState, FSharpOption<Missile.State>> Invoke(int i, FSharpOption<Missile.State> maybeMissile)
            {
                Ship.MissileTriggerState trigger = this.ships[i].missile_trigger;
                switch (trigger.Tag)
                {
                    // Ready means no missile in flight, so any slot content is dropped.
                    case Ship.MissileTriggerState.Tags.Ready:
                        return new Tuple<Ship.MissileTriggerState, FSharpOption<Missile.State>>(Ship.MissileTriggerState.Ready, null);
                    // Launching creates the missile now, and the trigger becomes Fired.
                    case Ship.MissileTriggerState.Tags.Launching:
                        int launch_target = ((Ship.MissileTriggerState.Launching)trigger).item;
                        return Field.launchMissile(this.ships, i, launch_target, (Unit)null);
                    case Ship.MissileTriggerState.Tags.Fired:
                        // Fired with an empty slot goes back to Ready.
                        if (maybeMissile == null)
                            return new Tuple<Ship.MissileTriggerState, FSharpOption<Missile.State>>(Ship.MissileTriggerState.Ready, null);
                        int target = ((Ship.MissileTriggerState.Fired)trigger).item;
                        Missile.State m = maybeMissile.Value;
                        // A live missile is steered by the autopilot toward ships[target], with no
                        // obstacles. A detonating one is dropped and the trigger goes back to
                        // Ready.
                        if (!m.is_detonating)
                            return new Tuple<Ship.MissileTriggerState, FSharpOption<Missile.State>>(trigger, FSharpOption<Missile.State>.Some(Field.reactMissile(this.dt, m, Missile.autoPilot(this.V, new BoundingSphere[0], this.ships[target], m))));
                        else
                            return new Tuple<Ship.MissileTriggerState, FSharpOption<Missile.State>>(Ship.MissileTriggerState.Ready, null);
                    // Detonate keeps its state and marks a present missile as detonating, so
                    // update reports it and it blasts in this same frame.
                    case Ship.MissileTriggerState.Tags.Detonate:
                        if (maybeMissile == null)
                            return new Tuple<Ship.MissileTriggerState, FSharpOption<Missile.State>>(Ship.MissileTriggerState.Detonate, null);
                        Missile.State detonated = maybeMissile.Value;
                        Missile.State detonating = new Missile.State(detonated.props, detonated.ship, detonated.fuel, true);
                        return new Tuple<Ship.MissileTriggerState, FSharpOption<Missile.State>>(Ship.MissileTriggerState.Detonate, FSharpOption<Missile.State>.Some(detonating));
                    default:
                        // Any other trigger state is kept, and the slot is emptied.
                        return new Tuple<Ship.MissileTriggerState, FSharpOption<Missile.State>>(trigger, null);
                }
            }
        }
        [Serializable]
        internal class SetTrigger : OptimizedClosures.FSharpFunc<Ship.State, Ship.MissileTriggerState, Ship.State>
        {
            internal SetTrigger()
            {
            }
            public override Ship.State Invoke(Ship.State ship, Ship.MissileTriggerState trigger)
            {
                return new Ship.State(ship.props, ship.physx, ship.jet_forward, ship.jet_right, ship.jet_up, ship.pulling, ship.rolling, ship.turning, ship.direction, ship.up, ship.right, ship.shooting, ship.laser_on, ship.shooting_cooldown, ship.health, ship.fast_fireballs_ammo, ship.fast_cooldown_ammo, ship.multiple_fire_ammo, ship.large_fire_ammo, ship.missile_ammo, trigger, ship.fire_depressed, ship.laser_time, ship.afterburner);
            }
        }
        /// <summary>
        /// Takes the fireball index from a fireball-ship hit.
        /// </summary>
        [Serializable]
        internal class HitFireball : FSharpFunc<Util.Pair<int, Util.Pair<Vector3, Vector3>>, int>
        {
            internal HitFireball()
            {
            }
            public override int Invoke(Util.Pair<int, Util.Pair<Vector3, Vector3>> pair)
            {
                return pair.fst;
            }
        }
        [Serializable]
        internal class IsSome : FSharpFunc<FSharpOption<Missile.State>, bool>
        {
            internal IsSome()
            {
            }
            public override bool Invoke(FSharpOption<Missile.State> option)
            {
                return option != null;
            }
        }
        /// <summary>
        /// Adapter that gives onCollision ship index i and damages ship i with impulse i.
        /// </summary>
        internal class DamageShip : OptimizedClosures.FSharpFunc<int, Ship.State, Tuple<Ship.State, float>>
        {
            public FSharpFunc<int, FSharpFunc<Vector3, FSharpFunc<float, Unit>>> onCollision;
            public Vector3[] ship_impulses;
            internal DamageShip(FSharpFunc<int, FSharpFunc<Vector3, FSharpFunc<float, Unit>>> onCollision, Vector3[] ship_impulses)
            {
                this.onCollision = onCollision;
                this.ship_impulses = ship_impulses;
            }
            public override Tuple<Ship.State, float> Invoke(int i, Ship.State ship)
            {
                return Field.damageShip(this.onCollision.Invoke(i), this.ship_impulses[i], ship);
            }
        }
        [Serializable]
        internal class RespawnCollision : OptimizedClosures.FSharpFunc<Ship.State, Vector3, Vector3, float, Vector3>
        {
            internal RespawnCollision()
            {
            }
            public override Vector3 Invoke(Ship.State ship, Vector3 pos, Vector3 speed, float mass)
            {
                // Every asteroid that the sphere touches counts, however the two move.
                return ship.physx.pos - pos;
            }
        }
        /// <summary>
        /// Only ships the deathmatch reporter lists as respawning are tried, and every other ship
        /// passes through.
        /// </summary>
        [Serializable]
        internal class RespawnShip : OptimizedClosures.FSharpFunc<int, Ship.State, Ship.State>
        {
            public Score.DeathMatchScoring deathmatch_reporter;
            public Field.State field;
            public Vector3 V;
            internal RespawnShip(Score.DeathMatchScoring deathmatch_reporter, Field.State field, Vector3 V)
            {
                this.deathmatch_reporter = deathmatch_reporter;
                this.field = field;
                this.V = V;
            }
            public override Ship.State Invoke(int i, Ship.State ship)
            {
                if (this.deathmatch_reporter.IsRespawning(i))
                    return Field.respawnShip(this.deathmatch_reporter, this.field, this.V, i, ship, (Unit)null);
                else
                    return ship;
            }
        }
        /// <summary>
        /// Heat level 1 or above means the asteroid breaks.
        /// </summary>
        [Serializable]
        internal class Overheated : FSharpFunc<Util.Pair<int, float>, bool>
        {
            internal Overheated()
            {
            }
            public override bool Invoke(Util.Pair<int, float> p)
            {
                return p.snd >= 1f;
            }
        }
        [Serializable]
        internal class IndexHeat : OptimizedClosures.FSharpFunc<int, float, Util.Pair<int, float>>
        {
            internal IndexHeat()
            {
            }
            public override Util.Pair<int, float> Invoke(int i, float ast)
            {
                return new Util.Pair<int, float>(i, ast);
            }
        }
        /// <summary>
        /// Same requeue as RequeueWarped, for a newly created asteroid, but timed at
        /// field._total_time, the start of this frame, rather than at its end.
        /// </summary>
        [Serializable]
        internal class RequeueAsteroid : FSharpFunc<int, Unit>
        {
            public Talvafen.Heap.HeapData<CollisionMilestone> heap_dyn;
            public Talvafen.Heap.HeapData<CollisionMilestone> heap_sta;
            public Field.State field;
            public AsteroidArrays dynamic_asts;
            internal RequeueAsteroid(Talvafen.Heap.HeapData<CollisionMilestone> heap_dyn, Talvafen.Heap.HeapData<CollisionMilestone> heap_sta, Field.State field, AsteroidArrays dynamic_asts)
            {
                this.heap_dyn = heap_dyn;
                this.heap_sta = heap_sta;
                this.field = field;
                this.dynamic_asts = dynamic_asts;
            }
            public override Unit Invoke(int idx)
            {
                Vector3 position = this.dynamic_asts.pos[idx];
                Vector3 velocity = this.dynamic_asts.speed[idx];
                float radius = this.dynamic_asts.radius[idx];
                FSharpFunc<Talvafen.Heap.HeapData<CollisionMilestone>, FSharpFunc<AsteroidArrays, FSharpFunc<int, FSharpFunc<Vector3, FSharpFunc<Vector3, FSharpFunc<float, FSharpFunc<float, Unit>>>>>>> update_excluded = Asteroid.updateOneExcludedCollisionHeap;
                FSharpFunc<float, float>.InvokeFast<Unit>(FSharpFunc<Talvafen.Heap.HeapData<CollisionMilestone>, AsteroidArrays>.InvokeFast<int, Vector3, Vector3, FSharpFunc<float, FSharpFunc<float, Unit>>>(update_excluded, this.heap_dyn, this.dynamic_asts, idx, position, velocity), radius, this.field._total_time);
                FSharpFunc<Talvafen.Heap.HeapData<CollisionMilestone>, FSharpFunc<AsteroidArrays, FSharpFunc<int, FSharpFunc<Vector3, FSharpFunc<Vector3, FSharpFunc<float, FSharpFunc<float, Unit>>>>>>> update_included = Asteroid.updateOneIncludedCollisionHeap;
                return FSharpFunc<float, float>.InvokeFast<Unit>(FSharpFunc<Talvafen.Heap.HeapData<CollisionMilestone>, AsteroidArrays>.InvokeFast<int, Vector3, Vector3, FSharpFunc<float, FSharpFunc<float, Unit>>>(update_included, this.heap_sta, this.field._static_asts, idx, position, velocity), radius, this.field._total_time);
            }
        }
        /// <summary>
        /// Work item handed to breakInBackground. It requeues each new asteroid in list order using
        /// the broken_asteroids arrays.
        /// </summary>
        [Serializable]
        internal class RequeueBroken : FSharpFunc<Unit, Unit>
        {
            public Talvafen.Heap.HeapData<CollisionMilestone> heap_dyn;
            public Talvafen.Heap.HeapData<CollisionMilestone> heap_sta;
            public Field.State field;
            public AsteroidArrays dynamic_asts;
            public FSharpList<int> new_asteroids;
            internal RequeueBroken(Talvafen.Heap.HeapData<CollisionMilestone> heap_dyn, Talvafen.Heap.HeapData<CollisionMilestone> heap_sta, Field.State field, AsteroidArrays dynamic_asts, FSharpList<int> new_asteroids)
            {
                this.heap_dyn = heap_dyn;
                this.heap_sta = heap_sta;
                this.field = field;
                this.dynamic_asts = dynamic_asts;
                this.new_asteroids = new_asteroids;
            }
            public override Unit Invoke(Unit unitVar0)
            {
                ListModule.Iterate<int>(new Field.RequeueAsteroid(this.heap_dyn, this.heap_sta, this.field, this.dynamic_asts), this.new_asteroids);
                return (Unit)null;
            }
        }
        /// <summary>
        /// Health of 0 or more counts as alive, which includes a ship at exactly 0.
        /// </summary>
        [Serializable]
        internal class Alive : FSharpFunc<Ship.State, bool>
        {
            internal Alive()
            {
            }
            public override bool Invoke(Ship.State ship)
            {
                return ship.health >= 0f;
            }
        }
        /// <summary>
        /// Applies to ship i the powerups listed for it, looked up in field._powerups, the array
        /// those indices refer to.
        /// </summary>
        internal class ApplyCaught : OptimizedClosures.FSharpFunc<int, Ship.State, Ship.State>
        {
            public Field.State field;
            public int[][] pwr_caught;
            internal ApplyCaught(Field.State field, int[][] pwr_caught)
            {
                this.field = field;
                this.pwr_caught = pwr_caught;
            }
            public override Ship.State Invoke(int i, Ship.State ship)
            {
                return Field.applyPowerups(this.field._powerups, this.pwr_caught[i], ship);
            }
        }
        /// <summary>
        /// Shortcut for when exactly one powerup was caught.
        /// </summary>
        internal class SingleCaught : FSharpFunc<int, bool>
        {
            public int[] flat_pwr_caught;
            internal SingleCaught(int[] flat_pwr_caught)
            {
                this.flat_pwr_caught = flat_pwr_caught;
            }
            public override bool Invoke(int i)
            {
                return this.flat_pwr_caught[0] == i;
            }
        }
        [Serializable]
        internal class SameIndex : FSharpFunc<int, bool>
        {
            public int i;
            internal SameIndex(int i)
            {
                this.i = i;
            }
            public override bool Invoke(int idx)
            {
                return idx == this.i;
            }
        }
        /// <summary>
        /// Linear scan of the caught list for index i.
        /// </summary>
        internal class AnyCaught : FSharpFunc<int, bool>
        {
            public int[] flat_pwr_caught;
            internal AnyCaught(int[] flat_pwr_caught)
            {
                this.flat_pwr_caught = flat_pwr_caught;
            }
            public override bool Invoke(int i)
            {
                return ArrayModule.Exists<int>(new Field.SameIndex(i), this.flat_pwr_caught);
            }
        }
        /// <summary>
        /// Caught powerups are hidden rather than removed, so powerup indices stay stable. Hidden
        /// ones take no push and cannot be caught again.
        /// </summary>
        [Serializable]
        internal class MarkCaught : OptimizedClosures.FSharpFunc<int, Powerup.State, Powerup.State>
        {
            public FSharpFunc<int, bool> pred_caught;
            internal MarkCaught(FSharpFunc<int, bool> pred_caught)
            {
                this.pred_caught = pred_caught;
            }
            public override Powerup.State Invoke(int i, Powerup.State pwr)
            {
                if (this.pred_caught.Invoke(i))
                {
                    FSharpOption<HeavyObject.State> maybeHO = null;
                    FSharpOption<float> maybeAge = null;
                    FSharpOption<float> maybeRadius = null;
                    FSharpOption<bool> maybeHidden = FSharpOption<bool>.Some(true);
                    return new Powerup.State(Operators.DefaultArg<HeavyObject.State>(maybeHO, pwr.physx), Operators.DefaultArg<float>(maybeAge, pwr.age), pwr.kind, Operators.DefaultArg<float>(maybeRadius, pwr.radius), Operators.DefaultArg<bool>(maybeHidden, pwr.hidden));
                }
                else
                    return pwr;
            }
        }
        /// <summary>
        /// A non-zero impulse this frame starts a new shake from the health lost and the ship's
        /// heading. Otherwise a shake already running advances by dt through its stored step
        /// function, and any other camera state is kept.
        /// </summary>
        internal class UpdateCamera : OptimizedClosures.FSharpFunc<int, Ship.State, Camera.CameraState>
        {
            public float dt;
            public Field.State field;
            public Vector3[] ship_impulses;
            public float[] health_hits;
            internal UpdateCamera(float dt, Field.State field, Vector3[] ship_impulses, float[] health_hits)
            {
                this.dt = dt;
                this.field = field;
                this.ship_impulses = ship_impulses;
                this.health_hits = health_hits;
            }
            public override Camera.CameraState Invoke(int i, Ship.State ship)
            {
                Vector3 impulse = this.ship_impulses[i];
                Camera.CameraState cameraState = this.field._cameras[i];
                float health_hit = this.health_hits[i];
                if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Vector3>(impulse, Vector3.Zero))
                {
                    return Camera.newShakingFunc(health_hit, ship.direction, impulse);
                }
                else
                {
                    switch (cameraState)
                    {
                        case Camera.CameraState.Shaking shaking:
                            FSharpFunc<float, Camera.CameraState> shake_step = shaking.item2;
                            return shake_step.Invoke(this.dt);
                        default:
                            return cameraState;
                    }
                }
            }
        }
        /// <summary>
        /// Example: level 0.5, dt 0.1 and health lost 0.2 give 0.5 - 0.033 + 0.2 = 0.667. With no
        /// hit, a level of 0.02 drops to 0, not below.
        /// </summary>
        internal class UpdateShock : OptimizedClosures.FSharpFunc<int, float, float>
        {
            public float dt;
            public float[] health_hits;
            internal UpdateShock(float dt, float[] health_hits)
            {
                this.dt = dt;
                this.health_hits = health_hits;
            }
            public override float Invoke(int i, float shock_level)
            {
                float new_level = shock_level - this.dt * 0.33f + this.health_hits[i];
                if (new_level < 0f)
                    return 0.0f;
                else
                    return new_level;
            }
        }
        /// <summary>
        /// Identity used with Choose to keep only the filled results.
        /// </summary>
        [Serializable]
        internal class KeepMissile : FSharpFunc<FSharpOption<Missile.State>, FSharpOption<Missile.State>>
        {
            internal KeepMissile()
            {
            }
            public override FSharpOption<Missile.State> Invoke(FSharpOption<Missile.State> x)
            {
                return x;
            }
        }
        /// <summary>
        /// Keeps ship j's missile when ship j's trigger is Fired at self, and returns None
        /// otherwise.
        /// </summary>
        [Serializable]
        internal class ThreatFor : OptimizedClosures.FSharpFunc<FSharpOption<Missile.State>, Ship.State, FSharpOption<Missile.State>>
        {
            public int self;
            internal ThreatFor(int self)
            {
                this.self = self;
            }
            public override FSharpOption<Missile.State> Invoke(FSharpOption<Missile.State> missile, Ship.State ship)
            {
                Ship.MissileTriggerState.Fired fired = ship.missile_trigger as Ship.MissileTriggerState.Fired;
                if (missile != null && fired != null)
                {
                    if (fired.item == this.self)
                        return missile;
                }
                return null;
            }
        }
    }
}
