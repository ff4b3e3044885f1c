// Stand-in for SQL Server Compact's command and parameters: the SQL is read into SQLite's dialect
// (SqlCeSql.Translate) and run by Mono.Data.Sqlite with the parameters handed on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : DbCommand, ICloneable
    {
        private SqlCeConnection connection;
        private SqlCeTransaction transaction;
        private readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();

        public SqlCeCommand() { CommandText = ""; CommandType = CommandType.Text; UpdatedRowSource = UpdateRowSource.Both; }
        public SqlCeCommand(string commandText) : this() { CommandText = commandText; }
        public SqlCeCommand(string commandText, SqlCeConnection connection) : this(commandText) { this.connection = connection; }
        public SqlCeCommand(string commandText, SqlCeConnection connection, SqlCeTransaction transaction) : this(commandText, connection) { this.transaction = transaction; }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new SqlCeConnection Connection { get { return connection; } set { connection = value; } }
        protected override DbConnection DbConnection { get { return connection; } set { connection = (SqlCeConnection)value; } }
        public new SqlCeTransaction Transaction { get { return transaction; } set { transaction = value; } }
        protected override DbTransaction DbTransaction { get { return transaction; } set { transaction = (SqlCeTransaction)value; } }
        public new SqlCeParameterCollection Parameters { get { return parameters; } }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }

        public override void Cancel() { }
        /// <summary>
        /// Prepare does nothing in this stub. SQL Server Compact builds a compiled version of the
        /// command on the data source here; in this stub the SQL is only translated and compiled
        /// when the command runs.
        /// </summary>
        public override void Prepare() { }
        public new SqlCeParameter CreateParameter() { return new SqlCeParameter(); }
        protected override DbParameter CreateDbParameter() { return CreateParameter(); }

        public object Clone()
        {
            var c = new SqlCeCommand(CommandText, connection, transaction) { CommandTimeout = CommandTimeout, CommandType = CommandType, UpdatedRowSource = UpdatedRowSource };
            foreach (SqlCeParameter p in parameters) c.Parameters.Add(p.Clone());
            return c;
        }

        // The SQLite command that does the work: translated text, the transaction and the parameters.
        private SqliteCommand Build()
        {
            if (connection == null || connection.Inner == null || connection.State != ConnectionState.Open)
                throw new InvalidOperationException("ExecuteReader requires an open and available Connection. The connection's current state is Closed.");
            // TableDirect becomes a plain SELECT of the whole table in this stub. SQL Server
            // Compact opens the table directly and can use IndexName and reader seeks, none of
            // which exist here.
            string sql = CommandType == CommandType.TableDirect ? "SELECT * FROM [" + CommandText + "]" : CommandText;
            var cmd = new SqliteCommand(SqlCeSql.Translate(sql, connection.Inner), connection.Inner);
            if (transaction != null && transaction.Inner != null && transaction.Inner.Connection != null)
                cmd.Transaction = transaction.Inner;
            if (CommandTimeout > 0) cmd.CommandTimeout = CommandTimeout;
            foreach (SqlCeParameter p in parameters)
                cmd.Parameters.Add(p.ToSqlite());
            return cmd;
        }

        public override int ExecuteNonQuery()
        {
            using (var cmd = Build())
            {
                try { return cmd.ExecuteNonQuery(); }
                catch (SqliteException e) { throw SqlCeException.From(e, connection.Inner); }
            }
        }

        public override object ExecuteScalar()
        {
            using (var reader = ExecuteReader())
                return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
        }

        public new SqlCeDataReader ExecuteReader() { return ExecuteReader(CommandBehavior.Default); }
        public new SqlCeDataReader ExecuteReader(CommandBehavior behavior)
        {
            var cmd = Build();
            try { return new SqlCeDataReader(cmd, cmd.ExecuteReader(behavior)); }
            catch (SqliteException e) { cmd.Dispose(); throw SqlCeException.From(e, connection.Inner); }
        }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return ExecuteReader(behavior); }
    }

    public sealed class SqlCeParameter : DbParameter, ICloneable
    {
        private object value;
        private DbType dbType = DbType.String;
        private SqlDbType sqlDbType = SqlDbType.NVarChar;
        private bool typeSet;

        public SqlCeParameter() { SourceVersion = DataRowVersion.Current; Direction = ParameterDirection.Input; }
        public SqlCeParameter(string name, object value) : this() { ParameterName = name; Value = value; }
        public SqlCeParameter(string name, SqlDbType type) : this() { ParameterName = name; SqlDbType = type; }
        public SqlCeParameter(string name, SqlDbType type, int size) : this(name, type) { Size = size; }
        public SqlCeParameter(string name, SqlDbType type, int size, string sourceColumn) : this(name, type, size) { SourceColumn = sourceColumn; }

        /// <summary>
        /// In this stub, setting DbType, or having it inferred from Value, leaves SqlDbType at its
        /// old value. Only setting SqlDbType updates both. In SQL Server Compact the two properties
        /// stay matched.
        /// </summary>
        public override DbType DbType { get { return dbType; } set { dbType = value; typeSet = true; } }
        public SqlDbType SqlDbType
        {
            get { return sqlDbType; }
            set { sqlDbType = value; dbType = ToDbType(value); typeSet = true; }
        }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; }
        public override object Value
        {
            get { return value; }
            set
            {
                this.value = value;
                if (!typeSet && value != null && !(value is DBNull)) dbType = InferType(value);
            }
        }
        public override void ResetDbType() { typeSet = false; dbType = DbType.String; sqlDbType = SqlDbType.NVarChar; }

        public object Clone()
        {
            return MemberwiseClone();
        }

        private static DbType InferType(object v)
        {
            switch (Type.GetTypeCode(v.GetType()))
            {
                case TypeCode.Boolean: return DbType.Boolean;
                case TypeCode.Byte: return DbType.Byte;
                case TypeCode.Int16: return DbType.Int16;
                case TypeCode.Int32: return DbType.Int32;
                case TypeCode.Int64: return DbType.Int64;
                case TypeCode.Single: return DbType.Single;
                case TypeCode.Double: return DbType.Double;
                case TypeCode.Decimal: return DbType.Decimal;
                case TypeCode.DateTime: return DbType.DateTime;
            }
            if (v is byte[]) return DbType.Binary;
            if (v is Guid) return DbType.Guid;
            return DbType.String;
        }

        private static DbType ToDbType(SqlDbType t)
        {
            switch (t)
            {
                case SqlDbType.Bit: return DbType.Boolean;
                case SqlDbType.TinyInt: return DbType.Byte;
                case SqlDbType.SmallInt: return DbType.Int16;
                case SqlDbType.Int: return DbType.Int32;
                case SqlDbType.BigInt: return DbType.Int64;
                case SqlDbType.Real: return DbType.Single;
                case SqlDbType.Float: return DbType.Double;
                case SqlDbType.Decimal: case SqlDbType.Money: case SqlDbType.SmallMoney: return DbType.Decimal;
                case SqlDbType.DateTime: case SqlDbType.SmallDateTime: case SqlDbType.Date: case SqlDbType.DateTime2: return DbType.DateTime;
                case SqlDbType.Image: case SqlDbType.VarBinary: case SqlDbType.Binary: case SqlDbType.Timestamp: return DbType.Binary;
                case SqlDbType.UniqueIdentifier: return DbType.Guid;
                default: return DbType.String;
            }
        }

        // The same value for SQLite: dates as text that reads back as DateTime, decimals as numbers.
        internal SqliteParameter ToSqlite()
        {
            string name = ParameterName ?? "";
            if (name != "" && "@:$".IndexOf(name[0]) == -1) name = "@" + name;
            object v = SqlCeSql.ToStorage(value, dbType);
            var p = new SqliteParameter(name, v == null || v is DBNull ? DbType.String : SqlCeSql.StorageType(v));
            p.Value = v ?? DBNull.Value;
            return p;
        }
    }

    public sealed class SqlCeParameterCollection : DbParameterCollection
    {
        private readonly List<SqlCeParameter> items = new List<SqlCeParameter>();

        public new SqlCeParameter this[int index] { get { return items[index]; } set { items[index] = value; } }
        public new SqlCeParameter this[string name] { get { return items[IndexOf(name)]; } set { items[IndexOf(name)] = value; } }

        public SqlCeParameter Add(SqlCeParameter value) { items.Add(value); return value; }
        public override int Add(object value) { items.Add((SqlCeParameter)value); return items.Count - 1; }
        public SqlCeParameter Add(string name, object value) { return Add(new SqlCeParameter(name, value)); }
        public SqlCeParameter Add(string name, SqlDbType type) { return Add(new SqlCeParameter(name, type)); }
        public SqlCeParameter Add(string name, SqlDbType type, int size) { return Add(new SqlCeParameter(name, type, size)); }
        public SqlCeParameter Add(string name, SqlDbType type, int size, string sourceColumn) { return Add(new SqlCeParameter(name, type, size, sourceColumn)); }
        public SqlCeParameter AddWithValue(string name, object value) { return Add(new SqlCeParameter(name, value)); }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }

        public override int Count { get { return items.Count; } }
        public override object SyncRoot { get { return ((ICollection)items).SyncRoot; } }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains(value as SqlCeParameter); }
        public override bool Contains(string value) { return IndexOf(value) != -1; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public override int IndexOf(object value) { return items.IndexOf(value as SqlCeParameter); }
        public override int IndexOf(string parameterName)
        {
            string n = (parameterName ?? "").TrimStart('@');
            return items.FindIndex(p => string.Equals((p.ParameterName ?? "").TrimStart('@'), n, StringComparison.OrdinalIgnoreCase));
        }
        public override void Insert(int index, object value) { items.Insert(index, (SqlCeParameter)value); }
        public override void Remove(object value) { items.Remove(value as SqlCeParameter); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { items[index] = (SqlCeParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { items[IndexOf(parameterName)] = (SqlCeParameter)value; }
    }
}
