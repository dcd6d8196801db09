/*
 * Draws one entry of a vertical text menu centred at x = 640, sliding it into place and fading it
 * in after a delay tied to its index, and drawing it yellow and offset when its index is the
 * selected one. Update advances the fade progress and selection flag each frame, and Draw turns
 * them into position and colour. LoadContent must run before the short Draw overload, which uses
 * the MenuManager it stores.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENVOLOR.Helpers;

namespace Comedy_Night
{
    class Button
    {
        public string Name;
        public bool isSelected;
        public int Index;

        private MenuManager menuManager;

        private float posX;

        public bool FadeIn = true;
        FadeTimer startTime = new FadeTimer();

        FadeTimer highlightTime = new FadeTimer();
        /// <summary>
        /// Seconds of fade progress, clamped to 0 to 0.6; Draw divides it by 0.6 to get a 0 to 1
        /// ratio.
        /// </summary>
        private float elapsedTime;
        private float transitionOffset;


        public Button(string name, int index)
        {
            Name = name;
            Index = index;
        }

        public void LoadContent(Game game, MenuManager menuManager)
        {
            this.menuManager = menuManager;
        }

        public void Update(GameTime gameTime, int selectedIndex)
        {
            // Show button
            if (FadeIn)
            {
                // The duration passed grows by 0.1 s per index, and progress only accumulates once
                // this transition reports 1.
                startTime.UpdateTransition(gameTime, TimeSpan.FromSeconds(Index * 0.1f), true);

                if (startTime.TransitionPosition == 1)
                {
                    elapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                }
            }
            else
            {
                // With FadeIn cleared the progress runs backwards, sliding and fading the entry
                // out again.
                elapsedTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            if (elapsedTime > 0.6f)
            {
                elapsedTime = 0.6f;
            }

            if (elapsedTime < 0)
            {
                elapsedTime = 0;
            }

            if (selectedIndex == Index)
            {
                isSelected = true;
            }
            else
            {
                isSelected = false;
            }

            highlightTime.UpdateTransition(gameTime, TimeSpan.FromSeconds(0.25), isSelected);
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, int posY)
        {
            Draw(gameTime, spriteBatch, menuManager, posY);
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, MenuManager menuManager, float PosY)
        {
            transitionOffset = (float)Math.Pow((elapsedTime / 0.6f), 1);

            posX = 640f;

            //draw button   
            PosY += MathHelper.Lerp(-10 + Index, 0, transitionOffset);

            //makes the selected button have a shadow
            if (isSelected == true)
            {
                // The origin is half the measured text width, centring the text on posX; the
                // selected entry is also shifted 2 pixels right and up.
                spriteBatch.DrawString(menuManager.MenuFont, Name, new Vector2(posX + 2, PosY - 2 + menuManager.MenuFont.LineSpacing * Index),
                Color.Yellow * MathHelper.SmoothStep(0, 1, (elapsedTime / 0.6f)), 0,
                new Vector2(menuManager.MenuFont.MeasureString(Name).X / 2f, 0), 1f, SpriteEffects.None, 0);
            }
            else
            {
                //draw regular buttons
                spriteBatch.DrawString(menuManager.MenuFont, Name, new Vector2(posX, PosY + menuManager.MenuFont.LineSpacing * Index),
                Color.White * MathHelper.SmoothStep(0, 1, transitionOffset), 0,
                new Vector2(menuManager.MenuFont.MeasureString(Name).X / 2f, 0), 1f, SpriteEffects.None, 0);
            }
        }
    }
}
