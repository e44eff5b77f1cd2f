/*
 * Lets the single player choose a level before a game starts, and defines two data classes used
 * elsewhere. The selected level stays between 1 and OptionsMenuScreen.HighestLevel and starts at
 * that highest level. Left and right input step the level. Each step re-splits that level's
 * detailed description into the rows that Draw renders. Select builds a single-player gameplay
 * screen for the chosen level and hands it to LoadingScreen, and cancel closes the screen.
 * ShipInputState is a plain holder of per-frame ship controls. OptionsData is the serializable
 * options record, whose colour defaults SetDefaultColors restores.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Asteroids;
using static Asteroids.ApiTypes;
using GameStateManagement;

namespace AsteroidHunter
{
    /// <summary>
    /// level selection screen.
    /// used only in single user.
    /// </summary>
    class LevelSelectionScreen : GameScreen
    {
        ShipProperties ship;
        ReticleType reticle;
        Model shipModel;
        GameMode gameMode;
        // text
        string[] descriptions;
        /// <summary>
        /// HighestLevel is read when the screen object is created, so the player starts on the
        /// furthest level reached.
        /// </summary>
        int level = OptionsMenuScreen.HighestLevel;

        public LevelSelectionScreen(ShipProperties ship, ReticleType reticle, Model model, GameMode gameMode)
        {
            this.ship = ship;
            this.reticle = reticle;
            shipModel = model;
            this.gameMode = gameMode;
            // The description is built here so that Draw has rows to show before any input
            // arrives.
            UpdateDescription();
        }

        bool CanNextLevel
        {
            // Together with CanPreviousLevel this marks the range 1..HighestLevel, and Draw uses
            // it to decide which arrows to show.
            get { return level < OptionsMenuScreen.HighestLevel; }
        }

        bool CanPreviousLevel
        {
            get { return level > 1; }
        }

        void NextLevel()
        {
            level++;
            // The level is clamped rather than wrapped, for example 5 -> 6 -> back to 5 when
            // HighestLevel is 5, and the description is rebuilt either way.
            if (level > OptionsMenuScreen.HighestLevel)
                level = OptionsMenuScreen.HighestLevel;
            UpdateDescription();
        }

        void PreviousLevel()
        {
            level--;
            if (level < 1)
                level = 1;
            UpdateDescription();
        }

        // Every time a change in level, update description
        void UpdateDescription()
        {
            DifficultySetting dl = DifficultySetting.GetLevel(level);
            // Splitting on '\n' gives one entry per drawn row, so "a\nb" becomes two rows.
            descriptions = dl.DetailedDescription.Split(new char[] { '\n' });
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);
            if (input.IsMenuLeft(ControllingPlayer))
                PreviousLevel();
            if (input.IsMenuRight(ControllingPlayer))
                NextLevel();
            // This is only an out target; the value is not used afterwards.
            PlayerIndex playerIndex = default(PlayerIndex);
            // With a single level there is nothing to choose, so the short-circuit loads the game
            // without waiting for a select press.
            if (OptionsMenuScreen.HighestLevel == 1 || input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // This needs a controlling player because it reads ControllingPlayer.Value.
                // Invert-Y is turned into a bool by comparing it with Choice.YES.
                GameScreen gameplayScreen = GameplayScreen.NewSinglePlayer(ScreenManager.GraphicsDevice, ControllingPlayer.Value, ship, reticle, shipModel, OptionsMenuScreen.thumbControl, OptionsMenuScreen.triggerControl, OptionsMenuScreen.Options.invertY == Choice.YES, gameMode, level);
                LoadingScreen.Load(ScreenManager, true, ControllingPlayer, new GameScreen[] { gameplayScreen });
            }
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
                ExitScreen();
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            spriteBatch.Begin();
            ScreenManager.DrawStringCentered(font, spriteBatch, "Select level", -150f, 2f);
            // left and right cursors around the level number
            StringBuilder sb = new StringBuilder();
            // Blanks replace a missing arrow so the text keeps the same width; level 1 of 5 draws
            // "  1 >".
            if (CanPreviousLevel)
                sb.Append("< ");
            else
                sb.Append("  ");
            sb.Append(level.ToString());
            if (CanNextLevel)
                sb.Append(" >");
            else
                sb.Append("  ");
            ScreenManager.DrawStringCentered(font, spriteBatch, sb.ToString(), 0f, 1.5f);
            // level description
            if (descriptions != null && descriptions.Length > 0)
            {
                // Each description row is drawn 50 further down from 100, so rows land at 100,
                // 150, 200 and so on.
                float startY = 100f;
                float height = 50f;
                foreach (string line in descriptions)
                {
                    ScreenManager.DrawStringCentered(font, spriteBatch, line, startY, 1f);
                    startY += height;
                }
            }
            spriteBatch.End();
        }
    }

    class ShipInputState
    {
        public float Vertical;
        public float Horizontal;
        public bool IsRolling;
        public float Accel;
        public float Up;
        public float Right;
        public bool Shooting;
        public bool MissileTriggerPressed;
        public bool AutoPilotIsOn;
        public bool BrakeIsOn;
    }

    [Serializable]
    public class OptionsData
    {
        public TriggerControlSchemes triggerControl;
        public Choice invertY;
        public int version = -1;
        public ThumbControlSchemes thumbControl = ThumbControlSchemes.RIGHT_THUMB_AIMS;
        public float menuMusicVolume = 0.5f;
        /// <summary>
        /// These initial values are repeated in SetDefaultColors, and the two must be kept in sync.
        /// </summary>
        public Color staticAsteroidColor = Color.Silver;
        public Color bigAsteroidColor = Color.LightSkyBlue;
        public Color smallAsteroidColor = Color.LightGreen;
        public Color fullShieldColor = Color.Green;
        public Color fastCoolDownColor = Color.Red;
        public Color fastFireballColor = Color.Purple;
        public Color multipleFireColor = Color.Blue;
        public Color largeFireballColor = Color.Cyan;
        public Color missileColor = Color.Yellow;
        public int highestLevel = 5;

        public void SetDefaultColors()
        {
            staticAsteroidColor = Color.Silver;
            bigAsteroidColor = Color.LightSkyBlue;
            smallAsteroidColor = Color.LightGreen;
            fullShieldColor = Color.Green;
            fastCoolDownColor = Color.Red;
            fastFireballColor = Color.Purple;
            multipleFireColor = Color.Blue;
            largeFireballColor = Color.Cyan;
            missileColor = Color.Yellow;
        }
    }
}
