using System;
using System.Threading.Tasks;

namespace IxteRex.Bridge
{
    public class WeServerRequest
    {
        /// <summary>
        /// urlPart is appended as is, so it should not start with a slash.
        /// </summary>
        public static string ServerUrl = "https://capture-server.example/";

        public static async Task<string> HttpPostJson(string urlPart, string data)
        {
            return await NetworkBridge.HttpPostJson(ServerUrl + urlPart, data);
        }

        public static async Task<string> HttpGet(string urlPart)
        {
            return await NetworkBridge.HttpGet(ServerUrl + urlPart);
        }
    }
}
