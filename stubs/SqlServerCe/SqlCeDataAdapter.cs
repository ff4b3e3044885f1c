// Stand-in for SQL Server Compact's data reader, data adapter and command builder: Fill and Update
// go through the System.Data.Common machinery over SqlCeCommand; the builder writes the INSERT,
// UPDATE and DELETE from the key information SQLite reports for the SELECT.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeDataReader : DbDataReader
    {
        private readonly SqliteCommand command;
        private readonly SqliteDataReader inner;
        private int prefetched;   // 0: no, 1: first row read ahead, 2: none read ahead (no rows)
        private bool consumed;    // Read has been called

        internal SqlCeDataReader(SqliteCommand command, SqliteDataReader inner)
        {
            this.command = command;
            this.inner = inner;
        }

        private T Guard<T>(Func<T> f)
        {
            try { return f(); }
            catch (SqliteException e) { throw SqlCeException.From(e); }
        }

        public override bool Read()
        {
            bool first = !consumed;
            consumed = true;
            if (first && prefetched != 0) return prefetched == 1;
            return Guard(() => inner.Read());
        }
        public override bool NextResult() { prefetched = 0; consumed = false; return Guard(() => inner.NextResult()); }
        public override void Close() { inner.Close(); command.Dispose(); }
        public override DataTable GetSchemaTable()
        {
            DataTable schema = Guard(() => inner.GetSchemaTable());
            if (schema != null && schema.Columns.Contains(SchemaTableColumn.ColumnName))
                foreach (DataRow row in schema.Rows)
                    if (row[SchemaTableColumn.ColumnName] is string) row[SchemaTableColumn.ColumnName] = Plain((string)row[SchemaTableColumn.ColumnName]);
            return schema;
        }

        // SQLite names a repeated bare column of a parenthesised join "name:1"; SQL Server Compact "name".
        private static readonly System.Text.RegularExpressions.Regex Suffix = new System.Text.RegularExpressions.Regex(@":\d+$");
        private static string Plain(string name) { return name == null ? null : Suffix.Replace(name, ""); }

        public override int Depth { get { return inner.Depth; } }
        public override int FieldCount { get { return inner.FieldCount; } }
        public override bool HasRows { get { return inner.HasRows; } }
        public override bool IsClosed { get { return inner.IsClosed; } }
        public override int RecordsAffected { get { return inner.RecordsAffected; } }
        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }

        public override string GetName(int ordinal) { return Plain(inner.GetName(ordinal)); }
        public override int GetOrdinal(string name)
        {
            for (int i = 0; i < FieldCount; i++)
                if (string.Equals(GetName(i), name, StringComparison.OrdinalIgnoreCase)) return i;
            throw new IndexOutOfRangeException(name);
        }
        public override string GetDataTypeName(int ordinal) { return inner.GetDataTypeName(ordinal); }

        // The column's declared type; "" for an expression.
        private string Declared(int ordinal) { return inner.GetDataTypeName(ordinal) ?? ""; }

        // SQL Server Compact types for SQLite's: INTEGER keys as int; for an expression, numbers as
        // decimal and date texts as DateTime.
        public override Type GetFieldType(int ordinal)
        {
            Type t = inner.GetFieldType(ordinal);
            string decl = Declared(ordinal);
            if (decl.Equals("INTEGER", StringComparison.OrdinalIgnoreCase)) return typeof(int);
            if (decl != "") return t;
            if (t == typeof(long) || t == typeof(double)) return typeof(decimal);
            if (t == typeof(string))
            {
                // before the first Read the first row is read ahead, to see what the column holds
                if (prefetched == 0 && !consumed) prefetched = Guard(() => inner.Read()) ? 1 : 2;
                if (prefetched == 1 || consumed)
                {
                    string v = null;
                    try { v = inner.GetValue(ordinal) as string; }
                    catch (Exception) { }   // no current row
                    DateTime d;
                    if (SqlCeSql.IsDateText(v, out d)) return typeof(DateTime);
                }
            }
            return t;
        }

        public override object GetValue(int ordinal)
        {
            object v = Guard(() => inner.GetValue(ordinal));
            if (v is DBNull) return v;
            string decl = Declared(ordinal);
            if (decl.Equals("INTEGER", StringComparison.OrdinalIgnoreCase))
                return v is long && (long)v >= int.MinValue && (long)v <= int.MaxValue ? (object)(int)(long)v : v;
            if (decl != "") return v;
            // Because of this, a SELECT COUNT(*) read through ExecuteScalar yields a decimal in
            // this stub, where SQL Server Compact yields an int.
            if (v is long) return (decimal)(long)v;
            if (v is double) return Convert.ToDecimal((double)v);
            DateTime d;
            if (v is string && SqlCeSql.IsDateText((string)v, out d)) return d;
            return v;
        }
        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }
        public override bool IsDBNull(int ordinal) { return inner.IsDBNull(ordinal); }
        public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
        public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return inner.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal), System.Globalization.CultureInfo.InvariantCulture); }
        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal), System.Globalization.CultureInfo.InvariantCulture); }
        public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal), System.Globalization.CultureInfo.InvariantCulture); }
        public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal), System.Globalization.CultureInfo.InvariantCulture); }
        public override Guid GetGuid(int ordinal) { object v = GetValue(ordinal); return v is Guid ? (Guid)v : new Guid(v.ToString()); }
        public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal), System.Globalization.CultureInfo.InvariantCulture); }
        public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal), System.Globalization.CultureInfo.InvariantCulture); }
        public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal), System.Globalization.CultureInfo.InvariantCulture); }
        public override string GetString(int ordinal) { return Convert.ToString(GetValue(ordinal), System.Globalization.CultureInfo.InvariantCulture); }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this, false); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeDataAdapter : DbDataAdapter, IDbDataAdapter
    {
        public SqlCeDataAdapter() { }
        public SqlCeDataAdapter(SqlCeCommand selectCommand) { SelectCommand = selectCommand; }
        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection selectConnection) { SelectCommand = new SqlCeCommand(selectCommandText, selectConnection); }
        public SqlCeDataAdapter(string selectCommandText, string selectConnectionString) : this(selectCommandText, new SqlCeConnection(selectConnectionString)) { }

        public new SqlCeCommand SelectCommand { get; set; }
        public new SqlCeCommand InsertCommand { get; set; }
        public new SqlCeCommand UpdateCommand { get; set; }
        public new SqlCeCommand DeleteCommand { get; set; }

        IDbCommand IDbDataAdapter.SelectCommand { get { return SelectCommand; } set { SelectCommand = (SqlCeCommand)value; } }
        IDbCommand IDbDataAdapter.InsertCommand { get { return InsertCommand; } set { InsertCommand = (SqlCeCommand)value; } }
        IDbCommand IDbDataAdapter.UpdateCommand { get { return UpdateCommand; } set { UpdateCommand = (SqlCeCommand)value; } }
        IDbCommand IDbDataAdapter.DeleteCommand { get { return DeleteCommand; } set { DeleteCommand = (SqlCeCommand)value; } }

        /// <summary>
        /// These events carry the base RowUpdatingEventArgs and RowUpdatedEventArgs in this stub.
        /// SQL Server Compact's adapter raises SqlCeRowUpdatingEventArgs and
        /// SqlCeRowUpdatedEventArgs instead.
        /// </summary>
        public event EventHandler<RowUpdatingEventArgs> RowUpdating;
        public event EventHandler<RowUpdatedEventArgs> RowUpdated;
        protected override void OnRowUpdating(RowUpdatingEventArgs value) { if (RowUpdating != null) RowUpdating(this, value); }
        protected override void OnRowUpdated(RowUpdatedEventArgs value) { if (RowUpdated != null) RowUpdated(this, value); }
    }

    public sealed class SqlCeCommandBuilder : DbCommandBuilder
    {
        /// <summary>
        /// This differs from SQL Server Compact's builder, which keeps DbCommandBuilder's default
        /// of comparing all searchable original values in the WHERE clause. Here a row changed by
        /// someone else in the meantime is overwritten rather than reported as a concurrency
        /// violation.
        /// </summary>
        public SqlCeCommandBuilder()
        {
            QuotePrefix = "[";
            QuoteSuffix = "]";
            // Rows are found again by their key alone, so values that SQLite stores in another
            // form (dates, money) do not count as changed by someone else.
            ConflictOption = ConflictOption.OverwriteChanges;
        }
        public SqlCeCommandBuilder(SqlCeDataAdapter adapter) : this() { DataAdapter = adapter; }

        public new SqlCeDataAdapter DataAdapter { get { return (SqlCeDataAdapter)base.DataAdapter; } set { base.DataAdapter = value; } }
        public new SqlCeCommand GetInsertCommand() { return (SqlCeCommand)base.GetInsertCommand(); }
        public new SqlCeCommand GetUpdateCommand() { return (SqlCeCommand)base.GetUpdateCommand(); }
        public new SqlCeCommand GetDeleteCommand() { return (SqlCeCommand)base.GetDeleteCommand(); }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) { }
        protected override string GetParameterName(int parameterOrdinal) { return "@p" + parameterOrdinal; }
        protected override string GetParameterName(string parameterName) { return "@" + parameterName; }
        protected override string GetParameterPlaceholder(int parameterOrdinal) { return "@p" + parameterOrdinal; }

        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            var a = (SqlCeDataAdapter)adapter;
            if (adapter == base.DataAdapter) a.RowUpdating -= Handler;
            else a.RowUpdating += Handler;
        }
        private void Handler(object sender, RowUpdatingEventArgs e) { RowUpdatingHandler(e); }
    }
}
