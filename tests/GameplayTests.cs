/*
 * Drives a single-player game from the main menu the way a player would, then checks what happens
 * through the gameplay screen's private API, the saved storage and the screen stack. Play walks
 * the menus into a running GameplayScreen, and Api pulls out the api field that most later checks
 * read. Keys go into the static list that Keyboard reads, and the pad is a virtual SDL device
 * whose state is pumped through the platform's loop. Several tests also edit the field's arrays
 * between frames to place asteroids or powerups. The last test reads level data alone, with no
 * game running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;
using AsteroidHunter;
using Asteroids;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Tests.GameTests;

namespace Tests
{
    /// <summary>
    /// Playing alone, from the main menu as the player gets there. Keys are held as SDL's key
    /// events leave them for Keyboard.GetState, and the pad is a virtual SDL game controller; the
    /// game's state is read from its API (the screen's private api field).
    /// </summary>
    public class GameplayTests
    {
        /// <summary>
        /// Used to reach private instance members by reflection: the screen's fields and the
        /// platform's field and method.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// The SDL2 shared library that the P/Invoke declarations below load. Its soname form means
        /// the pad tests need this library on the loader path.
        /// </summary>
        const string Sdl = "libSDL2-2.0.so.0";
        /// <summary>
        /// Button indices on the virtual pad. SetPad writes indices 0 to 14 on every call, so these
        /// must stay below the 15 buttons the device is attached with.
        /// </summary>
        const int PadA = 0, PadB = 1, PadY = 3, PadDPadUp = 11, PadDPadDown = 12, PadDPadRight = 14;
        /// <summary>
        /// Axis indices on the virtual pad. They must stay below the 6 axes the device is attached
        /// with.
        /// </summary>
        const int PadRightX = 2, PadRightTrigger = 5;

        /// <summary>
        /// SDL returns the new device index, or a negative value on failure.
        /// </summary>
        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);
        [DllImport(Sdl)] static extern int SDL_JoystickDetachVirtual(int device);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int device);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr pad, int button, byte down);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr pad, int axis, short value);

        /// <summary>
        /// Play alone, in the mode chosen, with the first ship; in normal mode the level is
        /// chosen down from the highest unlocked one.
        /// </summary>
        static GameplayScreen Play(GameStateManagementGame game, bool superHealth, int level = 1)
        {
            // Enter takes the main menu's top entry. On the next menu, Down moves from the first
            // mode to the one-ship mode, and the following Enter confirms it. The third Enter
            // takes the first ship.
            Press(game, Keys.Enter);
            if (superHealth)
                Press(game, Keys.Down);
            Press(game, Keys.Enter);
            Press(game, Keys.Enter);
            // The level screen shows only when more than one level is unlocked, and it opens on
            // the highest. Each Left steps one level down: with HighestLevel 5 and level 2, the
            // loop presses three times.
            if (Top(game) is LevelSelectionScreen)
            {
                for (int shown = OptionsMenuScreen.HighestLevel; shown > level; shown--)
                    Press(game, Keys.Left);
                Send(game, Keys.Enter);
            }
            // The screen must be on top and finished transitioning before it is returned, so that
            // input and frames reach it as the player's would.
            TickUntil(game, () => Top(game) is GameplayScreen && Top(game).ScreenState == ScreenState.Active);
            return (GameplayScreen)Top(game);
        }

        static API.Api Api(GameplayScreen screen)
        {
            // The field name "api" must match the screen's private field. If it does not, GetField
            // returns null and every test fails here.
            return (API.Api)typeof(GameplayScreen).GetField("api", Private).GetValue(screen);
        }

        /// <summary>
        /// Keys stay held for every frame TickUntil runs until the condition holds. Callers pass ()
        /// =&gt; true to hold keys for as short a run as TickUntil gives.
        /// </summary>
        static void Hold(GameStateManagementGame game, Func<bool> until, params Keys[] keys)
        {
            // Each game's platform hands Keyboard the list that its key events fill.
            var held = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // AddRange appends to whatever is already held. The finally block empties the list
            // even when TickUntil throws, so no key stays held into a later step.
            held.AddRange(keys);
            try { TickUntil(game, until); }
            finally { held.Clear(); }
        }

        /// <summary>
        /// Game.Tick alone leaves SDL's events to the platform's loop, which a test runs here so
        /// that the pad's plugging and state reach GamePad.GetState.
        /// </summary>
        static void PumpEvents(GameStateManagementGame game)
        {
            // Both the private Platform field and its SdlRunLoop method are reached by name, so
            // they depend on MonoGame's internal member names.
            object platform = typeof(Game).GetField("Platform", Private).GetValue(game);
            platform.GetType().GetMethod("SdlRunLoop", Private).Invoke(platform, null);
        }

        static void SetPad(GameStateManagementGame game, IntPtr pad, int[] buttons, params int[] fullAxes)
        {
            // Every button and axis is written on each call, so whatever a call leaves out is
            // released. For example, SetPad with only PadB after PadA, the right trigger and right
            // X releases A and centres both axes.
            for (int button = 0; button < 15; button++)
                SDL_JoystickSetVirtualButton(pad, button, (byte)(buttons.Contains(button) ? 1 : 0));
            for (int axis = 0; axis < 6; axis++)
                SDL_JoystickSetVirtualAxis(pad, axis, (short)(fullAxes.Contains(axis) ? short.MaxValue : 0));
            // Pumping now makes the new state visible to GamePad.GetState before the next frame
            // reads it.
            PumpEvents(game);
        }

        /// <summary>
        /// An asteroid put against the ship at rest, taken into the field's partition by a frame,
        /// then sent at the ship at the speed given.
        /// </summary>
        static void Throw(GameStateManagementGame game, API.Api api, float speed)
        {
            var field = api.field.Value;
            var ship = field.ships[0];
            // This takes the first asteroid slot whose rank is not negative. If no slot qualifies,
            // FindIndex returns -1 and the next line throws.
            int rock = Array.FindIndex(field.asteroids.rank, rank => rank >= 0);
            // The asteroid is placed 3 units ahead of the ship along its heading.
            field.asteroids.pos[rock] = ship.physx.pos + 3 * ship.direction;
            field.asteroids.speed[rock] = Vector3.Zero;
            // One frame with the asteroid at rest lets the field take it into its partition before
            // it moves.
            game.Tick();
            // The field is read again after the tick, so the speed is written into the state that
            // frame left behind. Negating the heading sends the asteroid back at the ship.
            api.field.Value.asteroids.speed[rock] = -speed * ship.direction;
        }

        /// <summary>
        /// The io delegate receives a read callback, a completion action and a failure action. Both
        /// completion and failure set the event. On failure, read stays default, which is null for
        /// these class types.
        /// </summary>
        static T Saved<T>(Action<Action<FileStream>, Action, Action<Exception>> io)
        {
            T read = default(T);
            using (var done = new ManualResetEventSlim())
            {
                // Storage IO runs in order, so this read ends after the saves queued before it.
                io(stream => { using (stream) read = (T)new XmlSerializer(typeof(T)).Deserialize(stream); }, done.Set, e => done.Set());
                // The 10-second wait turns a save that never completes into a failed assertion
                // rather than a hung test.
                Assert.True(done.Wait(10000));
            }
            return read;
        }

        static float Speed(API.Api api)
        {
            return api.field.Value.ships[0].physx.speed.Length();
        }

        [Fact]
        public void NormalModeStartsAtTheChosenLevelAndTheOneShipModeAtTheHellFieldWithMoreHealth()
        {
            // Each mode gets a fresh game, so nothing from the first run carries into the second.
            foreach (bool superHealth in new[] { false, true })
                using (var game = AtMainMenu(NewGame()))
                {
                    var api = Api(Play(game, superHealth, level: 2));
                    var field = api.field.Value;
                    // Level 2: 100 asteroids of rank 1 (9 pieces each) in a field of 500, 5 to shoot.
                    // One ship: 20 of rank 2 (73 each) in 700, 500 to shoot, health 3 and no repairs.
                    Assert.Equal(superHealth ? (700f, 1460, 500, 3f) : (500f, 900, 5, 1f),
                                 (field.field_size, api.NumDynamicAsteroids, api.coop_reporter.LeftToShoot, api.GetShipHealth(0)));
                    // Only the normal mode's field has a full-shield powerup.
                    Assert.Equal(!superHealth, field.powerups.Any(p => p.kind.IsFullShield));
                }
        }

        [Fact]
        public void TheKeyboardFliesTheShipFiresLaunchesMinesAndSwitchesTheMinimap()
        {
            using (var game = AtMainMenu(NewGame()))
            {
                var api = Api(Play(game, false));
                var heading = api.field.Value.ships[0].direction;
                // W, Space and Left are held together until all three effects show: speed above
                // 10, at least one fireball, and a changed heading.
                Hold(game, () => Speed(api) > 10 && api.field.Value.fireballs.Length > 0 && api.field.Value.ships[0].direction != heading, Keys.W, Keys.Space, Keys.Left);
                Assert.True(Speed(api) > 10);
                Assert.NotEmpty(api.field.Value.fireballs);
                // For unit vectors, a dot product under 0.999 means the ship turned by more than
                // about 2.6 degrees.
                Assert.True(Vector3.Dot(api.field.Value.ships[0].direction, heading) < 0.999f);
                float speed = Speed(api);
                // Holding X alone must bring the speed below half of what the previous step
                // reached.
                Hold(game, () => Speed(api) < speed / 2, Keys.X);
                Assert.True(Speed(api) < speed / 2);

                // Tab and Z are each held for one short run. Together they must leave minimap 0 on
                // MovingAsteroids at zoom 4.
                Hold(game, () => true, Keys.Tab);
                Hold(game, () => true, Keys.Z);
                Assert.Equal((API.MinimapType.MovingAsteroids, 4f), (api.minimap_types[0], api.minimap_zooms[0]));
                // F1 must put at least one missile into the field.
                Hold(game, () => true, Keys.F1);
                Assert.NotEmpty(api.field.Value.missiles);
            }
        }

        [Fact]
        public void APadFliesTheShipScansSwitchesTheMinimapAndUnpluggedPausesTheGame()
        {
            OptionsMenuScreen.thumbControl = ThumbControlSchemes.RIGHT_THUMB_AIMS;
            OptionsMenuScreen.triggerControl = TriggerControlSchemes.TRIGGER_THRUST;
            using (var game = AtMainMenu(NewGame()))
            {
                var screen = Play(game, false);
                var api = Api(screen);
                var heading = api.field.Value.ships[0].direction;
                // Attaching 6 axes and 15 buttons matches the ranges that SetPad writes.
                int device = SDL_JoystickAttachVirtual(1, 6, 15, 0);   // 1: a game controller
                try
                {
                    // This pump delivers the attach event before the device is opened and first
                    // set.
                    PumpEvents(game);
                    IntPtr pad = SDL_JoystickOpen(device);
                    // A is held and the right trigger and right X are at full, so the wait below
                    // needs thrust, fire and a turn.
                    SetPad(game, pad, new[] { PadA }, PadRightTrigger, PadRightX);
                    TickUntil(game, () => Speed(api) > 10 && api.field.Value.fireballs.Length > 0 && api.field.Value.ships[0].direction != heading);
                    Assert.True(Speed(api) > 10);
                    Assert.NotEmpty(api.field.Value.fireballs);
                    Assert.True(Vector3.Dot(api.field.Value.ships[0].direction, heading) < 0.999f);
                    float speed = Speed(api);
                    // Only B is held: the trigger and stick return to centre, and speed must fall
                    // below half.
                    SetPad(game, pad, new[] { PadB });
                    TickUntil(game, () => Speed(api) < speed / 2);
                    Assert.True(Speed(api) < speed / 2);

                    // Y and two D-pad buttons are pressed in a single frame; one tick must switch
                    // scanning on and set the minimap.
                    SetPad(game, pad, new[] { PadY, PadDPadRight, PadDPadUp });
                    game.Tick();
                    Assert.True(api.scan_modes[0].IsScanning);
                    Assert.Equal((API.MinimapType.MovingAsteroids, 4f), (api.minimap_types[0], api.minimap_zooms[0]));
                    // D-pad down alone returns scanning to Normal and the zoom to 1.
                    SetPad(game, pad, new[] { PadDPadDown });
                    game.Tick();
                    Assert.Equal((ApiTypes.ScanMode.Normal, 1f), (api.scan_modes[0], api.minimap_zooms[0]));
                }
                finally
                {
                    // Detaching in finally unplugs the device even when an assertion fails; the
                    // pump then delivers the removal to the game.
                    SDL_JoystickDetachVirtual(device);
                    PumpEvents(game);
                }
                // The frame after the pad disappears must put the pause menu on top.
                game.Tick();
                Assert.IsType<PauseMenuScreen>(Top(game));
            }
        }

        [Fact]
        public void AsteroidsMoveBreakWhenShotAndHitTheShipWhichAFullShieldRepairs()
        {
            using (var game = AtMainMenu(NewGame()))
            {
                var api = Api(Play(game, false));
                // The positions are copied, so the comparison after the tick is against their
                // earlier values.
                var start = (Vector3[])api.field.Value.asteroids.pos.Clone();
                game.Tick();
                var field = api.field.Value;
                var ship = field.ships[0];
                Assert.NotEqual(start, field.asteroids.pos);

                // A shot at one put still in the line of fire breaks an asteroid and scores. It
                // stands beyond the fireball's first step, which is taken unchecked as it is made.
                int target = Array.IndexOf(field.asteroids.rank, 0);
                // Placing the asteroid 400 ahead keeps it past the fireball's unchecked first step
                // but in its path.
                field.asteroids.pos[target] = ship.physx.pos + 400 * ship.direction;
                field.asteroids.speed[target] = Vector3.Zero;
                Hold(game, () => true, Keys.Space);
                TickUntil(game, () => api.field.Value.fireballs.Length == 0);
                // One rank-0 asteroid broken gives a score of 100 and lowers the goal from 5 to 4.
                Assert.Equal((100, 4), (api.coop_reporter.GetScore(), api.coop_reporter.LeftToShoot));

                // One thrown at the ship pushes it and takes health.
                Throw(game, api, 10);
                TickUntil(game, () => api.GetShipHealth(0) < 1);
                // The range shows the hit cost health without destroying the ship.
                Assert.InRange(api.GetShipHealth(0), 0.01f, 0.99f);
                Assert.True(Speed(api) > 0);

                // A full shield that the ship catches repairs it.
                field = api.field.Value;
                int shield = Array.FindIndex(field.powerups, p => p.kind.IsFullShield);
                var powerup = field.powerups[shield];
                // The shield is rebuilt at the ship's position with zero motion vectors; every
                // other value is copied from the old powerup, so the ship catches it on the next
                // frames.
                field.powerups[shield] = new Powerup.State(new HeavyObject.State(powerup.physx.props, field.ships[0].physx.pos, Vector3.Zero, Vector3.Zero, Vector3.Zero), 0f, powerup.kind, powerup.radius, false);
                TickUntil(game, () => api.GetShipHealth(0) == 1);
                Assert.Equal(1f, api.GetShipHealth(0));
                // A caught powerup stays in the array but is hidden.
                Assert.True(api.field.Value.powerups[shield].hidden);
            }
        }

        [Fact]
        public void AClearedFieldCompletesTheLevelUnlocksTheNextAndBuildsItBehindTheWaitScreen()
        {
            // HighestLevel is static and is both read and written by the game, so its value is
            // saved here and restored in finally.
            int highest = OptionsMenuScreen.HighestLevel;
            OptionsMenuScreen.HighestLevel = 1;   // with one level unlocked, the game starts at once
            try
            {
                using (var game = AtMainMenu(NewGame()))
                {
                    var screen = Play(game, false);
                    var api = Api(screen);
                    api.BreakAllAsteroids();   // level 1's asteroids have rank 0: none is left
                    game.Tick();
                    // The next level is unlocked on the very first frame after the field is
                    // cleared.
                    Assert.Equal(2, OptionsMenuScreen.HighestLevel);
                    Assert.Same(screen, Top(game));   // the message shows for 3 seconds first
                    TickUntil(game, () => Top(game) is LoadingScreen);
                    Assert.IsType<LoadingScreen>(Top(game));
                    // The same screen instance comes back to host level 2.
                    TickUntil(game, () => Top(game) == screen);
                    Assert.Same(screen, Top(game));
                    // Level 2: 100 asteroids of rank 1, 5 to shoot.
                    Assert.Equal((900, 5), (api.NumDynamicAsteroids, api.coop_reporter.LeftToShoot));
                }
            }
            finally
            {
                OptionsMenuScreen.HighestLevel = highest;
            }
        }

        [Fact]
        public void LosingTheOnlyShipRatesTheScoreSavesItAndTheOptionsAndEnterLeadsToTheScores()
        {
            using (var game = AtMainMenu(NewGame()))
            {
                var screen = Play(game, true);
                var api = Api(screen);
                // A hit at speed 200 must kill the one-ship mode's ship even with health 3.
                Throw(game, api, 200);
                TickUntil(game, () => api.GetShipIsDead(0));
                Assert.True(api.coop_reporter.IsGameOver());

                var deadText = typeof(GameplayScreen).GetField("deadText", Private);
                // deadText stays null until the game-over sequence sets it. It shows the score's
                // rating first and "Game Over" after.
                TickUntil(game, () => deadText.GetValue(screen) != null);
                Assert.Equal("...", deadText.GetValue(screen));   // the rating of a score under 10000
                TickUntil(game, () => "Game Over".Equals(deadText.GetValue(screen)));
                Assert.Equal("Game Over", deadText.GetValue(screen));

                var scores = Saved<ScoreTable>((read, done, failed) => game.StorageComponent.DoTitleStorageIO("scores", FileMode.Open, read, done, failed));
                Assert.Empty(scores.scores[0]);
                Assert.Equal("Player 1", Assert.Single(scores.scores[1]).PlayerName);   // "You've only got one"
                var options = Saved<OptionsData>((read, done, failed) => game.StorageComponent.DoUserStorageIO("options", "options", FileMode.Open, read, done, failed));
                Assert.Equal(OptionsMenuScreen.HighestLevel, options.highestLevel);

                Press(game, Keys.Enter);
                // Enter from game over leaves exactly three screens: the background, the main menu
                // and the score table.
                Assert.Equal(new[] { typeof(BackgroundScreen), typeof(MainMenuScreen), typeof(ScoreTableScreen) }, game.ScreenManager.GetScreens().Select(s => s.GetType()));
                Assert.Equal(1, typeof(ScoreTableScreen).GetField("category", Private).GetValue(game.Scores));
            }
        }

        [Fact]
        public void EscapePausesTheGameWhichResumesShowsHelpAndQuitsToTheMainMenuAfterConfirmation()
        {
            using (var game = AtMainMenu(NewGame()))
            {
                var screen = Play(game, false);
                var api = Api(screen);
                Press(game, Keys.Escape);
                Assert.IsType<PauseMenuScreen>(Top(game));
                float time = api.field.Value.total_time;
                game.Tick();
                // A frame under the pause menu must not advance the field's time.
                Assert.Equal(time, api.field.Value.total_time);
                Press(game, Keys.Enter);   // Resume game
                Assert.Same(screen, Top(game));
                TickUntil(game, () => api.field.Value.total_time > time);
                Assert.True(api.field.Value.total_time > time);

                Press(game, Keys.Escape);
                Press(game, Keys.Up);   // round to Help
                Press(game, Keys.Enter);
                Assert.IsType<ControllerScreen>(Top(game));
                Press(game, Keys.Escape);
                Press(game, Keys.Up);   // Return to main menu
                Press(game, Keys.Enter);
                Assert.IsType<MessageBoxScreen>(Top(game));
                Press(game, Keys.Enter);
                TickUntil(game, () => Top(game) is MainMenuScreen);
                Assert.Equal(new[] { typeof(BackgroundScreen), typeof(MainMenuScreen) }, game.ScreenManager.GetScreens().Select(s => s.GetType()));
            }
        }

        [Fact]
        public void TheSonarBeepsFasterAsAMissileClosesInAndNoFasterOnceItHasStruck()
        {
            using (var game = AtMainMenu(NewGame()))
            {
                var sonar = Api(Play(game, false)).missileHandlers[0];
                // The handler is a delegate. Its Target is the object holding a public "state"
                // field, which is reached by name.
                var state = (SonarState)sonar.Target.GetType().GetField("state").GetValue(sonar.Target);
                sonar(0.1f, 0f);   // the distance at impact
                sonar(0.1f, 100f);
                // After a call at distance 0, a call at distance 100 must leave the accumulator no
                // higher than 1.32.
                Assert.InRange(state.sonarTimeAcc, 0, 0.66 * 2);   // under the interval at 100
            }
        }

        [Fact]
        public void TheAssistantAnnouncesAChangeOnceTheClipPlayingEndsAndWarnsOfCollisions()
        {
            using (var game = AtMainMenu(NewGame()))
            {
                // The level's first frame announced the full shield; no more frames run here.
                var assistant = (AssistantVoices.Assistant)typeof(GameplayScreen).GetField("assistant", Private).GetValue(Play(game, false));
                // Cues play in real time rather than per frame, so the test spins for up to 10
                // seconds until none is playing.
                Assert.True(SpinWait.SpinUntil(() => !assistant.someCuePlaying(), 10000));
                assistant.Health = 0.6f;
                assistant.Update(0.1f);
                Assert.True(assistant.cue_field_medium.IsPlaying);
                assistant.SetMissionComplete();
                assistant.Update(0.1f);
                // While the medium cue plays, the completion cue waits instead of playing.
                Assert.False(assistant.cue_mission_complete.has_played);
                Assert.True(SpinWait.SpinUntil(() => !assistant.someCuePlaying(), 10000));
                assistant.Update(0.1f);
                Assert.True(assistant.cue_mission_complete.has_played);

                Assert.True(SpinWait.SpinUntil(() => !assistant.someCuePlaying(), 10000));
                // The statuses are set directly, so the next Update compares them with the last
                // ones and must play the warning cue.
                assistant.cur_vals.contents = new AssistantVoices.Statuses(true, 0.6f, true, false);
                assistant.Update(0.1f);
                Assert.True(assistant.cue_warning.has_played);
            }
        }

        [Fact]
        public void ClosingTheWindowDuringALevelLeavesNoThreadThatKeepsTheProcessAlive()
        {
            API.Api api;
            using (var game = AtMainMenu(NewGame()))
            {
                api = Api(Play(game, false));
                game.Exit();   // as closing the window does; the next frame exits the game
                // Exit only requests the end; this frame is the one that exits the game.
                game.Tick();
            }
            var jobs = (Thread)typeof(XNAUtils.JobQueueProcessor.Processor).GetField("thread", Private).GetValue(api.backgroundJobs);
            // Each thread must have ended or be a background thread, since only foreground threads
            // keep a .NET process alive.
            Assert.All(new[] { api.thread, jobs }, thread => Assert.True(!thread.IsAlive || thread.IsBackground));
        }

        [Fact]
        public void LevelNumbersPickTheirLevelsOrHellAndBriefingsStateTheGoalAndMinePeriod()
        {
            // Levels 0 to 12 and coop levels 0 to 6 include the numbers at both ends of the played
            // range.
            var levels = Enumerable.Range(0, 13).Select(DifficultySetting.GetLevel).ToArray();
            var coop = Enumerable.Range(0, 7).Select(DifficultySetting.GetCoopLevel).ToArray();
            foreach (var level in levels.Concat(coop))
            {
                // Only briefings that state a goal or a period are checked, and each number stated
                // must match the level's data.
                var goal = Regex.Match(level.Introduction, @"Shoot (\d+)");
                if (goal.Success)
                    Assert.Equal(level.NumAsteroidsGoal, int.Parse(goal.Groups[1].Value));
                var mines = Regex.Match(level.Introduction, @"(\d+)s before");
                if (mines.Success)
                    Assert.Equal(level.Field.MissilePeriod, float.Parse(mines.Groups[1].Value));
            }
            // 1 to 11 are each their own level; any other number is hell.
            Assert.Equal(11, levels.Skip(1).Take(11).Select(l => l.Introduction).Distinct().Count());
            // 0, 12 and -1 all fall outside 1 to 11, and each must give the hell level.
            Assert.All(new[] { levels[0], levels[12], DifficultySetting.GetLevel(-1) },
                       l => Assert.Equal((500, 2, "You are still here?!"), (l.NumAsteroidsGoal, l.Rank, l.Introduction)));
            Assert.Equal(new[] { 0 }.Concat(Enumerable.Repeat(1, 10)), levels.Skip(1).Take(11).Select(l => l.Rank));
            // Level 1 has 300 asteroid slots; levels 2 to 11 each have 375.
            Assert.Equal(new[] { 300 }.Concat(Enumerable.Repeat(375, 10)), levels.Skip(1).Take(11).Select(l => l.NumAsteroidSlots));
            Assert.Equal(5, coop.Skip(1).Take(5).Select(l => l.Introduction).Distinct().Count());
            // Coop levels 0 and 6 lie outside 1 to 5 and must give the same rank-2 farewell level.
            Assert.All(new[] { coop[0], coop[6] }, l => Assert.Equal((2, "Time to say goodbye."), (l.Rank, l.Introduction)));

            // The one-ship mode plays hell's field under its own briefing.
            var super = DifficultySetting.GetSuperHealthLevel();
            // The one-ship level must share hell's goal of 500, with a field of size 700, 20
            // asteroids and 3000 static ones.
            Assert.Equal((500, 700f, 20, 3000, "Good luck"), (super.NumAsteroidsGoal, super.Field.Size, super.Field.NumAsteroids, super.Field.NumStaticAsteroids, super.Introduction));
        }
    }
}
