/*
 * Sends one estimate to the server. Each photo is compressed in place if needed and posted as a
 * multipart form with the account code and its storage path, and its url and date are collected.
 * The stored settings, the metadata and the photo list then go out as one JSON post. The objects
 * passed in are changed: items are marked compressed and the estimate gets its server id. A
 * failure at any step stops the upload at that point.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IxteRex.Bridge;
using IxteRex.Helpers;
using IxteRex.Types;
using Newtonsoft.Json.Linq;

namespace IxteRex.Logic
{
    public class Uploader
    {
        /// <summary>
        /// Sends each photo of the estimate that is still on the disk, compressed first where it isn't yet, then the estimate itself,
        /// and keeps the id that the server gives it. Throws the server's error when it refuses either.
        /// </summary>
        public static async Task UploadEstimate(Estimate est)
        {
            var photos = new JArray();

            foreach (var item in est.MediaItems)
            {
                if (!item.IsCompressed)
                {
                    await PhotoEncoder.ProcessPhoto(item.RelativePath);
                    // The item is marked before the send, so a retry after a failed upload does
                    // not compress the photo again.
                    item.IsCompressed = true;
                }

                var amazonPath = PathHelpers.GetAmazonPath(est, item);
                var photoFile = await FileBridge.PathToFile(item.RelativePath);
                // A photo whose file is missing is left out of the photo list, and nothing reports
                // it.
                if (photoFile == null)
                    continue;
                var fileParam = new MultiPartFileParam()
                {
                    ParamName = "file",
                    FileName = Path.GetFileName(item.RelativePath),
                    Data = await System.IO.File.ReadAllBytesAsync(photoFile.Path)
                };
                var strParams = new List<MultiPartStringParam>()
                {
                    new MultiPartStringParam("accCode", AppSettings.AccountCode),
                    new MultiPartStringParam("path", amazonPath)
                };

                // This throws on a refusal, so the estimate is only posted after every photo that
                // was found has been accepted.
                JsonTools.CheckJson(await NetworkBridge.MultiPartUpload(WeServerRequest.ServerUrl + "upload-photo", strParams, fileParam));

                // The url is derived from the same path the photo was sent under, so the estimate
                // points at the stored photo.
                photos.Add(new JObject() { { "url", PathHelpers.GetAmazonUrl(amazonPath) }, { "date", item.ImageDate } });
            }

            var json = new JObject()
            {
                { "accCode", AppSettings.AccountCode },
                { "createdBy", AppSettings.CreatedBy },
                { "email", AppSettings.Email },
                { "metaData", JObject.FromObject(est.MetaData) },
                { "photos", photos }
            };

            var response = JsonTools.CheckJson(await WeServerRequest.HttpPostJson("receive-estimate", json.ToString()));
            est.ServerId = (int)response["id"];
        }
    }
}
