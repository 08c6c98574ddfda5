/*
 * An xUnit collection fixture that runs the capture server stub as a child process, shared by
 * every test in the "CaptureServer" collection. The constructor finds the folder holding stubs,
 * picks a free loopback port and starts the server with a fresh temporary data folder. It waits
 * until the server answers, then points WeServerRequest.ServerUrl at it. Dispose stops the server
 * and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace IxteRex.Tests
{
    // Starts stubs/CaptureServer on 127.0.0.1 with a data folder of its own, and points the app at it.
    public sealed class CaptureServer : IDisposable
    {
        private readonly Process process;

        public string DataFolder { get; } = Directory.CreateTempSubdirectory("capture-server-").FullName;

        public CaptureServer()
        {
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            // This walks up from the test binaries. Parent is null past the root, so the loop ends
            // in an exception when no stubs folder exists.
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs")))
                root = root.Parent;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the system pick a free port, which is read back and released for the
            // server to bind.
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();

            // --no-build requires the server to be built already.
            process = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { "run", "--no-build", "--project", Path.Combine(root.FullName, "stubs", "CaptureServer"),
                    "--", "--urls", url, "--DataFolder", DataFolder },
                RedirectStandardOutput = true,
            });
            process.BeginOutputReadLine();

            using (var client = new System.Net.Http.HttpClient())
                for (var deadline = DateTime.Now.AddSeconds(60); ; Thread.Sleep(200))
                {
                    try
                    {
                        client.GetAsync(url + "smart-account-check/-").Result.EnsureSuccessStatusCode();
                        break;
                    }
                    catch (Exception) when (DateTime.Now < deadline && !process.HasExited)
                    {
                    }
                }
            IxteRex.Bridge.WeServerRequest.ServerUrl = url;
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree, including the server started under dotnet
            // run.
            process.Kill(true);
            process.WaitForExit();
            Directory.Delete(DataFolder, true);
        }
    }

    [CollectionDefinition("CaptureServer")]
    public class CaptureServerCollection : ICollectionFixture<CaptureServer>
    {
    }
}
