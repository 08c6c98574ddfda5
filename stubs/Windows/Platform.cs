// Stands in for the Windows Runtime where there is none (the Linux test build): the package, device,
// network, HTTP and dialog members the app calls, answered from this machine. Namespaces that the app
// names only in a using are declared empty.
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public sealed class PackageId
    {
        public PackageVersion Version { get; internal set; }
    }

    // The Identity of the Package.appxmanifest that is copied beside the app.
    public sealed class Package
    {
        private static readonly Lazy<Package> current = new Lazy<Package>(Load);

        public static Package Current => current.Value;

        public PackageId Id { get; } = new PackageId();

        private static Package Load()
        {
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Package.appxmanifest"));
            var identity = manifest.Root.Elements().First(e => e.Name.LocalName == "Identity");
            var parts = identity.Attribute("Version").Value.Split('.').Select(ushort.Parse).ToArray();
            var package = new Package();
            package.Id.Version = new PackageVersion { Major = parts[0], Minor = parts[1], Build = parts[2], Revision = parts[3] };
            return package;
        }
    }
}

namespace Windows.Security.ExchangeActiveSyncProvisioning
{
    public sealed class EasClientDeviceInformation
    {
        public string FriendlyName => Environment.MachineName;
    }
}

namespace Windows.System.Profile
{
    public sealed class AnalyticsVersionInfo
    {
        // The OS version packed as Windows packs it: 16 bits each for major, minor, build and revision.
        public string DeviceFamilyVersion
        {
            get
            {
                var v = Environment.OSVersion.Version;
                ulong Part(int n) => (ulong)Math.Max(n, 0) & 0xFFFF;
                return ((Part(v.Major) << 48) | (Part(v.Minor) << 32) | (Part(v.Build) << 16) | Part(v.Revision)).ToString();
            }
        }
    }

    public static class AnalyticsInfo
    {
        public static AnalyticsVersionInfo VersionInfo { get; } = new AnalyticsVersionInfo();
    }
}

namespace Windows.Networking.Connectivity
{
    public enum NetworkConnectivityLevel { None = 0, LocalAccess = 1, ConstrainedInternetAccess = 2, InternetAccess = 3 }

    public sealed class ConnectionProfile
    {
        private readonly NetworkInterface networkInterface;

        internal ConnectionProfile(NetworkInterface networkInterface)
        {
            this.networkInterface = networkInterface;
        }

        public NetworkConnectivityLevel GetNetworkConnectivityLevel()
        {
            // Any gateway counts as internet access here, and only InternetAccess or LocalAccess
            // come back; Windows can also report None or ConstrainedInternetAccess when a
            // connection cannot reach the internet.
            return networkInterface.GetIPProperties().GatewayAddresses.Count > 0
                ? NetworkConnectivityLevel.InternetAccess
                : NetworkConnectivityLevel.LocalAccess;
        }
    }

    public static class NetworkInformation
    {
        // The first interface that is up and not loopback, or null.
        public static ConnectionProfile GetInternetConnectionProfile()
        {
            var up = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            return up == null ? null : new ConnectionProfile(up);
        }
    }
}

namespace Windows.Web.Http
{
    // Hands on to System.Net.Http.
    public sealed class HttpClient : IDisposable
    {
        private readonly global::System.Net.Http.HttpClient client = new global::System.Net.Http.HttpClient();

        public Task<global::System.Net.Http.HttpResponseMessage> GetAsync(Uri uri)
        {
            // The response is System.Net.Http's type, not a Windows.Web.Http.HttpResponseMessage
            // as the Windows client returns.
            return client.GetAsync(uri);
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}

namespace Windows.UI
{
    public struct Color
    {
        public byte A;
        public byte R;
        public byte G;
        public byte B;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }
}

namespace Windows.UI.Popups
{
    // No window here: the dialog writes its text.
    public sealed class MessageDialog
    {
        private readonly string content;

        public MessageDialog(string content)
        {
            this.content = content;
        }

        public Task ShowAsync()
        {
            // This completes at once without waiting for anyone and yields no command, unlike
            // Windows, where awaiting ShowAsync gives the IUICommand that was chosen.
            Console.WriteLine(content);
            return Task.CompletedTask;
        }
    }
}

namespace Windows.Foundation { }
namespace Windows.UI.Core { }
namespace Windows.UI.Xaml { }
namespace Windows.UI.Xaml.Controls { }
namespace Windows.UI.Xaml.Navigation { }
namespace Windows.Data.Pdf { }
