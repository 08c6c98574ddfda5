/*
 * Runs three checks on the history store in turn, each seeding estimates with HistoryFileSeeder
 * and throwing an Exception on the first mismatch. They confirm that deleting History and Unsent
 * estimates removes the records and their media files, that cloning gives each media item a new
 * path whose file exists, and that ClearOldEstimates removes aged estimates with their files. The
 * checks share one database and file store, so the later two first delete what earlier ones left.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IxteRex.Bridge;
using IxteRex.Logic;
using IxteRex.Types;

namespace IxteRex.Tests
{
    public class HistoryPhotoTest
    {
        public static async Task Start()
        {
            try
            {
                // Wiping the database first makes the seeded estimates the only ones DeleteAllTest
                // sees.
                await HistoryDb.DeleteAll();
                await DeleteAllTest();
                await CloneTest();
                await ClearOldTest();
            }
            catch (Exception ex)
            {
                ex.ToString();
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        private static async Task DeleteAllTest()
        {
            await HistoryFileSeeder.Run();

            // Read before deletion so each media path can still be checked on disk afterwards.
            var all = await HistoryX.GetAllEstimates();
            await HistoryHelpers.DeleteEstimatesWithPhotos(HistoryType.History);
            await HistoryHelpers.DeleteEstimatesWithPhotos(HistoryType.Unsent);

            foreach (var item in all)
            {
                foreach (var media in item.MediaItems)
                {
                    var exists = await FileBridge.Exists(media.RelativePath);
                    if (exists)
                        throw new Exception("Deleted file exists: " + media.RelativePath);
                }
            }

            all = await HistoryX.GetAllEstimates();
            // Deleting both HistoryType values must leave no seeded estimate behind.
            if (all.Count != 0)
                throw new Exception("Not all estimates were deleted");
        }

        private static async Task CloneTest()
        {
            await HistoryHelpers.DeleteEstimatesWithPhotos(HistoryType.History);
            await HistoryHelpers.DeleteEstimatesWithPhotos(HistoryType.Unsent);

            await HistoryFileSeeder.Run();
            var all = await HistoryX.GetAllEstimates();
            // Relies on the seeder creating at least one estimate; an empty list throws here.
            var est = all[0];
            var clone = await HistoryHelpers.CloneEstimateWithPhotos(est);
            // Loops over the source count, so the clone needs at least as many media items.
            for (var i = 0; i < est.MediaItems.Count; i++)
            {
                if (est.MediaItems[i].RelativePath == clone.MediaItems[i].RelativePath)
                    throw new Exception("Same file path!");

                var exists = await FileBridge.Exists(clone.MediaItems[i].RelativePath);
                if (!exists)
                    throw new Exception("Cloned file doesn't exist");
            }
        }

        private static async Task ClearOldTest()
        {
            await HistoryHelpers.DeleteEstimatesWithPhotos(HistoryType.History);
            await HistoryHelpers.DeleteEstimatesWithPhotos(HistoryType.Unsent);

            await HistoryFileSeeder.Run();

            var all = await HistoryX.GetAllEstimates();
            var est = all[0];
            var est2 = all[1];
            // Both estimates are aged 40 days, and exactly these two must be cleared, so the other
            // seeded estimates have to stay.
            est.DateModified = DateTime.Now.AddDays(-40);
            est2.DateModified = DateTime.Now.AddDays(-40);

            await HistoryX.SaveEstimate(est);
            await HistoryX.SaveEstimate(est2);

            var clearedSize = await HistoryHelpers.ClearOldEstimates();
            if (clearedSize != 2)
                throw new Exception("Cleared size is not 2");

            var estInDb = await HistoryX.GetEstimate(est.Id, true);
            var est2InDb = await HistoryX.GetEstimate(est2.Id, true);

            if (estInDb != null || est2InDb != null)
                throw new Exception("Cleared ests were not deleted from db");

            // The in-memory copies still hold the media paths after the database rows are gone.
            foreach (var media in est.MediaItems)
            {
                var exists = await FileBridge.Exists(media.RelativePath);
                if (exists)
                    throw new Exception("Deleted file exists: " + media.RelativePath);
            }

            foreach (var media in est2.MediaItems)
            {
                var exists = await FileBridge.Exists(media.RelativePath);
                if (exists)
                    throw new Exception("Deleted file exists: " + media.RelativePath);
            }
        }
    }
}
