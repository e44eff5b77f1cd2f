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
    /// Builds a per-axis limiter that is bound to the ship's velocity component along one axis.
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
      float jet_forward = jet_limiter(state, Vector3.Dot(state.physx.speed, state.direction)).Invoke(state.jet_forward);
      float jet_up = jet_limiter(state, Vector3.Dot(state.physx.speed, state.up)).Invoke(state.jet_up);
      float jet_right = jet_limiter(state, Vector3.Dot(state.physx.speed, state.right)).Invoke(state.jet_right);

      return new State(state.props, state.physx, jet_forward, jet_right, jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, state.missile_trigger, state.fire_depressed, state.laser_time, state.afterburner);
    }

    [CompilationArgumentCounts(new int[]{1, 1})]
    public static State update(float dt, State state)
    {
      // Speed limiting runs first, so the afterburner and thrust below use the limited jet values.
      State limited = limit_speed(state);
      float afterburner;

      // Negative health disables the afterburner and all thrust. A health of exactly 0 still
      // counts as alive.
      if (limited.health >= 0f)
      {
        if (limited.jet_forward > 0.8f)
        {
          // The afterburner ramps linearly over the top 20% of forward input. For example, with
          // after_burn 10 and jet_forward 0.9, the boost is 10 * 0.1 / 0.2 = 5; at 1.0 it is the
          // full 10.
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

      // The orientation is updated before the forces are built, so thrust acts along the new
      // direction, up and right vectors.
      State state2 = applyRotations(dt, limited, null);
      Vector3 and_forces;

      if (state2.health >= 0f)
      {
        and_forces = state2.props.side_jet_force * (state2.jet_right * state2.right + state2.jet_up * state2.up);

        float temp1;

        // Forward input adds jet_force plus the afterburner. Reverse input uses brake_force, and
        // the negative jet_forward then points the force backwards.
        if (state2.jet_forward >= 0f)
        {
          temp1 = state2.props.jet_force + afterburner;
        }
        else
        {
          temp1 = state2.props.brake_force;
        }

        and_forces = and_forces + temp1 * state2.jet_forward * state2.direction;
      }
      else
      {
        and_forces = Vector3.Zero;
      }

      Vector3 with_turn_pull = and_forces;
      // The force is applied before integrating, so it affects this same step.
      HeavyObject.State state3 = state2.physx.ApplyCenterForce(with_turn_pull).Integrate(dt);
      float laser_time_from_clock_to_clock;
      float func1 = state2.shooting_cooldown;

      // With fast-cooldown ammo the cooldown drains 1.5 times faster. A ship that fires this step
      // (Field fires shooting ships whose cooldown has run out) starts a new cooldown and uses one
      // of each powerup's ammunition; otherwise the cooldown is not clamped and can go below zero.
      if (state2.fast_cooldown_ammo > 0)
      {
        laser_time_from_clock_to_clock = 1.5f * dt;
      }
      else
      {
        laser_time_from_clock_to_clock = dt;
      }

      bool fired = state2.shooting && func1 <= 0f;
      float shooting_cooldown3 = fired ? state2.props.shooting_cooldown : func1 - laser_time_from_clock_to_clock;
      Func<int, int> used = ammo => fired && ammo > 0 ? ammo - 1 : ammo;
      // The afterburner flag is true only when a boost was actually applied this step.
      bool afterburner2 = (afterburner > 0f);

      // laser_time counts down by dt only while the laser is on.
      return new State(state2.props, state3, state2.jet_forward, state2.jet_right, state2.jet_up, state2.pulling, state2.rolling, state2.turning, state2.direction, state2.up, state2.right, state2.shooting, state2.laser_on, shooting_cooldown3, state2.health, used(state2.fast_fireballs_ammo), used(state2.fast_cooldown_ammo), used(state2.multiple_fire_ammo), used(state2.large_fire_ammo), state2.missile_ammo, state2.missile_trigger, state2.fire_depressed, state2.laser_on ? state2.laser_time - dt : state2.laser_time, afterburner2);
    }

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
