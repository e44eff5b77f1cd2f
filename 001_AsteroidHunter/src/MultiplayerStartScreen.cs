/*
 * Runs the lobby for a split-screen multiplayer match. The window is cut into four quadrants, one
 * per gamepad slot, and each slot moves through its own join, ship-choice, control-setup and ready
 * states. HandleInput reads each pad, changes that slot's state and rebuilds the slot's help text
 * whenever the state changes. Update watches all slots and, once enough are ready, gathers each
 * ready player's ship, reticle and control choices into parallel four-element arrays and replaces
 * this screen with a gameplay screen. Draw switches the graphics viewport to each quadrant in turn
 * and draws what that slot's state calls for.
 */
using System;
using System.Linq;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using XNAUtils;
using TextIcons = XNAUtils.TextIcons;
using static Asteroids.ApiTypes;

namespace AsteroidHunter
{
    class MultiplayerStartScreen : GameScreen
    {
        /// <summary>
        /// Set by the caller; Update starts a coop match for Coop and a deathmatch for any other
        /// value.
        /// </summary>
        MultiplayerGameType gameType;

        /// <summary>
        /// Icon indices for helpRenderer. They must match the order of the texture array built in
        /// LoadContent: Start, Back, X.
        /// </summary>
        static readonly int ButtonStart = 0;
        static readonly int ButtonBack = 1;
        static readonly int ButtonX = 2;

        #region Global Graphics
        Texture2D btnStart, btnBack, btnX;

        /// <summary>
        /// Created in LoadContent. MakeHelpText measures text with it, so LoadContent must run
        /// before any help text is made.
        /// </summary>
        TextIcons.Renderer helpRenderer;
        #endregion

        #region Per player state
        /// <summary>
        /// Every array in this region holds one entry per gamepad slot, indexed by the PlayerIndex
        /// number 0 to 3. Slots start at SlotState's default value until input changes them.
        /// </summary>
        SlotState[] slots = new SlotState[4];
        Viewport[] viewports = new Viewport[4];
        ShipSelectionBase[] shipSelectors = new ShipSelectionBase[4];
        ControlMiniMenu[] controlMenus = new ControlMiniMenu[4];
        TextIcons.TextWithIcons[] helpStrings = new TextIcons.TextWithIcons[4];
        float[] helpScales = new float[4];
        Vector2[] helpPos = new Vector2[4];
        #endregion

        public MultiplayerStartScreen(MultiplayerGameType gameType)
        {
            this.gameType = gameType;
        }

