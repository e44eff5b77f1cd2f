/*
 * Tests the screen framework on its own: edge detection in InputState, menu moves over entries
 * whose availability follows trial mode and the signed-in gamer, the press-start screen, score
 * tables saved to and loaded from title storage, and the loading and wait screens. Each test gets
 * a ScreenManager and a storage component from NewManager, and screens get input through direct
 * HandleInput calls with a fresh InputState. The trial flag and signed-in gamers are static, so
 * the menu test puts them back for the other tests.
 */
using System;
using System.Threading;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    public class GameStateManagementTests
    {
        /// <summary>
        /// Zero total time and one second elapsed, so every Update or Draw given this sees a full
        /// second pass.
        /// </summary>
        static readonly GameTime Second = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1));

        /// <summary>
        /// Only player one's current keyboard state is set and the last state stays empty, so the
        /// key counts as a new press.
        /// </summary>
        static InputState Press(Keys key)
        {
            var input = new InputState();
            input.CurrentKeyboardStates[0] = new KeyboardState(key);
            return input;
        }

        class PlainScreen : GameScreen { }

        /// <summary>
        /// The storage comes back through the out parameter for the tests that use it; the manager
        /// is built on the same shared TestGame.
        /// </summary>
        static ScreenManager NewManager(out XNAUtils.StorageComponent.StorageComponent storage)
        {
            storage = TestGame.NewStorage();
            return new ScreenManager(TestGame.Game);
        }

        /// <summary>
        /// The handler is attached before Load so that a load ending at once still signals; the
        /// wait fails the test after 10 s.
        /// </summary>
        static void WaitForScores(ScoreTableScreen scores, XNAUtils.StorageComponent.StorageComponent storage)
        {
            using (var loaded = new ManualResetEventSlim())
            {
                scores.ScoresLoaded += loaded.Set;
                scores.Load(storage);
                Assert.True(loaded.Wait(10000));
            }
        }

        /// <summary>
        /// A menu in which entry i writes i into Chosen when selected, so a test can read which
        /// entry Enter landed on.
        /// </summary>
        class TestMenu : MenuScreen
        {
            public int Chosen = -1;
            public TestMenu(params FeatureAvailability[] entries) : base("Test")
            {
                for (int i = 0; i < entries.Length; i++)
                {
                    // A copy per iteration, so each handler records its own index and not the
                    // loop's final value.
                    int index = i;
                    var entry = new MenuEntry("Entry " + i) { Availability = entries[i] };
                    entry.Selected += (s, e) => Chosen = index;
                    MenuEntries.Add(entry);
                }
            }
            public int Select()
            {
                HandleInput(Press(Keys.Enter));
                return Chosen;
            }
            /// <summary>
            /// Presses the key to move, then Enter, and returns the selected entry; Chosen is never
            /// reset, so it holds the last selection.
            /// </summary>
            public int Move(Keys key)
            {
                HandleInput(Press(key));
                return Select();
            }
        }

        [Fact]
        public void InputStateReportsANewPressOnce()
        {
            var input = Press(Keys.Space);
            PlayerIndex player;
            // Space counts as menu select when no player is named (null).
            Assert.True(input.IsMenuSelect(null, out player));
            // Copying current into last turns the key into a held one, so it no longer selects.
            input.LastKeyboardStates[0] = input.CurrentKeyboardStates[0];
            Assert.False(input.IsMenuSelect(null, out player));
            input.CurrentGamePadStates[2] = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(Buttons.B), new GamePadDPad());
            // B on the third gamepad is a cancel, but not when only player One is asked about;
            // asked for anyone, it also reports the player who pressed.
            Assert.False(input.IsMenuCancel(PlayerIndex.One, out player));
            Assert.True(input.IsMenuCancel(null, out player));
            Assert.Equal(PlayerIndex.Three, player);
        }

        [Fact]
        public void MenuNavigationSkipsUnavailableEntriesAndFollowsTheTrialAnswer()
        {
            var menu = new TestMenu(FeatureAvailability.Unrestricted, FeatureAvailability.Restricted, FeatureAvailability.UpSale, FeatureAvailability.Unrestricted);
            XNAUtils.StorageComponent.StorageComponent storage;
            NewManager(out storage).AddScreen(menu, PlayerIndex.One);
            // The menu gets one Update before any input; Enter then selects entry 0, the starting
            // selection.
            menu.Update(Second, false, false);
            Assert.Equal(0, menu.Select());
            // Trial, nobody signed in: the full-game entry and the up-sale entry are both skipped.
            Assert.Equal(3, menu.Move(Keys.Down));
            // Moving down from the last available entry wraps to 0, and moving up from 0 wraps to
            // 3.
            Assert.Equal(0, menu.Move(Keys.Down));
            Assert.Equal(3, menu.Move(Keys.Up));

            var gamer = new SignedInGamer();
            gamer.Privileges.AllowPurchaseContent = true;
            // A signed-in gamer who may buy content makes the up-sale entry 2 available once the
            // menu is updated, so Up from 3 stops there.
            Gamer.SignedInGamers[PlayerIndex.One] = gamer;
            try
            {
                menu.Update(Second, false, false);
                Assert.Equal(2, menu.Move(Keys.Up));
                // Leaving trial makes the restricted entry 1 available too, so Down from 2 visits
                // 3, 0 and then 1.
                Guide.IsTrialMode = false;
                menu.Update(Second, false, false);
                Assert.Equal(3, menu.Move(Keys.Down));
                Assert.Equal(0, menu.Move(Keys.Down));
                Assert.Equal(1, menu.Move(Keys.Down));
            }
            finally
            {
                // Puts back the static trial flag and signed-in gamer that the other tests share.
                Guide.IsTrialMode = true;
                Gamer.SignedInGamers[PlayerIndex.One] = null;
            }
        }
    
        [Fact]
        public void PressStartOpensTheMainMenuAndAcquiresBothStorages()
        {
            XNAUtils.StorageComponent.StorageComponent storage;
            var manager = NewManager(out storage);
            var menu = new PlainScreen();
            // The press-start screen gets the main menu it opens from GetMainMenuScreen, here a
            // plain screen.
            var pressStart = new PressStartScreen { GetMainMenuScreen = () => menu };
            manager.AddScreen(pressStart, null);
            pressStart.HandleInput(Press(Keys.Enter));
            // The press-start screen has removed itself, leaving only the menu.
            Assert.Equal(new GameScreen[] { menu }, manager.GetScreens());
            // The menu is controlled by player One, whose keyboard sent Enter.
            Assert.Equal(PlayerIndex.One, menu.ControllingPlayer);
            // Both storages report enabled only after the storage component has been updated.
            storage.Update(Second);
            Assert.True(storage.IsTitleStorageEnabled && storage.IsUserStorageEnabled);
        }

        [Fact]
        public void ScoresSavedToTitleStorageLoadIntoANewTable()
        {
            XNAUtils.StorageComponent.StorageComponent storage;
            NewManager(out storage);
            // Title storage is requested and the component updated before the table loads or
            // saves.
            storage.RequestTitleStorage();
            storage.Update(Second);
            var scores = new ScoreTableScreen("Normal", "Hard");
            WaitForScores(scores, storage);   // no file yet
            // In an empty category the first score ranks 0, and an equal score after it ranks 1.
            Assert.Equal(0, scores.AddScore(1, "A", 500));
            Assert.Equal(1, scores.AddScore(1, "B", 500));   // a tie ranks below
            // The load below is started after this save on the same storage and reads what it
            // wrote.
            scores.Save(storage);
            var loaded = new ScoreTableScreen("Normal", "Hard");
            WaitForScores(loaded, storage);
            // C with 400 ranks below both loaded 500s, at 2, so both came back; category 0 stayed
            // empty, so D ranks 0 there.
            Assert.Equal(2, loaded.AddScore(1, "C", 400));
            Assert.Equal(0, loaded.AddScore(0, "D", 1));
        }

        [Fact]
        public void LoadingScreenReplacesTheStack()
        {
            XNAUtils.StorageComponent.StorageComponent storage;
            var manager = NewManager(out storage);
            manager.AddScreen(new PlainScreen(), null);
            manager.AddScreen(new PlainScreen(), null);
            var next = new PlainScreen();
            // The whole stack is replaced by one loading screen, which later brings in next for
            // player Two.
            LoadingScreen.Load(manager, false, PlayerIndex.Two, next);
            Assert.IsType<LoadingScreen>(Assert.Single(manager.GetScreens()));
            // Three frames of Update and Draw let the loading screen finish and put next in its
            // place.
            for (int frame = 0; frame < 3; frame++)
            {
                manager.Update(Second);
                manager.Draw(Second);
            }
            Assert.Equal(new GameScreen[] { next }, manager.GetScreens());
            Assert.Equal(PlayerIndex.Two, next.ControllingPlayer);

            // A wait screen goes on top of next and stays until NotifyLoadDone is called.
            var wait = LoadingScreen.NewWaitScreen(manager, null);
            manager.Update(Second);
            Assert.Equal(2, manager.GetScreens().Length);
            // NotifyLoadDone is called from another thread while the spin keeps running the
            // manager's Update, until the wait screen is gone.
            new Thread(wait.NotifyLoadDone).Start();
            SpinWait.SpinUntil(() => { manager.Update(Second); return manager.GetScreens().Length == 1; }, 10000);
            Assert.Equal(new GameScreen[] { next }, manager.GetScreens());
        }
    }
}
