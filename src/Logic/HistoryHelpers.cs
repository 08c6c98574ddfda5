/*
 * Deletes, clones and purges saved estimates together with their photo files, pairing HistoryX
 * calls for the records with FileBridge calls for the files. Deleting removes the photos before
 * the record. Cloning saves the copy once to get an ID, copies each photo to a path built from
 * that copy, then saves again with the new paths.
 */
using System;
using System.Threading.Tasks;
using IxteRex.Bridge;
using IxteRex.Helpers;
using IxteRex.Types;

namespace IxteRex.Logic
{
    public class HistoryHelpers
    {
        public static async Task DeleteEstWithPhotos(Estimate est)
        {
            await DeleteEstPhotos(est);
            await HistoryX.DeleteEstimate(est.Id);
        }

        public static async Task DeleteEstPhotos(Estimate est)
        {
            foreach (var item in est.MediaItems)
                await FileBridge.Delete(item.RelativePath);

            // Only the first item's folder is removed; an estimate with no media items skips this
            // step.
            if (est.MediaItems.Count > 0)
                await FileBridge.DeleteFolderWithFiles(Path.GetFileFolderPath(est.MediaItems[0].RelativePath));
        }

        public static async Task<Estimate> CloneEstimateWithPhotos(Estimate source)
        {
            var newEst = HelpMethods.DeepClone(source);

            newEst.Id = -1;
            newEst.SendType = SendType.Manual;

            await HistoryX.SaveEstimate(newEst); // so we have an ID for copy

            foreach (var item in newEst.MediaItems)
            {
                var fileName = Path.GetFileName(item.RelativePath);
                // The new path is built from the clone, which is why the clone is saved before
                // this loop runs.
                var newPath = PathHelpers.GetNewPhotoPath(newEst, fileName);

                await FileBridge.Copy(item.RelativePath, newPath);

                item.RelativePath = newPath; // update relative path
            }

            await HistoryX.SaveEstimate(newEst); // re-save with corrected relative image paths

            return newEst;
        }

        public static async Task DeleteEstimatesWithPhotos(HistoryType historyType)
        {
            var ests = await HistoryX.GetEstimates(historyType);

            foreach (var est in ests)
            {
                await DeleteEstWithPhotos(est);
            }
        }

        public static async Task<int> ClearOldEstimates()
        {
            int clearedCount = 0;

            var ests = await HistoryX.GetAllEstimates();

            foreach (var est in ests)
            {
                // An estimate last modified 31 days ago is counted and deleted; one modified 29
                // days ago is kept.
                if (est.DateModified < DateTime.Now.AddDays(-30))
                {
                    clearedCount++;

                    await HistoryHelpers.DeleteEstWithPhotos(est);
                }
            }

            return clearedCount;
        }
    }
}
