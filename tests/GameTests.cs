/*
 * Drives the whole game through its menus as a player would. NewGame builds a game with sound sent
 * to a file and, by default, empty user storage; AtMainMenu runs the first frame and presses Enter
 * at the title. Press hands one key or button to the topmost screen and ticks until every screen
 * is Active or Hidden, so each assertion sees the menu after its transition. Options and colours
 * are static on OptionsMenuScreen and so carry over between games in one process, which lets the
 * options test load in one game what another saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using AsteroidHunter;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The game's menus as a player meets them: the game starts as Program does, in trial with
    /// nobody signed in, and each key or button press goes to the topmost screen.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// Native setenv from libc changes the process environment itself, where native libraries
        /// read it.
        /// </summary>
        [DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);

        internal static GameStateManagementGame NewGame(bool freshStorage = true)
        {
            // With no sound device, openal-soft writes the game's sound to a file. It reads the
            // process environment, which Environment.SetEnvironmentVariable leaves alone.
            string config = Path.Combine(Path.GetTempPath(), "menus-alsoft.conf");
            File.WriteAllText(config, "[general]\ndrivers=wave\n[wave]\nfile=/tmp/menus.wav\n");
            // The last argument 0 keeps a value that is already set, so the first call's setting
            // stays for the whole process.
            setenv("ALSOFT_CONF", config, 0);
            if (freshStorage)
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            return new GameStateManagementGame();
        }

        internal static GameStateManagementGame AtMainMenu(GameStateManagementGame game)
        {
            // One frame brings up the title screen, and Enter there opens the main menu.
            game.RunOneFrame();
            Press(game, Keys.Enter);
            return game;
        }

        internal static GameScreen Top(GameStateManagementGame game)
        {
            // The last screen in the manager's list is the topmost one.
            return game.ScreenManager.GetScreens().Last();
        }

        /// <summary>
        /// The input goes straight to the top screen's HandleInput without ticking; both devices
        /// use player one's slot, and button 0 means no gamepad button.
        /// </summary>
        internal static void Send(GameStateManagementGame game, Keys key, Buttons button = 0)
        {
            var input = new InputState();
            input.CurrentKeyboardStates[0] = new KeyboardState(key);
            input.CurrentGamePadStates[0] = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(button), new GamePadDPad());
            Top(game).HandleInput(input);
        }

        /// <summary>
        /// Sends the press and runs frames until no screen is in a transition.
        /// </summary>
        internal static void Press(GameStateManagementGame game, Keys key, Buttons button = 0)
        {
            Send(game, key, button);
            TickUntil(game, () => game.ScreenManager.GetScreens().All(s => s.ScreenState == ScreenState.Active || s.ScreenState == ScreenState.Hidden));
        }

        internal static void TickUntil(GameStateManagementGame game, Func<bool> done)
        {
            // The loop always ticks at least once and gives up after 30 s without failing, which
            // leaves it to the caller's asserts to catch a screen that never came.
            var deadline = DateTime.UtcNow.AddSeconds(30);
            do game.Tick();
            while (!done() && DateTime.UtcNow < deadline);
        }

        /// <summary>
        /// The four settings that the options menu changes, read together so that two snapshots
        /// compare in one step.
        /// </summary>
        static (ThumbControlSchemes, TriggerControlSchemes, Choice, float) Settings()
        {
            return (OptionsMenuScreen.thumbControl, OptionsMenuScreen.triggerControl, OptionsMenuScreen.invertY, OptionsMenuScreen.MenuMusicVolume);
        }

        [Fact]
        public void EnterAtTheTitleOpensTheTrialMainMenuWithStorageAndScores()
        {
            using (var game = NewGame())
            {
                bool scoresLoaded = false;
                // Attached before the title is left, so a quick score load is not missed.
                game.Scores.ScoresLoaded += () => scoresLoaded = true;
                AtMainMenu(game);
                var menu = Assert.IsType<MainMenuScreen>(Top(game));
                Assert.Equal(PlayerIndex.One, menu.ControllingPlayer);
                Assert.True(game.StorageComponent.IsTitleStorageEnabled && game.StorageComponent.IsUserStorageEnabled);
                Assert.True(SpinWait.SpinUntil(() => scoresLoaded, 10000));

                // In trial the multiplayer entries take no room, and Buy is drawn but unavailable
                // (grey) with nobody signed in.
                var entries = (IList<MenuEntry>)typeof(MenuScreen).GetProperty("MenuEntries", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
                // MenuEntries is not public, so it is read by reflection; entries 1, 2 and 7 are
                // the two multiplayer entries and Buy.
                Assert.Equal(new[] { "New coop game", "New deathmatch", "Buy full game" }, new[] { entries[1].Text, entries[2].Text, entries[7].Text });
                // Height 0 is how the hidden multiplayer entries take no room.
                Assert.Equal(new[] { 0, 0 }, new[] { entries[1].GetHeight(menu), entries[2].GetHeight(menu) });
                Assert.NotEqual(0, entries[7].GetHeight(menu));
                Assert.False(entries[7].IsAvailable(PlayerIndex.One));
            }
        }

        [Fact]
        public void OptionsEntriesChangeTheirSettingsWhichTheNextGameLoads()
        {
            // Queues a read of the options file and waits for it to end; success and failure both
            // set the event, since only the waiting matters.
            void WaitForTheSave(GameStateManagementGame game)
            {
                using (var written = new ManualResetEventSlim())
                {
                    // Storage IO runs in order, so this read ends after the save.
                    game.StorageComponent.DoUserStorageIO("options", "options", FileMode.Open, s => { }, written.Set, e => written.Set());
                    Assert.True(written.Wait(10000));
                }
            }

            // Holds the settings that the second game must load.
            var saved = Settings();
            using (var game = AtMainMenu(NewGame()))
            {
                Press(game, Keys.Down);   // Play alone to Options, over the hidden multiplayer entries
                Press(game, Keys.Enter);
                Assert.IsType<OptionsMenuScreen>(Top(game));
                var before = Settings();
                // Enter changes the first entry, and each Down then Enter changes the next: three
                // option switches and one volume step.
                foreach (Keys key in new[] { Keys.Enter, Keys.Down, Keys.Enter, Keys.Down, Keys.Enter, Keys.Down, Keys.Enter })
                    Press(game, key);
                saved = Settings();
                Assert.NotEqual(before.Item1, saved.Item1);
                Assert.NotEqual(before.Item2, saved.Item2);
                Assert.NotEqual(before.Item3, saved.Item3);
                // Each press of the volume entry lowers the menu music by 0.125, and the screen
                // manager's factor follows it.
                Assert.Equal(before.Item4 - 0.125f, saved.Item4);
                Assert.Equal(saved.Item4, game.ScreenManager.MusicVolumeFactor);

                Press(game, Keys.Escape);   // leaving saves to user storage
                Assert.IsType<MainMenuScreen>(Top(game));
                WaitForTheSave(game);
            }
            var current = OptionsMenuScreen.Options;
            // Uses the first game's data directory, so the options it saved load here.
            using (var game = AtMainMenu(NewGame(freshStorage: false)))
            {
                // Loading puts a new object in Options and sets the music factor, so the test
                // waits for both.
                Assert.True(SpinWait.SpinUntil(() => OptionsMenuScreen.Options != current && game.ScreenManager.MusicVolumeFactor == saved.Item4, 10000));
                Assert.Equal(saved, Settings());

                // A file from a newer build loads, and closing the options leaves it as it was.
                string file = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), Assembly.GetEntryAssembly().GetName().Name, "Player1", "options", "options");
                // The saved file's version 8 becomes 9.
                File.WriteAllText(file, File.ReadAllText(file).Replace("<version>8</version>", "<version>9</version>"));
                current = OptionsMenuScreen.Options;
                // Requesting user storage again makes the game load the changed file.
                game.StorageComponent.RequestUserStorage(PlayerIndex.One);
                TickUntil(game, () => OptionsMenuScreen.Options != current);
                // Opens and closes the options with no changes, which saves them again.
                Press(game, Keys.Down);
                Press(game, Keys.Enter);
                Press(game, Keys.Escape);
                WaitForTheSave(game);
                OptionsMenuScreen.Options.version = 8;   // the options shared with the next tests
                // The save keeps version 9, the version read from the file.
                Assert.Contains("<version>9</version>", File.ReadAllText(file));
            }
        }

        [Fact]
        public void TheColourChooserSetsAnOptionColourAndResetRestoresTheDefaults()
        {
            using (var game = AtMainMenu(NewGame()))
            {
                // Options is one Down from Play alone; from there four Downs reach the colour
                // entry.
                Press(game, Keys.Down);
                Press(game, Keys.Enter);
                foreach (Keys key in new[] { Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter })
                    Press(game, key);
                Assert.IsType<ColorChooserScreen>(Top(game));
                var staticColor = OptionsMenuScreen.StaticAsteroidColor;
                Press(game, Keys.PageUp);   // the second item, big asteroids
                Press(game, Keys.Right);    // more red
                Assert.Equal(staticColor, OptionsMenuScreen.StaticAsteroidColor);
                var big = OptionsMenuScreen.BigAsteroidColor;
                // Right raised only the red of the big-asteroid colour, which started from
                // LightSkyBlue.
                Assert.True(big.R > Color.LightSkyBlue.R);
                Assert.Equal(new[] { Color.LightSkyBlue.G, Color.LightSkyBlue.B }, new[] { big.G, big.B });

                Press(game, Keys.Escape);
                Assert.IsType<OptionsMenuScreen>(Top(game));
                // The options screen has kept its selection on the colour entry, so one Down
                // reaches Reset colors.
                Press(game, Keys.Down);
                Press(game, Keys.Enter);   // Reset colors
                Assert.Equal(Color.LightSkyBlue, OptionsMenuScreen.BigAsteroidColor);
            }
        }

        [Fact]
        public void HelpShowsTheControllerAndCreditsOpenAndBothLeadBack()
        {
            using (var game = AtMainMenu(NewGame()))
            {
                // Two Downs from Play alone reach the help entry below Options.
                Press(game, Keys.Down);
                Press(game, Keys.Down);
                Press(game, Keys.Enter);
                Assert.IsType<ControllerScreen>(Top(game));
                Press(game, Keys.Escape);
                Assert.IsType<MainMenuScreen>(Top(game));
                // Back at the main menu the selection is still on help, so one Down reaches
                // Credits.
                Press(game, Keys.Down);
                Press(game, Keys.Enter);
                Assert.IsType<CreditsScreen>(Top(game));
                // Enter closes the credits and goes back to the main menu.
                Press(game, Keys.Enter);
                Assert.IsType<MainMenuScreen>(Top(game));
            }
        }

        [Fact]
        public void ScoresShowTwoCategoriesSwitchedWithTheShoulderButtons()
        {
            using (var game = AtMainMenu(NewGame()))
            {
                Press(game, Keys.Up);   // round to Exit
                Press(game, Keys.Up);   // over the unavailable Buy to Scores
                Press(game, Keys.Enter);
                Assert.Same(game.Scores, Top(game));
                // category is private, so it is read by reflection after each button.
                var category = typeof(ScoreTableScreen).GetField("category", BindingFlags.NonPublic | BindingFlags.Instance);
                var shown = new List<object> { category.GetValue(game.Scores) };
                foreach (Buttons button in new[] { Buttons.RightShoulder, Buttons.RightShoulder, Buttons.LeftShoulder })
                {
                    Press(game, Keys.None, button);
                    shown.Add(category.GetValue(game.Scores));
                }
                // The right shoulder goes from 0 to 1 and then wraps to 0; the left shoulder goes
                // back to 1.
                Assert.Equal(new object[] { 0, 1, 0, 1 }, shown);
                Press(game, Keys.Escape);
                Assert.IsType<MainMenuScreen>(Top(game));
            }
        }

        [Fact]
        public void ExitAsksForConfirmationThenEndsTheGame()
        {
            using (var game = AtMainMenu(NewGame()))
            {
                bool exiting = false;
                game.Exiting += (s, e) => exiting = true;
                Press(game, Keys.Up);   // Play alone wraps round to Exit
                Press(game, Keys.Enter);
                var box = Assert.IsType<MessageBoxScreen>(Top(game));
                box.AddUsage(Buttons.X, "no icon");   // drawn as its text alone
                // One tick draws the box, and without an answer the game does not exit.
                game.Tick();
                Assert.False(exiting);
                // Send and one Tick, not Press, so exactly one frame runs after Enter, and Exiting
                // is raised within it.
                Send(game, Keys.Enter);
                game.Tick();
                Assert.True(exiting);
            }
        }

        [Fact]
        public void PlayAloneGoesThroughModeAndShipToLevelSelectionOrStraightIntoTheGame()
        {
            // Runs once with the first game mode and once with the mode one Down below it.
            foreach (bool superHealth in new[] { false, true })
                using (var game = AtMainMenu(NewGame()))
                {
                    Press(game, Keys.Enter);
                    Assert.IsType<GameModeScreen>(Top(game));
                    if (superHealth)
                        Press(game, Keys.Down);
                    Press(game, Keys.Enter);
                    Assert.IsType<ShipSelectionScreen>(Top(game));
                    Press(game, Keys.Enter);
                    // Normal mode offers the levels unlocked so far (at least 5).
                    Assert.Equal(superHealth, !(Top(game) is LevelSelectionScreen));
                    if (!superHealth)
                        Send(game, Keys.Enter);
                    TickUntil(game, () => Top(game) is GameplayScreen);
                    // Gameplay ends up as the only screen.
                    Assert.IsType<GameplayScreen>(Assert.Single(game.ScreenManager.GetScreens()));
                }
        }

        class FailingScreen : GameScreen
        {
            /// <summary>
            /// Throwing here makes loading this screen's content fail.
            /// </summary>
            public override void LoadContent()
            {
                throw new InvalidDataException("missing content");
            }
        }

        [Fact]
        public void AScreenWhoseContentFailsShowsTheErrorScreenAndTheErrorEndsTheGame()
        {
            using (var game = NewGame())
            {
                game.ScreenManager.AddScreen(new FailingScreen(), null);
                // One frame and one tick are enough to put the error screen on top.
                game.RunOneFrame();
                game.Tick();
                // Checked by type name only.
                Assert.Equal("ErrorScreen", Top(game).GetType().Name);
                Send(game, Keys.Escape);
                // After Escape on the error screen, the next Tick throws, with the LoadContent
                // exception as its inner exception.
                var reported = Assert.Throws<Exception>(() => game.Tick());
                Assert.IsType<InvalidDataException>(reported.InnerException);
            }
        }
    }
}
