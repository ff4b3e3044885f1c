/*
 * Saves one main record and its child rows to a local SqlCe database inside one transaction, and
 * builds readable error text when the engine rejects a change. DataStruct and WorkingDataTable are
 * parallel arrays: index 0 is the main table and its ID field links every other table to it.
 * SaveOneToManyDataToDatabase inserts the main row when needed, then either deletes the record or
 * reloads each table from the database and merges the working rows into it. After that it pushes
 * the changes back through data adapters and checks view permissions along the way. Failures land
 * in ErrorNumber, ErrorDescription and ErrorCommand, with CeAnalizwError adding details about the
 * failing table.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;

namespace GalmeBex
{
    public partial class DORVOTRO_Tools
    {
        /// <summary>
        /// UpdateAction 0 inserts a new main record first and then saves it like an update, 2
        /// deletes, and any other value, such as 1, updates the record named by MainID_Value. A
        /// freshly inserted ID is written back through the ref parameter. ParentID_Or_MinusOne
        /// other than -1 makes the new main row a child of that parent. Returns false on any
        /// failure, with the Error properties set. A transaction is opened here only when oCeTrans
        /// is null, and only then is it committed or rolled back.
        /// </summary>
        public bool SaveOneToManyDataToDatabase(int UpdateAction, ref int MainID_Value, int ParentID_Or_MinusOne,
            string DefaultFieldName, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans,
            int CommandTimeout, SaveDataToDatabasestruct[] DataStruct, DataTable[] WorkingDataTable, bool pMakeLog,
            int OA_UsersID, string ActionSource)
        {
            var result = true;
            // Index of the table whose adapter update is running; the error handlers use it to
            // pick the table name and rows for CeAnalizwError. Until the update loops start it
            // stays 0, so earlier errors are reported against the main table.
            var currentIndex = 0;
            cleareErrorProps();
            var makeLog = pMakeLog;
            // The administrate-tools source with user 0 turns logging off and skips the HASP
            // check. Otherwise, unless EvaluationCopy or HASP_Tools.HaspExists is set, HASP_Check
            // must pass. If it fails, its error is copied and the method returns before any
            // transaction is opened.
            if (ActionSource == "DORVOTRO_Administrate_Tools" && OA_UsersID == 0)
                makeLog = false;
            else if (!EvaluationCopy && !HASP_Tools.HaspExists && !HASP_Tools.HASP_Check())
            {
                ErrorDescription = HASP_Tools.ErrorDescription;
                ErrorCommand = HASP_Tools.ErrorCommand;
                ErrorNumber = HASP_Tools.ErrorNumber;
                return false;
            }

            // Working arrays, one slot per DataStruct entry. dbTables receive the current database
            // contents; adapters and command builders are created only for tables that are
            // updated.
            var tableCount = DataStruct.Length;
            var adapters = new SqlCeDataAdapter[tableCount];
            var commandBuilders = new SqlCeCommandBuilder[tableCount];
            var dbTables = new DataTable[tableCount];
            for (var i = 0; i < tableCount; ++i)
                dbTables[i] = new DataTable();
            // A caller-supplied transaction is used as is and never committed or rolled back here;
            // every commit and rollback below is guarded by oCeTrans == null.
            SqlCeTransaction transaction;
            if (oCeTrans != null)
                transaction = oCeTrans;
            else
                transaction = DBCeConnection.BeginTransaction(IsolationLevel.ReadCommitted);
            // An insert first creates the main row to obtain its ID; the update path further down
            // then saves the child tables and the main row's columns against that ID.
            if (UpdateAction == 0)
            {
                // With a parent ID, the new row is created by InsertChildIntoDB, and the column
                // list and working values are not used.
                if (ParentID_Or_MinusOne != -1)
                {
                    MainID_Value = InsertChildIntoDB(DataStruct[0].TableName, DataStruct[0].ID_FieldName,
                        ParentID_Or_MinusOne, DBCeConnection, CommandTimeout, transaction, "", "");
                }
                else
                {
                    // An empty DefaultFieldName means the column list is read from the table's
                    // defaults; either way it is a comma-separated list of names.
                    var fieldNames = DefaultFieldName == ""
                        ? GetTableDefaultColumns(DataStruct[0].TableName, DBCeConnection, transaction)
                        : DefaultFieldName;
                    var columnNames = fieldNames.Split(',');
                    if (WorkingDataTable[0].Rows.Count != 0)
                    {
                        string values = "";
                        string usedFields = "";
                        // Any column whose value cannot be formatted is left out of both lists, so
                        // names and values stay aligned. Example: fields "A,B,C" where B throws
                        // give usedFields "A,C,", trimmed below to "A,C", and two matching values.
                        for (var i = 0; i < columnNames.Length; ++i)
                        {
                            try
                            {
                                values = values + GetFieldValueByColumnType(WorkingDataTable[0], columnNames[i]) + ",";
                                usedFields = usedFields + columnNames[i] + ",";
                            }
                            catch
                            {
                            }
                        }

                        // Trims the trailing comma. If no column succeeded, values stays empty and
                        // the full field list is passed instead.
                        values = values == "" ? "" : values.Substring(0, values.Length - 1);
                        usedFields = usedFields == "" ? fieldNames : usedFields.Substring(0, usedFields.Length - 1);
                        MainID_Value = InsertIntoDB(DataStruct[0].TableName, DataStruct[0].ID_FieldName,
                            usedFields, values, DBCeConnection, transaction, CommandTimeout);
                    }
                    else
                    {
                        MainID_Value = InsertIntoDB(DataStruct[0].TableName, DataStruct[0].ID_FieldName,
                            fieldNames, "", DBCeConnection, transaction, CommandTimeout);
                    }
                }

                // A non-positive ID means the insert gave no usable key; a transaction opened here
                // is rolled back. An ErrorDescription already set by the insert helper is kept and
                // not overwritten.
                if (MainID_Value <= 0)
                {
                    if (oCeTrans == null)
                        transaction.Rollback();
                    if (ErrorDescription == "")
                    {
                        ErrorDescription = "Can not receive ID value!\r\n<T>Table name</T>" +
                                           DataStruct[0].TableName + ", <T>ID Field name</T>" +
                                           DataStruct[0].ID_FieldName + "\r\n" + ErrorDescription;
                        ErrorNumber = 51109;
                    }

                    return false;
                }

                // Putting the new ID into the first working row keeps it in line with the database
                // row when both tables are merged later.
                if (WorkingDataTable[0].Rows.Count > 0)
                    WorkingDataTable[0].Rows[0][DataStruct[0].ID_FieldName] = MainID_Value;
                LogInsert(makeLog, OA_UsersID, ActionSource, DataStruct[0].TableName, MainID_Value, DBCeConnection,
                    oCeTrans, null, null, CommandTimeout);
            }

            // All reading and writing below runs under one try; the two catch blocks at the end
            // roll back an owned transaction and turn the exception into error properties.
            try
            {
                if (UpdateAction == 2)
                {
                    var logDataSet = new DataSet();
                    try
                    {
                        // With a known ID field and a non-zero ID, the delete runs as direct
                        // DELETE statements. Otherwise the same adapter path as updates is used,
                        // after the tables are merged.
                        if (DataStruct[0].ID_FieldName != "" && MainID_Value != 0)
                        {
                            // Every updatable table must pass its view permission check before
                            // anything is deleted; one failure aborts the whole delete.
                            for (var i = 0; i < DataStruct.Length; ++i)
                            {
                                if (!DataStruct[i].TableIsNotForUpdate &&
                                    !CheckViewPermission(MainID_Value, i, DBCeConnection, oCeTrans, CommandTimeout,
                                        DataStruct, WorkingDataTable))
                                {
                                    if (oCeTrans == null)
                                        transaction.Rollback();
                                    return false;
                                }
                            }

                            // OnlyCheckPermissions on the main entry turns the call into a dry
                            // run: permissions are checked, and an owned transaction is rolled
                            // back instead of committed.
                            if (!DataStruct[0].OnlyCheckPermissions)
                            {
                                if (makeLog)
                                {
                                    // The log snapshot is taken from the working tables, in
                                    // reverse order, before the rows are deleted. Tables that are
                                    // not updated are included only when SaveRecordLog is set.
                                    for (var i = DataStruct.Length - 1; i >= 0; --i)
                                    {
                                        if (!DataStruct[i].TableIsNotForUpdate || DataStruct[i].SaveRecordLog)
                                            logDataSet.Tables.Add(WorkingDataTable[i].Copy());
                                    }

                                    LogDelete(makeLog, OA_UsersID, ActionSource, DataStruct[0].TableName, MainID_Value,
                                        logDataSet.GetXml(), DBCeConnection, transaction, null, null, CommandTimeout);
                                }

                                // Deletes run from the last table to the first, so child rows go
                                // before the main row they reference.
                                for (var i = DataStruct.Length - 1; i >= 0; --i)
                                {
                                    if (!DataStruct[i].TableIsNotForUpdate)
                                    {
                                        var cmdText = "";
                                        // Each child table is filtered by the main table's ID
                                        // field, so every child table must carry that column.
                                        // Without a table name, the configured SQL_SELECT_String
                                        // is run as the delete statement.
                                        if (GetStringValue(DataStruct[i].TableName) != "")
                                        {
                                            cmdText = "DELETE [" + DataStruct[i].TableName + "] WHERE [" +
                                                      DataStruct[0].ID_FieldName + "]=" + MainID_Value;
                                        }
                                        else if (GetStringValue(DataStruct[i].TableName) == "" &&
                                                 GetStringValue(DataStruct[i].SQL_SELECT_String) != "")
                                        {
                                            cmdText = DataStruct[i].SQL_SELECT_String;
                                        }

                                        try
                                        {
                                            var ceCommand = new SqlCeCommand(cmdText, DBCeConnection);
                                            try
                                            {
                                                ceCommand.Transaction = transaction;
                                                ceCommand.ExecuteNonQuery();
                                            }
                                            finally
                                            {
                                                ceCommand?.Dispose();
                                            }
                                        }
                                        catch (SqlCeException ceException)
                                        {
                                            // The failing statement text goes to ErrorCommand, and
                                            // one message per engine error is built, each with
                                            // analysis text, the native code and the engine's
                                            // message.
                                            if (oCeTrans == null)
                                                transaction.Rollback();
                                            ErrorCommand = cmdText;
                                            ErrorDescription = "";
                                            foreach (SqlCeError ceError in ceException.Errors)
                                            {
                                                ErrorDescription = ErrorDescription +
                                                                   CeAnalizwError(ceError.NativeError,
                                                                       ceError.ErrorParameters,
                                                                       DataStruct[currentIndex].TableName,
                                                                       dbTables[currentIndex], DBCeConnection,
                                                                       transaction, CommandTimeout) +
                                                                   "[" + ceError.NativeError + "] " + ceError.Message;
                                                ErrorNumber = 51109;
                                            }

                                            ErrorCommand = cmdText;
                                            return false;
                                        }
                                        catch (Exception ex)
                                        {
                                            if (oCeTrans == null)
                                                transaction.Rollback();
                                            ErrorNumber = 51109;
                                            ErrorDescription = ex.Message;
                                            ErrorCommand = cmdText;
                                            return false;
                                        }
                                    }
                                }

                                // Commit happens only after every table's delete succeeded; the
                                // early returns above leave nothing committed.
                                if (oCeTrans == null)
                                    transaction.Commit();
                            }
                            else if (oCeTrans == null)
                                transaction.Rollback();

                            // The delete path returns here and never reaches the adapter updates
                            // or the shared cleanup at the end.
                            for (var i = 0; i < DataStruct.Length; ++i)
                                dbTables[i].Dispose();
                            return true;
                        }

                        // Fallback delete path: each updatable table is loaded from the database
                        // in reverse order, and its working copy goes into the log snapshot.
                        for (var i = DataStruct.Length - 1; i >= 0; --i)
                        {
                            if (!DataStruct[i].TableIsNotForUpdate)
                            {
                                var selectString = "";
                                if (GetStringValue(DataStruct[i].TableName) != "")
                                    selectString = ConstructSelectString(DataStruct[i].TableName,
                                        DataStruct[0].ID_FieldName, MainID_Value, DBCeConnection, CommandTimeout,
                                        oCeTrans);
                                else if (GetStringValue(DataStruct[i].TableName) == "" &&
                                         GetStringValue(DataStruct[i].SQL_SELECT_String) != "")
                                    selectString = DataStruct[i].SQL_SELECT_String;
                                // The command builder turns the filled select into insert, update
                                // and delete commands for this adapter. Those commands need a
                                // select over a single table with a key, which
                                // ConstructSelectString or the configured SQL supplies.
                                adapters[i] = new SqlCeDataAdapter(selectString, DBCeConnection);
                                adapters[i].SelectCommand.Transaction = transaction;
                                adapters[i].Fill(dbTables[i]);
                                commandBuilders[i] = new SqlCeCommandBuilder(adapters[i]);
                                logDataSet.Tables.Add(WorkingDataTable[i].Copy());
                            }
                            else if (DataStruct[i].SaveRecordLog)
                                logDataSet.Tables.Add(WorkingDataTable[i].Copy());
                        }

                        // Subscribers see the loaded database tables before anything is written;
                        // setting Cancel aborts the save and rolls back an owned transaction.
                        if (BeforeUpdateDataBase != null)
                        {
                            var args = new BeforeUpdateDataBaseArgs(false, UpdateAction, dbTables);
                            OnBeforeUpdateDataBase(args);
                            if (args.Cancel)
                            {
                                if (oCeTrans == null)
                                    transaction.Rollback();
                                return false;
                            }
                        }

                        if (makeLog)
                        {
                            LogDelete(makeLog, OA_UsersID, ActionSource, DataStruct[0].TableName, MainID_Value,
                                logDataSet.GetXml(), DBCeConnection, transaction, null, null, CommandTimeout);
                        }

                        // SynchronizeTwoDataTable merges each working table into its database
                        // copy, according to UpdateAction, so that the adapters have row changes
                        // to apply.
                        for (var i = 0; i < DataStruct.Length; ++i)
                        {
                            if (!DataStruct[i].TableIsNotForUpdate)
                            {
                                SynchronizeTwoDataTable(UpdateAction, WorkingDataTable[i],
                                    dbTables[i], DataStruct[i].ID_FieldName);
                            }
                        }
                    }
                    finally
                    {
                        logDataSet?.Dispose();
                    }
                }
                else
                {
                    // Before loading, each updatable child table gets the main record's ID in its
                    // link column, which for an insert is the ID just created. The loop starts at
                    // 1 because the main table was given its ID above.
                    for (var i = 1; i < DataStruct.Length; ++i)
                    {
                        if (!DataStruct[i].TableIsNotForUpdate)
                            SetRelatedIDValues(WorkingDataTable[i], DataStruct[0].ID_FieldName, MainID_Value);
                    }

                    var logDataSet = new DataSet();
                    try
                    {
                        // Tables are loaded from first to last. For an update, the loaded database
                        // rows themselves become the log snapshot, so the log shows the values
                        // before the change.
                        for (var i = 0; i < DataStruct.Length; ++i)
                        {
                            if (!DataStruct[i].TableIsNotForUpdate)
                            {
                                var selectString = "";
                                if (GetStringValue(DataStruct[i].TableName) != "")
                                    selectString = ConstructSelectString(DataStruct[i].TableName,
                                        DataStruct[0].ID_FieldName, MainID_Value, DBCeConnection, CommandTimeout,
                                        oCeTrans);
                                else if (GetStringValue(DataStruct[i].TableName) == "" &&
                                         GetStringValue(DataStruct[i].SQL_SELECT_String) != "")
                                    selectString = DataStruct[i].SQL_SELECT_String;
                                adapters[i] = new SqlCeDataAdapter(selectString, DBCeConnection);
                                adapters[i].SelectCommand.Transaction = transaction;
                                adapters[i].Fill(dbTables[i]);
                                commandBuilders[i] = new SqlCeCommandBuilder(adapters[i]);
                                // Update action 1 needs the main record to exist; an empty result
                                // for table 0 fails with 51146 and the ID in the description.
                                if (i == 0 && UpdateAction == 1 && dbTables[i].Rows.Count == 0)
                                {
                                    ErrorDescription = "<T>Record ID</T> [" + MainID_Value + "]";
                                    ErrorNumber = 51146;
                                    if (oCeTrans == null)
                                        transaction.Rollback();
                                    return false;
                                }

                                // Insert actions skip the update log, since the insert was already
                                // logged when the main row was created.
                                if (makeLog && UpdateAction != 0)
                                    logDataSet.Tables.Add(dbTables[i]);
                            }
                            else if (DataStruct[i].SaveRecordLog)
                            {
                                if (makeLog && UpdateAction != 0)
                                    logDataSet.Tables.Add(dbTables[i]);
                            }
                        }

                        if (BeforeUpdateDataBase != null)
                        {
                            var args = new BeforeUpdateDataBaseArgs(false, UpdateAction, dbTables);
                            OnBeforeUpdateDataBase(args);
                            if (args.Cancel)
                            {
                                if (oCeTrans == null)
                                    transaction.Rollback();
                                return false;
                            }
                        }

                        // One update log entry covers all tables, serialized from the snapshot as
                        // XML.
                        if (makeLog && UpdateAction != 0)
                        {
                            LogUpdate(makeLog, OA_UsersID, ActionSource, DataStruct[0].TableName, MainID_Value,
                                logDataSet.GetXml(), DBCeConnection, transaction, null, null, CommandTimeout);
                        }

                        for (var i = 0; i < DataStruct.Length; ++i)
                        {
                            if (!DataStruct[i].TableIsNotForUpdate)
                            {
                                SynchronizeTwoDataTable(UpdateAction, WorkingDataTable[i], dbTables[i],
                                    DataStruct[i].ID_FieldName);
                            }
                        }
                    }
                    finally
                    {
                        logDataSet?.Dispose();
                    }
                }

                // Deletes are applied last table first, and updates or inserts first table first,
                // so that the main row and child rows are written in an order their links allow.
                if (UpdateAction == 2)
                {
                    // Errors here are not caught locally; they go to the outer handlers, which use
                    // currentIndex to report the failing table.
                    for (var i = DataStruct.Length - 1; i >= 0; --i)
                    {
                        currentIndex = i;
                        if (!DataStruct[i].TableIsNotForUpdate)
                            adapters[i].Update(dbTables[i]);
                    }
                }
                else
                {
                    // After each table is written, its permission check runs, so a failure stops
                    // the save before any later table is written.
                    for (var i = 0; i < DataStruct.Length; ++i)
                    {
                        currentIndex = i;
                        if (!DataStruct[i].TableIsNotForUpdate)
                        {
                            try
                            {
                                adapters[i].Update(dbTables[i]);
                            }
                            catch (SqlCeException ceException)
                            {
                                if (oCeTrans == null)
                                    transaction.Rollback();
                                ErrorDescription = "";
                                foreach (SqlCeError ceError in ceException.Errors)
                                {
                                    ErrorDescription = ErrorDescription +
                                                       CeAnalizwError(ceError.NativeError, ceError.ErrorParameters,
                                                           DataStruct[currentIndex].TableName, dbTables[currentIndex],
                                                           DBCeConnection, transaction, CommandTimeout) +
                                                       "[" + ceError.NativeError + "] " + ceError.Message;
                                    ErrorNumber = 51109;
                                }

                                // A failed update clears and disposes every loaded table itself,
                                // because this return skips the cleanup at the end of the method.
                                for (var j = 0; j < DataStruct.Length; ++j)
                                {
                                    dbTables[j].Clear();
                                    dbTables[j].Dispose();
                                }

                                return false;
                            }
                            catch (Exception ex)
                            {
                                if (oCeTrans == null)
                                    transaction.Rollback();
                                ErrorDescription = ex.Message;
                                ErrorNumber = 51109;
                                for (var j = 0; j < DataStruct.Length; ++j)
                                {
                                    dbTables[j].Clear();
                                    dbTables[j].Dispose();
                                }

                                return false;
                            }

                            // The view permission is checked after this table's rows are written,
                            // inside the same transaction, so the count query sees the new values.
                            // A false result rolls back a transaction this method opened.
                            if (!CheckViewPermission(MainID_Value, i, DBCeConnection, transaction, CommandTimeout,
                                DataStruct, WorkingDataTable))
                            {
                                if (oCeTrans == null)
                                    transaction.Rollback();
                                return false;
                            }
                        }
                    }
                }

                // Reached only when every table was written and passed its check, so an owned
                // transaction is committed once for the whole record.
                if (oCeTrans == null)
                    transaction.Commit();
            }
            catch (SqlCeException ceException)
            {
                if (oCeTrans == null)
                    transaction.Rollback();
                ErrorDescription = "";
                // Each engine error adds its own block to ErrorDescription, so several errors from
                // one exception are all reported.
                foreach (SqlCeError ceError in ceException.Errors)
                {
                    ErrorDescription = ErrorDescription +
                                       CeAnalizwError(ceError.NativeError, ceError.ErrorParameters,
                                           DataStruct[currentIndex].TableName, dbTables[currentIndex],
                                           DBCeConnection, transaction, CommandTimeout) +
                                       "[" + ceError.NativeError + "] " + ceError.Message;
                    ErrorNumber = 51109;
                }

                result = false;
            }
            catch (Exception ex)
            {
                if (oCeTrans == null)
                    transaction.Rollback();
                ErrorNumber = 51109;
                ErrorDescription = ex.Message;
                result = false;
            }

            // Cleanup for the paths that reach the end, whether they succeeded or failed; the
            // early returns above skip it, except where they dispose the tables themselves.
            for (var i = 0; i < DataStruct.Length; ++i)
            {
                dbTables[i].Clear();
                dbTables[i].Dispose();
            }

            return result;
        }

        /// <summary>
        /// Allows the change when the number of rows the permission view shows for this record
        /// equals the number of rows in the working table. A missing view name, filter or view
        /// declaration counts as allowed. On a mismatch it sets error 51018 and returns false.
        /// </summary>
        private bool CheckViewPermission(int ID_Value, int WorkingDataTableIndex, SqlCeConnection DBCeConnection,
            SqlCeTransaction oCeTrans, int CommandTimeout,
            SaveDataToDatabasestruct[] DataStruct, DataTable[] WorkingDataTable)
        {
            if (GetStringValue(DataStruct[WorkingDataTableIndex].ViewForPermission) == "" ||
                GetStringValue(DataStruct[WorkingDataTableIndex].PermissionWHERE_String) == "")
                return true;
            // The view's SQL text is read from OA_Views, which is queried by name with its single
            // quotes doubled.
            var viewDeclaration = GetValue(
                "SELECT [ViewDeclaration] FROM [OA_Views] WHERE [ViewName]=N'" +
                DataStruct[WorkingDataTableIndex].ViewForPermission.Replace("'", "''") + "'", DBCeConnection,
                CommandTimeout, oCeTrans);
            if (viewDeclaration == "")
                return true;
            // The stored declaration is counted as a subquery aliased by the view name. The filter
            // is placed right after the alias and followed by AND, so it has to include its own
            // WHERE keyword. Example: a filter "WHERE Active=1", ID field "DocID" and ID 7 add
            // "WHERE Active=1 AND DocID = 7".
            var count = GetValue("SELECT COUNT(*) FROM (" + viewDeclaration + ") AS " +
                                 DataStruct[WorkingDataTableIndex].ViewForPermission + " " +
                                 DataStruct[WorkingDataTableIndex].PermissionWHERE_String + " AND " +
                                 DataStruct[0].ID_FieldName + " = " + ID_Value, DBCeConnection, CommandTimeout,
                oCeTrans);
            // Example: 3 working rows and a count of 3 pass; a count of 2 means one row is hidden
            // from this view, and the save is denied.
            if (GetIntValue(count) == WorkingDataTable[WorkingDataTableIndex].Rows.Count)
                return true;
            ConstructInsUpdDelCondition(DataStruct[WorkingDataTableIndex].ViewForPermission,
                DataStruct[WorkingDataTableIndex].PermissionWHERE_String);
            return false;
        }

        /// <summary>
        /// Same rule for a SqlClient connection, except that the view is queried by name on the
        /// server rather than through a stored declaration.
        /// </summary>
        private bool CheckViewPermission(int ID_Value, int WorkingDataTableIndex, SqlConnection DBCeConnection,
            SqlTransaction oCeTrans, int CommandTimeout,
            SaveDataToDatabasestruct[] DataStruct, DataTable[] WorkingDataTable)
        {
            if (GetStringValue(DataStruct[WorkingDataTableIndex].ViewForPermission) == "" ||
                GetStringValue(DataStruct[WorkingDataTableIndex].PermissionWHERE_String) == "")
                return true;
            string str;
            str = "SELECT COUNT(*) FROM [" + DataStruct[WorkingDataTableIndex].ViewForPermission + "] " +
                  DataStruct[WorkingDataTableIndex].PermissionWHERE_String + " AND " +
                  DataStruct[0].ID_FieldName + " = " + ID_Value;
            var count = GetValue(str, DBCeConnection, CommandTimeout, oCeTrans);
            if (GetIntValue(count) == WorkingDataTable[WorkingDataTableIndex].Rows.Count)
                return true;
            ConstructInsUpdDelCondition(DataStruct[WorkingDataTableIndex].ViewForPermission,
                DataStruct[WorkingDataTableIndex].PermissionWHERE_String);
            return false;
        }

        /// <summary>
        /// Sets the denial error shared by both permission checks; it names the view and shows its
        /// filter text.
        /// </summary>
        private void ConstructInsUpdDelCondition(string ViewName, string FilterCondition)
        {
            ErrorDescription = "<T>Action denied for view</T> [" + ViewName + "]\n<T>Action condition:</T>" +
                               FilterCondition;
            ErrorNumber = 51018;
        }

        /// <summary>
        /// Builds extra text for an engine error from the database schema and the rows that were
        /// being saved. Three native codes get a lookup; any other code returns an empty string, so
        /// the caller shows only the code and message. If a lookup fails, the heading and a line
        /// break are still returned.
        /// </summary>
        private string CeAnalizwError(int NativeError, string[] ErrorParameters, string Tablename,
            DataTable SourcrDatatable, SqlCeConnection DBCeConnection,
            SqlCeTransaction tr, int CommandTimeout)
        {
            var str = "";
            switch (NativeError)
            {
                // ErrorParameters[0] and [1] are read as the table and index names. Each column of
                // that non-primary index is listed with the value from the first row of the source
                // table, and only the first row is shown.
                case 25016:
                    str = "<T>A duplicate value cannot be inserted.</T>";
                    try
                    {
                        var table = new DataTable();
                        try
                        {
                            var selectCommandText =
                                "SELECT * FROM INFORMATION_SCHEMA.INDEXES  WHERE PRIMARY_KEY = 'FALSE' AND TABLE_NAME = @TableName AND INDEX_NAME=@IndexName  ORDER BY INDEX_NAME,ORDINAL_POSITION ";
                            var ceDataAdapter = new SqlCeDataAdapter(selectCommandText, DBCeConnection);
                            ceDataAdapter.SelectCommand.Transaction = tr;
                            ceDataAdapter.SelectCommand.Parameters.AddWithValue("@TableName",
                                ErrorParameters[0].Trim());
                            ceDataAdapter.SelectCommand.Parameters.AddWithValue("@IndexName",
                                ErrorParameters[1].Trim());
                            ceDataAdapter.Fill(table);
                            // A missing column or an empty source table throws here; the catch
                            // below then returns just the heading.
                            for (var index = 0; index < table.Rows.Count; ++index)
                                str = str + "\r\n[<T>" + table.Rows[index]["COLUMN_NAME"] + "</T>] = [" +
                                      SourcrDatatable.Rows[0][table.Rows[index]["COLUMN_NAME"].ToString()] + "]";
                            str += "\r\n\r\n";
                        }
                        finally
                        {
                            table?.Dispose();
                        }
                    }
                    catch
                    {
                        return str + "\r\n";
                    }

                    break;
                // ErrorParameters[0] is read as the constraint name. The join adds the table on
                // each side of the relation, and CECheckRelations lists the referencing tables.
                case 25025:
                    str = "<T>Exist relation to another table.</T>";
                    try
                    {
                        var table = new DataTable();
                        try
                        {
                            var ceDataAdapter = new SqlCeDataAdapter(
                                "SELECT C.CONSTRAINT_NAME ,PK.TABLE_NAME AS PK_TABLE_NAME , PK.COLUMN_NAME AS PK_COLUMN_NAME , FK.TABLE_NAME AS FK_TABLE_NAME , FK.COLUMN_NAME AS FK_COLUMN_NAME  FROM  Information_Schema.REFERENTIAL_CONSTRAINTS C  JOIN Information_Schema.KEY_COLUMN_USAGE PK  ON PK.CONSTRAINT_NAME = C.UNIQUE_CONSTRAINT_NAME  JOIN Information_Schema.KEY_COLUMN_USAGE FK  ON FK.CONSTRAINT_NAME = C.CONSTRAINT_NAME WHERE C.CONSTRAINT_NAME = @ConstraintName",
                                DBCeConnection);
                            ceDataAdapter.SelectCommand.Transaction = tr;
                            ceDataAdapter.SelectCommand.Parameters.AddWithValue("@ConstraintName",
                                ErrorParameters[0].Trim());
                            ceDataAdapter.Fill(table);
                            str += CECheckRelations(table);
                            str += "\r\n\r\n";
                        }
                        finally
                        {
                            table?.Dispose();
                        }
                    }
                    catch
                    {
                        return str + "\r\n";
                    }

                    break;
                default:
                    // For this code, every text, nchar and nvarchar column of the failing table is
                    // checked against its maximum length, and each value that is too long is
                    // reported.
                    if (NativeError == 25920)
                    {
                        str = "<T>Error in field value assigning.</T>";
                        try
                        {
                            var table = new DataTable();
                            try
                            {
                                var ceDataAdapter = new SqlCeDataAdapter(
                                    "SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @TableName",
                                    DBCeConnection);
                                ceDataAdapter.SelectCommand.Transaction = tr;
                                ceDataAdapter.SelectCommand.Parameters.AddWithValue("@TableName", Tablename.Trim());
                                ceDataAdapter.Fill(table);
                                foreach (DataRow row in table.Rows)
                                {
                                    // Other column types are not checked; a null source table
                                    // yields just the heading and a line break.
                                    switch (row["DATA_TYPE"].ToString())
                                    {
                                        case "text":
                                        case "nchar":
                                        case "nvarchar":
                                            if (SourcrDatatable != null)
                                                str += CECheckFieldLength(SourcrDatatable, row["COLUMN_NAME"].ToString(),
                                                    int.Parse(
                                                        row["CHARACTER_MAXIMUM_LENGTH"].ToString()));
                                            break;
                                    }
                                }
                            }
                            finally
                            {
                                table?.Dispose();
                            }
                        }
                        catch
                        {
                            return str;
                        }

                        str += "\r\n";
                    }

                    break;
            }

            return str;
        }

        /// <summary>
        /// Returns one block for each row whose value is longer than FieldMaxlength, compared by
        /// string length. Example: a limit of 10 and a 12-character value report maximum 10 and
        /// actual 12. An empty string means no row is over the limit.
        /// </summary>
        private string CECheckFieldLength(DataTable SourcrDatatable, string fieldName, int FieldMaxlength)
        {
            var str1 = "";
            foreach (DataRow dataRow in SourcrDatatable.Rows)
            {
                if (dataRow[fieldName].ToString().Length > FieldMaxlength)
                {
                    str1 = str1 + "\r\n<T>Field</T> [<T>" + fieldName + "</T>]\r\n<T>Maximum length</T>[" +
                           FieldMaxlength + "]\r\n<T>Actual length</T>[" +
                           dataRow[fieldName].ToString().Length + "]\r\n<T>Value</T> [" +
                           dataRow[fieldName] +
                           "]\r\n<T>Decrease count of symbols in value or increase length of filed in database.</T>";
                }
            }

            return str1;
        }

        /// <summary>
        /// Lists the FK_TABLE_NAME of each constraint row, one line per row; duplicates are not
        /// removed.
        /// </summary>
        private string CECheckRelations(DataTable FKDatatable)
        {
            var str1 = "";
            foreach (DataRow dataRow in FKDatatable.Rows)
            {
                str1 = str1 + "\r\n<T>Related table</T> [<T>" + dataRow["FK_TABLE_NAME"] + "</T>]";
            }

            return str1;
        }

        /// <summary>
        /// Dispatches to the SqlCe or the SqlClient overload, depending on which connection is
        /// open.
        /// </summary>
        public bool SaveDataToDatabase(SaveDataToDatabasestruct[] DataStruct, DataTable[] WorkingDataTable,
            SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, SqlConnection DBConnection,
            SqlTransaction oTrans, int CommandTimeout, bool pMakeLog, int OA_UsersID, string ActionSource)
        {
            // An open SqlCe connection wins, even if an open SqlClient connection is passed as
            // well.
            if (DBCeConnection != null && DBCeConnection.State == ConnectionState.Open)
            {
                return SaveDataToDatabase(DBCeConnection, oCeTrans, CommandTimeout, DataStruct, WorkingDataTable,
                    pMakeLog, OA_UsersID, ActionSource);
            }

            // With neither connection open, the result is false without touching the error
            // properties.
            return DBConnection != null && DBConnection.State == ConnectionState.Open &&
                   SaveDataToDatabase(DBConnection, oTrans, CommandTimeout, DataStruct, WorkingDataTable, pMakeLog,
                       OA_UsersID, ActionSource);
        }
    }
}
