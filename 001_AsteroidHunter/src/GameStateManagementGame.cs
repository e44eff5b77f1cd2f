/*
 * Sets up the game: a 1280x720 back buffer, plus the screen manager, gamer services and storage
 * components, with a background screen and a press-start screen on top. Storage events drive the
 * rest. Gaining title storage loads the score table, and gaining user storage loads the options
 * and then applies the menu music volume. Losing either storage only records a flag. Update turns
 * those flags into a small state machine: it asks the player through a Guide message box, waits
 * for the answer, then requests the device again. Title storage is settled fully before user
 * storage is handled. OnExiting rethrows any exception the screen manager reported.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using static Asteroids.ApiTypes;
using XNAUtils.StorageComponent;

using Microsoft.FSharp.Control;

namespace AsteroidHunter
{
    public class GameStateManagementGame : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        GameStateManagement.ScreenManager screenManager;
        StorageComponent storage;
        GamerServicesComponent gamerServices;
        GameStateManagement.ScoreTableScreen theScores;
        OptionsMenuScreen theOptions;
        GameStateManagement.PressStartScreen thePressStart;
        /// <summary>
        /// Requested means a loss was reported, Pending means the message box is open, and None
        /// means no loss or the box has been answered.
        /// </summary>
        GuideStates titleStorageLost;
        GuideStates userStorageLost;
        /// <summary>
        /// This is set by the message box callback when the player picks "Yes" (button 0), and
        /// cleared once the request is made.
        /// </summary>
        bool requestTitleStorage;
        bool requestUserStorage;
        public GameStateManagement.ScoreTableScreen Scores { get { return theScores; } }
        public OptionsMenuScreen Options { get { return theOptions; } }
        public StorageComponent StorageComponent { get { return storage; } }
        public GameStateManagement.PressStartScreen PressStart { get { return thePressStart; } }
        public GameStateManagement.ScreenManager ScreenManager { get { return screenManager; } }
        void SetSoundVolumeFromOptions()
        {
            // This is passed as the callback to OptionsMenuScreen.Load, so the volume is applied
            // only after options are loaded.
            ScreenManager.MusicVolumeFactor = OptionsMenuScreen.MenuMusicVolume;
        }
        public GameStateManagementGame()
        {
            Content.RootDirectory = "Content";

            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferredBackBufferFormat = SurfaceFormat.Bgr32;
            screenManager = new GameStateManagement.ScreenManager(this);

            Components.Add(screenManager);

            gamerServices = new GamerServicesComponent(this);
            Components.Add(gamerServices);

            storage = new StorageComponent(this);
            Components.Add(storage);

            theScores = new GameStateManagement.ScoreTableScreen("A new ship every morning", new string[]{"You've only got one"});
            theOptions = new OptionsMenuScreen();
            // The loss handlers only record state; the prompt itself is raised from Update.
            storage.TitleStorageAcquired += (src, ev) => { theScores.Load(storage); };
            storage.UserStorageAcquired += (src,ev) => { OptionsMenuScreen.Load(storage, SetSoundVolumeFromOptions); };
            storage.TitleStorageLost += (src, ev) => { titleStorageLost = GuideStates.Requested; };
            storage.UserStorageLost += (src, ev) => { userStorageLost = GuideStates.Requested; };
            // background screen
            screenManager.AddScreen(new GameStateManagement.BackgroundScreen(), null);
            // press start screen
            GameStateManagement.PressStartScreen pressStart = new GameStateManagement.PressStartScreen();
            // The main menu is created through a delegate, so each call yields a new
            // MainMenuScreen.
            pressStart.GetMainMenuScreen = () => new MainMenuScreen();
            screenManager.AddScreen(pressStart, null);
            thePressStart = pressStart;
        }

        protected override void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
        }

        protected override void Update(GameTime gameTime)
        {
            GameStateManagement.GameScreen[] screens;
            GameStateManagement.GameScreen screen;   
            base.Update(gameTime);
            // The box is opened only when the Guide is hidden. If it still throws
            // GuideAlreadyVisibleException, the state stays Requested and the next Update tries
            // again.
            if (titleStorageLost == GuideStates.Requested && !Guide.IsVisible)
                try
                {
                    Guide.BeginShowMessageBox("Storage device disconnected",
                    "The storage device used for scores was disconnected. Scores will not be saved unless a new device is selected. Would you like to select a device now?",
                    new string[] { "Yes", "No" }, 0, MessageBoxIcon.Alert, result => { if (Guide.EndShowMessageBox(result) == 0) requestTitleStorage = true; titleStorageLost = GuideStates.None; }, null);
                    // Pending stops the box from being reopened every frame. The callback resets
                    // the state to None whether the answer is Yes or No.
                    titleStorageLost = GuideStates.Pending;
                }
                catch (GuideAlreadyVisibleException)
                {
                    // no error, you may need several tries to retrieve the device
                    // on Xbox 360
                    // gotta retry later
                }
            // For example, after a "Yes" the callback sets the flag and returns the state to None,
            // so this block requests storage once and clears the flag.
            if (titleStorageLost == GuideStates.None && requestTitleStorage)
            {
                storage.RequestTitleStorage();
                requestTitleStorage = false;
            }
            // The user-storage prompt waits until the title prompt and its request are finished,
            // so the two boxes never overlap.
            if (titleStorageLost == GuideStates.None && !requestTitleStorage && userStorageLost == GuideStates.Requested && !Guide.IsVisible)
                try
                {
                    Guide.BeginShowMessageBox("Storage device disconnected",
                    "The storage device used for player progress was disconnected. Progress will not be saved unless a new device is selected. Would you like to select a device now?",
                    new string[] { "Yes", "No" }, 0, MessageBoxIcon.Alert, result => { if (Guide.EndShowMessageBox(result) == 0) requestUserStorage = true; userStorageLost = GuideStates.None; }, null);
                    userStorageLost = GuideStates.Pending;
                }
                catch (GuideAlreadyVisibleException)
                {
                    // no error, you may need several tries to retrieve the device
                    // on Xbox 360
                    // gotta retry later
                }

            // Storage is requested for the player controlling the topmost screen, which is the
            // last in the array. If there are no screens or that screen has no controlling player,
            // the request is dropped because the flag is cleared anyway.
            if (titleStorageLost == GuideStates.None && userStorageLost == GuideStates.None && !requestTitleStorage && requestUserStorage)
            {
                // Get the new controlling player, if there is one.
                screens = screenManager.GetScreens();
                if (screens.Length > 0)
                {
                    screen = screens[screens.Length - 1];
                    if (screen.ControllingPlayer != null)
                        storage.RequestUserStorage(screen.ControllingPlayer.Value);
                }
                // we're done requesting now
                requestUserStorage = false;
            }
        }

        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            // An exception the screen manager caught and displayed is rethrown on exit, wrapped as
            // the inner exception.
            if ((screenManager != null) && (screenManager.ReportedException != null))
            {
                throw new Exception("An exception was caught and displayed", screenManager.ReportedException);
            }
            base.OnExiting(sender, args);
        }

    }
}
