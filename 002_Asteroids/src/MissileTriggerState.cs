/*
 * Tracks where the ship's missile launcher is in its cycle, as a tagged union of five states.
 * Ready and Detonate carry no data, Acquiring holds a target index and a lock timer, and Launching
 * and Fired each hold an int. Unlike Control, the base class is not abstract, because Ready and
 * Detonate are single shared instances of the base class itself, returned by static properties.
 * shootMissile and updateMissileAquisition move a ship between these states, and the members here
 * give them value equality, hashing and ordering: tag first, payload second, with the same NaN
 * split between the two Equals paths as Control.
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
    /// Orders two states with the same tag using FSharp.Core's generic comparer.
    /// </summary>
    internal static int compareMissileTrigger(MissileTriggerState @this, MissileTriggerState obj, Unit unitVar)
    {
      return compareMissileTriggerWith(LanguagePrimitives.GenericComparer, @this, obj, unitVar);
    }

    /// <summary>
    /// Called only with matching tags, so the casts hold. Acquiring orders by target index, then by
    /// lock timer; Launching and Fired order by their int; Ready and Detonate carry nothing, so any
    /// two of the same tag compare as 0.
    /// </summary>
    internal static int compareMissileTriggerWith(IComparer comp, MissileTriggerState @this, MissileTriggerState objCast, Unit unitVar)
    {
      switch (@this.Tag)
      {
        case MissileTriggerState.Tags.Acquiring:
        {
          MissileTriggerState.Acquiring acquiring1 = (MissileTriggerState.Acquiring) @this;
          MissileTriggerState.Acquiring acquiring2 = (MissileTriggerState.Acquiring) objCast;
          // The target index decides first, so Acquiring(1, 0.5) sorts before Acquiring(2, 0.1).
          int c = acquiring1.item1.CompareTo(acquiring2.item1);

          if (c != 0)
          {
            return c;
          }

          float x = acquiring1.item2;
          float y = acquiring2.item2;

          if (x < y)
          {
            return -1;
          }

          if (x > y)
          {
            return 1;
          }

          if (x == y)
          {
            return 0;
          }

          // Reached only when a lock timer is NaN; the comparer decides where it sorts.
          return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, x, y);
        }
        case MissileTriggerState.Tags.Launching:
          return ((MissileTriggerState.Launching) @this).item.CompareTo(((MissileTriggerState.Launching) objCast).item);
        case MissileTriggerState.Tags.Fired:
          return ((MissileTriggerState.Fired) @this).item.CompareTo(((MissileTriggerState.Fired) objCast).item);
        default:
          return 0;
      }
    }

    ///Missile firing state
    [CompilationMapping(SourceConstructFlags.SumType)]
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class MissileTriggerState : IEquatable<MissileTriggerState>, IStructuralEquatable,
                                       IComparable<MissileTriggerState>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Returns the one shared instance built at type load, so every Ready obtained here is the
      /// same object.
      /// </summary>
      public static MissileTriggerState Ready
      {
        [DebuggerHidden,CompilationMapping(SourceConstructFlags.UnionCase, 0)]get
        {
          return Ship.MissileTriggerState._unique_Ready;
        }
      }

      public bool IsReady
      {
        [DebuggerHidden]get
        {
          return this.Tag == Tags.Ready;
        }
      }

      /// <summary>
      /// item1 is the candidate target's index into the targets array, -1 for none. item2 is the
      /// lock timer, which acquire_new_target counts down while the same target stays best.
      /// </summary>
      public static MissileTriggerState NewAcquiring(int item1, float item2)
      {
        return new MissileTriggerState.Acquiring(item1, item2);
      }

      public bool IsAcquiring
      {
        [DebuggerHidden]get
        {
          return this.Tag == Tags.Acquiring;
        }
      }

      /// <summary>
      /// updateMissileAquisition stores here the index of the target that was locked when the
      /// missile launched.
      /// </summary>
      public static MissileTriggerState NewLaunching(int item)
      {
        return new MissileTriggerState.Launching(item);
      }

      public bool IsLaunching
      {
        [DebuggerHidden]get
        {
          return this.Tag == Tags.Launching;
        }
      }

      public static MissileTriggerState NewFired(int item)
      {
        return new MissileTriggerState.Fired(item);
      }

      public bool IsFired
      {
        [DebuggerHidden]get
        {
          return this.Tag == Tags.Fired;
        }
      }

      /// <summary>
      /// Shared instance, like Ready. shootMissile moves to it when the button is pressed again
      /// after being released in the Fired state.
      /// </summary>
      public static MissileTriggerState Detonate
      {
        [DebuggerHidden,CompilationMapping(SourceConstructFlags.UnionCase, 4)]get
        {
          return Ship.MissileTriggerState._unique_Detonate;
        }
      }

      public bool IsDetonate
      {
        [DebuggerHidden]get
        {
          return this.Tag == Tags.Detonate;
        }
      }

      /// <summary>
      /// These values match the Tag each case passes to its base constructor, so switches and Is*
      /// tests can use the names.
      /// </summary>
      public static class Tags
      {
        public const int Ready = 0;
        public const int Acquiring = 1;
        public const int Launching = 2;
        public const int Fired = 3;
        public const int Detonate = 4;
      }

      [DebuggerHidden]internal MissileTriggerState(int _tag)
      {
        this._tag = _tag;
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly int _tag;
      /// <summary>
      /// Created once when the type loads; the Ready and Detonate properties return these
      /// instances.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal static readonly MissileTriggerState _unique_Ready = new Ship.MissileTriggerState(Tags.Ready);
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal static readonly MissileTriggerState _unique_Detonate = new Ship.MissileTriggerState(Tags.Detonate);

      public int Tag
      {
        [DebuggerHidden]get
        {
          return this._tag;
        }
      }

      [DebuggerHidden,CompilerGenerated]internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Ship.MissileTriggerState, string>>(new PrintfFormat<FSharpFunc<Ship.MissileTriggerState, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
      }

      public sealed override bool Equals(object obj)
      {
        Ship.MissileTriggerState other = obj as Ship.MissileTriggerState;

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
      /// Null equals only null, and different tags are unequal. Acquiring counts two NaN timers as
      /// equal, since x != x holds only for NaN. Ready and Detonate fall to the default branch and
      /// are equal whenever their tags match.
      /// </summary>
      public bool Equals(Ship.MissileTriggerState obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int _tag1 = this._tag;
            int _tag2 = obj._tag;

            if (_tag1 == _tag2)
            {
              switch (this.Tag)
              {
                case Tags.Acquiring:
                {
                  Acquiring acquiring1 = (Acquiring) this;
                  Acquiring acquiring2 = (Acquiring) obj;

                  if (acquiring1.item1 == acquiring2.item1)
                  {
                    float stale1 = acquiring1.item2;
                    float stale2 = acquiring2.item2;

                    return (stale1 != stale1 && stale2 != stale2) || stale1 == stale2;
                  }
                  else
                  {
                    return false;
                  }
                }
                case Tags.Launching:
                  return ((Launching) this).item == ((Launching) obj).item;
                case Tags.Fired:
                  return ((Fired) this).item == ((Fired) obj).item;
                default:
                  return true;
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
      /// Uses plain == throughout, so a NaN timer never matches, and the comparer is not consulted.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          Ship.MissileTriggerState other = obj as Ship.MissileTriggerState;

          if (other != null)
          {
            int _tag1 = this._tag;
            int _tag2 = other._tag;

            if (_tag1 == _tag2)
            {
              switch (this.Tag)
              {
                case Tags.Acquiring:
                {
                  Acquiring acquiring1 = (Acquiring) this;
                  Acquiring acquiring2 = (Acquiring) other;

                  return acquiring1.item1 == acquiring2.item1 && acquiring1.item2 == acquiring2.item2;
                }
                case Tags.Launching:
                  return ((Launching) this).item == ((Launching) other).item;
                case Tags.Fired:
                  return ((Fired) this).item == ((Fired) other).item;
                default:
                  return true;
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

      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Each case with data seeds num with its tag and folds payloads in as hashControl does, with
      /// Acquiring mixing the timer before the index. Detonate returns 4 and Ready returns 0
      /// without mixing. For example, Launching(3) gives -1640531527 + (3 + 128 + 0) = -1640531396.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int num;

          switch (this.Tag)
          {
            case Tags.Acquiring:
            {
              Acquiring acquiring = (Acquiring) this;
              num = 1;
              num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, acquiring.item2) + ((num << 6) + (num >> 2)));
              num = -1640531527 + (acquiring.item1 + ((num << 6) + (num >> 2)));
              return num;
            }
            case Tags.Launching:
              num = 2;
              num = -1640531527 + (((Launching) this).item + ((num << 6) + (num >> 2)));
              return num;
            case Tags.Fired:
              num = 3;
              num = -1640531527 + (((Fired) this).item + ((num << 6) + (num >> 2)));
              return num;
            case Tags.Detonate:
              return 4;
            default:
              return 0;
          }
        }
        else
        {
          return 0;
        }
      }

      /// <summary>
      /// Tag difference first, so Ready &lt; Acquiring &lt; Launching &lt; Fired &lt; Detonate;
      /// Fired against Ready gives 3.
      /// </summary>
      public int CompareTo(Ship.MissileTriggerState obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int _tag1 = this._tag;
            int _tag2 = obj._tag;

            if (_tag1 == _tag2)
            {
              return Ship.compareMissileTrigger(this, obj, null);
            }
            else
            {
              return _tag1 - _tag2;
            }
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
      /// A non-MissileTriggerState argument makes the cast throw InvalidCastException.
      /// </summary>
      public int CompareTo(object obj)
      {
        return this.CompareTo((Ship.MissileTriggerState) obj);
      }

      public int CompareTo(object obj, IComparer comp)
      {
        Ship.MissileTriggerState other = (Ship.MissileTriggerState) obj;

        if (this != null)
        {
          if (other != null)
          {
            int _tag1 = this._tag;
            int _tag2 = other._tag;

            if (_tag1 == _tag2)
            {
              return Ship.compareMissileTriggerWith(comp, this, other, null);
            }
            else
            {
              return _tag1 - _tag2;
            }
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
      [Serializable,DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class Acquiring : MissileTriggerState
      {
        [DebuggerHidden]internal Acquiring(int item1, float item2) : base(Tags.Acquiring)
        {
          this.item1 = item1;
          this.item2 = item2;
        }

        /// <summary>
        /// Target index, -1 while no target scores below the threshold.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly int item1;
        /// <summary>
        /// Lock timer: reset to 1.0 on a new target and lowered by dt on each call that keeps the
        /// same target.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item2;

        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        public int Item1
        {
          [DebuggerHidden]get
          {
            return this.item1;
          }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
        public float Item2
        {
          [DebuggerHidden]get
          {
            return this.item2;
          }
        }
      }


      [Serializable,DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class Launching : MissileTriggerState
      {
        [DebuggerHidden]internal Launching(int item) : base(Tags.Launching)
        {
          this.item = item;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly int item;

        [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
        public int Item
        {
          [DebuggerHidden]get
          {
            return this.item;
          }
        }
      }


      [Serializable,DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class Fired : MissileTriggerState
      {
        [DebuggerHidden]internal Fired(int item) : base(Tags.Fired)
        {
          this.item = item;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly int item;

        [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
        public int Item
        {
          [DebuggerHidden]get
          {
            return this.item;
          }
        }
      }
    }
  }

}
