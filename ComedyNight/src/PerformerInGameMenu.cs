/*
 * Shows the performer's in-game strip at the bottom of the screen, with a button that toggles the
 * audience's chat. While isEnabled, a new Y press flips isChatEnabled, passes it to
 * Main.Live.TurnCrowdMicsOn, shows the strip and restarts its hide timer. Once that timer
 * completes, the strip is hidden and fades out. Draw scales both the backdrop and the icon by the
 * fade timer's position, and it needs GameHelper.ControllingPlayer to hold a value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENVOLOR.Globals;
using System;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using FENVOLOR.Helpers;

namespace Comedy_Night
{
    class PerformerInGameMenu
    {
        FadeTimer fadeIn = new FadeTimer();
        /// <summary>
        /// Advances while the strip is shown; reaching 1 hides the strip, and each Y press resets
        /// it to 0.
        /// </summary>
        FadeTimer hideWindow = new FadeTimer();
        Texture2D white;
        Texture2D enableChat;
        Texture2D disableChat;
        Vector2 Position = new Vector2(0, 580);
        public bool isVisible;
        public bool isChatEnabled = true;
        public bool isEnabled;

        public void LoadContent(ContentManager content)
        {
            white = content.Load<Texture2D>("Menu/White");
            enableChat = content.Load<Texture2D>("Menu/Buttons/EnableAudienceChat");
            disableChat = content.Load<Texture2D>("Menu/Buttons/DisableAudienceChat");
        }

        public void Update(GameTime gameTime)
        {
            if (isVisible)
            {
                // Fading in takes two seconds; fading out, in the else branch, takes three.
                fadeIn.UpdateTransition(gameTime, TimeSpan.FromSeconds(2), isVisible);
                hideWindow.UpdateTransition(gameTime, TimeSpan.FromSeconds(5), true);

                if (hideWindow.TransitionPosition == 1)
                    isVisible = false;
            }
            else
            {
                fadeIn.UpdateTransition(gameTime, TimeSpan.FromSeconds(3), isVisible);
            }

            if (isEnabled)
            {
                if (InputState.IsNewButtonPress(Buttons.Y, GameHelper.ControllingPlayer.Value))
                {
                    isVisible = true;
                    hideWindow.TransitionPosition = 0;
                    isChatEnabled = !isChatEnabled;
                    Main.Live.TurnCrowdMicsOn(isChatEnabled);
                }
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(white, new Rectangle(0, 560, 1280, 160), Color.Black * 0.55f * fadeIn.TransitionPosition);

            // The icon sits 5 pixels lower while Y is held, and it shows the action the next press
            // will take: Disable while chat is on.
            if (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].Buttons.Y == ButtonState.Pressed)
            {
                if (isChatEnabled)
                    spriteBatch.Draw(disableChat, Position + new Vector2(840, 8), Color.White * fadeIn.TransitionPosition);
                else
                    spriteBatch.Draw(enableChat, Position + new Vector2(840, 8), Color.White * fadeIn.TransitionPosition);
            }
            else
            {
                if (isChatEnabled)
                    spriteBatch.Draw(disableChat, Position + new Vector2(840, 3), Color.White * fadeIn.TransitionPosition);
                else
                    spriteBatch.Draw(enableChat, Position + new Vector2(840, 3), Color.White * fadeIn.TransitionPosition);
            }
        }
    }
}
