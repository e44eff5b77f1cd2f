using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using static Asteroids.ApiTypes;
namespace AsteroidHunter
{
    /// <summary>
    /// Keeps every engine cue looping from construction on; jets that are off are paused, not
    /// stopped, so they resume without a new cue.
    /// </summary>
    class ShipSound : IShipEventGenerator
    {
        // XACT
        SoundBank soundBank;
        WaveBank waveBank;
        // cockpit : you can just write "new AudioListener()". but I wrote explicitly that the listen is
        // in the cockpit.
        AudioListener listener;
        // positions of the noise maker
        AudioEmitter top, under, right, left, front, back, middle;
        // Cues : a sound whose pitch varies according to a parameter x
        Cue topJet, underJet, rightJet, leftJet, frontJet, backJet, rocketRelease,afterBurner;
        // Pool of sound instances
        SoundEffectInstancePool shotPool;
        // the sounds
        SoundEffect laser;
        SoundEffectInstance laserInstance;
        SoundEffect missileLock;
        SoundEffectInstance missileLockInstance;
        // to randomly vary the pitch of a sound
        Random rnd = new Random();

        public ShipSound(SoundBank sb, WaveBank wb,SoundEffect shot,SoundEffect laser,SoundEffect missileLock)
        {
            // XACT related settups
            soundBank = sb;
            waveBank = wb;
            listener = new AudioListener();
            // six relative positions of Jet noises
            top = new AudioEmitter();
            top.Position = listener.Up;
            under = new AudioEmitter();
            under.Position = -listener.Up;
            right = new AudioEmitter();
            // Forward x Up gives the listener's right-hand side, so left is its negation.
            right.Position = Vector3.Cross(listener.Forward, listener.Up);
            left = new AudioEmitter();
            left.Position = -right.Position;
            front = new AudioEmitter();
            front.Position = listener.Forward;
            back = new AudioEmitter();
            back.Position = -front.Position;
            middle = new AudioEmitter();
            // With forward = F and back = -F this is (F - 2F) / 3 = -F/3, a third of the way
            // behind the listener.
            middle.Position = (front.Position + 2 * back.Position) / 3;
            // six Jet cues
            topJet = soundBank.GetCue("JetMiddle");
            // Apply3D is called once because the listener never moves; the cues stay fixed
            // relative to the cockpit.
            topJet.Apply3D(listener, top);
            topJet.Play();
            underJet = soundBank.GetCue("JetMiddle");
            underJet.Apply3D(listener, under);
            underJet.Play();
            rightJet = soundBank.GetCue("JetMiddle");
            rightJet.Apply3D(listener, right);
            rightJet.Play();
            leftJet = soundBank.GetCue("JetMiddle");
            leftJet.Apply3D(listener, left);
            leftJet.Play();
            frontJet = soundBank.GetCue("JetMiddle");
            frontJet.Apply3D(listener, front);
            frontJet.Play();
            backJet = soundBank.GetCue("JetMiddle");
            backJet.Apply3D(listener, back);
            backJet.Play();
            // and the middle jet is actually an afterburner

            afterBurner = soundBank.GetCue("Afterburner");
            afterBurner.Apply3D(listener, middle);
            afterBurner.Play();

            // the shot sound is played at center ( nothing more is needed )
            shotPool = new SoundEffectInstancePool( shot);
            // laser
            this.laser = laser;
            laserInstance = laser.CreateInstance();
            // locking
            this.missileLock = missileLock;
            missileLockInstance = missileLock.CreateInstance();
        }
        #region event handlers implementation
        /// <summary>
        /// Zero or negative pauses the cue; positive values resume it if needed, then map [0,1] to
        /// the cue's Throttle range 0..100.
        /// </summary>
        void SetJetCue(Cue cue, float value)
        {
            if (value <= 0)
            {
                cue.Pause();
                return;
            }
            if (cue.IsPaused)
                cue.Resume();
            // value = [0,1]
            cue.SetVariable("Throttle", value * 100);
        }
        bool IShipEventGenerator.AfterBurner
        {
            set
            {
                // Resume only when paused, so a cue already playing is not touched on repeated
                // true.
                if (value)
                {
                    if (afterBurner.IsPaused)
                    {
                        afterBurner.Resume();
                    }
                }
                else
                    afterBurner.Pause();
            }
        }

