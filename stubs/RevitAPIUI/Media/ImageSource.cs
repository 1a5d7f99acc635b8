// Stand-in for WPF's System.Windows.Media.ImageSource and System.Windows.Media.Imaging.BitmapImage
// (PresentationCore.dll), which Revit's ribbon takes; WPF does not run under Mono, so the picture
// is decoded and held with System.Drawing.

using System.Drawing;
using System.IO;

namespace System.Windows.Media
{
    /// <summary>A picture that ribbon buttons show.</summary>
    public abstract class ImageSource
    {
        internal ImageSource()
        {
        }

        /// <summary>Stand-in only (the host draws it): the decoded picture.</summary>
        public abstract Bitmap Bitmap { get; }
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// A picture read from a file at construction, as WPF does: a missing file throws, data that is
    /// no picture throws NotSupportedException.
    /// </summary>
    public class BitmapImage : ImageSource
    {
        private readonly Bitmap mBitmap;

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
            // Read through a FileStream so that MONO_IOMAP maps a path written with backslashes.
            var data = new MemoryStream();
            using (var file = new FileStream(uriSource.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                file.CopyTo(data);
            }
            data.Position = 0;
            try
            {
                using (Image decoded = Image.FromStream(data))
                {
                    mBitmap = new Bitmap(decoded);
                }
            }
            catch (ArgumentException e)
            {
                throw new NotSupportedException("No imaging component suitable to complete this operation was found.", e);
            }
        }

        public Uri UriSource { get; private set; }

        public int PixelWidth
        {
            get { return mBitmap.Width; }
        }

        public override Bitmap Bitmap
        {
            get { return mBitmap; }
        }
    }
}
