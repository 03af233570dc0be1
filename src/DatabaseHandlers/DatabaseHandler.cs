/*
 * Wraps one open ADO.NET connection, built from the static ProviderFactory and ConnectionString,
 * together with a single current command. Callers call CreateCommand, then AddParameter once for
 * each placeholder, then ExecuteReader or ExecuteNonQuery; a new CreateCommand replaces the old
 * command and its parameters. The SQLGet helpers turn a database NULL into a default (-1, 0, "",
 * false, DateTime.MinValue) and otherwise convert with the invariant culture. Dispose closes the
 * connection.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using DatabaseHandlers.DatabaseInterface;

namespace DatabaseHandlers
{
    public class DatabaseHandler : IDatabase
    {
        /// <summary>
        /// Defaults to SqlClient; a host may assign another factory before the first handler is
        /// created.
        /// </summary>
        public static DbProviderFactory ProviderFactory = SqlClientFactory.Instance;
        public static string ConnectionString;

        private readonly DbConnection mConnection;
        private DbCommand mCommand;

        private DatabaseHandler()
        {
            // The connection is opened here, so every handler holds an open connection until
            // Dispose, and a failed Open throws out of GetDatabaseHandler.
            mConnection = ProviderFactory.CreateConnection();
            mConnection.ConnectionString = ConnectionString;
            mConnection.Open();
        }

        public static IDatabase GetDatabaseHandler()
        {
            return new DatabaseHandler();
        }

        /// <summary>
        /// pTransaction may be null for no transaction; parameters from the previous command are
        /// not carried over.
        /// </summary>
        public void CreateCommand(string pSql, DbTransaction pTransaction)
        {
            mCommand = mConnection.CreateCommand();
            mCommand.CommandText = pSql;
            mCommand.Transaction = pTransaction;
        }

        public void AddParameter(string pName, DbType pType, object pValue, ParameterDirection pDirection)
        {
            // Needs a prior CreateCommand, because mCommand is null until then.
            DbParameter tParameter = mCommand.CreateParameter();
            tParameter.ParameterName = pName;
            tParameter.DbType = pType;
            tParameter.Value = pValue ?? DBNull.Value;
            tParameter.Direction = pDirection;
            mCommand.Parameters.Add(tParameter);
        }

        public void SetCommandTimeout(int pSeconds)
        {
            mCommand.CommandTimeout = pSeconds;
        }

        public DbDataReader ExecuteReader()
        {
            return mCommand.ExecuteReader();
        }

        public int ExecuteNonQuery()
        {
            return mCommand.ExecuteNonQuery();
        }

        public DbTransaction BeginTransaction()
        {
            return mConnection.BeginTransaction();
        }

        public int SQLGetId(DbDataReader pReader, int pIndex)
        {
            // A NULL id reads as -1 rather than 0.
            return pReader.IsDBNull(pIndex) ? -1 : Convert.ToInt32(pReader.GetValue(pIndex), CultureInfo.InvariantCulture);
        }

        public decimal SQLGetDecimal(DbDataReader pReader, int pIndex)
        {
            return pReader.IsDBNull(pIndex) ? 0 : Convert.ToDecimal(pReader.GetValue(pIndex), CultureInfo.InvariantCulture);
        }

        public string SQLGetString(DbDataReader pReader, int pIndex)
        {
            return pReader.IsDBNull(pIndex) ? "" : Convert.ToString(pReader.GetValue(pIndex), CultureInfo.InvariantCulture);
        }

        public bool SQLGetBoolean(DbDataReader pReader, int pIndex)
        {
            return !pReader.IsDBNull(pIndex) && Convert.ToBoolean(pReader.GetValue(pIndex), CultureInfo.InvariantCulture);
        }

        public DateTime SQLGetDateTime(DbDataReader pReader, int pIndex)
        {
            return pReader.IsDBNull(pIndex) ? DateTime.MinValue : Convert.ToDateTime(pReader.GetValue(pIndex), CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
            mConnection.Close();
        }
    }
}
