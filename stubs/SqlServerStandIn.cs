// Stand-in for SQL Server, which these machines lack: a DbProviderFactory that hands the work on to SQLite
// (Microsoft.Data.Sqlite). Every connection it makes is one shared, open SqliteConnection, so every handler
// sees the one open transaction, as one server would, and a rollback undoes all of it. Its commands rewrite
// the T-SQL that SQLite lacks: ISNULL( to IFNULL(, and SELECT TOP n ... to SELECT ... LIMIT n. Nothing else.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

public sealed class SqlServerStandIn : DbProviderFactory
{
    public static readonly SqlServerStandIn Instance = new SqlServerStandIn();
    private static readonly SharedConnection mConnection = new SharedConnection();

    public override DbConnection CreateConnection() => mConnection;

    private sealed class SharedConnection : SqliteConnection
    {
        public override string ConnectionString
        {
            get => base.ConnectionString;
            set
            {
                if (value != base.ConnectionString)
                {
                    base.Close();
                    base.ConnectionString = value;
                }
            }
        }

        public SqliteTransaction OpenTransaction => Transaction;

        public override void Open()
        {
            if (State != ConnectionState.Open)
            {
                base.Open();
            }
        }

        public override void Close()
        {
        }

        protected override void Dispose(bool disposing)
        {
        }

        public override SqliteCommand CreateCommand() => new StandInCommand { Connection = this };
    }

    private sealed class StandInCommand : SqliteCommand
    {
        public override string CommandText
        {
            get => base.CommandText;
            set => base.CommandText = Regex.Replace(Regex.Replace(value ?? "", @"\bISNULL\(", "IFNULL(", RegexOptions.IgnoreCase),
                @"^\s*SELECT\s+TOP\s+(\d+)\s+(.*?)\s*;?\s*$", "SELECT $2 LIMIT $1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        public override SqliteDataReader ExecuteReader(CommandBehavior behavior)
        {
            Transaction = ((SharedConnection)Connection).OpenTransaction;
            return base.ExecuteReader(behavior);
        }
    }
}
