/*
 * Checks the game's avatar classes: loading descriptions from bytes and from a text file of byte
 * values, fetching the profile's avatar at the title, driving a performer's face from player one's
 * pad or from a remote gamer's flags, and audience reactions returning to an idle. The tests sit
 * in the shared "Game" collection, so they share one fixture and its static state, and the face
 * tests that switch off trial mode switch it back on before they end. Face and Field are given
 * field names as strings, so renaming customExpression, avatarDescription or currentType breaks
 * these tests.
 */
using System;
using System.IO;
using System.Linq;
using Comedy_Night;
using Comedy_Night.Avatars;
using CustomAvatarAnimation;
using FENVOLOR.Globals;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;
using static ComedyNight.Tests.GameFixture;

namespace ComedyNight.Tests
{
    // The avatars on the avatar stand-in; those reading Main run inside the game.
    [Collection("Game")]
    public class AvatarTests
    {
        /// <summary>
        /// The fixture xUnit hands every test of the "Game" collection; Do runs code inside the
        /// game, and Press, Reset and ToMenu drive it.
        /// </summary>
        readonly GameFixture fixture;

        public AvatarTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Reads the avatarDescription field, where the performer and the audience avatar keep a
        /// loaded description.
        /// </summary>
        static AvatarDescription Description(object avatar) => Field<AvatarDescription>(avatar, "avatarDescription");

