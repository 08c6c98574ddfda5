using System.Threading.Tasks;
using Xunit;

// The app's state (its folder, settings and database) is global: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxteRex.Tests
{
    // The app's own self-tests (src/Tests), run on a UI thread as the app runs them.
    public class SelfTests : IAsyncLifetime
    {
        // As App.OnLaunched does before any page reads or saves an estimate.
        public Task InitializeAsync() => IxteRex.Logic.HistoryDb.CheckDatabase();

        public Task DisposeAsync() => Task.CompletedTask;

        /// <summary>
        /// Each fact runs one of the app's self-test entry points. A failure inside it faults the
        /// returned task and fails the fact.
        /// </summary>
        [Fact]
        public Task HistoryDb() => UiThread.Run(HistoryDbTest.Start);

        [Fact]
        public Task HistoryX() => UiThread.Run(HistoryXTest.Start);

        [Fact]
        public Task HistoryPhoto() => UiThread.Run(HistoryPhotoTest.Start);
    }
}
