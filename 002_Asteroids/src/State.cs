/*
 * Holds a full snapshot of the player's ship: its tuning (props), physics body (physx), current
 * control inputs, orientation frame, weapon state and ammo counters, missile trigger, health and
 * afterburner flag. Each step such as sendControl, update, applyPowerup or updateMissileAquisition
 * builds a new State. It copies all twenty-four fields through the constructor and replaces the
 * few it changes, so the constructor's argument order is what every one of those calls depends on.
 * The type supports equality and hashing but not ordering. Equals(State) counts two NaN floats as
 * equal and uses the nested values' own typed Equals, while Equals(object, IEqualityComparer) uses
 * plain == and passes the comparer on to props, physx, the vectors and the missile trigger.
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
    /// Sealed record with equality only; it implements no IComparable, so States can be compared
    /// for equality but not sorted.
    /// </summary>
    [Serializable,CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class State : IEquatable<State>, IStructuralEquatable
    {
      /// <summary>
      /// Shared tuning. update, limit_speed and applyRotations read forces, the speed limit and
      /// rotation rates from it.
      /// </summary>
      public Properties props
      {
        [CompilationMapping(SourceConstructFlags.Field, 0)]get
        {
          return this.item_props;
        }
      }

      /// <summary>
      /// The physics body. update applies this step's force to it and integrates over dt; setPos
      /// replaces only its position.
      /// </summary>
      public HeavyObject.State physx
      {
        [CompilationMapping(SourceConstructFlags.Field, 1)]get
        {
          return this.item_physx;
        }
      }

      /// <summary>
      /// Forward input as sent by a Forward control. Negative values brake with brake_force, values
      /// above 0.8 add afterburner thrust, and limit_speed zeroes it when it would push past
      /// max_speed along direction.
      /// </summary>
      public float jet_forward
      {
        [CompilationMapping(SourceConstructFlags.Field, 2)]get
        {
          return this.item_jet_forward;
        }
      }

      /// <summary>
      /// Sideways input along right, scaled by side_jet_force and limited against the speed along
      /// right.
      /// </summary>
      public float jet_right
      {
        [CompilationMapping(SourceConstructFlags.Field, 3)]get
        {
          return this.item_jet_right;
        }
      }

      /// <summary>
      /// Input along up, handled the same way as jet_right.
      /// </summary>
      public float jet_up
      {
        [CompilationMapping(SourceConstructFlags.Field, 4)]get
        {
          return this.item_jet_up;
        }
      }

      /// <summary>
      /// Pitch input set by applyPullTurn as the stick length squared times the pull component.
      /// applyRotations turns it into pulling * pull_rate * dt radians about direction × up.
      /// </summary>
      public float pulling
      {
        [CompilationMapping(SourceConstructFlags.Field, 5)]get
        {
          return this.item_pulling;
        }
      }

      /// <summary>
      /// Cube of the Roll input, so 0.5 becomes 0.125 and the sign is kept. It rolls the frame
      /// about the pitched direction.
      /// </summary>
      public float rolling
      {
        [CompilationMapping(SourceConstructFlags.Field, 6)]get
        {
          return this.item_rolling;
        }
      }

      /// <summary>
      /// Yaw input set by applyPullTurn with the sign opposite to the turn amount. It rotates
      /// direction about the rolled up vector.
      /// </summary>
      public float turning
      {
        [CompilationMapping(SourceConstructFlags.Field, 7)]get
        {
          return this.item_turning;
        }
      }

      /// <summary>
      /// Unit heading. Together with up and right it forms an orthonormal frame that applyRotations
      /// rebuilds on every update, and limit_speed and missile_angle project onto it.
      /// </summary>
      public Microsoft.Xna.Framework.Vector3 direction
      {
        [CompilationMapping(SourceConstructFlags.Field, 8)]get
        {
          return this.item_direction;
        }
      }

      public Microsoft.Xna.Framework.Vector3 up
      {
        [CompilationMapping(SourceConstructFlags.Field, 9)]get
        {
          return this.item_up;
        }
      }

      /// <summary>
      /// Rebuilt as the cross product of direction and the rolled up vector; up is then recomputed
      /// as right × direction, which keeps the three axes at right angles.
      /// </summary>
      public Microsoft.Xna.Framework.Vector3 right
      {
        [CompilationMapping(SourceConstructFlags.Field, 10)]get
        {
          return this.item_right;
        }
      }

      /// <summary>
      /// Fireball fire request; update fires on a step where it is set and shooting_cooldown is
      /// zero or less. A Shoot press with laser time left clears it and sets laser_on instead.
      /// </summary>
      public bool shooting
      {
        [CompilationMapping(SourceConstructFlags.Field, 11)]get
        {
          return this.item_shooting;
        }
      }

      /// <summary>
      /// While set, update takes dt off laser_time on each step. shootFireballs clears it.
      /// </summary>
      public bool laser_on
      {
        [CompilationMapping(SourceConstructFlags.Field, 12)]get
        {
          return this.item_laser_on;
        }
      }

      /// <summary>
      /// Time left before the next fireball. It is reset to props.shooting_cooldown on each firing
      /// step and is otherwise lowered without clamping, so it can be negative.
      /// </summary>
      public float shooting_cooldown
      {
        [CompilationMapping(SourceConstructFlags.Field, 13)]get
        {
          return this.item_shooting_cooldown;
        }
      }

      /// <summary>
      /// update produces thrust and afterburner only while health is 0 or more. newState starts it
      /// at 1, and applyPowerup's default case sets it back to 1.
      /// </summary>
      public float health
      {
        [CompilationMapping(SourceConstructFlags.Field, 14)]get
        {
          return this.item_health;
        }
      }

      /// <summary>
      /// This counter and the next three are each set to 300 by their powerup, and update takes one
      /// off each non-zero counter on every step the ship fires.
      /// </summary>
      public int fast_fireballs_ammo
      {
        [CompilationMapping(SourceConstructFlags.Field, 15)]get
        {
          return this.item_fast_fireballs_ammo;
        }
      }

      public int fast_cooldown_ammo
      {
        [CompilationMapping(SourceConstructFlags.Field, 16)]get
        {
          return this.item_fast_cooldown_ammo;
        }
      }

      public int multiple_fire_ammo
      {
        [CompilationMapping(SourceConstructFlags.Field, 17)]get
        {
          return this.item_multiple_fire_ammo;
        }
      }

      public int large_fire_ammo
      {
        [CompilationMapping(SourceConstructFlags.Field, 18)]get
        {
          return this.item_large_fire_ammo;
        }
      }

      /// <summary>
      /// Raised by 3 for each missile powerup and lowered by 1 when a locked missile launches.
      /// shootMissile starts acquiring only while it is above 0.
      /// </summary>
      public int missile_ammo
      {
        [CompilationMapping(SourceConstructFlags.Field, 19)]get
        {
          return this.item_missile_ammo;
        }
      }

      /// <summary>
      /// Missile launcher state, stepped by shootMissile on button input and by
      /// updateMissileAquisition on each acquisition update.
      /// </summary>
      public MissileTriggerState missile_trigger
      {
        [CompilationMapping(SourceConstructFlags.Field, 20)]get
        {
          return this.item_missile_trigger;
        }
      }

      /// <summary>
      /// Despite its name, it is set when the missile button is up, or ammo is out, while the
      /// trigger is Fired. A later press in Fired then switches to Detonate, and going back to
      /// Ready clears it.
      /// </summary>
      public bool fire_depressed
      {
        [CompilationMapping(SourceConstructFlags.Field, 21)]get
        {
          return this.item_fire_depressed;
        }
      }

      /// <summary>
      /// Laser time left. Its powerup sets it to 30, update lowers it by dt while laser_on without
      /// clamping, and a Shoot press turns the laser on only while it is above 0.
      /// </summary>
      public float laser_time
      {
        [CompilationMapping(SourceConstructFlags.Field, 22)]get
        {
          return this.item_laser_time;
        }
      }

      /// <summary>
      /// True after an update step that added afterburner thrust, false otherwise.
      /// </summary>
      public bool afterburner
      {
        [CompilationMapping(SourceConstructFlags.Field, 23)]get
        {
          return this.item_afterburner;
        }
      }

      /// <summary>
      /// Takes twenty-four values by position in field order. Many neighbours share a type
      /// (jet_forward, jet_right, jet_up, or the five ammo ints), so a swapped pair compiles but
      /// mixes fields up; note that jet_right comes before jet_up.
      /// </summary>
      public State(Properties props, HeavyObject.State physx, float jet_forward, float jet_right, float jet_up, float pulling, float rolling, float turning, Microsoft.Xna.Framework.Vector3 direction, Microsoft.Xna.Framework.Vector3 up, Microsoft.Xna.Framework.Vector3 right, bool shooting, bool laser_on, float shooting_cooldown, float health, int fast_fireballs_ammo, int fast_cooldown_ammo, int multiple_fire_ammo, int large_fire_ammo, int missile_ammo, MissileTriggerState missile_trigger, bool fire_depressed, float laser_time, bool afterburner)
      {
        this.item_props = props;
        this.item_physx = physx;
        this.item_jet_forward = jet_forward;
        this.item_jet_right = jet_right;
        this.item_jet_up = jet_up;
        this.item_pulling = pulling;
        this.item_rolling = rolling;
        this.item_turning = turning;
        this.item_direction = direction;
        this.item_up = up;
        this.item_right = right;
        this.item_shooting = shooting;
        this.item_laser_on = laser_on;
        this.item_shooting_cooldown = shooting_cooldown;
        this.item_health = health;
        this.item_fast_fireballs_ammo = fast_fireballs_ammo;
        this.item_fast_cooldown_ammo = fast_cooldown_ammo;
        this.item_multiple_fire_ammo = multiple_fire_ammo;
        this.item_large_fire_ammo = large_fire_ammo;
        this.item_missile_ammo = missile_ammo;
        this.item_missile_trigger = missile_trigger;
        this.item_fire_depressed = fire_depressed;
        this.item_laser_time = laser_time;
        this.item_afterburner = afterburner;
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal Properties item_props;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal HeavyObject.State item_physx;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal float item_jet_forward;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal float item_jet_right;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal float item_jet_up;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal float item_pulling;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal float item_rolling;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal float item_turning;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal Microsoft.Xna.Framework.Vector3 item_direction;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal Microsoft.Xna.Framework.Vector3 item_up;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal Microsoft.Xna.Framework.Vector3 item_right;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal bool item_shooting;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal bool item_laser_on;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal float item_shooting_cooldown;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal float item_health;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal int item_fast_fireballs_ammo;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal int item_fast_cooldown_ammo;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal int item_multiple_fire_ammo;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal int item_large_fire_ammo;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal int item_missile_ammo;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal MissileTriggerState item_missile_trigger;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal bool item_fire_depressed;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal float item_laser_time;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal bool item_afterburner;

      /// <summary>
      /// Folds fields from afterburner back to props with num = -1640531527 + h + (num &lt;&lt; 6)
      /// + (num &gt;&gt; 2), starting from 0. With afterburner true, the first line gives
      /// -1640531527 + 1 = -1640531526. Ints and bools hash as their own values, floats and vectors
      /// go through comp, and nested values use their own GetHashCode(comp).
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int num = 0;
          num = -1640531527 + (this.item_afterburner ? 1 : 0) + ((num << 6) + (num >> 2));
          num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.item_laser_time) + ((num << 6) + (num >> 2));
          num = -1640531527 + (this.item_fire_depressed ? 1 : 0) + ((num << 6) + (num >> 2));
          // missile_trigger, physx and props are called through directly, so a null in any of them
          // throws NullReferenceException here.
          num = -1640531527 + this.item_missile_trigger.GetHashCode(comp) + ((num << 6) + (num >> 2));
          num = -1640531527 + this.item_missile_ammo + ((num << 6) + (num >> 2));
          num = -1640531527 + this.item_large_fire_ammo + ((num << 6) + (num >> 2));
          num = -1640531527 + this.item_multiple_fire_ammo + ((num << 6) + (num >> 2));
          num = -1640531527 + this.item_fast_cooldown_ammo + ((num << 6) + (num >> 2));
          num = -1640531527 + this.item_fast_fireballs_ammo + ((num << 6) + (num >> 2));
          num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.item_health) + ((num << 6) + (num >> 2));
          num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.item_shooting_cooldown) + ((num << 6) + (num >> 2));
          num = -1640531527 + (this.item_laser_on ? 1 : 0) + ((num << 6) + (num >> 2));
          num = -1640531527 + (this.item_shooting ? 1 : 0) + ((num << 6) + (num >> 2));
          num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Vector3>(comp, this.item_right) + ((num << 6) + (num >> 2));
          num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Vector3>(comp, this.item_up) + ((num << 6) + (num >> 2));
          num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Vector3>(comp, this.item_direction) + ((num << 6) + (num >> 2));
          num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.item_turning) + ((num << 6) + (num >> 2));
          num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.item_rolling) + ((num << 6) + (num >> 2));
          num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.item_pulling) + ((num << 6) + (num >> 2));
          num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.item_jet_up) + ((num << 6) + (num >> 2));
          num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.item_jet_right) + ((num << 6) + (num >> 2));
          num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.item_jet_forward) + ((num << 6) + (num >> 2));
          num = -1640531527 + this.item_physx.GetHashCode(comp) + ((num << 6) + (num >> 2));
          num = -1640531527 + this.item_props.GetHashCode(comp) + ((num << 6) + (num >> 2));
          return num;
        }
        else
        {
          return 0;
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
      /// Checks fields in declaration order and returns false at the first mismatch. Floats use
      /// plain ==, so a NaN never matches, while comp is passed to props, physx and missile_trigger
      /// and compares the three vectors.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          Ship.State other = obj as Ship.State;

          if (other != null)
          {
            if (this.item_props.Equals(other.item_props, comp))
            {
              if (this.item_physx.Equals(other.item_physx, comp))
              {
                if (this.item_jet_forward == other.item_jet_forward)
                {
                  if (this.item_jet_right == other.item_jet_right)
                  {
                    if (this.item_jet_up == other.item_jet_up)
                    {
                      if (this.item_pulling == other.item_pulling)
                      {
                        if (this.item_rolling == other.item_rolling)
                        {
                          if (this.item_turning == other.item_turning)
                          {
                            // IEqualityComparer.Equals takes objects, so each Vector3 is boxed
                            // before comp compares it.
                            if (comp.Equals(this.item_direction, other.item_direction))
                            {
                              if (comp.Equals(this.item_up, other.item_up))
                              {
                                if (comp.Equals(this.item_right, other.item_right))
                                {
                                  if (this.item_shooting == other.item_shooting)
                                  {
                                    if (this.item_laser_on == other.item_laser_on)
                                    {
                                      if (this.item_shooting_cooldown == other.item_shooting_cooldown)
                                      {
                                        if (this.item_health == other.item_health)
                                        {
                                          if (this.item_fast_fireballs_ammo == other.item_fast_fireballs_ammo)
                                          {
                                            if (this.item_fast_cooldown_ammo == other.item_fast_cooldown_ammo)
                                            {
                                              if (this.item_multiple_fire_ammo == other.item_multiple_fire_ammo)
                                              {
                                                if (this.item_large_fire_ammo == other.item_large_fire_ammo)
                                                {
                                                  if (this.item_missile_ammo == other.item_missile_ammo)
                                                  {
                                                    // The comparer reaches the missile trigger, but that
                                                    // overload compares its payloads with plain ==.
                                                    if (this.item_missile_trigger.Equals(other.item_missile_trigger, comp))
                                                    {
                                                      if (this.item_fire_depressed == other.item_fire_depressed)
                                                      {
                                                        if (this.item_laser_time == other.item_laser_time)
                                                        {
                                                          // Last field: reached only when all twenty-three
                                                          // fields before it matched.
                                                          return this.item_afterburner == other.item_afterburner;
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
          // Null equals only null.
          return obj != null ? false : true;
        }
      }

      /// <summary>
      /// NaN-tolerant, field-by-field equality in declaration order, returning false at the first
      /// mismatch. Every float field uses the same both-NaN-or-equal test.
      /// </summary>
      public bool Equals(State obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            // props and, later, missile_trigger use their own NaN-tolerant typed Equals; physx
            // uses HeavyObject.State's Equals.
            if (this.item_props.Equals(obj.item_props))
            {
              if (this.item_physx.Equals(obj.item_physx))
              {
                float x = this.item_jet_forward;
                float y = obj.item_jet_forward;
                bool jetForwardBothNaN;

                // A float pair is equal when both are NaN or when they are ==. x != x holds only
                // for NaN, and !(y == y) then checks that y is NaN too. For x = NaN and y = 1,
                // both tests miss and x == y is false.
                if (x != x)
                {
                  jetForwardBothNaN = !(y == y);
                }
                else
                {
                  jetForwardBothNaN = false;
                }

                bool jetForwardEqual;

                if (jetForwardBothNaN)
                {
                  jetForwardEqual = true;
                }
                else
                {
                  jetForwardEqual = x == y;
                }

                if (jetForwardEqual)
                {
                  x = this.item_jet_right;
                  y = obj.item_jet_right;

                  bool jetRightBothNaN;

                  if (x != x)
                  {
                    jetRightBothNaN = !(y == y);
                  }
                  else
                  {
                    jetRightBothNaN = false;
                  }

                  bool jetRightEqual;

                  if (jetRightBothNaN)
                  {
                    jetRightEqual = true;
                  }
                  else
                  {
                    jetRightEqual = x == y;
                  }

                  if (jetRightEqual)
                  {
                    x = this.item_jet_up;
                    y = obj.item_jet_up;

                    bool jetUpBothNaN;

                    if (x != x)
                    {
                      jetUpBothNaN = !(y == y);
                    }
                    else
                    {
                      jetUpBothNaN = false;
                    }

                    bool jetUpEqual;

                    if (jetUpBothNaN)
                    {
                      jetUpEqual = true;
                    }
                    else
                    {
                      jetUpEqual = x == y;
                    }

                    if (jetUpEqual)
                    {
                      x = this.item_pulling;
                      y = obj.item_pulling;

                      bool pullingBothNaN;

                      if (x != x)
                      {
                        pullingBothNaN = !(y == y);
                      }
                      else
                      {
                        pullingBothNaN = false;
                      }

                      bool pullingEqual;

                      if (pullingBothNaN)
                      {
                        pullingEqual = true;
                      }
                      else
                      {
                        pullingEqual = x == y;
                      }

                      if (pullingEqual)
                      {
                        x = this.item_rolling;
                        y = obj.item_rolling;

                        bool rollingBothNaN;

                        if (x != x)
                        {
                          rollingBothNaN = !(y == y);
                        }
                        else
                        {
                          rollingBothNaN = false;
                        }

                        bool rollingEqual;

                        if (rollingBothNaN)
                        {
                          rollingEqual = true;
                        }
                        else
                        {
                          rollingEqual = x == y;
                        }

                        if (rollingEqual)
                        {
                          x = this.item_turning;
                          y = obj.item_turning;

                          bool turningBothNaN;

                          if (x != x)
                          {
                            turningBothNaN = !(y == y);
                          }
                          else
                          {
                            turningBothNaN = false;
                          }

                          bool turningEqual;

                          if (turningBothNaN)
                          {
                            turningEqual = true;
                          }
                          else
                          {
                            turningEqual = x == y;
                          }

                          if (turningEqual)
                          {
                            // Vectors are compared with FSharp.Core's GenericEqualityERIntrinsic
                            // rather than component by component here.
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Vector3>(this.item_direction, obj.item_direction))
                            {
                              if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Vector3>(this.item_up, obj.item_up))
                              {
                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Vector3>(this.item_right, obj.item_right))
                                {
                                  // Bools and ammo ints have no NaN case and compare with plain
                                  // ==.
                                  if (this.item_shooting == obj.item_shooting)
                                  {
                                    if (this.item_laser_on == obj.item_laser_on)
                                    {
                                      // The cooldown can be negative after update; it is compared
                                      // as is.
                                      x = this.item_shooting_cooldown;
                                      y = obj.item_shooting_cooldown;

                                      bool shootingCooldownBothNaN;

                                      if (x != x)
                                      {
                                        shootingCooldownBothNaN = !(y == y);
                                      }
                                      else
                                      {
                                        shootingCooldownBothNaN = false;
                                      }

                                      bool shootingCooldownEqual;

                                      if (shootingCooldownBothNaN)
                                      {
                                        shootingCooldownEqual = true;
                                      }
                                      else
                                      {
                                        shootingCooldownEqual = x == y;
                                      }

                                      if (shootingCooldownEqual)
                                      {
                                        x = this.item_health;
                                        y = obj.item_health;

                                        bool healthBothNaN;

                                        if (x != x)
                                        {
                                          healthBothNaN = !(y == y);
                                        }
                                        else
                                        {
                                          healthBothNaN = false;
                                        }

                                        bool healthEqual;

                                        if (healthBothNaN)
                                        {
                                          healthEqual = true;
                                        }
                                        else
                                        {
                                          healthEqual = x == y;
                                        }

                                        if (healthEqual)
                                        {
                                          if (this.item_fast_fireballs_ammo == obj.item_fast_fireballs_ammo)
                                          {
                                            if (this.item_fast_cooldown_ammo == obj.item_fast_cooldown_ammo)
                                            {
                                              if (this.item_multiple_fire_ammo == obj.item_multiple_fire_ammo)
                                              {
                                                if (this.item_large_fire_ammo == obj.item_large_fire_ammo)
                                                {
                                                  if (this.item_missile_ammo == obj.item_missile_ammo)
                                                  {
                                                    // Uses the typed overload, which counts two NaN lock
                                                    // timers as equal.
                                                    if (this.item_missile_trigger.Equals(obj.item_missile_trigger))
                                                    {
                                                      if (this.item_fire_depressed == obj.item_fire_depressed)
                                                      {
                                                        // laser_time is not clamped by update, so negative
                                                        // values compare like any other.
                                                        x = this.item_laser_time;
                                                        y = obj.item_laser_time;

                                                        bool laserTimeBothNaN;

                                                        if (x != x)
                                                        {
                                                          laserTimeBothNaN = !(y == y);
                                                        }
                                                        else
                                                        {
                                                          laserTimeBothNaN = false;
                                                        }

                                                        bool laserTimeEqual;

                                                        if (laserTimeBothNaN)
                                                        {
                                                          laserTimeEqual = true;
                                                        }
                                                        else
                                                        {
                                                          laserTimeEqual = x == y;
                                                        }

                                                        if (laserTimeEqual)
                                                        {
                                                          return this.item_afterburner == obj.item_afterburner;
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
          // Null equals only null.
          return obj == null ? true : false;
        }
      }

      /// <summary>
      /// Non-State and null arguments are unequal; otherwise the typed Equals(State) decides.
      /// </summary>
      public override bool Equals(object obj)
      {
        Ship.State other = obj as Ship.State;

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
