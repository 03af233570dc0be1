/*
 * Runs StockClose end to end on the shared KStock rows: closing stock, then reading the close
 * list, the per-close and range reports and the last close date. Most tests call CloseStock first
 * and then read its results back, sometimes straight from the raw tables through Database.Value.
 * One test breaks the schema to check that a failed close leaves no list entry.
 */
using System;
using System.Linq;
using Xunit;

namespace BelraBex.Tests
{
    public class StockCloseTests
    {
        // Ann; Cola (1) with its small unit Shot (2); lots of 1 and 9 Cola in storage area 5 and a POS order line of 2.
        private const string KStock = @"INSERT INTO GarletorUsers VALUES (1,'Ann','Lee','pw',1,1);
            INSERT INTO GarletorProducts (ProductID,Name,IsActive,IsSmallProduct,MasterProductID,IsRecipe,MeasurementTypeID,CostPrice) VALUES (1,'Cola',1,0,-1,0,3,1.5),(2,'Shot',1,1,1,0,3,0.5);
            INSERT INTO GarletorGoodsOnHand VALUES (1,1,5,1,2),(2,2,6,4,0.5),(3,1,5,9,2);
            INSERT INTO SdPosTabItems VALUES (1,1,5,2,4,@Now,0);";

        [Fact]
        public void CloseStockTakesPOSOrdersOffAndSnapshotsGoodsOnHand()
        {
            Database.Fresh(KStock);

            Assert.True(StockClose.CloseStock(1));

            var tRow = StockClose.GetStockCloseReportData(1, 5, 1).Single();
            // Cola sold 2 at 4 against lots of 1 and 9, which gives a closing stock of 8. Shot (2)
            // appears as its small unit.
            Assert.Equal(new object[] { 0m, 2m, 4m, 8m, 2m, 1, true, "Cola", 2 }, new object[] { tRow.OpeningStock, tRow.Sales, tRow.AverageSellingPrice, tRow.ClosingStock, tRow.CostPrice, tRow.CountTrans, tRow.StockUpdated, tRow.ProductName, tRow.SmallUnitProductID });
            // The 2 units sold empty lot 1 (1 unit) and take the other from lot 3, which drops
            // from 9 to 8.
            Assert.Equal(0m, Database.Value("SELECT BalanceAvail FROM GarletorGoodsOnHand WHERE GoodsOnHandID=1"));
            Assert.Equal(8m, Database.Value("SELECT BalanceAvail FROM GarletorGoodsOnHand WHERE GoodsOnHandID=3"));
            // One activity-log entry is expected per close.
            Assert.Equal(1m, Database.Value("SELECT COUNT(*) FROM GarletorActivityLog WHERE UserID=1"));
        }

        [Fact]
        public void ClosingStockListNamesTheUserNewestFirst()
        {
            Database.Fresh(KStock);
            StockClose.CloseStock(1);
            StockClose.CloseStock(7);

            // User 7 has no GarletorUsers row, so its name is empty. The newest close is listed
            // first.
            Assert.Equal(new[] { "2:7:", "1:1:Ann Lee" }, StockClose.GetClosingStockList().Select(a => a.ClosingStockListID + ":" + a.CreatedUserID + ":" + a.CreatedUser));
        }

        [Fact]
        public void ReportDataIsFilteredByStorageAreaAndProduct()
        {
            Database.Fresh(KStock);
            StockClose.CloseStock(1);

            // -1 means no filter. Shot in area 6 had no sales and is not marked as updated.
            Assert.Equal(new[] { "5:1:True", "6:2:False" }, StockClose.GetStockCloseReportData(1, -1, -1).Select(a => a.StorageAreaID + ":" + a.ProductID + ":" + a.StockUpdated));
            Assert.Equal(new[] { 6 }, StockClose.GetStockCloseReportData(1, 6, -1).Select(a => a.StorageAreaID));
            // Filtering on Cola also returns Shot, whose master product is 1.
            Assert.Equal(new[] { 1, 2 }, StockClose.GetStockCloseReportData(1, -1, 1).Select(a => a.ProductID));
            Assert.Equal(1, StockClose.GetStockCloseReportData(1, 6, 2).Single().MaterProductID);
        }

        [Fact]
        public void RangeReportAddsTheClosesMovementsUp()
        {
            Database.Fresh(KStock);
            StockClose.CloseStock(1);
            Database.Run(@"INSERT INTO SdPosTabItems VALUES (2,1,5,3,6,@Now,0); INSERT INTO SdStockTrans VALUES (101,3,1,5,6,1,2,@Now,NULL),(102,4,1,5,NULL,-1,2,@Now,'Broken'),(103,0,2,5,NULL,3,0.5,@Now,NULL);
                INSERT INTO GarletorGoodsOnHand VALUES (4,2,5,3,0.5);");
            StockClose.CloseStock(1);

            // Close 2 opens at close 1's closing stock of 8.
            Assert.Equal(8m, StockClose.GetStockCloseReportData(2, 5, 1).Single(a => a.ProductID == 1).OpeningStock);
            Assert.Equal(new[] { 1, 2 }, StockClose.GetStockCloseReportData(1, 2, 5, -1).Select(a => a.ProductID));
            var tRow = StockClose.GetStockCloseReportData(1, 2, 5, 1).Single(a => a.ProductID == 1);
            // Across closes 1 to 2, sales are 2+3=5. The average price of 5 is the mean of 4 and
            // 6, not the quantity-weighted 26/5=5.2. Row 101 sends 1 unit to area 6, and row 102
            // gives a variance of -1 with its reason after a newline. MergedCount 2 is the number
            // of closes merged.
            Assert.Equal(new object[] { 0m, 5m, 5m, 5m, 1m, "6", -1m, "\nBroken", 2 }, new object[] { tRow.OpeningStock, tRow.ClosingStock, tRow.Sales, tRow.AverageSellingPrice, tRow.UnitsTransferedToStorageArea, tRow.TransferedToStorageAreaIDs, tRow.Variance, tRow.VarianceReason, tRow.MergedCount });
        }

        [Fact]
        public void LastStockCloseDateIsTheNewestClose()
        {
            Database.Fresh(KStock);
            // With no close yet, DateTime.MinValue is expected.
            Assert.Equal(DateTime.MinValue, StockClose.GetLastStockCloseDate());

            DateTime tBefore = DateTime.Now;
            StockClose.CloseStock(1);

            Assert.InRange(StockClose.GetLastStockCloseDate(), tBefore, DateTime.Now);
            Assert.Equal(StockClose.GetClosingStockList().Single().CloseDate, StockClose.GetLastStockCloseDate());
        }

        [Fact]
        public void FailedCloseIsRolledBack()
        {
            // Dropping SdClosingStock after the schema makes the close fail.
            Database.Fresh(KStock + "DROP TABLE SdClosingStock;");

            // Assert.Throws passes only for exactly Exception, not for a subclass.
            Assert.Throws<Exception>(() => StockClose.CloseStock(1));

            Assert.Empty(StockClose.GetClosingStockList());
        }
    }
}
