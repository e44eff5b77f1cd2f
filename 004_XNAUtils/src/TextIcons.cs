using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNAUtils.TextIcons
{
    /// <summary>
    /// A line of text with icons in it: Nil ends it, and each piece holds the rest of the line.
    /// </summary>
    public class TextWithIcons
    {
        public static readonly TextWithIcons Nil = new TextWithIcons(-1, null, null);

        public readonly int Icon;
        public readonly string String;
        public readonly TextWithIcons Next;

        TextWithIcons(int icon, string text, TextWithIcons next)
        {
            Icon = icon;
            String = text;
            Next = next;
        }

        public static TextWithIcons NewIcon(int icon, TextWithIcons next)
        {
            return new TextWithIcons(icon, null, next);
        }

        public static TextWithIcons NewString(string text, TextWithIcons next)
        {
            return new TextWithIcons(-1, text, next);
        }
    }

    /// <summary>
    /// Draws text and icons on one line. An icon is as high as a line of the font and as wide as
    /// that height times its scale; spacing follows each icon, and offsetY moves icons up or
    /// down against the text. Every size grows with the scale given to Render and Measure.
    /// </summary>
    public class Renderer
    {
        readonly Texture2D[] icons;
        readonly float[] scales;
        readonly SpriteFont font;
        readonly int spacing;
        readonly int offsetY;

        public Renderer(Texture2D[] icons, float[] scales, SpriteFont font, int spacing, int offsetY)
        {
            this.icons = icons;
            this.scales = scales;
            this.font = font;
            this.spacing = spacing;
            this.offsetY = offsetY;
        }

        Vector2 IconSize(float scale, int icon)
        {
            float height = font.LineSpacing * scale;
            return new Vector2(height * scales[icon], height);
        }

        /// <summary>
        /// Draws the text and returns the position where the next piece of the line starts.
        /// </summary>
        public Vector2 Render(SpriteBatch batch, float scale, Color color, Vector2 pos, string text)
        {
            batch.DrawString(font, text, pos, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            return new Vector2(pos.X + font.MeasureString(text).X * scale, pos.Y);
        }

        public Vector2 Render(SpriteBatch batch, float scale, Color color, Vector2 pos, int icon)
        {
            Vector2 size = IconSize(scale, icon);
            batch.Draw(icons[icon], new Rectangle((int)pos.X, (int)(pos.Y + offsetY * scale), (int)size.X, (int)size.Y), color);
            return new Vector2(pos.X + size.X + spacing * scale, pos.Y);
        }

        public Vector2 Render(SpriteBatch batch, float scale, Color color, Vector2 pos, TextWithIcons text)
        {
            for (; text != TextWithIcons.Nil; text = text.Next)
            {
                pos = text.String != null
                    ? Render(batch, scale, color, pos, text.String)
                    : Render(batch, scale, color, pos, text.Icon);
            }
            return pos;
        }

        /// <summary>
        /// The width and height that Render takes for the line.
        /// </summary>
        public Vector2 Measure(float scale, TextWithIcons text)
        {
            Vector2 size = new Vector2(0, font.LineSpacing * scale);
            for (; text != TextWithIcons.Nil; text = text.Next)
            {
                Vector2 piece = text.String != null
                    ? font.MeasureString(text.String) * scale
                    : IconSize(scale, text.Icon) + new Vector2(spacing * scale, 0);
                size.X += piece.X;
                size.Y = MathHelper.Max(size.Y, piece.Y);
            }
            return size;
        }
    }
}
