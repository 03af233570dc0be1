/*
 * Sample host: it configures the database handler, runs the schema script and the seed rows as one
 * command, then calls the StandalonePOS and StockClose entry points and prints what they return.
 */
using System;
using System.Data;
using System.IO;
using BelraBex;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

// The host's part: point DatabaseHandler at a database (here the SQL Server stand-in on a new file),
// create the tables and add a few rows; then the library's jobs run.
DatabaseHandler.ProviderFactory = SqlServerStandIn.Instance;
// Each handler reads ConnectionString when it is constructed, so it has to be set before the first
// GetDatabaseHandler call; Path.GetTempFileName creates an empty file and returns its path.
DatabaseHandler.ConnectionString = "Data Source=" + Path.GetTempFileName();
using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
{
    // The schema text and every INSERT go out as one command text, so the @OrderDate bound below
    // applies to the whole batch.
    db.CreateCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")) + @"
        INSERT INTO GarletorUsers VALUES (1,'Ann','Lee','1234',1,1);
        INSERT INTO GarletorProductTypes VALUES (1,'Drinks',1),(2,'Food',1);
        INSERT INTO GarletorProducts (ProductID,ProductTypeID,Name,IsActive,IsStockItem,CostPrice) VALUES (1,1,'Cola',1,1,1.5),(2,2,'Soup',1,0,2);
        INSERT INTO GarletorTerminals VALUES (1,'T1','Bar',1);
        INSERT INTO GarletorTerminalCategories VALUES (1,1,5),(1,2,5);
        INSERT INTO GarletorGoodsOnHand VALUES (1,1,5,10,1.5);
        INSERT INTO SdPosTabItems VALUES (1,1,5,2,4,@OrderDate,0);", null);
    // AddParameter attaches to the command made by the preceding CreateCommand, so it has to come
    // after that call.
    db.AddParameter("@OrderDate", DbType.DateTime, DateTime.Now, ParameterDirection.Input);
    db.ExecuteNonQuery();
}

foreach (POSCategory tCategory in StandalonePOS.GetPOSCategories(1))
    Console.WriteLine($"Category {tCategory.Name} (storage area {tCategory.StorageAreaID})");
foreach (POSProduct tProduct in StandalonePOS.GetPOSProducts())
    Console.WriteLine($"Product {tProduct.Name} (stock item: {tProduct.IsStockItem})");
foreach (POSUser tUser in StandalonePOS.GetPOSUsers())
    Console.WriteLine($"User {tUser.Firstname} {tUser.Lastname}");

// The close runs before the two listings, so they are read after it has been made.
StockClose.CloseStock(1);
foreach (StockClose.StockCloseListItem tClose in StockClose.GetClosingStockList())
    Console.WriteLine($"Close {tClose.ClosingStockListID} by {tClose.CreatedUser} at {tClose.CloseDate:g}");
foreach (StockCloseDetails.StockCloseByStorageAreaStruct tRow in StockClose.GetStockCloseReportData(1, -1, -1))
    Console.WriteLine($"{tRow.ProductName} in storage area {tRow.StorageAreaID}: opening {tRow.OpeningStock:0.##}, sales {tRow.Sales:0.##}, closing {tRow.ClosingStock:0.##}");
