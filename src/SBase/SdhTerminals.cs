/*
 * Reads terminals. The select text and row mapper are shared with GarletorCache.Terminals, while
 * Load reads one terminal together with its category and storage area rows.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace SBase
{
    public class SdhTerminals
    {
        /// <summary>
        /// The column order here must match the indexes in ReadTerminal.
        /// </summary>
        internal const string KSelectTerminals = "SELECT PosTerminalID,TermNo,TermName,IsActive FROM GarletorTerminals";

        internal static SdhTerminal ReadTerminal(IDatabase db, DbDataReader tR)
        {
            return new SdhTerminal { PosTerminalID = db.SQLGetId(tR, 0), TermNo = db.SQLGetString(tR, 1), TermName = db.SQLGetString(tR, 2), IsActive = db.SQLGetBoolean(tR, 3) };
        }

        /// <summary>
        /// An unknown id returns a blank terminal with PosTerminalID 0, TermNo "" and ProductTypes
        /// null.
        /// </summary>
        public static SdhTerminal Load(int pPosTerminalID)
        {
            SdhTerminal tTerminal = new SdhTerminal();
            using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
            {
                db.CreateCommand(KSelectTerminals + " WHERE PosTerminalID=@PosTerminalID", null);
                db.AddParameter("@PosTerminalID", DbType.Int32, pPosTerminalID, ParameterDirection.Input);
                using (DbDataReader tR = db.ExecuteReader())
                {
                    if (!tR.Read())
                    {
                        return tTerminal;
                    }
                    tTerminal = ReadTerminal(db, tR);
                }

                // A terminal that was found always gets a non-null ProductTypes, which is empty
                // when it has no category rows.
                tTerminal.ProductTypes = new List<int>();
                // The first reader has been closed by its using block before this query runs on
                // the same connection.
                db.CreateCommand("SELECT CategoryID,StorageAreaID FROM GarletorTerminalCategories WHERE PosTerminalID=@PosTerminalID", null);
                db.AddParameter("@PosTerminalID", DbType.Int32, pPosTerminalID, ParameterDirection.Input);
                using (DbDataReader tR = db.ExecuteReader())
                {
                    while (tR.Read())
                    {
                        Structs.CategoryStoragePrinter tCategory = new Structs.CategoryStoragePrinter { CategoryID = db.SQLGetId(tR, 0), StorageAreaID = db.SQLGetId(tR, 1) };
                        tTerminal.CategoryStoragePrinterList.Add(tCategory);
                        // ProductTypes gets the same CategoryIDs as CategoryStoragePrinterList, in
                        // row order, duplicates included.
                        tTerminal.ProductTypes.Add(tCategory.CategoryID);
                    }
                }
            }
            return tTerminal;
        }
    }
}
