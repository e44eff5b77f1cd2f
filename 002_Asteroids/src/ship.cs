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
      return ship.physx.v;
    }

    /// <summary>
    /// Returns the position held in the physics state.
    /// </summary>
    public static Vector3 getPos(State ship)
    {
      return ship.physx.pos;
    }

    /// <summary>
    /// Returns a new State in which only the physics position is replaced. Rotation, velocity,
    /// angular velocity and force carry over, because each "null as Vector3? ?? x" always yields x.
    /// </summary>
    [CompilationArgumentCounts(new int[]{1, 1})]
    public static State setPos(Vector3 pos, State ship)
    {
      return new State(ship.props, new HeavyObject.State(ship.physx.rot, (pos as Vector3? ?? ship.physx.pos), (null as Vector3? ?? ship.physx.v), (null as Vector3? ?? ship.physx.omega), (null as Vector3? ?? ship.physx.force)), ship.jet_forward, ship.jet_right, ship.jet_up, ship.pulling, ship.rolling, ship.turning, ship.direction, ship.up, ship.right, ship.shooting, ship.laser_on, ship.shooting_cooldown, ship.health, ship.fast_fireballs_ammo, ship.fast_cooldown_ammo, ship.multiple_fire_ammo, ship.large_fire_ammo, ship.missile_ammo, ship.missile_trigger, ship.fire_depressed, ship.laser_time, ship.afterburner);
    }
  }

}
