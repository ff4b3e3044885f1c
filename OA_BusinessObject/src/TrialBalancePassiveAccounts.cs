/*
 * Reads, creates, updates and deletes rows of OA_TrialBalanceAccounts whose Type column is 1, and
 * lists them through the view ViewOA_PassiveTrialBalanceAccounts. The list methods fill a caller's
 * DataTable, filtered by the database's view permissions and ordered by SequenceNumber. Get or
 * AddNew loads or prepares a single record and copies its columns into the public fields. Update
 * or Delete then writes the record back inside a transaction, so one of those loaders must run
 * first on the same instance. Inserts push later SequenceNumber values up by one, and deletes pull
 * them down, which keeps the ordering without gaps.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Reflection;
using System.Runtime.InteropServices;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// ComVisible lets COM clients use the class; all working state lives in instance fields, so
    /// one instance handles one record and one list at a time.
    /// </summary>
    [ComVisible(true)]
    public class TrialBalancePassiveAccounts
    {
        //Database object-------------------------------------------------------------------------
        private DataBase ActiveDatabase;

        /// <summary>
        /// After each helper call the code reads the helper's ErrorNumber, ErrorDescription and
        /// ErrorCommand, so those values describe the most recent call only.
        /// </summary>
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

        //Private variables-----------------------------------------------------------------------
        public GalmeBex.ActionTypeENUM UpdateAction;
        /// <summary>
        /// Holds the key of the loaded record; for a new record it is 0 until Update reads the
        /// saved key back from the row.
        /// </summary>
        private int _ID;
        /// <summary>
        /// The single record row lives at Rows[0]; it is the same table as WorkingDataTable[0], so
        /// edits here are what the save helper writes.
        /// </summary>
        private System.Data.DataTable DataTable_ = new DataTable();
        private System.Data.DataTable DataTableForCheckProps = new DataTable();        

        //Public properties-----------------------------------------------------------------------
        public string ViewName = "ViewOA_PassiveTrialBalanceAccounts";
        /// <summary>
        /// The table that is written to, while ViewName is the one read for lists and permission
        /// checks.
        /// </summary>
        public string TableName = "OA_TrialBalanceAccounts";
        public string IDFieldName = "OA_TrialBalanceAccountsID";

        /// <summary>
        /// Public fields mirror the row's columns; SetProperties copies them into the row and
        /// GetProperties copies them back out.
        /// </summary>
        public int OA_AccountsID;
        public string Comment1;
        public string Comment2;
        public int SequenceNumber;

        //Extra database object-------------------------------------------------------------------
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;

        /// <summary>
        /// These adapters are passed by ref to the list read, so they are kept between refreshes.
        /// </summary>
        private System.Data.SqlClient.SqlDataAdapter DBSqlDataAdapter;
        private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;

        /// <summary>
        /// One-element descriptor and table arrays for the record, rebuilt by GetProperties or
        /// PrepareNewProperties and consumed by Update and RealDelete.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;

        /// <summary>
        /// Filled by DB_BeginTransaction and passed unchanged to the matching commit or rollback.
        /// </summary>
        private bool IsExternalDBTransaction;

        /// <summary>
        /// The boolean from ListFillData is dropped, so on a failed read the caller gets whatever
        /// fallback table ListRefresh produced.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable Result_DataTable_ = new DataTable();
            ListFillData(pActiveDataBase, ref Result_DataTable_, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return Result_DataTable_;
        }
        /// <summary>
        /// Builds the list descriptor against the view rather than the table, then delegates the
        /// actual read to ListRefresh.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            ActiveDatabase = pActiveDataBase;
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];

            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            // Refresh List
            return ListRefresh(ref ListDataTable, Filter_String, "[SequenceNumber]");
        }
        /// <summary>
        /// The order is fixed to SequenceNumber whatever sort is requested. An unreadable view gets
        /// the filter 1=2, which matches no row and still returns the column layout. Otherwise
        /// GetViewPermission combines the caller's filter with the user's view rights.
        /// </summary>
        public bool ListRefresh( ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = "[SequenceNumber]";
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            else
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Update, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection,
                ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                // On failure the error is logged, and the read is repeated with 1=2 and no
                // ordering so the caller still tends to receive a table with columns, while the
                // method reports false.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);

                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Update, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection,
                    ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

                try { ListDataTable = WorkingDataTableForList[0]; }     catch
                { }
                return false;
            }

            // The caller's reference is replaced with the helper's table rather than filled in
            // place.
            ListDataTable = WorkingDataTableForList[0];
            return true;
        }
        /// <summary>
        /// The ActiveDatabase and ViewName parameters shadow the fields of the same name, so this
        /// works without a prior ListFillData; it refreshes only the row whose key equals
        /// ID_Values.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }


        /// <summary>
        /// Read-only; it changes only through the load, add and save methods.
        /// </summary>
        public int ID
        {
            get { return _ID; }
        }

        // Functions----------------------------------------------------------------------------------

        // Get
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            // Get and GetByID do the same thing; loading with the Update action means a later
            // Update() edits the existing row.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }
        // GetByID
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }
        // GetProperties
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID)
        {
            // UpdateAction must be set before ClearPublicVariables, which resets _ID only for new
            // records; for Update or Delete the requested ID survives and is used in the WHERE
            // clause below.
            UpdateAction = pUpdateAction;

            ClearPublicVariables();

            // With GetValueByID false the fields are cleared and nothing is read.
            if (!GetValueByID) return false;
            // An unreadable table returns false without adding an error.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName)) return false;

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // The filter is built from the integer key, for example _ID 42 gives "WHERE
            // OA_TrialBalanceAccountsID = 42"; ViewForPermission ties the read to the view's
            // rights.
            if (GetValueByID) MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Update, MySaveDataToDatabase, WorkingDataTable,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            DataTable_ = WorkingDataTable[0];

            // A missing row for Update or Delete returns false, leaving the fields cleared and _ID
            // at the requested value.
            if ((UpdateAction != ActionTypeENUM.ActionType_Addnew) && (DataTable_.Rows.Count == 0))
                return false;

            if (DataTable_.Rows.Count >= 0)
            {
                // _ID is taken back from the row itself; DBNull columns become empty text through
                // ToString, and GetIntValue parses the trimmed text.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());

                OA_AccountsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_AccountsID"].ToString().Trim());
                Comment1 = DataTable_.Rows[0]["Comment1"].ToString().Trim();
                Comment2 = DataTable_.Rows[0]["Comment2"].ToString().Trim();
                SequenceNumber = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["SequenceNumber"].ToString().Trim());

            }

            return true;
        }
        // AddNew
        public bool AddNew(DataBase pActiveDataBase)
        {
            // The stored database is needed later by Update, which takes no database argument.
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(true);
        }
        // ClearPublicVariables
        private void ClearPublicVariables()
        {
            // Only a new record loses its key; loads for Update or Delete keep the ID that was
            // just assigned.
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew) 
                _ID = 0;

            OA_AccountsID = 0;
            Comment1 = "";
            Comment2 = "";
            SequenceNumber = 0;

        }
        // PrepareNewProperties
        private bool PrepareNewProperties(bool GetByID)
        {
            // Reading with key 0 yields the table layout for a new record. SetProperties writes to
            // Rows[0], so Update needs this read to leave a row in the table.
            UpdateAction = ActionTypeENUM.ActionType_Addnew;

            ClearPublicVariables();

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + "0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Addnew, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection,
                ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection,
                ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            DataTable_ = WorkingDataTable[0];
            return true;
        }
        // Private SetProperties
        private void SetProperties()
        {
            // An account ID of 0 is stored as NULL, meaning no account.
            if (OA_AccountsID==0) DataTable_.Rows[0]["OA_AccountsID"] = System.DBNull.Value; else DataTable_.Rows[0]["OA_AccountsID"] = OA_AccountsID;
            // Type 1 marks the rows this class handles; the duplicate check and both sequence
            // shifts filter on [Type]=1.
            DataTable_.Rows[0]["Type"] = 1;
            DataTable_.Rows[0]["Comment1"] = Comment1;
            DataTable_.Rows[0]["Comment2"] = Comment2;
            DataTable_.Rows[0]["SequenceNumber"] = SequenceNumber;

        }
        // Update
        public bool Update()
        {
            // Set data to DataTable.
            SetProperties();

            // SetProperties runs first so the permission check sees the new values, and
            // CheckProperties runs before the transaction so a rejected duplicate never opens one.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            if (!CheckProperties(UpdateAction))
                return false;

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                // Frees the requested position for an insert: with existing numbers 1, 2, 3 and a
                // new row at 2, the old 2 and 3 become 3 and 4. The command returns no status, so
                // ErrorNumber is checked afterwards.
                MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_TrialBalanceAccounts] SET [SequenceNumber]=[SequenceNumber]+1 WHERE [Type]=1 AND [SequenceNumber]>=" + SequenceNumber.ToString(),
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans,
                    ActiveDatabase.OA_UsersID, GetType().Name, TableName, 0);
                if (MyDORVOTRO_Tools.ErrorNumber > 0)
                {
                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                        ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                    // Rolling back here also undoes the shift, since it ran inside the same
                    // transaction.
                    MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                    return false;
                }
            }

            // Applies the user's view permission for this action to the descriptor before the save
            // call uses it.
            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);

            // Save data
            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Type", MySaveDataToDatabase, WorkingDataTable,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection,
                ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name))
            {
                // Rollback happens before logging, so the shifted numbers are restored even if
                // logging fails.
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            // After an insert the row holds the new key, which becomes the instance's ID for
            // further edits.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());

            return true;
        }
        // Delete
        public bool DeleteByID(int pID, DataBase pActiveDataBase)
        {
            // Delete and DeleteByID are identical; loading first fills DataTable_ for the
            // permission check and SequenceNumber for closing the gap.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, true))
                return false;
            return RealDelete();
        }
        // Delete
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, true))
                return false;
            return RealDelete();
        }
        // RealDelete
        private bool RealDelete()
        {
            // Unlike Update, deletion runs no CheckProperties.
            UpdateAction = ActionTypeENUM.ActionType_Delete;

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // The descriptor is the one built by the preceding GetProperties call, so RealDelete
            // cannot run before a successful load.
            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);
            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Type", MySaveDataToDatabase,
                WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout,
                ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                return false;
            }
            // Closes the gap left by the deleted row: removing 2 from 1, 2, 3, 4 turns 3 and 4
            // into 2 and 3; the strict greater-than leaves lower numbers untouched.
            MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_TrialBalanceAccounts] SET [SequenceNumber]=[SequenceNumber]-1 WHERE [Type]=1 AND [SequenceNumber]>" + SequenceNumber.ToString(),
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans,
                ActiveDatabase.OA_UsersID, GetType().Name, TableName, 0);
            if (MyDORVOTRO_Tools.ErrorNumber > 0)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }
            // The delete and the renumbering are committed together, so both take effect or
            // neither does.
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            return true;
        }
        // RecordVisualizer
        private string RecordVisualizer()
        {
            // Prefix added to logged errors, for example "OA_TrialBalanceAccountsID=42" followed
            // by a newline.
            return IDFieldName + "=" + _ID.ToString() + "\n";
        }
        // CheckProperties
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            // Comment1 must be unique among Type 1 rows; empty text skips the check. Quotes are
            // doubled for the SQL literal, and on Update the record's own ID is excluded so it
            // does not match itself.
            if (Comment1.Trim() != "")
            {
                DataTable oDatatable = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_TrialBalanceAccountsID],[Comment1] FROM [OA_TrialBalanceAccounts] WHERE [Comment1]=N'" + Comment1.Replace("'", "''")
                    + "' AND [Type]=1" + (UpdateAction == ActionTypeENUM.ActionType_Update ? " AND [OA_TrialBalanceAccountsID]<>" + ID.ToString() : ""),
                    oDatatable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // Any match rejects the save and logs the first conflicting row's key with the
                // permission error type.
                if (oDatatable.Rows.Count>0)
                {
                    ActiveDatabase.ErrorAdd(51233, "", "<T>Comment1</T>[" + Comment1 + "]\nOA_TrialBalanceAccountsID [" + oDatatable.Rows[0]["OA_TrialBalanceAccountsID"].ToString() + "]\n", "", 
                        ErrorTypeENUM.ErrorType_Permission, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }
            // Reached when Comment1 is empty or no other Type 1 row uses it.
            return true;
        }
    }
}
