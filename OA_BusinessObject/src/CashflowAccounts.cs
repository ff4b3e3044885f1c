/*
 * Reads, creates, updates and deletes one cashflow-account row, which links to an OA_Accounts row
 * by OA_AccountsID and carries a NotMoneyAccount flag, and fills list tables from the matching
 * view. Each public entry point stores the DataBase it receives in ActiveDatabase. GetProperties
 * or PrepareNewProperties then build MySaveDataToDatabase, WorkingDataTable and DataTable_, which
 * Update and RealDelete reuse, so a Get, GetByID or AddNew call must come before Update. The list
 * methods keep a separate descriptor array so ListRefresh can run again after ListFillData. Writes
 * run the helper's save inside a transaction on the database's connections and roll it back on
 * failure.
 */
using GalmeBex;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Runtime.InteropServices;

namespace OA_BusinessObject
{
    /// <summary>
    /// ComVisible exposes the class and its public fields and methods to COM clients as well as
    /// .NET callers.
    /// </summary>
    [ComVisible(true)]
    public class CashflowAccounts
    {
        
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Set by every public entry point except ListSynchronizeOneRecord, and read by all later
        /// calls, so it must be set before ListRefresh, Update or RealDelete runs.
        /// </summary>
        private DataBase ActiveDatabase;
        
        /// <summary>
        /// Holds the single loaded or new record; SetProperties writes into its Rows[0], and Update
        /// reads the key back from it.
        /// </summary>
        private System.Data.DataTable DataTable_ =  new System.Data.DataTable();
        private System.Data.DataTable DataTableForCheckProps = new System.Data.DataTable();
       
        /// <summary>
        /// Chosen by the load path (Update, Addnew or Delete) and passed to permission checks and
        /// to the save helper as an int via GetHashCode.
        /// </summary>
        public ActionTypeENUM UpdateAction;

        /// <summary>
        /// Reads and permission checks use the view, while saves go to the table.
        /// </summary>
        public string ViewName = "ViewOA_CashFlowAccounts";
        public string TableName = "OA_CashFlowAccounts";
        public string IDFieldName = "OA_CashFlowAccountsID";

        /// <summary>
        /// Record key, exposed read-only through ID and passed by ref to the save helper, which can
        /// change it.
        /// </summary>
        private int _ID;
        
        public string Account;
        public string AccountName;
        public int OA_AccountsID;
        public bool NotMoneyAccount;

        /// <summary>
        /// Descriptor and result arrays for the list methods, kept apart from the single-record
        /// ones so a list refresh does not disturb a record being edited.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;
        //----------------------------------------------------------------------
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        /// <summary>
        /// Filled by the read helper at index 0 and handed back to the save helper with the
        /// matching MySaveDataToDatabase descriptor.
        /// </summary>
        private DataTable[] WorkingDataTable;

        /// <summary>
        /// Set by DB_BeginTransaction and passed to the commit or rollback call, so both end the
        /// transaction the same way it was begun.
        /// </summary>
        private bool IsExternalDBTransaction;
        
        //############################################################################################################
        public System.Data.DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // Convenience wrapper: the ListFillData result is discarded, so on failure the caller
            // still gets a table, usually an empty one with the view's columns.
            System.Data.DataTable SDataTable = new System.Data.DataTable();
            ListFillData(pActiveDataBase, ref SDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return SDataTable;
        }
        
        /// <summary>
        /// Builds a one-element list descriptor against the view and then delegates to ListRefresh,
        /// which does the actual read.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref System.Data.DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            ActiveDatabase = pActiveDataBase;

            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new System.Data.DataTable[1];
            //----------------------------------------------------------------------
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            // Only a starting value: ListRefresh always overwrites WHERE_String, and Filter_String
            // reaches the query through GetViewPermission there.
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }
        
