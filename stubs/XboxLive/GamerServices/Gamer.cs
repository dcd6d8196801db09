// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.Gamer (Xbox LIVE profile service, not available here).
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// A profile: its gamertag and its own avatar. At start one profile is signed in on PlayerIndex.One.
    /// </summary>
    public abstract class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        static Gamer()
        {
            signedInGamers.Add(new SignedInGamer("Player One", PlayerIndex.One));
        }

        internal Gamer(string gamertag, AvatarDescription avatar)
        {
            Gamertag = gamertag;
            Avatar = avatar;
        }

        public string Gamertag { get; }

        public object Tag { get; set; }

        /// <summary>
        /// The profiles signed in on this console.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        /// <summary>
        /// The gamer's own avatar; AvatarDescription.BeginGetFromGamer gives it. Tests may replace it.
        /// </summary>
        internal AvatarDescription Avatar { get; set; }
    }
}
