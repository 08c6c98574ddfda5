/*
 * Builds the Windows version string from AnalyticsInfo's device family version and returns it as
 * an already completed task.
 */
using System.Threading.Tasks;
using Windows.System.Profile;

namespace IxteRex.Helpers
{
	public static class SystemInfo
	{
		// DeviceFamilyVersion packs major.minor.build.revision into 16 bits each.
		public static Task<string> GetWindowsVersionAsync()
		{
			ulong version = ulong.Parse(AnalyticsInfo.VersionInfo.DeviceFamilyVersion);
			return Task.FromResult(string.Format("{0}.{1}.{2}.{3}",
				(version >> 48) & 0xFFFF, (version >> 32) & 0xFFFF, (version >> 16) & 0xFFFF, version & 0xFFFF));
		}
	}
}
