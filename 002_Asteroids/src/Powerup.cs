/*
 * Models the asteroid field's floating powerups as immutable records that are advanced one time
 * step at a time. Kind is a closed set of seven payload-free cases; an integer tag orders, hashes
 * and compares them. State pairs a HeavyObject physics state with an age, a kind, a radius and a
 * hidden flag. mkInitial builds one block per kind and scatters each entry through
 * randomizeInitial and repositionRandom. updateStates then steps every entry and passes it to a
 * State-to-State function, which mutateHide or mutateRespawn fill once their leading arguments are
 * fixed. Each Setup bundles timings with an init function that calls mkInitial with per-mode
 * counts.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Asteroids {
  /// <summary>
  /// Holds no mutable fields of its own, and every function returns a new value, so a State can
  /// pass through several functions without side effects here; randomness comes only from Util.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class Powerup {
    /// <summary>
    /// Each case is a single shared instance built once in a static field, and _tag (0 to 6 in
    /// declaration order) alone drives equality, ordering and hashing.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class Kind
      : IEquatable<Kind>
      , System.Collections.IStructuralEquatable
      , IComparable<Kind>
      , IComparable
      , System.Collections.IStructuralComparable {
      internal Kind(int _tag) {
        this._tag = _tag;
      }
      /// <summary>
      /// Case number of this instance; the Is* properties, Tag, CompareTo, GetHashCode and Equals
      /// read only this value.
      /// </summary>
      internal readonly int _tag;
      /// <summary>
      /// Because the cases are static singletons, every FullShield read through the property is the
      /// same object, so the reference checks at the top of Equals and CompareTo return early for
      /// matching cases.
      /// </summary>
      internal static readonly Kind _unique_FullShield = new Kind(0);
      public static Kind FullShield {
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        get {
          return _unique_FullShield;
        }
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsFullShield {
        [System.Diagnostics.DebuggerNonUserCode]
        get {
          return _tag == 0;
        }
      }
      internal static readonly Kind _unique_FastCoolDown = new Kind(1);
      public static Kind FastCoolDown {
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        get {
          return _unique_FastCoolDown;
        }
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsFastCoolDown {
        [System.Diagnostics.DebuggerNonUserCode]
        get {
          return _tag == 1;
        }
      }
      internal static readonly Kind _unique_FastFireball = new Kind(2);
      public static Kind FastFireball {
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        get {
          return _unique_FastFireball;
        }
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsFastFireball {
        [System.Diagnostics.DebuggerNonUserCode]
        get {
          return _tag == 2;
        }
      }
      internal static readonly Kind _unique_MultipleFire = new Kind(3);
      public static Kind MultipleFire {
        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        get {
          return _unique_MultipleFire;
        }
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsMultipleFire {
        [System.Diagnostics.DebuggerNonUserCode]
        get {
          return _tag == 3;
        }
      }
      internal static readonly Kind _unique_LargeFire = new Kind(4);
      public static Kind LargeFire {
        [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
        get {
          return _unique_LargeFire;
        }
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsLargeFire {
        [System.Diagnostics.DebuggerNonUserCode]
        get {
          return _tag == 4;
        }
      }
      internal static readonly Kind _unique_Laser = new Kind(5);
      public static Kind Laser {
        [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
        get {
          return _unique_Laser;
        }
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsLaser {
        [System.Diagnostics.DebuggerNonUserCode]
        get {
          return _tag == 5;
        }
      }
      internal static readonly Kind _unique_Missiles = new Kind(6);
      public static Kind Missiles {
        [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
        get {
          return _unique_Missiles;
        }
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsMissiles {
        [System.Diagnostics.DebuggerNonUserCode]
        get {
          return _tag == 6;
        }
      }
      /// <summary>
      /// Values run 0 to 6 in the order FullShield, FastCoolDown, FastFireball, MultipleFire,
      /// LargeFire, Laser, Missiles.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int Tag {
        [DebuggerNonUserCode]
        get { return _tag; }
      }
      /// <summary>
      /// Backs the DebuggerDisplay attribute on the class by printing the case through the F#
      /// structural "%A" formatter.
      /// </summary>
      [DebuggerNonUserCode]
      [System.Runtime.CompilerServices.SpecialName]
      internal object __DebugDisplay() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Kind, string>>(
        new PrintfFormat<FSharpFunc<Kind, string>, Unit, string, string, string>(
        "%+0.8A"))
        .Invoke(this);
      }
      /// <summary>
      /// Orders cases by the difference of their tags, so FullShield sorts first and Missiles last;
      /// for example, LargeFire (4) against FastCoolDown (1) gives 3.
      /// </summary>
      public int CompareTo(Kind obj) {
        if (object.ReferenceEquals(this, obj))
          return 0;
        // A null argument yields 1, placing every case after null.
        if (null == obj)
          return 1;
        return _tag - obj._tag;
      }
      /// <summary>
      /// Casts directly to Kind, so a non-null argument of another type raises InvalidCastException
      /// instead of returning a result.
      /// </summary>
      public int CompareTo(object obj) {
        return CompareTo((Kind)obj);
      }
      /// <summary>
      /// Gives the same ordering as the typed overload; the comparer goes unused because a case has
      /// no fields to compare.
      /// </summary>
      public int CompareTo(object obj, System.Collections.IComparer comp) {
        if (object.ReferenceEquals(this, obj))
          return 0;
        if (null == obj)
          return 1;
        var objTemp = (Kind)obj;
        return _tag - objTemp._tag;
      }
      /// <summary>
      /// The hash equals the tag, and the default branch covers tag 6 (Missiles), so equal cases
      /// always hash alike.
      /// </summary>
      public int GetHashCode(System.Collections.IEqualityComparer comp) {
        if (null == this)
          return 0;
        switch (Tag) {
          case 0:
            return 0;
          case 1:
            return 1;
          case 2:
            return 2;
          case 3:
            return 3;
          case 4:
            return 4;
          case 5:
            return 5;
          default:
            return 6;
        }
      }
      public sealed override int GetHashCode() {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// Structural equality reduces to comparing tags; anything that is not a Kind, including
      /// null, is unequal.
      /// </summary>
      public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
        if (object.ReferenceEquals(this, obj))
          return true;
        if (null == this)
          return false;
        var tobj = obj as Kind;
        if (null == tobj)
          return false;
        return _tag == tobj._tag;
      }
      public bool Equals(Kind obj) {
        if (object.ReferenceEquals(this, obj))
          return true;
        if (null == this)
          return false;
        if (null == obj)
          return false;
        return _tag == obj._tag;
      }
      /// <summary>
      /// Goes through the typed Equals after an 'as' test, so a Kind never equals an object of
      /// another type.
      /// </summary>
      public sealed override bool Equals(object obj) {
        var tobj = obj as Kind;
        return null != tobj && Equals(tobj);
      }
    }
    /// <summary>
    /// Inverse mass shared by every powerup; each Setup below also passes this 0.05 as its speed
    /// field.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    public static float powerup_mass_inv
    {
      get
      {
        return 0.05f;
      }
    }
    /// <summary>
    /// Builds a fresh Properties on each access from 1 / 0.05 = 20 and 0.05, deriving the first
    /// value from the second so the two stay reciprocal.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    public static HeavyObject.Properties
      powerup_props
    {
      get
      {
        return new HeavyObject.Properties(1f / Powerup.powerup_mass_inv, Powerup.powerup_mass_inv);
      }
    }
    [CompilationMapping(SourceConstructFlags.Value)]
    public static HeavyObject.State powerup_default_state
    {
      get
      {
        // At rest at the origin with the powerup's mass; mkInitial then overwrites position and
        // velocity with random values.
        return Startup.Powerup.state;
      }
    }
    /// <summary>
    /// Because this is a value type with readonly fields, every change goes through the constructor
    /// or Clone and returns a copy; equality and hashing cover all five fields.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public struct State
      : IEquatable<State>, System.Collections.IStructuralEquatable
    {
      /// <summary>
      /// Integrated by updateState each step and replaced through repositionRandom when the powerup
      /// is scattered or respawned.
      /// </summary>
      internal readonly HeavyObject.State _physx;
      /// <summary>
      /// Sum of every dt passed to updateState since the powerup was created or last respawned;
      /// mutateHide and mutateRespawn compare it against their max.
      /// </summary>
      internal readonly float _age;
      /// <summary>
      /// Fixed for the life of the value: Clone has no kind parameter, so only the constructor or
      /// Default sets it.
      /// </summary>
      internal readonly Kind _kind;
      /// <summary>
      /// Default uses 1, and randomizeInitial sets 8 for every powerup that mkInitial builds.
      /// </summary>
      internal readonly float _radius;
      /// <summary>
      /// Set by mutateHide once age reaches its limit and cleared by mutateRespawn.
      /// </summary>
      internal readonly bool _hidden;
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public HeavyObject.State physx
      {
        get { return _physx; }
      }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public float age
      {
        get { return _age; }
      }
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public Kind kind
      {
        get { return _kind; }
      }
      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public float radius
      {
        get { return _radius; }
      }
      [CompilationMapping(SourceConstructFlags.Field, 4)]
      public bool hidden
      {
        get { return _hidden; }
      }
      /// <summary>
      /// Folds the fields from last to first (hidden, radius, kind, age, physx). Each step adds the
      /// field's hash, the running hash shifted left 6 and right 2, and a fixed constant, wrapping
      /// on overflow, so field order changes the result while equal records hash alike under the
      /// same comparer.
      /// </summary>
      public int GetHashCode(System.Collections.IEqualityComparer comp) {
        var hash = 0;
        // hidden contributes 1 or 0; since hash starts at 0, this first step yields the constant
        // plus that bit.
        hash = -1640531527 + (
          (hidden ? 1 : 0) +
          (((hash << 6) + (hash >> 2)))
        );
        hash = -1640531527 + (
          Microsoft.FSharp.Core.LanguagePrimitives.
            HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this._radius) +
              (((hash << 6) + (hash >> 2)))
        );
        hash = -1640531527 + (
          kind.GetHashCode(comp) +
          (((hash << 6) + (hash >> 2)))
        );
        hash = -1640531527 + (
          Microsoft.FSharp.Core.LanguagePrimitives.
            HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this._age) +
              (((hash << 6) + (hash >> 2)))
        );
        hash = -1640531527 +
              (physx.GetHashCode(comp) +
              (((hash << 6) + (hash >> 2))))
              ;
        return hash;
      }
      public override int GetHashCode() {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// The type test runs before the unboxing cast, so null or a boxed value of another type
      /// returns false instead of throwing.
      /// </summary>
      public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
        if (!(Microsoft.FSharp.Core.LanguagePrimitives.
          IntrinsicFunctions.TypeTestGeneric<State>(obj)))
          return false;
        var tobj = (State)obj;
        return (physx.Equals(tobj._physx, comp)) &&
          (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.
          GenericEqualityWithComparerIntrinsic<float>(comp, _age, tobj._age)) &&
          (kind.Equals(tobj._kind, comp)) &&
          (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.
          GenericEqualityWithComparerIntrinsic<float>(comp, _radius, tobj._radius)) &&
          (_hidden == tobj._hidden);
      }
      public State(HeavyObject.State physx, float age, Kind kind, float radius, bool hidden) {
        this._physx = physx;
        this._age = age;
        this._kind = kind;
        this._radius = radius;
        this._hidden = hidden;
      }
      /// <summary>
      /// A null option means the argument was omitted; omitted values become age 0, kind
      /// FullShield, radius 1 and hidden false.
      /// </summary>
      public static State Default(
        HeavyObject.State physx,
        [Microsoft.FSharp.Core.OptionalArgument]FSharpOption<float> age,
        [Microsoft.FSharp.Core.OptionalArgument]FSharpOption<Kind> kind,
        [Microsoft.FSharp.Core.OptionalArgument]FSharpOption<float> radius,
        [Microsoft.FSharp.Core.OptionalArgument]FSharpOption<bool> hidden) {
        return new State(physx, age == null ? 0f : age.Value, kind == null ? Kind.FullShield : kind.Value,
                         radius == null ? 1f : radius.Value, hidden == null ? false : hidden.Value);
      }
      /// <summary>
      /// Copies this record and replaces only the parts whose option is non-null, with kind always
      /// carried over. The options come in the order physx, age, radius, hidden, so Clone(null,
      /// null, null, Some true) changes only hidden.
      /// </summary>
      public State Clone(
        [Microsoft.FSharp.Core.OptionalArgument]FSharpOption<HeavyObject.State> physx,
        [Microsoft.FSharp.Core.OptionalArgument]FSharpOption<float> age,
        [Microsoft.FSharp.Core.OptionalArgument]FSharpOption<float> radius,
        [Microsoft.FSharp.Core.OptionalArgument]FSharpOption<bool> hidden) {
        return new State(physx == null ? this._physx : physx.Value, age == null ? this._age : age.Value,
                         this._kind, radius == null ? this._radius : radius.Value,
                         hidden == null ? this._hidden : hidden.Value);
      }
      /// <summary>
      /// Compares field by field in declaration order and stops at the first mismatch.
      /// </summary>
      public bool Equals(State obj) {
        return (this._physx.Equals(obj._physx)) &&
          (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.
          GenericEqualityIntrinsic(this._age, obj._age)) &&
          (this._kind.Equals(obj._kind)) &&
          (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.
          GenericEqualityIntrinsic(this._radius, obj._radius)) &&
          (this._hidden == obj._hidden);
      }
      public override bool Equals(object obj) {
        return Microsoft.FSharp.Core.LanguagePrimitives.
          IntrinsicFunctions.TypeTestGeneric<State>(obj) &&
          this.Equals((State)obj);
      }
    }
    /// <summary>
    /// Each access allocates a new Some wrapping a 10-unit step along +Y; the three below do the
    /// same for -Y, +X and -X.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpOption<Vector3>
      offset_y
    {
      get
      {
        return new FSharpOption<Vector3>(new Vector3(0f, 10f, 0f));
      }
    }
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpOption<Vector3>
      offset_y_neg
    {
      get
      {
        return new FSharpOption<Vector3>(new Vector3(0f, -10f, 0f));
      }
    }
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpOption<Vector3>
      offset_x
    {
      get
      {
        return new FSharpOption<Vector3>(new Vector3(10f, 0f, 0f));
      }
    }
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpOption<Vector3>
      offset_x_neg
    {
      get
      {
        return new FSharpOption<Vector3>(new Vector3(-10f, 0f, 0f));
      }
    }
    public static Vector3
      getSpeed(State pwr)
    {
      return pwr.physx.speed;
    }
    public static Vector3
      getPos(State pwr)
    {
      return pwr.physx.pos;
    }
    /// <summary>
    /// Integrates the physics over dt and adds dt to age, leaving kind, radius and hidden as they
    /// were; for example, age 2.5 with dt 0.016 becomes 2.516.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static State
      updateState(float dt, State s)
    {
      {
        {
          var physx =
            s.physx.Integrate(dt);
          return s.Clone(new FSharpOption<HeavyObject.State>(physx), new FSharpOption<float>(s.age + dt), null, null);
        }
      }
    }
    /// <summary>
    /// Returns a new array of the same length and leaves xs as it was. Each element is stepped by
    /// updateState before mutate sees it, so mutate tests the post-step age: with mutateHide at max
    /// 60, age 59.99 and dt 0.02 become 60.01 and the powerup hides in this same call. A null xs
    /// throws ArgumentNullException; an empty array gives an empty result.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    public static State[]
      updateStates(Microsoft.FSharp.Core.FSharpFunc<State, State> mutate,
      float dt, State[] xs)
    {
      if (xs == null)
        throw new ArgumentNullException("array");
      var result = new State[xs.Length];
      for (int i = 0, to_ = xs.Length - 1; i <= to_; i++)
        result[i] = mutate.Invoke(Powerup.updateState(dt, xs[i]));
      return result;
    }
    /// <summary>
    /// Hides a visible powerup once its age reaches max and returns hidden or younger ones
    /// unchanged. With max 60, age 59.9 stays visible and age 60 hides; age keeps growing
    /// afterwards because updateState still adds dt.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static State
      mutateHide(float max,
      State s)
    {
      {
        {
          return s.hidden || !(s.age >= max) ? s : s.Clone(null, null, null, new FSharpOption<bool>(true));
        }
      }
    }
    /// <summary>
    /// Keeps kind, age, radius and hidden and passes HeavyObject.State.Clone two new vectors. The
    /// first is Util.rndVec() scaled by field_size. The second is another Util.rndVec() scaled by
    /// Util.rnd.NextDouble() times max_speed, so a factor of 0.5 with max_speed 10 scales it by 5.
    /// The last two physics options stay unset.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    public static State
      repositionRandom(float field_size,
      float max_speed, State s)
    {
      return s.Clone(new FSharpOption<HeavyObject.State>(
        s.physx.Clone(new FSharpOption<Microsoft.Xna.Framework.Vector3>(Util.rndVec() * field_size),
                      new FSharpOption<Microsoft.Xna.Framework.Vector3>(
                        Util.rndVec() * (float)Util.rnd.NextDouble() * max_speed),
                        null,
                        null)),
                      null, null, null);
    }
    /// <summary>
    /// Once age reaches max, places the powerup anew through repositionRandom, resets age to 0 and
    /// clears hidden, so the next cycle starts visible. Younger powerups pass through unchanged.
    /// hidden is not checked, so this works whether or not mutateHide ran earlier.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
    public static State
      mutateRespawn(float max,
      float field_size,
      float max_speed,
      State s)
    {
      return !(s.age >= max) ? s :
        repositionRandom(field_size, max_speed, s).Clone(null, new FSharpOption<float>(0.0f), null, new FSharpOption<bool>(false));
    }
    /// <summary>
    /// Sets a random starting age of Util.rnd.NextDouble() times initial_max_age and a radius of 8,
    /// then scatters the powerup, so entries built together reach an age limit at different times.
    /// The call hands field_size and max_speed over in repositionRandom's order, the reverse of
    /// this method's parameter order.
    /// </summary>
    internal static State
      randomizeInitial(float max_speed, float field_size, float initial_max_age, State s)
    {
      return repositionRandom(field_size, max_speed,
        s.Clone(null, new FSharpOption<float>((float)Util.rnd.NextDouble() * initial_max_age),
        new FSharpOption<float>(8.0f), null));
    }
    /// <summary>
    /// Builds one block per kind in the order FullShield, FastFireball, FastCoolDown, MultipleFire,
    /// LargeFire, Missiles, concatenates the blocks and then randomizes every entry. The length is
    /// the sum of the six counts, a count of 0 adds nothing, and Laser never appears because it has
    /// no count.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1, 1, 1, 1 })]
    public static State[]
      mkInitial(float initial_max_age,
      int n_full_shield,
      int n_fast_fireball,
      int n_fast_cooldown,
      int n_multiple_fire,
      int n_large_fire,
      int n_missiles,
      float max_speed,
      float field_size)
    {
      // Each block repeats one Default value; since State is a struct, every slot holds its own
      // copy.
      var all = ArrayModule.Concat<State>(new State[][] { ArrayModule.Create<State>(n_full_shield, State.Default(powerup_default_state, null, new FSharpOption<Kind>(Kind.FullShield), null, null)),
ArrayModule.Create<State>(n_fast_fireball, State.Default(powerup_default_state, null, new FSharpOption<Kind>(Kind.FastFireball), null, null)),
ArrayModule.Create<State>(n_fast_cooldown, State.Default(powerup_default_state, null, new FSharpOption<Kind>(Kind.FastCoolDown), null, null)),
ArrayModule.Create<State>(n_multiple_fire, State.Default(powerup_default_state, null, new FSharpOption<Kind>(Kind.MultipleFire), null, null)),
ArrayModule.Create<State>(n_large_fire, State.Default(powerup_default_state, null, new FSharpOption<Kind>(Kind.LargeFire), null, null)),
ArrayModule.Create<State>(n_missiles, State.Default(powerup_default_state, null, new FSharpOption<Kind>(Kind.Missiles), null, null)) });
      // Randomizes in a second pass because Create placed one identical value in every slot of a
      // block.
      var result = new State[all.Length];
      for (int i = 0, to_ = all.Length - 1; i <= to_; i++)
        result[i] = Powerup.randomizeInitial(max_speed, field_size, initial_max_age, all[i]);
      return result;
    }
    /// <summary>
    /// Per-mode settings: a visible time, a respawn time, an init_func that maps a field size to
    /// the starting powerup array, and speed, which every Setup below sets to powerup_mass_inv.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Setup {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly float _visible_time;
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public float visible_time {
        get { return _visible_time; }
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly float _respawn_time;
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public float respawn_time {
        get { return _respawn_time; }
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly Microsoft.FSharp.Core.FSharpFunc<float, State[]> _init_func;
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public Microsoft.FSharp.Core.FSharpFunc<float, State[]> init_func {
        get { return _init_func; }
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly float _speed;
      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public float speed {
        get { return _speed; }
      }
      public Setup(float visible_time, float respawn_time, Microsoft.FSharp.Core.FSharpFunc<float, State[]> init_func, float speed) {
        this._visible_time = visible_time;
        this._respawn_time = respawn_time;
        this._init_func = init_func;
        this._speed = speed;
      }
    }
    /// <summary>
    /// Each access builds a new Setup and a new init function object. Rookie: visible 60, respawn
    /// 15, and 3 + 2 + 4 + 4 + 2 + 0 = 15 starting powerups.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    public static Setup
      rookieSetup
    {
      get
      {
        return new Setup(60f,15f,new RookieInitFunc(), Powerup.powerup_mass_inv);
      }
    }
    /// <summary>
    /// Takes field_size and fixes the rest: starting ages up to 90 and a max_speed argument of 10.
    /// </summary>
    [Serializable]
    internal class RookieInitFunc : Microsoft.FSharp.Core.FSharpFunc<float, State[]> {
      public RookieInitFunc() :base() {}
      public override State[] Invoke(
        float field_size) {
        return
          Powerup.mkInitial(90f, 3, 2, 4, 4, 2, 0, 10f, field_size);
      }
    }
    /// <summary>
    /// Average: visible 45, respawn 5, and the same 15-powerup counts as rookie.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    public static Setup
      averageSetup
    {
      get
      {
        return new Setup(45f,5f,new AverageInitFunc(), Powerup.powerup_mass_inv);
      }
    }
    /// <summary>
    /// Starting ages up to 100 and a max_speed argument of 40.
    /// </summary>
    [Serializable]
    internal class AverageInitFunc : Microsoft.FSharp.Core.FSharpFunc<float, State[]> {
      public AverageInitFunc() :base() {}
      public override State[] Invoke(
        float field_size) {
        return
          Powerup.mkInitial(100f, 3, 2, 4, 4, 2, 0, 40f, field_size);
      }
    }
    /// <summary>
    /// Expert: visible 30, respawn 8, and 2 + 4 + 4 + 4 + 2 + 0 = 16 powerups, with four
    /// FastFireball.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    public static Setup
      expertSetup
    {
      get
      {
        return new Setup(30f,8f,new ExpertInitFunc(), Powerup.powerup_mass_inv);
      }
    }
    /// <summary>
    /// Starting ages up to 80 and a max_speed argument of 80.
    /// </summary>
    [Serializable]
    internal class ExpertInitFunc : Microsoft.FSharp.Core.FSharpFunc<float, State[]> {
      public ExpertInitFunc() :base() {}
      public override State[] Invoke(
        float field_size) {
        return
          Powerup.mkInitial(80f, 2, 4, 4, 4, 2, 0, 80f, field_size);
      }
    }
    /// <summary>
    /// Master: the same timings as expert, and 2 + 2 + 6 + 4 + 2 + 0 = 16 powerups, the largest
    /// FastCoolDown group.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    public static Setup
      masterSetup
    {
      get
      {
        return new Setup(30f,8f,new MasterInitFunc(), Powerup.powerup_mass_inv);
      }
    }
    /// <summary>
    /// Starting ages up to 120 and a max_speed argument of 100.
    /// </summary>
    [Serializable]
    internal class MasterInitFunc : Microsoft.FSharp.Core.FSharpFunc<float, State[]> {
      public MasterInitFunc() :base() {}
      public override State[] Invoke(
        float field_size) {
        return
          Powerup.mkInitial(120f, 2, 2, 6, 4, 2, 0, 100f, field_size);
      }
    }
    /// <summary>
    /// Coop: visible 30, respawn 1, and 15 powerups with the rookie counts.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    public static Setup
      coopSetup
    {
      get
      {
        return new Setup(30f,1f,new CoopInitFunc(), Powerup.powerup_mass_inv);
      }
    }
    /// <summary>
    /// Starting ages up to 300 and a max_speed argument of 40.
    /// </summary>
    [Serializable]
    internal class CoopInitFunc : Microsoft.FSharp.Core.FSharpFunc<float, State[]> {
      public CoopInitFunc() :base() {}
      public override State[] Invoke(
        float field_size) {
        return
          Powerup.mkInitial(300f, 3, 2, 4, 4, 2, 0, 40f, field_size);
      }
    }
    /// <summary>
    /// Deathmatch: visible 30, respawn 1, and 1 + 2 + 1 + 1 + 2 + 2 = 9 powerups, the only setup
    /// here with a nonzero Missiles count.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    public static Setup
      deathMatchSetup
    {
      get
      {
        return new Setup(30f,1f,new DeathMatchInitFunc(), Powerup.powerup_mass_inv);
      }
    }
    /// <summary>
    /// Starting ages up to 300 and a max_speed argument of 40, as in coop, but with the smaller
    /// deathmatch counts.
    /// </summary>
    [Serializable]
    internal class DeathMatchInitFunc : Microsoft.FSharp.Core.FSharpFunc<float, State[]> {
      public DeathMatchInitFunc() :base() {}
      public override State[] Invoke(
        float field_size) {
        return
          Powerup.mkInitial(300f, 1, 2, 1, 1, 2, 2, 40f, field_size);
      }
    }
  }
}
