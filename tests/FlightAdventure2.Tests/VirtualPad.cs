using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace FlightAdventure2.Tests
{
    /// <summary>
    /// An SDL virtual game controller in the test's own process, seen by MonoGame's GamePad as
    /// pad one, so a test presses buttons the way a player does.
    /// </summary>
    class VirtualPad
    {
        const string Sdl = "SDL2";
        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(Sdl)] static extern int SDL_JoystickDetachVirtual(int index);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int index);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(Sdl)] static extern Guid SDL_JoystickGetDeviceGUID(int index);
        [DllImport(Sdl)] static extern void SDL_JoystickGetGUIDString(Guid guid, byte[] text, int size);
        [DllImport(Sdl)] static extern int SDL_GameControllerAddMapping(string mapping);

        public enum Button { A, B, X, Y, Back, Guide, Start, LeftStick, RightStick, LeftShoulder, RightShoulder, Up, Down, Left, Right }
        public enum Axis { LeftX, LeftY, RightX, RightY, LeftTrigger, RightTrigger }

        static VirtualPad()
        {
            // Bind to the SDL library MonoGame has loaded, not to another copy.
            NativeLibrary.SetDllImportResolver(typeof(VirtualPad).Assembly, (name, assembly, path) =>
            {
                if (name != Sdl)
                    return IntPtr.Zero;
                string loaded = File.ReadAllLines("/proc/self/maps").Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries).Last())
                    .First(p => Path.GetFileName(p).StartsWith("libSDL2"));
                return NativeLibrary.Load(loaded);
            });
        }

        readonly IntPtr joystick;
        readonly int index;

        /// <summary>Attaches the pad; SDL's joystick part must be running (after the game's first Update).</summary>
        public VirtualPad()
        {
            int index = SDL_JoystickAttachVirtual(2, 6, 15, 0);
            byte[] guid = new byte[33];
            SDL_JoystickGetGUIDString(SDL_JoystickGetDeviceGUID(index), guid, 33);
            SDL_JoystickDetachVirtual(index);
            SDL_GameControllerAddMapping(Encoding.ASCII.GetString(guid, 0, 32) + ",Virtual Pad,a:b0,b:b1,x:b2,y:b3,back:b4,guide:b5,start:b6,"
                + "leftstick:b7,rightstick:b8,leftshoulder:b9,rightshoulder:b10,dpup:b11,dpdown:b12,dpleft:b13,dpright:b14,"
                + "leftx:a0,lefty:a1,rightx:a2,righty:a3,lefttrigger:a4,righttrigger:a5,");
            index = SDL_JoystickAttachVirtual(2, 6, 15, 0);
            this.index = index;
            joystick = SDL_JoystickOpen(index);
            Set(Axis.LeftTrigger, short.MinValue);
            Set(Axis.RightTrigger, short.MinValue);
        }

        /// <summary>Unplugs the pad.</summary>
        public void Detach()
        {
            SDL_JoystickDetachVirtual(index);
        }

        public void Set(Button button, bool down)
        {
            SDL_JoystickSetVirtualButton(joystick, (int)button, (byte)(down ? 1 : 0));
        }

        /// <summary>Sticks from -32768 to 32767 (Y points down); triggers rest at -32768.</summary>
        public void Set(Axis axis, short value)
        {
            SDL_JoystickSetVirtualAxis(joystick, (int)axis, value);
        }
    }
}
