/*
 * Records, reads back and aggregates stock closes stored in the SdClosingStock tables. CloseStock
 * first brings goods on hand up to date from POS orders. It then writes, in one transaction, a
 * header row to SdClosingStockList and a snapshot row per product and storage area to
 * SdClosingStock. Only after the commit does it log the activity and ask StockCloseDetails to save
 * report data. The report getters read that saved data back: one overload loads rows for a single
 * list ID, and the range overload calls it for each ID and merges matching rows into one result.
 */
using System;
using System.Collections.Generic;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using System.Data;
using System.Data.Common;
using System.Globalization;
using SBase;
using System.Linq;

namespace BelraBex
{
    public class StockClose
    {
        /// <summary>
        /// One stock close header as listed by GetClosingStockList; CreatedUser holds the creator's
        /// name, resolved when the list is loaded.
        /// </summary>
        public struct StockCloseListItem
        {
            public int ClosingStockListID;
            public DateTime CloseDate;
            public int CreatedUserID;
            public string CreatedUser;
        }

        /// <summary>
        /// Returns every stock close newest first by ClosingStockListID, making one user-name
        /// lookup per row to fill CreatedUser. An empty table gives an empty list.
        /// </summary>
        public static List<StockCloseListItem> GetClosingStockList()
        {
            List<StockCloseListItem> StockCloseList = new List<StockCloseListItem>();

            string sql = " SELECT ClosingStockListID,CloseDate,CreatedUserID FROM SdClosingStockList ORDER BY ClosingStockListID DESC";

            using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
            {
                db.CreateCommand(sql, null);

                using (DbDataReader tR = db.ExecuteReader())
                {
                    while (tR.Read())
                    {
                        StockCloseListItem tStockCloseList = new StockCloseListItem()
                        {
                            ClosingStockListID = db.SQLGetId(tR, 0),
                            CloseDate = db.SQLGetDateTime(tR, 1),
                            CreatedUserID = db.SQLGetId(tR, 2),
                            CreatedUser = GarletorUsers.getUserFirstLastName(db.SQLGetId(tR, 2))
                        };
                        StockCloseList.Add(tStockCloseList);
                    }
                }
            }
            return StockCloseList;
        }

