using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// An avatar animation read from content: bone keyframes and expression keyframes over Length.
    /// </summary>
    public class CustomAvatarAnimationData
    {
        public string Name { get; set; }
        public TimeSpan Length { get; set; }
        public List<Keyframe> Keyframes { get; set; }
        public List<AvatarExpressionKeyFrame> ExpressionKeyframes { get; set; }
    }

    /// <summary>
    /// One bone's transform, relative to its parent bone, from Time on.
    /// </summary>
    public class Keyframe
    {
        public int Bone { get; set; }
        public TimeSpan Time { get; set; }
        public Matrix Transform { get; set; }
    }

    /// <summary>
    /// The face shown from Time on.
    /// </summary>
    public class AvatarExpressionKeyFrame
    {
        public TimeSpan Time { get; set; }
        public AvatarExpression Expression { get; set; }
    }
}
