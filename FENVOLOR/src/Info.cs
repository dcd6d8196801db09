using System;

using Microsoft.Xna.Framework;

namespace FENVOLOR
{
    /// <summary>
    /// The game's log, written to the console.
    /// </summary>
    public static class Info
    {
        public static void Write(string message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// The colour is the on-screen log's; the console shows the text only.
        /// </summary>
        public static void Write(string message, Color color)
        {
            Console.WriteLine(message);
        }

        public static void WriteError(string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
