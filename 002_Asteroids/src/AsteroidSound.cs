/*
 * Keeps a list of positional "Crash" cues and re-places them around the ship whenever SetShip
 * runs. NewExplosion and NewPlink go through Track, which creates a cue with a violence value and
 * a fixed field position but does not start it. The next SetShip keeps each cue that is still
 * playing, paused or prepared. For each kept cue it sets the wrapped distance and the
 * ship-relative emitter position, applies 3D and plays those not yet started; other cues are
 * disposed. NewCollision plays at once without joining the list, so Pause, Resume and SetShip
 * never reach it.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Asteroids
{
    public static class AsteroidSound
    {
        /// <summary>
        /// Immutable record of a cue, its emitter and the field position of the sound, with
        /// structural equality over all three fields.
        /// </summary>
        [Serializable]
        public struct CueAndEmitter : IEquatable<CueAndEmitter>, System.Collections.IStructuralEquatable
        {
            internal Cue cueField;
            internal AudioEmitter emitterField;
            /// <summary>
            /// Field position of the sound, fixed when tracked; the emitter's own position is
            /// recomputed from it relative to the ship.
            /// </summary>
            internal Vector3 posField;

            public Cue cue
            {
                get
                {
                    return cueField;
                }
            }

            public AudioEmitter emitter
            {
                get
                {
                    return emitterField;
                }
            }

            public Vector3 pos
            {
                get
                {
                    return posField;
                }
            }

            /// <summary>
            /// Folds pos, emitter and cue in that order into the hash, shifting the running value
            /// each step, so equal records under the same comparer hash alike.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                int hash = 0;
                hash = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Vector3>(comp, posField) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<AudioEmitter>(comp, emitterField) + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Cue>(comp, cueField) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            public override int GetHashCode()
            {
                return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// A non-record or null argument gives false; otherwise the cue, emitter and position
            /// are compared in turn and the first mismatch stops the check.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                if (!Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.TypeTestGeneric<AsteroidSound.CueAndEmitter>(obj))
                {
                    return false;
                }
                else
                {
                    CueAndEmitter other = (CueAndEmitter)obj;
                    bool a = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Cue>(comp, cueField, other.cueField) ? Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<AudioEmitter>(comp, emitterField, other.emitterField) : false;
                    if (a)
                    {
                        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Vector3>(comp, posField, other.posField);
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            public CueAndEmitter(Cue cue, AudioEmitter emitter, Vector3 pos)
            {
                cueField = cue;
                emitterField = emitter;
                posField = pos;
            }

            public bool Equals(CueAndEmitter obj)
            {
                bool a = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Cue>(cueField, obj.cueField) ? Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<AudioEmitter>(emitterField, obj.emitterField) : false;
                if (a)
                {
                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Vector3>(posField, obj.posField);
                }
                else
                {
                    return false;
                }
            }

            public override bool Equals(object obj)
            {
                if (!Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.TypeTestGeneric<AsteroidSound.CueAndEmitter>(obj))
                {
                    return false;
                }
                else
                {
                    return Equals((CueAndEmitter)obj);
                }
            }
        }

        /// <summary>
        /// Owns every tracked cue from Track until SetShip disposes it once it is no longer
        /// playing, paused or prepared.
        /// </summary>
        [Serializable]
        public class SoundPlayer
        {
            internal SoundBank sound_bank;
            internal AudioListener listener;
            /// <summary>
            /// Half-extent of the wrapping field on each axis, used by WarpCoord: a field_size of
            /// 50 repeats the space every 100 units.
            /// </summary>
            internal Vector3 V;
            /// <summary>
            /// Cues currently tracked; tmp is scratch space that SetShip fills with survivors and
            /// then swaps in.
            /// </summary>
            internal List<CueAndEmitter> active;
            internal List<CueAndEmitter> tmp;

            public SoundPlayer(SoundBank sound_bank, WaveBank wave_bank, float field_size)
            {
                this.sound_bank = sound_bank;
                listener = new AudioListener();
                V = field_size * Vector3.One;
                active = new List<CueAndEmitter>();
                tmp = new List<CueAndEmitter>();
            }

            /// <summary>
            /// Only cues in the active list are paused; cues started by NewCollision keep playing.
            /// </summary>
            public void Pause()
            {
                {
                    var enum0 = active.GetEnumerator();
                    try
                    {
                        while (enum0.MoveNext())
                        {
                            var x = enum0.Current;
                            x.cue.Pause();
                        }
                    }
                    finally
                    {
                        enum0.Dispose();
                    };
                }
            }

            public void Resume()
            {
                {
                    var enum0 = active.GetEnumerator();
                    try
                    {
                        while (enum0.MoveNext())
                        {
                            var x = enum0.Current;
                            x.cue.Resume();
                        }
                    }
                    finally
                    {
                        enum0.Dispose();
                    };
                }
            }

            /// <summary>
            /// A breaking asteroid: a full-strength crash that stays where it happened; SetShip
            /// places it around the ship and starts it.
            /// </summary>
            public void NewExplosion(Vector3 pos, Vector3 speed)
            {
                Track(pos, speed, 100f);
            }

            /// <summary>
            /// A fireball glancing off a static asteroid: a faint crash at the hit point.
            /// </summary>
            public void NewPlink(Vector3 pos)
            {
                Track(pos, Vector3.Zero, 10f);
            }

            internal void Track(Vector3 pos, Vector3 speed, float violence)
            {
                // Emitter position stays at its default here; SetShip sets it before the cue is
                // first played, so a tracked cue is silent until then.
                Cue cue = sound_bank.GetCue("Crash");
                cue.SetVariable("CollisionViolence", violence);
                AudioEmitter emitter = new AudioEmitter();
                emitter.Velocity = speed;
                active.Add(new CueAndEmitter(cue, emitter, pos));
            }

            public void NewCollision(Vector3 impulse, float damage)
            {
                // With a unit impulse the emitter sits one unit from the listener, on the side
                // opposite the impulse, so only the direction of the hit is heard.
                impulse.Normalize();
                Cue cue = sound_bank.GetCue("Crash");
                // Damage is scaled to the violence range the explosions use: damage 0.5 gives 50,
                // damage 1 matches an explosion's 100.
                cue.SetVariable("CollisionViolence", damage * 100f);
                AudioEmitter emitter = new AudioEmitter();
                emitter.Position = listener.Position - impulse;
                // Matching the listener's velocity leaves no relative motion for a Doppler shift.
                emitter.Velocity = listener.Velocity;
                cue.Apply3D(listener, emitter);
                cue.Play();
            }

            public void SetShip(Vector3 pos, Vector3 forward, Vector3 up, Vector3 speed)
            {
                listener.Forward = forward;
                // The listener stays at the origin because every emitter position below is already
                // relative to the ship.
                listener.Position = Vector3.Zero;
                listener.Up = up;
                listener.Velocity = speed;
                // Starts empty so only this call's survivors end up in the new active list.
                tmp.Clear();
                {
                    var enum0 = active.GetEnumerator();
                    try
                    {
                        while (enum0.MoveNext())
                        {
                            var x = enum0.Current;
                            if (x.cue.IsPlaying || x.cue.IsPaused || x.cue.IsPrepared)
                            {
                                tmp.Add(x);
                                // Distance and offset are taken across the field's wrap, so a
                                // sound just past the opposite edge counts as near.
                                float dist = WarpCoord.dist(V, x.pos, pos);
                                x.cue.SetVariable("Distance", dist);
                                x.emitter.Position = WarpCoord.warp(V, x.pos - pos);
                                x.cue.Apply3D(listener, x.emitter);
                                // Only prepared cues that were never paused are started, so a cue
                                // paused by Pause stays paused until Resume.
                                if (x.cue.IsPrepared && !x.cue.IsPaused)
                                {
                                    x.cue.Play();
                                }
                            }
                            else
                            {
                                x.cue.Dispose();
                            }
                        }
                    }
                    finally
                    {
                        enum0.Dispose();
                    };
                }
                // Swaps the lists so survivors become active and the old list becomes scratch,
                // cleared on the next call; neither list is reallocated.
                var tmp0 = active;
                active = tmp;
                tmp = tmp0;
            }
        }

        /// <summary>
        /// Declares the same four notifications as SoundPlayer, for a component that is also drawn
        /// and updated.
        /// </summary>
        public interface IExplosionRenderer : ApiTypes.IDrawable, ApiTypes.IUpdatable
        {
            void NewExplosion(Vector3 position, Vector3 speed);
            void NewPlink(Vector3 position);
            void NewCollision(Vector3 impulse, float damage);
            void SetShip(Vector3 position, Vector3 direction, Vector3 upVector, Vector3 speed);
        }
    }
}
