// Stand-in for WPF's System.Windows.Media.ImageSource (PresentationCore.dll), which Revit's
// ribbon takes; WPF does not run under Mono, so the picture is held as a System.Drawing image.

namespace System.Windows.Media
{
    /// <summary>
    /// A picture that ribbon buttons show.
    /// </summary>
    public abstract class ImageSource
    {
        internal ImageSource()
        {
        }

        /// <summary>Width in device-independent units (1/96 inch).</summary>
        public abstract double Width { get; }

        /// <summary>Height in device-independent units (1/96 inch).</summary>
        public abstract double Height { get; }

        /// <summary>
        /// Stand-in only (the host draws it): the decoded picture. Do not dispose it.
        /// </summary>
        public abstract System.Drawing.Bitmap Bitmap { get; }
    }
}
