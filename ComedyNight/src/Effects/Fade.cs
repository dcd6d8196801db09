/*
 * Draws a full-screen black overlay whose opacity follows a FadeTimer, used to fade the screen and
 * to switch scenes behind full black. FadeTo sets the target and direction, Update steps the timer
 * and changes the scene once the screen is fully dark, and Draw turns the timer position into
 * overlay alpha.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENVOLOR;
using FENVOLOR.Helpers;

namespace Comedy_Night.Effects 
{
    /// <summary>
    /// Media dissolves to black and then either reappears or moves on to a new image/video.
    /// </summary>
    public class Fade
    {
        public FadeTimer fadeIn = new FadeTimer();
        public float FadeTime = 1.5f;

        private Texture2D black;

        private float fadeTarget = 1f;

        public bool hasFadedIn = false;

        public bool FadeToBlack = false;

        public delegate void FiredEvent(Main.GameState gameState);
        public event FiredEvent HasFaded;

        public bool FadeToNewScene;
        public Main.GameState nextScene;

        public Fade()
        {
        }

        public void LoadContent(Game game)
        {
            // The white texture is tinted with Color.Black in Draw, giving a solid black overlay.
            black = game.Content.Load<Texture2D>("Menu/White");

        }
        public void FadeTo(Main.GameState gameState, float fadeTime)
        {
            fadeTarget = 1f;
            nextScene = gameState;
            FadeToNewScene = true;
            // Resetting the position to 1 makes the overlay start clear, so the scene change
            // follows a full fade to black.
            fadeIn.TransitionPosition = 1;
            FadeTime = fadeTime;
            FadeToBlack = true;

        }

        /// <summary>
        /// Darkens only up to fadeTarget, e.g. 0.5 leaves the screen half dark at position 0.
        /// </summary>
        public void FadeTo(float fadeTarget, float fadeTime)
        {
            this.fadeTarget = fadeTarget;
            FadeTime = fadeTime;
            FadeToBlack = true;
        }

        public void Update(GameTime gameTime)
        {
            // Checked before this frame's timer step, so the switch happens on the update after
            // the screen turns dark; clearing FadeToBlack then runs the timer back towards 1,
            // fading the new scene in.
            if (FadeToNewScene && fadeIn.TransitionPosition == 0)
            {
                FadeToBlack = false;
                Main.gameState = nextScene;
                FadeToNewScene = false;
                HasFaded(nextScene);
            }

            if (FadeToBlack)
            {
                fadeIn.UpdateTransition(gameTime, TimeSpan.FromSeconds(FadeTime), -1);
            }
            else
            {
                fadeIn.UpdateTransition(gameTime, TimeSpan.FromSeconds(FadeTime), 1);
            }

            if (!FadeToBlack)
            {
                if (fadeIn.TransitionPosition == 1)
                {
                    fadeTarget = 1;
                    hasFadedIn = true;
                }
                else
                {
                    hasFadedIn = false;
                }
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Position 1 gives alpha 0 and position 0 gives fadeTarget; with fadeTarget 1 and
            // position 0.25, alpha is 0.75.
            float alpha = MathHelper.Lerp(fadeTarget, 0f, fadeIn.TransitionPosition);

            if (alpha > 0)
            {
                spriteBatch.Draw(black, new Rectangle(0, 0, Globals.ScreenSize.Width, Globals.ScreenSize.Height),
                    Color.Black * alpha);
            }
        }
    }
}
