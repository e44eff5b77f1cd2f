/*
 * Builds a skybox renderer that draws six textured faces around the camera. mkRenderer makes one
 * quad from Quad.newQuad and returns an F# function over (view, projection). On each call that
 * function turns off depth testing, builds a per-face effect setup for each face and passes the
 * list to Quad.drawQuads. It then restores depth and culling state. Faces are placed by rotating
 * the view matrix itself, so the box turns with the camera's orientation but never moves with it.
 */
using System;

using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Asteroids
{
    public static class Skybox
    {
        public sealed class Textures
        {
            public Texture2D front { get; }
            public Texture2D back { get; }
            public Texture2D left { get; }
            public Texture2D right { get; }
            public Texture2D top { get; }
            public Texture2D bottom { get; }

            public Textures(Texture2D front, Texture2D back, Texture2D left, Texture2D right, Texture2D top, Texture2D bottom)
            {
                this.front = front;
                this.back = back;
                this.left = left;
                this.right = right;
                this.top = top;
                this.bottom = bottom;
            }
        }

        public static FSharpFunc<Tuple<Matrix, Matrix>, Unit> mkRenderer(GraphicsDevice dev, Textures textures)
        {
            var quad = Quad.newQuad(dev);
            // A quarter turn about Y; repeated products give the 90, 180 and 270 degree side
            // faces.
            var R90 = Matrix.CreateRotationY((float)Math.PI / 2);
            // A quarter turn about X tilts the quad into the top face; the bottom uses three of
            // them.
            var pp = Matrix.CreateRotationX((float)Math.PI / 2);
            // The translation applies before the scale, so the -0.5 offset along Z becomes -5 once
            // scaled.
            var C = Matrix.CreateTranslation(-0.5f * Vector3.UnitZ) * Matrix.CreateScale(10f);

            // The returned function sets World, then Projection, then the texture on the same
            // effect instance and returns it. The view is folded into world, so View is never set
            // here.
            FSharpFunc<BasicEffect, BasicEffect> mkTextureEffect(Matrix world, Matrix projection, Texture2D texture)
            {
                FSharpFunc<BasicEffect, BasicEffect> g = FuncConvert.FromFunc((BasicEffect effect) =>
                {
                    effect.World = world;
                    return effect;
                });
                FSharpFunc<BasicEffect, BasicEffect> f = FuncConvert.FromFunc((BasicEffect x) =>
                {
                    var ef = g.Invoke(x);
                    ef.Projection = projection;
                    return ef;
                });
                FSharpFunc<BasicEffect, BasicEffect> h = FuncConvert.FromFunc((BasicEffect effect) =>
                {
                    effect.Texture = texture;
                    effect.TextureEnabled = true;
                    return effect;
                });
                return FuncConvert.FromFunc((BasicEffect x) => h.Invoke(f.Invoke(x)));
            }

            return FuncConvert.FromFunc<Tuple<Matrix, Matrix>, Unit>((Tuple<Matrix, Matrix> tupledArg) => {
                var view = tupledArg.Item1;
                var projection = tupledArg.Item2;
                // With depth off the faces neither test nor write depth, so scene geometry drawn
                // afterwards lands on top.
                dev.DepthStencilState = DepthStencilState.None;
                dev.RasterizerState = RasterizerState.CullClockwise;
                var r90 = R90 * view;
                var r180 = R90 * r90;
                var r270 = R90 * r180;
                var top = pp * view;
                // pp·pp·pp·view, a 270 degree turn about X, opposite the top face.
                var bottom = pp * pp * top;
                var drawList = ListModule.OfArray(new FSharpFunc<BasicEffect, BasicEffect>[]
                {
                    mkTextureEffect(C * view, projection, textures.front),
                    mkTextureEffect(C * r90, projection, textures.left),
                    mkTextureEffect(C * r180, projection, textures.back),
                    mkTextureEffect(C * r270, projection, textures.right),
                    mkTextureEffect(C * top, projection, textures.top),
                    mkTextureEffect(C * bottom, projection, textures.bottom),
                });
                Quad.drawQuads(dev, quad.Item1, quad.Item2, quad.Item3, quad.Item4, drawList);
                // These are the XNA default states, put back so later draws are unaffected.
                dev.DepthStencilState = DepthStencilState.Default;
                dev.RasterizerState = RasterizerState.CullCounterClockwise;
                // null stands for F# unit.
                return null;
            });
        }
    }
}
