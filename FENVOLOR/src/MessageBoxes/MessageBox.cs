using Microsoft.Xna.Framework;

namespace FENVOLOR.MessageBoxes
{
    public enum MessageBoxButtons
    {
        OK
    }

    /// <summary>
    /// One message for the MessageBoxManager to show.
    /// </summary>
    public class MessageBox
    {
        public string Title;
        public string Text;
        public MessageBoxButtons Buttons;
        public Color Color;
        /// <summary>
        /// The player whose A closes the box; null lets any player close it.
        /// </summary>
        public PlayerIndex? Player;

        public MessageBox(string title, string text)
            : this(title, text, MessageBoxButtons.OK, new Color(78, 146, 224))
        {
        }

        public MessageBox(string title, string text, MessageBoxButtons buttons, Color color)
        {
            Title = title;
            Text = text;
            Buttons = buttons;
            Color = color;
        }

        public MessageBox(string title, string text, MessageBoxButtons buttons, Color color, PlayerIndex playerIndex)
            : this(title, text, buttons, color)
        {
            Player = playerIndex;
        }
    }
}
