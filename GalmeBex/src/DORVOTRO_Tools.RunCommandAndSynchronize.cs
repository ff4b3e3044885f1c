/*
 * Runs SQL statements and keeps in-memory DataTables in step with database rows, each against
 * either a SQL Server Compact connection or a SQL Server connection. Dispatcher overloads take
 * both connection kinds and forward to the one that is open, trying Compact first. Worker
 * overloads catch database failures and report them through ErrorNumber, ErrorDescription and
 * ErrorCommand instead of throwing, then return false. When logging is asked for, an audit row is
 * inserted into OA_Log on the same connection and transaction as the command it records. The
 * synchronize methods fetch fresh rows, match them to rows in a caller's table by an ID field,
 * copy column values across, and in most cases call AcceptChanges so the copied values do not look
 * like pending edits.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
namespace GalmeBex
{
    public partial class DORVOTRO_Tools
    {
        #region Defaults
        /// <summary>
        /// Builds a comma-separated list of the columns in TableName that have a column default,
        /// read from INFORMATION_SCHEMA.COLUMNS on the Compact connection and joined to oCeTrans
        /// when one is given. For example, with Id (no default), Created (default) and Flag
        /// (default) it returns "Created,Flag". It returns "" when no column has a default or the
        /// table is not found. The table name is trimmed and its single quotes are doubled before
        /// it goes into the literal. Errors from Fill are not caught here.
        /// </summary>
        private string GetTableDefaultColumns(string TableName, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans)
        {
            string result = "";
            using (DataTable DefaultsDataTable = new DataTable())
            {
                SqlCeDataAdapter DefaultsDataAdapter = new SqlCeDataAdapter("SELECT[COLUMN_NAME],[COLUMN_DEFAULT] FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '" + TableName.Trim().Replace("'", "''") + "'", DBCeConnection);
                if (oCeTrans != null)
                    DefaultsDataAdapter.SelectCommand.Transaction = oCeTrans;
                DefaultsDataAdapter.Fill(DefaultsDataTable);
                for (int i = 0; i < DefaultsDataTable.Rows.Count; i++)
                {
                    // A DBNull default also turns into "" through ToString, so columns with a null
                    // default are skipped like those with none.
                    if (DefaultsDataTable.Rows[i]["COLUMN_DEFAULT"].ToString() != "")
                    {
                        // A comma goes in only once a name is already present, so the list never
                        // starts with a comma.
                        if (result.Trim() != "")
                            result += ",";
                        result = result.Trim() + DefaultsDataTable.Rows[i]["COLUMN_NAME"].ToString();
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Same list as the Compact overload, built through SqlDataAdapter on a SQL Server
        /// connection; the query selects every schema column, but only COLUMN_NAME and
        /// COLUMN_DEFAULT are read.
        /// </summary>
        private string GetTableDefaultColumns(string TableName, SqlConnection DBConnection, SqlTransaction oTrans)
        {
            string result = "";
            using (DataTable DefaultsDataTable = new DataTable())
            {
                SqlDataAdapter DefaultsDataAdapter = new SqlDataAdapter("SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '" + TableName.Trim().Replace("'", "''") + "'", DBConnection);

                if (oTrans != null)
                    DefaultsDataAdapter.SelectCommand.Transaction = oTrans;

                DefaultsDataAdapter.Fill(DefaultsDataTable);
                for (int i = 0; i < DefaultsDataTable.Rows.Count; i++)
                {
                    if (DefaultsDataTable.Rows[i]["COLUMN_DEFAULT"].ToString() != "")
                    {
                        if (result.Trim() != "")
                            result += ",";
                        result = result.Trim() + DefaultsDataTable.Rows[i]["COLUMN_NAME"].ToString();
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Builds the column and VALUES part of an INSERT that fills every defaulted column with
        /// its default, e.g. "(Created,Flag) VALUES(DEFAULT,DEFAULT)". No transaction is attached
        /// to the adapter. When no column has a default, the result is "() VALUES()".
        /// </summary>
        private string ConstructDefaults(string TableName, SqlCeConnection DBCeConnection)
        {
            string variables = "";
            string DefaultsOnly = "";
            using (DataTable DefaultsDataTable = new DataTable())
            {
                SqlCeDataAdapter DeaultsDataAdapter = new SqlCeDataAdapter("SELECT[COLUMN_NAME],[COLUMN_DEFAULT] FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '" + TableName.Trim().Replace("'", "''") + "'", DBCeConnection);
                DeaultsDataAdapter.Fill(DefaultsDataTable);
                for (int i = 0; i < DefaultsDataTable.Rows.Count; i++)
                {
                    if (DefaultsDataTable.Rows[i]["COLUMN_DEFAULT"].ToString() != "")
                    {
                        if (variables.Trim() != "")
                            variables += ",";
                        variables = variables.Trim() + DefaultsDataTable.Rows[i]["COLUMN_NAME"].ToString();

                        if (DefaultsOnly.Trim() != "")
                            DefaultsOnly += ",";

                        // One DEFAULT keyword is added for each name added above, so both lists
                        // always have the same number of entries.
                        DefaultsOnly = DefaultsOnly.Trim() + "DEFAULT";
                    }
                }
            }

            return "(" + variables + ") VALUES(" + DefaultsOnly + ")";
        }
        #endregion

        #region SQL Commands   
        /// <summary>
        /// Sends the command to the Compact worker if that connection is open, otherwise to the SQL
        /// Server worker; when both are open Compact wins. It returns false when neither is open,
        /// and in that case it does not touch the error properties.
        /// </summary>
        public Boolean RunSQLCommand(string CommandText, SqlCeConnection DBCeConnection, SqlConnection DBConnection, int CommandTimeout, Boolean pMakeLog, SqlCeTransaction oCeTrans, SqlTransaction oTrans, int OA_UsersID = 0, string ActionSource = "", string TableName = "", int RecordID = 0)
        {
            if (DBCeConnection != null && DBCeConnection.State == System.Data.ConnectionState.Open)
                return RunSQLCommand(CommandText, DBCeConnection, CommandTimeout, pMakeLog, oCeTrans, OA_UsersID, ActionSource, TableName, RecordID);
            if (DBConnection != null && DBConnection.State == System.Data.ConnectionState.Open)
                return RunSQLCommand(CommandText, DBConnection, CommandTimeout, pMakeLog, oTrans, OA_UsersID, ActionSource, TableName, RecordID);
            return false;
        }
        /// <summary>
        /// Clears the error properties, runs the command with the given timeout and optional
        /// transaction, then writes an audit row if asked. A false return after the log step means
        /// the command itself has already run and only the log insert failed, which matters when
        /// the caller decides whether to roll back oTrans.
        /// </summary>
        public bool RunSQLCommand(string CommandText, SqlConnection DBConnection, int CommandTimeout, Boolean pMakeLog, SqlTransaction oTrans, int OA_UsersID = 0, string ActionSource = "", string TableName = "", int RecordID = 0)
        {
            cleareErrorProps();
            // Only an exact empty string counts as nothing to do and returns true; whitespace-only
            // text is still sent to the server.
            if (CommandText == "")
                return true;
            try
            {
                using (SqlCommand SynchronizeCommand = new SqlCommand(CommandText, DBConnection))
                {
                    SynchronizeCommand.CommandTimeout = CommandTimeout;
                    if (oTrans != null)
                        SynchronizeCommand.Transaction = oTrans;

                    SynchronizeCommand.ExecuteNonQuery();
                }
            }
            catch (SqlException SQLite_Ex)
            {
                ErrorNumber = 51109;
                // Only the first server error's message is kept in ErrorDescription.
                ErrorDescription = SQLite_Ex.Errors[0].Message;
                ErrorCommand = CommandText;
                return false;
            }
            catch (Exception ex)
            {
                ErrorNumber = 51109;
                ErrorDescription = ex.Message;
                ErrorCommand = CommandText;
                return false;
            }
            if (pMakeLog)
            {
                // A command that needs no log entry still counts as a success, so this returns
                // true.
                if (!CheckSQLCommandForLOG(CommandText, OA_UsersID))
                    return true;

                try
                {
                    // The log insert uses the same connection, timeout and transaction as the
                    // command, so it commits or rolls back together with it.
                    using (SqlCommand LogCommand = new SqlCommand(ConstructSQLCommandLog(CommandText, OA_UsersID, ActionSource, TableName, RecordID), DBConnection))
                    {
                        LogCommand.CommandTimeout = CommandTimeout;
                        if (oTrans != null)
                            LogCommand.Transaction = oTrans;

                        LogCommand.ExecuteNonQuery();
                    }
                }
                catch (SqlException SQLite_Ex)
                {
                    ErrorNumber = 51109;
                    ErrorDescription = SQLite_Ex.Errors[0].Message;
                    ErrorCommand = CommandText;
                    return false;
                }
                catch (Exception Ex)
                {
                    ErrorCommand = CommandText;
                    ErrorNumber = 51109;
                    // Unlike the SqlException branch, this message goes through AnalizwError
                    // before it is stored.
                    ErrorDescription = AnalizwError(ErrorNumber, Ex.Message, "", null, null, null, 0);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compact counterpart of the SQL Server worker with the same steps and return rules;
        /// CommandTimeout is accepted but never set on the Compact commands.
        /// </summary>
        public bool RunSQLCommand(string CommandText, SqlCeConnection DBCeConnection, int CommandTimeout, Boolean pMakeLog, SqlCeTransaction oCeTrans, int OA_UsersID = 0, string ActionSource = "", string TableName = "", int RecordID = 0)
        {
            cleareErrorProps();
            if (CommandText == "")
                return true;

            try
            {
                using (SqlCeCommand DBteCommand = new SqlCeCommand(CommandText, DBCeConnection))
                {
                    if (oCeTrans != null)
                        DBteCommand.Transaction = oCeTrans;

                    DBteCommand.ExecuteNonQuery();
                }
            }
            catch (SqlCeException SQLite_Ex)
            {
                ErrorNumber = 51109;
                ErrorDescription = SQLite_Ex.Errors[0].Message;
                ErrorCommand = CommandText;
                return false;
            }
            catch (Exception ex)
            {
                ErrorNumber = 51109;
                ErrorDescription = ex.Message;
                ErrorCommand = CommandText;
                return false;
            }
            if (pMakeLog)
            {
                if (!CheckSQLCommandForLOG(CommandText, OA_UsersID))
                    return true;

                try
                {
                    using (SqlCeCommand DBteCommand = new SqlCeCommand(ConstructSQLCommandLog(CommandText, OA_UsersID, ActionSource, TableName, RecordID), DBCeConnection))
                    {
                        if (oCeTrans != null)
                            DBteCommand.Transaction = oCeTrans;

                        DBteCommand.ExecuteNonQuery();
                    }
                }
                catch (SqlCeException SQLite_Ex)
                {
                    // Here every Compact error is collected, not just the first, for failures of
                    // the log insert.
                    SqlCeErrorCollection SQLite_Errors = SQLite_Ex.Errors;
                    ErrorCommand = CommandText;

                    ErrorDescription = "";
                    foreach (SqlCeError err in SQLite_Errors)
                    {
                        // Entries are joined with no separator, in the form "[native number]
                        // message[native number] message".
                        ErrorDescription = ErrorDescription + "[" + err.NativeError + "] " + err.Message;
                        // ErrorNumber is set inside the loop, so it is assigned only when the
                        // collection holds at least one error.
                        ErrorNumber = 51109;
                    }

                    return false;
                }

                catch (Exception Ex)
                {
                    ErrorCommand = CommandText;
                    ErrorNumber = 51109;
                    ErrorDescription = AnalizwError(ErrorNumber, Ex.Message, "", null, null, null, 0);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Decides whether a command gets an audit row. There is none without a user id (0), and
        /// none for text that starts, after leading whitespace and in any letter case, with SELECT
        /// or IF EXISTS. Everything else is logged, including commands that only read data but
        /// start with another keyword.
        /// </summary>
        private Boolean CheckSQLCommandForLOG(string CommandText, int OA_UsersID = 0)
        {
            if (OA_UsersID == 0)
                return false;
            if (CommandText.ToUpper().TrimStart().StartsWith("SELECT", StringComparison.Ordinal) || CommandText.ToUpper().TrimStart().StartsWith("IF EXISTS", StringComparison.Ordinal))
                return false;

            return true;
        }
        /// <summary>
        /// Builds the OA_Log insert for a command: Action 'SQL Command', the local time as
        /// yyyy-MM-dd HH:mm:ss, and the full command text in Comment as an N'' Unicode literal.
        /// Quotes in ActionSource, TableName and CommandText are doubled, and a null ActionSource
        /// or TableName becomes an empty string. For example, UPDATE T SET N='a' is stored as
        /// N'UPDATE T SET N=''a'''.
        /// </summary>
        private string ConstructSQLCommandLog(string CommandText, int OA_UsersID, string ActionSource, string TableName, int RecordID)
        {
            return "INSERT INTO [OA_Log] ([Action],[Date],[OA_UsersID],[ActionSource],[TableName],[RecordID],[Comment])" +
                                  "VALUES ('SQL Command','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'," + OA_UsersID + ",'" + (ActionSource ?? "").Replace("'", "''") + "','" + (TableName ?? "").Replace("'", "''") + "'," + RecordID + ",N'" + CommandText.Replace("'", "''") + "')";
        }
        #endregion      
        #region Synchronize DataTable

        /// <summary>
        /// Forwards a single-row refresh to the Compact or SQL Server overload, whichever
        /// connection is open, trying Compact first; returns false if neither is open.
        /// </summary>
        public bool SynchronizeDataTableOneRecord(DataTable pDataTable, string ViewName, string ID_FieldName, int ID_Value, SqlCeConnection DBCeConnection, SqlConnection DBConnection, SqlCeTransaction oCeTrans, SqlTransaction oTrans, int CommandTimeout)
        {
            if (DBCeConnection != null && DBCeConnection.State == System.Data.ConnectionState.Open)
                return SynchronizeDataTableOneRecord(pDataTable, ViewName, ID_FieldName, ID_Value, DBCeConnection, CommandTimeout, oCeTrans);
            if (DBConnection != null && DBConnection.State == System.Data.ConnectionState.Open)
                return SynchronizeDataTableOneRecord(pDataTable, ViewName, ID_FieldName, ID_Value, DBConnection, CommandTimeout, oTrans);
            return false;
        }
        /// <summary>
        /// Re-reads the row whose ID_FieldName equals ID_Value and copies changed values into the
        /// matching row of pDataTable. A fetched row with no match in pDataTable is not added. A
        /// failed fetch returns false and leaves pDataTable untouched.
        /// </summary>
        public bool SynchronizeDataTableOneRecord(DataTable pDataTable, string ViewName, string ID_FieldName, int ID_Value, SqlCeConnection DBCeConnection, int CommandTimeout, SqlCeTransaction oCeTrans)
        {

            cleareErrorProps();
            using (DataTable FromDataTable = new DataTable())
            {
                // Looks up a stored SELECT for ViewName in OA_Views; an empty result means there
                // is none and the name is queried directly.
                string viewSelectDeclaration = GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + (ViewName ?? "").Replace("'", "''") + "'", DBCeConnection, CommandTimeout, oCeTrans);

                if (viewSelectDeclaration == "")
                {
                    // For example, ViewName vOrders, field OrderID and value 7 give "SELECT * FROM
                    // vOrders WHERE OrderID = 7". With a stored declaration D the query is "SELECT
                    // * FROM (D ) AS vOrders WHERE OrderID = 7".
                    if (FillDataTableFromDatabase("SELECT * FROM " + ViewName + " WHERE " + ID_FieldName + " = " + ID_Value, FromDataTable, DBCeConnection, CommandTimeout, oCeTrans) == false)
                        return false;
                }
                else if (FillDataTableFromDatabase("SELECT * FROM (" + viewSelectDeclaration + " ) AS " + ViewName + " WHERE " + ID_FieldName + " = " + ID_Value, FromDataTable, DBCeConnection, CommandTimeout, oCeTrans) == false)
                    return false;
                for (int x = 0; x < FromDataTable.Rows.Count; x++)
                {
                    // A negative position means that ID has no row in pDataTable, and the fetched
                    // row is skipped.
                    int RowPos = FindInDataTable(pDataTable, ID_FieldName, FromDataTable.Rows[x][ID_FieldName].ToString());
                    if (RowPos > -1)
                    {
                        DataRow FromRow = FromDataTable.Rows[x];
                        DataRow ToRow = pDataTable.Rows[RowPos];
                        for (int c = 0; c < FromDataTable.Columns.Count; c++)
                        {
                            String ColumnName = FromDataTable.Columns[c].ColumnName;

                            // If pDataTable lacks the column, IsFieldsEqual reports a difference
                            // and the assignment below throws; that exception is swallowed, so the
                            // column is skipped without any error being set.
                            if (IsFieldsEqual(pDataTable, ColumnName, FromRow, ToRow) == false)
                            {
                                try
                                {
                                    pDataTable.Rows[RowPos][FromDataTable.Columns[c].ColumnName] = FromDataTable.Rows[x][FromDataTable.Columns[c].ColumnName];
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                // AcceptChanges applies to all of pDataTable, so any other pending edits in it are
                // committed as well, not only the refreshed row.
                pDataTable.AcceptChanges();

            }
            return true;

        }
        /// <summary>
        /// SQL Server counterpart: it does not consult OA_Views and always selects straight from
        /// ViewName. Otherwise the matching, compare-then-copy and AcceptChanges steps are the
        /// same.
        /// </summary>
        public bool SynchronizeDataTableOneRecord(DataTable pDataTable, string ViewName, string ID_FieldName, int ID_Value, SqlConnection DBConnection, int CommandTimeout, SqlTransaction oTrans)
        {
            cleareErrorProps();
            using (DataTable FromDataTable = new DataTable())
            {
                if (FillDataTableFromDatabase("SELECT * FROM " + ViewName + " WHERE " + ID_FieldName + " = " + ID_Value, FromDataTable, DBConnection, CommandTimeout, oTrans) == false)
                {
                    return false;
                }
                for (int x = 0; x < FromDataTable.Rows.Count; x++)
                {
                    int RowPos = FindInDataTable(pDataTable, ID_FieldName, FromDataTable.Rows[x][ID_FieldName].ToString());
                    if (RowPos > -1)
                    {
                        for (int c = 0; c < FromDataTable.Columns.Count; c++)
                        {
                            DataRow FromRow = FromDataTable.Rows[x];
                            DataRow ToRow = pDataTable.Rows[RowPos];
                            String ColumnName = FromDataTable.Columns[c].ColumnName;

                            if (IsFieldsEqual(pDataTable, ColumnName, FromRow, ToRow) == false)
                            {
                                try
                                {
                                    pDataTable.Rows[RowPos][FromDataTable.Columns[c].ColumnName] = FromDataTable.Rows[x][FromDataTable.Columns[c].ColumnName];
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                pDataTable.AcceptChanges();

            }
            return true;
        }
        /// <summary>
        /// Forwards a multi-row refresh to the Compact or SQL Server overload, whichever connection
        /// is open, trying Compact first; returns false if neither is open.
        /// </summary>
        public bool SynchronizeDataTableRecords(DataTable pDataTable, string SQL_Select_Without_WHERE, string ID_FieldName, string CommaSeparated_ID_Values, SqlCeConnection DBCeConnection, SqlConnection DBConnection, int CommandTimeout, SqlCeTransaction oCeTrans, SqlTransaction oTrans)
        {

            if (DBCeConnection != null && DBCeConnection.State == System.Data.ConnectionState.Open)
                return SynchronizeDataTableRecords(pDataTable, SQL_Select_Without_WHERE, ID_FieldName, CommaSeparated_ID_Values, DBCeConnection, CommandTimeout, oCeTrans);
            if (DBConnection != null && DBConnection.State == System.Data.ConnectionState.Open)
                return SynchronizeDataTableRecords(pDataTable, SQL_Select_Without_WHERE, ID_FieldName, CommaSeparated_ID_Values, DBConnection, CommandTimeout, oTrans);
            return false;
        }
        /// <summary>
        /// Re-reads every row whose ID is in the list and copies all of its columns into the
        /// matching rows of pDataTable, without an equality check first. For example, "SELECT *
        /// FROM Orders", OrderID and "3,5,9" give "SELECT * FROM Orders WHERE OrderID IN (3,5,9)".
        /// The select text must not already have a WHERE, because one is appended. An empty ID list
        /// yields "IN ()", which the server rejects, so the method returns false.
        /// </summary>
        public bool SynchronizeDataTableRecords(DataTable pDataTable, string SQL_Select_Without_WHERE, string ID_FieldName, string CommaSeparated_ID_Values, SqlConnection DBConnection, int CommandTimeout, SqlTransaction oTrans)
        {
            cleareErrorProps();
            using (DataTable FromDataTable = new DataTable())
            {
                string CommandString = SQL_Select_Without_WHERE.Trim() + " WHERE " + ID_FieldName + " IN (" + CommaSeparated_ID_Values + ")";
                try
                {
                    SqlDataAdapter sqlL2Adapter = new SqlDataAdapter(CommandString, DBConnection);
                    // The timeout applies only on this SQL Server path; the Compact overload
                    // leaves its command at the default.
                    sqlL2Adapter.SelectCommand.CommandTimeout = CommandTimeout;
                    if (oTrans != null)
                        sqlL2Adapter.SelectCommand.Transaction = oTrans;

                    sqlL2Adapter.Fill(FromDataTable);
                }
                catch (SqlException SQLite_Ex)
                {
                    ErrorNumber = 51109;
                    ErrorDescription = SQLite_Ex.Errors[0].Message;
                    ErrorCommand = CommandString;
                    return false;
                }
                catch (Exception Ex)
                {
                    ErrorNumber = 51109;
                    ErrorDescription = Ex.Message;
                    ErrorCommand = CommandString;
                    return false;
                }
                for (int x = 0; x < FromDataTable.Rows.Count; x++)
                {
                    int RowPos = FindInDataTable(pDataTable, ID_FieldName, FromDataTable.Rows[x][ID_FieldName].ToString());
                    if (RowPos > -1)
                    {
                        for (int c = 0; c < FromDataTable.Columns.Count; c++)
                        {
                            try
                            {
                                pDataTable.Rows[RowPos][FromDataTable.Columns[c].ColumnName] = FromDataTable.Rows[x][FromDataTable.Columns[c].ColumnName];
                            }
                            catch (Exception Ex)
                            {
                                // A failed copy stops the whole refresh. Values copied before it
                                // stay in pDataTable without AcceptChanges, and ErrorCommand is
                                // not set.
                                ErrorNumber = 51109;
                                ErrorDescription = Ex.Message;
                                return false;
                            }
                        }
                    }
                }
                pDataTable.AcceptChanges();
            }
            return true;
        }
        /// <summary>
        /// Compact counterpart of the SQL Server multi-row refresh with the same query shape and
        /// stop-on-first-failure copying; no timeout is applied.
        /// </summary>
        public bool SynchronizeDataTableRecords(DataTable pDataTable, string SQL_Select_Without_WHERE, string ID_FieldName, string CommaSeparated_ID_Values, SqlCeConnection DBCeConnection, int CommandTimeout, SqlCeTransaction oCeTrans)
        {
            cleareErrorProps();
            using (DataTable FromDataTable = new DataTable())
            {
                string CommandString = SQL_Select_Without_WHERE.Trim() + " WHERE " + ID_FieldName + " IN (" + CommaSeparated_ID_Values + ")";
                try
                {
                    SqlCeDataAdapter SqlCeAdapter = new SqlCeDataAdapter(CommandString, DBCeConnection);
                    if (oCeTrans != null)
                        SqlCeAdapter.SelectCommand.Transaction = oCeTrans;

                    SqlCeAdapter.Fill(FromDataTable);
                }
                catch (SqlCeException SQLite_Ex)
                {
                    ErrorNumber = 51109;
                    ErrorDescription = SQLite_Ex.Errors[0].Message;
                    ErrorCommand = CommandString;
                    return false;
                }
                catch (Exception Ex)
                {
                    ErrorNumber = 51109;
                    ErrorDescription = Ex.Message;
                    ErrorCommand = CommandString;
                    return false;
                }
                for (int x = 0; x < FromDataTable.Rows.Count; x++)
                {
                    int RowPos = FindInDataTable(pDataTable, ID_FieldName, FromDataTable.Rows[x][ID_FieldName].ToString());
                    if (RowPos > -1)
                    {
                        for (int c = 0; c < FromDataTable.Columns.Count; c++)
                        {
                            try
                            {
                                pDataTable.Rows[RowPos][FromDataTable.Columns[c].ColumnName] = FromDataTable.Rows[x][FromDataTable.Columns[c].ColumnName];
                            }
                            catch (Exception Ex)
                            {
                                ErrorNumber = 51109;
                                ErrorDescription = Ex.Message;
                                return false;
                            }
                        }
                    }
                }
                pDataTable.AcceptChanges();
            }
            return true;
        }
        /// <summary>
        /// Makes ToDataTable mirror FromDataTable, keyed by ID_FieldName. UpdateAction 2 only marks
        /// every To row deleted. Any other value runs two passes over ID-sorted snapshots: the
        /// first deletes To rows whose ID is absent from From, the second updates matching To rows
        /// and adds rows for From rows with no match. No AcceptChanges is called, so adds, updates
        /// and deletes stay pending in ToDataTable's row states.
        /// </summary>
        public bool SynchronizeTwoDataTable(int UpdateAction, DataTable FromDataTable, DataTable ToDataTable, string ID_FieldName)
        {
            cleareErrorProps();
            if (UpdateAction == 2)
            {
                // The loop runs backwards because Delete on a row that was added and never
                // accepted removes it from Rows at once, which would shift the indexes of a
                // forward loop.
                for (int x = ToDataTable.Rows.Count - 1; x >= 0; x--)
                {
                    try
                    {
                        ToDataTable.Rows[x].Delete();
                    }
                    catch (Exception Ex)
                    {
                        ErrorDescription = Ex.Message;
                        ErrorNumber = 51109;
                        return false;
                    }
                }
                return true;
            }
            // An empty result from GetStringValue for the field name ends the method early with
            // true, and nothing is changed.
            if (GetStringValue(ID_FieldName) == "")
                return true;

            // An empty filter with ID_FieldName as the sort returns the current, non-deleted rows
            // in ascending ID order. StartRec, the position of the last match, is passed to each
            // later search, and that search is valid only because both arrays share this order.
            DataRow[] DataRowsFrom = FromDataTable.Select("", ID_FieldName);
            DataRow[] DataRowsTo = ToDataTable.Select("", ID_FieldName);
            int ToRec = 0;
            int StartRec = 0;
            for (int x = 0; x < DataRowsTo.Length; x++)
            {
                ToRec = FindInDataTable(DataRowsFrom, ID_FieldName, DataRowsTo[x][ID_FieldName].ToString(), StartRec, false);
                if (ToRec == -1)
                {
                    try
                    {
                        DataRowsTo[x].Delete();
                    }
                    catch (Exception Ex)
                    {
                        ErrorDescription = Ex.Message;
                        ErrorNumber = 51109;
                        return false;
                    }
                }
                else
                    StartRec = ToRec;
            }

            ToRec = 0;
            StartRec = 0;
            for (int x = 0; x < DataRowsFrom.Length; x++)
            {
                if (DataRowsFrom[x].RowState != DataRowState.Deleted)
                {
                    ToRec = -1;
                    // An empty ID, or one that parses to zero or less, is never searched for and
                    // always becomes a new row; e.g. a From row with ID -1 is appended. An ID that
                    // is not an integer makes int.Parse throw, and that exception is not caught
                    // here.
                    if ((DataRowsFrom[x][ID_FieldName].ToString() != "") && (int.Parse(DataRowsFrom[x][ID_FieldName].ToString()) > 0))
                        ToRec = FindInDataTable(DataRowsTo, ID_FieldName, DataRowsFrom[x][ID_FieldName].ToString(), StartRec, false);
                    if (ToRec == -1)
                    {
                        // Rows.Add() with no values appends a row holding column defaults; its
                        // position is then Count - 1, and each From column is copied into it by
                        // name.
                        ToDataTable.Rows.Add();
                        ToRec = ToDataTable.Rows.Count - 1;
                        DataRow NewRow = ToDataTable.Rows[ToRec];
                        for (int c = 0; c < FromDataTable.Columns.Count; c++)
                        {
                            String ColumnName = FromDataTable.Columns[c].ColumnName;
                            try
                            {
                                NewRow[ColumnName] = DataRowsFrom[x][ColumnName];
                            }
                            catch (Exception Ex)
                            {
                                ErrorDescription = Ex.Message;
                                ErrorNumber = 51109;
                                // A failed copy leaves the partly filled new row in ToDataTable
                                // when false is returned.
                                return false;
                            }
                        }

                    }
                    else
                    {
                        StartRec = ToRec;
                        for (int c = 0; c < FromDataTable.Columns.Count; c++)
                        {
                            String ColumnName = FromDataTable.Columns[c].ColumnName;
                            try
                            {
                                // Matched rows are updated column by column, and a column that
                                // fails, for example one missing from ToDataTable, is skipped
                                // without error.
                                DataRowsTo[ToRec][ColumnName] = DataRowsFrom[x][ColumnName];
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Tells whether one column holds the same value in two rows, using the column type from
        /// ToDataTable. Non-binary values are compared with Object.Equals on the boxed values, so
        /// the types must match as well: Int32 5 and Int64 5 count as different, and DBNull equals
        /// DBNull. Any exception, such as a missing column or a failed cast, counts as "different".
        /// </summary>
        private Boolean IsFieldsEqual(DataTable ToDataTable, String ColumnName, DataRow FromRow, DataRow ToRow)
        {
            try
            {
                if (ToDataTable.Columns[ColumnName].DataType != typeof(System.Byte[]))
                {
                    if (ToRow[ColumnName].Equals(FromRow[ColumnName]) == false)
                        return false;
                }
                else
                {
                    // For byte arrays, exactly one null side means different, and both null falls
                    // through as equal. Equals would only compare array references, so the
                    // contents are checked byte by byte below.
                    if ((System.DBNull.Value.Equals(FromRow[ColumnName]) == true) && (System.DBNull.Value.Equals(ToRow[ColumnName]) == false))
                        return false;

                    if ((System.DBNull.Value.Equals(FromRow[ColumnName]) == false) && (System.DBNull.Value.Equals(ToRow[ColumnName]) == true))
                        return false;


                    if ((System.DBNull.Value.Equals(FromRow[ColumnName]) == false) && (System.DBNull.Value.Equals(ToRow[ColumnName]) == false))
                    {
                        // e.g. {1,2,3} against {1,2,4} passes the length check, then differs at
                        // index 2 and returns false.
                        if (((Byte[])ToRow[ColumnName]).Length != ((Byte[])FromRow[ColumnName]).Length)
                            return false;

                        for (int b = 0; b < ((Byte[])ToRow[ColumnName]).Length; b++)
                        {
                            if (((Byte[])ToRow[ColumnName])[b] != ((Byte[])FromRow[ColumnName])[b])
                                return false;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Compares SourceRow with one destination row, column by column over the destination's
        /// columns, so columns that exist only in the source are ignored. An index outside the
        /// destination's rows returns true without any comparison.
        /// </summary>
        public Boolean IsTableRowsEqual(DataRow SourceRow, DataTable DestinationDataTable, Int32 DestinationDataTableRowIndex)
        {
            if ((DestinationDataTableRowIndex >= 0) && (DestinationDataTableRowIndex < DestinationDataTable.Rows.Count))
            {
                foreach (DataColumn dc in DestinationDataTable.Columns)
                {
                    DataRow DestinationRow = DestinationDataTable.Rows[DestinationDataTableRowIndex];
                    if (IsFieldsEqual(DestinationDataTable, dc.ColumnName, SourceRow, DestinationRow) == false)
                        return false;
                }
            }
            return true;

        }
        #endregion
        /// <summary>
        /// Writes an 'Insert' audit row through whichever connection is open, trying Compact first.
        /// Both "logging off" and "no open connection" return true, unlike RunSQLCommand's
        /// dispatcher, which returns false when no connection is open.
        /// </summary>
        private Boolean LogInsert(Boolean MakeLog, int OA_UsersID, string ActionSource, string TableName, int RecordID, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout)
        {
            if (MakeLog == false)
                return true;

            if (DBCeConnection != null && DBCeConnection.State == System.Data.ConnectionState.Open)
                return LogInsert(OA_UsersID, ActionSource, TableName, RecordID, DBCeConnection, oCeTrans, CommandTimeout);
            if (DBConnection != null && DBConnection.State == System.Data.ConnectionState.Open)
                return LogInsert(OA_UsersID, ActionSource, TableName, RecordID, DBConnection, oTrans, CommandTimeout);
            return true;
        }
        /// <summary>
        /// Runs the insert-log statement on the Compact connection inside the optional transaction;
        /// CommandTimeout is not applied here.
        /// </summary>
        private Boolean LogInsert(int OA_UsersID, string ActionSource, string TableName, int RecordID, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, int CommandTimeout)
        {
            cleareErrorProps();
            try
            {
                using (SqlCeCommand LogCommand = new SqlCeCommand(LogInserCommand(OA_UsersID, ActionSource, TableName, RecordID), DBCeConnection))
                {
                    if (oCeTrans != null)
                        LogCommand.Transaction = oCeTrans;

                    LogCommand.ExecuteNonQuery();
                }
            }
            catch (SqlCeException SQLite_Ex)
            {
                ErrorDescription = SQLite_Ex.Errors[0].Message;
                // The statement is built again for ErrorCommand, so its timestamp is taken anew
                // and may differ from the statement that failed.
                ErrorCommand = LogInserCommand(OA_UsersID, ActionSource, TableName, RecordID);
                ErrorNumber = 51109;
                return false;
            }
            catch (Exception Ex)
            {
                ErrorNumber = 51109;
                ErrorDescription = Ex.Message;
                ErrorCommand = LogInserCommand(OA_UsersID, ActionSource, TableName, RecordID);
                return false;
            }

            return true;
        }
        /// <summary>
        /// SQL Server counterpart of the Compact log insert, with the timeout and optional
        /// transaction applied to the command.
        /// </summary>
        private Boolean LogInsert(int OA_UsersID, string ActionSource, string TableName, int RecordID, SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout)
        {
            cleareErrorProps();

            try
            {
                using (SqlCommand LogCommand = new SqlCommand(LogInserCommand(OA_UsersID, ActionSource, TableName, RecordID), DBConnection))
                {
                    LogCommand.CommandTimeout = CommandTimeout;
                    if (oTrans != null)
                        LogCommand.Transaction = oTrans;

                    LogCommand.ExecuteNonQuery();
                }
            }
            catch (SqlException SQLite_Ex)
            {
                ErrorDescription = SQLite_Ex.Errors[0].Message;
                ErrorCommand = LogInserCommand(OA_UsersID, ActionSource, TableName, RecordID);
                ErrorNumber = 51109;
                return false;
            }
            catch (Exception Ex)
            {
                ErrorNumber = 51109;
                ErrorDescription = Ex.Message;
                ErrorCommand = LogInserCommand(OA_UsersID, ActionSource, TableName, RecordID);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Builds the OA_Log row for an insert, with no Comment column. For example, user 12,
        /// source Orders form, table Orders and record 40 give VALUES ('Insert','&lt;local
        /// time&gt;',12,'Orders form','Orders',40). Quotes in the two strings are doubled, and
        /// nulls become empty strings.
        /// </summary>
        private string LogInserCommand(int OA_UsersID, string ActionSource, string TableName, int RecordID)
        {
            return "INSERT INTO [OA_Log] ([Action],[Date],[OA_UsersID],[ActionSource],[TableName],[RecordID])" +
                                  "VALUES ('Insert','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'," + OA_UsersID + ",'" + (ActionSource ?? "").Replace("'", "''") + "','" + (TableName ?? "").Replace("'", "''") + "'," + RecordID + ")";
        }
        /// <summary>
        /// Same routing and return rules as the LogInsert dispatcher, with Comment passed on to the
        /// connection-specific LogUpdate overload.
        /// </summary>
        private Boolean LogUpdate(Boolean MakeLog, int OA_UsersID, string ActionSource, string TableName, int RecordID, string Comment, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout)
        {
            if (MakeLog == false)
                return true;

            if (DBCeConnection != null && DBCeConnection.State == System.Data.ConnectionState.Open)
                return LogUpdate(OA_UsersID, ActionSource, TableName, RecordID, Comment, DBCeConnection, oCeTrans, CommandTimeout);

            if (DBConnection != null && DBConnection.State == System.Data.ConnectionState.Open)
                return LogUpdate(OA_UsersID, ActionSource, TableName, RecordID, Comment, DBConnection, oTrans, CommandTimeout);

            return true;
        }
    }
}
