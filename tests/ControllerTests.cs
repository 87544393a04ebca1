using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DuckerLibrary;
using Logger;
using Xunit;
using Type = DuckerLibrary.Type;

namespace Ducker.Tests
{
    /// <summary>
    /// Controller hotkeys: the SharpDX.XInput stand-in reads controller 1 from a file, and
    /// Ducker.SetControllerSupport joins an XInput2 polling it to Ducker's handlers, as the program
    /// does. In the Audio collection because the NAudio stand-in's devices and DUCKER_AUDIO_FILE are
    /// process-wide.
    /// </summary>
    [Collection("Audio")]
    public class ControllerTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ducker-controller-" + Guid.NewGuid().ToString("N"));
        private DuckerLibrary.Ducker _ducker;
        private readonly List<string> _events = new List<string>();
        private readonly List<string> _loaded = new List<string>();
        private readonly List<bool> _duckingChanged = new List<bool>();
        private Process _player;

        public ControllerTests()
        {
            Directory.CreateDirectory(_dir);
            Log.NewEntry += OnLogEntry;
        }

        private string PadFile => Path.Combine(_dir, "xinput.txt");

        public void Dispose()
        {
            _ducker?.SetControllerSupport(false);
            Log.NewEntry -= OnLogEntry;
            Environment.SetEnvironmentVariable("DUCKER_XINPUT_FILE", null);
            if (_player != null)
            {
                // the session leaves on its process' exit before the device goes, as AudioTests does
                _player.Kill();
                Wait.For(() => _ducker.AudioSessions.Count == 0);
                Environment.SetEnvironmentVariable("DUCKER_AUDIO_FILE", null);
                Thread.Sleep(150);
            }
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ButtonBoundToDuckDucksTheTargetWhilePressedAndLetsItFadeBack()
        {
            DuckerASC target = StartAudio();
            Join(new ControllerHotkey(HotkeyEffects.Duck, Type.Button, Button.A, Direction.Left, StickDirection.Horizontal, Comparator.Equal));

            Send("buttons=A");
            Assert.True(Wait.Ticking(_ducker, () => target.Volume < 0.1f), "ducked while A is pressed");
            Send("");
            Assert.True(Wait.Ticking(_ducker, () => target.Volume == 0.8f), "faded back after release");
        }

        [Fact]
        public void DPadBoundToOnOffSwitchesDuckingOffOnReleaseAndOnOnPress()
        {
            Join(new ControllerHotkey(HotkeyEffects.OnOff, Type.DPad, Button.A, Direction.Up, StickDirection.Horizontal, Comparator.Equal));

            Send("buttons=DPadUp");
            Send("");
            Assert.True(Wait.For(() => !_ducker.Ducking), "off on release");
            Send("buttons=DPadDown");
            Send("buttons=DPadDown,DPadLeft");
            Assert.False(_ducker.Ducking);
            Send("buttons=DPadDown,DPadLeft,DPadUp");
            Assert.True(Wait.For(() => _ducker.Ducking), "on on press");
            Assert.Equal(new[] { false, true }, Copy(_duckingChanged));
        }

        [Fact]
        public void TriggerBoundToToggleDuckTogglesOnlyOnItsSideAboveTheValue()
        {
            DuckerASC target = StartAudio();
            // 127/255 is just under 0.5 and 128/255 just over it.
            Join(new ControllerHotkey(HotkeyEffects.ToggleDuck, Type.Trigger, Button.A, Direction.Right, StickDirection.Horizontal, Comparator.GreaterThan, 0.5f));

            // The right stick pushed right is another kind of input on the same side.
            Send("rt=127");
            Send("rt=127 lt=255");
            Send("rt=127 lt=255 rx=32767");
            Wait.Ticks(_ducker, 20);
            Assert.Equal(0.8f, target.Volume);
            Send("rt=128 lt=255 rx=32767");
            Assert.True(Wait.Ticking(_ducker, () => target.Volume < 0.1f), "toggled on");
            Send("lt=255 rx=32767");
            Wait.Ticks(_ducker, 20);
            Assert.True(target.Volume < 0.1f, "still on after the trigger is let go");
            Send("rt=128 lt=255 rx=32767");
            Assert.True(Wait.Ticking(_ducker, () => target.Volume == 0.8f), "toggled off");
        }

        [Fact]
        public void ThumbStickHotkeyLoadsItsTemplateOnlyWhenItsAxisMeetsTheComparison()
        {
            ControllerHotkey load = new ControllerHotkey(HotkeyEffects.LoadTemplate, Type.ThumbStick, Button.A, Direction.Left, StickDirection.Vertical, Comparator.LessThan, -0.5f);
            load.SwapTemplate = "Night";
            Join(load);

            // -16384 is -0.5 exactly; down is negative. The hotkey's unused button (A) and its
            // direction on the pad (Left) are other kinds of input.
            Send("ly=-16384");
            Send("ly=-16384 lx=-32768");
            Send("ly=-16384 lx=-32768 ry=-32768");
            Send("ly=-16384 lx=-32768 ry=-32768 buttons=A");
            Send("ly=-16384 lx=-32768 ry=-32768 buttons=A,DPadLeft");
            Send("ly=-16384 ry=-32768 buttons=A,DPadLeft");
            Assert.Empty(Copy(_loaded));
            Send("ly=-16385 ry=-32768 buttons=A,DPadLeft");
            Assert.True(Wait.For(() => Copy(_loaded).Any()));
            Assert.Equal(new[] { "Night" }, Copy(_loaded));
            Assert.Equal("Night", _ducker.Settings.CurrentTemplateName);
        }

        [Fact]
        public void ButtonBoundToSwapTemplateLoadsTheNextTemplateOnEachPress()
        {
            ControllerHotkey swap = new ControllerHotkey(HotkeyEffects.SwapTemplate, Type.Button, Button.B, Direction.Left, StickDirection.Horizontal, Comparator.Equal);
            swap.Templates = new List<string> { "Day", "Night", "Game" };
            Join(swap);
            _ducker.Settings.CurrentTemplateName = "Night";

            Send("buttons=B");
            Send("");
            Send("buttons=A");
            Send("");
            Assert.Equal(new[] { "Game" }, Copy(_loaded));
            Send("buttons=B");
            Assert.True(Wait.For(() => Copy(_loaded).Length == 2));
            Assert.Equal(new[] { "Game", "Day" }, Copy(_loaded));
            Assert.Equal("Day", _ducker.Settings.CurrentTemplateName);
        }

        [Fact]
        public void ControllerSupportOffLeavesTheControllerUnheardUntilSwitchedOnAgain()
        {
            ControllerHotkey load = new ControllerHotkey(HotkeyEffects.LoadTemplate, Type.Button, Button.A, Direction.Left, StickDirection.Horizontal, Comparator.Equal);
            load.SwapTemplate = "Night";
            Join(load);

            _ducker.SetControllerSupport(false);
            Write("buttons=A");
            Assert.False(Wait.For(() => Copy(_events).Length > 0, 1000), "heard while off");
            // switched on again, the poll compares with the state it last saw, so the press is reported now
            _ducker.SetControllerSupport(true);
            Assert.True(Wait.For(() => Copy(_loaded).Any()));
            Assert.Equal(new[] { "Night" }, Copy(_loaded));
        }

        [Fact]
        public void ControllerSupportSwitchedOffAndStraightOnAgainHearsEachPressOnce()
        {
            ControllerHotkey load = new ControllerHotkey(HotkeyEffects.LoadTemplate, Type.Button, Button.A, Direction.Left, StickDirection.Horizontal, Comparator.Equal);
            load.SwapTemplate = "Night";
            Join(load);

            // each Start right after a Stop, before the poll it stops has ended
            for (int press = 1; press <= 5; press++)
            {
                for (int i = 0; i < 100; i++)
                {
                    _ducker.SetControllerSupport(false);
                    _ducker.SetControllerSupport(true);
                }
                Send("buttons=A");
                Send("");
                Thread.Sleep(50);
                Assert.Equal(press, Copy(_loaded).Length);
            }
        }

        /// <summary>
        /// A Ducker started with one playback device whose session, at volume 0.8 and playing (a silent
        /// target is not ducked), is a target.
        /// </summary>
        private DuckerASC StartAudio()
        {
            _player = Process.Start(new ProcessStartInfo("sleep", "600") { UseShellExecute = false });
            string file = Path.Combine(_dir, "audio.json");
            File.WriteAllText(file, "[{ \"id\": \"spk\", \"name\": \"Speakers (USB Audio)\", \"deviceName\": \"USB Audio\", \"flow\": \"Render\", "
                + "\"sessions\": [{ \"id\": \"b\", \"pid\": " + _player.Id + ", \"volume\": 0.8, \"peak\": 0.3 }] }]");
            Environment.SetEnvironmentVariable("DUCKER_AUDIO_FILE", file);
            // made after the file, as the program starts with its devices there
            _ducker = new DuckerLibrary.Ducker();
            _ducker.SetFilePath(_dir, "settings.json");
            _ducker.Initialize();
            DuckerASC target = _ducker.AudioSessions.First(a => a.ProcessID == _player.Id);
            target.Target = true;
            return target;
        }

        /// <summary>
        /// Binds the hotkeys on the Ducker (one without devices unless StartAudio made it), adds the
        /// templates Day, Night and Game, and switches controller support on with controller 1
        /// connected and at rest. Then only what a test sends is logged in _events.
        /// </summary>
        private void Join(params ControllerHotkey[] hotkeys)
        {
            _ducker = _ducker ?? new DuckerLibrary.Ducker();
            foreach (string name in new[] { "Day", "Night", "Game" })
            {
                _ducker.Settings.TemplateDictionary[name] = new List<TemplateDASC>();
            }
            _ducker.Settings.ControllerHotkeys.AddRange(hotkeys);
            _ducker.TemplateLoaded += name => Add(_loaded, name);
            _ducker.DuckingChanged += state => Add(_duckingChanged, state);
            File.WriteAllText(PadFile, "1 connected\n");
            Environment.SetEnvironmentVariable("DUCKER_XINPUT_FILE", PadFile);
            _ducker.SetControllerSupport(true);

            // XInput2 takes a controller's first state silently: move the left trigger (no hotkey
            // here acts on it) until it is reported, then rest it and wait for that last report.
            int level = 0;
            Assert.True(Wait.For(() =>
            {
                if (Copy(_events).Any())
                {
                    return true;
                }
                Write("lt=" + (++level % 255 + 1));
                return false;
            }));
            Write("");
            Assert.True(Wait.For(() => Copy(_events).Last() == "Controller: 1, Left Trigger: 0"));
            lock (_events)
            {
                _events.Clear();
            }
        }

        /// <summary>
        /// Ducker's controller handlers log each event they get before they act on it.
        /// </summary>
        private void OnLogEntry(LogEntry entry)
        {
            if (entry.Text.StartsWith("Controller: "))
            {
                Add(_events, entry.Text);
            }
        }

        /// <summary>
        /// Sets controller 1's state, which must change exactly one input, and waits until Ducker has
        /// got the event. Its handler may still be acting on it, but has done with the one before.
        /// </summary>
        private void Send(string state)
        {
            int before = Copy(_events).Length;
            Write(state);
            Assert.True(Wait.For(() => Copy(_events).Length > before), "no controller event for " + state);
        }

        private void Write(string state)
        {
            File.WriteAllText(PadFile + ".new", "1 connected " + state + "\n");
            File.Replace(PadFile + ".new", PadFile, null);
        }

        private static void Add<T>(List<T> list, T item)
        {
            lock (list)
            {
                list.Add(item);
            }
        }

        private static T[] Copy<T>(List<T> list)
        {
            lock (list)
            {
                return list.ToArray();
            }
        }
    }

