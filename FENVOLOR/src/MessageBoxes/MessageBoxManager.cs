using System.Collections.Generic;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FENVOLOR.Globals;

namespace FENVOLOR.MessageBoxes
{
    /// <summary>
    /// Shows queued message boxes one at a time over the screen; A on the "OK" button closes the
    /// box shown and the next one shows.
    /// </summary>
    public class MessageBoxManager
    {
        List<MessageBox> messageBoxes = new List<MessageBox>();
        Button okButton = new Button(Button.ButtonType.A, "OK");
        Texture2D white;
        SpriteFont font;
        const int BoxWidth = 640;
        const int Margin = 30;

        public bool isMessageDisplayed
        {
            get { return messageBoxes.Count > 0; }
        }

        public MessageBoxManager()
        {
            okButton.ClickEnd += new Button.FiredEvent(okButton_ClickEnd);
        }

        public void AddMessageBox(MessageBox messageBox)
        {
            messageBoxes.Add(messageBox);
        }

        public void LoadContent(Game game)
        {
            white = game.Content.Load<Texture2D>("Menu/White");
            font = game.Content.Load<SpriteFont>("Fonts/MessageBox");
            okButton.LoadContent(game.Content, "Fonts/MessageBox");
        }

        public void Update(GameTime gameTime)
        {
            if (!isMessageDisplayed)
                return;

            // Player null on the box lets any pad close it.
            PlayerIndex playerIndex;
            if (InputState.IsNewButtonPress(Buttons.A, messageBoxes[0].Player, out playerIndex))
                okButton.Activate(playerIndex);

            okButton.Update(gameTime);
        }

        // The box closes once the button's press burst has played.
        void okButton_ClickEnd(object sender, PlayerIndex playerIndex)
        {
            messageBoxes.RemoveAt(0);
        }

        /// <summary>
        /// Draws inside the caller's SpriteBatch Begin/End.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (!isMessageDisplayed)
                return;

            MessageBox messageBox = messageBoxes[0];
            Rectangle screen = Helpers.Globals.ScreenSize;
            string text = WrapText(messageBox.Text, BoxWidth - Margin * 2);
            int textHeight = (int)font.MeasureString(text).Y;

            // Title, text and button rows, with a margin around and between them.
            Rectangle box = new Rectangle(0, 0, BoxWidth, Margin * 4 + font.LineSpacing * 2 + textHeight);
            box.X = screen.X + (screen.Width - box.Width) / 2;
            box.Y = screen.Y + (screen.Height - box.Height) / 2;

            spriteBatch.Draw(white, screen, Color.Black * 0.6f);
            spriteBatch.Draw(white, box, messageBox.Color);

            Vector2 position = new Vector2(box.X + Margin, box.Y + Margin);
            spriteBatch.DrawString(font, messageBox.Title, position, Color.White);
            position.Y += font.LineSpacing + Margin;
            spriteBatch.DrawString(font, text, position, Color.White);

            okButton.Position = new Vector2(box.X + Margin, box.Bottom - Margin - font.LineSpacing);
            okButton.Draw(gameTime, spriteBatch, 1.0f);
        }

        // Breaks the text into lines no wider than width, keeping its own line breaks.
        string WrapText(string text, float width)
        {
            StringBuilder wrapped = new StringBuilder();

            foreach (string paragraph in text.Replace("\r", "").Split('\n'))
            {
                string line = "";

                foreach (string word in paragraph.Split(' '))
                {
                    if (line.Length > 0 && font.MeasureString(line + " " + word).X > width)
                    {
                        wrapped.Append(line).Append('\n');
                        line = word;
                    }
                    else
                        line = line.Length > 0 ? line + " " + word : word;
                }

                wrapped.Append(line).Append('\n');
            }

            return wrapped.ToString().TrimEnd('\n');
        }
    }
}
