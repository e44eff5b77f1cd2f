/*
 * Rotates the ship's orientation frame by this step's pitch, roll and yaw inputs, then makes the
 * frame orthonormal again. The returned State differs only in direction, up and right. The
 * rotations apply in the order pitch, roll, yaw, each by input * rate * dt radians about an axis
 * taken from the partly rotated frame.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace Asteroids
{
  using Microsoft.Xna.Framework;

  public static partial class Ship
  {
    internal static State applyRotations(float dt, State state, Unit unitVar)
    {
      // When direction and up are unit length and at right angles, as newState sets them and this
      // method keeps them, this cross product is already unit length.
      Vector3 pitch_axis = Vector3.Cross(state.direction, state.up);
      Quaternion rot1 = Quaternion.CreateFromAxisAngle(pitch_axis, state.pulling * state.props.pull_rate * dt);
      Vector3 pitched_direction = Vector3.Transform(state.direction, rot1);
      Vector3 pitched_up = Vector3.Transform(state.up, rot1);
      Quaternion rot2 = Quaternion.CreateFromAxisAngle(pitched_direction, state.rolling * state.props.roll_rate * dt);
      Vector3 rolled_up = Vector3.Transform(pitched_up, rot2);
      Quaternion rot3 = Quaternion.CreateFromAxisAngle(rolled_up, state.turning * state.props.turn_rate * dt);
      Vector3 direction = Vector3.Transform(pitched_direction, rot3);

      direction.Normalize();

      // Rebuilding right from direction and up, then up from right and direction, keeps the three
      // axes at right angles despite float drift, and the normalize calls restore unit length.
      Vector3 hopefully_unitized_right = Vector3.Cross(direction, rolled_up);
      Vector3 up = Vector3.Cross(hopefully_unitized_right, direction);

      up.Normalize();
      hopefully_unitized_right.Normalize();
      return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, state.pulling, state.rolling, state.turning, direction, up, hopefully_unitized_right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, state.missile_trigger, state.fire_depressed, state.laser_time, state.afterburner);
    }
  }

}
