/*
 * Drives a voice assistant that speaks announcements from an XACT sound bank for collision
 * warnings, shield level and mission result. The game pushes state into an Assistant through
 * Health and the mission setters, which replace the current Statuses snapshot, and calls Update
 * each frame with the elapsed time. Update compares that snapshot with the one kept from the
 * previous call, starts or repeats a timer per category, and when no voice clip is playing picks
 * at most one announcement: mission first, then shield, then warning. Each clip lives in an
 * EnduringCue, which fetches a fresh cue from the bank before each replay and can be paused,
 * resumed and disposed as a group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.Xna.Framework.Audio;

namespace Asteroids
{
    public static partial class AssistantVoices
    {
        [Serializable]
        public partial class EnduringCue : IDisposable
        {
            /// <summary>
            /// The bank and cue name are kept so revive can fetch a new cue with the same name
            /// later.
            /// </summary>
            internal SoundBank sound_bank;
            internal string name;
            /// <summary>
            /// The cue sits in an F# ref cell so revive can swap the held cue in place while the
            /// wrapper object stays the same.
            /// </summary>
            internal FSharpRef<Cue> cue;
            /// <summary>
            /// Assistant sets this just before calling Play, and revive reads it to decide whether
            /// the held cue is used up.
            /// </summary>
            internal bool has_played;

            public EnduringCue(string name, SoundBank sound_bank)
            {
                this.name = name;
                this.sound_bank = sound_bank;
                // The cue is fetched at construction, so a wrapper that never plays still holds a
                // cue until Dispose.
                cue = new FSharpRef<Cue>(this.sound_bank.GetCue(this.name));
                has_played = false;
            }

            public void Pause()
            {
                // An InvalidOperationException from the cue is swallowed, so a cue whose state
                // refuses the pause is left as it is.
                try
                {
                    cue.contents.Pause();
                }
                catch (InvalidOperationException)
                {
                }
            }

            public void Resume()
            {
                try
                {
                    cue.contents.Resume();
                }
                catch (InvalidOperationException)
                {
                }
            }

            public bool IsPlaying
            {
                get
                {
                    // A cue whose query throws counts as not playing, so it never blocks
                    // Assistant.someCuePlaying.
                    try
                    {
                        return cue.contents.IsPlaying;
                    }
                    catch (InvalidOperationException)
                    {
                        return false;
                    }
                }
            }

            /// <summary>
            /// A cue plays only once, so one that has played is swapped for a fresh one.
            /// </summary>
            public void revive()
            {
                if (has_played)
                {
                    // The used cue is disposed before the reference is replaced, so each wrapper
                    // holds one cue at a time; an unplayed cue is kept and reused.
                    cue.contents.Dispose();
                    cue.contents = sound_bank.GetCue(name);
                    has_played = false;
                }
            }

            public void Dispose()
            {
                // Only the current cue is disposed here; cues that were replaced earlier were
                // already disposed by revive.
                cue.contents.Dispose();
            }
        }

        // Shield levels as the voice names them, for a health of 1 when full: each level holds
        // the health up to its upper bound, and a dead ship (0 or less) is in none.
        internal static bool is_critical(float health) { return health > 0f && health <= 0.25f; }
        /// <summary>
        /// Worked bounds: 0.25 is critical, 0.5 is low, 0.75 is medium and 0.76 is full.
        /// </summary>
        internal static bool is_low(float health) { return health > 0.25f && health <= 0.5f; }
        internal static bool is_med(float health) { return health > 0.5f && health <= 0.75f; }
        internal static bool is_full(float health) { return health > 0.75f; }

        [Serializable]
        public sealed class Statuses : IEquatable<Statuses>, IStructuralEquatable, IComparable<Statuses>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// The fields have only getters, so a Statuses never changes after construction;
            /// Assistant records a change by building a new one.
            /// </summary>
            internal bool _collision_warning_on;
            internal float _health_level;
            internal bool _mission_complete;
            internal bool _mission_failure;

            public bool collision_warning_on
            {
                get { return _collision_warning_on; }
            }

            public float health_level
            {
                get { return _health_level; }
            }

            public bool mission_complete
            {
                get { return _mission_complete; }
            }

            public bool mission_failure
            {
                get { return _mission_failure; }
            }

            public Statuses(bool collision_warning_on, float health_level, bool mission_complete, bool mission_failure)
            {
                _collision_warning_on = collision_warning_on;
                _health_level = health_level;
                _mission_complete = mission_complete;
                _mission_failure = mission_failure;
            }

            /// <summary>
            /// Orders by the fields in declaration order, stopping at the first that differs, with
            /// false before true; for example, a warning-off status with health 0.9 sorts before a
            /// warning-on status with health 0.1. A null argument sorts first, so the result is 1.
            /// </summary>
            public int CompareTo(Statuses obj)
            {
                if (obj == null)
                {
                    return 1;
                }
                int result = _collision_warning_on.CompareTo(obj._collision_warning_on);
                if (result != 0)
                {
                    return result;
                }
                result = _health_level.CompareTo(obj._health_level);
                if (result != 0)
                {
                    return result;
                }
                result = _mission_complete.CompareTo(obj._mission_complete);
                if (result != 0)
                {
                    return result;
                }
                return _mission_failure.CompareTo(obj._mission_failure);
            }

            public int CompareTo(object obj)
            {
                // A null argument reaches the overload above and yields 1; an object that is not a
                // Statuses makes the cast throw InvalidCastException.
                return CompareTo((Statuses)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                Statuses other = (Statuses)obj;
                if (other == null)
                {
                    return 1;
                }
                int result = _collision_warning_on.CompareTo(other._collision_warning_on);
                if (result != 0)
                {
                    return result;
                }
                // Only the health value goes through the supplied comparer; the flags are compared
                // directly.
                result = comp.Compare(_health_level, other._health_level);
                if (result != 0)
                {
                    return result;
                }
                result = _mission_complete.CompareTo(other._mission_complete);
                if (result != 0)
                {
                    return result;
                }
                return _mission_failure.CompareTo(other._mission_failure);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                // Folds the fields from last to first: each step shifts and adds the previous
                // hash, then adds the field's hash and a fixed constant. A flag contributes 0 or
                // 1.
                int hash = 0;
                hash = -1640531527 + ((_mission_failure ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + ((_mission_complete ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (comp.GetHashCode(_health_level) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + ((_collision_warning_on ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public sealed override int GetHashCode()
            {
                // Uses the F# generic equality comparer for the health value.
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                Statuses other = obj as Statuses;
                if (other == null)
                {
                    return false;
                }
                return _collision_warning_on == other._collision_warning_on
                    && _health_level == other._health_level
                    && _mission_complete == other._mission_complete
                    && _mission_failure == other._mission_failure;
            }

            public bool Equals(Statuses obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (_collision_warning_on != obj._collision_warning_on)
                {
                    return false;
                }
                // Two NaN healths count as equal here, so a Statuses with NaN health still equals
                // itself.
                bool bothNaN = float.IsNaN(_health_level) && float.IsNaN(obj._health_level);
                if (!bothNaN && _health_level != obj._health_level)
                {
                    return false;
                }
                return _mission_complete == obj._mission_complete
                    && _mission_failure == obj._mission_failure;
            }

            public sealed override bool Equals(object obj)
            {
                Statuses other = obj as Statuses;
                if (other != null)
                {
                    return Equals(other);
                }
                return false;
            }
        }

        [Serializable]
        public partial class Assistant : IDisposable
        {
            /// <summary>
            /// One wrapper per announcement, each bound to one cue name in the bank.
            /// </summary>
            internal EnduringCue cue_warning;
            internal EnduringCue cue_field_critical;
            internal EnduringCue cue_field_low;
            internal EnduringCue cue_field_medium;
            internal EnduringCue cue_field_full;
            internal EnduringCue cue_mission_complete;
            internal EnduringCue cue_mission_failed;
            /// <summary>
            /// old_vals is the snapshot as of the end of the previous Update, and cur_vals is the
            /// one the setters replace; Update detects a change by comparing the two.
            /// </summary>
            internal FSharpRef<Statuses> old_vals;
            internal FSharpRef<Statuses> cur_vals;
            /// <summary>
            /// A negative timer has not started yet; once set, it counts up by dt each Update and
            /// never goes negative again.
            /// </summary>
            internal float warning_timer;
            internal float field_timer;
            internal float mission_timer;
            /// <summary>
            /// Each timeout is the minimum gap, in the units of dt, between repeats of that
            /// category's announcement.
            /// </summary>
            internal float warning_timeout;
            internal float field_timeout;
            internal float mission_timeout;
            /// <summary>
            /// Every cue, used for the busy check and for group pause, resume and dispose.
            /// </summary>
            internal FSharpList<EnduringCue> All_cues;

            public Assistant(SoundBank sound_bank)
            {
                cue_warning = new EnduringCue("Voice Warning", sound_bank);
                cue_field_critical = new EnduringCue("Voice Field critical", sound_bank);
                cue_field_low = new EnduringCue("Voice Field low", sound_bank);
                cue_field_medium = new EnduringCue("Voice Field medium", sound_bank);
                cue_field_full = new EnduringCue("Voice Field full", sound_bank);
                cue_mission_complete = new EnduringCue("Voice Mission complete", sound_bank);
                cue_mission_failed = new EnduringCue("Voice Mission failure", sound_bank);
                // A starting health of -1 lies in no shield level, so the first Health of, say,
                // 1.0 enters full and triggers the "Field full" clip.
                old_vals = new FSharpRef<Statuses>(new Statuses(false, -1.0f, false, false));
                // Both cells start on the same object, which is harmless because a Statuses never
                // changes.
                cur_vals = new FSharpRef<Statuses>(old_vals.contents);

                warning_timer = -1.0f;
                field_timer = -1.0f;
                mission_timer = -1.0f;
                warning_timeout = 10.0f;
                field_timeout = 60.0f;
                mission_timeout = 300.0f;

                All_cues = ListModule.OfArray(new[] { cue_field_critical, cue_field_full, cue_field_low, cue_field_medium, cue_mission_complete, cue_mission_failed, cue_warning });
            }

            public void Update(float dt)
            {
                // Only timers that have been started advance.
                if (warning_timer >= 0.0f) warning_timer = warning_timer + dt;
                if (field_timer >= 0.0f) field_timer = field_timer + dt;
                if (mission_timer >= 0.0f) mission_timer = mission_timer + dt;

                // A timer is set to its timeout on the call where its flag goes from false to true;
                // on every other call it keeps counting, so an announcement that waits for a clip
                // still playing is made once that clip ends.
                warning_timer = (!old_vals.contents.collision_warning_on && cur_vals.contents.collision_warning_on) ? warning_timeout : warning_timer;
                // Restarts the shield timer when health enters any level it was not in. Example:
                // old 1.0 and new 0.4 make is_low newly true, so field_timer becomes 60, equal to
                // field_timeout, and the low clip plays in this same call if nothing is playing.
                // Dropping to 0 or below enters no level and triggers nothing.
                field_timer = ((!is_low(old_vals.contents.health_level) && is_low(cur_vals.contents.health_level)) || (!is_critical(old_vals.contents.health_level) && is_critical(cur_vals.contents.health_level)) || (!is_med(old_vals.contents.health_level) && is_med(cur_vals.contents.health_level)) || (!is_full(old_vals.contents.health_level) && is_full(cur_vals.contents.health_level))) ? field_timeout : field_timer;
                // Either mission flag turning true starts the mission timer.
                mission_timer = ((!old_vals.contents.mission_complete && cur_vals.contents.mission_complete) || (!old_vals.contents.mission_failure && cur_vals.contents.mission_failure)) ? mission_timeout : mission_timer;

                // Only one clip plays at a time; while a clip is playing, the timers keep counting
                // and any due announcement waits.
                if (!someCuePlaying())
                {
                    // At most one branch runs per call; a category that loses on priority keeps
                    // its timer at or above the timeout and plays on a later call.
                    if (mission_timer >= mission_timeout)
                    {
                        // If both flags are set, completion wins; if neither is set, for example
                        // after ResetMission, nothing plays but the timer is still reset below.
                        if (cur_vals.contents.mission_complete)
                        {
                            EnduringCue cue_x = cue_mission_complete;
                            // revive swaps the cue only if it was played before, so setting
                            // has_played before Play makes the next revive replace this cue.
                            cue_x.revive();
                            cue_x.has_played = true; cue_x.cue.contents.Play();
                        }
                        else if (cur_vals.contents.mission_failure)
                        {
                            EnduringCue cue_x = cue_mission_failed;
                            cue_x.revive();
                            cue_x.has_played = true; cue_x.cue.contents.Play();
                        }

                        // Resetting to 0 rather than -1 keeps the timer running, so the mission
                        // clip repeats every 300 while its flag stays set and the assistant is
                        // otherwise quiet.
                        mission_timer = 0.0f;
                    }
                    else if (field_timer >= field_timeout)
                    {
                        // Health of 0 or below matches none of these, so field_timer is reset
                        // without any sound.
                        if (is_critical(cur_vals.contents.health_level))
                        {
                            EnduringCue cue_x = cue_field_critical;
                            cue_x.revive();
                            cue_x.has_played = true; cue_x.cue.contents.Play();
                        }
                        else if (is_low(cur_vals.contents.health_level))
                        {
                            EnduringCue cue_x = cue_field_low;
                            cue_x.revive();
                            cue_x.has_played = true; cue_x.cue.contents.Play();
                        }
                        else if (is_med(cur_vals.contents.health_level))
                        {
                            EnduringCue cue_x = cue_field_medium;
                            cue_x.revive();
                            cue_x.has_played = true; cue_x.cue.contents.Play();
                        }
                        else if (is_full(cur_vals.contents.health_level))
                        {
                            EnduringCue cue_x = cue_field_full;
                            cue_x.revive();
                            cue_x.has_played = true; cue_x.cue.contents.Play();
                        }
                        // The current level is announced again every 60 while no level change
                        // restarts the timer.
                        field_timer = 0.0f;
                    }
                    else if (warning_timer >= warning_timeout)
                    {
                        // When the warning is off the timer still resets, so it keeps cycling
                        // silently every 10.
                        if (cur_vals.contents.collision_warning_on)
                        {
                            EnduringCue cue_x = cue_warning;
                            cue_x.revive();
                            cue_x.has_played = true; cue_x.cue.contents.Play();
                        }
                        warning_timer = 0.0f;
                    }
                }
                // The copy is made last, so the next call detects changes against this call's
                // state; several setter calls between two Updates are seen only as their combined
                // result.
                old_vals.contents = cur_vals.contents;
            }

            public float Health
            {
                // Keeps the other fields and replaces only the health; the change takes effect on
                // the next Update.
                set { Statuses s = cur_vals.contents; cur_vals.contents = new Statuses(s.collision_warning_on, value, s.mission_complete, s.mission_failure); }
            }

            public void SetMissionComplete()
            {
                Statuses s = cur_vals.contents;
                cur_vals.contents = new Statuses(s.collision_warning_on, s.health_level, true, s.mission_failure);
            }

            public void SetMissionFailure()
            {
                Statuses s = cur_vals.contents;
                cur_vals.contents = new Statuses(s.collision_warning_on, s.health_level, s.mission_complete, true);
            }

            /// <summary>
            /// Clears both mission flags, so setting one again later counts as a new change;
            /// mission_timer keeps running.
            /// </summary>
            public void ResetMission()
            {
                Statuses s = cur_vals.contents;
                cur_vals.contents = new Statuses(s.collision_warning_on, s.health_level, false, false);
            }

            public void Pause()
            {
                // Applies to every cue, playing or not, and relies on each wrapper swallowing the
                // exception for cues that refuse.
                foreach (EnduringCue cue in All_cues) cue.Pause();
            }

            public void Resume()
            {
                foreach (EnduringCue cue in All_cues) cue.Resume();
            }

            public void Dispose()
            {
                // Disposes each wrapper's current cue; the assistant is not usable afterward.
                foreach (EnduringCue cue in All_cues) cue.Dispose();
            }

            internal bool someCuePlaying()
            {
                // True when any one cue reports playing; Update uses this to hold back new
                // announcements.
                return All_cues.Any(cue => cue.IsPlaying);
            }
        }
    }
}
