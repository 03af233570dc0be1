/*
 * Points DatabaseHandler at SqlServerStandIn with a new database, then gives tests short helpers
 * to run SQL or read back one decimal. Each helper opens its own handler from DatabaseHandler.
 * Parallel test runs are turned off because every test shares these static settings and
 * GarletorCache.
 */
using System;
using System.Data;
using System.IO;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelraBex.Tests
{
    // A fresh database for each test: a temp file on the SQL Server stand-in, with src/Schema.sql.
    public static class Database
    {
        public static void Fresh(string pRows)
        {
            DatabaseHandler.ProviderFactory = SqlServerStandIn.Instance;
            // GetTempFileName makes a new empty file on each call, so no rows carry over from one
            // test to the next.
            DatabaseHandler.ConnectionString = "Data Source=" + Path.GetTempFileName();
            Run(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")) + pRows);
            GarletorCache.Clear();
        }

        public static void Run(string pSql)
        {
            using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
            {
                db.CreateCommand(pSql, null);
                // Binds @Now for every script, so test rows can use the current time.
                db.AddParameter("@Now", DbType.DateTime, DateTime.Now, ParameterDirection.Input);
                db.ExecuteNonQuery();
            }
        }

        public static decimal Value(string pSql)
        {
            using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
            {
                db.CreateCommand(pSql, null);
                using (var tR = db.ExecuteReader())
                {
                    tR.Read();
                    // Column 0 is read as a decimal, so counts come back as decimals too.
                    return db.SQLGetDecimal(tR, 0);
                }
            }
        }
    }
}
