/*
 * Advances fireballs through time, discards those whose life runs out, and finds the asteroid a
 * fireball strikes during one step. updateMany is the per-step entry point and calls update for
 * each survivor. findHitAsteroid walks a spatial partitioning tree with checkNode to flag nearby
 * asteroids, then runs Util.checkFastCollision only on the flagged ones. State is a record of a
 * fireball's remaining life, position, speed, radius and owner, with field-by-field equality and
 * hashing; update builds a new State rather than changing the old one.
 */
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace Asteroids
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class Fireball
  {
    /// <summary>
    /// Returns a new array holding only the fireballs still alive after dt, each moved by update,
    /// in their original order; an empty input gives an empty array.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static Asteroids.Fireball.State[] updateMany(float dt, Asteroids.Fireball.State[] fbs)
    {
      return ArrayModule.Choose<Asteroids.Fireball.State, Asteroids.Fireball.State>(FSharpFunc<Asteroids.Fireball.State, FSharpOption<Asteroids.Fireball.State>>.FromConverter(delegate(Asteroids.Fireball.State fb)
      {
        // Example: life 0.05 with dt 0.1 gives -0.05, and life exactly equal to dt gives 0; both
        // fireballs are dropped, because the test uses <=.
        float life_time_left = fb.life_time_left - dt;
        // update subtracts dt again on its own, so the stored life matches the value tested here.
        return life_time_left <= 0f ? null : FSharpOption<Asteroids.Fireball.State>.Some(Asteroids.Fireball.update(dt, fb));
      }), fbs);
    }

    /// <summary>
    /// Moves the fireball along its speed and shortens its life by dt.
    /// </summary>
    public static Asteroids.Fireball.State update(float dt, Asteroids.Fireball.State fb)
    {
      // Example: pos (0,0,0), speed (10,0,0), dt 0.5 gives pos (5,0,0). Speed, radius and owner
      // are carried over unchanged.
      return new Asteroids.Fireball.State(fb.life_time_left - dt, fb.pos + dt * fb.speed, fb.speed, fb.radius, fb.owner);
    }

    /// <summary>
    /// Marks in is_candidate every asteroid index held by a leaf whose region may lie within radius
    /// of pos. Internal nodes are descended iteratively; when both children need visiting, the lower
    /// one is handled by recursion and the upper one by the loop. Entries are only ever set to true,
    /// so an index reached twice does no harm.
    /// </summary>
    internal static void checkNode(SpacePartitioning.Root root, bool[] is_candidate, Vector3 pos, float radius, SpacePartitioning.Node node)
    {
      while (true)
      {
        if (node is SpacePartitioning.Node.Leaf)
        {
          SpacePartitioning.NodeData data = ((SpacePartitioning.Node.Leaf)node).item;
          int start = data.first;
          // A leaf with length 0 gives end < start, and the guard below then marks nothing.
          int end = data.first + data.count - 1;
          if (end >= start)
          {
            int i = start;
            do
            {
              // root.items maps a leaf slot to an asteroid index, so leaf ranges are positions
              // in root.items, not asteroid ids.
              is_candidate[root.items[i]] = true;
              i = i + 1;
            } while (i != end + 1);
          }
          break;
        }
        SpacePartitioning.Node.Internal inner = (SpacePartitioning.Node.Internal)node;
        // The Internal case fields are, in order, node bounds, split plane, split coordinate,
        // lower child and upper child.
        SpacePartitioning.Node upper = inner.item5;
        SpacePartitioning.Plane plane = inner.item2;
        SpacePartitioning.Node lower = inner.item4;
        float split = inner.item3;
        SpacePartitioning.NodeData bounds = inner.item1;
        switch (plane.Tag)
        {
          case SpacePartitioning.Plane.Tags.PlaneX:
          // default shares the X-axis branch, so any tag not listed below is tested along X.
          default:
            // Skips the upper side only when the search sphere, widened by bounds.radius, ends
            // below split. Example: X 10, radius 2, bounds.radius 1 and split 20 give 13 < 20, so
            // only lower is visited.
            if (pos.X + radius + bounds.radius < split) {
              node = lower;
              continue;
            } else {
              // The mirror test: the widened sphere starts above split, so only upper can hold
              // candidates.
              if (pos.X - radius - bounds.radius > split) {
                node = upper;
                continue;
              } else {
                // The sphere straddles split. Recursion covers lower and the loop covers upper, so
                // the call stack deepens only at straddling nodes.
                checkNode(root, is_candidate, pos, radius, lower);
                node = upper;
                continue;
              }
            }
          case SpacePartitioning.Plane.Tags.PlaneY:
            // The same three-way choice as on X, using the Y coordinate.
            if (pos.Y + radius + bounds.radius < split) {
              node = lower;
              continue;
            } else {
              if (pos.Y - radius - bounds.radius > split) {
                node = upper;
                continue;
              } else {
                checkNode(root, is_candidate, pos, radius, lower);
                node = upper;
                continue;
              }
            }
          case SpacePartitioning.Plane.Tags.PlaneZ:
            // The same three-way choice as on X, using the Z coordinate.
            if (pos.Z + radius + bounds.radius < split) {
              node = lower;
              continue;
            } else {
              if (pos.Z - radius - bounds.radius > split) {
                node = upper;
                continue;
              } else {
                checkNode(root, is_candidate, pos, radius, lower);
                node = upper;
                continue;
              }
            }
        }
      }
    }

    /// <summary>
    /// Returns the index of an asteroid the fireball collides with during dt, or None. The tree
    /// search only narrows the set, and each flagged asteroid still gets the exact swept test.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
    public static FSharpOption<int> findHitAsteroid(float dt, Asteroids.Asteroid.AsteroidArrays asts, SpacePartitioning.Root root, Asteroids.Fireball.State fb)
    {
      // One flag per asteroid, so the tree's indices must be below asts.pos.Length.
      bool[] is_candidate = ArrayModule.Create<bool>(asts.pos.Length, false);
      // The search covers the distance the fireball travels in dt plus its own radius. Example: dt
      // 0.1, speed length 50 and radius 2 give 7.
      float search_radius = (dt * fb.speed.Length()) + fb.radius;
      Fireball.checkNode(root, is_candidate, fb.pos, search_radius, root.node);
      FSharpOption<int> hit_id = null;
      int i = 0;
      // Every flag is scanned in index order, so the cost grows with the asteroid count even when
      // few are flagged.
      while (i < is_candidate.Length)
      {
        if (is_candidate[i])
        {
          Vector3 position = asts.pos[i];
          float radius = asts.radius[i];
          Vector3 speed = asts.speed[i];
          // Both bodies move with their speeds over dt. Only whether a result comes back is used,
          // and the Vector3 inside it is ignored.
          FSharpOption<Vector3> fastCollision = Util.checkFastCollision(dt, fb.pos, fb.speed, fb.radius, position, speed, radius);
          if (fastCollision != null) {
            // A later hit overwrites an earlier one, so when several asteroids are hit the highest
            // index is returned.
            hit_id = FSharpOption<int>.Some(i);
          }
        }
        i = i + 1;
      }
      return hit_id;
    }

    /// <summary>
    /// Fireball record. Equality and hashing cover all five fields, so two fireballs with identical
    /// values compare equal.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class State : IEquatable<Asteroids.Fireball.State>, IStructuralEquatable
    {
      /// <summary>
      /// The backing fields are read through the properties below and are set only by the
      /// constructor.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal float _life_time_left;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal Vector3 _pos;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal Vector3 _speed;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal float _radius;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int _owner;

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public float life_time_left
      {
        get
        {
          return this._life_time_left;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public Vector3 pos
      {
        get
        {
          return this._pos;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public Vector3 speed
      {
        get
        {
          return this._speed;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public float radius
      {
        get
        {
          return this._radius;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 4)]
      public int owner
      {
        get
        {
          return this._owner;
        }
      }
      public State(float life_time_left, Vector3 pos, Vector3 speed, float radius, int owner)
      {
        this._life_time_left = life_time_left;
        this._pos = pos;
        this._speed = speed;
        this._radius = radius;
        this._owner = owner;
      }
      /// <summary>
      /// Hashes the fields in reverse declaration order, owner first. Each step adds the field's
      /// hash and a constant to a shifted mix of the running value, so the same field values in
      /// different slots hash differently.
      /// </summary>
      public int GetHashCode(System.Collections.IEqualityComparer comp)
      {
        if (this != null)
        {
          int num = 0;
          num = -1640531527 + (this.owner + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.radius) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Vector3>(comp, this.speed) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Vector3>(comp, this.pos) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.life_time_left) + ((num << 6) + (num >> 2)));
          return num;
        }
        else
        {
          return 0;
        }
      }
      public override int GetHashCode()
      {
        // Uses the generic equality comparer, so the hash is built from the same per-field hashing
        // as the comparer overload.
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// Floats are compared here with plain ==. A NaN life or radius therefore makes two states
      /// unequal under this overload, while Equals(State) treats two NaNs as equal.
      /// </summary>
      public bool Equals(object obj, System.Collections.IEqualityComparer comp)
      {
        if (this != null)
        {
          Asteroids.Fireball.State other = obj as Asteroids.Fireball.State;
          if (other != null)
          {
            // Fields are checked in declaration order, and the first mismatch returns false.
            if (this.life_time_left == other.life_time_left)
            {
              if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Vector3>(comp, this.pos, other.pos))
              {
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Vector3>(comp, this.speed, other.speed))
                {
                  if (this.radius == other.radius)
                  {
                    return this.owner == other.owner;
                  }
                  else
                  {
                    return false;
                  }
                }
                else
                {
                  return false;
                }
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        else
        {
          return !(obj != null);
        }
      }
      public bool Equals(Asteroids.Fireball.State obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            float value = this.life_time_left;
            float otherValue = obj.life_time_left;
            // value != value is true only for NaN, so lifeBothNaN holds exactly when both lives
            // are NaN.
            bool lifeBothNaN = (value != value ? !(otherValue == otherValue) : false);
            bool lifeEqual;
            if (lifeBothNaN) {
              lifeEqual = true;
            } else {
              lifeEqual = (value == otherValue);
            }
            if (lifeEqual)
            {
              // Vectors are compared with the ER generic equality, which handles NaN components in
              // the same both-NaN-equal way as the float checks.
              if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Vector3>(this.pos, obj.pos))
              {
                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Vector3>(this.speed, obj.speed))
                {
                  value = this.radius;
                  otherValue = obj.radius;
                  // The same both-NaN rule as for life, applied to radius.
                  bool radiusBothNaN = (value != value ? !(otherValue == otherValue) : false);
                  bool radiusEqual;
                  if (radiusBothNaN) {
                    radiusEqual = true;
                  } else {
                    radiusEqual = (value == otherValue);
                  }
                  if (radiusEqual)
                  {
                    // owner is an int and is compared directly as the last check.
                    return this.owner == obj.owner;
                  }
                  else
                  {
                    return false;
                  }
                }
                else
                {
                  return false;
                }
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        else
        {
          return !(obj != null);
        }
      }
      /// <summary>
      /// Forwards to Equals(State), so the NaN-tolerant rules apply. Null or any other type gives
      /// false.
      /// </summary>
      public override bool Equals(object obj)
      {
        Asteroids.Fireball.State other = obj as Asteroids.Fireball.State;
        if (other != null)
        {
          return this.Equals(other);
        }
        else
        {
          return false;
        }
      }
    }
  }
}
