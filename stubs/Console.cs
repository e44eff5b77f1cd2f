// Stand-ins for console-only calls that the game makes and that have no meaning on a desktop:
// the Xbox 360's Thread.SetProcessorAffinity (the operating system places threads here), and the
// bloom post-process, whose shaders can't be compiled on this machine, so it leaves the frame as
// drawn.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace System.Threading
{
    public static class ProcessorAffinity
    {
        public static void SetProcessorAffinity(this Thread thread, int[] processors)
        {
        }
    }
}

namespace BloomPostprocess
{
    public class BloomSettings
    {
        public static readonly BloomSettings[] PresetSettings =
        {
            new BloomSettings(), new BloomSettings(), new BloomSettings(),
            new BloomSettings(), new BloomSettings(), new BloomSettings(),
        };
    }

    public class BloomComponent
    {
        public BloomComponent(GraphicsDevice device) { }

        public BloomSettings Settings { get; set; }

        public void LoadContent(ContentManager content) { }

        public void UnloadContent() { }

        public void Draw(GameTime gameTime) { }
    }
}
