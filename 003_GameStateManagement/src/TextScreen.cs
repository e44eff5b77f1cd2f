using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace GameStateManagement
{
    /// <summary>
    /// A screen that scolls text
    /// </summary>
    public class TextScreen : GameScreen
    {
        #region Fields
        /// <summary>
        /// Every access is locked so lines can be changed from another thread. Otherwise the
        /// foreach in Draw would fail if the list changed while it enumerates.
        /// </summary>
        private List<string> lines = new List<string>();
        float offset;
        float velocity = 400f;
        /// <summary>
        /// Takes -1, 0 or 1. It starts at 0, so the text stays still until input arrives.
        /// </summary>
        float direction;
        SpriteFont font;
        #endregion

        #region Properties
        /// <summary>
        /// The velocity of the text
        /// </summary>
        public float Velocity { get { return velocity; } set { velocity = value; } }

        ///<summary>
        ///The SpriteFont to use
        ///</summary>
        public SpriteFont Font { get { return font; } set { font = value; } }
        #endregion

        #region Initialization
        /// <summary>
        /// Constructor.
        /// </summary>
        public TextScreen()
        {
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Add a line of text to scroll
        /// </summary>
        /// <param name="str">the line of text to add</param>
        public void AddLine(string str)
        {
            lock (lines)
            {
                lines.Add(str);
            }
        }

        /// <summary>
        /// Insert a line of text to scroll
        /// </summary>
        /// <param name="pos">the position to insert text</param>
        /// <param name="str">the line of text to insert</param>
        public void InsertLine(int pos, string str)
        {
            lock (lines)
            {
                lines.Insert(pos, str);
            }
        }

        /// <summary>
        /// Clear all lines
        /// </summary>
        public void ClearLines()
        {
            lock (lines)
            {
                lines.Clear();
            }
        }

        /// <summary>
        /// Update the screen
        /// </summary>
        /// <param name="gameTime">the current game- and timestatus</param>
        /// <param name="otherScreenHasFocus">is another screen in focus</param>
        /// <param name="coveredByOtherScreen">is the screen partly convered by another screen</param>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Offset is in pixels and has no bounds. At 400 px/s and 1/60 s per frame, it moves
            // about 6.7 pixels per frame.
            offset += velocity * (float)gameTime.ElapsedGameTime.TotalSeconds * direction;
        }

        #endregion

        #region OnScreenAdded
        /// <summary>
        /// Whenever this screen is added, load the default font if there was
        /// none specified
        /// </summary>
        public override void OnScreenAdded()
        {
            // A Font set before the screen is added is kept. Draw relies on font being non-null,
            // so the screen must be added before it draws.
            if (font == null)
            {
                font = ScreenManager.Font;
            }
        }
        #endregion

        #region Handle Input
        /// <summary>
        /// Respond to user input
        /// </summary>
        /// <param name="input">the input from the user</param>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            // Without a controlling player, all input is ignored, including the exit keys.
            if (ControllingPlayer == null)
                return;

            // The PlayerIndex value (0-3) indexes the per-player state arrays.
            int whichPlayer = (int)ControllingPlayer;

            // Current (held) states are used instead of new presses, so scrolling continues while
            // a key or button is held.
            KeyboardState keyboard = input.CurrentKeyboardStates[whichPlayer];
            GamePadState gamePad = input.CurrentGamePadStates[whichPlayer];

            // See if after pressing up/down we should move in that direction or
            // stop.
            if (keyboard.IsKeyDown(Keys.Down) ||
                gamePad.IsButtonDown(Buttons.LeftThumbstickDown) ||
                gamePad.IsButtonDown(Buttons.DPadDown))
            {
                // Down is checked first and wins when Up is also held. A negative direction moves
                // the text upward.
                direction = -1f;
            }
            else if (keyboard.IsKeyDown(Keys.Up) ||
                gamePad.IsButtonDown(Buttons.LeftThumbstickUp) ||
                gamePad.IsButtonDown(Buttons.DPadUp))
            {
                direction = 1f;
            }
            else
            {
                direction = 0;
            }

            // exit the screen on back
            // Only continue when pressed keys / buttons
            if (input.IsNewKeyPress(Keys.Escape, ControllingPlayer, out playerIndex) ||
                input.IsNewKeyPress(Keys.Space, ControllingPlayer, out playerIndex) ||
                input.IsNewKeyPress(Keys.Enter, ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Buttons.Back, ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Buttons.A, ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Buttons.B, ControllingPlayer, out playerIndex))
            {
                ExitScreen();
            }
        }
        #endregion

        #region Draw
        /// <summary>
        /// Draw this screen
        /// </summary>
        /// <param name="gameTime">the current game- and timestatus</param>
        public override void Draw(GameTime gameTime)
        {
            // Every line advances by the height of "T", whatever the content of the line.
            Vector2 lineSize = font.MeasureString("T");
            Viewport vp = ScreenManager.GraphicsDevice.Viewport;
            Rectangle titleSafe = vp.TitleSafeArea;
            // Offset is added to the title-safe top, so a positive offset moves the text down.
            Vector2 position = new Vector2(titleSafe.Left,
                        vp.TitleSafeArea.Top +  offset);

            ScreenManager.SpriteBatch.Begin();
            Color tintColor = Color.White * (TransitionAlpha / 255f);
            lock (lines)
            {
                foreach (string line in lines)
                {
                    ScreenManager.SpriteBatch.DrawString(font, line,
                        position, tintColor);
                    position.Y += lineSize.Y;
                }
            }
            ScreenManager.SpriteBatch.End();
        }
        #endregion
    }
}
