/*
 * A Timer wraps a single float, the time left, in an immutable single-case union with structural
 * comparison, hashing and equality on that float. updateTimer builds a new Timer by subtracting
 * the step time, and falls back to the shared timedOutTimer once the result goes negative.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Asteroids {
  public static partial class Util {

    /// <summary> 
    /// a TIMER holds a remaining lifespan; it is active while
    /// the remaining time is > 0 
    /// </summary> 
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class Timer : IEquatable<Timer>, IStructuralEquatable, IComparable<Timer>, IComparable, IStructuralComparable {   
      /// <summary>
      /// Holds the remaining time, in the same units as the dt passed to updateTimer.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly float item;

      public static Timer NewTimer(float item){
        return new Timer(item);
      }

      [System.Diagnostics.DebuggerNonUserCode]
      internal Timer(float item){
        this.item = item;
      }

      [System.Diagnostics.DebuggerNonUserCode]
      public float Item 
      { [System.Diagnostics.DebuggerNonUserCode] get {return item; }}

      /// <summary>
      /// The tag is always 0 because there is only one case.
      /// </summary>
      [System.Diagnostics.DebuggerNonUserCode]
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public int Tag { [System.Diagnostics.DebuggerNonUserCode] get {return 0; }}

      [System.Diagnostics.DebuggerNonUserCode]
      [SpecialName]
      internal object __DebugDisplay()
      {
        // The debugger display formats the timer with F# %A structured printing.
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Timer,string>>(new PrintfFormat<FSharpFunc<Timer,string>,Unit,string,string,string>("%+0.8A")).Invoke(this);
      }

      /// <summary>
      /// A null obj fails the is test and returns 1, so null sorts before any timer. When either
      /// value is NaN, none of the three direct tests match and F# generic comparison decides.
      /// </summary>
      public int CompareTo(Timer obj)
      {
        if(this is Timer)
        {
          if(obj is Timer)
          {
            IComparer comp = LanguagePrimitives.GenericComparer;
            float remaining = item;
            float otherRemaining = obj.item;
            {
              if (remaining < otherRemaining) {
                return -1;
              }
              if (remaining > otherRemaining) {
                return 1;
              }
              if (remaining == otherRemaining) {
                return 0;
              }
              return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, remaining, otherRemaining);
            }
          }
          return 1;
        }
        else if(obj is Timer)
        {
          return -1;
        }
        return 0;
      }

      public int CompareTo(object obj)
      {
        return CompareTo((Timer)obj);
      }

      /// <summary>
      /// Works like CompareTo(Timer) but uses the given comparer for the NaN case; an obj that is
      /// not a Timer throws from the cast.
      /// </summary>
      public int CompareTo(object obj , IComparer comp)
      {
        Timer other = (Timer)obj;
        if(this is Timer)
        {
          if(other is Timer)
          {
            float remaining = item;
            float otherRemaining = other.item;
            {
              if (remaining < otherRemaining) {
                return -1;
              }
              if (remaining > otherRemaining) {
                return 1;
              }
              if (remaining == otherRemaining) {
                return 0;
              }
              return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, remaining, otherRemaining);
            }
          }
          return 1;
        }
        else if(other is Timer)
        {
          return -1;
        }
        return 0;
      }

      /// <summary>
      /// Mixes the float's hash, taken with comp, into a seed of 0 using the same shift-and-add
      /// step as Range.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if(this is Timer)
        {
          {
            int result = 0;
            result = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, item) + ((result << 6) + (result >> 2)));
            return result;
          }
        }
        return 0;
      }

      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer );
      }

      /// <summary>
      /// Uses == on the floats, so a timer holding NaN is never equal here, not even to itself,
      /// unlike in Equals(Timer).
      /// </summary>
      public bool Equals(object obj , IEqualityComparer comp)
      {
        if(this is Timer)
        {
          Timer timer = obj as Timer ;
          if(timer != null)
          {
            return item == timer.item;
          }
          return false;
        }
        return obj == null ;
      }

      public bool Equals(Timer obj)
      {
        if(this == null) 
        {
          return obj == null;
        }

        else if(!(obj == null))
        {
          {
            float remaining = item;
            float otherRemaining = obj.item;
            // Two NaN values count as equal here, so a NaN timer still equals itself.
            if(remaining != remaining && !(otherRemaining == otherRemaining))
              return true;
            return remaining == otherRemaining;
          }
        }
        return false;
      }

      public sealed override bool Equals(object obj)
      {
        Timer timer = obj as Timer ;
        if(timer != null)
          return Equals(timer);
        return false;
      }

    }

    /// <summary>
    /// A single instance is created once, and every timer that runs out becomes this same object.
    /// </summary>
    static readonly Timer _timedOutTimer = Timer.NewTimer(0f);

    /// <summary> a timer that has run out </summary> 
    public static Timer timedOutTimer { get { return _timedOutTimer; } }

    /// <summary> 
    /// count a timer down by dt; once below zero it is timed out
    /// </summary> 
    public static Timer updateTimer( float dt , Timer timer )
    {
      // Example: item 0.5 with dt 0.2 gives a new Timer(0.3), while item 0.1 with dt 0.2 gives
      // -0.1 and returns timedOutTimer. An exact 0 makes a new Timer(0), which equals
      // timedOutTimer and is inactive under isActiveTimer.
      float remaining = timer.item - dt;
      if ( remaining >= 0f )
        return Timer.NewTimer( remaining );
      return timedOutTimer;
    }
  }

}