    /// <summary>
    /// ControllerHotkey's checks, which Ducker's controller handlers rest on.
    /// </summary>
    public class ControllerHotkeyTests
    {
        // Enum arguments go through TheoryData: Mono cannot decode enum values in attributes that
        // name the "Selvetix's Ducker" assembly.
        public static TheoryData<Comparator, float, Direction, float, HotkeyResult> TriggerCases = new TheoryData<Comparator, float, Direction, float, HotkeyResult>
        {
            { Comparator.GreaterThan, 0.5f, Direction.Right, 0.5f, HotkeyResult.False },
            { Comparator.GreaterThan, 0.5f, Direction.Right, 0.51f, HotkeyResult.True },
            { Comparator.GreaterThan, 0.5f, Direction.Left, 1f, HotkeyResult.None },
            { Comparator.LessThan, 0.5f, Direction.Right, 0.5f, HotkeyResult.False },
            { Comparator.LessThan, 0.5f, Direction.Right, 0.49f, HotkeyResult.True },
            { Comparator.GreaterOrEqual, 0.5f, Direction.Right, 0.5f, HotkeyResult.True },
            { Comparator.GreaterOrEqual, 0.5f, Direction.Right, 0.49f, HotkeyResult.False },
            { Comparator.LessOrEqual, 0.5f, Direction.Right, 0.5f, HotkeyResult.True },
            { Comparator.LessOrEqual, 0.5f, Direction.Right, 0.51f, HotkeyResult.False },
            { Comparator.Equal, 0f, Direction.Right, 0f, HotkeyResult.True },
            { Comparator.Equal, 0f, Direction.Right, 0.004f, HotkeyResult.False },
        };

