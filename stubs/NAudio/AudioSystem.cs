// Stand-in for Windows' audio system behind NAudio.CoreAudioApi: the endpoints and their sessions.
// A tester drives it with a JSON file named by the environment variable DUCKER_AUDIO_FILE, a list of devices:
//   [ { "id": "spk", "name": "Speakers (USB Audio)", "deviceName": "USB Audio", "flow": "Render", "state": "Active",
//       "sessions": [ { "id": "s1", "pid": 1234, "displayName": "", "iconPath": "", "identifier": "s1",
//                       "instanceIdentifier": "s1", "systemSounds": false, "state": "Active", "volume": 0.8, "peak": 0.3 } ] },
//     { "id": "mic", "name": "Microphone (USB Mic)", "deviceName": "USB Mic", "flow": "Capture", "state": "Active",
//       "volume": 0.7, "peak": 0.0 } ]
// flow: Render or Capture; device state: Active, Disabled, NotPresent or Unplugged; session state: Active, Inactive
// or Expired. Defaults: volume 1, peak 0, states Active, identifiers the session id. Ids are unique in the file;
// pid must be a running process. No variable or no file means no devices; an empty file counts as being written
// (write [] for none). The file is polled every 50 ms (and read at once by each enumerator call); on a change: a new
// session raises OnSessionCreated on its device's session managers made since the device last left, a session's
// state or display name change reaches its registered handlers, a session left out expires, a device's new state
// (or a new device) reaches every IMMNotificationClient,
// a device left out becomes NotPresent, peaks take the file's values, and a volume whose file value differs from
// the previous file value becomes the current volume (a change made elsewhere). Volumes the program sets read back
// exactly as set. The current volume of every session and capture device is written to "<file>.volumes", one
// "<id> <volume>" line each, whenever one changes. Pointing the variable at another file (only code in the same
// process can) swaps the whole audio system: the old devices are reported NotPresent, then forgotten together with
// the registered notification clients, so set it before creating the Ducker.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using NAudio.CoreAudioApi.Interfaces;
using Newtonsoft.Json;

namespace NAudio.CoreAudioApi
{
    internal class AudioNode
    {
        public string Id { get; set; } = "";
        public float Volume { get; set; } = 1f;
        public float Peak { get; set; }

        [JsonIgnore]
        public float Level;
    }

    internal class EndpointEntry : AudioNode
    {
        public delegate void SessionCreatedEventHandler(SessionEntry session);
        public event SessionCreatedEventHandler SessionCreated;

        public string Name { get; set; } = "";
        public string DeviceName { get; set; } = "";
        public DataFlow Flow { get; set; }
        DeviceState _state = DeviceState.Active;

        /// <summary>
        /// A device that leaves takes the session managers made for it along, as Windows' die with their endpoint:
        /// they raise no more SessionCreated; managers made after it is back do.
        /// </summary>
        public DeviceState State
        {
            get { return _state; }
            set
            {
                _state = value;
                if (value != DeviceState.Active)
                {
                    SessionCreated = null;
                }
            }
        }
        public List<SessionEntry> Sessions { get; set; } = new List<SessionEntry>();

        public void RaiseSessionCreated(SessionEntry session)
        {
            SessionCreated?.Invoke(session);
        }
    }

    internal class SessionEntry : AudioNode, IAudioSessionControl
    {
        public uint Pid { get; set; }
        public string DisplayName { get; set; } = "";
        public string IconPath { get; set; } = "";
        public string Identifier { get; set; }
        public string InstanceIdentifier { get; set; }
        public bool SystemSounds { get; set; }
        public string State { get; set; } = "Active";

        [JsonIgnore]
        public List<IAudioSessionEvents> Clients = new List<IAudioSessionEvents>();
        Guid _groupingId = Guid.Empty;

        public int GetState(out AudioSessionState state)
        {
            state = (AudioSessionState)Enum.Parse(typeof(AudioSessionState), "AudioSessionState" + State, true);
            return 0;
        }

        public int GetDisplayName(out string displayName)
        {
            displayName = DisplayName;
            return 0;
        }

