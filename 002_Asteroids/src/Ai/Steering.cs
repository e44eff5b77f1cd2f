/*
 * Produces ship control commands for an AI pilot: steering toward a goal point, and swerving
 * sideways away from asteroid spheres that lie ahead. steerTowardsGoal measures the offset to the
 * goal through WarpCoord.warp and picks one of three cases: arrived, nearly stopped, or moving. It
 * packs a turn, forward thrust and right and up thrust into an F# list of Ship.Control, and
 * steerOnCourse handles the moving case by also cancelling sideways drift. avoidAsteroids ignores
 * slow ships; otherwise avoidNearestThreat tests every sphere with findThreat and steers away from
 * the closest one ahead. getTurns and getAimingThrust serve both paths, and two immutable
 * parameter records hold the tuning values, with equality, hashing and ordering by field value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.Xna.Framework;
using Microsoft.FSharp.Collections;


namespace Asteroids.Ai
{
    using Asteroids;
    using Asteroids.Ai;
    using Microsoft.FSharp.Core;

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class Steering
    {
        /// <summary>
        /// Returns full forward thrust (1) while the velocity component along dir is below speed,
        /// and 0 otherwise. For example, with speed 10, a component of 8 gives 1 and 12 gives 0. A
        /// negative component, meaning the ship is moving away from dir, also gives 1.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static float getSpeedThrust(float speed, Ship.State state, Vector3 dir)
        {
            // Callers pass a unit dir, so this dot product is the ship's signed speed along that
            // direction.
            float speed_along_dir = Vector3.Dot(dir, state.physx.speed);
            return speed_along_dir < speed ? 1.0f : 0.0f;
        }

        /// <summary>
        /// Returns the commands as (yaw, pitch, forward, right, up) for a ship that is already
        /// moving. steerTowardsGoal calls it only when speed is at least 1, so the division by
        /// speed below is finite; to_goal divided by distance gives the unit goal direction.
        /// </summary>
        internal static Tuple<float, float, float, float, float> steerOnCourse(GoalSteeringParameters st_pars, Ship.State state, Vector3 to_goal, float distance, float speed)
        {
            Vector3 velocity = state.physx.speed;
            Vector3 goal_dir = to_goal / distance;
            // Splits the velocity into a part along the goal line and a sideways remainder. For
            // example, goal_dir (1,0,0) and velocity (3,4,0) give course (3,0,0), side (0,4,0) and
            // side_speed 4.
            Vector3 course_velocity = Vector3.Dot(goal_dir, velocity) * goal_dir;
            Vector3 side_velocity = velocity - course_velocity;
            float side_speed = side_velocity.Length();
            // Lateral thrusters push against the sideways velocity measured along the ship's right
            // and up axes; clamping keeps each command within -1 to 1 whatever the drift size.
            float right = MathHelper.Clamp(-Vector3.Dot(side_velocity, state.right), -1.0f, 1.0f);
            float up = MathHelper.Clamp(-Vector3.Dot(side_velocity, state.up), -1.0f, 1.0f);

            // Drift above side_speed switches to aiming off the goal line so that the main thrust
            // also cancels the drift.
            if (side_speed > st_pars.side_speed)
            {
                // Runs from the unit velocity to the goal direction. With goal_dir (1,0,0) and
                // velocity (3,4,0) at speed 5, the unit velocity is (0.6,0.8,0), so correction is
                // (0.4,-0.8,0) with length about 0.894.
                Vector3 correction = goal_dir - velocity / speed;
                float correction_length = correction.Length();
                // A near-zero correction cannot be normalized without dividing by almost nothing,
                // so the ship aims straight at the goal under the speed limiter instead.
                if (correction_length < 0.001f)
                {
                    Tuple<float, float> goal_turns = getTurns(state, goal_dir);
                    return Tuple.Create(goal_turns.Item1, goal_turns.Item2, getSpeedThrust(st_pars.max_speed, state, goal_dir), right, up);
                }

                // Adds the unit correction to goal_dir without normalizing. In the example this
                // gives about (1.447,-0.894,0), and the vector's length, at most 2, scales the
                // turn values from getTurns.
                Vector3 aim_dir = goal_dir + correction / correction_length;
                Tuple<float, float> aim_turns = getTurns(state, aim_dir);
                float aim_yaw = aim_turns.Item1;
                float aim_pitch = aim_turns.Item2;
                // Forward thrust here is course_thrust times the aiming factor, with no speed
                // limit, so drift correction keeps pushing even above max_speed.
                return Tuple.Create(aim_yaw, aim_pitch, st_pars.course_thrust * getAimingThrust(st_pars.thrust_cone, aim_yaw, aim_pitch), right, up);
            }

            // Drift is within side_speed, so the ship aims at the goal. Thrust is the speed
            // limiter times the aiming factor: it is zero once speed along the goal reaches
            // max_speed, or while the nose is a full thrust_cone or more off target.
            Tuple<float, float> turns = getTurns(state, goal_dir);
            float yaw = turns.Item1;
            float pitch = turns.Item2;
            return Tuple.Create(yaw, pitch, getSpeedThrust(st_pars.max_speed, state, goal_dir) * getAimingThrust(st_pars.thrust_cone, yaw, pitch), right, up);
        }

        /// <summary>
        /// Always returns four commands in the order PullTurn, Forward, Right, Up. The raw offset
        /// goal minus position is passed with V through WarpCoord.warp before its length is taken.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
        public static FSharpList<Ship.Control> steerTowardsGoal(GoalSteeringParameters st_pars, Vector3 V, Ship.State state, Vector3 goal)
        {
            Vector3 to_goal = WarpCoord.warp(V, goal - state.physx.pos);
            float distance = to_goal.Length();
            float speed = state.physx.speed.Length();

            Tuple<float, float, float, float, float> controls;
            // Inside goal_radius every command is zero, so the ship neither turns nor thrusts.
            if (distance < st_pars.goal_radius)
            {
                controls = Tuple.Create(0.0f, 0.0f, 0.0f, 0.0f, 0.0f);
            }
            else if (speed < 1.0f)
            {
                // Below speed 1, the ship turns toward the goal and applies half the aimed thrust
                // with no lateral thrust. This also keeps steerOnCourse from dividing by a very
                // small speed.
                Tuple<float, float> turns = getTurns(state, to_goal / distance);
                float yaw = turns.Item1;
                float pitch = turns.Item2;
                controls = Tuple.Create(yaw, pitch, 0.5f * getAimingThrust(st_pars.thrust_cone, yaw, pitch), 0.0f, 0.0f);
            }
            else
            {
                controls = steerOnCourse(st_pars, state, to_goal, distance, speed);
            }

            // The tuple items map in order onto turn/pull, forward, right and up.
            return FSharpList<Ship.Control>.Cons(Ship.Control.NewPullTurn(controls.Item1, controls.Item2),
                FSharpList<Ship.Control>.Cons(Ship.Control.NewForward(controls.Item3),
                FSharpList<Ship.Control>.Cons(Ship.Control.NewRight(controls.Item4),
                FSharpList<Ship.Control>.Cons(Ship.Control.NewUp(controls.Item5),
                FSharpList<Ship.Control>.Empty))));
        }

        /// <summary>
        /// Turn and pull commands (item1, item2) that bring the nose toward the unit vector dir:
        /// positive turn is to the ship's right, positive pull to its up. A goal behind the ship
        /// gives a full-size command so the turn does not stall.
        /// </summary>
        internal static Tuple<float, float> getTurns(Ship.State state, Vector3 dir)
        {
            // These are the components of dir on the ship's right and up axes; both shrink toward
            // 0 as the nose lines up with dir.
            float turn = Vector3.Dot(dir, state.right);
            float pull = Vector3.Dot(dir, state.up);
            // A negative component along state.direction means the target is behind the ship.
            if (Vector3.Dot(dir, state.direction) < 0.0f)
            {
                // Scales the pair to length 1. For example, turn 0.3 and pull 0.4 become 0.6 and
                // 0.8. A target exactly behind gives length near 0, and the default (1,0) turns
                // right.
                float length = (float)Math.Sqrt(turn * turn + pull * pull);
                return length < 0.001f ? Tuple.Create(1.0f, 0.0f) : Tuple.Create(turn / length, pull / length);
            }
            return Tuple.Create(turn, pull);
        }

        /// <summary>
        /// 1 with the nose on target, falling to 0 as the turn still needed reaches thrust_cone.
        /// </summary>
        internal static float getAimingThrust(float thrust_cone, float yaw, float pitch)
        {
            // The combined size of the turn still needed is divided by the cone. For example, yaw
            // 0.3 and pitch 0.4 give off 0.5, which yields 0.5 with cone 1 and 0 with cone 0.5.
            float off = (float)Math.Sqrt(yaw * yaw + pitch * pitch);
            return MathHelper.Clamp(1.0f - off / thrust_cone, 0.0f, 1.0f);
        }

        /// <summary>
        /// Finds the nearest threat ahead within time_span of travel and steers and thrusts away
        /// from it, sideways to the path; no threat gives no command.
        /// </summary>
        internal static FSharpList<Ship.Control> avoidNearestThreat(AvoidanceParameters av_pars, Ship.State state, BoundingSphere[] danger_asts, float speed, FSharpOption<Tuple<BoundingSphere, float>> nearest)
        {
            // speed is the length of the velocity, so this is the unit direction of travel;
            // avoidAsteroids calls here only once speed reaches min_speed.
            Vector3 speed_dir = state.physx.speed / speed;
            // nearest is a starting candidate (avoidAsteroids passes none). A sphere replaces it
            // only if its forward distance is within speed times time_span and is shorter than the
            // current one. For example, at speed 20 with time_span 2, only threats up to 40 units
            // ahead count.
            foreach (BoundingSphere sph in danger_asts)
            {
                FSharpOption<Tuple<BoundingSphere, float>> threat = findThreat(av_pars, state, speed_dir, sph);
                if (threat != null && threat.Value.Item2 <= speed * av_pars.time_span && (nearest == null || threat.Value.Item2 < nearest.Value.Item2))
                {
                    nearest = threat;
                }
            }
            if (nearest == null)
            {
                return FSharpList<Ship.Control>.Empty;
            }
            // Subtracting to_center from its projection on the path leaves the sideways offset
            // pointing from the sphere center toward the flight line. For example, speed_dir
            // (1,0,0) and to_center (10,2,0) give (0,-2,0), which normalizes to (0,-1,0).
            Vector3 to_center = nearest.Value.Item1.Center - state.physx.pos;
            Vector3 away = Vector3.Dot(to_center, speed_dir) * speed_dir - to_center;
            // A center lying on the path leaves no sideways direction, so state.up is used.
            away = away.LengthSquared() < 0.000001f ? state.up : Vector3.Normalize(away);
            Tuple<float, float> turns = getTurns(state, away);
            // Only three commands are returned, with no Forward entry: the turn plus lateral
            // thrust along the away direction, each clamped to -1 to 1.
            return FSharpList<Ship.Control>.Cons(Ship.Control.NewPullTurn(turns.Item1, turns.Item2),
                FSharpList<Ship.Control>.Cons(Ship.Control.NewRight(MathHelper.Clamp(Vector3.Dot(away, state.right), -1.0f, 1.0f)),
                FSharpList<Ship.Control>.Cons(Ship.Control.NewUp(MathHelper.Clamp(Vector3.Dot(away, state.up), -1.0f, 1.0f)),
                FSharpList<Ship.Control>.Empty)));
        }

        /// <summary>
        /// Lists the six fields in constructor order. Comparison and equality pass two arrays built
        /// in this same order to Util, so reordering the list changes the results.
        /// </summary>
        static float[] fieldsOf(GoalSteeringParameters p)
        {
            return new[] { p.thrustCone, p.goalRadius, p.minSpeed, p.maxSpeed, p.courseThrust, p.sideSpeed };
        }

        /// <summary>
        /// Same as above for the three avoidance fields, in constructor order.
        /// </summary>
        static float[] fieldsOf(AvoidanceParameters p)
        {
            return new[] { p.timeSpan, p.minSpeed, p.safetyMargin };
        }

        /// <summary>
        /// Uses the generic comparer; unitVar is not read.
        /// </summary>
        internal static int compareGoalParamsRest(GoalSteeringParameters x, GoalSteeringParameters y, int res, Unit unitVar)
        {
            return compareGoalParamsRestWith(LanguagePrimitives.GenericComparer, x, y, res, unitVar);
        }

        /// <summary>
        /// res is the result of the thrust_cone comparison. A positive res is returned directly;
        /// otherwise both full field arrays, thrust_cone included, are handed to
        /// Util.compareFloats.
        /// </summary>
        internal static int compareGoalParamsRestWith(IComparer comp, GoalSteeringParameters x, GoalSteeringParameters y, int res, Unit unitVar)
        {
            return res > 0 ? res : Util.compareFloats(comp, fieldsOf(x), fieldsOf(y));
        }

        /// <summary>
        /// Called by Equals only after thrust_cone and goal_radius match; the whole array is still
        /// passed, with true as the first argument.
        /// </summary>
        internal static bool equalsGoalParamsRest(GoalSteeringParameters x, GoalSteeringParameters y, Unit unitVar)
        {
            return Util.equalFloats(true, fieldsOf(x), fieldsOf(y));
        }

        /// <summary>
        /// Uses the generic comparer; unitVar is not read.
        /// </summary>
        internal static int compareAvoidParams(AvoidanceParameters x, AvoidanceParameters y, Unit unitVar)
        {
            return compareAvoidParamsWith(LanguagePrimitives.GenericComparer, x, y, unitVar);
        }

        /// <summary>
        /// Compares all three avoidance fields as arrays through Util.compareFloats.
        /// </summary>
        internal static int compareAvoidParamsWith(IComparer comp, AvoidanceParameters x, AvoidanceParameters y, Unit unitVar)
        {
            return Util.compareFloats(comp, fieldsOf(x), fieldsOf(y));
        }

        /// <summary>
        /// Returns the sphere and its distance ahead along the path, or null (no value) when the
        /// sphere is off the path or behind the ship. Because speed_dir is a unit vector, the
        /// squared cross product is the squared distance from the center to the line of flight.
        /// </summary>
        internal static FSharpOption<Tuple<BoundingSphere, float>> findThreat(AvoidanceParameters av_pars, Ship.State state, Vector3 speed_dir, BoundingSphere sph)
        {
            Vector3 to_center = sph.Center - state.physx.pos;
            float off_path_sq = Vector3.Cross(to_center, speed_dir).LengthSquared();
            float clearance = sph.Radius + state.props.radius + av_pars.safety_margin;
            // Comparing squared values avoids a square root; clearance adds the sphere radius, the
            // state.props.radius term and the safety margin, so with radius 10, state.props.radius 2 and margin 3, a
            // center up to 15 units off the line counts as a threat.
            if (off_path_sq <= clearance * clearance)
            {
                // The projection on the path gives the distance ahead; centers at or behind the
                // ship (ahead of 0 or less) are ignored even when they overlap the line.
                float ahead = Vector3.Dot(to_center, speed_dir);
                if (ahead > 0.0f)
                {
                    return FSharpOption<Tuple<BoundingSphere, float>>.Some(Tuple.Create(sph, ahead));
                }
            }
            return null;
        }

        /// <summary>
        /// Below min_speed, an empty list is returned and no avoidance is attempted; otherwise the
        /// search starts with no candidate threat.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static FSharpList<Ship.Control> avoidAsteroids(AvoidanceParameters av_pars, Ship.State state, BoundingSphere[] danger_asts)
        {
            float speed = state.physx.speed.Length();
            if (speed < av_pars.min_speed)
            {
                return FSharpList<Ship.Control>.Empty;
            }
            return avoidNearestThreat(av_pars, state, danger_asts, speed, null);
        }

        /// <summary>
        /// An immutable set of goal-steering tuning values with value-based equality, hashing and
        /// ordering. In the steering above, thrust_cone scales the aiming factor, goal_radius sets
        /// arrival, max_speed caps speed along the goal, course_thrust sets thrust while correcting
        /// drift, and side_speed is the drift threshold.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class GoalSteeringParameters : IEquatable<GoalSteeringParameters>, IStructuralEquatable, IComparable<GoalSteeringParameters>, IComparable, IStructuralComparable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float thrustCone;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float goalRadius;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float minSpeed;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float maxSpeed;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float courseThrust;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float sideSpeed;

            /// <summary>
            /// Arguments are stored in the same order that fieldsOf lists them.
            /// </summary>
            public GoalSteeringParameters(float thrust_cone, float goal_radius, float min_speed, float max_speed, float course_thrust, float side_speed)
            {
                this.thrustCone = thrust_cone;
                this.goalRadius = goal_radius;
                this.minSpeed = min_speed;
                this.maxSpeed = max_speed;
                this.courseThrust = course_thrust;
                this.sideSpeed = side_speed;
            }

            /// <summary>
            /// Each snake_case property reads its matching stored field.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public float thrust_cone
            {
                get
                {
                    return this.thrustCone;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public float goal_radius
            {
                get
                {
                    return this.goalRadius;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public float min_speed
            {
                get
                {
                    return this.minSpeed;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public float max_speed
            {
                get
                {
                    return this.maxSpeed;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public float course_thrust
            {
                get
                {
                    return this.courseThrust;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public float side_speed
            {
                get
                {
                    return this.sideSpeed;
                }
            }

            /// <summary>
            /// A null instance orders before any non-null one, and two nulls are equal. thrust_cone
            /// is compared first with &lt;, &gt; and ==, and the generic comparer is used only when
            /// none of those hold, which happens when a NaN is involved.
            /// </summary>
            public int CompareTo(GoalSteeringParameters obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        IComparer comp = LanguagePrimitives.GenericComparer;
                        float x = this.thrustCone;
                        float y = obj.thrustCone;
                        int res;
                        if ((x < y))
                        {
                            res = -1;
                        }
                        else
                        {
                            if ((x > y))
                            {
                                res = 1;
                            }
                            else
                            {
                                if ((x == y))
                                {
                                    res = 0;
                                }
                                else
                                {
                                    // Reached only for a NaN operand, where all three float tests
                                    // are false.
                                    res = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, x, y);
                                }
                            }
                        }
                        // A negative result ends the comparison; a zero or positive one goes to
                        // the helper, which returns a positive result unchanged and otherwise
                        // compares every field.
                        if ((res < 0))
                        {
                            return res;
                        }
                        else
                        {
                            return Steering.compareGoalParamsRest(this, obj, res, null);
                        }
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                {
                    if (obj != null)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            /// <summary>
            /// The cast throws InvalidCastException for other types; a null argument casts to null
            /// and gives 1.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((GoalSteeringParameters)obj);
            }

            /// <summary>
            /// Same ordering as the typed CompareTo, but using the caller's comparer for the NaN
            /// case and the remaining fields.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                GoalSteeringParameters objTyped = (GoalSteeringParameters)obj;
                if (this != null)
                {
                    if (objTyped != null)
                    {
                        float x = this.thrustCone;
                        float y = objTyped.thrustCone;
                        int res;
                        if ((x < y))
                        {
                            res = -1;
                        }
                        else
                        {
                            if ((x > y))
                            {
                                res = 1;
                            }
                            else
                            {
                                if ((x == y))
                                {
                                    res = 0;
                                }
                                else
                                {
                                    res = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, x, y);
                                }
                            }
                        }
                        if ((res < 0))
                        {
                            return res;
                        }
                        else
                        {
                            return Steering.compareGoalParamsRestWith(comp, this, objTyped, res, null);
                        }
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                {
                    if (objTyped != null)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            /// <summary>
            /// Combines the per-field hashes from side_speed back to thrust_cone. Each step adds a
            /// fixed constant, the field's hash under comp, and a shifted mix of the running value,
            /// so field order affects the result.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int tmp = 0;
                    tmp = -1640531527 + Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.sideSpeed) + ((tmp << 6) + (tmp >> 2));
                    tmp = -1640531527 + Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.courseThrust) + ((tmp << 6) + (tmp >> 2));
                    tmp = -1640531527 + Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.maxSpeed) + ((tmp << 6) + (tmp >> 2));
                    tmp = -1640531527 + Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.minSpeed) + ((tmp << 6) + (tmp >> 2));
                    tmp = -1640531527 + Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.goalRadius) + ((tmp << 6) + (tmp >> 2));
                    tmp = -1640531527 + Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.thrustCone) + ((tmp << 6) + (tmp >> 2));
                    return tmp;
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// Uses the generic equality comparer, so it matches the structural Equals.
            /// </summary>
            public override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// comp is not consulted: fields are compared with ==, and the first mismatch, or an
            /// argument of another type, gives false.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    GoalSteeringParameters objTyped = obj as GoalSteeringParameters;
                    if (objTyped != null)
                    {
                        if (this.thrustCone == objTyped.thrustCone)
                        {
                            if (this.goalRadius == objTyped.goalRadius)
                            {
                                if (this.minSpeed == objTyped.minSpeed)
                                {
                                    if (this.maxSpeed == objTyped.maxSpeed)
                                    {
                                        if (this.courseThrust == objTyped.courseThrust)
                                        {
                                            return (this.sideSpeed == objTyped.sideSpeed);
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return obj == null;
                }
            }

            /// <summary>
            /// Treats two NaN values as equal: x != x holds only for NaN, and then y must also be
            /// NaN. thrust_cone and goal_radius are checked here, and the helper checks the rest.
            /// </summary>
            public bool Equals(GoalSteeringParameters obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        float x = this.thrustCone;
                        float y = obj.thrustCone;
                        bool thrustConeEqual;
                        if ((x != x ? y != y : false))
                        {
                            thrustConeEqual = true;
                        }
                        else
                        {
                            thrustConeEqual = (x == y);
                        }
                        if (thrustConeEqual)
                        {
                            x = this.goalRadius;
                            y = obj.goalRadius;
                            bool goalRadiusEqual;
                            if ((x != x ? y != y : false))
                            {
                                goalRadiusEqual = true;
                            }
                            else
                            {
                                goalRadiusEqual = (x == y);
                            }
                            if (goalRadiusEqual)
                            {
                                return Steering.equalsGoalParamsRest(this, obj, null);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return obj == null;
                }
            }

            /// <summary>
            /// Arguments of another type, and null, give false.
            /// </summary>
            public override bool Equals(object obj)
            {
                GoalSteeringParameters objTyped = obj as GoalSteeringParameters;
                if (objTyped != null)
                {
                    return this.Equals(objTyped);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// An immutable set of avoidance tuning values with value-based equality, hashing and
        /// ordering. time_span times speed gives the lookahead distance, min_speed is the speed
        /// below which no avoidance happens, and safety_margin widens each sphere's clearance.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class AvoidanceParameters : IEquatable<AvoidanceParameters>, IStructuralEquatable, IComparable<AvoidanceParameters>, IComparable, IStructuralComparable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float timeSpan;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float minSpeed;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly float safetyMargin;

            /// <summary>
            /// Arguments are stored in the same order that fieldsOf lists them.
            /// </summary>
            public AvoidanceParameters(float time_span, float min_speed, float safety_margin)
            {
                this.timeSpan = time_span;
                this.minSpeed = min_speed;
                this.safetyMargin = safety_margin;
            }

            /// <summary>
            /// Each snake_case property reads its matching stored field.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public float time_span
            {
                get
                {
                    return this.timeSpan;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public float min_speed
            {
                get
                {
                    return this.minSpeed;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public float safety_margin
            {
                get
                {
                    return this.safetyMargin;
                }
            }

            /// <summary>
            /// Nulls order first and two nulls are equal; two non-null values compare all three
            /// fields through the helper.
            /// </summary>
            public int CompareTo(AvoidanceParameters obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        return Steering.compareAvoidParams(this, obj, null);
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                {
                    if (obj != null)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            /// <summary>
            /// The cast throws for other types; a null argument gives 1.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((AvoidanceParameters)obj);
            }

            /// <summary>
            /// Same null ordering as the typed CompareTo, but the caller's comparer is passed on to
            /// the field comparison.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                AvoidanceParameters objTyped = (AvoidanceParameters)obj;
                if (this != null)
                {
                    if (objTyped != null)
                    {
                        return Steering.compareAvoidParamsWith(comp, this, objTyped, null);
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                {
                    if (objTyped != null)
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            /// <summary>
            /// Combines the field hashes from safety_margin back to time_span, using the same
            /// constant-and-shift mixing as the goal parameters.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int tmp = 0;
                    tmp = -1640531527 + Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.safetyMargin) + ((tmp << 6) + (tmp >> 2));
                    tmp = -1640531527 + Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.minSpeed) + ((tmp << 6) + (tmp >> 2));
                    tmp = -1640531527 + Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.timeSpan) + ((tmp << 6) + (tmp >> 2));
                    return tmp;
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// Uses the generic equality comparer, so it matches the structural Equals.
            /// </summary>
            public override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// comp is not consulted: the three fields are compared with ==, and arguments of
            /// another type give false.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    AvoidanceParameters objTyped = obj as AvoidanceParameters;
                    if (objTyped != null)
                    {
                        if (this.timeSpan == objTyped.timeSpan)
                        {
                            if (this.minSpeed == objTyped.minSpeed)
                            {
                                return (this.safetyMargin == objTyped.safetyMargin);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return obj == null;
                }
            }

            /// <summary>
            /// Compares time_span, min_speed and safety_margin in order, treating two NaN values as
            /// equal; the first mismatch gives false.
            /// </summary>
            public bool Equals(AvoidanceParameters obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        float x = this.timeSpan;
                        float y = obj.timeSpan;
                        bool timeSpanEqual;
                        if ((x != x ? y != y : false))
                        {
                            timeSpanEqual = true;
                        }
                        else
                        {
                            timeSpanEqual = (x == y);
                        }
                        if (timeSpanEqual)
                        {
                            x = this.minSpeed;
                            y = obj.minSpeed;
                            bool minSpeedEqual;
                            if ((x != x ? y != y : false))
                            {
                                minSpeedEqual = true;
                            }
                            else
                            {
                                minSpeedEqual = (x == y);
                            }
                            if (minSpeedEqual)
                            {
                                x = this.safetyMargin;
                                y = obj.safetyMargin;
                                bool safetyMarginEqual;
                                if ((x != x ? y != y : false))
                                {
                                    safetyMarginEqual = true;
                                }
                                else
                                {
                                    safetyMarginEqual = (x == y);
                                }
                                return safetyMarginEqual;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return obj == null;
                }
            }

            /// <summary>
            /// Arguments of another type, and null, give false; a matching type uses the typed
            /// Equals.
            /// </summary>
            public override bool Equals(object obj)
            {
                AvoidanceParameters objTyped = obj as AvoidanceParameters;
                if (objTyped != null)
                {
                    return this.Equals(objTyped);
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