        /// <summary>
        /// Each thrust direction sounds from the opposite emitter, where the jet producing it would
        /// sit: down thrust plays from the top.
        /// </summary>
        float IShipEventGenerator.DownJet
        {
            set { SetJetCue(topJet, value); }
        }

        float IShipEventGenerator.ForwardJet
        {
            set { SetJetCue(backJet, value); }
        }

        float IShipEventGenerator.LeftJet
        {
            set { SetJetCue(rightJet, value); }
        }

        float IShipEventGenerator.RearJet
        {
            set { SetJetCue(frontJet, value); }
        }

        float IShipEventGenerator.RightJet
        {
            set { SetJetCue(leftJet, value); }
        }

        bool IShipEventGenerator.Shooting
        {
            set
            {
                float PITCHVARIETY = 0.125f;
                if (value)
                {
                    SoundEffectInstance snd = shotPool.NewInstance();
                    snd.Volume = 0.2f;
                    // NextDouble - 0.5 lies in [-0.5, 0.5), so pitch varies within [-0.0625,
                    // 0.0625) around normal.
                    snd.Pitch = PITCHVARIETY * ((float)rnd.NextDouble() - 0.5f);
                    shotPool.Play(snd);
                }
            }
        }

        float IShipEventGenerator.UpJet
        {
            set { SetJetCue(underJet, value); }
        }

        bool IShipEventGenerator.Laser
        {
            set
            {
                if (value)
                {
                    // Play is only called when not already playing, so holding the laser keeps one
                    // continuous sound rather than restarting it.
                    if (laserInstance.State != SoundState.Playing)
                        laserInstance.Play();
                }
                else
                    if (laserInstance.State != SoundState.Stopped)
                        laserInstance.Stop();
            }
        }

        void IShipEventGenerator.MissileLock()
        {
            // A single instance is reused, so a lock during a lock sound does not stack a second
            // one.
            missileLockInstance.Play();
        }
        #endregion


    }


    /// <summary>
    /// A pool of soundeffect instance.
    /// </summary>
    class SoundEffectInstancePool
    {
        // the sound
        Microsoft.Xna.Framework.Audio.SoundEffect sound;
        // a queue that holds currently playing, and dead instanceS
        XNAUtils.CircularQueue.Queue<SoundEffectInstance> active = XNAUtils.CircularQueue.newQueue<SoundEffectInstance>(16), dead = XNAUtils.CircularQueue.newQueue<SoundEffectInstance>(16);

        public SoundEffectInstancePool(SoundEffect sound)
        {
            this.sound = sound;
        }
        /// <summary>
        /// this operation moves the dead soundeffects into the queue of dead sounds.
        /// </summary>
        public void Update()
        {
            // Instances are queued in play order, so the scan stops at the first one still
            // playing; later stopped ones wait until those ahead finish.
            bool endReached = false;
            while (!XNAUtils.CircularQueue.isEmpty(active) && !endReached)
            {
                SoundEffectInstance head = active.content[(active.first)];
                if (head.State != SoundState.Stopped)
                    // no more dead sounds
                    endReached = true;
                else
                {
                    // move to deaddestination
                    XNAUtils.CircularQueue.pick(active);
                    XNAUtils.CircularQueue.add(dead, head);
                }
            }
        }
        /// <summary>
        /// The next soundeffect instance, either a dead one or a new one.
        /// </summary>
        /// <returns></returns>
        public SoundEffectInstance NewInstance()
        {
            // Recycle finished instances first so dead ones are reused before allocating.
            Update();
            if (!XNAUtils.CircularQueue.isEmpty(dead))
                // found a instance already created
                return XNAUtils.CircularQueue.pick(dead);
            // no instance avalaible create a new one

            return sound.CreateInstance();
        }
        /// <summary>
        /// Plays the instance
        /// </summary>
        /// <param name="snd"></param>
        public void Play(SoundEffectInstance snd)
        {
            // add snd to the activeds
            XNAUtils.CircularQueue.add(active, snd);
            // Every played instance must pass through here, or it is never returned to the dead
            // queue for reuse.
            snd.Play();
        }
    }
}
