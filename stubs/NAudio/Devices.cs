// Stand-in for NAudio's (1.10.0) MMDeviceEnumerator, MMDeviceCollection, MMDevice, AudioEndpointVolume and
// AudioMeterInformation: the endpoints are the devices of the tester's audio file (see AudioSystem.cs), the volume
// is the endpoint's current volume and the peak the file's "peak".
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using NAudio.CoreAudioApi.Interfaces;

namespace NAudio.CoreAudioApi
{
    public class MMDeviceEnumerator
    {
        const int E_NOTFOUND = unchecked((int)0x80070490);

        public MMDeviceEnumerator()
        {
            AudioSystem.Refresh();
        }

        public MMDeviceCollection EnumerateAudioEndPoints(DataFlow dataFlow, DeviceState dwStateMask)
        {
            AudioSystem.Refresh();
            lock (AudioSystem.Sync)
            {
                return new MMDeviceCollection(AudioSystem.Endpoints
                    .Where(a => (dataFlow == DataFlow.All || a.Flow == dataFlow) && (a.State & dwStateMask) != 0)
                    .Select(a => new MMDevice(a)).ToList());
            }
        }

        public MMDevice GetDevice(string id)
        {
            AudioSystem.Refresh();
            lock (AudioSystem.Sync)
            {
                EndpointEntry e = AudioSystem.Endpoints.Find(a => a.Id == id);
                if (e == null)
                {
                    throw new COMException("Element not found.", E_NOTFOUND);
                }
                return new MMDevice(e);
            }
        }

        /// <summary>
        /// The first active device of that flow in the file, whatever the role.
        /// </summary>
        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role)
        {
            AudioSystem.Refresh();
            lock (AudioSystem.Sync)
            {
                EndpointEntry e = AudioSystem.Endpoints.Find(a => a.Flow == dataFlow && a.State == DeviceState.Active);
                if (e == null)
                {
                    throw new COMException("Element not found.", E_NOTFOUND);
                }
                return new MMDevice(e);
            }
        }

        public int RegisterEndpointNotificationCallback(IMMNotificationClient client)
        {
            lock (AudioSystem.Sync)
            {
                AudioSystem.Clients.Add(client);
            }
            return 0;
        }

        public int UnregisterEndpointNotificationCallback(IMMNotificationClient client)
        {
            lock (AudioSystem.Sync)
            {
                AudioSystem.Clients.Remove(client);
            }
            return 0;
        }
    }

    public class MMDeviceCollection : IEnumerable<MMDevice>
    {
        readonly List<MMDevice> _devices;

        internal MMDeviceCollection(List<MMDevice> devices)
        {
            _devices = devices;
        }

        public int Count
        {
            get { return _devices.Count; }
        }

        public MMDevice this[int index]
        {
            get { return _devices[index]; }
        }

        public IEnumerator<MMDevice> GetEnumerator()
        {
            return _devices.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class MMDevice
    {
        readonly EndpointEntry _endpoint;
        AudioSessionManager _audioSessionManager;

        internal MMDevice(EndpointEntry endpoint)
        {
            _endpoint = endpoint;
        }

        public string ID
        {
            get { return _endpoint.Id; }
        }

        public string FriendlyName
        {
            get { return _endpoint.Name; }
        }

        public string DeviceFriendlyName
        {
            get { return _endpoint.DeviceName; }
        }

        public DataFlow DataFlow
        {
            get { return _endpoint.Flow; }
        }

        public AudioSessionManager AudioSessionManager
        {
            get
            {
                if (_audioSessionManager == null)
                {
                    _audioSessionManager = new AudioSessionManager(_endpoint);
                }
                return _audioSessionManager;
            }
        }

        public AudioEndpointVolume AudioEndpointVolume
        {
            // NAudio caches one AudioEndpointVolume per MMDevice, but this stub builds a new one
            // on each read. Every instance reads and sets the same endpoint volume.
            get { return new AudioEndpointVolume(_endpoint); }
        }

        public AudioMeterInformation AudioMeterInformation
        {
            get { return new AudioMeterInformation(_endpoint); }
        }
    }

    public class AudioEndpointVolume
    {
        readonly AudioNode _node;

        internal AudioEndpointVolume(AudioNode node)
        {
            _node = node;
        }

        public float MasterVolumeLevelScalar
        {
            get { return _node.Level; }
            set { AudioSystem.SetLevel(_node, value); }
        }
    }

    public class AudioMeterInformation
    {
        readonly AudioNode _node;

        internal AudioMeterInformation(AudioNode node)
        {
            _node = node;
        }

        public float MasterPeakValue
        {
            get { return _node.Peak; }
        }
    }
}
