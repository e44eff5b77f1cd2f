/*
 * Models camera shake as a state machine: a camera is either at rest or shaking, and a shaking
 * state holds the current rotation plus a function that takes elapsed time and returns the next
 * state. newShakingFunc starts a shake with an identity rotation. Each call of the stored function
 * gives a damped, oscillating rotation about one fixed axis and a new function for the following
 * step, until the damping ends the shake and Normal is returned.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.FSharp.Core;

namespace Asteroids
{
    public static class Camera
    {
        [Serializable]
        public abstract class CameraState
        {
            /// <summary>
            /// One shared instance, so Normal always returns the same object.
            /// </summary>
            internal static readonly CameraState uniqueNormal = new NormalCase();

            internal CameraState()
            {
            }

            public static CameraState NewShaking(Matrix item1, FSharpFunc<float, CameraState> item2)
            {
                return new Shaking(item1, item2);
            }

            public bool IsShaking
            {
                get { return this is Shaking; }
            }

            public static CameraState Normal
            {
                get { return uniqueNormal; }
            }

            public bool IsNormal
            {
                get { return this is NormalCase; }
            }

            public int Tag
            {
                // Normal is 0 and Shaking is 1.
                get { return this is Shaking ? 1 : 0; }
            }

            [Serializable]
            internal class NormalCase : CameraState
            {
                internal NormalCase()
                {
                }
            }

            [Serializable]
            public class Shaking : CameraState
            {
                internal readonly Matrix item1;
                internal readonly FSharpFunc<float, CameraState> item2;

                internal Shaking(Matrix item1, FSharpFunc<float, CameraState> item2)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }

                public Matrix Item1
                {
                    get { return item1; }
                }

                public FSharpFunc<float, CameraState> Item2
                {
                    get { return item2; }
                }
            }
        }

        public static CameraState newShakingFunc(float strength, Vector3 forward, Vector3 impulse)
        {
            // The axis is perpendicular to both vectors; parallel or zero inputs give a zero cross
            // product, so Vector3.Forward is used instead.
            Vector3 axis = Vector3.Cross(forward, impulse);
            if (axis != Vector3.Zero)
            {
                axis.Normalize();
            }
            else
            {
                axis = Vector3.Forward;
            }
            // Angular frequency for sin(k * t), about 9.55 radians per time unit.
            float k = 30.0f / (float)Math.PI;
            // Strength is clamped to 0..1, so the peak angle runs from 0 to pi/4; strength 0.5
            // gives pi/8.
            float angle = (float)Math.PI / 4.0f * MathHelper.Clamp(strength, 0.0f, 1.0f);
            return CameraState.NewShaking(
                Matrix.Identity,
                shakeFunc(axis, k, angle, 0));
        }

        internal static FSharpFunc<float, CameraState> shakeFunc(Vector3 axis, float k, float angle, float t)
        {
            // Each closure keeps its own t; the caller's dt only advances the t of the next
            // closure.
            return FSharpFunc<float, CameraState>.FromConverter((dt) => {
                float angle2 = angle * (float)Math.Sin(k * t);
                float colt = 1.0f + t;
                // The damping factor is the cube of (1 + t): 1 at t = 0 and 8 at t = 1.
                float colt2 = colt * colt * colt;

                // The shake stops once t passes about 3.64, where (1 + t) cubed exceeds 100.
                if (colt2 > 100) { return CameraState.Normal; }

                return CameraState.NewShaking(
                    Matrix.CreateFromAxisAngle(axis, angle2 / colt2),
                    shakeFunc(axis, k, angle, t + dt));
            });
        }
    }
}
