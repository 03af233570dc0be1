/*
 * The contract all data access here goes through: build one command, add its parameters, run it,
 * and read columns with getters that tolerate NULL. It is IDisposable, so callers wrap it in using
 * and the connection is released.
 */
using System;
using System.Data;
using System.Data.Common;

namespace DatabaseHandlers.DatabaseInterface
{
    public interface IDatabase : IDisposable
    {
        void CreateCommand(string pSql, DbTransaction pTransaction);
        void AddParameter(string pName, DbType pType, object pValue, ParameterDirection pDirection);
        void SetCommandTimeout(int pSeconds);
        DbDataReader ExecuteReader();
        int ExecuteNonQuery();
        DbTransaction BeginTransaction();
        int SQLGetId(DbDataReader pReader, int pIndex);
        decimal SQLGetDecimal(DbDataReader pReader, int pIndex);
        string SQLGetString(DbDataReader pReader, int pIndex);
        bool SQLGetBoolean(DbDataReader pReader, int pIndex);
        DateTime SQLGetDateTime(DbDataReader pReader, int pIndex);
    }
}
