// Stands in for the Windows Runtime's imaging (Windows.Graphics.Imaging, BitmapImage) where there is none
// (the Linux test build): decodes, scales and encodes through SkiaSharp, with only the members the app calls.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging
{
    public enum BitmapInterpolationMode { NearestNeighbor = 0, Linear = 1, Cubic = 2, Fant = 3 }

    public sealed class BitmapTransform
    {
        public uint ScaledWidth { get; set; }
        public uint ScaledHeight { get; set; }
        public BitmapInterpolationMode InterpolationMode { get; set; }
    }

    public sealed class BitmapDecoder
    {
        internal SKBitmap Bitmap { get; private set; }

        public uint PixelWidth => (uint)Bitmap.Width;
        public uint PixelHeight => (uint)Bitmap.Height;

        public static Task<BitmapDecoder> CreateAsync(IRandomAccessStream stream)
        {
            var bitmap = SKBitmap.Decode(stream.Stream);
            if (bitmap == null)
                throw new InvalidDataException("No imaging component suitable to complete this operation was found.");
            return Task.FromResult(new BitmapDecoder { Bitmap = bitmap });
        }
    }

    public sealed class BitmapEncoder
    {
        private IRandomAccessStream stream;
        private BitmapDecoder decoder;

        public BitmapTransform BitmapTransform { get; } = new BitmapTransform();

        public static Task<BitmapEncoder> CreateForTranscodingAsync(IRandomAccessStream stream, BitmapDecoder bitmapDecoder)
        {
            return Task.FromResult(new BitmapEncoder { stream = stream, decoder = bitmapDecoder });
        }

        // Writes the decoder's image, scaled by BitmapTransform, as a JPEG over the stream.
        public Task FlushAsync()
        {
            var source = decoder.Bitmap;
            int width = BitmapTransform.ScaledWidth > 0 ? (int)BitmapTransform.ScaledWidth : source.Width;
            int height = BitmapTransform.ScaledHeight > 0 ? (int)BitmapTransform.ScaledHeight : source.Height;
            var sampling = BitmapTransform.InterpolationMode == BitmapInterpolationMode.Cubic
                ? new SKSamplingOptions(SKCubicResampler.Mitchell)
                : new SKSamplingOptions(SKFilterMode.Linear);
            using (var scaled = source.Resize(new SKImageInfo(width, height), sampling))
            using (var data = scaled.Encode(SKEncodedImageFormat.Jpeg, 90))
            {
                var output = stream.Stream;
                output.Position = 0;
                data.SaveTo(output);
                output.SetLength(output.Position);
                output.Flush();
            }
            return Task.CompletedTask;
        }
    }
}

namespace Windows.UI.Xaml.Media
{
}

namespace Windows.UI.Xaml.Media.Imaging
{
    public sealed class BitmapImage
    {
        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }

        public Task SetSourceAsync(IRandomAccessStream streamSource)
        {
            using (var codec = SKCodec.Create(streamSource.Stream))
            {
                if (codec == null)
                    throw new InvalidDataException("The image is unrecognized.");
                PixelWidth = codec.Info.Width;
                PixelHeight = codec.Info.Height;
            }
            return Task.CompletedTask;
        }
    }
}
