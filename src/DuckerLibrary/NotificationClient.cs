using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace DuckerLibrary
{
    /// <summary>
    /// Receives Windows' endpoint notifications and passes state changes (a device enabled, disabled, unplugged or
    /// removed) on as OnDeviceStateChangedEvent.
    /// </summary>
    public class NotificationClient : IMMNotificationClient
    {
        public delegate void DeviceStateChangedEventHandler(string deviceId, DeviceState newState);
        public event DeviceStateChangedEventHandler OnDeviceStateChangedEvent;

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            Logger.Log.AddEntry("Device " + deviceId + " state changed: " + newState);
            OnDeviceStateChangedEvent?.Invoke(deviceId, newState);
        }

        public void OnDeviceAdded(string pwstrDeviceId)
        {
        }

        public void OnDeviceRemoved(string deviceId)
        {
        }

        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
        }
    }
}
