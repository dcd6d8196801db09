using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FENVOLOR.Globals
{
    /// <summary>
    /// The pads and keyboards of four players, read once a frame.
    /// </summary>
    public static class InputState
    {
        const int MaxInputs = 4;

        public static GamePadState[] CurrentGamePadStates = new GamePadState[MaxInputs];
        public static GamePadState[] LastGamePadStates = new GamePadState[MaxInputs];
        public static KeyboardState[] CurrentKeyboardStates = new KeyboardState[MaxInputs];

        /// <summary>
        /// The current states become the last ones, then the devices are read.
        /// </summary>
        public static void Update()
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                LastGamePadStates[i] = CurrentGamePadStates[i];
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);
                CurrentKeyboardStates[i] = Keyboard.GetState();
            }
        }

        /// <summary>
        /// A button down this update and up the last, for one player or (null) any.
        /// </summary>
        public static bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewButtonPress(button, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// As above, and tells which player pressed it.
        /// </summary>
        public static bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                playerIndex = controllingPlayer.Value;
                int i = (int)playerIndex;

                return CurrentGamePadStates[i].IsButtonDown(button) && LastGamePadStates[i].IsButtonUp(button);
            }

            for (int i = 0; i < MaxInputs; i++)
            {
                if (IsNewButtonPress(button, (PlayerIndex)i, out playerIndex))
                    return true;
            }

            playerIndex = PlayerIndex.One;
            return false;
        }
    }
}
