/*
 * Builds and saves the per-storage-area stock close report for one closing list. The previous
 * closing list, the one with the highest lower id, supplies opening stock. The current list's
 * SdClosingStock rows supply closing stock and cost price and decide which product and area pairs
 * get a row. Stock transactions dated after the previous close and up to pDateClosed are totalled
 * per type for each pair, product details come from GarletorCache, and the rows are inserted into
 * SdClosingStockData in sorted order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;

namespace BelraBex
{
    public class StockCloseDetails
    {
        /// <summary>
        /// One report row; because it is a struct, the loop below copies it out, fills it and
        /// writes it back.
        /// </summary>
        public struct StockCloseByStorageAreaStruct
        {
            public int ProductID;
            public string ProductName;
            public int StorageAreaID;
            public decimal OpeningStock;
            public decimal ClosingStock;
            public decimal PurchasedUnits;
            public decimal Sales;
            public decimal IssuedStock;
            public decimal UnitsTransferedToStorageArea;
            public string TransferedToStorageAreaIDs;
            public decimal UnitsRecievedFromStorageArea;
            public string RecievedFromStorageAreaIDs;
            public decimal Variance;
            public string VarianceReason;
            public decimal VarianceCostPerUnitAvg;
            public decimal CostPrice;
            public decimal AverageSellingPrice;
            public decimal StockLoss;
            public bool StockUpdated;
            public bool IsSmallerUnit;
            public int MaterProductID;
            public int SmallUnitProductID;
            public bool IsRecipe;
            public int CountTrans;
            public int MergedCount;
        }

        public static void SaveStockCloseReportData(int pClosingStockListID, DateTime pDateClosed)
        {
            // -1 and DateTime.MinValue stand for no earlier close.
            int tPreviousID = -1;
            DateTime tPreviousDate = DateTime.MinValue;
            var tOpeningStock = new Dictionary<(int StorageAreaID, int ProductID), decimal>();
            var tRows = new List<StockCloseByStorageAreaStruct>();
            var tTrans = new List<(Enums.StockTransType TransType, int StorageAreaID, int ToStorageAreaID, int ProductID, decimal Units, decimal UnitPrice, string Reason)>();

            using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
            {
                // Example: with lists 3, 5 and 8 and a pClosingStockListID of 8, this reads list
                // 5; with no lower id, MAX gives NULL and no row comes back.
                db.CreateCommand("SELECT ClosingStockListID,CloseDate FROM SdClosingStockList WHERE ClosingStockListID=(SELECT MAX(ClosingStockListID) FROM SdClosingStockList WHERE ClosingStockListID<@ClosingStockListID)", null);
                db.AddParameter("@ClosingStockListID", DbType.Int32, pClosingStockListID, ParameterDirection.Input);
                using (DbDataReader tR = db.ExecuteReader())
                {
                    if (tR.Read())
                    {
                        tPreviousID = db.SQLGetId(tR, 0);
                        tPreviousDate = db.SQLGetDateTime(tR, 1);
                    }
                }

                // Both lists are read in one query and told apart by their id below.
                db.CreateCommand("SELECT ClosingStockListID,StorageAreaID,ProductID,UnitsAvailable,CostPrice FROM SdClosingStock WHERE ClosingStockListID IN (@ClosingStockListID,@PreviousID)", null);
                db.AddParameter("@ClosingStockListID", DbType.Int32, pClosingStockListID, ParameterDirection.Input);
                db.AddParameter("@PreviousID", DbType.Int32, tPreviousID, ParameterDirection.Input);
                using (DbDataReader tR = db.ExecuteReader())
                {
                    while (tR.Read())
                    {
                        if (db.SQLGetId(tR, 0) == tPreviousID)
                        {
                            // Previous-close rows only fill the opening map: a pair that appears
                            // only there gets no report row, and a repeated pair keeps its last
                            // value.
                            tOpeningStock[(db.SQLGetId(tR, 1), db.SQLGetId(tR, 2))] = db.SQLGetDecimal(tR, 3);
                        }
                        else
                        {
                            // Current-list rows become the report rows, and their closing stock is
                            // UnitsAvailable.
                            tRows.Add(new StockCloseByStorageAreaStruct { StorageAreaID = db.SQLGetId(tR, 1), ProductID = db.SQLGetId(tR, 2), ClosingStock = db.SQLGetDecimal(tR, 3), CostPrice = db.SQLGetDecimal(tR, 4) });
                        }
                    }
                }

                string sql = "SELECT TransType,StorageAreaID,ToStorageAreaID,ProductID,Units,UnitPrice,Reason FROM SdStockTrans WHERE TransDate<=@DateClosed";
                // Without a previous close there is no lower date bound, so every transaction up
                // to pDateClosed counts.
                if (tPreviousID > 0)
                {
                    sql = sql + " AND TransDate>@PreviousDate";
                }
                db.CreateCommand(sql, null);
                // @PreviousDate is bound only when the query text uses it.
                db.AddParameter("@DateClosed", DbType.DateTime, pDateClosed, ParameterDirection.Input);
                if (tPreviousID > 0)
                {
                    db.AddParameter("@PreviousDate", DbType.DateTime, tPreviousDate, ParameterDirection.Input);
                }
                using (DbDataReader tR = db.ExecuteReader())
                {
                    while (tR.Read())
                    {
                        // A NULL ToStorageAreaID or Reason reads as -1 or as an empty string.
                        tTrans.Add(((Enums.StockTransType)db.SQLGetId(tR, 0), db.SQLGetId(tR, 1), db.SQLGetId(tR, 2), db.SQLGetId(tR, 3), db.SQLGetDecimal(tR, 4), db.SQLGetDecimal(tR, 5), db.SQLGetString(tR, 6)));
                    }
                }

                for (int i = 0; i < tRows.Count; i++)
                {
                    StockCloseByStorageAreaStruct tRow = tRows[i];
                    // tOwn holds transactions whose source area is this row's area; tReceived
                    // holds transfers of the product into this area from any area.
                    var tOwn = tTrans.Where(t => t.ProductID == tRow.ProductID && t.StorageAreaID == tRow.StorageAreaID).ToList();
                    var tReceived = tTrans.Where(t => t.ProductID == tRow.ProductID && t.TransType == Enums.StockTransType.Transfer && t.ToStorageAreaID == tRow.StorageAreaID).ToList();
                    var tSales = tOwn.Where(t => t.TransType == Enums.StockTransType.Sale).ToList();
                    var tTransfers = tOwn.Where(t => t.TransType == Enums.StockTransType.Transfer).ToList();
                    var tVariances = tOwn.Where(t => t.TransType == Enums.StockTransType.Variance).ToList();
                    // An unknown product gives a blank SdhProduct, so the row gets an empty name
                    // and false flags.
                    SdhProduct tProduct = GarletorCache.Products.Find(p => p.ProductID == tRow.ProductID) ?? new SdhProduct();

                    decimal tOpening;
                    // A pair missing from the previous close keeps an opening stock of 0.
                    tOpeningStock.TryGetValue((tRow.StorageAreaID, tRow.ProductID), out tOpening);
                    tRow.OpeningStock = tOpening;
                    tRow.PurchasedUnits = tOwn.Where(t => t.TransType == Enums.StockTransType.Purchase).Sum(t => t.Units);
                    tRow.Sales = tSales.Sum(t => t.Units);
                    // Price weighted by units. Example: 2 units at 4 and 3 units at 6 give 26 / 5
                    // = 5.2; zero sales gives 0 instead of dividing by zero.
                    tRow.AverageSellingPrice = tRow.Sales != 0 ? tSales.Sum(t => t.Units * t.UnitPrice) / tRow.Sales : 0;
                    tRow.IssuedStock = tOwn.Where(t => t.TransType == Enums.StockTransType.Issue).Sum(t => t.Units);
                    tRow.StockLoss = tOwn.Where(t => t.TransType == Enums.StockTransType.Loss).Sum(t => t.Units);
                    tRow.UnitsTransferedToStorageArea = tTransfers.Sum(t => t.Units);
                    // Distinct destination ids, comma-joined, e.g. "2,7"; empty when there are no
                    // transfers out.
                    tRow.TransferedToStorageAreaIDs = string.Join(",", tTransfers.Select(t => t.ToStorageAreaID).Distinct());
                    tRow.UnitsRecievedFromStorageArea = tReceived.Sum(t => t.Units);
                    tRow.RecievedFromStorageAreaIDs = string.Join(",", tReceived.Select(t => t.StorageAreaID).Distinct());
                    tRow.Variance = tVariances.Sum(t => t.Units);
                    // Reasons are joined one per line, empty ones included.
                    tRow.VarianceReason = string.Join("\n", tVariances.Select(t => t.Reason));
                    // A plain mean of unit prices, not weighted by units: 1 unit at 2 and 9 units
                    // at 4 give 3.
                    tRow.VarianceCostPerUnitAvg = tVariances.Count > 0 ? tVariances.Average(t => t.UnitPrice) : 0;
                    // CountTrans adds received transfers to the row's own transactions, so a
                    // transfer between two listed areas counts in both rows.
                    tRow.CountTrans = tOwn.Count + tReceived.Count;
                    // A row counts as updated when any own or received transaction touched it.
                    tRow.StockUpdated = tRow.CountTrans > 0;
                    tRow.ProductName = tProduct.Name ?? "";
                    tRow.IsSmallerUnit = tProduct.IsSmallProduct;
                    // -1 unless the product is a small unit, whatever MasterProductID holds.
                    tRow.MaterProductID = tProduct.IsSmallProduct ? tProduct.MasterProductID : -1;
                    // The first small-unit product, in cache order, whose master is this product;
                    // -1 when there is none.
                    tRow.SmallUnitProductID = GarletorCache.Products.Where(p => p.IsSmallProduct && p.MasterProductID == tRow.ProductID).Select(p => p.ProductID).DefaultIfEmpty(-1).First();
                    tRow.IsRecipe = tProduct.IsRecipe;
                    // Writing the copy back is what keeps the changes, since tRow is only a local
                    // copy.
                    tRows[i] = tRow;
                }

                // Rows are sorted by storage area, then rows with transactions first, then name;
                // this order also decides which ClosingStockDataID each row draws.
                foreach (StockCloseByStorageAreaStruct tRow in tRows.OrderBy(r => r.StorageAreaID).ThenByDescending(r => r.StockUpdated).ThenBy(r => r.ProductName))
                {
                    // Each tuple's name is both the column name and the parameter name, so
                    // columns, placeholders and bound values all come from one list and stay in
                    // step. Each row draws its id on a separate connection through GetNextValue.
                    var tValues = new (string Name, DbType Type, object Value)[]
                    {
                        ("ClosingStockDataID", DbType.Int32, GarletorSequence.GetNextValue("SdClosingStockData")),
                        ("ClosingStockListID", DbType.Int32, pClosingStockListID),
                        ("ProductID", DbType.Int32, tRow.ProductID),
                        ("OpeningStock", DbType.Decimal, tRow.OpeningStock),
                        ("ClosingStock", DbType.Decimal, tRow.ClosingStock),
                        ("PurchasedUnits", DbType.Decimal, tRow.PurchasedUnits),
                        ("Sales", DbType.Decimal, tRow.Sales),
                        ("IssuedStock", DbType.Decimal, tRow.IssuedStock),
                        ("UnitsTransferedToStorageArea", DbType.Decimal, tRow.UnitsTransferedToStorageArea),
                        ("TransferedToStorageAreaIDs", DbType.String, tRow.TransferedToStorageAreaIDs),
                        ("UnitsRecievedFromStorageArea", DbType.Decimal, tRow.UnitsRecievedFromStorageArea),
                        ("RecievedFromStorageAreaIDs", DbType.String, tRow.RecievedFromStorageAreaIDs),
                        ("Variance", DbType.Decimal, tRow.Variance),
                        ("VarianceReason", DbType.String, tRow.VarianceReason),
                        ("VarianceCostPerUnitAvg", DbType.Decimal, tRow.VarianceCostPerUnitAvg),
                        ("CostPrice", DbType.Decimal, tRow.CostPrice),
                        ("AverageSellingPrice", DbType.Decimal, tRow.AverageSellingPrice),
                        ("StorageAreaID", DbType.Int32, tRow.StorageAreaID),
                        ("StockUpdated", DbType.Boolean, tRow.StockUpdated),
                        ("IsSmallerUnit", DbType.Boolean, tRow.IsSmallerUnit),
                        ("MaterProductID", DbType.Int32, tRow.MaterProductID),
                        ("SmallUnitProductID", DbType.Int32, tRow.SmallUnitProductID),
                        ("IsRecipe", DbType.Boolean, tRow.IsRecipe),
                        ("CountTrans", DbType.Int32, tRow.CountTrans),
                        ("ProductName", DbType.String, tRow.ProductName),
                        ("StockLoss", DbType.Decimal, tRow.StockLoss)
                    };
                    // Builds, for example, INSERT INTO SdClosingStockData
                    // (ClosingStockDataID,ClosingStockListID,...) VALUES
                    // (@ClosingStockDataID,@ClosingStockListID,...).
                    db.CreateCommand("INSERT INTO SdClosingStockData (" + string.Join(",", tValues.Select(v => v.Name)) + ") VALUES (@" + string.Join(",@", tValues.Select(v => v.Name)) + ")", null);
                    foreach (var tValue in tValues)
                    {
                        db.AddParameter("@" + tValue.Name, tValue.Type, tValue.Value, ParameterDirection.Input);
                    }
                    db.ExecuteNonQuery();
                }
            }
        }
    }
}