        public int SetDisplayName(string displayName, Guid eventContext)
        {
            DisplayName = displayName;
            return 0;
        }

        public int GetIconPath(out string iconPath)
        {
            iconPath = IconPath;
            return 0;
        }

        public int SetIconPath(string iconPath, Guid eventContext)
        {
            IconPath = iconPath;
            return 0;
        }

        public int GetGroupingParam(out Guid groupingId)
        {
            groupingId = _groupingId;
            return 0;
        }

        public int SetGroupingParam(Guid groupingId, Guid eventContext)
        {
            _groupingId = groupingId;
            return 0;
        }

        public int RegisterAudioSessionNotification(IAudioSessionEvents client)
        {
            lock (AudioSystem.Sync)
            {
                Clients.Add(client);
            }
            return 0;
        }

        public int UnregisterAudioSessionNotification(IAudioSessionEvents client)
        {
            lock (AudioSystem.Sync)
            {
                Clients.Remove(client);
            }
            return 0;
        }
    }

    /// <summary>
    /// The devices and sessions read from the tester's file, the registered notification clients, and the poll
    /// that follows the file.
    /// </summary>
    internal static class AudioSystem
    {
        public const string FileVariable = "DUCKER_AUDIO_FILE";
        public static readonly object Sync = new object();
        public static List<EndpointEntry> Endpoints = new List<EndpointEntry>();
        public static List<IMMNotificationClient> Clients = new List<IMMNotificationClient>();

        static List<EndpointEntry> _listed = new List<EndpointEntry>();
        static string _path = null;
        static string _text = null;

        static AudioSystem()
        {
            Thread poll = new Thread(Poll);
            poll.IsBackground = true;
            poll.Start();
        }

        static void Poll()
        {
            while (true)
            {
                Thread.Sleep(50);
                try
                {
                    Refresh();
                }
                catch (Exception)
                {
                    // a file that can't be written (its folder gone) must not end the poll
                }
            }
        }

        /// <summary>
        /// Reads the file named by the variable and, if it changed, takes it in and then raises the callbacks
        /// (outside the lock). A file that doesn't parse or is empty (being written) is read again on the next poll.
        /// </summary>
        public static void Refresh()
        {
            List<Action> events = new List<Action>();
            lock (Sync)
            {
                string path = Environment.GetEnvironmentVariable(FileVariable) ?? "";
                List<EndpointEntry> read;
                string text;
                try
                {
                    text = File.Exists(path) ? File.ReadAllText(path) : null;
                    if (path == _path && text == _text)
                    {
                        return;
                    }
                    read = text == null ? new List<EndpointEntry>() : JsonConvert.DeserializeObject<List<EndpointEntry>>(text);
                }
                catch (Exception ex) when (ex is IOException || ex is JsonException)
                {
                    return;
                }
                if (read == null)
                {
                    return;
                }
                bool newFile = path != _path;
                _path = path;
                _text = text;
                Merge(read, newFile, events);
                WriteVolumes();
            }
            foreach (Action a in events)
            {
                try
                {
                    a();
                }
                catch (Exception)
                {
                    // each callback stands alone, as Windows delivers each notification on its own
                }
            }
        }

