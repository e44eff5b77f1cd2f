using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace GameStateManagement
{
    /// <summary>
    /// Helper class represents a single entry in a MenuScreen. By default this
    /// just draws the entry text string, but it can be customized to display menu
    /// entries in different ways. This also provides an event that will be raised
    /// when the menu entry is selected.
    /// </summary>
    public class MenuEntry
    {
        #region Properties

        /// <summary>
        /// Gets or sets the text of this menu entry.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        string text = "";

		
		/// <summary>
		/// The availability of this menu entry.
		/// </summary>
		public FeatureAvailability Availability { get { return availability; } set { availability = value; } }
		/// <summary>
		/// Entries are available to everyone unless this is changed.
		/// </summary>
		private FeatureAvailability availability = FeatureAvailability.Unrestricted;


        /// <summary>
        /// Tracks a fading selection effect on the entry.
        /// </summary>
        /// <remarks>
        /// The entries transition out of the selection effect when they are deselected.
        /// </remarks>
        float selectionFade;

        #endregion

        #region Events


        /// <summary>
        /// Event raised when the menu entry is selected.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Selected;


        /// <summary>
        /// Method for raising the Selected event.
        /// </summary>
        protected internal virtual void OnSelectEntry(PlayerIndex playerIndex)
        {
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }

        /// <summary>
        /// Event raised when the menu entry is highlighted.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Highlighted;

        /// <summary>
        /// Method for raising the Highlighted event.
        /// </summary>
        protected internal virtual void OnHighlightEntry(PlayerIndex playerIndex)
        {
            if (Highlighted != null)
                Highlighted(this, new PlayerIndexEventArgs(playerIndex));
        }

        #endregion

        #region Initialization


        /// <summary>
        /// Constructs a new menu entry with the specified text.
        /// </summary>
        public MenuEntry(string text)
        {
            this.text = text;
        }


        #endregion

        #region Update and Draw


        /// <summary>
        /// Updates the menu entry.
        /// </summary>
        public virtual void Update(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            // When the menu selection changes, entries gradually fade between
            // their selected and deselected appearance, rather than instantly
            // popping to the new state.
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;

            // The fade jumps to 1 only on the frame an entry becomes selected. It then decays at 4
            // per second even while the entry stays selected, so a full fade lasts 0.25 s.
            if (isSelected && !wasSelected)
				selectionFade = 1f;
			else
				selectionFade = Math.Max(selectionFade - fadeSpeed, 0);
			wasSelected = isSelected;
        }

        private bool wasSelected = false;


        /// <summary>
        /// Draws the menu entry. This can be overridden to customize the appearance.
        /// </summary>
        public virtual void Draw(MenuScreen screen, Vector2 position,
                                 bool isSelected, GameTime gameTime)
        {
			// Unavailable restricted entries are not drawn at all, which matches a height of 0.
			// Other unavailable entries, such as UpSale outside trial, are drawn grey.
			if (availability != FeatureAvailability.Restricted || IsAvailable(screen.ControllingPlayer))
			{
				// Draw the selected entry in yellow, otherwise white.
				Color color = Color.White;
				if (!IsAvailable(screen.ControllingPlayer))
					color = Color.Gray;
				else if (isSelected)
					color = Color.Yellow;

				// Pulse the colour of the selected menu entry.
				float pulsate = (float)Math.Sin(selectionFade * MathHelper.PiOver2) + 1;
	
				// Scale tints the colour rather than the text size. At fade 1, pulsate is 2 and
				// scale is 2, so yellow (255, 255, 0) becomes (255, 127, 0). At fade 0, the colour
				// is unchanged.
				float scale = 1 + pulsate * 0.5f * selectionFade;

				// Modify the alpha to fade text out during transitions.
                float r = color.R * scale;
                float g = color.G / scale;
                float b = color.B / scale;
                r = MathHelper.Clamp(r, 0f, 255f);
                g = MathHelper.Clamp(g, 0f, 255f);
                b = MathHelper.Clamp(b, 0f, 255f);
                color = new Color((byte)r, (byte)g, (byte)b) * (screen.TransitionAlpha / 255f);

				// Draw text, centered on entry.
	            ScreenManager sMan = screen.ScreenManager;
				SpriteBatch spriteBatch = sMan.SpriteBatch;
				SpriteFont font = sMan.Font;
				// Only position.Y is used, and the text is centred horizontally.
				screen.ScreenManager.DrawStringCentered(font, spriteBatch, text, position.Y, 1, color);
			}
        }


        /// <summary>
        /// Queries how much space this menu entry requires.
        /// </summary>
        public virtual int GetHeight(MenuScreen screen)
        {
			// This must agree with the skip condition in Draw, or gaps or overlaps appear.
			return availability == FeatureAvailability.Restricted && !IsAvailable(screen.ControllingPlayer) ? 0 : screen.ScreenManager.Font.LineSpacing;
        }

        #endregion

		public bool IsAvailable(PlayerIndex? controllingPlayer)
		{
			switch (availability)
			{
				case FeatureAvailability.Unrestricted:
					return true;
				case FeatureAvailability.Restricted:
					// Restricted means full game only.
					return !Guide.IsTrialMode;
				case FeatureAvailability.UpSale:
					// UpSale is offered only in trial mode, and only when a specific player
					// controls the menu and may buy content.
					return Guide.IsTrialMode && controllingPlayer != null && CanPlayerBuyGame((PlayerIndex)controllingPlayer);
				default:
					// Unknown availability values are treated as unavailable.
					return false;
			}
		}

		private static bool CanPlayerBuyGame(PlayerIndex player)
		{
			SignedInGamer currentGamer = Gamer.SignedInGamers[player];
			// No signed-in gamer at this index means purchase is treated as not allowed.
			if (currentGamer == null)
				return false; // no idea - our UI thinks we are offline...
			return currentGamer.Privileges.AllowPurchaseContent;
		}
    }
}
