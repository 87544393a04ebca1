// Stand-in for NAudio's (1.10.0) Core Audio callback and session interfaces, as NAudio declares them (without
// the COM attributes). The stand-in's sessions implement IAudioSessionControl; the program implements the
// handler and notification interfaces, and the stand-in calls them when the tester's audio file changes.
using System;

namespace NAudio.CoreAudioApi.Interfaces
{
    public interface IAudioSessionEventsHandler
    {
        void OnVolumeChanged(float volume, bool isMuted);
        void OnDisplayNameChanged(string displayName);
        void OnIconPathChanged(string iconPath);
        void OnChannelVolumeChanged(uint channelCount, IntPtr newVolumes, uint channelIndex);
        void OnGroupingParamChanged(ref Guid groupingId);
        void OnStateChanged(AudioSessionState state);
        void OnSessionDisconnected(AudioSessionDisconnectReason disconnectReason);
    }

    public interface IAudioSessionEvents
    {
        int OnDisplayNameChanged(string displayName, ref Guid eventContext);
        int OnIconPathChanged(string iconPath, ref Guid eventContext);
        int OnSimpleVolumeChanged(float volume, bool isMuted, ref Guid eventContext);
        int OnChannelVolumeChanged(uint channelCount, IntPtr newVolumes, uint channelIndex, ref Guid eventContext);
        int OnGroupingParamChanged(ref Guid groupingId, ref Guid eventContext);
        int OnStateChanged(AudioSessionState state);
        int OnSessionDisconnected(AudioSessionDisconnectReason disconnectReason);
    }

    public interface IAudioSessionControl
    {
        int GetState(out AudioSessionState state);
        int GetDisplayName(out string displayName);
        int SetDisplayName(string displayName, Guid eventContext);
        int GetIconPath(out string iconPath);
        int SetIconPath(string iconPath, Guid eventContext);
        int GetGroupingParam(out Guid groupingId);
        int SetGroupingParam(Guid groupingId, Guid eventContext);
        int RegisterAudioSessionNotification(IAudioSessionEvents client);
        int UnregisterAudioSessionNotification(IAudioSessionEvents client);
    }

    public interface IMMNotificationClient
    {
        void OnDeviceStateChanged(string deviceId, NAudio.CoreAudioApi.DeviceState newState);
        void OnDeviceAdded(string pwstrDeviceId);
        void OnDeviceRemoved(string deviceId);
        void OnDefaultDeviceChanged(NAudio.CoreAudioApi.DataFlow flow, NAudio.CoreAudioApi.Role role, string defaultDeviceId);
        void OnPropertyValueChanged(string pwstrDeviceId, NAudio.CoreAudioApi.PropertyKey key);
    }
}
