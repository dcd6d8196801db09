/*
 * Draws and animates one on-screen controller face button: a coloured button sprite over a halo,
 * the letter X, Y, A or B with a shadow, and a text label. While idle, the halo pulses. After
 * Activate, Update runs a 0.3-second fade in which the halo grows and fades, then clears the
 * activation and raises ClickEnd with the activating player's index. LoadContent must run before
 * Draw, and Update must be called each frame for the click to complete.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FENVOLOR.Helpers;
#endregion

namespace FENVOLOR.MessageBoxes
{
    /// <summary>
    /// A custom menu button class.
    /// </summary>
    public class Button
    {
        // Members
        public delegate void FiredEvent(object sender, PlayerIndex playerIndex);
        /// <summary>
        /// Raised without a null test once the activation fade finishes, so a handler must be
        /// attached before Activate.
        /// </summary>
        public event FiredEvent ClickEnd;

        public Color lightColor = Color.White;
        public Vector2 Position;
        public string Text;
        private ButtonType buttonType;
        private Texture2D buttonTexture;
        private SpriteFont font;
        /// <summary>
        /// Label width in pixels at the current Scale; it is set only by Draw, so it stays 0 until
        /// the first Draw.
        /// </summary>
        public int Width;
        public float Scale = 1.0f;
        public Color FontColor = Color.White;
        public Color ButtonFontColor = Color.White;
        public Color color = Color.White;
        public Vector2 ButtonOffset = new Vector2();
        public Vector2 ButtonTextOffset = new Vector2();
        FadeTimer pulse = new FadeTimer();
        FadeTimer fadeOut = new FadeTimer();
        private bool isActivated = false;
        private PlayerIndex playerIndex;

        // Properties
        public bool isActive
        {
            get { return isActivated; }
        }

        // Methods
        public void Reset()
        {
            // Cancels an activation in progress without raising ClickEnd.
            fadeOut.TransitionPosition = 0.0f;
            isActivated = false;
        }

        public void Activate(PlayerIndex? playerIndex)
        {
            if (!isActivated)
            {
                // A null argument makes Value throw; while the button is already active, calls are
                // ignored and the first player is kept.
                this.playerIndex = playerIndex.Value;
                isActivated = true;
            }
        }

        public void Activate()
        {
            if (!isActivated)
            {
                // Uses the shared controlling player, so it throws if none has been set.
                this.playerIndex = GameHelper.ControllingPlayer.Value;
                isActivated = true;
            }
        }

        public enum ButtonType
        {
            X,
            Y,
            A,
            B
        }

        public Button(ButtonType button, string text)
        {
            buttonType = button;
            Text = text;

            // Each type sets a base tint and a lighter halo tint; for example, A gives green over
            // light green.
            switch (buttonType)
            {
                case ButtonType.X:
                    color = Color.Blue;
                    lightColor = Color.LightBlue;
                    break;

                case ButtonType.Y:
                    color = Color.Yellow;
                    lightColor = Color.LightYellow;
                    break;

                case ButtonType.A:
                    color = Color.Green;
                    lightColor = Color.LightGreen;
                    break;

                case ButtonType.B:
                    color = Color.Red;
                    lightColor = Color.PaleVioletRed;
                    break;
            }


        }

        public void LoadContent(ContentManager content, string fontName)
        {
            buttonTexture = content.Load<Texture2D>("Menu/Buttons/Button");
            font = content.Load<SpriteFont>(fontName);
        }

        public void Update(GameTime gameTime)
        {
            pulse.PulseTransition(gameTime, TimeSpan.FromSeconds(1.0f));

            if (isActivated)
                fadeOut.UpdateTransition(gameTime, TimeSpan.FromSeconds(0.3f), true);

            // The flag and position are cleared before ClickEnd fires, so a handler can call
            // Activate again and start a fresh fade.
            if (fadeOut.TransitionPosition == 1.0f)
            {
                isActivated = false;
                fadeOut.TransitionPosition = 0.0f;
                ClickEnd(this, playerIndex);
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, float alpha)
        {
            if (isActivated)
            {
                // The origin is the texture centre, so offsetting Position by half the texture
                // size times the 0.5 draw scale puts the sprite's top-left at Position; with a
                // 64-pixel texture and Scale 1, the centre lands 16 pixels in. The activated halo
                // fades with 1 minus the position while SmoothStep grows it from 1.15 to 3.2,
                // reaching 2.175 at position 0.5.
                spriteBatch.Draw(buttonTexture, Position + new Vector2(buttonTexture.Width / 2, buttonTexture.Height / 2) * 0.5f * Scale + ButtonOffset, new Rectangle(0, 0, buttonTexture.Width, buttonTexture.Height), lightColor * alpha * (1.0f - fadeOut.TransitionPosition),
                    0.0f, new Vector2(buttonTexture.Width / 2, buttonTexture.Height / 2), MathHelper.SmoothStep(1.15f, 3.2f, fadeOut.TransitionPosition) * 0.5f * Scale, SpriteEffects.None, 0.0f);
            }
            else
            {
                // The idle halo's size pulses between 1.15 and 1.25 of the button's size,
                // following the pulse timer.
                spriteBatch.Draw(buttonTexture, Position + new Vector2(buttonTexture.Width / 2, buttonTexture.Height / 2) * 0.5f * Scale + ButtonOffset, new Rectangle(0, 0, buttonTexture.Width, buttonTexture.Height), lightColor * alpha,
                    0.0f, new Vector2(buttonTexture.Width / 2, buttonTexture.Height / 2), MathHelper.SmoothStep(1.15f, 1.25f, pulse.TransitionPosition) * 0.5f * Scale, SpriteEffects.None, 0.0f);
            }

            // The base button is drawn after the halo at the plain 0.5 scale, so it sits on top of
            // it.
            spriteBatch.Draw(buttonTexture, Position + new Vector2(buttonTexture.Width / 2, buttonTexture.Height / 2) * 0.5f * Scale + ButtonOffset, new Rectangle(0, 0, buttonTexture.Width, buttonTexture.Height), color * alpha,
                0.0f, new Vector2(buttonTexture.Width / 2, buttonTexture.Height / 2), 0.5f * Scale, SpriteEffects.None, 0.0f);

            // Each letter is drawn twice, with a black copy one unit right of and below the tinted
            // one, as a shadow.
            switch (buttonType)
            {
                case ButtonType.X:
                    spriteBatch.DrawString(font, "X", Position + (new Vector2(8, -2) + ButtonTextOffset) * Scale, Color.Black * alpha, 0.0f, new Vector2(), Scale, SpriteEffects.None, 0.0f);
                    spriteBatch.DrawString(font, "X", Position + (new Vector2(7, -3) + ButtonTextOffset) * Scale, ButtonFontColor * alpha, 0.0f, new Vector2(), Scale, SpriteEffects.None, 0.0f);
                    break;

                case ButtonType.Y:
                    spriteBatch.DrawString(font, "Y", Position + (new Vector2(8, -2) + ButtonTextOffset) * Scale, Color.Black * alpha, 0.0f, new Vector2(), Scale, SpriteEffects.None, 0.0f);
                    spriteBatch.DrawString(font, "Y", Position + (new Vector2(7, -3) + ButtonTextOffset) * Scale, ButtonFontColor * alpha, 0.0f, new Vector2(), Scale, SpriteEffects.None, 0.0f);
                    break;

                case ButtonType.A:
                    spriteBatch.DrawString(font, "A", Position + (new Vector2(8, -2) + ButtonTextOffset) * Scale, Color.Black * alpha, 0.0f, new Vector2(), Scale, SpriteEffects.None, 0.0f);
                    spriteBatch.DrawString(font, "A", Position + (new Vector2(7, -3) + ButtonTextOffset) * Scale, ButtonFontColor * alpha, 0.0f, new Vector2(), Scale, SpriteEffects.None, 0.0f);
                    break;

                case ButtonType.B:
                    spriteBatch.DrawString(font, "B", Position + (new Vector2(8, -2) + ButtonTextOffset) * Scale, Color.Black * alpha, 0.0f, new Vector2(), Scale, SpriteEffects.None, 0.0f);
                    spriteBatch.DrawString(font, "B", Position + (new Vector2(7, -3) + ButtonTextOffset) * Scale, ButtonFontColor * alpha, 0.0f, new Vector2(), Scale, SpriteEffects.None, 0.0f);
                    break;
            }
            // The label sits 63 units right of and 5 units above Position, both scaled.
            spriteBatch.DrawString(font, Text, Position + new Vector2(63 * Scale, -5 * Scale), FontColor * alpha, 0.0f, new Vector2(), Scale, SpriteEffects.None, 0.0f);

            Width = (int)(font.MeasureString(Text).X * Scale);
        }

    }
}
