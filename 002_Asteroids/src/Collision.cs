using System;
using System.Linq;
using Util;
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
                for (int i = box.curObjectBalIdx; i < (box.curObjectBalIdx + box.numObjectsPart); ++i)
                {
                    var idx = partition.balance[i];
                    var bsph1 = bsph[idx];

                    #region Compare to all items in this box
                    for (int j = i + 1; j <= (box.curObjectBalIdx + box.numObjectsPart - 1); ++j)
                    {
                        var idx2 = partition.balance[j];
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
                ship.location.position, pos,
                ship.location.speed, speed,
                ship.config.physics.mass_inv, 1.0f / mass
            );

        public static float collisionFactor_AP
            (float response, 
            Powerup.State pwr,
            Vector3 pos, Vector3 speed, float mass) =>
            collisionFactor<Vector3>(
                FSharpFunc<Tuple<Vector3, Vector3>, float>.FromConverter(t => Vector3.Dot(t.Item1, t.Item2)),
                FSharpFunc<Tuple<Vector3, Vector3>, Vector3>.FromConverter(t => t.Item1 - t.Item2),
                response,
                pwr.location.position, pos,
                pwr.location.speed, speed,
                Powerup.powerup_mass_inv, 1.0f / mass
            );



        /// <summary>
        /// Collides a ship with an asteroid.
        /// Return value is the response on the ship.
        /// </summary>
        public static Vector3 collide_AS(float response, Ship.State ship, Vector3 pos, Vector3 speed, float mass)
        {
            var pos_diff = ship.location.position - pos;

            var force = collisionFactor_AS(response, ship, pos, speed, mass);

            return (-force / ship.config.physics.mass) * pos_diff;
        }

        public static Vector3 collide_AP(float response, Powerup.State pwr, Vector3 pos, Vector3 speed, float mass)
        {
            var pos_diff = pwr.location.position - pos;

            var force = collisionFactor_AP(response, pwr, pos, speed, mass);

            return (-force) * Powerup.powerup_mass_inv * pos_diff;
        }
        #endregion
    }
}
