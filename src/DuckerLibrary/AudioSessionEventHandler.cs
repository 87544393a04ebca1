/*
 * Turns NAudio's audio session callbacks into two C# events. Display name changes and state
 * changes are passed on to any subscribers. The channel volume, grouping, icon path, disconnect
 * and volume callbacks are accepted and do nothing.
 */
using NAudio.CoreAudioApi.Interfaces;
using System;

namespace DuckerLibrary
{
    class AudioSessionEventHandler : IAudioSessionEventsHandler
    {
        public delegate void DisplayNameChangedEventHandler(String name);
        public delegate void StateChangedEventHandler(NAudio.CoreAudioApi.Interfaces.AudioSessionState state);
        public event DisplayNameChangedEventHandler DisplayNameChanged;
        public event StateChangedEventHandler StateChanged;

        string name;

        public void OnChannelVolumeChanged(uint count, IntPtr newVolumes, uint index)
        {

        }

        public void OnDisplayNameChanged(string name)
        {
            // The null check skips raising the event when nobody has subscribed, because invoking
            // a null delegate throws.
            if (DisplayNameChanged != null)
            {
                DisplayNameChanged(name);
            }
        }

        public void OnGroupingParamChanged(ref Guid groupingID)
        {

        }

        public void OnIconPathChanged(string iconPath)
        {

        }

        public void OnSessionDisconnected(AudioSessionDisconnectReason reason)
        {

        }

        public void OnStateChanged(AudioSessionState state)
        {
            if (StateChanged != null)
            {
                StateChanged(state);
            }
        }

        public void OnVolumeChanged(float volume, bool isMuted)
        {

        }

        public AudioSessionEventHandler()
        {
        }

        /// <summary>
        /// Copies the session's Name into the private name field; the forwarded events pass their
        /// own arguments instead.
        /// </summary>
        public AudioSessionEventHandler(DuckerASC dASC)
        {
            name = dASC.Name;
        }
    }
}
