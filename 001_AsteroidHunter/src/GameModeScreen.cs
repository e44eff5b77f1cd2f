/*
 * Lets the player pick between two game modes and, under the menu, cycles a help text for the
 * highlighted mode one sentence at a time. Highlighting an entry rebuilds a chain of timed steps
 * held in op, and Update advances the current step each frame. When a step finishes, its callback
 * replaces op with the next step, wrapping back to the first. Choosing an entry pushes
 * ShipSelectionScreen with the matching GameMode and removes this screen.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using GameStateManagement;
using AsteroidHunter;
using Asteroids;

namespace AsteroidHunter
{
    class GameModeScreen : MenuScreen
    {
        /// <summary>
        /// Seconds each help sentence stays up, including a 0.2 s fade in and a 0.2 s fade out.
        /// </summary>
        const float textTime = 3f;
        Util.DelayedOperation op = null;
        string text = "";
        Color textColor = Color.YellowGreen;

        public GameModeScreen () : base("Game mode") {
            var survivalMenuEntry = new MenuEntry("A new ship every morning");
            var superHealthMenuEntry = new MenuEntry("You've only got one");

            survivalMenuEntry.Highlighted += survival_Highlighted;
            survivalMenuEntry.Selected += survival_Selected;
            superHealthMenuEntry.Highlighted += superHealth_Highlighted;
            superHealthMenuEntry.Selected += superHealth_Selected;

            MenuEntries.Add(survivalMenuEntry);
            MenuEntries.Add(superHealthMenuEntry);

            // Starts with the survival text, matching the first entry added.
            makeDelayedOpSurvival();
        }

        void superHealth_Selected (object sender, PlayerIndexEventArgs e) {
            ScreenManager.AddScreen(
                new ShipSelectionScreen(AsteroidHunter.GameMode.SuperHealth), e.PlayerIndex);

            // Exits so the mode menu does not stay beneath ship selection.
            ExitScreen();
        }

        void survival_Selected (object sender, PlayerIndexEventArgs e) {
            ScreenManager.AddScreen(
                new ShipSelectionScreen(AsteroidHunter.GameMode.Normal), e.PlayerIndex);

            ExitScreen();
        }

        void superHealth_Highlighted (object sender, PlayerIndexEventArgs e) {
            makeDelayedOpSuper();
        }

        void survival_Highlighted (object sender, PlayerIndexEventArgs e) {
            makeDelayedOpSurvival();
        }

        private void makeDelayedOpSuper () {
            makeDelayedOp ("Start with super health. No repairs available. One single level.");
        }
        private void makeDelayedOpSurvival() {
            makeDelayedOp("Start with normal health. Full repair powerups\nare available. Ships are fully repaired\nwhen starting new levels");
        }
        private void makeDelayedOp (string helpText) {
            // Splits on every period and trims, so the super health text yields "Start with super
            // health", "No repairs available", "One single level" and an empty last fragment,
            // which shows as a blank pause in the cycle. Line breaks inside a sentence survive the
            // trim.
            string[] fragments = helpText.Split('.');
            string[] trimmedFragments = fragments.Select (
                (string s) => s.Trim()).ToArray();

            // Replacing op drops any sequence in progress, so the new text starts from its first
            // sentence.
            op = makeDelayedOp (trimmedFragments, 0);
        }

        private void setColor (float t) {
            // Alpha ramps over the first and last 0.2 s of the textTime window, scaled by
            // TransitionAlpha; t = 0.1 gives half of TransitionAlpha, and t = 2.9 gives (3 - 2.9)
            // / 0.2, half again.
            if (t < 0.2f) {
                textColor.A = (byte) (TransitionAlpha * t / 0.2f);
            } else if (t > textTime - 0.2f) {
                textColor.A = (byte) (TransitionAlpha * (textTime - t) / 0.2f);
            } else {
                textColor.A = TransitionAlpha;
            }
        }

        private Util.DelayedOperation makeDelayedOp(string[] texts, int i) {
            // Each step shows texts[i] and then sets op to the step for i + 1. Past the end it
            // shows texts[0] and continues at 1, so the sentences loop while the screen lives. An
            // empty array yields null, which Update skips.
            if (i < texts.Length) {
                return Util.newWaitingDelegate(textTime,
                               (float t) => {
                                    text = texts[i];
                                    setColor(t);
                               },
                               () => {op = makeDelayedOp(texts, i + 1); });
            } else if (texts.Length > 0) {
                return Util.newWaitingDelegate(textTime,
                               (float t) => {
                                    text = texts[0];
                                    setColor(t);
                               },
                               () => { op = makeDelayedOp(texts, 1); });
            } else {
                return null;
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (op != null) {
                op.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                op.CheckAndDo();
            }
        }

        public override void Draw(GameTime gameTime) {
            base.Draw(gameTime);

            SpriteBatch batch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            Vector2 size = font.MeasureString(text);
            Rectangle viewport = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            // Centred horizontally within the title-safe area; the text's top edge sits at half
            // the full viewport height rather than being vertically centred.
            Vector2 position = new Vector2(viewport.Left + 0.5f * (viewport.Width - size.X),
                           ScreenManager.GraphicsDevice.Viewport.Height / 2f);

            batch.Begin();
            batch.DrawString(font, text, position, textColor);
            batch.End();
        }
    }
}
