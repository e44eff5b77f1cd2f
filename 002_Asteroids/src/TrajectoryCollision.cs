/*
 * Computes when two spheres moving at constant velocities first touch, returning that time or NaN
 * when they never touch. getIntersectionTime forms the relative velocity: above a small
 * squared-length threshold it solves a quadratic in computeMovingIntersectionTime, otherwise it
 * only checks for current overlap. The match helpers turn the NaN sentinel into option values,
 * with null acting as None.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Microsoft.Xna.Framework;

namespace Asteroids {
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class TrajectoryCollision {
        public static bool isNoIntersection(float x) {
            return float.IsNaN(x);
        }
        [SpecialName]
        public static FSharpOption<Unit> matchNoIntersection(float x) {
            if (float.IsNaN(x)) {
                return FSharpOption<Unit>.Some((Unit)null);
            }
            return null;
        }
        [SpecialName]
        public static FSharpOption<float> matchIntersection(float x) {
            if (float.IsNaN(x)) {
                return null;
            }
            return FSharpOption<float>.Some(x);
        }
        internal static float computeMovingIntersectionTime(Vector3 vel2, Vector3 vel1, float r2, float r1, Vector3 pos2, Vector3 pos1, Vector3 relVel, float relVelSq, 
                                 Unit unitVar) {
            // Solves |relPos + relVel·t|² = (r1 + r2)² for t; constCoef is negative exactly when
            // the spheres already overlap.
            Vector3 relPos = pos1 - pos2;
            float radiusSum = r1 + r2;
            float radiusSumSq = radiusSum * radiusSum;
            float linearCoef = 2f * Vector3.Dot(relPos, relVel);
            float constCoef = relPos.LengthSquared() - radiusSumSq;
            float discriminant = linearCoef * linearCoef - 4f * relVelSq * constCoef;
            float root;
            if (discriminant > 0f) {
                root = (float)Math.Sqrt((double)discriminant);
                float firstTime = (-linearCoef - root) / (2f * relVelSq);
                float secondTime = (-linearCoef + root) / (2f * relVelSq);
                // A negative first root with a nonnegative second root means the spheres overlap
                // now, so contact is at 0. Two negative roots mean contact lies in the past.
                // Example: relPos (3,0,0), relVel (-1,0,0), radius sum 1 gives coefficients -6 and
                // 8, discriminant 4, roots 2 and 4, and the result is 2.
                if (firstTime < 0f) {
                    if (secondTime >= 0f) {
                        return 0f;
                    }
                    return float.NaN;
                }
                return firstTime;
            }
            // A zero discriminant is a grazing contact with a single root.
            if (discriminant == 0f) {
                root = -linearCoef / (2f * relVelSq);
                if (root < 0f) {
                    return float.NaN;
                }
                return root;
            }
            return float.NaN;
        }
        public static float getIntersectionTime(
            Vector3 pos1,
            Vector3 vel1,
            float r1,
            Vector3 pos2,
            Vector3 vel2,
            float r2
            ) {
            Vector3 relVel = vel1 - vel2;
            float relVelSq = relVel.LengthSquared();
            // Below this threshold, dividing by relVelSq in the quadratic would give huge or
            // infinite times, so nearly equal velocities are treated as relative rest.
            if (relVelSq >= 1E-06f) {
                return computeMovingIntersectionTime(vel2, vel1, r2, r1, pos2, pos1, relVel, relVelSq, null);
            }
            Vector3 relPos = pos1 - pos2;
            float radiusSum = r1 + r2;
            float radiusSumSq = radiusSum * radiusSum;
            float distSq = relPos.LengthSquared();
            if (distSq <= radiusSumSq) {
                return 0f;
            }
            return float.NaN;
        }
    }
}
