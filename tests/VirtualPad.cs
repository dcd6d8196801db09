using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace ComedyNight.Tests
{
    /// <summary>
    /// A virtual game controller attached through the SDL library MonoGame loaded, so presses
    /// reach GamePad.GetState (and InputState) the way a real pad's do. Attach it after the game
    /// has started SDL (its constructor) and before its first frame.
    /// </summary>
    public sealed class VirtualPad
    {
        delegate int AttachVirtual(int type, int axes, int buttons, int hats);
        delegate IntPtr Open(int deviceIndex);
        delegate int SetButton(IntPtr joystick, int button, byte value);
        delegate int SetAxis(IntPtr joystick, int axis, short value);
        delegate void Update();

        static readonly IntPtr library = (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary").GetValue(null);

        static T Function<T>(string name)
        {
            return Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(library, name));
        }

        static readonly SetButton setButton = Function<SetButton>("SDL_JoystickSetVirtualButton");
        static readonly SetAxis setAxis = Function<SetAxis>("SDL_JoystickSetVirtualAxis");
        static readonly Update update = Function<Update>("SDL_JoystickUpdate");

        // SDL's game controller order for a virtual pad's buttons and axes.
        static readonly Buttons[] buttonOrder =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start,
            Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight
        };
        public const int LeftX = 0, LeftY = 1, RightX = 2, RightY = 3, LeftTrigger = 4, RightTrigger = 5;

        readonly IntPtr joystick;

        public VirtualPad()
        {
            int index = Function<AttachVirtual>("SDL_JoystickAttachVirtual")(1, 6, 15, 0);
            joystick = Function<Open>("SDL_JoystickOpen")(index);
        }

        public void Set(Buttons button, bool down)
        {
            setButton(joystick, Array.IndexOf(buttonOrder, button), (byte)(down ? 1 : 0));
            update();
        }

        /// <summary>
        /// value in -1..1 for the sticks (up is +1, as XNA reads it) and 0..1 for the triggers.
        /// </summary>
        public void SetAxisValue(int axis, float value)
        {
            if (axis == LeftY || axis == RightY)
                value = -value;
            setAxis(joystick, axis, (short)MathHelper.Clamp(value * 32767f, -32768f, 32767f));
            update();
        }
    }
}
