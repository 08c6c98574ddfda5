/*
 * Sends log messages and exceptions to a remote server as JSON. Both public methods pass text and
 * a level to RemoteSend, which builds the payload, has SmartAppGuard add device fields, then posts
 * it to "receive-logs".
 */
using Newtonsoft.Json.Linq;
using System;
using IxteRex.Bridge;
using IxteRex.Types;

namespace IxteRex.Logic
{
    public class ExceptionHandler
    {
        public static void LogMessage(String msg, LogLevel level)
        {
            RemoteSend(msg, level);
        }

        public static void LogException(Exception ex)
        {
            RemoteSend(ex.ToString(), LogLevel.Error);
        }

        /// <summary>
        /// Being async void, callers cannot await it and it returns to them at the first await.
        /// </summary>
        private async static void RemoteSend(String msg, LogLevel level)
        {
            // Any failure while building or sending is caught and dropped, so logging never throws
            // to the caller.
            try
            {
                String dateString = String.Format("{0:dd-MM-yyyy HH:mm:ss}", DateTime.Now);

                JObject ErrorObject = new JObject();

                ErrorObject.Add("body", msg);
                ErrorObject.Add("date", dateString);
                ErrorObject.Add("logLevel", level.ToFriendlyString());

                var json = new JObject();
                // The single entry goes into a one-element "data" array, and "lastDate" repeats
                // its timestamp.
                json.Add("data", new JArray() { ErrorObject });
                json.Add("lastDate", dateString);
                json.Add("apiVersion", "2");

                await SmartAppGuard.FillExceptionDevicePart(json);

                var resp = await WeServerRequest.HttpPostJson("receive-logs", json.ToString());
            }
            catch (Exception ex)
            {

            }
        }
    }
}
