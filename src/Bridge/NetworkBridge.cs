using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;


namespace IxteRex.Bridge
{
    public class NetworkBridge
    {
        /// <summary>
        /// Returns the response body as text for any status code; HttpGet and MultiPartUpload throw
        /// on a non-success status instead.
        /// </summary>
        public static async Task<string> HttpPostJson(string url, string data)
        {
            var uri = new Uri(url);

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("utf-8"));
                var c = new StringContent(data, Encoding.UTF8, "application/json");
                var resp = await client.PostAsync(url, c);
                return await resp.Content.ReadAsStringAsync();
            }
        }

        public static async Task<string> HttpGet(string url)
        {
            var uri = new Uri(url);

            // This method uses the Windows.Web.Http client, while the others use System.Net.Http.
            using (var httpClient = new Windows.Web.Http.HttpClient())
            {
                var resp = await httpClient.GetAsync(uri);

                // Throws if the response code is not a success code
                resp.EnsureSuccessStatusCode();

                return await resp.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// strParams and fileParam must be non-null; passing null throws before any request is
        /// sent.
        /// </summary>
        public static async Task<string> MultiPartUpload(string url, List<MultiPartStringParam> strParams, MultiPartFileParam fileParam)
        {
            using (HttpClient client = new HttpClient())
            {
                var content = new MultipartFormDataContent();

                // String fields are added first, so they come before the file part in the body.
                foreach(var strParam in strParams)
                {
                    content.Add(new StringContent(strParam.Value), strParam.ParamName);
                }

                // The whole Data array is sent as the file part, under FileName.
                var fileContent = new ByteArrayContent(fileParam.Data, 0, fileParam.Data.Length);
                content.Add(fileContent, fileParam.ParamName,fileParam.FileName);

                var resp = await client.PostAsync(url, content);
                resp.EnsureSuccessStatusCode();
                client.Dispose();
                return await resp.Content.ReadAsStringAsync();
            }
        }
    }
}
