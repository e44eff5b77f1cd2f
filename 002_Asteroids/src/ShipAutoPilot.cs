/*
 * Steers a ship automatically. Each call first looks up asteroids near the ship in the
 * space-partitioning tree. If avoidance steering returns any commands, only those are sent through
 * the supplied handler; otherwise a powerup goal is picked and goal-steering commands are sent
 * instead. Goal choice ranks powerups by squared wrapped distance and, for a ship with health
 * under 0.5, prefers the nearest visible full shield. The tree search shares a marked array and an
 * F# list reference, so each asteroid index is collected once. The braking helpers turn the ship's
 * velocity into opposing control values and can apply them directly to a ship state.
 */
using System;
using System.Linq;

using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.Xna.Framework;

namespace Asteroids {
    public static partial class ShipAutoPilot {

        /// <summary>
        /// Returns the squared length of the offset from ship to powerup after WarpCoord.warp with
        /// V, so no square root is taken and candidates keep the same order as by true distance.
        /// </summary>
        internal static float evaluate_closeness( Vector3 V, Ship.State state, Powerup.State pwr ) {
            Vector3 V_d = WarpCoord.warp( V, pwr.physx.pos - state.physx.pos );
            return V_d.LengthSquared();
        }

        /// <summary>
        /// Scans the array once and returns None for an empty array; because the test is a strict
        /// less-than, equal distances keep the earlier powerup.
        /// </summary>
        public static FSharpOption<Powerup.State> selectClosest( Vector3 V, Ship.State state, Powerup.State[] powerups ) {
            if ( powerups.Length == 0 ) return FSharpOption<Powerup.State>.None;

            Powerup.State best = powerups[0];
            float best_val = evaluate_closeness( V, state, best );

            for ( int i = 1; i < powerups.Length; ++i ) {
                Powerup.State pwr = powerups[i];
                float new_val = evaluate_closeness( V, state, pwr );

                if ( new_val < best_val ) {
                    best_val = new_val;
                    best = pwr;
                }
            }

            return FSharpOption<Powerup.State>.Some( best );
        }

        public static FSharpOption<Powerup.State> selectClosestKind( Vector3 V, Powerup.Kind kind, Ship.State state, Powerup.State[] powerups ) {
            // Skips powerups whose hidden flag is set before picking the nearest of the requested
            // kind.
            Powerup.State[] visible = Array.FindAll( powerups, pwr =>
                                        !pwr.hidden && pwr.kind.Equals( kind, LanguagePrimitives.GenericEqualityComparer ) );
            return selectClosest( V, state, visible );
        }

        public static FSharpOption<Powerup.State> selectClosestBonus( Vector3 V, Ship.State state, Powerup.State[] powerups ) {
            // Every kind is a bonus; hidden entries are skipped.
            Powerup.State[] visible = Array.FindAll( powerups, pwr => !pwr.hidden );
            return selectClosest( V, state, visible );
        }

        /// <summary>
        /// A ship low on shield heads for the nearest full shield; otherwise, or when there is
        /// none, for the nearest powerup.
        /// </summary>
        public static FSharpOption<Powerup.State> selectGoal( Vector3 V, Ship.State ship, Powerup.State[] powerups ) {
            // F# None is represented as null, so both this null and a None from selectClosestKind
            // fall through the ?? to the bonus search; a health of exactly 0.5 skips the shield
            // search.
            FSharpOption<Powerup.State> shield = ship.health < 0.5F ? selectClosestKind( V, Powerup.Kind.FullShield, ship, powerups ) : null;
            return shield ?? selectClosestBonus( V, ship, powerups );
        }

        /// <summary>
        /// The auto-property initializer runs once, so every get returns the same parameter
        /// instance.
        /// </summary>
        public static Ai.Steering.AvoidanceParameters avoidanceParams { get; } = new Ai.Steering.AvoidanceParameters( 2F, 0.1F, 1F );

        /// <summary>
        /// The marked array deduplicates asteroid indices reached through several leaves; new ones
        /// are prepended, so results lists them in reverse order of discovery.
        /// </summary>
        internal static void mark( bool[] marked, FSharpRef<FSharpList<int>> results, int idx ) {
            if ( !marked[idx] ) {
                marked[idx] = true;
                results.contents = FSharpList<int>.Cons( idx, results.contents );
            }
        }

