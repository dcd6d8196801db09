// Stand-in for Xbox LIVE networking: the enums and event-args types of XNA's Microsoft.Xna.Framework.Net that the game uses.
using System;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        PlayerMatch = 2
    }

    /// <summary>
    /// Only Lobby and Ended are defined here, at XNA's values 1 and 3; XNA's enum also has Creating
    /// and Playing.
    /// </summary>
    public enum NetworkSessionState
    {
        Lobby = 1,
        Ended = 3
    }

    public enum NetworkSessionEndReason
    {
        ClientSignedOut,
        HostEndedSession,
        RemovedByHost,
        Disconnected
    }

    [Flags]
    public enum SendDataOptions
    {
        None = 0,
        Reliable = 1
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        internal GamerLeftEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; }
    }

    public class HostChangedEventArgs : EventArgs
    {
        internal HostChangedEventArgs(NetworkGamer oldHost, NetworkGamer newHost)
        {
            OldHost = oldHost;
            NewHost = newHost;
        }

        public NetworkGamer OldHost { get; }

        public NetworkGamer NewHost { get; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        internal NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            EndReason = endReason;
        }

        public NetworkSessionEndReason EndReason { get; }
    }
}
