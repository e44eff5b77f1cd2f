/*
 * Shows a help screen with a top-down gamepad picture, a label beside each button and a yellow
 * highlight the player moves through the labels to read a longer hint. HandleInput moves
 * currentItem. Update rewrites the stick and trigger labels from the OptionsMenuScreen settings
 * each frame. Draw renders the image, both label columns and the hint. texts, extraHelp and
 * textPositions are parallel arrays indexed by the constants below, so they must keep eleven
 * entries in the same order.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameStateManagement;

namespace AsteroidHunter
{
    class ControllerScreen : GameScreen
    {
        /// <summary>
        /// Indices into the three parallel arrays: 0 to 4 are the left-hand labels and 5 to 10 the
        /// right-hand ones, a split Draw relies on by using rightTrigger as the column boundary.
        /// </summary>
        static readonly int leftTrigger = 0;
        static readonly int leftBumper   = 1;
        static readonly int leftStick    = 2;
        static readonly int dpadLeft     = 3;
        static readonly int dpadDown     = 4;
        static readonly int rightTrigger = 5;
        static readonly int rightBumper  = 6;
        static readonly int buttonY      = 7;
        static readonly int buttonX      = 8;
        static readonly int buttonB      = 9;
        static readonly int rightStick   =10;
        
        Texture2D controller;

        /// <summary>
        /// The empty entries are the stick and trigger labels, which Update fills from the chosen
        /// control schemes.
        /// </summary>
        string[] texts = new [] { "", 
            "Missile lock", "", "Cycle minimap", "Zoom minimap", "", 
            "Shoot", "Scanner", "Autopilot", "Autobrake", "" };

        string[] extraHelp = new string[] { "", 
            "Deathmatch only. Hold to acquire target while aiming at it", "", "Cycle through asteroid radar and tactical map", "Cycle through three zoom levels", "", 
            "Hold to keep shooting", "Hold to highlight destructible asteroids", "Hold to fly to nearest powerup", "Hold to slow down ship to a stop", ""
        };
        
        /// <summary>
        /// Anchors in the 1024 by 512 pixel space of the controller texture. Labels in the x 220
        /// column are right-aligned to end there, and those in the x 810 column start there.
        /// </summary>
        Vector2[] textPositions = new [] {    new Vector2(220f, 54f), 
                                        new Vector2(220f, 126f), 
                                        new Vector2(220f, 265f), 
                                        new Vector2(220f, 376f), 
                                        new Vector2(220f, 442f), 
                                        new Vector2(810f, 52f),
                                        new Vector2(810f, 120f),
                                        new Vector2(810f, 160f),
                                        new Vector2(810f, 204f),
                                        new Vector2(810f, 255f),
                                        new Vector2(810f, 404f) };
      
        int currentItem; // 0-4 are in clockwise order from left ctrl 
                    // 7-10 are from up to down on the right side
                         // 5-6 are the remaining triggers

        public ControllerScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            var content = ScreenManager.Game.Content;
            controller = content.Load<Texture2D>("con_top");
        }

        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;
            // Cancel does not return early, so a navigation press in the same frame still moves
            // the highlight.
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                ExitScreen();
            }

            if (input.IsMenuDown(ControllingPlayer))
            {
                currentItem = (currentItem+1)%11;
            }
            if (input.IsMenuUp(ControllingPlayer))
            {
                // Adding 10 modulo 11 steps back one without going negative, so 0 becomes 10.
                currentItem = (currentItem+10)%11;
            }

            if (input.IsMenuLeft(ControllingPlayer) || input.IsMenuRight(ControllingPlayer))
            {
                // Jumps six places to the other side: 0 goes to 6 and 4 to 10, but 6 goes to 1 and
                // 10 to 5, so repeated presses do not toggle between two labels.
                currentItem = (currentItem+6)%11;
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, 
                                                 bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Runs every frame so option changes show without reloading. A LAST value matches no
            // case and leaves the stick labels as they were.
            switch (OptionsMenuScreen.thumbControl)
            {
                case ThumbControlSchemes.LEFT_THUMB_AIMS:
                    texts[leftStick] = "Aim";
                    extraHelp[leftStick] = "Click to roll";
                    texts[rightStick] = "Strafe";
                    extraHelp[rightStick] = "Side thrusters";
                    break;
                case ThumbControlSchemes.RIGHT_THUMB_AIMS:
                    texts[rightStick] = "Aim";
                    extraHelp[rightStick] = "Click to roll";
                    texts[leftStick] = "Strafe";
                    extraHelp[leftStick] = "Side thrusters";
                    break;
            }

            switch (OptionsMenuScreen.triggerControl)
            {
                case TriggerControlSchemes.TRIGGER_VERTICAL:
                    texts[leftTrigger] = "Down thrust";
                    extraHelp[leftTrigger] = "Vertical movement";
                    texts[rightTrigger] = "Up thrust";
                    extraHelp[rightTrigger] = "Vertical movement";
                    break;
                case TriggerControlSchemes.TRIGGER_THRUST:
                    texts[leftTrigger] = "Brake thrust";
                    extraHelp[leftTrigger] = "Progressive";
                    texts[rightTrigger] = "Forward thrust";
                    extraHelp[rightTrigger] = "Triggers afterburner when fully pressed";
                    break;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            var spriteBatch = ScreenManager.SpriteBatch;
            var font = ScreenManager.Font2;

            // letterPos shifts right-column text one letter width right of its anchor, and
            // letterPos2 shifts left-column text one letter width left. Both raise the text half a
            // letter height so it centres on the anchor.
            var letterSize = font.MeasureString("X");
            var letterPos = letterSize; letterPos.Y = -letterPos.Y/2; 
            var letterPos2 = letterPos; letterPos2.X = -letterPos2.X; 

            var vp = ScreenManager.GraphicsDevice.Viewport;
            var screen = vp.TitleSafeArea;
            
            // Scales the 1024 by 512 artwork to 80 percent of the title-safe width and centres it.
            // With a 1280 wide safe area, zoom is 1.0 and the image starts 128 pixels in.
            float zoom = 0.8f*screen.Width/1024f;
            Vector2 pos = new Vector2(
                screen.Left + (screen.Width - zoom*1024f)/2f, 
                screen.Top + (screen.Height - zoom*512f)/2f);

            Color color = new Color(255, 255, 255); 
            // TransitionPosition 0 gives full opacity 255 and 1 gives transparent, so the whole
            // screen fades with its transition.
            byte alpha = (byte)MathHelper.Lerp(255f, 0f, TransitionPosition);
            color.A = alpha;
            Color highlight = new Color(255, 255, 0); 
            highlight.A = alpha;
            Color friendly = new Color(255, 255, 255); 
            friendly.A = alpha;
           
            spriteBatch.Begin();
            
            spriteBatch.Draw(controller, new Rectangle(
                (int) pos.X, (int) pos.Y, 
                (int) (zoom*1024f), (int)(zoom*512f)), friendly);
            // Left column: indices below rightTrigger, right-aligned.
            for (int i=0; i<rightTrigger; i++) {
                ScreenManager.DrawStringRight(font, spriteBatch, 
                    texts[i], pos+letterPos2+zoom*textPositions[i], 
                    1f, i==currentItem?highlight:color);
            }
            // Right column: rightTrigger through rightStick inclusive, left-aligned.
            for (int i=rightTrigger; i<=rightStick; i++) {
                spriteBatch.DrawString(font, 
                    texts[i], pos+letterPos+zoom*textPositions[i], 
                    i==currentItem?highlight:color, 
                    0f, Vector2.Zero, 1f, 
                    SpriteEffects.None, 0f);
            }
            // Centred horizontally, one letter height above half the safe area's height.
            ScreenManager.DrawStringCentered(font, spriteBatch, 
                extraHelp[currentItem], screen.Height/2-letterSize.Y, 0.8f);
            spriteBatch.End();
        }
    }
}
