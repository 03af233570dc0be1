/*
 * Posts to stock the POS tab items that are not yet stock-updated, optionally only those ordered
 * today. The items are read into a list first. For each one, the product's goods-on-hand lots in
 * that storage area are reduced, a Sale row is written to SdStockTrans, and the item is flagged so
 * a later run skips it. Everything after the first read runs command by command on the same
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace SBase
{
    public class SdhPosTab
    {
        public static void UpdateGoodsOnHandForPosOrders(bool pTodaysOrdersOnly)
        {
            // Items are buffered before any update so the reader is closed before the next command
            // reuses the connection.
            var tItems = new List<(int PosTabItemID, int ProductID, int StorageAreaID, decimal Quantity, decimal Price, DateTime OrderDate)>();
            using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
            {
                string sql = "SELECT PosTabItemID,ProductID,StorageAreaID,Quantity,Price,OrderDate FROM SdPosTabItems WHERE StockUpdated=@StockUpdated";
                if (pTodaysOrdersOnly)
                {
                    sql = sql + " AND OrderDate>=@Today";
                }
                db.CreateCommand(sql + " ORDER BY PosTabItemID", null);
                db.AddParameter("@StockUpdated", DbType.Boolean, false, ParameterDirection.Input);
                // @Today is bound even when the date filter is off; the query then simply does not
                // reference it.
                db.AddParameter("@Today", DbType.DateTime, DateTime.Today, ParameterDirection.Input);
                using (DbDataReader tR = db.ExecuteReader())
                {
                    while (tR.Read())
                    {
                        tItems.Add((db.SQLGetId(tR, 0), db.SQLGetId(tR, 1), db.SQLGetId(tR, 2), db.SQLGetDecimal(tR, 3), db.SQLGetDecimal(tR, 4), db.SQLGetDateTime(tR, 5)));
                    }
                }

                foreach (var tItem in tItems)
                {
                    var tLots = new List<(int GoodsOnHandID, decimal BalanceAvail)>();
                    // Lots come back ordered by GoodsOnHandID, which the loop below takes as
                    // oldest first.
                    db.CreateCommand("SELECT GoodsOnHandID,BalanceAvail FROM GarletorGoodsOnHand WHERE ProductID=@ProductID AND StorageAreaID=@StorageAreaID ORDER BY GoodsOnHandID", null);
                    db.AddParameter("@ProductID", DbType.Int32, tItem.ProductID, ParameterDirection.Input);
                    db.AddParameter("@StorageAreaID", DbType.Int32, tItem.StorageAreaID, ParameterDirection.Input);
                    using (DbDataReader tR = db.ExecuteReader())
                    {
                        while (tR.Read())
                        {
                            tLots.Add((db.SQLGetId(tR, 0), db.SQLGetDecimal(tR, 1)));
                        }
                    }

                    //oldest lot first: each lot down to 0, what is left comes off the last lot
                    decimal tLeft = tItem.Quantity;
                    // Stops as soon as the quantity is covered or the lots run out; a zero
                    // quantity updates nothing.
                    for (int i = 0; i < tLots.Count && tLeft > 0; i++)
                    {
                        // Negative balances count as 0, and the last lot takes the whole
                        // remainder, even past zero. Example: with lots 3 and 10 and a quantity of
                        // 5, the first lot gives 3 and the second 2, leaving 0 and 8; with lots 3
                        // and 1 and a quantity of 6, they are left at 0 and -2.
                        decimal tUnits = i == tLots.Count - 1 ? tLeft : Math.Min(tLeft, Math.Max(tLots[i].BalanceAvail, 0));
                        db.CreateCommand("UPDATE GarletorGoodsOnHand SET BalanceAvail=BalanceAvail-@Units WHERE GoodsOnHandID=@GoodsOnHandID", null);
                        db.AddParameter("@Units", DbType.Decimal, tUnits, ParameterDirection.Input);
                        db.AddParameter("@GoodsOnHandID", DbType.Int32, tLots[i].GoodsOnHandID, ParameterDirection.Input);
                        db.ExecuteNonQuery();
                        tLeft = tLeft - tUnits;
                    }

                    // The Sale row records the full ordered quantity and price even when no lot
                    // exists and nothing was deducted.
                    db.CreateCommand("INSERT INTO SdStockTrans (StockTransID,TransType,ProductID,StorageAreaID,Units,UnitPrice,TransDate) VALUES (@StockTransID,@TransType,@ProductID,@StorageAreaID,@Units,@UnitPrice,@TransDate)", null);
                    // GetNextValue opens its own connection to get the id.
                    db.AddParameter("@StockTransID", DbType.Int32, GarletorSequence.GetNextValue("SdStockTrans"), ParameterDirection.Input);
                    db.AddParameter("@TransType", DbType.Int32, (int)Enums.StockTransType.Sale, ParameterDirection.Input);
                    db.AddParameter("@ProductID", DbType.Int32, tItem.ProductID, ParameterDirection.Input);
                    db.AddParameter("@StorageAreaID", DbType.Int32, tItem.StorageAreaID, ParameterDirection.Input);
                    db.AddParameter("@Units", DbType.Decimal, tItem.Quantity, ParameterDirection.Input);
                    db.AddParameter("@UnitPrice", DbType.Decimal, tItem.Price, ParameterDirection.Input);
                    db.AddParameter("@TransDate", DbType.DateTime, tItem.OrderDate, ParameterDirection.Input);
                    db.ExecuteNonQuery();

                    // Once flagged, the item no longer matches the StockUpdated=false filter on
                    // later runs.
                    db.CreateCommand("UPDATE SdPosTabItems SET StockUpdated=@StockUpdated WHERE PosTabItemID=@PosTabItemID", null);
                    db.AddParameter("@StockUpdated", DbType.Boolean, true, ParameterDirection.Input);
                    db.AddParameter("@PosTabItemID", DbType.Int32, tItem.PosTabItemID, ParameterDirection.Input);
                    db.ExecuteNonQuery();
                }
            }
        }
    }
}
