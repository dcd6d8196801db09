/*
 * Drives one seated audience member in the 3D scene through an avatar renderer, its description
 * and a blended animation player built from seven loaded clips. LoadContent starts it with a
 * random avatar and the first clip. Update positions it from the Entity position and yaw plus the
 * shared camera, advances the animation once the renderer is ready, and switches to a random idle
 * when the current clip ends. The avatar can later be replaced from raw description bytes or
 * fetched asynchronously from a gamer, and RemoveAvatar hides it and drops the gamer link. Nothing
 * is updated or drawn while isVisible is false.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using CustomAvatarAnimation;
using System;
using FENVOLOR.Helpers;
using Comedy_Night;

namespace Comedy_Night.Avatars
{
    public class AudienceAvatar : Entity
    {
        AvatarRenderer avatarRenderer;
        AvatarDescription avatarDescription;
        AvatarBlendedAnimation blendedAnimation;
        /// <summary>
        /// Indexed by the numeric value of AnimationType, so the load order in LoadContent must
        /// match the enum order.
        /// </summary>
        IAvatarAnimation[] animations;

        public Vector3 AmbientColor = new Vector3(1f, 1f, 1f);

        /// <summary>
        /// Tracks which clip is playing so Update can tell when that clip has finished.
        /// </summary>
        AnimationType currentType = AnimationType.Idle1;

        /// <summary>
        /// Set from outside to link this seat to a session player; RemoveAvatar clears it.
        /// </summary>
        public NetworkGamer NetworkGamer;

        public float Height
        {
            get
            {
                return avatarDescription.Height;
            }
        }

        public void LoadContent(ContentManager content)
        {
            avatarDescription = AvatarDescription.CreateRandom();
            avatarRenderer = new AvatarRenderer(avatarDescription);
            // Seven slots, one per AnimationType value; index 0 holds the IdleSitting clip, which
            // is also the starting animation.
            animations = new IAvatarAnimation[7];
            CustomAvatarAnimationData animationData;

            animationData = content.Load<CustomAvatarAnimationData>(@"Avatars/IdleSitting");
            animations[0] = new CustomAvatarAnimationPlayer(
            animationData.Name, animationData.Length,
            animationData.Keyframes, animationData.ExpressionKeyframes);

            animationData = content.Load<CustomAvatarAnimationData>(@"Avatars/Idle1");
            animations[1] = new CustomAvatarAnimationPlayer(
            animationData.Name, animationData.Length,
            animationData.Keyframes, animationData.ExpressionKeyframes);

            animationData = content.Load<CustomAvatarAnimationData>(@"Avatars/Idle2");
            animations[2] = new CustomAvatarAnimationPlayer(
            animationData.Name, animationData.Length,
            animationData.Keyframes, animationData.ExpressionKeyframes);

            animationData = content.Load<CustomAvatarAnimationData>(@"Avatars/CheeringSitting");
            animations[3] = new CustomAvatarAnimationPlayer(
            animationData.Name, animationData.Length,
            animationData.Keyframes, animationData.ExpressionKeyframes);

            animationData = content.Load<CustomAvatarAnimationData>(@"Avatars/ClappingSitting");
            animations[4] = new CustomAvatarAnimationPlayer(
            animationData.Name, animationData.Length,
            animationData.Keyframes, animationData.ExpressionKeyframes);

            animationData = content.Load<CustomAvatarAnimationData>(@"Avatars/HeadShakeSitting");
            animations[5] = new CustomAvatarAnimationPlayer(
            animationData.Name, animationData.Length,
            animationData.Keyframes, animationData.ExpressionKeyframes);

            animationData = content.Load<CustomAvatarAnimationData>(@"Avatars/ThumbsDownSitting");
            animations[6] = new CustomAvatarAnimationPlayer(
            animationData.Name, animationData.Length,
            animationData.Keyframes, animationData.ExpressionKeyframes);

            blendedAnimation = new AvatarBlendedAnimation(animations[0]);
        }

        public void Update(GameTime gameTime)
        {
            if (!isVisible)
                return;
            if (avatarRenderer != null)
            {
                // Only Rotation.Y is used, as yaw: the avatar is turned about its own origin and
                // then moved to Position.
                avatarRenderer.World = Matrix.Identity * Matrix.CreateFromYawPitchRoll(Rotation.Y, 0, 0) * Matrix.CreateTranslation(Position);
                // View and projection are copied from the shared camera every frame, so the avatar
                // follows whatever the camera last built.
                avatarRenderer.View = Main.Camera.ViewMatrix;
                avatarRenderer.Projection = Main.Camera.ProjectionMatrix;
            }

            bool hasNewExpression = false;

            // The animation only advances once the renderer has finished loading, so a freshly
            // replaced avatar holds still until then.
            if (avatarRenderer.State == AvatarRendererState.Ready)
                blendedAnimation.Update(gameTime.ElapsedGameTime, hasNewExpression);

            // A clip counts as finished when its CurrentPosition equals its Length; the avatar
            // then switches to a random idle clip.
            if (!hasNewExpression)
                if (animations[(int)currentType].CurrentPosition == animations[(int)currentType].Length)
                    PlayRandomIdle();
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (!isVisible)
                return;

            if (avatarRenderer != null)
            {
                // The key light is a fixed half-strength grey pointing along -Z; only the ambient
                // term varies per avatar, through AmbientColor.
                avatarRenderer.LightColor = new Vector3(0.5f, 0.5f, 0.5f);
                avatarRenderer.LightDirection = new Vector3(0, 0f, -1);
                avatarRenderer.AmbientLightColor = AmbientColor;
                avatarRenderer.Draw(blendedAnimation);
            }
        }

        void PlayRandomIdle()
        {
            // Next(2) yields 0 or 1, so only the clips at indices 0 and 1 (the IdleSitting and
            // Idle1 assets) are chosen.
            PlayAnimation((AnimationType)GameHelper.Random.Next(2));
        }

        public void PlayAnimation(AnimationType animation)
        {
            // currentType is updated with the clip so that Update checks the new clip's position
            // against its own length.
            blendedAnimation.Play(animations[(int)animation]);
            currentType = animation;
        }

        public void RemoveAvatar()
        {
            // The renderer is left in place; a later LoadAvatar or GetGamersAvatar disposes and
            // replaces it.
            isVisible = false;
            avatarDescription = null;
            NetworkGamer = null;
        }

        public void LoadAvatar(byte[] AvatarDescription)
        {
            if (avatarRenderer != null)
            {
                // The old renderer is disposed before it is replaced; passing true to the new one
                // turns on its loading effect while the avatar loads.
                avatarRenderer.Dispose();
                avatarRenderer = null;
            }
            avatarDescription = new AvatarDescription(AvatarDescription);
            avatarRenderer = new AvatarRenderer(avatarDescription, true);
        }

        public void GetGamersAvatar(Gamer gamer)
        {
            // Returns at once; LoadAvatarDescription completes the fetch and swaps in the new
            // renderer.
            AvatarDescription.BeginGetFromGamer(gamer, LoadAvatarDescription, null);
        }

        /// <summary>
        /// Runs as an async callback. An invalid description, for example one from a gamer with no
        /// avatar, falls back to a random one. The previous renderer is disposed before it is replaced.
        /// </summary>
        void LoadAvatarDescription(IAsyncResult result)
        {
            AvatarDescription descrition = AvatarDescription.EndGetFromGamer(result);
            if (descrition.IsValid)
            {
                avatarDescription = descrition;
            }
            else
            {
                avatarDescription = AvatarDescription.CreateRandom();
            }

            if (avatarRenderer != null)
                avatarRenderer.Dispose();
            avatarRenderer = new AvatarRenderer(avatarDescription, true);
        }

        /// <summary>
        /// Values map by position to the animations array, not by clip name: Idle1 is the
        /// IdleSitting clip, Idle2 the Idle1 clip and Idle3 the Idle2 clip.
        /// </summary>
        public enum AnimationType
        {
            Idle1,
            Idle2,
            Idle3,
            Cheering,
            Clapping,
            HeadShaking,
            ThumbsDown,
        }
    }

}
