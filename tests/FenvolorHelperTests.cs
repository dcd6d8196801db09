/*
 * Checks the FENVOLOR helpers without the game: GameHelper's sprite-sheet loading, angle, random,
 * spline, profile and purchase helpers, the speech-sync loader, the volume fader and the billboard
 * vertex layout. The class is outside the "Game" collection and takes no fixture. Its tests that
 * change process-wide state (current directory, GameHelper.ControllingPlayer, signed-in profiles,
 * Console.Out) undo it in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

using FENVOLOR.Billboards;
using FENVOLOR.Extensions;
using FENVOLOR.Helpers;
using FENVOLOR.SoundEngine;

namespace ComedyNight.Tests
{
    /// <summary>
    /// GameHelper's maths, files and profile checks; the sound helpers; the billboard vertex.
    /// </summary>
    public class FenvolorHelperTests
    {
        /// <summary>
        /// A frame with that many seconds elapsed, for the volume fader.
        /// </summary>
        static GameTime Step(double seconds)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
        }

        [Fact]
        public void LoadSpriteSheet_ReadsRectanglesAndThrowsOnABadLine()
        {
            // A unique temp folder with a Content subfolder, since LoadSpriteSheet reads the named
            // file from Content under the current directory.
            string folder = Path.Combine(Path.GetTempPath(), "fenvolor-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Content"));
            // Lines read name = x y width height; the spaces around '=' are optional, as the logo
            // line shows.
            File.WriteAllText(Path.Combine(folder, "Content", "sheet.txt"), "button = 0 0 64 32\nlogo=10 20 30 40\n");
            // A valid line then one without '=', which must throw IndexOutOfRangeException.
            File.WriteAllText(Path.Combine(folder, "Content", "bad.txt"), "button = 0 0 64 32\nno equals sign\n");
            string previous = Directory.GetCurrentDirectory();
            try
            {
                // The current directory is process-wide, so finally sets it back and deletes the
                // folder even when an assertion fails.
                Directory.SetCurrentDirectory(folder);
                Dictionary<string, Rectangle> rectangles = new Dictionary<string, Rectangle>();
                GameHelper.LoadSpriteSheet(rectangles, "sheet.txt");

                Assert.Equal(2, rectangles.Count);
                Assert.Equal(new Rectangle(0, 0, 64, 32), rectangles["button"]);
                Assert.Equal(new Rectangle(10, 20, 30, 40), rectangles["logo"]);
                Assert.Throws<IndexOutOfRangeException>(() => GameHelper.LoadSpriteSheet(new Dictionary<string, Rectangle>(), "bad.txt"));
            }
            finally
            {
                Directory.SetCurrentDirectory(previous);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AngleBetweenTwoPoints_IsDegreesClockwiseFromUp()
        {
            Vector2 origin = new Vector2(5, 5);
            // Screen y grows downward, so (5, -5) is straight up from (5, 5) and gives 0; right is
            // 90, down 180, left 270.
            Assert.Equal(0, GameHelper.AngleBetweenTwoPoints(origin, new Vector2(5, -5)));
            Assert.Equal(90, GameHelper.AngleBetweenTwoPoints(origin, new Vector2(15, 5)));
            Assert.Equal(180, GameHelper.AngleBetweenTwoPoints(origin, new Vector2(5, 15)));
            Assert.Equal(270, GameHelper.AngleBetweenTwoPoints(origin, new Vector2(-5, 5)));
            // Up-left gives -45 rather than 315, so results are not wrapped into 0 to 360.
            Assert.Equal(-45, GameHelper.AngleBetweenTwoPoints(origin, new Vector2(-5, -5)));
        }

        [Fact]
        public void RandomHelpers_StayInTheirRange()
        {
            // The seed makes the extension's draws repeat from run to run.
            Random random = new Random(1);
            List<float> helper = Enumerable.Range(0, 500).Select(i => GameHelper.RandomNumberBetween(2f, 5f)).ToList();
            List<float> extension = Enumerable.Range(0, 500).Select(i => random.RandomBetween(2f, 5f)).ToList();
            // Bounds given high-first must still give values between them.
            List<float> reversed = Enumerable.Range(0, 500).Select(i => random.RandomBetween(5f, 2f)).ToList();

            Assert.All(helper, v => Assert.InRange(v, 2f, 5f));
            Assert.All(extension, v => Assert.InRange(v, 2f, 5f));
            Assert.All(reversed, v => Assert.InRange(v, 2f, 5f));
            // Spread over the range, not stuck at one end.
            Assert.True(helper.Min() < 2.5f && helper.Max() > 4.5f);
            Assert.True(extension.Min() < 2.5f && extension.Max() > 4.5f);
        }

        [Fact]
        public void CatmullRom3D_FollowsEachAxis()
        {
            // Four evenly spaced points on one line, so the midpoint between b and c is (1.5, 3,
            // 4.5), each axis checked to 4 places.
            Vector3 a = new Vector3(0, 0, 0), b = new Vector3(1, 2, 3), c = new Vector3(2, 4, 6), d = new Vector3(3, 6, 9);

            // The amount runs from b at 0 to c at 1.
            Assert.Equal(b, GameHelper.catmullRom3D(a, b, c, d, 0f));
            Assert.Equal(c, GameHelper.catmullRom3D(a, b, c, d, 1f));
            Vector3 middle = GameHelper.catmullRom3D(a, b, c, d, 0.5f);
            Assert.Equal(1.5f, middle.X, 4);
            Assert.Equal(3f, middle.Y, 4);
            Assert.Equal(4.5f, middle.Z, 4);
        }

        [Fact]
        public void LoadSpeachSync_ReadsMouthStatesAndIsEmptyWithoutAFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "fenvolor-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, "<?xml version=\"1.0\"?>\n<ArrayOfMouthState>\n"
                + "  <MouthState><time>0.5</time><isOpen>true</isOpen></MouthState>\n"
                + "  <MouthState><time>1.25</time><isOpen>false</isOpen></MouthState>\n</ArrayOfMouthState>\n");
            try
            {
                // The file is an XML list of MouthState elements, each a time and whether the
                // mouth is open.
                List<MouthState> states = SFX.LoadSpeachSync(file);

                Assert.Equal(2, states.Count);
                Assert.Equal(0.5f, states[0].time);
                Assert.True(states[0].isOpen);
                Assert.Equal(1.25f, states[1].time);
                Assert.False(states[1].isOpen);
            }
            finally
            {
                File.Delete(file);
            }

            // With the file deleted, and with a null path, the loader returns an empty list
            // instead of throwing.
            Assert.Empty(SFX.LoadSpeachSync(file));
            Assert.Empty(SFX.LoadSpeachSync(null));
        }

        [Fact]
        public void SoundEffectVolumeControl_FadesToItsTargetAndStays()
        {
            SoundEffectVolumeControl control = new SoundEffectVolumeControl(0f);
            // 0.5 s steps with a 2 s fade toward 0.8: (0.8 - 0) / 2 = 0.4 per second, so 0.2, 0.4,
            // 0.6, then 0.8, where it holds rather than overshooting.
            float[] up = Enumerable.Range(0, 5).Select(i => control.Volume(Step(0.5), 2f, 0.8f)).ToArray();

            Assert.Equal(0.2f, up[0], 4);
            Assert.Equal(0.6f, up[2], 4);
            Assert.Equal(0.8f, up[3]);
            Assert.Equal(0.8f, up[4]);

            // A new, lower target fades down from there.
            float[] down = Enumerable.Range(0, 4).Select(i => control.Volume(Step(0.5), 2f, 0.2f)).ToArray();
            // 0.8 to 0.2 over 2 s is 0.3 per second, so 0.65, 0.5, 0.35, then 0.2 on the fourth
            // step; the rate follows the distance from where the new fade starts.
            Assert.Equal(0.65f, down[0], 4);
            Assert.Equal(0.2f, down[3]);
        }

        // The volume starts at the start volume, so a fade to 0 runs.
        [Fact]
        public void SoundEffectVolumeControl_FadesFromItsStartVolumeToZero()
        {
            SoundEffectVolumeControl control = new SoundEffectVolumeControl(1f);

            // A sixth of a second is a third of the 0.5 s fade, so the volume lies strictly
            // between 1 and 0.
            float third = control.Volume(Step(0.5 / 3), 0.5f, 0f);
            Assert.True(third > 0f && third < 1f, "a third of the way: " + third);
            // A further 0.5 s passes the fade's end, so it reads exactly 0.
            Assert.Equal(0f, control.Volume(Step(0.5), 0.5f, 0f));

            // No fade time: the target at once.
            Assert.Equal(0.5f, control.Volume(Step(0.5), 0f, 0.5f));
            Assert.Equal(0f, new SoundEffectVolumeControl(1f).Volume(Step(0.5), 0f, 0f));
        }

        [Fact]
        public void BillboardVertex_DeclaresA40ByteVertexMatchingItsFields()
        {
            VertexDeclaration declaration = BillboardVertex.VertexDeclaration;
            // Declared stride and marshalled size must both be 40 bytes, so the declaration and
            // the struct's memory layout agree.
            Assert.Equal(40, declaration.VertexStride);
            Assert.Equal(40, Marshal.SizeOf<BillboardVertex>());
            // Offsets 0, 12, 20, 24 and 32 give elements of 12, 8, 4, 8 and 8 bytes, the last
            // ending at 40.
            Assert.Equal(new[] { 0, 12, 20, 24, 32 }, declaration.GetVertexElements().Select(e => e.Offset));
            // The fifth element must sit where Scale does, so reordering the struct's fields
            // breaks this check.
            Assert.Equal(Marshal.OffsetOf<BillboardVertex>("Scale").ToInt32(), declaration.GetVertexElements()[4].Offset);
        }

        [Fact]
        public void GetSignedInGamerTag_NamesTheControllingPlayersProfile()
        {
            // Signs in a profile on pad two; finally signs it out and clears the controlling
            // player, which all tests share.
            SignedInGamer.SignIn(new SignedInGamer("Tester", PlayerIndex.Two));
            try
            {
                GameHelper.ControllingPlayer = PlayerIndex.Two;
                Assert.Equal("Tester", GameHelper.GetSignedInGamerTag());

                GameHelper.ControllingPlayer = null;
                // Without a controlling player the tag lookup throws SystemException.
                Assert.Throws<SystemException>(() => GameHelper.GetSignedInGamerTag());
            }
            finally
            {
                SignedInGamer.SignOut(PlayerIndex.Two);
                GameHelper.ControllingPlayer = null;
            }
        }

        [Fact]
        public void ValidGamerProfileSignIn_NeedsAProfileOnTheControllingPad()
        {
            try
            {
                GameHelper.ControllingPlayer = null;
                // No controlling player gives false. Pad one already has a profile; pad three has
                // none until Third signs in.
                Assert.False(GameHelper.ValidGamerProfileSignIn());
                GameHelper.ControllingPlayer = PlayerIndex.One;
                Assert.True(GameHelper.ValidGamerProfileSignIn());
                GameHelper.ControllingPlayer = PlayerIndex.Three;
                Assert.False(GameHelper.ValidGamerProfileSignIn());

                SignedInGamer.SignIn(new SignedInGamer("Third", PlayerIndex.Three));
                Assert.True(GameHelper.ValidGamerProfileSignIn());
            }
            finally
            {
                SignedInGamer.SignOut(PlayerIndex.Three);
                GameHelper.ControllingPlayer = null;
            }
        }

        [Fact]
        public void Purchase_OpensTheMarketplaceOrExplainsAndBuysNothing()
        {
            // A profile on pad four that may not buy content.
            SignedInGamer gamer = new SignedInGamer("No Wallet", PlayerIndex.Four);
            gamer.Privileges.AllowPurchaseContent = false;
            SignedInGamer.SignIn(gamer);
            // Console output is captured to see which message Purchase shows; finally restores the
            // real writer.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                Console.SetOut(output);
                GameHelper.ControllingPlayer = PlayerIndex.One;
                // Pad one's profile may buy, so the marketplace is mentioned.
                GameHelper.Purchase();
                Assert.Contains("marketplace", output.ToString(), StringComparison.OrdinalIgnoreCase);

                output.GetStringBuilder().Clear();
                GameHelper.ControllingPlayer = PlayerIndex.Four;
                // Pad four's profile may not, so it gets the can-purchase-games message and no
                // marketplace.
                GameHelper.Purchase();
                Assert.Contains("can purchase games", output.ToString());
                Assert.DoesNotContain("marketplace", output.ToString(), StringComparison.OrdinalIgnoreCase);

                // No controlling player: swallowed, nothing shown.
                output.GetStringBuilder().Clear();
                GameHelper.ControllingPlayer = null;
                GameHelper.Purchase();
                Assert.Equal("", output.ToString());

                // None of these calls buys anything: trial mode stays on.
                Assert.True(Guide.IsTrialMode);
            }
            finally
            {
                Console.SetOut(console);
                SignedInGamer.SignOut(PlayerIndex.Four);
                GameHelper.ControllingPlayer = null;
            }
        }
    }
}
