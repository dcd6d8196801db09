// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.SignedInGamerCollection (Xbox LIVE profile service, not available here).
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The signed-in profiles, kept in PlayerIndex order.
    /// </summary>
    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        readonly List<SignedInGamer> gamers = new List<SignedInGamer>();

        internal SignedInGamerCollection()
        {
        }

        /// <summary>
        /// The profile on that controller, or null.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers.Find(g => g.PlayerIndex == index); }
        }

        /// <summary>
        /// By position in the collection.
        /// </summary>
        public SignedInGamer this[int index]
        {
            get { return gamers[index]; }
        }

        public int Count
        {
            get { return gamers.Count; }
        }

        internal void Add(SignedInGamer gamer)
        {
            gamers.Add(gamer);
            gamers.Sort((a, b) => a.PlayerIndex.CompareTo(b.PlayerIndex));
        }

        internal void Remove(SignedInGamer gamer)
        {
            gamers.Remove(gamer);
        }

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            return gamers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
