// The images of the original resources (na, speaker, microphone) are missing, so each property
// returns a new blank (transparent) bitmap in their place.
using System.Drawing;

namespace UserControls.Properties
{
    internal static class Resources
    {
        internal static Bitmap na
        {
            get { return new Bitmap(32, 32); }
        }

        internal static Bitmap speaker
        {
            get { return new Bitmap(32, 32); }
        }

        internal static Bitmap microphone
        {
            get { return new Bitmap(32, 32); }
        }
    }
}
