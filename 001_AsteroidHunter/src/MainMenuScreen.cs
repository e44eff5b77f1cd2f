/*
 * Builds the top-level menu and routes each entry to what it opens: single-player mode choice,
 * coop and deathmatch lobbies, options, controller help, credits, scores, the marketplace and a
 * confirmed exit. While the menu is on the stack, the controlling player's presence is AtMenu. It
 * is reset to None when the menu is removed, when exit is confirmed and when the player backs out
 * to the press-start screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using GameStateManagement;
using AsteroidHunter;

namespace AsteroidHunter
{
    class MainMenuScreen : MenuScreen
    {
        public MainMenuScreen() : base("Asteroid Sharpshooter") {
            var playGameMenuEntry = new MenuEntry("Play alone");
            var multiPlayGameMenuEntry = new MenuEntry("New coop game");
            var deathMatchGameMenuEntry = new MenuEntry("New deathmatch");
            var optionsMenuEntry = new MenuEntry("Options");
            var instructionsMenuEntry = new MenuEntry("Help");
            var creditsMenuEntry = new MenuEntry("Credits");
            var scoresMenuEntry = new MenuEntry("Scores");
            var buyMenuEntry = new MenuEntry("Buy full game");
            var exitMenuEntry = new MenuEntry("Exit");

            // These availability flags control when an entry can be used. Multiplayer entries
            // are Restricted (full game only) and Buy is UpSale (offered in trial), both
            // interpreted by MenuEntry.
            multiPlayGameMenuEntry.Availability = FeatureAvailability.Restricted;
            deathMatchGameMenuEntry.Availability = FeatureAvailability.Restricted;
            buyMenuEntry.Availability = FeatureAvailability.UpSale;

            playGameMenuEntry.Selected += PlayGameMenuEntrySelected;
            multiPlayGameMenuEntry.Selected += multiPlayGameMenuEntry_Selected;
            deathMatchGameMenuEntry.Selected += deathMatchGameMenuEntry_Selected;
            optionsMenuEntry.Selected += OptionsMenuEntrySelected;
            creditsMenuEntry.Selected += CreditsMenuEntrySelected;
            scoresMenuEntry.Selected += scoresMenuEntry_Selected;
            exitMenuEntry.Selected += exitMenuEntry_Selected;
            // Help opens a new ControllerScreen on top of the menu for the selecting player, and
            // Buy opens the platform marketplace for that same player.
            instructionsMenuEntry.Selected += delegate(object sender, PlayerIndexEventArgs player) { ScreenManager.AddScreen (new ControllerScreen(), player.PlayerIndex); };
            buyMenuEntry.Selected += delegate(object sender, PlayerIndexEventArgs player) { Guide.ShowMarketplace(player.PlayerIndex); };

            // Entries are shown in the order added here, with Exit last.
            MenuEntries.Add(playGameMenuEntry);
            MenuEntries.Add(multiPlayGameMenuEntry);
            MenuEntries.Add(deathMatchGameMenuEntry);
            MenuEntries.Add(optionsMenuEntry);
            MenuEntries.Add(instructionsMenuEntry);
            MenuEntries.Add(creditsMenuEntry);
            MenuEntries.Add(scoresMenuEntry);
            MenuEntries.Add(buyMenuEntry);
            MenuEntries.Add(exitMenuEntry);
        }

        void deathMatchGameMenuEntry_Selected (object sender, PlayerIndexEventArgs e) {
            // Coop and deathmatch both go through MultiplayerStartScreen, differing only in the
            // game type passed in; the menu stays underneath.
            MultiplayerStartScreen screen = new MultiplayerStartScreen(MultiplayerGameType.DeathMatch);
            ScreenManager.AddScreen (screen, e.PlayerIndex);
        }

        void multiPlayGameMenuEntry_Selected (object sender, PlayerIndexEventArgs e) {
            MultiplayerStartScreen screen = new MultiplayerStartScreen(MultiplayerGameType.Coop);
            ScreenManager.AddScreen (screen, e.PlayerIndex);
        }

        void scoresMenuEntry_Selected (object sender, PlayerIndexEventArgs e) {
            var game = ScreenManager.Game as GameStateManagementGame;
            // Scores and Options reuse single screen instances held by the game object instead of
            // new ones, so whatever state those screens keep carries over between visits.
            ScreenManager.AddScreen (game.Scores, e.PlayerIndex);
        }

        void instructionsMenuEntry_Selected (object sender, PlayerIndexEventArgs e) {
            var instructions = new TextScreen();
            instructions.Font = ScreenManager.Font2;
            instructions.AddLine ("Dear playtester,");
            instructions.AddLine (" Thank you for testing this game.");
            instructions.AddLine ("");
            instructions.AddLine (" The goal of the game is to shoot the coloured asteroids.");
            instructions.AddLine (" White asteroids are indestructible.");
            instructions.AddLine (" The ship is steered using the thumbsticks.");
            instructions.AddLine (" Fire using [RB] or [A].");
            instructions.AddLine (" The ship can be directed towards the closest powerup");
            instructions.AddLine (" using [X].");
            instructions.AddLine (" [B] slows down the ship.");
            instructions.AddLine (" Use the directional pad to switch between minimaps.");
            instructions.AddLine (" The minimaps can show the positions of nearby");
            instructions.AddLine (" moving asteroids, power ups and missiles.");
            instructions.AddLine ("");
            instructions.AddLine (" To improve your score, shoot asteroids that are far away,");
            instructions.AddLine (" or shoot several asteroids in a row.");
            instructions.AddLine ("");
            instructions.AddLine (" This game is still work in progress,");
            instructions.AddLine (" but I hope you'll enjoy it nevertheless.");

            ScreenManager.AddScreen (instructions, e.PlayerIndex);
        }

        void CreditsMenuEntrySelected (object sender, PlayerIndexEventArgs e) {
            // Credits and the mode choice get fresh screens on every selection.
            ScreenManager.AddScreen (new CreditsScreen(), e.PlayerIndex);
        }

        void PlayGameMenuEntrySelected(object sender, PlayerIndexEventArgs e) {
            ScreenManager.AddScreen (new GameModeScreen(), e.PlayerIndex);
        }

        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e) {
            GameStateManagementGame game = ((GameStateManagementGame) ScreenManager.Game);
            ScreenManager.AddScreen (game.Options, e.PlayerIndex);
        }

        void exitMenuEntry_Selected(object sender, PlayerIndexEventArgs e) {
            // The game exits only if the box raises Accepted; nothing is subscribed to its other
            // outcomes.
            var confirmExitMessageBox = new MessageBoxScreen("Really exit?");

            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;

            ScreenManager.AddScreen (confirmExitMessageBox, e.PlayerIndex);
        }

        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e) {
            // Called directly so the presence reset runs before the game is asked to exit.
            OnRemoveScreen();

            ScreenManager.Game.Exit();
        }

        public override void OnRemoveScreen () {
            base.OnRemoveScreen ();
            // ControllingPlayer is null when the menu has no owning player, and then there is no
            // gamer whose presence could change.
            if (ControllingPlayer.HasValue) {
                // SignedInGamers returns null for a controller with no signed-in profile, so
                // presence is only touched for a real gamer.
                if (Gamer.SignedInGamers[ControllingPlayer.Value] != null) {
                    Gamer.SignedInGamers[ControllingPlayer.Value].Presence.PresenceMode = GamerPresenceMode.None;
                }
            }
        }

        public override void OnScreenAdded () {
            base.OnScreenAdded ();
            if (ControllingPlayer.HasValue) {
                if (Gamer.SignedInGamers[ControllingPlayer.Value] != null) {
                    // Marks the controlling player as browsing menus; the matching reset is in
                    // OnRemoveScreen.
                    Gamer.SignedInGamers[ControllingPlayer.Value].Presence.PresenceMode = GamerPresenceMode.AtMenu;
                }
            }
        }

        protected override void OnCancel(PlayerIndex playerIndex) {
            /* This method is called if the user hits B/Esc on the controller/keyboard*/

            base.OnCancel(playerIndex);

            GameStateManagementGame game = ScreenManager.Game as GameStateManagementGame;

            // The shared press-start screen is added with no controlling player, so any controller
            // can take control again from it.
            ScreenManager.AddScreen (game.PressStart, null);
            if (ControllingPlayer.HasValue) {
                if (Gamer.SignedInGamers[ControllingPlayer.Value] != null) {
                    // Clears presence for the player who is giving up control.
                    Gamer.SignedInGamers[ControllingPlayer.Value].Presence.PresenceMode = GamerPresenceMode.None;
                }
            }
        }
    }
}
