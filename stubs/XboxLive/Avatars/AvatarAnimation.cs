// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.AvatarAnimation and AvatarAnimationPreset (the console's built-in avatar animations, not available here).
// A preset holds every bone at identity with a neutral face; only its time moves.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The presets the game names or casts to (values 0 to 5 are its idles).
    /// </summary>
    public enum AvatarAnimationPreset
    {
        Stand0 = 0,
        Stand1,
        Stand2,
        Stand3,
        Stand4,
        Stand5,
        MaleIdleShiftWeight,
        Wave,
    }

    public class AvatarAnimation : IAvatarAnimation
    {
        static readonly TimeSpan presetLength = TimeSpan.FromSeconds(4);

        static readonly ReadOnlyCollection<Matrix> identityBones =
            Enumerable.Repeat(Matrix.Identity, AvatarRenderer.BoneCount).ToList().AsReadOnly();

        TimeSpan currentPosition;

        public AvatarAnimation(AvatarAnimationPreset animationPreset)
        {
        }

        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return identityBones; }
        }

        public AvatarExpression Expression
        {
            get { return new AvatarExpression(); }
        }

        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set { currentPosition = value; }
        }

        public TimeSpan Length
        {
            get { return presetLength; }
        }

        /// <summary>
        /// Moves time on; at Length it wraps round when looping and stops there otherwise.
        /// </summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            currentPosition += elapsedAnimationTime;
            if (currentPosition >= presetLength)
            {
                if (loop)
                    currentPosition = TimeSpan.FromTicks(currentPosition.Ticks % presetLength.Ticks);
                else
                    currentPosition = presetLength;
            }
        }
    }
}
