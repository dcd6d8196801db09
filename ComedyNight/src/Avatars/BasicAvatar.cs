/*
 * Wraps a single avatar entity. It holds the avatar's description, renderer and idle animation,
 * and keeps them in step with the entity's Position and Rotation. A description comes from one of
 * three sources: a random one, a raw byte array, or an asynchronous fetch from a gamer profile,
 * and each of these replaces the renderer. Update has to run before each Draw. Update resets the
 * renderer's world, view and projection, advances the animation and picks the eye and mouth
 * shapes. Draw renders twice and leaves the world matrix set for the second, mirrored copy.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using FENVOLOR.Helpers;

namespace Comedy_Night.Avatars
{
    class BasicAvatar : Entity
    {

        /// <summary>
        /// Eye and mouth shapes picked by UpdateMouth are kept here and passed to every draw call.
        /// </summary>
        AvatarExpression customExpression = new AvatarExpression();

        public bool isEnabled = true;

        AvatarDescription avatarDescription;
        AvatarRenderer avatarRenderer;
        AvatarAnimation avatarAnimation;

        public bool CustomEyes = true;
        public bool isTalking;
        float mouthTimer = 0f;
        /// <summary>
        /// Loads a random avatar when none is held yet, so reading this never returns from a null
        /// description.
        /// </summary>
        public byte[] AvatarDescitpion 
        {
            get 
            {
                if (avatarDescription != null)
                {
                    return avatarDescription.Description;
                }
                else
                {
                    LoadRandomAvatar();
                    return avatarDescription.Description;
                }
                
            }
        }
        public void LoadContent(Game game)
        {
            LoadRandomAvatar();
        }
        public void ClearAvatar()
        {
            if (avatarRenderer != null)
            {
                avatarRenderer.Dispose();
                avatarRenderer = null;
            }
        }
        /// <summary>
        /// This is the only method that creates avatarAnimation. Until it has run once, Update and
        /// Draw return early, even if another load path has already built a renderer.
        /// </summary>
        public void LoadRandomAvatar()
        {
            ClearAvatar();
            avatarDescription = AvatarDescription.CreateRandom();
            avatarRenderer = new AvatarRenderer(avatarDescription, true);
            avatarAnimation = new AvatarAnimation(AvatarAnimationPreset.MaleIdleShiftWeight);
        }
        public void Update(GameTime gameTime)
        {
            if (isEnabled == false) return;
            if (avatarAnimation == null || avatarRenderer == null) return;

            // The world matrix is rebuilt here every frame because Draw overwrites it for the
            // mirrored copy.
            avatarRenderer.World = Matrix.CreateFromYawPitchRoll(Rotation.Y, 0, 0) * Matrix.CreateTranslation(Position);
            avatarRenderer.Projection = Main.Camera.ProjectionMatrix;
            avatarRenderer.View = Main.Camera.ViewMatrix;

            // The animation and expression only advance once the renderer reports Ready, so a
            // freshly created renderer shows no motion until it has loaded.
            if (avatarRenderer.State == AvatarRendererState.Ready)
            {
                avatarAnimation.Update(gameTime.ElapsedGameTime, true);
                UpdateMouth(gameTime);
            }
        }
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (isEnabled == false) return;
            if (avatarAnimation == null || avatarRenderer == null) return;

            avatarRenderer.Draw(avatarAnimation.BoneTransforms, customExpression);

            // The second pass mirrors on X, doubles the yaw and pitches 180 degrees at the same
            // translation, then draws the same pose again.
            avatarRenderer.World = Matrix.CreateScale(-1, 1, 1) * Matrix.CreateFromYawPitchRoll(Rotation.Y * 2, MathHelper.ToRadians(180), 0) * Matrix.CreateTranslation(Position);
            avatarRenderer.Draw(avatarAnimation.BoneTransforms, customExpression);
        }
        /// <summary>
        /// The current animation is kept, so this swaps only the look of the avatar.
        /// </summary>
        public void LoadAvatar(Byte[] AvatarDescription)
        {
            if (avatarRenderer != null)
            {
                avatarRenderer.Dispose();
                avatarRenderer = null;
            }
            avatarDescription = new AvatarDescription(AvatarDescription);
            avatarRenderer = new AvatarRenderer(avatarDescription, true);
        }
        /// <summary>
        /// Reads a text file that holds one decimal byte value per line into a fixed 1021-byte
        /// buffer. Slots after the last line stay zero. A line that is not a number from 0 to 255
        /// makes Convert.ToByte throw, and the finally block still closes the reader. Returns null
        /// when the file does not exist.
        /// </summary>
        public byte[] LoadAvatar(string filename)
        {
            if (File.Exists(filename))
            {
                StreamReader stream = null;
                String Line;
                byte[] data = new byte[1021];
                try
                {
                    int i = 0;
                    stream = new StreamReader(filename);
                    while ((Line = stream.ReadLine()) != null)
                    {
                        data[i] = Convert.ToByte(Line);
                        i++;
                    }
                    return data;
                }
                finally
                {
                    if (stream != null) stream.Close();
                }
            }
            else
            {
                return null;
            }
        }
        public void GetGamersAvatar(Gamer gamer)
        {
            AvatarDescription.BeginGetFromGamer(gamer, LoadAvatarDescription, null);
        }
        public void GetGamersAvatar(SignedInGamer gamer)
        {
            AvatarDescription.BeginGetFromGamer(gamer, LoadAvatarDescription, null);
        }
        /// <summary>
        /// This is the completion callback for both GetGamersAvatar overloads. An invalid profile
        /// description falls back to a random avatar. A valid one gets a new renderer but keeps the
        /// current animation.
        /// </summary>
        void LoadAvatarDescription(IAsyncResult result)
        {
            AvatarDescription description = AvatarDescription.EndGetFromGamer(result);

            if (avatarDescription != description)
            {
                avatarDescription = description;
                if (avatarDescription.IsValid)
                {
                    ClearAvatar();
                    avatarRenderer = new AvatarRenderer(avatarDescription, true);
                }
                else
                {
                    LoadRandomAvatar();
                }
            }

        }
        /// <summary>
        /// Ticks once the accumulated time passes 0.15 s. The timer then resets to zero and drops
        /// any overshoot. At 60 frames per second that takes 10 frames (about 0.167 s), so the face
        /// changes about six times a second.
        /// </summary>
        public void UpdateMouth(GameTime gameTime)
        {
            mouthTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (mouthTimer > 0.15f)
            {
                mouthTimer = 0;
                if (CustomEyes)
                {
                    // Next(40) gives 0–39, so each tick has a 1 in 40 chance to blink; otherwise
                    // the eyes show Happy.
                    int eyeRandomnesss = GameHelper.Random.Next(40);
                    if (eyeRandomnesss == 7)
                    {
                        customExpression.LeftEye = AvatarEye.Blink;
                        customExpression.RightEye = AvatarEye.Blink;
                    }
                    else
                    {
                        customExpression.LeftEye = AvatarEye.Happy;
                        customExpression.RightEye = AvatarEye.Happy;
                    }
                }

                // Next(7) gives 0–6, one value for each of the seven mouth shapes below. It is
                // drawn even when the avatar is silent.
                int randomness = GameHelper.Random.Next(7);

                if (isTalking)
                {
                    if (randomness == 0) customExpression.Mouth = AvatarMouth.PhoneticDth;
                    if (randomness == 1) customExpression.Mouth = AvatarMouth.Happy;
                    if (randomness == 2) customExpression.Mouth = AvatarMouth.PhoneticEe;
                    if (randomness == 3) customExpression.Mouth = AvatarMouth.PhoneticFv;
                    if (randomness == 4) customExpression.Mouth = AvatarMouth.PhoneticO;
                    if (randomness == 5) customExpression.Mouth = AvatarMouth.PhoneticAi;
                    if (randomness == 6) customExpression.Mouth = AvatarMouth.PhoneticL;

                }
                else
                {
                    customExpression.Mouth = AvatarMouth.Neutral;
                }
            }
        }
    }
}
