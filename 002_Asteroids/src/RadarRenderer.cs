/*
 * Draws small 2D radar displays for one ship in the asteroid field: a textured square with a
 * label, overlaid with pulsing spots for rocks, powerups, ships or missiles. renderAsteroids,
 * renderPowerups and renderTactical build a Radar from the chosen ship's position, direction and
 * up vector. They draw the background, then pass item arrays and a position getter to renderSpots.
 * renderSpots calls get2Dpos, which keeps items within range by WarpCoord distance across the
 * field size V and projects each one through a look-at view into screen space. Each render method
 * opens and closes its own SpriteBatch pass, so the caller must not have a batch already begun.
 */
using System;
using System.Collections;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Asteroids
{
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static partial class RadarRenderer
  {
    [Serializable]
    public sealed partial class Radar: IEquatable<Radar>, IStructuralEquatable {
      /// <summary>
      /// Radar is an immutable value: four readonly fields are set once in the constructor, and
      /// equality and hashing cover all four.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly Microsoft.Xna.Framework.Vector3 _pos;
      public
      Microsoft.Xna.Framework.Vector3 pos {
        get { return this._pos; }
      }
      
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly Microsoft.Xna.Framework.Vector3 _forward;
      public
      Microsoft.Xna.Framework.Vector3 forward {
        get { return this._forward; }
      }
      
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly Microsoft.Xna.Framework.Vector3 _up;
      public
      Microsoft.Xna.Framework.Vector3 up {
        get { return this._up; }
      }
      
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly System.String _label;
      public
      System.String label {
        get { return this._label; }
      }
      
      /// <summary>
      /// forward is used as an offset to the look-at target, so it must be nonzero and not parallel
      /// to up for the view matrix in get2Dpos to be usable.
      /// </summary>
      public Radar(Microsoft.Xna.Framework.Vector3 pos, Microsoft.Xna.Framework.Vector3 forward, Microsoft.Xna.Framework.Vector3 up, System.String label)
      {
        this._pos = pos;
        this._forward = forward;
        this._up = up;
        this._label = label;
      }
      public sealed override Int32 GetHashCode()
      {
        // Uses the F# generic comparer so the hash agrees with the structural Equals below.
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      public Int32 GetHashCode(IEqualityComparer comp)
      {
        int num = 0;
        // Each step adds the field's hash and a fixed constant to the previous value shifted left
        // 6 plus shifted right 2, in the order label, up, forward, pos. Overflow wraps in the
        // default unchecked context, and a null label hashes the same as an empty one.
        num = -1640531527 + (comp.GetHashCode(this._label ?? "") + ((num << 6) + (num >> 2)));
        num = -1640531527 + (comp.GetHashCode(this._up) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (comp.GetHashCode(this._forward) + ((num << 6) + (num >> 2)));
        return -1640531527 + (comp.GetHashCode(this._pos) + ((num << 6) + (num >> 2)));
      }

      public Boolean Equals(Object obj, IEqualityComparer comp)
      {
        // The comparer argument is not used; anything that is not a Radar becomes null and
        // compares false.
        return this.Equals(obj as Radar);
      }

      public Boolean Equals(Radar that)
      {
        // Vectors are compared with exact float ==, so positions that differ by rounding make two
        // radars unequal.
        return !object.ReferenceEquals(that, null) && this._pos == that._pos && this._forward == that._forward && this._up == that._up && this._label == that._label;
      }
      
      public sealed override Boolean Equals(Object obj)
      {
        Radar that = obj as Radar;
        if (object.ReferenceEquals(that, null))
          return false;
        else
          return this.Equals(that);
      }
    }

    // this implementation is consistent with warp!
    internal static Microsoft.Xna.Framework.Vector4 project<T>(Microsoft.Xna.Framework.Vector3 V, System.Single radius, System.Single range, Microsoft.Xna.Framework.Vector2 center, Microsoft.FSharp.Core.FSharpFunc<T, Microsoft.Xna.Framework.Vector3> getPos, Asteroids.RadarRenderer.Radar radar, Microsoft.Xna.Framework.Matrix revM, T item)
    {
      Vector3 pos = getPos.Invoke(item);
      var radarPos = radar.pos;
      // who is the offset from the radar that WarpCoord.warp returns for field size V. Its length
      // gives the Z pulse phase.
      Vector3 who = WarpCoord.warp(V, pos - radarPos);
      System.Single dist = who.Length();
      // p is rebuilt from radar.pos because the look-at view subtracts the eye position, so the
      // view sees the warped offset rather than the raw item position.
      Vector3 p = radar.pos + who;
      var viewPos = Vector3.Transform(p, revM);
      // Y is negated because screen Y grows downward while view Y grows upward.
      var flat = new Vector2(viewPos.X, -viewPos.Y);
      // An item range units away maps radius pixels from center. For example, with radius 100 and
      // range 500, a view X of 250 lands 50 pixels right of center.
      Vector2 pos2d = (flat * radius) / range + center;
      // X and Y are the screen position, Z is the distance over range, used as a pulse phase, and
      // W is the depth ahead of the radar over range (the look-at view looks down -Z), between -1
      // and 1 for items in range.
      return new Vector4(pos2d.X, pos2d.Y, dist / range, -viewPos.Z / range);
    }

    public static
    Microsoft.Xna.Framework.Vector4[]
    get2Dpos<T>(Microsoft.Xna.Framework.Vector3 V, System.Single radius, System.Single range, Microsoft.Xna.Framework.Vector2 center, Microsoft.FSharp.Core.FSharpFunc<T, Microsoft.Xna.Framework.Vector3> getPos, Asteroids.RadarRenderer.Radar radar, T[] items)
    {
      var radarPos = radar.pos;
      // The view looks from the radar along forward, with up fixing its roll.
      var target = radarPos + radar.forward;
      // this allows some dependence on the "up" property of the radar. Roll.
      Matrix view = Matrix.CreateLookAt(radar.pos, target, radar.up);
      // InRange keeps items whose WarpCoord.dist is at or below range, and Filter keeps their
      // order. result[i] therefore belongs to the i-th in-range item, and empty input gives an
      // empty array.
      T[] slice = ArrayModule.Filter<T>(new InRange<T>(V, range, getPos, radar), items);
      if (object.ReferenceEquals(slice, null))
        throw new System.ArgumentNullException("array");
      Int32 size = slice.Length;
      Vector4[] result = new Vector4[size];
      // run filtered items through the function...
      for (System.Int32 idx = 0; idx < size; idx++) {
        result[idx] = project<T>(V, radius, range, center, getPos, radar, view, slice[idx]);
      }
      
      return result;
    }
    
    internal static void renderTextCentered(Microsoft.Xna.Framework.Graphics.SpriteBatch batch, Microsoft.Xna.Framework.Graphics.SpriteFont font, Vector2 center, String text, Color color)
    {
      // Moving back by half the measured text size puts the text's middle, not its top-left
      // corner, on center.
      batch.DrawString(font, text, center - 0.5F * font.MeasureString(text), color);
    }

    public static
    void
    renderBackground(Microsoft.Xna.Framework.Graphics.SpriteBatch batch, Microsoft.Xna.Framework.Graphics.Viewport viewport, Microsoft.Xna.Framework.Graphics.Texture2D background, Microsoft.Xna.Framework.Graphics.SpriteFont font, Asteroids.RadarRenderer.Radar radar)
    {
      // The finally block calls End even if drawing throws, so a later Begin on the same batch
      // does not fail.
      try {
        batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
        Int32 halfWidth = viewport.Width / 2;
        // The centre sits half the title-safe width right of mid-screen, pulled back by size
        // below. With a 1280x720 viewport and a 1152x648 safe area, centerX is 1216 and centerY
        // 684, so center becomes (1116, 584) and the square spans 1016 to 1216 by 484 to 684.
        System.Single centerX = (System.Single) (halfWidth + (viewport.TitleSafeArea.Width / 2));
        Int32 halfHeight = viewport.Height / 2;
        System.Single centerY = (System.Single) (halfHeight + (viewport.TitleSafeArea.Height / 2));
        // Half-width of the radar square, scaled so a 1280-pixel-wide viewport gives 100 pixels.
        Single size = viewport.Width * 100.0F / 1280.0F;
        Vector2 center = new Microsoft.Xna.Framework.Vector2(centerX - size, centerY - size);
        Rectangle area = new Rectangle((Int32)(center.X - size), (Int32)(center.Y - size), (Int32)(2.0F * size), (Int32)(2.0F * size));
        batch.Draw(background, area, Color.Gray);
        Color w = new Color(Microsoft.Xna.Framework.Color.DarkKhaki, (Byte)250);
        // The label sits half a size below the radar centre.
        Vector2 O = new Vector2(center.X, center.Y + (0.5F * size));
        renderTextCentered(batch, font, O, radar.label, w);
      }
      finally {
        batch.End();
      }
    }
    
    public static
    void
    renderSpots<a>(Microsoft.Xna.Framework.Graphics.SpriteBatch batch, Microsoft.Xna.Framework.Graphics.Viewport viewport, Microsoft.Xna.Framework.Graphics.Texture2D spot_texture, Microsoft.Xna.Framework.Vector3 V, System.Single range, Microsoft.FSharp.Core.FSharpFunc<a, Microsoft.Xna.Framework.Vector3> getPos, Asteroids.RadarRenderer.Radar radar, Microsoft.Xna.Framework.Color color, System.Single t, a[] items)
    {
      try {
        // Additive blending makes dimmer spot colours look fainter and lets overlapping spots
        // brighten each other.
        batch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
        Int32 halfWidth = viewport.Width / 2;
        System.Single centerX = (System.Single) (halfWidth + (viewport.TitleSafeArea.Width / 2));
        Int32 halfHeight = viewport.Height / 2;
        System.Single centerY = (System.Single) (halfHeight + (viewport.TitleSafeArea.Height / 2));
        // These steps repeat renderBackground's arithmetic and must stay identical, or spots drift
        // off the background square.
        Single size = viewport.Width * 100.0F / 1280.0F;
        Vector2 o = new Microsoft.Xna.Framework.Vector2(centerX - size, centerY - size);
        // w is the largest spot radius, a sixth of the radar half-width.
        Single w = size / 6.0F;
        Vector4[] q = get2Dpos<a>(V, size, range, o, getPos, radar, items);
        for (var i = 0; i < q.Length; i++) {
          Vector4 ww = q[i];
          // W from -1 (behind, at full range) to 1 (ahead) maps to a scale of 0.5 to 1. With size
          // 100, W = 0 gives pwr 0.75, R of about 12.5 and a 25-pixel square.
          Single pwr = MathHelper.Lerp(0.5F, 1.0F, (ww.W + 1.0F) / 2.0F);
          Single R = pwr * w;
          Int32 side = (Int32)(2.0F * R);
          Rectangle r = new Rectangle((Int32)(ww.X - R), (Int32)(ww.Y - R), side, side);
          System.Double phase = ww.Z - t;
          // 1 - phase + floor(phase) is one minus the fractional part of phase, so brightness is
          // 0.2 + 0.8 times that fraction. For Z = 0.3 and t = 1.0, phase is -0.7, the fraction
          // 0.3, and colour 0.44. As t grows, each spot fades from 1 to 0.2 once per unit of time,
          // offset by its distance.
          Single colour = MathHelper.Lerp(1.0F, 0.2F, (System.Single)(1.0D - phase + System.Math.Floor(phase)));
          // Scaling only RGB dims the spot; the Vector3 constructor leaves alpha opaque.
          batch.Draw(spot_texture, r, new Microsoft.Xna.Framework.Color(color.ToVector3() * colour));
        }
        
      }
      finally {
        batch.End();
      }
    }
    
    
    internal static
    Microsoft.FSharp.Core.FSharpFunc<T, T>
    identity<T>()
    {
      // Used where the items are already positions, as for the asteroid array.
      return new Identity<T>();
    }
    public static
    void
    renderAsteroids(Microsoft.Xna.Framework.Graphics.SpriteBatch batch, Microsoft.Xna.Framework.Graphics.Viewport viewport, Microsoft.Xna.Framework.Graphics.Texture2D background, Microsoft.Xna.Framework.Graphics.Texture2D spot, Microsoft.Xna.Framework.Graphics.SpriteFont font, System.Single range, Asteroids.Field.State field, Int32 ship_idx)
    {
      // ship_idx must be a valid index into field.ships, or the array access throws.
      Ship.State state = field.ships[ship_idx];
      var body = state.physx;
      var shipPos = body.pos;
      var shipForward = state.direction;
      var shipUp = state.up;
      RadarRenderer.Radar rdr = new RadarRenderer.Radar(shipPos, shipForward, shipUp, "rocks");
      renderBackground(batch, viewport, background, font, rdr);
      // The rank array is passed with IsValidRank as the test beside the position array, and the
      // result is an array of positions only.
      Vector3[] rocks = Util.arrayFilterP<Int32, Microsoft.Xna.Framework.Vector3>(new IsValidRank(), field.asteroids.rank, field.asteroids.pos);
      // V is a cube of side field_size, the same V the range filter and projection use.
      renderSpots<Vector3>(batch, viewport, spot, field.field_size * Vector3.One, range, identity<Vector3>(), rdr, Color.YellowGreen, field.total_time, rocks);
    }
    public static
    void
    renderPowerups(Asteroids.Render.PowerupColors colors, Microsoft.Xna.Framework.Graphics.SpriteBatch batch, Microsoft.Xna.Framework.Graphics.Viewport viewport, Microsoft.Xna.Framework.Graphics.Texture2D background, Microsoft.Xna.Framework.Graphics.Texture2D spot, Microsoft.Xna.Framework.Graphics.SpriteFont font, System.Single range, Asteroids.Field.State field, Int32 ship_idx)
    {
      Ship.State state = field.ships[ship_idx];
      var body = state.physx;
      var shipPos = body.pos;
      var shipForward = state.direction;
      var shipUp = state.up;
      RadarRenderer.Radar rdr = new RadarRenderer.Radar(shipPos, shipForward, shipUp, "supply");
      // One getter and one V serve all seven passes below.
      var getPos = (FSharpFunc<Powerup.State, Microsoft.Xna.Framework.Vector3>)(new PowerupPosition());
      Single which_radius = field.field_size;
      renderBackground(batch, viewport, background, font, rdr);
      // Each kind gets its own pass so it can take its own colour, and only powerups with hidden
      // false are shown.
      var all = Microsoft.FSharp.Collections.ArrayModule.Filter<Asteroids.Powerup.State>(FSharpFunc<Powerup.State,bool>.FromConverter(p=>{
       // Kinds are compared with F# structural equality. A powerup of a kind not among the seven
       // checked here is never drawn.
       if(p.kind.Equals(Asteroids.Powerup.Kind.FullShield, LanguagePrimitives.GenericEqualityComparer))
      return !p.hidden;
      
       return false;
      }),field.powerups);
      // Each pass refilters the full powerups array and opens its own additive batch.
      renderSpots<Asteroids.Powerup.State>(batch, viewport, spot, which_radius*Vector3.One, range, getPos, rdr, colors.fullShield, field.total_time, all);
      ////
      all = Microsoft.FSharp.Collections.ArrayModule.Filter<Asteroids.Powerup.State>(FSharpFunc<Powerup.State,bool>.FromConverter(p=>{
       if(p.kind.Equals(Asteroids.Powerup.Kind.FastCoolDown, LanguagePrimitives.GenericEqualityComparer))
      return !p.hidden;
      
       return false;
      }),field.powerups);
      renderSpots<Asteroids.Powerup.State>(batch, viewport, spot, which_radius*Vector3.One, range, getPos, rdr, colors.fastCoolDown, field.total_time, all);
      ////
      all = Microsoft.FSharp.Collections.ArrayModule.Filter<Asteroids.Powerup.State>(FSharpFunc<Powerup.State,bool>.FromConverter(p=>{
       if(p.kind.Equals(Asteroids.Powerup.Kind.FastFireball, LanguagePrimitives.GenericEqualityComparer))
      return !p.hidden;
      
       return false;
      }),field.powerups);
      renderSpots<Asteroids.Powerup.State>(batch, viewport, spot, which_radius*Vector3.One, range, getPos, rdr, colors.fastFireball, field.total_time, all);
      
      ////
      all = Microsoft.FSharp.Collections.ArrayModule.Filter<Asteroids.Powerup.State>(FSharpFunc<Powerup.State,bool>.FromConverter(p=>{
       if(p.kind.Equals(Asteroids.Powerup.Kind.MultipleFire, LanguagePrimitives.GenericEqualityComparer))
      return !p.hidden;
      
       return false;
      }),field.powerups);
      renderSpots<Asteroids.Powerup.State>(batch, viewport, spot, which_radius*Vector3.One, range, getPos, rdr, colors.multipleFire, field.total_time, all);
      ////
      all = Microsoft.FSharp.Collections.ArrayModule.Filter<Asteroids.Powerup.State>(FSharpFunc<Powerup.State,bool>.FromConverter(p=>{
       if(p.kind.Equals(Asteroids.Powerup.Kind.LargeFire, LanguagePrimitives.GenericEqualityComparer))
      return !p.hidden;
      
       return false;
      }),field.powerups);
      renderSpots<Asteroids.Powerup.State>(batch, viewport, spot, which_radius*Vector3.One, range, getPos, rdr, colors.largeFireball, field.total_time, all);
      ////
      all = Microsoft.FSharp.Collections.ArrayModule.Filter<Asteroids.Powerup.State>(FSharpFunc<Powerup.State,bool>.FromConverter(p=>{
       if(p.kind.Equals(Asteroids.Powerup.Kind.Laser, LanguagePrimitives.GenericEqualityComparer))
      return !p.hidden;
      
       return false;
      }),field.powerups);
      renderSpots<Asteroids.Powerup.State>(batch, viewport, spot, which_radius*Vector3.One, range, getPos, rdr, colors.laser, field.total_time, all);
      ////
      all = Microsoft.FSharp.Collections.ArrayModule.Filter<Asteroids.Powerup.State>(FSharpFunc<Powerup.State,bool>.FromConverter(p=>{
       if(p.kind.Equals(Asteroids.Powerup.Kind.Missiles, LanguagePrimitives.GenericEqualityComparer))
      return !p.hidden;
      
       return false;
      }),field.powerups);
      renderSpots<Asteroids.Powerup.State>(batch, viewport, spot, which_radius*Vector3.One, range, getPos, rdr, colors.missiles, field.total_time, all);
    }
    public static
    void
    renderTactical(Microsoft.Xna.Framework.Graphics.SpriteBatch batch, Microsoft.Xna.Framework.Graphics.Viewport viewport, Microsoft.Xna.Framework.Graphics.Texture2D background, Microsoft.Xna.Framework.Graphics.Texture2D spot, Microsoft.Xna.Framework.Graphics.SpriteFont font, System.Single range, Asteroids.Field.State field, Int32 ship_idx)
    {
      Ship.State state = field.ships[ship_idx];
      var body = state.physx;
      var shipPos = body.pos;
      var shipForward = state.direction;
      var shipUp = state.up;
      RadarRenderer.Radar rdr = new RadarRenderer.Radar(shipPos, shipForward, shipUp, "tactical");
      renderBackground(batch, viewport, background, font, rdr);
      // field.ships is passed whole, so the ship at ship_idx is among the spots too.
      var getShipPos = (FSharpFunc<Ship.State, Microsoft.Xna.Framework.Vector3>)(new ShipPosition());
      Single which_radius = field.field_size;
      var ships = field.ships;
      renderSpots<Asteroids.Ship.State>(batch, viewport, spot, which_radius*Vector3.One, range, getShipPos, rdr, Color.Yellow, field.total_time, ships);
      ////
      var getMissilePos = (FSharpFunc<Missile.State, Microsoft.Xna.Framework.Vector3>)(new MissilePosition());
      var missiles = field.missiles;
      // Missiles are placed by MissilePosition, which reads a position through the missile's ship.
      renderSpots<Asteroids.Missile.State>(batch, viewport, spot, which_radius*Vector3.One, range, getMissilePos, rdr, Color.Red, field.total_time, missiles);
    }

    /// <summary>
    /// Filter predicate used by get2Dpos; it holds the projection's V, range, getter and radar so
    /// the test matches the projection.
    /// </summary>
    [Serializable]
    internal class InRange<T> : FSharpFunc<T, bool>
    {
      public Vector3 V;
      public Single range;
      public FSharpFunc<T, Vector3> getPos;
      public Radar radar;

      internal InRange(Vector3 V, Single range, FSharpFunc<T, Vector3> getPos, Radar radar)
      {
        this.V = V;
        this.range = range;
        this.getPos = getPos;
        this.radar = radar;
      }

      public override bool Invoke(T item)
      {
        Vector3 pos = getPos.Invoke(item);
        Single dist = WarpCoord.dist(V, pos, radar.pos);
        // The bound is inclusive, so an item exactly range away is kept.
        return dist <= range;
      }
    }

    [Serializable]
    internal partial class Identity<T> : FSharpFunc<T, T>
    {
      internal Identity()
      {
      }

      public override T Invoke(T item)
      {
        return item;
      }
    }

    [Serializable]
    internal class IsValidRank : FSharpFunc<Int32, bool>
    {
      internal IsValidRank()
      {
      }

      public override bool Invoke(Int32 rank)
      {
        // Zero counts as valid; only negative ranks fail.
        return rank >= 0;
      }
    }

    [Serializable]
    internal class PowerupPosition : FSharpFunc<Powerup.State, Vector3>
    {
      internal PowerupPosition()
      {
      }

      public override Vector3 Invoke(Powerup.State pwr)
      {
        return pwr.physx.pos;
      }
    }

    [Serializable]
    internal class ShipPosition : FSharpFunc<Ship.State, Vector3>
    {
      internal ShipPosition()
      {
      }

      public override Vector3 Invoke(Ship.State ship)
      {
        return ship.physx.pos;
      }
    }

    [Serializable]
    internal class MissilePosition : FSharpFunc<Missile.State, Vector3>
    {
      internal MissilePosition()
      {
      }

      public override Vector3 Invoke(Missile.State missile)
      {
        // The position comes from missile.ship.physx, not from a field of the missile itself.
        return missile.ship.physx.pos;
      }
    }
  }
}
