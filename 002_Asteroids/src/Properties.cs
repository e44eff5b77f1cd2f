/*
 * Holds the ship's fixed tuning values: a HeavyObject.Properties for mass data plus fourteen
 * floats for size, thrust, speed limit, rotation rates, firing cooldown and fireball settings. All
 * values are set once through the constructor into readonly fields. A State carries one in its
 * props field, and update, limit_speed and applyRotations read it. Ordering and equality go field
 * by field in declaration order: physx, then radius, then the remaining floats, which the helpers
 * in ship.cs pack with restOf and hand to Util.compareFloats or Util.equalFloats.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Asteroids
{
  public static partial class Ship
  {
    /// <summary>
    /// Folds every field into one int with num = -1640531527 + (h + (num &lt;&lt; 6) + (num
    /// &gt;&gt; 2)), starting from 0. It goes from damage_factor back to radius and folds physx in
    /// last through its own GetHashCode(comp). Float hashes come from the comparer passed in, and
    /// reordering these lines changes every hash value.
    /// </summary>
    internal static int hashProperties(IEqualityComparer comp, Properties @this, Unit unitVar)
    {
      int num = 0;
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.item_damage_factor) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.item_fireball_radius) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.item_fireball_lifetime) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.item_fireball_speed) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.item_shooting_cooldown) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.item_turn_rate) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.item_roll_rate) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.item_pull_rate) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.item_max_speed) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.item_after_burn) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.item_side_jet_force) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.item_brake_force) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.item_jet_force) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, @this.item_radius) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (@this.item_physx.GetHashCode(comp) + ((num << 6) + (num >> 2)));
      return num;
    }

    /// <summary>
    /// Sealed and immutable: every field is readonly and assigned only in the constructor, so one
    /// instance can be shared by many States.
    /// </summary>
    [Serializable,CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Properties : IEquatable<Properties>, IStructuralEquatable,
                                     IComparable<Properties>, IComparable, IStructuralComparable
    {
      public HeavyObject.Properties physx
      {
        [CompilationMapping(SourceConstructFlags.Field, 0)]get
        {
          return this.item_physx;
        }
      }

      public float radius
      {
        [CompilationMapping(SourceConstructFlags.Field, 1)]get
        {
          return this.item_radius;
        }
      }

      /// <summary>
      /// Forward thrust scale. update multiplies (jet_force + afterburner) by jet_forward whenever
      /// jet_forward is zero or more.
      /// </summary>
      public float jet_force
      {
        [CompilationMapping(SourceConstructFlags.Field, 2)]get
        {
          return this.item_jet_force;
        }
      }

      /// <summary>
      /// Used in place of jet_force when jet_forward is negative.
      /// </summary>
      public float brake_force
      {
        [CompilationMapping(SourceConstructFlags.Field, 3)]get
        {
          return this.item_brake_force;
        }
      }

      /// <summary>
      /// Scales jet_right and jet_up into sideways force along the ship's right and up axes.
      /// </summary>
      public float side_jet_force
      {
        [CompilationMapping(SourceConstructFlags.Field, 4)]get
        {
          return this.item_side_jet_force;
        }
      }

      /// <summary>
      /// Extra thrust at full forward input: update adds after_burn * (jet_forward - 0.8) / 0.2
      /// once jet_forward passes 0.8.
      /// </summary>
      public float after_burn
      {
        [CompilationMapping(SourceConstructFlags.Field, 5)]get
        {
          return this.item_after_burn;
        }
      }

      /// <summary>
      /// Speed limit along each ship axis, in both directions; limit_speed zeroes a jet input that
      /// pushes further past it.
      /// </summary>
      public float max_speed
      {
        [CompilationMapping(SourceConstructFlags.Field, 6)]get
        {
          return this.item_max_speed;
        }
      }

      /// <summary>
      /// applyRotations turns pulling into a pitch of pulling * pull_rate * dt radians; roll_rate
      /// and turn_rate scale rolling and turning the same way.
      /// </summary>
      public float pull_rate
      {
        [CompilationMapping(SourceConstructFlags.Field, 7)]get
        {
          return this.item_pull_rate;
        }
      }

      public float roll_rate
      {
        [CompilationMapping(SourceConstructFlags.Field, 8)]get
        {
          return this.item_roll_rate;
        }
      }

      public float turn_rate
      {
        [CompilationMapping(SourceConstructFlags.Field, 9)]get
        {
          return this.item_turn_rate;
        }
      }

      /// <summary>
      /// The value a ship's cooldown restarts from on each step it fires a fireball.
      /// </summary>
      public float shooting_cooldown
      {
        [CompilationMapping(SourceConstructFlags.Field, 10)]get
        {
          return this.item_shooting_cooldown;
        }
      }

      public float fireball_speed
      {
        [CompilationMapping(SourceConstructFlags.Field, 11)]get
        {
          return this.item_fireball_speed;
        }
      }

      public float fireball_lifetime
      {
        [CompilationMapping(SourceConstructFlags.Field, 12)]get
        {
          return this.item_fireball_lifetime;
        }
      }

      public float fireball_radius
      {
        [CompilationMapping(SourceConstructFlags.Field, 13)]get
        {
          return this.item_fireball_radius;
        }
      }

      public float damage_factor
      {
        [CompilationMapping(SourceConstructFlags.Field, 14)]get
        {
          return this.item_damage_factor;
        }
      }

      /// <summary>
      /// Takes all fifteen values by position in declaration order. Neighbouring floats share a
      /// type, so a swapped pair still compiles, and callers must match this order exactly.
      /// </summary>
      public Properties(HeavyObject.Properties physx, float radius, float jet_force, float brake_force, float side_jet_force, float after_burn, float max_speed, float pull_rate, float roll_rate, float turn_rate, float shooting_cooldown, float fireball_speed, float fireball_lifetime, float fireball_radius, float damage_factor)
      {
        this.item_physx = physx;
        this.item_radius = radius;
        this.item_jet_force = jet_force;
        this.item_brake_force = brake_force;
        this.item_side_jet_force = side_jet_force;
        this.item_after_burn = after_burn;
        this.item_max_speed = max_speed;
        this.item_pull_rate = pull_rate;
        this.item_roll_rate = roll_rate;
        this.item_turn_rate = turn_rate;
        this.item_shooting_cooldown = shooting_cooldown;
        this.item_fireball_speed = fireball_speed;
        this.item_fireball_lifetime = fireball_lifetime;
        this.item_fireball_radius = fireball_radius;
        this.item_damage_factor = damage_factor;
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly HeavyObject.Properties item_physx;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item_radius;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item_jet_force;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item_brake_force;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item_side_jet_force;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item_after_burn;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item_max_speed;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item_pull_rate;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item_roll_rate;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item_turn_rate;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item_shooting_cooldown;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item_fireball_speed;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item_fireball_lifetime;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item_fireball_radius;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item_damage_factor;

      /// <summary>
      /// Compares lexicographically: physx first, then radius, then the rest in declaration order
      /// through comparePropertiesRest, and the first non-zero result wins. A non-null value sorts
      /// after null.
      /// </summary>
      public int CompareTo(Properties obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            // physx is compared through FSharp.Core's generic comparer rather than a comparer
            // passed in.
            int physxResult = LanguagePrimitives.GenericComparer.Compare(this.item_physx, obj.item_physx);

            // The separate < 0 and > 0 tests return any non-zero result unchanged; only an exact 0
            // moves on to the next field.
            if (physxResult < 0)
            {
              return physxResult;
            }

            if (physxResult > 0)
            {
              return physxResult;
            }

            // Only a radius tie reaches the rest of the fields.
            int radiusResult = LanguagePrimitives.GenericComparer.Compare(this.item_radius, obj.item_radius);

            if (radiusResult < 0)
            {
              return radiusResult;
            }

            if (radiusResult > 0)
            {
              return radiusResult;
            }

            return Ship.comparePropertiesRest(this, obj, null);
          }
          else
          {
            return 1;
          }
        }
        else
        {
          return obj != null ? -1 : 0;
        }
      }

      /// <summary>
      /// A non-Properties argument makes the cast throw InvalidCastException.
      /// </summary>
      public int CompareTo(object obj)
      {
        return this.CompareTo((Ship.Properties) obj);
      }

      /// <summary>
      /// Same order as CompareTo(Properties), but the caller's comparer is passed to physx, to the
      /// NaN case of radius and to the remaining floats.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        Properties other = (Properties) obj;

        if (this != null)
        {
          if (other != null)
          {
            int physxResult = this.item_physx.CompareTo(other.item_physx, comp);

            if (physxResult < 0)
            {
              return physxResult;
            }

            if (physxResult > 0)
            {
              return physxResult;
            }

            float radius = this.item_radius;
            float otherRadius = other.item_radius;
            int radiusResult;

            if (radius < otherRadius)
            {
              radiusResult = -1;
            }
            else if (radius > otherRadius)
            {
              radiusResult = 1;
            }
            else if (radius == otherRadius)
            {
              radiusResult = 0;
            }
            else
            {
              // Reached only when a radius is NaN.
              radiusResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, radius, otherRadius);
            }

            if (radiusResult < 0)
            {
              return radiusResult;
            }

            if (radiusResult > 0)
            {
              return radiusResult;
            }

            return Ship.comparePropertiesRestWith(comp, this, other, null);
          }
          else
          {
            return 1;
          }
        }
        else
        {
          return other != null ? -1 : 0;
        }
      }

      public sealed override bool Equals(object obj)
      {
        Ship.Properties other = obj as Ship.Properties;

        if (other != null)
        {
          return this.Equals(other);
        }
        else
        {
          return false;
        }
      }

      /// <summary>
      /// Checks physx, radius and jet_force here, counting two NaNs as equal because v != v holds
      /// only for NaN, then hands over to equalsPropertiesRestER, whose float list starts again at
      /// jet_force.
      /// </summary>
      public bool Equals(Properties obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            // physx is compared with its own Equals, so a null physx on this side throws
            // NullReferenceException.
            if (this.item_physx.Equals(obj.item_physx))
            {
              float value = this.item_radius;
              float otherValue = obj.item_radius;

              if ((value != value && otherValue != otherValue) || value == otherValue)
              {
                value = this.item_jet_force;
                otherValue = obj.item_jet_force;

                if ((value != value && otherValue != otherValue) || value == otherValue)
                {
                  return Ship.equalsPropertiesRestER(this, obj, null);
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
          return obj == null ? true : false;
        }
      }

      /// <summary>
      /// Plain == for floats, so NaN never matches. After after_burn, equalsPropertiesRest checks
      /// the float fields from jet_force on.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          Ship.Properties other = obj as Ship.Properties;

          if (other != null)
          {
            // The comparer reaches physx only; the float tests below do not use it.
            if (this.item_physx.Equals(other.item_physx, comp))
            {
              if (this.item_radius == other.item_radius)
              {
                if (this.item_jet_force == other.item_jet_force)
                {
                  if (this.item_brake_force == other.item_brake_force)
                  {
                    if (this.item_side_jet_force == other.item_side_jet_force)
                    {
                      if (this.item_after_burn == other.item_after_burn)
                      {
                        return Ship.equalsPropertiesRest(this, other, null);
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
          return obj != null ? false : true;
        }
      }

      /// <summary>
      /// Hashes through FSharp.Core's generic equality comparer.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Delegates to hashProperties; the null branch returns 0.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          return Ship.hashProperties(comp, this, null);
        }
        else
        {
          return 0;
        }
      }
    }
  }

}
