/*
 * Represents one player input to the ship as a tagged union with seven cases. Each case is a
 * nested subclass of Control, told apart by the integer Tag: PullTurn (tag 0, two floats); Roll,
 * Forward, Up and Right (tags 1 to 4, one float each); and Shoot and ShootMissile (tags 5 and 6,
 * one bool each). sendControl reads the case and its payload to change one part of a ship State.
 * The public Equals, GetHashCode and CompareTo members deal with null and compare tags first, then
 * pass same-tag pairs to the Ship helpers at the top, which switch on Tag and compare payloads.
 * The two equality paths differ on NaN: Equals(Control) counts two NaN payloads as equal, but
 * Equals(object, IEqualityComparer) uses plain == and does not.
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
    /// Orders two controls of the same case with FSharp.Core's generic comparer. Both CompareTo
    /// overloads call down here only after checking that the tags match, and the casts below rely
    /// on that.
    /// </summary>
    internal static int compareControl(Control @this, Control obj, Unit unitVar)
    {
      return compareControlWith(LanguagePrimitives.GenericComparer, @this, obj, unitVar);
    }

    /// <summary>
    /// Orders payloads for two controls of the same case. Float cases load their values into x and
    /// y and fall through to the shared float comparison at the end, while bool cases return at
    /// once, with false ordering before true. PullTurn compares item1 first and looks at item2 only
    /// on a tie, so PullTurn(0.2, 0.9) orders before PullTurn(0.3, 0) with result -1.
    /// </summary>
    internal static int compareControlWith(IComparer comp, Control @this, Control objCast, Unit unitVar)
    {
      float x;
      float y;

      // There is no case 0 because PullTurn, tag 0, is handled by the default branch, which casts
      // both sides to PullTurn.
      switch (@this.Tag)
      {
        case 1:
          x = ((Control.Roll) @this).item;
          y = ((Control.Roll) objCast).item;
          break;
        case 2:
          x = ((Control.Forward) @this).item;
          y = ((Control.Forward) objCast).item;
          break;
        case 3:
          x = ((Control.Up) @this).item;
          y = ((Control.Up) objCast).item;
          break;
        case 4:
          x = ((Control.Right) @this).item;
          y = ((Control.Right) objCast).item;
          break;
        case 5:
          return ((Control.Shoot) @this).item.CompareTo(((Control.Shoot) objCast).item);
        case 6:
          return ((Control.ShootMissile) @this).item.CompareTo(((Control.ShootMissile) objCast).item);
        default:
        {
          Control.PullTurn turn1 = (Control.PullTurn) @this;
          Control.PullTurn turn2 = (Control.PullTurn) objCast;
          float x1 = turn1.item1;
          float y1 = turn2.item1;
          // Applies the same float rule as the end of the method, inline for item1. The comparer
          // is consulted only when none of <, > or == holds, which happens only when item1 on
          // either side is NaN.
          int c = x1 < y1 ? -1 : (x1 > y1 ? 1 : (x1 == y1 ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, x1, y1)));

          // A non-zero result on item1 settles the order, so item2 is only a tie-breaker.
          if (c != 0)
          {
            return c;
          }

          x = turn1.item2;
          y = turn2.item2;
          break;
        }
      }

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

      // This line is reached only when x or y is NaN, because the three tests above settle all
      // ordinary values. The comparer passed in decides where NaN sorts.
      return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, x, y);
    }

    /// <summary>
    /// Mixes the case into the hash, so equal payloads in different cases hash differently. num
    /// starts at the tag, and each value h is folded in as -1640531527 + (h + (num &lt;&lt; 6) +
    /// (num &gt;&gt; 2)). For example, Shoot(true) gives -1640531527 + (1 + 320 + 1) = -1640531205.
    /// PullTurn starts from 0 and folds item2 in before item1.
    /// </summary>
    internal static int hashControl(IEqualityComparer comp, Control @this, Unit unitVar)
    {
      int num;

      switch (@this.Tag)
      {
        case 1:
          num = 1;
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, ((Control.Roll) @this).item) + ((num << 6) + (num >> 2)));
          return num;
        case 2:
          num = 2;
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, ((Control.Forward) @this).item) + ((num << 6) + (num >> 2)));
          return num;
        case 3:
          num = 3;
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, ((Control.Up) @this).item) + ((num << 6) + (num >> 2)));
          return num;
        case 4:
          num = 4;
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, ((Control.Right) @this).item) + ((num << 6) + (num >> 2)));
          return num;
        case 5:
          num = 5;
          // Bools hash as 1 or 0 directly and do not go through the comparer.
          num = -1640531527 + ((((Control.Shoot) @this).item ? 1 : 0) + ((num << 6) + (num >> 2)));
          return num;
        case 6:
          num = 6;
          num = -1640531527 + ((((Control.ShootMissile) @this).item ? 1 : 0) + ((num << 6) + (num >> 2)));
          return num;
        default:
        {
          Control.PullTurn turn = (Control.PullTurn) @this;
          num = 0;
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, turn.item2) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, turn.item1) + ((num << 6) + (num >> 2)));
          return num;
        }
      }
    }

    /// <summary>
    /// Payload equality with plain ==, used by Equals(object, IEqualityComparer), so a NaN payload
    /// never equals anything, itself included. Callers have already matched the tags, which is what
    /// the casts rely on.
    /// </summary>
    internal static bool equalsControlWith(Control @this, Control that, Unit unitVar)
    {
      switch (@this.Tag)
      {
        case 1:
          return ((Control.Roll) @this).item == ((Control.Roll) that).item;
        case 2:
          return ((Control.Forward) @this).item == ((Control.Forward) that).item;
        case 3:
          return ((Control.Up) @this).item == ((Control.Up) that).item;
        case 4:
          return ((Control.Right) @this).item == ((Control.Right) that).item;
        case 5:
          return ((Control.Shoot) @this).item == ((Control.Shoot) that).item;
        case 6:
          return ((Control.ShootMissile) @this).item == ((Control.ShootMissile) that).item;
        default:
        {
          Control.PullTurn turn1 = (Control.PullTurn) @this;
          Control.PullTurn turn2 = (Control.PullTurn) that;
          return turn1.item1 == turn2.item1 && turn1.item2 == turn2.item2;
        }
      }
    }

    /// <summary>
    /// Payload equality for Equals(Control). It works like equalsControlWith, except that a float
    /// pair also counts as equal when both sides are NaN, tested with x != x, which holds only for
    /// NaN. So Roll(NaN) equals Roll(NaN) here but not in equalsControlWith.
    /// </summary>
    internal static bool equalsControl(Control @this, Control obj, Unit unitVar)
    {
      float x;
      float y;

      switch (@this.Tag)
      {
        case 1:
          x = ((Control.Roll) @this).item;
          y = ((Control.Roll) obj).item;
          break;
        case 2:
          x = ((Control.Forward) @this).item;
          y = ((Control.Forward) obj).item;
          break;
        case 3:
          x = ((Control.Up) @this).item;
          y = ((Control.Up) obj).item;
          break;
        case 4:
          x = ((Control.Right) @this).item;
          y = ((Control.Right) obj).item;
          break;
        case 5:
          return ((Control.Shoot) @this).item == ((Control.Shoot) obj).item;
        case 6:
          return ((Control.ShootMissile) @this).item == ((Control.ShootMissile) obj).item;
        default:
        {
          Control.PullTurn turn1 = (Control.PullTurn) @this;
          Control.PullTurn turn2 = (Control.PullTurn) obj;
          float x1 = turn1.item1;
          float y1 = turn2.item1;

          // Returns false on item1 unless both values are NaN or they are ==. item2 is then
          // checked by the shared return at the end of the method.
          if (!((x1 != x1 && y1 != y1) || x1 == y1))
          {
            return false;
          }

          x = turn1.item2;
          y = turn2.item2;
          break;
        }
      }

      return (x != x && y != y) || x == y;
    }

    /// <summary>
    /// Abstract base of the seven cases. Every constructor is internal, so code outside the
    /// assembly gets instances from the New* factories, and each Is* property tests Tag against the
    /// number its subclass passes to base.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.SumType)]
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public abstract class Control : IEquatable<Control>, IStructuralEquatable,
                                    IComparable<Control>, IComparable, IStructuralComparable
    {
      public static Control NewShootMissile(bool item)
      {
        return new Control.ShootMissile(item);
      }

      public bool IsShootMissile
      {
        [DebuggerHidden]get
        {
          return this.Tag == 6;
        }
      }

      public static Control NewShoot(bool item)
      {
        return new Control.Shoot(item);
      }

      public bool IsShoot
      {
        [DebuggerHidden]get
        {
          return this.Tag == 5;
        }
      }

      public static Control NewRight(float item)
      {
        return new Control.Right(item);
      }

      public bool IsRight
      {
        [DebuggerHidden]get
        {
          return this.Tag == 4;
        }
      }

      public static Control NewUp(float item)
      {
        return new Control.Up(item);
      }

      public bool IsUp
      {
        [DebuggerHidden]get
        {
          return this.Tag == 3;
        }
      }

      public static Control NewForward(float item)
      {
        return new Control.Forward(item);
      }

      public bool IsForward
      {
        [DebuggerHidden]get
        {
          return this.Tag == 2;
        }
      }

      public static Control NewRoll(float item)
      {
        return new Control.Roll(item);
      }

      public bool IsRoll
      {
        [DebuggerHidden]get
        {
          return this.Tag == 1;
        }
      }

      /// <summary>
      /// applyPullTurn reads item1 as the turn amount and item2 as the pull amount.
      /// </summary>
      public static Control NewPullTurn(float item1, float item2)
      {
        return new Control.PullTurn(item1, item2);
      }

      public bool IsPullTurn
      {
        [DebuggerHidden]get
        {
          return this.Tag == 0;
        }
      }

      [DebuggerHidden]internal Control(int _tag)
      {
        this._tag = _tag;
      }

      /// <summary>
      /// Fixed per subclass at construction; Equals, CompareTo and the Ship helpers all switch on
      /// it.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly int _tag;

      public int Tag
      {
        [DebuggerHidden]get
        {
          return this._tag;
        }
      }

      [DebuggerHidden,CompilerGenerated]internal object __DebugDisplay()
      {
        // Builds the debugger text with the FSharp.Core %A structured formatter.
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Control, string>>(new PrintfFormat<FSharpFunc<Control, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
      }

      /// <summary>
      /// Anything that is not a Control, null included, is unequal; otherwise the NaN-tolerant
      /// Equals(Control) decides.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        Control other = obj as Control;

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
      /// Null equals only null, and different tags are unequal without the payloads being read.
      /// </summary>
      public bool Equals(Control obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int _tag1 = this._tag;
            int _tag2 = obj._tag;

            if (_tag1 == _tag2)
            {
              return Ship.equalsControl(this, obj, null);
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
      /// Takes a comparer but does not pass it on: same-tag payloads are checked by
      /// equalsControlWith with plain ==, so NaN payloads are unequal here.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          Control other = obj as Control;

          if (other != null)
          {
            int _tag1 = this._tag;
            int _tag2 = other._tag;

            if (_tag1 == _tag2)
            {
              return Ship.equalsControlWith(this, other, null);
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
      /// Hashes through FSharp.Core's generic equality comparer, which hashControl then uses for
      /// float payloads.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          return Ship.hashControl(comp, this, null);
        }
        else
        {
          return 0;
        }
      }

      /// <summary>
      /// Orders by tag first, and different cases return the tag difference. Roll (1) against Shoot
      /// (5) gives -4, so the case order is PullTurn, Roll, Forward, Up, Right, Shoot,
      /// ShootMissile. A non-null control sorts after null.
      /// </summary>
      public int CompareTo(Control obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int _tag1 = this._tag;
            int _tag2 = obj._tag;

            if (_tag1 == _tag2)
            {
              return Ship.compareControl(this, obj, null);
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
      /// A non-Control argument makes the cast throw InvalidCastException. A null argument casts
      /// through, and this control then sorts after it.
      /// </summary>
      public int CompareTo(object obj)
      {
        return this.CompareTo((Ship.Control) obj);
      }

      /// <summary>
      /// Same order as CompareTo(Control), but the caller's comparer reaches compareControlWith,
      /// where it matters only for NaN floats.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        Control other = (Control) obj;

        if (this != null)
        {
          if (other != null)
          {
            int _tag1 = this._tag;
            int _tag2 = other._tag;

            if (_tag1 == _tag2)
            {
              return Ship.compareControlWith(comp, this, other, null);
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
      public class PullTurn : Control
      {
        [DebuggerHidden]internal PullTurn(float item1, float item2) : base(0)
        {
          this.item1 = item1;
          this.item2 = item2;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item2;

        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        public float Item1
        {
          [DebuggerHidden]get
          {
            return this.item1;
          }
        }

        [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
        public float Item2
        {
          [DebuggerHidden]get
          {
            return this.item2;
          }
        }
      }


      [Serializable,DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class Roll : Control
      {
        [DebuggerHidden]internal Roll(float item) : base(1)
        {
          this.item = item;
        }

        /// <summary>
        /// Roll input; sendControl stores its cube as the ship's rolling.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item;

        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        public float Item
        {
          [DebuggerHidden]get
          {
            return this.item;
          }
        }
      }


      [Serializable,DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class Forward : Control
      {
        [DebuggerHidden]internal Forward(float item) : base(2)
        {
          this.item = item;
        }

        /// <summary>
        /// Forward jet input, copied unchanged into jet_forward.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item;

        [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
        public float Item
        {
          [DebuggerHidden]get
          {
            return this.item;
          }
        }
      }


      [Serializable,DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class Up : Control
      {
        [DebuggerHidden]internal Up(float item) : base(3)
        {
          this.item = item;
        }

        /// <summary>
        /// Up jet input, copied unchanged into jet_up.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item;

        [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
        public float Item
        {
          [DebuggerHidden]get
          {
            return this.item;
          }
        }
      }


      [Serializable,DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class Right : Control
      {
        [DebuggerHidden]internal Right(float item) : base(4)
        {
          this.item = item;
        }

        /// <summary>
        /// Right jet input, copied unchanged into jet_right.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly float item;

        [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
        public float Item
        {
          [DebuggerHidden]get
          {
            return this.item;
          }
        }
      }


      [Serializable,DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class Shoot : Control
      {
        [DebuggerHidden]internal Shoot(bool item) : base(5)
        {
          this.item = item;
        }

        /// <summary>
        /// Fire button state. A press with laser time left turns the laser on; otherwise the value
        /// becomes the ship's shooting flag.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly bool item;

        [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
        public bool Item
        {
          [DebuggerHidden]get
          {
            return this.item;
          }
        }
      }


      [Serializable,DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class ShootMissile : Control
      {
        [DebuggerHidden]internal ShootMissile(bool item) : base(6)
        {
          this.item = item;
        }

        /// <summary>
        /// Missile button state; shootMissile uses it to advance the missile trigger.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly bool item;

        [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
        public bool Item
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
