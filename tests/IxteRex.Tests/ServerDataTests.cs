/*
 * Tests the data the app gets from and sends to the CaptureServer. An account check fetches that
 * account's custom fields and photo stages, which are then kept and served by ServerDataLogic.
 * Logs from ExceptionHandler and SmartAppGuard reach the server in the background, so each log
 * test polls the server's logs folder until a matching body shows up or ten seconds pass. All logs
 * from earlier tests stay in that folder, so matches are made by body text.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IxteRex.Helpers;
using IxteRex.Logic;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxteRex.Tests
{
    [Collection("CaptureServer")]
    public class ServerDataTests
    {
        private readonly CaptureServer server;

        public ServerDataTests(CaptureServer server)
        {
            this.server = server;
        }

        [Fact]
        public async Task AccountCheckKeepsTheAccountsFieldsAndStages()
        {
            // A known account returns true and replaces the stored fields and stages with that
            // account's own.
            Assert.True(await ServerDataLogic.SmartAccountCheck("DEMO-1"));

            var fields = await ServerDataLogic.GetCustomFields();
            Assert.Equal(new[] { "reg", "owner", "vin", "notes" }, fields.Select(f => f.name));
            Assert.Equal("Registration", fields[0].description);
            Assert.Equal(1, fields[0].compulsory);
            Assert.Equal(10, fields[0].length);
            Assert.Equal("all_cap", fields[0].capStyle);
            Assert.Equal("barcode", fields[2].inputType);
            var stages = await ServerDataLogic.GetStages();
            Assert.Equal(new[] { "Front", "Damage", "Odometer" }, stages.Select(s => s.shortDesc));
            Assert.Equal("Photograph the odometer with the ignition on.", stages[2].fullDesc);
            Assert.True(AppSettings.IsStages);

            // An unknown account returns false and keeps the previous account's four fields and
            // its stages flag.
            Assert.False(await ServerDataLogic.SmartAccountCheck("NO-SUCH-ACCOUNT"));
            Assert.Equal(4, (await ServerDataLogic.GetCustomFields()).Count);
            Assert.True(AppSettings.IsStages);

            // DEMO-2 has no stages, so switching to it empties the stages and sets IsStages to
            // false.
            Assert.True(await ServerDataLogic.SmartAccountCheck("DEMO-2"));
            Assert.Equal(new[] { "claim", "notes" }, (await ServerDataLogic.GetCustomFields()).Select(f => f.name));
            Assert.Empty(await ServerDataLogic.GetStages());
            Assert.False(AppSettings.IsStages);
        }

        [Fact]
        public async Task TextIsWrittenIntoFoldersThatDoNotExistYet()
        {
            // A new Guid in "N" form gives a folder no earlier run can have made, so WriteAllText
            // has to create each missing folder.
            var path = "temp/" + Guid.NewGuid().ToString("N") + "/templates/MetaTemplate.json";

            await IxteRex.Bridge.FileBridge.WriteAllText(path, "[]");

            Assert.Equal("[]", await IxteRex.Bridge.FileBridge.ReadAllText(path));
        }

        [Fact]
        public async Task ExceptionsAreLoggedWithTheDevicePart()
        {
            AppSettings.AccountCode = "DEMO-1";

            // LogException returns before the log reaches the server, so each log is awaited
            // before the next one is raised.
            ExceptionHandler.LogException(new InvalidOperationException("first failure"));
            var first = await WaitForLog("first failure");
            ExceptionHandler.LogException(new InvalidOperationException("second failure"));
            var second = await WaitForLog("second failure");

            Assert.Equal("error", (string)first["data"][0]["logLevel"]);
            Assert.Equal("1.0.0.0", (string)first["appVersion"]);
            Assert.Equal("DEMO-1", (string)first["accountId"]);
            // The serial has 32 characters and is the same in both logs, so it stays fixed across
            // calls.
            Assert.Equal(32, ((string)first["serial"]).Length);
            Assert.Equal((string)first["serial"], (string)second["serial"]);
        }

        [Fact]
        public async Task FirstRunOfAVersionIsLoggedOnce()
        {
            // This sets the current version's setting to true before the two calls below.
            SettingTool.SetSetting("version_" + SmartAppGuard.GetAppVersion(), true);

            SmartAppGuard.PropagateFirstRun();
            SmartAppGuard.PropagateFirstRun();
            await WaitForLog("Windows version 1.0.0.0");
            // The extra wait gives a second log time to arrive, so Assert.Single can catch a
            // duplicate.
            await Task.Delay(500);

            Assert.Single(Logs(), log => (string)log["data"][0]["body"] == "Windows version 1.0.0.0");
        }

        private JObject[] Logs()
        {
            var folder = Path.Combine(server.DataFolder, "logs");
            // Each file in the folder holds one JSON log. Before any log arrives the folder may
            // not exist, and the result is then empty.
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder).Select(f => JObject.Parse(File.ReadAllText(f))).ToArray()
                : new JObject[0];
        }

        private async Task<JObject> WaitForLog(string body)
        {
            // Polls every 100 ms until ten seconds have passed. FirstOrDefault returns the first
            // log whose body contains the text.
            for (var deadline = DateTime.Now.AddSeconds(10); DateTime.Now < deadline; await Task.Delay(100))
            {
                var log = Logs().FirstOrDefault(l => ((string)l["data"][0]["body"]).Contains(body));
                if (log != null)
                    return log;
            }
            throw new TimeoutException("No log with " + body);
        }
    }
}
