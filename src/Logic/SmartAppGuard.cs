/*
 * Builds JSON descriptions of this device and app install, one for license checks and one for
 * server-side exception reports, and logs the first launch of each app version. Both JSON builders
 * share the same helpers: the package version, the device's friendly name, an OS version string
 * fetched asynchronously, and a 32-character random id kept in settings. PropagateFirstRun keys a
 * settings flag on the app version so its log message is written once per version.
 */
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Security.ExchangeActiveSyncProvisioning;
using Windows.System.Profile;
using IxteRex.Helpers;
using IxteRex.Types;
using Newtonsoft.Json.Linq;

namespace IxteRex.Logic
{
    public class SmartAppGuard
    {
        /// <summary>
        /// Fill infomation of this device, which will then be used to check against available licenses.
        /// </summary>
        public static async Task<JObject> GetAppGuardDeviceInfo()
        {
            // Keys here are snake_case, unlike the camelCase keys in FillExceptionDevicePart, so
            // the two payloads cannot be swapped.
            JObject ret = new JObject();
            ret.Add(new JProperty("device_name", GetComputerName()));
            ret.Add(new JProperty("license_name", "IxteRex"));

            ret.Add(new JProperty("os", "Windows"));
            JProperty osVerJProperty = new JProperty("os_version", await GetOsVersion());
            ret.Add(osVerJProperty);

            // A missing account code or owner setting gives an empty string, not null.
            ret.Add(new JProperty("acc_code", SettingTool.GetString(Consts.AccountCode, "")));
            ret.Add(new JProperty("unique_code", GetCreateUniqueId()));
            ret.Add(new JProperty("owner", SettingTool.GetString(Consts.CreatedBy, "")));
            ret.Add(new JProperty("version", GetAppVersion()));
            return ret;
        }

        /// <summary>
        /// Fill device's infomation when an exception occurs, to be logged on server.
        /// </summary>
        /// <param name="json">Json to be filled.</param>
        public static async Task FillExceptionDevicePart(JObject json)
        {
            // JObject.Add throws when a property name already exists, so json must not already
            // hold any of these keys.
            json.Add(new JProperty("appVersion", GetAppVersion()));
            json.Add(new JProperty("serial", GetCreateUniqueId()));
            json.Add(new JProperty("appName", "IxteRex"));
            json.Add(new JProperty("accountId", SettingTool.GetString(Consts.AccountCode, "")));
            json.Add(new JProperty("modelName", GetComputerName()));
            json.Add(new JProperty("deviceOS", "Windows"));
            JProperty osVerJProperty = new JProperty("osVersion", await GetOsVersion());
            json.Add(osVerJProperty);
        }

        public static void PropagateFirstRun()
        {
            string key = "version_" + GetAppVersion();
            bool isFirstRun = SettingTool.GetBool(key, true);
            if (isFirstRun)
            {
                // Storing false makes later launches of the same version skip the log message.
                SettingTool.SetSetting(key, false);
                ExceptionHandler.LogMessage("Windows version " + GetAppVersion(), LogLevel.Info);
            }
        }

        private static string GetCreateUniqueId()
        {
            string uniqueId = SettingTool.GetString(Consts.KeyUniqueId, "");
            // An empty string means no id has been stored yet, so one is generated and saved.
            if (uniqueId == "")
            {
                uniqueId = HelpMethods.RandomString(32);
                SettingTool.SetSetting(Consts.KeyUniqueId, uniqueId);
            }
            // The value is read back from settings, so callers get whatever was stored.
            return SettingTool.GetString(Consts.KeyUniqueId, "");
        }

        // Version of this app.
        public static string GetAppVersion()
        {
            PackageVersion version = Package.Current.Id.Version;
            return $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
        }

        private static async Task<string> GetOsVersion()
        {
            try
            {
                string deviceFamilyVersionAsString = await SystemInfo.GetWindowsVersionAsync();
                return deviceFamilyVersionAsString;
            }
            catch (Exception)
            {
                // Any failure gives "0", so the JSON always gets an OS version value.
                return "0";
            }
        }

        private static string GetComputerName()
        {
            try
            {
                var easClientDeviceInformation = new EasClientDeviceInformation();
                return easClientDeviceInformation.FriendlyName;
            }
            catch (Exception)
            {
                // If the device information cannot be read, "unknown_model" is used as the name.
                return "unknown_model";
            }
        }
    }
}
