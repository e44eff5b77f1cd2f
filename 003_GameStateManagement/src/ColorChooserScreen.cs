/*
 * Lets a player edit the red, green and blue channels of one colour per named item. HandleInput
 * moves between channels with menu up/down, steps the selected channel with left/right, and cycles
 * items with the shoulder buttons or PageUp/PageDown. Each channel step raises ColorChosen with
 * the new colour and item index. GetItemColor is read only when the item changes, so edits show up
 * again only if whatever supplies it reflects what ColorChosen sent. LoadContent must run before
 * Draw, which needs the textures and the icon renderer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using GameStateManagement;

namespace GameStateManagement
{
    public class ColorChooserScreen : GameScreen
    {
        /// <summary>
        /// Index of the selected channel: 0 red, 1 green, 2 blue. HandleInput keeps it in 0..2 with
        /// modulo steps, and Draw uses it to place the yellow highlight.
        /// </summary>
        int currentComponent = 0;
        /// <summary>
        /// Index into ItemNames, wrapped modulo its length.
        /// </summary>
        int currentItem = 0;
        Texture2D plain;
        Texture2D gradient;
        Texture2D cursor;
        Texture2D background;
        Texture2D btnB;
        Texture2D btnLB;
        Texture2D btnRB;

        public event Action<Color, int> ColorChosen;

        /// <summary>
        /// Channel values in 0..1, clamped on every step in HandleInput.
        /// </summary>
        float Red = 1;
        float Green = 1;
        float Blue = 1;

        /// <summary>
        /// Must hold at least one name, since HandleInput takes currentItem modulo its length and
        /// Draw indexes it directly.
        /// </summary>
        public string[] ItemNames = new string[] {"Unnamed" };


        XNAUtils.TextIcons.Renderer usageRenderer;
        /// <summary>
        /// Indices into the icon array built in LoadContent, so their order must match { btnB,
        /// btnLB, btnRB }.
        /// </summary>
        readonly int ButtonB = 0;
        readonly int ButtonLeftShoulder = 1;
        readonly int ButtonRightShoulder = 2;
        readonly float ShoulderRatio = 2f;
        /// <summary>
        /// The default gives white for any index, which matches the initial channels of 1 when the
        /// parameterless constructor is used.
        /// </summary>
        public Func<int, Color> GetItemColor = delegate(int i) { return Color.White; };

        public ColorChooserScreen()
        {
            IsPopup = false;
        }
        public ColorChooserScreen(Func<int, Color> getItemColor)
            : this()
        {
            GetItemColor = getItemColor;
            // Loads item 0's colour so the bars start at its current value rather than white.
            SetColor();
        }
        void SetColor()
        {
            Vector3 color = GetItemColor(currentItem).ToVector3();
            Red = color.X;
            Green = color.Y;
            Blue = color.Z;
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);
            if (input == null)
                throw new ArgumentNullException("input");

            // Look up inputs for the active player profile.
            int playerIndex = (int)ControllingPlayer.Value;

            // ControllingPlayer must be set, since .Value is taken above. These are raw held
            // states, so left/right keep stepping on every update while held, unlike the new-press
            // checks below.
            KeyboardState keyboardState = input.CurrentKeyboardStates[playerIndex];
            GamePadState gamePadState = input.CurrentGamePadStates[playerIndex];

            PlayerIndex player;

            if (input.IsMenuCancel(ControllingPlayer, out player))
            {
                ExitScreen();
            }
            else if (input.IsMenuDown(ControllingPlayer))
            {
                currentComponent = (currentComponent + 1) % 3;
            }
            else if (input.IsMenuUp(ControllingPlayer))
            {
                // Adding 2 then taking modulo 3 steps back by one without going negative: 0
                // becomes 2.
                currentComponent = (currentComponent + 2) % 3;
            }
            else if (Math.Abs(gamePadState.ThumbSticks.Left.X) > 0.8f ||
                (gamePadState.DPad.Left == ButtonState.Pressed) ||
                (gamePadState.DPad.Right == ButtonState.Pressed) ||
                keyboardState.IsKeyDown(Keys.Left) ||
                keyboardState.IsKeyDown(Keys.Right))
            {
                float value;

                switch (currentComponent)
                {
                    case 0: value = Red;
                        break;
                    case 1: value = Green;
                        break;
                    default: value = Blue;
                        break;
                }


                // Any left input lowers the value; anything else that got past the outer test
                // raises it.
                if ((gamePadState.ThumbSticks.Left.X < 0) ||
                    keyboardState.IsKeyDown(Keys.Left) ||
                    (gamePadState.DPad.Left == ButtonState.Pressed))
                {
                    // 64 steps span the full range, e.g. 1 becomes 0.984375. The clamp stops it at
                    // 0 or 1.
                    value -= 1 / 64f;
                    if (value < 0) value = 0;
                }
                else
                {
                    value += 1 / 64f;
                    if (value > 1) value = 1;
                }

                switch (currentComponent)
                {
                    case 0: Red = value;
                        break;
                    case 1: Green = value;
                        break;
                    case 2: Blue = value;
                        break;
                }
                // Fires on every step, so listeners see each intermediate colour.
                if (ColorChosen != null)
                    ColorChosen(new Color(Red, Green, Blue), currentItem);
            }
            else if (input.IsNewButtonPress(Buttons.LeftShoulder, ControllingPlayer, out player) ||
                    input.IsNewButtonPress(Buttons.RightShoulder, ControllingPlayer, out player) ||
                    input.IsNewKeyPress(Keys.PageDown, ControllingPlayer, out player) ||
                    input.IsNewKeyPress(Keys.PageUp, ControllingPlayer, out player))
            {
                int itemCount = ItemNames.Length;
                if (input.IsNewButtonPress(Buttons.LeftShoulder, ControllingPlayer, out player) ||
                    input.IsNewKeyPress(Keys.PageDown, ControllingPlayer, out player))
                {
                    // Adding itemCount - 1 before the modulo steps back one without going
                    // negative: with 3 items, 0 becomes 2.
                    currentItem += itemCount - 1;
                }
                else
                {
                    ++currentItem;
                }
                currentItem %= itemCount;


                // Replaces the channels with the new item's colour.
                SetColor();
            }
        }
        public override void LoadContent()
        {
            base.LoadContent();
            ContentManager content = ScreenManager.Game.Content;

            plain = content.Load<Texture2D>("plain");
            gradient = content.Load<Texture2D>("gradient1");
            cursor = content.Load<Texture2D>("cursor");
            background = content.Load<Texture2D>("gradient");
            btnB = content.Load<Texture2D>("xboxControllerButtonB");
            btnLB = content.Load<Texture2D>("xboxControllerLeftShoulder");
            btnRB = content.Load<Texture2D>("xboxControllerRightShoulder");

            Texture2D[] icons = new Texture2D[] { btnB, btnLB, btnRB };
            // Shoulder icons are drawn ShoulderRatio times larger than the B icon.
            float[] scales = new float[] { 1, ShoulderRatio, ShoulderRatio };
            usageRenderer = new XNAUtils.TextIcons.Renderer(icons, scales, this.ScreenManager.Font, 15, -5);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            Rectangle safe = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
            // The panel is three quarters of the title-safe area, centred. For example, 1280x720
            // gives 960x540, inset by 160 and 90, and colHeight is 77. Rows: the item name at 0.5,
            // the bars at 2.5, 3.5 and 4.5, the swatch spanning 2.5 to 5.5, and the usage hint in
            // the last row.
            int width = 3 * safe.Width / 4;
            int height = 3 * safe.Height / 4;
            Rectangle viewport = new Rectangle(safe.Left + (safe.Width - width) / 2, safe.Top + (safe.Height - height) / 2, width, height);
            int colHeight = height / 7;
            int left = viewport.Left + 64;
            int right = viewport.Right - 256;


            SpriteBatch batch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            batch.Draw(background, viewport, Color.White);
            Vector2 textSize = font.MeasureString(ItemNames[currentItem]);
            Vector2 itemPos = new Vector2(viewport.Left + (viewport.Width - textSize.X) / 2, viewport.Top + 0.5f * colHeight);
            usageRenderer.Render(batch, 1, Color.White, itemPos, ItemNames[currentItem]);

            Vector2 lsPos = new Vector2(viewport.Left + 16, itemPos.Y);
            usageRenderer.Render(batch, 1, Color.White, lsPos, ButtonLeftShoulder);

            // Takes the text height times ShoulderRatio as the icon width, keeping the right icon
            // 16 pixels inside the panel edge.
            Vector2 rsPos = new Vector2(viewport.Right - 16 - textSize.Y * ShoulderRatio, itemPos.Y);
            usageRenderer.Render(batch, 1, Color.White, rsPos, ButtonRightShoulder);

            float verticalPad = 0.2f;
            height = (int)((1 - 2 * verticalPad) * colHeight);

            int maxWidth = (int)(0.9f * (right - left));

            // The highlight is 2 pixels larger on each side than a bar and moves down one row per
            // currentComponent.
            batch.Draw(plain, new Rectangle(left - 2, viewport.Top + (int)((currentComponent + 2.5f + verticalPad) * colHeight) - 2, maxWidth + 4, height + 4), Color.Yellow);
            batch.Draw(gradient, new Rectangle(left, viewport.Top + (int)((2.5f + verticalPad) * colHeight), maxWidth, height), Color.Red);
            batch.Draw(gradient, new Rectangle(left, viewport.Top + (int)((3.5f + verticalPad) * colHeight), maxWidth, height), Color.Green);
            batch.Draw(gradient, new Rectangle(left, viewport.Top + (int)((4.5f + verticalPad) * colHeight), maxWidth, height), Color.Blue);

            Color color = new Color(Red, Green, Blue);
            // The preview swatch is 224 wide, inside the 256 pixels reserved right of the bars.
            batch.Draw(plain, new Rectangle(right, viewport.Top + (5 * colHeight) / 2, 224, 3 * colHeight), color);

            verticalPad = 0.1f;
            height = (int)((1 - 2 * verticalPad) * colHeight);
            int cursorWidth = 16;
            // Centres the cursor on the channel's position along the bar. For example, Red 0.5
            // with maxWidth 576 gives left + 288 - 8.
            batch.Draw(cursor, new Rectangle(left - cursorWidth / 2 + (int)(Red * maxWidth), viewport.Top + (int)((2.5f + verticalPad) * colHeight), cursorWidth, height), Color.White);
            batch.Draw(cursor, new Rectangle(left - cursorWidth / 2 + (int)(Green * maxWidth), viewport.Top + (int)((3.5f + verticalPad) * colHeight), cursorWidth, height), Color.White);
            batch.Draw(cursor, new Rectangle(left - cursorWidth / 2 + (int)(Blue * maxWidth), viewport.Top + (int)((4.5f + verticalPad) * colHeight), cursorWidth, height), Color.White);

            Vector2 usagePos = new Vector2(left, viewport.Bottom - colHeight);
            // Render returns the next pen position, so " Back" is drawn right after the B icon.
            usagePos = usageRenderer.Render(batch, 1, Color.White, usagePos, ButtonB);
            usagePos = usageRenderer.Render(batch, 1, Color.White, usagePos, " Back");

            
            batch.End();

        }
    }
}
