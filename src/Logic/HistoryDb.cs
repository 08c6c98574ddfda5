/*
 * Stores and reads EstimateModel records in a local SQLite file through sqlite-net, and every
 * method opens its own connection through Connect. CheckDatabase creates the table when the
 * database file is missing. Lists come back newest first by descending id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using IxteRex.Helpers;
using IxteRex.Bridge;
using IxteRex.Types;

namespace IxteRex.Logic
{
    public class HistoryDb
    {
        public static async Task<List<EstimateModel>> GetAllEstModels()
        {
            return await Connect().Table<EstimateModel>()
                .OrderByDescending(x => x.id).ToListAsync();
        }

        public static async Task<List<EstimateModel>> GetEstModels(int sendType)
        {
            return await Connect().Table<EstimateModel>()
                .Where(x => x.SendType == sendType).OrderByDescending(x => x.id).ToListAsync();
        }

        public static async Task<EstimateModel> GetModel(int id)
        {
            SQLiteAsyncConnection connection = Connect();
            try
            {
                // If GetAsync throws InvalidOperationException, for example when no row has this
                // id, the caller gets null instead.
                return await connection.GetAsync<EstimateModel>(id);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        public static async Task<int> CreateModel(EstimateModel model)
        {
            await Connect().InsertAsync(model);
            // The id is read back from the model after the insert has run.
            return model.id;
        }

        public static async Task UpdateModel(EstimateModel model)
        {
            await Connect().UpdateAsync(model);
        }

        public static async Task DeleteModel(int id)
        {
            // Only id is filled in, because the delete matches the row by the object's key.
            await Connect().DeleteAsync(new EstimateModel()
            {
                id = id,
            });
        }

        public static async Task DeleteAll()
        {
            // This raw table name must match the table that EstimateModel maps to.
            await Connect().ExecuteAsync("DELETE FROM Estimates");
        }

        public static async Task CheckDatabase()
        {
            bool isDatabase = await FileBridge.Exists(Consts.DatabaseFile);
            if (!isDatabase)
            {
                await Connect().CreateTableAsync<EstimateModel>();
            }
        }

        private static SQLiteAsyncConnection Connect()
        {
            // Passing false stores DateTime values as text rather than ticks.
            return new SQLiteAsyncConnection(Consts.DatabaseFile, false);
        }
    }
}
