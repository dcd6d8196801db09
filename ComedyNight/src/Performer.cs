/*
 * Performer has LoadContent, Update and Draw with the same signatures as InGameMenu's, but all
 * three bodies are empty, so calling them has no effect.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Comedy_Night
{
    class Performer
    {
        public void LoadContent(ContentManager content)
        {
        }

        public void Update(GameTime gameTime)
        {
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
        }
    }
}
