/*
 * Runs an online comedy session on the XNA networking API: it creates, finds, joins or accepts an
 * invite to a NetworkSession, then exchanges one-byte-tagged packets that place and animate
 * avatars. The async Begin calls are wrapped in ThreadSession objects, which Update polls each
 * frame, and their completion handlers store the session and attach its events. Seats are keyed by
 * PlayerId, held in each gamer's LivePlayer Tag: 1 is leftAvatar, 2 is rightAvatar, and 3 or more
 * is players[PlayerId - 3]. The host hands out seats as avatar descriptions arrive, and each
 * client then tells everyone where it sits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using FENVOLOR.Helpers;
using Comedy_Night.Avatars;

namespace Comedy_Night.Live
{
    /// <summary>
    /// Game-side wrapper around one NetworkSession, plus the avatars it shows; the session, search
    /// results and avatar slots are public so other screens can read and drive them.
    /// </summary>
    public class LIVE
    {
        /// <summary>
        /// Each delegate and event pair below is raised directly, without a null check, so any
        /// event raised on a path that runs needs at least one subscriber.
        /// </summary>
        public delegate void FiredStartSearchForSessionEvent(object sender);
        public event FiredStartSearchForSessionEvent StartSearchingForSessionSessionEvent;

        public delegate void FiredCreateSessionEvent(object sender);
        public event FiredCreateSessionEvent StartCreateSessionEvent;

        public delegate void FiredSessionCreatedEvent(object sender,bool Success,string message);
        public event FiredSessionCreatedEvent CreateSessionEvent;

        public delegate void FiredJoiningSessionEvent(object sender,bool Success, string message);
        public event FiredJoiningSessionEvent JoinSessionEvent;

        public delegate void FiredNetworkGamerJoined(object sender, NetworkGamer networkGamer);
        public event FiredNetworkGamerJoined NetworkGamerJoined;

        public delegate void FiredNetworkGamerLeft(object sender,NetworkGamer networkGamer);
        public event FiredNetworkGamerLeft NetworkGamerLeft;

        public delegate void FiredNetworkSearchResults(object sender);
        public event FiredNetworkSearchResults SearchResults;

        public delegate void FiredNetworkSearchFail(object sender,string message);
        public event FiredNetworkSearchFail SearchFailed;

        public delegate void FiredReceivedAvatar(object sender,NetworkGamer gamer,byte[] AvatarDescription);
        public event FiredReceivedAvatar ReceivedAvatarDescription;

        public delegate void FiredSFX(object sender,int sfx);
        public event FiredSFX PlaySFX;

        public delegate void FiredSessionFull(object sender);
        public event FiredSessionFull SessionFull;

        /// <summary>
        /// Private slots, the maximum gamer count and the local player limit are passed to
        /// NetworkSession.BeginCreate; maxGamers is also the ceiling for audience seat numbers when
        /// the host seats a newcomer.
        /// </summary>
        private int privateGamerSlots = 0;
        private int SessionType = 0;
        private int maxGamers = 12;
        /// <summary>
        /// Caps how many signed-in local gamers ChooseGamers returns; at 1 only the controlling
        /// gamer is used.
        /// </summary>
        private int maxLocalPlayers = 1;

        /// <summary>
        /// Audience seats in order, so players[0] holds PlayerId 3, players[1] holds PlayerId 4,
        /// and so on; its size limits which audience ids can be shown.
        /// </summary>
        public List<AudienceAvatar> players = new List<AudienceAvatar>();
        /// <summary>
        /// The two stage slots: leftAvatar is PlayerId 1 and rightAvatar is PlayerId 2.
        /// </summary>
        public PerformingAvatar leftAvatar = new PerformingAvatar();
        public PerformingAvatar rightAvatar = new PerformingAvatar();

        /// <summary>
        /// Packet type read from the first byte of the packet currently being handled; it selects
        /// the case in ReadIncomingPackets.
        /// </summary>
        private NetworkState networkState;
        private NetworkSessionType networkSessionType;

        public NetworkSession NetworkSession;
        public AvailableNetworkSessionCollection AvailableSessions;

        /// <summary>
        /// Pending async session operations; Update calls each one's Update every frame so their
        /// OperationCompleted handlers can fire.
        /// </summary>
        private List<FENVOLOR.Live.ThreadSession> threads = new List<FENVOLOR.Live.ThreadSession>();

        /// <summary>
        /// A single writer and reader shared by every send and receive. Each Send method writes the
        /// type byte, then the payload, then calls SendData, which sends the buffered bytes and
        /// resets the writer.
        /// </summary>
        PacketWriter packetWriter = new PacketWriter();
        PacketReader packetReader = new PacketReader();

        /// <summary>
        /// Starts true so the session-ended cleanup in Update does not run before any session
        /// exists; it is set false while a session is live and back to true once the cleanup has
        /// run.
        /// </summary>
        private bool justOnce = true;

        public LiveGameType LiveGameType;

        /// <summary>
        /// Chooses between stage and audience: it changes which search property is set, which seat
        /// the host takes, which join message is shown and to whom voice is sent.
        /// </summary>
        public bool isPerformer = false;

        /// <summary>
        /// The session type is stored for the later create, find and ChooseGamers calls.
        /// </summary>
        public LIVE(NetworkSessionType sessionType)
        {
            networkSessionType = sessionType;

            // Six events get an empty handler here, so raising them without a null check cannot
            // throw even when no outside code has subscribed.
            StartSearchingForSessionSessionEvent += new FiredStartSearchForSessionEvent(LIVE_StartSearchingForSessionSessionEvent);
            StartCreateSessionEvent += new FiredCreateSessionEvent(LIVE_StartCreateSessionEvent);
            CreateSessionEvent += new FiredSessionCreatedEvent(LIVE_CreateSessionEvent);
            JoinSessionEvent += new FiredJoiningSessionEvent(LIVE_JoinSessionEvent);
            NetworkGamerJoined += new FiredNetworkGamerJoined(LIVE_NetworkGamerJoined);
            NetworkGamerLeft += new FiredNetworkGamerLeft(LIVE_NetworkGamerLeft);
        }

        void LIVE_StartSearchingForSessionSessionEvent(object sender)
        {
        }
        void LIVE_StartCreateSessionEvent(object sender)
        {
        }

        void LIVE_SearchResults(object sender)
        {
        }

        void LIVE_JoinSessionEvent(object sender, bool Success, string message)
        {
        }

        void LIVE_CreateSessionEvent(object sender, bool Success, string message)
        {
        }

        void LIVE_NetworkGamerLeft(object sender, NetworkGamer networkGamer)
        {
        }

        void LIVE_NetworkGamerJoined(object sender, NetworkGamer networkGamer)
        {
        }

        /// <summary>
        /// Drains every packet waiting for this local gamer. The first byte is always a
        /// NetworkState, and the rest of the packet must be read in the same order the matching
        /// Send method wrote it. Remote senders are looked up through their LivePlayer Tag, which
        /// networkSession_GamerJoined sets.
        /// </summary>
        private void ReadIncomingPackets(LocalNetworkGamer localGamer)
        {
            // ReceiveData loads one whole packet into packetReader, so skipping a packet or
            // leaving bytes unread does not shift the next one.
            while (localGamer.IsDataAvailable)
            {
                NetworkGamer sender;
                localGamer.ReceiveData(packetReader, out sender);
                // Packets whose sender is local are dropped without reading their payload.
                if (!sender.IsLocal)
                {
                    networkState = (NetworkState)packetReader.ReadByte();

                    // Tags are set in networkSession_GamerJoined: local gamers carry their own
                    // avatar description, and remote gamers start with an empty LivePlayer that
                    // later packets fill in.
                    LivePlayer remotePlayerData = sender.Tag as LivePlayer;
                    LivePlayer localPlayerData = localGamer.Tag as LivePlayer;

                    //Sender has no Tag.
                    if (remotePlayerData == null)
                    {
                        FENVOLOR.Info.Write("Error with " + localGamer.Gamertag);
                    }

                    switch (networkState)
                    {
                        // Sent by the host when no seat is left. This gamer shows a message,
                        // raises SessionFull and disposes the session, then returns at once,
                        // because NetworkSession is now null and Update must not read any more
                        // packets from it.
                        case NetworkState.kickPlayer:
                            Main.MessageBoxManager.AddMessageBox(new FENVOLOR.MessageBoxes.MessageBox("session full", "sorry, this session is already full"));
                            SessionFull(this);
                            LeaveSession();
                            return;
                        // The six booleans come in the order SendFaceAnimation wrote them. Only
                        // the gamers on stage, with ids 1 and 2, animate a face; from anyone else
                        // the values are read and ignored.
                        case NetworkState.sendFaceAnimation:
                            bool lookLeft = packetReader.ReadBoolean();
                            bool lookRight = packetReader.ReadBoolean();
                            bool lookUp = packetReader.ReadBoolean();
                            bool lookDown = packetReader.ReadBoolean();
                            bool leftTrigger = packetReader.ReadBoolean();
                            bool rightTigger = packetReader.ReadBoolean();

                            if (remotePlayerData.PlayerId == 1)
                            {
                                leftAvatar.UpdateFace(lookLeft, lookRight, lookUp, lookDown, leftTrigger, rightTigger);
                            }
                            else if (remotePlayerData.PlayerId == 2)
                            {
                                rightAvatar.UpdateFace(lookLeft, lookRight, lookUp, lookDown, leftTrigger, rightTigger);
                            }

                            break;
                        // PlaySFX is raised with the raw id for every animation packet. Ids 1 to 4
                        // then pick Cheering, Clapping, HeadShaking or ThumbsDown on the sender's
                        // audience avatar; any other id plays a sound event but no avatar
                        // animation.
                        case NetworkState.animation:
                            int animationType = packetReader.ReadByte();
                            PlaySFX(this, animationType);

                            // The search stops at the first seat whose NetworkGamer is the sender;
                            // if the sender holds no audience seat, nothing is animated.
                            foreach (AudienceAvatar player in players)
                            {
                                if (player.NetworkGamer == sender)
                                {
                                    if (animationType == 1)
                                    {
                                        player.PlayAnimation(AudienceAvatar.AnimationType.Cheering);
                                    }
                                    if (animationType == 2)
                                    {
                                        player.PlayAnimation(AudienceAvatar.AnimationType.Clapping);
                                    }
                                    if (animationType == 3)
                                    {
                                        player.PlayAnimation(AudienceAvatar.AnimationType.HeadShaking);
                                    }
                                    if (animationType == 4)
                                    {
                                        player.PlayAnimation(AudienceAvatar.AnimationType.ThumbsDown);
                                    }
                                    break;
                                }
                            }
                            break;
                        // Only audience members, with a local PlayerId above 2, obey this: they
                        // start or stop sending their voice to the gamer who sent the packet.
                        case NetworkState.turnCrowdMicsOn:
                            bool enableAudiences = packetReader.ReadBoolean();
                            if (localPlayerData.PlayerId > 2)
                            {
                                NetworkSession.LocalGamers[0].EnableSendVoice(sender, enableAudiences);
                            }
                            break;
                        // The head offset is only applied when the sender sits on stage.
                        case NetworkState.HeadMovement:
                            Vector2 headMovement = packetReader.ReadVector2();
                            if (remotePlayerData.PlayerId == 1)
                            {
                                leftAvatar.HeadMovement = headMovement;
                            }
                            else if (remotePlayerData.PlayerId == 2)
                            {
                                rightAvatar.HeadMovement = headMovement;
                            }
                            break;
                        // Reply from a gamer telling this one which seat it holds. The id is
                        // stored on the sender's Tag and its avatar is shown from the description
                        // received earlier. Ids 3 and up are shown only if players has that index,
                        // so id 15 with 10 seats is stored but not drawn.
                        case NetworkState.sendAvatarPosition:
                            int playerId = packetReader.ReadByte();
                            remotePlayerData.PlayerId = playerId;

                            if (playerId == 1)
                            {
                                leftAvatar.isVisible = true;
                                leftAvatar.LoadAvatar(remotePlayerData.AvatarDescription);
                                leftAvatar.NetworkGamer = sender;
                            }
                            else if (playerId == 2)
                            {
                                rightAvatar.isVisible = true;
                                rightAvatar.LoadAvatar(remotePlayerData.AvatarDescription);
                                rightAvatar.NetworkGamer = sender;
                            }
                            else if (playerId > 2 && playerId - 3 < players.Count)
                            {
                                players[playerId - 3].isVisible = true;
                                players[playerId - 3].LoadAvatar(remotePlayerData.AvatarDescription);
                                players[playerId - 3].NetworkGamer = sender;
                                // The Y position falls linearly with Height: at Height 1.7 the
                                // Lerp amount is 1, giving -0.7054919 - 0.045 = -0.7504919, and at
                                // Height 0.85 it is -0.7279919. Lerp does not clamp, so a taller
                                // avatar keeps going lower.
                                players[playerId - 3].Position.Y = -0.7054919f - MathHelper.Lerp(0f, 0.045f, players[playerId - 3].Height / 1.7f);
                            }
                            break;
                        // Broadcast by a gamer after the host seats it, so every peer moves that
                        // gamer's avatar into the same slot. The avatar is drawn from the
                        // description stored when that gamer's sendAvatarDescription packet
                        // arrived.
                        case NetworkState.avatarPlacementToAll:
                            int newPlayerId = packetReader.ReadByte();
                            remotePlayerData.PlayerId = newPlayerId;

                            if (newPlayerId == 1)
                            {
                                leftAvatar.isVisible = true;
                                leftAvatar.LoadAvatar(remotePlayerData.AvatarDescription);
                                leftAvatar.NetworkGamer = sender;
                            }
                            else if (newPlayerId == 2)
                            {
                                rightAvatar.isVisible = true;
                                rightAvatar.LoadAvatar(remotePlayerData.AvatarDescription);
                                rightAvatar.NetworkGamer = sender;
                            }
                            else if (newPlayerId > 2 && newPlayerId - 3 < players.Count)
                            {
                                players[newPlayerId - 3].isVisible = true;
                                players[newPlayerId - 3].LoadAvatar(remotePlayerData.AvatarDescription);
                                players[newPlayerId - 3].NetworkGamer = sender;
                                players[newPlayerId - 3].Position.Y = -0.7054919f - MathHelper.Lerp(0f, 0.045f, players[newPlayerId - 3].Height / 1.7f);
                            }
                            break;
                        // The host's seat assignment for this machine's own gamer. The id goes on
                        // the local Tag, and the slot is filled from this player's own avatar
                        // description.
                        case NetworkState.avatarPlacement:
                            int givePlayerId = packetReader.ReadByte();
                            localPlayerData.PlayerId = givePlayerId;

                            if (givePlayerId == 1)
                            {
                                leftAvatar.isVisible = true;
                                leftAvatar.LoadAvatar(Main.myAvatar.AvatarDescitpion);
                                leftAvatar.NetworkGamer = localGamer;
                            }
                            else if (givePlayerId == 2)
                            {
                                rightAvatar.isVisible = true;
                                rightAvatar.LoadAvatar(Main.myAvatar.AvatarDescitpion);
                                rightAvatar.NetworkGamer = localGamer;
                            }
                            else if (givePlayerId > 2 && givePlayerId - 3 < players.Count)
                            {
                                players[givePlayerId - 3].isVisible = true;
                                players[givePlayerId - 3].LoadAvatar(Main.myAvatar.AvatarDescitpion);
                                players[givePlayerId - 3].NetworkGamer = localGamer;
                                players[givePlayerId - 3].Position.Y = -0.7054919f - MathHelper.Lerp(0f, 0.045f, players[givePlayerId - 3].Height / 1.7f);
                            }

                            // Tells all gamers in the session which seat this gamer took, so peers
                            // other than the host can place it.
                            SendNewPlayerPositionToAll(givePlayerId);
                            break;
                        // First packet a gamer sends to each newcomer. It carries the avatar
                        // description and whether the sender is performing. The receiver stores
                        // the description, replies with its own seat, and, if it is the host,
                        // assigns the sender a seat.
                        case NetworkState.sendAvatarDescription:
                            // Exactly 1021 bytes are read, so the array passed to the description
                            // overload of SendAvatarTo must have that length, or the performing
                            // flag is read from the wrong byte.
                            byte[] remoteAvatarDescription = packetReader.ReadBytes(1021);
                            remotePlayerData.AvatarDescription = remoteAvatarDescription;
                            bool performing = packetReader.ReadBoolean();

                            // A performer arriving lowers the music to 0.1. Audience members stop
                            // sending voice to the performer, while another performer keeps
                            // sending it.
                            if (performing)
                            {
                                Main.LiveDisplayMessage.ShowMessage(sender.Gamertag + " has taken the stage", new Color(0, 255, 0));

                                MediaPlayer.Volume = .1f;
                                Main.musicCategory.SetVolume(0.1f);

                                if (!isPerformer)
                                {
                                    NetworkSession.LocalGamers[0].EnableSendVoice(sender, false);
                                }
                                else
                                {
                                    NetworkSession.LocalGamers[0].EnableSendVoice(sender, true);
                                }
                            }
                            else
                            {
                                Main.LiveDisplayMessage.ShowMessage(sender.Gamertag + " has joined the audience", Color.Yellow);
                            }

                            // Every receiver, host or not, tells the newcomer its own seat; a
                            // receiver that has not been seated yet sends 0.
                            SendAvatarPositionTo(sender, localPlayerData.PlayerId);

                            // Only the host assigns seats. Performers take the left slot, then the
                            // right slot, and are kicked if both are visible. Audience members
                            // take the first hidden seat in players.
                            if (NetworkSession.IsHost)
                            {
                                if (performing)
                                {
                                    if (!leftAvatar.isVisible)
                                    {
                                        leftAvatar.isVisible = true;
                                        leftAvatar.LoadAvatar(remoteAvatarDescription);
                                        leftAvatar.NetworkGamer = sender;

                                        remotePlayerData.PlayerId = 1;
                                        SendAvatarTo(sender, 1);
                                    }
                                    else if (!rightAvatar.isVisible)
                                    {
                                        rightAvatar.isVisible = true;
                                        rightAvatar.LoadAvatar(remoteAvatarDescription);
                                        rightAvatar.NetworkGamer = sender;

                                        remotePlayerData.PlayerId = 2;
                                        SendAvatarTo(sender, 2);
                                    }
                                    else
                                    {
                                        KickPlayer(sender);
                                    }
                                }
                                else
                                {
                                    // The seat number starts at 3 and goes up by one for every
                                    // visible seat passed, so the first hidden seat at index i
                                    // gets id 3 + i.
                                    int playernumber = 3;
                                    foreach (AudienceAvatar player in players)
                                    {
                                        if (!player.isVisible)
                                        {
                                            player.isVisible = true;
                                            player.LoadAvatar(remoteAvatarDescription);
                                            player.NetworkGamer = sender;
                                            player.Position.Y = -0.7054919f - MathHelper.Lerp(0f, 0.045f, player.Height / 1.7f);

                                            remotePlayerData.PlayerId = playernumber;
                                            SendAvatarTo(sender, playernumber);
                                            break;
                                        }
                                        else
                                        {
                                            playernumber++;
                                        }
                                    }

                                    // If every seat is visible, playernumber ends at 3 +
                                    // players.Count. For example, 10 full seats give 13, which is
                                    // above maxGamers (12), so the gamer is kicked.
                                    if (playernumber > maxGamers)
                                    {
                                        KickPlayer(sender);
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sends a reliable kickPlayer packet to one gamer only; the receiver then leaves by itself
        /// in ReadIncomingPackets.
        /// </summary>
        public void KickPlayer(NetworkGamer gamer)
        {
            if (NetworkSession == null) return;

            packetWriter.Write((byte)NetworkState.kickPlayer);

            NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable, gamer);
        }

        /// <summary>
        /// The face state is sent to all gamers without the reliable option, so packets may be
        /// lost; the reader expects the same six booleans in the same order.
        /// </summary>
        public void SendFaceAnimation(bool lookLeft, bool lookRight, bool lookUp, bool lookDown, bool leftTrigger, bool rightTrigger)
        {
            if (NetworkSession == null) return;

            packetWriter.Write((byte)NetworkState.sendFaceAnimation);

            packetWriter.Write(lookLeft);
            packetWriter.Write(lookRight);
            packetWriter.Write(lookUp);
            packetWriter.Write(lookDown);
            packetWriter.Write(leftTrigger);
            packetWriter.Write(rightTrigger);

            NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.None);
        }

        /// <summary>
        /// The id is cast to a byte, so values above 255 wrap before they are sent; the receiver
        /// maps 1 to 4 to animations.
        /// </summary>
        public void SendAnimation(int animId)
        {
            if (NetworkSession == null) return;

            packetWriter.Write((byte)NetworkState.animation);

            packetWriter.Write((byte)animId);

            NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.None);
        }

        /// <summary>
        /// Reliable broadcast; only receivers whose own PlayerId is above 2 change whether they
        /// send voice to this gamer.
        /// </summary>
        public void TurnCrowdMicsOn(bool isEnabled)
        {
            if (NetworkSession == null) return;

            packetWriter.Write((byte)NetworkState.turnCrowdMicsOn);

            packetWriter.Write(isEnabled);

            NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// Unreliable broadcast of a Vector2 head offset, applied only when this gamer sits on
        /// stage.
        /// </summary>
        public void SendHeadMovement(Vector2 movement)
        {
            if (NetworkSession == null) return;

            packetWriter.Write((byte)NetworkState.HeadMovement);
            packetWriter.Write(movement);

            NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.None);
        }

        /// <summary>
        /// Tells one gamer which seat this gamer holds; it is sent in reply to that gamer's
        /// description packet.
        /// </summary>
        public void SendAvatarPositionTo(NetworkGamer sendToGamer, int id)
        {
            if (NetworkSession == null) return;

            packetWriter.Write((byte)NetworkState.sendAvatarPosition);
            packetWriter.Write((byte)id);

            NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable, sendToGamer);
        }

        /// <summary>
        /// Reliable broadcast of this gamer's newly assigned seat, sent after the host's
        /// avatarPlacement arrives.
        /// </summary>
        public void SendNewPlayerPositionToAll(int id)
        {
            if (NetworkSession == null) return;

            packetWriter.Write((byte)NetworkState.avatarPlacementToAll);
            packetWriter.Write((byte)id);

            NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable);
        }

        /// <summary>
        /// Host to gamer: assigns sendToGamer the seat id; the receiver stores the id and
        /// broadcasts it on to everyone.
        /// </summary>
        public void SendAvatarTo(NetworkGamer sendToGamer, int id)
        {
            if (NetworkSession == null) return;

            packetWriter.Write((byte)NetworkState.avatarPlacement);

            packetWriter.Write((byte)id);

            NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable, sendToGamer);
        }

        /// <summary>
        /// Sends this gamer's avatar description and performer flag to one newcomer; it is called
        /// from networkSession_GamerJoined for each remote gamer.
        /// </summary>
        public void SendAvatarTo(NetworkGamer sendToGamer, byte[] avatarDescription, bool isPerforming)
        {
            if (NetworkSession == null) return;

            packetWriter.Write((byte)NetworkState.sendAvatarDescription);

            // The whole array is written, so its length must match the 1021 bytes the reader
            // takes.
            packetWriter.Write(avatarDescription);

            packetWriter.Write(isPerforming);

            NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable, sendToGamer);
        }

        /// <summary>
        /// Called once per frame. When a gamer is signed in, it pumps the session, leaves if the
        /// session has ended or throws, and reads packets for each local gamer. When the session
        /// has gone away, it restores the music and clears the avatars once. It then polls every
        /// pending async operation, even when no one is signed in.
        /// </summary>
        public void Update(Game game, GameTime gameTime)
        {
            if (Gamer.SignedInGamers.Count > 0)
            {
                if (NetworkSession != null)
                {
                    // Marks that a session was live, so the cleanup branch runs once after it goes
                    // away.
                    justOnce = false;
                    try
                    {
                        NetworkSession.Update();
                        if (NetworkSession.SessionState == NetworkSessionState.Ended)
                        {
                            LeaveSession();
                        }
                    }
                    catch (Exception er)
                    {
                        // Any exception while pumping the session is logged and ends the session,
                        // rather than being thrown up into the game loop.
                        FENVOLOR.Info.WriteError("Error: " + er);
                        LeaveSession();
                    }

                    // Checked again because LeaveSession above may have set NetworkSession to
                    // null.
                    if (NetworkSession != null)
                    {
                        foreach (LocalNetworkGamer gamer in NetworkSession.LocalGamers)
                        {
                            ReadIncomingPackets(gamer); 
                            // A kick packet disposes the session partway through the loop, so the
                            // loop stops before it touches it again.
                            if (NetworkSession == null) break;
                        }
                    }
                }
                else if (!justOnce)
                {
                    // Runs on the first frame with no session after one was live: the music goes
                    // back to 0.7 and every avatar slot is emptied.
                    justOnce = true;

                    MediaPlayer.Volume = 0.7f;
                    Main.musicCategory.SetVolume(0.7f);    

                    ResetPlayers();
                }
            }
           
            if (threads.Count > 0)
            {
                for (int I = 0; I < threads.Count; I++)
                {
                    threads[I].Update(game);
                }
            }
        }

        /// <summary>
        /// Hides every stage and audience avatar, for example after the session is gone, so a new
        /// session starts with empty seats.
        /// </summary>
        public void ResetPlayers()
        {
            leftAvatar.RemoveAvatar();
            rightAvatar.RemoveAvatar();
            foreach (AudienceAvatar player in players)
            {
                player.RemoveAvatar();
            }
        }

        /// <summary>
        /// Starts an async host session. StartCreateSessionEvent fires first, any current session
        /// is left, and properties are filled; the result arrives in
        /// CreateSessionOperationCompleted on a later Update.
        /// </summary>
        public void CreateSession()
        {
            StartCreateSessionEvent(this);

            NetworkSessionProperties properties = new NetworkSessionProperties();

            FENVOLOR.Info.Write("** Begin Creating Session **", Color.Black);
            FENVOLOR.Info.Write("** Session Setup : MaxGamers: " + maxGamers + ", PrivateSlots: " + privateGamerSlots + " **", Color.Black);


            // The old session is disposed before the new one is requested, so only one
            // NetworkSession is held at a time.
            if (NetworkSession != null)
            {
                LeaveSession();
            }

            // Property 0 holds a game-type code that searches match against (Adult 4, AnythingGoes
            // 1, JokeSongs 3, Improv 2); it stays unset if LiveGameType is none of these.
            switch (LiveGameType)
            {
                case LiveGameType.Adult:
                    properties[0] = 4;
                    break;
                case LiveGameType.AnythingGoes:
                    properties[0] = 1;
                    break;
                case LiveGameType.JokeSongs:
                    properties[0] = 3;
                    break;
                case LiveGameType.Improv:
                    properties[0] = 2;
                    break;
            }

            // Both role flags are set, so a search by a performer, which filters on property 1,
            // and a search by an audience member, which filters on property 2, can both find this
            // session.
            properties[1] = 1;
            properties[2] = 1;

            // ControllingPlayer must have a value, and that gamer must be signed in, or
            // ChooseGamers throws before any create starts.
            var availableGamers = ChooseGamers(GameHelper.ControllingPlayer.Value);
            var result = NetworkSession.BeginCreate(networkSessionType,
                                                     availableGamers,
                                                     maxGamers,
                                                     privateGamerSlots,
                                                     properties,
                                                     null,
                                                     null);

            // The async result is wrapped and queued; the completion handler runs when Update
            // polls the wrapper.
            FENVOLOR.Live.ThreadSession t = new FENVOLOR.Live.ThreadSession(result);
            t.OperationCompleted += new EventHandler<FENVOLOR.Live.OperationCompletedEventArgs>(CreateSessionOperationCompleted);
            threads.Add(t);
        }

        /// <summary>
        /// Finishes the create. On success the session is stored, host migration is turned on and
        /// session events are attached before CreateSessionEvent reports true; any failure is
        /// reported as false with the exception message.
        /// </summary>
        void CreateSessionOperationCompleted(object sender, FENVOLOR.Live.OperationCompletedEventArgs e)
        {
            try
            {
                NetworkSession = NetworkSession.EndCreate(e.AsyncResult);
                // Lets another gamer take over as host if the creator leaves, instead of the
                // session ending.
                NetworkSession.AllowHostMigration = true;

                FENVOLOR.Info.Write("---> Created " + networkSessionType.ToString() + " Session Succesfully", Color.Green);
                // Events are attached before the next NetworkSession.Update in Update, so the
                // local gamer's join reaches networkSession_GamerJoined and sets its Tag and seat.
                AddSessionEvents();

                CreateSessionEvent(this, true, null);
            }
            catch (Exception er) { 
                FENVOLOR.Info.Write("Error Creating Session: " + er.Message);
                CreateSessionEvent(this, false, er.Message);
            }
        }

        /// <summary>
        /// Searches again with the last index used, which starts at 0.
        /// </summary>
        public void SearchForSession()
        {
            SearchForSession(SessionType);
        }

        /// <summary>
        /// Starts an async search. Old results and any current session are disposed, and properties
        /// are set to match the game type index and this gamer's role; SearchCompleted handles the
        /// result.
        /// </summary>
        public void SearchForSession(int selectedIndex)
        {
            SessionType = selectedIndex;
            FENVOLOR.Info.Write("** Searching for Sessions **",Color.Black);

            // Raised before any cleanup, so listeners see the search begin even if ChooseGamers
            // throws later.
            StartSearchingForSessionSessionEvent(this);

            // Dispose of any existing search results.
            if (AvailableSessions != null)
            {
                AvailableSessions.Dispose();
                AvailableSessions = null;
            }

            //Just in case leave session.
            if (NetworkSession != null)
            {
                LeaveSession();
            }

            IEnumerable<SignedInGamer> availableGamers = ChooseGamers(GameHelper.ControllingPlayer.Value);

            //Setup search options
            NetworkSessionProperties searchProperties = new NetworkSessionProperties();

            // Matches sessions whose property 0 equals the index. CreateSession writes codes from
            // LiveGameType into this property, so the index must use the same codes.
            searchProperties[0] = selectedIndex;

            // Only one role flag is set, so the search matches sessions that have that flag equal
            // to 1.
            if (isPerformer)
            {
                searchProperties[1] = 1;
            }
            else
            {
                searchProperties[2] = 1;
            }

            // The search uses the same session type the session would be created with.
            var result = NetworkSession.BeginFind(
                                      networkSessionType,
                                      availableGamers,
                                      searchProperties,
                                      null,
                                      null);

            FENVOLOR.Live.ThreadSession t = new FENVOLOR.Live.ThreadSession(result);
            t.OperationCompleted += new EventHandler<FENVOLOR.Live.OperationCompletedEventArgs>(SearchCompleted);
            threads.Add(t);
        }

        /// <summary>
        /// Stores the results and raises SearchResults. If nothing was found it hosts a new session
        /// instead, which uses LiveGameType, not the searched index. Failures raise SearchFailed
        /// with the message.
        /// </summary>
        void SearchCompleted(object sender, FENVOLOR.Live.OperationCompletedEventArgs e)
        {
            try
            {
                AvailableSessions = NetworkSession.EndFind(e.AsyncResult);
                // Raised before the count check, so listeners also see empty results just before
                // the fallback create starts.
                SearchResults(this);

                FENVOLOR.Info.Write("Finished searching, Found: " + AvailableSessions.Count + " sessions");
                if (AvailableSessions.Count == 0)
                {
                    CreateSession();
                }
            }
            catch (Exception er) { 

                SearchFailed(this, er.Message);
                FENVOLOR.Info.Write("Error Searching for session: " + er.ToString(), Color.Red);
            }
        }

        /// <summary>
        /// Starts an async join of one search result; the outcome arrives in
        /// JoinSession_OperationCompleted.
        /// </summary>
        public void JoinSession(AvailableNetworkSession session)
        {
            FENVOLOR.Info.Write("** Joining Session : " + session.HostGamertag + " **", Color.Black);

            var result = NetworkSession.BeginJoin(session,
                                                  null,
                                                  null);

            FENVOLOR.Live.ThreadSession t = new FENVOLOR.Live.ThreadSession(result);
            t.OperationCompleted += new EventHandler<FENVOLOR.Live.OperationCompletedEventArgs>(JoinSession_OperationCompleted);
            threads.Add(t);
        }

        /// <summary>
        /// The search results are disposed first, whether or not the join succeeds. Then EndJoin
        /// stores the session, events are attached and JoinSessionEvent reports the result.
        /// </summary>
        void JoinSession_OperationCompleted(object sender, FENVOLOR.Live.OperationCompletedEventArgs e)
        {
            AvailableSessions.Dispose();
            AvailableSessions = null;

            try
            {
                NetworkSession = NetworkSession.EndJoin(e.AsyncResult);

                FENVOLOR.Info.Write("---> Session " + NetworkSession.Host.Gamertag + " Joined", Color.Green);
                AddSessionEvents();
                JoinSessionEvent(this, true, "");
            }
            catch (Exception er) { 
                
                JoinSessionEvent(this, false, er.Message);
                FENVOLOR.Info.Write("Error Joining Session: " + er.Message, Color.Red);
            }
        }

        /// <summary>
        /// Handles an accepted invite: any current session is left, gamers are chosen from the
        /// invited player's index, and an async invited join is queued. Errors thrown while
        /// starting are reported through JoinSessionEvent instead of being thrown.
        /// </summary>
        public void AcceptInvite(Microsoft.Xna.Framework.GamerServices.InviteAcceptedEventArgs e) {

            if (NetworkSession != null)
            {
                LeaveSession();
            }

            try
            {
                // ChooseGamers throws GamerPrivilegeException if that controller has no signed-in
                // gamer; the catch below turns it into a failed join.
                IEnumerable<SignedInGamer> availableGamers = ChooseGamers(e.Gamer.PlayerIndex);

                var result = NetworkSession.BeginJoinInvited(availableGamers, null, null);

                FENVOLOR.Live.ThreadSession t = new FENVOLOR.Live.ThreadSession(result);
                t.OperationCompleted += new EventHandler<FENVOLOR.Live.OperationCompletedEventArgs>(JoinSessionInvite_OperationCompleted);
                threads.Add(t);
            }
            catch (Exception er) { JoinSessionEvent(this, false, er.Message); }
        }

        /// <summary>
        /// Same completion steps as a normal join, but the search results are disposed only if they
        /// exist, since an invite can arrive without a search.
        /// </summary>
        void JoinSessionInvite_OperationCompleted(object sender, FENVOLOR.Live.OperationCompletedEventArgs e)
        {

            if (AvailableSessions != null)
            {
                AvailableSessions.Dispose();
                AvailableSessions = null;
            }

            try
            {
                NetworkSession = NetworkSession.EndJoinInvited(e.AsyncResult);
                AddSessionEvents();
                JoinSessionEvent(this, true, "");
            }
            catch (Exception er) { JoinSessionEvent(this, false, er.Message); }

        }

        /// <summary>
        /// Attaches the four session handlers. It is called once per new session object, right
        /// after each EndCreate, EndJoin or EndJoinInvited.
        /// </summary>
        void AddSessionEvents()
        {
            NetworkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(networkSession_GamerJoined);
            NetworkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(networkSession_GamerLeft);
            NetworkSession.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(networkSession_SessionEnded);
            NetworkSession.HostChanged += new EventHandler<HostChangedEventArgs>(networkSession_HostChanged);
        }

        /// <summary>
        /// Gives each joining gamer a LivePlayer Tag. For a local gamer it also lowers the music,
        /// self-seats when this machine is host (left stage if performing, else the first audience
        /// seat as PlayerId 3) and shows a message. For a remote gamer it sends this player's
        /// avatar description to start the seating handshake.
        /// </summary>
        void networkSession_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            // A local gamer who is not host gets its PlayerId only later, from the host's
            // avatarPlacement packet.
            if (e.Gamer.IsLocal)
            {
                LivePlayer myPlayerInfo = new LivePlayer();
                myPlayerInfo.AvatarDescription = Main.myAvatar.AvatarDescitpion;
                e.Gamer.Tag = myPlayerInfo;

                MediaPlayer.Volume = .1f;
                Main.musicCategory.SetVolume(0.1f);

                if (NetworkSession.IsHost)
                {
                    if (isPerformer)
                    {
                        myPlayerInfo.PlayerId = 1;
                        leftAvatar.isVisible = true;
                        leftAvatar.NetworkGamer = e.Gamer;
                        leftAvatar.LoadAvatar(Main.myAvatar.AvatarDescitpion);
                    }
                    else
                    {
                        // The host as audience takes players[0], which matches the id-to-index
                        // rule of PlayerId minus 3.
                        myPlayerInfo.PlayerId = 3;
                        players[0].isVisible = true;
                        players[0].NetworkGamer = e.Gamer;
                        players[0].LoadAvatar(Main.myAvatar.AvatarDescitpion);
                        players[0].Position.Y = -0.7054919f - MathHelper.Lerp(0f, 0.045f, players[0].Height / 1.7f);
                    }
                }

                if (isPerformer)
                {
                    Main.LiveDisplayMessage.ShowMessage("You have taken the stage!", new Microsoft.Xna.Framework.Color(0, 255, 0));
                }
                else
                {
                    Main.LiveDisplayMessage.ShowMessage("You have taken a seat", Color.LightBlue);
                }
            }
            else
            {
                
                // The description is left empty until this gamer's sendAvatarDescription packet
                // arrives.
                LivePlayer remotePlayerInfo = new LivePlayer();

                e.Gamer.Tag = remotePlayerInfo;

                Main.Live.SendAvatarTo(e.Gamer, Main.myAvatar.AvatarDescitpion, isPerformer);
            }
        }

        /// <summary>
        /// Only remote departures are handled. Any stage or audience slot held by that gamer is
        /// emptied, the music goes back to 0.5 once both stage slots are empty, and a leave message
        /// is shown.
        /// </summary>
        void networkSession_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            if (!e.Gamer.IsLocal)
            {
                if (leftAvatar.isVisible && leftAvatar.NetworkGamer == e.Gamer)
                {
                    leftAvatar.RemoveAvatar();
                }
                if (rightAvatar.isVisible && rightAvatar.NetworkGamer == e.Gamer)
                {
                    rightAvatar.RemoveAvatar();
                }

                if (!leftAvatar.isVisible && !rightAvatar.isVisible)
                {
                    MediaPlayer.Volume = 0.5f;
                    Main.musicCategory.SetVolume(0.5f);
                }

                // Only the first matching audience seat is cleared, since a gamer holds one seat.
                foreach (AudienceAvatar player in players)
                {
                    if (player.isVisible && player.NetworkGamer == e.Gamer)
                    {
                        player.RemoveAvatar();
                        break;
                    }
                }

                Main.LiveDisplayMessage.ShowMessage(e.Gamer.Gamertag + " has left", Color.White);
            }
        }

        /// <summary>
        /// Only logs and shows the change; seats and PlayerIds are left as they are.
        /// </summary>
        void networkSession_HostChanged(object sender, HostChangedEventArgs e)
        {
            FENVOLOR.Info.Write("Session Changed from " + e.OldHost.Gamertag + " to " + e.NewHost.Gamertag);
            Main.LiveDisplayMessage.ShowMessage("Session changed from " + e.OldHost.Gamertag + " to " + e.NewHost.Gamertag, Color.LightBlue);
        }

        /// <summary>
        /// Shows a message for four end reasons and logs every reason; disposing the session
        /// happens in Update once SessionState is Ended.
        /// </summary>
        void networkSession_SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            if (e.EndReason == NetworkSessionEndReason.ClientSignedOut)
            {
                Main.LiveDisplayMessage.ShowMessage("Session ended becuase you signed out", Color.Red);
            }
            else if (e.EndReason == NetworkSessionEndReason.Disconnected)
            {
                Main.LiveDisplayMessage.ShowMessage("Session ended due to network connectivity issues", Color.Red);
            }
            else if (e.EndReason == NetworkSessionEndReason.HostEndedSession)
            {
                Main.LiveDisplayMessage.ShowMessage("The host ended this session", Color.Red);
            }
            else if (e.EndReason == NetworkSessionEndReason.RemovedByHost)
            {
                Main.LiveDisplayMessage.ShowMessage("You were removed by the host", Color.Red);
            }

            FENVOLOR.Info.Write("Session Ended: " + e.EndReason);
        }

        /// <summary>
        /// Builds the gamer list for create, find and join, with the controlling gamer first. It
        /// throws GamerPrivilegeException if that controller has no signed-in gamer. Others are
        /// added only while under maxLocalPlayers, so with the limit at 1 the list holds just the
        /// controlling gamer.
        /// </summary>
        IEnumerable<SignedInGamer> ChooseGamers(PlayerIndex playerIndex)
        {
            List<SignedInGamer> availablegamers = new List<SignedInGamer>();
            SignedInGamer controllingGamer = SignedInGamer.SignedInGamers[playerIndex];
            if (controllingGamer == null)
                throw new GamerPrivilegeException();

            availablegamers.Add(controllingGamer);
            foreach (SignedInGamer signedInGamer in SignedInGamer.SignedInGamers)
            {
                // The controlling gamer is already in the list, so with maxLocalPlayers at 1 this
                // breaks on the first pass.
                if (availablegamers.Count >= maxLocalPlayers)
                {
                    break;
                }

                if (signedInGamer == controllingGamer)
                    continue;

                // && binds tighter than ||: any gamer passes for non-PlayerMatch session types,
                // while PlayerMatch requires being signed in to Live with online sessions allowed.
                if (networkSessionType != NetworkSessionType.PlayerMatch || signedInGamer.IsSignedInToLive && signedInGamer.Privileges.AllowOnlineSessions)
                {
                    // When the controller is a guest, the first qualifying non-guest is moved in
                    // front of it, so the list starts with a non-guest.
                    if (controllingGamer.IsGuest && !signedInGamer.IsGuest && availablegamers[0] == controllingGamer)
                    {
                        availablegamers.Insert(0, signedInGamer);
                    }
                    else
                    {
                        availablegamers.Add(signedInGamer);
                    }
                }
            }

            return availablegamers;
        }

        /// <summary>
        /// Disposes and clears the session; search results are disposed only when a session was
        /// held. Calling it with no session does nothing, so callers can use it as a just-in-case
        /// step.
        /// </summary>
        public void LeaveSession()
        {
            if (NetworkSession != null)
            {
                FENVOLOR.Info.WriteError("Disposed Session");
                NetworkSession.Dispose();
                NetworkSession = null;
                if (AvailableSessions != null)
                {
                    FENVOLOR.Info.WriteError("Disposed AvailableSessions");
                    AvailableSessions.Dispose();
                    AvailableSessions = null;
                }
            }
        }
    }
}
