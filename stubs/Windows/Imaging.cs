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

    // Reads the image's size when it is made and its pixels only when they are asked for, from the
    // stream it was made on, so that stream must stay open and unchanged until then.
    public sealed class BitmapDecoder
    {
        private IRandomAccessStream stream;
        private long start;

        public uint PixelWidth { get; private set; }
        public uint PixelHeight { get; private set; }

        public static Task<BitmapDecoder> CreateAsync(IRandomAccessStream stream)
        {
            var decoder = new BitmapDecoder { stream = stream, start = stream.Stream.Position };
            var info = SKBitmap.DecodeBounds(decoder.Read());
            if (info.Width == 0)
                throw new InvalidDataException("No imaging component suitable to complete this operation was found.");
            decoder.PixelWidth = (uint)info.Width;
            decoder.PixelHeight = (uint)info.Height;
            return Task.FromResult(decoder);
        }

        internal SKBitmap Decode()
        {
            return SKBitmap.Decode(Read()) ?? throw new InvalidDataException("The image data is corrupt.");
        }

        private byte[] Read()
        {
            var bytes = new MemoryStream();
            stream.Stream.Position = start;
            stream.Stream.CopyTo(bytes);
            stream.Stream.Position = start;
            return bytes.ToArray();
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

        // Writes the decoder's image, scaled by BitmapTransform, as a JPEG over the stream, which it does not truncate.
        public Task FlushAsync()
        {
            // This always writes JPEG at quality 90. The Windows encoder from
            // CreateForTranscodingAsync keeps the source image's format.
            using var source = decoder.Decode();
            int width = BitmapTransform.ScaledWidth > 0 ? (int)BitmapTransform.ScaledWidth : source.Width;
            int height = BitmapTransform.ScaledHeight > 0 ? (int)BitmapTransform.ScaledHeight : source.Height;
            // NearestNeighbor and Fant get linear filtering here, unlike Windows, which applies
            // each mode as named.
            var sampling = BitmapTransform.InterpolationMode == BitmapInterpolationMode.Cubic
                ? new SKSamplingOptions(SKCubicResampler.Mitchell)
                : new SKSamplingOptions(SKFilterMode.Linear);
            using (var scaled = source.Resize(new SKImageInfo(width, height), sampling))
            using (var data = scaled.Encode(SKEncodedImageFormat.Jpeg, 90))
            {
                var output = stream.Stream;
                output.Position = 0;
                data.SaveTo(output);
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
