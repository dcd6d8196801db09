/*
 * Contract for a drawable, updateable component that shows formatted messages, optionally colored.
 */
using Microsoft.Xna.Framework;

namespace Comedy_Night.Components
{
    public interface ILiveMessageDisplay : IDrawable, IUpdateable
    {
        void ShowMessage(string message, params object[] parameters);
        void ShowMessage(string message, Color color, params object[] parameters);
    }
}
