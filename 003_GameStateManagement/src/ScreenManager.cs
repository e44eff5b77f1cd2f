#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using XNAUtils.StorageComponent;
#endregion

namespace GameStateManagement
{
    /// <summary>
    /// The screen manager is a component which manages one or more GameScreen
    /// instances. It maintains a stack of screens, calls their Update and Draw
    /// methods at the appropriate times, and automatically routes input to the
    /// topmost active screen.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        #region Fields

        /// <summary>
        /// The last entry is the topmost screen. Update walks this list from the end, and Draw
        /// walks it from the start, so later screens paint over earlier ones.
        /// </summary>
        List<GameScreen> screens = new List<GameScreen>();
        /// <summary>
        /// This list is reused every frame to avoid allocating. RemoveScreen also takes screens out
        /// of it, so a screen removed during this frame's pass is not updated afterwards.
        /// </summary>
        List<GameScreen> screensToUpdate = new List<GameScreen>();

        InputState input = new InputState();

        SpriteBatch spriteBatch;
        SpriteFont font;
        SpriteFont font2;
        SpriteFont smallFont;
        Texture2D blankTexture;

        Song music;       
        bool isMusicPlaying = false;

        /// <summary>
        /// The effective music volume is musicVolumeFactor * musicVolumeFade. For example, 0.5 *
        /// 0.4 = 0.2.
        /// </summary>
        float musicVolumeFactor = 0.5f;
        public float MusicVolumeFactor
        {
            get { return musicVolumeFactor; }
            // A factor of zero mutes the player rather than setting volume 0. Any other value
            // unmutes it and reapplies the current fade.
            set
            {
                musicVolumeFactor = value;
                if (musicVolumeFactor == 0)
                {
                    MediaPlayer.IsMuted = true;
                }
                else
                {
                    MediaPlayer.IsMuted = false;
                    MediaPlayer.Volume = musicVolumeFactor * musicVolumeFade;
                }
            }
        }
        /// <summary>
        /// This stays in the range 0..1 and follows the top screen's TransitionAlpha while music
        /// fades in or out.
        /// </summary>
        float musicVolumeFade = 0;

        bool isInitialized;
        bool traceEnabled;

        #endregion