        /// <summary>
        /// Leaves mark the asteroid indices their slice of items maps to; internal nodes recurse
        /// into one or both children depending on where the query sphere lies relative to the
        /// pivot.
        /// </summary>
        internal static void getImpact( SpacePartitioning.Root asts_part, bool[] marked, FSharpRef<FSharpList<int>> results, Vector3 pos, float radius, SpacePartitioning.Node node ) {
            var leaf = node as SpacePartitioning.Node.Leaf;

            if ( leaf != null ) {
                SpacePartitioning.NodeData nd = leaf.Item;
                // Last index, inclusive; first=4, count=3 covers entries 4, 5 and 6 of items, and count=0
                // covers none.
                int lst = nd.first + nd.count - 1;

                for ( int idx = nd.first; idx <= lst; ++idx )
                    mark( marked, results, asts_part.items[idx] );

                return;
            }

            var inner = (SpacePartitioning.Node.Internal)node;
            SpacePartitioning.NodeData bnd = inner.Item1;
            float pivot = inner.Item3;
            SpacePartitioning.Node first = inner.Item4;
            SpacePartitioning.Node second = inner.Item5;

            float coord;
            // Item2 picks the split axis; any tag other than PlaneY or PlaneZ is treated as the X
            // axis.
            switch ( inner.Item2.Tag ) {
                case SpacePartitioning.Plane.Tags.PlaneY: coord = pos.Y; break;
                case SpacePartitioning.Plane.Tags.PlaneZ: coord = pos.Z; break;
                default: coord = pos.X; break;
            }

            // The node's radius margin widens the query sphere, so objects overhanging the split
            // plane are still found.
            if ( coord + radius + bnd.radius < pivot )
                getImpact( asts_part, marked, results, pos, radius, first );
            else if ( coord - radius - bnd.radius > pivot )
                getImpact( asts_part, marked, results, pos, radius, second );
            else {
                // Both children are searched when the widened sphere straddles the pivot; with
                // coord 10, radius 2, node radius 1 and pivot 14, 10+2+1=13 is below 14, so only
                // first is visited, but with pivot 12.5 neither test holds and both children are
                // visited.
                getImpact( asts_part, marked, results, pos, radius, first );
                getImpact( asts_part, marked, results, pos, radius, second );
            }
        }

        public static void autoPilot( FSharpFunc<Ship.Control, Unit> handleCmd, Vector3 V, Ship.State ship, Powerup.State[] powerups, Asteroid.AsteroidArrays asts, SpacePartitioning.Root asts_part ) {
            // One flag per asteroid, sized from asts.pos, because getImpact marks the asteroid
            // indices stored in asts_part.items; results is a mutable F# reference that mark
            // extends.
            bool[] mark_array = new bool[asts.pos.Length];
            var results = new FSharpRef<FSharpList<int>>( FSharpList<int>.Empty );

            // Queries the tree from its root with the ship's position and its radius.
            getImpact( asts_part, mark_array, results, ship.physx.pos, ship.props.radius, asts_part.node );

            // Only asteroids found by the tree query are passed to avoidance steering, as their
            // bounding spheres.
            BoundingSphere[] bounds = results.contents.Select( idx => asts.bsph[idx] ).ToArray();

            FSharpList<Ship.Control> cmds = Ai.Steering.avoidAsteroids( avoidanceParams, ship, bounds );

            // hit an asteroid
            if ( !cmds.IsEmpty ) {
                foreach ( Ship.Control ctrl in cmds )
                    handleCmd.Invoke( ctrl );
                // Returning here gives avoidance priority, so goal steering is skipped whenever
                // avoidance produced a command.
                return;
            }

            // navigate to powerup
            FSharpOption<Powerup.State> goal = selectGoal( V, ship, powerups );
            // With no visible powerup there is no goal and no command is sent.
            if ( goal == null ) return;

            var config = new Ai.Steering.GoalSteeringParameters( 0.4f, 0.1f, 1f, 50f, 0.8f, 0.2f );
            foreach ( Ship.Control ctrl in Ai.Steering.steerTowardsGoal( config, V, ship, goal.Value.physx.pos ) )
                handleCmd.Invoke( ctrl );
        }

        /// <summary>
        /// hardness_side scales both the right and up components and hardness_forward only the
        /// direction component; the list is always Forward, Right, Up in that order.
        /// </summary>
        public static FSharpList<Ship.Control> brake( float hardness_forward, float hardness_side, Ship.State ship ) {
            // Each axis opposes the velocity component along it, clamped to the control range;
            // velocity 0.3 along right with hardness 10 gives -1.
            float control_side  = MathHelper.Clamp( -hardness_side * Vector3.Dot( ship.physx.speed, ship.right ), -1F, 1F );
            float control_up    = MathHelper.Clamp( -hardness_side * Vector3.Dot( ship.physx.speed, ship.up ), -1F, 1F );
            float control_front = MathHelper.Clamp( -hardness_forward * Vector3.Dot( ship.physx.speed, ship.direction ), -1F, 1F );

            return ListModule.OfArray( new[] { Ship.Control.NewForward( control_front )
                                             , Ship.Control.NewRight( control_side )
                                             , Ship.Control.NewUp( control_up ) } );
        }

        /// <summary>
        /// Each braking control goes through Ship.sendControl against the state returned by the
        /// previous one, with forward hardness 5 and side hardness 10.
        /// </summary>
        public static Ship.State applyBrakes( Ship.State ship ) {
            Ship.State state = ship;
            foreach ( Ship.Control ctrl in brake( 5.0F, 10F, ship ) )
                state = Ship.sendControl( ctrl, state );
            return state;
        }
    }
}
