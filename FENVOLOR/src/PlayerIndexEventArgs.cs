using System;


namespace FENVOLOR
{

	/// <summary>
	/// Encapsulates which player was responsible for triggering a particular
	/// menu event, so we know which controller it was who selected a menu
	/// entry, or who pressed the cancel button.
	/// </summary>
	public class PlayerIndexEventArgs : EventArgs
	{
        /// <summary>
        /// The index is fixed at construction and read-only afterward.
        /// </summary>
        public PlayerIndexEventArgs(Microsoft.Xna.Framework.PlayerIndex playerIndex)
		{
			this.playerIndex = playerIndex;
		}

		/// <summary>
		/// Gets the index of the player who triggered this event. If the menu control
		/// is driven by simultaneous input from more than one gamepad, this will be
		/// PlayerIndex.One, otherwise it indicates which player provided the input.
		/// </summary>
        public Microsoft.Xna.Framework.PlayerIndex PlayerIndex
		{
			get { return playerIndex; }
		}

        Microsoft.Xna.Framework.PlayerIndex playerIndex;
	}
}
