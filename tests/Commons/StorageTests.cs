/*
 * Checks that KeyValueStorageService persists values and that DebugLogService logs through it. A
 * restart is played by a new instance reading the same store after the first has finished. The log
 * test covers the level filter, the line cap, a save that waits, the start marker written on
 * restart, and whole lines when a read runs during heavy writing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ObviVik.Commons.Services;
using Xunit;

namespace Tests.Commons
{
    /// <summary>Both use the one cache file under the user's local data folder, so they run one after the other.</summary>
    public class StorageTests
    {
        [Fact]
        public async Task KeyValueStorageKeepsValuesAcrossARestartAndGivesTheDefaultWhenMissingOrExpired()
        {
            var storage = new KeyValueStorageService();
            await storage.Store("kv-a", new[] { 1, 2 });
            await storage.Store("kv-b", "b");
            await storage.Store("kv-short", "s", TimeSpan.FromMilliseconds(200));
            await storage.Store("kv-long", "l", TimeSpan.FromHours(1));
            Assert.Equal("s", await storage.Get<string>("kv-short"));
            await storage.Remove("kv-b");
            // Shutdown is awaited before the second instance is made, so the second one finds what
            // the first stored.
            await storage.Shutdown();
            // The 300 ms wait outlasts kv-short's 200 ms lifetime, so the restarted read finds it
            // expired, while kv-long's hour keeps it.
            await Task.Delay(300);

            var restarted = new KeyValueStorageService();
            Assert.Equal(new[] { 1, 2 }, await restarted.Get<int[]>("kv-a"));
            Assert.Equal("l", await restarted.Get<string>("kv-long"));
            Assert.Null(await restarted.Get<string>("kv-b"));
            Assert.Null(await restarted.Get<string>("kv-short"));
            // A missing key gives the type's default, which is null for references and 0 for int.
            Assert.Equal(0, await restarted.Get<int>("kv-missing"));

            await restarted.Clear();
            Assert.Null(await restarted.Get<int[]>("kv-a"));
        }

        [Fact]
        public async Task DebugLogKeepsLevelsAboveTheMinimumAndAtMostMaxLinesAcrossARestart()
        {
            var storage = new KeyValueStorageService();
            // Removing the saved log first keeps an earlier run's lines out of the counts below.
            await storage.Remove("DebugLogService");
            // Minimum level Info with at most 3 lines.
            IDebugLogService log = new DebugLogService(LogLevel.Info, 3, storage);

            // Debug is below Info and is dropped. Of the four kept lines the oldest, "one", is
            // pushed out, which leaves Warning, Error and Critical.
            log.Debug("dropped");
            log.Info("one");
            log.Warning("two");
            log.Error("three");
            log.Critical("four");
            await CommonsTests.Eventually(async () => (await log.Read()).Contains("four"));

            var lines = (await log.Read()).Split('\n');
            Assert.Equal(3, lines.Length);
            Assert.StartsWith("[Warning]", lines[0]);
            Assert.Contains("[Critical]", lines[2]);
            Assert.DoesNotContain("dropped", string.Join("\n", lines));

            // saving waits for a quiet second
            await CommonsTests.Eventually(async () => (await storage.Get<string>("DebugLogService"))?.Contains("four") == true);
            var restarted = new DebugLogService(LogLevel.Debug, 3, storage);
            var read = await restarted.Read();
            Assert.Contains("three", read);
            // On restart the saved lines are read back and a line starting with "###### start" is
            // added.
            Assert.Contains("###### start", read);

            // the start line counts: one more line brings the log back to maxLines
            restarted.Info("five");
            await CommonsTests.Eventually(async () => (await restarted.Read()).Contains("five"));
            lines = (await restarted.Read()).Split('\n');
            Assert.Equal(3, lines.Length);
            // The oldest saved line is pushed out when "five" is added, so the start line now sits
            // in the middle.
            Assert.StartsWith("######", lines[1]);

            await restarted.Clear();
            Assert.Equal("", await restarted.Read());

            // a read while lines are being added gives whole lines, in order
            var busy = new DebugLogService(LogLevel.Debug, 1000, storage);
            for (var i = 0; i < 20000; i++)
                busy.Info("l" + i);
            string text;
            do
            {
                text = await busy.Read();
                // The third space-separated field of each line is "l" plus its number. Those
                // numbers must form one unbroken ascending run, so a torn or reordered read fails.
                // An empty read gives Range(0, 0) and passes.
                var numbers = text.Split('\n').Where(x => x.Contains("] l")).Select(x => int.Parse(x.Split(' ')[2].Substring(1))).ToList();
                Assert.Equal(Enumerable.Range(numbers.FirstOrDefault(), numbers.Count), numbers);
            } while (!text.Contains("] l19999 ("));
        }
    }
}
