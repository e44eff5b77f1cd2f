/*
 * Holds the shared data types for the game: it loads level-of-detail model sets through an XNA
 * ContentManager, and it defines tunable property bags for ships, asteroids, the field and powerup
 * colors, along with per-frame timing stats and the callback delegates and interfaces other code
 * implements. loadModelLods hands each model name to load_modellods, which builds asset names and
 * turns each switch distance into a squared threshold with infSq. ModelLod, ViewType and ScanMode
 * implement equality, hashing and ordering by hand, in the style of F# records and unions, and use
 * the F# LanguagePrimitives comparers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace Asteroids
{
  public static class ApiTypes
  {
    
    //floating point infinity preserving square function
    public static float infSq(float x)
    {
      // Squares x but hands infinities back unchanged: infSq(3) is 9 and infSq(+inf) is +inf,
      // while infSq(-inf) stays -inf rather than becoming +inf as the product would. NaN is not
      // infinite, so it goes through the multiply and comes out NaN.
      return float.IsInfinity(x) ? x : x * x;
    }

    /// <summary>
    /// Builds one ModelLod per entry of distances, in the same order, and loads asset
    /// "&lt;name&gt;_LOD&lt;i&gt;" for index i. For example, name "rock" with distances {50, +inf}
    /// gives "rock_LOD0" paired with 2500 and "rock_LOD1" paired with +inf, because thresholds are
    /// stored squared.
    /// </summary>
    internal static ModelLod[] load_modellods(ContentManager content, float[] distances, string name)
    {
      Func<int, float, ApiTypes.ModelLod> f = (i, d) =>
        {
          string lod_name = string.Format("{0}_LOD{1}", name, i); 
          var model = content.Load<InstancedModelSample.InstancedModel>(lod_name);
          return new ApiTypes.ModelLod(ApiTypes.infSq(d), model);
        };
      var lods = new ModelLod[distances.Length];
      for (int i = 0; i < distances.Length; i++)
        lods[i] = f(i, distances[i]);
      return lods;
    }

    public static ModelLod[][] loadModelLods(ContentManager content, string[] names)
    {
      // This holds one infinite distance, so each name gets a one-entry array holding
      // "<name>_LOD0", and that entry's threshold is +inf.
      float[] DEFAULT_LOD_DISTANCES = new float[] { float.PositiveInfinity };

      // A null names array throws before any content is loaded; content itself is not checked
      // here.
      if (names == null) throw new ArgumentNullException("array");
      int length = names.Length;

      // construct the jagged array
      ModelLod[][] array = new ModelLod[length][];

      // finally, load the model names
      for (int i = 0; i < array.Length; i++)
        array[i] = load_modellods(content, DEFAULT_LOD_DISTANCES, names[i]);

      // The outer array has one inner array per name, in the order of names.
      return array;
    }   

    /// <summary>
    /// An immutable pair of a squared switch distance and an instanced model, with structural
    /// equality over both fields.
    /// </summary>
    [Serializable()]
    public sealed class ModelLod : IEquatable<ModelLod>, IStructuralEquatable
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal float _distance_squared;

      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal InstancedModelSample.InstancedModel _model;

      public float distance_squared
      {
        get
        {
          return _distance_squared;
        }
      }

      public InstancedModelSample.InstancedModel model
      {
        get
        {
          return _model;
        }
      }

      public ModelLod(float distance_squared, InstancedModelSample.InstancedModel model)
      {
        _distance_squared = distance_squared;
        _model = model;
      }
      #region obj

      public int GetHashCode(IEqualityComparer comp)
      {
        int res = 0;
        // Mixes the model hash and then the distance hash, each step adding the constant, the
        // field hash and shifted copies of the running result. On the first step res is 0, so the
        // shifts add nothing and res becomes the constant plus the model hash, or the constant
        // alone when the model is null.
        res = -1640531527 + (this._model != null ? this._model.GetHashCode() : 0) + ((res << 6) + (res >> 2));
        res = -1640531527 + this._distance_squared.GetHashCode() + ((res << 6) + (res >> 2));
        return res;
      }
      public sealed override int GetHashCode()
      {
        return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
      }
      public bool Equals(object obj, IEqualityComparer comp)
      {
        ModelLod right;
        // This overload compares distances with plain ==, so two NaN distances count as unequal
        // here, whereas Equals(ModelLod) treats them as equal.
        if ((right = obj as ApiTypes.ModelLod) != null)
        {
          if (this._distance_squared == right._distance_squared)
          {
            // Models match if they are the same reference or if this model's Equals accepts the
            // other; a null model here against a non-null one gives false.
            return this._model == right._model ? true : (this._model != null ? this._model.Equals(right._model) : false);
          }
          return false;
        }
        else
        {
          return false;
        }
      }
      public bool Equals(ApiTypes.ModelLod obj)
      {
        if (obj != null)
        {
          float left = (this._distance_squared), right = obj._distance_squared;
          // NaN is the only float not equal to itself, so this detects two NaN distances and lets
          // them count as equal.
          bool bothNaN = left != left && right != right;
          return (bothNaN || left == right)
              ? this._model == obj._model
              ? true
              : this._model != null
              ? this._model.Equals(obj._model)
              : false
              : false;
        }
        else
        {
          return false;
        }
      }
      public sealed override bool Equals(object obj)
      {
        ModelLod other;
        // Routes object equality to the typed overload, so the NaN rule applies here as well.
        if ((other = obj as ApiTypes.ModelLod) != null)
          return Equals(other);
        else
          return false;
      }
      #endregion
    }

    [Serializable()]
    public class SkyboxTextures
    {
      /// <summary>
      /// The six cube faces start null and stay null until assigned.
      /// </summary>
      public Texture2D Front = null;
      public Texture2D Left = null;
      public Texture2D Back = null;
      public Texture2D Right = null;
      public Texture2D Top = null;
      public Texture2D Bottom = null;
    }

    [Serializable()]
    public class PhysxProperties
    {
      internal float mass;
      internal float radius;
      /// <summary>
      /// Base defaults are mass 1000 and radius 4; subclass constructors run after this one and may
      /// overwrite them.
      /// </summary>
      public PhysxProperties()
      {
        mass = 1000;
        radius = 4;
      }

      public float Mass
      { get { return mass; } set { mass = value; } }

      public float Radius
      { get { return radius; } set { radius = value; } }
    }

    [Serializable()]
    public class ShipProperties : PhysxProperties
    {
      public float JetForce;
      public float SideJetForce;
      public float AfterBurner;
      public float MaxSpeed;
      public float RollRate;
      public float PullRate;
      public float TurnRate;
      public float ShootingCooldown;
      public float DamageFactor;
      public int AmmoStore;
      public float FireballRadius;
      public float FireballSpeed;

      /// <summary>
      /// The base constructor has already run, so a ship keeps mass 1000 and radius 4 unless
      /// changed later.
      /// </summary>
      public ShipProperties() : base() 
      {
        JetForce = 10000;
        SideJetForce = 2500;
        AfterBurner = 20000;
        MaxSpeed = 100;
        RollRate = 2.0f;
        PullRate = 2.0f;
        TurnRate = 2.0f;
        ShootingCooldown = 0.5f;
        DamageFactor = 0.025f;
        AmmoStore = 20;
        FireballRadius = 0.5f;
        FireballSpeed = 200;
      }
     
    }

    [Serializable()]
    public class AsteroidProperties : PhysxProperties
    {
      internal Color[] colors;
      internal float heat_rate;
      public AsteroidProperties():base()
      {
        // These overwrite the base defaults after they are set, so an asteroid starts with mass
        // 10000 and radius 8 instead of 1000 and 4.
        mass = 1e4f;
        radius = 8;
        colors = new Color[]{ Color.GhostWhite };
        heat_rate = 1.0f;      
      }

      public Color[] Colors
      {
        get { return colors; }
        // Stores the given array reference as is; no copy is made.
        set { colors = value; }
      }

      public float HeatRate
      { get { return heat_rate; } set { heat_rate = value; } }
    }

    /// <summary>
    /// The handler receives a time step and a distance, in that order.
    /// </summary>
    [Serializable()]
    public delegate void MissileWarningHandler(float dt, float distance);

    [Serializable()]
    public delegate void CollisionWarningHandler(Boolean active);

    [Serializable()]
    public delegate void SetProcAffinity(int procId);

    [Serializable()]
    public class FieldProperties
    {
      public float CollisionResponse;
      public float Size;
      public float MaxAsteroidSpeed;
      public int NumAsteroids;
      public int NumStaticAsteroids;
      public float MissilePeriod;
      public float MissilePeriodFactor;

      /// <summary>
      /// Default field settings, used until a caller assigns other values.
      /// </summary>
      public FieldProperties()
      {
        CollisionResponse = 0.8f;
        Size = 100.0f;
        MaxAsteroidSpeed = 10.0f;
        NumAsteroids = 10;
        NumStaticAsteroids = 1000;
        MissilePeriod = 30.0f;
        MissilePeriodFactor = 0.9f;
      }
    }

    [Serializable()]
    public class FrameStats
    {
      internal long _update_time;
      internal long _render_time;
      internal long _total_time;

      public long update_time { get { return _update_time; } }
      public long render_time { get { return _render_time; } }
      public long total_time { get { return _total_time; } }

      /// <summary>
      /// The three timings are set only here and are read-only afterward; arguments go in update,
      /// render, total order.
      /// </summary>
      public FrameStats(long u, long r, long t)
      {
        _update_time = u;
        _render_time = r;
        _total_time = t;
      }
    }

    public interface IReporter
    {
      void reportError(string s);
    }

    public interface IUpdatable
    {
      void Update(float dt);
    }

    public interface IDrawable
    {
      void Draw(Matrix projection, Vector3 fieldSize);
    }

    public interface IShipEventGenerator
    {
      /// <summary>
      /// Every member is setter-only, so implementers take in control input that callers cannot
      /// read back through this interface.
      /// </summary>
      Boolean AfterBurner { set; }
      Single ForwardJet { set; }
      Single RearJet { set; }
      Single RightJet { set; }
      Single LeftJet { set; }
      Single UpJet { set; }
      Single DownJet { set; }
      Boolean Shooting { set; }
      Boolean Laser { set; }

      void MissileLock();    
    }

    [Serializable()]
    public class PowerupColors
    {
      public Color FullShield;
      public Color FastCoolDown;
      public Color FastFireball;
      public Color MultipleFire;
      public Color LargeFireball;
      public Color Laser;
      public Color Missiles;

      public PowerupColors()
      {
        FullShield = Color.Green;
        FastCoolDown = Color.Red;
        FastFireball = Color.Purple;
        MultipleFire = Color.Blue;
        LargeFireball = Color.Cyan;
        Laser = Color.Yellow;
        // Laser and Missiles both get Color.Yellow, so they cannot be told apart by color alone.
        Missiles = Color.Yellow;
      }
    }

    /// <summary>
    /// Two-case enumeration: Hood has tag 0 and Cockpit has tag 1, each exposed as a static
    /// singleton. The constructor is internal, so code outside the assembly can reach only these
    /// instances.
    /// </summary>
    [Serializable()]
    public class ViewType : IEquatable<ViewType>, IStructuralEquatable, IComparable<ViewType>, IComparable, IStructuralComparable
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly int _tag;

      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal static readonly ViewType _unique_Hood = new ViewType(0);

      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal static readonly ViewType _unique_Cockpit = new ViewType(1);

      internal ViewType(int _tag)
      {
        this._tag = _tag;
      }

      public static ViewType Cockpit
      {
        get { return _unique_Cockpit; }
      }

      public bool IsCockpit
      {
        get { return Tag == 1; }
      }

      public static ViewType Hood
      {
        get { return _unique_Hood; }
      }

      public bool IsHood
      {
        get { return Tag == 0; }
      }

      public int Tag
      {
        get { return _tag; }
      }

      #region obj

      public int CompareTo(ViewType obj)
      {
        if (obj == null)
          return 1;
        // Orders by tag difference, so Hood sorts before Cockpit (0 - 1 = -1); a null argument
        // ranks lower, giving 1.
        return _tag == obj._tag ? 0 : _tag - obj._tag;
      }
      public int CompareTo(object obj)
      {
        // The cast throws InvalidCastException for a non-ViewType argument, and the comparer
        // argument is not consulted.
        return CompareTo((ViewType)obj);
      }
      public int CompareTo(object obj, IComparer comp)
      {
        return CompareTo((ViewType)obj);
      }
      public int GetHashCode(IEqualityComparer comp)
      {
        // Hood hashes to 0 and any other tag hashes to 1.
        return Tag == 0 ? 0 : 1;
      }
      public sealed override int GetHashCode()
      {
        return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
      }
      public bool Equals(object obj, IEqualityComparer comp)
      {
        ViewType other = obj as ViewType;
        return other != null && _tag == other._tag;
      }
      public bool Equals(ViewType obj)
      {
        return obj != null && _tag == obj._tag;
      }
      public sealed override bool Equals(object obj)
      {
        ViewType other = obj as ViewType;
        if (other != null)
          return Equals(other);
        return false;
      }
      #endregion
    }

    /// <summary>
    /// Union of a Normal case, held as a static singleton, and a Scanning case that carries a
    /// float. Tag is 1 for Normal and 0 for Scanning, so any Scanning value sorts before Normal.
    /// </summary>
    [Serializable()]
    public abstract class ScanMode : IEquatable<ScanMode>, IStructuralEquatable, IComparable<ScanMode>, IComparable, IStructuralComparable
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal static readonly ScanMode _unique_Normal = new _Normal();

      internal ScanMode()
      {
      }

      public static ScanMode Normal
      {
        get { return _unique_Normal; }
      }

      public bool IsNormal
      {
        get { return this is _Normal; }
      }

      /// <summary>
      /// Each call allocates a new instance; equality compares items, not references.
      /// </summary>
      public static ScanMode NewScanning(float item)
      {
        return new Scanning(item);
      }

      public bool IsScanning
      {
        get { return this is Scanning; }
      }

      public int Tag
      {
        get { return this is _Normal ? 1 : 0; }
      }

      #region obj

      public int CompareTo(ScanMode obj)
      {
        return CompareTo(obj, Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer);
      }
      public int CompareTo(object obj)
      {
        return CompareTo((ScanMode)obj);
      }
      /// <summary>
      /// Compares tags first, so Scanning(x) against Normal gives 0 - 1 = -1. With equal tags, two
      /// Scanning values compare by item: Scanning(0.2) against Scanning(0.7) gives -1. A NaN item
      /// fails all three tests and falls through to the F# generic comparison with comp.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        ScanMode other = (ScanMode)obj;
        if (other == null)
          return 1;
        int left = Tag, right = other.Tag;
        if (left != right)
          return left - right;
        Scanning self = this as Scanning;
        if (self == null)
          return 0;
        // The cast to Scanning cannot fail here, since the tags matched and this is a Scanning.
        float x = self.item, y = ((Scanning)other).item;
        if (x < y)
          return -1;
        if (x > y)
          return 1;
        if (x == y)
          return 0;
        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, x, y);
      }
      public int GetHashCode(IEqualityComparer comp)
      {
        // Normal hashes to 1; Scanning hashes to the constant plus the item's hash, so equal items
        // hash alike.
        Scanning self = this as Scanning;
        if (self != null)
          return -1640531527 + self.item.GetHashCode();
        return 1;
      }
      public sealed override int GetHashCode()
      {
        return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
      }
      public bool Equals(object obj, IEqualityComparer comp)
      {
        ScanMode other = obj as ScanMode;
        if (other == null)
          return false;
        if (Tag != other.Tag)
          return false;
        Scanning self = this as Scanning;
        if (self != null)
          return self.item == ((Scanning)other).item;
        return true;
      }
      public bool Equals(ScanMode obj)
      {
        if (obj == null)
          return false;
        if (Tag != obj.Tag)
          return false;
        Scanning self = this as Scanning;
        if (self != null)
        {
          float x = self.item, y = ((Scanning)obj).item;
          // NaN is unequal to itself, so this catches the case where both items are NaN.
          if (x != x && y != y)
            return true;
          return x == y;
        }
        return true;
      }
      public sealed override bool Equals(object obj)
      {
        ScanMode other = obj as ScanMode;
        if (other != null)
          return Equals(other);
        return false;
      }
      #endregion

      [Serializable()]
      public class Scanning : ScanMode
      {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly float item;

        /// <summary>
        /// The constructor is internal, so outside code builds instances through NewScanning.
        /// </summary>
        internal Scanning(float item)
        {
          this.item = item;
        }

        public float Item
        {
          get { return item; }
        }
      }

      /// <summary>
      /// IsNormal tests the type, not the reference, so any _Normal instance counts as Normal.
      /// </summary>
      [Serializable()]
      internal class _Normal : ScanMode
      {
        internal _Normal()
        {
        }
      }
    }
  }
}
