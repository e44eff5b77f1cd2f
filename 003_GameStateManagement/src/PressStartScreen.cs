#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNAUtils.StorageComponent;
#endregion

namespace GameStateManagement
{
    /// <summary>
    /// The press start screen that prompts the user to press start.
    /// </summary>
    public class PressStartScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Seconds each button prompt stays visible before switching to the other one.
        /// </summary>
        const float timeShown = 1.0f;
        Texture2D textureA, textureStart, textureFront;
        bool showA = true;
        /// <summary>
        /// Starts at zero, so the prompt first switches on the first Draw that has nonzero elapsed
        /// time.
        /// </summary>
        float timer;

        /// <summary>
        /// Delegate to create a function that returns the MainMenuScreen 
        /// to add to the GameScreenManager stack. The screen is created lazily
        /// to reduce startup time for the game. If the game doesn't need
        /// a main menu, it can simply return null.
        /// </summary>
        public Func<GameScreen> GetMainMenuScreen = () => { return null; };
        #endregion

        #region OnScreenAdded
        /// <summary>
        /// Every time this screen is added, we need to clear the user storage
        /// </summary>
        public override void OnScreenAdded()
        {
            base.OnScreenAdded();
            Storage.ResetUserStorage();
        }
        #endregion

        #region Load
        /// <summary>
        /// Load the content for this screen
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            // load the texture for pressing start
            ContentManager content = ScreenManager.Game.Content;
            textureStart = content.Load<Texture2D>("xboxControllerStart");
            textureA = content.Load<Texture2D>("xboxControllerButtonA");
            textureFront = content.Load<Texture2D>("front");
        }

        #endregion

        #region Handle Input
        /// <summary>
        /// Handle user input
        /// </summary>
        /// <param name="input">the input from the user</param>
        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);
            // check for any start button press, and begin showing the main menu screen
            PlayerIndex index;
            // Passing null accepts a press from any player, and index reports which player
            // pressed. That same index then owns the main menu and the user storage request.
            if (input.IsNewButtonPress(Buttons.A, null, out index) ||
                input.IsNewButtonPress(Buttons.Start, null, out index) ||
                input.IsNewKeyPress(Keys.Space, null, out index) ||
                input.IsNewKeyPress(Keys.Enter, null, out index))
            {
                StorageComponent storage = Storage;
                GameScreen screen = GetMainMenuScreen();
                // A null main menu is allowed. The storage requests and the exit below still
                // happen.
                if (screen != null)
                {
                    ScreenManager.AddScreen(screen, index);
                }

                // the game will need to later load the storage
                if (storage != null)
                {
                    // request the title storage...
                    storage.RequestTitleStorage();

                    // ... and the user storage for this player
                    storage.RequestUserStorage(index);
                }

                // remove the start screen, the main menu will render next frame
                ExitScreen();
            }
        }

        #endregion

        #region Draw
        /// <summary>
        /// Draw the screen
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin();

            Rectangle fullscreen = new Rectangle(0, 0,
                ScreenManager.GraphicsDevice.Viewport.Width,
                ScreenManager.GraphicsDevice.Viewport.Height);
            spriteBatch.Draw(textureFront, fullscreen, Color.White);

            ScreenManager.DrawStringCentered(ScreenManager.Font, spriteBatch, "Press", 20, 1.1f);

            int buttonWidth = 48;
            Rectangle rect = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            // The button is centred horizontally in the title-safe area and sits 80 pixels below
            // its vertical centre. For a 1280x720 safe area at (0,0): x = (1280-48)/2 = 616, y =
            // 80 + (720-48)/2 = 416.
            Rectangle buttonRect = new Rectangle(rect.X + (rect.Width - buttonWidth) / 2, rect.Y + 80 +
                (rect.Height - buttonWidth) / 2, buttonWidth, buttonWidth);

            if (showA)
                spriteBatch.Draw(textureA, buttonRect, Color.White);
            else
                spriteBatch.Draw(textureStart, buttonRect, Color.White);
            spriteBatch.End();

            // flash the prompt
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // The timer counts down in Draw, so the flash rate follows the elapsed time of drawn
            // frames. It resets to timeShown after each switch.
            timer -= elapsed;
            if (timer < 0)
            {
                showA = !showA;
                timer = timeShown;
            }
        }
        #endregion
    }
}
