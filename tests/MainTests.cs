/*
 * Tests that run the game as Main does, push buttons and pad axes through the fixture, then check
 * game state, console output, message boxes and the packets a second simulated console receives.
 * Every test shares one fixture through the "Game" collection, so the constructor sends console
 * output into a StringWriter and Dispose undoes each test's changes. Helpers build up the route a
 * test needs: Show walks the menus, InClub and SessionsFound carry on into the club or the session
 * bar, Other opens a second gamer's session, and Received with Of drains and filters that
 * session's packets by their first byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Comedy_Night;
using Comedy_Night.Avatars;
using Comedy_Night.Live;
using FENVOLOR.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;
using static ComedyNight.Tests.GameFixture;

namespace ComedyNight.Tests
{
    // The game as Main runs it, its screens and what joins them, driven by the virtual pad.
    [Collection("Game")]
    public class MainTests : IDisposable
    {
        /// <summary>
        /// One fixture shared by every test in the collection; tests change its state freely
        /// because Dispose calls Reset on it afterwards.
        /// </summary>
        readonly GameFixture game;
        /// <summary>
        /// Holds everything written to Console from construction to Dispose, so tests can look for
        /// log lines such as the session search and Guide calls.
        /// </summary>
        readonly StringWriter console = new StringWriter();
        /// <summary>
        /// Captured before the constructor redirects Console, so Dispose can put the earlier writer
        /// back.
        /// </summary>
        readonly TextWriter oldConsole = Console.Out;
        /// <summary>
        /// Every session Other opens is added here so Dispose can close it even when an assertion
        /// fails midway.
        /// </summary>
        readonly List<NetworkSession> others = new List<NetworkSession>();

        public MainTests(GameFixture fixture)
        {
            game = fixture;
            Console.SetOut(console);
        }

        public void Dispose()
        {
            game.Do(() =>
            {
                // An axis a test sets stays held otherwise, so the next test would start with a
                // pushed stick or trigger; all four stick axes and both triggers go back to zero.
                foreach (int axis in new[] { VirtualPad.LeftX, VirtualPad.LeftY, VirtualPad.RightX, VirtualPad.RightY, VirtualPad.LeftTrigger, VirtualPad.RightTrigger })
                    game.Pad.SetAxisValue(axis, 0f);
                // Closed in the same Do as the axis reset, before game.Reset runs.
                others.ForEach(other => other.Dispose());
            });
            game.Reset();
            Console.SetOut(oldConsole);
        }

        /// <summary>
        /// Passes the game object and the field name to the fixture's Field helper, typed as T.
        /// </summary>
        T Part<T>(string field)
        {
            return Field<T>(game.Game, field);
        }

        Gameplay Club
        {
            get { return Part<Gameplay>("gameplay"); }
        }

        static string BoxTitle()
        {
            // Title of the first box in the manager's messageBoxes list, or null when the list is
            // empty; the title-check theory uses null for "no box shown".
            return Field<System.Collections.IList>(Main.MessageBoxManager, "messageBoxes").Cast<FENVOLOR.MessageBoxes.MessageBox>().Select(box => box.Title).FirstOrDefault();
        }

        bool Playing(string sounds)
        {
            // sounds names an array field of the gameplay object; the result is true if any one of
            // its instances is playing.
            return Field<SoundEffectInstance[]>(Club, sounds).Any(sound => sound.State == SoundState.Playing);
        }

        static AudienceAvatar.AnimationType Animation(AudienceAvatar seat)
        {
            return Field<AudienceAvatar.AnimationType>(seat, "currentType");
        }

        /// <summary>
        /// From the main menu: Perform or Watch, then Anything Goes.
        /// </summary>
        void Show(bool perform)
        {
            // Perform is the entry the main menu starts on and Watch is one below it, so only
            // Watch needs the extra Down before A.
            if (!perform)
                game.Press(Buttons.DPadDown);
            game.Press(Buttons.A);
            game.Press(Buttons.DPadDown);
            game.Press(Buttons.A);
        }

        /// <summary>
        /// Title to the club, in a session of our own (no other session open).
        /// </summary>
        void InClub(bool perform, bool full = false)
        {
            game.ToMenu();
            // Trial mode is switched off only when full is asked for; otherwise it keeps whatever
            // setting ToMenu leaves.
            if (full)
                game.Do(() => Guide.SetTrialMode(false));
            Show(perform);
            // RunUntil reports whether the condition came true, so a club that is never reached
            // fails here rather than in a later step.
            Assert.True(game.RunUntil(() => Main.gameState == Main.GameState.gameplay));
        }

        /// <summary>
        /// A second console's gamer: hosts a session with the show properties a session of the game's
        /// own has (Anything Goes), or joins the one open session.
        /// </summary>
        NetworkSession Other(string gamertag, bool host)
        {
            NetworkSession view = null;
            game.Do(() =>
            {
                // The second console's gamer also signs in as PlayerIndex.One, with its own
                // gamertag.
                SignedInGamer[] profile = { new SignedInGamer(gamertag, PlayerIndex.One) };
                if (host)
                {
                    NetworkSessionProperties show = new NetworkSessionProperties();
                    show[0] = 1;
                    show[1] = 1;
                    show[2] = 1;
                    // A player match with room for 12 gamers and no private slots, carrying the
                    // three show properties set above.
                    view = NetworkSession.EndCreate(NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch, profile, 12, 0, show, null, null));
                }
                else
                {
                    // Searches with an empty property filter; Single throws unless exactly one
                    // session is found, so joining needs just one open session.
                    AvailableNetworkSessionCollection found = NetworkSession.EndFind(NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, profile, new NetworkSessionProperties(), null, null));
                    view = NetworkSession.EndJoin(NetworkSession.BeginJoin(found.Single(), null, null));
                }
                // One Update before returning, inside the same Do as the create or join.
                view.Update();
            });
            others.Add(view);
            // Two frames let the game run after the new session or gamer appears, before the test
            // goes on.
            game.Frames(2);
            return view;
        }

        /// <summary>
        /// The packets that reached a second console, each as its bytes (NetworkState first).
        /// </summary>
        List<byte[]> Received(NetworkSession view)
        {
            List<byte[]> packets = new List<byte[]>();
            game.Do(() =>
            {
                // Update first so packets that arrived since the last call are in the queue read
                // below.
                view.Update();
                PacketReader reader = new PacketReader();
                while (view.LocalGamers[0].IsDataAvailable)
                {
                    NetworkGamer sender;
                    int length = view.LocalGamers[0].ReceiveData(reader, out sender);
                    // Packets this console sent itself are skipped, so the list holds only what
                    // came from the game.
                    if (!sender.IsLocal)
                        packets.Add(reader.ReadBytes(length));
                }
            });
            return packets;
        }

        static List<byte[]> Of(List<byte[]> packets, NetworkState state)
        {
            // Each packet's first byte is its NetworkState tag; matching packets keep the order
            // they arrived in.
            return packets.Where(packet => packet[0] == (byte)state).ToList();
        }

        [Fact]
        public void TheGameWaitsOnTheTitleForStart()
        {
            game.Reset();
            // Thirty frames with no input must leave the game on the title, with no player in
            // control and no box, fade or session.
            game.Frames(30);

            Assert.Equal(Main.GameState.title, Main.gameState);
            Assert.Null(GameHelper.ControllingPlayer);
            Assert.False(Main.MessageBoxManager.isMessageDisplayed);
            Assert.False(Main.Fade.FadeToBlack);
            Assert.Null(Main.Live.NetworkSession);
            Assert.All(Part<MenuManager>("menuManager").Menus, menu => Assert.False(menu.isVisible));
        }

        [Theory]
        [InlineData("", true, null)]
        [InlineData("", false, null)]
        [InlineData("no profile", true, "Gold Live")]
        [InlineData("not on LIVE", true, "Sign into Live")]
        [InlineData("no online privilege", false, "Online Privileges")]
        [InlineData("communication blocked", false, "Allow Communication")]
        public void StartPassesTheTitleChecksOrShowsWhyNot(string fault, bool trial, string message)
        {
            // Each row sets at most one fault: with an empty fault both trial and full pass
            // straight to the menu, and each other fault expects its own box title.
            game.Reset();
            game.Do(() =>
            {
                // The gamer is fetched before any sign-out, so the lines below still set flags on
                // that object in the "no profile" row.
                SignedInGamer me = Gamer.SignedInGamers[PlayerIndex.One];
                Guide.SetTrialMode(trial);
                if (fault == "no profile")
                    SignedInGamer.SignOut(PlayerIndex.One);
                // Every check but the one named by fault is made to pass, so at most one reason
                // can stop Start.
                me.IsSignedInToLive = fault != "not on LIVE";
                me.Privileges.AllowOnlineSessions = fault != "no online privilege";
                if (fault == "communication blocked")
                    me.Privileges.AllowCommunication = GamerPrivilegeSetting.Blocked;
            });
            game.Press(Buttons.Start);

            Menu mainMenu = Part<Menu>("mainMenu");
            Assert.Equal(message, BoxTitle());
            // A passed check reaches the menu with the main menu shown and usable and pad One in
            // control; a failed one stays on the title with nobody in control.
            Assert.Equal(message == null ? Main.GameState.menu : Main.GameState.title, Main.gameState);
            Assert.Equal(message == null, mainMenu.isVisible && mainMenu.isEnabled);
            Assert.Equal(message == null ? PlayerIndex.One : null, GameHelper.ControllingPlayer);
        }

        [Fact]
        public void AShowWithNoSessionFoundCreatesOneAndFadesIntoTheClub()
        {
            // Perform first, then Watch (trial): on stage, then seated before the sample act.
            foreach (bool perform in new[] { true, false })
            {
                game.ToMenu();
                // Clearing the log makes the second pass's Contains checks see only that pass's
                // lines.
                console.GetStringBuilder().Clear();
                Show(perform);

                Assert.Contains("Searching for Sessions", console.ToString());
                // Checked while the fade is still heading for gameplay, before the state switches
                // to it.
                Assert.True(game.RunUntil(() => Main.Fade.FadeToNewScene && Main.Fade.nextScene == Main.GameState.gameplay));
                Assert.Contains("Found: 0 sessions", console.ToString());
                Assert.Equal(LiveGameType.AnythingGoes, Main.Live.LiveGameType);
                Assert.True(game.RunUntil(() => Main.gameState == Main.GameState.gameplay));

                Assert.True(Main.Live.NetworkSession.IsHost);
                PerformingAvatar left = Main.Live.leftAvatar;
                Assert.True(left.isVisible);
                // Performing puts the local gamer on the left stage avatar; watching puts them in
                // audience seat 0 and leaves the stage to the sample act.
                Assert.Equal(perform, left.NetworkGamer != null && left.NetworkGamer.IsLocal);
                Assert.Equal(!perform, Main.Live.players[0].isVisible && Main.Live.players[0].NetworkGamer.IsLocal);
                // After a performance the watcher's pad must not drive the sample act.
                Assert.Equal(perform, left.isHumanControlled);
            }
        }

        /// <summary>
        /// Watch Anything Goes while a second console hosts that show: the session bar.
        /// </summary>
        AvailableSessionMenu SessionsFound(bool full)
        {
            game.ToMenu();
            // full picks trial mode off, so the same route serves both versions of the bar.
            game.Do(() => Guide.SetTrialMode(!full));
            Other("Other", true);
            Show(false);
            AvailableSessionMenu bar = Part<AvailableSessionMenu>("availableSessionMenu");
            Assert.True(game.RunUntil(() => bar.isEnabled));
            // The bar's exact text, with the count and the host's gamertag.
            Assert.Equal("1 sessions found, hosted by Other", bar.Message);
            return bar;
        }

        [Fact]
        public void SessionBarJoinsAndInTheFullVersionCreatesAndRefreshes()
        {
            // Trial: Y only says so; A joins the session found.
            SessionsFound(false);
            game.Press(Buttons.Y);
            Assert.Equal("Trial Mode", BoxTitle());
            // With the Trial Mode box up, this A closes the box; the session stays null until the
            // next A joins.
            game.Press(Buttons.A);
            Assert.True(game.RunUntil(() => !Main.MessageBoxManager.isMessageDisplayed));
            Assert.Null(Main.Live.NetworkSession);
            game.Press(Buttons.A);
            Assert.True(game.RunUntil(() => Main.gameState == Main.GameState.gameplay));
            Assert.Equal("Other", Main.Live.NetworkSession.Host.Gamertag);

            // Full version: X searches again and finds it again; Y creates a session of our own.
            AvailableSessionMenu bar = SessionsFound(true);
            // Kept so the wait below ends only when a new collection replaces this one, not on the
            // old results.
            AvailableNetworkSessionCollection first = Main.Live.AvailableSessions;
            game.Press(Buttons.X);
            Assert.True(game.RunUntil(() => Main.Live.AvailableSessions != null && Main.Live.AvailableSessions != first && bar.isEnabled));
            Assert.Single(Main.Live.AvailableSessions);
            game.Press(Buttons.Y);
            Assert.True(game.RunUntil(() => Main.gameState == Main.GameState.gameplay));
            Assert.True(Main.Live.NetworkSession.IsHost);
        }

        [Fact]
        public void SessionBarTakesNoJoinWhileARefreshSearches()
        {
            AvailableSessionMenu bar = SessionsFound(true);
            game.Press(Buttons.X);
            // A pressed right after X, while the refresh is still searching.
            game.Press(Buttons.A);
            // A refresh drops the sessions found: no join until its results show the bar again.
            Assert.True(game.RunUntil(() => Main.Live.AvailableSessions != null && bar.isEnabled));
            Assert.Null(Main.Live.NetworkSession);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AudienceLaughsBoosAndSwitchesCrowdChat(bool full)
        {
            InClub(false, full);
            NetworkSession other = Other("Other", false);
            // Drains the packets sent on joining, so the later Received call holds only what the
            // presses below cause.
            Received(other);
            AudienceAvatar seat = Main.Live.players[0];
            AudienceInGameMenu bar = Field<AudienceInGameMenu>(Club, "audienceMenu");
            // Waits for both sounds to stop, so the Playing checks below reflect only the presses.
            Assert.True(game.RunUntil(() => !Playing("sfxLaugh") && !Playing("sfxBoo")));

            game.Press(Buttons.A);
            Assert.Contains(Animation(seat), new[] { AudienceAvatar.AnimationType.Cheering, AudienceAvatar.AnimationType.Clapping });
            Assert.True(Playing("sfxLaugh"));
            game.Frames(65);
            game.Press(Buttons.X);
            Assert.Contains(Animation(seat), new[] { AudienceAvatar.AnimationType.HeadShaking, AudienceAvatar.AnimationType.ThumbsDown });
            Assert.True(Playing("sfxBoo"));
            bool chat = bar.isChatEnabled;
            game.Press(Buttons.Y);
            Assert.Equal(!chat, bar.isChatEnabled);
            Assert.True(bar.isVisible);

            // In a session the others see it (the trial's laugh and boo stay on this console).
            List<byte[]> packets = Received(other);
            // The second byte below 3 is read as a laugh and any other value as a boo; full
            // expects one of each in that order, trial expects none.
            Assert.Equal(full ? new[] { "laugh", "boo" } : new string[0], Of(packets, NetworkState.animation).Select(packet => packet[1] < 3 ? "laugh" : "boo"));
            // The mic packet's second byte is the new chat state: if chat was on, Y turns it off
            // and the byte is 0.
            Assert.Equal(new byte[] { (byte)NetworkState.turnCrowdMicsOn, (byte)(chat ? 0 : 1) }, Of(packets, NetworkState.turnCrowdMicsOn).Single());
        }

        [Fact]
        public void PerformerSwitchesTheAudiencesMicsAndDrivesFaceAndHeadWithThePad()
        {
            InClub(true);
            NetworkSession other = Other("Other", false);
            PerformerInGameMenu bar = Field<PerformerInGameMenu>(Club, "performerInGameMenu");
            bool chat = bar.isChatEnabled;
            game.Press(Buttons.Y);
            Assert.Equal(!chat, bar.isChatEnabled);
            Assert.Equal(new byte[] { (byte)NetworkState.turnCrowdMicsOn, (byte)(chat ? 0 : 1) }, Of(Received(other), NetworkState.turnCrowdMicsOn).Single());

            // Right stick right: eyes left; right trigger: angry; left stick: the head.
            game.Do(() =>
            {
                game.Pad.SetAxisValue(VirtualPad.RightX, 1f);
                game.Pad.SetAxisValue(VirtualPad.RightTrigger, 1f);
                game.Pad.SetAxisValue(VirtualPad.LeftX, 1f);
                // Negative LeftY with positive LeftX; the head packet checked below carries both
                // values.
                game.Pad.SetAxisValue(VirtualPad.LeftY, -1f);
            });
            // Twenty frames with the sticks and trigger held before the face and packets are read.
            game.Frames(20);
            AvatarExpression face = Field<AvatarExpression>(Main.Live.leftAvatar, "customExpression");
            Assert.Equal(AvatarEye.LookLeft, face.LeftEye);
            Assert.Equal(AvatarMouth.Angry, face.Mouth);
            Assert.Equal(AvatarEyebrow.Angry, face.LeftEyebrow);
            List<byte[]> packets = Received(other);
            // The whole last face packet, tag included, is compared byte for byte.
            Assert.Equal(new byte[] { 0, 1, 0, 0, 0, 0, 1 }, Of(packets, NetworkState.sendFaceAnimation).Last());
            byte[] head = Of(packets, NetworkState.HeadMovement).Last();
            // After the tag byte come two floats, at offsets 1 and 5: with LeftX at 1 and LeftY at
            // -1 the first is above 0.9 and the second below -0.9.
            Assert.True(BitConverter.ToSingle(head, 1) > 0.9f && BitConverter.ToSingle(head, 5) < -0.9f);
        }

        [Fact]
        public void StartInASessionListsThePlayersForGamerCardsAndInvites()
        {
            InClub(false);
            Other("Other", false);
            // The in-game list that Start pauses.
            InGameMenu list = Club.menu;

            game.Press(Buttons.Start);
            Assert.True(list.isPaused);
            // A on the first entry, the other gamer, shows up in the log as a Guide gamer card
            // request.
            game.Press(Buttons.A);
            Assert.Contains("Guide: gamer card of Other for One", console.ToString());
            game.Press(Buttons.DPadDown);
            game.Press(Buttons.A);
            // The second entry sends an invite through the Guide to the friends list.
            Assert.Contains("Guide: game invite from One to (friends list)", console.ToString());
            game.Press(Buttons.B);
            Assert.False(list.isPaused);
        }

        [Fact]
        public void MoreGamesPagesBothWaysRoundAndBReturnsToTheMenu()
        {
            game.ToMenu();
            // Two Downs from the top reach the third entry, More Games.
            game.Press(Buttons.DPadDown);
            game.Press(Buttons.DPadDown);
            game.Press(Buttons.A);
            Assert.Equal(Main.GameState.games, Main.gameState);

            object games = Part<object>("gamesMenu");
            // Pages forward with A until index 5, at most six presses, and each press must add
            // exactly one.
            for (int i = 0; i < 6 && Field<int>(games, "selectedIndex") != 5; i++)
            {
                int before = Field<int>(games, "selectedIndex");
                game.Press(Buttons.A);
                Assert.Equal(before + 1, Field<int>(games, "selectedIndex"));
                // Each title's scan code beside its picture.
                Assert.StartsWith(Path.GetFileName(Field<Texture2D[]>(games, "games")[before + 1].Name), Path.GetFileName(Field<Texture2D[]>(games, "qrCodes")[before + 1].Name));
            }
            game.Press(Buttons.A);
            // A on the last title wraps to 0, and X from 0 wraps back to 5.
            Assert.Equal(0, Field<int>(games, "selectedIndex"));
            game.Press(Buttons.X);
            Assert.Equal(5, Field<int>(games, "selectedIndex"));

            game.Press(Buttons.B);
            Assert.True(game.RunUntil(() => Main.gameState == Main.GameState.menu));
            Assert.True(Part<Menu>("mainMenu").isEnabled);
        }

        // The menus and the performer own the sticks; the camera moves only by its tour.
        [Fact]
        public void TheStickMovesTheMenuSelectionAndNotTheCamera()
        {
            game.ToMenu();
            // The camera as the game starts, before any tour.
            game.Do(() => Main.Camera.Animation = new AnimationStudio());
            game.Frames(1);
            Vector3 camera = Main.Camera.Position;

            game.Do(() => game.Pad.SetAxisValue(VirtualPad.LeftY, -1f));
            game.Frames(10);
            game.Do(() => game.Pad.SetAxisValue(VirtualPad.LeftY, 0f));
            game.Frames(1);

            // Ten frames of the stick held down move the selection from 0 to 1, one step rather
            // than one per frame.
            Assert.Equal(1, Part<Menu>("mainMenu").SelectedIndex);
            Assert.Equal(camera, Main.Camera.Position);
        }

        // No song is queued here, so LB and RB have nothing to move to.
        [Fact]
        public void ShoulderButtonsWithNoSongQueuedLeaveTheClubRunning()
        {
            InClub(false);
            // Both shoulders are pressed in the club with no song queued; the game must stay in
            // gameplay.
            game.Press(Buttons.LeftShoulder);
            game.Press(Buttons.RightShoulder);
            Assert.Equal(Main.GameState.gameplay, Main.gameState);
        }

        [Fact]
        public void SigningOutReturnsToTheTitleAndAnAcceptedInviteJoins()
        {
            InClub(false);
            // Signing out mid-show must leave the session and the club, clear control and empty
            // audience seat 0.
            game.Do(() => SignedInGamer.SignOut(PlayerIndex.One));
            game.Frames(2);
            Assert.Equal(Main.GameState.title, Main.gameState);
            Assert.Null(Main.Live.NetworkSession);
            Assert.Null(GameHelper.ControllingPlayer);
            Assert.False(Main.Live.players[0].isVisible);

            game.ToMenu();
            NetworkSession other = Other("Other", true);
            // Accepting an invite to the other console's hosted session must take the game
            // straight into the club.
            game.Do(() => NetworkSession.AcceptInvite(Gamer.SignedInGamers[PlayerIndex.One], other));
            Assert.True(game.RunUntil(() => Main.gameState == Main.GameState.gameplay));
            Assert.Equal("Other", Main.Live.NetworkSession.Host.Gamertag);
        }

        [Fact]
        public void LiveMessagesShowWhoJoinsTakesTheStageOrLeavesAndFade()
        {
            InClub(false);
            NetworkSession fan = Other("Fan", false);
            NetworkSession comic = Other("Comic", false);
            game.Do(() =>
            {
                foreach (NetworkSession view in new[] { fan, comic })
                {
                    PacketWriter avatar = new PacketWriter();
                    avatar.Write((byte)NetworkState.sendAvatarDescription);
                    avatar.Write(AvatarDescription.CreateRandom().Description);
                    // The trailing bool is true only for Comic, which the checks below expect to
                    // be taken the stage while Fan joins the audience.
                    avatar.Write(view == comic);
                    view.LocalGamers[0].SendData(avatar, SendDataOptions.Reliable);
                }
            });
            game.Frames(2);
            game.Do(() =>
            {
                // Closing Fan's session makes Fan leave, which gives the "has left" message.
                fan.Dispose();
                Main.LiveDisplayMessage.ShowMessage("{0} is up next", "Comic");
                Main.LiveDisplayMessage.ShowMessage("{0} stars", Color.Yellow, 5);
                // Three ShowMessage calls: one argument, a colour with a number, and a colour with
                // null; with null the braces stay in the text unchanged.
                Main.LiveDisplayMessage.ShowMessage("playing: {Live}", Color.White, null);
            });
            game.Frames(2);

            System.Collections.IList messages = Field<System.Collections.IList>(Main.LiveDisplayMessage, "messages");
            // Reads each queued message's Text field.
            string[] shown = messages.Cast<object>().Select(message => Field<string>(message, "Text")).ToArray();
            Assert.Contains("Fan has joined the audience", shown);
            Assert.Contains("Comic has taken the stage", shown);
            Assert.Contains("Fan has left", shown);
            Assert.Contains("Comic is up next", shown);
            Assert.Contains("5 stars", shown);
            Assert.Contains("playing: {Live}", shown);
            // RunUntil's second argument here is 330; by then every message must be gone from the
            // list.
            Assert.True(game.RunUntil(() => messages.Count == 0, 330));
        }
    }
}
