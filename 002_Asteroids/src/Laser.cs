/*
 * Finds what a laser beam strikes first among static asteroids, dynamic asteroids and missiles,
 * and reports it as a LaserHit value. getHit runs getAsteroidHit on both asteroid sets and
 * getMissileHit on the missile array, then keeps the candidate with the smallest distance. Both
 * search functions cast one ray per vector returned by WarpCoord.getAlternativePositions, each ray
 * starting at pos plus that vector, and test the rays against bounding spheres. The best (index,
 * distance) pair builds up in an FSharpRef through a closure class passed to
 * ArrayModule.IterateIndexed, and the ref is read only after that iteration ends. LaserHit is a
 * tagged union, and its tag drives equality, ordering and hashing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Asteroids
{
    /// <summary>
    /// Static holder for the hit type and the three search functions. It keeps no state between
    /// calls.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static class Laser
    {
        /// <summary>
        /// A four-case result: Missile (tag 0), DynamicAsteroid (1) and StaticAsteroid (2) each
        /// carry an int index, and NoHit (3) carries nothing. The constructor is internal, so only
        /// the nested subclasses and the shared NoHit instance exist. Every comparison, hash and
        /// Is* test reads the tag fixed at construction.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
        [System.Serializable]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public class LaserHit : System.IEquatable<LaserHit>, System.Collections.IStructuralEquatable, System.IComparable<LaserHit>, System.IComparable, System.Collections.IStructuralComparable
        {
            /// <summary>
            /// Read directly on the other operand by CompareTo and Equals. A subclass must pass
            /// base the tag that matches its own type, or the casts in those switches would fail.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// One shared instance stands for every NoHit, so NoHit values are equal by reference
            /// as well as by Equals. getHit starts from this value.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly LaserHit _unique_NoHit = new LaserHit(3);
            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public static LaserHit NoHit {
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 3)]
                get { return _unique_NoHit; }
            }
            
            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsNoHit {
                [System.Diagnostics.DebuggerNonUserCode]
                get { return (_tag == 3); }
            }
            /// <summary>
            /// Each New* factory builds its subclass. getHit passes these factories as converters
            /// so that a found index is wrapped in the matching case.
            /// </summary>
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
            public static LaserHit NewStaticAsteroid(int item) {
                return new LaserHit.StaticAsteroid(item);
            }
            
            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsStaticAsteroid {
                [System.Diagnostics.DebuggerNonUserCode]
                get { return (_tag == 2); }
            }
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
            public static LaserHit NewDynamicAsteroid(int item) {
                return new LaserHit.DynamicAsteroid(item);
            }
            
            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsDynamicAsteroid {
                [System.Diagnostics.DebuggerNonUserCode]
                get { return (_tag == 1); }
            }
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
            public static LaserHit NewMissile(int item) {
                return new LaserHit.Missile(item);
            }
            
            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsMissile {
                [System.Diagnostics.DebuggerNonUserCode]
                get { return (_tag == 0); }
            }
            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public int Tag {
                [System.Diagnostics.DebuggerNonUserCode]
                get { return _tag; }
            }
            
            /// <summary>
            /// Named by the DebuggerDisplay attribute on this type and its subclasses. It renders
            /// the value through F# structured printf formatting with the "%+0.8A" pattern.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            [System.Runtime.CompilerServices.SpecialName]
            internal object __DebugDisplay() {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<LaserHit,System.String>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<LaserHit,System.String>,Microsoft.FSharp.Core.Unit,System.String,System.String,System.String>("%+0.8A")).Invoke(this);
            }
            
            /// <summary>
            /// Orders by tag first, so every Missile sorts before every DynamicAsteroid, then
            /// StaticAsteroid, then NoHit. For example, Missile(9) against StaticAsteroid(1) gives
            /// 0 - 2 = -2. Equal tags fall through to comparing the carried indices, and two NoHit
            /// values compare as 0. A null argument sorts below any value.
            /// </summary>
            public int CompareTo(LaserHit obj) {
              if (this == null) {
                return (obj == null) ? 0 : (-1);
              }
              else if (obj == null) {
                return 1;
              }
              else {
                // The result is the raw tag difference and is not clamped to -1 or 1, so callers
                // should test only its sign.
                int c = this._tag - obj._tag;
                if (c != 0) {
                  return c;
                }
              else {
                switch (this.Tag) {
                  case 0:
                      {
                        LaserHit.Missile tobj = (LaserHit.Missile) this;
                        LaserHit.Missile oobj = (LaserHit.Missile) obj;
                        return tobj.item.CompareTo(oobj.item);
                      }
                      
                  case 1:
                      {
                        LaserHit.DynamicAsteroid tobj = (LaserHit.DynamicAsteroid) this;
                        LaserHit.DynamicAsteroid oobj = (LaserHit.DynamicAsteroid) obj;
                        return tobj.item.CompareTo(oobj.item);
                      }
                      
                  case 2:
                      {
                        LaserHit.StaticAsteroid tobj = (LaserHit.StaticAsteroid) this;
                        LaserHit.StaticAsteroid oobj = (LaserHit.StaticAsteroid) obj;
                        return tobj.item.CompareTo(oobj.item);
                      }
                      
                  case 3:
                  default:
                      {
                        
                        return 0;
                      }
                      
                    }
                  }
                }
            }
            
            /// <summary>
            /// Uses the same ordering as the typed overload after casting obj to LaserHit. An
            /// argument of another type makes that cast throw InvalidCastException.
            /// </summary>
            public int CompareTo(object obj) {
                if (this == null) {
                  return (((LaserHit) obj) == null) ? 0 : (-1);
                }
                else if (((LaserHit) obj) == null) {
                  return 1;
                }
                else {
                  int c = this._tag - ((LaserHit) obj)._tag;
                  if (c != 0) {
                    return c;
                  }
                else {
                  switch (this.Tag) {
                    case 0:
                        {
                          LaserHit.Missile tobj = (LaserHit.Missile) this;
                          LaserHit.Missile oobj = (LaserHit.Missile) ((LaserHit) obj);
                          return tobj.item.CompareTo(oobj.item);
                        }
                        
                    case 1:
                        {
                          LaserHit.DynamicAsteroid tobj = (LaserHit.DynamicAsteroid) this;
                          LaserHit.DynamicAsteroid oobj = (LaserHit.DynamicAsteroid) ((LaserHit) obj);
                          return tobj.item.CompareTo(oobj.item);
                        }
                        
                    case 2:
                        {
                          LaserHit.StaticAsteroid tobj = (LaserHit.StaticAsteroid) this;
                          LaserHit.StaticAsteroid oobj = (LaserHit.StaticAsteroid) ((LaserHit) obj);
                          return tobj.item.CompareTo(oobj.item);
                        }
                        
                    case 3:
                    default:
                        {
                          
                          return 0;
                        }
                        
                    }
                  }
                }
            }
            
            /// <summary>
            /// Uses the same tag-then-index ordering and the same cast of obj as the overloads
            /// above.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp) {
                if (this == null) {
                  return (((LaserHit) obj) == null) ? 0 : (-1);
                }
                else if (((LaserHit) obj) == null) {
                  return 1;
                }
                else {
                  int c = this._tag - ((LaserHit) obj)._tag;
                  if (c != 0) {
                    return c;
                  }
                else {
                  switch (this.Tag) {
                    case 0:
                        {
                          LaserHit.Missile tobj = (LaserHit.Missile) this;
                          LaserHit.Missile oobj = (LaserHit.Missile) ((LaserHit) obj);
                          return tobj.item.CompareTo(oobj.item);
                        }
                        
                    case 1:
                        {
                          LaserHit.DynamicAsteroid tobj = (LaserHit.DynamicAsteroid) this;
                          LaserHit.DynamicAsteroid oobj = (LaserHit.DynamicAsteroid) ((LaserHit) obj);
                          return tobj.item.CompareTo(oobj.item);
                        }
                        
                    case 2:
                        {
                          LaserHit.StaticAsteroid tobj = (LaserHit.StaticAsteroid) this;
                          LaserHit.StaticAsteroid oobj = (LaserHit.StaticAsteroid) ((LaserHit) obj);
                          return tobj.item.CompareTo(oobj.item);
                        }
                        
                    case 3:
                    default:
                        {
                          
                          return 0;
                        }
                        
                    }
                  }
                }
            }
            
            /// <summary>
            /// Seeds the hash with the tag. For the three data-carrying cases it adds the index, a
            /// fixed constant, and the seed shifted left 6 and right 2. Worked example:
            /// DynamicAsteroid(5) starts at 1 and adds 64 and 0, giving -1640531527 + 5 + 64 =
            /// -1640531458. NoHit hashes to 3. Equal values hash alike because the hash uses only
            /// the tag and index that Equals compares.
            /// </summary>
            public  int GetHashCode(System.Collections.IEqualityComparer comp) {
              if (this != null) {
                int hashValue = 0;
                switch (this.Tag) {
                  case 0:
                  // The default label shares the Missile branch. The constructors shown pass only
                  // tags 0 to 3, so in practice only tag 0 reaches it.
                  default:
                      {
                        LaserHit.Missile tobj = (LaserHit.Missile) this;
                        hashValue = 0;
                        hashValue = ((-1640531527 + tobj.item) + ((hashValue << 6)) + ((hashValue >> 2)));
                        break;
                      }
                      
                  case 1:
                      {
                        LaserHit.DynamicAsteroid tobj = (LaserHit.DynamicAsteroid) this;
                        hashValue = 1;
                        hashValue = ((-1640531527 + tobj.item) + ((hashValue << 6)) + ((hashValue >> 2)));
                        break;
                      }
                      
                  case 2:
                      {
                        LaserHit.StaticAsteroid tobj = (LaserHit.StaticAsteroid) this;
                        hashValue = 2;
                        hashValue = ((-1640531527 + tobj.item) + ((hashValue << 6)) + ((hashValue >> 2)));
                        break;
                      }
                      
                  case 3:
                      {
                        
                        hashValue = 3;
                        break;
                      }
                      
                    }
                  return hashValue;
                }
              return 0;
            }
            
            /// <summary>
            /// Delegates to the comparer overload so both hash entry points give the same value.
            /// </summary>
            public sealed override int GetHashCode() {
                return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }
            
            /// <summary>
            /// obj must be a LaserHit with the same tag before the typed Equals takes over.
            /// Anything else, including an object of another type, yields false.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
                if (this != null) {
                  LaserHit other = obj as LaserHit;
                  return (other != null) && (this._tag == other._tag) ? this.Equals(other) : false;
                }
                else {
                  return obj == null;
                }
            }
            
            /// <summary>
            /// Matching tags come first, which also ensures the casts below succeed. The indices
            /// are then compared with ==. The default branch covers NoHit, where two values are
            /// always equal.
            /// </summary>
            public bool Equals(LaserHit obj) {
              if (this != null) {
                if (obj == null || this._tag != obj._tag) {
                  return false;
                }
                switch (this.Tag) {
                  case 0:
                      return ((LaserHit.Missile) this).item == ((LaserHit.Missile) obj).item;
                  case 1:
                      return ((LaserHit.DynamicAsteroid) this).item == ((LaserHit.DynamicAsteroid) obj).item;
                  case 2:
                      return ((LaserHit.StaticAsteroid) this).item == ((LaserHit.StaticAsteroid) obj).item;
                  default:
                      return true;
                }
              }
              else {
                return obj == null;
              }
            }
            
            /// <summary>
            /// The as-cast turns a non-LaserHit argument into null, which the typed overload
            /// reports as unequal.
            /// </summary>
            public sealed override bool Equals(object obj) {
                return this.Equals(obj as LaserHit);
            }
            
            /// <summary>
            /// Stores only the tag. Subclasses set their index after this runs.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            internal LaserHit(int _tag) {
                this._tag = _tag;
            }
            [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            [System.Serializable]
            [System.Runtime.CompilerServices.SpecialName]
            [System.Diagnostics.DebuggerTypeProxy(typeof(MissileDebugView))]
            public class Missile : LaserHit {
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal readonly int item;
                [System.Diagnostics.DebuggerNonUserCode]
                internal Missile(int item) : base(0) {
                    this.item = item;
                }
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
                [System.Diagnostics.DebuggerNonUserCode]
                public int Item {
                    [System.Diagnostics.DebuggerNonUserCode]
                    get { return this.item; }
                }
            }
            [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            [System.Serializable]
            [System.Runtime.CompilerServices.SpecialName]
            [System.Diagnostics.DebuggerTypeProxy(typeof(DynamicAsteroidDebugView))]
            public class DynamicAsteroid : LaserHit {
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal readonly int item;
                [System.Diagnostics.DebuggerNonUserCode]
                internal DynamicAsteroid(int item) : base(1) {
                    this.item = item;
                }
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
                [System.Diagnostics.DebuggerNonUserCode]
                public int Item {
                    [System.Diagnostics.DebuggerNonUserCode]
                    get { return this.item; }
                }
            }
            [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            [System.Serializable]
            [System.Runtime.CompilerServices.SpecialName]
            [System.Diagnostics.DebuggerTypeProxy(typeof(StaticAsteroidDebugView))]
            public class StaticAsteroid : LaserHit {
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal readonly int item;
                [System.Diagnostics.DebuggerNonUserCode]
                internal StaticAsteroid(int item) : base(2) {
                    this.item = item;
                }
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
                [System.Diagnostics.DebuggerNonUserCode]
                public int Item {
                    [System.Diagnostics.DebuggerNonUserCode]
                    get { return this.item; }
                }
            }
            /// <summary>
            /// Debugger type proxy named on Missile. It shows only the carried index.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            internal class MissileDebugView {
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal LaserHit.Missile _obj;
                [System.Diagnostics.DebuggerNonUserCode]
                public MissileDebugView(LaserHit.Missile obj) {
                    this._obj = obj;
                }
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
                [System.Diagnostics.DebuggerNonUserCode]
                public int Item {
                    [System.Diagnostics.DebuggerNonUserCode]
                    get { return _obj.item; }
                }
            }
            [System.Runtime.CompilerServices.SpecialName]
            internal class DynamicAsteroidDebugView {
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal LaserHit.DynamicAsteroid _obj;
                [System.Diagnostics.DebuggerNonUserCode]
                public DynamicAsteroidDebugView(LaserHit.DynamicAsteroid obj) {
                    this._obj = obj;
                }
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
                [System.Diagnostics.DebuggerNonUserCode]
                public int Item {
                    [System.Diagnostics.DebuggerNonUserCode]
                    get { return _obj.item; }
                }
            }
            [System.Runtime.CompilerServices.SpecialName]
            internal class StaticAsteroidDebugView {
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal LaserHit.StaticAsteroid _obj;
                [System.Diagnostics.DebuggerNonUserCode]
                public StaticAsteroidDebugView(LaserHit.StaticAsteroid obj) {
                    this._obj = obj;
                }
                [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
                [System.Diagnostics.DebuggerNonUserCode]
                public int Item {
                    [System.Diagnostics.DebuggerNonUserCode]
                    get { return _obj.item; }
                }
            }
        }
        /// <summary>
        /// What the beam from pos along dir strikes first: a static asteroid, a dynamic asteroid
        /// or a missile.
        /// </summary>
        public static LaserHit getHit(Microsoft.Xna.Framework.Vector3 V, Asteroid.AsteroidArrays static_asts, Asteroid.AsteroidArrays asts, Missile.State[] missiles, Microsoft.Xna.Framework.Vector3 pos, Microsoft.Xna.Framework.Vector3 dir) {
          // Returned unchanged when none of the three searches finds anything.
          LaserHit hit = LaserHit.NoHit;
          float nearest = float.PositiveInfinity;
          // All three searches run before the loop, and their results are checked in the order
          // static, dynamic, missile. Only a strictly smaller distance replaces the current best,
          // so a tie keeps the earlier candidate, and a static asteroid wins at equal distance.
          // Example: static at 12, dynamic at 5, missile none gives nearest 12, then 5, and the
          // result is DynamicAsteroid with that index.
          foreach (var candidate in new[] {
              Tuple.Create(getAsteroidHit(V, static_asts, pos, dir), FSharpFunc<int, LaserHit>.FromConverter(LaserHit.NewStaticAsteroid)),
              Tuple.Create(getAsteroidHit(V, asts, pos, dir), FSharpFunc<int, LaserHit>.FromConverter(LaserHit.NewDynamicAsteroid)),
              Tuple.Create(getMissileHit(V, missiles, pos, dir), FSharpFunc<int, LaserHit>.FromConverter(LaserHit.NewMissile)) }) {
            // A null option means that search found nothing, so it is skipped before its distance
            // is read.
            if (candidate.Item1 != null && candidate.Item1.Value.Item2 < nearest) {
              nearest = candidate.Item1.Value.Item2;
              // The paired converter wraps the winning index in the case that matches the array it
              // came from.
              hit = candidate.Item2.Invoke(candidate.Item1.Value.Item1);
            }
          }
          return hit;
        }

        /// <summary>
        /// Returns the index of the nearest struck asteroid and its distance along the ray, or
        /// null. asts.rank and asts.bsph are indexed with the same j as asts.pos, so each must be
        /// at least as long as asts.pos.
        /// </summary>
        public static Microsoft.FSharp.Core.FSharpOption<Tuple<int,float>> getAsteroidHit(Microsoft.Xna.Framework.Vector3 V, Asteroid.AsteroidArrays asts, Microsoft.Xna.Framework.Vector3 pos, Microsoft.Xna.Framework.Vector3 dir) {
          // Holds one best distance per asteroid, sized from asts.pos. PositiveInfinity means "not
          // struck", which the folder below relies on to skip an entry.
          float[] dists = Microsoft.FSharp.Collections.ArrayModule.Create<float>(asts.pos.Length, float.PositiveInfinity);
          float[] minDists;
          // Each returned vector is added to pos to give one ray origin, so every asteroid is
          // tested from each shifted start, always with the same direction.
          Microsoft.Xna.Framework.Vector3[] vecs = WarpCoord.getAlternativePositions(V, pos, dir);
          for (int i = 0; i < vecs.Length; i++) {
            Microsoft.Xna.Framework.Vector3 offset = vecs[i];
            Ray ray = new Ray(pos + offset, dir);
            // minDists refers to the same array as dists, so the writes below are what the folder
            // later reads, and each entry becomes the minimum over all rays.
            minDists = dists;
            for (int j = 0; j < asts.pos.Length; j++) {
              // Only entries whose asts.rank value is zero or more are tested. The others keep
              // PositiveInfinity and can never be returned.
              if (asts.rank[j] >= 0) {
                BoundingSphere bs = asts.bsph[j];
                // The XNA ray-sphere test yields a distance along the ray, or null when the ray
                // misses.
                Nullable<float> m = ray.Intersects(bs);
                // The nullable result passes through Util.toFSharpOption. A null option is then
                // treated as a miss.
                FSharpOption<float> hit = Util.toFSharpOption<float>(m);
                if (hit != null) {
                  float d = hit.Value;
                  float orig_v = minDists[j];
                  // Keeps the smaller of this ray's distance and the best so far for asteroid j.
                  // Example: rays hitting at 30 and then 18 leave 18.
                  if (d < orig_v) {
                    orig_v = d;
                    minDists[j] = orig_v;
                  }
                }
              }
            }
          }
          // The ref starts as null and is overwritten by the folder as it walks dists.
          FSharpRef<FSharpOption<Tuple<int,float>>> res = new FSharpRef<FSharpOption<Tuple<int,float>>>(null);
          FSharpFunc<int,FSharpFunc<float,Microsoft.FSharp.Core.Unit>> folder = new AsteroidHitFolder(res);
          // Picks the smallest finite entry. On a tie the lower index wins, because only a
          // strictly smaller distance replaces the current one. If every entry is infinite, or
          // asts.pos is empty, the result stays null.
          ArrayModule.IterateIndexed<float>(folder, dists);
          return res.contents;
        }
        
        [System.Serializable]
        internal class AsteroidHitFolder : OptimizedClosures.FSharpFunc<int,float,Microsoft.FSharp.Core.Unit> {
            public FSharpRef<FSharpOption<Tuple<int,float>>> res;
            internal AsteroidHitFolder(FSharpRef<FSharpOption<Tuple<int,float>>> res) {
                this.res = res;
            }
            public override Microsoft.FSharp.Core.Unit Invoke(int i, float d) {
              FSharpRef<FSharpOption<Tuple<int,float>>> resRef = res;
              FSharpOption<Tuple<int,float>> resval = res.contents;
              FSharpOption<Tuple<int,float>> newRes;
              // The first finite distance seeds the result, and infinite entries before it are
              // passed over.
              if ((resval == null) && !float.IsInfinity(d)) {
                newRes = new FSharpOption<Tuple<int,float>>(new Tuple<int,float>(i, d));
              }
              else {
                if (resval != null) {
                  // Once a result exists, an infinite entry never replaces it because it is not
                  // smaller. Example: dists {inf, 7, 3, 3} gives (1, 7), then (2, 3), and index 3
                  // leaves (2, 3) in place.
                  if (d < resval.Value.Item2) {
                    newRes = new FSharpOption<Tuple<int,float>>(new Tuple<int,float>(i, d));
                  }
                  else newRes = resval;
                }
                else newRes = resval;
              }
              resRef.contents = newRes;
              // Null stands for the F# unit value that the closure signature requires.
              return null;
            }
        }
        /// <summary>
        /// Does the same nearest-hit search as getAsteroidHit over every element of missiles,
        /// returning the nearest (index, distance) pair or null.
        /// </summary>
        public static Microsoft.FSharp.Core.FSharpOption<Tuple<int,float>> getMissileHit(Microsoft.Xna.Framework.Vector3 V, Missile.State[] missiles, Microsoft.Xna.Framework.Vector3 pos, Microsoft.Xna.Framework.Vector3 dir) {
          FSharpRef<FSharpOption<Tuple<int,float>>> res = new FSharpRef<FSharpOption<Tuple<int,float>>>(null);
          Microsoft.Xna.Framework.Vector3[] vecs = WarpCoord.getAlternativePositions(V, pos, dir);
          // A null from getAlternativePositions is reported as an ArgumentNullException with
          // parameter name "array" before any ray is built.
          if (vecs == null) {
            throw new ArgumentNullException("array");
          }
          int count = vecs.Length;
          // The rays are built once here and shared by every missile test.
          Ray[] rays = new Ray[count];
          for (int i = 0; i <= count - 1; i++) {
            rays[i] = new Ray(pos + vecs[i], dir);
          }
          FSharpFunc<int,FSharpFunc<Missile.State,Microsoft.FSharp.Core.Unit>> folder = new MissileHitFolder(res, rays);
          // Missiles are visited in index order. Only a strictly smaller distance replaces the
          // stored one, so on equal distances the lower index stays.
          ArrayModule.IterateIndexed<Missile.State>(folder, missiles);
          return res.contents;
        }
        
        /// <summary>
        /// Closure holding the shared result ref and the ray array. It updates the ref for each ray
        /// that hits, without first finding a per-missile minimum.
        /// </summary>
        internal class MissileHitFolder : OptimizedClosures.FSharpFunc<int,Missile.State,Microsoft.FSharp.Core.Unit> {
            public FSharpRef<FSharpOption<Tuple<int,float>>> res;
            public Ray[] rays;
            internal MissileHitFolder(FSharpRef<FSharpOption<Tuple<int,float>>> res, Ray[] rays) {
                this.res = res;
                this.rays = rays;
            }
            public override Microsoft.FSharp.Core.Unit Invoke(int i, Missile.State m) {
              // The sphere is rebuilt from the missile state on every call. Its centre comes from
              // m.ship.physx.pos and its radius from m.ship.props.radius.
              BoundingSphere bsm = new BoundingSphere(m.ship.physx.pos, m.ship.props.radius);
              // Every ray is tried, and a later ray for the same missile can lower the stored
              // distance. Example: with (0, 40) stored, missile 2 hit at 25 and then at 31 gives
              // (2, 25), and 31 is ignored.
              for (int j = 0; j < rays.Length; j++) {
                Ray r = rays[j];
                Nullable<float> hit = r.Intersects(bsm);
                if (hit.HasValue) {
                  FSharpRef<FSharpOption<Tuple<int,float>>> resRef = res;
                  FSharpOption<Tuple<int,float>> resv = res.contents;
                  FSharpOption<Tuple<int,float>> newRes;
                  // With no result yet, any hit is taken. Otherwise only a strictly closer hit
                  // replaces the stored pair.
                  if (resv != null) {
                    float old_d = resv.Value.Item2;
                    if (hit.Value < old_d) {
                      newRes = new FSharpOption<Tuple<int,float>>(new Tuple<int,float>(i, hit.Value));
                    }
                    else newRes = resv;
                  }
                  else newRes = new FSharpOption<Tuple<int,float>>(new Tuple<int,float>(i, hit.Value));
                  resRef.contents = newRes;
                }
              }
              // Null stands for the F# unit value.
              return null;
            }
        }
    }
}
