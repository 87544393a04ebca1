/*
 * Tests of the ducking engine, its peak filter and its duck function. Each AudioTests instance
 * gets its own temporary folder and starts two real sleep processes as sessions a and b. The
 * playback device, the microphone and the sessions are kept as plain dictionaries, which Write
 * turns into audio.json. Start writes that file first, then builds a Ducker that keeps its
 * settings in the same folder. A test changes the dictionaries, calls Write again and waits for
 * the result, using Wait.For where events arrive on their own and Wait.Ticking where the change
 * needs Tick. PeakFilterTests and DuckFunctionTests need none of this setup.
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
    /// The ducking engine on the audio stand-in: a playback device with sessions of real (sleeping) processes and
    /// a recording device, written to the file DUCKER_AUDIO_FILE names, driven through Ducker.Tick().
    /// </summary>
    [Collection("Audio")]
    public class AudioTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form (32 hex digits, no hyphens) gives each instance its own folder, so
        /// audio.json and settings.json are never shared between instances.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ducker-audio-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every process AddSession starts, including ones a test kills or drops from _sessions;
        /// Dispose goes through all of them.
        /// </summary>
        private readonly List<Process> _processes = new List<Process>();
        /// <summary>
        /// Keyed by the id a test uses ("a", "b", "c", "c0" and so on); each value becomes one
        /// session object in the file, and Session(id) finds the live DuckerASC through its "pid".
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, object>> _sessions = new Dictionary<string, Dictionary<string, object>>();
        /// <summary>
        /// The playback device; Write refills its "sessions" entry each time, and tests add a
        /// "state" key to unplug it and plug it in again.
        /// </summary>
        private readonly Dictionary<string, object> _speakers;
        /// <summary>
        /// The recording device, at volume 0.7 and silent until a test raises its "peak".
        /// </summary>
        private readonly Dictionary<string, object> _mic;
        private DuckerLibrary.Ducker _ducker;

        /// <summary>
        /// Session a is silent at full volume, while b plays at 0.8 with peak 0.3, so b can be
        /// ducked once it is a target. Nothing is written to disk until Start or Write.
        /// </summary>
        public AudioTests()
        {
            Directory.CreateDirectory(_dir);
            _speakers = new Dictionary<string, object> { ["id"] = "spk", ["name"] = "Speakers (USB Audio)", ["deviceName"] = "USB Audio", ["flow"] = "Render" };
            _mic = new Dictionary<string, object> { ["id"] = "mic", ["name"] = "Microphone (USB Mic)", ["deviceName"] = "USB Mic", ["flow"] = "Capture", ["volume"] = 0.7, ["peak"] = 0.0 };
            AddSession("a", "sleep", 1.0, 0.0);
            AddSession("b", "sleep", 0.8, 0.3);
        }

        public void Dispose()
        {
            // _ducker stays null until Start has run.
            _ducker?.Stop();
            // the devices go first (a fresh enumerator takes the change in at once), then the processes, so no
            // session sees both its device go and its process end, and nothing writes into the folder any more
            Environment.SetEnvironmentVariable("DUCKER_AUDIO_FILE", null);
            // The new enumerator is thrown away at once; only making it matters here.
            new NAudio.CoreAudioApi.MMDeviceEnumerator();
            foreach (Process p in _processes)
            {
                // Skips processes a test has already killed or that have ended.
                if (!p.HasExited)
                {
                    p.Kill();
                }
            }
            // The recursive delete also removes settings.json and any leftover .tmp file.
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// "sleep 600" keeps a process alive for ten minutes; any other program, such as tail, is
        /// given "-f /dev/null". The session is only recorded here, so the caller must Write before
        /// the Ducker can see it.
        /// </summary>
        private void AddSession(string id, string program, double volume, double peak)
        {
            Process p = Process.Start(new ProcessStartInfo(program, program == "sleep" ? "600" : "-f /dev/null") { UseShellExecute = false });
            _processes.Add(p);
            // Waits until the system reports the process under the program's name, which the name
            // checks later in this class rely on.
            Assert.True(Wait.For(() => Process.GetProcessById(p.Id).ProcessName == program));
            _sessions[id] = new Dictionary<string, object> { ["id"] = id, ["pid"] = p.Id, ["volume"] = volume, ["peak"] = peak };
        }

        private void Write()
        {
            // Rebuilt from _sessions on every write, so sessions added to or removed from the
            // dictionary show up in the next file.
            _speakers["sessions"] = _sessions.Values.ToList();
            string file = Path.Combine(_dir, "audio.json");
            // The new content goes to a .tmp file first and is swapped in afterwards, so a reader
            // never sees a half-written audio.json.
            File.WriteAllText(file + ".tmp", JsonConvert.SerializeObject(new[] { _speakers, _mic }));
            if (File.Exists(file))
            {
                // Replaces the existing file in one step; the null means no backup copy is kept.
                File.Replace(file + ".tmp", file, null);
            }
            else
            {
                File.Move(file + ".tmp", file);
                // The variable is set only once the file exists, so the audio side is never
                // pointed at a missing file; later writes replace the file at the same path.
                Environment.SetEnvironmentVariable("DUCKER_AUDIO_FILE", file);
            }
        }

        private void Start()
        {
            // The file comes before the Ducker, so its devices and sessions are there when
            // Initialize lists them.
            Write();
            _ducker = new DuckerLibrary.Ducker();
            // Settings live in the test folder, so a second Start in the same test builds a new
            // Ducker that reads what the first one saved.
            _ducker.SetFilePath(_dir, "settings.json");
            _ducker.Initialize();
        }

        private DuckerASC Session(string id)
        {
            // Matched by process ID; First throws when no live session has that pid, for example
            // while the device is unplugged.
            return _ducker.AudioSessions.First(a => a.ProcessID == (int)_sessions[id]["pid"]);
        }

        /// <summary>
        /// Session a becomes a trigger at threshold 0.5 and gets loud.
        /// </summary>
        private void TriggerA(double peak = 0.9)
        {
            // The trigger flags are set on the live session, and only then is the louder peak
            // written.
            Session("a").Trigger = true;
            Session("a").TriggerThreshold = 0.5f;
            // The default of 0.9 is above the 0.5 threshold; the dynamic-level test passes 0.7
            // instead.
            _sessions["a"]["peak"] = peak;
            Write();
            // Returns only once the loud peak has reached the session, so callers can count on the
            // trigger being active.
            Assert.True(Wait.Ticking(_ducker, () => Session("a").Peak > 0.5f));
        }

        private void QuietA()
        {
            // Nothing waits here; callers wait either for a's peak or for the target's volume.
            _sessions["a"]["peak"] = 0.0;
            Write();
        }

        [Fact]
        public void StartFindsTheSessionsAndTheMicrophoneAndLogsThem()
        {
            Start();

            // Both sessions belong to sleep processes, which is why AddSession waits for the
            // process name.
            Assert.Equal(new[] { "sleep", "sleep" }, _ducker.AudioSessions.Select(a => a.GetProcessName));
            // Compared exactly: the 0.8 from the file comes back as 0.8f.
            Assert.Equal(0.8f, Session("b").Volume);
            Assert.Equal("mic", Assert.Single(_ducker.Mics).ID);
            // ToArray takes a snapshot of the log entries before they are searched.
            List<string> log = Logger.Log.GetEntries().ToArray().Select(e => e.Text).ToList();
            Assert.Contains(log, e => e.Contains("Playback device: Speakers (USB Audio)"));
            Assert.Contains(log, e => e.Contains("Recording device: Microphone (USB Mic)"));
        }

        [Fact]
        public void LoudTriggerDucksTheTargetWhichFadesBackAlongTheFunction()
        {
            Start();
            Session("b").Target = true;

            TriggerA();

            // Ducked means 10% of the original volume: 0.8 × 0.1 = 0.08, within 0.005.
            Assert.True(Wait.Ticking(_ducker, () => Math.Abs(Session("b").Volume - 0.08f) < 0.005f), "ducked to 10% of 0.8");
            QuietA();
            // The stopwatch starts only after a's peak has dropped below the threshold, so it
            // times just the fade back.
            Assert.True(Wait.Ticking(_ducker, () => Session("a").Peak < 0.5f));
            Stopwatch sw = Stopwatch.StartNew();
            Assert.True(Wait.Ticking(_ducker, () => Session("b").Volume == 0.8f));
            // The fade has to end exactly on 0.8, not just approach it, and must take between 0.7
            // and 5 seconds.
            Assert.InRange(sw.ElapsedMilliseconds, 700, 5000);
        }

        /// <summary>
        /// Columns: whether the microphone (0.7) or session b (0.8) is the one that might duck,
        /// whether it is a target, the peak given to both, DuckAll, Ducking, and whether it should
        /// end at 10%. The seventh row shows that a playing source which is not a target stays as
        /// it is while DuckAll is off.
        /// </summary>
        [Theory]
        [InlineData(false, true, 0.3, false, true, true)]
        [InlineData(true, true, 0.3, false, true, true)]
        [InlineData(false, true, 0.0, false, true, false)]   // a silent target doesn't duck
        [InlineData(true, true, 0.0, false, true, false)]
        [InlineData(false, false, 0.3, true, true, true)]    // duck-all ducks what is neither trigger nor target
        [InlineData(true, false, 0.3, true, true, true)]
        [InlineData(false, false, 0.3, false, true, false)]
        [InlineData(false, true, 0.3, false, false, false)]  // ducking switched off
        [InlineData(true, true, 0.3, false, false, false)]
        public void WhoDucks(bool mic, bool target, double peak, bool duckAll, bool ducking, bool ducks)
        {
            // Set before Start so the very first file already carries these peaks.
            _sessions["b"]["peak"] = peak;
            _mic["peak"] = peak;
            Start();
            // The starting volumes given in the constructor.
            float original = mic ? 0.7f : 0.8f;
            Func<float> volume = () => mic ? _ducker.Mics[0].Volume : Session("b").Volume;
            if (mic)
            {
                _ducker.Mics[0].Target = target;
            }
            else
            {
                Session("b").Target = target;
            }
            // DuckAll lives in the settings, while Ducking is switched on the Ducker itself.
            _ducker.Settings.DuckAll = duckAll;
            _ducker.Ducking = ducking;

            TriggerA();

            if (ducks)
            {
                // For example, 0.7 × 0.1 = 0.07 for the microphone.
                Assert.True(Wait.Ticking(_ducker, () => Math.Abs(volume() - original * 0.1f) < 0.005f));
            }
            else
            {
                // After 30 ticks the volume must be exactly where it started, with not even a
                // partial duck step applied.
                Wait.Ticks(_ducker, 30);
                Assert.Equal(original, volume());
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MicrophoneTriggersOrIsDucked(bool micTriggers)
        {
            Start();
            Microphone mic = _ducker.Mics[0];
            if (micTriggers)
            {
                // The microphone is the trigger and session b the target; the microphone's own
                // loud peak is what gets written.
                mic.Trigger = true;
                Session("b").Target = true;
                _mic["peak"] = 0.9;
                Write();
            }
            else
            {
                // The microphone is now the target; a peak of 0.3 keeps it from counting as
                // silent, while session a triggers.
                mic.Target = true;
                _mic["peak"] = 0.3;
                TriggerA();
            }

            // Points at whichever side is the target in this case, so the same checks cover both
            // cases.
            Func<float> ducked = () => micTriggers ? Session("b").Volume : mic.Volume;
            float original = micTriggers ? 0.8f : 0.7f;
            Assert.True(Wait.Ticking(_ducker, () => Math.Abs(ducked() - original * 0.1f) < 0.005f));
            if (micTriggers)
            {
                _mic["peak"] = 0.0;
                Write();
            }
            else
            {
                QuietA();
            }
            // Exact equality: the fade ends on the original volume.
            Assert.True(Wait.Ticking(_ducker, () => ducked() == original));
        }

        [Theory]
        [InlineData(false, 1.0)]
        [InlineData(true, 1.0)]
        [InlineData(false, 0.5)]
        [InlineData(true, 0.5)]
        public void DynamicDuckLevelFollowsHowFarThePeakIsBetweenTheThresholds(bool micTriggers, double triggerVolume)
        {
            // The trigger plays at 1.0 or 0.5 in different rows, yet the expected duck level stays
            // the same.
            _mic["volume"] = triggerVolume;
            _sessions["a"]["volume"] = triggerVolume;
            Start();
            if (micTriggers)
            {
                Microphone mic = _ducker.Mics[0];
                mic.Trigger = true;
                mic.DynamicOn = true;
                mic.DynamicThreshold = 0.9f;
                _mic["peak"] = 0.7;
                Write();
            }
            else
            {
                Session("a").DynamicOn = true;
                Session("a").DynamicThreshold = 0.9f;
                TriggerA(0.7);
            }
            // b becomes the target only after the trigger is already loud.
            Session("b").Target = true;

            // halfway from 0.5 to 0.9: half of the 90% reduction, so 55% of 0.8, whatever the trigger's own volume
            Assert.True(Wait.Ticking(_ducker, () => Math.Abs(Session("b").Volume - 0.44f) < 0.01f));
        }

        [Fact]
        public void AddedSessionAppearsAndGoesWithItsProcessAndUnpluggedDevicesTakeTheirSessions()
        {
            Start();
            List<DuckerASC> added = new List<DuckerASC>();
            List<DuckerASC> closed = new List<DuckerASC>();
            List<object> removed = new List<object>();
            bool micGone = false;
            // Events are raised without ticks, so Wait.For is enough in this test.
            _ducker.NewSession += s => added.Add(s);
            _ducker.ProcessClosed += s => closed.Add(s);
            _ducker.DeviceRemoved += d => removed.Add(d);
            _ducker.Mics[0].DeviceRemoved += () => micGone = true;

            AddSession("c", "sleep", 1.0, 0.0);
            Write();
            // The new session arrives through NewSession and adds a third entry to the list.
            Assert.True(Wait.For(() => added.Count == 1));
            Assert.Equal(3, _ducker.AudioSessions.Count);
            // Only the process ends; the file still lists c.
            _processes.Last().Kill();
            Assert.True(Wait.For(() => closed.Count == 1));
            // ProcessClosed hands back the same object that NewSession gave.
            Assert.Same(added[0], closed[0]);
            Assert.Equal(2, _ducker.AudioSessions.Count);

            _speakers["state"] = "Unplugged";
            _mic["state"] = "Unplugged";
            Write();
            // One DeviceRemoved for each device.
            Assert.True(Wait.For(() => removed.Count == 2));
            Assert.Empty(_ducker.AudioSessions);
            Assert.Empty(_ducker.Mics);
            Assert.True(micGone);

            _speakers["state"] = "Active";
            _mic["state"] = "Active";
            Write();
            // Only a and b come back: c is still in the file, but its process has ended.
            Assert.True(Wait.For(() => _ducker.AudioSessions.Count == 2 && _ducker.Mics.Count == 1));
        }

        // the session's process ends between the session being listed and the user adding it as a trigger
        [Fact]
        public void TriggerIsMadeForASessionWhoseProcessHasJustEnded()
        {
            Start();
            DuckerASC a = Session("a");
            bool closed = false;
            _ducker.ProcessClosed += s => closed = true;
            // _processes[0] is session a's process, the first one the constructor started.
            _processes[0].Kill();
            Assert.True(Wait.For(() => closed));

            // a is the object taken before its process ended; building a Trigger from it must not
            // throw and must keep a as its Source.
            var trigger = new UserControls.Trigger(a);
            Assert.Same(a, trigger.Source);
        }

        [Fact]
        public void SessionAddedAfterTheDeviceIsRepluggedAppearsOnce()
        {
            Start();
            List<DuckerASC> added = new List<DuckerASC>();
            _ducker.NewSession += s => added.Add(s);
            // Two unplug and plug-in rounds, so managers from earlier pluggings exist when c
            // arrives.
            foreach (string state in new[] { "Unplugged", "Active", "Unplugged", "Active" })
            {
                _speakers["state"] = state;
                Write();
                // Each state has to be seen before the next one is written: 2 sessions while
                // Active, 0 while Unplugged.
                Assert.True(Wait.For(() => _ducker.AudioSessions.Count == (state == "Active" ? 2 : 0)));
            }

            AddSession("c", "sleep", 1.0, 0.0);
            Write();
            // every manager still subscribed raises before the live one, which lists the session
            Assert.True(Wait.For(() => added.Contains(_ducker.AudioSessions.Find(s => s.ProcessID == (int)_sessions["c"]["pid"]))));
            // A second NewSession for c from any manager would make this fail.
            Assert.Single(added, s => s.ProcessID == (int)_sessions["c"]["pid"]);
        }

        [Fact]
        public void TickingGoesOnWhileTheDeviceIsUnpluggedAndPluggedInAgain()
        {
            Start();

            // Null means Tick never threw while the changes were made.
            Assert.Null(TickingThrough(() =>
            {
                // Ten rounds of unplugging and plugging in, which is 20 writes.
                for (int i = 0; i < 10; i++)
                {
                    foreach (string state in new[] { "Unplugged", "Active" })
                    {
                        _speakers["state"] = state;
                        Write();
                        Assert.True(Wait.For(() => _ducker.AudioSessions.Count == (state == "Active" ? 2 : 0)));
                    }
                }
            }));
        }

        [Fact]
        public void TickingGoesOnWhileSessionsComeAndTheirProcessesEnd()
        {
            Start();

            Assert.Null(TickingThrough(() =>
            {
                for (int i = 0; i < 20; i++)
                {
                    // The ids c0 to c19 are all different; each one is dropped from _sessions
                    // after its process ends, so the next file lists only a and b again.
                    AddSession("c" + i, "sleep", 1.0, 0.0);
                    Write();
                    Assert.True(Wait.For(() => _ducker.AudioSessions.Count == 3));
                    _processes.Last().Kill();
                    Assert.True(Wait.For(() => _ducker.AudioSessions.Count == 2));
                    _sessions.Remove("c" + i);
                }
            }));
        }

        /// <summary>
        /// Runs the worker's loop without its pause on a thread of its own while the changes are made, so each
        /// change comes while Tick runs; gives back what Tick threw, if anything.
        /// </summary>
        private Exception TickingThrough(Action changes)
        {
            // The worker sets error on its own thread, and it is read only after Join.
            Exception error = null;
            bool done = false;
            Thread worker = new Thread(() =>
            {
                try
                {
                    while (!done)
                    {
                        _ducker.Tick();
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            worker.Start();
            try
            {
                changes();
            }
            finally
            {
                // Set in finally so the worker stops even when an assertion inside the changes
                // throws; Join makes sure it has stopped before error is returned.
                done = true;
                worker.Join();
            }
            return error;
        }

        [Fact]
        public void ReturnVolumesGivesEveryDuckedSessionAndMicrophoneItsOriginalVolume()
        {
            // A peak of 0.3 keeps the microphone from counting as silent, so it can be ducked.
            _mic["peak"] = 0.3;
            Start();
            Session("b").Target = true;
            _ducker.Mics[0].Target = true;
            TriggerA();
            // Starting from 0.8 and 0.7, both head toward 0.08 and 0.07.
            Assert.True(Wait.Ticking(_ducker, () => Session("b").Volume < 0.1f && _ducker.Mics[0].Volume < 0.1f));

            // Checked right away with no ticks, so the original volumes must be set at once rather
            // than faded back.
            _ducker.ReturnVolumes();

            Assert.Equal(0.8f, Session("b").Volume);
            Assert.Equal(0.7f, _ducker.Mics[0].Volume);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void VolumeChangedElsewhereWhileDuckedBecomesTheOriginal(bool mic)
        {
            _mic["peak"] = 0.3;
            Start();
            Func<float> volume = () => mic ? _ducker.Mics[0].Volume : Session("b").Volume;
            Session("b").Target = !mic;
            _ducker.Mics[0].Target = mic;
            TriggerA();
            Assert.True(Wait.Ticking(_ducker, () => volume() < 0.1f));

            // no ticks while the change comes in, or a duck step could overwrite it before it is seen
            (mic ? _mic : _sessions["b"])["volume"] = 0.5;
            Write();
            // Read back without ticking: the new volume shows up from the file change alone.
            Assert.True(Wait.For(() => volume() == 0.5f));
            // One tick lets the ducker take the new volume as the original.
            Wait.Ticks(_ducker, 1);
            Assert.Equal(0.5f, mic ? _ducker.Mics[0].OriginalVolume : Session("b").OriginalVolume);
            QuietA();

            // The fade back ends on 0.5, not on the volume the source had when it was ducked.
            Assert.True(Wait.Ticking(_ducker, () => volume() == 0.5f));
        }

        [Fact]
        public void TemplateKeyedOnProcessNameMatchesOnlyThatProcess()
        {
            // b is replaced by a tail process, so a and b now have different process names.
            _sessions.Remove("b");
            AddSession("b", "tail", 0.8, 0.0);
            Start();
            DuckerASC a = Session("a");
            // Only the process name identifies a, so the saved template matches by name.
            a.SelectedIdentifiers = new List<string> { "ProcessName" };
            a.Trigger = true;
            // The template is saved while a is a trigger; clearing the flag afterwards leaves the
            // load as the only thing that can set it again.
            _ducker.ReplaceTemplate("Sleep", new List<TemplateDASC> { a.GetTemplate() });
            a.Trigger = false;

            // Of the two processes, only sleep matches, so tail's session b is left alone.
            _ducker.LoadSettings("Sleep");

            Assert.True(Session("a").Trigger);
            Assert.False(Session("b").Trigger);
        }

        [Fact]
        public void SavedTemplateLoadsBackAndWaitsForItsMissingSession()
        {
            Start();
            Session("a").Trigger = true;
            // Custom filter input that is checked again after loading.
            Session("a").Filter.SetRawInput(new List<float> { 1f, 0.5f });
            Session("b").Target = true;
            // A copy of b's template, given the id "c", which AddSession later gives a new
            // session; no live session matches it yet.
            TemplateDASC waiting = Session("b").GetTemplate();
            waiting.TemplateID = "c";
            Assert.True(_ducker.Settings.AddTemplate("Game", new List<TemplateDASC> { Session("a").GetTemplate(), Session("b").GetTemplate(), waiting }));
            // Loading this empty set clears the flags before Game is loaded.
            _ducker.Settings.AddTemplate("Empty", new List<TemplateDASC>());

            _ducker.LoadSettings("Empty");
            Assert.False(Session("a").Trigger || Session("b").Target);
            _ducker.LoadSettings("Game");
            // b comes back as a target only, not as a trigger.
            Assert.True(Session("a").Trigger && Session("b").Target && !Session("b").Trigger);
            Assert.Equal(new[] { 1f, 0.5f }, Session("a").Filter.InputCoefficients);

            DuckerASC appeared = null;
            // Subscribed before c is added, so its arrival is not missed.
            _ducker.NewSession += asc => appeared = asc;
            AddSession("c", "sleep", 1.0, 0.0);
            Write();
            Assert.True(Wait.For(() => appeared != null));
            Assert.True(appeared.Target);
        }

        [Fact]
        public void TheSameSetIsRefusedUnderASecondNameWhetherSavedNowOrLoadedAtTheStart()
        {
            Start();
            Session("a").Trigger = true;
            Session("b").Target = true;
            // as the main window saves: copies of the live sources' templates
            List<TemplateDASC> Listed() => new List<TemplateDASC> { new TemplateDASC(Session("a").GetTemplate()), new TemplateDASC(Session("b").GetTemplate()) };
            Assert.True(_ducker.Settings.AddTemplate("one", Listed()));
            Assert.False(_ducker.Settings.AddTemplate("uno", Listed()));
            _ducker.Settings.DefaultTemplate = "one";
            // Saved with "one" as the default, so the next Start loads it.
            _ducker.SaveSettings();

            Start();
            // Even after a restart, the same content is still recognized under the name "one".
            Assert.False(_ducker.Settings.AddTemplate("uno", Listed()));
            Assert.Equal("one", _ducker.Settings.TemplateName(Listed()));
            // A different threshold makes the set new, so it is accepted under the second name;
            // the names keep the order they were added in.
            Session("a").TriggerThreshold = 0.37f;
            Assert.True(_ducker.Settings.AddTemplate("uno", Listed()));
            Assert.Equal(new[] { "one", "uno" }, _ducker.Settings.TemplateDictionary.Keys);
        }

        // identifiers ticked for a session after its template is saved and loaded change the session, not the saved template
        [Fact]
        public void SavedTemplateKeepsItsIdentifiersWhenTheSessionsChange()
        {
            Start();
            Session("a").Trigger = true;
            Assert.True(_ducker.Settings.AddTemplate("one", new List<TemplateDASC> { new TemplateDASC(Session("a").GetTemplate()) }));
            _ducker.LoadSettings("one");
            // The identifier is added to the live session's list after the load.
            Session("a").SelectedIdentifiers.Add("ProcessName");

            Assert.Equal(new[] { "SessionIdentifier" }, _ducker.Settings.TemplateDictionary["one"][0].IDType);
        }

        // the add-trigger dialog shows the mode (Default or Advanced) of each source chosen in it
        [Fact]
        public void AddTriggerDialogShowsTheModeOfTheChosenSource()
        {
            Start();
            // a is in Default mode and b in Advanced mode.
            Session("a").DefaultTrigger = true;
            using (var dialog = new SelviTec.NewTrigger(_ducker.AudioSessions, new List<Microphone>()))
            {
                dialog.Show();
                // b, a, b: switching back and forth must update the two radio buttons every time,
                // with exactly one checked.
                foreach (DuckerASC chosen in new[] { Session("b"), Session("a"), Session("b") })
                {
                    ControlsTests.Field<ComboBox>(dialog, "comboBox1").SelectedItem = chosen;
                    Assert.Equal(chosen.DefaultTrigger, ControlsTests.Field<RadioButton>(dialog, "radioButton1").Checked);
                    Assert.NotEqual(chosen.DefaultTrigger, ControlsTests.Field<RadioButton>(dialog, "radioButton2").Checked);
                }
            }
            // Only showing the sources in the dialog leaves their modes unchanged.
            Assert.True(Session("a").DefaultTrigger && !Session("b").DefaultTrigger);
        }

        // the add-target dialog follows the volume range of the chosen source only, and of none once closed
        [Fact]
        public void AddTargetDialogLetsGoOfTheSourcesItShowed()
        {
            Start();
            using (var dialog = new SelviTec.NewTarget(_ducker.AudioSessions, _ducker.Mics))
            {
                dialog.Show();
                foreach (DuckerASC chosen in new[] { Session("a"), Session("b") })
                    ControlsTests.Field<ComboBox>(dialog, "comboBox1").SelectedItem = chosen;
                // The microphone was never chosen and a was chosen and then left, so neither has a
                // handler; b is the current choice and does.
                Assert.Null(ControlsTests.Field<Delegate>(_ducker.Mics[0], "MinMaxChanged"));
                Assert.Null(ControlsTests.Field<Delegate>(Session("a"), "MinMaxChanged"));
                Assert.NotNull(ControlsTests.Field<Delegate>(Session("b"), "MinMaxChanged"));
                dialog.Close();
            }
            Assert.Null(ControlsTests.Field<Delegate>(Session("b"), "MinMaxChanged"));
        }

        [Fact]
        public void SettingsAndDefaultTemplateAreBackAfterARestartAndDuckedVolumesAreGivenBack()
        {
            Start();
            Session("b").Target = true;
            // Game holds a, which is not a trigger, and b as a target.
            _ducker.Settings.AddTemplate("Game", new List<TemplateDASC> { Session("a").GetTemplate(), Session("b").GetTemplate() });
            _ducker.Settings.DefaultTemplate = "Game";
            _ducker.Settings.DuckAll = true;
            _ducker.Settings.MouseKeyboardHotkeys.Add(new MouseKeyboardHotkey { Effect = HotkeyEffects.OnOff });
            TriggerA();
            Assert.True(Wait.Ticking(_ducker, () => Session("b").Volume < 0.1f));
            // The volumes are given back before saving, so b is at 0.8 when the settings are
            // written.
            _ducker.ReturnVolumes();
            _ducker.SaveSettings();
            Assert.Equal(0.8f, Session("b").Volume);

            // The new Ducker reads settings.json and applies the default template Game.
            Start();
            Assert.Equal("Game", _ducker.Settings.CurrentTemplateName);
            Assert.True(Session("b").Target && !Session("a").Trigger);
            Assert.True(_ducker.Settings.DuckAll);
            Assert.Equal(HotkeyEffects.OnOff, Assert.Single(_ducker.Settings.MouseKeyboardHotkeys).Effect);
        }
    }

    public class PeakFilterTests
    {
        [Theory]
        [InlineData(true, new float[] { 0.25f, 0.5f, 0.75f, 1f, 1f })]
        [InlineData(false, new float[] { 1f, 1f, 1f, 1f, 1f })]
        public void FilterSmoothsAStepByDefaultAndPassesItThroughOtherwise(bool def, float[] expected)
        {
            // true gives the default smoothing; false passes values straight through.
            PeakFilter filter = new PeakFilter(def);

            // Five calls with a step to 1: the default filter climbs by 0.25 per call, reaches 1
            // on the fourth call and stays there.
            float[] output = expected.Select(e => filter.Filter(1f)).ToArray();

            Assert.Equal(expected, output);
        }

        /// <summary>
        /// The first row's input sums to 0.8 and has no output coefficients; the second uses
        /// feedback. In both, a steady 0.6 must come out as 0.6, while InputCoefficients stay
        /// exactly as given.
        /// </summary>
        [Theory]
        [InlineData(new float[] { 0.5f, 0.5f, -0.2f }, new float[0])]
        [InlineData(new float[] { 1f, -0.5f }, new float[] { 0.5f, 0.2f })]
        public void SetRawInputKeepsASteadyPeakUnchanged(float[] input, float[] output)
        {
            PeakFilter filter = new PeakFilter(false);
            // Output coefficients are set before the raw input, in the same order as the
            // save-and-load test below.
            filter.OutputCoefficients = output;
            filter.SetRawInput(input.ToList());

            float last = 0;
            // 200 calls let the output settle; it is compared to 3 decimal places.
            for (int i = 0; i < 200; i++)
            {
                last = filter.Filter(0.6f);
            }

            Assert.Equal(input, filter.InputCoefficients);
            Assert.Equal(0.6f, last, 3);
        }

        [Fact]
        public void FilterSurvivesSaveAndLoad()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ducker-filter-" + Guid.NewGuid().ToString("N"));
            Settings settings = new Settings(true);
            settings.TriggerPeakFilter.OutputCoefficients = new float[] { 0.3f };
            settings.TriggerPeakFilter.SetRawInput(new List<float> { 1f, -0.5f, 0.25f });
            SaveLoad.SaveSettings(dir, "settings.json", settings);

            PeakFilter loaded = SaveLoad.LoadSettings(dir, "settings.json").TriggerPeakFilter;
            // The folder is removed before the comparisons.
            Directory.Delete(dir, true);

            PeakFilter saved = settings.TriggerPeakFilter;
            Assert.Equal(saved.InputCoefficients, loaded.InputCoefficients);
            Assert.Equal(saved.OutputCoefficients, loaded.OutputCoefficients);
            Assert.Equal(saved.Multiplier, loaded.Multiplier);
            // The same input sequence through both filters must give the same outputs, which
            // checks how they behave and not just their fields.
            Assert.Equal(new[] { 0.2f, 0.9f, 0.1f }.Select(saved.Filter), new[] { 0.2f, 0.9f, 0.1f }.Select(loaded.Filter));
        }
    }

    public class DuckFunctionTests
    {
        [Fact]
        public void ACopyKeepsLimitControl()
        {
            // The copy constructor must carry LimitControl over.
            DuckFunction function = new DuckFunction(false) { LimitControl = true };

            Assert.True(new DuckFunction(function).LimitControl);
        }
    }
}
