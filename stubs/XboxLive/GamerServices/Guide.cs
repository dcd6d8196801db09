// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.Guide and MessageBoxIcon (the console's system UI and billing, not available here).
// Every screen only writes what it was asked to show to the console; nothing is ever bought.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        Alert,
    }

    public static class Guide
    {
        static bool isTrialMode = true;

        /// <summary>
        /// Trial (unpaid), unless a test's own SetTrialMode says otherwise.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return isTrialMode; }
        }

        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Tests only.
        /// </summary>
        internal static void SetTrialMode(bool value)
        {
            isTrialMode = value;
        }

        public static void ShowGamerCard(PlayerIndex player, Gamer gamer)
        {
            Console.WriteLine("Guide: gamer card of " + (gamer == null ? "(none)" : gamer.Gamertag) + " for " + player);
        }

        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
            string to = recipients == null ? "(friends list)" : string.Join(", ", recipients.Select(g => g.Gamertag));
            Console.WriteLine("Guide: game invite from " + player + " to " + to);
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Guide: marketplace for " + player);
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine("Guide: message box for " + player + " [" + icon + "] " + title + ": " + text
                + " (" + string.Join(", ", buttons) + ")");
            return new ServiceAsyncResult(state, null);
        }
    }
}