        public static TheoryData<StickDirection, Comparator, float, Direction, float, float, HotkeyResult> StickCases = new TheoryData<StickDirection, Comparator, float, Direction, float, float, HotkeyResult>
        {
            { StickDirection.Vertical, Comparator.LessThan, -0.5f, Direction.Left, 0f, -0.6f, HotkeyResult.True },
            { StickDirection.Vertical, Comparator.LessThan, -0.5f, Direction.Left, -1f, -0.5f, HotkeyResult.False },
            { StickDirection.Vertical, Comparator.GreaterThan, 0.5f, Direction.Left, 1f, 0.5f, HotkeyResult.False },
            { StickDirection.Vertical, Comparator.Equal, 0f, Direction.Left, 1f, 0f, HotkeyResult.True },
            { StickDirection.Vertical, Comparator.LessOrEqual, -0.5f, Direction.Left, -1f, -0.4f, HotkeyResult.False },
            { StickDirection.Vertical, Comparator.GreaterOrEqual, 0.5f, Direction.Left, -1f, 0.5f, HotkeyResult.True },
            { StickDirection.Vertical, Comparator.LessThan, -0.5f, Direction.Right, 0f, -1f, HotkeyResult.None },
            { StickDirection.Horizontal, Comparator.LessThan, -0.5f, Direction.Left, -0.5f, -1f, HotkeyResult.False },
            { StickDirection.Horizontal, Comparator.GreaterThan, 0.5f, Direction.Left, 0.7f, -1f, HotkeyResult.True },
            { StickDirection.Horizontal, Comparator.Equal, 0f, Direction.Left, 0f, 1f, HotkeyResult.True },
            { StickDirection.Horizontal, Comparator.LessOrEqual, -0.5f, Direction.Left, -0.5f, 1f, HotkeyResult.True },
            { StickDirection.Horizontal, Comparator.GreaterOrEqual, 0.5f, Direction.Left, 0.4f, 1f, HotkeyResult.False },
            { StickDirection.Horizontal, Comparator.GreaterThan, 0.5f, Direction.Right, 1f, 1f, HotkeyResult.None },
        };

        [Theory]
        [MemberData(nameof(TriggerCases))]
        public void TriggerComparisonIncludesTheEdgeOnlyForOrEqualAndAnswersNoneForTheOtherSide(Comparator comparator, float value, Direction side, float level, HotkeyResult expected)
        {
            ControllerHotkey hotkey = new ControllerHotkey(HotkeyEffects.ToggleDuck, Type.Trigger, Button.A, Direction.Right, StickDirection.Horizontal, comparator, value);

            Assert.Equal(expected, hotkey.CheckTrigger(1, side, level));
        }

        [Theory]
        [MemberData(nameof(StickCases))]
        public void ThumbStickComparesOnlyItsAxisOnItsOwnStick(StickDirection axis, Comparator comparator, float value, Direction stick, float x, float y, HotkeyResult expected)
        {
            ControllerHotkey hotkey = new ControllerHotkey(HotkeyEffects.LoadTemplate, Type.ThumbStick, Button.A, Direction.Left, axis, comparator, value);

            Assert.Equal(expected, hotkey.CheckThumbStick(1, stick, x, y));
        }
    }
}