        #region Properties
        /// <summary>
        /// A default SpriteBatch shared by all the screens. This saves
        /// each screen having to bother creating their own local instance.
        /// </summary>
        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }


        /// <summary>
        /// A default font shared by all the screens. This saves
        /// each screen having to bother loading their own local copy.
        /// </summary>
        public SpriteFont Font
        {
            get { return font; }
        }
        /// <summary>
        /// A default font shared by all the screens. This saves
        /// each screen having to bother loading their own local copy.
        /// </summary>
        public SpriteFont SmallFont
        {
            get { return smallFont; }
        }
        /// <summary>
        /// A default font shared by all the screens. This saves
        /// each screen having to bother loading their own local copy.
        /// </summary>
        public SpriteFont Font2
        {
            get { return font2; }
        }
        /// <summary>
        /// If true, the manager prints out a list of all the screens
        /// each time it is updated. This can be useful for making sure
        /// everything is being added and removed at the right times.
        /// </summary>
        public bool TraceEnabled
        {
            get { return traceEnabled; }
            set { traceEnabled = value; }
        }

        Exception exception;
        public Exception ReportedException { get { return exception; } }
        /// <summary>
        /// Only the first exception is kept. Later ones are dropped, so at most one ErrorScreen is
        /// ever shown.
        /// </summary>
        void ReportException(Exception e)
        {
            // Only report once
            if (exception != null)
            {
                return;
            }
            exception = e;
        }
        #endregion

        #region Initialization

        /// <summary>
        /// Constructs a new screen manager component.
        /// </summary>
        public ScreenManager(Game game)
            : base(game)
        {
            traceEnabled = false;
        }

        /// <summary>
        /// Initializes the screen manager component.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();            
            isInitialized = true;
        }


        /// <summary>
        /// Load your graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            // Load content belonging to the screen manager.
            ContentManager content = Game.Content;

            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = content.Load<SpriteFont>("Ethnocentric");
            font.DefaultCharacter = '*';

            smallFont = content.Load<SpriteFont>("EthnocentricSmall");
            smallFont.DefaultCharacter = '*';

            font2 = content.Load<SpriteFont>("font2");
            font2.DefaultCharacter = '*';
            
            blankTexture = content.Load<Texture2D>("blank");

            music = content.Load<Song>("Analogica-full_length_track");        

            // Tell each of the screens to load their content.
            try
            {
                // A throw from one screen ends this loop, so screens after it in the list skip
                // LoadContent in this pass.
                foreach (GameScreen screen in screens)
                {
                    screen.LoadContent();
                }
            }
            catch (Exception e)
            {
                ReportException(e);
            }
        }

        /// <summary>
        /// Unload your graphics content.
        /// </summary>
        protected override void UnloadContent()
        {
            // Tell each of the screens to unload their content.
            foreach (GameScreen screen in screens)
            {
                screen.UnloadContent();
            }
        }
        #endregion

        #region Update and Draw
        bool errorScreenAdded = false;
        /// <summary>
        /// Allows each screen to run logic.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // The error screen is pushed on top at the start of the next Update, so it receives
            // input from this frame on.
            if (errorScreenAdded == false && exception != null)
            {
                AddScreen(new ErrorScreen(exception), null);
                errorScreenAdded = true;
            }

            // Read the keyboard and gamepad.
            input.Update();


            // Make a copy of the master screen list, to avoid confusion if
            // the process of updating one screen adds or removes others.
            screensToUpdate.Clear();

            foreach (GameScreen screen in screens)
                screensToUpdate.Add(screen);

            // While the game window is inactive, every screen still updates, but none gets input.
            bool otherScreenHasFocus = !Game.IsActive;
            bool coveredByOtherScreen = false;

            // Loop as long as there are screens waiting to be updated.
            while (screensToUpdate.Count > 0)
            {
                // Pop the topmost screen off the waiting list.
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];

                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                // Update the screen.
                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                if ((screen.ScreenState == ScreenState.TransitionOn ||
                     screen.ScreenState == ScreenState.Active))
                {
                    // If this is the first active screen we came across,
                    // give it a chance to handle input.
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(input);

                        otherScreenHasFocus = true;
                    }

                    // If this is an active non-popup, inform any subsequent
                    // screens that they are covered by it.
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }
            // This runs after the screens have updated, so the music reacts to the top screen's
            // new transition state.
            UpdateMusic();
            if (traceEnabled)
                TraceScreens();
        }        


        /// <summary>
        /// Prints a list of all the screens, for debugging.
        /// </summary>
        void TraceScreens()
        {
            List<string> screenNames = new List<string>();

            foreach (GameScreen screen in screens)
                screenNames.Add(screen.GetType().Name);

            System.Diagnostics.Trace.WriteLine(string.Join(", ", screenNames.ToArray()));
        }

        private void UpdateMusic()
        {
            // Nothing happens with an empty stack or with no song loaded.
            if (screens.Count <= 0 || music == null)
            {
                return;
            }
            GameScreen top = screens[screens.Count - 1];
            if (top.IsMusicEnabled)
            {
                // Playback starts only once per enable. A paused song resumes where it stopped,
                // and a stopped one restarts from the beginning.
                if (!isMusicPlaying)
                {
                    isMusicPlaying = true;
                    if (MediaPlayer.State == MediaState.Paused)
                    {
                        MediaPlayer.Resume();
                    }
                    else if (MediaPlayer.State == MediaState.Stopped)
                    {
                        MediaPlayer.Play(music);
                    }
                    MediaPlayer.IsRepeating = true;
                }
                if (musicVolumeFade < 1f)
                {
                    // The fade-in tracks the top screen's alpha. Alpha 128 gives a fade of about
                    // 0.502, so the volume is about 0.25 with factor 0.5. Once the fade reaches 1,
                    // the volume is no longer touched.
                    musicVolumeFade = top.TransitionAlpha / 255f;
                    MediaPlayer.Volume = musicVolumeFactor * musicVolumeFade;
                }
            }
            else
            {
                if (musicVolumeFade > 0f)
                {
                    // As a music-disabled top screen fades in, its alpha rises from 0 to 255, so
                    // the fade falls from 1 to 0. On the frame after it reaches 0, playback
                    // pauses.
                    musicVolumeFade = 1f - (top.TransitionAlpha / 255f);
                    MediaPlayer.Volume = musicVolumeFactor * musicVolumeFade;
                }
                else
                {
                    isMusicPlaying = false;
                    MediaPlayer.Pause();
                }
            }
        }


        /// <summary>
        /// Tells each screen to draw itself.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Hidden screens are skipped. Screens that are transitioning off still draw, so their
            // fade is visible.
            foreach (GameScreen screen in screens)
            {
                if (screen.ScreenState == ScreenState.Hidden)
                    continue;

                screen.Draw(gameTime);
            }
        }


        /// <summary>
        /// Adds a new screen to the screen manager.
        /// </summary>
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            // Clearing IsExiting lets a screen that exited earlier be added again and behave like
            // a fresh one.
            screen.IsExiting = false;

            // If we have a graphics device, tell the screen to load content.
            if (isInitialized)
            {
                screen.LoadContent();
            }

            screens.Add(screen);
            // This is called after the screen is in the list, so Added handlers can already see it
            // on the stack.
            screen.OnScreenAdded();
        }
        /// <summary>
        /// Removes a screen from the screen manager. You should normally
        /// use GameScreen.ExitScreen instead of calling this directly, so
        /// the screen can gradually transition off rather than just being
        /// instantly removed.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            // If we have a graphics device, tell the screen to unload content.
            if (isInitialized)
            {
                // Content is unloaded before OnRemoveScreen, and both happen before the screen
                // leaves the lists.
                screen.UnloadContent();
            }
            screen.OnRemoveScreen();
            screens.Remove(screen);
            screensToUpdate.Remove(screen);
        }

        public GameScreen[] GetScreens()
        {
            // This returns a copy, so callers cannot change the stack through it.
            return screens.ToArray();
        }


        /// <summary>
        /// Helper draws a translucent black fullscreen sprite, used for fading
        /// screens in and out, and for darkening the background behind popups.
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            // The alpha is cast to byte without a check, so values outside 0..255 wrap; for
            // example, 300 becomes 44.
            Viewport viewport = GraphicsDevice.Viewport;

            spriteBatch.Begin();

            spriteBatch.Draw(blankTexture,
                             new Rectangle(0, 0, viewport.Width, viewport.Height),
                             new Color((byte)0, (byte)0, (byte)0, (byte)alpha));

            spriteBatch.End();
        }

        public void DrawStringCentered(SpriteFont font, SpriteBatch batch, string txt, float offsetY, float scale, Color color)
        {
            Vector2 size = scale * font.MeasureString(txt);
            Viewport viewport = GraphicsDevice.Viewport;
            // The text is centred on the viewport and then shifted down by offsetY. For a 1280x720
            // viewport, 200x40 text and offsetY -100, the position is (540, 240).
            Vector2 pos = new Vector2(0.5f * (viewport.Width - size.X), offsetY + 0.5f * (viewport.Height - size.Y));
            batch.DrawString(font, txt, pos, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }
        public void DrawStringCentered(SpriteFont font, SpriteBatch batch, string txt, float offsetY, float scale)
        {
            DrawStringCentered(font, batch, txt, offsetY, scale, Color.White);
        }
        public void DrawStringRight(SpriteFont font, SpriteBatch batch, string txt, Vector2 pos, float scale, Color color)
        {
            Vector2 size = scale * font.MeasureString(txt);
            // pos marks the right edge, so the text ends at the given X.
            pos.X -= size.X;
            batch.DrawString(font, txt, pos, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }
        #endregion
    }
}
