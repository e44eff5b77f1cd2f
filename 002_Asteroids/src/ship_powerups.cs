/*
 * Applies a picked-up powerup by returning a copy of the ship State with one field changed, chosen
 * by the powerup's Tag. Four tags set an ammo counter to exactly 300 rather than adding to it, so
 * a second pickup of the same kind refills the counter instead of stacking. Tag 5 sets laser_time
 * to 30, tag 6 adds three missiles, and every other tag restores health to 1.
 */
using Microsoft.FSharp.Core;

namespace Asteroids
{
  public static partial class Ship
  {
    /// <summary>
    /// Tag 1 fills fast_cooldown_ammo, 2 fast_fireballs_ammo, 3 multiple_fire_ammo and 4
    /// large_fire_ammo, each to 300 whatever was left.
    /// </summary>
    internal static State applyPowerup(Powerup.Kind pwr, State state, Unit unitVar)
    {
      switch (pwr.Tag)
      {
        case 1:
          return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, 300, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, state.missile_trigger, state.fire_depressed, state.laser_time, state.afterburner);
        case 2:
          return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, 300, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, state.missile_trigger, state.fire_depressed, state.laser_time, state.afterburner);
        case 3:
          return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, 300, state.large_fire_ammo, state.missile_ammo, state.missile_trigger, state.fire_depressed, state.laser_time, state.afterburner);
        case 4:
          return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, 300, state.missile_ammo, state.missile_trigger, state.fire_depressed, state.laser_time, state.afterburner);
        case 5:
          // laser_time is replaced, not added to, so 12 seconds left becomes 30.
          return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, state.missile_trigger, state.fire_depressed, 30f, state.afterburner);
        case 6:
          // Missiles stack: 2 left plus one pickup gives 5.
          return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo + 3, state.missile_trigger, state.fire_depressed, state.laser_time, state.afterburner);
        default:
          // The default branch covers tag 0 and any tag outside 1 to 6.
          return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, 1f, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, state.missile_trigger, state.fire_depressed, state.laser_time, state.afterburner);
      }
    }
  }

}
