/*
 * Fetches a smart-account check from the server, caches the meta templates and photo stages from
 * its JSON reply as local files, and reads those files back as typed lists. SmartAccountCheck
 * passes the reply to ExtractFromResponse, which writes both caches and refreshes
 * AppSettings.IsStages before the result flag is read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using IxteRex.Bridge;
using IxteRex.Helpers;
using IxteRex.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalvoTo.Types;

namespace IxteRex.Logic
{
    public class ServerDataLogic
    {
        public static async Task<bool> SmartAccountCheck(string accCode)
        {
            string response = await WeServerRequest.HttpGet("smart-account-check/" + accCode);
            await ServerDataLogic.ExtractFromResponse(response);
            // The reply is parsed a second time here, and false is the fallback passed in for a
            // missing result value.
            return JsonTools.GetJsonBool(JObject.Parse(response), "result", false);
        }

        public static async Task ExtractFromResponse(string response)
        {
            JObject jsonResponse = JObject.Parse(response);
            await ServerDataLogic.ExtractMetaTemplate(jsonResponse);
            await ServerDataLogic.ExtractStages(jsonResponse);
        }

        private static async Task ExtractMetaTemplate(JObject jsonResponse)
        {
            var strMetaTemplates = JsonTools.GetJsonString(jsonResponse, "metaTpls", "");
            // An empty value skips the write, so the file cached from an earlier reply stays in
            // place and is still what GetCustomFields reads.
            if (strMetaTemplates.Length > 0)
                await FileBridge.WriteAllText("MetaTemplate.json", strMetaTemplates);            
        }

        public static async Task<List<IxteRex.Types.MetaTemplate>> GetCustomFields()
        {
            var result = new List<IxteRex.Types.MetaTemplate>();
            // When no cached file exists, the empty list created above is returned.
            if (await FileBridge.Exists("MetaTemplate.json"))
            {
                var json = await FileBridge.ReadAllText("MetaTemplate.json");
                result = JsonConvert.DeserializeObject<List<IxteRex.Types.MetaTemplate>>(json);
            }
            return result;
        }

        private static async Task ExtractStages(JObject jsonResponse)
        {
            var strStages = JsonTools.GetJsonString(jsonResponse, "photoStages", "");
            if (strStages.Length > 0)
                await FileBridge.WriteAllText("Stages.json", strStages);
            // The stages are read back from the file after the write, so IsStages reflects the
            // cache even when this reply carried no stages.
            AppSettings.IsStages = (await GetStages()).Count > 0;
        }

        public static async Task<List<RalvoTo.Types.StageDesc>> GetStages()
        {
            var result = new List<RalvoTo.Types.StageDesc>();
            if (await FileBridge.Exists("Stages.json"))
            {
                var json = await FileBridge.ReadAllText("Stages.json");
                result = JsonConvert.DeserializeObject<List<RalvoTo.Types.StageDesc>>(json);
            }
            return result;
        }
    }
}
