/*
 * Unit tests drive the F# ship, missile, fireball, laser, collision and autopilot modules through
 * immutable states. Each test builds a fresh state from Props, changes it with sendControl,
 * applyPowerup or update, and checks the resulting fields against numbers worked out from the
 * properties. With copies a state and replaces a few fields, Near compares vectors within 1e-4,
 * and Rocks builds asteroid arrays. The tests share nothing except the read-only Props and V, so
 * each one can run alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Asteroids;
using Asteroids.Ai;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    public class ShipsTests
    {
        /// <summary>
        /// Passed unchanged as the first argument wherever the missile, laser, steering and
        /// autopilot functions take a vector; no test varies it.
        /// </summary>
        static readonly Vector3 V = new Vector3(1000f);
        // Mass 10, jet 100, side jets and brake 50, afterburner 100, max speed 5, pull 1, turn 2.
        static readonly Ship.Properties Props = Ship.newProperties(10f, 1f, 100f, 50f, 100f, 5f, 1f, 1f, 2f, 0.5f, 1f, 0.5f, 50f);

        /// <summary>
        /// Rebuilds a ship state with only the given position, speed, health or missile trigger
        /// replaced. A null argument keeps the old value, and every other field is copied across,
        /// including the physics props, impulses and force. States are not mutated, so a test can
        /// branch several variants from one ship.
        /// </summary>
        static Ship.State With(Ship.State s, Vector3? pos = null, Vector3? speed = null, float? health = null, Ship.MissileTriggerState trigger = null)
        {
            return new Ship.State(s.props, new HeavyObject.State(s.physx.props, pos ?? s.physx.pos, speed ?? s.physx.speed, s.physx.impulses, s.physx.force), s.jet_forward, s.jet_right, s.jet_up, s.pulling, s.rolling, s.turning, s.direction, s.up, s.right, s.shooting, s.laser_on, s.shooting_cooldown, health ?? s.health, s.fast_fireballs_ammo, s.fast_cooldown_ammo, s.multiple_fire_ammo, s.large_fire_ammo, s.missile_ammo, trigger ?? s.missile_trigger, s.fire_depressed, s.laser_time, s.afterburner);
        }

        /// <summary>
        /// Compares by distance because the float arithmetic in updates and turns rarely gives
        /// exact components; on failure the message shows both vectors.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 1e-4f, $"expected {expected}, got {actual}");
        }

        /// <summary>
        /// Every rock gets rank 0, mass 64 and a bounding sphere equal to its position and radius,
        /// so index i of each array describes rock i.
        /// </summary>
        static Asteroid.AsteroidArrays Rocks(params (Vector3 pos, float radius)[] rocks)
        {
            Asteroid.AsteroidArrays arr = Asteroid.newDefaultArrays(rocks.Length);
            for (int i = 0; i < rocks.Length; i++)
            {
                (arr.rank[i], arr.pos[i], arr.radius[i], arr.mass[i]) = (0, rocks[i].pos, rocks[i].radius, 64f);
                arr.bsph[i] = new BoundingSphere(rocks[i].pos, rocks[i].radius);
            }
            return arr;
        }

        [Fact]
        public void ThrustTurnAndSpeedLimitFollowTheProperties()
        {
            Ship.State ship = Ship.newState(Props);
            // Half thrust: 100 * 0.5 / 10 over 0.1 s along the nose (-Z); full thrust adds the afterburner.
            Ship.State pushed = Ship.update(0.1f, Ship.sendControl(Ship.Control.NewForward(0.5f), ship));
            Near(new Vector3(0f, 0f, -0.5f), pushed.physx.speed);
            // The position of -0.05 is the new speed of 0.5 times 0.1 s. So the update moves the
            // ship at the speed it has after the push, not at the average of the old and new
            // speeds, which would give -0.025.
            Near(new Vector3(0f, 0f, -0.05f), pushed.physx.pos);
            Ship.State burning = Ship.update(0.1f, Ship.sendControl(Ship.Control.NewForward(1f), ship));
            Assert.True(burning.afterburner);
            // With the afterburner the force is 100 + 100, so (200 / 10) * 0.1 = 2.
            Near(new Vector3(0f, 0f, -2f), burning.physx.speed);
            // At max_speed the forward jet is cut while the brake still acts.
            Ship.State fast = With(ship, speed: new Vector3(0f, 0f, -5f));
            // At speed 5, full forward must leave the speed unchanged, while reverse brakes by 50
            // / 10 * 0.1 = 0.5, taking 5 down to 4.5.
            Near(fast.physx.speed, Ship.update(0.1f, Ship.sendControl(Ship.Control.NewForward(1f), fast)).physx.speed);
            Near(new Vector3(0f, 0f, -4.5f), Ship.update(0.1f, Ship.sendControl(Ship.Control.NewForward(-1f), fast)).physx.speed);
            // Turning right for 0.5 s at rate 2 swings the nose 1 rad towards +X; pulling lifts it 0.5 rad.
            Near(new Vector3((float)Math.Sin(1), 0f, -(float)Math.Cos(1)), Ship.update(0.5f, Ship.sendControl(Ship.Control.NewPullTurn(1f, 0f), ship)).direction);
            Near(new Vector3(0f, (float)Math.Sin(0.5), -(float)Math.Cos(0.5)), Ship.update(0.5f, Ship.sendControl(Ship.Control.NewPullTurn(0f, 1f), ship)).direction);
        }

        [Fact]
        public void ShootingTimersCountDown()
        {
            Ship.State ship = Ship.newState(Props);
            // The cooldown ends 0.2 below zero after 0.2 s, and 0.3 below with FastCoolDown. So it
            // is not clamped at zero, and the powerup makes it fall 1.5 times as fast.
            Assert.Equal(-0.2f, Ship.update(0.2f, ship).shooting_cooldown, 5);
            Assert.Equal(-0.3f, Ship.update(0.2f, Ship.applyPowerup(Powerup.Kind.FastCoolDown, ship, null)).shooting_cooldown, 5);
            // Without laser time the button shoots; with it the button turns the beam on, whose time then runs.
            Ship.State shooting = Ship.sendControl(Ship.Control.NewShoot(true), ship);
            Assert.Equal((true, false), (shooting.shooting, shooting.laser_on));
            // A ship that fires restarts its cooldown and uses one shot of each powerup; the field
            // fires it only once that cooldown has run out again.
            Ship.State fired = Ship.update(0.1f, Ship.applyPowerup(Powerup.Kind.MultipleFire, shooting, null));
            // The cooldown is back at Props.shooting_cooldown, and MultipleFire ammo drops from
            // the 300 a pickup gives to 299.
            Assert.Equal((Props.shooting_cooldown, 299), (fired.shooting_cooldown, fired.multiple_fire_ammo));
            // The ship from before the update, whose cooldown has run out, yields one fireball;
            // the fired ship, whose cooldown has restarted, yields none.
            Assert.Single(Field.createFireballs(new[] { shooting }, new Fireball.State[0]));
            Assert.Empty(Field.createFireballs(new[] { fired }, new Fireball.State[0]));
            Ship.State laser = Ship.applyPowerup(Powerup.Kind.Laser, ship, null);
            // A Laser pickup gives 30 s of laser time, which does not run down while the beam is
            // off.
            Assert.Equal(30f, Ship.update(1f, laser).laser_time);
            Ship.State beam = Ship.sendControl(Ship.Control.NewShoot(true), laser);
            Assert.Equal((false, true), (beam.shooting, beam.laser_on));
            // With the beam on, one second of update takes one second off, from 30 to 29.
            Assert.Equal(29f, Ship.update(1f, beam).laser_time);
        }

        [Fact]
        public void PowerupsRefillAmmoAddMissilesAndRestoreTheShield()
        {
            Powerup.Kind[] kinds = { Powerup.Kind.FullShield, Powerup.Kind.FastCoolDown, Powerup.Kind.FastFireball, Powerup.Kind.MultipleFire, Powerup.Kind.LargeFire, Powerup.Kind.Laser, Powerup.Kind.Missiles };
            // applyPowerups takes indices into this array: 0 FullShield, 1 FastCoolDown, 2
            // FastFireball, 3 MultipleFire, 4 LargeFire, 5 Laser, 6 Missiles.
            Powerup.State[] pwrs = kinds.Select(k => new Powerup.State(Powerup.powerup_default_state, 0f, k, 1f, false)).ToArray();
            Ship.State ship = With(Ship.newState(Props), health: 0.2f);
            // Each of kinds 1 to 4 fills its own counter; a second pickup refills it and does not stack.
            for (int k = 1; k <= 4; k++)
            {
                Ship.State s = Field.applyPowerups(pwrs, new[] { k, k }, ship);
                // The counters are listed in the same order as kinds 1 to 4, so only the k-th
                // should read 300. Health stays at 0.2 because none of these kinds is the shield.
                Assert.Equal(Enumerable.Range(1, 4).Select(j => j == k ? 300 : 0), new[] { s.fast_cooldown_ammo, s.fast_fireballs_ammo, s.multiple_fire_ammo, s.large_fire_ammo });
                Assert.Equal(0.2f, s.health);
            }
            // Indices 6, 6, 5, 0 pick up Missiles twice, then Laser, then FullShield. The missiles
            // add up, three per pickup, unlike the ammo counters, and the shield brings health
            // from 0.2 back to 1.
            Ship.State all = Field.applyPowerups(pwrs, new[] { 6, 6, 5, 0 }, ship);
            Assert.Equal((6, 30f, 1f), (all.missile_ammo, all.laser_time, all.health));
        }

        [Fact]
        public void MissileTriggerAcquiresLaunchesAndDetonates()
        {
            Func<bool, Ship.State, Ship.State> press = (down, s) => Ship.sendControl(Ship.Control.NewShootMissile(down), s);
            Ship.State ship = Ship.newState(Props);
            // A ship without missiles leaves the trigger Ready when pressed.
            Assert.True(press(true, ship).missile_trigger.IsReady);
            ship = Ship.applyPowerup(Powerup.Kind.Missiles, ship, null);
            Ship.State acquiring = press(true, ship);
            // With missiles, a press starts acquiring with index -1 and a timer of 1, before any
            // update has looked for a target. Releasing the button before launch goes back to
            // Ready.
            Assert.Equal(Ship.MissileTriggerState.NewAcquiring(-1, 1f), acquiring.missile_trigger);
            Assert.True(press(false, acquiring).missile_trigger.IsReady);
            // Target 0 is in the sights and target 1 behind: a new lock starts the timer at 1, holding it counts down.
            Vector3[] targets = { new Vector3(1f, 0f, -50f), new Vector3(0f, 0f, 50f) };
            Ship.State locking = acquiring;
            // The first 0.5 s update finds target 0 and restarts the timer at 1 instead of
            // counting down; the next two updates take it to 0.5 and then 0.
            foreach (float left in new[] { 1f, 0.5f, 0f })
            {
                locking = Ship.updateMissileAquisition(0.5f, V, targets, locking);
                Assert.Equal(Ship.MissileTriggerState.NewAcquiring(0, left), locking.missile_trigger);
            }
            // With the timer already at 0, the next update launches at target 0 and uses one
            // missile, taking 3 down to 2.
            Ship.State launched = Ship.updateMissileAquisition(0.5f, V, targets, locking);
            Assert.Equal((Ship.MissileTriggerState.NewLaunching(0), 2), (launched.missile_trigger, launched.missile_ammo));
            // The press held from the launch does nothing; after a release a press detonates, and one more re-arms.
            Ship.State fired = With(launched, trigger: Ship.MissileTriggerState.NewFired(0));
            // Assert.Same checks that a held press returns the very same state object, not an
            // equal copy.
            Assert.Same(fired, press(true, fired));
            Ship.State released = press(false, fired);
            // After the release the trigger stays Fired(0) and fire_depressed reads true; only
            // then does the next press detonate.
            Assert.Equal((Ship.MissileTriggerState.NewFired(0), true), (released.missile_trigger, released.fire_depressed));
            Ship.State detonating = press(true, released);
            Assert.True(detonating.missile_trigger.IsDetonate);
            Ship.State rearmed = press(true, detonating);
            Assert.Equal((Ship.MissileTriggerState.Ready, false), (rearmed.missile_trigger, rearmed.fire_depressed));
        }

        [Fact]
        public void MissileHomesOnItsTargetAndDetonatesPastItOrWithoutFuel()
        {
            var none = new BoundingSphere[0];
            Missile.State missile = Missile.newState(Missile.toothless_class);
            Vector3 aim = new Vector3(30f, 0f, -100f);
            FSharpList<Missile.Control> cmds = Missile.autoPilot(V, none, Ship.setPos(aim, Ship.newState(Props)), missile);
            Assert.All(cmds, c => Assert.True(c.IsSteer));
            // The steer commands are applied for 0.1 s and the missile's ship is updated. Its nose
            // must then point closer to the aim, and its velocity must gain a part towards it.
            Ship.State steered = Ship.update(0.1f, Field.reactMissile(0.1f, missile, cmds).ship);
            Assert.True(Vector3.Dot(steered.direction, Vector3.Normalize(aim)) > Vector3.Dot(missile.ship.direction, Vector3.Normalize(aim)));
            Assert.True(Vector3.Dot(steered.physx.speed, aim) > 0f);
            // The target sits at the origin; explosion_radius is 13.
            Ship.State target = Ship.newState(Props);
            Func<Vector3, Vector3, float, Missile.Control> first = (pos, speed, fuel) =>
                Missile.autoPilot(V, none, target, new Missile.State(missile.props, With(missile.ship, pos, speed), fuel, false)).Head;
            // At 10 from the target and moving away, the missile is past it and detonates. At 10
            // and closing in, it keeps steering. At 14, outside the radius of 13, it steers even
            // while moving away. With fuel 0 it detonates even at 100 while still closing in.
            Assert.True(first(new Vector3(0f, 0f, -10f), new Vector3(0f, 0f, -5f), 5f).IsDetonate);
            Assert.True(first(new Vector3(0f, 0f, -10f), new Vector3(0f, 0f, 5f), 5f).IsSteer);
            Assert.True(first(new Vector3(0f, 0f, -14f), new Vector3(0f, 0f, -5f), 5f).IsSteer);
            Assert.True(first(new Vector3(0f, 0f, -100f), new Vector3(0f, 0f, 5f), 0f).IsDetonate);
        }

        [Fact]
        public void FireballsMoveExpireAndHitAsteroids()
        {
            // The first fireball has 0.05 s of life, less than the 0.1 s step, and is dropped. The
            // second keeps 0.9 s and moves 10 * 0.1 = 1 along X. The owner field shows which one
            // survived.
            Fireball.State[] left = Fireball.updateMany(0.1f, new[] { new Fireball.State(0.05f, Vector3.Zero, Vector3.UnitX, 0.5f, 0), new Fireball.State(1f, Vector3.Zero, new Vector3(10f, 0f, 0f), 0.5f, 1) });
            Assert.Equal(1, left.Single().owner);
            Assert.Equal(0.9f, left[0].life_time_left, 5);
            Near(new Vector3(1f, 0f, 0f), left[0].pos);
            Asteroid.AsteroidArrays rocks = Rocks((new Vector3(1.2f, 0f, 0f), 1f), (new Vector3(0f, 30f, 0f), 1f));
            SpacePartitioning.Root part = Asteroid.mk_partition(1, 24).Invoke(rocks);
            // A fireball from the origin reaches x = 1 in this step and has radius 0.5, so it
            // meets the rock at x = 1.2 with radius 1 and index 0 comes back. The same shot from
            // 20 lower passes both rocks and gets None, which F# represents as null.
            Assert.Equal(0, Fireball.findHitAsteroid(0.1f, rocks, part, new Fireball.State(1f, Vector3.Zero, new Vector3(10f, 0f, 0f), 0.5f, 0)).Value);
            Assert.Null(Fireball.findHitAsteroid(0.1f, rocks, part, new Fireball.State(1f, new Vector3(0f, -20f, 0f), new Vector3(10f, 0f, 0f), 0.5f, 0)));
        }

        [Fact]
        public void LaserHitsTheNearestThingOnItsLine()
        {
            // Each kind is tried against the others: a farther thing of a later kind must not win.
            Asteroid.AsteroidArrays statics = Rocks((new Vector3(0f, 0f, -40f), 5f), (new Vector3(0f, 0f, -50f), 5f));
            Asteroid.AsteroidArrays dynamics = Rocks((new Vector3(0f, 0f, -30f), 5f), (new Vector3(50f, 0f, 0f), 5f));
            Missile.State missile = Missile.newState(Missile.toothless_class);
            Func<float, Missile.State[]> missileAt = z => new[] { new Missile.State(missile.props, Ship.setPos(new Vector3(0f, 0f, z), missile.ship), 1f, false) };
            Vector3 forward = -Vector3.UnitZ;
            // Along -Z from the origin, the missile at z = -20 is nearer than every rock and is
            // hit. Moved to -60, it loses to the dynamic rock at -30, whose surface is at -25, and
            // that rock also beats the static rock at -40.
            Assert.Equal(Laser.LaserHit.NewMissile(0), Laser.getHit(V, statics, dynamics, missileAt(-20f), Vector3.Zero, forward));
            Assert.Equal(Laser.LaserHit.NewDynamicAsteroid(0), Laser.getHit(V, statics, dynamics, missileAt(-60f), Vector3.Zero, forward));
            dynamics.rank[0] = -1;
            // Once its rank is -1, dynamic rock 0 is no longer hit, so the static rock at -40 is
            // the nearest one left.
            Assert.Equal(Laser.LaserHit.NewStaticAsteroid(0), Laser.getHit(V, statics, dynamics, missileAt(-60f), Vector3.Zero, forward));
            Assert.Equal(Laser.LaserHit.NoHit, Laser.getHit(V, statics, dynamics, missileAt(-20f), Vector3.Zero, Vector3.UnitY));
        }

        [Fact]
        public void CollisionsExchangeImpulsesAlongTheLineOfCentres()
        {
            Vector3 right = Vector3.UnitX, gap = new Vector3(2f, 0f, 0f);
            // Equal masses meeting head-on swap speeds; bodies moving apart get nothing.
            Tuple<Vector3, Vector3> swap = Collision.collide_AA(1f, Vector3.Zero, right, 1f, gap, -right, 1f);
            // The results are the speed changes of the two bodies: equal masses at +1 and -1 each
            // change by 2, which swaps their speeds.
            Assert.Equal((-2f * right, 2f * right), (swap.Item1, swap.Item2));
            Tuple<Vector3, Vector3> apart = Collision.collide_AA(1f, Vector3.Zero, -right, 1f, gap, right, 1f);
            Assert.Equal((Vector3.Zero, Vector3.Zero), (apart.Item1, apart.Item2));
            // Three times the mass takes a third of the speed change, momentum kept.
            Tuple<Vector3, Vector3> heavy = Collision.collide_AA(1f, Vector3.Zero, right, 1f, gap, Vector3.Zero, 3f);
            // Mass 1 at speed 1 meeting mass 3 at rest ends at -0.5 and 0.5, so the changes are
            // -1.5 and 0.5, and 1 * -1.5 + 3 * 0.5 = 0.
            Near(-1.5f * right, heavy.Item1);
            Near(0.5f * right, heavy.Item2);
            // Without restitution the bodies leave with one speed along the line of centres, and the push lies on it.
            Near(new Vector3(-0.25f, -0.25f, 0f), Collision.collide_gen(0f, Vector3.Zero, right, 1f, new Vector3(1f, 1f, 0f), Vector3.Zero, 1f));
            // A ship flying into a very heavy asteroid bounces back.
            Ship.State ship = With(Ship.newState(Props), speed: -Vector3.UnitZ);
            // The asteroid of mass 1e6 at rest barely moves, so the ship's speed of -1 reverses to
            // +1, a change of +2 along Z.
            Near(new Vector3(0f, 0f, 2f), Collision.collide_AS(1f, ship, new Vector3(0f, 0f, -3f), Vector3.Zero, 1e6f));
        }

        [Fact]
        public void AutopilotHeadsForTheNearestPowerupOrAShieldWhenLow()
        {
            Func<Powerup.Kind, Vector3, bool, Powerup.State> at = (kind, pos, hidden) =>
                new Powerup.State(new HeavyObject.State(Powerup.powerup_props, pos, Vector3.Zero, Vector3.Zero, Vector3.Zero), 0f, kind, 1f, hidden);
            // The hidden Missiles pickup is nearest, 5 ahead, but selectGoal skips it. The Laser
            // at (5, 0, -40) is nearer than the FullShield at 60.
            Powerup.State[] pwrs = { at(Powerup.Kind.Missiles, new Vector3(0f, 0f, -5f), true), at(Powerup.Kind.Laser, new Vector3(5f, 0f, -40f), false), at(Powerup.Kind.FullShield, new Vector3(0f, 0f, -60f), false) };
            Ship.State ship = Ship.newState(Props), low = With(ship, health: 0.3f);
            Assert.Equal(Powerup.Kind.Laser, ShipAutoPilot.selectGoal(V, ship, pwrs).Value.kind);
            // At health 0.3 the farther shield wins. With no shield on offer, the low ship still
            // goes for the laser. With only hidden pickups there is no goal, and the None result
            // is null.
            Assert.Equal(Powerup.Kind.FullShield, ShipAutoPilot.selectGoal(V, low, pwrs).Value.kind);
            Assert.Equal(Powerup.Kind.Laser, ShipAutoPilot.selectGoal(V, low, pwrs.Take(2).ToArray()).Value.kind);
            Assert.Null(ShipAutoPilot.selectGoal(V, ship, pwrs.Take(1).ToArray()));
            // With no asteroid near, the pilot turns right towards the laser and thrusts.
            var cmds = new List<Ship.Control>();
            Asteroid.AsteroidArrays rocks = Rocks((new Vector3(500f), 1f));
            // The autopilot hands each control to this callback in order; returning null stands
            // for F# unit.
            ShipAutoPilot.autoPilot(FSharpFunc<Ship.Control, Unit>.FromConverter(c => { cmds.Add(c); return null; }), V, ship, pwrs, rocks, Asteroid.mk_partition(1, 24).Invoke(rocks));
            var turn = (Ship.Control.PullTurn)cmds[0];
            // A positive first PullTurn value turns towards +X, as in the first test, which is
            // where the laser lies.
            Assert.True(turn.Item1 > 0f && turn.Item2 == 0f);
            Assert.True(((Ship.Control.Forward)cmds[1]).Item > 0f);
        }

        [Fact]
        public void SteeringAvoidanceAndBrakesOpposeDriftDangerAndMotion()
        {
            Ship.State ship = Ship.newState(Props);
            var goal = new Steering.GoalSteeringParameters(0.4f, 0.1f, 1f, 50f, 0.8f, 0.2f);
            // Drifting to the right with the goal ahead, the side jets push left.
            FSharpList<Ship.Control> course = Steering.steerTowardsGoal(goal, V, With(ship, speed: new Vector3(5f, 0f, -5f)), new Vector3(0f, 0f, -100f));
            // The speed has +5 along X, across the line to the goal at -Z, so a full left side
            // jet, Right(-1), is expected among the commands.
            Assert.Contains(Ship.Control.NewRight(-1f), course);
            // Inside the goal radius the ship coasts.
            Assert.Equal(new[] { Ship.Control.NewPullTurn(0f, 0f), Ship.Control.NewForward(0f), Ship.Control.NewRight(0f), Ship.Control.NewUp(0f) }, Steering.steerTowardsGoal(goal, V, ship, new Vector3(0f, 0f, -0.05f)));
            // Of two rocks ahead the nearer, on the left, is dodged to the right; rocks behind, and slow ships, are left alone.
            Ship.State moving = With(ship, speed: new Vector3(0f, 0f, -10f));
            BoundingSphere[] ahead = { new BoundingSphere(new Vector3(1f, 0f, -10f), 2f), new BoundingSphere(new Vector3(-1f, 0f, -5f), 2f) };
            // The nearer rock is at z = -5 and x = -1, so the ship turns and jets fully right with
            // no vertical jet, and the rock at -10 on the right does not change this.
            Assert.Equal(new[] { Ship.Control.NewPullTurn(1f, 0f), Ship.Control.NewRight(1f), Ship.Control.NewUp(0f) }, Steering.avoidAsteroids(ShipAutoPilot.avoidanceParams, moving, ahead));
            Assert.Empty(Steering.avoidAsteroids(ShipAutoPilot.avoidanceParams, moving, new[] { new BoundingSphere(new Vector3(0f, 0f, 10f), 2f) }));
            // At speed 0.05 the ship gets no avoidance, even with a rock right on it.
            Assert.Empty(Steering.avoidAsteroids(ShipAutoPilot.avoidanceParams, With(ship, speed: new Vector3(0f, 0f, -0.05f)), new[] { new BoundingSphere(new Vector3(0f, 0f, -0.05f), 2f) }));
            // Brakes oppose the motion along each axis, harder forwards than sideways.
            Ship.State braked = ShipAutoPilot.applyBrakes(With(ship, speed: new Vector3(0.05f, 0f, -3f)));
            // For speed (0.05, 0, -3) the forward jet brakes fully at -1, the small sideways drift
            // still gets -0.5, and with no vertical motion the up jet stays at 0.
            Assert.Equal((-1f, -0.5f, 0f), (braked.jet_forward, braked.jet_right, braked.jet_up));
        }
    }
}
