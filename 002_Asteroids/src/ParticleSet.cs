/*
 * Keeps a set of particles that drift, then shrink and fade, and draws them as camera-facing
 * textured quads. ParticleSet.T wraps a Particle array; update advances each particle in place by
 * dt, and isAlive reports whether any particle still has positive scale. newRenderer builds one
 * quad for a device and returns a curried function: supplying V, texture, view, projection and pos
 * yields a ParticleRenderer, and applying that to an array sends each particle through draw.
 * Drawing configures the effect by chaining small BasicEffect-to-BasicEffect function objects,
 * each of which mutates and returns the same effect instance.
 */
namespace Asteroids
{
  using System;
  using Microsoft.FSharp.Core;
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class ParticleSet
    {
  /// <summary>
  /// Advances every particle by dt and returns the same T. The array is mutated in place rather
  /// than copied, so any caller still holding the old T sees the new state too.
  /// </summary>
  [CompilationArgumentCounts(new int[] { 1, 1 })]
  public static ParticleSet.T update(float dt, ParticleSet.T particleSet)
  {
    Particle[] particles = particleSet.item;
    for (int i = 0; i < particles.Length; i++)
    {
    particles[i].update(dt);
    }
    return particleSet;
  }
  /// <summary>
  /// Scans from index i for the first particle with scale above zero. An empty array, or an i at or
  /// past the end, returns false.
  /// </summary>
  internal static bool isAliveFrom(Particle[] particles, int i)
  {
    while (i < particles.Length)
    {
      // A particle counts as alive until update drives its scale to zero or below. Alpha is not
      // checked.
      if (particles[i].scale > 0f)
        return true;
      i = i + 1;
    }
    return false;
  }
  public static Boolean isAlive(ParticleSet.T particleSet)
  {
    Particle[] particles = particleSet.item;
    // A freshly built non-empty set is alive, because the Particle constructor starts scale at 1.
    return isAliveFrom(particles, 0);
  }
  /// <summary>
  /// Draws one particle only if its bounding sphere meets the frustum. The quad is placed at the
  /// particle's position relative to pos and turned to face back toward the origin of that relative
  /// space.
  /// </summary>
  internal static void draw(Microsoft.Xna.Framework.Graphics.GraphicsDevice dev, Tuple<Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture[], int[], Microsoft.Xna.Framework.Graphics.VertexDeclaration, Microsoft.Xna.Framework.Graphics.BasicEffect> quad, Microsoft.Xna.Framework.Vector3 V, Microsoft.Xna.Framework.Graphics.Texture2D texture, Microsoft.Xna.Framework.Matrix view, Microsoft.Xna.Framework.Matrix projection, Microsoft.Xna.Framework.Vector3 pos, Microsoft.Xna.Framework.BoundingFrustum frustum, Particle particle)
  {
    // vp is used both for culling and for the world matrix, so the sphere test and the drawn quad
    // agree on where the particle is.
    Microsoft.Xna.Framework.Vector3 vp = WarpCoord.warp(V, particle.pos - pos);
    // The sphere shrinks with scale. For example, radius 2 at scale 0.5 gives a sphere radius of
    // 1.
    Microsoft.Xna.Framework.BoundingSphere bounds = new Microsoft.Xna.Framework.BoundingSphere(vp, particle.scale * particle.radius);
    if (frustum.Intersects(bounds))
    {
      // The quad is scaled to the sphere's diameter, so radius 2 at scale 0.5 gives a scale factor
      // of 2.
      Microsoft.Xna.Framework.Matrix S = Microsoft.Xna.Framework.Matrix.CreateScale(particle.scale * particle.radius * 2f);
      // Forward is -vp normalised, pointing from the particle back toward the relative origin,
      // with UnitY as up. For example, vp (0,0,-10) gives forward (0,0,1). Because S*M multiplies
      // in that order, the scale is applied before the world transform.
      Microsoft.Xna.Framework.Matrix M = Microsoft.Xna.Framework.Matrix.CreateWorld(vp, vp / -vp.Length(), Microsoft.Xna.Framework.Vector3.UnitY);
      FSharpFunc<Microsoft.Xna.Framework.Graphics.BasicEffect, Microsoft.Xna.Framework.Graphics.BasicEffect> setColor = new SetDiffuseColor(particle.color.ToVector3());
      FSharpFunc<Microsoft.Xna.Framework.Graphics.BasicEffect, Microsoft.Xna.Framework.Graphics.BasicEffect> setTexture = new SetTexture(texture);
      // ComposeEffect(f, g) runs f first. The settings below are therefore applied in order:
      // diffuse colour, texture, view and world matrices, projection, then alpha.
      FSharpFunc<Microsoft.Xna.Framework.Graphics.BasicEffect, Microsoft.Xna.Framework.Graphics.BasicEffect> setColorTexture = new ComposeEffect(setColor, setTexture);
      FSharpFunc<Microsoft.Xna.Framework.Graphics.BasicEffect, Microsoft.Xna.Framework.Graphics.BasicEffect> setMatrices = Graphics.setMatrices(view, S * M);
      FSharpFunc<Microsoft.Xna.Framework.Graphics.BasicEffect, Microsoft.Xna.Framework.Graphics.BasicEffect> setColorTextureMatrices = new ComposeEffect(setColorTexture, setMatrices);
      // SetProjection runs its wrapped chain first and only then sets Projection. This projection
      // is therefore the final value even if an earlier step wrote one.
      FSharpFunc<Microsoft.Xna.Framework.Graphics.BasicEffect, Microsoft.Xna.Framework.Graphics.BasicEffect> setProj = new SetProjection(projection, setColorTextureMatrices);
      FSharpFunc<Microsoft.Xna.Framework.Graphics.BasicEffect, Microsoft.Xna.Framework.Graphics.BasicEffect> setAlpha = new SetAlpha(particle.alpha);
      // The composed setter goes to drawQuad together with the four parts of the shared quad.
      Quad.drawQuad<Microsoft.Xna.Framework.Graphics.BasicEffect>(dev, new ComposeEffect(setProj, setAlpha), quad.Item1, quad.Item2, quad.Item3, quad.Item4);
    }
  }
  /// <summary>
  /// Builds the quad once for the device and returns a curried renderer. Each further application
  /// of V, texture, view, projection and pos yields a function that draws a particle array, and all
  /// of these share this one quad.
  /// </summary>
  public static FSharpFunc<Microsoft.Xna.Framework.Vector3, FSharpFunc<Microsoft.Xna.Framework.Graphics.Texture2D, FSharpFunc<Microsoft.Xna.Framework.Matrix, FSharpFunc<Microsoft.Xna.Framework.Matrix, FSharpFunc<Microsoft.Xna.Framework.Vector3, FSharpFunc<Particle[], Microsoft.FSharp.Core.Unit>>>>>> newRenderer(Microsoft.Xna.Framework.Graphics.GraphicsDevice dev)
  {
  Tuple<Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture[], int[], Microsoft.Xna.Framework.Graphics.VertexDeclaration, Microsoft.Xna.Framework.Graphics.BasicEffect> quad = Quad.newQuad(dev);
  return new Renderer(dev, quad);
  }
  [Serializable()]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public partial class Particle 
    {
    /// <summary>
    /// After construction only pos, t, scale and alpha change, all through update. draw and
    /// isAliveFrom read the fields directly.
    /// </summary>
    internal Microsoft.Xna.Framework.Vector3 speed;
    internal float radius;
    /// <summary>
    /// Age, in the units of dt, during which scale and alpha stay at 1.
    /// </summary>
    internal float grow_t;
    /// <summary>
    /// Length of the shrink phase: scale falls linearly from 1 toward 0 over this much age after
    /// grow_t.
    /// </summary>
    internal float die_t;
    internal Microsoft.Xna.Framework.Color color;
    internal Microsoft.Xna.Framework.Vector3 pos;
    internal float scale;
    internal float alpha;
    internal float t;
    public Particle(Microsoft.Xna.Framework.Vector3 pos, Microsoft.Xna.Framework.Vector3 speed, float radius, Microsoft.Xna.Framework.Color color, float grow_t, float die_t) {
    this.speed = speed;
    this.radius = radius;
    this.color = color;
    this.grow_t = grow_t;
    this.die_t = die_t;
    this.pos = pos;
    // Scale and alpha start full and t starts at zero, so the particle is drawn at full size until
    // t passes grow_t.
    this.scale = 1f;
    this.alpha = 1f;
    this.t = 0f;
    }
    /// <summary>
    /// Moves the particle; after grow_t it shrinks and fades, to nothing die_t later.
    /// </summary>
    public void update(float dt) {
    // Worked example with grow_t 1 and die_t 2. At t=2 scale is 1-(1/2)=0.5 and alpha is 0.5. At
    // t=3.5 scale is -0.25 and alpha is clamped to 0. Scale itself is not clamped and stays
    // negative, which isAliveFrom treats as dead.
    this.t = this.t + dt;
    // Position moves linearly by speed*dt in every phase, including after the particle has faded
    // out.
    this.pos = this.pos + dt * this.speed;
    if (this.t > this.grow_t) {
      this.scale = 1f - (this.t - this.grow_t) / this.die_t;
      this.alpha = Math.Max(this.scale, 0f);
    }
    }
  }
  /// <summary>
  /// A single-case wrapper around the Particle array, with equality and hashing defined over that
  /// array.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}"), global::System.Serializable(), 
  global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType), 
  global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
  public class T : global::System.IEquatable<ParticleSet.T>, global::System.Collections.IStructuralEquatable
  {
    /// <summary>
    /// The array is shared with whoever built the T, and update writes into these same particles.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly ParticleSet.Particle[] item;

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
    public static ParticleSet.T NewParticleSet(ParticleSet.Particle[] item)
    {
      return new ParticleSet.T(item);
    }

