/*
 * Wraps the app's local settings store: SetSetting stores a value under a name, and the typed
 * getters read it back through GetSetting and convert it with Convert, returning the caller's
 * default when the value is null or when the lookup or conversion throws.
 */
using System;
using Windows.Storage;

namespace IxteRex.Logic
{
    public class SettingTool
    {
        public static void SetSetting(string name, object value)
        {
			ApplicationData.Current.LocalSettings.Values[name] = value;
        }

        public static bool GetBool(string name, bool defaultValue = false)
        {
            try
            {
                object value = GetSetting(name);
                if (value == null)
                    return defaultValue;
                // A stored string such as "true" converts, while "yes" throws a format error and
                // yields the default.
                return Convert.ToBoolean(value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static int GetInt(string name, int defaultValue = -1)
        {
            try
            {
                object value = GetSetting(name);
                if (value == null)
                    return defaultValue;
                // A stored 2.5 converts to 2 by rounding to even, while a non-numeric string
                // yields the default, -1 unless the caller passes another.
                return Convert.ToInt32(value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static string GetString(string name, string defaultValue = "")
        {
            try
            {
                object value = GetSetting(name);
                if (value == null)
                    return defaultValue;
                return Convert.ToString(value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        private static object GetSetting(string name)
        {
            return ApplicationData.Current.LocalSettings.Values[name];
        }
    }
}
