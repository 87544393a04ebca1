/*
 * Stores the control, mixer handle, handle type and channel count, then runs the base details
 * query once when constructed; the empty override discards the data.
 */
using System;

// ReSharper disable once CheckNamespace
namespace NAudio.Mixer
{
    /// <summary>
    /// A custom mixer control
    /// </summary>
    public class CustomMixerControl : MixerControl
    {
        internal CustomMixerControl(MixerInterop.MIXERCONTROL mixerControl, IntPtr mixerHandle, MixerFlags mixerHandleType,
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
        /// Left empty, so this control keeps nothing from the details pointer.
        /// </summary>
        protected override void GetDetails(IntPtr pDetails)
        {
            // no implementation
        }
    }
}
