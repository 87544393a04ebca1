/*
 * Stores the control, mixer handle, handle type and channel count, then runs the base details
 * query once when constructed; the empty override discards the list text data.
 */
using System;

// ReSharper disable once CheckNamespace
namespace NAudio.Mixer
{
    /// <summary>
    /// A list text mixer controol
    /// </summary>
    public class ListTextMixerControl : MixerControl
    {
        internal ListTextMixerControl(MixerInterop.MIXERCONTROL mixerControl, IntPtr mixerHandle, MixerFlags mixerHandleType,
            int nChannels)
        {
            this.mixerControl = mixerControl;
            this.mixerHandle = mixerHandle;
            this.mixerHandleType = mixerHandleType;
            this.nChannels = nChannels;
            mixerControlDetails = new MixerInterop.MIXERCONTROLDETAILS();
            GetControlDetails();
        }

        /// <summary>
        /// Left empty, so no list entries are read from the details pointer.
        /// </summary>
        protected override void GetDetails(IntPtr pDetails)
        {
            // no implementation
        }
    }
}