        public override void OnScreenAdded()
        {
            base.OnScreenAdded();

            // Each quadrant is a copy of the full viewport with its size halved and an offset
            // added: 0 is top-left, 1 top-right, 2 bottom-left, 3 bottom-right. For a 1280x720
            // window at the origin, slot 3 becomes X 640, Y 360, size 640x360. Integer division
            // drops a trailing odd pixel.
            Viewport v = ScreenManager.GraphicsDevice.Viewport;
            viewports = new Viewport[] { v, v, v, v };

            for (int i = 0; i < 4; i++)
            {
                Viewport q = viewports[i];
                q.Width = q.Width / 2;
                q.Height = q.Height / 2;
                switch(i)
                {
                    case 1: q.X += q.Width; break;
                    case 2: q.Y += q.Height; break;
                    case 3: q.X += q.Width; q.Y += q.Height; break;
                }
                viewports[i] = q;
            }

            for (int i = 0; i < 4; i++)
            {
                // Each slot gets its own selector and menu. The menus start from the options
                // screen's current thumb, trigger and invert-Y settings, so a player who changes
                // nothing keeps the global choices.
                shipSelectors[i] = new ShipSelectionBase(ScreenManager.Game.Content, ScreenManager.GraphicsDevice, ScreenManager.SmallFont);
                controlMenus[i] = new ControlMiniMenu();
                controlMenus[i].thumbs = OptionsMenuScreen.thumbControl;
                controlMenus[i].triggers = OptionsMenuScreen.triggerControl;
                controlMenus[i].invertY = OptionsMenuScreen.invertY == Choice.YES;
                controlMenus[i].SetEntryText();
                MakeHelpText(i);
            }
            // The controlling player immediately gets into ship selection.
            slots[(int)ControllingPlayer.Value] = SlotState.ShipSelection;
            // The loop above built this slot's text for its earlier state, so it is rebuilt now.
            // ControllingPlayer must be set, because reading Value on a null nullable throws.
            MakeHelpText((int)ControllingPlayer.Value);

            // Move control-menus to decent positions.
            controlMenus[0].Left = v.TitleSafeArea.Left;
            // Draw sets each quadrant's viewport before drawing its menu, so these are
            // quadrant-local positions. Edges that touch the window's outer border get the full
            // window's title-safe margins. Inner edges, such as slot 1's left and slot 2's top,
            // use 16 or 0 because they lie on the centre lines.
            controlMenus[0].Top = v.TitleSafeArea.Top;
            controlMenus[1].Left = 16;
            controlMenus[1].Top = v.TitleSafeArea.Top;
            controlMenus[2].Left = v.TitleSafeArea.Left;
            controlMenus[2].Top = 0;
            controlMenus[3].Left = 16;
            controlMenus[3].Top = 0;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            ContentManager content = ScreenManager.Game.Content;

            btnStart = content.Load<Texture2D>("xboxControllerStart");
            btnBack = content.Load<Texture2D>("xboxControllerBack");
            btnX = content.Load<Texture2D>("xboxControllerButtonX");

            // The three textures and their scales are listed in the same order as ButtonStart,
            // ButtonBack and ButtonX.
            helpRenderer = new TextIcons.Renderer(new Texture2D[] { btnStart, btnBack, btnX }, new float[] { 1f, 1f, 1f },
                ScreenManager.Font, 15, -5);
        }

        /// <summary>
        /// Make the help-text that should appear based on a player's state (taken from his/her slot).
        /// </summary>
        /// <param name="slot">Index of the player's slot.</param>
        private void MakeHelpText(int slot)
        {
            // Coordinates of top left of this slot (an "absolute" coordinate system):
            float vi_left = viewports[slot].TitleSafeArea.Left - viewports[slot].X;
            // Subtracting the quadrant's offset turns the safe area's corner into a quadrant-local
            // position. If a quadrant starts at X 640 and its safe area at 672, vi_left is 32.
            float vi_top = viewports[slot].TitleSafeArea.Top - viewports[slot].Y;

            float vi_width = viewports[slot].TitleSafeArea.Width;

            // Each state builds its text, picks a scale and centres the text horizontally in the
            // safe width: x is vi_left plus half the width left over. With vi_left 32, vi_width
            // 576 and a text 200 wide, x is 32 + 188 = 220.
            switch (slots[slot])
            {
                case SlotState.Empty:
                    helpStrings[slot] = TextIcons.TextWithIcons.NewIcon(ButtonStart,
                        TextIcons.TextWithIcons.NewString(" : Join", TextIcons.TextWithIcons.Nil));
                    helpScales[slot] = 1f;
                    Vector2 q = helpRenderer.Measure(helpScales[slot], helpStrings[slot]);
                    // The join and ready prompts sit at half the quadrant height, since nothing
                    // else is drawn for those states.
                    helpPos[slot] = new Vector2(vi_left+0.5f*(vi_width-q.X), viewports[slot].Height / 2f);
                    break;
                case SlotState.ShipSelection:
                    helpStrings[slot] = TextIcons.TextWithIcons.NewIcon(ButtonX,
                        TextIcons.TextWithIcons.NewString(" : Controls  ", TextIcons.TextWithIcons.NewIcon(ButtonStart,
                            TextIcons.TextWithIcons.NewString(" : Ready", TextIcons.TextWithIcons.Nil))));
                    // The smaller text is pinned to the safe top, which leaves room for the ship
                    // preview or control menu drawn below it.
                    helpScales[slot] = 0.7f;
                    helpPos[slot] = new Vector2(vi_left + 0.5f * (vi_width - helpRenderer.Measure(helpScales[slot], helpStrings[slot]).X), vi_top);
                    break;
                case SlotState.ControlSettings:
                    helpStrings[slot] = TextIcons.TextWithIcons.NewIcon(ButtonX,
                        TextIcons.TextWithIcons.NewString(" : Ship  ", TextIcons.TextWithIcons.NewIcon(ButtonStart,
                            TextIcons.TextWithIcons.NewString(" : Ready", TextIcons.TextWithIcons.Nil))));
                    helpScales[slot] = 0.7f;
                    helpPos[slot] = new Vector2(vi_left + 0.5f * (vi_width - helpRenderer.Measure(helpScales[slot], helpStrings[slot]).X), vi_top);
                    break;
                case SlotState.Ready:
                    helpStrings[slot] = TextIcons.TextWithIcons.NewString("Ready ", TextIcons.TextWithIcons.NewIcon(ButtonBack,
                        TextIcons.TextWithIcons.NewString(" : Leave", TextIcons.TextWithIcons.Nil)));
                    helpScales[slot] = 1f;
                    helpPos[slot] = new Vector2(vi_left + 0.5f * (vi_width - helpRenderer.Measure(helpScales[slot], helpStrings[slot]).X), viewports[slot].Height / 2f);
                    break;
                default:
                    // Any other state gets an empty text, so the arrays never keep a stale entry
                    // for this slot.
                    helpStrings[slot] = TextIcons.TextWithIcons.Nil;
                    helpScales[slot] = 1f;
                    helpPos[slot] = new Vector2(vi_left + 0.5f * (vi_width - helpRenderer.Measure(helpScales[slot], helpStrings[slot]).X), viewports[slot].Height / 2f);
                    break;
            }
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);

