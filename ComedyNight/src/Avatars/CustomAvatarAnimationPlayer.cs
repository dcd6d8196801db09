using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// Plays keyframed avatar animation data. Each bone holds the transform of its latest keyframe
    /// at or before CurrentPosition (identity before its first one), and the face is the latest
    /// expression keyframe (neutral before the first).
    /// </summary>
    public class CustomAvatarAnimationPlayer : IAvatarAnimation
    {
        TimeSpan length;
        TimeSpan currentPosition;

        // Both lists are sorted by time, so playing forward only walks ahead from the last index.
        List<Keyframe> keyframes;
        List<AvatarExpressionKeyFrame> expressionKeyframes;
        int currentKeyframe;
        int currentExpressionKeyframe;

        Matrix[] boneTransforms = new Matrix[AvatarRenderer.BoneCount];
        ReadOnlyCollection<Matrix> boneTransformsCollection;
        AvatarExpression expression;

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, IList<Keyframe> keyframes, IList<AvatarExpressionKeyFrame> expressionKeyframes)
        {
            // The name only labels the data; playing does not need it.
            this.length = length;
            // OrderBy is stable, so keyframes sharing a time keep their order.
            this.keyframes = keyframes.OrderBy(k => k.Time).ToList();
            this.expressionKeyframes = expressionKeyframes.OrderBy(k => k.Time).ToList();
            boneTransformsCollection = new ReadOnlyCollection<Matrix>(boneTransforms);

            Rewind();
            ApplyKeyframes();
        }

        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return boneTransformsCollection; }
        }

        public AvatarExpression Expression
        {
            get { return expression; }
        }

        public TimeSpan Length
        {
            get { return length; }
        }

        /// <summary>
        /// Setting it poses the avatar for that time; going back starts again from the beginning.
        /// </summary>
        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set
            {
                if (value < currentPosition)
                    Rewind();
                currentPosition = value;
                ApplyKeyframes();
            }
        }

        /// <summary>
        /// Moves on by the elapsed time. Without loop it stops exactly on Length, which the
        /// avatars test for; with loop it wraps round to the start.
        /// </summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan time = currentPosition + elapsedAnimationTime;
            if (time >= length)
            {
                if (loop && length > TimeSpan.Zero)
                    time = new TimeSpan(time.Ticks % length.Ticks);
                else
                    time = length;
            }
            CurrentPosition = time;
        }

        void Rewind()
        {
            for (int i = 0; i < boneTransforms.Length; i++)
                boneTransforms[i] = Matrix.Identity;
            expression = new AvatarExpression();
            currentKeyframe = 0;
            currentExpressionKeyframe = 0;
        }

        void ApplyKeyframes()
        {
            while (currentKeyframe < keyframes.Count && keyframes[currentKeyframe].Time <= currentPosition)
            {
                boneTransforms[keyframes[currentKeyframe].Bone] = keyframes[currentKeyframe].Transform;
                currentKeyframe++;
            }
            while (currentExpressionKeyframe < expressionKeyframes.Count && expressionKeyframes[currentExpressionKeyframe].Time <= currentPosition)
            {
                expression = expressionKeyframes[currentExpressionKeyframe].Expression;
                currentExpressionKeyframe++;
            }
        }
    }
}