        /// <summary>
        /// One face refresh (0.2 s) with player one's pad so; the face as "eyes eyes brows brows mouth".
        /// </summary>
        static string Face(PerformingAvatar avatar, float stickX = 0, float stickY = 0, float leftTrigger = 0, float rightTrigger = 0)
        {
            // Index 0 is player one; the left stick stays at zero and the values go to the right
            // stick and the triggers, so each call replaces the whole pad state rather than adding
            // to the last one.
            InputState.CurrentGamePadStates[0] = new GamePadState(Vector2.Zero, new Vector2(stickX, stickY), leftTrigger, rightTrigger, new Buttons[0]);
            // The 0.2 s elapsed time is one face refresh, so the face read back follows the pad
            // state just set.
            avatar.UpdateMouth(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.2)));
            AvatarExpression e = Field<AvatarExpression>(avatar, "customExpression");
            return $"{e.LeftEye} {e.RightEye} {e.LeftEyebrow} {e.RightEyebrow} {e.Mouth}";
        }

        /// <summary>
        /// Either face is accepted at rest, since a refresh with no input may show the eyes Happy
        /// or blinking.
        /// </summary>
        static readonly string[] Resting = { "Happy Happy Neutral Neutral Neutral", "Blink Blink Neutral Neutral Neutral" };

        [Fact]
        public void AvatarsLoadFromDescriptionBytesAndFromATextFileOfByteValues()
        {
            // 1021 bytes in a repeating pattern (i * 7 + 3, cut to a byte: 3, 10, 17, ...), so a
            // load that shifts or drops a byte fails the comparison.
            byte[] bytes = Enumerable.Range(0, 1021).Select(i => (byte)(i * 7 + 3)).ToArray();
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, bytes.Select(b => b.ToString()));
            BasicAvatar basic = new BasicAvatar();
            PerformingAvatar performer = new PerformingAvatar();
            AudienceAvatar audience = new AudienceAvatar();

            Assert.Equal(bytes, basic.LoadAvatar(file));
            Assert.Equal(bytes, performer.LoadAvatar(file));
            // A missing file gives null rather than an exception.
            Assert.Null(basic.LoadAvatar(file + ".missing"));
            Assert.Null(performer.LoadAvatar(file + ".missing"));

            // BasicAvatar exposes the stored description as AvatarDescitpion; the others keep it
            // in an AvatarDescription read through Field.
            basic.LoadAvatar(bytes);
            performer.LoadAvatar(bytes);
            audience.LoadAvatar(bytes);
            Assert.Equal(bytes, basic.AvatarDescitpion);
            Assert.Equal(bytes, Description(performer).Description);
            Assert.Equal(bytes, Description(audience).Description);
            File.Delete(file);
        }

        [Fact]
        public void AClearedAvatarSkipsItsFrames()
        {
            fixture.Do(() =>
            {
                // The test passes if Update and Draw, even with null as Draw's second argument, do
                // not throw after ClearAvatar.
                BasicAvatar avatar = new BasicAvatar();
                avatar.LoadContent(fixture.Game);
                avatar.ClearAvatar();
                GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.2));
                avatar.Update(frame);
                avatar.Draw(frame, null);
            });
        }

        [Fact]
        public void TheTitleFetchesThePlayersOwnAvatarWhenStartPasses()
        {
            // Once in trial and once in full mode, each from a reset game.
            foreach (bool trial in new[] { true, false })
            {
                fixture.Reset();
                fixture.Do(() => Guide.SetTrialMode(trial));
                fixture.Press(Buttons.Start);
                Assert.Equal(Main.GameState.menu, Main.gameState);
                // myAvatar must hold player one's own description byte for byte.
                fixture.Do(() => Assert.Equal(Gamer.SignedInGamers[PlayerIndex.One].Avatar.Description, Main.myAvatar.AvatarDescitpion));
            }
            fixture.Reset();
        }

        [Fact]
        public void AGamerWithoutAValidAvatarGetsARandomOne()
        {
            fixture.Reset();
            byte[] before = null;
            fixture.Do(() =>
            {
                before = Main.myAvatar.AvatarDescitpion;
                // With player one's avatar swapped for one built from zero bytes, Start must give
                // myAvatar a different description that is valid.
                Gamer.SignedInGamers[PlayerIndex.One].Avatar = new AvatarDescription(new byte[1021]);
            });
            fixture.Press(Buttons.Start);
            fixture.Do(() =>
            {
                Assert.NotEqual(before, Main.myAvatar.AvatarDescitpion);
                Assert.True(new AvatarDescription(Main.myAvatar.AvatarDescitpion).IsValid);

                PerformingAvatar performer = new PerformingAvatar();
                AudienceAvatar audience = new AudienceAvatar();
                // GetGamersAvatar must give the performer and the audience avatar a valid
                // description from that same profile too.
                performer.GetGamersAvatar(Gamer.SignedInGamers[PlayerIndex.One]);
                audience.GetGamersAvatar(Gamer.SignedInGamers[PlayerIndex.One]);
                Assert.True(Description(performer).IsValid);
                Assert.True(Description(audience).IsValid);
            });
        }

        [Fact]
        public void TheControllingPadsRightStickMovesEyesAndBrowsAndItsTriggersMakeSadOrAngry()
        {
            fixture.ToMenu();
            fixture.Do(() =>
            {
                // isHumanControlled lets the pad drive this face while trial mode is on, as the
                // trial test below shows.
                PerformingAvatar avatar = new PerformingAvatar { isHumanControlled = true };
                // The eyes mirror the stick's x: pushed right (1) they look left. Up gives Raised
                // brows, down gives Sorry brows.
                Assert.Equal("LookLeft LookLeft Neutral Neutral Neutral", Face(avatar, stickX: 1));
                Assert.Equal("LookRight LookRight Neutral Neutral Neutral", Face(avatar, stickX: -1));
                Assert.Equal("LookUp LookUp Raised Raised Neutral", Face(avatar, stickY: 1));
                Assert.Equal("LookDown LookDown Sorry Sorry Neutral", Face(avatar, stickY: -1));
                // At 0.4 on every axis and trigger nothing registers, so the face rests.
                Assert.Contains(Face(avatar, 0.4f, -0.4f, 0.4f, 0.4f), Resting);

                // The left trigger turns the brows Sorry and the mouth Sad. The right trigger
                // gives Angry brows and mouth, and it wins when both are pulled.
                Assert.Equal("LookUp LookUp Sorry Sorry Sad", Face(avatar, stickY: 1, leftTrigger: 1));
                Assert.Equal("LookLeft LookLeft Angry Angry Angry", Face(avatar, stickX: 1, rightTrigger: 1));
                Assert.Equal("LookLeft LookLeft Angry Angry Angry", Face(avatar, stickX: 1, leftTrigger: 1, rightTrigger: 1));
                Assert.Contains(Face(avatar), Resting);
            });
        }

        [Fact]
        public void TalkingPicksPhoneticMouthsOverTheTriggers()
        {
            fixture.ToMenu();
            fixture.Do(() =>
            {
                PerformingAvatar avatar = new PerformingAvatar { isHumanControlled = true, isTalking = true };
                // While talking, 200 refreshes with stick up and both triggers pulled must between
                // them give exactly these seven phonetic mouths. The brows stay Raised, so the
                // triggers change neither brows nor mouth then.
                var mouths = Enumerable.Range(0, 200).Select(i => Face(avatar, stickY: 1, leftTrigger: 1, rightTrigger: 1)).Distinct().OrderBy(m => m);
                Assert.Equal(new[] { "Ai", "Dth", "Ee", "Fv", "L", "O", "W" }.Select(m => "LookUp LookUp Raised Raised Phonetic" + m), mouths);
            });
        }

        [Fact]
        public void InTrialThePadDrivesAHumanControlledFaceOtherwiseOnlyTheLocalGamersFace()
        {
            fixture.ToMenu();
            fixture.Do(() =>
            {
                LocalNetworkGamer local = new LocalNetworkGamer(Gamer.SignedInGamers[PlayerIndex.One], null);
                NetworkGamer remote = new NetworkGamer(new SignedInGamer("Other", PlayerIndex.One));
                // A face counts as pad-driven when stick right and right trigger give the full
                // LookLeft Angry face.
                Func<PerformingAvatar, bool> drives = avatar => Face(avatar, stickX: 1, rightTrigger: 1) == "LookLeft LookLeft Angry Angry Angry";

                // In trial only isHumanControlled matters; the local gamer's performer ignores the
                // pad.
                Assert.True(drives(new PerformingAvatar { isHumanControlled = true }));
                Assert.False(drives(new PerformingAvatar()));
                Assert.False(drives(new PerformingAvatar { NetworkGamer = local }));
                // Outside trial the rule flips: the local gamer's performer follows the pad, while
                // isHumanControlled alone, or on a remote gamer's performer, does not.
                Guide.SetTrialMode(false);
                Assert.True(drives(new PerformingAvatar { NetworkGamer = local }));
                Assert.False(drives(new PerformingAvatar { isHumanControlled = true }));
                Assert.False(drives(new PerformingAvatar { NetworkGamer = remote, isHumanControlled = true }));
                Guide.SetTrialMode(true);
            });
        }

        [Fact]
        public void ARemoteFaceShowsTheFlagsOfItsLastMessage()
        {
            fixture.ToMenu();
            fixture.Do(() =>
            {
                Guide.SetTrialMode(false);
                PerformingAvatar avatar = new PerformingAvatar { NetworkGamer = new NetworkGamer(new SignedInGamer("Other", PlayerIndex.One)) };
                // The flags of one message hold the face over later refreshes until the next
                // message.
                avatar.UpdateFace(true, false, false, true, true, false);
                Assert.Equal("LookDown LookDown Sorry Sorry Sad", Face(avatar));
                // Player one's pad leaves a remote face as the message set it.
                Assert.Equal("LookDown LookDown Sorry Sorry Sad", Face(avatar, stickY: 1, rightTrigger: 1));
                avatar.UpdateFace(true, true, false, false, true, true);
                Assert.Equal("LookRight LookRight Angry Angry Angry", Face(avatar));
                avatar.UpdateFace(false, false, false, false, false, false);
                Assert.Contains(Face(avatar), Resting);
                Guide.SetTrialMode(true);
            });
        }

        [Fact]
        public void AnAudienceAvatarGoesBackToAnIdleWhenItsReactionEnds()
        {
            // At 0.05 s per update a reaction needs ceil(clip length / 0.05) updates; a 1.23 s
            // clip, for example, takes 25.
            TimeSpan step = TimeSpan.FromSeconds(0.05);
            var reactions = new[]
            {
                (AudienceAvatar.AnimationType.Cheering, "CheeringSitting"), (AudienceAvatar.AnimationType.Clapping, "ClappingSitting"),
                (AudienceAvatar.AnimationType.HeadShaking, "HeadShakeSitting"), (AudienceAvatar.AnimationType.ThumbsDown, "ThumbsDownSitting"),
            };
            fixture.Do(() =>
            {
                AudienceAvatar seat = new AudienceAvatar { isVisible = true };
                seat.LoadContent(fixture.Game.Content);
                foreach (var (reaction, clip) in reactions)
                {
                    TimeSpan length = fixture.Game.Content.Load<CustomAvatarAnimationData>("Avatars/" + clip).Length;
                    seat.PlayAnimation(reaction);
                    int steps = 0;
                    // The 1000 cap keeps a reaction that never ends from hanging the test. Once
                    // the type has changed, && skips the increment, so steps counts only the
                    // updates run.
                    while (Field<AudienceAvatar.AnimationType>(seat, "currentType") == reaction && steps++ < 1000)
                        seat.Update(new GameTime(TimeSpan.Zero, step));

                    Assert.Equal((int)Math.Ceiling(length.Ticks / (double)step.Ticks), steps);
                    // The type must then be Idle3 or below in AnimationType's order.
                    Assert.True(Field<AudienceAvatar.AnimationType>(seat, "currentType") <= AudienceAvatar.AnimationType.Idle3);
                }
            });
        }
    }
}
