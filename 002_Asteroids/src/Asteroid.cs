/*
 * Simulates a field of asteroids held as parallel per-slot arrays, where each index across pos,
 * speed, radius, rank and the other arrays is one asteroid and rank -1 marks a free slot.
 * integrate returns a new record for one time step, while breakAsteroid and breakAsteroids mutate
 * the arrays in place: they free a slot and fill free slots with up to eight smaller children, so
 * children only appear where growArrays or earlier breaks left room. mk_partition builds a
 * median-split tree over the live slots, and getBoundingSpheresInSphere walks that tree to gather
 * nearby bounding spheres. The tree reflects positions only as of its build. The
 * update*CollisionHeap functions predict when moving spheres will meet and push time-stamped
 * CollisionMilestone entries into a shared heap, locking the heap around the inserts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Asteroids
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class Asteroid
    {
        /// <summary>
        /// Immutable record of an asteroid kind's radius, mass, heat rate and colour array, with
        /// structural equality and hashing over all four fields. The colors array reference is
        /// stored as passed, so writes to that array through another reference show through colors
        /// and change both equality and hash.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class Properties : IEquatable<Asteroid.Properties>, IStructuralEquatable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal float _radius;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal float _mass;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal float _heat_rate;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Color[] _colors;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public float radius
            {
                get
                {
                    return this._radius;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public float mass
            {
                get
                {
                    return this._mass;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public float heat_rate
            {
                get
                {
                    return this._heat_rate;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public Color[] colors
            {
                get
                {
                    return this._colors;
                }
            }

            /// <summary>
            /// No validation: any float, including NaN or a negative value, and a null colors array
            /// are stored as given.
            /// </summary>
            public Properties(float radius, float mass, float heat_rate, Color[] colors)
            {
                this._radius = radius;
                this._mass = mass;
                this._heat_rate = heat_rate;
                this._colors = colors;
            }

            /// <summary>
            /// Mixes the four field hashes starting from 0, colors first and radius last, each step
            /// as num = c + (h + (num &lt;&lt; 6) + (num &gt;&gt; 2)). The arithmetic wraps on
            /// overflow because C# integer arithmetic is unchecked by default. The comparer is
            /// passed down so that colors hashes by element content, which matches the structural
            /// Equals.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this == null)
                {
                    return 0;
                }
                int num = 0;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Color[]>(comp, this._colors) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this._heat_rate) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this._mass) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this._radius) + ((num << 6) + (num >> 2)));
                return num;
            }

            /// <summary>
            /// Uses the F# generic equality comparer, so the hash follows the contents of colors
            /// rather than the identity of the array.
            /// </summary>
            public override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Comparer-based equality gives false for null or any other type. The three floats use
            /// ==, so a NaN field makes a record unequal even to itself here. colors is compared
            /// element by element through comp.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this == null)
                {
                    return obj == null;
                }
                Asteroid.Properties other = obj as Asteroid.Properties;
                if (other != null)
                {
                    if (this._radius == other._radius)
                    {
                        if (this._mass == other._mass)
                        {
                            if (this._heat_rate == other._heat_rate)
                            {
                                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Color[]>(comp, this._colors, other._colors);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }

            /// <summary>
            /// Typed equality delegates to equalProperties, which gives false for a null argument.
            /// </summary>
            public bool Equals(Asteroid.Properties obj)
            {
                if (this == null)
                {
                    return obj == null;
                }
                return Asteroid.equalProperties(this, obj, null);
            }

            /// <summary>
            /// Only another Properties can be equal; null or any other object gives false.
            /// </summary>
            public override bool Equals(object obj)
            {
                Asteroid.Properties properties = obj as Asteroid.Properties;
                if (properties != null)
                {
                    return this.Equals(properties);
                }
                return false;
            }
        }

        /// <summary>
        /// Structure-of-arrays state for a set of asteroids. Slot i across pos, speed, wspeed,
        /// wpos, bsph, heat_level, mass, radius, rank, model_type, heat_rate and color describes
        /// one asteroid, and every loop in this file takes the slot count from pos.Length. rank -1
        /// marks a free slot and rank &gt;= 0 a live one. rank_color is indexed by rank rather than
        /// by slot. The record's fields cannot be reassigned, but breakAsteroid and spawnChildren
        /// write into the arrays in place.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class AsteroidArrays : IEquatable<Asteroid.AsteroidArrays>, IStructuralEquatable
        {
            /// <summary>
            /// Exclusive upper bound for the random model_type given to new children.
            /// newDefaultArrays sets it to 1, so every child made from such arrays gets model 0.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int _num_asteroid_models;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Vector3[] _pos;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Vector3[] _speed;

            /// <summary>
            /// Angular velocity per slot. integrate turns dt times this vector into a pure
            /// quaternion and applies it to wpos.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Vector3[] _wspeed;

            /// <summary>
            /// Orientation per slot; integrate normalizes each one after every step.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Quaternion[] _wpos;

            /// <summary>
            /// Bounding sphere per slot. integrate rebuilds it from pos and radius, and
            /// spawnChildren sets it directly for new children; getBoundingSpheresInSphere returns
            /// these values.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal BoundingSphere[] _bsph;

            /// <summary>
            /// Set to 0 when a slot is broken and for each new child; nothing in this file raises
            /// it.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal float[] _heat_level;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal float[] _mass;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal float[] _radius;

            /// <summary>
            /// Size class per slot: -1 means free, 0 breaks into nothing, and rank r &gt;= 1 breaks
            /// into up to eight children of rank r - 1.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int[] _rank;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int[] _model_type;

            /// <summary>
            /// Multiplied by 8 for each generation of children.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal float[] _heat_rate;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Vector3[] _color;

            /// <summary>
            /// Colour per rank: a child of rank r - 1 takes rank_color[r - 1] when that index
            /// exists, and otherwise inherits its parent's color.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Vector3[] _rank_color;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public int num_asteroid_models
            {
                get
                {
                    return this._num_asteroid_models;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public Vector3[] pos
            {
                get
                {
                    return this._pos;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public Vector3[] speed
            {
                get
                {
                    return this._speed;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public Vector3[] wspeed
            {
                get
                {
                    return this._wspeed;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public Quaternion[] wpos
            {
                get
                {
                    return this._wpos;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public BoundingSphere[] bsph
            {
                get
                {
                    return this._bsph;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 6)]
            public float[] heat_level
            {
                get
                {
                    return this._heat_level;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 7)]
            public float[] mass
            {
                get
                {
                    return this._mass;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 8)]
            public float[] radius
            {
                get
                {
                    return this._radius;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 9)]
            public int[] rank
            {
                get
                {
                    return this._rank;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 10)]
            public int[] model_type
            {
                get
                {
                    return this._model_type;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 11)]
            public float[] heat_rate
            {
                get
                {
                    return this._heat_rate;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 12)]
            public Vector3[] color
            {
                get
                {
                    return this._color;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 13)]
            public Vector3[] rank_color
            {
                get
                {
                    return this._rank_color;
                }
            }

            /// <summary>
            /// Stores each array reference as given; nothing checks that the per-slot arrays share
            /// one length.
            /// </summary>
            public AsteroidArrays(int num_asteroid_models, Vector3[] pos, Vector3[] speed, Vector3[] wspeed, Quaternion[] wpos, BoundingSphere[] bsph, float[] heat_level, float[] mass, float[] radius, int[] rank, int[] model_type, float[] heat_rate, Vector3[] color, Vector3[] rank_color)
            {
                this._num_asteroid_models = num_asteroid_models;
                this._pos = pos;
                this._speed = speed;
                this._wspeed = wspeed;
                this._wpos = wpos;
                this._bsph = bsph;
                this._heat_level = heat_level;
                this._mass = mass;
                this._radius = radius;
                this._rank = rank;
                this._model_type = model_type;
                this._heat_rate = heat_rate;
                this._color = color;
                this._rank_color = rank_color;
            }

            /// <summary>
            /// Hashes through hashArrays, so comp hashes every array by content.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                return this == null ? 0 : Asteroid.hashArrays(comp, this, null);
            }

            public override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Comparer-based equality checks num_asteroid_models, then pos, speed, wspeed, wpos
            /// and bsph, and the remaining arrays through equalArraysFromHeatLevel, stopping at the
            /// first difference. A null obj or an object of another type gives false.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    Asteroid.AsteroidArrays other = obj as Asteroid.AsteroidArrays;
                    if (other != null)
                    {
                        return this._num_asteroid_models == other._num_asteroid_models && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Vector3[]>(comp, this._pos, other._pos) && (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Vector3[]>(comp, this._speed, other._speed) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Vector3[]>(comp, this._wspeed, other._wspeed)) && (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Quaternion[]>(comp, this._wpos, other._wpos) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<BoundingSphere[]>(comp, this._bsph, other._bsph) && Asteroid.equalArraysFromHeatLevel(this, other, comp, null));
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Typed equality uses F# ER array equality, under which NaN elements equal NaN. The
            /// first four fields are checked here and the rest through equalArraysFromWpos; a null
            /// argument gives false.
            /// </summary>
            public bool Equals(Asteroid.AsteroidArrays obj)
            {
                if (this == null)
                {
                    return obj == null;
                }
                if (obj != null && (this._num_asteroid_models == obj._num_asteroid_models && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Vector3[]>(this._pos, obj._pos) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Vector3[]>(this._speed, obj._speed)))
                {
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Vector3[]>(this._wspeed, obj._wspeed) && Asteroid.equalArraysFromWpos(this, obj, null);
                }
                return false;
            }

            public override bool Equals(object obj)
            {
                Asteroid.AsteroidArrays asteroidArrays = obj as Asteroid.AsteroidArrays;
                if (asteroidArrays != null)
                {
                    return this.Equals(asteroidArrays);
                }
                return false;
            }
        }

        /// <summary>
        /// Compares the three floats with == and colors with ER array equality; a null obj gives
        /// false. Properties.Equals(Properties) relies on it.
        /// </summary>
        internal static bool equalProperties(Asteroid.Properties @this, Asteroid.Properties obj, Unit unitVar)
        {
            return obj != null && @this._radius == obj._radius && @this._mass == obj._mass && @this._heat_rate == obj._heat_rate
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Color[]>(@this._colors, obj._colors);
        }

        /// <summary>
        /// The fields that AsteroidArrays.Equals(object, IEqualityComparer) leaves: heat_level on.
        /// </summary>
        internal static bool equalArraysFromHeatLevel(Asteroid.AsteroidArrays @this, Asteroid.AsteroidArrays other, IEqualityComparer comp, Unit unitVar)
        {
            // Evaluation stops at the first array that differs, in the order heat_level, mass,
            // radius, rank, model_type, heat_rate, color, rank_color.
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float[]>(comp, @this._heat_level, other._heat_level)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float[]>(comp, @this._mass, other._mass)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float[]>(comp, @this._radius, other._radius)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int[]>(comp, @this._rank, other._rank)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int[]>(comp, @this._model_type, other._model_type)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<float[]>(comp, @this._heat_rate, other._heat_rate)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Vector3[]>(comp, @this._color, other._color)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Vector3[]>(comp, @this._rank_color, other._rank_color);
        }

        /// <summary>
        /// The fields that AsteroidArrays.Equals(AsteroidArrays) leaves: wpos on.
        /// </summary>
        internal static bool equalArraysFromWpos(Asteroid.AsteroidArrays @this, Asteroid.AsteroidArrays obj, Unit unitVar)
        {
            // Passes the ER comparer on, so heat_level and the arrays after it follow the same ER
            // semantics as the typed Equals.
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Quaternion[]>(@this._wpos, obj._wpos)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<BoundingSphere[]>(@this._bsph, obj._bsph)
                && Asteroid.equalArraysFromHeatLevel(@this, obj, LanguagePrimitives.GenericEqualityERComparer, null);
        }

        /// <summary>
        /// +1 when the bit of the child number is set, else -1: the eight children take the
        /// eight corners.
        /// </summary>
        internal static float cornerSign(int child, int bit)
        {
            // Example: child 6 is binary 110, so bit 1 gives -1, bit 2 gives +1 and bit 4 gives
            // +1, which is the corner (-1, +1, +1).
            return (child & bit) != 0 ? 1f : -1f;
        }

        /// <summary>
        /// Adds free slots (rank -1) up to num_slots, so that breaking asteroids have room for
        /// their children.
        /// </summary>
        public static Asteroid.AsteroidArrays growArrays(int num_slots, Asteroid.AsteroidArrays arr)
        {
            // When num_slots is no larger than the current length, the same record comes back
            // unchanged and nothing shrinks. Otherwise every per-slot array is copied into a new
            // array of length num_slots, so the result shares no per-slot array with arr.
            int n = arr.pos.Length;
            if (num_slots <= n)
                return arr;
            // Copies the first n elements and leaves the fill value in the rest. Example: n = 3
            // and num_slots = 5 make rank [r0, r1, r2, -1, -1], so slots 3 and 4 become free for
            // findFreeSlot.
            T[] grow<T>(T[] a, T fill)
            {
                T[] b = ArrayModule.Create<T>(num_slots, fill);
                Array.Copy(a, b, n);
                return b;
            }
            // New slots get an identity orientation and zero in every other per-slot array.
            // rank_color is passed on as the same array because it is indexed by rank, not by
            // slot.
            return new Asteroid.AsteroidArrays(arr.num_asteroid_models, grow(arr.pos, Vector3.Zero), grow(arr.speed, Vector3.Zero), grow(arr.wspeed, Vector3.Zero), grow(arr.wpos, Quaternion.Identity), grow(arr.bsph, new BoundingSphere()), grow(arr.heat_level, 0f), grow(arr.mass, 0f), grow(arr.radius, 0f), grow(arr.rank, -1), grow(arr.model_type, 0), grow(arr.heat_rate, 0f), grow(arr.color, Vector3.Zero), arr.rank_color);
        }

        /// <summary>
        /// One step: impulses change the speeds, then positions, orientations and bounding spheres
        /// move on by dt.
        /// </summary>
        public static Asteroid.AsteroidArrays integrate(float dt, FSharpList<Util.Pair<int, Vector3>> impulses, Asteroid.AsteroidArrays arr)
        {
            // speed is copied so the impulses leave the caller's array untouched. Each impulse
            // adds its vector to the slot named by fst, so several impulses on one slot add up,
            // and an index outside the array throws.
            Vector3[] speed = ArrayModule.Copy<Vector3>(arr.speed);
            foreach (Util.Pair<int, Vector3> impulse in impulses)
                speed[impulse.fst] += impulse.snd;
            // Positions move with the speeds after impulses, as pos + dt * speed. Example: pos
            // (0,0,0), post-impulse speed (2,0,0) and dt 0.5 give (1,0,0). Free slots are advanced
            // like live ones, since nothing here checks rank.
            Vector3[] pos = ArrayModule.Map2<Vector3, Vector3, Vector3>(new Asteroid.AdvancePosition(dt), arr.pos, speed);
            // Each angular velocity w becomes the pure quaternion (dt * w, 0), the angular step
            // for this frame.
            Quaternion[] rot = ArrayModule.Map<Vector3, Quaternion>(FSharpFunc<Vector3, Quaternion>.FromConverter(w => new Quaternion(dt * w, 0f)), arr.wspeed);
            Quaternion[] wpos = ArrayModule.Map2<Quaternion, Quaternion, Quaternion>(new Asteroid.AdvanceRotation(), arr.wpos, rot);
            // Spheres are rebuilt from the new positions and the unchanged radii, so queries see
            // this step's positions.
            BoundingSphere[] bsph = ArrayModule.Map2<Vector3, float, BoundingSphere>(new Asteroid.MakeBoundingSphere(), pos, arr.radius);
            // Only pos, speed, wpos and bsph are new arrays. wspeed, heat_level, mass, radius,
            // rank, model_type, heat_rate, color and rank_color are the same arrays as in arr, so
            // breaking asteroids through either record changes both.
            return new Asteroid.AsteroidArrays(arr.num_asteroid_models, pos, speed, arr.wspeed, wpos, bsph, arr.heat_level, arr.mass, arr.radius, arr.rank, arr.model_type, arr.heat_rate, arr.color, arr.rank_color);
        }

        /// <summary>
        /// Uses the same mixing step as Properties, going from rank_color down to pos, and then
        /// adds num_asteroid_models directly as an int. comp hashes each array, so two records with
        /// equal contents hash alike.
        /// </summary>
        internal static int hashArrays(IEqualityComparer comp, Asteroid.AsteroidArrays @this, Unit unitVar)
        {
            int num = 0;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Vector3[]>(comp, @this._rank_color) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Vector3[]>(comp, @this._color) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float[]>(comp, @this._heat_rate) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int[]>(comp, @this._model_type) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int[]>(comp, @this._rank) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float[]>(comp, @this._radius) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float[]>(comp, @this._mass) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float[]>(comp, @this._heat_level) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<BoundingSphere[]>(comp, @this._bsph) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Quaternion[]>(comp, @this._wpos) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Vector3[]>(comp, @this._wspeed) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Vector3[]>(comp, @this._speed) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Vector3[]>(comp, @this._pos) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (@this._num_asteroid_models + ((num << 6) + (num >> 2)));
            return num;
        }

        /// <summary>
        /// Creates num_asteroids free slots. rank is -1, model_type is 0, every other per-slot
        /// value is its zero default, and there is one asteroid model. rank_color is empty, so
        /// children made from these arrays inherit their parent's colour.
        /// </summary>
        public static Asteroid.AsteroidArrays newDefaultArrays(int num_asteroids)
        {
            return new Asteroid.AsteroidArrays(1, ArrayModule.ZeroCreate<Vector3>(num_asteroids), ArrayModule.ZeroCreate<Vector3>(num_asteroids), ArrayModule.ZeroCreate<Vector3>(num_asteroids), ArrayModule.ZeroCreate<Quaternion>(num_asteroids), ArrayModule.ZeroCreate<BoundingSphere>(num_asteroids), ArrayModule.ZeroCreate<float>(num_asteroids), ArrayModule.ZeroCreate<float>(num_asteroids), ArrayModule.ZeroCreate<float>(num_asteroids), ArrayModule.Create<int>(num_asteroids, -1), ArrayModule.Create<int>(num_asteroids, 0), ArrayModule.ZeroCreate<float>(num_asteroids), ArrayModule.ZeroCreate<Vector3>(num_asteroids), new Vector3[0]);
        }

        /// <summary>
        /// F# function object for the Array.map2 in integrate. It returns pos + dt * speed, with dt
        /// captured at construction.
        /// </summary>
        [Serializable]
        internal class AdvancePosition : OptimizedClosures.FSharpFunc<Vector3, Vector3, Vector3>
        {
            public float dt;

            internal AdvancePosition(float dt)
            {
                this.dt = dt;
            }

            public override Vector3 Invoke(Vector3 pos, Vector3 speed)
            {
                return pos + this.dt * speed;
            }
        }

        /// <summary>
        /// One first-order step of quaternion integration: it adds half of rot * wpos to wpos,
        /// where rot is the pure quaternion of dt times the angular velocity, and then normalizes
        /// the result.
        /// </summary>
        [Serializable]
        internal class AdvanceRotation : OptimizedClosures.FSharpFunc<Quaternion, Quaternion, Quaternion>
        {
            internal AdvanceRotation()
            {
            }

            public override Quaternion Invoke(Quaternion wpos, Quaternion rot)
            {
                // Example: wpos identity (0,0,0,1) and rot (0,0,0.2,0) give (0,0,0.1,1) before
                // normalizing and about (0,0,0.0995,0.995) after. Without Normalize the length
                // would drift away from 1 each frame.
                Quaternion quaternion = wpos + Quaternion.Multiply(rot * wpos, 0.5f);
                quaternion.Normalize();
                return quaternion;
            }
        }

        /// <summary>
        /// Pairs each new position with its radius to make the per-slot bounding sphere in
        /// integrate.
        /// </summary>
        [Serializable]
        internal class MakeBoundingSphere : OptimizedClosures.FSharpFunc<Vector3, float, BoundingSphere>
        {
            internal MakeBoundingSphere()
            {
            }

            public override BoundingSphere Invoke(Vector3 pos, float radius)
            {
                return new BoundingSphere(pos, radius);
            }
        }

        /// <summary>
        /// Orders slot indices by the X coordinate of their position, read through getPos on every
        /// comparison; Array.Sort in buildNode uses it. A comparison involving a NaN coordinate
        /// returns 0.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class CompareByX : IComparer<int>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, Vector3> getPos;

            public CompareByX(FSharpFunc<int, Vector3> getPos)
            {
                this.getPos = getPos;
            }

            public int Compare(int x, int y)
            {
                float a = this.getPos.Invoke(x).X;
                float b = this.getPos.Invoke(y).X;
                if (a < b)
                    return -1;
                if (a > b)
                    return 1;
                return 0;
            }
        }

        /// <summary>
        /// Same as CompareByX, on the Y axis.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class CompareByY : IComparer<int>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, Vector3> getPos;

            public CompareByY(FSharpFunc<int, Vector3> getPos)
            {
                this.getPos = getPos;
            }

            public int Compare(int x, int y)
            {
                float a = this.getPos.Invoke(x).Y;
                float b = this.getPos.Invoke(y).Y;
                if (a < b)
                    return -1;
                if (a > b)
                    return 1;
                return 0;
            }
        }

        /// <summary>
        /// Same as CompareByX, on the Z axis.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class CompareByZ : IComparer<int>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, Vector3> getPos;

            public CompareByZ(FSharpFunc<int, Vector3> getPos)
            {
                this.getPos = getPos;
            }

            public int Compare(int x, int y)
            {
                float a = this.getPos.Invoke(x).Z;
                float b = this.getPos.Invoke(y).Z;
                if (a < b)
                    return -1;
                if (a > b)
                    return 1;
                return 0;
            }
        }

        /// <summary>
        /// Reads arrs.pos at call time, so the partition uses the positions held when it is built.
        /// buildPartition receives it as getPos.
        /// </summary>
        [Serializable]
        internal class PositionOf : FSharpFunc<int, Vector3>
        {
            public Asteroid.AsteroidArrays arrs;

            internal PositionOf(Asteroid.AsteroidArrays arrs)
            {
                this.arrs = arrs;
            }

            public override Vector3 Invoke(int idx)
            {
                return this.arrs.pos[idx];
            }
        }

        /// <summary>
        /// Reads arrs.radius at call time; buildNode takes its per-node maximum radius from it.
        /// </summary>
        [Serializable]
        internal class RadiusOf : FSharpFunc<int, float>
        {
            public Asteroid.AsteroidArrays arrs;

            internal RadiusOf(Asteroid.AsteroidArrays arrs)
            {
                this.arrs = arrs;
            }

            public override float Invoke(int idx)
            {
                return this.arrs.radius[idx];
            }
        }

        /// <summary>
        /// Filter predicate in PartitionBuilder that drops the -1 markers IndexIfAlive puts on free
        /// slots.
        /// </summary>
        [Serializable]
        internal class IsValidIndex : FSharpFunc<int, bool>
        {
            internal IsValidIndex()
            {
            }

            public override bool Invoke(int i)
            {
                return i >= 0;
            }
        }

        /// <summary>
        /// Maps slot i and its rank to i when the slot is live and to -1 when it is free.
        /// </summary>
        [Serializable]
        internal class IndexIfAlive : OptimizedClosures.FSharpFunc<int, int, int>
        {
            internal IndexIfAlive()
            {
            }

            public override int Invoke(int i, int rank)
            {
                return rank >= 0 ? i : -1;
            }
        }

        /// <summary>
        /// Function returned by mk_partition. It holds the leaf size limit and the depth cap, and
        /// builds a tree over the live slots of whatever AsteroidArrays it is given.
        /// </summary>
        [Serializable]
        internal class PartitionBuilder : FSharpFunc<Asteroid.AsteroidArrays, SpacePartitioning.Root>
        {
            public int count_limit;

            public int max_depth;

            internal PartitionBuilder(int count_limit, int max_depth)
            {
                this.count_limit = count_limit;
                this.max_depth = max_depth;
            }

            public override SpacePartitioning.Root Invoke(Asteroid.AsteroidArrays arrs)
            {
                // Builds [0 .. n-1], pairs it with rank and keeps the live indices. Example: rank
                // [2, -1, 0] gives [0, -1, 2] and then [0, 2]. Array.map2 throws if rank and pos
                // differ in length. With no slots and count_limit >= 0, the tree is one empty
                // leaf.
                return Asteroid.buildPartition(this.count_limit, this.max_depth, new Asteroid.PositionOf(arrs), new Asteroid.RadiusOf(arrs), ArrayModule.Filter<int>(new Asteroid.IsValidIndex(), ArrayModule.Map2<int, int, int>(new Asteroid.IndexIfAlive(), SeqModule.ToArray<int>(Operators.CreateSequence<int>(Operators.OperatorIntrinsics.RangeInt32(0, 1, arrs.pos.Length - 1))), arrs.rank)));
            }
        }

        [Serializable]
        internal partial class BreakFolder : OptimizedClosures.FSharpFunc<FSharpList<int>, int, FSharpList<int>>
        {
            public Asteroid.AsteroidArrays arr;

            internal BreakFolder(Asteroid.AsteroidArrays arr)
            {
                this.arr = arr;
            }

            /// <summary>
            /// Fold step for breakAsteroids: breaks one index and threads the growing list of child
            /// slots through breakAsteroid.
            /// </summary>
            public override FSharpList<int> Invoke(FSharpList<int> children, int broken)
            {
                return Asteroid.breakAsteroid(broken, children, this.arr);
            }
        }

        /// <summary>
        /// Predicted contact between slot idx1 and slot idx2 at the absolute time stored in time,
        /// which is t0 plus the relative intersection time. It is a value type with structural
        /// equality. CompareTo orders by idx1, then idx2, then time, while the heap inserts in this
        /// file order by time alone.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public struct CollisionMilestone : IEquatable<Asteroid.CollisionMilestone>, IStructuralEquatable, IComparable<Asteroid.CollisionMilestone>, IComparable, IStructuralComparable
        {
            internal int _idx1;

            internal int _idx2;

            internal float _time;

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public int idx1
            {
                get
                {
                    return this._idx1;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public int idx2
            {
                get
                {
                    return this._idx2;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public float time
            {
                get
                {
                    return this._time;
                }
            }

            /// <summary>
            /// Lexicographic order. A NaN time makes all three float tests false and falls through
            /// to the generic comparison.
            /// </summary>
            public int CompareTo(Asteroid.CollisionMilestone obj)
            {
                IComparer comparer = LanguagePrimitives.GenericComparer;
                if (this._idx1 < obj._idx1)
                    return -1;
                if (this._idx1 > obj._idx1)
                    return 1;
                if (this._idx2 < obj._idx2)
                    return -1;
                if (this._idx2 > obj._idx2)
                    return 1;
                if (this._time < obj._time)
                    return -1;
                if (this._time > obj._time)
                    return 1;
                if (this._time == obj._time)
                    return 0;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, this._time, obj._time);
            }

            /// <summary>
            /// Unboxes obj, so null or an object of another type throws instead of comparing.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((Asteroid.CollisionMilestone)obj);
            }

            /// <summary>
            /// Same order as the typed CompareTo, but a NaN time is settled by the given comparer;
            /// null or another type throws on the unboxing cast.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                Asteroid.CollisionMilestone collisionMilestone = (Asteroid.CollisionMilestone)obj;
                if (this._idx1 < collisionMilestone._idx1)
                    return -1;
                if (this._idx1 > collisionMilestone._idx1)
                    return 1;
                if (this._idx2 < collisionMilestone._idx2)
                    return -1;
                if (this._idx2 > collisionMilestone._idx2)
                    return 1;
                if (this._time < collisionMilestone._time)
                    return -1;
                if (this._time > collisionMilestone._time)
                    return 1;
                if (this._time == collisionMilestone._time)
                    return 0;
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, this._time, collisionMilestone._time);
            }

            /// <summary>
            /// Mixes time, idx2 and idx1 in that order, with the same step as the other hashes
            /// here.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this._time) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (this._idx2 + ((num << 6) + (num >> 2)));
                num = -1640531527 + (this._idx1 + ((num << 6) + (num >> 2)));
                return num;
            }

            public override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Gives false for any object that is not a CollisionMilestone. Time is compared with
            /// ==, so a NaN time never matches through this overload.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (!LanguagePrimitives.IntrinsicFunctions.TypeTestGeneric<Asteroid.CollisionMilestone>(obj))
                    return false;
                Asteroid.CollisionMilestone collisionMilestone = (Asteroid.CollisionMilestone)obj;
                if (this._idx1 == collisionMilestone._idx1 && this._idx2 == collisionMilestone._idx2)
                    return this._time == collisionMilestone._time;
                return false;
            }

            public CollisionMilestone(int idx1, int idx2, float time)
            {
                this._idx1 = idx1;
                this._idx2 = idx2;
                this._time = time;
            }

            /// <summary>
            /// True only when cm1 is strictly earlier, so equal times give false in both
            /// directions.
            /// </summary>
            public static bool TimeCompare(Asteroid.CollisionMilestone cm1, Asteroid.CollisionMilestone cm2)
            {
                return cm1._time < cm2._time;
            }

            /// <summary>
            /// Counts two NaN times as equal, so a milestone always equals itself through this
            /// overload.
            /// </summary>
            public bool Equals(Asteroid.CollisionMilestone obj)
            {
                if (this._idx1 == obj._idx1 && this._idx2 == obj._idx2)
                {
                    if (float.IsNaN(this._time) && float.IsNaN(obj._time))
                        return true;
                    return this._time == obj._time;
                }
                return false;
            }

            public override bool Equals(object obj)
            {
                if (!LanguagePrimitives.IntrinsicFunctions.TypeTestGeneric<Asteroid.CollisionMilestone>(obj))
                    return false;
                return this.Equals((Asteroid.CollisionMilestone)obj);
            }
        }

        /// <summary>
        /// Ordering predicate handed to the heap insert: true when the first milestone's time is
        /// earlier. Each other *Order class in this file tests the same condition.
        /// </summary>
        [Serializable]
        internal class CollisionOrder : FSharpFunc<Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone>, bool>
        {
            internal CollisionOrder()
            {
            }

            public override bool Invoke(Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone> tupledArg)
            {
                return tupledArg.Item1._time < tupledArg.Item2._time;
            }
        }

        [Serializable]
        internal class MirroredCollisionOrder : FSharpFunc<Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone>, bool>
        {
            internal MirroredCollisionOrder()
            {
            }

            public override bool Invoke(Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone> tupledArg)
            {
                return tupledArg.Item1._time < tupledArg.Item2._time;
            }
        }

        /// <summary>
        /// Deferred pair insert that updateCollisionHeap runs under the heap lock. It adds (idx1,
        /// idx2, t0 + t) and, when mirrored is set, also (idx2, idx1, t0 + t), so each index
        /// appears first in one entry.
        /// </summary>
        [Serializable]
        internal class InsertCollision : FSharpFunc<Unit, Unit>
        {
            public Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap;

            public int idx1;

            public int idx2;

            public bool mirrored;

            public float t0;

            public float t;

            internal InsertCollision(Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap, int idx1, int idx2, bool mirrored, float t0, float t)
            {
                this.heap = heap;
                this.idx1 = idx1;
                this.idx2 = idx2;
                this.mirrored = mirrored;
                this.t0 = t0;
                this.t = t;
            }

            public override Unit Invoke(Unit unitVar0)
            {
                // t is relative to t0, so the stored time is absolute. Example: t0 = 10 and t =
                // 0.25 store 10.25.
                Talvafen.Heap.insert<Asteroid.CollisionMilestone>(new Asteroid.CollisionOrder(), this.heap, new Asteroid.CollisionMilestone(this.idx1, this.idx2, this.t0 + this.t));
                if (!this.mirrored)
                    return null;
                Talvafen.Heap.insert<Asteroid.CollisionMilestone>(new Asteroid.MirroredCollisionOrder(), this.heap, new Asteroid.CollisionMilestone(this.idx2, this.idx1, this.t0 + this.t));
                return null;
            }
        }

        [Serializable]
        internal class OneCollisionOrder : FSharpFunc<Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone>, bool>
        {
            internal OneCollisionOrder()
            {
            }

            public override bool Invoke(Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone> tupledArg)
            {
                return tupledArg.Item1._time < tupledArg.Item2._time;
            }
        }

        [Serializable]
        internal class MirroredOneCollisionOrder : FSharpFunc<Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone>, bool>
        {
            internal MirroredOneCollisionOrder()
            {
            }

            public override bool Invoke(Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone> tupledArg)
            {
                return tupledArg.Item1._time < tupledArg.Item2._time;
            }
        }

        /// <summary>
        /// Same as InsertCollision, for updateOneCollisionHeap: idx is the probe slot and i is the
        /// slot it meets.
        /// </summary>
        [Serializable]
        internal class InsertOneCollision : FSharpFunc<Unit, Unit>
        {
            public bool mirrored;

            public Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap;

            public int idx;

            public float t0;

            public int i;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public float t;

            internal InsertOneCollision(bool mirrored, Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap, int idx, float t0, int i, float t)
            {
                this.mirrored = mirrored;
                this.heap = heap;
                this.idx = idx;
                this.t0 = t0;
                this.i = i;
                this.t = t;
            }

            public override Unit Invoke(Unit unitVar0)
            {
                Talvafen.Heap.insert<Asteroid.CollisionMilestone>(new Asteroid.OneCollisionOrder(), this.heap, new Asteroid.CollisionMilestone(this.idx, this.i, this.t0 + this.t));
                if (!this.mirrored)
                    return null;
                Talvafen.Heap.insert<Asteroid.CollisionMilestone>(new Asteroid.MirroredOneCollisionOrder(), this.heap, new Asteroid.CollisionMilestone(this.i, this.idx, this.t0 + this.t));
                return null;
            }
        }

        [Serializable]
        internal class ExcludedOrder : FSharpFunc<Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone>, bool>
        {
            internal ExcludedOrder()
            {
            }

            public override bool Invoke(Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone> tupledArg)
            {
                return tupledArg.Item1._time < tupledArg.Item2._time;
            }
        }

        [Serializable]
        internal class MirroredExcludedOrder : FSharpFunc<Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone>, bool>
        {
            internal MirroredExcludedOrder()
            {
            }

            public override bool Invoke(Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone> tupledArg)
            {
                return tupledArg.Item1._time < tupledArg.Item2._time;
            }
        }

        /// <summary>
        /// Curried function behind updateOneExcludedCollisionHeap. Given the heap, the arrays, the
        /// probe index, position and velocity, it captures them in an ExcludedHeapUpdaterBody,
        /// which then takes radius and t0.
        /// </summary>
        [Serializable]
        internal class ExcludedHeapUpdater : OptimizedClosures.FSharpFunc<Talvafen.Heap.HeapData<Asteroid.CollisionMilestone>, Asteroid.AsteroidArrays, int, Vector3, Vector3, FSharpFunc<float, FSharpFunc<float, Unit>>>
        {
            internal ExcludedHeapUpdater()
            {
            }

            public override FSharpFunc<float, FSharpFunc<float, Unit>> Invoke(Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap, Asteroid.AsteroidArrays arr, int idx, Vector3 pos, Vector3 vel)
            {
                return new Asteroid.ExcludedHeapUpdaterBody(this, heap, arr, idx, pos, vel);
            }
        }

        /// <summary>
        /// Tests the captured probe trajectory against every live slot except idx, and inserts both
        /// orders of each hit.
        /// </summary>
        [Serializable]
        internal class ExcludedHeapUpdaterBody : OptimizedClosures.FSharpFunc<float, float, Unit>
        {
            public Asteroid.ExcludedHeapUpdater owner;

            public Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap;

            public Asteroid.AsteroidArrays arr;

            public int idx;

            public Vector3 pos;

            public Vector3 vel;

            [DebuggerNonUserCode]
            internal ExcludedHeapUpdaterBody(Asteroid.ExcludedHeapUpdater owner, Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap, Asteroid.AsteroidArrays arr, int idx, Vector3 pos, Vector3 vel)
            {
                this.owner = owner;
                this.heap = heap;
                this.arr = arr;
                this.idx = idx;
                this.pos = pos;
                this.vel = vel;
            }

            [DebuggerNonUserCode]
            public override Unit Invoke(float radius, float t0)
            {
                Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap = this.heap;
                Asteroid.AsteroidArrays asteroidArrays = this.arr;
                int idx = this.idx;
                Vector3 pos = this.pos;
                Vector3 vel = this.vel;
                // Slot idx is skipped, so a probe that is itself a slot of arr does not meet
                // itself.
                for (int i = 0; i < asteroidArrays.pos.Length; ++i)
                {
                    if (i != idx)
                    {
                        if (asteroidArrays.rank[i] >= 0)
                        {
                            Vector3 pos1 = asteroidArrays.pos[i];
                            Vector3 speed = asteroidArrays.speed[i];
                            float radius1 = asteroidArrays.radius[i];
                            float intersectionTime = TrajectoryCollision.getIntersectionTime(pos, vel, radius, pos1, speed, radius1);
                            // A NaN intersection time means the two trajectories never meet; only
                            // other values become milestones.
                            if (!float.IsNaN(intersectionTime))
                            {
                                // Each pair of inserts is made under the heap's lock, so
                                // concurrent scans sharing one heap do not interleave their
                                // inserts.
                                lock (heap)
                                    Asteroid.insertExcludedPair(heap, idx, t0, i, intersectionTime, null);
                            }
                        }
                    }
                }
                return null;
            }
        }

        [Serializable]
        internal class IncludedOrder : FSharpFunc<Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone>, bool>
        {
            internal IncludedOrder()
            {
            }

            public override bool Invoke(Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone> tupledArg)
            {
                return tupledArg.Item1._time < tupledArg.Item2._time;
            }
        }

        /// <summary>
        /// Same curried shape as ExcludedHeapUpdater, for updateOneIncludedCollisionHeap.
        /// </summary>
        [Serializable]
        internal class IncludedHeapUpdater : OptimizedClosures.FSharpFunc<Talvafen.Heap.HeapData<Asteroid.CollisionMilestone>, Asteroid.AsteroidArrays, int, Vector3, Vector3, FSharpFunc<float, FSharpFunc<float, Unit>>>
        {
            internal IncludedHeapUpdater()
            {
            }

            public override FSharpFunc<float, FSharpFunc<float, Unit>> Invoke(Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap, Asteroid.AsteroidArrays arr, int idx, Vector3 pos, Vector3 vel)
            {
                return new Asteroid.IncludedHeapUpdaterBody(this, heap, arr, idx, pos, vel);
            }
        }

        /// <summary>
        /// Scans every live slot, idx included, and inserts only (idx, i) for each hit, so the
        /// probe index always comes first.
        /// </summary>
        [Serializable]
        internal class IncludedHeapUpdaterBody : OptimizedClosures.FSharpFunc<float, float, Unit>
        {
            public Asteroid.IncludedHeapUpdater owner;

            public Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap;

            public Asteroid.AsteroidArrays arr;

            public int idx;

            public Vector3 pos;

            public Vector3 vel;

            [DebuggerNonUserCode]
            internal IncludedHeapUpdaterBody(Asteroid.IncludedHeapUpdater owner, Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap, Asteroid.AsteroidArrays arr, int idx, Vector3 pos, Vector3 vel)
            {
                this.owner = owner;
                this.heap = heap;
                this.arr = arr;
                this.idx = idx;
                this.pos = pos;
                this.vel = vel;
            }

            [DebuggerNonUserCode]
            public override Unit Invoke(float radius, float t0)
            {
                Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap = this.heap;
                Asteroid.AsteroidArrays asteroidArrays = this.arr;
                int idx = this.idx;
                Vector3 pos = this.pos;
                Vector3 vel = this.vel;
                for (int i = 0; i < asteroidArrays.pos.Length; ++i)
                {
                    if (asteroidArrays.rank[i] >= 0)
                    {
                        Vector3 pos1 = asteroidArrays.pos[i];
                        Vector3 speed = asteroidArrays.speed[i];
                        float radius1 = asteroidArrays.radius[i];
                        float intersectionTime = TrajectoryCollision.getIntersectionTime(pos, vel, radius, pos1, speed, radius1);
                        if (!float.IsNaN(intersectionTime))
                        {
                            lock (heap)
                                Asteroid.insertIncluded(heap, idx, t0, i, intersectionTime, null);
                        }
                    }
                }
                return null;
            }
        }

        [Serializable]
        internal class SelfOrder : FSharpFunc<Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone>, bool>
        {
            internal SelfOrder()
            {
            }

            public override bool Invoke(Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone> tupledArg)
            {
                return tupledArg.Item1._time < tupledArg.Item2._time;
            }
        }

        [Serializable]
        internal class MirroredSelfOrder : FSharpFunc<Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone>, bool>
        {
            internal MirroredSelfOrder()
            {
            }

            public override bool Invoke(Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone> tupledArg)
            {
                return tupledArg.Item1._time < tupledArg.Item2._time;
            }
        }

        [Serializable]
        internal class CrossOrder : FSharpFunc<Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone>, bool>
        {
            internal CrossOrder()
            {
            }

            public override bool Invoke(Tuple<Asteroid.CollisionMilestone, Asteroid.CollisionMilestone> tupledArg)
            {
                return tupledArg.Item1._time < tupledArg.Item2._time;
            }
        }

        /// <summary>
        /// Largest radius among items[first .. first + count - 1], starting from 0, so an empty
        /// range or one with only non-positive radii gives 0. buildNode stores it per node as
        /// padding for queries.
        /// </summary>
        internal static float getMaxRadius(FSharpFunc<int, float> getRadius, int[] items, int first, int count)
        {
            float a = 0.0f;
            int last = first + count - 1;
            for (int index = first; index <= last; ++index)
            {
                float radius = getRadius.Invoke(items[index]);
                if (radius > a)
                    a = radius;
            }
            return a;
        }

        /// <summary>
        /// Recursive median split. A node becomes a leaf when it holds at most count_limit items or
        /// reaches max_depth. Otherwise it sorts its own slice of items in place along the plane's
        /// axis, puts the first half in the lower child and the rest in the upper child, and
        /// records the split coordinate. Children use nextPlane(plane).
        /// </summary>
        internal static SpacePartitioning.Node buildNode(int count_limit, int max_depth, FSharpFunc<int, Vector3> getPos, FSharpFunc<int, float> getRadius, int[] items, IComparer<int> sorterX, IComparer<int> sorterY, IComparer<int> sorterZ, int first_item, int item_count, SpacePartitioning.Plane plane, int depth)
        {
            float maxRadius = Asteroid.getMaxRadius(getRadius, items, first_item, item_count);
            // max_depth bounds the recursion even when count_limit cannot be reached, for example
            // with count_limit 0 and a single item.
            if (item_count <= count_limit || depth >= max_depth)
                return SpacePartitioning.Node.NewLeaf(new SpacePartitioning.NodeData(first_item, item_count, maxRadius));
            switch (plane.Tag)
            {
                case SpacePartitioning.Plane.Tags.PlaneY:
                    // Sorting only the node's own slice keeps each subtree's items contiguous,
                    // which the first and count fields of NodeData rely on.
                    Array.Sort<int>(items, first_item, item_count, sorterY);
                    break;
                case SpacePartitioning.Plane.Tags.PlaneZ:
                    Array.Sort<int>(items, first_item, item_count, sorterZ);
                    break;
                default:
                    Array.Sort<int>(items, first_item, item_count, sorterX);
                    break;
            }
            // Example: first_item 4 and item_count 5 give half 2, so the lower child gets
            // items[4..5], the upper child gets items[6..8], and the split is the coordinate of
            // items[6].
            int half = item_count / 2;
            int index = first_item + half;
            float pos;
            // The split is the coordinate of the first upper item, so lower items lie at or below
            // it and upper items at or above it on this axis.
            switch (plane.Tag)
            {
                case SpacePartitioning.Plane.Tags.PlaneY:
                    pos = getPos.Invoke(items[index]).Y;
                    break;
                case SpacePartitioning.Plane.Tags.PlaneZ:
                    pos = getPos.Invoke(items[index]).Z;
                    break;
                default:
                    pos = getPos.Invoke(items[index]).X;
                    break;
            }
            SpacePartitioning.Plane childPlane = SpacePartitioning.nextPlane(plane);
            SpacePartitioning.Node lower = Asteroid.buildNode(count_limit, max_depth, getPos, getRadius, items, sorterX, sorterY, sorterZ, first_item, half, childPlane, depth + 1);
            SpacePartitioning.Node upper = Asteroid.buildNode(count_limit, max_depth, getPos, getRadius, items, sorterX, sorterY, sorterZ, index, item_count - half, childPlane, depth + 1);
            // The internal node keeps the same range and maximum radius a leaf would, so queries
            // can prune with data.radius across both children.
            return SpacePartitioning.Node.NewInternal(new SpacePartitioning.NodeData(first_item, item_count, maxRadius), plane, pos, lower, upper);
        }

        /// <summary>
        /// Copies items because buildNode sorts in place. The Root keeps that sorted copy, and leaf
        /// ranges index into it. The three comparers are made once and shared by every level.
        /// </summary>
        internal static SpacePartitioning.Root buildPartition(int count_limit, int max_depth, FSharpFunc<int, Vector3> getPos, FSharpFunc<int, float> getRadius, int[] items)
        {
            int[] itemsCopy = ArrayModule.Copy<int>(items);
            IComparer<int> sorterX = new Asteroid.CompareByX(getPos);
            IComparer<int> sorterY = new Asteroid.CompareByY(getPos);
            IComparer<int> sorterZ = new Asteroid.CompareByZ(getPos);
            return new SpacePartitioning.Root(Asteroid.buildNode(count_limit, max_depth, getPos, getRadius, itemsCopy, sorterX, sorterY, sorterZ, 0, itemsCopy.Length, SpacePartitioning.Plane.PlaneX, 0), itemsCopy);
        }

        /// <summary>
        /// Returns a reusable builder. A tree built before integrate or breakAsteroid no longer
        /// matches the arrays, since its order, splits and radii come from the state at build time.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1})]
        public static FSharpFunc<Asteroid.AsteroidArrays, SpacePartitioning.Root> mk_partition(int count_limit, int max_depth)
        {
            return new Asteroid.PartitionBuilder(count_limit, max_depth);
        }

        /// <summary>
        /// Linear scan from idx for the first slot with rank -1; gives -1 when no free slot remains
        /// at or after idx.
        /// </summary>
        internal static int findFreeSlot(Asteroid.AsteroidArrays arr, int idx)
        {
            while (idx < arr.rank.Length)
            {
                if (arr.rank[idx] == -1)
                    return idx;
                idx += 1;
            }
            return -1;
        }

        /// <summary>
        /// Places child numbers child..7 into successive free slots at or after idx1, writing every
        /// per-slot array, and conses each slot onto children, so the latest child is at the head.
        /// If free slots run out, it stops and returns the children made so far. The parent's
        /// values arrive as arguments, so overwriting the parent's slot does not change them.
        /// </summary>
        internal static FSharpList<int> spawnChildren(Asteroid.AsteroidArrays arr, int rank, Vector3 pos0, Vector3 speed0, float radius0, float mass0, Vector3 wspeed0, Quaternion wpos0, Vector3 color0, float heat_rate0, int child, int idx1, FSharpList<int> children)
        {
            while (true)
            {
                // Each search resumes just after the previous child's slot, so one forward pass
                // covers all eight children.
                int childSlot = Asteroid.findFreeSlot(arr, idx1);
                if (childSlot < 0)
                    return children;
                arr.rank[childSlot] = rank - 1;
                Vector3 color;
                // The fallback to color0 covers an empty or short rank_color, such as the one
                // newDefaultArrays makes. breakAsteroid only calls here for rank >= 1, so rank - 1
                // is never negative.
                if (rank < 1 || rank - 1 >= arr.rank_color.Length)
                    color = color0;
                else
                    color = arr.rank_color[rank - 1];
                // Each child is offset by two parent radii from the parent's centre, so the
                // half-radius children start apart from each other and from the parent's old
                // volume. The direction comes from cornerSign applied to the child number, one call per
                // axis.
                Vector3 childOffset = 2f * radius0 * new Vector3(Asteroid.cornerSign(child, 1), Asteroid.cornerSign(child, 2), Asteroid.cornerSign(child, 4));
                // The ejection velocity is a scale in [5, 10) times a per-axis jitter in [0.6,
                // 1.4). The jitter is r * 0.8 + 1 - 0.4 with r in [0, 1), applied to the same
                // per-axis cornerSign term as the offset. For example, r = 0.5 gives 1.0, so that axis
                // keeps its full share.
                Vector3 ejectSpeed = 5f * (1f + (float)Util.rnd.NextDouble()) * new Vector3(((float)Util.rnd.NextDouble() * 0.8f + 1f - 0.8f / 2f) * Asteroid.cornerSign(child, 1), ((float)Util.rnd.NextDouble() * 0.8f + 1f - 0.8f / 2f) * Asteroid.cornerSign(child, 2), ((float)Util.rnd.NextDouble() * 0.8f + 1f - 0.8f / 2f) * Asteroid.cornerSign(child, 4));
                // Example: radius0 = 4 and child 5 (binary 101) give the offset (8, -8, 8) and a
                // child radius of 2.
                Vector3 childPos = pos0 + childOffset;
                // Half the radius and an eighth of the mass keep density unchanged, because volume
                // scales with the cube of the radius and (1/2)^3 = 1/8.
                float childRadius = radius0 / 2f;
                arr.pos[childSlot] = childPos;
                // Children keep the parent's velocity and add their ejection speed, so the group
                // moves on with the parent.
                arr.speed[childSlot] = speed0 + ejectSpeed;
                arr.radius[childSlot] = childRadius;
                arr.bsph[childSlot] = new BoundingSphere(childPos, childRadius);
                arr.mass[childSlot] = mass0 / 8f;
                // Util.rndRotSpeed receives eight times the parent's spin magnitude, and the
                // orientation is copied from the parent.
                arr.wspeed[childSlot] = Util.rndRotSpeed(8f * wspeed0.Length());
                arr.wpos[childSlot] = wpos0;
                arr.color[childSlot] = color;
                arr.heat_level[childSlot] = 0.0f;
                // Heat rate grows eightfold each generation, while heat_level starts at 0.
                arr.heat_rate[childSlot] = heat_rate0 * 8f;
                // Random.Next picks a model in [0, num_asteroid_models).
                arr.model_type[childSlot] = Util.rnd.Next(arr.num_asteroid_models);
                // Child 7 is the last of the eight corners, so the loop ends with it.
                if (child >= 7)
                    return FSharpList<int>.Cons(childSlot, children);
                children = FSharpList<int>.Cons(childSlot, children);
                idx1 = childSlot + 1;
                child = child + 1;
            }
        }

        /// <summary>
        /// Breaks slot broken in place. It throws for a free slot, otherwise frees the slot and
        /// clears its heat. For rank &gt;= 1 it spawns up to eight children into free slots
        /// searched from index 0; a rank 0 asteroid just disappears, and children comes back
        /// unchanged.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1, 1})]
        public static FSharpList<int> breakAsteroid(int broken, FSharpList<int> children, Asteroid.AsteroidArrays arr)
        {
            int rank = arr.rank[broken];
            if (rank < 0)
                throw new Exception("Attempt to break a dead asteroid");
            // Freeing the slot before spawning lets findFreeSlot hand back this very slot for a
            // child; the parent's values were already read as arguments.
            arr.rank[broken] = -1;
            arr.heat_level[broken] = 0.0f;
            return rank >= 1 ? Asteroid.spawnChildren(arr, rank, arr.pos[broken], arr.speed[broken], arr.radius[broken], arr.mass[broken], arr.wspeed[broken], arr.wpos[broken], arr.color[broken], arr.heat_rate[broken], 0, 0, children) : children;
        }

        /// <summary>
        /// Breaks each listed slot in order, starting from an empty list, and returns every child
        /// slot with the latest at the head. A slot listed twice is broken again only if a child
        /// took it in the meantime; otherwise the second visit throws.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1})]
        public static FSharpList<int> breakAsteroids(int[] broken, Asteroid.AsteroidArrays arr)
        {
            return ArrayModule.Fold<int, FSharpList<int>>(new Asteroid.BreakFolder(arr), FSharpList<int>.Empty, broken);
        }

        /// <summary>
        /// Adds a slot's bounding sphere only once; marked records the slots already added in this
        /// query.
        /// </summary>
        internal static void addSphere(Asteroid.AsteroidArrays arr, bool[] marked, System.Collections.Generic.List<BoundingSphere> res, int idx)
        {
            if (!marked[idx])
            {
                marked[idx] = true;
                res.Add(arr.bsph[idx]);
            }
        }

        /// <summary>
        /// Descends from node toward the leaves whose slots could touch the query sphere. At an
        /// internal node, the query span is padded by the query radius and the node's maximum item
        /// radius. If the padded span lies wholly below the split, only the lower child is visited;
        /// if wholly above, only the upper child; otherwise both. Leaves add every sphere in their
        /// range without a per-sphere overlap test, so the result is a candidate set.
        /// </summary>
        internal static void collectSpheres(Asteroid.AsteroidArrays arr, SpacePartitioning.Root partition, bool[] marked, System.Collections.Generic.List<BoundingSphere> res, Vector3 pos, float radius, SpacePartitioning.Node node)
        {
            while (true)
            {
                SpacePartitioning.Node.Leaf leaf = node as SpacePartitioning.Node.Leaf;
                if (leaf != null)
                {
                    // Example: first 3 and count 2 make last 4, so the leaf adds the spheres of
                    // slots partition.items[3] and partition.items[4].
                    SpacePartitioning.NodeData leafData = leaf.item;
                    // first and count give the start and count of this leaf's range in partition.items,
                    // which holds asteroid slot indices.
                    int last = leafData.first + leafData.count - 1;
                    for (int index = leafData.first; index <= last; ++index)
                        Asteroid.addSphere(arr, marked, res, partition.items[index]);
                    return;
                }
                // Any node that is not a Leaf is taken as Internal. item1 is its data, item2 its
                // plane, item3 the split, and item4 and item5 the lower and upper children, in
                // buildNode's order.
                SpacePartitioning.Node.Internal inner = (SpacePartitioning.Node.Internal)node;
                SpacePartitioning.NodeData data = inner.item1;
                float split = inner.item3;
                SpacePartitioning.Node left = inner.item4;
                SpacePartitioning.Node right = inner.item5;
                float coord;
                switch (inner.item2.Tag)
                {
                    case SpacePartitioning.Plane.Tags.PlaneY:
                        coord = pos.Y;
                        break;
                    case SpacePartitioning.Plane.Tags.PlaneZ:
                        coord = pos.Z;
                        break;
                    default:
                        coord = pos.X;
                        break;
                }
                // Example: split 10, coord 2, radius 1 and max radius 3 give 2 + 1 + 3 = 6 < 10,
                // so no item at or above the split can reach the query and only the lower child is
                // searched.
                if (coord + radius + data.radius < split)
                {
                    node = left;
                }
                else if (coord - radius - data.radius > split)
                {
                    node = right;
                }
                else
                {
                    // Straddling case: the lower subtree is searched by recursion and the upper
                    // one by continuing this loop, so the stack grows only along lower branches.
                    Asteroid.collectSpheres(arr, partition, marked, res, pos, radius, left);
                    node = right;
                }
            }
        }

        /// <summary>
        /// marked is sized from arr.pos.Length, so every slot index in partition.items must be
        /// below that length or the lookup throws.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1, 1})]
        public static System.Collections.Generic.List<BoundingSphere> getBoundingSpheresInSphere(Asteroid.AsteroidArrays arr, SpacePartitioning.Root partition, BoundingSphere bsph)
        {
            bool[] marked = ArrayModule.Create<bool>(arr.pos.Length, false);
            System.Collections.Generic.List<BoundingSphere> res = new System.Collections.Generic.List<BoundingSphere>();
            Vector3 center = bsph.Center;
            float radius = bsph.Radius;
            // The search starts from partition.node. The returned list is fresh on every call.
            Asteroid.collectSpheres(arr, partition, marked, res, center, radius, partition.node);
            return res;
        }

        /// <summary>
        /// Predicts when two moving spheres meet and, if they do, inserts the milestone, plus its
        /// mirror when mirrored is set, under the heap lock. getIntersectionTime gives a time
        /// relative to now, and t0 shifts it to absolute time.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1})]
        public static void updateCollisionHeap(Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap, int idx1, Vector3 pos1, Vector3 vel1, float radius1, int idx2, Vector3 pos2, Vector3 vel2, float radius2, bool mirrored, float t0)
        {
            float intersectionTime = TrajectoryCollision.getIntersectionTime(pos1, vel1, radius1, pos2, vel2, radius2);
            // The insert object is only created once isNoIntersection has ruled out a miss.
            if (TrajectoryCollision.isNoIntersection(intersectionTime))
                return;
            FSharpFunc<Unit, Unit> fsharpFunc = new Asteroid.InsertCollision(heap, idx1, idx2, mirrored, t0, intersectionTime);
            lock (heap)
            {
                fsharpFunc.Invoke(null);
            }
        }

        /// <summary>
        /// Tests one probe trajectory against every live slot in arr; exclude skips slot idx for
        /// when the probe is that slot. Each hit is inserted under its own lock, so other threads
        /// can insert between hits.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1, 1, 1, 1, 1, 1, 1, 1})]
        public static void updateOneCollisionHeap(bool exclude, bool mirrored, Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap, Asteroid.AsteroidArrays arr, int idx, Vector3 pos, Vector3 vel, float radius, float t0)
        {
            for (int index = 0; index < arr.pos.Length; ++index)
            {
                if (!exclude || index != idx)
                {
                    if (arr.rank[index] >= 0)
                    {
                        Vector3 pos1 = arr.pos[index];
                        Vector3 speed = arr.speed[index];
                        float radius1 = arr.radius[index];
                        float intersectionTime = TrajectoryCollision.getIntersectionTime(pos, vel, radius, pos1, speed, radius1);
                        if (!TrajectoryCollision.isNoIntersection(intersectionTime))
                        {
                            FSharpFunc<Unit, Unit> insert = new Asteroid.InsertOneCollision(mirrored, heap, idx, t0, index, intersectionTime);
                            lock (heap)
                            {
                                insert.Invoke(null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shared instances behind updateOneExcludedCollisionHeap and
        /// updateOneIncludedCollisionHeap. They hold no state, so one instance of each serves every
        /// call.
        /// </summary>
        internal static readonly FSharpFunc<Talvafen.Heap.HeapData<Asteroid.CollisionMilestone>, FSharpFunc<Asteroid.AsteroidArrays, FSharpFunc<int, FSharpFunc<Vector3, FSharpFunc<Vector3, FSharpFunc<float, FSharpFunc<float, Unit>>>>>>> excludedHeapUpdater = new Asteroid.ExcludedHeapUpdater();

        internal static readonly FSharpFunc<Talvafen.Heap.HeapData<Asteroid.CollisionMilestone>, FSharpFunc<Asteroid.AsteroidArrays, FSharpFunc<int, FSharpFunc<Vector3, FSharpFunc<Vector3, FSharpFunc<float, FSharpFunc<float, Unit>>>>>>> includedHeapUpdater = new Asteroid.IncludedHeapUpdater();

        /// <summary>
        /// Curried form taking the heap, the arrays, the probe index, position and velocity, then
        /// radius and t0. The scan runs when the last argument arrives.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        public static FSharpFunc<Talvafen.Heap.HeapData<Asteroid.CollisionMilestone>, FSharpFunc<Asteroid.AsteroidArrays, FSharpFunc<int, FSharpFunc<Vector3, FSharpFunc<Vector3, FSharpFunc<float, FSharpFunc<float, Unit>>>>>>> updateOneExcludedCollisionHeap
        {
            get
            {
                return Asteroid.excludedHeapUpdater;
            }
        }

        /// <summary>
        /// Inserts both (idx, i) and (i, idx) at absolute time t0 + t; its only caller already
        /// holds the heap lock.
        /// </summary>
        internal static void insertExcludedPair(Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap, int idx, float t0, int i, float t, Unit unitVar0)
        {
            Talvafen.Heap.insert<Asteroid.CollisionMilestone>(new Asteroid.ExcludedOrder(), heap, new Asteroid.CollisionMilestone(idx, i, t0 + t));
            Talvafen.Heap.insert<Asteroid.CollisionMilestone>(new Asteroid.MirroredExcludedOrder(), heap, new Asteroid.CollisionMilestone(i, idx, t0 + t));
        }

        /// <summary>
        /// Same curried form as updateOneExcludedCollisionHeap, but the probe slot is not skipped
        /// and only one order is inserted per hit.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        public static FSharpFunc<Talvafen.Heap.HeapData<Asteroid.CollisionMilestone>, FSharpFunc<Asteroid.AsteroidArrays, FSharpFunc<int, FSharpFunc<Vector3, FSharpFunc<Vector3, FSharpFunc<float, FSharpFunc<float, Unit>>>>>>> updateOneIncludedCollisionHeap
        {
            get
            {
                return Asteroid.includedHeapUpdater;
            }
        }

        /// <summary>
        /// Inserts only (idx, i) at absolute time t0 + t, under the caller's lock.
        /// </summary>
        internal static void insertIncluded(Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap, int idx, float t0, int i, float t, Unit unitVar0)
        {
            Talvafen.Heap.insert<Asteroid.CollisionMilestone>(new Asteroid.IncludedOrder(), heap, new Asteroid.CollisionMilestone(idx, i, t0 + t));
        }

        /// <summary>
        /// Inserts both orders, because updateSelfCollisionHeap visits each unordered pair only
        /// once.
        /// </summary>
        internal static void insertSelfPair(Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap, float t0, int i, int j, float t, Unit unitVar0)
        {
            Talvafen.Heap.insert<Asteroid.CollisionMilestone>(new Asteroid.SelfOrder(), heap, new Asteroid.CollisionMilestone(i, j, t0 + t));
            Talvafen.Heap.insert<Asteroid.CollisionMilestone>(new Asteroid.MirroredSelfOrder(), heap, new Asteroid.CollisionMilestone(j, i, t0 + t));
        }

        /// <summary>
        /// All-pairs test within one set. j runs from i + 1, so each unordered pair of live slots
        /// is tested once and recorded in both orders, and the number of tests grows with the
        /// square of the slot count. Example: live slots 0, 2 and 3 test (0,2), (0,3) and (2,3).
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1, 1})]
        public static void updateSelfCollisionHeap(Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap, Asteroid.AsteroidArrays arr, float t0)
        {
            for (int index1 = 0; index1 < arr.pos.Length; ++index1)
            {
                if (arr.rank[index1] >= 0)
                {
                    for (int index2 = index1 + 1; index2 < arr.pos.Length; ++index2)
                    {
                        int rank = arr.rank[index2];
                        if (rank >= 0)
                        {
                            Vector3 pos1 = arr.pos[index1];
                            Vector3 speed1 = arr.speed[index1];
                            float radius1 = arr.radius[index1];
                            Vector3 pos2 = arr.pos[index2];
                            Vector3 speed2 = arr.speed[index2];
                            float radius2 = arr.radius[index2];
                            float intersectionTime = TrajectoryCollision.getIntersectionTime(pos1, speed1, radius1, pos2, speed2, radius2);
                            if (!float.IsNaN(intersectionTime))
                            {
                                // The lock covers both inserts of a pair, so another thread cannot
                                // insert between a milestone and its mirror.
                                lock (heap)
                                    Asteroid.insertSelfPair(heap, t0, index1, index2, intersectionTime, null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a single order, because i always indexes arr1 and j always indexes arr2.
        /// </summary>
        internal static void insertCrossPair(Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap, float t0, int i, int j, float t, Unit unitVar0)
        {
            Talvafen.Heap.insert<Asteroid.CollisionMilestone>(new Asteroid.CrossOrder(), heap, new Asteroid.CollisionMilestone(i, j, t0 + t));
        }

        /// <summary>
        /// Tests every live slot of arr1 against every live slot of arr2. In each milestone idx1
        /// belongs to arr1 and idx2 to arr2, so no mirror is inserted, since swapping would attach
        /// each index to the wrong array.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1, 1, 1})]
        public static void updateCrossCollisionHeap(Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap, Asteroid.AsteroidArrays arr1, Asteroid.AsteroidArrays arr2, float t0)
        {
            for (int index1 = 0; index1 < arr1.pos.Length; ++index1)
            {
                if (arr1.rank[index1] >= 0)
                {
                    for (int index2 = 0; index2 < arr2.pos.Length; ++index2)
                    {
                        int rank = arr2.rank[index2];
                        if (rank >= 0)
                        {
                            Vector3 pos1 = arr1.pos[index1];
                            Vector3 speed1 = arr1.speed[index1];
                            float radius1 = arr1.radius[index1];
                            Vector3 pos2 = arr2.pos[index2];
                            Vector3 speed2 = arr2.speed[index2];
                            float radius2 = arr2.radius[index2];
                            float intersectionTime = TrajectoryCollision.getIntersectionTime(pos1, speed1, radius1, pos2, speed2, radius2);
                            if (!float.IsNaN(intersectionTime))
                            {
                                // The lock is taken per insert, so concurrent callers that share
                                // the heap can add entries between pairs.
                                lock (heap)
                                    Asteroid.insertCrossPair(heap, t0, index1, index2, intersectionTime, null);
                            }
                        }
                    }
                }
            }
        }
    }
}
