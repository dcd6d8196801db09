using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENVOLOR.Helpers
{
    /// <summary>
    /// A texture drawn at a scale that pulses between min and max.
    /// </summary>
    public class Pulse
    {
        Texture2D texture;
        TimeSpan time;
        float min;
        float max;
        FadeTimer pulse = new FadeTimer();

        public Pulse(Game game, string texture, TimeSpan time, float min, float max)
        {
            this.texture = game.Content.Load<Texture2D>(texture);
            this.time = time;
            this.min = min;
            this.max = max;
        }

        public void Update(GameTime gameTime)
        {
            pulse.PulseTransition(gameTime, time);
        }

        /// <summary>
        /// Draws the texture centred on position.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 position, Color color)
        {
            spriteBatch.Draw(texture, position, null, color, 0.0f, new Vector2(texture.Width / 2, texture.Height / 2),
                MathHelper.SmoothStep(min, max, pulse.TransitionPosition), SpriteEffects.None, 0.0f);
        }
    }
}
