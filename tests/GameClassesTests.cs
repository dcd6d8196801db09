/*
 * Tests avatar animation and model drawing from the game's own classes. The keyframe test writes a
 * small .xnb by hand, loads it through a ContentManager, and checks the
 * CustomAvatarAnimationPlayer's pose and face at set times, with and without looping. The blend
 * test checks AvatarBlendedAnimation's hand-over between two players, and the studio test checks
 * how AnimationStudio ends and loops. The drawing test renders BasicModel with the DualTexture
 * effect on the game's thread through GameFixture.Do, then checks the effect's parameters and one
 * rendered pixel. As part of the "Game" collection, the class shares the one GameFixture and is
 * never run in parallel with other tests in that collection.
 */
using System;
using System.IO;
using System.Linq;
using Comedy_Night;
using Comedy_Night.Avatars;
using Comedy_Night.Entities;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace ComedyNight.Tests
{
    // Keyframe avatar animations, their blending, BasicModel with the light map.
    [Collection("Game")]
    public class GameClassesTests
    {
        readonly GameFixture fixture;

        /// <summary>
        /// xUnit passes in the collection's single GameFixture.
        /// </summary>
        public GameClassesTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        static TimeSpan S(double seconds) => TimeSpan.FromSeconds(seconds);

        /// <summary>
        /// Move and Turn differ, so a test can tell which keyframe a bone took. Turn is 90 degrees
        /// about Y and then 4 up.
        /// </summary>
        static readonly Matrix Move = Matrix.CreateTranslation(1, 2, 3);
        static readonly Matrix Turn = Matrix.CreateRotationY(MathHelper.PiOver2) * Matrix.CreateTranslation(0, 4, 0);

        [Fact]
        public void KeyframeAnimationPosesBonesAndFaceAtItsTimeAndStopsAtItsEnd()
        {
            // An .xnb in the CONTRACTS.md layout, 2 s long: bone 3 moves at 0 s and turns at 1 s,
            // bone 5 moves at 0.5 s, the face is happy from 1 s.
            MemoryStream body = new MemoryStream();
            BinaryWriter w = new BinaryWriter(body);
            w.Write((byte)1);
            // BinaryWriter writes each string with a 7-bit encoded length first, the form
            // BinaryReader reads back.
            w.Write("CustomAvatarAnimation.CustomAvatarAnimationDataReader, ComedyNight");
            w.Write(0);
            w.Write(new byte[] { 0, 1 });
            // The animation's name, then its length in ticks, then the count of bone keyframes.
            w.Write("Test");
            w.Write(S(2).Ticks);
            w.Write(3);
            // Each keyframe is a bone index, a time in ticks, then the matrix's 16 floats in
            // Matrix.ToFloatArray's order, M11 to M44.
            foreach (var (bone, time, m) in new[] { (3, 0.0, Move), (5, 0.5, Move), (3, 1.0, Turn) })
            {
                w.Write(bone);
                w.Write(S(time).Ticks);
                foreach (float f in Matrix.ToFloatArray(m))
                    w.Write(f);
            }
            // One expression keyframe at 1 s with five face parts. The asserts read the third as
            // the left eyebrow and the fifth as the mouth.
            w.Write(1);
            w.Write(S(1).Ticks);
            foreach (int part in new[] { (int)AvatarEye.Happy, 0, (int)AvatarEyebrow.Raised, 0, (int)AvatarMouth.Happy })
                w.Write(part);
            // A fresh temp directory becomes the content root, so the load finds only this file.
            string dir = Directory.CreateTempSubdirectory().FullName;
            // The header is 4 + 2 + 4 = 10 bytes, and its size field counts the whole file: header
            // plus body.
            byte[] header = "XNBd"u8.ToArray().Concat(new byte[] { 5, 0 }).Concat(BitConverter.GetBytes(10 + (int)body.Length)).ToArray();
            File.WriteAllBytes(Path.Combine(dir, "Test.xnb"), header.Concat(body.ToArray()).ToArray());

            // Load finds the asset as Test.xnb under the root and builds CustomAvatarAnimationData
            // through the reader named in the file.
            var data = new ContentManager(new GameServiceContainer(), dir).Load<CustomAvatarAnimationData>("Test");
            var player = new CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes, data.ExpressionKeyframes);

            // At 0.6 s, bone 3 holds its 0 s key and bone 5 its 0.5 s key exactly, though bone 3's
            // next key is due at 1 s. Poses therefore step from key to key with no interpolation.
            // Bone 4 has no key and stays identity. The 1 s face key is not yet reached, so the
            // mouth is neutral.
            player.Update(S(0.6), false);
            Assert.Equal(Move, player.BoneTransforms[3]);
            Assert.Equal(Move, player.BoneTransforms[5]);
            Assert.Equal(Matrix.Identity, player.BoneTransforms[4]);
            Assert.Equal(AvatarMouth.Neutral, player.Expression.Mouth);

            // 1.2 s passes the 1 s keys for bone 3 and for the face.
            player.Update(S(0.6), false);
            Assert.Equal(Turn, player.BoneTransforms[3]);
            Assert.Equal(AvatarMouth.Happy, player.Expression.Mouth);
            Assert.Equal(AvatarEyebrow.Raised, player.Expression.LeftEyebrow);

            // Without looping, 6.2 s is clamped to the 2 s length.
            player.Update(S(5), false);
            Assert.Equal(S(2), player.CurrentPosition);

            // Looping wraps round to 0.3 s, before bone 5's and the face's keys.
            player.Update(S(0.3), true);
            Assert.Equal(S(0.3), player.CurrentPosition);
            Assert.Equal(Move, player.BoneTransforms[3]);
            Assert.Equal(Matrix.Identity, player.BoneTransforms[5]);
            Assert.Equal(AvatarMouth.Neutral, player.Expression.Mouth);
        }

        [Fact]
        public void BlendMovesFromTheOldPoseToTheNewAnimationAndEndsOnIt()
        {
            var moved = new Keyframe { Bone = 1, Transform = Matrix.CreateTranslation(2, 0, 0) };
            var turned = new Keyframe { Bone = 1, Transform = Turn };
            var sad = new AvatarExpressionKeyFrame { Expression = new AvatarExpression { Mouth = AvatarMouth.Sad } };
            // The from player moves bone 1 by (2, 0, 0) and has no face keys. The to player turns
            // bone 1 and makes the mouth sad.
            var from = new CustomAvatarAnimationPlayer("old", S(1), new[] { moved }, new AvatarExpressionKeyFrame[0]);
            var to = new CustomAvatarAnimationPlayer("new", S(1), new[] { turned }, new[] { sad });
            // Running the new player to its end first shows below that Play rewinds it to zero.
            to.Update(S(1), false);

            AvatarBlendedAnimation blend = new AvatarBlendedAnimation(from);
            blend.Update(S(0.1), true);
            // At the hand-over, the blended pose still equals the old player's pose.
            blend.Play(to);
            Assert.Equal(TimeSpan.Zero, to.CurrentPosition);
            Assert.Equal(from.BoneTransforms[1], blend.BoneTransforms[1]);

            // Half way: half the move and half the 90 degree turn.
            blend.Update(S(0.125), false);
            Matrix half = blend.BoneTransforms[1];
            Assert.InRange(Vector3.Distance(new Vector3(1, 2, 0), half.Translation), 0, 1e-4f);
            Vector3 x = Vector3.TransformNormal(Vector3.UnitX, half);
            Assert.InRange(Vector3.Distance(new Vector3(MathF.Sqrt(0.5f), 0, -MathF.Sqrt(0.5f)), x), 0, 1e-4f);
            // The face is not blended: it takes the sad mouth at once.
            Assert.Equal(AvatarMouth.Sad, blend.Expression.Mouth);

            // 0.325 s in total is past the 0.25 s blend, so the pose is exactly the new player's.
            // The new player itself advanced through the whole blend.
            blend.Update(S(0.2), false);
            Assert.Equal(Turn, blend.BoneTransforms[1]);
            Assert.Equal(S(0.325), to.CurrentPosition);

            // A further second clamps the new player at its 1 s length, and the blend reports the
            // same end.
            blend.Update(S(1), false);
            Assert.Equal(to.Length, to.CurrentPosition);
            Assert.Equal(blend.Length, blend.CurrentPosition);
        }

        // The camera tour's keyframes: a Curve needs an animation after it, and reverse looping turns back at the end.
        [Fact]
        public void AnimationStudioSkipsATrailingCurveAndPlaysTheLastAnimationBackwards()
        {
            // Position and rotation are passed by ref and written by each Update.
            Vector3 position = Vector3.Zero, rotation = Vector3.Zero;
            AnimationStudio studio = new AnimationStudio();
            // A one-second Lerp from the origin to unit X, with rotation at zero.
            studio.Add(1, AnimCurve.Lerp, Vector3.Zero, Vector3.UnitX, Vector3.Zero, Vector3.Zero);
            studio.Add(1, AnimCurve.Curve, 2 * Vector3.UnitX, Vector3.Zero);
            // After 1.1 s the first animation is done. The only one left is a Curve with nothing
            // after it, so the studio turns itself off instead of playing it.
            studio.Update(new GameTime(TimeSpan.Zero, S(1.1)), ref position, ref rotation);
            Assert.False(studio.isEnabled);

            studio = new AnimationStudio();
            studio.Add(1, AnimCurve.Lerp, Vector3.Zero, Vector3.UnitX, Vector3.Zero, Vector3.Zero);
            studio.Add(1, AnimCurve.Lerp, 2 * Vector3.UnitX, Vector3.Zero);
            studio.isLooping = true;
            studio.isReverseLooping = true;
            // The steps total 2.45 s, past the end of both animations. With reverse looping, the
            // second animation plays backwards instead of restarting from the first, so iAnim
            // stays 1 and X is expected at 1.85.
            foreach (double step in new[] { 1.1, 0.5, 0.6, 0.25 })
                studio.Update(new GameTime(TimeSpan.Zero, S(step)), ref position, ref rotation);
            Assert.Equal(1, studio.iAnim);
            Assert.Equal(1.85f, position.X, 4);
        }

        /// <summary>
        /// Reads one pixel by asking GetData for a 1x1 rectangle at (x, y).
        /// </summary>
        static Color Texel(Texture2D texture, int x = 0, int y = 0)
        {
            Color[] texel = new Color[1];
            texture.GetData(0, new Rectangle(x, y, 1, 1), texel, 0, 1);
            return texel[0];
        }

        [Fact]
        public void BasicModelDrawsWithTheLightMapEffectAndTheMaterialsParameters()
        {
            // On the running game's thread and device (MonoGame allows one GL thread), with a
            // content manager of its own so the game's models stay untouched.
            fixture.Do(() =>
            {
                GraphicsDevice device = fixture.Game.GraphicsDevice;
                ContentManager content = new ContentManager(fixture.Game.Services, "Content");
                BasicModel plane = new BasicModel("ShadowPlane");
                plane.LoadContent(content);
                // ContentManager caches by asset name, so this is the same Model the BasicModel
                // loaded. Changes it makes to effects show up on this part.
                Model model = content.Load<Model>("ShadowPlane");
                ModelMeshPart part = model.Meshes[0].MeshParts[0];
                // Kept before the effect swap: this BasicEffect texture is what the new effect
                // should receive.
                Texture2D texture = ((BasicEffect)part.Effect).Texture;
                Texture2D lightMap = new Texture2D(device, 1, 1);
                // A 1x1 light map of (255, 128, 64), about (1, 0.5, 0.25), so the product differs
                // in each channel.
                lightMap.SetData(new[] { new Color(255, 128, 64) });
                Effect dualTexture = content.Load<Effect>("Effects/DualTexture");
                // The asserts below expect the part's effect to be a separate object from
                // dualTexture, carrying its own parameters.
                plane.SetModelEffect(dualTexture, true);
                plane.Material = new DualTextureMaterial(lightMap);
                plane.Position = new Vector3(5, 0, 0);

                Matrix[] bones = new Matrix[model.Bones.Count];
                model.CopyAbsoluteBoneTransformsTo(bones);
                // The world matrix as the model is drawn: the mesh's parent bone's absolute
                // transform, then the move to plane.Position (5, 0, 0).
                Matrix world = bones[model.Meshes[0].ParentBone.Index] * Matrix.CreateTranslation(plane.Position);
                Vector3 centre = Vector3.Transform(model.Meshes[0].BoundingSphere.Center, world);
                Camera camera = new Camera();
                camera.SetLens(MathHelper.PiOver4, 1, 0.01f, 100);
                // The camera sits one unit above the mesh centre and looks down. Forward serves as
                // the up vector, since Up is the view direction.
                camera.LookAt(centre + Vector3.Up, centre, Vector3.Forward);
                camera.BuildView();

                // 32x32 with a depth buffer; pixel (16, 16) is the middle the camera aims at.
                RenderTarget2D target = new RenderTarget2D(device, 32, 32, false, SurfaceFormat.Color, DepthFormat.Depth24);
                device.SetRenderTarget(target);
                // Magenta is far from the expected product, so an undrawn pixel fails the check.
                device.Clear(Color.Magenta);
                // With no culling the plane shows whichever way its triangles wind as seen from
                // above. The default cull state is restored after drawing.
                device.RasterizerState = RasterizerState.CullNone;
                plane.Draw(camera);
                device.SetRenderTarget(null);
                device.RasterizerState = RasterizerState.CullCounterClockwise;

                // Reading the part's effect after Draw shows the parameters Draw set on it.
                Effect drawn = part.Effect;
                Assert.NotSame(dualTexture, drawn);
                Assert.Same(texture, drawn.Parameters["Texture"].GetValueTexture2D());
                Assert.Same(lightMap, drawn.Parameters["LightMap"].GetValueTexture2D());
                Assert.Equal(world, drawn.Parameters["World"].GetValueMatrix());
                Assert.Equal(camera.ViewMatrix, drawn.Parameters["View"].GetValueMatrix());

                // The middle pixel is the model's texture times the light map.
                Vector3 expected = Texel(texture).ToVector3() * Texel(lightMap).ToVector3();
                Assert.InRange(Vector3.Distance(expected, Texel(target, 16, 16).ToVector3()), 0, 0.02f);
                // Unloads only this test's own manager, not the game's.
                content.Unload();
            });
        }
    }
}
