// Stand-in for the FFImageLoading library's CachedImage (the registry does not serve the
// library): a view that loads its ImageSource, reads the image's own header for its size and
// reports it through Success. It draws nothing; the platform stand-in prints what it holds.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Cache;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static bool FixedOnMeasureBehavior { get; set; }

        public static readonly BindableProperty SourceProperty = BindableProperty.Create(
            nameof(Source), typeof(ImageSource), typeof(CachedImage), null, propertyChanged: OnSourceChanged);

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public double DownsampleHeight { get; set; }

        public bool FadeAnimationEnabled { get; set; }

        /// <summary>
        /// What the last load of Source found; null before it or when Source is not an image.
        /// </summary>
        public ImageInformation ImageInformation { get; private set; }

        public event EventHandler<CachedImageEvents.SuccessEventArgs> Success;

        static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            _ = ((CachedImage)bindable).LoadAsync((ImageSource)newValue);
        }

        async Task LoadAsync(ImageSource source)
        {
            ImageInformation info = null;
            try
            {
                info = ReadHeader(await OpenAsync(source));
            }
            catch (Exception)
            {
                info = null;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                // A newer source may have been set while this one loaded.
                if (!ReferenceEquals(source, Source))
                    return;
                ImageInformation = info;
                InvalidateMeasure();
                if (info != null)
                    Success?.Invoke(this, new CachedImageEvents.SuccessEventArgs(info));
            });
        }

        static async Task<Stream> OpenAsync(ImageSource source)
        {
            switch (source)
            {
                case StreamImageSource streamSource:
                    return await streamSource.Stream(CancellationToken.None);
                case FileImageSource fileSource:
                    return File.OpenRead(fileSource.File);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Width and height from a PNG header (big-endian at bytes 16 and 20); null for anything
        /// else.
        /// </summary>
        static ImageInformation ReadHeader(Stream stream)
        {
            if (stream == null)
                return null;
            using (stream)
            {
                var header = new byte[24];
                int read = 0;
                while (read < header.Length)
                {
                    int n = stream.Read(header, read, header.Length - read);
                    if (n <= 0)
                        return null;
                    read += n;
                }
                if (header[0] != 0x89 || header[1] != (byte)'P' || header[2] != (byte)'N' || header[3] != (byte)'G')
                    return null;
                return new ImageInformation(BigEndian(header, 16), BigEndian(header, 20));
            }
        }

        static int BigEndian(byte[] data, int index)
        {
            return (data[index] << 24) | (data[index + 1] << 16) | (data[index + 2] << 8) | data[index + 3];
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            if (ImageInformation == null)
                return new SizeRequest(Size.Zero);
            return new SizeRequest(new Size(ImageInformation.OriginalWidth, ImageInformation.OriginalHeight));
        }
    }

    public static class CachedImageEvents
    {
        public class SuccessEventArgs : EventArgs
        {
            public SuccessEventArgs(ImageInformation imageInformation)
            {
                ImageInformation = imageInformation;
            }

            public ImageInformation ImageInformation { get; }
        }
    }
}

namespace FFImageLoading.Cache
{
    public class ImageInformation
    {
        public ImageInformation(int originalWidth, int originalHeight)
        {
            OriginalWidth = originalWidth;
            OriginalHeight = originalHeight;
        }

        public int OriginalWidth { get; }
        public int OriginalHeight { get; }
    }
}
