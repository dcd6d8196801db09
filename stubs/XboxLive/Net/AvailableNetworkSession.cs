// Stand-in for Xbox LIVE networking: XNA's AvailableNetworkSession(Collection) and NetworkSessionProperties (Microsoft.Xna.Framework.Net).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// A session found by NetworkSession.BeginFind; joining it uses the gamers that searched.
    /// </summary>
    public sealed class AvailableNetworkSession
    {
        internal AvailableNetworkSession(NetworkSession.Shared session, IEnumerable<SignedInGamer> localGamers)
        {
            Session = session;
            LocalGamers = localGamers;
            HostGamertag = session.Host.Gamertag;
        }

        internal NetworkSession.Shared Session { get; }

        internal IEnumerable<SignedInGamer> LocalGamers { get; }

        public string HostGamertag { get; }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
            : base(sessions)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Eight integer properties that describe a session; null where unset.
    /// </summary>
    public class NetworkSessionProperties
    {
        readonly int?[] values = new int?[8];

        public int? this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        internal NetworkSessionProperties Copy()
        {
            NetworkSessionProperties copy = new NetworkSessionProperties();
            values.CopyTo(copy.values, 0);
            return copy;
        }

        /// <summary>
        /// Whether every property the search sets has the same value here.
        /// </summary>
        internal bool Matches(NetworkSessionProperties search)
        {
            for (int i = 0; i < values.Length; i++)
                if (search.values[i].HasValue && search.values[i] != values[i])
                    return false;
            return true;
        }
    }
}
