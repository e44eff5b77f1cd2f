/*
 * Lets C# code change a Model's rendering settings by passing small F# function objects to
 * Graphics.setModelEffect together with the model. Each extension method wraps its arguments in a
 * nested class derived from FSharpFunc<BasicEffect, BasicEffect>. That class's Invoke writes the
 * captured values onto the BasicEffect it receives and returns that same effect. The setter
 * objects share no state; each holds only the values given to its constructor.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Asteroids
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// The Matrix is a struct, so the setter holds its own copy. Reassigning the caller's
        /// variable after this call does not change what gets applied. SetView and SetProjection
        /// work the same way.
        /// </summary>
        public static void SetWorld(this Model x, Matrix w) {
            Graphics.setModelEffect<BasicEffect>(new WorldSetter(w), x);
        } 
        public static void SetView(this Model x, Matrix v) {
            Graphics.setModelEffect<BasicEffect>(new ViewSetter(v), x);
        }
        public static void SetProjection(this Model x, Matrix p) {
            Graphics.setModelEffect<BasicEffect>(new ProjectionSetter(p), x);
        }

        /// <summary>
        /// Takes no settings; the enabler's Invoke just calls EnableDefaultLighting on whatever
        /// effect it is handed.
        /// </summary>
        public static void EnableDefaultLigthing(this Model x) {
            Graphics.setModelEffect<BasicEffect>(new DefaultLightingEnabler(), x);
        }

        /// <summary>
        /// All four values are stored as given and written through without any range or order check
        /// between fog_start and fog_end.
        /// </summary>
        public static void SetFog(this Model x, bool enabled, float fog_start, float fog_end, Vector3 color) {
            Graphics.setModelEffect<BasicEffect>(new FogSetter(enabled, fog_start, fog_end, color), x);
        }

        /// <summary>
        /// The flag goes straight to BasicEffect.PreferPerPixelLighting.
        /// </summary>
        public static void PreferPixelLighting(this Model x, bool v) {
            Graphics.setModelEffect<BasicEffect>(new PixelLightingSetter(v), x);
        }

        public static void SetDiffuse(this Model x, Vector3 v) {
            Graphics.setModelEffect<BasicEffect>(new DiffuseSetter(v), x);
        }

        /// <summary>
        /// Every setter follows one pattern: public fields set once in the constructor, and an
        /// Invoke that mutates the incoming effect in place. Because BasicEffect is a class, the
        /// returned value is the argument itself, not a copy.
        /// </summary>
        [Serializable]
        internal class WorldSetter : FSharpFunc<BasicEffect, BasicEffect> {
            public Matrix w;
            internal WorldSetter(Matrix w) {
                this.w = w;
            }
            public override BasicEffect Invoke(BasicEffect effect) {
                effect.World = w;
                return effect;
            }
        }

        [Serializable]
        internal class ViewSetter : FSharpFunc<BasicEffect, BasicEffect> {
            public Matrix v;
            internal ViewSetter(Matrix v) {
                this.v = v;
            }
            public override BasicEffect Invoke(BasicEffect effect) {
                effect.View = v;
                return effect;
            }
        }

        [Serializable]
        internal class ProjectionSetter : FSharpFunc<BasicEffect, BasicEffect> {
            public Matrix p;
            internal ProjectionSetter(Matrix p) {
                this.p = p;
            }
            public override BasicEffect Invoke(BasicEffect effect) {
                effect.Projection = p;
                return effect;
            }
        }

        [Serializable]
        internal class DefaultLightingEnabler : FSharpFunc<BasicEffect, BasicEffect> {
            internal DefaultLightingEnabler() {
            }
            public override BasicEffect Invoke(BasicEffect effect) {
                effect.EnableDefaultLighting();
                return effect;
            }
        }

        [Serializable]
        internal partial class FogSetter : FSharpFunc<BasicEffect, BasicEffect> {
            public bool enabled;
            public float fog_start;
            public float fog_end;
            public Vector3 color;
            internal FogSetter(bool enabled, float fog_start, float fog_end, Vector3 color) {
                this.enabled = enabled;
                this.fog_start = fog_start;
                this.fog_end = fog_end;
                this.color = color;
            }
            /// <summary>
            /// All four fog properties are assigned on every call, so passing enabled = false still
            /// overwrites the start, end and color.
            /// </summary>
            public override BasicEffect Invoke(BasicEffect effect) {
                effect.FogEnabled = enabled;
                effect.FogStart = fog_start;
                effect.FogEnd = fog_end;
                effect.FogColor = color;
                return effect;
            }
        }

        [Serializable]
        internal class PixelLightingSetter : FSharpFunc<BasicEffect, BasicEffect> {
            public bool v;
            internal PixelLightingSetter(bool v) {
                this.v = v;
            }
            public override BasicEffect Invoke(BasicEffect effect) {
                effect.PreferPerPixelLighting = v;
                return effect;
            }
        }

        [Serializable]
        internal class DiffuseSetter : FSharpFunc<BasicEffect, BasicEffect> {
            public Vector3 v;
            internal DiffuseSetter(Vector3 v) {
                this.v = v;
            }
            public override BasicEffect Invoke(BasicEffect effect) {
                // The Vector3 is assigned as is, with no clamping of its components.
                effect.DiffuseColor = v;
                return effect;
            }
        }
    }
}
