// Stand-in for SQL Server Compact (System.Data.SqlServerCe): SqlCeConnection opens an existing
// .sdf file, read as an SQLite database, through Mono.Data.Sqlite. A Windows path is mapped under
// the folder named by the environment variable SQLCE_ROOT (default: ~/sqlce), e.g.
// c:\A\B.sdf -> $SQLCE_ROOT/c/A/B.sdf.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private string connectionString = "";
        internal SqliteConnection Inner;

        public SqlCeConnection() { }
        public SqlCeConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value ?? ""; }
        }

        // The "Data Source" of the connection string, as the caller wrote it.
        public override string DataSource
        {
            get
            {
                var b = new DbConnectionStringBuilder { ConnectionString = connectionString };
                object v;
                return b.TryGetValue("Data Source", out v) ? v.ToString() : "";
            }
        }

        public override string Database { get { return DataSource; } }
        public override string ServerVersion { get { return "3.5 (SQLite " + SqliteConnection.SQLiteVersion + ")"; } }
        public override ConnectionState State { get { return Inner == null ? ConnectionState.Closed : Inner.State; } }

        // Maps a Windows path (drive letter, backslashes) onto this machine under SQLCE_ROOT.
        public static string MapPath(string path)
        {
            path = (path ?? "").Trim();
            if (path.Length >= 2 && path[1] == ':' && char.IsLetter(path[0]))
            {
                string root = Environment.GetEnvironmentVariable("SQLCE_ROOT");
                if (string.IsNullOrEmpty(root))
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "sqlce");
                string rest = path.Substring(2).Replace('\\', '/').TrimStart('/');
                return Path.Combine(root, char.ToLowerInvariant(path[0]).ToString(), rest);
            }
            return path.Replace('\\', '/');
        }

        public override void Open()
        {
            if (State == ConnectionState.Open)
                throw new InvalidOperationException("The connection is already Open (state=Open).");
            string file = MapPath(DataSource);
            if (file == "" || !File.Exists(file))
                throw new SqlCeException(25046, "The database file cannot be found. Check the path to the database. [ Data Source = " + DataSource + " ]", new[] { DataSource });
            try
            {
                SqlCeSql.Register();
                Inner = new SqliteConnection("Data Source=" + file + ";Version=3;Pooling=False;FailIfMissing=True");
                Inner.Open();
                SqlCeSql.Prepare(Inner);
            }
            catch (SqliteException e)
            {
                Inner = null;
                throw SqlCeException.From(e);
            }
        }

        public override void Close()
        {
            if (Inner != null)
            {
                Inner.Dispose();
                Inner = null;
            }
        }

        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }

        public new SqlCeTransaction BeginTransaction() { return BeginTransaction(IsolationLevel.ReadCommitted); }
        public new SqlCeTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            if (Inner == null) throw new InvalidOperationException("BeginTransaction requires an open and available Connection. The connection's current state is closed.");
            // The isolation level is only recorded and reported. SQLite's default transaction is
            // begun whatever level is asked for, unlike SQL Server Compact, which applies the
            // requested level.
            try { return new SqlCeTransaction(this, Inner.BeginTransaction(), isolationLevel); }
            catch (SqliteException e) { throw SqlCeException.From(e); }
        }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return BeginTransaction(isolationLevel); }

        public new SqlCeCommand CreateCommand() { return new SqlCeCommand("", this); }
        protected override DbCommand CreateDbCommand() { return CreateCommand(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeTransaction : DbTransaction
    {
        private SqlCeConnection connection;
        private readonly IsolationLevel isolationLevel;
        internal SqliteTransaction Inner;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner, IsolationLevel isolationLevel)
        {
            this.connection = connection;
            Inner = inner;
            this.isolationLevel = isolationLevel;
        }

        public new SqlCeConnection Connection { get { return connection; } }
        protected override DbConnection DbConnection { get { return connection; } }
        public override IsolationLevel IsolationLevel { get { return isolationLevel; } }

        public override void Commit()
        {
            try { Inner.Commit(); }
            catch (SqliteException e) { throw SqlCeException.From(e); }
            connection = null;
        }

        public override void Rollback()
        {
            try { Inner.Rollback(); }
            catch (SqliteException e) { throw SqlCeException.From(e); }
            connection = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Inner != null) Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
