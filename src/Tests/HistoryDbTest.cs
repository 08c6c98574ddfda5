/*
 * Exercises the HistoryDb store of EstimateModel records with insert, update, delete and query
 * checks, each throwing an Exception on a mismatch. Start makes sure the database exists and then
 * runs the tests in a fixed order. Each test first clears every record through Init, so none
 * depends on rows left by another. Comparisons go through ModelsEqual, which ignores DateModified.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using IxteRex.Types;
using IxteRex.Logic;
using IxteRex.Helpers;
using IxteRex.Tests;

namespace IxteRex.Tests
{
    public class HistoryDbTest
    {

        public static async Task Start()
        {
            await HistoryDb.CheckDatabase();

            try
            {
                // The first failing test stops the run, and the exception is rethrown to the
                // caller of Start.
                await InsertTest();

                await UpdateTest();

                await DeleteTest();

                await GetsTest();

            }catch(Exception x)
            {
                x.ToString();
                // A bare throw keeps the original stack trace of the failing test.
                throw;
            }
        }

        private static async Task InsertTest()
        {
            await Init();

            EstimateModel model = new EstimateModel()
            {
                JsonData = "The Data",
                SendType = 1,
                DateModified = DateTime.Now
            };
            
            // The clone is taken before CreateModel so it keeps the values as they were before the
            // save, and the id is copied into it afterwards from the saved model.
            EstimateModel checkModel = HelpMethods.DeepClone<EstimateModel>(model);

            await HistoryDb.CreateModel(model);
            
            checkModel.id = model.id;

            // The stored record is read back by the id that the saved model holds after
            // CreateModel.
            EstimateModel newModel = await HistoryDb.GetModel(model.id);

            if (!ModelsEqual(checkModel, newModel))
                throw new Exception("Models not equal");
        }

        private static async Task UpdateTest()
        {
            await Init();

            EstimateModel model = new EstimateModel()
            {
                JsonData = "The Data",
                SendType = 1,
                DateModified = DateTime.Now
            };

            EstimateModel clonedModel = HelpMethods.DeepClone<EstimateModel>(model);

            await HistoryDb.CreateModel(model);

            clonedModel.id = model.id;

            EstimateModel modifiedModel = await HistoryDb.GetModel(model.id);

            // Both the stored copy and the expected clone get the same new JsonData, so any other
            // field changed by the update round trip makes the check fail.
            modifiedModel.JsonData = "Modified Data";

            clonedModel.JsonData = "Modified Data";

            await HistoryDb.UpdateModel(modifiedModel);

            modifiedModel = await HistoryDb.GetModel(modifiedModel.id);

            if (!ModelsEqual(clonedModel, modifiedModel))
                throw new Exception("Models not equal");
        }

        private static async Task DeleteTest()
        {
            await Init();

            EstimateModel model = new EstimateModel()
            {
                JsonData = "The Data",
                SendType = 1,
                DateModified = DateTime.Now
            };

            await HistoryDb.CreateModel(model);

            await HistoryDb.DeleteModel(model.id);

            // The test expects GetModel to return null, not throw, for an id that no longer
            // exists.
            EstimateModel deletedModel = await HistoryDb.GetModel(model.id);

            if (deletedModel != null)
                throw new Exception("Model not deleted");
        }

        private static async Task GetsTest()
        {
            await Init();

            EstimateModel model1 = new EstimateModel()
            {
                JsonData = "The Data 1",
                SendType = 0,
                DateModified = DateTime.Now
            };

            EstimateModel model2 = new EstimateModel()
            {
                JsonData = "The Data 2",
                SendType = 1,
                DateModified = DateTime.Now
            };

            EstimateModel model3 = new EstimateModel()
            {
                JsonData = "The Data 3",
                SendType = 1,
                DateModified = DateTime.Now
            };


            // The expected order is the reverse of insertion (model3, model2, model1), so the test
            // expects GetAllEstModels to return the newest record first.
            List<EstimateModel> expModels = new List<EstimateModel>();

            expModels.Add(model3);
            expModels.Add(model2);
            expModels.Add(model1);

            // Only model2 and model3 have SendType 1, so this is the expected result of
            // GetEstModels(1), also newest first.
            List<EstimateModel> estModel = new List<EstimateModel>();

            estModel.Add(model3);
            estModel.Add(model2);
            
            //create models
            await HistoryDb.CreateModel(model1);
            await HistoryDb.CreateModel(model2);
            await HistoryDb.CreateModel(model3);


            var data = await HistoryDb.GetAllEstModels();

            //check
            if (data.Count != expModels.Count)
                throw new Exception("Get all models not equal");
            // Items are compared by position, so a correct set in a different order fails.
            for(int i =0; i < data.Count; i++)
            {
                if (!ModelsEqual(data[i], expModels[i]))
                    throw new Exception("Get all models not equal");
            }

            var data2 = await HistoryDb.GetEstModels(1);

            if (data2.Count != estModel.Count)
                throw new Exception("Get all models not equal");
            for (int i = 0; i < data2.Count; i++)
            {
                if (!ModelsEqual(data2[i], estModel[i]))
                    throw new Exception("Get all models not equal");
            }
        }

        /// <summary>
        /// Copies model2's DateModified onto model1 before comparing, so differing timestamps never
        /// cause a mismatch. As a side effect this overwrites the first argument.
        /// </summary>
        private static bool ModelsEqual(EstimateModel model1, EstimateModel model2)
        {
            model1.DateModified = model2.DateModified;

            return HelpMethods.CompareEqual(model1, model2);
        }

        private static async Task Init()
        {
            // Removes all records so each test starts from an empty store.
            await HistoryDb.DeleteAll();
        }
    }
}
