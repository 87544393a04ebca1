// Stand-in for NAudio's (1.10.0) AudioSessionManager, SessionCollection, AudioSessionControl and
// SimpleAudioVolume: the sessions are those the tester's audio file lists under a device (see AudioSystem.cs);
// a session added to the file raises OnSessionCreated (not once the device has left), and state or display name
// changes reach the registered IAudioSessionEventsHandler.
using System;
using System.Collections.Generic;
using System.Linq;
using NAudio.CoreAudioApi.Interfaces;

namespace NAudio.CoreAudioApi
{
    public class AudioSessionManager
    {
        public delegate void SessionCreatedDelegate(object sender, IAudioSessionControl newSession);
        public event SessionCreatedDelegate OnSessionCreated;

        readonly EndpointEntry _endpoint;

        internal AudioSessionManager(EndpointEntry endpoint)
        {
            _endpoint = endpoint;
            _endpoint.SessionCreated += Endpoint_SessionCreated;
        }

        private void Endpoint_SessionCreated(SessionEntry session)
        {
            OnSessionCreated?.Invoke(this, session);
        }

        public SessionCollection Sessions
        {
            get
            {
                lock (AudioSystem.Sync)
                {
                    return new SessionCollection(_endpoint.Sessions.ToList());
                }
            }
        }
    }

    public class SessionCollection
    {
        readonly List<SessionEntry> _sessions;

        internal SessionCollection(List<SessionEntry> sessions)
        {
            _sessions = sessions;
        }

        public int Count
        {
            get { return _sessions.Count; }
        }

        public AudioSessionControl this[int index]
        {
            get { return new AudioSessionControl(_sessions[index]); }
        }
    }

    public class AudioSessionControl : IDisposable
    {
        readonly SessionEntry _session;
        AudioSessionEventsCallback _callback;

        public AudioSessionControl(IAudioSessionControl audioSessionControl)
        {
            // In this stub, anything other than a session read from the audio file fails this cast
            // with InvalidCastException, unlike NAudio's class, which wraps any
            // IAudioSessionControl it is given.
            _session = (SessionEntry)audioSessionControl;
        }

        public uint GetProcessID
        {
            get { return _session.Pid; }
        }

        public bool IsSystemSoundsSession
        {
            get { return _session.SystemSounds; }
        }

        public string GetSessionIdentifier
        {
            get { return _session.Identifier ?? _session.Id; }
        }

        public string GetSessionInstanceIdentifier
        {
            get { return _session.InstanceIdentifier ?? GetSessionIdentifier; }
        }

        public string IconPath
        {
            get
            {
                _session.GetIconPath(out string iconPath);
                return iconPath;
            }
        }

        public AudioSessionState State
        {
            get
            {
                _session.GetState(out AudioSessionState state);
                return state;
            }
        }

        public SimpleAudioVolume SimpleAudioVolume
        {
            get { return new SimpleAudioVolume(_session); }
        }

        public AudioMeterInformation AudioMeterInformation
        {
            get { return new AudioMeterInformation(_session); }
        }

        public void RegisterEventClient(IAudioSessionEventsHandler eventClient)
        {
            _callback = new AudioSessionEventsCallback(eventClient);
            _session.RegisterAudioSessionNotification(_callback);
        }

        public void Dispose()
        {
            if (_callback != null)
            {
                _session.UnregisterAudioSessionNotification(_callback);
                _callback = null;
            }
        }
    }

    public class SimpleAudioVolume
    {
        readonly AudioNode _node;

        internal SimpleAudioVolume(AudioNode node)
        {
            _node = node;
        }

        public float Volume
        {
            get { return _node.Level; }
            // In this stub, a volume set here reaches no registered handler's OnVolumeChanged, and
            // neither does a volume changed in the audio file, unlike Windows, which calls
            // OnSimpleVolumeChanged on each client registered for the session.
            set { AudioSystem.SetLevel(_node, value); }
        }
    }

    /// <summary>
    /// Passes the session's notifications on to the program's handler, as NAudio's class of this name does.
    /// </summary>
    internal class AudioSessionEventsCallback : IAudioSessionEvents
    {
        readonly IAudioSessionEventsHandler _handler;

        public AudioSessionEventsCallback(IAudioSessionEventsHandler handler)
        {
            _handler = handler;
        }

        public int OnDisplayNameChanged(string displayName, ref Guid eventContext)
        {
            _handler.OnDisplayNameChanged(displayName);
            return 0;
        }

        public int OnIconPathChanged(string iconPath, ref Guid eventContext)
        {
            _handler.OnIconPathChanged(iconPath);
            return 0;
        }

        public int OnSimpleVolumeChanged(float volume, bool isMuted, ref Guid eventContext)
        {
            _handler.OnVolumeChanged(volume, isMuted);
            return 0;
        }

        public int OnChannelVolumeChanged(uint channelCount, IntPtr newVolumes, uint channelIndex, ref Guid eventContext)
        {
            _handler.OnChannelVolumeChanged(channelCount, newVolumes, channelIndex);
            return 0;
        }

        public int OnGroupingParamChanged(ref Guid groupingId, ref Guid eventContext)
        {
            _handler.OnGroupingParamChanged(ref groupingId);
            return 0;
        }

        public int OnStateChanged(AudioSessionState state)
        {
            _handler.OnStateChanged(state);
            return 0;
        }

        public int OnSessionDisconnected(AudioSessionDisconnectReason disconnectReason)
        {
            _handler.OnSessionDisconnected(disconnectReason);
            return 0;
        }
    }
}
