// Stand-in for SQL Server Compact's errors: SQLite's errors come back as SqlCeException, whose
// Errors[0] carries Message, NativeError, Source and ErrorParameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Unlike SQL Server Compact's SqlCeError, this one has no NumericErrorParameters.
    /// </summary>
    public sealed class SqlCeError
    {
        internal SqlCeError(int nativeError, string message, string[] errorParameters)
        {
            NativeError = nativeError;
            Message = message;
            ErrorParameters = errorParameters ?? new string[0];
        }

        public int NativeError { get; private set; }
        public string Message { get; private set; }
        public string Source { get { return "SQL Server Compact ADO.NET Data Provider"; } }
        public string[] ErrorParameters { get; private set; }
        public int HResult { get { return -2147467259; } }
        public override string ToString() { return Message; }
    }

    public sealed class SqlCeErrorCollection : ICollection, IEnumerable<SqlCeError>
    {
        private readonly List<SqlCeError> errors = new List<SqlCeError>();
        internal void Add(SqlCeError error) { errors.Add(error); }

        public SqlCeError this[int index] { get { return errors[index]; } }
        public int Count { get { return errors.Count; } }
        public IEnumerator<SqlCeError> GetEnumerator() { return errors.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return errors.GetEnumerator(); }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)errors).CopyTo(array, index); }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return this; } }
    }

    public sealed class SqlCeException : DbException
    {
        private readonly SqlCeErrorCollection errors = new SqlCeErrorCollection();

        internal SqlCeException(int nativeError, string message, string[] errorParameters, Exception inner = null)
            : base(message, inner)
        {
            // Errors holds exactly this one error, while SQL Server Compact's SqlCeException can
            // carry several errors in its Errors collection.
            errors.Add(new SqlCeError(nativeError, message, errorParameters));
            HResult = -2147467259;
        }

        public SqlCeErrorCollection Errors { get { return errors; } }
        public int NativeError { get { return errors[0].NativeError; } }
        public override string Source { get { return errors[0].Source; } }

        // Reads an SQLite error as the SQL Server Compact error it stands for.
        internal static SqlCeException From(Exception e, SqliteConnection connection = null)
        {
            var se = e as SqliteException;
            // Mono.Data.Sqlite puts the kind of error on a first line and SQLite's text on the last.
            string msg = (e.Message ?? "").Trim();
            if (se != null && msg.IndexOf('\n') != -1) msg = msg.Substring(msg.LastIndexOf('\n') + 1).Trim();
            Match m;
            if (se != null && se.ErrorCode == SQLiteErrorCode.Constraint)
            {
                // UNIQUE constraint failed: T.a, T.b  -> 25016 (duplicate value), parameters {table, index}
                m = Regex.Match(msg, @"UNIQUE constraint failed: ([^\s.]+)\.");
                if (m.Success)
                {
                    string table = m.Groups[1].Value, index = UniqueIndexName(connection, table, msg);
                    return new SqlCeException(25016, "A duplicate value cannot be inserted into a unique index. [ Table name = " + table + ",Constraint name = " + index + " ]",
                        new[] { table, index, "" }, e);
                }
                if (msg.IndexOf("FOREIGN KEY", StringComparison.OrdinalIgnoreCase) != -1)
                    return new SqlCeException(25025, "The foreign key constraint is violated: a key value that another table refers to, or a reference without its key. [ " + msg + " ]", new[] { "", "", "" }, e);
                m = Regex.Match(msg, @"NOT NULL constraint failed: (\w+)\.(\w+)");
                if (m.Success)
                    return new SqlCeException(25005, "The column cannot contain null values. [ Column name = " + m.Groups[2].Value + ",Table name = " + m.Groups[1].Value + " ]",
                        new[] { m.Groups[2].Value, m.Groups[1].Value, "" }, e);
                return new SqlCeException(25000, msg, new[] { "", "", "" }, e);
            }
            if ((m = Regex.Match(msg, @"no such table: (\S+)")).Success)
                return new SqlCeException(25001, "The specified table does not exist. [ " + m.Groups[1].Value + " ]", new[] { m.Groups[1].Value, "", "" }, e);
            if ((m = Regex.Match(msg, @"no such column: (\S+)")).Success)
                return new SqlCeException(25503, "The column name is not valid. [ Node name (if any) = ,Column name = " + m.Groups[1].Value + " ]", new[] { "", m.Groups[1].Value, "" }, e);
            if (msg.IndexOf("syntax error", StringComparison.OrdinalIgnoreCase) != -1)
                return new SqlCeException(25501, "There was an error parsing the query. [ " + msg + " ]", new[] { "", "", "" }, e);
            // Errors that the patterns above do not recognise get 25000 plus SQLite's result code,
            // so their NativeError need not be the number SQL Server Compact gives for the same
            // failure.
            return new SqlCeException(se != null ? 25000 + (int)se.ErrorCode : 25000, msg, new[] { "", "", "" }, e);
        }

        // The name of the unique index over the columns the SQLite message names (for ErrorParameters[1]).
        private static string UniqueIndexName(SqliteConnection connection, string table, string msg)
        {
            var columns = new List<string>();
            foreach (Match c in Regex.Matches(msg, Regex.Escape(table) + @"\.(\w+)")) columns.Add(c.Groups[1].Value.ToLowerInvariant());
            columns.Sort();
            // Without a connection, or when no unique index has exactly the named columns, the
            // constraint name is empty, where SQL Server Compact's message and ErrorParameters
            // name the constraint.
            if (connection == null) return "";
            try
            {
                var found = new Dictionary<string, List<string>>();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT INDEX_NAME, COLUMN_NAME FROM temp.[INFORMATION_SCHEMA_INDEXES] WHERE TABLE_NAME = @t AND [UNIQUE] = 1";
                    cmd.Parameters.Add(new SqliteParameter("@t", table));
                    using (var r = cmd.ExecuteReader())
                        while (r.Read())
                        {
                            List<string> list;
                            if (!found.TryGetValue(r.GetString(0), out list)) found[r.GetString(0)] = list = new List<string>();
                            list.Add(r.GetString(1).ToLowerInvariant());
                        }
                }
                foreach (var pair in found)
                {
                    pair.Value.Sort();
                    if (string.Join(",", pair.Value) == string.Join(",", columns)) return pair.Key;
                }
            }
            catch (SqliteException) { }
            return "";
        }
    }
}
