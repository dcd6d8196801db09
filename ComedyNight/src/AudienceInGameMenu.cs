/*
 * Shows a fading bottom bar of audience buttons during gameplay. A and X presses, drawn as the
 * laugh and boo buttons, go to Click subscribers, and Y toggles crowd chat through Main.Live.
 * Update drives two FadeTimers: fadeIn sets the opacity, and hideWindow is a five-second countdown
 * that hides the bar. Draw uses fadeIn's position as the alpha for every sprite. LoadContent must
 * run before Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENVOLOR.Globals;
using FENVOLOR.Helpers;

namespace Comedy_Night
{
    class AudienceInGameMenu
    {
        #region Fields
        Texture2D white;
        Texture2D laugh, boo, enableChat, disableChat;
        /// <summary>
        /// Opacity ramp shared by every sprite in Draw; it rises while isVisible is true and falls
        /// back otherwise.
        /// </summary>
        FadeTimer fadeIn = new FadeTimer();

        public bool isVisible = false;
        public bool isChatEnabled = true;
        public bool isEnabled = false;

        /// <summary>
        /// Top-left anchor for the button sprites; Draw adds fixed offsets, so the unpressed laugh
        /// button lands at (288, 580).
        /// </summary>
        Vector2 Position = new Vector2(0, 580);
        /// <summary>
        /// Time the bar stays shown; each Y press resets it to 0, and reaching 1 hides the bar.
        /// </summary>
        FadeTimer hideWindow = new FadeTimer();

        /// <summary>
        /// Receives the pressed button, A or X, so subscribers can tell laugh from boo.
        /// </summary>
        public delegate void FiredEvent(object sender, Buttons button);
        public event FiredEvent Click;
        #endregion

        public void LoadContent(ContentManager content)
        {
            white = content.Load<Texture2D>("Menu/White");
            laugh = content.Load<Texture2D>("Menu/Buttons/Laugh");
            boo = content.Load<Texture2D>("Menu/Buttons/Boo");
            enableChat = content.Load<Texture2D>("Menu/Buttons/EnableAudienceChat");
            disableChat = content.Load<Texture2D>("Menu/Buttons/DisableAudienceChat");
        }

        public void Update(GameTime gameTime)
        {
            if (isVisible)
            {
                // Fades in over two seconds while the five-second hide countdown runs alongside.
                fadeIn.UpdateTransition(gameTime, TimeSpan.FromSeconds(2), isVisible);
                hideWindow.UpdateTransition(gameTime, TimeSpan.FromSeconds(5), true);
                // Hides only when the countdown reports exactly 1; after that the else branch
                // fades out over three seconds.
                if (hideWindow.TransitionPosition == 1)
                {
                    isVisible = false;
                }
            }
            else
            {
                fadeIn.UpdateTransition(gameTime, TimeSpan.FromSeconds(3), isVisible);
            }

            // Presses are read only when enabled and in gameplay, so the bar ignores input
            // elsewhere.
            if (isEnabled && Main.gameState == Main.GameState.gameplay)
            {
                // Y reveals the bar and restarts the countdown, so the new chat state stays shown
                // for a full five seconds.
                if (InputState.IsNewButtonPress(Buttons.Y, GameHelper.ControllingPlayer))
                {
                    isVisible = true;
                    hideWindow.TransitionPosition = 0;
                    // Flips chat and passes the new state straight to the crowd microphones.
                    isChatEnabled = !isChatEnabled;
                    Main.Live.TurnCrowdMicsOn(isChatEnabled);
                }
                if (InputState.IsNewButtonPress(Buttons.X, GameHelper.ControllingPlayer))
                {
                    // A and X raise Click without showing the bar; only Y makes it visible.
                    Click(this, Buttons.X);
                }
                if (InputState.IsNewButtonPress(Buttons.A, GameHelper.ControllingPlayer))
                {
                    Click(this, Buttons.A);
                }
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Half-transparent black strip across the 1280-pixel width behind the buttons, also
            // faded by fadeIn.
            spriteBatch.Draw(white, new Rectangle(0, 560, 1280, 160), Color.Black * 0.55f * fadeIn.TransitionPosition);
            // Held buttons draw 5 pixels lower as press feedback; ControllingPlayer must have a
            // value here or .Value throws.
            if (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].Buttons.A == ButtonState.Pressed)
            {
                spriteBatch.Draw(laugh, Position + new Vector2(288, 5), Color.White * fadeIn.TransitionPosition);
            }
            else
            {
                spriteBatch.Draw(laugh, Position + new Vector2(288, 0), Color.White * fadeIn.TransitionPosition);
            }

            if (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].Buttons.X == ButtonState.Pressed)
            {
                spriteBatch.Draw(boo, Position + new Vector2(455, 5), Color.White * fadeIn.TransitionPosition);
            }
            else
            {
                spriteBatch.Draw(boo, Position + new Vector2(455, 0), Color.White * fadeIn.TransitionPosition);
            }
            if (InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer.Value].Buttons.Y == ButtonState.Pressed)
            {
                // Shows the action Y would take: the disable icon while chat is on, enable while
                // off; holding Y moves it from 3 to 8 pixels down.
                if (isChatEnabled)
                {
                    spriteBatch.Draw(disableChat, Position + new Vector2(840, 8), Color.White * fadeIn.TransitionPosition);
                }
                else
                {
                    spriteBatch.Draw(enableChat, Position + new Vector2(840, 8), Color.White * fadeIn.TransitionPosition);
                }
            }
            else
            {
                if (isChatEnabled)
                {
                    spriteBatch.Draw(disableChat, Position + new Vector2(840, 3), Color.White * fadeIn.TransitionPosition);
                }
                else
                {
                    spriteBatch.Draw(enableChat, Position + new Vector2(840, 3), Color.White * fadeIn.TransitionPosition);
                }
            }
        }
    }
}
