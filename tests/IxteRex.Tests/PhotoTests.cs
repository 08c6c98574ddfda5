/*
 * Drives photo handling end to end against the shared CaptureServer. Source JPEGs are drawn with
 * SkiaSharp into the app's folder through FileBridge. PhotoEncoder then scales them into an
 * estimate, or Uploader compresses and sends them, and the tests check the saved estimate, the
 * file sizes and what the server stored. The expected sizes show the shorter side ending at 1024
 * pixels, with the longer side scaled and rounded down. AppSettings and the database are global,
 * so each test sets the settings it reads.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IxteRex.Bridge;
using Path = System.IO.Path;
using IxteRex.Helpers;
using IxteRex.Logic;
using IxteRex.Types;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;

namespace IxteRex.Tests
{
    /// <summary>
    /// xUnit passes the one CaptureServer of the "CaptureServer" collection to every test class in
    /// it, so the photos and JSON it receives land under a single DataFolder.
    /// </summary>
    [Collection("CaptureServer")]
    public class PhotoTests : IAsyncLifetime
    {
        private readonly CaptureServer server;

        public PhotoTests(CaptureServer server)
        {
            this.server = server;
        }

        // As App.OnLaunched does before any page saves an estimate.
        public Task InitializeAsync() => HistoryDb.CheckDatabase();

        public Task DisposeAsync() => Task.CompletedTask;

        [Fact]
        public async Task PhotosAreScaledToMinPhotoSizeIntoTheEstimate()
        {
            // -1 with true gives an estimate that has not been saved yet, and processing a photo
            // gives it an Id that the reload below uses.
            var est = await HistoryX.GetEstimate(-1, true);
            var camera = await WriteJpeg("temp/camera.jpg", 1600, 1200);
            var gallery = await WriteJpeg("temp/gallery.jpg", 1200, 1800);

            // With false the temporary source file is gone afterwards; with true, the gallery
            // case, it stays where it was.
            await PhotoEncoder.ProcessPhotoAsync(camera, est, false);
            await PhotoEncoder.ProcessPhotoAsync(gallery, est, true);

            Assert.False(await FileBridge.Exists("temp/camera.jpg"));
            Assert.True(await FileBridge.Exists("temp/gallery.jpg"));
            var saved = await HistoryX.GetEstimate(est.Id, false);
            Assert.Equal(2, saved.MediaItems.Count);
            Assert.All(saved.MediaItems, item => Assert.True(item.IsCompressed));
            Assert.All(saved.MediaItems, item => Assert.StartsWith("Photos/" + est.Id + "/", item.RelativePath));
            // 1600x1200 has 1200 as its shorter side, so the width becomes 1600 * 1024 / 1200 =
            // 1365.33, taken as 1365. The 1200x1800 photo becomes 1024x1536, and the items stay in
            // the order they were processed.
            Assert.Equal((1365, 1024), await Size(saved.MediaItems[0].RelativePath));
            Assert.Equal((1024, 1536), await Size(saved.MediaItems[1].RelativePath));
        }

        [Fact]
        public async Task UploadSendsPhotosAndEstimate()
        {
            // Uploader reads these global settings into the JSON it sends, checked below as
            // accCode, createdBy and email.
            AppSettings.AccountCode = "DEMO-1";
            AppSettings.CreatedBy = "Ann Smith";
            AppSettings.Email = "ann@example.com";
            var est = await HistoryX.GetEstimate(-1, true);
            est.MetaData["reg"] = "AB12CDE";
            est.MetaData["owner"] = "Bob";
            await PhotoEncoder.ProcessPhotoAsync(await WriteJpeg("temp/a.jpg", 1400, 1100), est, false);
            var raw = PathHelpers.GetNewPhotoPath(est, "raw.jpg");
            await WriteJpeg(raw, 1100, 2000);
            // This item is added without PhotoEncoder, so it starts uncompressed and full size
            // until the upload handles it.
            est.MediaItems.Add(new MediaItem(raw, "11/12/26 10:00:00"));

            await Uploader.UploadEstimate(est);

            Assert.True(est.MediaItems[1].IsCompressed);
            // 1100x2000 scaled to a shorter side of 1024 gives 2000 * 1024 / 1100 = 1861.8,
            // rounded down to 1861.
            Assert.Equal((1024, 1861), await Size(raw));
            // Compressed in place: the file ends where its JPEG ends, with nothing of the larger raw photo after it.
            var compressed = File.ReadAllBytes((await FileBridge.PathToFile(raw)).Path);
            // IndexOf finds the first end-of-image marker, so this only passes when that marker is
            // the file's last two bytes.
            Assert.Equal(compressed.Length - 2, compressed.AsSpan().IndexOf(new byte[] { 0xFF, 0xD9 }));
            // The server files each estimate as estimates/ServerId.json, so a ServerId has been
            // set by the time the upload returns.
            var sent = JObject.Parse(File.ReadAllText(Path.Combine(server.DataFolder, "estimates", est.ServerId + ".json")));
            Assert.Equal("DEMO-1", (string)sent["accCode"]);
            Assert.Equal("Ann Smith", (string)sent["createdBy"]);
            Assert.Equal("ann@example.com", (string)sent["email"]);
            Assert.Equal("AB12CDE", (string)sent["metaData"]["reg"]);
            Assert.Equal("11/12/26 10:00:00", (string)sent["photos"][1]["date"]);
            // Photo i in the JSON matches media item i: its URL comes from that item's Amazon
            // path, and the server holds the same bytes at that path.
            foreach (var (item, i) in est.MediaItems.Select((item, i) => (item, i)))
            {
                var amazonPath = PathHelpers.GetAmazonPath(est, item);
                Assert.Equal(PathHelpers.GetAmazonUrl(amazonPath), (string)sent["photos"][i]["url"]);
                var local = await FileBridge.PathToFile(item.RelativePath);
                Assert.Equal(File.ReadAllBytes(local.Path), File.ReadAllBytes(Path.Combine(server.DataFolder, "photos", amazonPath)));
            }
        }

        [Fact]
        public async Task UploadWithAnUnknownAccountThrowsTheServersError()
        {
            AppSettings.AccountCode = "NO-SUCH-ACCOUNT";
            var est = await HistoryX.GetEstimate(-1, true);
            await PhotoEncoder.ProcessPhotoAsync(await WriteJpeg("temp/b.jpg", 1300, 1300), est, false);

            var error = await Assert.ThrowsAsync<Exception>(() => Uploader.UploadEstimate(est));

            Assert.Equal("Unknown account code: NO-SUCH-ACCOUNT", error.Message);
            // A failed upload leaves ServerId at -1.
            Assert.Equal(-1, est.ServerId);
        }

        private static async Task<Windows.Storage.StorageFile> WriteJpeg(string relPath, int width, int height)
        {
            await FileBridge.CreateFoldersToFile(relPath);
            var file = await FileBridge.PathToFile(relPath, true);
            using (var bitmap = new SKBitmap(width, height))
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.SteelBlue);
                // The orange circle keeps the image from being a single colour. Integer division
                // here can drop half a pixel.
                canvas.DrawCircle(width / 2, height / 2, Math.Min(width, height) / 3, new SKPaint { Color = SKColors.Orange });
                File.WriteAllBytes(file.Path, bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
            }
            return file;
        }

        /// <summary>
        /// Returns the decoded width and height of a file given by its path relative to the app's
        /// folder.
        /// </summary>
        private static async Task<(int, int)> Size(string relPath)
        {
            var file = await FileBridge.PathToFile(relPath);
            using (var bitmap = SKBitmap.Decode(file.Path))
                return (bitmap.Width, bitmap.Height);
        }
    }
}
