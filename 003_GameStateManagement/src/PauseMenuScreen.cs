using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GameStateManagement
{
    public class PauseMenuScreen : MenuScreen
    {
        // Creates the main menu screen shown after quitting the game.
		public delegate GameScreen NewScreen();
		/// <summary>
		/// This factory is only invoked once quitting is confirmed, so each quit builds a new main
		/// menu.
		/// </summary>
		private NewScreen NewMainMenuScreen = null;

		/// <summary>
        /// Constructor.
        /// </summary>
        public PauseMenuScreen(NewScreen newMainMenuScreen) : base("Paused")
        {
			NewMainMenuScreen = newMainMenuScreen;
            // As a popup, screens beneath stay drawn and are darkened in Draw.
            IsPopup = true;

            // Create our menu entries.
			var resumeGameMenuEntry = new MenuEntry("Resume game");
            var quitGameMenuEntry = new MenuEntry("Return to main menu");

            // Hook up menu event handlers.
            resumeGameMenuEntry.Selected += OnCancel;
            quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;

			MenuEntries.Add(resumeGameMenuEntry);
			MenuEntries.Add(quitGameMenuEntry);
		}

		public void AddEntry(System.Action action, string text)
		{
			AddEntry(action, text, true);
		}

		/// <summary>
		/// The action runs before the menu closes. With exitPauseOnRemove false the menu stays
		/// open. Entries appear below the two built-in ones.
		/// </summary>
		public void AddEntry(System.Action action, string text, bool exitPauseOnRemove)
		{
			var entry = new MenuEntry(text);
			entry.Selected += (src, args) => {
				action();
				if( exitPauseOnRemove )
					OnCancel(src, args);
			};
			MenuEntries.Add(entry);
		}		

        void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            const string message = "Really quit this game?";

			var confirmQuitMessageBox = new MessageBoxScreen(message);
            // The confirmation box inherits this menu's music setting.
            confirmQuitMessageBox.IsMusicEnabled = this.IsMusicEnabled;
            confirmQuitMessageBox.Accepted += ConfirmQuitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmQuitMessageBox, ControllingPlayer);
        }

        void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            // This replaces the current screens with a background and a new main menu.
            LoadingScreen.Load(ScreenManager, false, ControllingPlayer,
                               new BackgroundScreen(),
							   NewMainMenuScreen());
        }


        /// <summary>
        /// Draws the pause menu screen. This darkens down the gameplay screen
        /// that is underneath us, and then chains to the base MenuScreen.Draw.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Darken down any other screens that were drawn beneath the pause menu.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
            base.Draw(gameTime);
        }
    }
}
