using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace Asteroids
{
  using Microsoft.Xna.Framework;

  ///Player's Ship
  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class Ship
  {
    /// <summary>
    /// Returns the velocity held in the physics state.
    /// </summary>
    public static Vector3 getSpeed(State ship)
    {
      return ship.physx.speed;
    }

    /// <summary>
    /// Ship properties from the game's settings; reverse thrust is as strong as the side jets and
    /// a fireball lives one second.
    /// </summary>
    public static Properties newProperties(float mass, float radius, float jet_force, float side_jet_force, float after_burn, float max_speed, float pull_rate, float roll_rate, float turn_rate, float shooting_cooldown, float damage_factor, float fireball_radius, float fireball_speed)
    {
      return new Properties(new HeavyObject.Properties(mass, 1f / mass), radius, jet_force, side_jet_force, side_jet_force, after_burn, max_speed, pull_rate, roll_rate, turn_rate, shooting_cooldown, fireball_speed, 1f, fireball_radius, damage_factor);
    }

    /// <summary>
    /// A ship at rest at the origin, facing -Z with +Y up, at full health, without ammo.
    /// </summary>
    public static State newState(Properties props)
    {
      return new State(props, new HeavyObject.State(props.physx, Vector3.Zero, Vector3.Zero, Vector3.Zero, Vector3.Zero), 0f, 0f, 0f, 0f, 0f, 0f, -Vector3.UnitZ, Vector3.UnitY, Vector3.UnitX, false, false, 0f, 1f, 0, 0, 0, 0, 0, MissileTriggerState.Ready, false, 0f, false);
    }

    /// <summary>
    /// True when the jet pushes further along an axis on which the speed is already at max_speed.
    /// </summary>
    internal static bool pushes_past_max_speed(float jet, float speed, float max_speed)
    {
      return (jet > 0f && speed >= max_speed) || (jet < 0f && speed <= -max_speed);
    }

    /// <summary>
    /// The fire button without laser time: shooting follows the button and the beam is off.
    /// </summary>
    internal static State shootFireballs(State state, bool shoot, Unit unitVar)
    {
      return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, shoot, false, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, state.missile_trigger, state.fire_depressed, state.laser_time, state.afterburner);
    }

    static float[] restOf(Properties p)
    {
      return new[] { p.jet_force, p.brake_force, p.side_jet_force, p.after_burn, p.max_speed, p.pull_rate, p.roll_rate, p.turn_rate, p.shooting_cooldown, p.fireball_speed, p.fireball_lifetime, p.fireball_radius, p.damage_factor };
    }

    internal static int comparePropertiesRest(Properties x, Properties y, Unit unitVar)
    {
      return comparePropertiesRestWith(LanguagePrimitives.GenericComparer, x, y, unitVar);
    }

    internal static int comparePropertiesRestWith(System.Collections.IComparer comp, Properties x, Properties y, Unit unitVar)
    {
      return Util.compareFloats(comp, restOf(x), restOf(y));
    }

    internal static bool equalsPropertiesRestER(Properties x, Properties y, Unit unitVar)
    {
      return Util.equalFloats(true, restOf(x), restOf(y));
    }

    internal static bool equalsPropertiesRest(Properties x, Properties y, Unit unitVar)
    {
      return Util.equalFloats(false, restOf(x), restOf(y));
    }

    /// <summary>
    /// Returns the position held in the physics state.
    /// </summary>
    public static Vector3 getPos(State ship)
    {
      return ship.physx.pos;
    }

    /// <summary>
    /// Returns a new State in which only the physics position is replaced. props, speed, impulses
    /// and force carry over.
    /// </summary>
    [CompilationArgumentCounts(new int[]{1, 1})]
    public static State setPos(Vector3 pos, State ship)
    {
      return new State(ship.props, new HeavyObject.State(ship.physx.props, pos, ship.physx.speed, ship.physx.impulses, ship.physx.force), ship.jet_forward, ship.jet_right, ship.jet_up, ship.pulling, ship.rolling, ship.turning, ship.direction, ship.up, ship.right, ship.shooting, ship.laser_on, ship.shooting_cooldown, ship.health, ship.fast_fireballs_ammo, ship.fast_cooldown_ammo, ship.multiple_fire_ammo, ship.large_fire_ammo, ship.missile_ammo, ship.missile_trigger, ship.fire_depressed, ship.laser_time, ship.afterburner);
    }
  }

}
