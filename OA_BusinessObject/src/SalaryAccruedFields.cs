/*
 * Manages the records of OA_SalaryAccruedFields, where each record's Name is also the name of a
 * column in the OA_SalaryAccrueds table. The list methods read ViewOA_SalaryAccruedFields and add
 * a "Type" column, filled from the DATA_TYPE of the matching OA_SalaryAccrueds column. Get,
 * GetByID and AddNew load one row into DataTable_ and the public fields, and Update writes those
 * fields back and saves them in a transaction. Delete loads the record, then removes it and drops
 * its column, and rebuilds ViewOA_SalaryAccrueds from the remaining view fields, all in one
 * transaction. Update and RealDelete depend on state left by an earlier load: ActiveDatabase,
 * MySaveDataToDatabase, WorkingDataTable and DataTable_. Failures are logged with
 * ActiveDatabase.ErrorAdd and reported as false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using GalmeBex;

 namespace OA_BusinessObject
{
    /// <summary>
    /// ComVisible(true) exposes the public members of this class to COM clients as well as to .NET
    /// callers.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SalaryAccruedFields
    {
        /// <summary>
        /// Every failure branch reads ErrorNumber, ErrorDescription and ErrorCommand from this
        /// instance, so the call that failed must have been made through this same object.
        /// </summary>
        DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Set by each public entry method, so Update and RealDelete act on the database given to
        /// the most recent Get, AddNew, Delete or ListFillData call.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// Holds the table read by the last GetProperties or PrepareNewProperties call.
        /// SetProperties, Update and the permission checks all work on its row 0.
        /// </summary>
        DataTable DataTable_ = new DataTable();
        /// <summary>
        /// Its GetHashCode, which is the enum's underlying integer, is the action code passed to
        /// SetViewPermissionForStruct and SaveOneToManyDataToDatabase.
        /// </summary>
        public ActionTypeENUM UpdateAction;

        private DataTable DataTableForCheckProps = new DataTable();
        /// <summary>
        /// Can only be changed through Get, Delete or a save, and is read from outside through the
        /// ID property.
        /// </summary>
        private int _ID;
        private string _Name;
        public string Declaration;
        public bool RepeatableField;

        /// <summary>
        /// Single records are read and saved through TableName, while lists and permission checks
        /// go through ViewName.
        /// </summary>
        public string ViewName = "ViewOA_SalaryAccruedFields";
        public string TableName = "OA_SalaryAccruedFields";
        public string IDFieldName = "OA_SalaryAccruedFieldsID";

        public string Name
        {
            get { return _Name; }
            // Strips Environment.NewLine sequences, so on Windows "Bonus\r\nA" is stored as
            // "BonusA". Assigning null throws a NullReferenceException from Replace.
            set { _Name = value.Replace(Environment.NewLine, ""); }
        }

        /// <summary>
        /// Kept as fields so that ListRefresh can query again using the settings ListFillData
        /// built, without rebuilding them.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;

        /// <summary>
        /// Passed by ref to ReadDataFromDatabase and kept between refreshes. Only the adapter that
        /// matches the active engine is expected to be used.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter = null;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter = null;

        /// <summary>
        /// Wraps ListFillData with a new table. The boolean result is discarded, so callers see a
        /// failure only through the errors in ActiveDatabase and the returned table's contents.
        /// </summary>
        public DataTable GetDataTable
        (
            DataBase pActiveDataBase,
            int SELECT_TOP_RecordsCount = 0, 
            string Filter_String = "", 
            string SORT_String = ""
        )
        {
            DataTable List_DataTable = new DataTable();
            this.ListFillData(pActiveDataBase, ref List_DataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return List_DataTable;
        }

        /// <summary>
        /// Builds a one-element read description against the view and then runs ListRefresh. It
        /// must run before ListRefresh, which indexes MySaveDataToDatabaseForList[0].
        /// </summary>
        public bool ListFillData
        (
            DataBase pActiveDataBase, 
            ref DataTable ListDataTable, 
            int SELECT_TOP_RecordsCount = 0, 
            string Filter_String = "", 
            string SORT_String = ""
        )
        {
            this.ActiveDatabase = pActiveDataBase;

             MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
             WorkingDataTableForList = new DataTable[1];
             // The struct's TableName is the view, so the list comes from
             // ViewOA_SalaryAccruedFields and not from the base table.
             MySaveDataToDatabaseForList[0].TableName = ViewName;
             MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
             MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
             // ListRefresh always overwrites WHERE_String, so the filter takes effect only through
             // GetViewPermission.
             MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
             MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;


            return this.ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }

        /// <summary>
        /// Can be called again with a new filter or sort to query again without rebuilding the
        /// struct. It relies on ListFillData having set ActiveDatabase and the struct array.
        /// </summary>
        public bool ListRefresh
        (
            ref DataTable ListDataTable, 
            string Filter_String, 
            string SORT_String
        )
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            // "1=2" matches no row, so a user without read access gets an empty table that still
            // has the view's columns.
            if (!this.ActiveDatabase.IsTableReadable(this.TableName, this.ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // The WHERE text comes from ActiveDatabase.GetViewPermission, which receives the
                // view name and the caller's filter.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
            }

            // Both the Compact and the full SQL Server connections and transactions are passed, so
            // the same call serves either engine.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase
            (
                 -1, MySaveDataToDatabaseForList,
                WorkingDataTableForList,
                ActiveDatabase.DBCeConnection,
                ref DBCeSqlCeDataAdapter,
                ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection,
                ref DBSqlDataAdapter,
                ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout
            ))
            {
                ActiveDatabase.ErrorAdd
                (
                MyDORVOTRO_Tools.ErrorNumber,
                "Can not get data!",
                MyDORVOTRO_Tools.ErrorDescription,
                MyDORVOTRO_Tools.ErrorCommand,
                ErrorTypeENUM.ErrorType_Error,
                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                GetType().Name,
                "ListRefresh",
                "DORVOTRO_Accounting",
                Convert.ToInt32(0)
                );

                // After a failed read, the query runs again with "1=2" and no sort, so the caller
                // can still get the view's column layout without rows. The result of this second
                // read is not checked.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";

                MyDORVOTRO_Tools.ReadDataFromDatabase
                (
                     -1, MySaveDataToDatabaseForList,
                    WorkingDataTableForList,
                    ActiveDatabase.DBCeConnection,
                    ref DBCeSqlCeDataAdapter,
                    ActiveDatabase.oCeTrans,
                    ActiveDatabase.DBConnection,
                    ref DBSqlDataAdapter,
                    ActiveDatabase.oTrans,
                    ActiveDatabase.CommandTimeout
                );
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch (Exception ex)
                {

                }
                // Returns false even if the fallback read filled the table, so callers can tell
                // that the real query failed.
                return false;
            }

            ListDataTable = WorkingDataTableForList[0];

            // DataTable.Columns.Add throws a DuplicateNameException if the view already has a
            // column named "Type".
            ListDataTable.Columns.Add("Type", typeof(string));

            DatabaseTools MyDatabasTools = new DatabaseTools();

            // Reads the column metadata of OA_SalaryAccrueds. Each field's Name is looked up there
            // as a COLUMN_NAME to find its SQL type.
            DataTable TableDataColumnNames = MyDatabasTools.DBTableColumnNames("OA_SalaryAccrueds", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection);
            if (TableDataColumnNames != null)
            {
                int Index;
                foreach (DataRow row in ListDataTable.Rows)
                {
                    // FindInDataTable returns a row index or -1. For example, a row named "Bonus"
                    // that matches metadata row 3 gets that row's DATA_TYPE, such as "int". Rows
                    // with no matching column keep a null Type.
                    Index = MyDORVOTRO_Tools.FindInDataTable(TableDataColumnNames, "COLUMN_NAME", row["Name"].ToString(), 0);
                    if (Index != -1)
                    {
                        row["Type"] =   TableDataColumnNames.Rows[Index]["DATA_TYPE"].ToString();
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Brings one row of an already loaded list up to date with the view, keyed by
        /// this.IDFieldName. The ActiveDatabase and ViewName parameters hide the fields of the same
        /// names, so the object's own fields are left unchanged. The table needs the "Name" and
        /// "Type" columns that ListRefresh adds.
        /// </summary>
        public void ListSynchronizeOneRecord
        (
            DataBase ActiveDatabase,
            DataTable ListDataTable, 
            string ViewName, 
            string ID_FieldName,
            int ID_Values
        )
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(
                ListDataTable, 
                ViewName, 
                this.IDFieldName,
                ID_Values,
                ActiveDatabase.DBCeConnection, 
                ActiveDatabase.DBConnection,
                ActiveDatabase.oCeTrans,
                ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout
                    );

            DatabaseTools MyDatabasTools = new DatabaseTools();

            DataTable TableDataColumnNames = MyDatabasTools.DBTableColumnNames("OA_SalaryAccrueds", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection);
            if (TableDataColumnNames != null)
            {
                int Index;
                // Recomputes Type for every row in the list, not only for the synchronized one, in
                // the same way as ListRefresh.
                foreach (DataRow row in ListDataTable.Rows)
                {
                    Index = MyDORVOTRO_Tools.FindInDataTable(TableDataColumnNames, "COLUMN_NAME", row["Name"].ToString(), 0);
                    if (Index != -1)
                    {
                        row["Type"] = TableDataColumnNames.Rows[Index]["DATA_TYPE"].ToString();
                    }
                }
            }

        }

        /// <summary>
        /// Looks the record up by name. Name goes through the property setter, so line breaks are
        /// removed before the query is built.
        /// </summary>
        public bool Get
        (
            string pName,
             
            DataBase pActiveDataBase
        )
        {
            Name = pName;
            ActiveDatabase = pActiveDataBase;
             
            return GetProperties(ActionTypeENUM.ActionType_Update, false);
        }

        /// <summary>
        /// Looks the record up by key value. The result is the same as GetByID.
        /// </summary>
        public bool Get
        (
            int pID
            ,DataBase pActiveDataBase
        )
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        public bool GetByID
        (
            int pID
            , DataBase pActiveDataBase
                )
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        /// <summary>
        /// The single-record counterparts of the list fields. They are filled by a load and reused
        /// by Update and RealDelete.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;
        /// <summary>
        /// DB_BeginTransaction sets this by ref, and the same value goes to commit or rollback so
        /// that the end of the transaction matches how it began.
        /// </summary>
        private bool IsExternalDBTransaction = false;

        /// <summary>
        /// Loads one record by _ID or by Name into DataTable_ and the public fields. It returns
        /// false when the table can't be read, the query fails, or no row is found for an update or
        /// delete.
        /// </summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID)
        {
            UpdateAction = pUpdateAction;

            // Clears everything except the lookup key. A lookup by ID keeps _ID and empties Name,
            // and a lookup by name keeps Name and resets _ID.
            ClearPublicVariables(GetValueByID);

            // This returns false without logging an error, unlike the failed read below.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            }

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;


            if (GetValueByID)
            {
                // With _ID = 15 this gives "WHERE OA_SalaryAccruedFieldsID = 15". Unlike the list
                // path, the keyword WHERE is part of the text.
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID.ToString();
            }
            else
            {
                // Quotes are doubled inside an N'' Unicode literal, so O'Neil becomes WHERE
                // [Name]=N'O''Neil'.
                MySaveDataToDatabase[0].WHERE_String = "WHERE [Name]=N'" + MyDORVOTRO_Tools.GetStringValue(Name).Replace("'", "''") + "'";
            }

            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase
            (
                 1, MySaveDataToDatabase,
                WorkingDataTable,
                ActiveDatabase.DBCeConnection,
                ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection,
                ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout
            ))
            {
                ActiveDatabase.ErrorAdd
                (
                    MyDORVOTRO_Tools.ErrorNumber,
                    "Can not get data!",
                    MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error,
                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                GetType().Name,
                "GetProperties",
                "DORVOTRO_Accounting",
                Convert.ToInt32(0)
                );

                return false;
            }

            DataTable_ = WorkingDataTable[0];


            // The shown callers pass only Update or Delete, so for them an empty result means the
            // record wasn't found, and the method returns false without logging an error.
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0)
            {
                return false;
            }

            if (DataTable_.Rows.Count > 0)
            {
                // Values are trimmed. Name also goes through its setter, and RepeatableField is
                // parsed from the cell's text by GetBooleanValue.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                Name = DataTable_.Rows[0]["Name"].ToString().Trim();
                Declaration = DataTable_.Rows[0]["Declaration"].ToString().Trim();
                RepeatableField = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["RepeatableField"].ToString().Trim());
            }

            return true;
        }

        /// <summary>
        /// Prepares a new record. The caller then sets Name, Declaration and RepeatableField and
        /// calls Update.
        /// </summary>
        public bool AddNew
        (
            DataBase pActiveDataBase
        )
        {
            this.ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(true);
        }

        /// <summary>
        /// The flag picks which key survives. True keeps _ID, and false keeps Name.
        /// </summary>
        private void ClearPublicVariables(bool GetValueByID)
        {
            if (GetValueByID)
            {
                Name = "";
            }
            else
            {
                _ID = 0;
            }
            Declaration = "";
            RepeatableField = false;
        }

        /// <summary>
        /// Reads the rows with ID 0 into WorkingDataTable[0] and sets UpdateAction to Addnew.
        /// Update then saves through this same struct and table.
        /// </summary>
        private bool PrepareNewProperties(bool GetByID)
        {
            UpdateAction = ActionTypeENUM.ActionType_Addnew;

            // AddNew passes true, so Name is cleared and _ID keeps its current value until Update
            // reads the saved key back.
            ClearPublicVariables(GetByID);

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase
            (
                 0, MySaveDataToDatabase,
                WorkingDataTable,
                ActiveDatabase.DBCeConnection,
                ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection,
                ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout
            ))
            {
                ActiveDatabase.ErrorAdd
                (
                    MyDORVOTRO_Tools.ErrorNumber,
                    "Can not get data!",
                    MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error,
                Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                GetType().Name,
                "PrepareNewProperties",
                "DORVOTRO_Accounting",
                Convert.ToInt32(0)
                );

                return false;
            }
            DataTable_ = WorkingDataTable[0];

            return true;
        }

        /// <summary>
        /// Copies the public fields into row 0 of DataTable_, so a row must exist there before
        /// Update runs.
        /// </summary>
        private void SetProperties()
        {
            DataTable_.Rows[0]["Name"] = Name;
            DataTable_.Rows[0]["Declaration"] = Declaration;
            DataTable_.Rows[0]["RepeatableField"] = RepeatableField;
        }

        public bool Update()
        {
            // The fields are copied into the row first, so that IsActionEnable checks the edited
            // values.
            SetProperties();

            if (!ActiveDatabase.IsActionEnable(UpdateAction,ViewName,TableName, DataTable_))
            {
                return false;
            }
            
            if (!CheckProperties(UpdateAction))
            {
                return false;
            }


                // All save work below runs inside this transaction, which is rolled back if the
                // save fails and committed otherwise.
                MyDORVOTRO_Tools.DB_BeginTransaction
                (
                    ref IsExternalDBTransaction,
                    ActiveDatabase.isDBCompactEdition,
                    ActiveDatabase.DBCeConnection,
                    ActiveDatabase.DBConnection,
                    ref ActiveDatabase.oCeTrans,
                    ref ActiveDatabase.oTrans,
                    ActiveDatabase.CommandTimeout
                );

                // Applies the view permissions for this action to the save description before it
                // is used.
                ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
                // _ID is passed by ref together with the action code. MakeActionLog, the user ID
                // and the class name are passed along for action logging.
                if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase
                (
                    UpdateAction.GetHashCode(), ref _ID, -1, "Name",
                    MySaveDataToDatabase,
                    WorkingDataTable,
                    ActiveDatabase.DBCeConnection,
                    ActiveDatabase.oCeTrans,
                    ActiveDatabase.DBConnection,
                    ActiveDatabase.oTrans,
                    ActiveDatabase.CommandTimeout,
                    ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name
                ))
                {
                    // The rollback runs before the error is logged. RecordVisualizer adds the key
                    // and name to the error text.
                    MyDORVOTRO_Tools.DB_RollbackTransaction
                    (
                        IsExternalDBTransaction,
                        ActiveDatabase.isDBCompactEdition,
                        ref ActiveDatabase.oCeTrans,
                        ref ActiveDatabase.oTrans
                    );

                    ActiveDatabase.ErrorAdd
                    (
                        MyDORVOTRO_Tools.ErrorNumber,
                        "Error!",
                        RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription,
                        MyDORVOTRO_Tools.ErrorCommand,
                        ErrorTypeENUM.ErrorType_Error,
                        Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        GetType().Name,
                        "DBUpdateAction",
                        "DORVOTRO_Administrate",
                        Convert.ToInt32(0)
                    );
                    return false;
                }
                MyDORVOTRO_Tools.DB_CommitTransaction
                (
                    IsExternalDBTransaction,
                    ActiveDatabase.isDBCompactEdition,
                    ref ActiveDatabase.oCeTrans,
                    ref ActiveDatabase.oTrans
                );


                // After the commit, _ID is read back from row 0, so the key of a new record can be
                // read through ID.
                _ID=MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());

            return true;
        }

        /// <summary>
        /// pCode is taken as the field's Name. Because the property setter is used, line breaks are
        /// removed before the lookup.
        /// </summary>
        public bool Delete
         (
            string pCode,
             
            DataBase pActiveDataBase
        )
        {
            Name = pCode;
            ActiveDatabase = pActiveDataBase;

            if (!GetProperties(ActionTypeENUM.ActionType_Delete, false))
            {
                return false;
            }
            return RealDelete();
        }

        /// <summary>
        /// Loads by key first, so DataTable_ and the save description exist before RealDelete uses
        /// them.
        /// </summary>
        public bool Delete
         (
            int pID
             , DataBase pActiveDataBase
        )
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            if (!GetProperties(ActionTypeENUM.ActionType_Delete,true))
            {
                return false;
            }
            return RealDelete();
        }

        /// <summary>
        /// Removes the record, drops its OA_SalaryAccrueds column, deletes its OA_ViewFields entry
        /// and rebuilds the view, all in one transaction. FinalResult collects failures from every
        /// step, and any failure rolls back the transaction.
        /// </summary>
        private bool RealDelete()
        {
            UpdateAction = ActionTypeENUM.ActionType_Delete;


                if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                {
                    return false;
                }

                MyDORVOTRO_Tools.DB_BeginTransaction
                (
                    ref IsExternalDBTransaction,
                    ActiveDatabase.isDBCompactEdition,
                    ActiveDatabase.DBCeConnection,
                    ActiveDatabase.DBConnection,
                    ref ActiveDatabase.oCeTrans,
                    ref ActiveDatabase.oTrans,
                    ActiveDatabase.CommandTimeout
                );
                ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
                bool FinalResult = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase
                (
                    UpdateAction.GetHashCode(), ref _ID, -1, "Name",
                    MySaveDataToDatabase,
                    WorkingDataTable,
                    ActiveDatabase.DBCeConnection,
                    ActiveDatabase.oCeTrans,
                    ActiveDatabase.DBConnection,
                    ActiveDatabase.oTrans,
                    ActiveDatabase.CommandTimeout,
                    ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name
                );

                 // The field's Name is the column name. Inside the brackets "]" is doubled, so A]B
                 // becomes [A]]B].
                 if (!MyDORVOTRO_Tools.RunSQLCommand
                (
                    "ALTER TABLE [OA_SalaryAccrueds] DROP COLUMN ["+ Name.Replace("]", "]]")  + "]", 
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, 
                    ActiveDatabase.MakeActionLog , ActiveDatabase.oCeTrans, ActiveDatabase.oTrans
                ))
                {
                    FinalResult = false;
                }

                // The key of the ViewOA_SalaryAccrueds row in OA_Views is inserted as text into
                // the queries that follow.
                string ViewCodeStr = MyDORVOTRO_Tools.GetValue
                                       (
                                       "SELECT [OA_ViewsID] FROM [OA_Views] WHERE ViewName = 'ViewOA_SalaryAccrueds'",
                                       ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                       ActiveDatabase.oCeTrans, ActiveDatabase.oTrans
                                       );
                // Removes this field from the list of view fields. The view SQL is rebuilt only
                // when this removal succeeds.
                if (!MyDORVOTRO_Tools.RunSQLCommand
                (
                    "DELETE FROM [OA_ViewFields] WHERE Field = N'" + Name.Replace("'", "''") + "' AND OA_ViewsID = " + ViewCodeStr,
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                    ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans

                )) 
                {
                    FinalResult = false;
                } else {
                    string Sql = "";
                    DataTable DT_Table = new DataTable();
                    // The view fields that remain after the removal are the input for rebuilding
                    // the view definition.
                    if (!MyDORVOTRO_Tools.FillDataTableFromDatabase
                    (
                        "SELECT * FROM [OA_ViewFields] WHERE [OA_ViewsID]=" + ViewCodeStr , DT_Table,
                        ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                        ActiveDatabase.oCeTrans, ActiveDatabase.oTrans
                    )) {
                        FinalResult = false;
                    } else {
                        Sql = MyDORVOTRO_Tools.ConstructSQLForView(
                             "OA_SalaryAccrueds",
                             "OA_SalaryAccruedsID",
                             DT_Table,
                            ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                            ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans

                        );
                        // Stores the rebuilt SQL as the view's declaration in OA_Views, with
                        // quotes doubled. Its result is checked only through ErrorNumber below.
                        MyDORVOTRO_Tools.RunSQLCommand
                        (
                            "UPDATE [OA_Views] SET [ViewDeclaration] = '" + Sql.Replace("'", "''") + "' WHERE [OA_ViewsID]=" + ViewCodeStr,
                             ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                            ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans

                        ); 
                        // The database view itself is dropped and created again only when
                        // isDBCompactEdition is false. Only the stored declaration changes on the
                        // Compact engine.
                        if (!ActiveDatabase.isDBCompactEdition) {

                            MyDORVOTRO_Tools.RunSQLCommand
                            (
                                 "IF EXISTS (SELECT TABLE_NAME FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_NAME = 'ViewOA_SalaryAccrueds') DROP VIEW [ViewOA_SalaryAccrueds]",
                                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans
                            );
                            MyDORVOTRO_Tools.RunSQLCommand
                            (
                                "CREATE VIEW [ViewOA_SalaryAccrueds] AS " + Sql.Replace("\n", ""),
                                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans
                            ); 

 

                        }
                        // A non-zero ErrorNumber left by any tool call in this branch marks the
                        // delete as failed, which covers the calls whose results are not checked.
                        if (MyDORVOTRO_Tools.ErrorNumber != 0) {
                            FinalResult = false;
                        }
                    }
                }


                // Rolling back undoes every step above that ran inside the transaction, including
                // the record delete.
                if (!FinalResult) {
                    MyDORVOTRO_Tools.DB_RollbackTransaction
                    (
                        IsExternalDBTransaction,
                        ActiveDatabase.isDBCompactEdition,
                        ref ActiveDatabase.oCeTrans,
                        ref ActiveDatabase.oTrans
                    );

                    ActiveDatabase.ErrorAdd
                    (
                        MyDORVOTRO_Tools.ErrorNumber,
                        "Error!",
                        RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription,
                        MyDORVOTRO_Tools.ErrorCommand,
                            ErrorTypeENUM.ErrorType_Error,
                        Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        GetType().Name,
                        "RealDelete",
                        "DORVOTRO_Administrate",
                        Convert.ToInt32(0)
                    );
                    return false;
                }

                MyDORVOTRO_Tools.DB_CommitTransaction
                (
                    IsExternalDBTransaction,
                    ActiveDatabase.isDBCompactEdition,
                    ref ActiveDatabase.oCeTrans,
                    ref ActiveDatabase.oTrans
                );
            return true;
        }

        private string RecordVisualizer()
        {
            // With _ID = 7 and Name "Bonus", this returns "OA_SalaryAccruedFieldsID=7 [Bonus]"
            // followed by a line feed.
            return IDFieldName + "=" + _ID.ToString() + " [" + Name + "]" + "\n";
        }

        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            return true;
        }

        /// <summary>
        /// Read-only. It reflects the last load, or the key read back after Update.
        /// </summary>
        public int ID
        {
            get { return _ID; }
        }
    }

}
