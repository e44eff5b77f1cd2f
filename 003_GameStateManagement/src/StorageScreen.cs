/*
 * Menu that shows whether title (scores) and user (options) storage devices are set and asks the
 * storage component to choose them. Labels are rewritten on every Update from the component's
 * flags.
 */
using XNAUtils.StorageComponent;

namespace GameStateManagement
{
	public class StorageScreen : MenuScreen
	{
		private MenuEntry scores;
		private MenuEntry userOptions;
		private StorageComponent storage;

		public StorageScreen(StorageComponent storage)
            : base("Storage management")
		{
			this.storage = storage;
			// Create our menu entries.
			scores = new MenuEntry(string.Empty);
			userOptions = new MenuEntry(string.Empty);
			MenuEntry back = new MenuEntry("Back");
			// Hook up menu event handlers.
			scores.Selected += scores_Selected;
			userOptions.Selected += userOptions_Selected;
			back.Selected += OnCancel;
			// Add entries to the menu.
			base.MenuEntries.Add(scores);
			base.MenuEntries.Add(userOptions);
			base.MenuEntries.Add(back);
		}

		void userOptions_Selected(object sender, PlayerIndexEventArgs e)
		{
			// Requests are made only while the component reports that it is ready; otherwise the
			// selection does nothing.
			if (storage.IsReady)
			{
				// User storage is requested for the player who made the selection.
				storage.RequestUserStorage(e.PlayerIndex);
			}
		}

		void scores_Selected(object sender, PlayerIndexEventArgs e)
		{
			if (storage.IsReady)
			{
				storage.RequestTitleStorage();
			}
		}

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
	        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

			if (storage.IsTitleStorageEnabled)
			{
				scores.Text = "Scores: Device set";
			}
			else
			{
				scores.Text = "Scores: No device set";
			}

			if (storage.IsUserStorageEnabled)
			{
				userOptions.Text = "Options: Device set";
			}
			else
			{
				userOptions.Text = "Options: No device set";
			}
	    }
	}
}
