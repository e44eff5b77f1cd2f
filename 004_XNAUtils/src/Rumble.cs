using Microsoft.FSharp.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace XNAUtils
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Rumble
    {
        /// <summary>
        /// Shakes one player's game pad after a collision. A collision's violence (its damage,
        /// 0 to 1) sets the strength, which fades to nothing over one second.
        /// </summary>
        public class GamePadRumble
        {
            const float FadePerSecond = 1f;

            readonly PlayerIndex player;
            float strength;

            public GamePadRumble(PlayerIndex player)
            {
                this.player = player;
            }

            public void Collide(float violence)
            {
                strength = MathHelper.Clamp(strength + violence, 0f, 1f);
            }

            public void Update(float dt)
            {
                strength = MathHelper.Max(0f, strength - FadePerSecond * dt);
            }

            public void Render()
            {
                GamePad.SetVibration(player, strength, strength);
            }

            /// <summary>
            /// Stops the motors; the strength stays for the next Render.
            /// </summary>
            public void Pause()
            {
                GamePad.SetVibration(player, 0f, 0f);
            }

            public void Reset()
            {
                strength = 0f;
                GamePad.SetVibration(player, 0f, 0f);
            }
        }
    }
}
