/*
 * Static helpers used across the app: random strings, JSON-based cloning and equality, comparing
 * estimates by metadata and photo file names, a connectivity check that can show a dialog, and
 * parsing hex text into a color. The cloning and equality helpers round-trip objects through
 * Newtonsoft serialization, so they only see the members that serializer writes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.UI;
using Windows.UI.Popups;
using Newtonsoft.Json;
using Windows.Networking.Connectivity;
using IxteRex.Types;
using System.IO;
using System.Collections.Generic;

namespace IxteRex.Helpers
{
	public static class HelpMethods
	{
		public static string SmartXor(string input)
		{
			return "";
		}

		public static string RandomString(int len)
		{
			// Each character is drawn from these 62 letters and digits, and a len of 0 gives an
			// empty string.
			var chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			var stringChars = new char[len];
			var random = new Random();

			for (int i = 0; i < stringChars.Length; i++)
			{
				stringChars[i] = chars[random.Next(chars.Length)];
			}

			return new String(stringChars);
		}
		public static T DeepClone<T>(this T obj)
		{
			return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));
		}
		public static bool CompareEst(Estimate firstEst, Estimate secondEst)
		{
			// The metadata must have equal counts and no entry of the first may be missing from
			// the second before any photos are compared.
			if (firstEst.MetaData.Count != secondEst.MetaData.Count ||
				firstEst.MetaData.Except(secondEst.MetaData).Any())
				return false;

			var firstPhotos = ExtractPhotoNames(firstEst);
			var secondPhotos = ExtractPhotoNames(secondEst);
			// Photos are matched by file name only, ignoring folders: every name in the first list
			// must appear in the second, and the two counts must match.
			return firstPhotos.All(secondPhotos.Contains) && firstPhotos.Count == secondPhotos.Count;
		}
		private static List<string> ExtractPhotoNames(Estimate est)
		{
			var names = new List<string>();
			foreach (var item in est.MediaItems)
			{
				names.Add(System.IO.Path.GetFileName(item.RelativePath));
			}
			return names;
		}

		public static bool CompareEqual<T>(this T obj1, T obj2)
		{
			var ins1 = JsonConvert.SerializeObject(obj1);
			var ins2 = JsonConvert.SerializeObject(obj2);
			// Two objects count as equal only when their serialized JSON text is identical.
			return ins1.Equals(ins2);
		}
		public static bool isNetworkAvailable(bool showMessage = false)
		{
			var InternetConnectionProfile = NetworkInformation.GetInternetConnectionProfile();
			// Only a profile that exists and reports full internet access counts as connected; any
			// lower connectivity level is treated as offline.
			var isConnected = InternetConnectionProfile != null && InternetConnectionProfile.GetNetworkConnectivityLevel() ==
																   NetworkConnectivityLevel.InternetAccess;
			if (!isConnected & showMessage)
			{
				ShowMessageAsync("Please connect to Internet to continue!");
			}

			return isConnected;
		}
		public static async Task ShowMessageAsync(string message)
		{
			await new MessageDialog(message).ShowAsync();
		}
		public static Color ConvertStringToColor(string hex)
		{
		    hex = hex.Replace("#", string.Empty);
		    byte a = 255;
		    byte r = 255;
		    byte g = 255;
		    byte b = 255;
		    var start = 0;

		    // An 8-digit value carries alpha in its first two digits; otherwise alpha stays 255.
		    // For "#80FF0000" this gives a=128, r=255, g=0, b=0, and "#00FF00" gives a=255, r=0,
		    // g=255, b=0.
		    if (hex.Length == 8)
		    {
		        a = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
		        start = 2;
		    }

		    r = byte.Parse(hex.Substring(start, 2), System.Globalization.NumberStyles.HexNumber);
		    g = byte.Parse(hex.Substring(start + 2, 2), System.Globalization.NumberStyles.HexNumber);
		    b = byte.Parse(hex.Substring(start + 4, 2), System.Globalization.NumberStyles.HexNumber);
		    return Color.FromArgb(a, r, g, b);
		}
	}
}
