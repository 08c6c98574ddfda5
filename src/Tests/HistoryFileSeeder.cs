/*
 * Fills the app's stored history with nine sample Estimate records for testing, using three photos
 * from the app package. Run awaits SeedHistory, which builds each estimate in turn. Each estimate
 * is saved once while empty, then given a modified date a set number of days back, metadata
 * entries and photo copies, and then saved again. AddMediaItem records a MediaItem on the estimate
 * and writes a matching physical file, so each saved entry has a file at its stored path.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.Storage;
using IxteRex.Bridge;
using IxteRex.Types;
using IxteRex.Helpers;
using IxteRex.Logic;

namespace IxteRex.Tests
{
    /// <summary>
    /// Holds static seeding helpers only; no instance state is kept between calls.
    /// </summary>
    public class HistoryFileSeeder
    {
        /// <summary>
        /// Entry point for seeding; the returned task completes only after all nine estimates and
        /// their photo copies have been written.
        /// </summary>
        public static async Task Run()
        {
            try
            {
                await SeedHistory();
            }
            catch (Exception ex)
            {
                ex.ToString();
                // The bare throw rethrows the same exception with its stack trace intact, so the
                // caller sees which seeding step failed.
                throw;
            }

        }

        private static async Task SeedHistory()
        {
            // The three assets are loaded once and reused as copy sources for every estimate, so a
            // missing asset stops the run before any estimate is saved.
            StorageFile photo1 = await StorageFile.GetFileFromApplicationUriAsync(
                   new Uri("ms-appx:///Assets/car1.jpg"));
            StorageFile photo2 = await StorageFile.GetFileFromApplicationUriAsync(
                   new Uri("ms-appx:///Assets/car2.jpg"));
            StorageFile photo3 = await StorageFile.GetFileFromApplicationUriAsync(
                    new Uri("ms-appx:///Assets/car3.jpg"));

            var est = new Estimate();
            await HistoryX.SaveEstimate(est); //Need to save it first so that "CreationDate" is set
            // Dates step back one day per estimate, for example est at now minus 1 day and est4 at
            // now minus 4; est7 and est8 both use minus 7 days, so two entries share a day.
            est.DateModified = DateTime.Now.AddDays(-1);
            est.MetaData.Add("barcode", "AH456");
            est.MetaData.Add("date", "Black Man");
            est.MetaData.Add("Text", "Cheezh");
            // Photos are added after the first save and before the second, so the media list and
            // files are in place when the final SaveEstimate runs.
            await AddMediaItem(est, photo1);
            await AddMediaItem(est, photo2);
            await AddMediaItem(est, photo3);
            await HistoryX.SaveEstimate(est);

            var est2 = new Estimate();
            await HistoryX.SaveEstimate(est2); //Need to save it first so that "CreationDate" is set
            est2.DateModified = DateTime.Now.AddDays(-2);
            est2.MetaData.Add("barcode", "AH456");
            est2.MetaData.Add("date", "White Man");
            est2.MetaData.Add("Text", "Sparrow");
            await AddMediaItem(est2, photo1);
            await HistoryX.SaveEstimate(est2);

            var est3 = new Estimate();
            await HistoryX.SaveEstimate(est3); //Need to save it first so that "CreationDate" is set
            est3.DateModified = DateTime.Now.AddDays(-3);
            est3.MetaData.Add("barcode", "VW123");
            await AddMediaItem(est3, photo2);
            await AddMediaItem(est3, photo3);
            await AddMediaItem(est3, photo1);
            await HistoryX.SaveEstimate(est3);

            var est4 = new Estimate();
            await HistoryX.SaveEstimate(est4); //Need to save it first so that "CreationDate" is set
            est4.DateModified = DateTime.Now.AddDays(-4);
            est4.MetaData.Add("barcode", "ST098");
            est4.MetaData.Add("Text", "Tit");
            await AddMediaItem(est4, photo2);
            await AddMediaItem(est4, photo3);
            await HistoryX.SaveEstimate(est4);

            // est5 gets no metadata and no photos, giving an entry with only its dates set.
            var est5 = new Estimate();
            await HistoryX.SaveEstimate(est5); //Need to save it first so that "CreationDate" is set
            est5.DateModified = DateTime.Now.AddDays(-5);
            await HistoryX.SaveEstimate(est5);

            var est6 = new Estimate();
            await HistoryX.SaveEstimate(est6); //Need to save it first so that "CreationDate" is set
            est6.DateModified = DateTime.Now.AddDays(-6);
            est6.MetaData.Add("barcode", "BG333");
            est6.MetaData.Add("date", "Yellow Man");
            est6.MetaData.Add("Text", "Desert Eagle (B-14)");
            await AddMediaItem(est6, photo1);
            await AddMediaItem(est6, photo2);
            await AddMediaItem(est6, photo3);
            await HistoryX.SaveEstimate(est6);

            var est7 = new Estimate();
            await HistoryX.SaveEstimate(est7); //Need to save it first so that "CreationDate" is set
            est7.DateModified = DateTime.Now.AddDays(-7);
            est7.MetaData.Add("barcode", "TR145");
            est7.MetaData.Add("date", "Violet Man");
            est7.MetaData.Add("Text", "Hawk");
            await AddMediaItem(est7, photo1);
            await AddMediaItem(est7, photo2);
            await AddMediaItem(est7, photo3);
            await HistoryX.SaveEstimate(est7);

            var est8 = new Estimate();
            await HistoryX.SaveEstimate(est8); //Need to save it first so that "CreationDate" is set
            est8.DateModified = DateTime.Now.AddDays(-7);
            est8.MetaData.Add("barcode", "TT456");
            est8.MetaData.Add("date", "Black Man");
            est8.MetaData.Add("Text", "Cheezh");
            await AddMediaItem(est8, photo1);
            await AddMediaItem(est8, photo2);
            await AddMediaItem(est8, photo3);
            await HistoryX.SaveEstimate(est8);

            var est9 = new Estimate();
            await HistoryX.SaveEstimate(est9); //Need to save it first so that "CreationDate" is set
            est9.DateModified = DateTime.Now.AddDays(-8);
            est9.MetaData.Add("barcode", "RR456");
            est9.MetaData.Add("date", "Black Man");
            est9.MetaData.Add("Text", "Cheezh");
            await AddMediaItem(est9, photo1);
            await AddMediaItem(est9, photo2);
            await AddMediaItem(est9, photo3);
            await HistoryX.SaveEstimate(est9);
        }

        /// <summary>
        /// Gets a new relative photo path for the estimate, appends a MediaItem pointing at it and
        /// copies the asset photo to that path, so the record and the file share one path.
        /// </summary>
        private static async Task AddMediaItem(Estimate est, StorageFile assetPhoto)
        {
            var relativePath = PathHelpers.GetNewPhotoPath(est, null);
            est.MediaItems.Add(new MediaItem { RelativePath = relativePath });

            //Create the physical file
            var parentFolder = await FileBridge.CreateFoldersToFile(relativePath);
            // The copy's name comes from the relative path, so the file matches
            // MediaItem.RelativePath; CopyAsync without a collision option fails if a file with
            // that name already exists in the folder.
            await assetPhoto.CopyAsync(parentFolder, IxteRex.Bridge.Path.GetFileName(relativePath));
        }
    }
}
