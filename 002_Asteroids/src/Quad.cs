/*
 * Builds and draws a textured square. newQuad returns a tuple of vertices, indices, vertex
 * declaration and a new BasicEffect, and the draw functions take that tuple as four separate
 * arguments. A QuadDrawer holds the device, vertices, indices and effect, hands the effect to a
 * setter callback, then draws once per effect pass. drawQuads runs one QuadDrawer over a sequence
 * of setters, and effect settings carry over from one setter to the next.
 */
namespace Asteroids {
  using System;
  using Microsoft.FSharp.Core;
  using Microsoft.FSharp.Collections;
  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Graphics;

  public static partial class Quad {
    /// <summary>
    /// Each get function returns the tuple item at its own argument position and ignores the
    /// others.
    /// </summary>
    public static VertexPositionNormalTexture[] getVertices<a,b,c>(VertexPositionNormalTexture[] verts, a _a, b _b, c _c) { return verts; }
    public static int[] getIndexes<a,b,c>(a _a, int[] indexes, b _b, c _c) { return indexes; }
    public static VertexDeclaration getDeclaration<a,b,c>(a _a, b _b, VertexDeclaration d, c _c) { return d; }
    public static BasicEffect getBasicEffect<a,b,c>(a _a, b _b, c _c, BasicEffect fx) { return fx; }

    /// <summary>
    /// The argument groups are the device, the four-item quad tuple, then the setter sequence.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 4, 1 })] 
    public static void drawQuads<a>(GraphicsDevice dev, VertexPositionNormalTexture[] quad_0, int[] quad_1, VertexDeclaration quad_2, BasicEffect quad_3, 
                                 System.Collections.Generic.IEnumerable<FSharpFunc<BasicEffect, a>> effectSetters) {
      SeqModule.Iterate<FSharpFunc<BasicEffect, a>>(new QuadDrawer<a>(dev, quad_0, quad_1, quad_3), effectSetters);
    }

    /// <summary>
    /// Draws the quad once, with the effect as the setter leaves it.
    /// </summary>
    public static void drawQuad<a>(GraphicsDevice dev, FSharpFunc<BasicEffect, a> effectSetter, VertexPositionNormalTexture[] quad_0, int[] quad_1, VertexDeclaration quad_2, BasicEffect quad_3) {
      new QuadDrawer<a>(dev, quad_0, quad_1, quad_3).Invoke(effectSetter);
    }

    internal partial class QuadDrawer<a> : FSharpFunc<FSharpFunc<BasicEffect, a>, Unit> {
      public GraphicsDevice dev;
      public VertexPositionNormalTexture[] quad_0;
      public int[] quad_1;
      public BasicEffect quad_3;

      internal QuadDrawer(GraphicsDevice dev, VertexPositionNormalTexture[] quad_0, int[] quad_1, BasicEffect quad_3) {
        this.dev = dev;
        this.quad_0 = quad_0;
        this.quad_1 = quad_1;
        this.quad_3 = quad_3;
      }

      public override Unit Invoke(FSharpFunc<BasicEffect, a> setter) {
        // The setter runs first so the passes below apply the effect state as the setter leaves
        // it.
        setter.Invoke(quad_3);
        foreach (EffectPass pass in quad_3.CurrentTechnique.Passes) {
          pass.Apply();
          // The triangle count is the index count over three, so the six indices from newQuad give
          // two triangles.
          dev.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, quad_0, 0, quad_0.Length, quad_1, 0, quad_1.Length / 3);
        }
        // Null represents the single unit value.
        return null;
      }
    }

    public static Tuple<VertexPositionNormalTexture[], int[], VertexDeclaration, BasicEffect> newQuad(GraphicsDevice dev) {
      // Halving the corners gives a square of side 1 centred on the origin in the z=0 plane: for
      // example, (1,1) becomes (0.5,0.5,0).
      var vects = Array.ConvertAll(
        new Tuple<int,int>[] { new Tuple<int,int>(-1, -1), 
                               new Tuple<int,int>(1, -1), 
                               new Tuple<int,int>(1, 1), 
                               new Tuple<int,int>(-1, 1) },
        xy => 0.5f*new Vector3((float) xy.Item1, 
                               (float) xy.Item2, 0f));
      // Texture v runs opposite to y, so the bottom-left corner (-1,-1) gets (0,1).
      var texs = Array.ConvertAll(
        new Tuple<int,int>[] { new Tuple<int,int>(0, 1), 
                               new Tuple<int,int>(1, 1), 
                               new Tuple<int,int>(1, 0), 
                               new Tuple<int,int>(0, 0) },
        xy => new Vector2((float) xy.Item1, (float) xy.Item2));
      // Zip pairs the four corners with the four texture coordinates by index, and every vertex
      // normal points along +Z.
      var verts = Array.ConvertAll(ArrayModule.Zip(vects, texs), xyz => new VertexPositionNormalTexture (xyz.Item1, Vector3.UnitZ, xyz.Item2));
      // Indices 0,1,2 and 2,3,0 split the square into two triangles that share the 0–2 diagonal.
      return new Tuple<VertexPositionNormalTexture[], int[], VertexDeclaration, BasicEffect>(verts, new int[]{0,1,2,2,3,0}, VertexPositionNormalTexture.VertexDeclaration, new BasicEffect(dev));
    }
  }
}
