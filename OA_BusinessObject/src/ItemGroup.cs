/*
 * Loads, creates, edits and deletes single item-group records that carry an ID and a name, and
 * reads filtered lists of them. Get, GetByID or AddNew must be called before Update, since they
 * set the database, the loaded row and the save description that Update reuses. Lists use the view
 * together with the database's read permission, while single records use the table. Update and
 * Delete run their save inside a transaction, roll it back and log an error on failure, and commit
 * on success.
 */
using System;
using System.Data;
using System.Reflection;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// این کلاس آیتم گروه عیب و خطا می باشد
    /// </summary>
    [ComVisible(true)]
    public class ItemGroup
    {
        /// <summary>
        /// Helper that runs every read, save and transaction call for this object and exposes the
        /// error number, description and command after a failure.
        /// </summary>
        DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Holds the single row loaded by GetProperties or PrepareNewProperties; SetProperties
        /// writes Name into its first row before saving.
        /// </summary>
        DataTable DataTable_ = new DataTable();
        DataTable DataTableForCheckProps = new DataTable();
        /// <summary>
        /// Set by Get, GetByID, AddNew, Delete and ListFillData; the other methods use it without
        /// setting it, so one of these must run first.
        /// </summary>
        DataBase ActiveDatabase;

        public string ViewName = "ViewOA_ItemGroup";   // این نام برای دسترسی به زیر بخش سیستم در نظر گرفته شده است
        public string TableName = "OA_ItemGroup";
        public string IDFieldName = "OA_ItemGroupID";
        public ActionTypeENUM UpdateAction; //تعیین نوع اقدام بروزآوری داده ها 

        #region "Private Variables"
        private int _ID;
        private string _Name = "";
        #endregion

        #region "Public Variables"
        public int ID
        {
            get { return _ID; }
        }

        public string Name
        {
            get { return _Name; }
            // Every Environment.NewLine sequence is removed, so on Windows "A\r\nB" becomes "AB";
            // a null value throws because Replace is called on it.
            set { _Name = value.Replace(Environment.NewLine, ""); }
        }


        #endregion

        #region "Get List public methods"

        /// <summary>
        /// Read description and result table for list reads, kept as fields so ListRefresh can run
        /// again with a new filter or sort without rebuilding them.
        /// </summary>
        DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        DataTable[] WorkingDataTableForList;

        /// <summary>
        /// Returns a new table filled by ListFillData; a failed read is logged on the database and
        /// still returns the table.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable ListDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref ListDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return ListDataTable;
        }

        /// <summary>
        /// Builds a one-entry read description for the view and hands it to ListRefresh. The WHERE
        /// string set here from _ID is replaced in ListRefresh, so the filter that takes effect is
        /// the permission-based one.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            ActiveDatabase = pActiveDataBase;

            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];

            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].WHERE_String = "[OA_ItemGroupID] = " + _ID;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            // A SELECT_TOP_RecordsCount of 0 is the default passed through to the read helper.
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }

        /// <summary>
        /// Needs ListFillData to have run first, because the description array and ActiveDatabase
        /// are set there.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            // When the table cannot be read, "1=2" matches no rows, so the caller gets an empty
            // list instead of an error.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            else
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Update, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                // The failure is logged before the retry so the helper's error details are
                // recorded before the second read runs.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";    // در صورت خطا تمامی رکوردها فیلتر می شود
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";     // و مرتب سازی حذف می شود 
                // The result of this second read is not checked; its purpose is to put an empty
                // table, with no rows, into the working array.
                MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Update, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try
                {
                    // The try keeps an exception here from hiding the false result below.
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch { }
                return false;
            }


            ListDataTable = WorkingDataTableForList[0];
            return true;

        }

        /// <summary>
        /// Refreshes one row of an existing list table from the database, for example after that
        /// record was saved, so the whole list need not be reloaded.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }


        #endregion


        DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        DataTable[] WorkingDataTable;
        SqlDataAdapter DBSqlDataAdapter;
        SqlCeDataAdapter DBCeSqlCeDataAdapter;
        bool IsExternalDBTransaction = false;


        #region Get & Delete

        /// <summary>
        /// Loads the record with the given ID into ID and Name; returns false if the table is
        /// unreadable, the read fails or no row matches.
        /// </summary>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        public bool GetByID(Int32 pID, DataBase pActiveDataBase)
        {
            this._ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        /// <summary>
        /// Shared loader for Get, GetByID and Delete. It records the action, clears Name, then
        /// reads the single row from the table, with the view supplying the permission check.
        /// </summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction)
        {
            UpdateAction = pUpdateAction;
            ClearPublicVariables();

            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                return false;

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // For _ID = 5 the condition is "WHERE OA_ItemGroupID = 5".
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Update, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }

            DataTable_ = WorkingDataTable[0];

            // Except when adding, an empty result means the ID does not exist; false is returned
            // without logging an error.
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0)
                return false;

            // The ID is read back from the row and replaces the value that was requested.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
            Name = DataTable_.Rows[0]["Name"].ToString().Trim();

            return true;
        }


        /// <summary>
        /// Prepares an empty record for insertion; set Name and then call Update to save it.
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(true);
        }

        private void ClearPublicVariables()
        {
            // _ID is reset only when adding, so Get and Delete keep the ID they are loading.
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew) _ID = 0;
            Name = "";
        }

        private bool PrepareNewProperties(bool GetAccountInfoByID)
        {
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables();

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // ID 0 is used to read the table structure for a new record.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Addnew, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
                return false;
            }

            DataTable_ = WorkingDataTable[0];
            return true;
        }

        #endregion


        #region "Update/Delete/CheckProperties"

        private void SetProperties()
        {
            DataTable_.Rows[0]["Name"] = Name;
        }

        /// <summary>
        /// Saves the loaded or new record using the action chosen by the last Get, GetByID or
        /// AddNew.
        /// </summary>
        public bool Update()
        {

            // The row must hold the current Name before IsActionEnable, because that check
            // receives DataTable_.
            SetProperties();

            // The permission and property checks run before the transaction begins, so a rejected
            // action leaves no transaction open.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            if (!CheckProperties(UpdateAction)) return false;

            // IsExternalDBTransaction is filled here by reference and passed to the commit or
            // rollback below.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            // The -1 and "Name" arguments are passed to the helper unchanged; _ID is passed by
            // reference so the save can update it.
            bool ItemSaveResult = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);

            if (!ItemSaveResult)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                // RecordVisualizer puts the ID and name at the front of the logged error text.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate");
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            // Re-reading the ID from the saved row gives ID its value once a new record has been
            // stored.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            return true;
        }

        private string RecordVisualizer()
        {
            // For ID 5 named "Tools" this gives "OA_ItemGroupID=5 [Tools]" followed by a newline.
            return IDFieldName + "=" + _ID + " [" + Name + "]" + "\n";
        }

        /// <summary>
        /// Loads the record first, so an ID with no row or no read permission returns false before
        /// any transaction starts.
        /// </summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            if (!GetProperties(ActionTypeENUM.ActionType_Delete))
                return false;

            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Uses the description and table that GetProperties built for this ID.
            bool RealSaveResult = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);



            if (!RealSaveResult)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                // The method name logged here is "RealDelete", not "Delete".
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RealDelete", "DORVOTRO_Administrate");
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }

        /// <summary>
        /// Returns true for every action, so Update always goes on to the transaction once the
        /// permission check passes.
        /// </summary>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {

            return true;
        }
        #endregion
    }
}
