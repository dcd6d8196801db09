// Stand-in for Xbox LIVE networking: XNA's Microsoft.Xna.Framework.Net.NetworkGamer and LocalNetworkGamer.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// A gamer of a session as one view sees it; each view has its own object (and Tag) for each gamer.
    /// Voice is plain: no audio; tests may set the flags.
    /// </summary>
    public class NetworkGamer : Gamer
    {
        /// <summary>
        /// A remote gamer: the object of the gamer's own console.
        /// </summary>
        internal NetworkGamer(LocalNetworkGamer self)
            : base(self.Gamertag, self.Avatar)
        {
            Self = self;
        }

        internal NetworkGamer(SignedInGamer profile)
            : base(profile.Gamertag, profile.Avatar)
        {
        }

        /// <summary>
        /// The gamer's object on its own console.
        /// </summary>
        internal LocalNetworkGamer Self { get; set; }

        public bool IsLocal
        {
            get { return Self == this; }
        }

        public bool IsTalking { get; internal set; }

        public bool HasVoice { get; internal set; }

        public bool IsMutedByLocalUser { get; internal set; }
    }

    public sealed class LocalNetworkGamer : NetworkGamer
    {
        internal readonly Queue<(byte[] Data, NetworkGamer Sender)> Inbox = new Queue<(byte[] Data, NetworkGamer Sender)>();
        readonly HashSet<NetworkGamer> voiceOff = new HashSet<NetworkGamer>();

        internal LocalNetworkGamer(SignedInGamer profile, NetworkSession session)
            : base(profile)
        {
            Self = this;
            Session = session;
        }

        internal NetworkSession Session { get; }

        /// <summary>
        /// As in XNA, a gamer of a disposed session is disposed with it and throws.
        /// </summary>
        public bool IsDataAvailable
        {
            get
            {
                if (Session.disposed)
                    throw new ObjectDisposedException(Gamertag);
                return Inbox.Count > 0;
            }
        }

        /// <summary>
        /// To every gamer of the session, this console's own local gamers included. Empties the writer.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            byte[] bytes = data.Take();
            foreach (NetworkSession view in Session.session.Views)
                foreach (LocalNetworkGamer gamer in view.LocalGamers)
                    gamer.Inbox.Enqueue((bytes, view.ViewOf(this)));
        }

        /// <summary>
        /// To one gamer, if still in the session. Empties the writer.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            byte[] bytes = data.Take();
            LocalNetworkGamer to = recipient.Self;
            if (Session.session.Gamers.Contains(to))
                to.Inbox.Enqueue((bytes, to.Session.ViewOf(this)));
        }

        /// <summary>
        /// Loads the oldest packet into the reader; returns its length.
        /// </summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            (byte[] Data, NetworkGamer Sender) packet = Inbox.Dequeue();
            data.Load(packet.Data);
            sender = packet.Sender;
            return packet.Data.Length;
        }

        public void EnableSendVoice(NetworkGamer remoteGamer, bool enable)
        {
            if (enable)
                voiceOff.Remove(remoteGamer);
            else
                voiceOff.Add(remoteGamer);
        }

        /// <summary>
        /// Tests: whether EnableSendVoice left voice on to that gamer (on by default).
        /// </summary>
        internal bool SendsVoiceTo(NetworkGamer remoteGamer)
        {
            return !voiceOff.Contains(remoteGamer);
        }
    }
}