        /// <summary>
        /// Performs one stock close stamped with the current local time and attributed to
        /// pActiveUserID. Failures inside the try block are rolled back, logged and rethrown
        /// wrapped, so the method either throws or returns true.
        /// </summary>
        public static bool CloseStock(int pActiveUserID)
        {
            DbTransaction tTransaction = null;
            int tNextClosingStockListID = -1;
            DateTime tNow = DateTime.Now;
            string tInsertScript = string.Empty;

            bool tSucceeded = false;
            using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
            {
                try
                {
                    // Runs before the transaction begins, so its changes are not undone by the
                    // rollback below if a later step fails.
                    SdhPosTab.UpdateGoodsOnHandForPosOrders(false);
                    tTransaction = db.BeginTransaction();
                    tSucceeded = false;
                    // The header ID comes from GarletorSequence and is reused as
                    // @ClosingStockListID for every snapshot row, which links those rows to this
                    // close.
                    tNextClosingStockListID = GarletorSequence.GetNextValue("SdClosingStockList");
                    string sql = "INSERT INTO SdClosingStockList ( ClosingStockListID,CloseDate,CreatedUserID) VALUES ( @ClosingStockListID,@CloseDate,@CreatedUserID)";
                    db.CreateCommand(sql, tTransaction);
                    db.AddParameter("@ClosingStockListID", DbType.Int32, tNextClosingStockListID, ParameterDirection.Input);
                    db.AddParameter("@CloseDate", DbType.DateTime, tNow, ParameterDirection.Input);
                    db.AddParameter("@CreatedUserID", DbType.Int32, pActiveUserID, ParameterDirection.Input);
                    db.ExecuteNonQuery();

                    // Groups goods on hand by product and storage area and returns, per group, the
                    // storage area, the product, the summed BalanceAvail, the product's
                    // measurement type and a cost price. The cost is the balance-weighted average
                    // unit price: lots of 10 units at 2.00 and 30 at 3.00 give (20 + 90) / 40 =
                    // 2.75. When the balance sums to 0 or null, the division is skipped and the
                    // product's CostPrice is used.
                    sql = " SELECT StorageAreaID,ProductID,(SELECT SUM(GOH.BalanceAvail) FROM GarletorGoodsOnHand GOH WHERE GOH.ProductID = GarletorGoodsOnHand.ProductID AND GOH.StorageAreaID = GarletorGoodsOnHand.StorageAreaID),(SELECT GarletorProducts.MeasurementTypeID FROM GarletorProducts WHERE GarletorProducts.ProductID = GarletorGoodsOnHand.ProductID),(SELECT (CASE WHEN ISNULL(SUM(GOH.BalanceAvail),0)<>0 THEN (SUM(GOH.BalanceAvail * GOH.UnitPrice)/SUM(GOH.BalanceAvail)) ELSE (SELECT P.CostPrice FROM GarletorProducts P WHERE P.ProductID=GOH.ProductID) END) FROM GarletorGoodsOnHand GOH WHERE GOH.ProductID = GarletorGoodsOnHand.ProductID AND GOH.StorageAreaID = GarletorGoodsOnHand.StorageAreaID GROUP BY GOH.ProductID) FROM GarletorGoodsOnHand GROUP BY GarletorGoodsOnHand.ProductID,GarletorGoodsOnHand.StorageAreaID;";
                    db.CreateCommand(sql, tTransaction);
                    using (DbDataReader tR = db.ExecuteReader())
                    {
                        while (tR.Read())
                        {
                            // Appends one INSERT per group to a single script, each with its own
                            // SdClosingStock sequence value. Numbers are written with the
                            // invariant culture, so decimals use a dot whatever the machine's
                            // locale. The three shared values stay parameters and are bound once
                            // for the whole batch below.
                            tInsertScript = tInsertScript + " INSERT INTO SdClosingStock (ClosingStockID,ClosingStockListID,DayEndID,DateClosed,StorageAreaID,ProductID,UnitsAvailable,MeasurementTypeID,CostPrice) VALUES (" + Utils.SQLSetIdStr(GarletorSequence.GetNextValue("SdClosingStock")) + ",@ClosingStockListID,@DayEndID,@DateClosed," + db.SQLGetId(tR, 0).ToString(CultureInfo.InvariantCulture) + "," + db.SQLGetId(tR, 1).ToString(CultureInfo.InvariantCulture) + "," + db.SQLGetDecimal(tR, 2).ToString(CultureInfo.InvariantCulture) + "," + db.SQLGetId(tR, 3).ToString(CultureInfo.InvariantCulture) + "," + db.SQLGetDecimal(tR, 4).ToString(CultureInfo.InvariantCulture) + ");";
                        }
                    }

                    // With no goods-on-hand rows the script stays empty and no snapshot is
                    // inserted, yet the header row is still committed.
                    if (!string.IsNullOrEmpty(tInsertScript))
                    {
                        db.CreateCommand(tInsertScript, tTransaction);
                        db.AddParameter("@ClosingStockListID", DbType.Int32, tNextClosingStockListID, ParameterDirection.Input);
                        // Snapshot rows written by this path are stored with DayEndID -1.
                        db.AddParameter("@DayEndID", DbType.Int32, -1, ParameterDirection.Input);
                        db.AddParameter("@DateClosed", DbType.DateTime, tNow, ParameterDirection.Input);
                        db.ExecuteNonQuery();
                    }

                    tTransaction.Commit();
                    tSucceeded = true;
                }
                catch (Exception tException)
                {
                    if (tTransaction != null)
                    {
                        tTransaction.Rollback();
                    }
                    Utils.WriteLog(tException, Utils.LogType.WriteOnly);
                    throw new Exception("Could not Close Stock - ", tException);
                }
            }

            // The activity log and report data are written after the commit and outside the
            // transaction, so an error here surfaces after the close has already been saved. The
            // log text carries the day and full month name of the close.
            if (tSucceeded)
            {
                GarletorActivityLog.AddActivity("User performed stock close for " + tNow.ToString("dd MMMM"), Enums.ActivityCategory.System, -1, pActiveUserID);
                StockCloseDetails.SaveStockCloseReportData(tNextClosingStockListID, tNow);
            }
            return true;
        }

