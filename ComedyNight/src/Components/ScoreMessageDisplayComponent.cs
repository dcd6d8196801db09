using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace Comedy_Night.Components
{
    /// <summary>
    /// Game component for displaying scrolling score notification messages.
    /// </summary>
    public class ScoreMessageDisplayComponent : DrawableGameComponent, ILiveMessageDisplay
    {
        #region Functionality

        // Time constants controlling display of each notification.
        static readonly TimeSpan fadeInTime = TimeSpan.FromSeconds(0.25);
        /// <summary>
        /// A message lives showTime + fadeOutTime = 4.5 s before Update removes it.
        /// </summary>
        static readonly TimeSpan showTime = TimeSpan.FromSeconds(4.0);
        static readonly TimeSpan fadeOutTime = TimeSpan.FromSeconds(0.5);

        // Represents a single active notification message.
        class NotificationMessage
        {
            public string Text;
            public float Position;
            public TimeSpan Age;
            public Color Color;

            public NotificationMessage(string text, float position, Color color)
            {
                this.Text = text;
                this.Position = position;
                this.Age = TimeSpan.Zero;
                this.Color = color;
            }
        }

        // Keep track of all the currently active notification messages.
        List<NotificationMessage> messages = new List<NotificationMessage>();

        // Need to synchronize our update and draw threads, because for ShowMessage, it's likely that we
        // would normally be called from the UI thread, so we could end up with messages being added
        // to our collection concurrently with ourselves doing stuff to that collection in the draw thread.

        object syncObject = new object();

        #endregion

        /// <summary>
        /// Constructs a new notification message display component.
        /// </summary>
        public ScoreMessageDisplayComponent(Game game)
            : base(game)
        {
            // Registers this component as the ILiveMessageDisplay service. A second instance on
            // the same Game would throw, because the type is already registered.
            game.Services.AddService(typeof(ILiveMessageDisplay), this);
        }

        SpriteBatch spriteBatch;
        SpriteFont font;

        /// <summary>
        /// Shows a new message popping up from the bottom of the screen.
        /// </summary>
        public void ShowMessage(string message, params object[] parameters)
        {
            float position;

            if (parameters != null && parameters.Length > 0)
                message = string.Format(message, parameters);

            // A new message starts one row below the last one and slides up in Update as older
            // ones expire.
            lock (syncObject)
            {
                // Work out where to position our new message.
                position = messages.Count;

                // Add it to the message list.
                messages.Add(
                    new NotificationMessage(message, position, Color.White));
            }
        }

        public void ShowMessage(string message, Color color, params object[] parameters)
        {
            float position;

            if (parameters != null && parameters.Length > 0)
                message = string.Format(message, parameters);

            lock (syncObject)
            {
                // Work out where to position our new message.
                position = messages.Count;

                // Add it to the message list.
                messages.Add(
                    new NotificationMessage(message, position, color));
            }
        }

        protected override void LoadContent()
        {
            this.spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Game.Content.Load<SpriteFont>(@"Fonts/ArialBlackMedium");
        }

        /// <summary>
        /// Updates all the notification messages.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            lock (syncObject)
            {
                int i = 0;
                float offset = 0;

                // Update all the existing messages.
                while (i < messages.Count)
                {
                    NotificationMessage m = messages[i];

                    // Slide the message towards its destination position.
                    float deltaPosn = offset - m.Position;
                    // Each message moves toward its slot by twice the frame time's share of the
                    // remaining gap, about 3.3% per frame at 60 fps. Capping the factor at 1 stops
                    // a long frame from overshooting.
                    float moveAmt = (float)gameTime.ElapsedGameTime.TotalSeconds * 2;

                    m.Position += deltaPosn * Math.Min(moveAmt, 1);

                    // Update the age of this message.
                    m.Age += gameTime.ElapsedGameTime;

                    // Remove expired messages from the list.
                    if (m.Age < showTime + fadeOutTime)
                    {
                        i++;

                        // Only messages still within their show time claim a row. Messages that
                        // are fading out let the ones behind them move up over them.
                        if (m.Age < showTime)
                        {
                            // Update the target position of the next message, once this one is mostly visible.
                            offset += 1;
                        }
                    }
                    else
                    {
                        // There is no i++ here, because removal shifts the next message into index
                        // i.
                        messages.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Draws all the notification messages.
        /// </summary>
        public void CustomDraw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Draws into the caller's SpriteBatch, so the caller must already have called Begin.
            // Draw is empty, so this is the only drawing path.
            lock (syncObject)
            {
                if (messages.Count == 0)
                    return;

                Vector2 position = new Vector2(67, 125);

                foreach (NotificationMessage m in messages)
                {
                    // Work out opacity from the message age.
                    float alpha = 1.0f;

                    if (m.Age < fadeInTime)
                    {
                        // Fades in over 0.25 s, so age 0.1 s gives 0.4. Fades out over the last
                        // 0.5 s, so age 4.25 s gives 0.5.
                        alpha = (float)m.Age.TotalSeconds /
                                (float)fadeInTime.TotalSeconds;
                    }
                    else if (m.Age > showTime)
                        alpha = (float)(showTime + fadeOutTime - m.Age).TotalSeconds /
                                (float)fadeOutTime.TotalSeconds;

                    // Draw the notification message.
                    position.X = 135;
                    // Position counts rows, so 1.5 places the text one and a half lines below y =
                    // 105.
                    position.Y = 105 + m.Position * font.LineSpacing;

                    // A black copy goes underneath and the coloured copy is drawn offset by (1, 1)
                    // on top.
                    spriteBatch.DrawString(font, m.Text, position, new Color(0, 0, 0) * alpha);
                    // Rebuilding the colour from R, G and B drops its own alpha, so only the
                    // age-based alpha applies.
                    spriteBatch.DrawString(font, m.Text, position + new Vector2(1, 1), new Color(m.Color.R, m.Color.G, m.Color.B) * alpha);
                }
            }
        }

        #region IDrawable Members

        /// <summary>
        /// Overrides our base DrawableGameComponent's Draw method.
        /// This means that this component will not be drawn in Draw()
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }
        #endregion
    }
}
