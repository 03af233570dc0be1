/*
 * Checks which rows the StandalonePOS list getters return for a till, and in what order. Each test
 * loads the schema and a few rows with Database.Fresh, then calls one getter. It flattens each
 * result into colon-joined strings and compares them with an exact expected sequence, so both the
 * filtering and the row order are asserted.
 */
using System.Linq;
using Xunit;

namespace BelraBex.Tests
{
    public class StandalonePOSTests
    {
        [Fact]
        public void CategoriesAreTheTerminalsActiveMappedProductTypes()
        {
            Database.Fresh(@"INSERT INTO GarletorProductTypes VALUES (1,'Food',1),(2,'Drinks',1),(3,'Old',0),(4,'Retail',1);
                INSERT INTO GarletorTerminals VALUES (1,'T1','Bar',1);
                INSERT INTO GarletorTerminalCategories VALUES (1,1,5),(1,1,5),(1,2,0),(1,3,5),(2,4,5);");

            var tCategories = StandalonePOS.GetPOSCategories(1);

            // Product type 1 is mapped twice to terminal 1 yet is expected once. Type 3 is
            // inactive and left out. Terminal 2 has a mapping row but no GarletorTerminals row,
            // and it expects nothing. The names come back in name order.
            Assert.Equal(new[] { "Drinks:2:0", "Food:1:5" }, tCategories.Select(a => a.Name + ":" + a.ProductTypeID + ":" + a.StorageAreaID));
            Assert.Empty(StandalonePOS.GetPOSCategories(2));
        }

        [Fact]
        public void SubCategoriesAreTheActiveOnesByName()
        {
            Database.Fresh("INSERT INTO GarletorSubCategories VALUES (1,1,'Starters',1),(2,1,'Desserts',1),(3,1,'Gone',0);");

            // Inactive subcategory 3 is dropped, and the rest are expected in name order rather
            // than ID order.
            Assert.Equal(new[] { "Desserts:2:1", "Starters:1:1" }, StandalonePOS.GetPOSSubCategories().Select(a => a.Name + ":" + a.SubCategoryID + ":" + a.ProductTypeID));
        }

        [Fact]
        public void ProductsAreTheActiveOnesAndSmallProductsAreStockItems()
        {
            Database.Fresh(@"INSERT INTO GarletorProducts (ProductID,ProductTypeID,SubCategoryID,SubCategoryID2,Name,IsActive,IsStockItem,IsSmallProduct) VALUES
                (1,1,2,3,'Soup',1,0,0),(2,1,2,0,'Cola',1,1,0),(3,1,2,0,'Shot',1,0,1),(4,1,2,0,'Gone',0,1,0);");

            // Shot is not flagged as a stock item but is a small product, so it is expected as
            // True. The inactive product Gone is dropped.
            Assert.Equal(new[] { "Cola:True", "Shot:True", "Soup:False" }, StandalonePOS.GetPOSProducts().Select(a => a.Name + ":" + a.IsStockItem));
            Assert.Equal(3, StandalonePOS.GetPOSProducts().Single(a => a.ProductID == 1).SubCategoryID2);
        }

        [Fact]
        public void ModifiersAreTheActiveSellingOptions()
        {
            Database.Fresh("INSERT INTO GarletorSellingOptions VALUES (1,7,2,'No ice',0,1,1),(2,7,2,'Large',1.5,2,1),(3,7,2,'Gone',0,1,0);");

            // Price 1.5 and quantity 2 must come back unchanged. Large comes before No ice by its
            // comment text.
            Assert.Equal(new[] { "Large:7:2:1.5:2", "No ice:7:2:0:1" }, StandalonePOS.GetPOSModifiers().Select(a => a.Comment + ":" + a.ProductID + ":" + a.GroupID + ":" + a.Price + ":" + a.Quantity));
        }

        [Fact]
        public void RatesAreTheActivePOSRateNamesButTheDefault()
        {
            Database.Fresh(@"INSERT INTO GarletorRateNames (RateNameID,Name,RateType,AuthApps,IsActive) VALUES
                (1,'Standard',0,1,1),(2,'Happy Hour',0,1,1),(3,'Web',0,0,1),(4,'Old',0,1,0);");

            // Standard (1) is left out as the default, Web because its AuthApps is 0, and Old
            // because it is inactive, which leaves Happy Hour.
            Assert.Equal(new[] { "Happy Hour:2" }, StandalonePOS.GetPOSRates().Select(a => a.Name + ":" + a.ID));
        }

        [Fact]
        public void RatesFallBackToTheActiveVenuesDefault()
        {
            Database.Fresh(@"INSERT INTO GarletorRateNames (RateNameID,Name,RateType,AuthApps,IsActive) VALUES (1,'Standard',0,1,1),(3,'Web',0,0,1);
                INSERT INTO GarletorVenues VALUES (1,1,0),(2,3,1);");

            // Only venue 2 is active, and its rate 3 is returned even though Web has AuthApps 0.
            // Standard is not returned.
            Assert.Equal(new[] { "Web:3" }, StandalonePOS.GetPOSRates().Select(a => a.Name + ":" + a.ID));
            Database.Run("DELETE FROM GarletorVenues;");
            // Cleared after the direct delete, as Fresh clears it after loading rows, so the
            // second call sees the emptied venue table.
            SBase.GarletorCache.Clear();
            Assert.Empty(StandalonePOS.GetPOSRates());
        }

        [Fact]
        public void TerminalsAreTheActiveOnesButTheReservedNames()
        {
            Database.Fresh("INSERT INTO GarletorTerminals VALUES (1,'T1','Bar',1),(2,'T2','Terminal 1',1),(3,'T3','Cafe',0),(4,'T4','PosAdmin',1),(5,'T5','terminal 2',1);");

            // Terminal 1 and terminal 2 are excluded whatever their case, as is PosAdmin, and T3
            // is inactive.
            Assert.Equal(new[] { "T1:Bar:1" }, StandalonePOS.GetPOSTerminals().Select(a => a.TermNo + ":" + a.TermName + ":" + a.PosTerminalID));
        }

        [Fact]
        public void UsersAreTheActivePOSUsersButCRS()
        {
            Database.Fresh("INSERT INTO GarletorUsers VALUES (1,'Ann','Lee','pw',1,1),(2,'Bob','Crs','CRS',1,1),(3,'Cy','Old','x',0,1),(4,'Di','Back','x',1,0),(5,'Ed','Ant','crs',1,1);");

            // Bob's row, which holds uppercase CRS, is excluded, while Ed's lowercase crs is kept.
            // Cy and Di each fail one flag. Ed (5) is expected before Ann (1).
            Assert.Equal(new[] { "Ed Ant crs:5", "Ann Lee pw:1" }, StandalonePOS.GetPOSUsers().Select(a => a.Firstname + " " + a.Lastname + " " + a.Password + ":" + a.UserID));
        }

        [Fact]
        public void PaymentTypesAreTheActivePOSSelectableOnes()
        {
            Database.Fresh("INSERT INTO GarletorPaymentTypes VALUES (1,'Cash','Notes',1,1),(2,'Account','On account',1,0),(3,'Card','Cards',1,1),(4,'Cheque','',0,1);");

            // Account fails the last flag and Cheque fails the active flag. The rest come back in
            // name order.
            Assert.Equal(new[] { "Card:Cards:3", "Cash:Notes:1" }, StandalonePOS.GetPOSPaymentTypes().Select(a => a.Name + ":" + a.Description + ":" + a.PaymentTypeID));
        }
    }
}
