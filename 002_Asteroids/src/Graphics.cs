/*
 * Helpers for drawing XNA models with BasicEffect. setDiffuseColor and setMatrices build F#
 * functions that change an effect in place and return it. setModelEffect applies such a function
 * to every BasicEffect of a model, and drawModel then draws each mesh with those settings. Because
 * the effects are changed in place, settings last until changed again. The blend-state helpers
 * change how the next draws combine with the target.
 */
using Microsoft.FSharp.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Asteroids
{
    public static class Graphics
    {
        /// <summary>
        /// Effects that are not BasicEffect are skipped; the function's result is discarded, so
        /// only its changes to the effect matter.
        /// </summary>
        public static void setModelEffect<a>(FSharpFunc<BasicEffect, a> effectFunc, Model model)
        {
            {
                var enum0 = model.Meshes.GetEnumerator();
                try
                {
                    while (enum0.MoveNext())
                    {
                        var mesh = enum0.Current;
                        {
                            var enum1 = mesh.Effects.GetEnumerator();
                            try
                            {
                                while (enum1.MoveNext())
                                {
                                    var current = enum1.Current;
                                    bool isBasic = current is BasicEffect;
                                    if (isBasic)
                                    {
                                        BasicEffect effect = (BasicEffect)current;
                                        effectFunc.Invoke(effect);
                                    }
                                }
                            }
                            finally
                            {
                                enum1.Dispose();
                            };
                        }
                    }
                }
                finally
                {
                    enum0.Dispose();
                };
            }
        }

        /// <summary>
        /// Draws meshes in model order, each with the effect settings left by earlier
        /// setModelEffect calls.
        /// </summary>
        public static void drawModel(Model model)
        {
            Microsoft.FSharp.Collections.SeqModule.Iterate<ModelMesh>(new Graphics.MeshDrawer(), model.Meshes);
        }

        public static FSharpFunc<BasicEffect, BasicEffect> setDiffuseColor(Color color)
        {
            // Alpha is dropped: Color.Red becomes (1, 0, 0), and transparency must come from
            // elsewhere.
            Vector3 vec = color.ToVector3();
            return new Graphics.DiffuseColorSetter(vec);
        }

        /// <summary>
        /// Projection is not touched, so each effect keeps whatever projection it already had.
        /// </summary>
        public static FSharpFunc<BasicEffect, BasicEffect> setMatrices(Matrix view, Matrix world)
        {
            return new Graphics.MatricesSetter(view, world);
        }

        /// <summary>
        /// Lights the effect with one directional light of the given colour.
        /// </summary>
        public static BasicEffect setLight0(Vector3 direction, Vector3 color, BasicEffect effect)
        {
            effect.LightingEnabled = true;
            effect.DirectionalLight0.Enabled = true;
            // Direction is normalized, so (0, -2, 0) lights the same as (0, -1, 0).
            effect.DirectionalLight0.Direction = Vector3.Normalize(direction);
            effect.DirectionalLight0.DiffuseColor = color;
            return effect;
        }

        /// <summary>
        /// Blends what is drawn next by its alpha over what is already there.
        /// </summary>
        public static void enableTransparency(GraphicsDevice dev)
        {
            dev.BlendState = BlendState.NonPremultiplied;
        }

        /// <summary>
        /// Adds what is drawn next, weighted by its alpha, to what is already there.
        /// </summary>
        public static void enableAdditiveTransparency(GraphicsDevice dev)
        {
            dev.BlendState = BlendState.Additive;
        }

        [Serializable]
        internal class MeshDrawer : FSharpFunc<ModelMesh, Unit>
        {
            internal MeshDrawer() { }

            /// <summary>
            /// Returns null as the F# unit value so it fits FSharpFunc for SeqModule.Iterate.
            /// </summary>
            public override Unit Invoke(ModelMesh m)
            {
                m.Draw();
                return null;
            }
        }

        [Serializable]
        internal class DiffuseColorSetter : FSharpFunc<BasicEffect, BasicEffect>
        {
            public Vector3 col;

            internal DiffuseColorSetter(Vector3 col)
            {
                this.col = col;
            }

            public override BasicEffect Invoke(BasicEffect effect)
            {
                effect.DiffuseColor = col;
                return effect;
            }
        }

        [Serializable]
        internal class MatricesSetter : FSharpFunc<BasicEffect, BasicEffect>
        {
            public Matrix view;
            public Matrix world;

            internal MatricesSetter(Matrix view, Matrix world)
            {
                this.view = view;
                this.world = world;
            }

            public override BasicEffect Invoke(BasicEffect x)
            {
                x.View = view;
                x.World = world;
                return x;
            }
        }
    }
}
