using System;
using System.Linq;
using static Asteroids.Util;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
#if PSM
using Microsoft.Xna.Framework;
#else
using Microsoft.Xna.Framework;
#endif

namespace Asteroids
{
    /// <summary>
    /// Basic collision routines (should be mostly for internal usage)
    /// </summary>
    public static partial class Collision
    {
        #region Collision pairs
        /// <summary>
        /// Build potential collision pairs from the given space partition
        /// </summary>
        public static Pair<int, int>[] buildCollisionPairs_AA(BoundingSphere[] bsph, SpacePartitioning.Root partition)
        {
            var boxes = SpacePartitioning.allBoxesOf(partition);
            var pairsSelected = new FSharpRef<FSharpList<Pair<int, int>>>(FSharpList<Pair<int, int>>.Empty);


            #region Iterate over all boxes
            foreach (var box in boxes)
            {
                for (int i = box.first; i < (box.first + box.count); ++i)
                {
                    var idx = partition.items[i];
                    var bsph1 = bsph[idx];

                    #region Compare to all items in this box
                    for (int j = i + 1; j <= (box.first + box.count - 1); ++j)
                    {
                        var idx2 = partition.items[j];
                        var bsph2 = bsph[idx2];


                        if (bsph1.Intersects(bsph2))
                        {
                            var couple = new Pair<int, int>(idx, idx2);
                            pairsSelected.contents = FSharpList<Pair<int, int>>.Cons(couple, pairsSelected.contents);
                        }
                    }
                    #endregion
                }
            }
            #endregion

            var pairsDistinct = SeqModule.Distinct<Pair<int, int>>(pairsSelected.contents);


            return ArrayModule.OfSeq<Pair<int, int>>(pairsDistinct);
        }
        #endregion

        #region Collision helpers
        /// <summary>
        /// Size of the impulse along pos1 - pos2 (not normalised) that bounces two bodies with
        /// the given restitution; 0 when they are already moving apart.
        /// </summary>
        public static float collisionFactor<V>(FSharpFunc<Tuple<V, V>, float> dot, FSharpFunc<Tuple<V, V>, V> sub, float response,
            V pos1, V pos2, V speed1, V speed2, float inv_mass1, float inv_mass2)
        {
            V normal = sub.Invoke(Tuple.Create(pos1, pos2));
            float approach = dot.Invoke(Tuple.Create(sub.Invoke(Tuple.Create(speed1, speed2)), normal));
            if (approach >= 0f)
                return 0f;
            return (1f + response) * approach / (dot.Invoke(Tuple.Create(normal, normal)) * (inv_mass1 + inv_mass2));
        }

        public static float collisionFactor_A
            (float response, 
            Vector3 pos1, Vector3 speed1, float mass1, Vector3 pos2, Vector3 speed2, float mass2) =>
            collisionFactor<Vector3>(
                FSharpFunc<Tuple<Vector3, Vector3>, float>.FromConverter(t => Vector3.Dot(t.Item1, t.Item2)),
                FSharpFunc<Tuple<Vector3, Vector3>, Vector3>.FromConverter(t => t.Item1 - t.Item2),
                response,
                pos1, pos2,
                speed1, speed2,
                1.0f / mass1, 1.0f / mass2
            );

        public static float collisionFactor_AS
            (float response, 
            Ship.State ship,
            Vector3 pos, Vector3 speed, float mass) =>
            collisionFactor<Vector3>(
                FSharpFunc<Tuple<Vector3, Vector3>, float>.FromConverter(t => Vector3.Dot(t.Item1, t.Item2)),
                FSharpFunc<Tuple<Vector3, Vector3>, Vector3>.FromConverter(t => t.Item1 - t.Item2),
                response,
                ship.physx.pos, pos,
                ship.physx.speed, speed,
                ship.props.physx.mass_inv, 1.0f / mass
            );

        public static float collisionFactor_AP
            (float response, 
            Powerup.State pwr,
            Vector3 pos, Vector3 speed, float mass) =>
            collisionFactor<Vector3>(
                FSharpFunc<Tuple<Vector3, Vector3>, float>.FromConverter(t => Vector3.Dot(t.Item1, t.Item2)),
                FSharpFunc<Tuple<Vector3, Vector3>, Vector3>.FromConverter(t => t.Item1 - t.Item2),
                response,
                pwr.physx.pos, pos,
                pwr.physx.speed, speed,
                Powerup.powerup_mass_inv, 1.0f / mass
            );



        /// <summary>
        /// The impulse (a change of speed) that a collision gives body 1.
        /// </summary>
        public static Vector3 collide_gen(float response, Vector3 pos1, Vector3 speed1, float mass1, Vector3 pos2, Vector3 speed2, float mass2)
        {
            return (-collisionFactor_A(response, pos1, speed1, mass1, pos2, speed2, mass2) / mass1) * (pos1 - pos2);
        }

        /// <summary>
        /// Collides two asteroids; the impulses on the first and the second.
        /// </summary>
        public static Tuple<Vector3, Vector3> collide_AA(float response, Vector3 pos1, Vector3 speed1, float mass1, Vector3 pos2, Vector3 speed2, float mass2)
        {
            return Tuple.Create(collide_gen(response, pos1, speed1, mass1, pos2, speed2, mass2), collide_gen(response, pos2, speed2, mass2, pos1, speed1, mass1));
        }

        /// <summary>
        /// Collides a ship with an asteroid.
        /// Return value is the response on the ship.
        /// </summary>
        public static Vector3 collide_AS(float response, Ship.State ship, Vector3 pos, Vector3 speed, float mass)
        {
            var pos_diff = ship.physx.pos - pos;

            var force = collisionFactor_AS(response, ship, pos, speed, mass);

            return (-force / ship.props.physx.mass) * pos_diff;
        }

        public static Vector3 collide_AP(float response, Powerup.State pwr, Vector3 pos, Vector3 speed, float mass)
        {
            var pos_diff = pwr.physx.pos - pos;

            var force = collisionFactor_AP(response, pwr, pos, speed, mass);

            return (-force) * Powerup.powerup_mass_inv * pos_diff;
        }
        #endregion
    }
}
