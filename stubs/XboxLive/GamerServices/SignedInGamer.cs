// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.SignedInGamer (Xbox LIVE profile service, not available here).
using System;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// A local profile on a controller. New profiles are signed in to LIVE with every privilege allowed.
    /// </summary>
    public class SignedInGamer : Gamer
    {
        /// <summary>
        /// A profile, not yet signed in; SignIn puts it in Gamer.SignedInGamers.
        /// </summary>
        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
            : base(gamertag, AvatarDescription.CreateRandom())
        {
            PlayerIndex = playerIndex;
            IsSignedInToLive = true;
            Privileges = new GamerPrivileges();
        }

        public PlayerIndex PlayerIndex { get; }

        public bool IsSignedInToLive { get; internal set; }

        public bool IsGuest { get; internal set; }

        public GamerPrivileges Privileges { get; }

        public static event EventHandler<SignedInEventArgs> SignedIn;

        public static event EventHandler<SignedOutEventArgs> SignedOut;

        /// <summary>
        /// Tests: signs the profile in on its PlayerIndex (signing out whoever was there) and raises SignedIn.
        /// </summary>
        internal static void SignIn(SignedInGamer gamer)
        {
            SignOut(gamer.PlayerIndex);
            SignedInGamers.Add(gamer);
            if (SignedIn != null)
                SignedIn(null, new SignedInEventArgs(gamer));
        }

        /// <summary>
        /// Tests: signs out the profile on that PlayerIndex, if any, and raises SignedOut.
        /// </summary>
        internal static void SignOut(PlayerIndex index)
        {
            SignedInGamer gamer = SignedInGamers[index];
            if (gamer == null)
                return;
            SignedInGamers.Remove(gamer);
            if (SignedOut != null)
                SignedOut(null, new SignedOutEventArgs(gamer));
        }
    }
}
