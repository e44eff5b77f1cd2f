using System.Linq;

#region Using Statements

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace GameStateManagement
{
    /// <summary>
    /// Base class for screens that contain a menu of options. The user can
    /// move up and down to select an entry, or cancel to back out of the screen.
    /// </summary>
    public abstract class MenuScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Gets the list of menu entries, so derived classes can add
        /// or change the menu contents.
        /// </summary>
        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }
        private List<MenuEntry> menuEntries = new List<MenuEntry>();

        /// <summary>
        /// Points to the currently selected entry.
        /// </summary>
        private MenuEntryPointer selectedEntry;
        private string menuTitle;
        #endregion

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;
            // The pointer keeps a reference to the same list, so entries that derived classes add
            // after this constructor are still seen. It starts at index 0 whether or not that
            // entry is available.
            this.selectedEntry = new MenuEntryPointer(menuEntries);
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }


        #endregion

        #region Handle Input


        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // Move to the previous menu entry?
            if (input.IsMenuUp(ControllingPlayer))
            {
                // Navigation does nothing until Update has found at least one available entry.
                // Highlight events need a concrete player, so none are raised while any player may
                // control the menu.
                selectedEntry.GotoPrev();
                if (selectedEntry.IsValid && ControllingPlayer != null)
                    selectedEntry.CurrentEntry.OnHighlightEntry((PlayerIndex)ControllingPlayer);
            }

            // Move to the next menu entry?
            if (input.IsMenuDown(ControllingPlayer))
            {
                selectedEntry.GotoNext();
                if (selectedEntry.IsValid && ControllingPlayer != null)
                    selectedEntry.CurrentEntry.OnHighlightEntry((PlayerIndex)ControllingPlayer);
            }

            // Accept or cancel the menu? We pass in our ControllingPlayer, which may
            // either be null (to accept input from any player) or a specific index.
            // If we pass a null controlling player, the InputState helper returns to
            // us which player actually provided the input. We pass that through to
            // OnSelectEntry and OnCancel, so they can tell which player triggered them.
            PlayerIndex playerIndex;

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // An empty menu treats select as cancel, so the screen can still be left.
                if (menuEntries.Count == 0)
                {
                    OnCancel(playerIndex);
                }
                else if (selectedEntry.IsValid)
                {
                    // Select is ignored while the pointer rests on an unavailable entry, for
                    // example index 0 before any navigation.
                    OnSelectEntry(selectedEntry.CurrentIndex, playerIndex);
                }
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
        }


        /// <summary>
        /// Handler for when the user has chosen a menu entry.
        /// </summary>
        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            menuEntries[entryIndex].OnSelectEntry(playerIndex);
        }


        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }

        /// <summary>
        /// Helper overload makes it easy to use OnCancel as a MenuEntry event handler.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }


        #endregion

        #region Update and Draw


        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime,
                                    bool otherScreenHasFocus,
                                    bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Availability is refreshed for the current controlling player before the entries
            // update. GotoNext and GotoPrev rely on this result.
            selectedEntry.Update(ControllingPlayer);
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // Only the active screen shows a selection. A covered menu draws every entry as
                // unselected.
                bool isSelected = IsActive && (i == selectedEntry.CurrentIndex);

                menuEntries[i].Update(this, isSelected, gameTime);
            }
        }


        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            Vector2 position = new Vector2(100, -150);

            // Make the menu slide into place during transitions, using a
            // power curve to make things look more interesting (this makes
            // the movement slow down as it nears the end).
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            // TransitionPosition is squared before scaling. At 0.5 the offset is 0.25, so the menu
            // sits 64 units up while transitioning on, or 128 down while transitioning off.
            if (ScreenState == ScreenState.TransitionOn)
                position.Y -= transitionOffset * 256;
            else
                position.Y += transitionOffset * 512;

            // Draw each menu entry in turn.
            spriteBatch.Begin();
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                bool isSelected = IsActive && (i == selectedEntry.CurrentIndex);

                menuEntry.Draw(this, position, isSelected, gameTime);

                // Hidden restricted entries report height 0, so the entries below them close up
                // the gap.
                position.Y += menuEntry.GetHeight(this);

            }
            Color color = new Color(192, 192, 192) * (TransitionAlpha / 255f);
            float scale = 1.25f;
            // With a title-safe height of 648, the title is drawn at Y = -291.6.
            float positionY =
                -0.9f * ScreenManager.GraphicsDevice.Viewport.TitleSafeArea.Height / 2f;
            ScreenManager.DrawStringCentered(font, spriteBatch, menuTitle, positionY, scale, color);
            spriteBatch.End();

        }


        #endregion
    }
}
