using System;
using System.Runtime.InteropServices;

namespace BrutalQuest.Tests
{
    /// <summary>
    /// A virtual game controller through SDL, which MonoGame's GamePad sees as a connected pad.
    /// Create it from the game's thread (a step's action).
    /// </summary>
    public sealed class VirtualPad
    {
        private const string Sdl = "libSDL2-2.0.so.0";

        [DllImport(Sdl)] private static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(Sdl)] private static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] private static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(Sdl)] private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        public const int A = 0, B = 1, X = 2, Y = 3, Back = 4, Start = 6, LeftShoulder = 9, RightShoulder = 10, DPadUp = 11, DPadDown = 12, DPadLeft = 13, DPadRight = 14;
        public const int LeftX = 0, LeftY = 1, RightX = 2, RightY = 3, LeftTrigger = 4, RightTrigger = 5;

        private static readonly System.Collections.Generic.List<IntPtr> sm_attached = new System.Collections.Generic.List<IntPtr>();
        private static int sm_used;

        private readonly IntPtr m_joystick;

        /// <summary>
        /// The next pad of this game (player one first), sticks centred and triggers released (SDL's trigger rest is the axis minimum). Pads stay attached for the whole process, so a later game reuses them in the same order, released.
        /// </summary>
        public VirtualPad()
        {
            // A new pad is attached only when every already attached pad is handed out in this
            // game. None is ever detached.
            if (sm_used == sm_attached.Count)
            {
                // Six axes, fifteen buttons and no hats match the loop bounds below and the index
                // constants above. The attach call returns a device index, which is opened at
                // once.
                sm_attached.Add(SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0)));
            }
            m_joystick = sm_attached[sm_used++];
            // A reused pad may still hold a previous game's presses, so every button is released,
            // including the unnamed indices.
            for (int i = 0; i < 15; i++)
            {
                Button(i, false);
            }
            for (int i = 0; i < 6; i++)
            {
                // Relies on the triggers being the last two axes, 4 and 5.
                Axis(i, i < LeftTrigger ? (short)0 : short.MinValue);
            }
        }

        /// <summary>
        /// Starts handing out pads from player one again; a new game calls it.
        /// </summary>
        public static void Reset()
        {
            sm_used = 0;
        }

        public void Button(int button, bool down)
        {
            SDL_JoystickSetVirtualButton(m_joystick, button, (byte)(down ? 1 : 0));
        }

        public void Axis(int axis, short value)
        {
            SDL_JoystickSetVirtualAxis(m_joystick, axis, value);
        }
    }
}
