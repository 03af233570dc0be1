/*
 * Hands out the next integer for a named counter. It increments the counter's row, creates the row
 * at 1 when the name is new, and reads the value back.
 */
using System.Data;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace SBase
{
    public class GarletorSequence
    {
        public static int GetNextValue(string pSequenceName)
        {
            using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
            {
                db.CreateCommand("UPDATE GarletorSequence SET LastValue=LastValue+1 WHERE SequenceName=@SequenceName", null);
                db.AddParameter("@SequenceName", DbType.String, pSequenceName, ParameterDirection.Input);
                // Zero rows updated means the name has no row yet.
                if (db.ExecuteNonQuery() == 0)
                {
                    db.CreateCommand("INSERT INTO GarletorSequence (SequenceName,LastValue) VALUES (@SequenceName,@LastValue)", null);
                    // Added again because CreateCommand made a new command without the earlier
                    // parameter.
                    db.AddParameter("@SequenceName", DbType.String, pSequenceName, ParameterDirection.Input);
                    db.AddParameter("@LastValue", DbType.Int32, 1, ParameterDirection.Input);
                    db.ExecuteNonQuery();
                    return 1;
                }
                // Example: a LastValue of 4 was raised to 5 above, and 5 is returned here.
                db.CreateCommand("SELECT LastValue FROM GarletorSequence WHERE SequenceName=@SequenceName", null);
                db.AddParameter("@SequenceName", DbType.String, pSequenceName, ParameterDirection.Input);
                using (DbDataReader tR = db.ExecuteReader())
                {
                    tR.Read();
                    return db.SQLGetId(tR, 0);
                }
            }
        }
    }
}
