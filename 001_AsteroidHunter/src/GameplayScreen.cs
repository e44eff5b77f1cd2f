/*
 * Runs one match of the asteroid game for up to four local players, each in a fixed slot indexed
 * by PlayerIndex. The constructor maps active slots to the dense ship indices the API uses.
 * OnScreenAdded builds per-slot input handlers. LoadContent loads assets, lays out viewports and
 * calls SetupAPI, which creates the API object and the first field. Each frame, HandleInput fills
 * the shared ShipInputState objects, and Draw pushes them into the API and advances and renders
 * the simulation before drawing the HUD. Update drives level completion, the asynchronous rebuild
 * of the next level, and the game-over sequence, communicating with Draw through gameplayStatus
 * and the DelayedOperation fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.FSharp.Core;
using GameStateManagement;
using BloomPostprocess;
using Asteroids;
using static Asteroids.AssistantVoices;
using static Asteroids.Score;
using static Asteroids.ApiTypes;
using static Asteroids.Util;

namespace AsteroidHunter {
  /// <summary>
  /// Per-slot arrays are always NumSlots long and indexed by PlayerIndex; slots without a ship hold
  /// null or default values, and apiShips converts a slot number to the API's dense ship index.
  /// </summary>
  class GameplayScreen : GameScreen {
    /// <summary>
    /// Each handler reads one device state and writes the matching fields of a ShipInputState.
    /// </summary>
    private delegate void ProcessKeyboard(KeyboardState kb);
    private delegate void ProcessPad(GamePadState pad);

    /// <summary>
    /// Every per-slot array has this length; the constructor rejects inputs of any other length.
    /// </summary>
    private static readonly int NumSlots = 4;

    /// <summary>
    /// Each factory sets exactly one of these two and leaves the other null; IsCoop and
    /// IsDeathMatch test which one is present.
    /// </summary>
    private DeathMatchScoring deathMatchScoring;
    private CoopScoring coopScoring;

    private List<Asteroids.ApiTypes.IDrawable> drawables = new List<Asteroids.ApiTypes.IDrawable>();
    private List<IUpdatable> updatables = new List<IUpdatable>();

    /// <summary>
    /// A slot counts as active exactly when its entry here is non-null.
    /// </summary>
    private ShipProperties[] shipProperties; // null for non-player
    /// <summary>
    /// Returns false for out-of-range indices instead of throwing, so callers can probe any index.
    /// </summary>
    public bool IsSlotActive(int i) {
        if (i < 0) return false;
        if (i >= shipProperties.Length) return false;
        return (shipProperties[i] != null);
    }
    private Model[] shipModels; // null for non-player
    private ThumbControlSchemes[] thumbControls; // defined only for player
    private TriggerControlSchemes[] triggerControls;
    private bool[] invertYControls;
    private ShipInputState[] shipInput; // null for non-player
    private ReticleType[] reticleTypes; // null for non-player
    private Texture2D[] sights;
    private List<ProcessPad>[] processPad; // null for non-player
    /// <summary>
    /// Example: ships {null, A, null, B} gives {-1, 0, -1, 1}, the same dense order SetupAPI uses
    /// when it compacts the slot arrays.
    /// </summary>
    private int[] apiShips; // -1 for non-player
    private Viewport full_viewport;
    /// <summary>
    /// Filled by MakeViewports before SetupAPI copies the active entries into the API.
    /// </summary>
    private Viewport[] viewports; // null for non-player

    private ContentManager content;
    private SpriteFont gameFont;
    private Texture2D crackedGlass, explosion, fireball;
    private Texture2D[] asteroidTextures;
    private Texture2D missileMarker, shipMarker;
    private Texture2D radar;
    private Texture2D radarSpot;
    private Texture2D scanGradient;
    private SkyboxTextures skybox;
    private SpriteFont radarFont;
    private SoundEffect collisionWarning;
    private SoundEffect sonarBeep;
    private SoundEffect fireballShot;
    private SoundEffect laser;
    private SoundEffectInstancePool sonarBeeps;
    private SoundEffect powerupRefill;
    private SoundEffect powerupBonus;
    private SoundEffect missileLock;
    private SoundEffectInstancePool powerupRefills;
    private SoundEffectInstancePool powerupBonuses;
    private SpriteBatch hudText;
    private GraphicsDevice graphicsDevice;
    private Asteroids.ApiTypes.ModelLod[][] asteroidModelLods;
    private Model missileModel, powerupModel, cubeModel, arrowModel;
    private Model cockpit;
    private AudioEngine engine;
    private SoundBank soundBank;
    private WaveBank waveBank;
    private Assistant assistant;
    private int currentLevel;
    private int numAsteroidsGoal;
    private int completionBonus;
    private GameplayStatus gameplayStatus;
    private API.Api api;

    /// <summary>
    /// The FPS counter collects frames until fps_time, measured in milliseconds, passes fps_period,
    /// which is 125 ms here.
    /// </summary>
    private int frame_count = 0;
    private double fps = 0.0;
    private double fps_time = 0.0;
    private double fps_period = 125.0;

    /// <summary>
    /// These sum the API's per-frame timings and are averaged over the same window as the FPS
    /// counter.
    /// </summary>
    private double acc_total_time = 0.0;
    private double acc_render_time = 0.0;
    private double acc_update_time = 0.0;
    private double avg_total_time = 0.0;
    private double avg_render_time = 0.0;
    private double avg_update_time = 0.0;

    /// <summary>
    /// A null timer has not been started; Update creates these timers and Draw fires them through
    /// CheckAndDo.
    /// </summary>
    private DelayedOperation delayedGameOver;
    private DelayedOperation delayedComment;
    private DelayedOperation delayedNextLevel;
    private DelayedOperation introductionMessage;

    /// <summary>
    /// Pause and resume hooks registered by SetupAPI and LoadContent, run when the pause menu opens
    /// and when it exits.
    /// </summary>
    private List<Action> onPause = new List<Action>();
    private List<Action> onResume = new List<Action>();

    /// <summary>
    /// Text shown over the cracked glass of a dead ship; the game-over timers set it.
    /// </summary>
    private String deadText;

    private ProcessKeyboard processKeyboard;
    private Texture2D resolveTexture;
    private BloomComponent Bloom;
    private float initial_health = 1f;
    /// <summary>
    /// While true, Update treats the current level as complete; the rebuild callback clears it.
    /// </summary>
    private bool forceNextLevel;
    private bool isPaused;

    private GameMode gameMode;

    private int numActive = 1;

    /// <summary>
    /// These flags make the per-game-over saves happen once, because Update runs the game-over
    /// branch every frame.
    /// </summary>
    private bool scoresSaved = false;
    private bool highestLevelSaved = false;

    /// <summary>
    /// When false, Update and Draw pass a time step of 0, so the simulation freezes while paused or
    /// while another screen is active.
    /// </summary>
    private bool isSimulationActive => IsActive && !isPaused;

    /// <summary>
    /// Validates the per-slot arrays, counts active ships into numActive and assigns each active
    /// slot its API index in slot order.
    /// </summary>
    protected GameplayScreen(GraphicsDevice gd, ShipProperties[] ships, ReticleType[] reticleTypes, Model[] shipModels,
                             ThumbControlSchemes[] thumbControls, TriggerControlSchemes[] triggerControls, bool[] invertY,
                             CoopScoring coopScoring, DeathMatchScoring deathMatchScoring, GameMode gameMode,
                             int startLevel) {
      this.coopScoring = coopScoring;
      this.deathMatchScoring = deathMatchScoring;
      this.gameMode = gameMode;

      if (ships.Length != NumSlots) throw new ArgumentException("ships");
      if (reticleTypes.Length != NumSlots) throw new ArgumentException("reticleTypes");
      if (thumbControls.Length != NumSlots) throw new ArgumentException("thumbControls");
      if (triggerControls.Length != NumSlots) throw new ArgumentException("triggerControls");
      if (invertY.Length != NumSlots) throw new ArgumentException("invertY");

      this.graphicsDevice = gd;

      TransitionOnTime = TimeSpan.FromSeconds(1.5);
      TransitionOffTime = TimeSpan.FromSeconds(0.5);

      IsMusicEnabled = false;

      apiShips = new int[] { -1, -1, -1, -1 };
      numActive = 0;
      for (int i = 0; i < ships.Length; i++) {
        if (ships[i] != null) {
          apiShips[i] = numActive;
          numActive++;
        }
      }

      this.currentLevel = startLevel;
      // Normal mode starts ships at 1 health; any other mode starts them at 3.
      if (gameMode == GameMode.Normal) {
        this.initial_health = 1f;
      } else {
        this.initial_health = 3;
      }

      this.shipProperties = ships;
      this.shipModels = shipModels;
      this.thumbControls = thumbControls;
      this.triggerControls = triggerControls;
      this.invertYControls = invertY;
      // These arrays start empty and are filled later by OnScreenAdded, LoadContent and
      // MakeViewports.
      this.shipInput = new ShipInputState[NumSlots];
      this.reticleTypes = reticleTypes;
      this.sights = new Texture2D[NumSlots];
      this.processPad = new List<ProcessPad>[NumSlots];
      this.viewports = new Viewport[NumSlots];
    }

    /// <summary>
    /// Coop scoring is sized to the number of non-null ships, and every coop game starts at level 1
    /// in Normal mode.
    /// </summary>
    public static GameplayScreen NewMultiplayerCoop(GraphicsDevice gd, ShipProperties[] ships, ReticleType[] reticleTypes,
                                                    Model[] shipModels,
                                                    ThumbControlSchemes[] thumbControls, TriggerControlSchemes[] triggerControls,
                                                    bool[] invertY) {
      var numSigned = ships.Where(ship => ship != null).Count();
      var coopScoring = new MultiplayerCoop(numSigned, false);
      return new GameplayScreen(gd, ships, reticleTypes, shipModels, thumbControls, triggerControls, invertY,
                                      coopScoring, null, GameMode.Normal, 1);
    }

    public static GameplayScreen NewMultiplayerDeathmatch(GraphicsDevice gd, ShipProperties[] ships, ReticleType[] reticleTypes,
                                                          Model[] shipModels,
                                                          ThumbControlSchemes[] thumbControls, TriggerControlSchemes[] triggerControls,
                                                          bool[] invertY) {
      int numSigned = ships.Where(ship => ship != null).Count();
      // The scoring receives the player count plus 10000 and 5 * 60 = 300, and no coop scoring is
      // set.
      var scoring = new MultiplayerDeathMatch(numSigned, 10000, 5f * 60f);
      return new GameplayScreen(gd, ships, reticleTypes, shipModels, thumbControls, triggerControls, invertY,
                                      null, scoring, GameMode.Normal, 1);
    }

    /// <summary>
    /// Puts the single player's settings in the slot that matches controllingPlayer and leaves the
    /// other three slots empty. For example, PlayerIndex.Three fills slot 2.
    /// </summary>
    public static GameplayScreen NewSinglePlayer(GraphicsDevice gd, PlayerIndex controllingPlayer,
                                                 ShipProperties ship,
                                                 ReticleType reticleType,
                                                 Model model,
                                                 ThumbControlSchemes thumbControl, TriggerControlSchemes triggerControl,
                                                 bool invertY,
                                                 GameMode gameMode, int startLevel) {
      var ships = new ShipProperties[] { null, null, null, null };
      var allShipModels = new Model[] { null, null, null, null };
      var reticleTypes = new ReticleType[NumSlots];
      var thumbControls = new ThumbControlSchemes[NumSlots];
      var triggerControls = new TriggerControlSchemes[NumSlots];
      var invertYControls = new bool[] { false, false, false, false };
      var playerSlot = (int)controllingPlayer;

      ships[playerSlot] = ship;
      allShipModels[playerSlot] = model;
      reticleTypes[playerSlot] = reticleType ;
      thumbControls[playerSlot] = thumbControl;
      triggerControls[playerSlot] = triggerControl;
      invertYControls[playerSlot] = invertY;

      // Uses one-player coop scoring, with the flag set only for SuperHealth mode.
      var coopScoring = new MultiplayerCoop(1, gameMode == GameMode.SuperHealth);
      return new GameplayScreen(gd, ships, reticleTypes, allShipModels, thumbControls, triggerControls, invertYControls, coopScoring, null, gameMode, startLevel);
    }

    /// <summary>
    /// Builds each active slot's pad handler list in a fixed order: aiming stick, then trigger
    /// scheme, then common buttons. The three groups write disjoint ShipInputState fields, so their
    /// order does not change the result.
    /// </summary>
    public override void OnScreenAdded() {
      base.OnScreenAdded();

      for (int i = 0; i < NumSlots; i++) {
        if (IsSlotActive(i)) {
          // The lambdas capture this same object that is stored in the array, so pad input lands
          // in the state that UpdateShipCommands later reads.
          var shipInput = new ShipInputState();
          this.shipInput[i] = shipInput;

          var pad = new List<ProcessPad>();

          bool invertY = invertYControls[i];
          var thumbControl = thumbControls[i];

          switch (thumbControl) {
            case ThumbControlSchemes.LEFT_THUMB_AIMS:
              pad.Add(x => processPad_LeftAims(shipInput, invertY, x));
              break;
            case ThumbControlSchemes.RIGHT_THUMB_AIMS:
              pad.Add(x => processPad_RightAims(shipInput, invertY, x));
              break;
          }

          TriggerControlSchemes triggerControl = triggerControls[i];
          switch (triggerControl) {
            case TriggerControlSchemes.TRIGGER_THRUST:
              // The flag is true when the right stick aims, and the trigger handler then reads the
              // left stick's Y axis for the second axis. With left-stick aiming it reads the right
              // stick's Y axis.
              pad.Add(x => processPad_TriggerThrust(shipInput, (thumbControl == ThumbControlSchemes.RIGHT_THUMB_AIMS), x));
              break;
            case TriggerControlSchemes.TRIGGER_VERTICAL:
              pad.Add(x => processPad_TriggerVertical(shipInput, (thumbControl == ThumbControlSchemes.RIGHT_THUMB_AIMS), x));
              break;
          }

          pad.Add(x => processPad_Common(shipInput, x));
          processPad[i] = pad;

          // Only the controlling player's slot gets keyboard control. The copied locals keep the
          // lambda from depending on loop variables, and it looks up this.shipInput[idx] when it
          // is called.
          if (ControllingPlayer != null) {
            if (i == (int)ControllingPlayer) {
              var valInvertY = invertY;
              var idx = (int)ControllingPlayer;
              processKeyboard = x => processKeyboard_Std(this.shipInput[idx], valInvertY, x);
            }
          }
        }
      }

      // Sets the signed-in gamer's presence: the current level for one player, local co-op or
      // versus for several.
      if (ControllingPlayer != null) {
        if (Gamer.SignedInGamers[ControllingPlayer.Value] != null) {
          if (NumActive == 1) {
            UpdateLevelPresence();
          } else if (IsCoop()) {
            Gamer.SignedInGamers[ControllingPlayer.Value].Presence.PresenceMode = GamerPresenceMode.LocalCoOp;
          } else if (IsDeathMatch()) {
            Gamer.SignedInGamers[ControllingPlayer.Value].Presence.PresenceMode = GamerPresenceMode.LocalVersus;
          }
        }
      }
    }


    /// <summary>
    /// Requires a non-null ControllingPlayer with a signed-in gamer; every caller checks both
    /// first.
    /// </summary>
    void UpdateLevelPresence() {
      Gamer.SignedInGamers[ControllingPlayer.Value].Presence.PresenceMode = GamerPresenceMode.Level;
      Gamer.SignedInGamers[ControllingPlayer.Value].Presence.PresenceValue = currentLevel;
    }

    /// <summary>
    /// One player gets the whole screen. Two players split it into left and right halves in slot
    /// order. Otherwise the screen is cut into quadrants assigned to slots 0 to 3. For example, two
    /// players on 1280x720 get 640-wide viewports at X = 0 and X = 640.
    /// </summary>
    void MakeViewports() {
      full_viewport = ScreenManager.GraphicsDevice.Viewport;

      if (NumActive == 1) {
        for (int i = 0; i < NumSlots; i++) {
          if (IsSlotActive(i)) viewports[i] = ScreenManager.GraphicsDevice.Viewport;
        }
        return;
      }

      if (NumActive == 2) {
        Viewport viewport1 = ScreenManager.GraphicsDevice.Viewport;
        viewport1.Width /= 2;
        Viewport viewport2 = viewport1;
        viewport2.X += viewport2.Width;

        int idx = 0;
        // The first active slot gets the left half and the next active slot gets the right half.
        while (!IsSlotActive(idx)) { idx++; }
        viewports[idx] = viewport1;
        idx++;
        while (!IsSlotActive(idx)) { idx++; }
        viewports[idx] = viewport2;
      } else {
        Viewport viewport1 = ScreenManager.GraphicsDevice.Viewport;
        viewport1.Width /= 2; viewport1.Height /= 2;
        Viewport viewport2 = viewport1; viewport2.X += viewport1.Width;
        Viewport viewport3 = viewport1; viewport3.Y += viewport1.Height;
        Viewport viewport4 = viewport1; viewport4.X += viewport1.Width; viewport4.Y += viewport1.Height;

        viewports[0] = viewport1;
        viewports[1] = viewport2;
        viewports[2] = viewport3;
        viewports[3] = viewport4;
      }
    }

    /// <summary>
    /// Creates the warning instance lazily and plays it at volume 0.4 while the alarm is active. On
    /// deactivation it stops and disposes the instance, so the next warning starts from a fresh
    /// one.
    /// </summary>
    private void CollisionWarningHandler(CollisionAlarmState state, bool active) {
      if (active) {
        if (state.activeCollisionWarning == null) {
          state.activeCollisionWarning = collisionWarning.CreateInstance();
          state.activeCollisionWarning.Volume = 0.4f;
        }
        if (state.activeCollisionWarning.State != SoundState.Playing) {
          state.activeCollisionWarning.Play();
        }
      } else {
        if (state.activeCollisionWarning != null) {
          state.activeCollisionWarning.Stop();
          state.activeCollisionWarning.Dispose();
          state.activeCollisionWarning = null;
        }
      }
    }

    private void SonarSoundHandler(SonarState state, float dt, float distance) {
      state.sonarTimeAcc += dt;
      // The beep interval grows with the log of the distance. At distance 100 it is 0.66*2 = 1.32
      // s, at 10 it is 0.66 s. At distance 1 or closer the interval is 0 and a beep plays on every
      // update.
      var interval = 0.66f * (float)Math.Log10(Math.Max(distance, 1f));
      // Subtracting the interval instead of zeroing the accumulator carries leftover time into the
      // next interval, which keeps the beep rhythm steady.
      if (state.sonarTimeAcc >= interval) {
        state.sonarTimeAcc -= interval;
        var instance = sonarBeeps.NewInstance();
        instance.Volume = 0.5f;
        sonarBeeps.Play(instance);
      }
    }

    /// <summary>
    /// Full-shield pickups play the refill sound; every other kind plays the bonus sound.
    /// </summary>
    void PowerupPickupHandler(Powerup.Kind kind) {
      if (kind == Powerup.Kind.FullShield) {
        var inst = powerupRefills.NewInstance();
        powerupRefills.Play(inst);
      } else {
        var inst = powerupBonuses.NewInstance();
        powerupBonuses.Play(inst);
      }
    }

    /// <summary>
    /// The message lasts 2.5 s per line and is centered vertically around the screen middle. For
    /// example, 3 lines of height 20 last 7.5 s, and the first line is drawn at offset -30.
    /// </summary>
    void SetIntroductionMessage(DifficultySetting setting) {
      float pausePerLine = 2.5f;
      var introLines = setting.Introduction.Split('\n');
      var lineHeight = ScreenManager.Font.MeasureString("T").Y;
      introductionMessage = Util.newWaitingDelegate(
        introLines.Length * pausePerLine,
        remaining => {
          var pos = -introLines.Length * lineHeight / 2f;
          foreach (var line in introLines) {
            ScreenManager.DrawStringCentered(ScreenManager.Font2, hudText, line, pos, 1f);
            pos += lineHeight;
          }
        },
        () => { });
    }

    /// <summary>
    /// Compacts the active slots, in slot order, into dense arrays that match the apiShips
    /// numbering. screenOrder records which PlayerIndex owns each API index. It reads viewports,
    /// models and sound banks, so LoadContent must call it after loading those and after
    /// MakeViewports.
    /// </summary>
    void SetupAPI() {
      // Passed to the API; it pins the calling thread to the single processor index it receives.
      SetProcAffinity setProcAffinity = i => { Thread.CurrentThread.SetProcessorAffinity(new int[] { i }); };

      var viewports = new Viewport[NumActive];
      var shipProperties = new ShipProperties[NumActive];
      var shipModels = new Model[NumActive];
      var screenOrder = new PlayerIndex[NumActive];
      int apiIdx = 0;
      for (int i = 0; i < NumSlots; i++) {
        if (IsSlotActive(i)) {
          shipProperties[apiIdx] = this.shipProperties[i];
          viewports[apiIdx] = this.viewports[i];
          shipModels[apiIdx] = this.shipModels[i];
          screenOrder[apiIdx] = (PlayerIndex)i;
          apiIdx++;
        }
      }

      // Single-player Normal uses the level table and SuperHealth a fixed setting. Multi-player
      // coop uses the coop table, and deathmatch its own setting. Anything else falls back to the
      // level table.
      DifficultySetting setting;
      if (IsCoop() && NumActive == 1 && gameMode == GameMode.Normal) {
        setting = DifficultySetting.GetLevel(currentLevel);
      } else if (IsCoop() && NumActive == 1 && gameMode == GameMode.SuperHealth) {
        setting = DifficultySetting.GetSuperHealthLevel();
      } else if (IsCoop() && NumActive > 1) {
        setting = DifficultySetting.GetCoopLevel(currentLevel);
      } else if (IsDeathMatch()) {
        setting = DifficultySetting.NewDeathmatch();
      } else {
        setting = DifficultySetting.GetLevel(currentLevel);
      }

      SetIntroductionMessage(setting);

      // Coop scoring must know the level and asteroid goal before play, because Update checks
      // LeftToShoot to detect completion.
      if (IsCoop()) {
        coopScoring.RegisterStartLevel(currentLevel, setting.NumAsteroidsGoal);
      }

      numAsteroidsGoal = setting.NumAsteroidsGoal;

      var powerupColors = new PowerupColors {
        FullShield = OptionsMenuScreen.Options.fullShieldColor,
        FastCoolDown = OptionsMenuScreen.Options.fastCoolDownColor,
        FastFireball = OptionsMenuScreen.Options.fastFireballColor,
        MultipleFire = OptionsMenuScreen.Options.multipleFireColor,
        LargeFireball = OptionsMenuScreen.Options.largeFireballColor,
        Laser = OptionsMenuScreen.Options.missileColor,
        Missiles = OptionsMenuScreen.Options.missileColor,
      };

      // Each ship gets its own SonarState, so beep timing is tracked per ship while all ships
      // share the sonarBeeps pool.
      var missileWarningHandlers = new MissileWarningHandler[NumActive];
      for (int i = 0; i < missileWarningHandlers.Length; i++) {
        var state = new SonarState();
        missileWarningHandlers[i] = (dt, distance) => SonarSoundHandler(state, dt, distance);
      }

      // Each ship has its own alarm state. The pause hooks pause only a warning that is playing,
      // and the resume hooks resume only one that is paused.
      var collisionWarningHandlers = new CollisionWarningHandler[NumActive];
      for (int i = 0; i < collisionWarningHandlers.Length; i++) {
        var state = new CollisionAlarmState();
        collisionWarningHandlers[i] = active => CollisionWarningHandler(state, active);

        onPause.Add(() => {
          if (state.activeCollisionWarning != null &&
              state.activeCollisionWarning.State == SoundState.Playing) {
            state.activeCollisionWarning.Pause();
          }
        });

        onResume.Add(() => {
          if (state.activeCollisionWarning != null &&
              state.activeCollisionWarning.State == SoundState.Paused) {
            state.activeCollisionWarning.Resume();
          }
        });
      }

      var api_player = new API.Players(NumActive, full_viewport, viewports, screenOrder, shipProperties);
      var api_models =
        new API.Models(shipModels, cockpit, asteroidModelLods, asteroidTextures, fireball, shipMarker, scanGradient,
                      missileModel, powerupModel, powerupColors,
                      radar, radarSpot, radarFont,
                      explosion, soundBank, waveBank);
      // The score reporter wraps whichever scoring object the factory supplied.
      var scoreReporter = coopScoring != null ? API.ScoreReporter.NewCoop(coopScoring) : API.ScoreReporter.NewDeathmatch(deathMatchScoring);
      this.api = new API.Api(new Logger(), graphicsDevice, api_player, scoreReporter, api_models, setProcAffinity, collisionWarningHandlers, missileWarningHandlers, PowerupPickupHandler);

      // Each active ship gets its own sound generator, registered under its API index.
      for (int i = 0; i < NumSlots; i++) {
        if (IsSlotActive(i)) {
          var idx = apiShips[i];
          var shipSound = new ShipSound(soundBank, waveBank, fireballShot, laser, missileLock);
          this.api.SetShipEventGenerator(idx, shipSound);
        }
      }

      // The first field is built synchronously here; later levels are rebuilt with ResetFieldAsync
      // behind a wait screen in Update.
      api.ResetField(setting.Field, setting.Rank, setting.PowerupSetup,
                     setting.DynamicAsteroids, setting.StaticAsteroids, setting.NumAsteroidSlots,
                     gameMode == GameMode.SuperHealth, initial_health);
      api.SetSkybox(this.skybox);
    }

    SkyboxTextures LoadSkybox() {
      return new SkyboxTextures {
        Front = content.Load<Texture2D>(@"skyboxes\stars2\front"),
        Back = content.Load<Texture2D>(@"skyboxes\stars2\back"),
        Right = content.Load<Texture2D>(@"skyboxes\stars2\right"),
        Left = content.Load<Texture2D>(@"skyboxes\stars2\left"),
        Top = content.Load<Texture2D>(@"skyboxes\stars2\top"),
        Bottom = content.Load<Texture2D>(@"skyboxes\stars2\bottom")
      };
    }

    /// <summary>
    /// Loads assets first, then asteroid models, then viewports, then SetupAPI, because SetupAPI
    /// depends on all of them. It then seeds the snapshot texture from a black back buffer and sets
    /// up bloom. Resetting the elapsed time keeps the first Update from treating the loading time
    /// as one huge time step.
    /// </summary>
    public override void LoadContent() {
      if (content == null) {
        content = new ContentManager(ScreenManager.Game.Services, "Content");
      }

      gameFont = content.Load<SpriteFont>("gamefont");
      crackedGlass = content.Load<Texture2D>("cracked");
      // A slot gets a reticle texture only when its reticle type matches one of the three shapes.
      for (int i = 0; i < NumSlots; i++) {
        switch (reticleTypes[i]) {
          case (ReticleType.ShapeRound):
            sights[i] = content.Load<Texture2D>("reticle");
            break;
          case (ReticleType.ShapeX):
            sights[i] = content.Load<Texture2D>("reticle2");
            break;
          case (ReticleType.ShapeV):
            sights[i] = content.Load<Texture2D>("reticle3");
            break;
        }
      }
      explosion = content.Load<Texture2D>("explosion2");
      fireball = content.Load<Texture2D>("fireball");
      skybox = LoadSkybox();
      missileMarker = content.Load<Texture2D>("missile_pointer");
      shipMarker = content.Load<Texture2D>("red_circle");
      radar = content.Load<Texture2D>("radar");
      radarSpot = content.Load<Texture2D>("spot");
      radarFont = content.Load<SpriteFont>("Capacitor");
      scanGradient = content.Load<Texture2D>("scanner-gradient");
      hudText = new SpriteBatch(graphicsDevice);
      missileModel = content.Load<Model>("missile");
      powerupModel = content.Load<Model>("powerup");
      cubeModel = content.Load<Model>("cube");
      arrowModel = content.Load<Model>("arrow");
      cockpit = content.Load<Model>(@"shipModels\cockpit");
      // XACT audio: the engine must exist before the sound and wave banks are built on it, and
      // Update pumps it each frame.
      engine = new AudioEngine(@"Content\AsteroidHunter.xgs");
      soundBank = new SoundBank(engine, @"Content\Sound Bank.xsb");
      waveBank = new WaveBank(engine, @"Content\Wave Bank.xwb");
      // The voice assistant exists only in single-player games, and its pause hooks follow the
      // same pause menu as the other sounds.
      if (numActive == 1) {
        assistant = new Assistant(soundBank);
        onPause.Add(() => assistant.Pause());
        onResume.Add(() => assistant.Resume());
      }

      collisionWarning = content.Load<SoundEffect>("warning");
      sonarBeep = content.Load<SoundEffect>("sonar");
      fireballShot = content.Load<SoundEffect>("lasershot");
      laser = content.Load<SoundEffect>("laser");
      powerupRefill = content.Load<SoundEffect>("bonus_3");
      powerupBonus = content.Load<SoundEffect>("bonus_10");
      missileLock = content.Load<SoundEffect>("tech_beeps_6");

      // Each pool plays instances of one sound effect, so pickups and beeps can overlap.
      powerupRefills = new SoundEffectInstancePool(powerupRefill);
      powerupBonuses = new SoundEffectInstancePool(powerupBonus);
      sonarBeeps = new SoundEffectInstancePool(sonarBeep);

      LoadAsteroidModels("asteroid02");
      MakeViewports();
      SetupAPI();

      var gdpp = graphicsDevice.PresentationParameters;
      // The snapshot matches the back-buffer size, because ResolveBackBuffer copies exactly Width
      // * Height pixels into it.
      resolveTexture = new Texture2D(graphicsDevice, gdpp.BackBufferWidth, gdpp.BackBufferHeight, false, SurfaceFormat.Color);
      graphicsDevice.Clear(Color.Black);
      ResolveBackBuffer(resolveTexture);

      Bloom = new BloomComponent(ScreenManager.GraphicsDevice);
      Bloom.LoadContent(content);
      Bloom.Settings = BloomSettings.PresetSettings[0];

      ScreenManager.Game.ResetElapsedTime();
    }

    /// <summary>
    /// Copies the back buffer into the texture.
    /// </summary>
    private void ResolveBackBuffer(Texture2D target) {
      var pixels = new Color[target.Width * target.Height];
      graphicsDevice.GetBackBufferData(pixels);
      target.SetData(pixels);
    }

    /// <summary>
    /// Loads the LOD models for each name and initializes every model on the graphics device. It
    /// then loads one texture per name, always from the same diffuse asset.
    /// </summary>
    private void LoadAsteroidModels(params string[] names) {
      asteroidModelLods = Asteroids.ApiTypes.loadModelLods(content, names);
      foreach (var modelLod in asteroidModelLods) {
        foreach (var model in modelLod) {
          model.model.Initialize(graphicsDevice);
        }
      }

      {
        var name_diffuses = names.Select(name => @"3215-diffuse");
        asteroidTextures = name_diffuses.Select(name_diffuse => content.Load<Texture2D>(name_diffuse)).ToArray();
      }
    }

    /// <summary>
    /// Releases every asset loaded through this screen's ContentManager and the bloom resources,
    /// then forces a collection so their memory is reclaimed right away.
    /// </summary>
    public override void UnloadContent() {
      content.Unload();
      Bloom.UnloadContent();

      GC.Collect();
      GC.WaitForPendingFinalizers();
    }

    public override void OnRemoveScreen() {
      if (this.assistant != null) {
        this.assistant.Dispose();
      }
      api.Kill();
      // The physics thread has stopped, so nothing plays or draws with these any more.
      soundBank.Dispose();
      waveBank.Dispose();
      engine.Dispose();
      resolveTexture.Dispose();
      hudText.Dispose();
    }

    /// <summary>
    /// Runs only for a single player while the simulation is live. The loop finds the one active
    /// slot and feeds that ship's health to the assistant before updating it.
    /// </summary>
    private void UpdateAssistant(float dt) {
      if (!isSimulationActive || assistant == null || numActive != 1 || api == null) return;
      for (int i = 0; i < NumSlots; i++) {
        if (IsSlotActive(i)) {
          var assistantIdx = apiShips[i];
          assistant.Health = api.GetShipHealth(assistantIdx);
        }
      }
      assistant.Update(dt);
    }

    /// <summary>
    /// Handles the level state machine: during Playing, completion starts a 3 s timer that sets
    /// StartBuildingLevel. The next Update switches to BuildingLevel and rebuilds the field
    /// asynchronously, and the rebuild callback returns the status to Playing. Game-over handling
    /// follows the level logic.
    /// </summary>
    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
      base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
      engine.Update();
      var dt = isSimulationActive ? (float) gameTime.ElapsedGameTime.TotalSeconds : 0f;
      foreach (var updatable in updatables) {
        updatable.Update(dt);
      }

      UpdateAssistant(dt);

      if (introductionMessage != null) introductionMessage.Update(dt);

      if (gameplayStatus == GameplayStatus.StartBuildingLevel) {
        // Switching status at once starts the rebuild only one time. Draw skips simulation and
        // ship commands while the status is BuildingLevel.
        gameplayStatus = GameplayStatus.BuildingLevel;

        // The setting is for currentLevel + 1, because currentLevel is incremented only once the
        // rebuild finishes.
        DifficultySetting setting;
        if (IsCoop() && NumActive > 1) {
          setting = DifficultySetting.GetCoopLevel(currentLevel + 1);
        } else if (IsCoop() && NumActive == 1 && gameMode == GameMode.Normal) {
          setting = DifficultySetting.GetLevel(currentLevel + 1);
        } else if (IsCoop() && NumActive == 1 && gameMode == GameMode.SuperHealth) {
          setting = DifficultySetting.GetSuperHealthLevel();
        } else {
          setting = DifficultySetting.GetLevel(currentLevel + 1);
        }

        var waitScreen = LoadingScreen.NewWaitScreen(ScreenManager, ControllingPlayer);

        api.ResetFieldAsync(setting.Field, setting.Rank, setting.PowerupSetup,
                            setting.DynamicAsteroids, setting.StaticAsteroids, setting.NumAsteroidSlots,
                            gameMode == GameMode.SuperHealth, initial_health, () => {
          currentLevel++;
          if (IsCoop() && NumActive == 1) {
            if (ControllingPlayer != null && Gamer.SignedInGamers[ControllingPlayer.Value] != null) {
              UpdateLevelPresence();
            }
          }

          numAsteroidsGoal = setting.NumAsteroidsGoal;
          completionBonus = setting.ScoreBonus;
          coopScoring.RegisterStartLevel(currentLevel, setting.NumAsteroidsGoal);
          delayedNextLevel = null;
          forceNextLevel = false;
          SetIntroductionMessage(setting);
          // The barrier makes the preceding field writes visible before Playing is published,
          // since other code reads gameplayStatus to decide when to resume.
          Thread.MemoryBarrier();
          gameplayStatus = GameplayStatus.Playing;
          waitScreen.NotifyLoadDone();
          if (assistant != null) assistant.ResetMission();
        });
      }
      // A coop level ends when it is forced, when no dynamic asteroids remain, or when the goal
      // count reaches zero. The first frame creates the timer, and later frames advance it by dt,
      // so the timer stops while paused.
      if (api != null && IsCoop()) {
        if (forceNextLevel || api.NumDynamicAsteroids <= 0 || coopScoring.LeftToShoot <= 0) {
          if (delayedNextLevel == null) {
            if (assistant != null) assistant.SetMissionComplete();
            delayedNextLevel =
              Util.newWaitingDelegate(3f,
                                      /* pause length */
                                      remaining => {
                                        ScreenManager.DrawStringCentered(ScreenManager.Font, hudText,
                                                                         string.Format("Level {0} complete", currentLevel),
                                                                         0f, 1f);
                                      },
                                      () => gameplayStatus = GameplayStatus.StartBuildingLevel
                );
            if (this.NumActive == 1) {
              // Completing level 4 records 5, unless a higher level is already stored.
              OptionsMenuScreen.HighestLevel = Math.Max(OptionsMenuScreen.HighestLevel, currentLevel + 1);
            }
          } else {
            delayedNextLevel.Update(dt);
          }
        }
      }

      // Game over is ignored while a level transition is pending. The score table and options are
      // saved at most once each.
      if (coopScoring != null && coopScoring.IsGameOver() && delayedNextLevel == null) {
        if (assistant != null) assistant.SetMissionFailure();
        if (IsCoop() && NumActive == 1 && !scoresSaved) {
          UpdateScoreTable();
        }
        if (NumActive == 1 && !highestLevelSaved) {
          var gsmg = (GameStateManagementGame)ScreenManager.Game;
          if (gsmg.StorageComponent.IsUserStorageEnabled) {
            OptionsMenuScreen.Save(gsmg.StorageComponent);
          }
          highestLevelSaved = true;
        }
        // The timers are created once. The adjective comes from score thresholds; for example,
        // 450000 gives "Good". The adjective appears after 1 s, and after 5 s it is replaced by
        // "Game Over" while the comment timer is dropped.
        if (delayedComment == null && delayedGameOver == null) {
          string adjective;
          if (IsCoop()) {
            int score = GetCoopScore();
            if (score >= 1000000) adjective = @"Amazing";
            else if (score >= 600000) adjective = @"Impressive";
            else if (score >= 300000) adjective = @"Good";
            else if (score >= 100000) adjective = @"Satisfactory";
            else if (score >= 10000) adjective = @"Mediocre";
            else adjective = @"...";
          } else {
            adjective = string.Empty;
          }

          delayedComment =
            Util.newDelayedDelegate(1f,
                                    () => {
                                      deadText = adjective;
                                    });

          delayedGameOver =
            Util.newDelayedDelegate(5f,
                                    () => {
                                      delayedComment = null;
                                      deadText = @"Game Over";
                                    });
        }

        if (delayedComment != null) {
          // These timers advance by real elapsed time instead of dt, so they keep running even
          // while the simulation is paused.
          delayedComment.Update((float) gameTime.ElapsedGameTime.TotalSeconds);
        }
        if (delayedGameOver != null) {
          delayedGameOver.Update((float) gameTime.ElapsedGameTime.TotalSeconds);
        }
      }
    }

    /// <summary>
    /// Each axis is reset to 0 and then summed from its keys, so opposite keys cancel: holding Up
    /// and Down gives Vertical 0. W gives 0.8 thrust, or 1 with LeftShift, which also switches
    /// turning into rolling.
    /// </summary>
    private void processKeyboard_Std(ShipInputState shipInput, bool invertY, KeyboardState kb) {
      shipInput.Vertical = 0;
      if (kb.IsKeyDown(Keys.Down)) shipInput.Vertical += invertY ? 1 : -1;
      if (kb.IsKeyDown(Keys.Up)) shipInput.Vertical += invertY ? -1 : 1;

      shipInput.Horizontal = 0;
      if (kb.IsKeyDown(Keys.Left)) shipInput.Horizontal -= 1;
      if (kb.IsKeyDown(Keys.Right)) shipInput.Horizontal += 1;
      shipInput.IsRolling = kb.IsKeyDown(Keys.LeftShift);

      shipInput.Accel = 0;
      if (kb.IsKeyDown(Keys.W)) shipInput.Accel += kb.IsKeyDown(Keys.LeftShift) ? 1 : 0.8f;
      if (kb.IsKeyDown(Keys.S)) shipInput.Accel -= 1;

      shipInput.Up = 0;
      if (kb.IsKeyDown(Keys.E)) shipInput.Up += 1;
      if (kb.IsKeyDown(Keys.Q)) shipInput.Up -= 1;

      shipInput.Right = 0;
      if (kb.IsKeyDown(Keys.D)) shipInput.Right += 1;
      if (kb.IsKeyDown(Keys.A)) shipInput.Right -= 1;

      shipInput.Shooting = kb.IsKeyDown(Keys.Space);
      shipInput.MissileTriggerPressed = kb.IsKeyDown(Keys.LeftControl) || kb.IsKeyDown(Keys.RightControl);
      shipInput.AutoPilotIsOn = kb.IsKeyDown(Keys.PageUp);
      shipInput.BrakeIsOn = kb.IsKeyDown(Keys.X);

      if (kb.IsKeyDown(Keys.F1)) {
        // F1 fires a missile directly through the API without going through ShipInputState.
        api.Firemissile();
      }
    }

    /// <summary>
    /// The aiming stick drives pitch (negated when invertY is set) and yaw, or roll while it is
    /// clicked. The other stick's X axis drives strafing.
    /// </summary>
    private void processPad_RightAims(ShipInputState shipInput, bool invertY, GamePadState pad_state) {
      shipInput.Vertical = (invertY ? -1.0f : 1.0f) * pad_state.ThumbSticks.Right.Y;
      shipInput.IsRolling = pad_state.IsButtonDown(Buttons.RightStick);
      shipInput.Horizontal = pad_state.ThumbSticks.Right.X;
      shipInput.Right = pad_state.ThumbSticks.Left.X;
    }

    private void processPad_LeftAims(ShipInputState shipInput, bool invertY, GamePadState pad_state) {
      shipInput.Vertical = (invertY ? -1.0f : 1.0f) * pad_state.ThumbSticks.Left.Y;
      shipInput.IsRolling = pad_state.IsButtonDown(Buttons.LeftStick);
      shipInput.Horizontal = pad_state.ThumbSticks.Left.X;
      shipInput.Right = pad_state.ThumbSticks.Right.X;
    }

    /// <summary>
    /// Thrust is the right trigger minus the left, so full right and half left gives 0.5. The
    /// non-aiming stick's Y axis drives vertical movement.
    /// </summary>
    private void processPad_TriggerThrust(ShipInputState shipInput, bool sideLeft, GamePadState pad_state) {
      shipInput.Accel = pad_state.Triggers.Right - pad_state.Triggers.Left;
      if (sideLeft) {
        shipInput.Up = pad_state.ThumbSticks.Left.Y;
      } else {
        shipInput.Up = pad_state.ThumbSticks.Right.Y;
      }
    }

    /// <summary>
    /// The roles are swapped: the triggers drive vertical movement, and the non-aiming stick's Y
    /// axis drives thrust.
    /// </summary>
    private void processPad_TriggerVertical(ShipInputState shipInput, bool sideLeft, GamePadState pad_state) {
      shipInput.Up = pad_state.Triggers.Right - pad_state.Triggers.Left;
      if (sideLeft) {
        shipInput.Accel = pad_state.ThumbSticks.Left.Y;
      } else {
        shipInput.Accel = pad_state.ThumbSticks.Right.Y;
      }
    }

    /// <summary>
    /// A or the right shoulder shoots, the left shoulder fires missiles, X engages the autopilot
    /// and B brakes.
    /// </summary>
    private void processPad_Common(ShipInputState shipInput, GamePadState pad_state) {
      shipInput.MissileTriggerPressed = pad_state.IsButtonDown(Buttons.LeftShoulder);
      shipInput.Shooting = pad_state.IsButtonDown(Buttons.A) || pad_state.IsButtonDown(Buttons.RightShoulder);
      shipInput.AutoPilotIsOn = pad_state.IsButtonDown(Buttons.X);
      shipInput.BrakeIsOn = pad_state.IsButtonDown(Buttons.B);
    }

    /// <summary>
    /// Pausing comes first. It is triggered by the pause input or by any active slot's pad that was
    /// connected and now is not. Opening the pause menu pauses API sounds and the hook sounds and
    /// sets isPaused, and the menu's Exited handler reverses this. The early return skips all ship
    /// input for that frame.
    /// </summary>
    public override void HandleInput(InputState input) {
      if (input == null)
        throw new ArgumentNullException("input");
      PlayerIndex playerIndex;
      int playerNumber = (int)ControllingPlayer.Value;

      var kb = input.CurrentKeyboardStates[playerNumber];

      var disconnected = false;
      for (int i = 0; i < NumSlots; i++) {
        if (IsSlotActive(i)
            && !input.CurrentGamePadStates[i].IsConnected
            && input.GamePadWasConnected[i]) {
          disconnected = true;
        }
      }

      if (input.IsPauseGame(ControllingPlayer) || disconnected) {
        var pauseMenu = new PauseMenuScreen(() => new MainMenuScreen());
        pauseMenu.AddEntry(() => {
          ControllerScreen controllerScreen = new ControllerScreen();
          controllerScreen.IsMusicEnabled = false;
          ScreenManager.AddScreen(controllerScreen, ControllingPlayer);
        }, "Help", false);

        pauseMenu.IsMusicEnabled = false;
        pauseMenu.Exited += () => {
          foreach (var cb in onResume) cb();

          if (api != null) api.ResumeSounds();
          isPaused = false;
        };

        ScreenManager.AddScreen(pauseMenu, ControllingPlayer);

        if (api != null) api.PauseSounds();

        foreach (var cb in onPause) cb();
        isPaused = true;
        return;
      }

      for (int i = 0; i < NumSlots; i++) {
        if (IsSlotActive(i)) {
          var apiShip = apiShips[i];
          var playerIdx = (PlayerIndex)i;
          var pad_state = input.CurrentGamePadStates[i];
          var pads = processPad[i];

          // Once the game or match is over, all input is cleared so the ships stop, and the checks
          // below skip input handling.
          if ((IsCoop() && coopScoring.IsGameOver()) ||
              (IsDeathMatch() && (deathMatchScoring.IsTimeOver() || deathMatchScoring.IsScoreLimitReached()))) {
            shipInput[i].Accel = 0;
            shipInput[i].AutoPilotIsOn = false;
            shipInput[i].BrakeIsOn = false;
            shipInput[i].Horizontal = 0;
            shipInput[i].IsRolling = false;
            shipInput[i].MissileTriggerPressed = false;
            shipInput[i].Right = 0;
            shipInput[i].Shooting = false;
            shipInput[i].Up = 0;
            shipInput[i].Vertical = 0;
          }

          // Dead ships keep their last input here; UpdateShipCommands zeroes their thrust and
          // shooting.
          if (api.GetShipIsDead(apiShip)) continue;
          if (IsCoop() && coopScoring.IsGameOver()) continue;
          if (IsDeathMatch() && (deathMatchScoring.IsScoreLimitReached() || deathMatchScoring.IsTimeOver()))
            continue;

          // The pad takes priority. The keyboard is used only when the pad is disconnected and
          // this slot belongs to the controlling player.
          if (pad_state.IsConnected) {
            foreach (var process_pad in pads)
              process_pad(pad_state);
          } else if (processKeyboard != null && i == playerNumber) {
            processKeyboard(kb);
          }

          if (input.IsNewKeyPress(Keys.Tab, playerIdx, out playerIndex) ||
              input.IsNewButtonPress(Buttons.DPadRight, playerIdx, out playerIndex) ||
              input.IsNewButtonPress(Buttons.DPadLeft, playerIdx, out playerIndex)) {
            api.SwitchMinimap(apiShip);
          }

          if (input.IsNewKeyPress(Keys.Z, playerIdx, out playerIndex) ||
              input.IsNewButtonPress(Buttons.DPadUp, playerIdx, out playerIndex)) {
            api.MinimapZoomIn(apiShip);
          }

          if (input.IsNewButtonPress(Buttons.DPadDown, playerIdx, out playerIndex)) {
            api.MinimapZoomOut(apiShip);
          }

          // Scan mode is set every frame from the Y button, so releasing it turns scanning off.
          api.SetScanMode(apiShip, pad_state.Buttons.Y == ButtonState.Pressed);
        }
      }

      // After a coop game over, A or Enter returns to the main menu. The score screen is added on
      // top when scores were saved.
      if (IsCoop() && coopScoring.IsGameOver()) {
        if (input.CurrentGamePadStates[(int)ControllingPlayer.Value].IsButtonDown(Buttons.A) || kb.IsKeyDown(Keys.Enter)) {
          ExitScreen();
          ScreenManager.AddScreen(new BackgroundScreen(), ControllingPlayer);
          ScreenManager.AddScreen(new MainMenuScreen(), ControllingPlayer);
          if (scoresSaved) {
            ScreenManager.AddScreen(((GameStateManagementGame)ScreenManager.Game).Scores, ControllingPlayer);
          }
        }
      }

      if (IsDeathMatch()) {
        if (deathMatchScoring.IsTimeOver() || deathMatchScoring.IsScoreLimitReached()) {
          if (input.CurrentGamePadStates[(int)ControllingPlayer.Value].IsButtonDown(Buttons.A) || kb.IsKeyDown(Keys.Enter)) {
            ExitScreen();
            ScreenManager.AddScreen(new BackgroundScreen(), ControllingPlayer);
            ScreenManager.AddScreen(new MainMenuScreen(), ControllingPlayer);
          }
        }
      }
    }

    /// <summary>
    /// Uses table 0 for Normal mode and table 1 otherwise. The entry name is the gamertag, or
    /// "Player N" with a 1-based number when no gamer is signed in; for example, PlayerIndex.Two
    /// gives "Player 2". Nothing is saved or flagged when ControllingPlayer is null.
    /// </summary>
    private void UpdateScoreTable() {
      var scoreScreen = ((GameStateManagementGame)ScreenManager.Game).Scores;
      if (ControllingPlayer != null) {
        var player = Gamer.SignedInGamers[ControllingPlayer.Value];
        int scoreIndex = (gameMode == GameMode.Normal) ? 0 : 1;
        int score = GetCoopScore();
        int rank;
        if (player == null) {
          rank = scoreScreen.AddScore(scoreIndex, string.Format("Player {0}", (int)ControllingPlayer.Value + 1), score);
        } else {
          rank = scoreScreen.AddScore(scoreIndex, player.Gamertag, score);
        }
        scoreScreen.Save(Storage);
        scoreScreen.SetActiveRank(scoreIndex, rank);
        scoresSaved = true;
      }
    }

    private void DrawString(SpriteFont font, StringBuilder text, Vector2 pos, Color color, float scale) {
      hudText.DrawString(font, text, pos, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
    }

    private void DrawString(StringBuilder text, Vector2 pos, Color color, float scale) {
      DrawString(gameFont, text, pos, color, scale);
    }

    /// <summary>
    /// Copies each ship's input state into the API. Dead ships get zero thrust and no shooting.
    /// Rolling sends the horizontal input to roll and zeroes the turn, and otherwise the reverse,
    /// so only one of the two is active at a time.
    /// </summary>
    private void UpdateShipCommands() {
      for (int i = 0; i < NumSlots; i++) {
        if (IsSlotActive(i)) {
          var apiIdx = apiShips[i];
          if (api.GetShipIsDead(apiIdx)) {
            api.ShipForward(apiIdx, 0f);
            api.ShipRight(apiIdx, 0f);
            api.ShipUp(apiIdx, 0f);
            api.Shoot(apiIdx, false);
            continue;
          }

          var inputState = shipInput[i];
          api.ShipForward(apiIdx, inputState.Accel);
          api.ShipRight(apiIdx, inputState.Right);
          api.ShipUp(apiIdx, inputState.Up);
          api.Shoot(apiIdx, inputState.Shooting);
          api.ShootMissile(apiIdx, inputState.MissileTriggerPressed);

          if (inputState.IsRolling) {
            api.ShipRollRight(apiIdx, inputState.Horizontal);
            api.ShipPullTurn(apiIdx, 0f, 0f);
          } else {
            api.ShipPullTurn(apiIdx, inputState.Horizontal, inputState.Vertical);
            api.ShipRollRight(apiIdx, 0f);
          }

          if (inputState.AutoPilotIsOn) {
            api.AutoPilot(apiIdx);
          }

          if (inputState.BrakeIsOn) {
            api.ShipBrake(apiIdx);
          }
        }
      }
    }

    /// <summary>
    /// Frame order: ship commands, bloom preset, timing stats, simulation update and render,
    /// afterimage blend, bloom, HUD text, per-viewport overlays, then the transition fade.
    /// </summary>
    public override void Draw(GameTime gameTime) {
      if (gameplayStatus != GameplayStatus.BuildingLevel) {
        UpdateShipCommands();
      }

      // A single player who is dead or whose shock level is above 0.75 gets bloom preset 4; every
      // other case uses preset 5.
      if (numActive == 1 && (api.GetShipIsDead(0) || api.GetShockLevel(0) > 0.75f)) {
        Bloom.Settings = BloomSettings.PresetSettings[4];
      } else {
        Bloom.Settings = BloomSettings.PresetSettings[5];
      }

      frame_count++;
      fps_time += gameTime.ElapsedGameTime.TotalMilliseconds;
      if (fps_time > fps_period) {
        // For example, 8 frames over 130 ms gives 1000 * 8 / 130 ≈ 61.5 FPS.
        fps = 1000.0 * frame_count / fps_time;
        avg_render_time = acc_render_time / frame_count;
        avg_total_time = acc_total_time / frame_count;
        avg_update_time = acc_update_time / frame_count;
        frame_count = 0;
        fps_time = 0;
        acc_render_time = acc_total_time = acc_update_time = 0;
      }

      graphicsDevice.DepthStencilState = DepthStencilState.Default;
      graphicsDevice.BlendState = BlendState.Opaque;

      if (gameplayStatus != GameplayStatus.BuildingLevel) {
        var gt = isSimulationActive ? (float) gameTime.ElapsedGameTime.TotalSeconds : 0f;
        // The simulation advances here in Draw, not in Update, and it receives a time step of 0
        // while the simulation is inactive.
        var render = api.UpdateAndRender(gt, hudText);

        acc_render_time += render.render_time;
        acc_total_time += render.total_time;
        acc_update_time += render.update_time;

        var proj = api.Projection;
        foreach (var drawable in drawables) {
          drawable.Draw(proj, api.FieldSizeVector);
        }
      }

      // The previous frame's snapshot is drawn over the new frame at alpha 200/255 ≈ 0.78 when a
      // single player is shocked or dead, and at alpha 0 otherwise. The result is captured again,
      // so trails build up from frame to frame, and is then drawn back opaque before bloom.
      hudText.Begin();
      byte drawAlpha = 0;
      if (numActive == 1) {
        if (api.GetShockLevel(0) > 0 || api.GetShipIsDead(0)) {
          drawAlpha = 200;
        }
      }
      hudText.Draw(resolveTexture, Vector2.Zero, Color.White * (drawAlpha / 255f));
      hudText.End();
      ResolveBackBuffer(resolveTexture);

      hudText.Begin();
      hudText.Draw(resolveTexture, Vector2.Zero, Color.White);
      hudText.End();

      Bloom.Draw(gameTime);

      hudText.Begin();

      var text = new StringBuilder();

      if (IsCoop()) {
        var screenViewport = ScreenManager.GraphicsDevice.Viewport;

        var safeArea = screenViewport.TitleSafeArea;

        text.Remove(0, text.Length);

        // For example, level 3, score 250 and 12 left gives "L3: 0250 / 12".
        text.AppendFormat("L{2}: {0:D4} / {1}", GetCoopScore(), coopScoring.LeftToShoot, currentLevel);
        Vector2 pos;
        // One player gets the top-left, 30 px down. Two players get the top center. More players
        // get the screen center, where the quadrants meet.
        if (NumActive == 1) {
          pos = new Vector2(safeArea.Left, safeArea.Top + 30);
        } else if (NumActive == 2) {
          var text_size = ScreenManager.Font.MeasureString(text);
          pos = new Vector2(safeArea.Left + 0.5f * (safeArea.Width - text_size.X), safeArea.Top);
        } else {
          var text_size = ScreenManager.Font.MeasureString(text);
          pos = new Vector2(safeArea.Left + 0.5f * (safeArea.Width - text_size.X), safeArea.Top + 0.5f * (safeArea.Height - text_size.Y));
        }

        DrawString(ScreenManager.Font, text, pos, Color.Green, 1f);

        if (delayedNextLevel != null) {
          // Called between Begin and End because the timer's delegate draws its text with hudText.
          delayedNextLevel.CheckAndDo();
        }
      }

      if (introductionMessage != null) {
        introductionMessage.CheckAndDo();
      }

      hudText.End();

      // Per-ship overlays are drawn in each ship's own viewport. Sprite coordinates are relative
      // to the viewport, so the title-safe corner is shifted by the viewport origin.
      if (gameplayStatus != GameplayStatus.BuildingLevel) {
        var viewport_old = graphicsDevice.Viewport;
        for (int i = 0; i < NumSlots; i++) {
          if (IsSlotActive(i)) {
            var idx = apiShips[i];

            {
              /* Switch viewport and text. */
              var viewport = api.GetViewport(idx);
              graphicsDevice.Viewport = viewport;

              hudText.Begin();
              text.Remove(0, text.Length);
              var health = api.GetShipHealth(idx);
              text.AppendFormat("Health {0:F2}", health);
              var tsa = new Vector2(viewport.TitleSafeArea.Left - viewport.X,
                                    viewport.TitleSafeArea.Top - viewport.Y);
              if (IsDeathMatch()) {
                var pos = tsa + new Vector2(0, 20);
                text.Remove(0, text.Length);
                text.AppendFormat("{0:D4}", GetScore(idx));

                DrawString(ScreenManager.Font, text, pos, Color.Green, 1f);
              }
              hudText.End();

              // The cracked glass is scaled to the viewport width and centered vertically, clamped
              // at the top. For example, a 640x360 viewport with a 1024x768 texture gives scale
              // 0.625, height 480 and a y of -60, clamped to 0.
              if (api.GetShipIsDead(idx)) {
                hudText.Begin(SpriteSortMode.Immediate, BlendState.Additive);
                var aspect = ((float)graphicsDevice.Viewport.Width) / crackedGlass.Width;
                var xpos = 0;
                var ypos = (0.5f * (graphicsDevice.Viewport.Height - aspect * crackedGlass.Height));
                if (ypos < 0) ypos = 0;
                var position = new Rectangle(xpos, (int)ypos, (int)(crackedGlass.Width * aspect),
                                             (int)(crackedGlass.Height * aspect));
                hudText.Draw(crackedGlass, position, Color.White);

                if (deadText != null) {
                  ScreenManager.DrawStringCentered(ScreenManager.Font, hudText,
                                                   deadText, 200f,
                                                   1.5f, Color.GreenYellow);
                }

                hudText.End();

                // The game-over timers fire only from here, so they run their actions only while
                // the ship in this viewport is dead.
                if (delayedGameOver != null) {
                  delayedGameOver.CheckAndDo();
                }
                if (delayedComment != null) {
                  delayedComment.CheckAndDo();
                }
              }

              hudText.Begin(SpriteSortMode.Immediate, BlendState.Additive);

              // The reticle is scaled to one eighth of the viewport width, keeps its aspect ratio
              // and is centered. For example, width 1280 with a 256 px texture gives a 160 px
              // reticle at x = 560.
              var aspect2 = (0.125f * graphicsDevice.Viewport.Width) / sights[i].Width;
              var xpos2 = (0.5f * (graphicsDevice.Viewport.Width - aspect2 * sights[i].Width));
              if (xpos2 < 0) xpos2 = 0;
              var ypos2 = (0.5f * (graphicsDevice.Viewport.Height - aspect2 * sights[i].Height));
              if (ypos2 < 0) ypos2 = 0;

              var position2 = new Rectangle((int)xpos2, (int)ypos2, (int)(sights[i].Width * aspect2),
                                            (int)(sights[i].Height * aspect2));
              hudText.Draw(sights[i], position2, Color.White);

              api.RenderMissileHUD(idx, hudText, missileMarker);
              // A 64x64 lock marker is centered on the acquisition point only when the ship has
              // missiles, a target and an acquisition position.
              if (api.GetShipNumMissiles(idx) > 0) {
                var target = api.TryGetShipTarget(idx);
                if (target != null) {
                  var acq = api.GetShipAcquisition(idx);
                  if (acq != null) {
                    var apos = acq.Value;

                    var width = 64;
                    var height = 64;
                    var marker = new Rectangle((int)apos.X - width / 2, (int)apos.Y - height / 2, width, height);
                    hudText.Draw(missileMarker, marker, Color.White);
                  }
                }
              }

              if (IsDeathMatch()) {
                if (deathMatchScoring.IsTimeOver() || deathMatchScoring.IsScoreLimitReached()) {
                  var advance = 0;

                  // The placing counts players with a strictly higher score, so tied players share
                  // a place. With scores 500, 800 and 800, both 800s are "1st" and 500 is "3rd".
                  for (int j = 0; j < NumActive; j++) {
                    if (j != idx && GetScore(j) > GetScore(idx)) advance++;
                  }

                  string message;
                  Color color;

                  if (advance == 0) {
                    color = Color.Gold;
                    message = "1st";
                  } else if (advance == 1) {
                    color = Color.Silver;
                    message = "2nd";
                  } else if (advance == 2) {
                    color = Color.Wheat;
                    message = "3rd";
                  } else if (advance == 3) {
                    color = Color.GreenYellow;
                    message = "4th";
                  } else {
                    message = string.Empty;
                    color = Color.Gray;
                  }

                  if (!string.IsNullOrEmpty(message)) {
                    ScreenManager.DrawStringCentered(ScreenManager.Font, hudText, message, 0f, 2.5f, color);
                  }
                }
              }

              hudText.End();
            }
          }
        }

        // Restoring the full viewport lets base.Draw and the fade cover the whole screen.
        graphicsDevice.Viewport = viewport_old;
      }

      base.Draw(gameTime);

      // During transitions the screen fades by the inverse of TransitionAlpha.
      if (TransitionPosition > 0) {
        ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
      }
    }

    public bool IsDeathMatch() {
      return deathMatchScoring != null;
    }

    public int NumActive {
      get {
        return numActive;
      }
    }

    public bool IsCoop() {
      return coopScoring != null;
    }

    /// <summary>
    /// The player argument is an API ship index, as Draw passes it. This needs deathmatch scoring.
    /// </summary>
    public int GetScore(int player) {
      return deathMatchScoring.GetScore(player);
    }

    /// <summary>
    /// This needs coop scoring.
    /// </summary>
    public int GetCoopScore() {
      return coopScoring.GetScore();
    }
  }
}
