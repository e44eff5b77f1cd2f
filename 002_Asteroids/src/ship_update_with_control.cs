/*
 * Turns one Control input into a new ship State. sendControl checks the case and changes only the
 * fields that input owns. Stick pull and turn go through applyPullTurn, roll is cubed, the three
 * jet inputs are stored as given, Shoot chooses between laser and fireballs, and ShootMissile
 * steps the missile trigger through shootMissile. The values set here stay in the State until the
 * next control of the same case, and update reads them on every step.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace Asteroids
{
  using Microsoft.Xna.Framework;

  public static partial class Ship
  {
    /// <summary>
    /// Precondition: ctrl is a PullTurn; otherwise the as-casts give null and reading Item throws
    /// NullReferenceException.
    /// </summary>
    internal static State applyPullTurn(Control ctrl, State state, Unit unitVar)
    {
      float pull_force;
      float turn_force;

      pull_force = (ctrl as Control.PullTurn).Item2;
      turn_force = (ctrl as Control.PullTurn).Item1;

      // Stick deflection is the length of the (pull, turn) vector.
      float length_sq = pull_force * pull_force + turn_force * turn_force;
      float length;

      length = (float) Math.Sqrt(length_sq);
      // Dead zone: below a length of 0.001, pulling and turning are both cleared.
      if (length < 0.001f)
      {
        return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, 0f, state.rolling, 0f, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, state.missile_trigger, state.fire_depressed, state.laser_time, state.afterburner);
      }
      else
      {
        // pulling and turning become length squared times each component, so pull 0.8 and turn 0.6
        // give length 1, pulling 0.8 and turning -0.6. Pull 0.5 alone gives 0.125 * 1 = 0.125, so
        // small deflections are scaled down sharply, and turning always takes the opposite sign to
        // the turn input.
        float turn_unit = turn_force / length;
        float pull_unit = pull_force / length;
        float cubed_length = length * length * length;

        return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, cubed_length * pull_unit, state.rolling, -cubed_length * turn_unit, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, state.missile_trigger, state.fire_depressed, state.laser_time, state.afterburner);
      }
    }


    /// <summary>
    /// Steps the missile trigger. With the button down and missiles left, Ready starts Acquiring
    /// with no target and a full 1.0 timer, Fired moves to Detonate only once fire_depressed is
    /// set, Detonate returns to Ready and clears fire_depressed, and Acquiring and Launching stay
    /// as they are. With the button up or no missiles, Fired sets fire_depressed and every other
    /// state drops to Ready, so letting go while Acquiring cancels the lock.
    /// </summary>
    internal static State shootMissile(Control ctrl, State state, Unit unitVar)
    {
      // Hard cast: ctrl must be a ShootMissile.
      bool trigger = ((Control.ShootMissile) ctrl).Item;
      MissileTriggerState trigger_state = state.missile_trigger;

      if (trigger && state.missile_ammo > 0)
      {
        if (trigger_state.IsReady)
        {
          return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, MissileTriggerState.NewAcquiring(-1, 1.0F), state.fire_depressed, state.laser_time, state.afterburner);
        }
        else if (trigger_state.IsFired)
        {
          if (state.fire_depressed)
          {
            return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, MissileTriggerState.Detonate, state.fire_depressed, state.laser_time, state.afterburner);
          }
          else
          {
            return state;
          }
        }
        else if (trigger_state.IsDetonate)
        {
          return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, MissileTriggerState.Ready, false, state.laser_time, state.afterburner);
        }
        else
        {
          return state;
        }
      }
      else
      {
        if (trigger_state.IsFired)
        {
          return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, state.missile_trigger, true, state.laser_time, state.afterburner);
        }
        else
        {
          return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, MissileTriggerState.Ready, false, state.laser_time, state.afterburner);
        }
      }
    }

    /// <summary>
    /// Dispatches on the case. The final else is reached only by ShootMissile, the one case not
    /// tested above.
    /// </summary>
    [CompilationArgumentCounts(new int[]{1, 1})]
    public static State sendControl(Control ctrl, State state)
    {
      if (ctrl.IsPullTurn)
      {
        return applyPullTurn(ctrl, state, null);
      }
      else if (ctrl.IsRoll)
      {
        float roll;

        roll = (ctrl as Control.Roll).Item;

        // Cubing keeps the sign and softens small inputs: 0.5 becomes 0.125, and -1 stays -1.
        float cubed_roll = roll * roll * roll;

        return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, state.pulling, cubed_roll, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, state.missile_trigger, state.fire_depressed, state.laser_time, state.afterburner);
      }
      else if (ctrl.IsForward)
      {
        float forward;

        forward = (ctrl as Control.Forward).Item;

        return new State(state.props, state.physx, forward, state.jet_right, state.jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, state.missile_trigger, state.fire_depressed, state.laser_time, state.afterburner);
      }
      else if (ctrl.IsUp)
      {
        float up;

        up = (ctrl as Control.Up).Item;

        return new State(state.props, state.physx, state.jet_forward, state.jet_right, up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, state.missile_trigger, state.fire_depressed, state.laser_time, state.afterburner);
      }
      else if (ctrl.IsRight)
      {
        float right;

        right = (ctrl as Control.Right).Item;

        return new State(state.props, state.physx, state.jet_forward, right, state.jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, state.missile_trigger, state.fire_depressed, state.laser_time, state.afterburner);
      }
      else if (ctrl.IsShoot)
      {
        bool shoot;
        shoot = (ctrl as Control.Shoot).Item;

        // With laser time left, a press fires the laser instead of fireballs, clearing shooting
        // and setting laser_on. Releasing the button, or pressing with no laser time, goes to
        // shootFireballs, which turns the laser off.
        if (shoot && state.laser_time > 0f)
        {
          return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, false, true, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, state.missile_trigger, state.fire_depressed, state.laser_time, state.afterburner);
        }
        else
        {
          return shootFireballs(state, shoot, null);
        }
      }
      else
      {
        return shootMissile(ctrl, state, null);
      }
    }
  }

}
