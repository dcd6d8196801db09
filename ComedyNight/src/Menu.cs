/*
 * Holds a vertical list of buttons that one controlling gamepad steps through and confirms.
 * LoadContent must run before Update or Draw, since it loads the navigation sound and stores the
 * MenuManager the buttons are drawn with. Each frame, Update reads input only while the menu is
 * visible and enabled and no message box is shown. It wraps SelectedIndex around the button list
 * and hands that index to every button. A press of A raises Click with the index and player.
 * isVisible gates updating and drawing, while isEnabled gates input and sets each button's fade
 * direction.
 */
using System.Collections.Generic;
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
    class Menu
    {
        #region Declarations

        public int MaxWidth = 450;
        public List<Button> Buttons = new List<Button>();

        MenuManager menuManager;
        SoundEffect sfxSwoosh;

        public float Scale = 1.0f;
        public bool isVisible = false;
        public bool isEnabled = false;
        public int PositionY = 380;

        public int SelectedIndex = 0;

        /// <summary>
        /// Handlers receive the menu, the already wrapped index of the chosen button and the
        /// controlling player.
        /// </summary>
        public delegate void FiredEvent(object sender, int SelectedIndex, PlayerIndex playerIndex);
        public event FiredEvent Click;

        #endregion

        #region Loading

        public virtual void LoadContent(Game game, MenuManager menuManager)
        {
            sfxSwoosh = game.Content.Load<SoundEffect>("SFX/Menu");
            this.menuManager = menuManager;

            foreach (Button button in Buttons)
                button.LoadContent(game, menuManager);
        }

        #endregion

        #region Updating

        public virtual void UpdateInput(GameTime gameTime)
        {
            // if the menu isn't enabled, we shouldn't listen for input
            if (!isEnabled)
                return;

            // scroll up
            if (FENVOLOR.Globals.InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].ThumbSticks.Right.Y > 0.35f | FENVOLOR.Globals.InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].ThumbSticks.Left.Y > 0.35f)
            {
                // A step up happens only on the frame a stick crosses above 0.35 while both sticks
                // were below it the frame before, so holding a stick moves the selection one step
                // rather than one per frame.
                if (FENVOLOR.Globals.InputState.LastGamePadStates[(int)GameHelper.ControllingPlayer].ThumbSticks.Right.Y < 0.35f)
                {
                    if (FENVOLOR.Globals.InputState.LastGamePadStates[(int)GameHelper.ControllingPlayer].ThumbSticks.Left.Y < 0.35f)
                    {
                        SelectedIndex -= 1;
                        sfxSwoosh.Play(0.5f, 0f, 0f);
                    }
                }
            }
            // scroll down
            if (FENVOLOR.Globals.InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].ThumbSticks.Right.Y < -0.35f | FENVOLOR.Globals.InputState.CurrentGamePadStates[(int)GameHelper.ControllingPlayer].ThumbSticks.Left.Y < -0.35f)
            {
                // This mirrors the upward check, using the -0.35 threshold to step down.
                if (FENVOLOR.Globals.InputState.LastGamePadStates[(int)GameHelper.ControllingPlayer].ThumbSticks.Right.Y > -0.35f)
                {
                    if (FENVOLOR.Globals.InputState.LastGamePadStates[(int)GameHelper.ControllingPlayer].ThumbSticks.Left.Y > -0.35f)
                    {
                        SelectedIndex += 1;
                        sfxSwoosh.Play(0.5f, 0f, 0f);
                    }
                }
            }

            if (FENVOLOR.Globals.InputState.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.DPadDown, GameHelper.ControllingPlayer))
            {
                SelectedIndex += 1;
                sfxSwoosh.Play(0.5f, 0f, 0f);
            }
            if (FENVOLOR.Globals.InputState.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.DPadUp, GameHelper.ControllingPlayer))
            {
                SelectedIndex -= 1;
                sfxSwoosh.Play(0.5f, 0f, 0f);
            }

            // Wraps the index around the ends: with three buttons, -1 becomes 2 and 3 becomes 0.
            // With no buttons, -1 stays -1, since it is not greater than Count - 1.
            if (SelectedIndex < 0)
                SelectedIndex = Buttons.Count - 1;
            if (SelectedIndex > Buttons.Count - 1)
                SelectedIndex = 0;

            if (FENVOLOR.Globals.InputState.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.A, GameHelper.ControllingPlayer))
            {
                // Click is raised without a null check, so a handler must be attached before A can
                // be pressed. The index passed here has already been wrapped into range.
                Click(this, SelectedIndex, (PlayerIndex)GameHelper.ControllingPlayer);
                FENVOLOR.Globals.InputState.Update();
                sfxSwoosh.Play();
            }
        }

        public virtual void Update(GameTime gameTime)
        {
            // if the menu isn't visible, we just ignore it
            if (!isVisible)
                return;

            // listen for input
            if (!Main.MessageBoxManager.isMessageDisplayed)
                UpdateInput(gameTime);

            // update the buttons
            foreach (Button button in Buttons)
            {
                // Fade direction follows isEnabled every frame, even while a message box blocks
                // input, because this loop runs regardless of the input check above.
                if (!isEnabled)
                    button.FadeIn = false;
                else
                    button.FadeIn = true;

                button.Update(gameTime, SelectedIndex);
            }
        }

        #endregion

        #region Drawing

        public virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // if the menu isn't visible, we just ignore it
            if (!isVisible)
                return;

            // draw the buttons
            foreach (Button button in Buttons)
                button.Draw(gameTime, spriteBatch, menuManager, PositionY);
        }

        #endregion

    }
}
