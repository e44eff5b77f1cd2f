/*
 * Advances the ship by one time step dt. update first clears jet inputs that would push past
 * max_speed, works out afterburner thrust from the forward input, and turns the orientation frame
 * with applyRotations. It then builds the force from the jets along the new frame and hands it to
 * the physics body to apply and integrate. Finally it runs the fireball cooldown, spends powerup
 * ammo on a firing step and counts laser time down. Inputs set by sendControl persist between
 * steps and are not cleared here.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace Asteroids
{
  using Microsoft.Xna.Framework;

  public static partial class Ship
  {
    /// <summary>
    /// Wraps the speed check in an FSharpFunc bound to one axis speed; limit_speed builds one for
    /// each axis.
    /// </summary>
    internal static FSharpFunc<float, float> jet_limiter(State state, float speed)
    {
      return new JetLimiter(state, speed);
    }


    /// <summary>
    /// Zeroes a jet input when Ship.pushes_past_max_speed(jet, velocity along that axis, max_speed) holds;
    /// otherwise the input passes through. The three axes are checked on their own, against
    /// direction, up and right.
    /// </summary>
    public static State limit_speed(State state)
    {
      // The speed along each axis is its dot product with the frame from before this step's
      // rotation.
      float jet_forward = jet_limiter(state, Vector3.Dot(state.physx.speed, state.direction)).Invoke(state.jet_forward);
      float jet_up = jet_limiter(state, Vector3.Dot(state.physx.speed, state.up)).Invoke(state.jet_up);
      float jet_right = jet_limiter(state, Vector3.Dot(state.physx.speed, state.right)).Invoke(state.jet_right);

      return new State(state.props, state.physx, jet_forward, jet_right, jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, state.missile_trigger, state.fire_depressed, state.laser_time, state.afterburner);
    }

    [CompilationArgumentCounts(new int[]{1, 1})]
    public static State update(float dt, State state)
    {
      State limited = limit_speed(state);
      float afterburner;

      // Health exactly 0 still counts as alive, here and in the force calculation below.
      if (limited.health >= 0f)
      {
        if (limited.jet_forward > 0.8f)
        {
          // Afterburner ramps linearly over the last fifth of forward input. With after_burn 10,
          // jet_forward 0.9 gives 10 * 0.1 / 0.2 = 5 and jet_forward 1.0 gives the full 10.
          afterburner = ((limited.props.after_burn * (limited.jet_forward - 0.8f)) / (1f - 0.8f));
        }
        else
        {
          afterburner = 0f;
        }
      }
      else
      {
        afterburner = 0f;
      }

      State rotated = applyRotations(dt, limited, null);
      Vector3 force;

      if (rotated.health >= 0f)
      {
        // Side jets push along right and up from after this step's rotation.
        force = rotated.props.side_jet_force * (rotated.jet_right * rotated.right + rotated.jet_up * rotated.up);

        float thrust;

        // jet_forward 0 takes this branch but adds no force, since thrust is multiplied by it.
        if (rotated.jet_forward >= 0f)
        {
          thrust = rotated.props.jet_force + afterburner;
        }
        else
        {
          thrust = rotated.props.brake_force;
        }

        force = force + thrust * rotated.jet_forward * rotated.direction;
      }
      else
      {
        // A ship below zero health gets no force, but physx is still integrated below.
        force = Vector3.Zero;
      }

      HeavyObject.State physx = rotated.physx.ApplyCenterForce(force).Integrate(dt);
      float cooldown_step;
      float cooldown = rotated.shooting_cooldown;

      // With fast-cooldown ammo the cooldown drains 1.5 times faster. A ship that fires this step
      // (Field fires shooting ships whose cooldown has run out) starts a new cooldown and uses one
      // of each powerup's ammunition; otherwise the cooldown is not clamped and can go below zero.
      if (rotated.fast_cooldown_ammo > 0)
      {
        cooldown_step = 1.5f * dt;
      }
      else
      {
        cooldown_step = dt;
      }

      bool fired = rotated.shooting && cooldown <= 0f;
      float shooting_cooldown = fired ? rotated.props.shooting_cooldown : cooldown - cooldown_step;
      // Each counter drops by one on a firing step and stops at 0; missile_ammo is not touched
      // here.
      Func<int, int> used = ammo => fired && ammo > 0 ? ammo - 1 : ammo;
      bool afterburner_on = (afterburner > 0f);

      // laser_time is lowered only while laser_on and is not clamped, so it can end below zero.
      return new State(rotated.props, physx, rotated.jet_forward, rotated.jet_right, rotated.jet_up, rotated.pulling, rotated.rolling, rotated.turning, rotated.direction, rotated.up, rotated.right, rotated.shooting, rotated.laser_on, shooting_cooldown, rotated.health, used(rotated.fast_fireballs_ammo), used(rotated.fast_cooldown_ammo), used(rotated.multiple_fire_ammo), used(rotated.large_fire_ammo), rotated.missile_ammo, rotated.missile_trigger, rotated.fire_depressed, rotated.laser_on ? rotated.laser_time - dt : rotated.laser_time, afterburner_on);
    }

    /// <summary>
    /// Holds the state and one axis speed. Invoke returns the jet unchanged, or 0 when it would
    /// push further past max_speed: with max_speed 10 and an axis speed of 10.5, a jet of 0.7
    /// becomes 0 and a jet of -0.5 passes.
    /// </summary>
    [Serializable]
    internal class JetLimiter : FSharpFunc<float, float>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]public State state;
      public float speed;

      internal JetLimiter(State state, float speed)
      {
        this.state = state;
        this.speed = speed;
      }

      public override float Invoke(float jet)
      {
        if (Ship.pushes_past_max_speed(jet, speed, state.props.max_speed))
        {
          return 0f;
        }
        else
        {
          return jet;
        }
      }
    }
  }

}
