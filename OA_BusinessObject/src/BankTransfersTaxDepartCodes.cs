/*
 * Maps rows of OA_BankTransfersTaxDepartCodes, each with a Code and a Name, onto an object that
 * lists, loads, adds, updates and deletes them through a shared DataBase and the GalmeBex
 * DORVOTRO_Tools helper. Listing starts in GetDataTable or ListFillData, which build a query
 * descriptor that ListRefresh then runs against the view with a permission-adjusted filter. Work
 * on a single record goes Get, GetByID or AddNew, then edits to Code and Name, then Update, while
 * Delete loads the record itself before removing it. A load fills DataTable_ and
 * MySaveDataToDatabase, and Update and RealDelete write back through those same fields inside a
 * transaction kept on the DataBase object, so a load must succeed before any save.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace OA_BusinessObject
{
    /// <summary>
    /// Makes the class visible to COM clients.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BankTransfersTaxDepartCodes
    {
        /// <summary>
        /// Stored by ListFillData, Get, GetByID, AddNew and Delete. ListRefresh and Update use
        /// whichever database was stored last and take its connections, transactions, timeout and
        /// permission checks.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// Action for the loaded record: Update after Get or GetByID, Addnew after AddNew, Delete
        /// during Delete. It goes to the permission check and, as an integer, to the save helper.
        /// </summary>
        public GalmeBex.ActionTypeENUM UpdateAction;

        // Pulic variables
        //
        private int _ID;
        /// <summary>
        /// Editable column values. GetProperties fills them, trimmed, from the loaded row, and
        /// SetProperties copies them back into that row before a save.
        /// </summary>
        public string Code;
        public string Name;

        // Varables for List
        //
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Kept between calls and passed by reference, so the read helper can set or reuse them
        /// across list refreshes.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;

        // List/Filter methods
        //
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // Returns the table whether or not the fill succeeds. On failure it holds whatever
            // ListRefresh's fallback read left, and the error is recorded only through
            // ActiveDatabase.ErrorAdd.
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
        /// Stores the database and builds a fresh one-entry descriptor that reads from the view
        /// rather than the table. It then leaves the permission filter, sort and read to
        /// ListRefresh.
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
        /// Reruns the list query with the descriptor from ListFillData, so it can be called alone
        /// to requery with a new filter or sort. It returns true with the loaded table, or logs the
        /// error, retries with a condition that matches nothing and returns false.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {

            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // When the table or view is not readable, the condition 1=2 is never true, so the
            // query still runs but yields zero rows.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // The condition used is whatever GetViewPermission returns for the view and the
                // caller's filter, not the filter exactly as given.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                        ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                                        "ListRefresh", "DORVOTRO_Accounting", 0);

                // After logging, the query is run again with the no-row condition and no sort. Its
                // result is ignored, and the assignment below is wrapped in try so any exception
                // there is swallowed and false is still returned.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch { }
                return false;
            }
            // Hands back the single table the helper filled.
            ListDataTable = WorkingDataTableForList[0];
            return true;
        }
        /// <summary>
        /// Refreshes one row, identified by ID_Values, of an already loaded list table. It uses the
        /// connections, transactions and timeout of the database passed in, not the stored
        /// ActiveDatabase.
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
            // Create new BankTransfersTaxDepartCodes and populate it based on the ID object field value.
            //
            _ID = pID;
            // Get and GetByID behave the same: they store the key and the database, then load with
            // action Update, so a later Update edits this record. They return false if the table
            // is unreadable, the read fails or no row has that key.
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
        /// Working copy of the loaded record. SetProperties writes into its first row, and Update
        /// reads the saved key back from it.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();
        /// <summary>
        /// Helper shared by the list and record methods. Its ErrorNumber, ErrorDescription and
        /// ErrorCommand are read right after a failed call to build the logged error.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();
        /// <summary>
        /// Descriptor and table slots for the single-record path. GetProperties or
        /// PrepareNewProperties rebuild them on each load, and Update and RealDelete reuse them.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;

        /// <summary>
        /// Filled by DB_BeginTransaction and handed to the matching commit or rollback call.
        /// </summary>
        private bool IsExternalDBTransaction;


        /// <summary>
        /// Loads the record whose key is _ID into DataTable_ and the public fields.
        /// </summary>
        private bool GetProperties(GalmeBex.ActionTypeENUM pUpdateAction)
        {
            // Retrieve data from the data source based on _ID
            //
            bool GetByID = true;
            // UpdateAction must be set before ClearPublicVariables, so that for Update or Delete
            // the key survives the reset. Code and Name are blanked, so a failed load leaves them
            // empty.
            UpdateAction = pUpdateAction;
            ClearPublicVariables();

            // Returns false without logging an error when the table or view is not readable.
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
                // Example: Get(42, db) gives "WHERE OA_BankTransfersTaxDepartCodesID = 42". _ID is
                // an int, so only digits enter the text.
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + this.IDFieldName + " = " + _ID;
            }
            else
            {
                MySaveDataToDatabase[0].WHERE_String = "WHERE [Code]=N'" + MyDORVOTRO_Tools.GetStringValue(Code).Replace("'", "''") + "'";
            }
            // The read targets the table, while the view is attached for permission handling.
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                        ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                                        "GetProperties", "DORVOTRO_Accounting", 0);
                return (false);
            }

            DataTable_ = WorkingDataTable[0];

            // A missing key is not logged; the method just returns false with DataTable_ holding
            // the empty result, so Update must not follow a false return.
            if (DataTable_.Rows.Count == 0)
            {
                return false;
            }

            // _ID takes the stored key through GetIntValue, and Name and Code are trimmed copies
            // of the row's values.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
            Name = DataTable_.Rows[0]["Name"].ToString().Trim();
            Code = DataTable_.Rows[0]["Code"].ToString().Trim();
            return true;
        }

        /// <summary>
        /// Prepares a new record under action Addnew. After it returns true, set Code and Name and
        /// call Update.
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return (PrepareNewProperties(true));
        }
        /// <summary>
        /// Empties Code and Name. _ID is zeroed only for Addnew, because the Update and Delete load
        /// paths still need it to build their WHERE.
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
        /// Reads with the condition key = 0 and keeps the result as DataTable_. Unlike
        /// GetProperties, it checks neither readability nor the row count.
        /// </summary>
        private bool PrepareNewProperties(bool GetByID)
        {
            // Populate properties with default values from a newly created record in the data source
            //

            UpdateAction = GalmeBex.ActionTypeENUM.ActionType_Addnew;
            // The action is Addnew at this point, so this call zeroes _ID.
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
        /// Writes Code and Name into row 0 of DataTable_. It needs a prior successful load, because
        /// an empty table has no row 0 and the indexer throws.
        /// </summary>
        private void SetProperties()
        {
            DataTable_.Rows[0]["Name"] = Name;
            DataTable_.Rows[0]["Code"] = Code;
        }

        /// <summary>
        /// Saves Code and Name under the current UpdateAction inside a transaction. It returns
        /// false with nothing written if the action is not permitted; otherwise it rolls back and
        /// logs on a failed save, or commits and reloads ID from the row.
        /// </summary>
        public bool Update()
        {
            // Updates the data source and object fields based on public vars
            //
            SetProperties();
            // SetProperties runs first, so the permission check sees the edited values in
            // DataTable_.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_)) return false;
            if (!CheckProperties(UpdateAction)) return (false);

            // Initialize Transaction
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                                            ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                            ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            // Permissions are applied to the descriptor after the transaction begins and before
            // the save. The action is passed as an integer through GetHashCode.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            // _ID goes by reference, so the helper can change it during the save.
            bool valueOK = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Code", MySaveDataToDatabase, WorkingDataTable
            , ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);

            if (!valueOK)
            {
                // The rollback comes before logging. The logged description starts with
                // RecordVisualizer's label, followed by the helper's description.
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                        ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name,
                                        "DBUpdateAction", "DORVOTRO_Administrate", 0);
                return (false);
            }

            // End transaction
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            // ID is read back from the saved row, so afterwards it matches whatever key that row
            // holds.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());

            return true;
        }

        /// <summary>
        /// Loads the record under action Delete, which keeps _ID and rebuilds the descriptor for
        /// that key, then removes it. It returns false if the load, the permission check or the
        /// save fails.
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
        /// Follows the same transaction steps as Update, but with action Delete and without
        /// SetProperties or CheckProperties. It relies on the descriptor and DataTable_ left by
        /// GetProperties.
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
            // Example: key 7 and Code "X" give "OA_BankTransfersTaxDepartCodesID=7 [X]" followed
            // by a newline.
            return IDFieldName + "=" + this._ID + " [" + Code + "]\n";
        }
        /// <summary>
        /// Validation step in Update; it accepts every action.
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
        /// Public and mutable: ViewName drives listing and permissions, TableName drives
        /// single-record reads and saves, and IDFieldName is the key column in both. Changing them
        /// redirects every query.
        /// </summary>
        public string ViewName = "ViewOA_BankTransfersTaxDepartCodes";
        public string TableName = "OA_BankTransfersTaxDepartCodes";
        public string IDFieldName = "OA_BankTransfersTaxDepartCodesID";
    }
}
