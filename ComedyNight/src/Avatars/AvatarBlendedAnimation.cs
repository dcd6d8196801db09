using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Comedy_Night.Avatars
{
    /// <summary>
    /// Plays one animation at a time. Play moves over from the pose shown at that moment to the
    /// new animation within BlendTime, so changes of animation do not jump.
    /// </summary>
    public class AvatarBlendedAnimation : IAvatarAnimation
    {
        static readonly TimeSpan BlendTime = TimeSpan.FromSeconds(0.25);

        IAvatarAnimation animation;

        // The pose at the moment Play was called, and how far the blend away from it has gone.
        Matrix[] blendFrom = new Matrix[AvatarRenderer.BoneCount];
        TimeSpan blendPosition = BlendTime;

        Matrix[] blendedTransforms = new Matrix[AvatarRenderer.BoneCount];
        ReadOnlyCollection<Matrix> blendedTransformsCollection;

        public AvatarBlendedAnimation(IAvatarAnimation animation)
        {
            this.animation = animation;
            blendedTransformsCollection = new ReadOnlyCollection<Matrix>(blendedTransforms);
        }

        /// <summary>
        /// While blending, the mix of the old pose and the animation's; afterwards the
        /// animation's own transforms.
        /// </summary>
        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get
            {
                if (blendPosition < BlendTime)
                    return blendedTransformsCollection;
                return animation.BoneTransforms;
            }
        }

        /// <summary>
        /// Faces cannot be mixed, so the new animation's face shows at once.
        /// </summary>
        public AvatarExpression Expression
        {
            get { return animation.Expression; }
        }

        public TimeSpan CurrentPosition
        {
            get { return animation.CurrentPosition; }
            set { animation.CurrentPosition = value; }
        }

        public TimeSpan Length
        {
            get { return animation.Length; }
        }

        /// <summary>
        /// Starts the animation from its beginning, blending into it from the pose shown now.
        /// </summary>
        public void Play(IAvatarAnimation newAnimation)
        {
            BoneTransforms.CopyTo(blendFrom, 0);
            blendPosition = TimeSpan.Zero;

            animation = newAnimation;
            animation.CurrentPosition = TimeSpan.Zero;
            Blend();
        }

        /// <summary>
        /// Advances the animation being played, and the blend while one is running.
        /// </summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            animation.Update(elapsedAnimationTime, loop);

            if (blendPosition < BlendTime)
            {
                blendPosition += elapsedAnimationTime;
                if (blendPosition < BlendTime)
                    Blend();
            }
        }

        /// <summary>
        /// Mixes each bone's scale, rotation and translation separately, so rotations stay rigid.
        /// </summary>
        void Blend()
        {
            float amount = (float)(blendPosition.TotalSeconds / BlendTime.TotalSeconds);
            ReadOnlyCollection<Matrix> target = animation.BoneTransforms;

            for (int i = 0; i < blendedTransforms.Length; i++)
            {
                Vector3 fromScale, toScale, fromTranslation, toTranslation;
                Quaternion fromRotation, toRotation;
                blendFrom[i].Decompose(out fromScale, out fromRotation, out fromTranslation);
                target[i].Decompose(out toScale, out toRotation, out toTranslation);

                blendedTransforms[i] = Matrix.CreateScale(Vector3.Lerp(fromScale, toScale, amount))
                    * Matrix.CreateFromQuaternion(Quaternion.Slerp(fromRotation, toRotation, amount))
                    * Matrix.CreateTranslation(Vector3.Lerp(fromTranslation, toTranslation, amount));
            }
        }
    }
}
