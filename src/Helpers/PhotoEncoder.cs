/*
 * Shrinks or enlarges photos so the shorter side equals a minimum size, keeping the aspect ratio,
 * and re-encodes them in the same format. ProcessPhotoAsync writes a resized copy under a new path
 * for an estimate, records it as a media item and saves the estimate. ProcessPhoto resizes a file
 * in place. Both resize paths use the same shorter-side rule.
 */
using System;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Media.Imaging;
using IxteRex.Types;
using IxteRex.Logic;


namespace IxteRex.Helpers
{
    public class PhotoEncoder
    {
        /// <summary>
        /// Does nothing when inputPhoto is null. The resized copy goes into a new path from
        /// PathHelpers, and the estimate is saved only after the media item is added.
        /// </summary>
        public static async Task ProcessPhotoAsync(StorageFile inputPhoto, Estimate curEst, bool fromGallery = false)
        {
            if (inputPhoto != null)
            {
                // Taken before resizing, so the stamp marks when processing started rather than
                // when the resize ended.
                var now = DateTime.Now;
                string resizedPhotoPath = PathHelpers.GetNewPhotoPath(curEst);
                // The folders must exist before a file can be obtained at that path.
                await Bridge.FileBridge.CreateFoldersToFile(resizedPhotoPath);
                StorageFile resizedImageFile = await Bridge.FileBridge.PathToFile(resizedPhotoPath, true);

                await PhotoEncoder.ResizeImageOrig(inputPhoto, Consts.MinPhotoSize, resizedImageFile);

                // In a custom format, "/" and ":" become the current culture's date and time
                // separators.
                string timeStamp = now.ToString("dd/MM/yy HH:mm:ss");

                curEst.MediaItems.Add(new MediaItem(resizedPhotoPath, timeStamp, true));

                // The source is deleted only after the resize has read it. Photos picked from the
                // gallery stay where they are.
                if (!fromGallery)
                {
                    await inputPhoto.DeleteAsync();
                }

                await HistoryX.SaveEstimate(curEst);
            }
        }

        /// <summary>
        /// Overwrites the file at photoPath with its resized version.
        /// </summary>
        public static async Task ProcessPhoto(string photoPath)
        {
            StorageFile photoFile = await Bridge.FileBridge.PathToFile(photoPath, false);

            await ResizeImage(photoFile, Consts.MinPhotoSize);
        }

        private static async Task ResizeImage(StorageFile inputFile, int requestedMinSide)
        {
            BitmapDecoder decoder;
            // A copy in memory: the decoder reads its pixels only when the encoder flushes, over the same file.
            IRandomAccessStream source = new InMemoryRandomAccessStream();
            using (IRandomAccessStreamWithContentType stream = await inputFile.OpenReadAsync())
            {
                await RandomAccessStream.CopyAsync(stream, source);
                source.Seek(0);
                decoder = await BitmapDecoder.CreateAsync(source);
            }

            uint originalWidth = decoder.PixelWidth;
            uint originalHeight = decoder.PixelHeight;

            using (IRandomAccessStream writeStream = await inputFile.OpenAsync(FileAccessMode.ReadWrite))
            {
                // Truncates the file so bytes from a longer original cannot trail the new, shorter
                // encoding.
                writeStream.Size = 0;
                BitmapEncoder encoder = await BitmapEncoder.CreateForTranscodingAsync(writeStream, decoder);

                // With a minimum of 1000, a 4000x3000 landscape gives heightRatio 1/3, so the
                // width becomes (uint)(4000/3) = 1333 and the height 1000. A 3000x4000 portrait
                // mirrors this. A square becomes 1000x1000. Smaller images are scaled up.
                double widthRatio = (double)requestedMinSide / originalWidth;
                double heightRatio = (double)requestedMinSide / originalHeight;

                uint scaledWidth = (uint)requestedMinSide;
                uint scaledHeight = (uint)requestedMinSide;


                if (originalWidth > originalHeight)
                {
                    // Landscape
                    scaledWidth = (uint)(heightRatio * originalWidth);
                }
                else
                {
                    // Portrait or equal
                    scaledHeight = (uint)(widthRatio * originalHeight);
                }

                encoder.BitmapTransform.InterpolationMode = BitmapInterpolationMode.Cubic;
                encoder.BitmapTransform.ScaledHeight = scaledHeight;
                encoder.BitmapTransform.ScaledWidth = scaledWidth;

                await encoder.FlushAsync();
            }
        }

        /// <summary>
        /// Writes into the resizedImageFile it is given and returns that same file.
        /// </summary>
        public static async Task<IStorageFile> ResizeImageOrig(StorageFile sourceFile, int requestedMinSide, StorageFile resizedImageFile)
        {
            using (IRandomAccessStreamWithContentType stream = await sourceFile.OpenReadAsync())
            {
                BitmapDecoder decoder = await BitmapDecoder.CreateAsync(stream);

                uint originalWidth = decoder.PixelWidth;
                uint originalHeight = decoder.PixelHeight;

                // The encoder stays inside the source stream's using block because the decoder
                // still reads from that stream during FlushAsync.
                using (IRandomAccessStream fileStream = await resizedImageFile.OpenAsync(FileAccessMode.ReadWrite))
                {
                    BitmapEncoder encoder = await BitmapEncoder.CreateForTranscodingAsync(fileStream, decoder);


                    double widthRatio = (double)requestedMinSide / originalWidth;
                    double heightRatio = (double)requestedMinSide / originalHeight;

                    uint scaledWidth = (uint)requestedMinSide;
                    uint scaledHeight = (uint)requestedMinSide;

                    if (originalWidth > originalHeight)
                    {
                        // Landscape
                        scaledWidth = (uint)(heightRatio * originalWidth);
                    }
                    else
                    {
                        // Portrait or equal
                        scaledHeight = (uint)(widthRatio * originalHeight);
                    }


                    encoder.BitmapTransform.InterpolationMode = BitmapInterpolationMode.Cubic;
                    encoder.BitmapTransform.ScaledHeight = scaledHeight;
                    encoder.BitmapTransform.ScaledWidth = scaledWidth;

                    await encoder.FlushAsync();
                }
            }
            return resizedImageFile;
        }
    }
}
