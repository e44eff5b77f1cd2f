/*
 * Coordinates on a field that wraps on each axis, with half-extent w per axis. warp maps a vector
 * into the box around the origin. dist and distSq warp the difference of two points, so they
 * measure the shortest way across edges. getAlternativePositions gives the eight offsets from an
 * object to its copies shifted by whole field widths against its direction of travel.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Linq;

namespace Asteroids
{
    public static partial class WarpCoord
    {
        public static Vector3 warp(Vector3 w, Vector3 pos)
        {
            return new Vector3(warp1(w.X, pos.X), warp1(w.Y, pos.Y), warp1(w.Z, pos.Z));
        }

        /// <summary>
        /// Wraps x into [-w, w): the field repeats every 2w along the axis.
        /// </summary>
        public static float warp1(float w, float x)
        {
            // C#'s % keeps the sign of x + w, so a negative remainder is shifted up by 2w: w=10,
            // x=13 gives 3, then -7; x=-13 gives -3, then 17, then 7.
            float r = (x + w) % (2f * w);
            return (r < 0f ? r + 2f * w : r) - w;
        }

        public static float distSq(Vector3 w, Vector3 x, Vector3 y)
        {
            // Example with w=10: x=9 and y=-9 differ by 18, which wraps to -2, so the distance is
            // 2 rather than 18.
            Vector3 a = warp(w, x - y);
            return a.LengthSquared();
        }

        public static float dist(Vector3 w, Vector3 x, Vector3 y)
        {
            Vector3 a = warp(w, x - y);
            return a.Length();
        }

        public static Vector3[] getAlternativePositions(Vector3 V, Vector3 pos, Vector3 dir)
        {
            Vector3 edgeX;
            // A zero or negative component counts as not moving forward, so the edge offset points
            // to the positive side.
            if (dir.X > 0f)
            {
                edgeX = -Vector3.UnitX * V.X;
            }
            else
            {
                edgeX = Vector3.UnitX * V.X;
            }
            Vector3 difX = 2f * edgeX;
            Vector3 edgeY;
            if (dir.Y > 0f)
            {
                edgeY = -Vector3.UnitY * V.Y;
            }
            else
            {
                edgeY = Vector3.UnitY * V.Y;
            }
            Vector3 difY = 2f * edgeY;
            Vector3 edgeZ;
            if (dir.Z > 0f)
            {
                edgeZ = -Vector3.UnitZ * V.Z;
            }
            else
            {
                edgeZ = Vector3.UnitZ * V.Z;
            }
            Vector3 difZ = 2f * edgeZ;
            return alternativeOffsets(difX, difY, difZ).ToArray();
        }

        private static IEnumerable<Vector3> alternativeOffsets(Vector3 difX, Vector3 difY, Vector3 difZ)
        {
            // Bits 0, 1 and 2 of i choose the X, Y and Z shifts: i=0 is the zero offset, i=5 is
            // difX+difZ and i=7 shifts all three.
            for (int i = 0; i <= 7; i++)
            {
                yield return ((i & 1) != 0 ? difX : Vector3.Zero) + ((i & 2) != 0 ? difY : Vector3.Zero) + ((i & 4) != 0 ? difZ : Vector3.Zero);
            }
        }
    }
}
