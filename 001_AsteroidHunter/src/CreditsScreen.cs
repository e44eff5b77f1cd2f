/*
 * Shows a fixed list of credit lines through the inherited TextScreen and closes itself on any
 * common confirm or back press. Lines are queued in the constructor, the font is set once content
 * loads, and input is checked each frame after the base screen's own handling.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using GameStateManagement;
using Asteroids;

namespace AsteroidHunter
{
    class CreditsScreen : TextScreen
    {
        public CreditsScreen() {
            // Half-second fades when the screen is pushed onto or removed from the stack.
            TransitionOnTime = TimeSpan.FromSeconds(.5);
            TransitionOffTime = TimeSpan.FromSeconds(.5);

            AddLine("Designer and programmer: Alex Marlowe");
            AddLine("Model Artist: Sam Whitfield");
            // Empty lines leave a blank row between credit groups.
            AddLine("");
            AddLine("'Cracked Glass 09' by Jordan Hale");
            AddLine("  Some rights reserved (Creative Commons BY 2.0)");
            AddLine("");
            AddLine("'Ethnocentric Regular' by Chris Morgan");
            AddLine("");
            AddLine("'Analogica' by Robin Tate");
            AddLine("");
            AddLine("Pictures of planets by NASA");
        }

        public override void LoadContent() {
            base.LoadContent();

            // Set here because ScreenManager is only reachable once the screen has been added.
            Font = ScreenManager.Font2;
        }

        public override void HandleInput(InputState input) {
            base.HandleInput(input);

            PlayerIndex playerIndex;
            // Passing null as the player accepts the press from any controller or the keyboard.
            if (input.IsNewButtonPress (Buttons.A, null, out playerIndex) ||
                input.IsNewButtonPress (Buttons.B, null, out playerIndex) ||
                input.IsNewButtonPress (Buttons.Start, null, out playerIndex) ||
                input.IsNewButtonPress (Buttons.Back, null, out playerIndex) ||
                input.IsNewKeyPress (Keys.Enter, null, out playerIndex) ||
                input.IsNewKeyPress (Keys.Space, null, out playerIndex) ||
                input.IsNewKeyPress (Keys.Escape, null, out playerIndex))
{
                ExitScreen();
            }
        }
    }
}