            PlayerIndex i_PlayerIndex;
            // Slots are handled in order from 0 to 3 each frame, and each slot reads only its own
            // pad.
            for (int slot = 0; slot < 4; slot++)
            {
                // Sampled before the disconnect reset below, so a freed slot counts as a change.
                SlotState oldState = slots[slot];
                // Device disconnected: free the slot.
                if (!input.CurrentGamePadStates[slot].IsConnected && input.LastGamePadStates[slot].IsConnected)
                    slots[slot] = SlotState.Empty;

                // Passing this slot's index as the player makes each query look at that one pad.
                PlayerIndex? i_PlayerIndexSlot = (PlayerIndex)slot;
                // The switch dispatches on the state after the disconnect check. A state set
                // inside a case is acted on only in the next frame.
                switch (slots[slot])
                {
                    // If we're empty, but a button is pressed, we join and go to ship selection.
                    case SlotState.Empty:
                        if (input.IsNewButtonPress(Buttons.Start, i_PlayerIndexSlot, out i_PlayerIndex)
                            || input.IsNewButtonPress(Buttons.A, i_PlayerIndexSlot, out i_PlayerIndex))
                            slots[slot] = SlotState.ShipSelection;
                        break;

                    // If we're in ship selection..
                    case SlotState.ShipSelection:
                        // If we press cancel it means we drop out of the level.
                        if (input.IsMenuCancel(i_PlayerIndexSlot, out i_PlayerIndex))
                            slots[slot] = SlotState.Empty;
                        // If "A" is pressed the player is ready.
                        if (input.IsNewButtonPress(Buttons.A, i_PlayerIndexSlot, out i_PlayerIndex))
                            slots[slot] = SlotState.Ready;
                        // These checks are separate ifs, so later ones win within one frame.
                        // Cancel plus A ends in Ready, and A plus X ends in ControlSettings.
                        if (input.IsNewButtonPress(Buttons.X, i_PlayerIndexSlot, out i_PlayerIndex))
                            slots[slot] = SlotState.ControlSettings;
                        // Check if they want to switch ships.
                        if (input.IsMenuLeft(i_PlayerIndexSlot))
                            shipSelectors[slot].PreviousShip();
                        if (input.IsMenuRight(i_PlayerIndexSlot))
                            shipSelectors[slot].NextShip();
                        break;

                    // If we're changing control settings..
                    case SlotState.ControlSettings:
                        // If we press cancel it means we drop out of the level.
                        if (input.IsMenuCancel(i_PlayerIndexSlot, out i_PlayerIndex))
                            slots[slot] = SlotState.Empty;
                        // If "A" is pressed the player is ready.
                        if (input.IsNewButtonPress(Buttons.A, i_PlayerIndexSlot, out i_PlayerIndex))
                            slots[slot] = SlotState.Ready;
                        // As in ship selection, later checks override earlier ones. A plus X in
                        // one frame returns the slot to ShipSelection.
                        if (input.IsNewButtonPress(Buttons.X, i_PlayerIndexSlot, out i_PlayerIndex))
                            slots[slot] = SlotState.ShipSelection;
                        // Move down or up
                        if (input.IsMenuDown(i_PlayerIndexSlot))
                            controlMenus[slot].Next();
                        if (input.IsMenuUp(i_PlayerIndexSlot))
                            controlMenus[slot].Previous();
                        // Use the option.
                        if (input.IsNewButtonPress(Buttons.Start, i_PlayerIndexSlot, out i_PlayerIndex)
                            || input.IsMenuLeft(i_PlayerIndexSlot)
                            || input.IsMenuRight(i_PlayerIndexSlot))
                            controlMenus[slot].Activate();
                        break;

                    // If we're ready..
                    case SlotState.Ready:
                        // If we press cancel, release the ready state.
                        if (input.IsMenuCancel(i_PlayerIndexSlot, out i_PlayerIndex))
                            slots[slot] = SlotState.ShipSelection;
                        // Otherwise ignore all input.
                        break;
                }
                // Help text is rebuilt only on a change, because MakeHelpText measures text and
                // would otherwise run every frame.
                if (slots[slot] != oldState)
                    MakeHelpText(slot);
                // Only the controlling player can get out of this screen.
                if (slot == (int)ControllingPlayer.Value
                    && slots[slot] == SlotState.Empty)
                {
                    // This also fires when the controlling player's pad disconnects, because that
                    // resets the slot to Empty. The loop still finishes the remaining slots in the
                    // same frame.
                    ExitScreen();
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Returning while exiting stops the gameplay screen from being added a second time
            // after ExitScreen has been called.
            if (coveredByOtherScreen || otherScreenHasFocus || IsExiting)
                return;

            // "ready" involves at least two players and all slot's being either ready or empty.
            bool ready =
                slots.Count(state => state == SlotState.Ready) >= 2
                && slots.All(state => state == SlotState.Empty || state == SlotState.Ready);
            // For example, Ready, Ready, Empty, Empty starts a match. Ready, ShipSelection, Ready,
            // Empty waits, and a single Ready with three Empty slots also waits.
            if (ready)
            {
                // The arrays keep all four positions so that index i still means pad i. Slots that
                // are not ready get null ship data and fixed default controls.
                ShipProperties[] ship_props = new ShipProperties[4] {
                    null, null, null, null
                };
                Model[] ship_models = new Model[4] { null, null, null, null };
                // Select a ship and type of reticle for each player entering the
                // gameplay screen.
                ReticleType[] reticles = new ReticleType[4];
                ThumbControlSchemes[] thumbs = new ThumbControlSchemes[4];
                TriggerControlSchemes[] triggers = new TriggerControlSchemes[4];
                bool[] invertY = new bool[4];
                for (int i = 0; i < 4; i++)
                {
                    if (slots[i] == SlotState.Ready)
                    {
                        ship_props[i] = shipSelectors[i].MakeShip();
                        ship_models[i] = shipSelectors[i].GetModel();
                        reticles[i] = shipSelectors[i].CurrentReticle;
                        thumbs[i] = controlMenus[i].thumbs;
                        triggers[i] = controlMenus[i].triggers;
                        invertY[i] = controlMenus[i].invertY;
                    }
                    else
                    {
                        ship_props[i] = null;
                        ship_models[i] = null;
                        reticles[i] = ReticleType.ShapeRound;
                        thumbs[i] = ThumbControlSchemes.LEFT_THUMB_AIMS;
                        triggers[i] = TriggerControlSchemes.TRIGGER_THRUST;
                        invertY[i] = false;
                    }
                }

                GameplayScreen screen;
                // Anything other than coop falls back to deathmatch.
                switch (gameType)
                {
                    case MultiplayerGameType.Coop:
                        screen = GameplayScreen.NewMultiplayerCoop(ScreenManager.GraphicsDevice, ship_props, reticles, ship_models,
                            thumbs, triggers, invertY);
                        break;
                    default:
                        screen = GameplayScreen.NewMultiplayerDeathmatch(ScreenManager.GraphicsDevice, ship_props, reticles, ship_models,
                            thumbs, triggers, invertY);
                        break;
                }
                // This screen exits before the gameplay screen is added, and the new screen keeps
                // the same controlling player.
                ExitScreen();
                ScreenManager.AddScreen(screen, ControllingPlayer);
            }
            else
            {
                // update ship-previews
                for (int slot = 0; slot < 4; slot++)
                {
                    // Only slots in ship selection advance their preview. Other slots' previews
                    // stay frozen until the slot returns to ship selection.
                    switch (slots[slot])
                    {
                        case SlotState.ShipSelection:
                            shipSelectors[slot].Update(gameTime);
                            break;
                    }
                }
            }
        }

        #region Drawing
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // The full viewport is saved here so it can be restored after the per-quadrant passes.
            Viewport v_old = ScreenManager.GraphicsDevice.Viewport;

            for (int slot = 0; slot < 4; slot++)
            {
                // Set the viewport to the current quadrant.
                ScreenManager.GraphicsDevice.Viewport = viewports[slot];

                // Each state that draws text opens its own SpriteBatch pass while that quadrant's
                // viewport is active.
                switch (slots[slot])
                {
                    case SlotState.Empty:
                        {
                            spriteBatch.Begin();
                            helpRenderer.Render(spriteBatch, helpScales[slot], Color.White, helpPos[slot], helpStrings[slot]);
                            spriteBatch.End();
                        } break;

                    case SlotState.Ready:
                        {
                            spriteBatch.Begin();
                            helpRenderer.Render(spriteBatch, helpScales[slot], Color.White,helpPos[slot], helpStrings[slot]);
                            spriteBatch.End();
                        } break;

                    case SlotState.ControlSettings:
                        {
                            spriteBatch.Begin();
                            controlMenus[slot].Draw(ScreenManager.SmallFont, spriteBatch);
                            helpRenderer.Render(spriteBatch, helpScales[slot], Color.White, helpPos[slot], helpStrings[slot]);
                            spriteBatch.End();
                        } break;

                    case SlotState.ShipSelection:
                        {
                            // SpriteBatch.Begin switches the device to alpha blending with no
                            // depth test, and those states remain after End. Depth testing and
                            // opaque blending must be restored before the 3D preview draws.
                            ScreenManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                            ScreenManager.GraphicsDevice.BlendState = BlendState.Opaque;

                            // Draw the preview.
                            shipSelectors[slot].Draw(gameTime);

                            spriteBatch.Begin();

                            // Tell the player about all this wickedness.
                            helpRenderer.Render(spriteBatch, helpScales[slot], Color.White, helpPos[slot], helpStrings[slot]);

                            spriteBatch.End();
                        } break;
                }
            }

            // Set the viewport back to the full window.
            ScreenManager.GraphicsDevice.Viewport = v_old;
        }
        #endregion
    }
}
