/*
 * Runs a carousel of six game cards, each paired with the QR code at the same index, with
 * selectedIndex choosing which pair Draw shows. Update reads the controlling player's A, X and B
 * presses, wraps the index at both ends, plays a swoosh, and keeps the two pulsing arrow sprites
 * animating. LoadContent must run first, and both arrays must stay in the same order.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENVOLOR.Globals;
using FENVOLOR.Helpers;

namespace Comedy_Night
{
    class GamesMenu
    {
        #region Fields
        /// <summary>
        /// Card images; their order must match qrCodes since both are read with the same
        /// selectedIndex.
        /// </summary>
        Texture2D[] games = new Texture2D[6];
        Texture2D[] qrCodes = new Texture2D[6];
        Texture2D white;
        int selectedIndex = 0;
        Pulse next;
        Pulse previous;
        SoundEffect sfxSwoosh;
        #endregion

        public void LoadContent(Game game)
        {
            white = game.Content.Load<Texture2D>("Menu/White");
            next = new Pulse(game, "Menu/Games/Next", TimeSpan.FromSeconds(2), 0.95f, 1f);
            previous = new Pulse(game, "Menu/Games/Previous", TimeSpan.FromSeconds(2), 0.95f, 1f);
            sfxSwoosh = game.Content.Load<SoundEffect>("SFX/swoosh");
            games[0] = game.Content.Load<Texture2D>("Menu/Games/myFishtank");
            games[1] = game.Content.Load<Texture2D>("Menu/Games/Fireplace");
            games[2] = game.Content.Load<Texture2D>("Menu/Games/myChristmas");
            games[3] = game.Content.Load<Texture2D>("Menu/Games/Onslaught 2");
            games[4] = game.Content.Load<Texture2D>("Menu/Games/AvatarDeathmatch");
            games[5] = game.Content.Load<Texture2D>("Menu/Games/PelraTra");

            qrCodes[0] = game.Content.Load<Texture2D>("QRCodes/myFishtank");
            qrCodes[1] = game.Content.Load<Texture2D>("QRCodes/Fireplace");
            qrCodes[2] = game.Content.Load<Texture2D>("QRCodes/myChristmas");
            qrCodes[3] = game.Content.Load<Texture2D>("QRCodes/Onslaught 2");
            qrCodes[4] = game.Content.Load<Texture2D>("QRCodes/AvatarDeathmatch");
            qrCodes[5] = game.Content.Load<Texture2D>("QRCodes/PelraTraStudio");
		}

        public void Update(GameTime gameTime)
        {
            // B plays the swoosh and sets Main.Fade.FadeToBlack to false.
            if (InputState.IsNewButtonPress(Buttons.B, GameHelper.ControllingPlayer))
            {
                sfxSwoosh.Play();
                Main.Fade.FadeToBlack = false;
            }
            if (InputState.IsNewButtonPress(Buttons.A, GameHelper.ControllingPlayer))
            {
                // A steps forward, wrapping from 5 back to 0 because the limit is games.Length -
                // 1.
                selectedIndex++;
                if (selectedIndex > (games.Length - 1))
                {
                    selectedIndex = 0;
                }
                sfxSwoosh.Play();
            }
            if (InputState.IsNewButtonPress(Buttons.X, GameHelper.ControllingPlayer))
            {
                // X steps back, wrapping from 0 to 5, and plays the swoosh at full volume with
                // pitch raised by 0.2 and centered pan.
                selectedIndex--;
                if (selectedIndex < 0)
                {
                    selectedIndex = (games.Length - 1);
                }
                sfxSwoosh.Play(1f, 0.2f, 0f);
            }
            // The arrows keep pulsing every frame regardless of input.
            next.Update(gameTime);
            previous.Update(gameTime);
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, float alpha)
        {
            // Backdrop centered on (700, 360) and 30 pixels taller than the card; a 400x300 card
            // puts it at (500, 210) with size 400x330.
            spriteBatch.Draw(white, new Rectangle((700 - (games[selectedIndex].Width/2)), 360 - (games[selectedIndex].Height / 2), games[selectedIndex].Width, games[selectedIndex].Height + 30), new Color(81, 150, 255) * 0.8f * alpha);
            spriteBatch.Draw(games[selectedIndex], new Vector2((700 - (games[selectedIndex].Width / 2)), 360 - (games[selectedIndex].Height / 2)), Color.White * alpha);
            // QR code at (100, 123) scaled to 80 percent; the source rectangle covers the whole
            // texture.
            spriteBatch.Draw(qrCodes[selectedIndex], new Vector2(100, 123), new Rectangle(0, 0, qrCodes[selectedIndex].Width, qrCodes[selectedIndex].Height), Color.White * alpha, 0f, new Vector2(0, 0), 0.8f, SpriteEffects.None, 0f);
            // The alpha argument fades every element together.
            next.Draw(gameTime, spriteBatch, new Vector2(980, 600), Color.White * alpha);
            previous.Draw(gameTime, spriteBatch, new Vector2(430, 600), Color.White * alpha);
        }
    }
}
