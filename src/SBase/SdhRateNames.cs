/*
 * Returns the ids of active rate names of one rate type that the given app can use, with optional
 * venue, exclusion, package and online filters, ordered by id.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace SBase
{
    public class SdhRateNames
    {
        public static List<int> GetRateNameIDs(int pVenueID, int pExcludeRateNameID, Enums.RateConsts pRateType, bool pPackagesOnly, bool pOnlineOnly, Enums.ShAppTypes pAppType)
        {
            List<int> tRateNameIDs = new List<int>();
            // The bitwise test matches when the rate's AuthApps shares any flag with pAppType;
            // with POS = 1, any odd AuthApps value matches.
            string sql = "SELECT RateNameID FROM GarletorRateNames WHERE RateType=@RateType AND (AuthApps & @AuthApps)<>0 AND IsActive=@True";
            // A zero or negative id turns its filter off rather than matching nothing.
            if (pVenueID > 0)
            {
                sql = sql + " AND VenueID=@VenueID";
            }
            if (pExcludeRateNameID > 0)
            {
                sql = sql + " AND RateNameID<>@ExcludeRateNameID";
            }
            if (pPackagesOnly)
            {
                sql = sql + " AND IsPackage=@True";
            }
            if (pOnlineOnly)
            {
                sql = sql + " AND IsOnline=@True";
            }
            using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
            {
                db.CreateCommand(sql + " ORDER BY RateNameID", null);
                db.AddParameter("@RateType", DbType.Int32, (int)pRateType, ParameterDirection.Input);
                db.AddParameter("@AuthApps", DbType.Int32, (int)pAppType, ParameterDirection.Input);
                // @True serves every boolean condition, so a single parameter covers IsActive,
                // IsPackage and IsOnline.
                db.AddParameter("@True", DbType.Boolean, true, ParameterDirection.Input);
                // Both are bound whether or not their filter was added; when it was not, the query
                // just does not reference them.
                db.AddParameter("@VenueID", DbType.Int32, pVenueID, ParameterDirection.Input);
                db.AddParameter("@ExcludeRateNameID", DbType.Int32, pExcludeRateNameID, ParameterDirection.Input);
                using (DbDataReader tR = db.ExecuteReader())
                {
                    while (tR.Read())
                    {
                        tRateNameIDs.Add(db.SQLGetId(tR, 0));
                    }
                }
            }
            return tRateNameIDs;
        }
    }
}
