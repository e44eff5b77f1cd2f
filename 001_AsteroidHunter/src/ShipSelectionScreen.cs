/*
 * Menu screen where the player browses ships with left and right and confirms one to continue
 * toward play. It creates a ShipSelectionBase once content can load, forwards Update and Draw to
 * it, and on confirmation passes the chosen stats, reticle and model on. SuperHealth goes straight
 * to a single-player GameplayScreen through the loading screen, and any other mode goes to
 * LevelSelectionScreen. During transitions the 3D preview is blended with whatever is drawn behind
 * it.
 */
using System;
using Asteroids;
using static Asteroids.ApiTypes;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AsteroidHunter
{
    class ShipSelectionScreen : MenuScreen
    {
        ShipSelectionBase shipSelector;

        GameMode gameMode;

        public ShipSelectionScreen(GameMode gameMode) : base("Select Ship") {
            this.gameMode = gameMode;
        }

        public override void LoadContent() {
            base.LoadContent();
            // Needs the content manager and device from ScreenManager, so shipSelector stays null
            // until here, which HandleInput, Update and Draw each check.
            this.shipSelector = new ShipSelectionBase( 
                ScreenManager.Game.Content,
                ScreenManager.GraphicsDevice, ScreenManager.Font );
        }

        public override void HandleInput(InputState input) {
            if (input == null)
                throw new ArgumentNullException("input");

            // base.HandleInput is not called, so this method alone maps every press; each check is
            // filtered by ControllingPlayer.
            PlayerIndex playerIndex;
            if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.DPadRight, ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickRight, ControllingPlayer, out playerIndex) ||
                input.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Right, ControllingPlayer, out playerIndex))
            {
                if (shipSelector != null)
                    shipSelector.NextShip();
            }
            if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.DPadLeft, ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickLeft, ControllingPlayer, out playerIndex) ||
                input.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Left, ControllingPlayer, out playerIndex))
            {
                if (shipSelector != null)
                    shipSelector.PreviousShip();
            }
            if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.A, ControllingPlayer, out playerIndex) ||
                input.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Space, ControllingPlayer, out playerIndex) ||
                input.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Enter, ControllingPlayer, out playerIndex))
            {
                // Confirm does nothing without a controlling player, since it is needed to start
                // play and to own the next screen.
                if (shipSelector != null) {
                    if (ControllingPlayer.HasValue) {
                        if (gameMode == AsteroidHunter.GameMode.SuperHealth) {
                            // Controls come from the static options, with invert-Y turned into a
                            // bool by comparing with Choice.YES; MakeShip builds new properties on
                            // each call.
                            var gameplayScreen = GameplayScreen.NewSinglePlayer (
                                ScreenManager.GraphicsDevice,
                                ControllingPlayer.Value,
                                shipSelector.MakeShip (),
                                shipSelector.CurrentReticle,
                                shipSelector.GetModel (),
                                OptionsMenuScreen.thumbControl,
                                OptionsMenuScreen.triggerControl,
                                OptionsMenuScreen.Options.invertY == Choice.YES,
                                gameMode, 1
                            );
                            LoadingScreen.Load (ScreenManager, true, ControllingPlayer, gameplayScreen);
                        } else {
                            var levelSelectionScreen = new LevelSelectionScreen(
                                shipSelector.MakeShip (),
                                shipSelector.CurrentReticle,
                                shipSelector.GetModel (),
                                gameMode
                            );
                            ScreenManager.AddScreen (levelSelectionScreen, ControllingPlayer);
                            // Only this branch exits the screen itself, so level selection
                            // replaces it on the stack.
                            this.ExitScreen ();
                        }
                    }
                }
            }
            // These checks are independent, so confirm and back can both act in one frame.
            if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.B, ControllingPlayer, out playerIndex) ||
                input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.Back, ControllingPlayer, out playerIndex) || 
                input.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Escape, ControllingPlayer, out playerIndex))
            {
                this.ExitScreen();
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (shipSelector != null)
                shipSelector.Update(gameTime);
        }

        public override void Draw(GameTime gameTime) {
            base.Draw(gameTime);
            // Fully on screen the model draws with depth testing and opaque blending, set every
            // frame because sprite drawing can leave other states behind.
            if (TransitionPosition == 0)
            {
                ScreenManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                ScreenManager.GraphicsDevice.BlendState = BlendState.Opaque;
            }
            else
            {
                ScreenManager.GraphicsDevice.DepthStencilState = DepthStencilState.None;
                // With f = TransitionPosition the result is source × (1 - f) + destination × f, so
                // at f = 0.25 the ship shows at 75% over 25% of the background, with depth
                // ignored.
                ScreenManager.GraphicsDevice.BlendState = new BlendState {
                    AlphaSourceBlend = Blend.BlendFactor,
                    BlendFactor = new Color(TransitionPosition * Vector3.One),
                    ColorBlendFunction = BlendFunction.Add,
                    ColorDestinationBlend = Blend.BlendFactor,
                    ColorSourceBlend = Blend.InverseBlendFactor };
            }

            if (shipSelector != null)
                shipSelector.Draw(gameTime);
        }
    }

}
