// Stand-in for XNA's GamerServices event args: SignedInEventArgs, SignedOutEventArgs, InviteAcceptedEventArgs (Xbox LIVE profile service, not available here).
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class SignedInEventArgs : EventArgs
    {
        internal SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        internal SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
        internal InviteAcceptedEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; }
    }
}
