/*
 * Maps rows of OA_BankTransfersTransitCodes, each holding a Code and a Name, onto an object that
 * lists, loads, adds, updates and deletes them through a shared DataBase and the GalmeBex
 * DORVOTRO_Tools helper. GetDataTable or ListFillData prepare a list descriptor on the view, and
 * ListRefresh runs it with a permission-adjusted filter. Single records are loaded with Get,
 * GetByID or AddNew, edited through Code and Name, then saved with Update; Delete loads the record
 * itself and then removes it. Loads leave DataTable_ and MySaveDataToDatabase in place for Update
 * and RealDelete, which save inside a transaction held on the DataBase object, so a successful
 * load has to come first.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposes the class to COM clients.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BankTransfersTransitCodes
    {
        /// <summary>
        /// Set by ListFillData, Get, GetByID, AddNew and Delete. ListRefresh and Update rely on the
        /// value stored last for connections, transactions, timeout and permission checks.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// Current action: Update after Get or GetByID, Addnew after AddNew, Delete while deleting.
        /// It is passed to the permission check and, as an integer, to the save helper.
        /// </summary>
        public GalmeBex.ActionTypeENUM UpdateAction;
        // Pulic variables
        //
        private int _ID;
        /// <summary>
        /// Column values the caller edits. GetProperties fills them trimmed from the row, and
        /// SetProperties writes them back before saving.
        /// </summary>
        public string Code;
        public string Name;

        // Varables for List
        //
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Passed by reference to the list read, so the helper can set or reuse them between
        /// refreshes.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;

        // List/Filter methods
        //
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // The same table is returned on success and on failure; a failure shows up only as an
            // entry added through ActiveDatabase.ErrorAdd.
            DataTable NewDataTable = new DataTable();
            if (ListFillData(pActiveDataBase, ref NewDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String))
            {
                return NewDataTable;
            }
            else
            {
                return NewDataTable;
            }
        }
        /// <summary>
        /// Stores the database and creates a one-entry descriptor reading from the view instead of
        /// the table. Filtering by permission, sorting and reading are left to ListRefresh.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {

            ActiveDatabase = pActiveDataBase;

            MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];

            MySaveDataToDatabaseForList[0].TableName = this.ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = this.IDFieldName;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }
        /// <summary>
        /// Requeries using the descriptor left by ListFillData, so a new filter or sort needs no
        /// rebuild. It returns true with the table, or logs the error, rereads with a match-nothing
        /// condition and returns false.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {

            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // Without read rights on the table or view, the condition 1=2 makes the query return
            // zero rows instead of being skipped.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // The WHERE text is what GetViewPermission produces from the view and the caller's
                // filter, not the raw filter.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                        ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                                        "ListRefresh", "DORVOTRO_Accounting", 0);
                // The fallback read uses the no-row condition and drops the sort. ListDataTable is
                // replaced only if this second read reports success; false is returned either way.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                if (MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                return false;
            }
            // On success the caller gets the one table the helper filled.
            ListDataTable = WorkingDataTableForList[0];
            return true;
        }
        /// <summary>
        /// Refreshes a single row, chosen by ID_Values, inside an existing list table. It uses the
        /// database passed in for connections, transactions and timeout, not the stored field.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values,
                        ActiveDatabase.DBCeConnection,
                        ActiveDatabase.DBConnection,
                        ActiveDatabase.oCeTrans,
                        ActiveDatabase.oTrans,
                        ActiveDatabase.CommandTimeout);
        }

        //
        // Instance Methods
        //

        public bool Get(int pID, DataBase pActiveDataBase)
        {
            // Create new BankTransfersTransitCodes and populate it based on the ID object field value.
            //
            _ID = pID;
            // Get and GetByID are the same: store key and database, then load under action Update
            // so a later Update edits this row. They return false for an unreadable table, a
            // failed read or an unknown key.
            ActiveDatabase = pActiveDataBase;
            return (GetProperties(GalmeBex.ActionTypeENUM.ActionType_Update));
        }
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            // Same steps as Get.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return (GetProperties(GalmeBex.ActionTypeENUM.ActionType_Update));
        }

        /// <summary>
        /// Loaded record. SetProperties edits its first row, and Update reads the key back from it.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();
        /// <summary>
        /// One helper shared by all methods. Its error fields are read straight after a failed call
        /// to report the failure.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();
        /// <summary>
        /// Single-record descriptor and result slot, rebuilt on each load and consumed by Update
        /// and RealDelete.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;

        /// <summary>
        /// Set by DB_BeginTransaction and passed on to the commit or rollback that ends the same
        /// save.
        /// </summary>
        private bool IsExternalDBTransaction;


        /// <summary>
        /// Reads the row whose key is _ID into DataTable_, Code and Name.
        /// </summary>
        private bool GetProperties(GalmeBex.ActionTypeENUM pUpdateAction)
        {
            // Retrieve data from the data source based on _ID
            //
            bool GetByID = true;
            // The action is stored before ClearPublicVariables, so Update and Delete keep _ID
            // through the reset. Code and Name come out empty if the load then fails.
            UpdateAction = pUpdateAction;
            ClearPublicVariables();

            // An unreadable table or view gives false with no error logged.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            }

            MySaveDataToDatabase = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            if (GetByID)
            {
                // Example: GetByID(15, db) builds "WHERE OA_BankTransfersTransitCodesID = 15"; _ID
                // is an int, so only digits are appended.
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + this.IDFieldName + " = " + _ID;
            }
            else
            {
                MySaveDataToDatabase[0].WHERE_String = "WHERE [Code]=N'" + MyDORVOTRO_Tools.GetStringValue(Code).Replace("'", "''") + "'";
            }
            // The read goes to the table, with the view named for permission handling.
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                        ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                                        "GetProperties", "DORVOTRO_Accounting", 0);
                return (false);
            }

            DataTable_ = WorkingDataTable[0];

            // No matching row returns false without logging, and DataTable_ is left empty, so
            // Update must not be called after that.
            if (DataTable_.Rows.Count == 0)
            {
                return false;
            }

            // Values are copied trimmed, and the key is parsed back through GetIntValue.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
            Name = DataTable_.Rows[0]["Name"].ToString().Trim();
            Code = DataTable_.Rows[0]["Code"].ToString().Trim();
            return true;
        }

        /// <summary>
        /// Starts a new record under action Addnew. After a true result, fill Code and Name and
        /// call Update.
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return (PrepareNewProperties(true));
        }
        /// <summary>
        /// Sets Code and Name to empty strings. _ID becomes 0 only for Addnew, since the Update and
        /// Delete loads still build their WHERE from it.
        /// </summary>
        private void ClearPublicVariables()
        {
            if (UpdateAction == GalmeBex.ActionTypeENUM.ActionType_Addnew)
            {
                _ID = 0;
            }
            Code = "";
            Name = "";
        }
        /// <summary>
        /// Reads with the condition key = 0 and keeps the result as DataTable_, checking neither
        /// readability nor the number of rows.
        /// </summary>
        private bool PrepareNewProperties(bool GetByID)
        {
            // Populate properties with default values from a newly created record in the data source
            //

            UpdateAction = GalmeBex.ActionTypeENUM.ActionType_Addnew;
            // The action was just set to Addnew, so _ID is reset to 0 here.
            ClearPublicVariables();

            MySaveDataToDatabase = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                        ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                                        "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return (false);
            }

            DataTable_ = WorkingDataTable[0];
            return true;
        }
        /// <summary>
        /// Copies Code and Name into row 0 of DataTable_. It throws if no load has put a row there.
        /// </summary>
        private void SetProperties()
        {
            DataTable_.Rows[0]["Name"] = Name;
            DataTable_.Rows[0]["Code"] = Code;
        }

        /// <summary>
        /// Writes Code and Name under the current action inside a transaction. It returns false
        /// with no write if not permitted, rolls back and logs if the save fails, and otherwise
        /// commits and refreshes ID.
        /// </summary>
        public bool Update()
        {
            // Updates the data source and object fields based on public vars
            //
            SetProperties();
            // The row is updated before the permission check, so the check sees the new values.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_)) return false;
            if (!CheckProperties(UpdateAction)) return (false);

            // Initialize Transaction
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                                            ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                            ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            // Permissions are set on the descriptor after the transaction opens and before the
            // save. The enum goes to both calls as an integer through GetHashCode.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            // _ID is a ref argument, so the helper may update it while saving.
            bool valueOK = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Code", MySaveDataToDatabase, WorkingDataTable
            , ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);

            if (!valueOK)
            {
                // Rollback happens before logging. The message is prefixed with the record label
                // from RecordVisualizer.
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                        ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                                        "DBUpdateAction", "DORVOTRO_Administrate", 0);
                return (false);
            }

            // End transaction
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            // ID is taken from the saved row, so it reflects the key stored there.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());

            return true;
        }

        /// <summary>
        /// Loads the row under action Delete, keeping _ID and preparing the descriptor for that
        /// key, then calls RealDelete. It returns false if any step fails.
        /// </summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(GalmeBex.ActionTypeENUM.ActionType_Delete))
            {
                return false;
            }

            if (!RealDelete()) return false;

            return true;

        }
        /// <summary>
        /// Uses the same transaction steps as Update, with action Delete and no SetProperties or
        /// CheckProperties. It works on what GetProperties left in the fields.
        /// </summary>
        private bool RealDelete()
        {
            UpdateAction = GalmeBex.ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_)) return false;

            // Initialize Transaction
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                                            ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                            ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            bool valueOK = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Code", MySaveDataToDatabase, WorkingDataTable
            , ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout
            , ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);

            if (!valueOK)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                        ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                                        "RealDelete", "DORVOTRO_Administrate", 0);
                return (false);
            }


            // End transaction
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }

        private string RecordVisualizer()
        {
            // Example: key 3 and Code "T9" give "OA_BankTransfersTransitCodesID=3 [T9]" plus a
            // newline.
            return IDFieldName + "=" + this._ID + " [" + Code + "]\n";
        }
        /// <summary>
        /// Validation step for Update; it returns true for every action.
        /// </summary>
        private bool CheckProperties(GalmeBex.ActionTypeENUM UpdateAction)
        {
            return true;
        }
        // Object Properties
        //
        public int ID
        {
            // Read-only; _ID changes only through loads, AddNew, Update and Delete.
            get { return (_ID); }
        }

        /// <summary>
        /// Public and mutable: ViewName serves listing and permissions, TableName serves
        /// single-record reads and saves, and IDFieldName is the key column for both. Changing them
        /// redirects all queries.
        /// </summary>
        public string ViewName = "ViewOA_BankTransfersTransitCodes";
        public string TableName = "OA_BankTransfersTransitCodes";
        public string IDFieldName = "OA_BankTransfersTransitCodesID";
    }
}
