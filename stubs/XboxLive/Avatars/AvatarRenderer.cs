// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices.AvatarRenderer and AvatarRendererState (the console's avatar renderer, not available here).
// It is always Ready and draws nothing; its skeleton is a plausible one of 71 bones.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarRendererState
    {
        Ready,
    }

    public class AvatarRenderer : IDisposable
    {
        public const int BoneCount = 71;

        /// <summary>
        /// Parent of each bone, -1 for the root; a parent's index is always below its child's.
        /// 0 root; 1 back lower, 2-3 upper legs; 4 back upper; 5-6 lower legs; 7-8 shoulders, 9 neck; 10-11 ankles;
        /// 12-13 elbows; 14 head; 15-16 toes; 17-18 wrists; 19-20 on the head; 21-70 five fingers a hand, five joints each.
        /// </summary>
        static readonly ReadOnlyCollection<int> parentBones = Array.AsReadOnly(new int[]
        {
            -1, 0, 0, 0, 1, 2, 3, 4, 4, 4,
            5, 6, 7, 8, 9, 10, 11, 12, 13, 14,
            14, 17, 18, 17, 18, 17, 18, 17, 18, 17,
            18, 21, 22, 23, 24, 25, 26, 27, 28, 29,
            30, 31, 32, 33, 34, 35, 36, 37, 38, 39,
            40, 41, 42, 43, 44, 45, 46, 47, 48, 49,
            50, 51, 52, 53, 54, 55, 56, 57, 58, 59,
            60,
        });

        public AvatarRenderer(AvatarDescription avatarDescription)
        {
        }

        public AvatarRenderer(AvatarDescription avatarDescription, bool useLoadingEffect)
        {
        }

        public Matrix World { get; set; }

        public Matrix View { get; set; }

        public Matrix Projection { get; set; }

        public Vector3 AmbientLightColor { get; set; }

        public Vector3 LightColor { get; set; }

        public Vector3 LightDirection { get; set; }

        public ReadOnlyCollection<int> ParentBones
        {
            get { return parentBones; }
        }

        public AvatarRendererState State
        {
            get { return AvatarRendererState.Ready; }
        }

        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
        }

        public void Draw(IAvatarAnimation animation)
        {
        }

        public void Dispose()
        {
        }
    }
}