    [global::System.Diagnostics.DebuggerNonUserCode()]
    internal T(ParticleSet.Particle[] item)
    {

      this.item = item;
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
    [global::System.Diagnostics.DebuggerNonUserCode()]
    public ParticleSet.Particle[] Item
    {
      [global::System.Diagnostics.DebuggerNonUserCode()]
      get
      {
        return this.item;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode()]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public int Tag
    {
      [global::System.Diagnostics.DebuggerNonUserCode()]
      get
      {
        // There is only one case, so the tag is always 0.
        return 0;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode()]
    internal object __DebugDisplay()
    {
      // The debugger display prints the whole value with F# %A structured formatting.
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<ParticleSet.T, string>, global::Microsoft.FSharp.Core.Unit, string, string>("%+0.8A")).Invoke(this);
    }
    public int GetHashCode(global::System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        int num = 0;
        {
          int num2 = 0;
          // num2 is fixed at 0, so both shift terms add nothing. The result is -1640531527 plus
          // the array's hash under comp, wrapping on overflow.
          num = num + (-1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ParticleSet.Particle[]>(comp, this.item) + ((num2 << 6) + (num2 >> 2))));
        }
        return num;
      }
      else
      {
        return 0;
      }
    }

    public sealed override int GetHashCode()
    {
      // Hashes with the F# generic equality comparer, so the result stays consistent with
      // Equals(object).
      return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        // A null obj or any object that is not a T gives false. Otherwise the arrays are compared
        // element by element through comp.
        ParticleSet.T y = obj as ParticleSet.T;
        if (y != null)
        {
          return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ParticleSet.Particle[]>(comp, this.item, y.item);
        }
        else
        {
          return false;
        }
      }
      else
      {
        // Only reached when this is null, which a C# instance call cannot produce: null equals
        // only null.
        return obj == null;
      }
    }

