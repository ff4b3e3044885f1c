/*
 * Loads, creates, edits and deletes records of the OA_DebitorCreditorGroup table, which hold an ID
 * and a name, and returns permission-filtered lists from ViewOA_DebitorCreditorGroup. Every
 * database call goes through the shared DORVOTRO_Tools helper, using the connections, transactions
 * and timeout held by the DataBase object. The caller passes that DataBase object in, and the
 * class keeps it in ActiveDatabase for later calls. Update needs a record prepared first by Get,
 * GetByID or AddNew, because it writes into the row those calls load into DataTable_. Delete loads
 * its own record. Failures are logged through ActiveDatabase.ErrorAdd and reported as a false
 * return value.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;

namespace OA_BusinessObject
{
    [ComVisible(true)]
    public class DebitorCreditorGroup
    {
        /// <summary>
        /// One helper instance per object; after a failed call its ErrorNumber, ErrorDescription
        /// and ErrorCommand are copied into the error log.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();

        /// <summary>
        /// Holds the single record loaded by GetProperties or PrepareNewProperties; it is the same
        /// object as WorkingDataTable[0], so edits made here reach the save call.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();

        /// <summary>
        /// Reads for lists and permission checks use the view, while writes and readability checks
        /// name the table.
        /// </summary>
        public string ViewName = "ViewOA_DebitorCreditorGroup";
        public string TableName = "OA_DebitorCreditorGroup";
        public string IDFieldName = "OA_DebitorCreditorGroupID";

        private DataBase ActiveDatabase;
        /// <summary>
        /// Set by GetProperties, PrepareNewProperties and Delete; Update uses it to choose the
        /// permission check and the save mode.
        /// </summary>
        public GalmeBex.ActionTypeENUM UpdateAction;

        private int _ID; //azonosító
        private string _Name; //megnevezés

        /// <summary>
        /// State for the list path; ListRefresh reuses the array that ListFillData allocates, so
        /// ListFillData must run first.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Passed by ref to the read helper, so the adapter it sets up stays with this object
        /// between list refreshes.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;

        /// <summary>
        /// State for the single-record path, filled by GetProperties or PrepareNewProperties and
        /// consumed by Update and Delete.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;

        /// <summary>
        /// DB_BeginTransaction fills this flag by ref, and the same value is handed to the matching
        /// commit or rollback.
        /// </summary>
        private bool IsExternalDBTransaction;

        public int ID
        {
            get
            {
                return _ID;
            }
        }

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // Line breaks are stripped on every assignment, so "A\r\nB" on Windows is stored
                // as "AB"; because Replace is called on the value, assigning null throws.
                _Name = value.Replace(Environment.NewLine, "");
            }
        }

        /// <summary>
        /// Returns a fresh table; if the read fails, the caller gets whatever ListRefresh was able
        /// to place into it, which may be empty.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable DataTable_ = new DataTable(); // DataTable_ a feldolgozott rekordok

            ListFillData(pActiveDataBase, ref DataTable_, SELECT_TOP_RecordsCount, Filter_String, SORT_String);

            return DataTable_;
        }
        /// <summary>
        /// Stores the database for later ListRefresh calls and sets up a one-element query
        /// description against the view.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            ActiveDatabase = pActiveDataBase;

            MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];

            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].WHERE_String = "[OA_DebitorCreditorGroupID] = " + ID;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);

        }
        /// <summary>
        /// Can be called again after ListFillData to re-read the list with a new filter or sort,
        /// without rebuilding the query description.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {

            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            // If the table is unreadable, the always-false condition 1=2 still returns the view's
            // columns but no rows. Otherwise the WHERE clause comes from the database's permission
            // rule combined with the caller's filter.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            }


            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                // On failure, a second read with 1=2 and no ORDER BY tries to give the caller an
                // empty table with the right columns instead of nothing.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

                // The assignment is guarded because the fallback read may also have failed; in
                // that case the caller's table is left as it was.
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
        /// Refreshes one row of an already filled list in place, by its ID value, using the current
        /// connections and transactions.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        /// <summary>
        /// Looks the record up by name: the name is kept as the key, and GetProperties then fills
        /// the ID from the row it finds.
        /// </summary>
        public bool Get(string pName, DataBase pActiveDataBase)
        {
            Name = pName;
            ActiveDatabase = pActiveDataBase;

            return GetProperties(GalmeBex.ActionTypeENUM.ActionType_Update, false);
        }
        /// <summary>
        /// Looks the record up by ID; GetByID below does exactly the same.
        /// </summary>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            return GetProperties(GalmeBex.ActionTypeENUM.ActionType_Update, true);
        }
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            return GetProperties(GalmeBex.ActionTypeENUM.ActionType_Update, true);
        }
        /// <summary>
        /// Loads one record from the table into DataTable_ and copies its fields into _ID and Name.
        /// It returns false when the table is unreadable, the read fails or no row matches, except
        /// in add-new mode.
        /// </summary>
        private bool GetProperties(GalmeBex.ActionTypeENUM pUpdateAction, bool GetValueByID = true)
        {
            UpdateAction = pUpdateAction;

            // Clears only the field that is not used as the lookup key, so the key set by Get
            // survives: by ID, Name is emptied; by name, _ID is set to 0.
            ClearPublicVariables(GetValueByID);

            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            }

            MySaveDataToDatabase = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];


            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;

            if (GetValueByID)
            {

                MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;

            }
            else
            { //név alapján
                // Single quotes are doubled so that the name stays inside the N'' literal; for
                // example, O'Neil becomes N'O''Neil'.
                MySaveDataToDatabase[0].WHERE_String = "WHERE [Name]=N'" + MyDORVOTRO_Tools.GetStringValue(Name).Replace("'", "''") + "'";

            }
            MySaveDataToDatabase[0].ViewForPermission = ViewName;


            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            // Kept in a field so that SetProperties and IsActionEnable can later work on the same
            // row.
            DataTable_ = WorkingDataTable[0];

            if (UpdateAction != GalmeBex.ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0)
            {
                return false;
            }

            // The first row wins if several rows share a name; the values are trimmed before being
            // stored.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
            Name = DataTable_.Rows[0]["Name"].ToString().Trim();

            return true;
        }

        /// <summary>
        /// Puts the object into add-new mode, so that the next Update inserts a record instead of
        /// changing one.
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;

            return PrepareNewProperties(true);
        }
        /// <summary>
        /// Chooses which field to reset, based on which field acts as the lookup key.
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
        }
        /// <summary>
        /// Reads with ID = 0 to obtain the table's structure for a new record, and leaves
        /// UpdateAction as add-new for Update.
        /// </summary>
        private bool PrepareNewProperties(bool GetAccountInfoByID)
        {
            UpdateAction = GalmeBex.ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables(GetAccountInfoByID);

            MySaveDataToDatabase = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];


            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            DataTable_ = WorkingDataTable[0];

            return true;
        }

        /// <summary>
        /// Writes Name back into the loaded row; DataTable_ must already hold a row at index 0.
        /// </summary>
        private void SetProperties()
        {
            DataTable_.Rows[0]["Name"] = Name;
        }
        public bool Update()
        {

            // The row is refreshed before IsActionEnable, so the permission check sees the current
            // Name.
            SetProperties();

            //*********Update Scripts******************

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }

            if (!CheckProperties(UpdateAction))
            {
                return false;
            }


            // The transaction is opened only after all checks pass, so a refusal never leaves a
            // transaction open.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);


            // Applies the permission rules for the current action to the save description before
            // it is written.
            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);

            // Inserts or updates the record according to UpdateAction; _ID is passed by ref, and
            // Name is also passed to the helper.
            bool isSuccess = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);

            if (!isSuccess)
            {
                // A failed save is rolled back before the error is logged; RecordVisualizer adds
                // the record's ID and name to the error text.
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            // The ID is re-read from the saved row, so after an insert _ID holds the key that was
            // stored there.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());

            return true;
        }

        /// <summary>
        /// Formats the record for error messages; for example, ID 5 named Retail gives
        /// "OA_DebitorCreditorGroupID=5 [Retail]\n".
        /// </summary>
        private string RecordVisualizer()
        {
            string Temp;

            Temp = IDFieldName + "=" + _ID.ToString() + " [" + Name + "]\n";

            return Temp;
        }

        /// <summary>
        /// Loads the record first, so an ID that is missing or unreadable returns false before any
        /// transaction starts.
        /// </summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            if (!GetProperties(GalmeBex.ActionTypeENUM.ActionType_Delete, true))
            {
                return false;
            }

            //*********Delete Scripts******************
            UpdateAction = GalmeBex.ActionTypeENUM.ActionType_Delete;

            // The delete permission is checked against the loaded row before the transaction
            // opens.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }


            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // The same save helper performs the delete, because UpdateAction is set to the delete
            // action.
            bool isSuccess = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);

            if (!isSuccess)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);



            return true;
        }

        /// <summary>
        /// Validation hook called by Update; as written, it accepts every record.
        /// </summary>
        private bool CheckProperties(GalmeBex.ActionTypeENUM UpdateAction)
        {
            return true;
        }
    }
}
