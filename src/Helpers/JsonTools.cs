/*
 * Parses JSON response text, turning parse failures and responses flagged as failed into
 * exceptions, and reads values with defaults for missing keys.
 */
using System;
using Newtonsoft.Json.Linq;

namespace IxteRex.Helpers
{
	class JsonTools
	{
		public static JObject CheckJson(string strJson)
		{
			JObject jsonObj;
			try
			{
				jsonObj = JObject.Parse(strJson);
			}
			catch (Exception)
			{
				throw new Exception("Error in parsing JSON response: " + strJson);
			}

			// A "success" field equal to "0" marks a failed response, and its "error_desc" becomes
			// the exception message.
			if (jsonObj["success"] != null && jsonObj["success"].ToString() == "0")
			{
				throw new Exception((string)jsonObj["error_desc"]);
			}
			return jsonObj;
		}

		public static bool GetJsonBool(JObject json, string keyName, bool defaultValue = false)
		{
			return json.Value<bool?>(keyName) ?? defaultValue;
		}
		public static string GetJsonString(JObject json, string keyName, string defaultValue = "")
		{
			// A missing key yields defaultValue.
			return (json.GetValue(keyName) ?? defaultValue).ToString();
		}
	}
}
