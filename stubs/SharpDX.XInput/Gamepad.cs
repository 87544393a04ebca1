// Stand-in for SharpDX.XInput's State, Gamepad, GamepadButtonFlags and UserIndex (the structs and
// enums of Windows' XInput), with XInput's bit values. Controller.cs fills them from the file
// named by DUCKER_XINPUT_FILE; see there for how a tester drives them.
using System;

namespace SharpDX.XInput
{
    public struct State
    {
        public Gamepad Gamepad;
    }

    public struct Gamepad
    {
        public GamepadButtonFlags Buttons;
        public byte LeftTrigger;
        public byte RightTrigger;
        public short LeftThumbX;
        public short LeftThumbY;
        public short RightThumbX;
        public short RightThumbY;
    }

    [Flags]
    public enum GamepadButtonFlags : short
    {
        None = 0,
        DPadUp = 1,
        DPadDown = 2,
        DPadLeft = 4,
        DPadRight = 8,
        Start = 16,
        Back = 32,
        LeftThumb = 64,
        RightThumb = 128,
        LeftShoulder = 256,
        RightShoulder = 512,
        A = 4096,
        B = 8192,
        X = 16384,
        Y = unchecked((short)0x8000)
    }

    public enum UserIndex : byte
    {
        One = 0,
        Two = 1,
        Three = 2,
        Four = 3
    }
}
