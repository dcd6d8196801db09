/*
 * Runs LIVE inside the game on the fixture's thread, with each other console played by a
 * NetworkSession this class creates under another gamertag. Every test body is a single
 * fixture.Do, so Run and Until step frames directly. The constructor brings the game to the menu,
 * leaves trial mode, zeroes latency, clears shown messages and hooks LIVE's sound and session-full
 * events; Dispose undoes these and resets the game. Send writes packets in LIVE's layout, a
 * NetworkState byte then values, and Next reads LIVE's replies. Places 1 and 2 are the stage; 3 to
 * 12 are seats.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Comedy_Night;
using Comedy_Night.Live;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Xunit;
using static ComedyNight.Tests.GameFixture;
using static Comedy_Night.Live.NetworkState;
using Anim = Comedy_Night.Avatars.AudienceAvatar.AnimationType;

namespace ComedyNight.Tests
{
    /// <summary>
    /// LIVE in the running game, with the other consoles played by the Net stand-in
    /// (views from profiles not signed in here, writing LIVE's own packets).
    /// </summary>
    [Collection("Game")]
    public class LiveTests : IDisposable
    {
        readonly GameFixture fixture;
        /// <summary>
        /// Captured before the constructor sets latency to zero, so Dispose can restore it.
        /// </summary>
        readonly TimeSpan latency = NetworkSession.Latency;
        /// <summary>
        /// Every console session made here, disposed in Dispose so each leaves before the next
        /// test.
        /// </summary>
        readonly List<NetworkSession> views = new List<NetworkSession>();
        /// <summary>
        /// One writer and one reader serve every Send and Next. A reader returned by Next is
        /// overwritten by the next call.
        /// </summary>
        readonly PacketWriter writer = new PacketWriter();
        readonly PacketReader reader = new PacketReader();
        readonly List<int> sounds = new List<int>();
        /// <summary>
        /// Set by SessionFull. xUnit builds a new instance for each test, so it starts false.
        /// </summary>
        bool full;

        public LiveTests(GameFixture fixture)
        {
            this.fixture = fixture;
            // ToMenu resets the game, which turns trial mode on, so it must come before trial mode
            // is switched off.
            fixture.ToMenu();
            fixture.Do(() =>
            {
                Guide.SetTrialMode(false);
                // With no latency, packets are not held back, so a couple of frames are enough for
                // them to arrive.
                NetworkSession.Latency = TimeSpan.Zero;
                ((IList)Field<IEnumerable>(Main.LiveDisplayMessage, "messages")).Clear();
                Live.PlaySFX += OnSound;
                Live.SessionFull += OnFull;
            });
        }

        public void Dispose()
        {
            fixture.Do(() =>
            {
                foreach (NetworkSession view in views)
                    view.Dispose();
                NetworkSession.Latency = latency;
                Live.PlaySFX -= OnSound;
                Live.SessionFull -= OnFull;
            });
            // Waits out any scene fade LIVE started before resetting to the title.
            fixture.RunUntil(() => !Main.Fade.FadeToNewScene);
            fixture.Reset();
        }

        void OnSound(object sender, int sfx) => sounds.Add(sfx);
        void OnFull(object sender) => full = true;

        static LIVE Live => Main.Live;
        static NetworkSession Session => Main.Live.NetworkSession;

        /// <summary>
        /// Calls RunOneFrame directly because every caller is already inside fixture.Do on the
        /// game's thread. Calling Do from there would wait forever on its own queue.
        /// </summary>
        void Run(int frames = 2)
        {
            for (int i = 0; i < frames; i++)
                fixture.Game.RunOneFrame();
        }

        /// <summary>
        /// Runs up to 120 frames, then fails the test if the condition still does not hold.
        /// </summary>
        void Until(Func<bool> condition)
        {
            for (int i = 0; i < 120 && !condition(); i++)
                fixture.Game.RunOneFrame();
            Assert.True(condition());
        }

        // LIVE searches for an Anything Goes show, as the show menu starts it.
        static void Search(bool performer)
        {
            Live.isPerformer = performer;
            Live.LiveGameType = LiveGameType.AnythingGoes;
            Live.SearchForSession(1);
        }

        // Nothing is open, so LIVE hosts.
        void Host(bool performer)
        {
            Search(performer);
            // Waits until LIVE has tagged its own gamer, which means the host has placed itself.
            Until(() => Session != null && Session.LocalGamers[0].Tag != null);
        }

        // LIVE finds the open show and joins it.
        void Join(bool performer)
        {
            Search(performer);
            // Waits for exactly one found session, the single console the test opened.
            Until(() => Live.AvailableSessions?.Count == 1);
            Live.JoinSession(Live.AvailableSessions[0]);
            Until(() => Session != null);
            // Two more frames let the join's first packets go out.
            Run();
        }

        // An Anything Goes show's properties, or a performer's (1) or watcher's (2) search for one.
        static NetworkSessionProperties Show(params int[] roles)
        {
            // Property 0 set to 1 marks an Anything Goes show. Roles 1 and 2 add performer and
            // watcher.
            NetworkSessionProperties properties = new NetworkSessionProperties();
            properties[0] = 1;
            foreach (int role in roles)
                properties[role] = 1;
            return properties;
        }

        // Another console hosts an Anything Goes show, as LIVE creates it.
        NetworkSession HostConsole(bool hostMigration)
        {
            // Creates the session synchronously with one local gamer, at most 12 gamers and no
            // private slots. Because both roles are set, both performer and watcher searches find
            // it.
            NetworkSession view = NetworkSession.EndCreate(NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch,
                new[] { new SignedInGamer("Host", PlayerIndex.One) }, 12, 0, Show(1, 2), null, null));
            view.AllowHostMigration = hostMigration;
            views.Add(view);
            return view;
        }

        // Another console finds the show as LIVE searches for it and joins; LIVE sees it join.
        NetworkSession Joiner(string gamertag, bool performer)
        {
            SignedInGamer[] profile = { new SignedInGamer(gamertag, PlayerIndex.One) };
            // Single also checks that the search finds exactly one session.
            AvailableNetworkSession found = NetworkSession.EndFind(NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, profile, Show(performer ? 1 : 2), null, null)).Single();
            NetworkSession view = NetworkSession.EndJoin(NetworkSession.BeginJoin(found, null, null));
            views.Add(view);
            // Two frames let LIVE see the new gamer and send its join packets.
            Run();
            return view;
        }

        // ... and sends LIVE's host its avatar, as LIVE does for a gamer that joins.
        NetworkSession Seat(string gamertag, bool performer)
        {
            NetworkSession view = Joiner(gamertag, performer);
            // The avatar goes only to the session's host, followed by the performer flag.
            Send(view, view.Host, sendAvatarDescription, Avatar(view), performer);
            Run();
            return view;
        }

        static byte[] Avatar(NetworkSession view) => view.LocalGamers[0].Avatar.Description;

        // to null: to every gamer.
        void Send(NetworkSession view, NetworkGamer to, NetworkState state, params object[] values)
        {
            // Every packet begins with its kind.
            writer.Write((byte)state);
            foreach (object value in values)
            {
                // An int goes out as one byte, so its value must fit in 0 to 255. Anything that is
                // not an int, bool or byte[] is cast to Vector2.
                if (value is int) writer.Write((byte)(int)value);
                else if (value is bool) writer.Write((bool)value);
                else if (value is byte[]) writer.Write((byte[])value);
                else writer.Write((Vector2)value);
            }
            if (to == null)
                view.LocalGamers[0].SendData(writer, SendDataOptions.Reliable);
            else
                view.LocalGamers[0].SendData(writer, SendDataOptions.Reliable, to);
        }

        // The next packet of that kind from LIVE's console (others skipped), read past its kind; null if none.
        PacketReader Next(NetworkSession view, NetworkState state)
        {
            NetworkGamer sender;
            // Drains the view's queue. Packets from other gamers, or of another kind, are read and
            // dropped.
            while (view.LocalGamers[0].IsDataAvailable)
            {
                view.LocalGamers[0].ReceiveData(reader, out sender);
                // The short-circuit means only Player One's packets have their kind byte read.
                if (sender.Gamertag == "Player One" && reader.ReadByte() == (byte)state)
                    return reader;
            }
            return null;
        }

        // LIVE's gamer as that view sees it, and that view's gamer as LIVE sees it.
        static NetworkGamer LiveIn(NetworkSession view)
        {
            // Updating first lets the view see LIVE's gamer if it just joined. Single fails if
            // that gamer is not there exactly once.
            view.Update();
            return view.RemoteGamers.Single(g => g.Gamertag == "Player One");
        }

        static NetworkGamer InLive(NetworkSession view) => Session.RemoteGamers.Single(g => g.Gamertag == view.LocalGamers[0].Gamertag);

        /// <summary>
        /// Works only on gamers LIVE has tagged with a LivePlayer.
        /// </summary>
        static int Place(NetworkGamer gamer) => ((LivePlayer)gamer.Tag).PlayerId;

        // The avatar at a place: 1 and 2 the stage, 3 to 12 the seats.
        static Entity At(int place) => place == 1 ? Live.leftAvatar : place == 2 ? Live.rightAvatar : Live.players[place - 3];

        /// <summary>
        /// Checks that the place is shown and holds that gamer object and that avatar's bytes.
        /// </summary>
        static void AssertAt(int place, NetworkGamer gamer, byte[] avatar)
        {
            Assert.True(At(place).isVisible);
            Assert.Same(gamer, Field<NetworkGamer>(At(place), "NetworkGamer"));
            Assert.Equal(avatar, Field<AvatarDescription>(At(place), "avatarDescription").Description);
        }

        /// <summary>
        /// True if any shown display message has exactly this text.
        /// </summary>
        static bool Shown(string text) => Field<IEnumerable>(Main.LiveDisplayMessage, "messages").Cast<object>().Any(m => Field<string>(m, "Text") == text);

        /// <summary>
        /// A performer takes place 1, the first stage spot; a watcher takes place 3, the first
        /// seat.
        /// </summary>
        [Theory]
        [InlineData(true, 1, "You have taken the stage!")]
        [InlineData(false, 3, "You have taken a seat")]
        public void SearchFindingNothingHostsAndSeatsTheHost(bool performer, int place, string message)
        {
            fixture.Do(() =>
            {
                Host(performer);

                Assert.True(Session.IsHost);
                Assert.Equal(place, Place(Session.LocalGamers[0]));
                AssertAt(place, Session.LocalGamers[0], Main.myAvatar.AvatarDescitpion);
                // The first place of the other kind stays empty.
                Assert.False(At(performer ? 3 : 1).isVisible);
                Assert.True(Shown(message));
            });
        }

        /// <summary>
        /// The host sits on 1 or 3. A performing joiner gets the free stage spot: 2, or 1 if the
        /// host watches. A watching joiner gets the next free seat: 3, or 4 if the host sits on 3.
        /// </summary>
        [Theory]
        [InlineData(true, true, 2)]
        [InlineData(false, true, 1)]
        [InlineData(true, false, 3)]
        [InlineData(false, false, 4)]
        public void HostSendsAJoinerItsAvatarAndPlacesIt(bool hostPerforms, bool joinerPerforms, int place)
        {
            fixture.Do(() =>
            {
                Host(hostPerforms);
                NetworkSession other = Joiner("Other", joinerPerforms);

                // As soon as a gamer joins, the host sends it the host's own avatar and whether
                // the host performs.
                PacketReader packet = Next(other, sendAvatarDescription);
                Assert.Equal(Main.myAvatar.AvatarDescitpion, packet.ReadBytes(1021));
                Assert.Equal(hostPerforms, packet.ReadBoolean());

                // The joiner answers with its own avatar. Only then does the host place it.
                Send(other, other.Host, sendAvatarDescription, Avatar(other), joinerPerforms);
                Run();

                // The host tells the joiner its own place first, then the joiner's place.
                Assert.Equal(hostPerforms ? 1 : 3, Next(other, sendAvatarPosition).ReadByte());
                Assert.Equal(place, Next(other, avatarPlacement).ReadByte());
                Assert.Equal(place, Place(InLive(other)));
                AssertAt(place, InLive(other), Avatar(other));
                Assert.True(Shown(joinerPerforms ? "Other has taken the stage" : "Other has joined the audience"));
            });
        }

        [Fact]
        public void JoinerIsPlacedByTheHostAndThePlacementReachesEveryone()
        {
            fixture.Do(() =>
            {
                // The fan joins before LIVE, so LIVE must learn the fan's place from the fan's own
                // broadcast.
                NetworkSession host = HostConsole(true);
                NetworkSession fan = Joiner("Fan", false);
                Join(true);

                // On joining, LIVE sends its avatar and performer flag to each gamer already
                // there.
                PacketReader packet = Next(host, sendAvatarDescription);
                Assert.Equal(Main.myAvatar.AvatarDescitpion, packet.ReadBytes(1021));
                Assert.True(packet.ReadBoolean());
                Assert.NotNull(Next(fan, sendAvatarDescription));

                // The host's LIVE: its avatar, its place, LIVE's place; the fan's LIVE: its avatar, its place to all.
                Send(host, LiveIn(host), sendAvatarDescription, Avatar(host), true);
                Send(host, LiveIn(host), sendAvatarPosition, 1);
                Send(host, LiveIn(host), avatarPlacement, 2);
                Send(fan, LiveIn(fan), sendAvatarDescription, Avatar(fan), false);
                // The fan announces its place 3 to everyone, as a placed gamer does.
                Send(fan, null, avatarPlacementToAll, 3);
                Run();

                Assert.Equal(2, Place(Session.LocalGamers[0]));
                AssertAt(2, Session.LocalGamers[0], Main.myAvatar.AvatarDescitpion);
                AssertAt(1, Session.Host, Avatar(host));
                AssertAt(3, InLive(fan), Avatar(fan));
                // Once placed, LIVE announces place 2 to every gamer.
                Assert.Equal(2, Next(host, avatarPlacementToAll).ReadByte());
                Assert.Equal(2, Next(fan, avatarPlacementToAll).ReadByte());
            });
        }

        [Fact]
        public void HostKicksAThirdPerformerAndA13thGamer()
        {
            fixture.Do(() =>
            {
                // LIVE hosts on place 1. Comic takes 2 and the ten fans take seats 3 to 12, which
                // leaves no place for Last or for Late, a third performer.
                Host(true);
                NetworkSession comic = Seat("Comic", true);
                NetworkSession[] fans = Enumerable.Range(3, 10).Select(i => Seat("Fan" + i, false)).ToArray();
                NetworkSession last = Seat("Last", false);
                NetworkSession late = Seat("Late", true);

                Assert.Equal(2, Next(comic, avatarPlacement).ReadByte());
                for (int i = 0; i < fans.Length; i++)
                    Assert.Equal(3 + i, Next(fans[i], avatarPlacement).ReadByte());
                Assert.Null(Next(comic, kickPlayer));
                Assert.NotNull(Next(late, kickPlayer));
                Assert.NotNull(Next(last, kickPlayer));
                // The kicks leave Comic on the right stage spot.
                Assert.Same(InLive(comic), Live.rightAvatar.NetworkGamer);
            });
        }

        [Fact]
        public void KickedGamerSeesSessionFullAndLeaves()
        {
            fixture.Do(() =>
            {
                NetworkSession host = HostConsole(true);
                Join(true);
                // The host console kicks LIVE's gamer.
                Send(host, LiveIn(host), kickPlayer);
                Run();

                // LIVE raises SessionFull, queues a "session full" box and leaves, so the host
                // console sees no remote gamer.
                Assert.True(full);
                Assert.Contains(Field<IEnumerable>(Main.MessageBoxManager, "messageBoxes").Cast<FENVOLOR.MessageBoxes.MessageBox>(), box => box.Title == "session full");
                Assert.Null(Session);
                host.Update();
                Assert.Empty(host.RemoteGamers);
            });
        }

        /// <summary>
        /// Ids 1 and 2 are laughs and 3 and 4 are boos, each with its own animation.
        /// </summary>
        [Theory]
        [InlineData(1, Anim.Cheering)]
        [InlineData(2, Anim.Clapping)]
        [InlineData(3, Anim.HeadShaking)]
        [InlineData(4, Anim.ThumbsDown)]
        public void RemoteLaughOrBooPlaysOnTheSendersSeatWithItsSound(int id, Anim type)
        {
            fixture.Do(() =>
            {
                // LIVE takes seat 3 (players[0]) and the fan takes seat 4 (players[1]).
                Host(false);
                NetworkSession fan = Seat("Fan", false);
                // LIVE's own seat is set idle, to show that the packet does not touch it.
                Live.players[0].PlayAnimation(Anim.Idle1);
                object gameplay = Field<object>(fixture.Game, "gameplay");
                SoundEffectInstance[] laughs = Field<SoundEffectInstance[]>(gameplay, "sfxLaugh"), boos = Field<SoundEffectInstance[]>(gameplay, "sfxBoo");
                // Stops every laugh and boo, so a sound in the Playing state can only have been
                // started by this packet.
                foreach (SoundEffectInstance sound in laughs.Concat(boos))
                    sound.Stop();
                Send(fan, null, animation, id);
                // One frame is enough for the packet to be read and acted on.
                Run(1);

                Assert.Equal(new[] { id }, sounds);
                Assert.Contains(id < 3 ? laughs : boos, sound => sound.State == SoundState.Playing);
                Assert.Equal(type, Field<Anim>(Live.players[1], "currentType"));
                Assert.Equal(Anim.Idle1, Field<Anim>(Live.players[0], "currentType"));
            });
        }

        [Fact]
        public void FaceAndHeadPacketsReachTheirPerformer()
        {
            fixture.Do(() =>
            {
                // LIVE hosts as a watcher, so Left takes stage place 1 and Right takes place 2.
                Host(false);
                NetworkSession left = Seat("Left", true);
                NetworkSession right = Seat("Right", true);

                // Six flags. Per the asserts below, the first sets lookLeft, the fourth lookDown
                // and the sixth isAngry.
                Send(right, null, sendFaceAnimation, false, false, false, true, false, true);
                Send(right, null, HeadMovement, new Vector2(0.5f, -1f));
                Send(left, null, sendFaceAnimation, true, false, false, false, false, false);
                Send(left, null, HeadMovement, new Vector2(-0.25f, 0.75f));
                Run(1);

                // Each sender's packet reaches only its own stage avatar.
                Assert.True(Field<bool>(Live.rightAvatar, "lookDown"));
                Assert.True(Field<bool>(Live.rightAvatar, "isAngry"));
                Assert.False(Field<bool>(Live.rightAvatar, "lookLeft"));
                Assert.True(Field<bool>(Live.leftAvatar, "lookLeft"));
                Assert.False(Field<bool>(Live.leftAvatar, "lookDown"));
                Assert.Equal(new Vector2(0.5f, -1f), Live.rightAvatar.HeadMovement);
                Assert.Equal(new Vector2(-0.25f, 0.75f), Live.leftAvatar.HeadMovement);

                // LIVE's own face and head, in the order it reads them.
                Live.SendFaceAnimation(true, false, true, false, true, false);
                Live.SendHeadMovement(new Vector2(0.125f, 0.5f));
                // The left performer reads LIVE's six flags back in the order sent.
                PacketReader packet = Next(left, sendFaceAnimation);
                Assert.Equal(new[] { true, false, true, false, true, false }, Enumerable.Range(0, 6).Select(i => packet.ReadBoolean()));
                Assert.Equal(new Vector2(0.125f, 0.5f), Next(left, HeadMovement).ReadVector2());
            });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CrowdMicsFollowThePerformersSwitch(bool livePerforms)
        {
            fixture.Do(() =>
            {
                Host(livePerforms);
                NetworkSession comic = Seat("Comic", true);
                LocalNetworkGamer me = Session.LocalGamers[0];

                // A performer hears the other performer; the audience is silent to a performer until mics are on.
                Assert.Equal(livePerforms, me.SendsVoiceTo(InLive(comic)));
                // Comic's mic switch makes the audience audible to performers, whatever LIVE's
                // role. Switching it off restores the role-based rule.
                Send(comic, null, turnCrowdMicsOn, true);
                Run();
                Assert.True(me.SendsVoiceTo(InLive(comic)));
                Send(comic, null, turnCrowdMicsOn, false);
                Run();
                Assert.Equal(livePerforms, me.SendsVoiceTo(InLive(comic)));

                // LIVE's own switch goes out as a packet carrying the flag.
                Live.TurnCrowdMicsOn(true);
                Assert.True(Next(comic, turnCrowdMicsOn).ReadBoolean());
            });
        }

        [Theory]
        [InlineData(true, 2)]
        [InlineData(false, 3)]
        public void LeavingGamerFreesItsPlace(bool performer, int place)
        {
            fixture.Do(() =>
            {
                // LIVE performs on place 1, so Other takes 2 as a performer or 3 as a watcher.
                Host(true);
                // Disposing right after seating makes the gamer leave.
                Seat("Other", performer).Dispose();
                Run();

                Assert.False(At(place).isVisible);
                Assert.Null(Field<NetworkGamer>(At(place), "NetworkGamer"));
                Assert.True(Shown("Other has left"));

                // The freed place goes to the next gamer of the same kind, with no kick.
                NetworkSession next = Seat("Next", performer);
                Assert.Equal(place, Next(next, avatarPlacement).ReadByte());
                Assert.Null(Next(next, kickPlayer));
            });
        }

        [Fact]
        public void HostLeavingMovesTheHostAndFreesItsPlace()
        {
            fixture.Do(() =>
            {
                // Host migration is on, so the session outlives the host's leaving.
                NetworkSession host = HostConsole(true);
                Join(false);
                Send(host, LiveIn(host), sendAvatarDescription, Avatar(host), true);
                Send(host, LiveIn(host), sendAvatarPosition, 1);
                Run();
                Assert.True(Live.leftAvatar.isVisible);

                host.Dispose();
                Run();

                // LIVE becomes host and announces the change, and the old host's stage place 1 is
                // hidden.
                Assert.True(Session.IsHost);
                Assert.True(Shown("Session changed from Host to Player One"));
                Assert.False(Live.leftAvatar.isVisible);

                // The new host places the next performer.
                Assert.Equal(1, Next(Seat("Comic", true), avatarPlacement).ReadByte());
            });
        }

        [Fact]
        public void SessionEndingShowsItsReason()
        {
            fixture.Do(() =>
            {
                // Without host migration, the session ends when the host leaves.
                NetworkSession host = HostConsole(false);
                Join(true);
                host.Dispose();
                Run();

                // LIVE shows the reason and has left the session.
                Assert.True(Shown("The host ended this session"));
                Assert.Null(Session);
            });
        }
    }
}
