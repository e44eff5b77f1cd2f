#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace GameStateManagement
{
    /// <summary>
    /// A popup message box screen, used to display "are you sure?"
    /// confirmation messages.
    /// </summary>
    public class MessageBoxScreen : GameScreen
    {
        #region Fields

        string message;
        /// <summary>
        /// Entries keep insertion order. Each one draws as its own row below the message, in that
        /// order.
        /// </summary>
        List<KeyValuePair<Buttons, string>> buttonUsage =
            new List<KeyValuePair<Buttons, string>>();

        Texture2D gradientTexture;
        Texture2D buttonA, buttonB, buttonBack, buttonStart;

        #endregion

        #region Events

        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        #endregion

        #region Initialization


        /// <summary>
        /// Constructor automatically includes the standard "A=ok, B=cancel"
        /// usage text prompt.
        /// </summary>
        public MessageBoxScreen(string message)
            : this(message, true)
        { }


        /// <summary>
        /// Constructor lets the caller specify whether to include the standard
        /// "A=ok, B=cancel" usage text prompt.
        /// </summary>
        public MessageBoxScreen(string message, bool includeUsageText)
        {
            // The standard rows come first, and any later AddUsage calls are appended after them.
            if (includeUsageText)
            {
                AddUsage(Buttons.A, "ok");
                AddUsage(Buttons.B, "cancel");
            }

            this.message = message;

            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        /// <summary>
        /// Add new usage string
        /// </summary>
        /// <param name="button">Button</param>
        /// <param name="txt">the usage to explain this button</param>
        public void AddUsage(Buttons button, string txt)
        {
            // Only A, B, Back and Start have icons in Draw. Any other button's row shows its text
            // alone.
            buttonUsage.Add(new KeyValuePair<Buttons, string>(button, txt));
        }

        /// <summary>
        /// Loads graphics content for this screen. This uses the shared ContentManager
        /// provided by the Game class, so the content will remain loaded forever.
        /// Whenever a subsequent MessageBoxScreen tries to load this same content,
        /// it will just get back another reference to the already loaded data.
        /// </summary>
        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;

            gradientTexture = content.Load<Texture2D>("gradient");
            buttonA = content.Load<Texture2D>("xboxControllerButtonA");
            buttonB = content.Load<Texture2D>("xboxControllerButtonB");
            buttonStart = content.Load<Texture2D>("xboxControllerStart");
            buttonBack = content.Load<Texture2D>("xboxControllerBack");
        }

        #endregion

        #region Handle Input
        /// <summary>
        /// Responds to user input, accepting or cancelling the message box.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            // We pass in our ControllingPlayer, which may either be null (to
            // accept input from any player) or a specific index. If we pass a null
            // controlling player, the InputState helper returns to us which player
            // actually provided the input. We pass that through to our Accepted and
            // Cancelled events, so they can tell which player triggered them.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Raise the accepted event, then exit the message box.
                if (Accepted != null)
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));

                // The box exits after the handler runs, whether or not any handler is attached.
                ExitScreen();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                // Raise the cancelled event, then exit the message box.
                if (Cancelled != null)
                    Cancelled(this, new PlayerIndexEventArgs(playerIndex));

                ExitScreen();
            }
        }

        #endregion

        #region Draw
        /// <summary>
        /// Draws the message box.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            // Button size
            Vector2 size = font.MeasureString("X");
            // The button icon is made square using the larger dimension of "X". It is then scaled
            // to 75%.
            if (size.X > size.Y)
                size.Y = size.X;
            else
                size.X = size.Y;
            size = size * 0.75f;
            // checks button height bigger than text height (for vertical offset)
            float heightDiff = 1.5f * (font.MeasureString("X").Y - size.Y);

            // Populates the list and finds the size of the text
            List<Vector2> lengths = new List<Vector2>(buttonUsage.Count);
            foreach (KeyValuePair<Buttons, string> entry in buttonUsage)
            {
                Vector2 len = font.MeasureString(entry.Value);
                // Each row's width includes the icon and a font-spacing gap, and its height is at
                // least the icon height.
                len.X += size.X + font.Spacing;
                if (len.Y < size.Y)
                    len.Y = size.Y;
                lengths.Add(len);
            }

            // Center the message text in the viewport.
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            // Calculates message size from popup (+ button text)
            Vector2 textSize = font.MeasureString(message);
            Vector2 totalSize = textSize;
            foreach (Vector2 len in lengths)
            {
                totalSize.Y += len.Y;
                totalSize.X = Math.Max(totalSize.X, len.X);
            }
            // The block centred here is the message plus all rows. The message sits at its
            // top-left and the rows stack beneath it.
            Vector2 textPosition = (viewportSize - totalSize) / 2;
            
            // The background includes a border somewhat larger than the text itself.
            const int hPad = 32;
            const int vPad = 16;

            // Casts truncate fractions. The border adds 32 pixels on each side horizontally and 16
            // pixels vertically.
            Rectangle backgroundRectangle = new Rectangle((int)textPosition.X - hPad,
                                                          (int)textPosition.Y - vPad,
                                                          (int)totalSize.X + hPad * 2,
                                                          (int)totalSize.Y + vPad * 2);


            // Fade the popup alpha during transitions.
            Color color = Color.White * (TransitionAlpha / 255f);


            spriteBatch.Begin();

            // Draw the background rectangle.
            spriteBatch.Draw(gradientTexture, backgroundRectangle, color);

            // Draw the message box text.
            spriteBatch.DrawString(font, message, textPosition, color);

            // Now buttons
            float buttonOffset = textSize.Y;
            for (int i = 0; i < buttonUsage.Count; i++)
            {
                // lengths is parallel to buttonUsage by index, because both were filled in the
                // same order.
                Vector2 len = lengths[i];
                // first pass - draw button
                Texture2D texture = null;
                switch (buttonUsage[i].Key)
                {
                    case Buttons.A: texture = buttonA; break;
                    case Buttons.B: texture = buttonB; break;
                    case Buttons.Back: texture = buttonBack; break;
                    case Buttons.Start: texture = buttonStart; break;
                }
                Rectangle buttonRectangle = new Rectangle((int)textPosition.X,
                        (int)(textPosition.Y + buttonOffset + heightDiff),//keep button at top, use heightDiff to correct
                        (int)size.X, (int)size.Y);
                if (texture != null)
                    spriteBatch.Draw(texture, buttonRectangle, color);
                // now the text
                Vector2 buttonString = new Vector2(
                    textPosition.X + size.X + font.Spacing,
                    (int)(textPosition.Y + buttonOffset));
                spriteBatch.DrawString(font, buttonUsage[i].Value, buttonString, color);
                // move on to next button
                buttonOffset += len.Y;
            }

            spriteBatch.End();
        }
        #endregion
    }
}