        /// <summary>
        /// Merges the saved report rows of every close from pFromClosingStockListID to
        /// pToClosingStockListID inclusive into one list. Example: 4 to 7 loads closes 4, 5, 6 and
        /// 7, and equal bounds load one close. A To one below From gives an empty list, and any
        /// lower To makes Enumerable.Range throw. IDs with no saved rows contribute nothing.
        /// </summary>
        public static List<StockCloseDetails.StockCloseByStorageAreaStruct> GetStockCloseReportData(int pFromClosingStockListID, int pToClosingStockListID, int pStorageAreaID, int pProductID)
        {
            bool tFound = false;
            int tInsertIndex = 0;
            var tDateRangeList = new List<StockCloseDetails.StockCloseByStorageAreaStruct>();
            
           var tClosingStockListIDs = Enumerable.
        Range(pFromClosingStockListID, (pToClosingStockListID - pFromClosingStockListID) + 1).  // (pToClosingStockListID - pFromClosingStockListID) + 1, calc no of stock closes. add 1 to include the first one.
        ToArray();
            foreach(var tClosingStockListID in tClosingStockListIDs)
            {
                var tList = GetStockCloseReportData(tClosingStockListID, pStorageAreaID, pProductID);
                if (tClosingStockListID == pFromClosingStockListID)
                {
                    // Rows of the first close are taken as they are and set the base order that
                    // later rows are merged into.
                    tDateRangeList.AddRange(tList);
                }
                else
                {
                    for (int i = 0; i < tList.Count; i++)
                    {
                        var dataRow = tList[i];
                        tFound = false;

                        StockCloseDetails.StockCloseByStorageAreaStruct masterRow = default(StockCloseDetails.StockCloseByStorageAreaStruct);
                        for (int j = 0; j < tDateRangeList.Count; j++)
                        {
                            masterRow = tDateRangeList[j];
                            // A later row merges into the first row with the same storage area,
                            // product and StockUpdated flag. Flows are added and ClosingStock is
                            // replaced by the later close's value, while OpeningStock keeps the
                            // earliest value. Reasons are joined with a newline and storage area
                            // ID lists are unioned.
                            if (masterRow.StorageAreaID == dataRow.StorageAreaID && masterRow.ProductID == dataRow.ProductID && masterRow.StockUpdated == dataRow.StockUpdated)
                            {
                                tFound = true;
                                masterRow.ClosingStock = dataRow.ClosingStock;
                                masterRow.PurchasedUnits += dataRow.PurchasedUnits;
                                masterRow.Sales += dataRow.Sales;
                                masterRow.IssuedStock += dataRow.IssuedStock;
                                masterRow.UnitsTransferedToStorageArea += dataRow.UnitsTransferedToStorageArea;

                                masterRow.TransferedToStorageAreaIDs = unionStorageAreaIDs(masterRow.TransferedToStorageAreaIDs, dataRow.TransferedToStorageAreaIDs);

                                masterRow.UnitsRecievedFromStorageArea += dataRow.UnitsRecievedFromStorageArea;
                                masterRow.RecievedFromStorageAreaIDs = unionStorageAreaIDs(masterRow.RecievedFromStorageAreaIDs, dataRow.RecievedFromStorageAreaIDs);

                                masterRow.Variance += dataRow.Variance;
                                masterRow.VarianceReason += "\n" + dataRow.VarianceReason;
                                // These three price fields are summed here and divided by
                                // MergedCount after the loop, which gives a plain average over the
                                // merged closes.
                                masterRow.VarianceCostPerUnitAvg += dataRow.VarianceCostPerUnitAvg;
                                masterRow.CostPrice += dataRow.CostPrice;
                                masterRow.AverageSellingPrice += dataRow.AverageSellingPrice;
                                masterRow.CountTrans += dataRow.CountTrans;
                                masterRow.StockLoss += dataRow.StockLoss;
                                // The first merge lifts a MergedCount of zero or below to 1 and
                                // then increments it to 2, counting both closes; each further
                                // merge adds one. Example: cost prices 2.00 and 3.00 sum to 5.00
                                // with MergedCount 2 and are later divided to 2.50.
                                if (masterRow.MergedCount <= 0)
                                {
                                    masterRow.MergedCount = 1;
                                }
                                masterRow.MergedCount++;

                                // Stores the updated row back at its position in the result list.
                                tDateRangeList[j] = masterRow;
                                break;
                            }
                        }

                        if (!tFound)
                        {
                            if (dataRow.StockUpdated)
                            {
                                // An unmatched StockUpdated row goes right after the last
                                // StockUpdated row of the same storage area. When none exists,
                                // FindLastIndex gives -1, the increment makes it 0 and the row
                                // goes to the front.
                                tInsertIndex = tDateRangeList.FindLastIndex(r => r.StockUpdated == true && r.StorageAreaID == dataRow.StorageAreaID);
                                tInsertIndex++;
                                if (tInsertIndex < 0 || tInsertIndex > tDateRangeList.Count)
                                {
                                    tInsertIndex = 0;
                                }
                                tDateRangeList.Insert(tInsertIndex, dataRow);
                            }
                            else
                            {
                                // An unmatched row without StockUpdated is added at the end only
                                // if no row for the same product and storage area exists at all.
                                // It is therefore dropped when a StockUpdated row for that pair is
                                // already present.
                                if (tDateRangeList.FindIndex(P => P.ProductID == dataRow.ProductID && P.StorageAreaID == dataRow.StorageAreaID) < 0)
                                {
                                    tDateRangeList.Add(dataRow);
                                }
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < tDateRangeList.Count; i++)
            {
                var masterRow = tDateRangeList[i];
                // Only merged rows are averaged; rows seen in a single close keep their loaded
                // values.
                if (masterRow.MergedCount > 1)
                {
                    masterRow.VarianceCostPerUnitAvg = masterRow.VarianceCostPerUnitAvg / masterRow.MergedCount;
                    masterRow.CostPrice = masterRow.CostPrice / masterRow.MergedCount;
                    masterRow.AverageSellingPrice = masterRow.AverageSellingPrice / masterRow.MergedCount;
                    tDateRangeList[i] = masterRow;
                }
            }
            return tDateRangeList;
        }

        /// <summary>
        /// Merges two comma-separated ID lists, keeping the master's order, appending new IDs and
        /// dropping duplicates and empty entries. Example: "3,5" and "5,7" give "3,5,7", and an
        /// empty second list returns the trimmed master unchanged. Entries are compared as text, so
        /// " 5" and "5" count as different IDs.
        /// </summary>
        private static string unionStorageAreaIDs(string pMasterStorageAreasStr, string pToAddStorageAreasStr)
        {
            pMasterStorageAreasStr = pMasterStorageAreasStr.Trim();
            pToAddStorageAreasStr = pToAddStorageAreasStr.Trim();
            if (string.IsNullOrEmpty(pToAddStorageAreasStr)) return pMasterStorageAreasStr;

            string[] MasterStorageAreasStr = pMasterStorageAreasStr.Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
            string[] ToAddStorageAreasStr = pToAddStorageAreasStr.Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
            MasterStorageAreasStr = MasterStorageAreasStr.Union(ToAddStorageAreasStr).ToArray();
            return string.Join(",", MasterStorageAreasStr);
        }

        /// <summary>
        /// Loads the saved report rows of one close in ClosingStockDataID order. A storage area or
        /// product ID of 0 or below means no filter on that column.
        /// </summary>
        public static List<StockCloseDetails.StockCloseByStorageAreaStruct> GetStockCloseReportData(int pClosingStockListID, int pStorageAreaID, int pProductID)
        {
            List<StockCloseDetails.StockCloseByStorageAreaStruct> tStockCloseDetailsStructs = new List<StockCloseDetails.StockCloseByStorageAreaStruct>();
            StockCloseDetails.StockCloseByStorageAreaStruct tIndividualStockCloseByStorageAreaStruct;

            string tStr = " SELECT ClosingStockDataID,ClosingStockListID,ProductID,OpeningStock,ClosingStock,PurchasedUnits,Sales,IssuedStock,UnitsTransferedToStorageArea,TransferedToStorageAreaIDs,UnitsRecievedFromStorageArea,RecievedFromStorageAreaIDs,Variance,VarianceReason,VarianceCostPerUnitAvg,CostPrice,AverageSellingPrice,StorageAreaID,StockUpdated,IsSmallerUnit,MaterProductID,SmallUnitProductID,IsRecipe,CountTrans,ProductName,StockLoss FROM SdClosingStockData WHERE ";
            tStr = tStr + " ClosingStockListID = @ClosingStockListID";
            if (pStorageAreaID > 0)
            {
                tStr = tStr + " AND StorageAreaID=@StorageAreaID";
            }
            if (pProductID > 0)
            {
                // A product filter also matches rows whose master product or small-unit product is
                // that product, so the related unit rows come back with it.
                tStr = tStr + " AND (ProductID=@ProductID OR MaterProductID=@ProductID OR SmallUnitProductID=@ProductID)";
            }
            tStr = tStr + " ORDER BY ClosingStockDataID";
            using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
            {
                db.CreateCommand(tStr, null);
                db.AddParameter("@ClosingStockListID", DbType.Int32, pClosingStockListID, ParameterDirection.Input);
                db.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID, ParameterDirection.Input);
                db.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);
                using (DbDataReader tR = db.ExecuteReader())
                {
                    while (tR.Read())
                    {
                        tIndividualStockCloseByStorageAreaStruct = new StockCloseDetails.StockCloseByStorageAreaStruct();
                        // Reader columns are read by position, so this mapping must follow the
                        // order of the SELECT list above.
                        tIndividualStockCloseByStorageAreaStruct.ProductID = db.SQLGetId(tR, 2);
                        tIndividualStockCloseByStorageAreaStruct.OpeningStock = db.SQLGetDecimal(tR, 3);
                        tIndividualStockCloseByStorageAreaStruct.ClosingStock = db.SQLGetDecimal(tR, 4);
                        tIndividualStockCloseByStorageAreaStruct.PurchasedUnits = db.SQLGetDecimal(tR, 5);
                        tIndividualStockCloseByStorageAreaStruct.Sales = db.SQLGetDecimal(tR, 6);
                        tIndividualStockCloseByStorageAreaStruct.IssuedStock = db.SQLGetDecimal(tR, 7);
                        tIndividualStockCloseByStorageAreaStruct.UnitsTransferedToStorageArea = db.SQLGetDecimal(tR, 8);
                        tIndividualStockCloseByStorageAreaStruct.TransferedToStorageAreaIDs = db.SQLGetString(tR, 9);
                        tIndividualStockCloseByStorageAreaStruct.UnitsRecievedFromStorageArea = db.SQLGetDecimal(tR, 10);
                        tIndividualStockCloseByStorageAreaStruct.RecievedFromStorageAreaIDs = db.SQLGetString(tR, 11);
                        tIndividualStockCloseByStorageAreaStruct.Variance = db.SQLGetDecimal(tR, 12);
                        tIndividualStockCloseByStorageAreaStruct.VarianceReason = db.SQLGetString(tR, 13);
                        tIndividualStockCloseByStorageAreaStruct.VarianceCostPerUnitAvg = db.SQLGetDecimal(tR, 14);
                        tIndividualStockCloseByStorageAreaStruct.CostPrice = db.SQLGetDecimal(tR, 15);
                        tIndividualStockCloseByStorageAreaStruct.AverageSellingPrice = db.SQLGetDecimal(tR, 16);
                        tIndividualStockCloseByStorageAreaStruct.StorageAreaID = db.SQLGetId(tR, 17);
                        tIndividualStockCloseByStorageAreaStruct.StockUpdated = db.SQLGetBoolean(tR, 18);
                        tIndividualStockCloseByStorageAreaStruct.IsSmallerUnit = db.SQLGetBoolean(tR, 19);
                        tIndividualStockCloseByStorageAreaStruct.MaterProductID = db.SQLGetId(tR, 20);
                        tIndividualStockCloseByStorageAreaStruct.SmallUnitProductID = db.SQLGetId(tR, 21);
                        tIndividualStockCloseByStorageAreaStruct.IsRecipe = db.SQLGetBoolean(tR, 22);
                        tIndividualStockCloseByStorageAreaStruct.CountTrans = db.SQLGetId(tR, 23);
                        tIndividualStockCloseByStorageAreaStruct.ProductName = db.SQLGetString(tR, 24);
                        tIndividualStockCloseByStorageAreaStruct.StockLoss = db.SQLGetDecimal(tR, 25);
                        tStockCloseDetailsStructs.Add(tIndividualStockCloseByStorageAreaStruct);
                    }
                }
            }
            return tStockCloseDetailsStructs;
        }

        /// <summary>
        /// Returns the CloseDate of the close with the highest ClosingStockListID, or
        /// DateTime.MinValue when no close has been recorded. Any database error is rethrown
        /// wrapped with a message naming this method.
        /// </summary>
        public static DateTime GetLastStockCloseDate()
        {
            DateTime tDate = DateTime.MinValue;
            try
            {
                string sql = "SELECT TOP 1 CloseDate FROM SdClosingStockList ORDER BY ClosingStockListID DESC";

                using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
                {
                    db.CreateCommand(sql, null);
                    db.SetCommandTimeout(0);
                    using (DbDataReader tR = db.ExecuteReader())
                    {
                        while (tR.Read())
                        {
                            tDate = db.SQLGetDateTime(tR, 0);
                        }
                    }
                }
            }
            catch (Exception tException)
            {
                throw new Exception("BelraBex.StockClose : Error getting Last Stock Close Date...", tException);
            }
            return tDate;
        }
    }
}
