/*
 * Runs a save-and-reload check on estimate storage. It first checks the history database, saves an
 * estimate with metadata and media items, then reloads and compares it. It then adds a metadata
 * key, saves and reloads again, and throws on any mismatch.
 */
using System;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Core;
using IxteRex.Logic;

using static IxteRex.Helpers.HelpMethods;
using IxteRex.Types;

namespace IxteRex.Tests
{
    public class HistoryXTest
    {
        public static async Task Start()
        {
            await HistoryDb.CheckDatabase();
            try
            {
                await LoadSaveTest();
            }
            catch (Exception e)
            {
                 e.ToString();
                // Rethrowing with a bare throw keeps the original stack trace.
                throw;
            }
        }

        private static async Task LoadSaveTest()
        {
            // Starts from an empty store so that earlier runs cannot affect the result.
            await HistoryDb.DeleteAll();

            var saved = new Estimate();
            saved.ServerId = 10;
            saved.MetaData.Add("metaKey1", "metaValue1");
            saved.MetaData.Add("metaKey2", "metaValue2");
            saved.MediaItems.Add(new MediaItem() {RelativePath = "Path1"});
            saved.MediaItems.Add(new MediaItem() { RelativePath = "Path2" });
            // The clone is taken before saving, and the Id is copied to it afterward because the
            // save sets it on saved.
            var expected = saved.DeepClone();
            await HistoryX.SaveEstimate(saved);
            expected.Id = saved.Id;

            var back1 = await HistoryX.GetEstimate(saved.Id, true);
            // The timestamp is copied from the loaded copy so that it does not fail the
            // comparison.
            expected.DateModified = back1.DateModified;
            if (!back1.CompareEqual(expected))
                throw new Exception("Estimates not equal. Case1");
            
            back1.MetaData.Add("metaKey3", "metaValue3");
            expected.MetaData.Add("metaKey3", "metaValue3");

            // Saving and reloading the same Id checks that the third key is stored with the first
            // two.
            await HistoryX.SaveEstimate(back1);
            var back2 = await HistoryX.GetEstimate(saved.Id, true);
            if (!back2.CompareEqual(expected))
                throw new Exception("Estimates not equal. Case2");
        }
    }
}
