using Microsoft.Xna.Framework;

namespace FENVOLOR.Helpers
{
    /// <summary>
    /// Values shared by the whole game.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// The back buffer size; the game sets it at start.
        /// </summary>
        public static Rectangle ScreenSize = new Rectangle(0, 0, 1280, 720);
    }
}
