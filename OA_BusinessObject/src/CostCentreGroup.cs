/*
 * Reads, adds, edits and deletes rows of the OA_CostCentreGroup table and lists rows through its
 * view, using a DataBase object for connections, transactions, permissions and error logging, and
 * a DORVOTRO_Tools helper for the SQL work. Get, GetByID and AddNew fill Name, Comment and _ID and
 * keep a one-table read in MySaveDataToDatabase, WorkingDataTable and DataTable_. Update writes
 * the fields into the first row of DataTable_ and saves it, so one of those loaders must run
 * first. Delete loads the record and then removes it. ListFillData must run before ListRefresh,
 * since ListRefresh uses the list struct and ActiveDatabase that it sets.
 */
using GalmeBex;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace OA_BusinessObject
{
    [ComVisible(true)]
    public class CostCentreGroup
    {
        /// <summary>
        /// Shared helper; after a failed call its ErrorNumber, ErrorDescription and ErrorCommand
        /// are copied into the error log.
        /// </summary>
        DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Set by every public entry point except Update, ListRefresh and ListSynchronizeOneRecord,
        /// which rely on an earlier call having set it.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// Action passed to the permission check and the save. The loaders set it, and RealDelete
        /// forces the delete action.
        /// </summary>
        public ActionTypeENUM UpdateAction;
        /// <summary>
        /// List reads and permission checks use the view, while single-record reads and saves use
        /// the table.
        /// </summary>
        public string ViewName = "ViewOA_CostCentreGroup";
        public string TableName = "OA_CostCentreGroup";
        public string IDFieldName = "OA_CostCentreGroupID";

        // Variables
        private int _ID;
        private string _Name;
        public String Name
        {
            get { return _Name; }
            set
            {

                // Strips every Environment.NewLine, so "A\r\nB" is stored as "AB" on Windows.
                // Values loaded from the database pass through here too.
                _Name = value.Replace(Environment.NewLine, "");
            }
        }
        public String Comment;

        // DataTable
        // Multi Selected
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        /// <summary>
        /// List state is kept apart from the single-record state, so a list refresh does not
        /// overwrite the record being edited.
        /// </summary>
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Passed by ref to the list read, so the helper can set and reuse it across refreshes.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;



        // Private
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();
        /// <summary>
        /// Read description and result table for the single record, filled by GetProperties or
        /// PrepareNewProperties and reused by Update and RealDelete.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;
        /// <summary>
        /// Set by DB_BeginTransaction and handed to the matching commit or rollback.
        /// </summary>
        private bool IsExternalDBTransaction;

        /// <summary>
        /// Returns a fresh table and does not report failure. After a failed read it holds whatever
        /// ListRefresh could assign.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable ListDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref ListDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return ListDataTable;
        }

        /// <summary>
        /// Stores the database and a one-entry read description for the view. The WHERE text set
        /// here is replaced in ListRefresh.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            ActiveDatabase = pActiveDataBase;
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            // Fill data
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }

        /// <summary>
        /// Only the sort is taken from the arguments. The WHERE text is rebuilt from the permission
        /// rules on every refresh.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // Permissions check
            if ((ActiveDatabase.IsTableReadable(TableName, ViewName) == false))
            {
                // The condition is never true, so no rows come back but the read still runs.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // The caller's filter only reaches the query through whatever GetViewPermission
                // returns for this view, the filter and -1.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            }
            // Read Data ============================================
            if (MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                // After logging, the read is repeated with a condition that matches nothing. This
                // gives the caller a table even though false is returned.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try
                {
                    // Any exception from taking the table is swallowed, so ListDataTable keeps its
                    // previous value.
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                {
                }
                return false;
            }
            else
            {
                ListDataTable = WorkingDataTableForList[0];
            }
            return true;
        }

        /// <summary>
        /// The ActiveDatabase and ViewName parameters hide the fields of the same name, so the
        /// caller's values are used. The ID column always comes from the field IDFieldName.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        /// <summary>
        /// Looks up by name. ClearPublicVariables(false) resets _ID to 0 first, and GetProperties
        /// fills it from the row found.
        /// </summary>
        public bool Get(string pName, DataBase pActiveDataBase)
        {
            Name = pName;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, false);
        }

        /// <summary>
        /// Looks up by ID. Name is cleared before the read and filled from the row.
        /// </summary>
        public bool Get(Int32 pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }
        /// <summary>
        /// Same steps as Get(Int32, DataBase).
        /// </summary>
        public bool GetByID(Int32 pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }
        public int ID
        {
            get { return _ID; }
        }

        /// <summary>
        /// The search key (_ID or Name) must already be set. On a permission or read failure it
        /// returns false with the fields cleared. When the read succeeds but finds no row, the
        /// row-count check returns false unless UpdateAction is 0.
        /// </summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID)
        {
            UpdateAction = pUpdateAction;

            // Clear Public Varibles.
            ClearPublicVariables(GetValueByID);

            // 1) Permission check
            if (ActiveDatabase.IsTableReadable(TableName, ViewName) == false)
            {
                return false;
            }

            // Define tables
            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            // Define table 1
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;

            if (GetValueByID)
            {
                // For _ID = 7 this gives "WHERE OA_CostCentreGroupID = 7".
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            }
            else
            {
                // Single quotes are doubled, so a name like O'Neil becomes N'O''Neil'. The N
                // prefix makes it a Unicode literal.
                MySaveDataToDatabase[0].WHERE_String = "WHERE [Name]=N'" + MyDORVOTRO_Tools.GetStringValue(Name).Replace("'", "''") + "'";
            }

            // Permissions
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            // 1) Read Data into DataSet ============================================
            if (MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            // Set Data to DataTables
            DataTable_ = WorkingDataTable[0];

            // Ask for one record if is not found
            if (UpdateAction != 0)
            {
                // No matching record; the fields stay as ClearPublicVariables left them, apart
                // from the lookup key.
                if (DataTable_.Rows.Count == 0)
                {
                    return false;
                }
            }
            if (DataTable_.Rows.Count >= 0)
            {
                // Copies the first row into the fields, trimmed. Name goes through its setter, so
                // line breaks are removed as well.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                Comment = DataTable_.Rows[0]["Comment"].ToString().Trim();
                Name = DataTable_.Rows[0]["Name"].ToString().Trim();
            }
            
            return true;
        }

        /// <summary>
        /// Prepares a new record; call Update afterwards to insert it.
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(true);
        }

        /// <summary>
        /// Keeps the key used for the lookup: a lookup by ID clears Name, a lookup by name clears
        /// _ID. Comment is always cleared.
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
            Comment = "";
        }

        private bool PrepareNewProperties(bool GetByID)
        {
            // 0 marks the new-record path; GetProperties skips its row-count check only for this
            // value.
            UpdateAction = 0;

            // Clear Public Varibles.
            ClearPublicVariables(GetByID);
            // Needed because ClearPublicVariables(true) clears only Name and leaves _ID unchanged.
            _ID = 0;

            // Define tables
            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            // Define table 1
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // Reads by ID 0, so the table and read description are prepared for the save in
            // Update.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";

            // Permissions
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            // 1) Read Data into DataSet ============================================
            if (MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            // Set Data to DataTables
            DataTable_ = WorkingDataTable[0];
            return true;
        }

        /// <summary>
        /// Writes into the first row of DataTable_, so a loader must have run and left at least one
        /// row.
        /// </summary>
        private void SetProperties()
        {
            DataTable_.Rows[0]["Comment"] = Comment;
            DataTable_.Rows[0]["Name"] = Name;
        }

        public bool Update()
        {
            // Runs before the permission check, so IsActionEnable sees the edited values in
            // DataTable_.
            SetProperties();
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }

            // Проверка совместимости данных. //
            if (CheckProperties(UpdateAction) == false)
            {
                return false;
            }

            // ======================================================= Изменяем даные в базе
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            // The permission rules for the action are set on the read description before the save
            // uses it.
            ActiveDatabase.SetViewPermissionForStruct(((int)UpdateAction), MySaveDataToDatabase);
            // Saves inside the transaction started just above. _ID is passed by ref, so the helper
            // can change it during the save.
            bool DataAccepted = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(((int)UpdateAction), ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (DataAccepted == false)
            {
                // Rollback comes before logging. The logged text starts with RecordVisualizer, so
                // the record can be identified.
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            // Read ID
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            return true;
        }

        /// <summary>
        /// Loads with the delete action, so a missing name returns false before any transaction.
        /// </summary>
        public bool Delete(string pName, DataBase pActiveDataBase)
        {
            Name = pName;
            ActiveDatabase = pActiveDataBase;
            if (GetProperties(ActionTypeENUM.ActionType_Delete, false) == false)
            {
                return false;
            }
            return RealDelete();
        }

        /// <summary>
        /// Same as the name overload, but looks the record up by ID.
        /// </summary>
        public bool Delete(Int32 pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (GetProperties(ActionTypeENUM.ActionType_Delete, true) == false)
            {
                return false;
            }
            return RealDelete();
        }

        /// <summary>
        /// Relies on GetProperties having just filled DataTable_, MySaveDataToDatabase and
        /// WorkingDataTable for this record. Apart from the action, it repeats the save, rollback
        /// and commit sequence of Update.
        /// </summary>
        private bool RealDelete()
        {
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            ActiveDatabase.SetViewPermissionForStruct(((int)UpdateAction), MySaveDataToDatabase);
            bool DataAccepted = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(((int)UpdateAction), ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (DataAccepted == false)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }

        private string RecordVisualizer()
        {
            // For _ID 7 and Name "Sales" this gives "OA_CostCentreGroupID=7 [Sales]\n".
            return IDFieldName + "=" + _ID + " [" + Name + "]" + "\n";
        }

        /// <summary>
        /// The parameter hides the UpdateAction field. Deletes skip the check. Otherwise any other
        /// row with the same Name and a different ID blocks the save. For a new record ID is 0, so
        /// any existing row with that name blocks it. The clashing ID is logged under error 51131.
        /// </summary>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            if (UpdateAction != ActionTypeENUM.ActionType_Delete)
            {
                // 1) Check Name ============================================
                string LocalCheckValue = MyDORVOTRO_Tools.GetValue("SELECT [OA_CostCentreGroupID] FROM [OA_CostCentreGroup] WHERE [Name]=N'" + Name.Replace("'", "''") + "' AND " + IDFieldName + "<>" + ID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // GetValue's result is compared with the empty string, and any other result counts
                // as a clash.
                if (LocalCheckValue != "")
                {
                    ActiveDatabase.ErrorAdd(51131, "", "<T>Name</T> [" + Name + "]" + "\n" + "OA_CostCentreGroupID [" + LocalCheckValue + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }
            return true;
        }
    }
}