        /// <summary>
        /// Needs a prior ListFillData call, because it reuses MySaveDataToDatabaseForList and
        /// ActiveDatabase set there; it can be called again with a new filter or sort.
        /// </summary>
        public bool ListRefresh(ref System.Data.DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                // The always-false condition "1=2" returns no rows but still gives the columns, so
                // a caller without read rights gets an empty list rather than an error.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // The permission helper combines the caller's filter with the view's access rules
                // into the final WHERE text.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
            }
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection, ref  DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");

                // After a failed read, it retries with "1=2" and no ordering so the list still
                // receives an empty table with the view's columns; this retry's result is not
                // checked.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                    ActiveDatabase.DBConnection, ref  DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                // Any exception from taking the retry result is swallowed, so the method still
                // returns false after logging the first error.
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                {
                    
                }
                return false;
            }

            ListDataTable = WorkingDataTableForList[0];
            return true;
        }
        
        /// <summary>
        /// Refreshes a single row of an existing list table by key, using the DataBase passed in
        /// here rather than the stored one; the key column comes from the IDFieldName field.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, System.Data.DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }
        
        /// <summary>
        /// Loads by account code; GetProperties resolves the code to OA_AccountsID through
        /// OA_Accounts.
        /// </summary>
        public bool Get(string pAccount, DataBase pActiveDataBase)
        {
            Account = pAccount;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, false);
        }
        /// <summary>
        /// Loads by this table's own key.
        /// </summary>
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }
        
        /// <summary>
        /// Loads by the linked OA_Accounts key; ClearPublicVariables leaves OA_AccountsID alone, so
        /// the value set here survives into the WHERE clause.
        /// </summary>
        public bool Get(int pOA_AccountsID, DataBase pActiveDataBase)
        {
            OA_AccountsID = pOA_AccountsID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, false, true);
        }

        
        /// <summary>
        /// GetValueByID takes precedence over GetValueByAccountID; with both false, the lookup uses
        /// the Account string.
        /// </summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID, bool GetValueByAccountID=false)
        {
            UpdateAction = pUpdateAction;
            // Clears only what the chosen lookup does not need: Account when loading by ID, _ID
            // otherwise.
            ClearPublicVariables(GetValueByID);
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                // Without read rights it returns false before building any descriptor, so Update
                // would then work with whatever a previous load left behind.
                return false;
            }
            //----------------------------------------------------------------------
            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];
            //----------------------------------------------------------------------
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            if (GetValueByID == true)
            {
                // For example, _ID = 42 gives "WHERE OA_CashFlowAccountsID = 42".
                MySaveDataToDatabase[0].WHERE_String = "WHERE " +  IDFieldName + " = " + _ID; 
            }
            else if (GetValueByAccountID == true)
            {
                MySaveDataToDatabase[0].WHERE_String = "WHERE [OA_AccountsID]=" + MyDORVOTRO_Tools.GetStringValue(OA_AccountsID.ToString());
            }
            else
            {
                // The code is trimmed and single quotes are doubled, so " 10'1 " becomes N'10''1';
                // the subquery lets one account code match its OA_AccountsID values.
                MySaveDataToDatabase[0].WHERE_String = "WHERE [OA_AccountsID] IN (SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [Account]=N'" + Account.Trim().Replace("'", "''") + "')";
            }
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            //**********************************************************************
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Update, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            // For any action other than Addnew, an empty result means the record was not found, so
            // the load fails.
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew)
            {
                if (DataTable_.Rows.Count == 0)
                {
                    return false;
                }
            }
            // Only the first row is used, even if the account-code filter matched several rows.
            if (DataTable_.Rows.Count > 0)
            {
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                NotMoneyAccount = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["NotMoneyAccount"].ToString().Trim());
                OA_AccountsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_AccountsID"].ToString());
                // Account and AccountName are looked up from OA_Accounts, so the stored code
                // replaces the caller's input, for example an untrimmed string.
                Account = MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "OA_AccountsID=" + OA_AccountsID.ToString(),ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                AccountName = MyDORVOTRO_Tools.GetValue("Name", "OA_Accounts", "OA_AccountsID=" + OA_AccountsID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                
            }

            return true;
        }
        
        /// <summary>
        /// PrepareNewProperties(true) clears Account but keeps _ID; the save helper receives _ID by
        /// ref.
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(true);
        }

        /// <summary>
        /// NotMoneyAccount is always reset, but OA_AccountsID and AccountName keep their values.
        /// </summary>
        private void ClearPublicVariables(bool GetValueByID)
        {
            if (GetValueByID == true)
            {
                Account = "";
            }
            else
            {
               _ID =0;
            }
            NotMoneyAccount = false;
        }

        private bool PrepareNewProperties(bool GetByID)
        {
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables(GetByID);
            //----------------------------------------------------------------------
            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];
            //----------------------------------------------------------------------
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // SetProperties later writes Rows[0], so the table read here with the Addnew action
            // must contain a row for the new record.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            //**********************************************************************
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Addnew, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            return true;
        }
        
        /// <summary>
        /// Copies only the columns this table owns; Account and AccountName belong to OA_Accounts
        /// and are never written back.
        /// </summary>
        private void SetProperties()
        {
           DataTable_.Rows[0]["NotMoneyAccount"] = NotMoneyAccount;
            DataTable_.Rows[0]["OA_AccountsID"] = OA_AccountsID;
        }

        /// <summary>
        /// Field values go into the row first, so the permission check in IsActionEnable sees the
        /// data about to be saved.
        /// </summary>
        public bool Update()
        {
            SetProperties();
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }
            if (!CheckProperties(UpdateAction))
            {
                return false;
            }
            //**********************************************************************
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref  ActiveDatabase.oCeTrans, ref  ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            //**********************************************************************
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            //**********************************************************************
            bool SaveResult = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "NotMoneyAccount", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);
            // On failure it rolls back first, then logs the error with RecordVisualizer output put
            // in front of the helper's description.
            if (SaveResult == false)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref  ActiveDatabase.oCeTrans, ref  ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "DBUpdateAction", "DORVOTRO_Administrate");
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref  ActiveDatabase.oCeTrans, ref  ActiveDatabase.oTrans);
            //**********************************************************************
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][this.IDFieldName].ToString());
            return true;
        }
        //----------------------------------------------------------------------
        public int ID
        {
            get{return _ID;}
        }

        /// <summary>
        /// Loads the record with the Delete action, so the permission and save steps in RealDelete
        /// receive that action.
        /// </summary>
        public bool DeleteByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, true))
            {
                return false;
            }
            return RealDelete();
        }
        //----------------------------------------------------------------------
        public bool Delete(int pOA_AccountsID, DataBase pActiveDataBase)
        {
            OA_AccountsID = pOA_AccountsID;
            ActiveDatabase = pActiveDataBase;
            // Loads by OA_AccountsID; if several rows match, the delete descriptors come from the
            // same load that used only the first row for the fields.
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, false, true))
            {
                return false;
            }
            return RealDelete();
        }
        
        /// <summary>
        /// Reuses the descriptors and table from the preceding GetProperties call and skips
        /// CheckProperties, unlike Update.
        /// </summary>
        private bool RealDelete()
        {
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }

            //**********************************************************************
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref  ActiveDatabase.oCeTrans, ref  ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            //**********************************************************************
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            //**********************************************************************
            bool SaveResult = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "NotMoneyAccount", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);
            if (SaveResult == false)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref  ActiveDatabase.oCeTrans, ref  ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RealDelete", "DORVOTRO_Administrate");
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref  ActiveDatabase.oCeTrans, ref  ActiveDatabase.oTrans);
            return true;
        }
        
        /// <summary>
        /// Builds an error prefix such as "OA_CashFlowAccountsID=42 [1000]" followed by a newline.
        /// </summary>
        private string RecordVisualizer()
        {
            return IDFieldName +"=" + _ID.ToString() + " [" + this.Account + "]" + "\n";
        }
      
        /// <summary>
        /// Accepts every action in all cases; Update calls it after the permission check.
        /// </summary>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            return true;
        }

    }
}
