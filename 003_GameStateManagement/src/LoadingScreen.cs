using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameStateManagement
{
    /// <summary>
    /// Load makes every screen on the stack exit, waits until they are gone and then adds the
    /// screens to load in their place. A slow load shows "Loading..." for a frame before the new
    /// screens load their content. NewWaitScreen puts a popup "Loading..." over the stack until
    /// NotifyLoadDone is called, which may happen on another thread.
    /// </summary>
    public class LoadingScreen : GameScreen
    {
        readonly bool loadingIsSlow;
        readonly GameScreen[] screensToLoad;
        bool otherScreensAreGone;
        volatile bool loadDone;

        LoadingScreen(bool loadingIsSlow, GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.screensToLoad = screensToLoad;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
        }

        public static void Load(ScreenManager screenManager, bool loadingIsSlow, PlayerIndex? controllingPlayer, params GameScreen[] screensToLoad)
        {
            foreach (GameScreen screen in screenManager.GetScreens())
                screen.ExitScreen();
            screenManager.AddScreen(new LoadingScreen(loadingIsSlow, screensToLoad), controllingPlayer);
        }

        public static LoadingScreen NewWaitScreen(ScreenManager screenManager, PlayerIndex? controllingPlayer)
        {
            LoadingScreen waitScreen = new LoadingScreen(true, null);
            waitScreen.IsPopup = true;
            screenManager.AddScreen(waitScreen, controllingPlayer);
            return waitScreen;
        }

        public void NotifyLoadDone()
        {
            loadDone = true;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (screensToLoad == null)
            {
                if (loadDone && !IsExiting)
                    ExitScreen();
            }
            else if (otherScreensAreGone)
            {
                ScreenManager.RemoveScreen(this);
                foreach (GameScreen screen in screensToLoad)
                    if (screen != null)
                        ScreenManager.AddScreen(screen, ControllingPlayer);
                ScreenManager.Game.ResetElapsedTime();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // The screens are swapped at the next Update, once this screen stands alone and, for
            // a slow load, has been drawn once.
            if (ScreenState == ScreenState.Active && ScreenManager.GetScreens().Length == 1)
                otherScreensAreGone = true;
            if (loadingIsSlow)
            {
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                spriteBatch.Begin();
                ScreenManager.DrawStringCentered(ScreenManager.Font, spriteBatch, "Loading...", 0, 1, Color.White * (TransitionAlpha / 255f));
                spriteBatch.End();
            }
        }
    }
}
