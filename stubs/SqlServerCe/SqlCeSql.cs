// Stand-in for SQL Server Compact's SQL dialect: the one place where the SQL the code sends is read
// into SQLite's dialect, and where values are put in the form SQLite stores.
using System;
using System.Data;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeSql
    {
        internal static void Prepare(SqliteConnection connection) { }

        internal static string Translate(string sql, SqliteConnection connection) { return sql; }

        internal static object ToStorage(object value, DbType type)
        {
            if (value == null || value is DBNull) return value;
            if (value is DateTime) return FormatDate((DateTime)value);
            if (value is bool) return (bool)value ? 1L : 0L;
            return value;
        }

        internal static DbType StorageType(object v)
        {
            if (v is string) return DbType.String;
            if (v is long || v is int || v is short || v is byte) return DbType.Int64;
            if (v is decimal) return DbType.Decimal;
            if (v is double || v is float) return DbType.Double;
            if (v is byte[]) return DbType.Binary;
            if (v is Guid) return DbType.Guid;
            return DbType.String;
        }

        internal static string FormatDate(DateTime d)
        {
            return d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }
}
