// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.IAvatarAnimation (the console's avatar renderer, not available here).
using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public interface IAvatarAnimation
    {
        /// <summary>
        /// One transform per bone, AvatarRenderer.BoneCount of them.
        /// </summary>
        ReadOnlyCollection<Matrix> BoneTransforms { get; }

        AvatarExpression Expression { get; }

        TimeSpan CurrentPosition { get; set; }

        TimeSpan Length { get; }

        void Update(TimeSpan elapsedAnimationTime, bool loop);
    }
}
