// Stand-in for SharpDX.XInput's Controller (a game controller read through Windows' XInput).
// SharpDX.XInput is not served by NuGet, so this is used on every OS. A tester drives the four
// controllers with a text file named by the environment variable DUCKER_XINPUT_FILE (read when
// the Controller is made); the file is read again at most every 20 ms, so edits show while the
// program runs. One line per controller, words split by spaces, '#' starts a comment line:
//   <1-4> connected|disconnected [buttons=A,DPadUp,...] [lx=N] [ly=N] [rx=N] [ry=N] [lt=N] [rt=N]
// e.g. "1 connected buttons=A,DPadUp ly=-20000 rt=200". 1 is UserIndex.One. lx..ry are the thumb
// sticks (-32768..32767, up is positive), lt/rt the triggers (0..255), buttons the names of
// GamepadButtonFlags; what a line leaves out is 0 or released. A controller without a line, an
// unset variable or a missing file is not connected. A file that cannot be read is reported on
// standard error and the controller keeps its last state.
using System;
using System.IO;

namespace SharpDX.XInput
{
    public class Controller
    {
        private readonly string _file = Environment.GetEnvironmentVariable("DUCKER_XINPUT_FILE");
        private DateTime _lastRead = DateTime.MinValue;
        private bool _connected = false;
        private State _state;
        private string _lastError = null;

        public Controller(UserIndex userIndex)
        {
            UserIndex = userIndex;
        }

        public UserIndex UserIndex { get; }

        public bool IsConnected
        {
            get
            {
                Refresh();
                return _connected;
            }
        }

        /// <summary>
        /// The controller's buttons, sticks and triggers; empty while it is not connected.
        /// </summary>
        public State GetState()
        {
            Refresh();
            return _connected ? _state : new State();
        }

        private void Refresh()
        {
            if (DateTime.UtcNow - _lastRead < TimeSpan.FromMilliseconds(20))
            {
                return;
            }
            _lastRead = DateTime.UtcNow;
            if (string.IsNullOrEmpty(_file) || !File.Exists(_file))
            {
                _connected = false;
                return;
            }
            try
            {
                bool connected = false;
                State state = new State();
                foreach (string line in File.ReadAllLines(_file))
                {
                    string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0 || words[0].StartsWith("#") || int.Parse(words[0]) != (int)UserIndex + 1)
                    {
                        continue;
                    }
                    if (words.Length < 2 || (words[1] != "connected" && words[1] != "disconnected"))
                    {
                        throw new FormatException("expected connected or disconnected after the controller number");
                    }
                    connected = words[1] == "connected";
                    state = new State();
                    for (int i = 2; i < words.Length; i++)
                    {
                        string[] pair = words[i].Split('=');
                        if (pair.Length != 2)
                        {
                            throw new FormatException("expected name=value, not " + words[i]);
                        }
                        switch (pair[0])
                        {
                            case "buttons":
                                state.Gamepad.Buttons = pair[1] == "" ? GamepadButtonFlags.None : (GamepadButtonFlags)Enum.Parse(typeof(GamepadButtonFlags), pair[1]);
                                break;
                            case "lx":
                                state.Gamepad.LeftThumbX = short.Parse(pair[1]);
                                break;
                            case "ly":
                                state.Gamepad.LeftThumbY = short.Parse(pair[1]);
                                break;
                            case "rx":
                                state.Gamepad.RightThumbX = short.Parse(pair[1]);
                                break;
                            case "ry":
                                state.Gamepad.RightThumbY = short.Parse(pair[1]);
                                break;
                            case "lt":
                                state.Gamepad.LeftTrigger = byte.Parse(pair[1]);
                                break;
                            case "rt":
                                state.Gamepad.RightTrigger = byte.Parse(pair[1]);
                                break;
                            default:
                                throw new FormatException("unknown name " + pair[0]);
                        }
                    }
                }
                _connected = connected;
                _state = state;
                _lastError = null;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                string error = "DUCKER_XINPUT_FILE " + _file + ": " + ex.Message;
                if (error != _lastError)
                {
                    Console.Error.WriteLine(error);
                    _lastError = error;
                }
            }
        }
    }
}
