/*
 * Shows the session menu: a message line plus Join, Create and Refresh buttons that fade in while
 * isEnabled is set and fade out otherwise. Update turns isEnabled into a fade timer between 0 and
 * 1.2 seconds. Only while enabled and with no message box open, Update maps the controlling
 * player's A, Y and X presses to the buttons, and Draw turns the same timer into an alpha. The
 * button handlers clear isEnabled, and the Join and Create handlers also call Main.Live, so the
 * menu hides itself once an action is taken. LoadContent must run before Update or Draw, and
 * GameHelper.ControllingPlayer must hold a value while the menu is enabled.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using FENVOLOR.MessageBoxes;
using FENVOLOR.Helpers;
using FENVOLOR.Globals;
using Microsoft.Xna.Framework.Content;

namespace Comedy_Night
{
    class AvailableSessionMenu
    {
        Texture2D white;
        SpriteFont font;
        public FENVOLOR.MessageBoxes.Button createSession = new FENVOLOR.MessageBoxes.Button(FENVOLOR.MessageBoxes.Button.ButtonType.Y, "Create Session");
        FENVOLOR.MessageBoxes.Button joinSession = new FENVOLOR.MessageBoxes.Button(FENVOLOR.MessageBoxes.Button.ButtonType.A, "Join Session");
        FENVOLOR.MessageBoxes.Button refreshSession = new FENVOLOR.MessageBoxes.Button(FENVOLOR.MessageBoxes.Button.ButtonType.X, "Refresh Session");
        /// <summary>
        /// Seconds of fade built up, kept within 0 to 1.2 by Update; Draw divides by 1.2, so the
        /// alpha reaches full strength after 1.2 seconds enabled.
        /// </summary>
        float elapsedAlphaTime = 0;
        bool fadeIn;
        /// <summary>
        /// Set from outside to show the menu; cleared here by every button handler and by the X
        /// branch of Update.
        /// </summary>
        public bool isEnabled;
        /// <summary>
        /// Text set from outside and drawn above the buttons with the same fade alpha.
        /// </summary>
        public string Message;

        public void LoadContent(Microsoft.Xna.Framework.Game game)
        {
            white = game.Content.Load<Texture2D>("Menu/White");
            font = game.Content.Load<SpriteFont>("Fonts/SessionList");
            createSession.LoadContent(game.Content, "Fonts/MessageBox");
            createSession.FontColor = Color.White;
            createSession.ButtonFontColor = Color.Black;
            createSession.lightColor = Color.White;
            createSession.ButtonOffset = new Vector2(0, 2);

            joinSession.LoadContent(game.Content, "Fonts/MessageBox");
            joinSession.FontColor = Color.White;
            joinSession.ButtonFontColor = Color.White;
            joinSession.lightColor = Color.White;
            joinSession.ButtonOffset = new Vector2(0, 2);

            refreshSession.LoadContent(game.Content, "Fonts/MessageBox");
            refreshSession.FontColor = Color.White;
            refreshSession.ButtonFontColor = Color.White;
            refreshSession.lightColor = Color.White;
            refreshSession.ButtonOffset = new Vector2(0, 2);

            // Handlers are attached here with +=, so calling LoadContent twice attaches each one
            // twice.
            createSession.ClickEnd += new FENVOLOR.MessageBoxes.Button.FiredEvent(createSession_ClickEnd);
            joinSession.ClickEnd += new FENVOLOR.MessageBoxes.Button.FiredEvent(joinSession_ClickEnd);
            refreshSession.ClickEnd += new FENVOLOR.MessageBoxes.Button.FiredEvent(refreshSession_ClickEnd);
        }

        void refreshSession_ClickEnd(object sender, Microsoft.Xna.Framework.PlayerIndex playerIndex)
        {
            // Only hides the menu; the search itself is started from the X branch of Update.
            isEnabled = false;
        }

        void joinSession_ClickEnd(object sender, Microsoft.Xna.Framework.PlayerIndex playerIndex)
        {
            isEnabled = false;
            // Always joins the first listed session, so AvailableSessions must hold at least one
            // entry when this runs.
            Main.Live.JoinSession(Main.Live.AvailableSessions[0]);
        }

        void createSession_ClickEnd(object sender, Microsoft.Xna.Framework.PlayerIndex playerIndex)
        {
            isEnabled = false;
            Main.Live.CreateSession();
        }

        public void Update(GameTime gameTime)
        {
            // Fade direction follows isEnabled every frame, so clearing it from a handler starts
            // the fade-out on the next Update.
            if (isEnabled)
                fadeIn = true;
            else
                fadeIn = false;

            if (fadeIn)
                elapsedAlphaTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            else
                elapsedAlphaTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Clamping keeps the fade within 0 to 1.2: at 60 fps the timer takes about 72 frames
            // to climb from 0 to 1.2 and then stays there.
            if (elapsedAlphaTime > 1.2f)
                elapsedAlphaTime = 1.2f;

            if (elapsedAlphaTime < 0)
                elapsedAlphaTime = 0;

            // Buttons are updated even while faded out, so their own state keeps advancing.
            createSession.Update(gameTime);
            joinSession.Update(gameTime);
            refreshSession.Update(gameTime);

            if (fadeIn)
            {
                // An open message box blocks all menu input, including the trial-mode notice
                // raised below.
                if (Main.MessageBoxManager.isMessageDisplayed)
                    return;

                if (!Main.MessageBoxManager.isMessageDisplayed)
                    if (InputState.IsNewButtonPress(Buttons.A, GameHelper.ControllingPlayer.Value))
                        joinSession.Activate(GameHelper.ControllingPlayer.Value);

                if (!Main.MessageBoxManager.isMessageDisplayed)
                {
                    if (InputState.IsNewButtonPress(Buttons.Y, GameHelper.ControllingPlayer.Value))
                    {
                        // Trial players get an explanatory message box instead of creating a
                        // session.
                        if (!Guide.IsTrialMode)
                        {
                            createSession.Activate(GameHelper.ControllingPlayer.Value);
                        }
                        else
                        {
                             Main.MessageBoxManager.AddMessageBox(new FENVOLOR.MessageBoxes.MessageBox("Trial Mode", "You can only create new sessions in the full version",
                                MessageBoxButtons.OK, new Color(78, 146, 224)));
                        }
                    }
                }

                // Refreshing is only taken outside trial mode; Draw hides the Refresh button under
                // the same condition.
                if (!Guide.IsTrialMode)
                {
                    if (!Main.MessageBoxManager.isMessageDisplayed)
                    {
                        if (InputState.IsNewButtonPress(Buttons.X, GameHelper.ControllingPlayer.Value))
                        {
                            if (!Guide.IsTrialMode)
                            {
                                refreshSession.Activate(GameHelper.ControllingPlayer.Value);
                                // The menu hides and the search starts right here, not in the
                                // refresh button's ClickEnd handler.
                                isEnabled = false;
                                Main.Live.SearchForSession();
                            }
                            else
                            {
                                Main.MessageBoxManager.AddMessageBox(new FENVOLOR.MessageBoxes.MessageBox("Trial Mode", "You can only search for LIVE sessions in the full version",
                                   MessageBoxButtons.OK, new Color(78, 146, 224)));
                            }
                        }
                    }
                }
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // SmoothStep eases the linear timer: at 0.6 s the ratio 0.5 stays 0.5, while at 0.3 s
            // the ratio 0.25 becomes about 0.156.
            spriteBatch.DrawString(font, Message, new Vector2(200, 580), Color.White * MathHelper.SmoothStep(0, 1f, elapsedAlphaTime / 1.2f));

            // Scale and position are reassigned every frame, placing Join, Create and Refresh left
            // to right at x 200, 400 and 600 on row 630.
            createSession.Scale = 0.5f;
            createSession.Position = new Vector2(400, 630);
            createSession.Draw(gameTime, spriteBatch, MathHelper.SmoothStep(0, 1f, elapsedAlphaTime / 1.2f));

            joinSession.Scale = 0.5f;
            joinSession.Position = new Vector2(200, 630);
            joinSession.Draw(gameTime, spriteBatch, MathHelper.SmoothStep(0, 1f, elapsedAlphaTime / 1.2f));

            if (!Guide.IsTrialMode)
            {
                refreshSession.Scale = 0.5f;
                refreshSession.Position = new Vector2(600, 630);
                refreshSession.Draw(gameTime, spriteBatch, MathHelper.SmoothStep(0, 1f, elapsedAlphaTime / 1.2f));
            }
        }
    }
}
