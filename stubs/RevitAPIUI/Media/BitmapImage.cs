// Stand-in for WPF's System.Windows.Media.Imaging.BitmapImage (PresentationCore.dll), which
// Revit's ribbon takes; decodes the file with System.Drawing instead of WPF.

using System.Drawing;
using System.IO;

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// A picture read from a file at construction, as WPF does: a missing file throws
    /// FileNotFoundException (or DirectoryNotFoundException), data that is no picture throws
    /// NotSupportedException.
    /// </summary>
    public class BitmapImage : ImageSource
    {
        private readonly Bitmap mBitmap;
        private readonly double mDpiX;
        private readonly double mDpiY;

        /// <summary>
        /// Reads the picture at <paramref name="uriSource"/> (an absolute file URI or path).
        /// </summary>
        public BitmapImage(Uri uriSource)
        {
            if (uriSource == null)
            {
                throw new ArgumentNullException("uriSource");
            }
            if (!uriSource.IsAbsoluteUri)
            {
                throw new IOException("Cannot locate resource '" + uriSource.OriginalString + "'.");
            }
            if (!uriSource.IsFile)
            {
                throw new NotSupportedException("The URI prefix is not recognized: " + uriSource.OriginalString);
            }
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
                    mDpiX = decoded.HorizontalResolution > 0 ? decoded.HorizontalResolution : 96.0;
                    mDpiY = decoded.VerticalResolution > 0 ? decoded.VerticalResolution : 96.0;
                    mBitmap = new Bitmap(decoded);
                }
            }
            catch (ArgumentException e)
            {
                throw new NotSupportedException("No imaging component suitable to complete this operation was found.", e);
            }
            catch (OutOfMemoryException e)
            {
                // GDI+ reports undecodable data this way.
                throw new NotSupportedException("No imaging component suitable to complete this operation was found.", e);
            }
        }

        /// <summary>The address the picture was read from.</summary>
        public Uri UriSource { get; private set; }

        /// <summary>Width in pixels.</summary>
        public int PixelWidth
        {
            get { return mBitmap.Width; }
        }

        /// <summary>Height in pixels.</summary>
        public int PixelHeight
        {
            get { return mBitmap.Height; }
        }

        /// <summary>Width in device-independent units (1/96 inch).</summary>
        public override double Width
        {
            get { return mBitmap.Width * 96.0 / mDpiX; }
        }

        /// <summary>Height in device-independent units (1/96 inch).</summary>
        public override double Height
        {
            get { return mBitmap.Height * 96.0 / mDpiY; }
        }

        /// <summary>Stand-in only: the decoded picture (do not dispose it).</summary>
        public override Bitmap Bitmap
        {
            get { return mBitmap; }
        }
    }
}
