// Stand-in for Microsoft.Xna.Framework.GamerServices, the console and Live services that
// MonoGame lacks: only the members the game calls. It answers unpaid: the game runs in trial
// mode, no gamer is signed in and the marketplace sells nothing, unless a test's own call says
// otherwise. A message box shows nothing and counts as dismissed: its callback runs at the
// next update of the GamerServicesComponent.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        static readonly List<Action> pending = new List<Action>();

        public static bool IsTrialMode { get; internal set; } = true;

        public static bool IsVisible { get { lock (pending) return pending.Count > 0; } }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            lock (pending)
            {
                if (pending.Count > 0)
                    throw new GuideAlreadyVisibleException();
                IAsyncResult result = System.Threading.Tasks.Task.FromResult(state);
                pending.Add(() => callback?.Invoke(result));
                return result;
            }
        }

        /// <summary>
        /// Null: the box was dismissed without a choice.
        /// </summary>
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return null;
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        internal static void ClosePendingBoxes()
        {
            Action[] closing;
            lock (pending)
            {
                closing = pending.ToArray();
                pending.Clear();
            }
            foreach (Action close in closing)
                close();
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }

        public override void Update(GameTime gameTime)
        {
            Guide.ClosePendingBoxes();
            base.Update(gameTime);
        }
    }

    public class GuideAlreadyVisibleException : Exception { }

    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public enum GamerPresenceMode { None, AtMenu, Level, LocalCoOp, LocalVersus }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
        public int PresenceValue { get; set; }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; internal set; }
    }

    public class Gamer
    {
        public string Gamertag { get; internal set; }

        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public class SignedInGamer : Gamer
    {
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
        public GamerPresence Presence { get; } = new GamerPresence();
    }

    public class SignedInGamerCollection
    {
        readonly SignedInGamer[] gamers = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers[(int)index]; }
            internal set { gamers[(int)index] = value; }
        }
    }
}
