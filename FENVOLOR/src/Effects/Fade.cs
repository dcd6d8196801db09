/*
 * Draws a full-screen black overlay whose opacity follows a FadeTimer position, to fade scenes out
 * and back in. FadeTo sets the position to 1, where the overlay is clear, and reverses the
 * direction so Update moves it toward 0. On reaching exactly 0, Update raises hasFadedOut with the
 * stored id and turns the direction around, and once the position is back at 1, hasFadedIn becomes
 * true. LoadContent must run before Draw.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

using FENVOLOR.Helpers;

namespace FENVOLOR.Effects
{
    public class Fade
    {
        Texture2D black;
        public bool hasFadedIn = false;
        bool fadeToBlack = false;
        int fadeToId;
        public float FadeTime = 2.5f;

        public delegate void FiredEvent(object sender, int fadeToId);
        public event FiredEvent hasFadedOut;

        FadeTimer fadeIn = new FadeTimer();
        bool FadeToNewScene = false;

        public void LoadContent(Game game)
        {
            black = game.Content.Load<Texture2D>("FENVOLOR/Pixel");
        }

        public void FadeTo(int fadeToId, float fadeTime)
        {
            this.fadeToId = fadeToId;
            FadeToNewScene = true;
            fadeIn.TransitionPosition = 1.0f;
            FadeTime = fadeTime;
            fadeToBlack = true;
        }

        public void Update(GameTime gameTime)
        {

            if (FadeToNewScene)
            {
                if (fadeIn.TransitionPosition == 0.0f)
                {
                    // Raised without a null test, so a handler must be attached before FadeTo is
                    // used.
                    hasFadedOut(this, fadeToId);
                    fadeToBlack = false;
                    FadeToNewScene = false;
                }
            }

            if (fadeToBlack == true)
                fadeIn.UpdateTransition(gameTime, TimeSpan.FromSeconds(FadeTime), -1);
            else
                fadeIn.UpdateTransition(gameTime, TimeSpan.FromSeconds(FadeTime), 1);

            // Only checked outside a fade-out, so hasFadedIn keeps its last value while the screen
            // darkens.
            if (!fadeToBlack)
                if (fadeIn.TransitionPosition == 1.0f)
                {
                    hasFadedIn = true;
                }
                else
                {
                    hasFadedIn = false;
                }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.Begin();

            // Position 1 gives alpha 0 (clear) and 0 gives 255 (opaque black); at 0.5 the lerp is
            // 127.5, truncated to 127.
            spriteBatch.Draw(black, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, (int)(byte)MathHelper.Lerp(255, 0, fadeIn.TransitionPosition)));

            spriteBatch.End();
        }

    }
}
