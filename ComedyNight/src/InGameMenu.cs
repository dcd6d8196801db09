/*
 * Draws a paused overlay that lists the remote gamers of the live network session in up to 11 rows
 * and lets the controlling player move a highlight over them. LoadContent must run before the
 * first Update or Draw, and both do nothing unless isPaused is true. Draw works out which gamer
 * sits on the highlighted row and stores it in isPlayerSelected and selectedGamer. Update reads
 * those values on the next A press, so the action follows the list as last drawn: a gamer row
 * raises Clicked with that gamer, and an empty row opens the game invite guide.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using FENVOLOR.Globals;
using FENVOLOR.Helpers;
using Microsoft.Xna.Framework.Audio;
using Comedy_Night.Live;
#endregion

namespace Comedy_Night
{
    /// <summary>
    /// Displays the onscreen popup menu listing the players in the session.
    /// </summary>
    internal class InGameMenu
    {
        #region Events

        /// <summary>
        /// Subscribers receive the highlighted row index, the gamer drawn on that row and the
        /// button that fired. Update invokes Clicked directly, so a handler is expected to be
        /// attached before A is pressed on a gamer row.
        /// </summary>
        public delegate void FiredEvent(object sender, int index, NetworkGamer networkGamer, Buttons button);
        public event FiredEvent Clicked;

        #endregion

        #region Fields

        private SpriteFont fontHeader;
        private SpriteFont font;
        private Texture2D texture;
        /// <summary>
        /// Top-left corner of the panel, set in LoadContent.
        /// </summary>
        private Vector2 Position;
        /// <summary>
        /// Panel width and height in pixels; the highlight bar uses the same width.
        /// </summary>
        private Vector2 size = new Vector2(360, 520);

        private SoundEffect sfxWoosh;
        private SoundEffect sfxSelect;

        /// <summary>
        /// Voice-chat state icons, drawn at the right edge of each gamer row.
        /// </summary>
        private Texture2D chatAble;
        private Texture2D chatMute;
        private Texture2D talking;

        /// <summary>
        /// Button prompts shown at the bottom of the panel, chosen by whether the highlighted row
        /// holds a gamer.
        /// </summary>
        private Texture2D viewGamerCard;
        private Texture2D sendInvite;


        /// <summary>
        /// Highlighted row, from 0 to 10; Update wraps it at both ends.
        /// </summary>
        public int selectedIndex;
        public bool isChanged;
        /// <summary>
        /// Number of rows that gamers filled during the last Draw.
        /// </summary>
        int userCount = 0;

        /// <summary>
        /// Shows the menu and turns on its input handling; B clears it.
        /// </summary>
        public bool isPaused = false;
        bool isPlayerSelected = false;

        /// <summary>
        /// Gamer on the highlighted row as of the last Draw. It keeps its old value when the row is
        /// empty, so read it only while isPlayerSelected is true.
        /// </summary>
        NetworkGamer selectedGamer;
        #endregion

        #region Update and Draw

        /// <summary>
        /// Closes the menu and moves the highlight to the top row.
        /// </summary>
        public void Reset()
        {
            selectedIndex = 0;
            isPaused = false;
        }

        public void LoadContent(ContentManager content)
        {
            // Centres the 360 by 520 panel on the point (640, 360), which puts the corner at (460,
            // 100).
            Position = new Vector2(640 - size.X / 2, 360 - size.Y / 2);
            texture = content.Load<Texture2D>("Menu/White");
            font = content.Load<SpriteFont>("Fonts/MenuFontMedium");
            fontHeader = content.Load<SpriteFont>("Fonts/MenuFont");

            sfxWoosh = content.Load<SoundEffect>("SFX/swoosh");
            sfxSelect = content.Load<SoundEffect>("SFX/Back");

            chatAble = content.Load<Texture2D>("Menu/chat_able");
            chatMute = content.Load<Texture2D>("Menu/chat_mute");
            talking = content.Load<Texture2D>("Menu/chat_talking");

            viewGamerCard = content.Load<Texture2D>("Menu/Buttons/ViewGamerCard");
            sendInvite = content.Load<Texture2D>("Menu/Buttons/SendInvite");
        }

        /// <summary>
        /// Update the Menu
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (!isPaused)
                return;


            if (Main.MessageBoxManager.isMessageDisplayed)
                return;

            // ControllingPlayer is nullable, and Value throws when no controlling player is set.
            // The result indexes InputState's gamepad arrays.
            var player = GameHelper.ControllingPlayer.Value;

            if (!Main.MessageBoxManager.isMessageDisplayed)
            {
                // B closes the menu, but the rest of this frame's input is still processed.
                if (InputState.IsNewButtonPress(Buttons.B, GameHelper.ControllingPlayer.Value))
                {
                    isPaused = false;
                }

            }

            // Stick navigation fires only on the frame a stick crosses 0.35 after both sticks were
            // below it. Holding a stick therefore moves one row, not one row per frame.
            if (InputState.CurrentGamePadStates[(int)player].ThumbSticks.Right.Y > 0.35f ||
                InputState.CurrentGamePadStates[(int)player].ThumbSticks.Left.Y > 0.35f)
            {
                if ((InputState.LastGamePadStates[(int)player].ThumbSticks.Right.Y < 0.35f &&
                    InputState.LastGamePadStates[(int)player].ThumbSticks.Left.Y < 0.35f))
                {

                    this.selectedIndex--;
                    // Upward moves play the swoosh at full volume with the pitch raised by 0.5;
                    // downward moves use the default pitch.
                    sfxWoosh.Play(1.0f, 0.5f, 0f);
                }
            }

            if (InputState.CurrentGamePadStates[(int)player].ThumbSticks.Right.Y < -0.35f ||
                InputState.CurrentGamePadStates[(int)player].ThumbSticks.Left.Y < -0.35f)
            {

                if ((InputState.LastGamePadStates[(int)player].ThumbSticks.Right.Y > -0.35f &&
                    InputState.LastGamePadStates[(int)player].ThumbSticks.Left.Y > -0.35f))
                {

                    // Update our selection.
                    this.selectedIndex++;
                    sfxWoosh.Play();
                }
            }


            if (InputState.IsNewButtonPress(Buttons.DPadDown, player))
            {

                // Update our selection.
                this.selectedIndex++;
                sfxWoosh.Play();
            }

            if (InputState.IsNewButtonPress(Buttons.DPadUp, player))
            {

                // Update our selection.
                this.selectedIndex--;
                sfxWoosh.Play(1.0f, 0.5f, 0f);
            }

            // Wraps around the 11 rows that Draw lays out: moving up from 0 goes to 10, and moving
            // down from 10 goes to 0.
            if (this.selectedIndex < 0)
                this.selectedIndex = 10;

            if (this.selectedIndex > 10)
                this.selectedIndex = 0;


            if (InputState.IsNewButtonPress(Buttons.A, player))
            {
                // isPlayerSelected and selectedGamer come from the previous Draw.
                if (isPlayerSelected)
                    Clicked(this, selectedIndex, selectedGamer, Buttons.A);
                else
                    try
                    {
                        // Opens the invite guide only when no guide is already visible. Any
                        // exception from the guide call is caught and ignored.
                        if (!Guide.IsVisible)
                            Guide.ShowGameInvite(GameHelper.ControllingPlayer.Value, null);
                    }
                    catch
                    {
                    }
            }

            InputState.IsNewButtonPress(Buttons.B, player);
        }


        /// <summary>
        /// Draw the Menu
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (!isPaused)
                return;

            // Black panel at 80% opacity.
            spriteBatch.Draw(texture, new Rectangle((int)Position.X, (int)Position.Y, (int)size.X, (int)size.Y), Color.Black * 0.8f);
            spriteBatch.DrawString(fontHeader, "Players", this.Position + new Vector2(size.X / 2 - fontHeader.MeasureString("Players").X / 2, 20), Color.White);

            // Highlight bar: row i starts 86 + 35i pixels below the panel top and is 32 pixels
            // high, so row 3 starts at 191. A red layer is drawn over a black one.
            spriteBatch.Draw(texture, new Rectangle((int)Position.X, (int)Position.Y + 86 + selectedIndex * 35, (int)size.X, 32), Color.Black * 0.7f);
            spriteBatch.Draw(texture, new Rectangle((int)Position.X, (int)Position.Y + 86 + selectedIndex * 35, (int)size.X, 32), new Color(255, 0, 0) * 0.7f);

            // The row counter and selection flag are rebuilt from scratch on every frame.
            userCount = 0;

            isPlayerSelected = false;

            foreach (NetworkGamer gamer in Main.Live.NetworkSession.RemoteGamers)
            {
                LivePlayer livePlayer = gamer.Tag as LivePlayer;

                // Gamers with a PlayerId above 2 are listed plainly, and the rest are tagged "(on
                // stage)". Both branches draw the same voice icons.
                if (livePlayer.PlayerId > 2)
                {
                    spriteBatch.DrawString(font, gamer.Gamertag, this.Position + new Vector2(25, 85 + (userCount * 35)), Color.White);

                    // The muted icon takes priority over the voice-able icon, and the talking icon
                    // is drawn on top of either. All icons are sized by chatAble's dimensions.
                    if (gamer.IsMutedByLocalUser)
                        spriteBatch.Draw(chatMute, new Rectangle((int)Position.X + 320, (int)Position.Y + 88 + (userCount * 35), chatAble.Width, chatAble.Height), new Rectangle(0, 0, chatAble.Width, chatAble.Height), Color.White);
                    else if (gamer.HasVoice)
                        spriteBatch.Draw(chatAble, new Rectangle((int)Position.X + 320, (int)Position.Y + 88 + (userCount * 35), chatAble.Width, chatAble.Height), new Rectangle(0, 0, chatAble.Width, chatAble.Height), Color.White);

                    if (gamer.IsTalking)
                        spriteBatch.Draw(talking, new Rectangle((int)Position.X + 320, (int)Position.Y + 88 + (userCount * 35), chatAble.Width, chatAble.Height), new Rectangle(0, 0, chatAble.Width, chatAble.Height), Color.White);
                }
                else
                {
                    spriteBatch.DrawString(font, gamer.Gamertag + " (on stage)", this.Position + new Vector2(25, 85 + (userCount * 35)), Color.White);

                    if (gamer.IsMutedByLocalUser)
                        spriteBatch.Draw(chatMute, new Rectangle((int)Position.X + 320, (int)Position.Y + 88 + (userCount * 35), chatAble.Width, chatAble.Height), new Rectangle(0, 0, chatAble.Width, chatAble.Height), Color.White);
                    else if (gamer.HasVoice)
                        spriteBatch.Draw(chatAble, new Rectangle((int)Position.X + 320, (int)Position.Y + 88 + (userCount * 35), chatAble.Width, chatAble.Height), new Rectangle(0, 0, chatAble.Width, chatAble.Height), Color.White);

                    if (gamer.IsTalking)
                        spriteBatch.Draw(talking, new Rectangle((int)Position.X + 320, (int)Position.Y + 88 + (userCount * 35), chatAble.Width, chatAble.Height), new Rectangle(0, 0, chatAble.Width, chatAble.Height), Color.White);
                }

                // The gamer on the highlighted row becomes the target of the next A press.
                if (userCount == selectedIndex)
                {
                    isPlayerSelected = true;
                    this.selectedGamer = gamer;
                }

                userCount++;
            }


            // Rows after the last gamer, up to 11, show a faded EMPTY placeholder.
            if (userCount < 11)
            {
                for (int i = userCount; i < 11; i++)
                {
                    spriteBatch.DrawString(font, "EMPTY", this.Position + new Vector2(25, 85 + (i * 35)), Color.White * 0.5f);
                }

            }


            // The prompt depends on whether the highlighted row holds a gamer.
            if (isPlayerSelected)
                spriteBatch.Draw(viewGamerCard, this.Position + new Vector2(80, 480), Color.White);
            else
                spriteBatch.Draw(sendInvite, this.Position + new Vector2(145, 480), Color.White);
        }

        #endregion
    }

}
