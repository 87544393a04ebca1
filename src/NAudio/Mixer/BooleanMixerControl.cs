/*
 * Wraps a mixer control holding one on/off value: reads go through the base class's details
 * refresh, and writes marshal a boolean details struct to mixerSetControlDetails.
 */
using System;
using System.Runtime.InteropServices;

// ReSharper disable once CheckNamespace
namespace NAudio.Mixer
{
    /// <summary>
    /// A boolean mixer control
    /// </summary>
    public class BooleanMixerControl : MixerControl
    {
        private MixerInterop.MIXERCONTROLDETAILS_BOOLEAN boolDetails;

        internal BooleanMixerControl(MixerInterop.MIXERCONTROL mixerControl, IntPtr mixerHandle, MixerFlags mixerHandleType, int nChannels)
        {
            this.mixerControl = mixerControl;
            this.mixerHandle = mixerHandle;
            this.mixerHandleType = mixerHandleType;
            this.nChannels = nChannels;
            mixerControlDetails = new MixerInterop.MIXERCONTROLDETAILS();
            GetControlDetails();
        }

        protected override void GetDetails(IntPtr pDetails)
        {
            // Copies the unmanaged boolean details at pDetails into boolDetails, the cached copy
            // that Value reads.
            boolDetails = (MixerInterop.MIXERCONTROLDETAILS_BOOLEAN)Marshal.PtrToStructure(pDetails,
            typeof(MixerInterop.MIXERCONTROLDETAILS_BOOLEAN));
        }

        /// <summary>
        /// Boolean value
        /// </summary>
        public bool Value
        {
            get
            {
                // Calls GetControlDetails before each read; only an fValue of exactly 1 counts as
                // true, so 2 reads as false.
                GetControlDetails();
                return boolDetails.fValue == 1;
            }
            set
            {
                    boolDetails.fValue = value ? 1 : 0;
                    // Copies the struct into a newly allocated unmanaged buffer for the API call
                    // to read.
                    mixerControlDetails.paDetails = Marshal.AllocHGlobal(Marshal.SizeOf(boolDetails));
                    Marshal.StructureToPtr(boolDetails, mixerControlDetails.paDetails, false);
                    try
                    {
                        // Any result other than NoError throws MmException naming
                        // mixerSetControlDetails.
                        MmException.Try(MixerInterop.mixerSetControlDetails(mixerHandle, ref mixerControlDetails,
                            MixerFlags.Mixer | mixerHandleType), "mixerSetControlDetails");
                    }
                    finally
                    {
                        // Runs even when the call throws, so the buffer is freed on every path.
                        Marshal.FreeHGlobal(mixerControlDetails.paDetails);
                    }
            }
        }
    }
}