    public bool Equals(ParticleSet.T obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          // The typed overload compares the two item arrays with F# generic equality. A null
          // argument gives false.
          return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ParticleSet.Particle[]>(this.item, obj.item);
        }
        else
        {
          return false;
        }
      }
      else
      {
        return obj == null;
      }
    }

    public sealed override bool Equals(object obj)
    {
      // Forwards to the typed Equals, so null or any other type gives false.
      ParticleSet.T y = obj as ParticleSet.T;
      if (y != null)
      {
        return this.Equals(y);
      }
      else
      {
        return false;
      }
    }

  }

  /// <summary>
  /// Writes DiffuseColor and returns the same effect instance, so the colour stays set on that
  /// effect after the draw.
  /// </summary>
  [Serializable()]
  internal class SetDiffuseColor : FSharpFunc<Microsoft.Xna.Framework.Graphics.BasicEffect, Microsoft.Xna.Framework.Graphics.BasicEffect>
  {
    public Microsoft.Xna.Framework.Vector3 color;
    internal SetDiffuseColor(Microsoft.Xna.Framework.Vector3 color)
    {
      this.color = color;
    }
    public override Microsoft.Xna.Framework.Graphics.BasicEffect Invoke(Microsoft.Xna.Framework.Graphics.BasicEffect effect)
    {
      effect.DiffuseColor = color;
      return effect;
    }
  }

  /// <summary>
  /// Sets the texture and also enables texturing. BasicEffect does not sample a texture while
  /// TextureEnabled is false.
  /// </summary>
  internal class SetTexture : FSharpFunc<Microsoft.Xna.Framework.Graphics.BasicEffect, Microsoft.Xna.Framework.Graphics.BasicEffect>
  {
    public Microsoft.Xna.Framework.Graphics.Texture2D texture;
    internal SetTexture(Microsoft.Xna.Framework.Graphics.Texture2D texture)
    {
      this.texture = texture;
    }
    public override Microsoft.Xna.Framework.Graphics.BasicEffect Invoke(Microsoft.Xna.Framework.Graphics.BasicEffect effect)
    {
      effect.Texture = texture;
      effect.TextureEnabled = true;
      return effect;
    }
  }

  /// <summary>
  /// Applies f and then g, and g receives whatever effect f returns.
  /// </summary>
  [Serializable()]
  internal class ComposeEffect : FSharpFunc<Microsoft.Xna.Framework.Graphics.BasicEffect, Microsoft.Xna.Framework.Graphics.BasicEffect>
  {
    public FSharpFunc<Microsoft.Xna.Framework.Graphics.BasicEffect, Microsoft.Xna.Framework.Graphics.BasicEffect> f;
    public FSharpFunc<Microsoft.Xna.Framework.Graphics.BasicEffect, Microsoft.Xna.Framework.Graphics.BasicEffect> g;
    internal ComposeEffect(FSharpFunc<Microsoft.Xna.Framework.Graphics.BasicEffect, Microsoft.Xna.Framework.Graphics.BasicEffect> f, FSharpFunc<Microsoft.Xna.Framework.Graphics.BasicEffect, Microsoft.Xna.Framework.Graphics.BasicEffect> g)
    {
      this.f = f;
      this.g = g;
    }
    public override Microsoft.Xna.Framework.Graphics.BasicEffect Invoke(Microsoft.Xna.Framework.Graphics.BasicEffect x)
    {
      return g.Invoke(f.Invoke(x));
    }
  }

  /// <summary>
  /// Wraps a chain rather than being composed with one, and sets Projection after that chain has
  /// run.
  /// </summary>
  [Serializable()]
  internal class SetProjection : FSharpFunc<Microsoft.Xna.Framework.Graphics.BasicEffect, Microsoft.Xna.Framework.Graphics.BasicEffect>
  {
    public Microsoft.Xna.Framework.Matrix projection;
    public FSharpFunc<Microsoft.Xna.Framework.Graphics.BasicEffect, Microsoft.Xna.Framework.Graphics.BasicEffect> f;
    internal SetProjection(Microsoft.Xna.Framework.Matrix projection, FSharpFunc<Microsoft.Xna.Framework.Graphics.BasicEffect, Microsoft.Xna.Framework.Graphics.BasicEffect> f)
    {
      this.projection = projection;
      this.f = f;
    }
    public override Microsoft.Xna.Framework.Graphics.BasicEffect Invoke(Microsoft.Xna.Framework.Graphics.BasicEffect x)
    {
      Microsoft.Xna.Framework.Graphics.BasicEffect effect = f.Invoke(x);
      effect.Projection = projection;
      return effect;
    }
  }

  /// <summary>
  /// The alpha comes from the particle, where update has already clamped it to zero or above.
  /// </summary>
  [Serializable()]
  internal class SetAlpha : FSharpFunc<Microsoft.Xna.Framework.Graphics.BasicEffect, Microsoft.Xna.Framework.Graphics.BasicEffect>
  {
    public float alpha;
    internal SetAlpha(float alpha)
    {
      this.alpha = alpha;
    }
    public override Microsoft.Xna.Framework.Graphics.BasicEffect Invoke(Microsoft.Xna.Framework.Graphics.BasicEffect effect)
    {
      effect.Alpha = alpha;
      return effect;
    }
  }

  /// <summary>
  /// Takes its five arguments in one call and returns a ParticleRenderer that captures them along
  /// with the device and the shared quad.
  /// </summary>
  internal class Renderer : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<Microsoft.Xna.Framework.Vector3, Microsoft.Xna.Framework.Graphics.Texture2D, Microsoft.Xna.Framework.Matrix, Microsoft.Xna.Framework.Matrix, Microsoft.Xna.Framework.Vector3, FSharpFunc<Particle[], Microsoft.FSharp.Core.Unit>>
  {
    public Microsoft.Xna.Framework.Graphics.GraphicsDevice dev;
    public Tuple<Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture[], int[], Microsoft.Xna.Framework.Graphics.VertexDeclaration, Microsoft.Xna.Framework.Graphics.BasicEffect> quad;
    internal Renderer(Microsoft.Xna.Framework.Graphics.GraphicsDevice dev, Tuple<Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture[], int[], Microsoft.Xna.Framework.Graphics.VertexDeclaration, Microsoft.Xna.Framework.Graphics.BasicEffect> quad)
    {
      this.dev = dev;
      this.quad = quad;
    }
    public override FSharpFunc<Particle[], Microsoft.FSharp.Core.Unit> Invoke(Microsoft.Xna.Framework.Vector3 V, Microsoft.Xna.Framework.Graphics.Texture2D texture, Microsoft.Xna.Framework.Matrix view, Microsoft.Xna.Framework.Matrix projection, Microsoft.Xna.Framework.Vector3 pos)
    {
      return new ParticleRenderer(dev, quad, V, texture, view, projection, pos);
    }
  }

  /// <summary>
  /// Holds one set of camera and texture settings. Each Invoke draws a whole particle array with
  /// them.
  /// </summary>
  internal class ParticleRenderer : FSharpFunc<Particle[], Microsoft.FSharp.Core.Unit>
  {
    public Microsoft.Xna.Framework.Graphics.GraphicsDevice _dev;
    public Tuple<Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture[], int[], Microsoft.Xna.Framework.Graphics.VertexDeclaration, Microsoft.Xna.Framework.Graphics.BasicEffect> _quad;
    public Microsoft.Xna.Framework.Vector3 _V;
    public Microsoft.Xna.Framework.Graphics.Texture2D _texture;
    public Microsoft.Xna.Framework.Matrix _view;
    public Microsoft.Xna.Framework.Matrix _projection;
    public Microsoft.Xna.Framework.Vector3 _pos;
    [global::System.Diagnostics.DebuggerNonUserCode()]
    internal ParticleRenderer(Microsoft.Xna.Framework.Graphics.GraphicsDevice dev, Tuple<Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture[], int[], Microsoft.Xna.Framework.Graphics.VertexDeclaration, Microsoft.Xna.Framework.Graphics.BasicEffect> quad, Microsoft.Xna.Framework.Vector3 V, Microsoft.Xna.Framework.Graphics.Texture2D texture, Microsoft.Xna.Framework.Matrix view, Microsoft.Xna.Framework.Matrix projection, Microsoft.Xna.Framework.Vector3 pos)
    {
      _dev = dev;
      _quad = quad;
      _V = V;
      _texture = texture;
      _view = view;
      _projection = projection;
      _pos = pos;
    }
    [global::System.Diagnostics.DebuggerNonUserCode()]
    public override Microsoft.FSharp.Core.Unit Invoke(Particle[] particles)
    {
      // View times projection, in XNA's row-vector order, gives the frustum that draw tests each
      // vp against.
      Microsoft.Xna.Framework.Matrix VP = _view * _projection;
      Microsoft.Xna.Framework.BoundingFrustum frustum = new Microsoft.Xna.Framework.BoundingFrustum(VP);
      Graphics.enableAdditiveTransparency(_dev);
      // DepthRead keeps depth testing on but stops depth writes. Particles are hidden by scene
      // geometry but do not hide one another.
      _dev.DepthStencilState = Microsoft.Xna.Framework.Graphics.DepthStencilState.DepthRead;
      // A null array throws ArgumentNullException before any particle is drawn.
      if (particles == null) { throw new System.ArgumentNullException("array"); }
      int length = particles.Length;
      for (int i = 0; i < length; i++)
      {
        draw(_dev, _quad, _V, _texture, _view, _projection, _pos, frustum, particles[i]);
      }
      // Restores the default depth state so that later drawing writes depth again.
      _dev.DepthStencilState = Microsoft.Xna.Framework.Graphics.DepthStencilState.Default;
      // null is how the F# unit value is represented.
      return null;
    }
  }

}
}
