/*
 * Typed views of the stored settings, each read and written through SettingTool under the matching
 * key from Consts, with IsStages kept as a bool.
 */
using IxteRex.Logic;

namespace IxteRex.Helpers
{
	public static class AppSettings
	{
		/// <summary>
		/// App.OnLaunched opens LoginPage while this is empty.
		/// </summary>
		public static string AccountCode
		{
			get { return SettingTool.GetString(Consts.AccountCode); }
			set { SettingTool.SetSetting(Consts.AccountCode, value); }
		}

		public static string Email
		{
			get { return SettingTool.GetString(Consts.Email); }
			set { SettingTool.SetSetting(Consts.Email, value); }
		}

		public static string CreatedBy
		{
			get { return SettingTool.GetString(Consts.CreatedBy); }
			set { SettingTool.SetSetting(Consts.CreatedBy, value); }
		}

		public static bool IsStages
		{
			get { return SettingTool.GetBool(Consts.IsStages); }
			set { SettingTool.SetSetting(Consts.IsStages, value); }
		}
	}
}
