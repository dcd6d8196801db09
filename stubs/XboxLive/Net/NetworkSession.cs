// Stand-in for Xbox LIVE networking: XNA's Microsoft.Xna.Framework.Net.NetworkSession, the LIVE service in one process.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// One console's view of a session shared by every view in this process. Begin* calls complete at once;
    /// the events are raised from Update, as XNA raises them.
    /// </summary>
    public sealed class NetworkSession : IDisposable
    {
        /// <summary>
        /// The session itself: its gamers (each the object of its own console) and the views on it.
        /// </summary>
        internal sealed class Shared
        {
            internal NetworkSessionType Type;
            internal NetworkSessionProperties Properties;
            internal bool AllowHostMigration;
            internal bool Ended;
            internal LocalNetworkGamer Host;
            internal readonly List<LocalNetworkGamer> Gamers = new List<LocalNetworkGamer>();
            internal readonly List<NetworkSession> Views = new List<NetworkSession>();
        }

        static readonly List<Shared> open = new List<Shared>();
        static Shared invited;

        /// <summary>
        /// How long the service takes to answer a create, find or join; the game's session bar
        /// relies on a search answering after its buttons' click has ended.
        /// </summary>
        internal static TimeSpan Latency = TimeSpan.FromSeconds(0.5);

        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<HostChangedEventArgs> HostChanged;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        internal readonly Shared session;
        readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        readonly List<NetworkGamer> remoteGamers = new List<NetworkGamer>();
        // This view's object for each gamer of the session, by that gamer's own object.
        readonly Dictionary<LocalNetworkGamer, NetworkGamer> views = new Dictionary<LocalNetworkGamer, NetworkGamer>();
        readonly List<Action> pending = new List<Action>();
        internal bool disposed;

        NetworkSession(Shared session, IEnumerable<SignedInGamer> profiles)
        {
            this.session = session;
            foreach (SignedInGamer profile in profiles)
                localGamers.Add(new LocalNetworkGamer(profile, this));
            LocalGamers = localGamers.AsReadOnly();
            RemoteGamers = remoteGamers.AsReadOnly();

            foreach (LocalNetworkGamer gamer in session.Gamers)
                Joined(gamer);
            session.Views.Add(this);
            foreach (LocalNetworkGamer gamer in localGamers)
            {
                session.Gamers.Add(gamer);
                foreach (NetworkSession view in session.Views)
                    view.Joined(gamer);
            }
        }

        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers { get; }

        public ReadOnlyCollection<NetworkGamer> RemoteGamers { get; }

        public NetworkGamer Host
        {
            get { return views[session.Host]; }
        }

        public bool IsHost
        {
            get { return localGamers.Contains(session.Host); }
        }

        public NetworkSessionState SessionState
        {
            get { return session.Ended ? NetworkSessionState.Ended : NetworkSessionState.Lobby; }
        }

        public bool AllowHostMigration
        {
            get { return session.AllowHostMigration; }
            set { session.AllowHostMigration = value; }
        }

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers,
            int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            // Max gamers is not enforced: LIVE seats gamers and kicks the ones it has no place for.
            return Complete(() =>
            {
                Shared shared = new Shared { Type = sessionType, Properties = sessionProperties.Copy() };
                open.Add(shared);
                NetworkSession view = new NetworkSession(shared, localGamers);
                shared.Host = view.localGamers[0];
                return view;
            }, callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        /// <summary>
        /// The open sessions of that type whose properties equal every property the search sets.
        /// </summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            return Complete(() =>
            {
                List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
                foreach (Shared shared in open)
                    if (shared.Type == sessionType && shared.Properties.Matches(searchProperties))
                        found.Add(new AvailableNetworkSession(shared, localGamers));
                return new AvailableNetworkSessionCollection(found);
            }, callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return End<AvailableNetworkSessionCollection>(result);
        }

        /// <summary>
        /// Joins with the gamers that found the session.
        /// </summary>
        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return Complete(() => Join(availableSession.Session, availableSession.LocalGamers), callback, asyncState);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        /// <summary>
        /// Joins the session of the last invite accepted.
        /// </summary>
        public static IAsyncResult BeginJoinInvited(IEnumerable<SignedInGamer> localGamers, AsyncCallback callback, object asyncState)
        {
            return Complete(() => Join(invited, localGamers), callback, asyncState);
        }

        public static NetworkSession EndJoinInvited(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        static NetworkSession Join(Shared shared, IEnumerable<SignedInGamer> localGamers)
        {
            if (shared == null || !open.Contains(shared))
                throw new InvalidOperationException("The session is no longer available.");
            return new NetworkSession(shared, localGamers);
        }

        /// <summary>
        /// Raises the events that reached this view since the last Update, in order.
        /// </summary>
        public void Update()
        {
            Action[] events = pending.ToArray();
            pending.Clear();
            foreach (Action raise in events)
            {
                if (disposed)
                    break;
                raise();
            }
        }

        /// <summary>
        /// Leaves the session: the others see GamerLeft; a host leaving moves the host to the next gamer,
        /// or ends the session where host migration is off.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            pending.Clear();
            foreach (LocalNetworkGamer gamer in localGamers)
                gamer.Inbox.Clear();
            session.Views.Remove(this);
            if (session.Ended)
                return;

            foreach (LocalNetworkGamer gamer in localGamers)
            {
                session.Gamers.Remove(gamer);
                foreach (NetworkSession view in session.Views)
                    view.Left(gamer);
            }

            if (session.Gamers.Count == 0)
            {
                open.Remove(session);
            }
            else if (localGamers.Contains(session.Host))
            {
                LocalNetworkGamer oldHost = session.Host;
                if (session.AllowHostMigration)
                {
                    session.Host = session.Gamers[0];
                    foreach (NetworkSession view in session.Views)
                        view.HostMoved(oldHost, session.Host);
                }
                else
                {
                    session.Ended = true;
                    open.Remove(session);
                    foreach (NetworkSession view in session.Views)
                        view.Ended(NetworkSessionEndReason.HostEndedSession);
                }
            }
        }

        void Joined(LocalNetworkGamer gamer)
        {
            NetworkGamer mine = gamer.Session == this ? gamer : new NetworkGamer(gamer);
            views[gamer] = mine;
            pending.Add(() =>
            {
                if (!mine.IsLocal)
                    remoteGamers.Add(mine);
                if (GamerJoined != null)
                    GamerJoined(this, new GamerJoinedEventArgs(mine));
            });
        }

        void Left(LocalNetworkGamer gamer)
        {
            NetworkGamer mine = views[gamer];
            pending.Add(() =>
            {
                remoteGamers.Remove(mine);
                if (GamerLeft != null)
                    GamerLeft(this, new GamerLeftEventArgs(mine));
            });
        }

        void HostMoved(LocalNetworkGamer oldHost, LocalNetworkGamer newHost)
        {
            HostChangedEventArgs args = new HostChangedEventArgs(views[oldHost], views[newHost]);
            pending.Add(() =>
            {
                if (HostChanged != null)
                    HostChanged(this, args);
            });
        }

        void Ended(NetworkSessionEndReason reason)
        {
            pending.Add(() =>
            {
                if (SessionEnded != null)
                    SessionEnded(this, new NetworkSessionEndedEventArgs(reason));
            });
        }

        /// <summary>
        /// This view's object for a gamer of the session (sender of the data it receives).
        /// </summary>
        internal NetworkGamer ViewOf(LocalNetworkGamer gamer)
        {
            return views[gamer];
        }

        static IAsyncResult Complete(Func<object> work, AsyncCallback callback, object asyncState)
        {
            object value;
            try
            {
                value = work();
            }
            catch (Exception e)
            {
                value = e;
            }
            ServiceAsyncResult result = new ServiceAsyncResult(asyncState, value, Latency);
            if (callback != null)
                callback(result);
            return result;
        }

        static T End<T>(IAsyncResult result)
        {
            object value = ((ServiceAsyncResult)result).Value;
            if (value is Exception)
                throw (Exception)value;
            return (T)value;
        }

        /// <summary>
        /// Tests: accepts an invite to the session of that view for the profile, as the Guide would, and raises InviteAccepted.
        /// </summary>
        internal static void AcceptInvite(SignedInGamer gamer, NetworkSession session)
        {
            invited = session.session;
            if (InviteAccepted != null)
                InviteAccepted(null, new InviteAcceptedEventArgs(gamer));
        }

        /// <summary>
        /// Tests: forgets every open session and invite, so the next search finds nothing.
        /// </summary>
        internal static void CloseAll()
        {
            open.Clear();
            invited = null;
        }
    }
}
