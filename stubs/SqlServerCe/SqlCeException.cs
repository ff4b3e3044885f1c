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
            errors.Add(new SqlCeError(nativeError, message, errorParameters));
            HResult = -2147467259;
        }

        public SqlCeErrorCollection Errors { get { return errors; } }
        public int NativeError { get { return errors[0].NativeError; } }
        public override string Source { get { return errors[0].Source; } }

        // Reads an SQLite error as the SQL Server Compact error it stands for.
        internal static SqlCeException From(Exception e)
        {
            var se = e as SqliteException;
            string msg = e.Message ?? "";
            Match m;
            if (se != null && se.ErrorCode == SQLiteErrorCode.Constraint)
            {
                // UNIQUE constraint failed: T.a, T.b  -> 25016 (duplicate value), parameters {table, index}
                m = Regex.Match(msg, @"UNIQUE constraint failed: (\w+)\.(\w+)");
                if (m.Success)
                    return new SqlCeException(25016, "A duplicate value cannot be inserted into a unique index. [ Table name = " + m.Groups[1].Value + ",Constraint name = " + UniqueIndexName(m.Groups[1].Value, msg) + " ]",
                        new[] { m.Groups[1].Value, UniqueIndexName(m.Groups[1].Value, msg), "" }, e);
                if (msg.IndexOf("FOREIGN KEY", StringComparison.OrdinalIgnoreCase) != -1)
                    return new SqlCeException(25025, "A foreign key value cannot be inserted because a corresponding primary key value does not exist. [ " + msg + " ]", new[] { "", "", "" }, e);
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
            return new SqlCeException(se != null ? 25000 + (int)se.ErrorCode : 25000, msg, new[] { "", "", "" }, e);
        }

        // The name of a UNIQUE index that covers the named columns (for ErrorParameters[1]).
        internal static Func<string, string, string> UniqueIndexResolver;
        private static string UniqueIndexName(string table, string msg)
        {
            return UniqueIndexResolver != null ? UniqueIndexResolver(table, msg) : "";
        }
    }
}