        /// <summary>
        /// Another file is another audio system: the old devices are reported NotPresent, then forgotten along with
        /// the registered notification clients, which keeps tests that each use their own file apart.
        /// </summary>
        static void Merge(List<EndpointEntry> read, bool newFile, List<Action> events)
        {
            foreach (EndpointEntry gone in Endpoints.Where(a => a.State != DeviceState.NotPresent && (newFile || !read.Any(b => b.Id == a.Id))))
            {
                gone.State = DeviceState.NotPresent;
                NotifyClients(events, c => c.OnDeviceRemoved(gone.Id));
                NotifyClients(events, c => c.OnDeviceStateChanged(gone.Id, DeviceState.NotPresent));
            }
            if (newFile)
            {
                Endpoints.Clear();
                Clients.Clear();
            }
            _listed.Clear();
            foreach (EndpointEntry e in read)
            {
                EndpointEntry old = Endpoints.Find(a => a.Id == e.Id);
                if (old == null)
                {
                    e.Level = e.Volume;
                    e.Sessions.ForEach(s => s.Level = s.Volume);
                    Endpoints.Add(e);
                    _listed.Add(e);
                    NotifyClients(events, c => c.OnDeviceAdded(e.Id));
                    NotifyClients(events, c => c.OnDeviceStateChanged(e.Id, e.State));
                    continue;
                }
                _listed.Add(old);
                TakeLevels(old, e);
                if (old.State != e.State)
                {
                    old.State = e.State;
                    NotifyClients(events, c => c.OnDeviceStateChanged(old.Id, e.State));
                }
                foreach (SessionEntry s in e.Sessions)
                {
                    SessionEntry olds = old.Sessions.Find(a => a.Id == s.Id);
                    if (olds == null)
                    {
                        s.Level = s.Volume;
                        old.Sessions.Add(s);
                        events.Add(() => old.RaiseSessionCreated(s));
                        continue;
                    }
                    TakeLevels(olds, s);
                    if (olds.DisplayName != s.DisplayName)
                    {
                        olds.DisplayName = s.DisplayName;
                        NotifySession(events, olds, c => { Guid context = Guid.Empty; c.OnDisplayNameChanged(s.DisplayName, ref context); });
                    }
                    if (!string.Equals(olds.State, s.State, StringComparison.OrdinalIgnoreCase))
                    {
                        olds.State = s.State;
                        s.GetState(out AudioSessionState state);
                        NotifySession(events, olds, c => c.OnStateChanged(state));
                    }
                }
                foreach (SessionEntry gone in old.Sessions.Where(a => !e.Sessions.Any(b => b.Id == a.Id)).ToList())
                {
                    old.Sessions.Remove(gone);
                    gone.State = "Expired";
                    NotifySession(events, gone, c => c.OnStateChanged(AudioSessionState.AudioSessionStateExpired));
                }
            }
        }

        static void TakeLevels(AudioNode old, AudioNode read)
        {
            old.Peak = read.Peak;
            if (old.Volume != read.Volume)
            {
                old.Volume = read.Volume;
                old.Level = read.Volume;
            }
        }

        static void NotifyClients(List<Action> events, Action<IMMNotificationClient> call)
        {
            foreach (IMMNotificationClient client in Clients.ToArray())
            {
                events.Add(() => call(client));
            }
        }

        static void NotifySession(List<Action> events, SessionEntry session, Action<IAudioSessionEvents> call)
        {
            foreach (IAudioSessionEvents client in session.Clients.ToArray())
            {
                events.Add(() => call(client));
            }
        }

        /// <summary>
        /// Windows refuses a volume outside 0..1 (E_INVALIDARG).
        /// </summary>
        public static void SetLevel(AudioNode node, float level)
        {
            if (level < 0 || level > 1)
            {
                throw new ArgumentOutOfRangeException("level", level, "Volume must be between 0 and 1");
            }
            lock (Sync)
            {
                if (node.Level != level)
                {
                    node.Level = level;
                    WriteVolumes();
                }
            }
        }

        static void WriteVolumes()
        {
            if (_path == "")
            {
                return;
            }
            StringBuilder sb = new StringBuilder();
            foreach (EndpointEntry e in _listed)
            {
                if (e.Flow == DataFlow.Capture)
                {
                    sb.AppendLine(e.Id + " " + e.Level.ToString("R", CultureInfo.InvariantCulture));
                }
                foreach (SessionEntry s in e.Sessions)
                {
                    sb.AppendLine(s.Id + " " + s.Level.ToString("R", CultureInfo.InvariantCulture));
                }
            }
            string file = _path + ".volumes";
            File.WriteAllText(file + ".tmp", sb.ToString());
            if (File.Exists(file))
            {
                File.Replace(file + ".tmp", file, null);
            }
            else
            {
                File.Move(file + ".tmp", file);
            }
        }
    }
}
