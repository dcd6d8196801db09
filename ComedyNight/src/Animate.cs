using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Comedy_Night
{
    /// <summary>
    /// Organizes the main properties of an animation.
    /// </summary>
    public class Animate
    {
        /// <summary>
        /// The amount of time that elapses during the transition animation, in seconds.
        /// </summary>
        public float AnimTime;

        /// <summary>
        /// The animation to be used during a transition.
        /// </summary>
        public AnimCurve AnimCurve;

        /// <summary>
        /// Position where animation starts.
        /// </summary>
        public Vector3 StartPosition;

        /// <summary>
        /// Rotation where animation starts.
        /// </summary>
        public Vector3 StartRotation;

        /// <summary>
        /// Position where animation ends.
        /// </summary>
        public Vector3 EndPosition;

        /// <summary>
        /// Rotation where animation ends.
        /// </summary>
        public Vector3 EndRotation;
        
        public Animate(float animTime, AnimCurve animCurve, Vector3 startPosition, Vector3 startRotation, Vector3 endPosition, Vector3 endRotation)
        {
            AnimTime = animTime;
            AnimCurve = animCurve;
            StartPosition = startPosition;
            EndPosition = endPosition;
            StartRotation = startRotation;
            EndRotation = endRotation;
        }
    }
}
