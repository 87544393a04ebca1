/*
 * Drives hotkey and window-title handling end to end by appending keyboard, mouse and title lines
 * to a shared input file, then checking what HotkeyHandler or Ducker raise or change. Each test
 * builds either a bare HotkeyHandler through StartHandler or a whole Ducker through StartDucker,
 * which can add one audio session bound to a real sleeping process. Lines go in through Send,
 * which appends a title for MarkerPid and blocks until _marker has counted it, so every earlier
 * line has been handled before the next assertion. Events from both objects are collected in order
 * under a lock, and Dispose tears down in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DuckerLibrary;
using Newtonsoft.Json;
using Xunit;

namespace Ducker.Tests
{
    /// <summary>
    /// Keyboard and mouse hotkeys and window titles: lines written to the file DUCKER_INPUT_FILE names go
    /// through the user32 stand-in into MouseKeyboardHook and NameChangeEventProvider, then HotkeyHandler
    /// and Ducker as InitializePhase2 joins them. In the Audio collection: every hook in the process sees
    /// every line, so no other hook test may run alongside, and the sessions come from the audio stand-in.
    /// </summary>
    [Collection("Audio")]
    public class HotkeyTests : IDisposable
    {
        // The stand-in follows the file named when a hook first goes in, for the rest of the process.
        private static readonly string Input = Path.Combine(Path.GetTempPath(), "ducker-input-" + Process.GetCurrentProcess().Id + ".txt");
        /// <summary>
        /// Windows virtual-key codes as the input lines spell them; the separate left and right
        /// codes let tests tell which side of a modifier was pressed.
        /// </summary>
        private const string F9 = "0x78", F10 = "0x79", LShift = "0xA0", LCtrl = "0xA2", RCtrl = "0xA3", LAlt = "0xA4", RAlt = "0xA5";

        // A process that has no session: its titles only mark how far the stand-in has got.
        private const uint MarkerPid = 4000000000;

        /// <summary>
        /// A fresh folder per test instance for the audio description and settings file; it is
        /// created in StartDucker and deleted in Dispose only when a session was asked for.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ducker-hotkeys-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A title hook of its own, apart from anything Ducker installs, so Send can confirm
        /// delivery even in tests that build only a HotkeyHandler.
        /// </summary>
        private readonly NameChangeEventProvider _marker;
        /// <summary>
        /// Incremented on the hook's thread and read by Send on the test thread, so it is only
        /// touched through Interlocked and Volatile.
        /// </summary>
        private int _marks;
        /// <summary>
        /// Filled from hook threads through Add and read through Events, both under a lock on the
        /// list itself.
        /// </summary>
        private readonly List<string> _events = new List<string>();
        private DuckerLibrary.Ducker _ducker;
        private HotkeyHandler _handler;
        /// <summary>
        /// The real process whose id the audio session carries; it stays null without a session,
        /// and Dispose uses that to skip the audio teardown.
        /// </summary>
        private Process _sleep;

        /// <summary>
        /// Runs once per process, before any instance, so the input file exists and the variable is
        /// set before the first hook goes in; later tests only append to the same file.
        /// </summary>
        static HotkeyTests()
        {
            File.WriteAllText(Input, "");
            Environment.SetEnvironmentVariable("DUCKER_INPUT_FILE", Input);
            // The file is removed when the process ends or the domain unloads, not after each
            // test, because every hook keeps following it.
            EventHandler delete = (s, e) => File.Delete(Input);
            AppDomain.CurrentDomain.DomainUnload += delete;
            AppDomain.CurrentDomain.ProcessExit += delete;
        }

        public HotkeyTests()
        {
            _marker = new NameChangeEventProvider();
            // Counts only titles for MarkerPid, so title lines for real processes in other tests
            // never advance the count Send waits on.
            _marker.NameChanged += (pid, title) =>
            {
                if (pid == MarkerPid)
                {
                    Interlocked.Increment(ref _marks);
                }
            };
        }

        /// <summary>
        /// Stops the handler first so no further events arrive; the sleeper is killed and its
        /// session awaited before the audio variable is cleared and the folder deleted, and Ducker
        /// is unregistered after that.
        /// </summary>
        public void Dispose()
        {
            _handler?.Stop();
            if (_sleep != null)
            {
                _sleep.Kill();
                // Fails the test if Ducker has not dropped the session within 15 seconds of the
                // process exit.
                Assert.True(Wait.For(() => _ducker.AudioSessions.Count == 0));
                Environment.SetEnvironmentVariable("DUCKER_AUDIO_FILE", null);
                Directory.Delete(_dir, true);
            }
            _ducker?.UnRegister();
            _marker.Unhook();
        }

        /// <summary>
        /// Sets only the effect and trigger; Keys.None as the key with a mouse button makes the
        /// mouse-only binding the mouse test uses.
        /// </summary>
        private static MouseKeyboardHotkey Bind(HotkeyEffects effect, Keys key, Keys modifiers = Keys.None, MouseButtons button = MouseButtons.None)
        {
            MouseKeyboardHotkey hotkey = new MouseKeyboardHotkey { Effect = effect };
            hotkey.Hotkey.Key = key;
            hotkey.Hotkey.Modifiers = modifiers;
            hotkey.Hotkey.MouseButtons = button;
            return hotkey;
        }

        /// <summary>
        /// A Ducker with the bindings and the templates Day, Night and Game, joined as the main window joins
        /// it. With a session, its speakers play one sleeping process at peak 0.3 and volume 0.8, a target.
        /// </summary>
        private void StartDucker(bool session, params MouseKeyboardHotkey[] hotkeys)
        {
            // The audio file describes one render device holding one session bound to the
            // sleeper's real pid, which is what lets Ducker later see the process exit.
            if (session)
            {
                Directory.CreateDirectory(_dir);
                // A real process that stays alive for 600 seconds, far longer than any test;
                // Dispose kills it.
                _sleep = Process.Start(new ProcessStartInfo("sleep", "600") { UseShellExecute = false });
                var sessions = new[] { new Dictionary<string, object> { ["id"] = "s", ["pid"] = _sleep.Id, ["volume"] = 0.8, ["peak"] = 0.3 } };
                var speakers = new Dictionary<string, object> { ["id"] = "spk", ["name"] = "Speakers", ["flow"] = "Render", ["sessions"] = sessions };
                File.WriteAllText(Path.Combine(_dir, "audio.json"), JsonConvert.SerializeObject(new[] { speakers }));
                Environment.SetEnvironmentVariable("DUCKER_AUDIO_FILE", Path.Combine(_dir, "audio.json"));
            }
            _ducker = new DuckerLibrary.Ducker();
            if (session)
            {
                // SetFilePath comes before Initialize, and Session is read only after Initialize,
                // since Session looks the process up in AudioSessions.
                _ducker.SetFilePath(_dir, "settings.json");
                _ducker.Initialize();
                Session.Target = true;
            }
            // Empty template lists under the three names the template tests load and cycle
            // through.
            foreach (string name in new[] { "Day", "Night", "Game" })
            {
                _ducker.Settings.TemplateDictionary[name] = new List<TemplateDASC>();
            }
            _ducker.Settings.MouseKeyboardHotkeys.AddRange(hotkeys);
            // Handlers are attached before InitializePhase2, which joins the hotkey handling to
            // Ducker as the main window does.
            _ducker.DuckingChanged += state => Add("ducking " + state);
            _ducker.TemplateLoaded += name => Add("loaded " + name);
            _ducker.InitializePhase2();
        }

        private DuckerASC Session
        {
            // First throws when no session matches, so this is only usable after StartDucker(true,
            // ...) while the sleeper is alive.
            get { return _ducker.AudioSessions.First(a => a.ProcessID == _sleep.Id); }
        }

        private void StartHandler(params MouseKeyboardHotkey[] hotkeys)
        {
            // A HotkeyHandler on its own, without Ducker or audio, for tests that only check which
            // events fire; its three events are recorded as onoff, toggle and duck entries.
            Settings settings = new Settings(true);
            settings.MouseKeyboardHotkeys.AddRange(hotkeys);
            _handler = new HotkeyHandler { Settings = settings };
            _handler.ToggleOnOffEvent += () => Add("onoff");
            _handler.DuckingChangedEvent += state => Add("toggle " + state);
            _handler.DuckHotkeyPressedEvent += state => Add("duck " + state);
            _handler.Start();
        }

        /// <summary>
        /// Writes the lines and a title for a process that has no session after them, and waits until that
        /// title has arrived: the stand-in hands lines over one at a time, so every line before it has been
        /// handled. (A key release would end a held chord.)
        /// </summary>
        private void Send(params string[] lines)
        {
            // The count is taken before appending, so a marker handled between the write and the
            // wait still counts as progress.
            int marks = Volatile.Read(ref _marks);
            // For example Send("keydown 0x78") appends "keydown 0x78\ntitle 4000000000 marker\n".
            File.AppendAllText(Input, string.Join("\n", lines) + "\ntitle " + MarkerPid + " marker\n");
            Assert.True(Wait.For(() => Volatile.Read(ref _marks) > marks), "not delivered: " + string.Join(" | ", lines));
        }

        private static string[] Press(params string[] keys)
        {
            // Press("0xA2", "0x78") gives keydown 0xA2, keydown 0x78, keyup 0x78, keyup 0xA2:
            // modifiers go down first and come up last, so the chord is complete at the last
            // key-down.
            return keys.Select(k => "keydown " + k).Concat(keys.Reverse().Select(k => "keyup " + k)).ToArray();
        }

        private void Add(string e)
        {
            lock (_events)
            {
                _events.Add(e);
            }
        }

        private string[] Events()
        {
            lock (_events)
            {
                return _events.ToArray();
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DuckKeyDucksThePlayingTargetWhileHeldAndToggleDuckKeyFromOnePressToTheNext(bool toggle)
        {
            // Duck keeps the volume down only while F9 is held; ToggleDuck keeps it down after the
            // release until the next full press.
            StartDucker(true, Bind(toggle ? HotkeyEffects.ToggleDuck : HotkeyEffects.Duck, Keys.F9));

            Send("keydown " + F9);
            // Ticking calls Ducker.Tick on each poll, so the fade only advances while the test
            // waits; 0.08 is 10% of 0.8, with 0.005 of slack.
            Assert.True(Wait.Ticking(_ducker, () => Math.Abs(Session.Volume - 0.08f) < 0.005f), "ducked to 10% of 0.8");
            Send("keyup " + F9);
            if (toggle)
            {
                // Ticks for up to a second watching for the volume to rise; the volume still being
                // under 0.1 afterwards shows the release did not end the duck.
                Stopwatch sw = Stopwatch.StartNew();
                Wait.Ticking(_ducker, () => Session.Volume > 0.1f || sw.ElapsedMilliseconds > 1000);
                Assert.True(Session.Volume < 0.1f, "still ducked after the release");
                Send(Press(F9));
            }

            // Exact equality: the fade must land back on 0.8 itself, not merely near it.
            Assert.True(Wait.Ticking(_ducker, () => Session.Volume == 0.8f), "faded back");
        }

        [Fact]
        public void OnOffKeySwitchesDuckingOffThenOn()
        {
            StartDucker(false, Bind(HotkeyEffects.OnOff, Keys.F9));

            // Ducking reads false after the first press, so it starts on and each press flips it.
            Send(Press(F9));
            Assert.False(_ducker.Ducking);
            Send(Press(F9));

            Assert.True(_ducker.Ducking);
            // Exactly two events show each press toggled once, not on both key-down and key-up.
            Assert.Equal(new[] { "ducking False", "ducking True" }, Events());
        }

        [Fact]
        public void LoadTemplateKeyLoadsItsTemplateAndSwapTemplateKeyCyclesThroughItsOwn()
        {
            // F9 loads Night directly; F10 then moves to the template after the current one in its
            // list, Night to Game, Game to Day, and Day back to Night, wrapping at the end.
            MouseKeyboardHotkey load = Bind(HotkeyEffects.LoadTemplate, Keys.F9);
            load.SwapTemplate = "Night";
            MouseKeyboardHotkey swap = Bind(HotkeyEffects.SwapTemplate, Keys.F10);
            swap.Templates = new List<string> { "Day", "Night", "Game" };
            StartDucker(false, load, swap);

            Send(Press(F9));
            Send(Press(F10));
            Send(Press(F10));
            Send(Press(F10));

            Assert.Equal(new[] { "loaded Night", "loaded Game", "loaded Day", "loaded Night" }, Events());
            Assert.Equal("Night", _ducker.Settings.CurrentTemplateName);
        }

        /// <summary>
        /// A chord fires on key-down only with exactly its modifiers, from either hand.
        /// </summary>
        [Theory]
        [InlineData("", false)]
        [InlineData(LCtrl, true)]
        [InlineData(RCtrl, true)]
        [InlineData(LShift, false)]
        [InlineData(LCtrl + " " + LShift, false)]
        public void CtrlF9FiresOnlyWithCtrlAlone(string held, bool fires)
        {
            // Ducking starts on, so it reads false after the press exactly when the chord fired.
            StartDucker(false, Bind(HotkeyEffects.OnOff, Keys.F9, Keys.Control));

            // The held keys go down before F9: "0xA2 0xA0" holds Ctrl and Shift, and the extra
            // Shift must stop the Ctrl chord from firing.
            Send(Press(held.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Concat(new[] { F9 }).ToArray()));

            Assert.Equal(!fires, _ducker.Ducking);
        }

        [Theory]
        [InlineData("left")]
        [InlineData("right")]
        [InlineData("middle")]
        [InlineData("x1")]
        [InlineData("x2")]
        public void MouseBindingHoldsDuckFromItsButtonsPressToItsRelease(string button)
        {
            // Parallel arrays: the button's name picks the MouseButtons value at the same index.
            string[] buttons = { "left", "right", "middle", "x1", "x2" };
            MouseButtons[] values = { MouseButtons.Left, MouseButtons.Right, MouseButtons.Middle, MouseButtons.XButton1, MouseButtons.XButton2 };
            StartHandler(Bind(HotkeyEffects.Duck, Keys.None, Keys.None, values[Array.IndexOf(buttons, button)]));

            // Clicks on every other button must raise nothing, so the binding reacts only to its
            // own button.
            Send(buttons.Where(b => b != button).SelectMany(b => new[] { "mousedown " + b, "mouseup " + b }).ToArray());
            Assert.Empty(Events());
            Send("mousedown " + button);
            Assert.True(_handler.DuckHotkeyPressed);
            Send("mouseup " + button);

            Assert.False(_handler.DuckHotkeyPressed);
            Assert.Equal(new[] { "duck True", "duck False" }, Events());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NewWindowTitleRenamesTheProcesssSessionWhenUpdateNamesIsOn(bool updateNames)
        {
            StartDucker(true);
            _ducker.Settings.UpdateNames = updateNames;
            string before = Session.Name;
            List<string> names = new List<string>();
            Session.NameChanged += name => names.Add(name);

            // The title carries the sleeper's real pid; with UpdateNames on, the session name
            // becomes the process name, a colon and the title.
            Send("title " + _sleep.Id + " Notes - Editor");

            Assert.Equal(updateNames ? "sleep: Notes - Editor" : before, Session.Name);
            // NameChanged fires once when the rename happens and not at all when UpdateNames is
            // off.
            Assert.Equal(updateNames ? new[] { "sleep: Notes - Editor" } : new string[0], names);
        }

        /// <summary>
        /// A binding without modifiers fires whatever modifiers are held, Alt (a system key) included.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData(LShift)]
        [InlineData(RCtrl + " " + LAlt)]
        public void BareKeyFiresWithAnyModifiersHeld(string held)
        {
            StartHandler(Bind(HotkeyEffects.OnOff, Keys.F9));

            Send(Press(held.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Concat(new[] { F9 }).ToArray()));

            // A single onoff shows the held modifiers neither block the bare binding nor make it
            // fire twice.
            Assert.Equal(new[] { "onoff" }, Events());
        }

        /// <summary>
        /// Releasing either part of a held chord ends the hold, even while the other is still down.
        /// </summary>
        [Theory]
        [InlineData(LCtrl)]
        [InlineData(F9)]
        public void ReleasingEitherPartOfADuckChordEndsTheHold(string releasedFirst)
        {
            StartHandler(Bind(HotkeyEffects.Duck, Keys.F9, Keys.Control));

            Send("keydown " + LCtrl, "keydown " + F9);
            Assert.True(_handler.DuckHotkeyPressed);
            // Only one key is released, so the other part of the chord is still down when the hold
            // must already have ended.
            Send("keyup " + releasedFirst);

            Assert.False(_handler.DuckHotkeyPressed);
            Assert.Equal(new[] { "duck True", "duck False" }, Events());
        }

        /// <summary>
        /// A bare modifier key binding fires on its own side's key only.
        /// </summary>
        [Theory]
        [InlineData(Keys.RControlKey, RCtrl, true)]
        [InlineData(Keys.RControlKey, LCtrl, false)]
        [InlineData(Keys.LShiftKey, LShift, true)]
        [InlineData(Keys.RMenu, RAlt, true)]
        [InlineData(Keys.LMenu, RAlt, false)]
        public void ModifierKeyBindingFiresOnItsSideOnly(Keys key, string pressed, bool fires)
        {
            // Keys.LMenu and Keys.RMenu are the left and right Alt keys in the Keys enum.
            StartHandler(Bind(HotkeyEffects.Duck, key));

            Send("keydown " + pressed);
            // Checked between down and up, so the hold must be active only for the matching side.
            Assert.Equal(fires, _handler.DuckHotkeyPressed);
            Send("keyup " + pressed);

            Assert.Equal(fires ? new[] { "duck True", "duck False" } : new string[0], Events());
        }

        [Fact]
        public void SeveralBindingsOnOneKeyRaiseEachEffectOnce()
        {
            // Two bare and two Shift bindings on F9; with Shift held, bare bindings match too, so
            // each effect has two matching bindings yet must fire once.
            StartHandler(Bind(HotkeyEffects.ToggleDuck, Keys.F9), Bind(HotkeyEffects.OnOff, Keys.F9),
                Bind(HotkeyEffects.ToggleDuck, Keys.F9, Keys.Shift), Bind(HotkeyEffects.OnOff, Keys.F9, Keys.Shift));

            Send(Press(LShift, F9));

            Assert.Equal(new[] { "onoff", "toggle True" }, Events());
        }
    }
}
