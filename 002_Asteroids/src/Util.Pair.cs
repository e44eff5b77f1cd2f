/*
 * Pair is an immutable two-field struct with structural equality, hashing and ordering. The array
 * helpers use it to zip values and to carry a fold's accumulator along with its index.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections;

namespace Asteroids {

  public static partial class Util {

    /// <summary> 
    /// Pair of values
    /// </summary> 
    [Serializable]
    public struct Pair<a,b> : IEquatable<Pair<a,b>>, IStructuralEquatable, IComparable<Pair<a,b>>, IComparable, IStructuralComparable {
      internal a _fst;
      internal b _snd;

      public a fst { get {return _fst;} }

      public b snd { get {return _snd;} }

      public Pair(a f, b s)
      {
        _fst = f;
        _snd = s;
      }

      public int CompareTo(Pair<a,b> obj)
      {
        // Comparison is lexicographic: fst decides unless it ties, then snd decides. Example:
        // (1,"z") sorts before (2,"a"), and (1,"a") sorts before (1,"b").
        int c  = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<a>(LanguagePrimitives.GenericComparer, _fst, obj._fst );
        if(c < 0)  
          return c;
        if(c > 0) 
          return c;
        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<b>(LanguagePrimitives.GenericComparer, _snd, obj._snd );
      }

      public int CompareTo(object obj)
      {
        return CompareTo((Pair<a,b>)obj);
      }

      /// <summary>
      /// Uses the given comparer for both fields; an obj that is not a Pair throws from the cast.
      /// </summary>
      public int CompareTo(object obj , IComparer comp)
      {
        var vals = (Pair<a,b>)obj;
        int c  = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, _fst , vals.fst);
        if(c < 0) 
          return c;
        if(c > 0) 
          return c;
        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, _snd ,vals.snd);
      }

      /// <summary>
      /// Hashes snd first and then fst with the same mixing as Range, so swapping the two values
      /// generally changes the hash.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        int res                    = 0;
        res                        = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<b>(comp, _snd)
                                     + ((res << 6) + (res >> 2)));
        return        -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<a>(comp, _fst)
                                     + ((res << 6) + (res >> 2)));
      }

      public override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Uses the given comparer's equality. Equals(Pair) below uses F# ER equality instead, where
      /// NaN equals NaN.
      /// </summary>
      public bool Equals(object obj , IEqualityComparer comp)
      {
        if(!(obj is Pair<a,b>))
          return false;
        var vals = (Pair<a,b>)obj;
        if(LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<a>(comp,_fst,vals.fst))
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<b>(comp,_snd,vals.snd);
        return false;
      }

      public bool Equals(Pair<a,b> obj)
      {
        if(LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_fst, obj._fst))
          return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_snd, obj._snd);
        return false;
      }

      public override bool Equals(object obj)
      {
        if(!(obj is Pair<a,b>))
          return false;
        return Equals((Pair<a,b>)obj);
      }
    }
  }
}
