/*
 * Turns a serialized stream back into a CustomAvatarAnimationData by reading each field in a fixed
 * sequence, with no markers between them, so the writer's layout and this one must match field for
 * field or every later read lands on the wrong bytes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// Reads CustomAvatarAnimationData from an .xnb: name, length in ticks, the bone keyframes
    /// (bone, ticks, matrix) and the expression keyframes (ticks, then eyes, eyebrows and mouth as
    /// int32 in the order LeftEye, RightEye, LeftEyebrow, RightEyebrow, Mouth).
    /// </summary>
    public class CustomAvatarAnimationDataReader : ContentTypeReader<CustomAvatarAnimationData>
    {
        /// <summary>
        /// existingInstance is ignored, so each load builds a new object.
        /// </summary>
        protected override CustomAvatarAnimationData Read(ContentReader input, CustomAvatarAnimationData existingInstance)
        {
            CustomAvatarAnimationData data = new CustomAvatarAnimationData();
            data.Name = input.ReadString();
            // Times are stored as raw ticks, so new TimeSpan(ticks) restores them exactly;
            // 10,000,000 ticks read back as one second.
            data.Length = new TimeSpan(input.ReadInt64());

            // Each list is prefixed by its int32 count, which also sets the list's capacity; a
            // count of zero gives an empty list, not null.
            int count = input.ReadInt32();
            data.Keyframes = new List<Keyframe>(count);
            for (int i = 0; i < count; i++)
            {
                Keyframe keyframe = new Keyframe();
                keyframe.Bone = input.ReadInt32();
                keyframe.Time = new TimeSpan(input.ReadInt64());
                keyframe.Transform = input.ReadMatrix();
                data.Keyframes.Add(keyframe);
            }

            // The expression count follows straight after the last bone keyframe and reuses the
            // same variable.
            count = input.ReadInt32();
            data.ExpressionKeyframes = new List<AvatarExpressionKeyFrame>(count);
            for (int i = 0; i < count; i++)
            {
                AvatarExpressionKeyFrame keyframe = new AvatarExpressionKeyFrame();
                keyframe.Time = new TimeSpan(input.ReadInt64());
                // The five int32 values are cast to their enums in the writer's order, each taken
                // as the member with that number.
                AvatarExpression expression = new AvatarExpression();
                expression.LeftEye = (AvatarEye)input.ReadInt32();
                expression.RightEye = (AvatarEye)input.ReadInt32();
                expression.LeftEyebrow = (AvatarEyebrow)input.ReadInt32();
                expression.RightEyebrow = (AvatarEyebrow)input.ReadInt32();
                expression.Mouth = (AvatarMouth)input.ReadInt32();
                keyframe.Expression = expression;
                data.ExpressionKeyframes.Add(keyframe);
            }
            return data;
        }
    }
}
