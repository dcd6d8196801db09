/*
 * Shows a rocking "press start" prompt and picks the controlling player from whichever gamepad
 * presses Start first. Once GameHelper.ControllingPlayer has a value, Update only advances the
 * pulse. The chosen player must pass profile checks in order: signed in, signed in to Live, and,
 * outside trial mode, allowed online sessions and not blocked from communication. A failed check
 * queues a message box for that player and clears ControllingPlayer so Start can be pressed again.
 * Success loads the gamer's avatar, switches to the menu state and raises Start.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using FENVOLOR.Helpers;

namespace Comedy_Night
{
    class StartMenu
    {
        public delegate void FiredEvent(object sender, PlayerIndex playerIndex);
        /// <summary>
        /// Start is raised without a null check, so a handler must be attached before any player
        /// can pass the checks.
        /// </summary>
        public event FiredEvent Start;

        SpriteFont start;

        FadeTimer pulse = new FadeTimer();

        public void LoadContent(Game game)
        {
            start = game.Content.Load<SpriteFont>("Fonts/Start");
        }

        /// <summary>
        /// The pulse advances every frame with a 0.7-second timespan, even after a player has been
        /// chosen.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // calculate pulse
            pulse.PulseTransition(gameTime, TimeSpan.FromSeconds(0.7f));

            // get input from any player
            if (GameHelper.ControllingPlayer.HasValue)
                return;

            PlayerIndex playerIndex;
            // Passing null checks every pad and reports through playerIndex which one pressed
            // Start. Presses are ignored while a message box is shown.
            if (FENVOLOR.Globals.InputState.IsNewButtonPress(Buttons.Start, null, out playerIndex) && !Main.MessageBoxManager.isMessageDisplayed)
            {
                GameHelper.ControllingPlayer = playerIndex;

                // The press check is repeated here. The profile checks run only if this call again
                // reports a new Start press, and the player it returns replaces the one stored
                // above.
                if (FENVOLOR.Globals.InputState.IsNewButtonPress(Buttons.Start, null, out playerIndex))
                {
                    GameHelper.ControllingPlayer = playerIndex;

                    if (Gamer.SignedInGamers[GameHelper.ControllingPlayer.Value] == null)
                    {
                        Main.MessageBoxManager.AddMessageBox(new FENVOLOR.MessageBoxes.MessageBox("Gold Live", "A Gold Live profile is required to play this game", FENVOLOR.MessageBoxes.MessageBoxButtons.OK, new Color(78, 146, 224), (PlayerIndex)GameHelper.ControllingPlayer));
                        GameHelper.ControllingPlayer = null;
                    }
                    else if (!Gamer.SignedInGamers[GameHelper.ControllingPlayer.Value].IsSignedInToLive)
                    {
                        Main.MessageBoxManager.AddMessageBox(new FENVOLOR.MessageBoxes.MessageBox("Sign into Live", "You need to be signed in to Xbox LIVE to play this game", FENVOLOR.MessageBoxes.MessageBoxButtons.OK, new Color(78, 146, 224), (PlayerIndex)GameHelper.ControllingPlayer));
                        GameHelper.ControllingPlayer = null;
                    }
                    else if (!Guide.IsTrialMode)
                    {
                        // The privilege checks apply only outside trial mode. In trial mode, the
                        // else branch below starts the game without them.
                        if (!Gamer.SignedInGamers[GameHelper.ControllingPlayer.Value].Privileges.AllowOnlineSessions)
                        {
                            Main.MessageBoxManager.AddMessageBox(new FENVOLOR.MessageBoxes.MessageBox("Online Privileges", "The Signed-In Gamer does not have Online Privileges to host or join online sessions. \n\rPlease Sign-In with a GOLD Gamer account.", FENVOLOR.MessageBoxes.MessageBoxButtons.OK, new Color(78, 146, 224), (PlayerIndex)GameHelper.ControllingPlayer));
                            GameHelper.ControllingPlayer = null;
                        }
                        else if (Gamer.SignedInGamers[GameHelper.ControllingPlayer.Value].Privileges.AllowCommunication == GamerPrivilegeSetting.Blocked)
                        {
                            Main.MessageBoxManager.AddMessageBox(new FENVOLOR.MessageBoxes.MessageBox("Allow Communication", "The Signed-In Gamer Communication privilages are blocked, you cannot play the game without talking.", FENVOLOR.MessageBoxes.MessageBoxButtons.OK, new Color(78, 146, 224), (PlayerIndex)GameHelper.ControllingPlayer));
                            GameHelper.ControllingPlayer = null;
                        }
                        else
                        {
                            // set the avatar
                            Main.myAvatar.GetGamersAvatar(Gamer.SignedInGamers[(int)GameHelper.ControllingPlayer]);

                            // start the game
                            Main.gameState = Main.GameState.menu;
                            Start((object)this, (PlayerIndex)GameHelper.ControllingPlayer);
                        }
                    }
                    else
                    {
                        // set the avatar
                        Main.myAvatar.GetGamersAvatar(Gamer.SignedInGamers[(int)GameHelper.ControllingPlayer]);

                        // start the game
                        Main.gameState = Main.GameState.menu;
                        Start((object)this, (PlayerIndex)GameHelper.ControllingPlayer);
                    }
                }
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Rotation eases between -0.05 and 0.05 radians as the pulse's TransitionPosition
            // moves. Setting the origin at the text's center makes the prompt rock about its
            // middle at (640, 465).
            spriteBatch.DrawString(start, "press start", new Vector2(640f, 465f), Color.White,
                MathHelper.SmoothStep(-0.05f, 0.05f, pulse.TransitionPosition), new Vector2(start.MeasureString("press start").X / 2f, start.LineSpacing / 2), 1f, SpriteEffects.None, 0);
        }
    }
}
