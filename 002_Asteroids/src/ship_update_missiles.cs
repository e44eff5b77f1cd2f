/*
 * Drives missile lock-on while the trigger is Acquiring. On each call, updateMissileAquisition
 * either launches at a target that has stayed best long enough or rescores every target and
 * updates the candidate and its lock timer. missile_angle gives each target a score based on how
 * far it lies off the ship's heading. BestAngleFolder and BestAngleStep fold those scores into the
 * index of the best one below 0.1.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Asteroids
{
  using Microsoft.Xna.Framework;

  public static partial class Ship
  {
    /// <summary>
    /// Scores one target as the tangent of its angle off the heading, |side| / ahead, so a target
    /// 10 ahead and 0.5 to the side scores 0.05. The offset passes through WarpCoord.warp with V
    /// before it is projected onto direction. Targets 4 units or less ahead, or behind, score
    /// +infinity and can never beat the 0.1 start value.
    /// </summary>
    internal static float missile_angle(Vector3 V, State state, Vector3 target)
    {
      Vector3 offset = WarpCoord.warp(V, (target - state.physx.pos));
      float ahead = Vector3.Dot(offset, state.direction);
      Vector3 side = offset - (ahead * state.direction);

      if (ahead > 4f)
      {
        return (side.Length() / ahead);
      }
      else
      {
        return float.PositiveInfinity;
      }
    }


    /// <summary>
    /// The caller passes the Acquiring trigger taken from state, so the cast holds.
    /// </summary>
    internal static State acquire_new_target(float dt, Vector3 V, Vector3[] targets, State state, MissileTriggerState trigger, Unit unitVar)
    {
      MissileTriggerState.Acquiring acquiring = (MissileTriggerState.Acquiring) trigger;
      float lock_timer = acquiring.item2;
      int current = acquiring.item1;

      FSharpFunc<Tuple<int, float, int>, FSharpFunc<float, Tuple<int, float, int>>> pick_best_angle = new BestAngleFolder();
      // Fold start: no best yet (-1), a threshold of 0.1 that an angle must undercut, and first
      // index 0.
      Tuple<int, float, int> start = new Tuple<int, float, int>(-1, 0.1F, 0);

      // A null targets array throws ArgumentNullException before any angle is computed.
      if ((object)targets == null)
      {
        throw new ArgumentNullException("array");
      }

      float[] angles = new float[targets.Length];

      for (int index = 0; index < targets.Length; index += 1)
      {
        angles[index] = missile_angle(V, state, targets[index]);
      }

      // Keeps the earliest index with the strictly smallest angle below 0.1, so angles [0.3, 0.05,
      // 0.05] give 1.
      int best = ArrayModule.Fold<float, Tuple<int, float, int>>(pick_best_angle, start, angles).Item1;

      // A new best, or no best at all, restarts the timer at 1.0, and the same target for another
      // call takes dt off. With dt 0.25, four more calls on the same target bring the timer to 0,
      // and the next updateMissileAquisition launches.
      if ((best != current) || (best == -1))
      {
        return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, MissileTriggerState.NewAcquiring(best, 1.0F), state.fire_depressed, state.laser_time, state.afterburner);
      }
      else
      {
        return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo, MissileTriggerState.NewAcquiring(best, lock_timer - dt), state.fire_depressed, state.laser_time, state.afterburner);
      }
    }

    [CompilationArgumentCounts(new int[]{1, 1, 1, 1})]
    public static State updateMissileAquisition(float dt, Vector3 V, Vector3[] targets, State state)
    {
      MissileTriggerState trigger = state.missile_trigger;
      bool is_acquiring = false;

      if (trigger.IsAcquiring)
      {
        is_acquiring = true;

        MissileTriggerState.Acquiring acquiring = (MissileTriggerState.Acquiring) trigger;
        float lock_timer = acquiring.item2;
        int target = acquiring.item1;

        bool locked;

        if (lock_timer <= 0f)
        {
          locked = !(target == -1);
        }
        else
        {
          locked = false;
        }

        bool launch;

        if (locked)
        {
          launch = state.missile_ammo > 0;
        }
        else
        {
          launch = false;
        }

        if (launch)
        {
          return new State(state.props, state.physx, state.jet_forward, state.jet_right, state.jet_up, state.pulling, state.rolling, state.turning, state.direction, state.up, state.right, state.shooting, state.laser_on, state.shooting_cooldown, state.health, state.fast_fireballs_ammo, state.fast_cooldown_ammo, state.multiple_fire_ammo, state.large_fire_ammo, state.missile_ammo - 1, MissileTriggerState.NewLaunching(target), state.fire_depressed, state.laser_time, state.afterburner);
        }
      }

      if (is_acquiring)
      {
        return acquire_new_target(dt, V, targets, state, trigger, null);
      }
      else
      {
        return state;
      }
    }

    /// <summary>
    /// One fold step with the running best captured. The strict &lt; keeps the earlier index on
    /// ties, and a NaN angle never wins because the comparison is false.
    /// </summary>
    [Serializable]
    internal class BestAngleStep : FSharpFunc<float, Tuple<int, float, int>>
    {
      public int best_idx;
      public float best_angle;
      public int idx;

      internal BestAngleStep(int best_idx, float best_angle, int idx)
      {
        this.best_idx = best_idx;
        this.best_angle = best_angle;
        this.idx = idx;
      }

      public override Tuple<int, float, int> Invoke(float angle)
      {
        if (angle < best_angle)
        {
          return new Tuple<int, float, int>(idx, angle, idx + 1);
        }
        else
        {
          return new Tuple<int, float, int>(best_idx, best_angle, idx + 1);
        }
      }
    }

    /// <summary>
    /// Curried folder for ArrayModule.Fold: given the running (best index, best angle, next index)
    /// tuple, it returns the step that consumes one angle.
    /// </summary>
    [Serializable]
    internal class BestAngleFolder : FSharpFunc<Tuple<int, float, int>, FSharpFunc<float, Tuple<int, float, int>>>
    {
      internal BestAngleFolder()
      {
      }

      public override FSharpFunc<float, Tuple<int, float, int>> Invoke(Tuple<int, float, int> tupledArg)
      {
        int best_idx = tupledArg.Item1;
        float best_angle = tupledArg.Item2;
        int idx = tupledArg.Item3;
        return new BestAngleStep(best_idx, best_angle, idx);
      }
    }
  }

}
