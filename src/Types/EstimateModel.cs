/*
 * Maps one row of the SQLite Estimates table, with an auto-incremented key, a JSON text column,
 * modification time and send type.
 */
using SQLite;
using System;

namespace IxteRex.Types
{
    [Table("Estimates")]
    public class EstimateModel
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public string JsonData { get; set; }
        public DateTime DateModified { get; set; }
        public int SendType { get; set; }
    }
}
