/*
 * Drives one on-stage avatar: it builds an XNA AvatarRenderer, blends two animation layers into
 * one bone pose, adds head and upper-body turns, and picks a facial expression each short tick.
 * LoadContent must run first, because it creates the animation slots, the bone-index lists and the
 * pose list that Update, RotateToLookAtPerformer and Draw all index into. Each frame, Update
 * rebuilds finalBoneTransforms and calls UpdateMouth to refresh customExpression, then Draw
 * renders both. The head and face come from the gamepad when this avatar is controlled locally,
 * and otherwise from HeadMovement and UpdateFace. The local values are sent out through Main.Live.
 * The avatar's description can be replaced at any time with a random one, a byte array, or the one
 * fetched asynchronously for a gamer, and each of these disposes the previous renderer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using FENVOLOR.Globals;
using FENVOLOR.Helpers;

namespace Comedy_Night.Avatars
{
    public class PerformingAvatar : Entity
    {
        private AvatarRenderer avatarRenderer = null;
        private AvatarDescription avatarDescription = null;
        private AvatarBlendedAnimation blendedLegsAnimation;
        private AvatarBlendedAnimation blendedUpperAnimation;
        /// <summary>
        /// Seven slots, indexed by the AnimationType ordinal. Both blended layers and the head-pose
        /// code read from them.
        /// </summary>
        private IAvatarAnimation[] animations;
        /// <summary>
        /// Whatever PlayAnimation or PlayArmsAnimation last chose. Update ends it and starts a new
        /// idle once that slot's animation reaches its Length.
        /// </summary>
        private AnimationType currentType;

        /// <summary>
        /// Holds one matrix per avatar bone. LoadContent fills it with identity matrices so Update
        /// can assign entries by index, and each Update overwrites every entry before the overrides
        /// are applied.
        /// </summary>
        private List<Matrix> finalBoneTransforms = new List<Matrix>(AvatarRenderer.BoneCount);
        /// <summary>
        /// Bone indices of the BackLower subtree, filled by FindInfluencedBones. Update copies
        /// these bones from the upper-body layer instead of the legs layer.
        /// </summary>
        private List<int> backBone;
        private List<int> neckBone;
        private List<int> upperBodyBone;

        /// <summary>
        /// Set when a networked gamer owns this avatar. Its IsLocal decides whether the head and
        /// face follow this machine's gamepad or the values received into HeadMovement and
        /// UpdateFace.
        /// </summary>
        public NetworkGamer NetworkGamer = null;

        public enum AnimationType
        {
            Idle1, Idle2, Idle3, Idle4, Idle5, Idle6, Wave
        }

        /// <summary>
        /// Overwritten from NetworkGamer.IsTalking while a session exists. When true, UpdateMouth
        /// cycles random phonetic mouth shapes and Update forces the spotlight fully on.
        /// </summary>
        public bool isTalking = false;
        /// <summary>
        /// Accumulates elapsed seconds so that UpdateMouth changes the face only about every 0.15
        /// s, not every frame.
        /// </summary>
        float mouthTimer = 0;

        AvatarExpression customExpression = new AvatarExpression();
        public bool CustomEyes = true;
        /// <summary>
        /// Read as stick-style values: (value + 1) / 2 maps -1..1 onto the 0..1 amount given to
        /// SmoothStep.
        /// </summary>
        public Vector2 HeadMovement;
        /// <summary>
        /// Its TransitionPosition selects the ambient light in Update: exactly 0 gives 0.4, and
        /// anything above 0 gives 0.8.
        /// </summary>
        public FadeTimer Spotlight = new FadeTimer();

        public bool isHumanControlled = false;
        /// <summary>
        /// The six face flags are written by UpdateFace for remote avatars. For a controlled
        /// avatar, UpdateMouth rebuilds them from the sticks and triggers on each tick.
        /// </summary>
        bool lookLeft = false;
        bool lookRight = false;
        bool lookUp = false;
        bool lookDown = false;
        bool isSad = false;
        bool isAngry = false;

        /// <summary>
        /// Drives the 0..1 amount of the yaw in RotateToLookAtPerformer.
        /// </summary>
        FadeTimer rotate = new FadeTimer();

        public void LoadContent(ContentManager content)
        {
            // Gives the avatar a random look until a gamer's description or saved bytes replace
            // it.
            avatarDescription = AvatarDescription.CreateRandom();

            avatarRenderer = new AvatarRenderer(avatarDescription);

            // Sized Wave + 1 = 7 so every AnimationType value is a valid index.
            animations = new IAvatarAnimation[(int)AnimationType.Wave + 1];
            // Slots 0..5 take the preset with the same ordinal as the slot. Wave is handled
            // separately below because its slot is filled from the named preset.
            for (int i = 0; i < (int)AnimationType.Wave; i++)
            {
                animations[i] = new AvatarAnimation((AvatarAnimationPreset)i);
            }
            animations[(int)AnimationType.Wave] = new AvatarAnimation(AvatarAnimationPreset.Wave);

            // The legs start on Idle1 and the upper layer on Idle4, so the two halves of the body
            // begin out of step.
            blendedLegsAnimation = new AvatarBlendedAnimation(animations[(int)AnimationType.Idle1]);
            blendedUpperAnimation = new AvatarBlendedAnimation(animations[(int)AnimationType.Idle4]);

            // Each list holds the named bone plus every bone below it, so one loop can pose a
            // whole limb chain.
            backBone = FindInfluencedBones(AvatarBone.BackLower, avatarRenderer.ParentBones);
            neckBone = FindInfluencedBones(AvatarBone.Neck, avatarRenderer.ParentBones);
			upperBodyBone = FindInfluencedBones(AvatarBone.BackUpper, avatarRenderer.ParentBones);

            // Adds exactly BoneCount identity entries, which Update's copy loop and Draw rely on.
            for (int i = 0; i < AvatarRenderer.BoneCount; i++)
            {
                finalBoneTransforms.Add(Matrix.Identity);
            }
        }

        public void Update(GameTime gameTime)
        {
            // A hidden avatar keeps its spotlight at 0 and skips all animation and face work, so
            // it does not keep playing in the background.
            if (!isVisible)
            {
                Spotlight.TransitionPosition = 0;
                return;
            }
            // The spotlight timer is advanced only while the avatar is visible, with a
            // seven-second transition.
            Spotlight.UpdateTransition(gameTime, TimeSpan.FromSeconds(7), false);

            if (Spotlight.TransitionPosition == 0)
            {
                avatarRenderer.AmbientLightColor = new Vector3(0.4f);
            }
            else
            {
                avatarRenderer.AmbientLightColor = new Vector3(0.8f);
            }

            if (avatarRenderer != null)
            {
                // Resets the world matrix on every frame. This matters because Draw leaves the
                // mirrored world matrix in place after its second pass.
                avatarRenderer.World = Matrix.CreateFromYawPitchRoll(Rotation.Y, 0, 0) * Matrix.CreateTranslation(Position);
                avatarRenderer.View = Main.Camera.ViewMatrix;
                avatarRenderer.Projection = Main.Camera.ProjectionMatrix;
            }

            // Always false here, so both layers update without the idle flag and the
            // end-of-animation check below always runs.
            bool playIdle = false;

            UpdateMouth(gameTime);

            if (avatarRenderer.State == AvatarRendererState.Ready)
            {
                blendedLegsAnimation.Update(gameTime.ElapsedGameTime, playIdle);
                blendedUpperAnimation.Update(gameTime.ElapsedGameTime, playIdle);

                // Voice activity is read only when a session and gamer both exist. Otherwise
                // isTalking keeps whatever was last assigned.
                if (Main.Live.NetworkSession != null && NetworkGamer != null)
                {
                    isTalking = NetworkGamer.IsTalking;
                }

                if (isTalking)
                {
                    Spotlight.TransitionPosition = 1;
                }
            }
            if (!playIdle)
            {
                // Compares the position of the shared slot for currentType with its length. When
                // they are equal, a new random idle replaces the finished clip on both layers.
                if (animations[(int)currentType].CurrentPosition == animations[(int)currentType].Length)
                {
                    PlayRandomIdle();
                }
            }


            var boneTransformsLegs = blendedLegsAnimation.BoneTransforms;
            var boneTransformsArms = blendedUpperAnimation.BoneTransforms;

            // Base pose: every bone starts from the legs layer.
            for (int i = 0; i < finalBoneTransforms.Count; i++)
            {
                finalBoneTransforms[i] = boneTransformsLegs[i];
            }

            // Swaps in the lower-back subtree from the upper layer, so the arms and torso can play
            // a different clip than the legs.
            for (int i = 0; i < backBone.Count; i++)
            {
                finalBoneTransforms[backBone[i]] = boneTransformsArms[backBone[i]];
            }

            // Only one of the three head sources applies: local gamer, remote gamer, or an offline
            // human-controlled avatar. A plain AI avatar keeps the blended pose.
            if (NetworkGamer != null)
            {
                if (NetworkGamer.IsLocal)
                {
                    // Upper back: Idle1's pose times a small pitch and yaw from the left stick.
                    // Stick Y = 1 gives (1 + 1) / 2 = 1, so the pitch is SmoothStep(3, -3, 1) = -3
                    // degrees, and stick Y = 0 gives 0 degrees.
                    for (int i = 0; i < upperBodyBone.Count; i++)
                    {
                        finalBoneTransforms[upperBodyBone[i]] = animations[(int)AnimationType.Idle1].BoneTransforms[upperBodyBone[i]]
                            * Matrix.CreateRotationX(MathHelper.ToRadians(MathHelper.SmoothStep(3, -3, (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Left.Y + 1) / 2)))
                            * Matrix.CreateRotationY(MathHelper.ToRadians(MathHelper.SmoothStep(-10, 10, (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Left.X + 1) / 2)));

                    }

                    // Neck uses a wider range of ±17° pitch and ±30° yaw. Stick X = 1 gives 30° of
                    // yaw. This loop runs second, so any bone in both lists ends up with the neck
                    // rotation.
                    for (int i = 0; i < neckBone.Count; i++)
                    {
                        finalBoneTransforms[neckBone[i]] = animations[(int)AnimationType.Idle1].BoneTransforms[neckBone[i]]
                        * Matrix.CreateRotationX(MathHelper.ToRadians(MathHelper.SmoothStep(17, -17, (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Left.Y + 1) / 2)))
                        * Matrix.CreateRotationY(MathHelper.ToRadians(MathHelper.SmoothStep(-30, 30, (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Left.X + 1) / 2)));
                    }

                    // Sends the raw stick vector, which a remote copy can apply through
                    // HeadMovement with the same formula.
                    Main.Live.SendHeadMovement(InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Left);
                    
                }
                else
                {
					// Same mapping as the local branch, but driven by HeadMovement, so both ends
					// get the same angles from the same vector.
					for (int i = 0; i < upperBodyBone.Count; i++)
					{
						finalBoneTransforms[upperBodyBone[i]] = animations[(int)AnimationType.Idle1].BoneTransforms[upperBodyBone[i]]
							* Matrix.CreateRotationX(MathHelper.ToRadians(MathHelper.SmoothStep(3, -3, (HeadMovement.Y + 1) / 2)))
							* Matrix.CreateRotationY(MathHelper.ToRadians(MathHelper.SmoothStep(-10, 10, (HeadMovement.X + 1) / 2)));
					}

					for (int i = 0; i < neckBone.Count; i++)
                    {
                        finalBoneTransforms[neckBone[i]] = animations[(int)AnimationType.Idle1].BoneTransforms[neckBone[i]]
                         * Matrix.CreateRotationX(MathHelper.ToRadians(MathHelper.SmoothStep(17, -17, (HeadMovement.Y + 1) / 2)))
                         * Matrix.CreateRotationY(MathHelper.ToRadians(MathHelper.SmoothStep(-30, 30, (HeadMovement.X + 1) / 2)));
                    }
                }
            }
            else if (isHumanControlled)
            {
				// Offline control posts the same stick-driven head pose as the local network
				// branch, but sends nothing.
				for (int i = 0; i < upperBodyBone.Count; i++)
				{
					finalBoneTransforms[upperBodyBone[i]] = animations[(int)AnimationType.Idle1].BoneTransforms[upperBodyBone[i]]
						* Matrix.CreateRotationX(MathHelper.ToRadians(MathHelper.SmoothStep(3, -3, (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Left.Y + 1) / 2)))
						* Matrix.CreateRotationY(MathHelper.ToRadians(MathHelper.SmoothStep(-10, 10, (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Left.X + 1) / 2)));
				}

				for (int i = 0; i < neckBone.Count; i++)
				{
					finalBoneTransforms[neckBone[i]] = animations[(int)AnimationType.Idle1].BoneTransforms[neckBone[i]]
					* Matrix.CreateRotationX(MathHelper.ToRadians(MathHelper.SmoothStep(17, -17, (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Left.Y + 1) / 2)))
					* Matrix.CreateRotationY(MathHelper.ToRadians(MathHelper.SmoothStep(-30, 30, (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Left.X + 1) / 2)));
				}
            }
        }

        /// <summary>
        /// For Q&A with audience members
        /// </summary>
        /// <param name="gameTime"></param>
        public void RotateToLookAtPerformer(GameTime gameTime)
        {
            // Moves the 0..1 amount of the turn. The yaw runs from 0 to -10 degrees on the upper
            // back and from 0 to -30 degrees on the neck.
            rotate.PulseTransition(gameTime, TimeSpan.FromSeconds(7));
            for (int i = 0; i < upperBodyBone.Count; i++)
            {
                // Writes into the pose that Update has already built. It must be called after
                // Update and before Draw, and the next Update overwrites it.
                finalBoneTransforms[upperBodyBone[i]] = animations[(int)AnimationType.Idle1].BoneTransforms[upperBodyBone[i]]
                    * Matrix.CreateRotationY(MathHelper.ToRadians(MathHelper.SmoothStep(0, -10, rotate.TransitionPosition)));

            }

            for (int i = 0; i < neckBone.Count; i++)
            {
                finalBoneTransforms[neckBone[i]] = animations[(int)AnimationType.Idle1].BoneTransforms[neckBone[i]]
                * Matrix.CreateRotationY(MathHelper.ToRadians(MathHelper.SmoothStep(0, -30, rotate.TransitionPosition)));
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (!isVisible)
                return;

            if (avatarRenderer != null)
            {
                // First pass uses the world matrix that Update set.
                avatarRenderer.Draw(finalBoneTransforms, customExpression);


                // Second pass mirrors the model on X, pitches it 180 degrees and doubles the yaw.
                // The renderer keeps this world matrix until the next Update resets it.
                avatarRenderer.World = Matrix.CreateScale(-1, 1, 1) * Matrix.CreateFromYawPitchRoll(Rotation.Y*2, MathHelper.ToRadians(180), 0) * Matrix.CreateTranslation(Position);

                avatarRenderer.Draw(finalBoneTransforms, customExpression);
            }
        }

        private void PlayRandomIdle()
        {
            // Random.Next excludes its bound, so this returns 0..4 and picks Idle1 to Idle5.
            PlayAnimation((AnimationType)GameHelper.Random.Next((int)AnimationType.Idle6));
        }

        private void PlayAnimation(AnimationType animation)
        {
            blendedLegsAnimation.Play(animations[(int)animation]);
            blendedUpperAnimation.Play(animations[(int)animation]);

            // Recorded so Update can tell when this clip has reached its end.
            currentType = animation;
        }

        private void PlayArmsAnimation(AnimationType animation)
        {
            // Changes only the upper layer. The legs keep their clip, but the end check now
            // follows the arms clip.
            blendedUpperAnimation.Play(animations[(int)animation]);

            currentType = animation;
        }

        private List<int> FindInfluencedBones(AvatarBone avatarBone, ReadOnlyCollection<int> parentBones)
        {
            // Starts from the root bone and scans every later index once. A bone is added when its
            // parent is already in the list, so a parent must come before its children in
            // parentBones. Example: root 5, parent[6] = 5, parent[7] = 6 adds 6 and 7, but a bone
            // whose parent is 2 is not added.
            List<int> boneIndexes = new List<int>();
            boneIndexes.Add((int)avatarBone);
            for (int i = boneIndexes[0] + 1; i < parentBones.Count; i++)
            {
                if (boneIndexes.Contains(parentBones[i]))
                {
                    boneIndexes.Add(i);
                }
            }
            return boneIndexes;
        }

        public void GetGamersAvatar(Gamer gamer)
        {
            // Completes later on another call path through LoadAvatarDescription.
            AvatarDescription.BeginGetFromGamer(gamer, LoadAvatarDescription, null);
        }

        public void RemoveAvatar()
        {
            // Hides the avatar and detaches its gamer. The renderer is not disposed, so later
            // loads dispose and replace it.
            isVisible = false;
            avatarDescription = null;
            NetworkGamer = null;
        }

        public void LoadAvatar(byte[] AvatarDescription)
        {
            // Disposes the current renderer before a new one is built, so only one renderer is
            // kept.
            if (avatarRenderer != null)
            {
                avatarRenderer.Dispose();
                avatarRenderer = null;
            }

            avatarDescription = new AvatarDescription(AvatarDescription);
            // The true argument has the renderer show its loading effect while the new model
            // loads.
            avatarRenderer = new AvatarRenderer(avatarDescription, true);

        }

        private void LoadAvatarDescription(IAsyncResult result)
        {
            AvatarDescription description = AvatarDescription.EndGetFromGamer(result);

            // Check if we are still using the same description this is very important
            // because the user may have pressed back before the avatar desription was
            // loaded.
            if (avatarDescription != description)
            {
                avatarDescription = description;

                // An invalid fetched description falls back to a random avatar rather than leaving
                // the avatar with no appearance.
                if (avatarDescription.IsValid)
                {
                    if (avatarRenderer != null)
                        avatarRenderer.Dispose();
                    avatarRenderer = new AvatarRenderer(avatarDescription, true);
                }
                else
                {
                    LoadRandomAvatar();
                }
            }
        }

        public void LoadRandomAvatar()
        {
            // Same replace sequence as the other loaders: dispose, new description, new renderer
            // with the loading effect.
            if (avatarRenderer != null)
                avatarRenderer.Dispose();
            avatarDescription = AvatarDescription.CreateRandom();
            avatarRenderer = new AvatarRenderer(avatarDescription, true);
        }

        public void UpdateFace(bool left, bool right, bool up, bool down, bool sad, bool angry)
        {
            // Stored only. UpdateMouth applies these flags on its next tick.
            lookLeft = left;
            lookRight = right;
            lookUp = up;
            lookDown = down;
            isSad = sad;
            isAngry = angry;
        }

        public void UpdateMouth(GameTime gameTime)
        {
            // Once more than 0.15 s has passed, the timer resets to 0 and any extra time is
            // dropped. At 60 fps this means roughly every tenth frame.
            mouthTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (mouthTimer > 0.15)
            {
                mouthTimer = 0;
                if (CustomEyes)
                {
                    // One value in 40 blinks, so each tick has a 2.5% chance of a blink. Otherwise
                    // both eyes are Happy.
                    int blink = GameHelper.Random.Next(40);
                    switch (blink)
                    {
                        case 7:
                            customExpression.LeftEye = AvatarEye.Blink;
                            customExpression.RightEye = AvatarEye.Blink;
                            break;
                        default:
                            customExpression.LeftEye = AvatarEye.Happy;
                            customExpression.RightEye = AvatarEye.Happy;
                            break;
                    }
                }
                // The eyebrows are reset on each tick, so they stay raised, sorry or angry only
                // while a flag or input asks for it.
                customExpression.RightEyebrow = AvatarEyebrow.Neutral;
                customExpression.LeftEyebrow = AvatarEyebrow.Neutral;
                bool controlling = false;
                // Outside trial mode, control means a local network gamer. In trial mode, only
                // isHumanControlled decides.
                if (!Guide.IsTrialMode)
                {
                    controlling = NetworkGamer != null && NetworkGamer.IsLocal;

                }
                else 
                {
                    //test singleplayer
                    if (isHumanControlled)
                    {
                        controlling = true;
                    }
                }

                // A controlled avatar clears the remote flags so that this tick's input alone sets
                // them before they are sent.
                if (controlling)
                {
                    lookLeft = false;
                    lookRight = false;
                    lookUp = false;
                    lookDown = false;
                    isSad = false;
                    isAngry = false;
                }
                // Each later check overwrites the eyes, so the priority is down, then up, then
                // right, then left.
                if (lookLeft)
                {
                    //Left
                    customExpression.LeftEye = AvatarEye.LookLeft;
                    customExpression.RightEye = AvatarEye.LookLeft;
                    lookLeft = true;
                }
                // ControllingPlayer.Value is read before the && controlling test, so it is
                // evaluated on every tick, even for avatars that are not controlled. Right stick X
                // above 0.5 maps to AvatarEye.LookLeft.
                if (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Right.X > 0.5 && controlling)
                {
                    customExpression.LeftEye = AvatarEye.LookLeft;
                    customExpression.RightEye = AvatarEye.LookLeft;
                    lookLeft = true;
                }


                if (lookRight)
                {
                    //Right
                    customExpression.LeftEye = AvatarEye.LookRight;
                    customExpression.RightEye = AvatarEye.LookRight;
                    lookRight = true;
                }
                if (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Right.X < -0.5 && controlling)
                {
                    customExpression.LeftEye = AvatarEye.LookRight;
                    customExpression.RightEye = AvatarEye.LookRight;
                    lookRight = true;
                }
                

                // Up and down also set the eyebrows. Sad or angry, applied later while not
                // talking, can override them.
                if (lookUp)
                {
                    customExpression.RightEyebrow = AvatarEyebrow.Raised;
                    customExpression.LeftEyebrow = AvatarEyebrow.Raised;
                    
                    customExpression.LeftEye = AvatarEye.LookUp;
                    customExpression.RightEye = AvatarEye.LookUp;
                    lookUp = true;
                }
                if (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Right.Y > 0.5 && controlling)
                {
                    customExpression.RightEyebrow = AvatarEyebrow.Raised;
                    customExpression.LeftEyebrow = AvatarEyebrow.Raised;

                    customExpression.LeftEye = AvatarEye.LookUp;
                    customExpression.RightEye = AvatarEye.LookUp;
                    lookUp = true;
                }


                if (lookDown)
                {
                    customExpression.RightEyebrow = AvatarEyebrow.Sorry;
                    customExpression.LeftEyebrow = AvatarEyebrow.Sorry;

                    customExpression.LeftEye = AvatarEye.LookDown;
                    customExpression.RightEye = AvatarEye.LookDown;
                    lookDown = true;
                }
                if (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].ThumbSticks.Right.Y < -0.5 && controlling)
                {
                    customExpression.RightEyebrow = AvatarEyebrow.Sorry;
                    customExpression.LeftEyebrow = AvatarEyebrow.Sorry;

                    customExpression.LeftEye = AvatarEye.LookDown;
                    customExpression.RightEye = AvatarEye.LookDown;
                    lookDown = true;
                }

                
                // Drawn on every tick but used only while talking, giving one of the seven
                // phonetic shapes (0..6) about every 0.15 s.
                int mouthoption = GameHelper.Random.Next(7);
                if (isTalking)
                {
                    switch (mouthoption)
                    {
                        case 0:
                            customExpression.Mouth = AvatarMouth.PhoneticEe;
                            break;
                        case 1:
                            customExpression.Mouth = AvatarMouth.PhoneticAi;
                            break;
                        case 2:
                            customExpression.Mouth = AvatarMouth.PhoneticFv;
                            break;
                        case 3:
                            customExpression.Mouth = AvatarMouth.PhoneticL;
                            break;
                        case 4:
                            customExpression.Mouth = AvatarMouth.PhoneticW;
                            break;
                        case 5:
                            customExpression.Mouth = AvatarMouth.PhoneticDth;
                            break;
                        case 6:
                            customExpression.Mouth = AvatarMouth.PhoneticO;
                            break;
                    }     
                }
                else
                {
                    // Mood is shown only when not talking. Angry is checked after sad, so it wins
                    // for both the mouth and the eyebrows.
                    customExpression.Mouth = AvatarMouth.Neutral;
                    if (isSad)
                    {
                        customExpression.RightEyebrow = AvatarEyebrow.Sorry;
                        customExpression.LeftEyebrow = AvatarEyebrow.Sorry;
                        customExpression.Mouth = AvatarMouth.Sad;
                        isSad = true;
                    }
                    // The left trigger past half travel makes the face sad. The right trigger
                    // below makes it angry.
                    if (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].Triggers.Left > 0.5 && controlling)
                    {
                        customExpression.RightEyebrow = AvatarEyebrow.Sorry;
                        customExpression.LeftEyebrow = AvatarEyebrow.Sorry;
                        customExpression.Mouth = AvatarMouth.Sad;
                        isSad = true;
                    }
                    if (isAngry)
                    {
                        customExpression.Mouth = AvatarMouth.Angry;
                        customExpression.RightEyebrow = AvatarEyebrow.Angry;
                        customExpression.LeftEyebrow = AvatarEyebrow.Angry;
                        isAngry = true;
                    }
                    if (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].Triggers.Right > 0.5 && controlling)
                    {
                        customExpression.Mouth = AvatarMouth.Angry;
                        customExpression.RightEyebrow = AvatarEyebrow.Angry;
                        customExpression.LeftEyebrow = AvatarEyebrow.Angry;
                        isAngry = true;
                    }
                }

                // Only the local owner sends the face flags, so remote copies receive them through
                // UpdateFace.
                if (NetworkGamer != null && NetworkGamer.IsLocal)
                {
                    Main.Live.SendFaceAnimation(lookLeft, lookRight, lookUp, lookDown, isSad, isAngry);
                }
            }
        }

        public byte[] LoadAvatar(string filename)
        {
            string outLine;
            // Fixed 1021-byte buffer. Fewer lines leave the remaining bytes at zero, and more
            // lines throw an index exception.
            byte[] avatarData = new byte[1021];
            if (File.Exists(filename))
            {
                StreamReader file = null;
                try
                {
                    int count = 0;
                    // Expects one decimal number from 0 to 255 per line. Convert.ToByte throws on
                    // text or values out of that range.
                    file = new StreamReader(filename);
                    while ((outLine = file.ReadLine()) != null)
                    {
                        avatarData[count] = Convert.ToByte(outLine);
                        count += 1;
                    }
                    // Returns the buffer after the last line has been read. The finally block
                    // closes the reader on success and on a parse exception.
                    return avatarData;
                }
                finally
                {
                    if (file != null)
                    {
                        file.Close();
                    }
                }
            }
            else
            {
                // A missing file gives null instead of a byte array, so callers must check before
                // passing it to the byte-array LoadAvatar.
                return null;
            }
        }

    }
}
