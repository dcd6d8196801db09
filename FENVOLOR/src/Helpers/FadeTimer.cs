using System;

using Microsoft.Xna.Framework;

namespace FENVOLOR.Helpers
{
    /// <summary>
    /// A 0..1 transition position moved by elapsed game time; it always stops exactly on 0 or 1.
    /// </summary>
    public class FadeTimer
    {
        public float TransitionPosition { get; set; }

        // +1 while a pulse rises, -1 while it falls.
        int pulseDirection = 1;

        /// <summary>
        /// Moves towards 1 when on, towards 0 when off, over the given time.
        /// </summary>
        public void UpdateTransition(GameTime gameTime, TimeSpan time, bool on)
        {
            UpdateTransition(gameTime, time, on ? 1 : -1);
        }

        /// <summary>
        /// Moves by elapsed / time in the direction (+1 or -1); a zero time jumps to the end.
        /// </summary>
        public void UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float delta = 1.0f;

            if (time > TimeSpan.Zero)
                delta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            TransitionPosition = MathHelper.Clamp(TransitionPosition + delta * direction, 0.0f, 1.0f);
        }

        /// <summary>
        /// Swings back and forth between 0 and 1, taking the given time each way.
        /// </summary>
        public void PulseTransition(GameTime gameTime, TimeSpan time)
        {
            UpdateTransition(gameTime, time, pulseDirection);

            if (TransitionPosition == 1.0f)
                pulseDirection = -1;
            else if (TransitionPosition == 0.0f)
                pulseDirection = 1;
        }
    }
}
