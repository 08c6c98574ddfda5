using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxteRex.Types;
using Windows.Storage;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls;
using IxteRex.Bridge;
using ZXing;
using ZXing.Common;
using Windows.UI.Popups;
using Windows.Data.Pdf;
using Newtonsoft.Json;
using Windows.UI.Xaml.Media.Imaging;

namespace IxteRex.Logic
{
    public class HistoryX
    {
        public static async Task<List<Estimate>> GetAllEstimates()
        {
            var models = new List<Estimate>();

            var mdls = await HistoryDb.GetAllEstModels();
            foreach(var model in mdls)
            {
                models.Add(EstimateFromModel(model));
            }

            return models;
        }

        public static async Task<List<Estimate>> GetEstimates(HistoryType historyType)
        {
            var models = new List<Estimate>();
            var ets = await HistoryDb.GetEstModels((int)historyType);

            foreach(var e in ets)
            {
                models.Add(EstimateFromModel(e));
            }

            return models;
        }

        /// <summary>
        /// An id of -1 stands for a new estimate. With setId it is stored at once, so the caller
        /// gets back the id the database assigns; otherwise it is returned unsaved.
        /// </summary>
        public static async Task<Estimate> GetEstimate(int id, bool setId = true)
        {
            if (id == -1 && setId)
                return await SaveEstimate(new Estimate());
            if (id == -1)
                return new Estimate();
            return EstimateFromModel(await HistoryDb.GetModel(id));
        }

        public static async Task<Estimate> SaveEstimate(Estimate est)
        {
            var _model = ModelFromEstimate(est);

            // -1 marks an estimate not yet stored. The JSON built above still carries -1, which is
            // harmless because EstimateFromModel replaces Id with the row's id on load.
            if(est.Id == -1)
            {
                est.Id = await HistoryDb.CreateModel(_model);
            }
            else
                await HistoryDb.UpdateModel(_model);

            return est;
        }

        public static Task DeleteEstimate(int estId)
        {
            return HistoryDb.DeleteModel(estId);
        }

        private static Estimate EstimateFromModel(EstimateModel model)
        {
            // A missing row gives null instead of an exception, so callers must check the result.
            if (model == null)
                return null;

            var es = JsonConvert.DeserializeObject<Estimate>(model.JsonData);

            // Id and DateModified come from the row, not from the JSON, so the row's columns win
            // over whatever the serialized copy holds.
            es.Id = model.id;
            es.DateModified = model.DateModified;

            return es;
        }

        private static EstimateModel ModelFromEstimate(Estimate est)
        {
            if (est == null)
                return null;

            return new EstimateModel()
            {
                id = est.Id,
                DateModified = est.DateModified,
                SendType = est.SendType,
                JsonData = JsonConvert.SerializeObject(est)
            };
        }
    }
}
