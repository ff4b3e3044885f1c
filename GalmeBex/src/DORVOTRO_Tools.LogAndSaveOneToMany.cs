/*
 * Saves a master record and its dependent tables to SQL Server in one transaction, and writes
 * audit rows to the OA_Log table. SaveOneToManyDataToDatabase picks the SQL Server Compact or the
 * SQL Server overload by whichever connection is open, then inserts, updates or deletes according
 * to UpdateAction. It loads the stored rows of each table through a SqlDataAdapter with a
 * SqlCommandBuilder, lets SynchronizeTwoDataTable apply the caller's working rows to them, and
 * writes the changes back table by table. Audit rows are INSERT statements built by
 * LogUpdateCommanand and LogDeleteCommand. Failures are reported through the shared
 * ErrorDescription, ErrorCommand and ErrorNumber properties, and AnalizwError turns SQL Server
 * errors into readable text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using Microsoft.Win32;

namespace GalmeBex
{
    public partial class DORVOTRO_Tools
    {
        #region LOG functions

        private bool LogUpdate(int OA_UsersID, string ActionSource, string TableName, int RecordID, string Comment, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, int CommandTimeout)
        {
            cleareErrorProps();
            try
            {
                SqlCeCommand DBCommand = new SqlCeCommand(LogUpdateCommanand(OA_UsersID, ActionSource, TableName, RecordID, Comment, true), DBCeConnection);
                // This binds the @Value placeholder that LogUpdateCommanand emits when
                // CoomentIsVariable is true. The statement and this parameter must keep the same
                // name.
                DBCommand.Parameters.Add("@Value", Comment);
                // With a caller transaction, the log row is committed or rolled back together with
                // the data change. Without one, the row is written on its own.
                if (oCeTrans != null)
                {
                    DBCommand.Transaction = oCeTrans;
                }
                DBCommand.ExecuteNonQuery();
            }
            catch (SqlCeException e)
            {
                ErrorDescription = e.Errors[0].Message;
                ErrorCommand = LogUpdateCommanand(OA_UsersID, ActionSource, TableName, RecordID, Comment, false);
                ErrorNumber = 51109;
                return (false);
            }
            catch (Exception e)
            {
                ErrorNumber = 51109;
                ErrorDescription = e.Message;
                ErrorCommand = LogUpdateCommanand(OA_UsersID, ActionSource, TableName, RecordID, Comment, false);
            }
            return (true);
        }
        private bool LogUpdate(int OA_UsersID, string ActionSource, string TableName, int RecordID, string Comment, SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout)
        {
            cleareErrorProps();
            try
            {
                SqlCommand DBCommand = new SqlCommand(LogUpdateCommanand(OA_UsersID, ActionSource, TableName, RecordID, Comment, true), DBConnection);
                DBCommand.Parameters.AddWithValue("@Value", Comment);
                DBCommand.CommandTimeout = CommandTimeout;
                if (oTrans != null)
                {
                    DBCommand.Transaction = oTrans;
                }
                DBCommand.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                ErrorDescription = e.Errors[0].Message;
                ErrorCommand = LogUpdateCommanand(OA_UsersID, ActionSource, TableName, RecordID, Comment, false);
                ErrorNumber = 51109;
                return (false);
            }
            catch (Exception e)
            {
                ErrorNumber = 51109;
                ErrorDescription = e.Message;
                ErrorCommand = LogUpdateCommanand(OA_UsersID, ActionSource, TableName, RecordID, Comment, false);
                return (false);
            }
            return (true);
        }

        private string LogUpdateCommanand(int OA_UsersID, string ActionSource, string TableName, int RecordID, string Comment, bool CoomentIsVariable = true)
        {
            string SafeActionSource = (ActionSource ?? "").Replace("'", "''");
            string SafeTableName = (TableName ?? "").Replace("'", "''");
            if (CoomentIsVariable)
            {
                return "INSERT INTO [OA_Log] ([Action],[Date],[OA_UsersID],[ActionSource],[TableName],[RecordID],[Comment])VALUES ('Update','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'," + OA_UsersID + ",'" + SafeActionSource + "','" + SafeTableName + "'," + RecordID + ",@Value)";
            }
            return "INSERT INTO [OA_Log] ([Action],[Date],[OA_UsersID],[ActionSource],[TableName],[RecordID],[Comment])VALUES ('Update','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'," + OA_UsersID + ",'" + SafeActionSource + "','" + SafeTableName + "'," + RecordID + ",'" + Comment.Replace("'", "''") + "')";
        }

        /// <summary>
        /// Routes a delete audit row to the Compact or SQL Server overload. When MakeLog is false,
        /// nothing is written and the result is true. An open Compact connection is chosen before
        /// the SQL Server one, each paired with its own transaction. If neither connection is
        /// non-null and open, the method also returns true without writing, so a true result alone
        /// does not prove that a row was logged.
        /// </summary>
        private bool LogDelete(Boolean MakeLog, int OA_UsersID, string ActionSource, string TableName, int RecordID, string Comment, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout)
        {
            if (MakeLog == false)
            {
                return true;
            }

            if (DBCeConnection != null)
            {
                if (DBCeConnection.State == ConnectionState.Open)
                {
                    return LogDelete(OA_UsersID, ActionSource, TableName, RecordID, Comment, DBCeConnection, oCeTrans, CommandTimeout);
                }
            }
            if (DBConnection != null)
            {
                if (DBConnection.State == ConnectionState.Open)
                {
                    return LogDelete(OA_UsersID, ActionSource, TableName, RecordID, Comment, DBConnection, oTrans, CommandTimeout);
                }
            }
            return true;
        }

        /// <summary>
        /// Compact overload that writes a 'Delete' audit row. It runs the fully literal statement
        /// from LogDeleteCommand, in the caller's transaction when one is given, and the using
        /// block disposes the command. A SqlCeException stores its first engine error and the
        /// statement text and returns false.
        /// </summary>
        private bool LogDelete(int OA_UsersID, string ActionSource, string TableName, int RecordID, string Comment, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, int CommandTimeout)
        {
            cleareErrorProps();
            try
            {
                using (SqlCeCommand DBCommand = new SqlCeCommand(LogDeleteCommand(OA_UsersID, ActionSource, TableName, RecordID, Comment), DBCeConnection))
                {
                    if (oCeTrans != null)
                    {
                        DBCommand.Transaction = oCeTrans;
                    }
                    DBCommand.ExecuteNonQuery();
                }
            }
            catch (SqlCeException e)
            {
                ErrorDescription = e.Errors[0].Message;
                ErrorCommand = LogDeleteCommand(OA_UsersID, ActionSource, TableName, RecordID, Comment);
                ErrorNumber = 51109;
                return (false);
            }
            catch (Exception e)
            {
                ErrorNumber = 51109;
                ErrorDescription = e.Message;
                ErrorCommand = LogDeleteCommand(OA_UsersID, ActionSource, TableName, RecordID, Comment);
            }
            return (true);
        }
        /// <summary>
        /// SQL Server overload that writes a 'Delete' audit row. It runs the same literal statement
        /// with the caller's CommandTimeout. Both a SqlException and any other exception record the
        /// error and the statement and return false.
        /// </summary>
        private bool LogDelete(int OA_UsersID, string ActionSource, string TableName, int RecordID, string Comment, SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout)
        {
            cleareErrorProps();
            try
            {
                using (SqlCommand DBCommand = new SqlCommand(LogDeleteCommand(OA_UsersID, ActionSource, TableName, RecordID, Comment), DBConnection))
                {
                    DBCommand.CommandTimeout = CommandTimeout;
                    if (oTrans != null)
                    {
                        DBCommand.Transaction = oTrans;
                    }
                    DBCommand.ExecuteNonQuery();
                }
            }
            catch (SqlException e)
            {
                ErrorDescription = e.Errors[0].Message;
                ErrorCommand = LogDeleteCommand(OA_UsersID, ActionSource, TableName, RecordID, Comment);
                ErrorNumber = 51109;
                return (false);
            }
            catch (Exception e)
            {
                ErrorNumber = 51109;
                ErrorDescription = e.Message;
                ErrorCommand = LogDeleteCommand(OA_UsersID, ActionSource, TableName, RecordID, Comment);
                return (false);
            }
            return (true);
        }
        /// <summary>
        /// Builds the INSERT for a 'Delete' audit row. The timestamp, the quote doubling for
        /// ActionSource and TableName, and the numeric IDs match LogUpdateCommanand. The comment is
        /// always inlined as an N-prefixed Unicode literal with single quotes doubled.
        /// SaveOneToManyDataToDatabase passes the DataSet.GetXml snapshot of the deleted rows as
        /// that comment.
        /// </summary>
        private string LogDeleteCommand(int OA_UsersID, string ActionSource, string TableName, int RecordID, string Comment)
        {
            return "INSERT INTO [OA_Log] ([Action],[Date],[OA_UsersID],[ActionSource],[TableName],[RecordID],[Comment])VALUES ('Delete','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'," + OA_UsersID + ",'" + (ActionSource ?? "").Replace("'", "''") + "','" + (TableName ?? "").Replace("'", "''") + "'," + RecordID + ",N'" + Comment.Replace("'", "''") + "')";
        }
        #endregion

        #region Update database

        /// <summary>
        /// Public entry point that chooses the storage back end. An open Compact connection is used
        /// first, together with oCeTrans; otherwise an open SQL Server connection is used together
        /// with oTrans. The two overloads take their arguments in a different order from this
        /// signature. If neither connection is non-null and open, the method returns false and sets
        /// no error property itself.
        /// </summary>
        public bool SaveOneToManyDataToDatabase(int UpdateAction, ref int MainID_Value, int ParentID_Or_MinusOne, string DefaultFieldName, SaveDataToDatabasestruct[] DataStruct, DataTable[] WorkingDataTable, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans,
                                         SqlConnection DBConnection, SqlTransaction oTrans,
                                         int CommandTimeout, Boolean pMakeLog, int OA_UsersID,
                                         string ActionSource)
        {
            if (DBCeConnection != null)
            {
                if (DBCeConnection.State == ConnectionState.Open)
                {
                    return SaveOneToManyDataToDatabase(UpdateAction, ref MainID_Value, ParentID_Or_MinusOne, DefaultFieldName, DBCeConnection, oCeTrans, CommandTimeout, DataStruct, WorkingDataTable, pMakeLog, OA_UsersID, ActionSource);
                }
            }
            if (DBConnection != null)
            {
                if (DBConnection.State == ConnectionState.Open)
                {
                    return SaveOneToManyDataToDatabase(UpdateAction, ref MainID_Value, ParentID_Or_MinusOne, DefaultFieldName, DBConnection, oTrans, CommandTimeout, DataStruct, WorkingDataTable, pMakeLog, OA_UsersID, ActionSource);
                }
            }
            return false;
        }
        /// <summary>
        /// Saves one master row, held in DataStruct[0] and WorkingDataTable[0], together with the
        /// dependent tables at the later indexes. UpdateAction 0 first inserts the master row and
        /// then runs the update path, so the working rows are saved too. UpdateAction 2 deletes,
        /// any other value updates, and 1 also requires the master row to exist already.
        /// MainID_Value is the master ID going in and, after an insert, the new ID coming out.
        /// DataStruct and WorkingDataTable are parallel arrays; entries marked TableIsNotForUpdate
        /// are never written, and they reach the log only when SaveRecordLog is set.
        /// </summary>
        public bool SaveOneToManyDataToDatabase(int UpdateAction, ref int MainID_Value, int ParentID_Or_MinusOne, string DefaultFieldName, SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout, SaveDataToDatabasestruct[] DataStruct, DataTable[] WorkingDataTable, Boolean pMakeLog, int OA_UsersID, string ActionSource)
        {
            // i holds the index of the table being written when an error is raised, so the
            // SqlException handler can pass that table's name and loaded rows to AnalizwError. It
            // is only advanced inside the final write loops.
            int i = 0;
            cleareErrorProps();
            Boolean MakeLog = pMakeLog;

            // An administrative call with user 0 skips both the audit log and the HASP_Tools
            // check. Every other call must pass HASP_Check, unless EvaluationCopy is set or
            // HaspExists is already true. On failure, HASP_Tools' error properties are copied here
            // and the method returns before any transaction is opened.
            if (ActionSource == "DORVOTRO_Administrate_Tools" && OA_UsersID == 0)
            {
                MakeLog = false;
            }
            else if (EvaluationCopy == false && (HASP_Tools.HaspExists == false))
            {
                if (HASP_Tools.HASP_Check() == false)
                {
                    ErrorDescription = HASP_Tools.ErrorDescription;
                    ErrorCommand = HASP_Tools.ErrorCommand;
                    ErrorNumber = HASP_Tools.ErrorNumber;
                    return false;
                }
            }

            SqlTransaction trans;
            // One adapter, command builder and database-side table per DataStruct entry, all
            // indexed like DataStruct. Every DB_Datatable entry is created up front, so
            // AnalizwError, the log and the dispose loops can use any index, even for tables that
            // are never filled.
            SqlDataAdapter[] DataAdapter = new SqlDataAdapter[DataStruct.Length];
            SqlCommandBuilder[] DataCommandBuilder = new SqlCommandBuilder[DataStruct.Length];
            DataTable[] DB_Datatable = new DataTable[DataStruct.Length];
            for (int a = 0; a < DataStruct.Length; a++)
            {
                DB_Datatable[a] = new DataTable();
            }
            // A caller-supplied transaction is reused and left for the caller to finish. Otherwise
            // a ReadCommitted transaction is opened here. Every exit below commits or rolls back
            // only when oTrans is null, and any new exit must keep that rule. Breaking it would
            // either leave the connection with an open transaction or end the caller's transaction
            // early.
            if (oTrans != null)
            {
                trans = oTrans;
            }
            else
            {
                trans = DBConnection.BeginTransaction(IsolationLevel.ReadCommitted);
            }

            // Insert step. It obtains the new master ID before the dependent rows are stamped with
            // it on the update path that follows.
            if (UpdateAction == 0)
            {
                // With a parent ID, the master row is created through InsertChildIntoDB under that
                // parent, and the working row's values play no part in this step.
                if (ParentID_Or_MinusOne != -1)
                {
                    MainID_Value = InsertChildIntoDB(DataStruct[0].TableName, DataStruct[0].ID_FieldName, ParentID_Or_MinusOne,
                                                     DBConnection, CommandTimeout, trans, "", "");
                }
                else
                {
                    // Without a parent, the column list comes from DefaultFieldName when that is
                    // non-empty, otherwise from GetTableDefaultColumns for the master table.
                    // Either way it is a comma-separated list of names.
                    string FieldNames = DefaultFieldName;
                    string[] FieldArr;
                    if (DefaultFieldName != "")
                    {
                        FieldArr = DefaultFieldName.Split(',');
                    }
                    else
                    {
                        FieldNames = GetTableDefaultColumns(DataStruct[0].TableName, DBConnection, trans);
                        FieldArr = FieldNames.Split(',');
                    }
                    if (WorkingDataTable[0].Rows.Count != 0)
                    {
                        string FieldValues = "";
                        string UsedFields = "";
                        // Each column value is produced from WorkingDataTable[0] by
                        // GetFieldValueByColumnType. A column that throws is silently dropped from
                        // both lists, so names and values stay aligned. Example: with columns
                        // A,B,C where B fails, UsedFields becomes A,C and FieldValues holds two
                        // values.
                        for (int b = 0; b < FieldArr.Length; b++)
                        {
                            try
                            {
                                FieldValues = FieldValues +
                                              GetFieldValueByColumnType(WorkingDataTable[0], FieldArr[b]) + ",";
                                UsedFields = UsedFields + FieldArr[b] + ",";
                            }
                            catch
                            {
                            }
                        }
                        // Cuts the trailing comma from each list. If every column was dropped,
                        // FieldValues stays empty and UsedFields falls back to the full
                        // FieldNames. That is the same pair the no-rows branch below passes to
                        // InsertIntoDB.
                        FieldValues = FieldValues == "" ? "" : FieldValues.Substring(0, FieldValues.Length - 1);
                        UsedFields = UsedFields == "" ? FieldNames : UsedFields.Substring(0, UsedFields.Length - 1);
                        MainID_Value = InsertIntoDB(DataStruct[0].TableName, DataStruct[0].ID_FieldName, UsedFields, FieldValues, DBConnection, trans, CommandTimeout);
                    }
                    else
                    {
                        MainID_Value = InsertIntoDB(DataStruct[0].TableName, DataStruct[0].ID_FieldName, FieldNames, "", DBConnection, trans, CommandTimeout);
                    }
                }

                // Both 0 and -1 count as no ID received. A message already set by the insert
                // helpers is kept; the generic text and ErrorNumber are filled in only when
                // ErrorDescription is still empty.
                if (MainID_Value == -1 || MainID_Value == 0)
                {
                    if (oTrans == null)
                    {
                        trans.Rollback();
                    }
                    if (ErrorDescription == "")
                    {
                        ErrorDescription = "Can not receive ID value!\r\n<T>Table name</T>" + DataStruct[0].TableName +
                                           ",<T>ID Field name</T>" +
                                           DataStruct[0].ID_FieldName;
                        ErrorNumber = 51109;
                    }
                    return false;
                }

                // The new ID is written into the first master working row, so the working data
                // carries the new key into the update path that runs next for UpdateAction 0.
                if (WorkingDataTable[0].Rows.Count > 0)
                {
                    WorkingDataTable[0].Rows[0][DataStruct[0].ID_FieldName] = MainID_Value;
                }
                // The insert audit row carries no comment text; unlike the update and delete logs,
                // it does not include a row snapshot.
                LogInsert(MakeLog, OA_UsersID, ActionSource, DataStruct[0].TableName, MainID_Value, null, null, DBConnection, oTrans, CommandTimeout);
            }
            // Everything from here runs under one handler. It rolls back an owned transaction and
            // turns SQL errors into readable text.
            try
            {
                if (UpdateAction == 2)
                {
                    // Collects copies of tables whose XML becomes the comment of the delete audit
                    // row.
                    DataSet TempDataSetForDelete = new DataSet();

                    // Fast delete path, taken only when the master ID field is named and an ID is
                    // known. Permission is checked for every updatable table before anything is
                    // deleted.
                    if (DataStruct[0].ID_FieldName != "" && MainID_Value != 0)
                    {
                        for (int a = 0; a < DataStruct.Length; a++)
                        {
                            if (DataStruct[a].TableIsNotForUpdate == false)
                            {
                                if (CheckViewPermission(MainID_Value, a, DBConnection, oTrans, CommandTimeout, DataStruct, WorkingDataTable) == false)
                                {
                                    if (oTrans == null)
                                    {
                                        trans.Rollback();
                                    }
                                    return false;
                                }
                            }
                        }

                        // OnlyCheckPermissions on the master entry turns the call into a dry run.
                        // Permissions are checked, nothing is deleted, an owned transaction is
                        // rolled back, and the result is true.
                        if (DataStruct[0].OnlyCheckPermissions == false)
                        {
                            if (MakeLog)
                            {
                                // The snapshot is taken from the working tables, last index first,
                                // and includes tables marked TableIsNotForUpdate when they ask for
                                // SaveRecordLog. It is logged before any DELETE runs, on the same
                                // transaction, so a later rollback of that transaction also
                                // removes it.
                                for (int z = DataStruct.Length - 1; z >= 0; z--)
                                {
                                    if ((DataStruct[z].TableIsNotForUpdate == false) || (DataStruct[z].SaveRecordLog))
                                    {
                                        TempDataSetForDelete.Tables.Add(WorkingDataTable[z].Copy());
                                    }
                                }
                                LogDelete(MakeLog, OA_UsersID, ActionSource, DataStruct[0].TableName, MainID_Value, TempDataSetForDelete.GetXml(), null, null, DBConnection, trans, CommandTimeout);
                            }
                            // Deletes run from the last DataStruct entry down to the master at
                            // index 0, so dependent rows go before the row they belong to. Each
                            // updatable table is deleted by the master ID column name, so every
                            // dependent table must hold that column under the same name. Example:
                            // with Orders at 0, OrderLines at 1, ID field OrderID and ID 7, this
                            // runs DELETE [OrderLines] WHERE [OrderID]=7 and then DELETE [Orders]
                            // WHERE [OrderID]=7.
                            for (int a = DataStruct.Length - 1; a >= 0; a--)
                            {
                                if (DataStruct[a].TableIsNotForUpdate == false)
                                {
                                    string DeleterComand = "";
                                    if (GetStringValue(DataStruct[a].TableName) != "")
                                    {
                                        DeleterComand = "DELETE [" + DataStruct[a].TableName + "] WHERE [" +
                                                        DataStruct[0].ID_FieldName + "]=" +
                                                        MainID_Value;
                                    }
                                    else if (GetStringValue(DataStruct[a].TableName) == "" && GetStringValue(DataStruct[a].SQL_SELECT_String) != "")
                                    {
                                        // A table described only by SQL_SELECT_String has that
                                        // text executed as the delete statement itself.
                                        DeleterComand = DataStruct[a].SQL_SELECT_String;
                                    }

                                    try
                                    {
                                        using (SqlCommand cmd = new SqlCommand(DeleterComand, DBConnection))
                                        {
                                            cmd.Transaction = trans;
                                            cmd.ExecuteNonQuery();
                                        }
                                    }
                                    catch (SqlException e)
                                    {
                                        // The first failing DELETE ends the loop. Rolling back an
                                        // owned transaction also undoes the deletes this call
                                        // already made.
                                        if (oTrans == null)
                                        {
                                            trans.Rollback();
                                        }
                                        // Every SqlError in the exception adds AnalizwError's
                                        // explanation followed by the text [number] message.
                                        SqlErrorCollection ErrorCollection = e.Errors;
                                        ErrorDescription = "";
                                        foreach (SqlError Error in ErrorCollection)
                                        {
                                            ErrorDescription = ErrorDescription +
                                                                AnalizwError(Error.Number, Error.Message, DataStruct[i].TableName, DB_Datatable[i], DBConnection, trans, CommandTimeout) + "[" +
                                                                Error.Number +
                                                                "] " + Error.Message;
                                            ErrorNumber = 51109;
                                        }
                                        return (false);
                                    }
                                    catch (Exception e)
                                    {
                                        if (oTrans == null)
                                        {
                                            trans.Rollback();
                                        }
                                        ErrorNumber = 51109;
                                        ErrorDescription = e.Message;
                                        return (false);
                                    }
                                }
                            }
                            // All deletes succeeded. An owned transaction is committed, and a
                            // caller's transaction is left open for the caller.
                            if (oTrans == null)
                            {
                                trans.Commit();
                            }
                        }
                        else if (oTrans == null)
                        {
                            trans.Rollback();
                        }
                        // On this path the DB_Datatable entries were never filled; they are
                        // disposed before the early return.
                        for (int a = 0; a < DataStruct.Length; a++)
                        {
                            DB_Datatable[a].Dispose();
                        }
                        return (true);
                    }

                    // Slow delete path, used when the master ID field name is empty or
                    // MainID_Value is 0. It loads the stored rows table by table, last index
                    // first, and wires a SqlCommandBuilder to each adapter, so DataAdapter.Update
                    // can later generate the statements for the changed rows.
                    for (int b = DataStruct.Length - 1; b >= 0; b--)
                    {
                        if (DataStruct[b].TableIsNotForUpdate == false)
                        {
                            string SelectComand = "";
                            // A named table is read with the statement from ConstructSelectString
                            // for the master ID field and value. A table given only by
                            // SQL_SELECT_String uses that text as its query.
                            if (GetStringValue(DataStruct[b].TableName) != "")
                            {
                                SelectComand = ConstructSelectString(DataStruct[b].TableName,
                                                                     DataStruct[0].ID_FieldName,
                                                                     MainID_Value, (SqlCeConnection)null, CommandTimeout, (SqlCeTransaction)null);
                            }
                            else if (GetStringValue(DataStruct[b].TableName) == "" && GetStringValue(DataStruct[b].SQL_SELECT_String) != "")
                            {
                                SelectComand = DataStruct[b].SQL_SELECT_String;
                            }
                            DataAdapter[b] = new SqlDataAdapter(SelectComand, DBConnection);
                            DataAdapter[b].SelectCommand.CommandTimeout = CommandTimeout;
                            // SqlClient requires a command on a connection with a pending local
                            // transaction to carry that transaction, so it is set before Fill.
                            DataAdapter[b].SelectCommand.Transaction = trans;
                            DataAdapter[b].Fill(DB_Datatable[b]);
                            DataCommandBuilder[b] = new SqlCommandBuilder(DataAdapter[b]);

                            // The delete log records the caller's working copy, not the rows just
                            // loaded from the database.
                            TempDataSetForDelete.Tables.Add(WorkingDataTable[b].Copy());
                        }
                        else
                        {
                            if (DataStruct[b].SaveRecordLog)
                            {
                                TempDataSetForDelete.Tables.Add(WorkingDataTable[b].Copy());
                            }
                        }
                    }

                    // Subscribers receive the loaded database tables before any change is applied,
                    // and they can cancel. A cancel rolls back an owned transaction and returns
                    // false without setting any error property.
                    if (BeforeUpdateDataBase != null)
                    {
                        BeforeUpdateDataBaseArgs Args = new BeforeUpdateDataBaseArgs(false, UpdateAction, DB_Datatable);
                        OnBeforeUpdateDataBase(Args);
                        if (Args.Cancel)
                        {
                            if (oTrans == null)
                            {
                                trans.Rollback();
                            }
                            return false;
                        }
                    }

                    // Unlike the fast path, the delete audit row here is written after the event
                    // and before the rows are synchronised and sent. The result is not checked, so
                    // a failed log does not stop the delete.
                    if (MakeLog)
                    {
                        LogDelete(MakeLog, OA_UsersID, ActionSource, DataStruct[0].TableName, MainID_Value, TempDataSetForDelete.GetXml(), null, null, DBConnection, trans, CommandTimeout);
                    }

                    // SynchronizeTwoDataTable changes only the in-memory DB tables. The adapter
                    // Update loop further down sends those changes to the database.
                    for (int c = 0; c < DataStruct.Length; c++)
                    {
                        if (DataStruct[c].TableIsNotForUpdate == false)
                        {
                            SynchronizeTwoDataTable(UpdateAction, WorkingDataTable[c], DB_Datatable[c], DataStruct[c].ID_FieldName);
                        }
                    }
                }
                else
                {
                    // update
                    for (int x = 1; x < DataStruct.Length; x++)
                    {
                        if (DataStruct[x].TableIsNotForUpdate == false)
                        {
                            // Dependent tables from index 1 up are passed to SetRelatedIDValues
                            // with the master ID field name and MainID_Value. After an insert,
                            // that value is the ID just generated. The master entry itself is
                            // skipped.
                            SetRelatedIDValues(WorkingDataTable[x], DataStruct[0].ID_FieldName, MainID_Value);
                        }
                    }

                    DataSet TempDataSetForLog = new DataSet();
                    // Loads the stored rows of every updatable table in index order, master first,
                    // inside the same transaction.
                    for (int b = 0; b < DataStruct.Length; b++)
                    {
                        if (DataStruct[b].TableIsNotForUpdate == false)
                        {
                            string SelectComand = "";
                            if (GetStringValue(DataStruct[b].TableName) != "")
                            {
                                SelectComand = ConstructSelectString(DataStruct[b].TableName,
                                                                     DataStruct[0].ID_FieldName,
                                                                     MainID_Value, (SqlCeConnection)null, CommandTimeout, (SqlCeTransaction)null);
                            }
                            else if (GetStringValue(DataStruct[b].TableName) == "" && GetStringValue(DataStruct[b].SQL_SELECT_String) != "")
                            {
                                SelectComand = DataStruct[b].SQL_SELECT_String;
                            }
                            DataAdapter[b] = new SqlDataAdapter(SelectComand, DBConnection);
                            DataAdapter[b].SelectCommand.CommandTimeout = CommandTimeout;
                            DataAdapter[b].SelectCommand.Transaction = trans;
                            DataAdapter[b].Fill(DB_Datatable[b]);
                            DataCommandBuilder[b] = new SqlCommandBuilder(DataAdapter[b]);

                            // For UpdateAction 1, an empty master select means no stored row
                            // matches the ID. The call then fails with ErrorNumber 51146 and the
                            // ID in ErrorDescription before anything is written. After an insert,
                            // the check does not apply.
                            if ((b == 0) && (UpdateAction == 1) && (DB_Datatable[b].Rows.Count == 0))
                            {
                                ErrorDescription = "<T>Record ID</T> [" + MainID_Value + "]";
                                ErrorNumber = 51146;
                                if (oTrans == null)
                                {
                                    trans.Rollback();
                                }
                                return false;
                            }
                            // The log holds the loaded tables themselves. Their XML is produced
                            // before SynchronizeTwoDataTable runs, so it shows the stored rows as
                            // they were before the change. Inserts are not logged here because
                            // LogInsert has already run.
                            if (MakeLog)
                            {
                                if (UpdateAction != 0)
                                {
                                    TempDataSetForLog.Tables.Add(DB_Datatable[b]);
                                }
                            }
                        }
                        else
                        {
                            // A table marked TableIsNotForUpdate with SaveRecordLog contributes
                            // its DB_Datatable entry. That entry is never filled on this path, so
                            // it is added as an empty table.
                            if (DataStruct[b].SaveRecordLog)
                            {
                                if (MakeLog)
                                {
                                    if (UpdateAction != 0)
                                    {
                                        TempDataSetForLog.Tables.Add(DB_Datatable[b]);
                                    }
                                }
                            }
                        }
                    }

                    // Same cancellable event as on the delete path. Subscribers see the loaded
                    // tables before they are synchronised with the working rows.
                    if (BeforeUpdateDataBase != null)
                    {
                        BeforeUpdateDataBaseArgs Args = new BeforeUpdateDataBaseArgs(false, UpdateAction, DB_Datatable);
                        OnBeforeUpdateDataBase(Args);
                        if (Args.Cancel)
                        {
                            if (oTrans == null)
                            {
                                trans.Rollback();
                            }
                            return false;
                        }
                    }

                    if (MakeLog)
                    {
                        if (UpdateAction != 0)
                        {
                            // The result of this log call is not checked, so the save goes on if
                            // logging fails, although the error properties may then have been set.
                            LogUpdate(MakeLog, OA_UsersID, ActionSource, DataStruct[0].TableName, MainID_Value, TempDataSetForLog.GetXml(), null, null, DBConnection, trans, CommandTimeout);
                        }
                    }

                    for (int c = 0; c < DataStruct.Length; c++)
                    {
                        if (DataStruct[c].TableIsNotForUpdate == false)
                        {
                            SynchronizeTwoDataTable(UpdateAction, WorkingDataTable[c], DB_Datatable[c], DataStruct[c].ID_FieldName);
                        }
                    }
                }

                // Deletes are sent in reverse index order, dependents before master. Other actions
                // are sent in index order, so a new or changed master row is written before the
                // rows that refer to it. i follows the loop so an error can be tied to its table.
                if (UpdateAction == 2)
                {
                    for (int a = DataStruct.Length - 1; a >= 0; a--)
                    {
                        i = a;
                        if (DataStruct[a].TableIsNotForUpdate == false)
                        {
                            DataAdapter[a].Update(DB_Datatable[a]);
                        }
                    }
                }
                else
                {
                    for (int a = 0; a < DataStruct.Length; a++)
                    {
                        i = a;
                        if (DataStruct[a].TableIsNotForUpdate == false)
                        {
                            DataAdapter[a].Update(DB_Datatable[a]);

                            // After each table is written, its permission is checked again inside
                            // the transaction. A refusal rolls back an owned transaction,
                            // including tables already written in this loop.
                            if (CheckViewPermission(MainID_Value, a, DBConnection, trans, CommandTimeout, DataStruct, WorkingDataTable) == false)
                            {
                                if (oTrans == null)
                                {
                                    trans.Rollback();
                                }
                                return false;
                            }
                        }
                    }
                }

                // Commits only when the transaction was opened here.
                if (oTrans == null)
                {
                    trans.Commit();
                }
            }
            catch (SqlException e)
            {
                // The handler uses the i set in the write loops to pick the table name and loaded
                // rows for AnalizwError. For a failure before those loops, i is still 0.
                if (oTrans == null)
                {
                    trans.Rollback();
                }
                // Each SqlError is appended as AnalizwError's explanation followed by the text
                // [number] message. ErrorNumber is 51109 for all of them.
                SqlErrorCollection ErrorCollection = e.Errors;
                ErrorDescription = "";
                foreach (SqlError Error in ErrorCollection)
                {
                    ErrorDescription = ErrorDescription +
                                        AnalizwError(Error.Number, Error.Message, DataStruct[i].TableName, DB_Datatable[i], DBConnection, trans, CommandTimeout) + "[" +
                                        Error.Number +
                                        "] " + Error.Message;
                    ErrorNumber = 51109;
                }
                return (false);
            }
            catch (Exception e)
            {
                // Any other exception keeps only its message.
                ErrorNumber = 51109;
                ErrorDescription = e.Message;
                if (oTrans == null)
                {
                    trans.Rollback();
                }
                return (false);
            }

            // The loaded tables are disposed once everything has been written and committed.
            for (int a = 0; a < DataStruct.Length; a++)
            {
                DB_Datatable[a].Dispose();
            }
            return true;
        }

        /// <summary>
        /// Turns a SQL Server error number and message into an explanation for the user. Some
        /// branches query catalog views on the same connection and transaction to name the columns
        /// or tables involved. Numbers not listed in the switch yield an empty string, so the
        /// caller then shows only the number and the message.
        /// </summary>
        private string AnalizwError(int NativeError, string ErrorString, string Tablename, DataTable SourcrDatatable,
                                    SqlConnection DBConnection, SqlTransaction tr, int CommandTimeout)
        {
            string ReturnString = "";
            switch (NativeError)
            {
                case 51109:
                    {
                        // ToUpper makes the search case-insensitive. The original message is
                        // appended after the hint either way.
                        if (ErrorString.ToUpper().IndexOf("OUTOFMEMORY") != -1)
                        {
                            ReturnString = "<T>Out of memory!</T>\r\n<T>Use a filter to reduce the amount of information.</T>\r\n";
                        }
                        ReturnString += ErrorString;

                        break;
                    }
                case 4060: //cannot connect to db
                    {
                        ReturnString = "<T>Can not connect to database.</T>[" + Tablename + "]\r\n<T>Contact your SQL server administrator.</T>";
                        ReturnString += "\r\n";
                        break;
                    }
                case 8152: //bad assigning to field
                    {
                        ReturnString = "<T>Error in field value assigning.</T>";
                        try
                        {
                            // Reads the column metadata of the failing table from
                            // INFORMATION_SCHEMA.COLUMNS, with the table name bound as a parameter
                            // and the query run inside the same transaction.
                            using (DataTable ColumnLenght = new DataTable())
                            {
                                SqlDataAdapter ColumnLenghtAdapter = new SqlDataAdapter(
                                "SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @TableName",
                                DBConnection);
                                ColumnLenghtAdapter.SelectCommand.Parameters.AddWithValue("@TableName", Tablename.Trim());
                                ColumnLenghtAdapter.SelectCommand.CommandTimeout = CommandTimeout;
                                ColumnLenghtAdapter.SelectCommand.Transaction = tr;
                                ColumnLenghtAdapter.Fill(ColumnLenght);
                                foreach (DataRow Row in ColumnLenght.Rows)
                                {
                                    // Only text, nchar and nvarchar columns are checked. For each
                                    // one, CECheckFieldLength receives the source table, the
                                    // column name and CHARACTER_MAXIMUM_LENGTH, and its text is
                                    // appended.
                                    switch (Row["DATA_TYPE"].ToString())
                                    {
                                        case "text":
                                        case "nchar":
                                        case "nvarchar":
                                            {
                                                ReturnString += CECheckFieldLength(SourcrDatatable, Row["COLUMN_NAME"].ToString(), int.Parse(Row["CHARACTER_MAXIMUM_LENGTH"].ToString()));
                                                break;
                                            }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // If the metadata query or the length parsing fails, the partial text
                            // plus the exception message is returned at once, without the closing
                            // line break.
                            string ErrS = ReturnString + "\n" + e.Message;
                            return ErrS;
                        }

                        ReturnString += "\r\n";
                        break;
                    }
                case 547: //relations
                    {
                        ReturnString = "<T>Exist relation to another table.</T>";
                        // The constraint name is cut from the first FK_ up to the next double
                        // quote. Example: in a message containing "FK_A_B", pos lands on F and
                        // pos2 on the closing quote, giving FK_A_B. If either marker is missing,
                        // only the generic sentence remains.
                        int pos = ErrorString.IndexOf("FK_");
                        if (pos != -1)
                        {
                            int pos2 = ErrorString.IndexOf("\"", pos);
                            if (pos2 != -1)
                            {
                                string RelasionName = ErrorString.Substring(pos, (pos2 - pos));
                                try
                                {
                                    using (DataTable RelationTable = new DataTable())
                                    {
                                        // Looks up that foreign key in sys.foreign_keys joined to
                                        // sys.foreign_key_columns, getting the referencing and
                                        // referenced tables and columns. CheckRelations uses only
                                        // the referencing table name.
                                        SqlDataAdapter RelationTableAdapter = new SqlDataAdapter(
                                            "SELECT f.name AS ForeignKey, " +
                                            "OBJECT_NAME(f.parent_object_id) AS TableName, " +
                                            "COL_NAME(fc.parent_object_id, fc.parent_column_id) AS ColumnName, " +
                                            "OBJECT_NAME (f.referenced_object_id) AS ReferenceTableName, " +
                                            "COL_NAME(fc.referenced_object_id, fc.referenced_column_id) AS ReferenceColumnName " +
                                            "FROM  sys.foreign_keys AS f INNER JOIN sys.foreign_key_columns AS fc ON f.OBJECT_ID = fc.constraint_object_id " +
                                            "WHERE f.name=@RelationName", DBConnection);
                                        RelationTableAdapter.SelectCommand.Parameters.AddWithValue("@RelationName", RelasionName.Trim());
                                        RelationTableAdapter.SelectCommand.CommandTimeout = CommandTimeout;
                                        RelationTableAdapter.SelectCommand.Transaction = tr;
                                        RelationTableAdapter.Fill(RelationTable);
                                        ReturnString += CheckRelations(RelationTable);
                                        ReturnString += "\r\n\r\n";
                                    }
                                }
                                catch
                                {
                                    // If the lookup fails, the generic sentence is returned with a
                                    // line break.
                                    ReturnString += "\r\n";
                                    return ReturnString;
                                }
                            }
                        }

                        break;
                    }
                case 2601: // duplicate
                    {
                        ReturnString = "<T>A duplicate value cannot be inserted.</T>";
                        int pos = ErrorString.IndexOf("index '");
                        if (pos != -1)
                        {
                            pos = pos + 7;
                            int pos2 = ErrorString.IndexOf("'", pos);
                            if (pos2 != -1)
                            {
                                string IndexName = ErrorString.Substring(pos, (pos2 - pos));
                                try
                                {
                                    using (DataTable IndexTable = new DataTable())
                                    {
                                        // Joins sys.tables, sys.indexes, sys.index_columns and
                                        // sys.columns to list the columns of the named
                                        // non-primary-key index on the failing table, one row per
                                        // column.
                                        SqlDataAdapter IndexTableAdapter = new SqlDataAdapter("SELECT sys.tables.object_id, " +
                                        "sys.tables.name as table_name, " +
                                        "sys.columns.name as column_name, " +
                                        "sys.indexes.name as index_name," +
                                        "sys.indexes.is_unique, " +
                                        "sys.indexes.is_primary_key,sys.index_columns.is_descending_key " +
                                        " " +
                                        "FROM sys.tables, " +
                                        "sys.indexes, " +
                                        "sys.index_columns, " +
                                        "sys.columns " +
                                        "WHERE " +
                                        "(sys.tables.object_id = sys.indexes.object_id AND " +
                                        "sys.tables.object_id = sys.index_columns.object_id AND " +
                                        "sys.tables.object_id = sys.columns.object_id AND " +
                                        "sys.indexes.index_id = sys.index_columns.index_id AND " +
                                        "sys.index_columns.column_id = sys.columns.column_id) AND " +
                                        "sys.indexes.is_primary_key='false' AND " +
                                        "sys.tables.name = @TableName AND " +
                                        "sys.indexes.name=@IndexName "
                                        , DBConnection);
                                        IndexTableAdapter.SelectCommand.Parameters.AddWithValue("@TableName", Tablename.Trim());
                                        IndexTableAdapter.SelectCommand.Parameters.AddWithValue("@IndexName", IndexName);
                                        IndexTableAdapter.SelectCommand.CommandTimeout = CommandTimeout;
                                        IndexTableAdapter.SelectCommand.Transaction = tr;
                                        IndexTableAdapter.Fill(IndexTable);
                                        for (int a = 0; a < IndexTable.Rows.Count; a++)
                                        {
                                            // With a source table, each column is shown together
                                            // with its value from the first row of that table.
                                            // Without one, only the column names are listed.
                                            if (SourcrDatatable != null)
                                            {
                                                ReturnString = ReturnString + "\r\n[<T>" + IndexTable.Rows[a]["column_name"] +
                                                               "</T>] = [" + SourcrDatatable.Rows[0][IndexTable.Rows[a]["column_name"].ToString()] + "]";
                                            }
                                            else
                                            {
                                                ReturnString = ReturnString + "\r\n[<T>" + IndexTable.Rows[a]["column_name"] +
                                                               "</T>]";
                                            }
                                        }
                                        ReturnString += "\r\n\r\n";
                                    }
                                }
                                catch (SqlException e1)
                                {
                                    // Only SqlException is caught here. It returns the partial
                                    // text plus the exception message.
                                    string ErrS = ReturnString + "\r\n" + e1.Message;
                                    return ErrS;
                                }
                            }
                        }

                        break;
                    }
            }
            return ReturnString;
        }

        /// <summary>
        /// Produces one line per foreign-key row naming the referencing table, so a key spanning
        /// two columns names the same table twice. An empty lookup result yields an empty string.
        /// </summary>
        private string CheckRelations(DataTable FKDatatable)
        {
            string RelationString = "";
            foreach (DataRow RelationRows in FKDatatable.Rows)
            {
                RelationString += "\r\n<T>Related table</T> [<T>" + RelationRows["TableName"] + "</T>].";
            }
            return RelationString;
        }
        #endregion

     }
}
