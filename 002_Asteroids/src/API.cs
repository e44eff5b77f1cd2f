/*
 * Runs an asteroid-field combat game behind the Api class, which holds the current Field.State
 * snapshot, renders each player's viewport and drives a dedicated physics thread. Each
 * UpdateAndRender call hands the snapshot and dt to PhysicsThread through volatile fields and a
 * pair of AutoResetEvents. It renders that same snapshot while the step runs, then waits for the
 * step and publishes its result as the new snapshot. Effects raised inside the step are queued as
 * closures and run on the UpdateAndRender caller after the step ends; they feed per-player
 * ParticleExplosionRenderer instances, sound players and rumblers. Control calls replace the
 * snapshot with a copy in which one ship is changed, and ResetField must run first: until then
 * field is null and most field-reading methods return a default or do nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using System.Diagnostics;
using System.Threading;
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System.Collections;

namespace Asteroids
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class API
    {
        /// <summary>
        /// Builds one particle around an explosion. The position is pos plus a random offset scaled
        /// by k_rnd_pos. The velocity is k_speed times the source speed, plus a random vector
        /// scaled by k_rnd_speed times the length of that speed. The size is min_size plus
        /// k_rnd_size times a random value in [0, 1). With the asteroid settings (k_speed 1,
        /// k_rnd_speed 0.3, min_size 15, k_rnd_size 30) and a source speed of length 10, the
        /// velocity is the source speed plus a random vector times 3, and the size falls between 15
        /// and just under 45.
        /// </summary>
        internal static ParticleSet.Particle newExplosionParticle(float min_size, float k_speed, float k_rnd_speed, float k_rnd_size, float k_rnd_pos, Vector3 speed, Vector3 pos, int index)
        {
          return new ParticleSet.Particle((k_rnd_pos * Util.rndVec()) + pos, (k_speed * speed) + ((k_rnd_speed * (speed.Length())) * Util.rndVec()), min_size + (k_rnd_size * (float)Util.rnd.NextDouble()), Color.White, 0.1f, 0.5f);
        }

        /// <summary>
        /// A plink is a still explosion particle at the hit point.
        /// </summary>
        internal static ParticleSet.Particle newPlinkParticle(float min_size, float k_rnd_size, Vector3 pos, int index)
        {
          // Reuses newExplosionParticle with every speed and spread factor at 0 and Vector3.Zero
          // as the speed, so the particle sits exactly on pos without moving. Only its size stays
          // random, from min_size up to min_size plus k_rnd_size.
          return newExplosionParticle(min_size, 0f, 0f, k_rnd_size, 0f, Vector3.Zero, pos, index);
        }

        /// <summary>
        /// Packs all sixteen Models fields into one array, in declaration order, so that equality
        /// can compare two whole records with a single generic array comparison. Both equality
        /// helpers below depend on this order being the same for either side.
        /// </summary>
        internal static object[] fieldsOf(API.Models m)
        {
          return new object[] { m._ship_models, m._cockpit_model, m._asteroid_model_lods, m._asteroid_textures, m._fireball_texture, m._marker_texture, m._scan_texture, m._missile_model, m._powerup_model, m._powerup_colors, m._radar_texture, m._spot_texture, m._radar_font, m._explosion, m._sound_bank, m._wave_bank };
        }

        /// <summary>
        /// Compares two Models position by position through their fieldsOf arrays, using the
        /// comparer it is given. Any pair of fields that differs makes the result false.
        /// </summary>
        internal static bool equalModelsWithComparer(API.Models x, API.Models y, IEqualityComparer comp, Unit unitVar)
        {
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<object[]>(comp, fieldsOf(x), fieldsOf(y));
        }

        /// <summary>
        /// Equality without an outside comparer: compares all sixteen fields through fieldsOf with
        /// the library's generic equality. Array fields such as ship_models and asteroid_textures
        /// are compared element by element, not by reference.
        /// </summary>
        internal static bool equalModels(API.Models x, API.Models y, Unit unitVar)
        {
          return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<object[]>(fieldsOf(x), fieldsOf(y));
        }

        /// <summary>
        /// Splits a jet command into its positive and its negative part, both 0 for a dead ship.
        /// </summary>
        internal static a splitJet<a>(Ship.State ship, float jet, FSharpFunc<float, FSharpFunc<float, a>> set)
        {
          // A ship counts as alive at health 0 or above. Below 0, both jet parts are forced to 0
          // whatever jet says.
          bool alive = ship.health >= 0f;
          // Passes the positive and the negative part to set as two separate values. A jet of 0.6
          // gives (0.6, 0) and a jet of -0.4 gives (0, 0.4), so at most one of the two is ever
          // non-zero.
          return FSharpFunc<float, float>.InvokeFast(set, alive ? Math.Max(jet, 0f) : 0f, alive ? Math.Max(-jet, 0f) : 0f);
        }

        /// <summary>
        /// The ship with the health of the "only one ship" mode.
        /// </summary>
        internal static Ship.State withSuperHealth(Ship.State s)
        {
          // Rebuilds the state with every field copied unchanged except health, which is set to 3.
          // The state passed in is left as it was.
          return new Ship.State(s.props, s.physx, s.jet_forward, s.jet_right, s.jet_up, s.pulling, s.rolling, s.turning, s.direction, s.up, s.right, s.shooting, s.laser_on, s.shooting_cooldown, 3f, s.fast_fireballs_ammo, s.fast_cooldown_ammo, s.multiple_fire_ammo, s.large_fire_ammo, s.missile_ammo, s.missile_trigger, s.fire_depressed, s.laser_time, s.afterburner);
        }

        /// <summary>
        /// The physics thread: each time UpdateAndRender signals, it gathers the asteroid
        /// collisions due by the end of the step from both heaps, runs the field update on the
        /// field it was sent and signals that updated_field is ready, until Kill stops it. It runs
        /// in the background, so a game that exits without Kill still ends.
        /// </summary>
        internal sealed class PhysicsThread {
          /// <summary>
          /// The thread reads its input from this Api: field_sent_to_thread, dt_sent_to_thread,
          /// both collision heaps and field_update_fun. It writes updated_field and thread_time
          /// back to the same Api. The events thread_run and thread_done order these reads and
          /// writes against UpdateAndRender.
          /// </summary>
          readonly API.Api api;
          readonly ApiTypes.SetProcAffinity setProcAffinity;
          internal PhysicsThread(API.Api api, ApiTypes.SetProcAffinity setProcAffinity) {
            this.api = api;
            this.setProcAffinity = setProcAffinity;
          }
          internal void Invoke() {
            Thread.CurrentThread.IsBackground = true;
            // Applies affinity setting 3 once, before the loop, so it holds for every step this
            // thread runs. The background job processor applies setting 4 instead.
            setProcAffinity.Invoke(3);
            var sw = new Stopwatch();
            while (true) {
              // Blocks until UpdateAndRender or Kill signals. thread_run is an AutoResetEvent, so
              // one Set releases exactly one step and the event then resets itself.
              api.thread_run.WaitOne();
              // The stop flag is checked right after waking and before any input is read. Kill
              // therefore sets the flag first and then signals, so that wake-up ends the loop
              // instead of running a step on old data.
              if (api.thread_stop.contents) {
                return;
              }
              // Times only the step itself, not the wait before it; the result goes to thread_time
              // for FrameStats.
              sw.Restart();
              // Reads the snapshot and dt that UpdateAndRender wrote just before signalling. The
              // step works only on these values and never reads api.field.
              Field.State f = api.field_sent_to_thread;
              float dt = api.dt_sent_to_thread;
              // Collisions are gathered up to the end of this step. For example, at total_time
              // 12.0 with dt 0.016, every milestone due by 12.016 is handled.
              float t = f.total_time + dt;
              // The first pass uses the dynamic heap, which pairs asteroids with other asteroids,
              // so f.asteroids is passed for both sides. It starts from an empty impulse list.
              var impulses = Field.handleCollisionHeap(f.collision_response, api.heap_dyn, t, FSharpList<Util.Pair<int, Vector3>>.Empty, f.asteroids, f.asteroids);
              // The second pass uses the static heap, which pairs moving asteroids with static
              // ones. It adds its impulses to the list from the first pass, so both sets reach the
              // field update together.
              impulses = Field.handleCollisionHeap(f.collision_response, api.heap_sta, t, impulses, f.asteroids, f.static_asts);
              // ResetField sets field_update_fun before it publishes a field, and UpdateAndRender
              // only signals once a field exists, so .Value is set whenever a step runs. The new
              // field lands in updated_field, which UpdateAndRender commits after thread_done.
              api.updated_field = FSharpFunc<float, FSharpList<Util.Pair<int, Vector3>>>.InvokeFast(api.field_update_fun.Value, dt, impulses, f);
              // The elapsed time has to be stored before thread_done is set, so that the
              // FrameStats built right after the wait report this step's time.
              api.thread_time.contents = sw.ElapsedMilliseconds;
              // Releases UpdateAndRender. It waits on this event only in frames with dt above 0,
              // which are exactly the frames that signalled thread_run.
              api.thread_done.Set();
            }
          }
        }

        internal static AsteroidSound.IExplosionRenderer newExplosionParticleRenderer(int max_rnd_parts, float k_rnd_pos, float k_speed, float k_rnd_speed, float min_size, float k_rnd_size, GraphicsDevice device, Texture2D texture, Viewport viewport)
        {
            // One particle renderer is made per explosion renderer and reused for every particle
            // set that renderer draws.
            var func = ParticleSet.newRenderer(device);
            // The list of live particle sets and the three camera vectors are mutable cells shared
            // with the returned renderer. NewExplosion, NewPlink and SetShip write them; Update
            // and Draw read them.
            var particleSets = new FSharpRef<FSharpList<ParticleSet.T>>(FSharpList<ParticleSet.T>.Empty);
            var pos = new FSharpRef<Vector3>(Vector3.Zero);
            // Until SetShip is called, the view looks along negative Z with Y as up.
            var dir = new FSharpRef<Vector3>(-1f * Vector3.UnitZ);
            var up = new FSharpRef<Vector3>(Vector3.UnitY);
            return new ParticleExplosionRenderer (
                max_rnd_parts,
                k_rnd_pos,
                k_speed,
                k_rnd_speed,
                min_size,
                k_rnd_size,
                device,
                texture,
                viewport,
                func,
                particleSets,
                pos,
                dir,
                up
                );
        }

        /// <summary>
        /// One explosion effect for one player viewport. It keeps a list of particle sets, one for
        /// each NewExplosion or NewPlink call, ages them in Update and draws them in Draw from the
        /// pose last passed to SetShip. The Api creates four of these per player, each with
        /// different spawn settings.
        /// </summary>
        internal sealed class ParticleExplosionRenderer : ApiTypes.IUpdatable, ApiTypes.IDrawable, AsteroidSound.IExplosionRenderer {
          /// <summary>
          /// Spawn settings passed on to newExplosionParticle: max_rnd_parts bounds the number of
          /// particles per explosion, the k_ factors scale random spread and speed, and min_size
          /// with k_rnd_size bound the size.
          /// </summary>
          readonly int max_rnd_parts;
          readonly float k_rnd_pos;
          readonly float k_speed;
          readonly float k_rnd_speed;
          readonly float min_size;
          readonly float k_rnd_size;
          readonly GraphicsDevice device;
          readonly Texture2D texture;
          readonly Viewport viewport;
          /// <summary>
          /// Curried draw function from ParticleSet.newRenderer. Draw applies it to the field size,
          /// texture, view, projection and camera position, and then to one set's particle array.
          /// </summary>
          readonly FSharpFunc<Vector3, FSharpFunc<Texture2D, FSharpFunc<Matrix, FSharpFunc<Matrix, FSharpFunc<Vector3, FSharpFunc<ParticleSet.Particle[], Unit>>>>>> render;
          readonly FSharpRef<FSharpList<ParticleSet.T>> particleSets;
          readonly FSharpRef<Vector3> pos;
          readonly FSharpRef<Vector3> dir;
          readonly FSharpRef<Vector3> up;
          public ParticleExplosionRenderer(int max_rnd_parts, float k_rnd_pos, float k_speed, float k_rnd_speed, float min_size, float k_rnd_size, GraphicsDevice device, Texture2D texture, Viewport viewport, FSharpFunc<Vector3, FSharpFunc<Texture2D, FSharpFunc<Matrix, FSharpFunc<Matrix, FSharpFunc<Vector3, FSharpFunc<ParticleSet.Particle[], Unit>>>>>> render, FSharpRef<FSharpList<ParticleSet.T>> particleSets, FSharpRef<Vector3> pos, FSharpRef<Vector3> dir, FSharpRef<Vector3> up) {
            this.max_rnd_parts = max_rnd_parts;
            this.k_rnd_pos = k_rnd_pos;
            this.k_speed = k_speed;
            this.k_rnd_speed = k_rnd_speed;
            this.min_size = min_size;
            this.k_rnd_size = k_rnd_size;
            this.device = device;
            this.texture = texture;
            this.viewport = viewport;
            this.render = render;
            this.particleSets = particleSets;
            this.pos = pos;
            this.dir = dir;
            this.up = up;
          }
          /// <summary>
          /// Drops dead sets first and then advances the survivors by dt. A set that dies during
          /// this update is therefore drawn once more and removed at the next Update. The new list
          /// replaces the cell's contents; no set is changed in place here.
          /// </summary>
          void ApiTypes.IUpdatable.Update(float dt) {
            particleSets.contents = ListModule.Map<ParticleSet.T, ParticleSet.T>(
              FSharpFunc<ParticleSet.T, ParticleSet.T>.FromConverter(set => ParticleSet.update(dt, set)),
              ListModule.Filter<ParticleSet.T>(FSharpFunc<ParticleSet.T, bool>.FromConverter(set => ParticleSet.isAlive(set)), particleSets.contents));
          }
          void ApiTypes.IDrawable.Draw(Matrix projection, Vector3 fieldSize) {
            // Switches to this renderer's own viewport for the draw and puts the caller's viewport
            // back at the end.
            Viewport old_viewport = device.Viewport;
            device.Viewport = viewport;
            // The camera sits at the origin and looks along the ship's direction. The ship's
            // position goes to the particle renderer separately, together with fieldSize.
            Matrix view = Matrix.CreateLookAt(Vector3.Zero, dir.contents, up.contents);
            foreach (var set in particleSets.contents) {
              FSharpFunc<Vector3, Texture2D>.InvokeFast<Matrix, Matrix, Vector3, FSharpFunc<ParticleSet.Particle[], Unit>>(render, fieldSize, texture, view, projection, pos.contents).Invoke(set.item);
            }
            device.Viewport = old_viewport;
          }
          public void NewExplosion(Vector3 position, Vector3 speed) {
            // Picks between 1 and max_rnd_parts - 1 particles, because the upper bound is
            // exclusive. The asteroid renderer (10) makes 1 to 9 particles per explosion, and the
            // ship-hit renderer (1) always makes exactly 1, since Next(1, 1) returns 1.
            int count = Util.rnd.Next(1, max_rnd_parts);
            ParticleSet.Particle[] particles = new ParticleSet.Particle[count];
            for (int index = 0; index < count; index++) {
              particles[index] = API.newExplosionParticle(min_size, k_speed, k_rnd_speed, k_rnd_size, k_rnd_pos, speed, position, index);
            }
            // New sets are pushed onto the front of the list, so Draw visits the newest explosion
            // first.
            particleSets.contents = FSharpList<ParticleSet.T>.Cons(ParticleSet.T.NewParticleSet(particles), particleSets.contents);
          }
          public void NewPlink(Vector3 position) {
            // A plink is always two particles with no spread and no motion; their sizes use this
            // renderer's min_size and k_rnd_size.
            ParticleSet.Particle[] particles = new ParticleSet.Particle[2];
            for (int index = 0; index < 2; index++) {
              particles[index] = API.newPlinkParticle(min_size, k_rnd_size, position, index);
            }
            particleSets.contents = FSharpList<ParticleSet.T>.Cons(ParticleSet.T.NewParticleSet(particles), particleSets.contents);
          }
          /// <summary>
          /// Collisions add no particles to this renderer. The call is accepted and ignored, even
          /// though the Api sends it to every player's asteroid renderer.
          /// </summary>
          public void NewCollision(Vector3 impulse, float damage) {
          }
          /// <summary>
          /// Only the pose is kept; speed is received but not stored. Draw uses these values on its
          /// next call.
          /// </summary>
          public void SetShip(Vector3 position, Vector3 direction, Vector3 upVector, Vector3 speed) {
            pos.contents = position;
            dir.contents = direction;
            up.contents = upVector;
          }
        }

        /// <summary>
        /// Callback the Api invokes with the kind of powerup that was caught. It is called from the
        /// queued handlers on the UpdateAndRender thread, not from the physics thread.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public delegate void PowerupCaughtHandler(Powerup.Kind p0);

        /// <summary>
        /// Immutable bundle of the content the Api draws and plays: ship and cockpit models,
        /// asteroid level-of-detail models and textures, sprites for fireballs, markers, scans,
        /// radar and explosions, the powerup model and colours, and the sound and wave banks.
        /// Equality and hashing cover all sixteen fields, with array fields compared element by
        /// element.
        /// </summary>
        [Serializable]	
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class Models : IEquatable<Models>, IStructuralEquatable {
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly Model[] _ship_models;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly Model _cockpit_model;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly ApiTypes.ModelLod[][] _asteroid_model_lods;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly Texture2D[] _asteroid_textures;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly Texture2D _fireball_texture;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly Texture2D _marker_texture;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly Texture2D _scan_texture;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly Model _missile_model;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly Model _powerup_model;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly ApiTypes.PowerupColors _powerup_colors;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly Texture2D _radar_texture;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly Texture2D _spot_texture;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly SpriteFont _radar_font;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly Texture2D _explosion;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly SoundBank _sound_bank;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly WaveBank _wave_bank;
          /// <summary>
          /// Field indexes run from 0 to 15 in the same order as the constructor parameters and as
          /// fieldsOf.
          /// </summary>
          [CompilationMapping(SourceConstructFlags.Field, 0)]
          public Model[] ship_models { get { return _ship_models; } }
          [CompilationMapping(SourceConstructFlags.Field, 1)]
          public Model cockpit_model { get { return _cockpit_model; } }
          [CompilationMapping(SourceConstructFlags.Field, 2)]
          public ApiTypes.ModelLod[][] asteroid_model_lods { get { return _asteroid_model_lods; } }
          [CompilationMapping(SourceConstructFlags.Field, 3)]
          public Texture2D[] asteroid_textures { get { return _asteroid_textures; } }
          [CompilationMapping(SourceConstructFlags.Field, 4)]
          public Texture2D fireball_texture { get { return _fireball_texture; } }
          [CompilationMapping(SourceConstructFlags.Field, 5)]
          public Texture2D marker_texture { get { return _marker_texture; } }
          [CompilationMapping(SourceConstructFlags.Field, 6)]
          public Texture2D scan_texture { get { return _scan_texture; } }
          [CompilationMapping(SourceConstructFlags.Field, 7)]
          public Model missile_model { get { return _missile_model; } }
          [CompilationMapping(SourceConstructFlags.Field, 8)]
          public Model powerup_model { get { return _powerup_model; } }
          [CompilationMapping(SourceConstructFlags.Field, 9)]
          public ApiTypes.PowerupColors powerup_colors { get { return _powerup_colors; } }
          [CompilationMapping(SourceConstructFlags.Field, 10)]
          public Texture2D radar_texture { get { return _radar_texture; } }
          [CompilationMapping(SourceConstructFlags.Field, 11)]
          public Texture2D spot_texture { get { return _spot_texture; } }
          [CompilationMapping(SourceConstructFlags.Field, 12)]
          public SpriteFont radar_font { get { return _radar_font; } }
          [CompilationMapping(SourceConstructFlags.Field, 13)]
          public Texture2D explosion { get { return _explosion; } }
          [CompilationMapping(SourceConstructFlags.Field, 14)]
          public SoundBank sound_bank { get { return _sound_bank; } }
          [CompilationMapping(SourceConstructFlags.Field, 15)]
          public WaveBank wave_bank { get { return _wave_bank; } }
          public Models(Model[] ship_models, Model cockpit_model, ApiTypes.ModelLod[][] asteroid_model_lods, Texture2D[] asteroid_textures, Texture2D fireball_texture, Texture2D marker_texture, Texture2D scan_texture, Model missile_model, Model powerup_model, ApiTypes.PowerupColors powerup_colors, Texture2D radar_texture, Texture2D spot_texture, SpriteFont radar_font, Texture2D explosion, SoundBank sound_bank, WaveBank wave_bank)  {
            this._ship_models = ship_models;
            this._cockpit_model = cockpit_model;
            this._asteroid_model_lods = asteroid_model_lods;
            this._asteroid_textures = asteroid_textures;
            this._fireball_texture = fireball_texture;
            this._marker_texture = marker_texture;
            this._scan_texture = scan_texture;
            this._missile_model = missile_model;
            this._powerup_model = powerup_model;
            this._powerup_colors = powerup_colors;
            this._radar_texture = radar_texture;
            this._spot_texture = spot_texture;
            this._radar_font = radar_font;
            this._explosion = explosion;
            this._sound_bank = sound_bank;
            this._wave_bank = wave_bank;
          }
          /// <summary>
          /// Delegates to hashModels, which folds all sixteen field hashes with the comparer given
          /// here.
          /// </summary>
          public int GetHashCode(IEqualityComparer comp) {
            if (this != null) return hashModels(comp, this, null);
            return 0;
          }
          /// <summary>
          /// Uses the library's generic equality comparer, so the default hash agrees with the
          /// default structural Equals.
          /// </summary>
          public sealed override int GetHashCode() {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
          }
          /// <summary>
          /// Returns false for null and for objects that are not Models. Otherwise it compares
          /// every field with the given comparer through equalModelsWithComparer.
          /// </summary>
          public bool Equals(object obj, IEqualityComparer comp) {
            var that = obj as Models;
            if (this != null) {
              if (that != null) return equalModelsWithComparer(this, that, comp, null);
              return false;
            }
            return !(this != null || !(obj == null));
          }
          /// <summary>
          /// Checks the first six fields one at a time, in declaration order, and returns false at
          /// the first mismatch. Because of this, equalModels only builds its field arrays when
          /// those six fields already match.
          /// </summary>
          public bool Equals(API.Models obj) {
            if (this != null) {
              if (obj != null) {
                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Graphics.Model[]>(this._ship_models, obj._ship_models)) {
                  if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Graphics.Model>(this._cockpit_model, obj._cockpit_model)) {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ApiTypes.ModelLod[][]>(this._asteroid_model_lods, obj._asteroid_model_lods)) {
                      if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Graphics.Texture2D[]>(this._asteroid_textures, obj._asteroid_textures)) {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Graphics.Texture2D>(this._fireball_texture, obj._fireball_texture)) {
                          if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Graphics.Texture2D>(this._marker_texture, obj._marker_texture)) {
                            // The first six fields are compared here; equalModels compares the rest.
                            return equalModels(this, obj, null);
                          }
                          else {
                            return false;
                          }
                        }
                        else {
                          return false;
                        }
                      }
                      else {
                        return false;
                      }
                    }
                    else {
                      return false;
                    }
                  }
                  else {
                    return false;
                  }
                }
                else {
                  return false;
                }
              }
              else {
                return false;
              }
            }
            else {
              return !(this != null || !(obj == null));
            }
          }
          /// <summary>
          /// Any argument that is not a Models, null included, is unequal; otherwise the typed
          /// Equals decides.
          /// </summary>
          public sealed override bool Equals(object obj) {
            var that = obj as Models;
            if (that != null) return Equals(that);
            return false;
          }
        }

        /// <summary>
        /// Folds the sixteen field hashes into one int. It starts from 0 and goes from the last
        /// field (wave_bank) back to the first (ship_models). Each step adds the field's hash and
        /// the previous value shifted left by 6 and right by 2, plus a fixed constant, all in
        /// wrapping int arithmetic. Both the values and their positions therefore affect the
        /// result: swapping two textures between fields changes the hash.
        /// </summary>
        internal static int hashModels(IEqualityComparer comp, API.Models @this, Microsoft.FSharp.Core.Unit unitVar) {
          var tmp = 0;
          tmp = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Audio.WaveBank>(comp, @this._wave_bank) + ((tmp << 6) + (tmp >> 2)));
          tmp = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Audio.SoundBank>(comp, @this._sound_bank) + ((tmp << 6) + (tmp >> 2)));
          tmp = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Graphics.Texture2D>(comp, @this._explosion) + ((tmp << 6) + (tmp >> 2)));
          tmp = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Graphics.SpriteFont>(comp, @this._radar_font) + ((tmp << 6) + (tmp >> 2)));
          tmp = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Graphics.Texture2D>(comp, @this._spot_texture) + ((tmp << 6) + (tmp >> 2)));
          tmp = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Graphics.Texture2D>(comp, @this._radar_texture) + ((tmp << 6) + (tmp >> 2)));
          tmp = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ApiTypes.PowerupColors>(comp, @this._powerup_colors) + ((tmp << 6) + (tmp >> 2)));
          tmp = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Graphics.Model>(comp, @this._powerup_model) + ((tmp << 6) + (tmp >> 2)));
          tmp = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Graphics.Model>(comp, @this._missile_model) + ((tmp << 6) + (tmp >> 2)));
          tmp = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Graphics.Texture2D>(comp, @this._scan_texture) + ((tmp << 6) + (tmp >> 2)));
          tmp = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Graphics.Texture2D>(comp, @this._marker_texture) + ((tmp << 6) + (tmp >> 2)));
          tmp = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Graphics.Texture2D>(comp, @this._fireball_texture) + ((tmp << 6) + (tmp >> 2)));
          tmp = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Graphics.Texture2D[]>(comp, @this._asteroid_textures) + ((tmp << 6) + (tmp >> 2)));
          tmp = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ApiTypes.ModelLod[][]>(comp, @this._asteroid_model_lods) + ((tmp << 6) + (tmp >> 2)));
          tmp = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Graphics.Model>(comp, @this._cockpit_model) + ((tmp << 6) + (tmp >> 2)));
          tmp = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Graphics.Model[]>(comp, @this._ship_models) + ((tmp << 6) + (tmp >> 2)));
          return tmp;
        }

        /// <summary>
        /// Asteroid explosions: 1 to 9 particles, spread 5 around the point. Each velocity is the
        /// asteroid's speed plus a random part scaled by 0.3 of that speed's length, and sizes run
        /// from 15 up to 45.
        /// </summary>
        internal static AsteroidSound.IExplosionRenderer newAsteroidExplosionRenderer(API.Api @this, Viewport viewport) {
          return newExplosionParticleRenderer(10, 5f, 1f, 0.3f, 15f, 30f, @this.dev, @this.models.explosion, viewport);
        }

        /// <summary>
        /// Failed missiles: 1 to 4 particles, spread 1. The random velocity part is scaled by 0.8
        /// of the missile's speed, and sizes run from 5 up to 20.
        /// </summary>
        internal static AsteroidSound.IExplosionRenderer newMissileFailedRenderer(API.Api @this, Viewport viewport) {
          return newExplosionParticleRenderer(5, 1f, 1f, 0.8f, 5f, 15f, @this.dev, @this.models.explosion, viewport);
        }

        /// <summary>
        /// Missile hits: 1 to 9 particles, spread 1. The random velocity part is scaled by 0.8, and
        /// sizes run from 7.5 up to 32.5.
        /// </summary>
        internal static AsteroidSound.IExplosionRenderer newMissileHitRenderer(API.Api @this, Viewport viewport) {
          return newExplosionParticleRenderer(10, 1f, 1f, 0.8f, 7.5f, 25f, @this.dev, @this.models.explosion, viewport);
        }

        /// <summary>
        /// Ship hits: a single particle with no spread and no speed at all, since k_speed and
        /// k_rnd_speed are 0. It stays where the hit happened, with a size from 2 up to 6.
        /// </summary>
        internal static AsteroidSound.IExplosionRenderer newShipHitRenderer(API.Api @this, Viewport viewport) {
          return newExplosionParticleRenderer(1, 0f, 0f, 0f, 2f, 4f, @this.dev, @this.models.explosion, viewport);
        }

        /// <summary>
        /// Copies the public ship settings into simulation properties. Each setting maps to an
        /// argument of Ship.newProperties by position, so this argument order has to match that
        /// function.
        /// </summary>
        internal static Ship.Properties toShipProperties(ApiTypes.ShipProperties ship) {
          return Ship.newProperties(ship.mass, ship.radius, ship.JetForce, ship.SideJetForce, ship.AfterBurner, ship.MaxSpeed, ship.PullRate, ship.RollRate, ship.TurnRate, ship.ShootingCooldown, ship.DamageFactor, ship.FireballRadius, ship.FireballSpeed);
        }

        /// <summary>
        /// Pushes one ship's current state into its event generator. When dt is above 0 it reports
        /// the live jets, afterburner, guns and laser, and raises a missile lock when due. When dt
        /// is 0 or below (a paused frame) it reports everything as off.
        /// </summary>
        internal static void fireShipEvents(float dt, Field.State current, int i, ApiTypes.IShipEventGenerator gen) {
          if (dt > 0f) {
            Ship.State ship = current.ships[i];
            // Afterburner, shooting and laser are reported only while the ship is alive (health 0
            // or above), the same rule splitJet uses for the jets.
            gen.AfterBurner = ship.afterburner && ship.health >= 0f;
            // Each axis is split into two one-sided values. A jet_up of 0.5 gives UpJet 0.5 and
            // DownJet 0; a jet_up of -0.5 gives UpJet 0 and DownJet 0.5.
            splitJet<Unit>(ship, ship.jet_up, FSharpFunc<float, FSharpFunc<float, Unit>>.FromConverter(x => FSharpFunc<float, Unit>.FromConverter(y => {
              gen.UpJet = x;
              gen.DownJet = y;
              return null;
            })));
            splitJet<Unit>(ship, ship.jet_right, FSharpFunc<float, FSharpFunc<float, Unit>>.FromConverter(x => FSharpFunc<float, Unit>.FromConverter(y => {
              gen.RightJet = x;
              gen.LeftJet = y;
              return null;
            })));
            splitJet<Unit>(ship, ship.jet_forward, FSharpFunc<float, FSharpFunc<float, Unit>>.FromConverter(x => FSharpFunc<float, Unit>.FromConverter(y => {
              gen.ForwardJet = x;
              gen.RearJet = y;
              return null;
            })));
            gen.Shooting = ship.shooting && ship.health >= 0f;
            gen.Laser = ship.laser_on && ship.health >= 0f;
            // MissileLock is raised while the trigger is still Acquiring and its countdown item2
            // has dropped below 0.02; GetShipAcquisition turns that same countdown into progress 1
            // - item2. It is raised on every such frame, not just once.
            var acquiring = ship.missile_trigger as Ship.MissileTriggerState.Acquiring;
            if (acquiring != null && acquiring.item2 < 0.02f) {
              gen.MissileLock();
            }
            return;
          }
          // On a paused frame every jet and flag is cleared, and MissileLock is never raised.
          gen.AfterBurner = false;
          gen.UpJet = 0f;
          gen.DownJet = 0f;
          gen.RightJet = 0f;
          gen.LeftJet = 0f;
          gen.ForwardJet = 0f;
          gen.RearJet = 0f;
          gen.Shooting = false;
          gen.Laser = false;
        }

        /// <summary>
        /// Distance from the ship to the missile's position, computed by WarpCoord.dist with the
        /// field size. UpdateAndRender uses it to find the nearest missile.
        /// </summary>
        internal static float calcDist(Ship.State ship, Vector3 fieldSize, Missile.State m) {
          return WarpCoord.dist(fieldSize, ship.physx.pos, m.ship.physx.pos);
        }

        /// <summary>
        /// Counts the asteroids that one slot of the given rank adds to NumDynamicAsteroids. Rank
        /// -1 counts 0, rank 0 counts 1, and each higher rank counts one plus eight of the rank
        /// below it. Rank 1 gives 1 + 8 = 9 and rank 2 gives 1 + 8 * 9 = 73. Ranks below -1 match
        /// no case and throw a MatchFailureException.
        /// </summary>
        internal static int asteroidCount(int rank) {
            // Adding one maps rank -1 to case 0 and rank 0 to case 1; every other rank falls to
            // the default branch.
            switch ((rank - -1)) {
              case 0:
                return 0;
              case 1:
                return 1;
              default:
                if (rank > 0) {
                  return 1 + (8 * asteroidCount(rank - 1));
                }
                else {
                    throw new Microsoft.FSharp.Core.MatchFailureException("C:\\Users\\seldelor\\Documents\\Visual Studio 2008\\Projects\\bitbucket\\AsteroidsTop\\Lib\\Asteroids\\Asteroids\\API.fs", 766, 16);
                }
            }
        }

        /// <summary>
        /// Defers the sound call. The closure captures this sound player, position and speed now,
        /// and plays them when UpdateAndRender runs the queued handlers after the physics step.
        /// </summary>
        internal static void queueSoundExplosion(API.Api @this, Vector3 speed, Vector3 pos, AsteroidSound.SoundPlayer sound) {
          @this.queueHandler(FSharpFunc<Unit, Unit>.FromConverter(unitVar => {
            sound.NewExplosion(pos, speed);
            return null;
          }));
        }

        /// <summary>
        /// Same deferral, for a plink at the hit point.
        /// </summary>
        internal static void queueSoundPlink(API.Api @this, Vector3 hit_pos, AsteroidSound.SoundPlayer sound) {
          @this.queueHandler(FSharpFunc<Unit, Unit>.FromConverter(unitVar => {
            sound.NewPlink(hit_pos);
            return null;
          }));
        }

        /// <summary>
        /// Same deferral, for a collision; the sound player receives the impulse vector and the
        /// damage.
        /// </summary>
        internal static void queueSoundCollision(API.Api @this, Vector3 impulse, float damage, AsteroidSound.SoundPlayer sound) {
          @this.queueHandler(FSharpFunc<Unit, Unit>.FromConverter(unitVar => {
            sound.NewCollision(impulse, damage);
            return null;
          }));
        }

        /// <summary>
        /// Missile hits reuse the explosion sound, with the position and speed taken from the
        /// captured missile state.
        /// </summary>
        internal static void queueSoundMissileHit(API.Api @this, Missile.State m, AsteroidSound.SoundPlayer sound) {
          @this.queueHandler(FSharpFunc<Unit, Unit>.FromConverter(unitVar => {
            sound.NewExplosion(m.ship.physx.pos, m.ship.physx.speed);
            return null;
          }));
        }

        /// <summary>
        /// Failed missiles get the same explosion sound as hits; only the particle renderers they
        /// go to differ.
        /// </summary>
        internal static void queueSoundMissileFailed(API.Api @this, Missile.State m, AsteroidSound.SoundPlayer sound) {
          @this.queueHandler(FSharpFunc<Unit, Unit>.FromConverter(unitVar => {
            sound.NewExplosion(m.ship.physx.pos, m.ship.physx.speed);
            return null;
          }));
        }

        /// <summary>
        /// Which minimap a player sees: MovingAsteroids (tag 0), Powerups (tag 1) or Tactical (tag
        /// 2). Each case is one shared instance, so equality, ordering and hashing all come down to
        /// the tag.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public class MinimapType : IEquatable<MinimapType>, IStructuralEquatable, IComparable<MinimapType>, IComparable, IStructuralComparable {
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly int _tag;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal static readonly MinimapType _unique_MovingAsteroids = new MinimapType(0);
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal static readonly MinimapType _unique_Powerups = new MinimapType(1);
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal static readonly MinimapType _unique_Tactical = new MinimapType(2);
          [DebuggerNonUserCode]
          internal MinimapType(int _tag) {
            this._tag = _tag;
          }
          [DebuggerNonUserCode]
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public static MinimapType Tactical {
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            get { return _unique_Tactical; }
          }
          [DebuggerNonUserCode]
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public bool IsTactical {
            [DebuggerNonUserCode]
            get { return this.Tag == 2; }
          }
          [DebuggerNonUserCode]
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public static MinimapType Powerups {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            get { return _unique_Powerups; }
          }
          [DebuggerNonUserCode]
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public bool IsPowerups {
            [DebuggerNonUserCode]
            get { return this.Tag == 1; }
          }
          [DebuggerNonUserCode]
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public static MinimapType MovingAsteroids {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get { return _unique_MovingAsteroids; }
          }
          [DebuggerNonUserCode]
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public bool IsMovingAsteroids {
            [DebuggerNonUserCode]
            get { return this.Tag == 0; }
          }
          [DebuggerNonUserCode]
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public int Tag {
            [DebuggerNonUserCode]
            get { return this._tag; }
          }
          [DebuggerNonUserCode]
          [System.Runtime.CompilerServices.SpecialName]
          internal object __DebugDisplay() {
            // Debugger text, produced by the library's structured %A formatting of this value.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<API.MinimapType, string>>(new PrintfFormat<FSharpFunc<API.MinimapType, string>, Microsoft.FSharp.Core.Unit, string, string, string>("%+0.8A")).Invoke(this);
          }
          /// <summary>
          /// Orders by tag, so MovingAsteroids &lt; Powerups &lt; Tactical, and the result is the
          /// tag difference: Tactical against MovingAsteroids gives 2. A null argument sorts below
          /// every case and yields 1.
          /// </summary>
          public int CompareTo(MinimapType obj) {
            if (this != null) {
              if (obj != null) {
                int thisTag = this._tag;
                int thatTag = obj._tag;
                if (thisTag == thatTag) {
                  return 0;
                }
                return thisTag - thatTag;
              }
              return 1;
            }
            if (obj != null) {
              return -1;
            }
            return 0;
          }
          /// <summary>
          /// Throws InvalidCastException when obj is not a MinimapType; a null obj passes the cast
          /// and compares lower.
          /// </summary>
          public int CompareTo(object obj) {
            return CompareTo((MinimapType)obj);
          }
          /// <summary>
          /// The comparer is never consulted; ordering is by tag alone, as in the typed CompareTo.
          /// </summary>
          public int CompareTo(object obj, IComparer comp) {
            var that = (MinimapType)obj;
            if (this != null) {
              if (that != null) {
                int thisTag = this._tag;
                int thatTag = that._tag;
                if (thisTag == thatTag) {
                  return 0;
                }
                return thisTag - thatTag;
              }
              return 1;
            }
            if (that != null) {
              return -1;
            }
            return 0;
          }
          /// <summary>
          /// The hash is the tag itself, 0 to 2, and the comparer has no effect on it.
          /// </summary>
          public int GetHashCode(IEqualityComparer comp) {
            if (this != null) {
              switch (this.Tag) {
                case 1:
                  return 1;
                case 2:
                  return 2;
                default:
                  return 0;
              }
            }
            return 0;
          }
          public sealed override int GetHashCode() {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
          }
          /// <summary>
          /// Two values are equal exactly when their tags match; an object that is not a
          /// MinimapType is unequal.
          /// </summary>
          public bool Equals(object obj, IEqualityComparer comp) {
            if (this != null) {
              var that = obj as MinimapType;
              if (that != null) {
                return this._tag == that._tag;
              }
              return false;
            }
            return obj == null;
          }
          public bool Equals(MinimapType obj) {
            if (this != null) {
              if (obj != null) {
                return this._tag == obj._tag;
              }
              return false;
            }
            return obj == null;
          }
          public sealed override bool Equals(object obj) {
            var that = obj as MinimapType;
            if (that != null) return Equals(that);
            return false;
          }
        }

        /// <summary>
        /// Immutable description of the local players: how many there are, the full-screen
        /// viewport, and one viewport, gamepad index and set of ship settings per player. The Api
        /// constructor reads entries 0 to num_players - 1 of viewports, so that array needs at
        /// least num_players entries.
        /// </summary>
        [Serializable]	
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class Players : IEquatable<Players>, IStructuralEquatable {
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly int _num_players;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly Viewport _full_viewport;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly Viewport[] _viewports;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly PlayerIndex[] _player_indexes;
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          internal readonly ApiTypes.ShipProperties[] _ship_props;
          [CompilationMapping(SourceConstructFlags.Field, 0)]
          public int num_players { get { return _num_players; } }
          [CompilationMapping(SourceConstructFlags.Field, 1)]
          public Viewport full_viewport { get { return _full_viewport; } }
          [CompilationMapping(SourceConstructFlags.Field, 2)]
          public Viewport[] viewports { get { return _viewports; } }
          [CompilationMapping(SourceConstructFlags.Field, 3)]
          public PlayerIndex[] player_indexes { get { return _player_indexes; } }
          [CompilationMapping(SourceConstructFlags.Field, 4)]
          public ApiTypes.ShipProperties[] ship_props { get { return _ship_props; } }
          public Players(int num_players, Viewport full_viewport, Viewport[] viewports, PlayerIndex[] player_indexes, ApiTypes.ShipProperties[] ship_props)  {
            this._num_players = num_players;
            this._full_viewport = full_viewport;
            this._viewports = viewports;
            this._player_indexes = player_indexes;
            this._ship_props = ship_props;
          }
          /// <summary>
          /// Folds the field hashes from ship_props back to num_players with the same shift-and-add
          /// step as hashModels; num_players enters as its own value.
          /// </summary>
          public int GetHashCode(IEqualityComparer comp) {
            if (this != null) {
              var hashcode = 0;
              hashcode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ApiTypes.ShipProperties[]>(comp, this._ship_props) + ((hashcode << 6) + (hashcode >> 2)));
              hashcode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.PlayerIndex[]>(comp, this._player_indexes) + ((hashcode << 6) + (hashcode >> 2)));
              hashcode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Graphics.Viewport[]>(comp, this._viewports) + ((hashcode << 6) + (hashcode >> 2)));
              hashcode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Graphics.Viewport>(comp, this._full_viewport) + ((hashcode << 6) + (hashcode >> 2)));
              hashcode = -1640531527 + (this._num_players + ((hashcode << 6) + (hashcode >> 2)));
              return hashcode;
            }
            else {
              return 0;
            }
          }
          public sealed override int GetHashCode() {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
          }
          /// <summary>
          /// Compares num_players first, as a plain int check, then the full viewport, viewports,
          /// indexes and ship settings with the given comparer, stopping at the first difference.
          /// An argument that is not Players is unequal.
          /// </summary>
          public bool Equals(object obj, IEqualityComparer comp) {
            var that = obj as Players;
            if (this != null) {
              if (that != null) {
                if (this._num_players == that._num_players) {
                  if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.Xna.Framework.Graphics.Viewport>(comp, this._full_viewport, that._full_viewport)) {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.Xna.Framework.Graphics.Viewport[]>(comp, this._viewports, that._viewports)) {
                      if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.Xna.Framework.PlayerIndex[]>(comp, this._player_indexes, that._player_indexes)) {
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ApiTypes.ShipProperties[]>(comp, this._ship_props, that._ship_props);
                      }
                      else {
                        return false;
                      }
                    }
                    else {
                      return false;
                    }
                  }
                  else {
                    return false;
                  }
                }
                else {
                  return false;
                }
              }
              else {
                return false;
              }
            }
            else {
              return !(this != null || !(obj == null));
            }
          }
          /// <summary>
          /// Same order as the comparer version, but uses the library's default generic equality,
          /// so arrays are still compared element by element.
          /// </summary>
          public bool Equals(API.Players obj) {
            if (this != null) {
              if (obj != null) {
                if (this._num_players == obj._num_players) {
                  if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Graphics.Viewport>(this._full_viewport, obj._full_viewport)) {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Graphics.Viewport[]>(this._viewports, obj._viewports)) {
                      if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.PlayerIndex[]>(this._player_indexes, obj._player_indexes)) {
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<ApiTypes.ShipProperties[]>(this._ship_props, obj._ship_props);
                      }
                      else {
                        return false;
                      }
                    }
                    else {
                      return false;
                    }
                  }
                  else {
                    return false;
                  }
                }
                else {
                  return false;
                }
              }
              else {
                return false;
              }
            }
            else {
              return !(this != null || !(obj == null));
            }
          }
          public sealed override bool Equals(object obj) {
            var that = obj as Players;
            if (that != null) return Equals(that);
            return false;
          }
        }

        /// <summary>
        /// Chooses the scoring mode: Coop (tag 0) wraps a co-operative scorer and Deathmatch (tag
        /// 1) wraps a deathmatch scorer. The Api constructor takes the scorer of the chosen case
        /// and pairs it with the no-op scorer of the other case, so the step function always
        /// receives both.
        /// </summary>
        [Serializable]	
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class ScoreReporter : IEquatable<ScoreReporter>, IStructuralEquatable {
          [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
          public static ScoreReporter NewDeathmatch(Score.DeathMatchScoring item) {
            return new ScoreReporter.Deathmatch(item);
          }
          [DebuggerNonUserCodeAttribute]
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public bool IsDeathmatch {
            [DebuggerNonUserCode]
            get { return this is ScoreReporter.Deathmatch; }
          }
          [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
          public static ScoreReporter NewCoop(Score.CoopScoring item) {
            return new ScoreReporter.Coop(item);
          }
          [DebuggerNonUserCodeAttribute]
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public bool IsCoop {
            [DebuggerNonUserCode]
            get { return this is ScoreReporter.Coop; }
          }
          [DebuggerNonUserCodeAttribute]
          [DebuggerBrowsable(DebuggerBrowsableState.Never)]
          public int Tag {
            [DebuggerNonUserCode]
            get {
              // The tag is derived from the runtime subclass rather than stored: Deathmatch gives
              // 1 and any other instance (Coop) gives 0.
              if (this is ScoreReporter.Deathmatch) return 1;
              return 0;
            }
          }
          [DebuggerNonUserCodeAttribute]
          internal ScoreReporter() {}
          [DebuggerNonUserCode]
          [System.Runtime.CompilerServices.SpecialName]
          internal object __DebugDisplay() {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<API.ScoreReporter, System.String>>(new PrintfFormat<FSharpFunc<API.ScoreReporter, System.String>, Microsoft.FSharp.Core.Unit, string, string, string>("%+0.8A")).Invoke(this);
          }
          [System.Serializable]	
          [System.Runtime.CompilerServices.SpecialName]
          [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
          [System.Diagnostics.DebuggerTypeProxy(typeof(ScoreReporter.CoopDebugView))]
          public class Coop : ScoreReporter {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Score.CoopScoring item;
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public Score.CoopScoring Item {
              [DebuggerNonUserCode]
              get { return this.item; }
            }
            [DebuggerNonUserCode]
            internal Coop(Score.CoopScoring item)  {
              this.item = item;
            }
          }
          [System.Serializable]	
          [System.Runtime.CompilerServices.SpecialName]
          [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
          [System.Diagnostics.DebuggerTypeProxy(typeof(ScoreReporter.DeathmatchDebugView))]
          public class Deathmatch : ScoreReporter {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Score.DeathMatchScoring item;
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public Score.DeathMatchScoring Item {
              [DebuggerNonUserCode]
              get { return this.item; }
            }
            [DebuggerNonUserCode]
            internal Deathmatch(Score.DeathMatchScoring item)  {
              this.item = item;
            }
          }
          /// <summary>
          /// Seeds the hash with the case tag before mixing in the wrapped scorer's hash. A Coop
          /// and a Deathmatch whose scorers hash alike therefore still differ, by 64 from the tag
          /// shifted left by 6.
          /// </summary>
          public int GetHashCode(IEqualityComparer comp) {
            if (this != null) {
              var hashcode = 0;
              if (this is ScoreReporter.Coop) {
                var coop = (ScoreReporter.Coop)this;
                hashcode = 0;
                hashcode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Score.CoopScoring>(comp, coop.item) + ((hashcode << 6) + (hashcode >> 2)));
                return hashcode;
              }
              else {
                var deathmatch = (ScoreReporter.Deathmatch)this;
                hashcode = 1;
                hashcode = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Score.DeathMatchScoring>(comp, deathmatch.item) + ((hashcode << 6) + (hashcode >> 2)));
                return hashcode;
              }
            }
            else {
              return 0;
            }
          }
          public sealed override int GetHashCode() {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
          }
          /// <summary>
          /// The cases are compared first, through the Deathmatch test. Only when both sides are
          /// the same case are they cast and their scorers compared with the comparer.
          /// </summary>
          public bool Equals(object obj, IEqualityComparer comp) {
            var that = obj as ScoreReporter;
            if (this != null) {
              if (that != null) {
                int i = this is API.ScoreReporter.Deathmatch ? 1 : 0;
                int j = that is API.ScoreReporter.Deathmatch ? 1 : 0;
                if (i == j) {
                  if (this is API.ScoreReporter.Coop) {
                    var thisCoop = (ScoreReporter.Coop)this;
                    var thatCoop = (ScoreReporter.Coop)that;
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Score.CoopScoring>(comp, thisCoop.item, thatCoop.item);
                  }
                  else {
                    var thisDeathmatch = (ScoreReporter.Deathmatch)this;
                    var thatDeathmatch = (ScoreReporter.Deathmatch)that;
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Score.DeathMatchScoring>(comp, thisDeathmatch.item, thatDeathmatch.item);
                  }
                }
                else {
                  return false;
                }
              }
              else {
                return false;
              }
            }
            else {
              return !(this != null || !(obj == null));
            }
          }
          /// <summary>
          /// Same case-first comparison as above, using the library's default generic equality for
          /// the scorers.
          /// </summary>
          public bool Equals(API.ScoreReporter obj) {
            if (this != null) {
              if (obj != null) {
                int i = this is API.ScoreReporter.Deathmatch ? 1 : 0;
                int j = obj is API.ScoreReporter.Deathmatch ? 1 : 0;
                if (i == j) {
                  if (this is API.ScoreReporter.Coop) {
                    var thisCoop = (ScoreReporter.Coop)this;
                    var thatCoop = (ScoreReporter.Coop)obj;
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Score.CoopScoring>(thisCoop.item, thatCoop.item);
                  }
                  else {
                    var thisDeathmatch = (ScoreReporter.Deathmatch)this;
                    var thatDeathmatch = (ScoreReporter.Deathmatch)obj;
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Score.DeathMatchScoring>(thisDeathmatch.item, thatDeathmatch.item);
                  }
                }
                else {
                  return false;
                }
              }
              else {
                return false;
              }
            }
            else {
              return !(this != null || !(obj == null));
            }
          }
          public sealed override bool Equals(object obj) {
            var that = obj as ScoreReporter;
            if (that != null) return Equals(that);
            return false;
          }
          /// <summary>
          /// Debugger view that shows the wrapped scorer as Item; it reads the field and changes
          /// nothing. DeathmatchDebugView below does the same for the other case.
          /// </summary>
          [System.Runtime.CompilerServices.SpecialName]
          internal class CoopDebugView {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly ScoreReporter.Coop _obj;
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public Score.CoopScoring Item {
              [DebuggerNonUserCode]
              get {
                return this._obj.item;
              }
            }
            [DebuggerNonUserCode]
            public CoopDebugView(ScoreReporter.Coop obj)  {
              this._obj = obj;
            }
          }
          [System.Runtime.CompilerServices.SpecialName]
          internal class DeathmatchDebugView {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly ScoreReporter.Deathmatch _obj;
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public Score.DeathMatchScoring Item {
              [DebuggerNonUserCode]
              get {
                return this._obj.item;
              }
            }
            [DebuggerNonUserCode]
            public DeathmatchDebugView(ScoreReporter.Deathmatch obj)  {
              this._obj = obj;
            }
          }
        }

        /// <summary>
        /// The game session, built once per match from the device, players, scoring mode and
        /// content. It owns the simulation snapshot, the physics thread and every per-player
        /// renderer, sound player, rumbler, view setting and minimap setting. Calls go in this
        /// order: construct, ResetField or ResetFieldAsync to create a field, one UpdateAndRender
        /// per frame with control calls in between, and Kill at the end.
        /// </summary>
        [Serializable]	
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public class Api {
            /// <summary>
            /// One collision warning callback per ship, indexed like field.ships; UpdateAndRender
            /// calls entry i with true or false.
            /// </summary>
            internal ApiTypes.CollisionWarningHandler[] warningHandlers;
            internal PowerupCaughtHandler powerupHandler;
            internal Players players;
            internal Models models;
            /// <summary>
            /// One missile warning callback per ship, called with dt and the nearest missile
            /// distance in every frame where that ship has any missile to report.
            /// </summary>
            internal ApiTypes.MissileWarningHandler[] missileHandlers;
            internal GraphicsDevice dev;
            /// <summary>
            /// One gamepad rumbler per player index. Rumblers are updated on running frames, paused
            /// on paused frames and by Kill, and reset by ResetField.
            /// </summary>
            internal XNAUtils.Rumble.GamePadRumble[] rumblers;
            internal Matrix projection;
            internal Render.PowerupColors powerup_colors;
            /// <summary>
            /// Entries start out null and are filled by SetShipEventGenerator; UpdateAndRender
            /// skips null entries.
            /// </summary>
            internal ApiTypes.IShipEventGenerator[] ship_event_gen;
            /// <summary>
            /// Entries start out null and are replaced with new sound players, one per player, on
            /// every ResetField.
            /// </summary>
            internal AsteroidSound.SoundPlayer[] asteroid_sounds;
            internal AsteroidSound.IExplosionRenderer[] asteroid_explosion_renderers;
            internal AsteroidSound.IExplosionRenderer[] missile_failed_expl_renderers;
            internal AsteroidSound.IExplosionRenderer[] missile_hit_renderers;
            internal AsteroidSound.IExplosionRenderer[] ship_hits_renderers;
            /// <summary>
            /// Per player, the four renderers in this order: asteroid explosion, missile failed,
            /// missile hit, ship hit. Drawing and per-frame updates go through this array, while
            /// the effect callbacks use the per-kind arrays above, which hold the same objects.
            /// </summary>
            internal AsteroidSound.IExplosionRenderer[][] all_renderers;
            internal System.Tuple<Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture[], int[], Microsoft.Xna.Framework.Graphics.VertexDeclaration, Microsoft.Xna.Framework.Graphics.BasicEffect> quad;
            /// <summary>
            /// Starts as a function that draws nothing, until SetSkybox installs a real skybox
            /// renderer.
            /// </summary>
            internal FSharpFunc<System.Tuple<Matrix, Matrix>, Microsoft.FSharp.Core.Unit> renderSkyBox;
            internal ApiTypes.ViewType[] view_types;
            internal ApiTypes.ScanMode[] scan_modes;
            internal FSharpFunc<Asteroid.AsteroidArrays, SpacePartitioning.Root> partition_stat;
            internal FSharpFunc<Asteroid.AsteroidArrays, SpacePartitioning.Root> partition_dyn;
            /// <summary>
            /// Effects raised during the physics step wait here as closures, newest at the head.
            /// UpdateAndRender runs them and clears the list once per call.
            /// </summary>
            internal FSharpRef<FSharpList<FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>>> queued_handlers;
            /// <summary>
            /// Collision schedules for asteroid-against-asteroid (dyn) and asteroid-against-static
            /// (sta) pairs. The physics thread reads them, ResetField rebuilds them and
            /// BreakAllAsteroids updates entries in them.
            /// </summary>
            internal Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap_dyn;
            internal Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> heap_sta;
            internal XNAUtils.JobQueueProcessor.Processor backgroundJobs;
            internal Score.DeathMatchScoring deathmatch_reporter;
            internal Score.CoopScoring coop_reporter;
            /// <summary>
            /// Step function built by mkUpdateFun on every ResetField, and null until then. The
            /// physics thread calls it with dt, the collision impulses and the old field.
            /// </summary>
            internal FSharpOption<FSharpFunc<float, FSharpFunc<FSharpList<Util.Pair<int, Vector3>>, FSharpFunc<Field.State, Field.State>>>> field_update_fun;
            /// <summary>
            /// The current snapshot, null until the first ResetField. It is volatile and may be
            /// written from a pool thread by ResetFieldAsync; readers copy it into a local once and
            /// work only on that copy.
            /// </summary>
            [Microsoft.FSharp.Core.VolatileField]
            internal FSharpOption<Field.State> field;
            /// <summary>
            /// Field size as a vector: Vector3.One until ResetField sets Size on all three axes.
            /// </summary>
            internal FSharpRef<Microsoft.Xna.Framework.Vector3> fieldSizeV;
            internal Ship.Properties[] ship_props;
            /// <summary>
            /// thread_run wakes the physics thread for one step, and thread_done tells
            /// UpdateAndRender that the step has finished. Each resets itself after releasing one
            /// waiter.
            /// </summary>
            internal System.Threading.AutoResetEvent thread_done;
            internal System.Threading.AutoResetEvent thread_run;
            /// <summary>
            /// Handoff to the physics thread: UpdateAndRender writes dt and the snapshot here and
            /// then signals thread_run, and the thread reads both after waking.
            /// </summary>
            [Microsoft.FSharp.Core.VolatileField]
            internal float dt_sent_to_thread;
            [Microsoft.FSharp.Core.VolatileField]
            internal Field.State field_sent_to_thread;
            /// <summary>
            /// Milliseconds the last physics step took, written by the thread and reported in
            /// FrameStats.
            /// </summary>
            internal FSharpRef<System.Int64> thread_time;
            /// <summary>
            /// Set by Kill so the physics loop ends at its next wake-up.
            /// </summary>
            internal FSharpRef<bool> thread_stop;
            internal Thread thread;
            /// <summary>
            /// The physics thread's result, copied into field by commitUpdatedField after the wait
            /// on thread_done.
            /// </summary>
            [Microsoft.FSharp.Core.VolatileField]
            internal Field.State updated_field;
            /// <summary>
            /// Running sum of the dt of every frame that had a field, paused frames included.
            /// </summary>
            internal float time;
            /// <summary>
            /// Per-player minimap zoom, cycling through 1, 2 and 4; the radar is drawn at 250 times
            /// this value.
            /// </summary>
            internal float[] minimap_zooms;
            internal API.MinimapType[] minimap_types;
            /// <summary>
            /// Flips every frame. With more than two ships it selects which group of viewports is
            /// redrawn this frame.
            /// </summary>
            internal bool render_flip;
            /// <summary>
            /// Copy of the whole back buffer from the end of the last frame. It is drawn first each
            /// frame, so viewports skipped this frame still show their previous image.
            /// </summary>
            internal Texture2D render_backup;
            internal SpriteBatch batch;        
          /// <summary>
          /// Builds every per-player resource, then starts the physics thread last, once every
          /// field it reads exists. The thread immediately waits for the first thread_run.
          /// </summary>
          public Api(ApiTypes.IReporter reporter, GraphicsDevice dev, Players players, ScoreReporter score_reporter, Models models, ApiTypes.SetProcAffinity setProcAffinity, ApiTypes.CollisionWarningHandler[] warningHandlers, ApiTypes.MissileWarningHandler[] missileHandlers, PowerupCaughtHandler powerupHandler)  {
            this.dev = dev;
            this.players = players;
            this.models = models;
            this.warningHandlers = warningHandlers;
            this.missileHandlers = missileHandlers;
            this.powerupHandler = powerupHandler;
            // A null array throws ArgumentNullException here, before any per-player resource is
            // built.
            var player_indexes = this.players.player_indexes;
            if (player_indexes == null) {
                throw new ArgumentNullException("array");
            }
            this.rumblers = new XNAUtils.Rumble.GamePadRumble[player_indexes.Length];
            for (int index = 0; index < player_indexes.Length; index++) {
              this.rumblers[index] = new XNAUtils.Rumble.GamePadRumble(player_indexes[index]);
            }
            float aspectRatio = this.dev.Viewport.AspectRatio;
            // All viewports share one projection. One player gets a 50 degree field of view at the
            // device's aspect ratio. Two players get 40 degrees at half that aspect ratio, which
            // fits a viewport half the screen's width at full height. Three or four players reuse
            // the one-player projection, and any other count throws.
            switch (this.players.num_players) {
              case 1:
                this.projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(50f), aspectRatio, 0.1f, 10000f);
                break;
              case 2:
                this.projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(40f), aspectRatio / 2f, 0.1f, 10000f);
                break;
              case 3:
              case 4:
                this.projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(50f), aspectRatio, 0.1f, 10000f);
                break;
              default:
                throw new Exception("Supposedly unreachable code");
            }
            // Copies the seven powerup colours into the renderer's own colour record, once per
            // Api.
            this.powerup_colors = new Render.PowerupColors(this.models.powerup_colors.FullShield, this.models.powerup_colors.FastCoolDown, this.models.powerup_colors.FastFireball, this.models.powerup_colors.MultipleFire, this.models.powerup_colors.LargeFireball, this.models.powerup_colors.Laser, this.models.powerup_colors.Missiles);
            // Both arrays start with null entries, filled later by SetShipEventGenerator and
            // ResetField respectively.
            this.ship_event_gen = ArrayModule.ZeroCreate<ApiTypes.IShipEventGenerator>(this.players.num_players);
            this.asteroid_sounds = ArrayModule.ZeroCreate<AsteroidSound.SoundPlayer>(this.players.num_players);
            var viewports = this.players.viewports;
            if (viewports == null) {
                throw new ArgumentNullException("array");
            }
            // Creates one renderer of each kind per viewport, each bound to its viewport. They
            // read dev and models, which is why those two are assigned first.
            this.asteroid_explosion_renderers = new AsteroidSound.IExplosionRenderer[viewports.Length];
            for (int index = 0; index < viewports.Length; index++) {
              this.asteroid_explosion_renderers[index] = API.newAsteroidExplosionRenderer(this, viewports[index]);
            }
            this.missile_failed_expl_renderers = new AsteroidSound.IExplosionRenderer[viewports.Length];
            for (int index = 0; index < viewports.Length; index++) {
              this.missile_failed_expl_renderers[index] = API.newMissileFailedRenderer(this, viewports[index]);
            }
            this.missile_hit_renderers = new AsteroidSound.IExplosionRenderer[viewports.Length];
            for (int index = 0; index < viewports.Length; index++) {
              this.missile_hit_renderers[index] = API.newMissileHitRenderer(this, viewports[index]);
            }
            this.ship_hits_renderers = new AsteroidSound.IExplosionRenderer[viewports.Length];
            for (int index = 0; index < viewports.Length; index++) {
              this.ship_hits_renderers[index] = API.newShipHitRenderer(this, viewports[index]);
            }
            // Regroups the four per-kind arrays by player. OfSeq consumes the iterator right away,
            // so all four arrays must already be filled at this point.
            this.all_renderers = ArrayModule.OfSeq<AsteroidSound.IExplosionRenderer[]>(rendererSets());
            this.quad = Quad.newQuad(this.dev);
            this.renderSkyBox = FSharpFunc<System.Tuple<Matrix, Matrix>, Microsoft.FSharp.Core.Unit>.FromConverter(views => null);
            // Every player starts with ViewType.Hood and ScanMode.Normal.
            this.view_types = ArrayModule.Create<ApiTypes.ViewType>(this.players.num_players, ApiTypes.ViewType.Hood);
            this.scan_modes = ArrayModule.Create<ApiTypes.ScanMode>(this.players.num_players, ApiTypes.ScanMode.Normal);
            this.partition_stat = Asteroid.mk_partition(1, 24);
            this.partition_dyn = Asteroid.mk_partition(13, 24);
            this.queued_handlers = new FSharpRef<FSharpList<FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>>>(FSharpList<FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>>.Empty);
            // Both heaps start empty, with room for 256 entries each.
            this.heap_dyn = new Talvafen.Heap.HeapData<Asteroid.CollisionMilestone>(ArrayModule.ZeroCreate<Asteroid.CollisionMilestone>(256), 0);
            this.heap_sta = new Talvafen.Heap.HeapData<Asteroid.CollisionMilestone>(ArrayModule.ZeroCreate<Asteroid.CollisionMilestone>(256), 0);
            // The step function hands jobs to this processor through breakInBackground. It is
            // built with a start function that applies affinity setting 4.
            this.backgroundJobs = new XNAUtils.JobQueueProcessor.Processor(FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>.FromConverter(unitVar => {
              setProcAffinity.Invoke(4);
              return null;
            }));
            // Only the chosen mode gets a real scorer; the other slot holds that mode's no-op
            // scorer. Any reporter that is not a Deathmatch takes the Coop branch.
            System.Tuple<Score.CoopScoring, Score.DeathMatchScoring> reporters;
            if (score_reporter is API.ScoreReporter.Deathmatch) {
              reporters = new System.Tuple<Score.CoopScoring, Score.DeathMatchScoring>(Score.NopCoopScoring, ((ScoreReporter.Deathmatch)score_reporter).item);
            }
            else {
              reporters = new System.Tuple<Score.CoopScoring, Score.DeathMatchScoring>(((ScoreReporter.Coop)score_reporter).item, Score.NopDeathMatchScoring);
            }
            this.deathmatch_reporter = reporters.Item2;
            this.coop_reporter = reporters.Item1;
            // There is no field and no step function yet; ResetField creates both.
            this.field_update_fun = null;
            this.field = null;
            this.fieldSizeV = new FSharpRef<Microsoft.Xna.Framework.Vector3>(Microsoft.Xna.Framework.Vector3.One);
            var player_ship_props = this.players.ship_props;
            if (player_ship_props == null) {
                throw new ArgumentNullException("array");
            }
            this.ship_props = new Ship.Properties[player_ship_props.Length];
            for (int index = 0; index < player_ship_props.Length; index++) {
              this.ship_props[index] = API.toShipProperties(player_ship_props[index]);
            }
            // Neither event starts signalled, so the physics thread blocks until the first frame
            // with a field and dt above 0.
            this.thread_done = new AutoResetEvent(false);
            this.thread_run = new AutoResetEvent(false);
            this.dt_sent_to_thread = 0f;
            this.field_sent_to_thread = default(Field.State);
            this.thread_time = new FSharpRef<System.Int64>(0L);
            this.thread_stop = new FSharpRef<bool>(false);
            this.thread = default(Thread);
            this.updated_field = default(Field.State);
            this.time = 0f;
            // Sized from ship_props; every minimap starts at zoom 1 showing Powerups.
            this.minimap_zooms = ArrayModule.Create<float>(this.ship_props.Length, 1f);
            this.minimap_types = ArrayModule.Create<API.MinimapType>(this.ship_props.Length, API.MinimapType.Powerups);
            this.render_flip = false;
            var presentationParameters = this.dev.PresentationParameters;
            // The backup texture matches the back buffer's width, height and colour format,
            // because backupRender copies the whole buffer into it.
            this.render_backup = new Texture2D(this.dev, presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight, false, SurfaceFormat.Color);
            this.batch = new SpriteBatch(this.dev);
            // Started after every field above is set, so the thread only ever reads a fully built
            // Api.
            this.thread = new Thread(new ThreadStart(new API.PhysicsThread(this, setProcAffinity).Invoke));
            this.thread.Start();
          }
          /// <summary>
          /// Yields one four-element renderer array per player. It is lazy, but the constructor
          /// turns it into all_renderers straight away.
          /// </summary>
          IEnumerable<AsteroidSound.IExplosionRenderer[]> rendererSets() {
            for (int i = 0; i <= this.players.num_players - 1; i++) {
              yield return new AsteroidSound.IExplosionRenderer[] { this.asteroid_explosion_renderers[i], this.missile_failed_expl_renderers[i], this.missile_hit_renderers[i], this.ship_hits_renderers[i] };
            }
          }
          /// <summary>
          /// Attaches a generator for ship idx. From the next UpdateAndRender on, fireShipEvents
          /// feeds it every frame.
          /// </summary>
          public void SetShipEventGenerator(int idx, ApiTypes.IShipEventGenerator gen) {
            this.ship_event_gen[idx] = gen;
          }
          public Microsoft.Xna.Framework.Matrix Projection { get { return this.projection; } }
          /// <summary>
          /// View matrix for player idx from the current snapshot, or Identity before the first
          /// field. The camera stays at the origin, looking along the ship's direction with the
          /// ship's up vector, and a Shaking camera state multiplies its shake matrix in front.
          /// </summary>
          public Microsoft.Xna.Framework.Matrix GetView(int idx) {
            var current = this.field;
            if (current == null) {
              return Microsoft.Xna.Framework.Matrix.Identity;
            }
            var f = current.Value;
            var camState = f.cameras[idx];
            Matrix shake;
            if (camState is Camera.CameraState.Shaking) {
              shake = ((Camera.CameraState.Shaking)camState).item1;
            }
            else {
              shake = Microsoft.Xna.Framework.Matrix.Identity;
            }
            return shake * (Microsoft.Xna.Framework.Matrix.CreateLookAt(Microsoft.Xna.Framework.Vector3.Zero, f.ships[idx].direction, f.ships[idx].up));
          }
          public Microsoft.Xna.Framework.Graphics.Viewport GetViewport(int idx) {
            return this.players.viewports[idx];
          }
          public Microsoft.Xna.Framework.Vector3 FieldSizeVector {
            get {
              return this.fieldSizeV.contents;
            }
          }
          /// <summary>
          /// Draws missile markers in two passes with the same viewport and view. The first pass
          /// covers the free missiles in f.missiles; the second covers missiles other ships have
          /// fired at this ship. Does nothing before the first field.
          /// </summary>
          public void RenderMissileHUD(int ship, Microsoft.Xna.Framework.Graphics.SpriteBatch batch, Microsoft.Xna.Framework.Graphics.Texture2D sprite) {
            var current = this.field;
            if (current == null) {
              return;
            }
            var f = current.Value;
            var view = GetView(ship);
            var viewport = this.players.viewports[ship];
            Render.renderMissileHUD(batch, sprite, f.field_size * Microsoft.Xna.Framework.Vector3.One, viewport, view, this.projection, f.missiles, f.ships[ship].physx.pos);
            // Pairs each ship's optional missile with that ship by index. A missile is kept only
            // if it exists and its owner's trigger is Fired with this player as target. For
            // example, if ship 2 fired at ship 0 and ship 1 fired at ship 2, player 0's second
            // pass shows only ship 2's missile.
            Missile.State[] missiles = ArrayModule.Choose<FSharpOption<Missile.State>, Missile.State>(
              FSharpFunc<FSharpOption<Missile.State>, FSharpOption<Missile.State>>.FromConverter(x => x),
              ArrayModule.Map2<FSharpOption<Missile.State>, Ship.State, FSharpOption<Missile.State>>(
                FSharpFunc<FSharpOption<Missile.State>, FSharpFunc<Ship.State, FSharpOption<Missile.State>>>.FromConverter(maybeMissile =>
                  FSharpFunc<Ship.State, FSharpOption<Missile.State>>.FromConverter(enemy => {
                    var fired = enemy.missile_trigger as Ship.MissileTriggerState.Fired;
                    if (maybeMissile != null && fired != null && fired.item == ship) {
                      return maybeMissile;
                    }
                    return null;
                  })),
                f.ship_missiles, f.ships));
            Render.renderMissileHUD(batch, sprite, f.field_size * Microsoft.Xna.Framework.Vector3.One, viewport, view, this.projection, missiles, f.ships[ship].physx.pos);
          }
          /// <summary>
          /// One frame: it starts a physics step on the current snapshot and renders that snapshot
          /// while the step runs. It then updates warnings, effects and scan progress, waits for
          /// the step, publishes its result and runs the effects it queued. The returned stats are
          /// physics time, render submission time and total time, in milliseconds. With no field
          /// only the queued handlers run; with dt 0 or below the physics thread is not woken and
          /// the snapshot is unchanged.
          /// </summary>
          public ApiTypes.FrameStats UpdateAndRender(float dt, Microsoft.Xna.Framework.Graphics.SpriteBatch batch) {
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            System.Int64 frame_render;
            // A single read of the volatile field; everything below uses this snapshot even if
            // another thread publishes a new one meanwhile.
            var current = this.field;
            if (current != null) {
              var new_field = current.Value;
              this.time = this.time + dt;
              // dt and the snapshot must be written before thread_run is set, so the woken thread
              // reads this frame's values.
              this.dt_sent_to_thread = dt;
              this.field_sent_to_thread = new_field;
              // Only frames with positive dt run physics. The wait on thread_done near the end
              // uses the same test, so every Set here is paired with exactly one wait.
              if (dt > 0f) {
                this.thread_run.Set();
                foreach (var rumbler in this.rumblers) {
                  rumbler.Update(dt);
                  rumbler.Render();
                }
              }
              else {
                // While paused, rumble is stopped instead of being updated.
                foreach (var rumbler in this.rumblers) {
                  rumbler.Pause();
                }
              }
              System.Int64 elapsed_render = 0;
              Microsoft.Xna.Framework.Graphics.Viewport old_viewport = dev.Viewport;
              Stopwatch sw_submit = new Stopwatch();
              sw_submit.Start();
              // Paints last frame's full image first, so viewports that are not redrawn this frame
              // keep their old content.
              this.restorePreviousBuffer();
              this.render_flip = !this.render_flip;
              for (int i = 0; i < new_field.ships.Length; i++) {
                bool render_this;
                // With two ships or fewer, every viewport is drawn each frame. With more,
                // render_flip alternates: when true only ships 0 and 1 are drawn, when false only
                // ships 2 and up, so each viewport is refreshed every second frame.
                if (!(new_field.ships.Length > 2)) {
                  render_this = true;
                }
                else {
                  render_this = this.render_flip == (i < 2);
                }
                if (render_this) {
                  var camState = new_field.cameras[i];
                  Microsoft.Xna.Framework.Matrix shake;
                  if (camState is Camera.CameraState.Shaking) {
                    shake = ((Camera.CameraState.Shaking)camState).item1;
                  }
                  else {
                    shake = Microsoft.Xna.Framework.Matrix.Identity;
                  }
                  // The same view GetView computes, built from this frame's snapshot instead of
                  // reading field again.
                  Microsoft.Xna.Framework.Matrix view = shake * (Microsoft.Xna.Framework.Matrix.CreateLookAt(Microsoft.Xna.Framework.Vector3.Zero, new_field.ships[i].direction, new_field.ships[i].up));
                  dev.Viewport = this.players.viewports[i];
                  // Drawn in layers: skybox, field, scan gradient and explosion particles, then
                  // either the minimap or the cockpit on top.
                  renderSkyBox.Invoke(new System.Tuple<Microsoft.Xna.Framework.Matrix, Microsoft.Xna.Framework.Matrix>(view, this.projection));
                  var q = this.quad;
                  Render.renderField(dev, q.Item1, q.Item2, q.Item3, q.Item4, this.models.fireball_texture, this.models.marker_texture, this.models.asteroid_model_lods, this.models.asteroid_textures, this.models.missile_model, this.models.powerup_model, this.models.ship_models, this.powerup_colors, this.projection, new_field, i, this.scan_modes[i]);
                  Render.renderScanGradient(dev.Viewport, batch, this.models.scan_texture, this.scan_modes[i]);
                  var renderers = this.all_renderers[i];
                  for (int index = 0; index < renderers.Length; index++) {
                    renderers[index].Draw(this.projection, Microsoft.Xna.Framework.Vector3.One * new_field.field_size);
                  }
                  // View type tag 0 draws a minimap. Any other view type draws the cockpit model
                  // instead, after setting opaque blending and default depth testing.
                  if (view_types[i].Tag == 0) {
                    // Zoom 1, 2 or 4 gives a radar size of 250, 500 or 1000.
                    float radarSize = 250f * minimap_zooms[i];
                    API.MinimapType type = this.minimap_types[i];
                    // Tag 2 is Tactical and tag 0 is MovingAsteroids; Powerups falls to the
                    // default branch.
                    switch (type.Tag) {
                      case 2:
                        RadarRenderer.renderTactical(batch, dev.Viewport, this.models.radar_texture, this.models.spot_texture, this.models.radar_font, radarSize, new_field, i);
                        break;
                      case 0:
                        RadarRenderer.renderAsteroids(batch, dev.Viewport, this.models.radar_texture, this.models.spot_texture, this.models.radar_font, radarSize, new_field, i);
                        break;
                      default:
                        RadarRenderer.renderPowerups(this.powerup_colors, batch, dev.Viewport, this.models.radar_texture, this.models.spot_texture, this.models.radar_font, radarSize, new_field, i);
                        break;
                    }
                  }
                  else {
                    dev.BlendState = BlendState.Opaque;
                    dev.DepthStencilState = DepthStencilState.Default;
                    Render.renderCockpit(view, this.projection, shake, this.models.cockpit_model);
                  }
                  // Resets blending, depth state and viewport after each player, so the next
                  // player and backupRender start from the same device state.
                  dev.BlendState = BlendState.Opaque;
                  dev.DepthStencilState = DepthStencilState.Default;
                  dev.Viewport = old_viewport;
                }
              }
              // Copies the finished frame, including the viewports kept from the previous frame,
              // for restorePreviousBuffer to paint next frame.
              this.backupRender();
              elapsed_render = elapsed_render + sw_submit.ElapsedMilliseconds;
              for (int i = 0; i < new_field.ships.Length; i++) {
                var gen = this.ship_event_gen[i];
                // Null generators, the default until SetShipEventGenerator is called, are skipped.
                if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<ApiTypes.IShipEventGenerator>(gen, default(ApiTypes.IShipEventGenerator))) {
                  API.fireShipEvents(dt, new_field, i, gen);
                }
              }
              for (int i = 0; i < new_field.ships.Length; i++) {
                Ship.State ship = new_field.ships[i];
                // Collision warnings are refreshed only for live ships on running frames. The
                // look-ahead sphere's radius is the ship's radius plus the distance the ship
                // covers in avoidanceParams.time_span: radius 5 at speed 20 with a span of 2 gives
                // 45. A dead ship's warning is cleared, and a live ship on a paused frame keeps
                // its last warning.
                if (ship.health >= 0f && dt > 0f) {
                  BoundingSphere aroundSphere = new Microsoft.Xna.Framework.BoundingSphere(ship.physx.pos, ship.props.radius + ship.physx.speed.Length() * ShipAutoPilot.avoidanceParams.time_span);
                  var aroundShip = Asteroid.getBoundingSpheresInSphere(new_field.static_asts, new_field.static_asts_part, aroundSphere);
                  // Only static asteroids inside that sphere are checked. A non-empty result from
                  // Steering.avoidAsteroids turns the warning on.
                  var collisions = Asteroids.Ai.Steering.avoidAsteroids(ShipAutoPilot.avoidanceParams, ship, aroundShip.ToArray());
                  if (collisions.IsEmpty) {
                    this.warningHandlers[i].Invoke(false);
                  }
                  else {
                    this.warningHandlers[i].Invoke(true);
                  }
                }
                else if (ship.health < 0f) {
                  this.warningHandlers[i].Invoke(false);
                }
                // For a live ship, missile warnings consider both the free missiles and the
                // missiles other ships aim at it, and report the smallest distance. When there are
                // none, the handler is not called that frame.
                if (ship.health >= 0f) {
                  Microsoft.Xna.Framework.Vector3 fieldSize = new_field.field_size * Microsoft.Xna.Framework.Vector3.One;
                  var others = ArrayModule.Concat<Missile.State>(FSharpList<Missile.State[]>.Cons(new_field.missiles, FSharpList<Missile.State[]>.Cons(Field.getThreateningMissiles(i, new_field.ship_missiles, new_field.ships), FSharpList<Missile.State[]>.Empty)));
                  if (others.Length > 0) {
                    float minDist = API.calcDist(ship, fieldSize, others[0]);
                    for (int index = 1; index < others.Length; index++) {
                      var dist = API.calcDist(ship, fieldSize, others[index]);
                      if (dist < minDist) {
                        minDist = dist;
                      }
                    }
                    this.missileHandlers[i].Invoke(dt, minDist);
                  }
                }
                // Every renderer follows its ship and ages its particles every frame, even when
                // its viewport is not redrawn, so particle lifetimes do not depend on the
                // render_flip alternation.
                var renderers = this.all_renderers[i];
                for (int index = 0; index < renderers.Length; index++) {
                  renderers[index].SetShip(ship.physx.pos, ship.direction, ship.up, ship.physx.speed);
                }
                for (int index = 0; index < renderers.Length; index++) {
                  ((ApiTypes.IUpdatable)renderers[index]).Update(dt);
                }
                // The player's sound player receives the same ship pose and speed as the
                // renderers.
                this.asteroid_sounds[i].SetShip(ship.physx.pos, ship.direction, ship.up, ship.physx.speed);
                // Advances this ship's scan, wrapping to 0 once past 1, so every scan advances by dt
                // each frame.
                var scanning = this.scan_modes[i] as ApiTypes.ScanMode.Scanning;
                if (scanning != null) {
                  var progress = scanning.item + dt;
                  // For example, a progress of 0.95 plus dt 0.1 gives 1.05, which wraps to 0
                  // rather than 0.05.
                  this.scan_modes[i] = ApiTypes.ScanMode.NewScanning(progress > 1f ? 0f : progress);
                }
              }
              if (dt > 0f) {
                // Blocks until the step started above has finished, then replaces field with that
                // step's result.
                this.thread_done.WaitOne();
                this.commitUpdatedField();
              }
              frame_render = elapsed_render;
            }
            else {
              frame_render = 0L;
            }
            // Runs the effects queued during the step on this thread, after the commit. The list
            // has the newest handler at its head, so handlers run newest first; the list is then
            // emptied.
            foreach (var handler in this.queued_handlers.contents) {
              handler.Invoke(null);
            }
            this.queued_handlers.contents = FSharpList<FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>>.Empty;
            // thread_time is this frame's step time when physics ran, and keeps the previous value
            // on paused frames.
            return new ApiTypes.FrameStats(this.thread_time.contents, frame_render, sw.ElapsedMilliseconds);
          }
          /// <summary>
          /// Reads field.Value directly, so it needs a field from ResetField; unlike GetShockLevel,
          /// it has no default.
          /// </summary>
          public float GetShipHealth(int idx) {
            return this.field.Value.ships[idx].health;
          }
          /// <summary>
          /// Dead here means health 0 or below.
          /// </summary>
          public bool GetShipIsDead(int idx) {
            return this.field.Value.ships[idx].health <= 0f;
          }
          /// <summary>
          /// Returns 0 before the first field.
          /// </summary>
          public float GetShockLevel(int idx) {
            var current = this.field;
            if (current != null) {
              return current.Value.shock_levels[idx];
            }
            else {
              return 0f;
            }
          }
          /// <summary>
          /// Each control call in this group goes through sendCtrl, which replaces the snapshot;
          /// before the first field they do nothing.
          /// </summary>
          public void ShipPullTurn(int idx, float x, float y) {
            this.sendCtrl(idx, Ship.Control.NewPullTurn(x, y));
          }
          public void ShipRollRight(int idx, float x) {
            this.sendCtrl(idx, Ship.Control.NewRoll(x));
          }
          public void ShipForward(int idx, float x) {
            this.sendCtrl(idx, Ship.Control.NewForward(x));
          }
          public void ShipRight(int idx, float x) {
            this.sendCtrl(idx, Ship.Control.NewRight(x));
          }
          public void ShipUp(int idx, float x) {
            this.sendCtrl(idx, Ship.Control.NewUp(x));
          }
          public void Shoot(int idx, bool x) {
            this.sendCtrl(idx, Ship.Control.NewShoot(x));
          }
          public void ShootMissile(int idx, bool x) {
            this.sendCtrl(idx, Ship.Control.NewShootMissile(x));
          }
          /// <summary>
          /// Returns 0 before the first field.
          /// </summary>
          public int GetShipNumMissiles(int idx) {
            var current = this.field;
            if (current == null) {
              return 0;
            }
            return current.Value.ships[idx].missile_ammo;
          }
          /// <summary>
          /// Returns the target of ship idx's missile trigger: the target of a Fired trigger, or
          /// the first value of an Acquiring one. Any other trigger state, a target of -1, or a
          /// missing field gives None.
          /// </summary>
          public FSharpOption<Ship.State> TryGetShipTarget(int idx) {
            var current = this.field;
            if (current == null) {
              return null;
            }
            var f = current.Value;
            var state = f.ships[idx].missile_trigger;
            var fired = state as Ship.MissileTriggerState.Fired;
            var acquiring = state as Ship.MissileTriggerState.Acquiring;
            int target;
            if (fired != null) {
              target = fired.item;
            }
            else if (acquiring != null) {
              target = acquiring.item1;
            }
            else {
              return null;
            }
            if (target == -1) {
              return null;
            }
            return FSharpOption<Ship.State>.Some(f.ships[target]);
          }
          /// <summary>
          /// Screen offset for the lock-on marker, measured from the viewport's top-left and scaled
          /// by lock progress. Progress is 1 when Fired, 1 minus the remaining countdown while
          /// Acquiring, and otherwise the result is null. For a target projected 400 right and 300
          /// down from the viewport corner with 0.25 left, progress is 0.75 and the offset is (300,
          /// 225), so the marker slides from the corner toward the target as the lock completes.
          /// </summary>
          public Nullable<Vector2> GetShipAcquisition(int idx) {
            var current = this.field;
            FSharpOption<Microsoft.Xna.Framework.Vector2> marker;
            if (current == null) {
              marker = null;
            }
            else {
              var f = current.Value;
              var state = f.ships[idx].missile_trigger;
              var fired = state as Ship.MissileTriggerState.Fired;
              var acquiring = state as Ship.MissileTriggerState.Acquiring;
              Vector3 target;
              float progress;
              if (fired != null) {
                target = f.ships[fired.item].physx.pos;
                progress = 1f;
              }
              else if (acquiring != null) {
                target = f.ships[acquiring.item1].physx.pos;
                progress = 1f - (acquiring.item2 / 1f);
              }
              else {
                target = Vector3.Zero;
                progress = 0f;
              }
              if (progress > 0f) {
                Viewport viewport = this.players.viewports[idx];
                Matrix view = GetView(idx);
                Vector3 fieldSize = f.field_size * Vector3.One;
                // Works in the same ship-centred frame as GetView: the target's offset from the
                // ship is passed through WarpCoord.warp with the field size and then projected
                // from the camera at the origin.
                Vector3 relative = WarpCoord.warp(fieldSize, target - f.ships[idx].physx.pos);
                Vector3 screen = viewport.Project(relative, this.projection, view, Matrix.Identity);
                // Subtracting viewport.X and viewport.Y turns screen coordinates into viewport
                // coordinates before the progress scaling.
                marker = FSharpOption<Vector2>.Some(progress * new Vector2(screen.X - viewport.X, screen.Y - viewport.Y));
              }
              else {
                marker = null;
              }
            }
            return Util.toNullable<Vector2>(marker);
          }
          /// <summary>
          /// Lets ShipAutoPilot choose controls for ship idx from the current ships, powerups and
          /// static asteroids. Every control it issues goes through sendCtrl, so each one produces
          /// a new snapshot.
          /// </summary>
          public void AutoPilot(int idx) {
            var current = this.field;
            if (current == null) {
              return;
            }
            var f = current.Value;
            Vector3 size = new Vector3(f.field_size, f.field_size, f.field_size);
            ShipAutoPilot.autoPilot(FSharpFunc<Ship.Control, Microsoft.FSharp.Core.Unit>.FromConverter(ctrl => {
              this.sendCtrl(idx, ctrl);
              return null;
            }), size, f.ships[idx], f.powerups, f.static_asts, f.static_asts_part);
          }
          /// <summary>
          /// Applies ShipAutoPilot.applyBrakes to one ship. The ships array is copied rather than
          /// written in place, so the previous snapshot, which field_sent_to_thread may still hold,
          /// keeps its ships unchanged.
          /// </summary>
          public void ShipBrake(int idx) {
            var current = this.field;
            if (current == null) {
              return;
            }
            var f = current.Value;
            Ship.State[] new_ships = ArrayModule.Copy<Ship.State>(f.ships);
            new_ships[idx] = ShipAutoPilot.applyBrakes(new_ships[idx]);
            this.field = FSharpOption<Field.State>.Some(new Field.State(f.asteroids, f.asts_part, f.static_asts, f.static_asts_part, new_ships, f.ship_missiles, f.fireballs, f.powerups, f.missiles, f.missile_countdown, f.missile_period, f.collision_response, f.field_size, f.cameras, f.shock_levels, f.total_time));
          }
          /// <summary>
          /// Doubles the zoom and wraps anything past 4 back to 1: 1, 2, 4, 1.
          /// </summary>
          public void MinimapZoomOut(int idx) {
            minimap_zooms[idx] = minimap_zooms[idx] * 2;
            if (minimap_zooms[idx] > 4) {
              minimap_zooms[idx] = 1;
            }
          }
          /// <summary>
          /// Halves the zoom and wraps anything below 1 to 4: 4, 2, 1, 4.
          /// </summary>
          public void MinimapZoomIn(int idx) {
            minimap_zooms[idx] = minimap_zooms[idx] / 2;
            if (minimap_zooms[idx] < 1) {
              minimap_zooms[idx] = 4;
            }
          }
          /// <summary>
          /// Adds missiles through Field.createMissiles with a timer starting at 0. Every other
          /// part of the snapshot is kept as it is.
          /// </summary>
          public void Firemissile() {
            var current = this.field;
            if (current == null) {
              return;
            }
            var f = current.Value;
            var missiles = Field.createMissiles(f.field_size, f.missiles, Util.Timer.NewTimer(0f));
            this.field = FSharpOption<Field.State>.Some(new Field.State(f.asteroids, f.asts_part, f.static_asts, f.static_asts_part, f.ships, f.ship_missiles, f.fireballs, f.powerups, missiles, f.missile_countdown, f.missile_period, f.collision_response, f.field_size, f.cameras, f.shock_levels, f.total_time));
          }
          /// <summary>
          /// Stops rumble, then ends the physics thread: the stop flag is set before thread_run so
          /// that the woken thread exits instead of stepping, and Join waits for it to finish.
          /// Background jobs are stopped last and waited for. A later UpdateAndRender with dt above
          /// 0 would wait on thread_done forever, since no thread is left to set it.
          /// </summary>
          public void Kill() {
            foreach (var rumbler in this.rumblers) {
              rumbler.Pause();
            }
            this.thread_stop.contents = true;
            this.thread_run.Set();
            this.thread.Join();
            this.backgroundJobs.KillAndWait();
          }
          /// <summary>
          /// Cycles MovingAsteroids, then Tactical, then Powerups, then back. Players start on
          /// Powerups, so their first switch shows MovingAsteroids.
          /// </summary>
          public void SwitchMinimap(int idx) {
            var t = this.minimap_types[idx];
            API.MinimapType next;
            switch (t.Tag) {
              case 0:
                next = API.MinimapType.Tactical;
                break;
              case 2:
                next = API.MinimapType.Powerups;
                break;
              default:
                next = API.MinimapType.MovingAsteroids;
                break;
            }
            this.minimap_types[idx] = next;
          }
          /// <summary>
          /// Sums asteroidCount over every slot's rank with overflow checking; ranks [2, -1, 0]
          /// give 73 + 0 + 1 = 74. Returns 0 before the first field.
          /// </summary>
          public int NumDynamicAsteroids {
            get {
              var current = this.field;
              if (current == null) {
                return 0;
              }
              int[] ranks = current.Value.asteroids.rank;
              if (ranks == null) {
                throw new ArgumentNullException("array");
              }
              int n = 0;
              for (int index = 0; index < ranks.Length; index++) {
                n = checked(n + API.asteroidCount(ranks[index]));
              }
              return n;
            }
          }
          /// <summary>
          /// Builds a new field and makes it current, in a fixed order. The step function is
          /// installed first, then the heaps are rebuilt and the sound players replaced, and field
          /// is published last, because UpdateAndRender starts physics as soon as it sees a field.
          /// </summary>
          public void ResetField(ApiTypes.FieldProperties field_props, int rank, Powerup.Setup powerup_setup, ApiTypes.AsteroidProperties ast_props, ApiTypes.AsteroidProperties static_props, int num_slots, bool preserve_health, float initial_health) {
            Asteroid.Properties asteroid_props = this.mkAsteroidProps(ast_props);
            Asteroid.Properties static_ast_props = this.mkAsteroidProps(static_props);
            var current = this.field;
            float[] healths;
            // Decides the health to carry over. With preserve_health set and a field present, each
            // ship keeps its current health, so healths [2.5, -1] keep the second ship dead.
            // Otherwise every ship gets initial_health.
            if (preserve_health && current != null) {
              var ships = current.Value.ships;
              if (ships == null) {
                throw new ArgumentNullException("array");
              }
              healths = new float[ships.Length];
              for (int index = 0; index < ships.Length; index++) {
                healths[index] = ships[index].health;
              }
            }
            else {
              var props = this.ship_props;
              if (props == null) {
                throw new ArgumentNullException("array");
              }
              healths = new float[props.Length];
              for (int index = 0; index < props.Length; index++) {
                healths[index] = initial_health;
              }
            }
            this.field_update_fun = FSharpOption<FSharpFunc<float, FSharpFunc<FSharpList<Util.Pair<int, Vector3>>, FSharpFunc<Field.State, Field.State>>>>.Some(this.mkUpdateFun(field_props, powerup_setup));
            // reset_health is passed to Field.newField, but the healths computed above overwrite
            // every new ship's health either way.
            bool reset_health = preserve_health == false;
            // The asteroid count passed on is capped at num_slots: asking for 40 asteroids with 32
            // slots passes 32.
            var f = Field.newField(this.partition_stat, this.partition_dyn, field_props.Size, field_props.MaxAsteroidSpeed, field_props.CollisionResponse, asteroid_props, Math.Min(field_props.NumAsteroids, num_slots), num_slots, rank, this.models.asteroid_model_lods.Length, static_ast_props, field_props.NumStaticAsteroids, this.models.asteroid_model_lods.Length, this.ship_props, powerup_setup, reset_health, field_props.MissilePeriod);
            var with_health = FSharpFunc<float, FSharpFunc<Ship.State, Ship.State>>.FromConverter(h =>
              FSharpFunc<Ship.State, Ship.State>.FromConverter(s =>
                new Ship.State(s.props, s.physx, s.jet_forward, s.jet_right, s.jet_up, s.pulling, s.rolling, s.turning, s.direction, s.up, s.right, s.shooting, s.laser_on, s.shooting_cooldown, h, s.fast_fireballs_ammo, s.fast_cooldown_ammo, s.multiple_fire_ammo, s.large_fire_ammo, s.missile_ammo, s.missile_trigger, s.fire_depressed, s.laser_time, s.afterburner)));
            // Map2 pairs the healths with the new ships by index and throws if the two lengths
            // differ.
            Field.State new_field = new Field.State(f.asteroids, f.asts_part, f.static_asts, f.static_asts_part, ArrayModule.Map2<float, Ship.State, Ship.State>(with_health, healths, f.ships), f.ship_missiles, f.fireballs, f.powerups, f.missiles, f.missile_countdown, f.missile_period, f.collision_response, f.field_size, f.cameras, f.shock_levels, f.total_time);
            // Both heaps are emptied and then refilled from the new field at time 0. The two jobs
            // run in parallel, and each one touches only its own heap.
            this.heap_dyn.count = 0;
            this.heap_sta.count = 0;
            FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>[] heap_updates = new FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>[2];
            heap_updates[0] = FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>.FromConverter(unitVar => {
              Asteroid.updateSelfCollisionHeap(this.heap_dyn, new_field.asteroids, 0f);
              return null;
            });
            heap_updates[1] = FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>.FromConverter(unitVar => {
              Asteroid.updateCrossCollisionHeap(this.heap_sta, new_field.asteroids, new_field.static_asts, 0f);
              return null;
            });
            Util.run_parallel(heap_updates);
            this.fieldSizeV.contents = field_props.Size * Microsoft.Xna.Framework.Vector3.One;
            for (int index = 0; index <= this.players.num_players - 1; index++) {
              // Each player gets a fresh sound player for the new field size. The effect callbacks
              // read asteroid_sounds when they run, so they pick up these new players.
              this.asteroid_sounds[index] = new AsteroidSound.SoundPlayer(this.models.sound_bank, this.models.wave_bank, field_props.Size);
            }
            foreach (var rumbler in this.rumblers) {
              rumbler.Reset();
            }
            this.field = FSharpOption<Field.State>.Some(new_field);
          }
          /// <summary>
          /// Queues ResetField on the thread pool and returns whether it was queued. doneCallback
          /// runs on that pool thread after ResetField returns, and is not called if ResetField
          /// throws.
          /// </summary>
          public bool ResetFieldAsync(ApiTypes.FieldProperties field_props, int rank, Powerup.Setup powerup_setup, ApiTypes.AsteroidProperties ast_props, ApiTypes.AsteroidProperties static_props, int num_slots, bool preserve_health, float initial_health, System.Action doneCallback) {
            return ThreadPool.QueueUserWorkItem(new WaitCallback(state => {
              this.ResetField(field_props, rank, powerup_setup, ast_props, static_props, num_slots, preserve_health, initial_health);
              doneCallback.Invoke();
            }));
          }
          /// <summary>
          /// Breaks every occupied dynamic slot (rank 0 or above) at once. For each id that
          /// Asteroid.breakAsteroids returns, the slot's position, speed and radius are read after
          /// breaking and used to update that slot in both collision heaps at the field's current
          /// total_time. The snapshot itself is not replaced here.
          /// </summary>
          public void BreakAllAsteroids() {
            var current = this.field;
            if (current == null) {
              return;
            }
            var f = current.Value;
            int[] ranks = f.asteroids.rank;
            if (ranks == null) {
              throw new ArgumentNullException("array");
            }
            var ids = new List<int>();
            for (int index = 0; index < ranks.Length; index++) {
              if (ranks[index] >= 0) {
                ids.Add(index);
              }
            }
            foreach (int id in Asteroid.breakAsteroids(ids.ToArray(), f.asteroids)) {
              Vector3 pos = f.asteroids.pos[id];
              Vector3 speed = f.asteroids.speed[id];
              float radius = f.asteroids.radius[id];
              FSharpFunc<float, float>.InvokeFast<Microsoft.FSharp.Core.Unit>(FSharpFunc<Talvafen.Heap.HeapData<Asteroid.CollisionMilestone>, Asteroid.AsteroidArrays>.InvokeFast<int, Vector3, Vector3, FSharpFunc<float, FSharpFunc<float, Microsoft.FSharp.Core.Unit>>>(Asteroid.updateOneExcludedCollisionHeap, this.heap_dyn, f.asteroids, id, pos, speed), radius, f.total_time);
              FSharpFunc<float, float>.InvokeFast<Microsoft.FSharp.Core.Unit>(FSharpFunc<Talvafen.Heap.HeapData<Asteroid.CollisionMilestone>, Asteroid.AsteroidArrays>.InvokeFast<int, Vector3, Vector3, FSharpFunc<float, FSharpFunc<float, Microsoft.FSharp.Core.Unit>>>(Asteroid.updateOneIncludedCollisionHeap, this.heap_sta, f.static_asts, id, pos, speed), radius, f.total_time);
            }
          }
          /// <summary>
          /// Gives every ship health 3 through withSuperHealth, in a new ships array and a new
          /// snapshot.
          /// </summary>
          public void SuperHealth() {
            var current = this.field;
            if (current == null) {
              return;
            }
            var f = current.Value;
            var ships = f.ships;
            if (ships == null) {
                throw new ArgumentNullException("array");
            }
            Ship.State[] new_ships = new Ship.State[ships.Length];
            for (int index = 0; index < ships.Length; index++) {
                new_ships[index] = API.withSuperHealth(ships[index]);
            }
            this.field = FSharpOption<Field.State>.Some(new Field.State(f.asteroids, f.asts_part, f.static_asts, f.static_asts_part, new_ships, f.ship_missiles, f.fireballs, f.powerups, f.missiles, f.missile_countdown, f.missile_period, f.collision_response, f.field_size, f.cameras, f.shock_levels, f.total_time));
          }
          /// <summary>
          /// Replaces the skybox draw function; the next frame uses the new textures.
          /// </summary>
          public void SetSkybox(ApiTypes.SkyboxTextures st) {
            this.renderSkyBox = this.mkRenderSkyBox(st);
          }
          public ApiTypes.ViewType GetViewType(int i) {
            return this.view_types[i];
          }
          public void SetViewType(int i, ApiTypes.ViewType t) {
            this.view_types[i] = t;
          }
          /// <summary>
          /// Tag 1 goes to Hood and any other view type goes to Cockpit.
          /// </summary>
          public void SetNextViewType(int i) {
            ApiTypes.ViewType next;
            if (this.view_types[i].Tag == 1) {
              next = ApiTypes.ViewType.Hood;
            }
            else {
              next = ApiTypes.ViewType.Cockpit;
            }
            this.view_types[i] = next;
          }
          /// <summary>
          /// Turning scanning on keeps a scan already in progress or starts a new one at 0, and
          /// turning it off returns to Normal. Calling with false while not scanning keeps whatever
          /// mode is set.
          /// </summary>
          public void SetScanMode(int i, bool b) {
            var mode = this.scan_modes[i];
            ApiTypes.ScanMode next;
            if (mode is ApiTypes.ScanMode.Scanning) {
              next = b ? mode : ApiTypes.ScanMode.Normal;
            }
            else {
              next = b ? ApiTypes.ScanMode.NewScanning(0f) : mode;
            }
            this.scan_modes[i] = next;
          }
          /// <summary>
          /// Pauses every player's sound player. The entries stay null until ResetField, so this
          /// needs a field first; ResumeSounds below has the same requirement.
          /// </summary>
          public void PauseSounds() {
            var sounds = this.asteroid_sounds;
            if (sounds == null) {
              throw new ArgumentNullException("array");
            }
            for (int index = 0; index < sounds.Length; index++) {
              sounds[index].Pause();
            }
          }
          public void ResumeSounds() {
            var sounds = this.asteroid_sounds;
            if (sounds == null) {
              throw new ArgumentNullException("array");
            }
            for (int index = 0; index < sounds.Length; index++) {
              sounds[index].Resume();
            }
          }
          
          /// <summary>
          /// Preset powerup setups, offered as values for ResetField's powerup_setup argument.
          /// </summary>
          public static Powerup.Setup PowerupSetupRookie {
            get {
              return Powerup.rookieSetup;
            }
          }
          public static Powerup.Setup PowerupSetupAverage {
            get {
              return Powerup.averageSetup;
            }
          }
          public static Powerup.Setup PowerupSetupExpert {
            get {
              return Powerup.expertSetup;
            }
          }
          public static Powerup.Setup PowerupSetupMaster {
            get {
              return Powerup.masterSetup;
            }
          }
          
          /// <summary>
          /// Puts the six skybox faces into the renderer's texture record and builds the draw
          /// function on this device.
          /// </summary>
          internal FSharpFunc<System.Tuple<Microsoft.Xna.Framework.Matrix, Matrix>, Microsoft.FSharp.Core.Unit> mkRenderSkyBox(ApiTypes.SkyboxTextures st) {
            return Skybox.mkRenderer(this.dev, new Skybox.Textures(st.Front, st.Back, st.Left, st.Right, st.Top, st.Bottom));
          }
          /// <summary>
          /// Pushes onto the head of the list, so handlers run newest first. During a step it is
          /// called from callbacks on the physics thread, and UpdateAndRender runs the list only
          /// after waiting on thread_done.
          /// </summary>
          internal void queueHandler(FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit> h) {
            this.queued_handlers.contents = FSharpList<FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>>.Cons(h, this.queued_handlers.contents);
          }
          /// <summary>
          /// Builds the step function for one field setup. Values from field_props and the powerup
          /// setup are captured now, so a later ResetField installs a new function instead of
          /// changing this one. The callbacks handed to Field.update run on the physics thread, so
          /// each one only queues work; renderers, sounds, rumble and the powerup handler are
          /// touched later, on the UpdateAndRender thread.
          /// </summary>
          internal FSharpFunc<float, FSharpFunc<FSharpList<Util.Pair<int, Vector3>>, FSharpFunc<Field.State, Field.State>>> mkUpdateFun(ApiTypes.FieldProperties field_props, Powerup.Setup powerupSetup) {
            XNAUtils.JobQueueProcessor.Processor jobs = this.backgroundJobs;
            // Jobs coming from the step are handed to the background processor instead of running
            // inside the step.
            var breakInBackground = FSharpFunc<FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>.FromConverter(job => {
              jobs.AddJob(job);
              return null;
            });
            float hide_max = powerupSetup.visible_time;
            var hide = FSharpFunc<Powerup.State, Powerup.State>.FromConverter(s => Powerup.mutateHide(hide_max, s));
            float respawn_max = powerupSetup.respawn_time;
            float field_size = field_props.Size;
            float max_speed = powerupSetup.speed;
            var respawn = FSharpFunc<Powerup.State, Powerup.State>.FromConverter(s => Powerup.mutateRespawn(respawn_max, field_size, max_speed, s));
            // Each powerup update first applies hiding with the visible time, then respawning with
            // the respawn time, field size and speed.
            var powerup_mutate = FSharpFunc<Powerup.State, Powerup.State>.FromConverter(s => respawn.Invoke(hide.Invoke(s)));
            float missile_period_k = field_props.MissilePeriodFactor;
            Score.CoopScoring coop = this.coop_reporter;
            Score.DeathMatchScoring deathmatch = this.deathmatch_reporter;
            FSharpFunc<Asteroid.AsteroidArrays, SpacePartitioning.Root> partition = this.partition_dyn;
            // Every player's asteroid explosion renderer and sound player receive the break, and
            // each renderer draws it from its own ship's viewpoint.
            var onAsteroidBreak = FSharpFunc<System.Tuple<Vector3, Vector3>, Microsoft.FSharp.Core.Unit>.FromConverter(posSpeed => {
              Vector3 pos = posSpeed.Item1;
              Vector3 speed = posSpeed.Item2;
              foreach (var renderer in this.asteroid_explosion_renderers) {
                var r = renderer;
                this.queueHandler(FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>.FromConverter(unitVar => {
                  r.NewExplosion(pos, speed);
                  return null;
                }));
              }
              // asteroid_sounds is read when the callback runs, not when this function was built.
              var sounds = this.asteroid_sounds;
              if (sounds == null) {
                throw new ArgumentNullException("array");
              }
              for (int index = 0; index < sounds.Length; index++) {
                API.queueSoundExplosion(this, speed, pos, sounds[index]);
              }
              return null;
            });
            // A fireball plink reaches every player's asteroid renderer and sound player, like a
            // break but without any velocity.
            var onFireballPlink = FSharpFunc<Vector3, Microsoft.FSharp.Core.Unit>.FromConverter(hit_pos => {
              foreach (var renderer in this.asteroid_explosion_renderers) {
                var r = renderer;
                this.queueHandler(FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>.FromConverter(unitVar => {
                  r.NewPlink(hit_pos);
                  return null;
                }));
              }
              var sounds = this.asteroid_sounds;
              if (sounds == null) {
                throw new ArgumentNullException("array");
              }
              for (int index = 0; index < sounds.Length; index++) {
                API.queueSoundPlink(this, hit_pos, sounds[index]);
              }
              return null;
            });
            // A collision involving ship idx notifies every player's renderers and sound players,
            // but only that ship's rumbler reacts, with the damage value.
            var onCollision = FSharpFunc<int, FSharpFunc<Vector3, FSharpFunc<float, Microsoft.FSharp.Core.Unit>>>.FromConverter(idx =>
              FSharpFunc<Vector3, FSharpFunc<float, Microsoft.FSharp.Core.Unit>>.FromConverter(impulse =>
                FSharpFunc<float, Microsoft.FSharp.Core.Unit>.FromConverter(damage => {
                  foreach (var renderer in this.asteroid_explosion_renderers) {
                    var r = renderer;
                    this.queueHandler(FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>.FromConverter(unitVar => {
                      r.NewCollision(impulse, damage);
                      return null;
                    }));
                  }
                  var sounds = this.asteroid_sounds;
                  if (sounds == null) {
                    throw new ArgumentNullException("array");
                  }
                  for (int index = 0; index < sounds.Length; index++) {
                    API.queueSoundCollision(this, impulse, damage, sounds[index]);
                  }
                  this.queueHandler(FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>.FromConverter(unitVar => {
                    this.rumblers[idx].Collide(damage);
                    return null;
                  }));
                  return null;
                })));
            // Detonations go to the missile hit renderers and destroyed missiles to the missile
            // failed renderers. Both use the missile's position and speed and the same explosion
            // sound.
            var onMissileDetonation = FSharpFunc<Missile.State, Microsoft.FSharp.Core.Unit>.FromConverter(m => {
              foreach (var renderer in this.missile_hit_renderers) {
                var r = renderer;
                this.queueHandler(FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>.FromConverter(unitVar => {
                  r.NewExplosion(m.ship.physx.pos, m.ship.physx.speed);
                  return null;
                }));
              }
              var sounds = this.asteroid_sounds;
              if (sounds == null) {
                throw new ArgumentNullException("array");
              }
              for (int index = 0; index < sounds.Length; index++) {
                API.queueSoundMissileHit(this, m, sounds[index]);
              }
              return null;
            });
            var onMissileDestroyed = FSharpFunc<Missile.State, Microsoft.FSharp.Core.Unit>.FromConverter(m => {
              foreach (var renderer in this.missile_failed_expl_renderers) {
                var r = renderer;
                this.queueHandler(FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>.FromConverter(unitVar => {
                  r.NewExplosion(m.ship.physx.pos, m.ship.physx.speed);
                  return null;
                }));
              }
              var sounds = this.asteroid_sounds;
              if (sounds == null) {
                throw new ArgumentNullException("array");
              }
              for (int index = 0; index < sounds.Length; index++) {
                API.queueSoundMissileFailed(this, m, sounds[index]);
              }
              return null;
            });
            // Only the powerup kind is passed on, and the handler call is queued like the other
            // effects.
            var onPowerupCaught = FSharpFunc<Powerup.Kind, Microsoft.FSharp.Core.Unit>.FromConverter(kind => {
              this.queueHandler(FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>.FromConverter(unitVar => {
                this.powerupHandler.Invoke(kind);
                return null;
              }));
              return null;
            });
            // A fireball hitting a ship produces only the single-particle ship-hit effect, with no
            // sound and no rumble here.
            var onFireballShipHit = FSharpFunc<System.Tuple<Vector3, Vector3>, Microsoft.FSharp.Core.Unit>.FromConverter(posSpeed => {
              Vector3 pos = posSpeed.Item1;
              Vector3 speed = posSpeed.Item2;
              foreach (var renderer in this.ship_hits_renderers) {
                var r = renderer;
                this.queueHandler(FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>.FromConverter(unitVar => {
                  r.NewExplosion(pos, speed);
                  return null;
                }));
              }
              return null;
            });
            Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> dyn_heap = this.heap_dyn;
            Talvafen.Heap.HeapData<Asteroid.CollisionMilestone> sta_heap = this.heap_sta;
            // Curried in the order the physics thread applies it: dt, then the impulse list from
            // both heaps, then the old field.
            return FSharpFunc<float, FSharpFunc<FSharpList<Util.Pair<int, Vector3>>, FSharpFunc<Field.State, Field.State>>>.FromConverter(dt =>
              FSharpFunc<FSharpList<Util.Pair<int, Vector3>>, FSharpFunc<Field.State, Field.State>>.FromConverter(dynamic_impulses =>
                FSharpFunc<Field.State, Field.State>.FromConverter(old_field =>
                  Field.update(breakInBackground, powerup_mutate, missile_period_k, coop, deathmatch, partition, onAsteroidBreak, onFireballPlink, onCollision, onMissileDetonation, onMissileDestroyed, onPowerupCaught, onFireballShipHit, dyn_heap, sta_heap, dt, dynamic_impulses, old_field))));
          }
          /// <summary>
          /// Copies radius, mass, heat rate and colours, in that order, into the simulation's
          /// asteroid properties.
          /// </summary>
          internal Asteroid.Properties mkAsteroidProps(ApiTypes.AsteroidProperties ast_props) {
            return new Asteroid.Properties(ast_props.radius, ast_props.mass, ast_props.HeatRate, ast_props.Colors);
          }
          /// <summary>
          /// Must run after the wait on thread_done, because the physics thread writes
          /// updated_field before it sets that event.
          /// </summary>
          internal void commitUpdatedField() {
            this.field = FSharpOption<Field.State>.Some(this.updated_field);
          }
          /// <summary>
          /// Applies one control to one ship in a copy of the ships array and publishes a new
          /// snapshot; does nothing before the first field. The next UpdateAndRender sends this
          /// snapshot to the physics thread, which is when the control takes effect.
          /// </summary>
          internal void sendCtrl(int ship_idx, Ship.Control ctrl) {
            var current = this.field;
            if (current == null) {
              return;
            }
            var f = current.Value;
            Ship.State[] new_ships = ArrayModule.Copy<Ship.State>(f.ships);
            new_ships[ship_idx] = Ship.sendControl(ctrl, new_ships[ship_idx]);
            this.field = FSharpOption<Field.State>.Some(new Field.State(f.asteroids, f.asts_part, f.static_asts, f.static_asts_part, new_ships, f.ship_missiles, f.fireballs, f.powerups, f.missiles, f.missile_countdown, f.missile_period, f.collision_response, f.field_size, f.cameras, f.shock_levels, f.total_time));
          }
          /// <summary>
          /// Switches to the full viewport, reads the whole back buffer into render_backup and
          /// draws that copy back over the screen with the sprite batch.
          /// </summary>
          internal void backupRender() {
            this.dev.Viewport = this.players.full_viewport;
            var pixels = new Microsoft.Xna.Framework.Color[this.render_backup.Width * this.render_backup.Height];
            this.dev.GetBackBufferData(pixels);
            this.render_backup.SetData(pixels);
            this.batch.Begin();
            this.batch.Draw(this.render_backup, Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Color.White);
            this.batch.End();
          }
          /// <summary>
          /// Draws the saved image at the origin of the full viewport, so it lines up with the
          /// screen pixel for pixel before the per-player views are drawn over it.
          /// </summary>
          internal void restorePreviousBuffer() {
            this.dev.Viewport = this.players.full_viewport;
            this.batch.Begin();
            this.batch.Draw(this.render_backup, Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Color.White);
            this.batch.End();
          }
        }
    }
}
