/*
 * Writes one activity log row, taking its id from GarletorSequence and stamping it with the local
 * time.
 */
using System;
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace SBase
{
    public class GarletorActivityLog
    {
        public static void AddActivity(string pActivity, Enums.ActivityCategory pCategory, int pReferenceID, int pUserID)
        {
            // The id is drawn before the insert's connection opens; GetNextValue uses its own
            // connection, so a failing insert still uses up that number.
            int tActivityLogID = GarletorSequence.GetNextValue("GarletorActivityLog");
            using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
            {
                db.CreateCommand("INSERT INTO GarletorActivityLog (ActivityLogID,ActivityDate,Activity,Category,ReferenceID,UserID) VALUES (@ActivityLogID,@ActivityDate,@Activity,@Category,@ReferenceID,@UserID)", null);
                db.AddParameter("@ActivityLogID", DbType.Int32, tActivityLogID, ParameterDirection.Input);
                db.AddParameter("@ActivityDate", DbType.DateTime, DateTime.Now, ParameterDirection.Input);
                db.AddParameter("@Activity", DbType.String, pActivity, ParameterDirection.Input);
                // The category is stored as its enum integer value.
                db.AddParameter("@Category", DbType.Int32, (int)pCategory, ParameterDirection.Input);
                db.AddParameter("@ReferenceID", DbType.Int32, pReferenceID, ParameterDirection.Input);
                // pReferenceID and pUserID go in as given, so -1 or 0 are stored as those numbers,
                // not as NULL.
                db.AddParameter("@UserID", DbType.Int32, pUserID, ParameterDirection.Input);
                db.ExecuteNonQuery();
            }
        }
    }
}
