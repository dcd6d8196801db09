/*
 * Updates and draws a list of menus in list order and keeps a shared fade value. LoadContent loads
 * the white texture and the menu font that buttons reach through this manager. Update runs each
 * menu, then sets the fade direction for the next frame from whether any menu is enabled.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace Comedy_Night
{
    class MenuManager
    {
        #region Declarations

        public List<Menu> Menus = new List<Menu>();

        Texture2D white;
        public SpriteFont MenuFont;

        #endregion

        #region Loading

        public void LoadContent(Game game)
        {
            white = game.Content.Load<Texture2D>("Menu/White");
            MenuFont = game.Content.Load<SpriteFont>("Fonts/Floraless30");
        }

        #endregion

        #region Updating

        bool fadeIn = true;
        float fadeTime = 0.25f;
        float elapsedAlphaTime;

        int maxWidth = 640;

        public void Update(GameTime gameTime)
        {
            // update the transition for fading in and out of the menu
            if (fadeIn)
                elapsedAlphaTime += (float)gameTime.ElapsedGameTime.TotalSeconds * 0.2f;
            else
                elapsedAlphaTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (elapsedAlphaTime > fadeTime)
                elapsedAlphaTime = fadeTime;

            if (elapsedAlphaTime < 0)
                elapsedAlphaTime = 0;

            // update the menus
            var enabledMenus = 0;
            foreach (Menu menu in Menus)
            {
                menu.Update(gameTime);
                
                if (menu.isEnabled)
                    enabledMenus++;
            }

            if (enabledMenus > 0)
                fadeIn = true;
            else
                fadeIn = false;
        }

        #endregion

        #region Drawing

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // draw the menus
            foreach (Menu menu in Menus)
            {
                menu.Draw(gameTime, spriteBatch);

                // Later menus in the list draw on top, and maxWidth ends up as the MaxWidth of the
                // last enabled menu in the list.
                if (menu.isEnabled)
                    maxWidth = menu.MaxWidth;
            }
        }

        #endregion

    }
}
