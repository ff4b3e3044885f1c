/*
 * Reads, creates, edits and deletes one diary record and, separately, records from the
 * dedicated-days table, and also fills list tables from the diary view. All database work goes
 * through a DORVOTRO_Tools helper, which is handed the connections, transactions and timeout
 * carried by a DataBase object. Get, AddNew or Delete must run first: they set ActiveDatabase and
 * UpdateAction and load the row that Update later writes back. ListFillData must likewise run
 * before ListRefresh. UpdateAction is shared by both record kinds, so the last load call decides
 * what the next Update does.
 */
using GalmeBex;
using System;
using System.Data;
using System.Linq;

namespace OA_BusinessObject
{
    /// <summary>
    /// This is type of Diary object. It contains of all fields, properties and actions.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class Diary
    {

        #region VARIAVELS

        /// <summary>
        /// Performs every read, save and transaction call; after a failure its ErrorNumber,
        /// ErrorDescription and ErrorCommand are copied into the error entries added below.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();
        /// <summary>
        /// Used only to fetch the server date for default diary dates.
        /// </summary>
        private Tools MyTools = new Tools();

        /// <summary>
        /// Set by ListFillData, Get, AddNew and Delete (and their dedicated-days forms);
        /// ListRefresh, ListSynchronizeOneRecord and both Update methods rely on an earlier call
        /// having set it.
        /// </summary>
        private DataBase ActiveDatabase;
        
        /// <summary>
        /// Shared by the diary and dedicated-days paths. For example, Get(5, db) followed by
        /// AddNew_DiaryDedicatedDays(db) leaves it at AddNew, so a following Update() runs with the
        /// AddNew action.
        /// </summary>
        public GalmeBex.ActionTypeENUM UpdateAction;  //0=AddNew; 1=Edit; 2=Delete
      
        /// <summary>
        /// Holds the rows read by GetProperties; SetProperties and Update read and write row 0, so
        /// a row must be present.
        /// </summary>
        public DataTable DiaryDataTable = new DataTable();  
        /// <summary>
        /// Holds the rows read by GetProperties_DiaryDedicatedDays; only row 0 is copied to and
        /// from the public fields.
        /// </summary>
        public DataTable DiaryDedicatedDaysDataTable = new DataTable();  

        /// <summary>
        /// Views are used for listing and permission checks; the table names below are used for
        /// reads and writes of single records.
        /// </summary>
        public string ViewName = "ViewOA_Diary";
        public string DiaryDedicatedDays_ViewName = "ViewOA_DiaryDedicatedDays";

        public string TableName = "OA_Diary";
        public string DiaryDedicatedDays_TableName = "OA_DiaryDedicatedDays";

        public string IDFieldName = "OA_DiaryID";
        public string DiaryDedicatedDays_IDFieldName = "OA_DiaryDedicatedDaysID";

        /// <summary>
        /// Reset to 0 only when loading for AddNew; after a successful Update it is re-read from
        /// row 0.
        /// </summary>
        int _ID;  //main ID (primary key from OA_Diary)
        int _IDDiaryDedicatedDays;

        /// <summary>
        /// Public fields mirror the Date, Done, Task and OA_UsersID columns of row 0;
        /// DiaryDedicatedDaysDate mirrors the Date column of the dedicated-days row.
        /// </summary>
        public DateTime DiaryDate;
        public bool Done;
        public string Task;
        public int OA_UsersID;
        public DateTime DiaryDedicatedDaysDate;




        //-------------------- Lists Variables ----------------------------------------

        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList; 
        /// <summary>
        /// One-element arrays for the list path, recreated on each ListFillData call.
        /// </summary>
        private DataTable[] WorkingDataTableForList; 

        /// <summary>
        /// Adapters are passed by reference only in the list path; the single-record reads use a
        /// helper overload without adapters.
        /// </summary>
        private System.Data.SqlClient.SqlDataAdapter DBSqlDataAdapter; //SQL.
        private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;  //CE SQL






        #endregion

        //--------------------- Lists -------------------------------


        /// <summary>
        /// Return data table !
        /// </summary>
        /// <param name="pActiveDataBase"></param>
        /// <param name="SELECT_TOP_RecordsCount"></param>
        /// <param name="Filter_String"></param>
        /// <param name="SORT_String"></param>
        /// <returns></returns>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // Replaced through the ref argument by ListFillData; if that assignment never happens,
            // the caller gets this empty table.
            DataTable ListDataTableList = new DataTable();
            // The bool result is dropped, so on failure the caller still receives a table,
            // normally the empty result of ListRefresh's fallback read.
            ListFillData(pActiveDataBase, ref ListDataTableList, SELECT_TOP_RecordsCount, Filter_String, SORT_String);

            return ListDataTableList;
        }

        /// <summary>
        /// Fill data to DataTable !
        /// </summary>
        /// <param name="pActiveDataBase"></param>
        /// <param name="ListDataTable"></param>
        /// <param name="SELECT_TOP_RecordsCount"></param>
        /// <param name="Filter_String"></param>
        /// <param name="SORT_String"></param>
        /// <returns></returns>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            ActiveDatabase = pActiveDataBase;
            
            // Fresh arrays on each call, so settings from an earlier list query don't carry over.
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];

            // Lists read from the view, not from the table.
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }

        /// <summary>
        /// Needs ListFillData to have run first, because it indexes element 0 of the list arrays
        /// and uses ActiveDatabase. It rebuilds the WHERE clause and sort order on every call.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // Without read permission, the condition "1=2" matches no row, so the list comes back
            // empty instead of failing.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2"; //clearRecordset on permision
            }
            else
            {
                // The caller's filter is passed to GetViewPermission, whose result replaces the
                // WHERE clause.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            }


            // The list path passes -1 as its action code.
            if (MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting");

                // The fallback re-read uses a condition that never matches and no sort, and its
                // own result is not checked.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2"; //clearRecordset.
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

                // Any exception from this assignment is swallowed, leaving the caller's table
                // unchanged.
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                {
                }

                // Returns false even though ListDataTable may now hold the empty fallback result.
                return false;
            }

            // On success the caller's reference points at the helper's working table.
            ListDataTable = WorkingDataTableForList[0];

            return true;
        }

        /// <summary>
        /// Synchronize ListDataTable !
        /// Only one record is synchronized for better performance !
        /// </summary>
        /// <param name="ListDataTable"></param>
        public void ListSynchronizeOneRecord(DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {

            // Refreshes the row for ID_Values in the caller's table through the helper, using
            // ActiveDatabase's connections and transactions, so a prior call must have set
            // ActiveDatabase.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord( ListDataTable,  ViewName,  IDFieldName, ID_Values,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);




        }


        //--------------------------- Faces -----------------------------------
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            // _ID must be set before GetProperties, which builds its WHERE clause from it.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        /// <summary>
        /// With the Update action, GetProperties_DiaryDedicatedDays reads with an empty WHERE
        /// string; only the first returned row is copied into the fields.
        /// </summary>
        public bool Get_DiaryDedicatedDays(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return GetProperties_DiaryDedicatedDays(ActionTypeENUM.ActionType_Update);
        }

        /// <summary>
        /// Sets UpdateAction, resets the public fields, checks read permission, builds the read
        /// settings, reads, then copies row 0 into the fields. UpdateAction is set first because
        /// ClearPublicVariables tests it.
        /// </summary>
        private bool GetProperties(GalmeBex.ActionTypeENUM pUpdateAction)
        {
            UpdateAction = pUpdateAction;
            ClearPublicVariables();
            // Returns false without adding an error entry.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName)) { return false; }

            // The arrays are created once per instance and reused; their settings are overwritten
            // on each call.
            if (MySaveDataToDatabase == null)
            {
                MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
                WorkingDataTable = new DataTable[1];
            }

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            if (pUpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            }
            else
            {
                // For example, _ID = 42 gives "WHERE OA_DiaryID = 42".
                MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            }
            MySaveDataToDatabase[0].ViewForPermission = ViewName;


            // The action is passed to the helper as its hash code.
            if (MyDORVOTRO_Tools.ReadDataFromDatabase(UpdateAction.GetHashCode(), MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }

            DiaryDataTable = WorkingDataTable[0];


            if (pUpdateAction != ActionTypeENUM.ActionType_Addnew)
            {
                // When no row matches, the fields keep the defaults from ClearPublicVariables and
                // the method still returns true.
                if (DiaryDataTable.Rows.Count != 0)
                {
			    
			        _ID = int.Parse(DiaryDataTable.Rows[0][IDFieldName].ToString().Trim());
                    // The direct cast needs Date to hold a DateTime; a DBNull value would throw.
                    DiaryDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DiaryDataTable.Rows[0]["Date"], true);
                    Done = MyDORVOTRO_Tools.GetBooleanValue(DiaryDataTable.Rows[0]["Done"].ToString().Trim());
                    Task = DiaryDataTable.Rows[0]["Task"].ToString().Trim();
                    OA_UsersID = MyDORVOTRO_Tools.GetIntValue(DiaryDataTable.Rows[0]["OA_UsersID"].ToString().Trim());
			    
                }
            }
            else //AddNew
            {
                //DefaultValuesForNew

                DiaryDate = DateTime.Parse(MyTools.GetServerDateTime(ActiveDatabase).ToString("yyyy-MM-dd")); 
                // New records default to the user held by ActiveDatabase.
                OA_UsersID = ActiveDatabase.OA_UsersID; 
            }

            return true;
        }


        /// <summary>
        /// Same sequence for the dedicated-days table. The WHERE clause depends on the action: ID 0
        /// for AddNew, _IDDiaryDedicatedDays for Delete, and an empty string for any other action.
        /// </summary>
        private bool GetProperties_DiaryDedicatedDays(GalmeBex.ActionTypeENUM pUpdateAction)
        {

            UpdateAction = pUpdateAction;
            ClearPublicVariables_DiaryDedicatedDays();
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName)) { return false; }

            if (DiaryDedicatedDays_MySaveDataToDatabase == null)
            {
                DiaryDedicatedDays_MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
                DiaryDedicatedDays_WorkingDataTable = new DataTable[1];
            }

            DiaryDedicatedDays_MySaveDataToDatabase[0].TableName = DiaryDedicatedDays_TableName;
            DiaryDedicatedDays_MySaveDataToDatabase[0].ID_FieldName = DiaryDedicatedDays_IDFieldName;
            if (pUpdateAction == ActionTypeENUM.ActionType_Addnew) //AddNew
            {
                DiaryDedicatedDays_MySaveDataToDatabase[0].WHERE_String = "WHERE " + DiaryDedicatedDays_IDFieldName + " = 0";
            }
            else if (pUpdateAction == ActionTypeENUM.ActionType_Delete) //Delete
            {
                // _IDDiaryDedicatedDays was set by Delete_DiaryDedicatedDays;
                // ClearPublicVariables_DiaryDedicatedDays zeroes it only for AddNew, so here it
                // survives.
                DiaryDedicatedDays_MySaveDataToDatabase[0].WHERE_String = "WHERE " + DiaryDedicatedDays_IDFieldName + " = " + _IDDiaryDedicatedDays;
            }
            else
            {
                DiaryDedicatedDays_MySaveDataToDatabase[0].WHERE_String = "";
            }
            DiaryDedicatedDays_MySaveDataToDatabase[0].ViewForPermission = ViewName;


            if (MyDORVOTRO_Tools.ReadDataFromDatabase(UpdateAction.GetHashCode(), DiaryDedicatedDays_MySaveDataToDatabase, DiaryDedicatedDays_WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties_DiaryDedicatedDays", "DORVOTRO_Accounting");
                return false;
            }

            DiaryDedicatedDaysDataTable = DiaryDedicatedDays_WorkingDataTable[0];
            if (pUpdateAction != ActionTypeENUM.ActionType_Addnew)
            {
                if (DiaryDedicatedDaysDataTable.Rows.Count != 0)
                {
                    // The ID and date come from row 0 only; any further rows are ignored.
                    _IDDiaryDedicatedDays = int.Parse(DiaryDedicatedDaysDataTable.Rows[0][DiaryDedicatedDays_IDFieldName].ToString().Trim());
                    DiaryDedicatedDaysDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DiaryDedicatedDaysDataTable.Rows[0]["Date"], true);

                }
            }


            return true;
        }



        /// <summary>
        /// Loads with the AddNew action, so a following Update runs as an insert-type action with
        /// the defaults set here.
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Addnew);
        }

        public bool AddNew_DiaryDedicatedDays(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return GetProperties_DiaryDedicatedDays(ActionTypeENUM.ActionType_Addnew);
        }



        /// <summary>
        /// Called by GetProperties after UpdateAction is set. Each call fetches the server date,
        /// which is one more database round trip.
        /// </summary>
        private void ClearPublicVariables()
        {
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew) { _ID = 0; }
            // Formatting as yyyy-MM-dd and parsing back drops the time, so a server time of
            // 14:35:10 becomes 00:00:00 of the same day.
            DiaryDate = DateTime.Parse(MyTools.GetServerDateTime(ActiveDatabase).ToString("yyyy-MM-dd")); 
            Done = false;
            Task = "";
            OA_UsersID = ActiveDatabase.OA_UsersID; 
        }
        private void ClearPublicVariables_DiaryDedicatedDays()
        {

            if (UpdateAction == ActionTypeENUM.ActionType_Addnew) { _IDDiaryDedicatedDays = 0; }
            // Unlike the diary date, this default comes from the local clock and keeps the time of
            // day.
            DiaryDedicatedDaysDate = DateTime.Now; 

        }


        /// <summary>
        /// Writes the public fields into row 0; if DiaryDataTable has no rows, indexing row 0
        /// throws.
        /// </summary>
        private void SetProperties()
        {

            DiaryDataTable.Rows[0]["Date"] = DiaryDate;
            DiaryDataTable.Rows[0]["Done"] = Done;
            DiaryDataTable.Rows[0]["Task"] = Task;
            // A user ID of 0 is stored as DBNull.
            if (OA_UsersID == 0) 
            { 
                DiaryDataTable.Rows[0]["OA_UsersID"] = System.DBNull.Value; 
            } 
            else 
            { 
                DiaryDataTable.Rows[0]["OA_UsersID"] = OA_UsersID;
            }
        }

        private void SetProperties_DiaryDedicatedDays()
        {
            DiaryDedicatedDaysDataTable.Rows[0]["Date"] = DiaryDedicatedDaysDate;

        }

        /// <summary>
        /// Update ! 
        /// </summary>
        /// <returns></returns>
        public bool Update()
        {
            // Runs before the permission check, so IsActionEnable sees the edited row.
            SetProperties();

            // Returns false before any transaction is opened and without adding an error entry.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DiaryDataTable)) { return false; }

            // The helper sets IsExternalDBTransaction by reference, and the same flag is passed to
            // the rollback or commit below, so begin and end must stay paired within one method.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref this.IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            // _ID is passed by reference, so the helper can change it; "Task" is handed over as a
            // field name.
            bool Result = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Task", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);

            if (!Result)
            {
                // Rolls back before logging, so the error entry is added after the transaction has
                // ended.
                MyDORVOTRO_Tools.DB_RollbackTransaction(this.IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

                // RecordVisualizer prefixes the error text with, for example, "OA_DiaryID=42\n".
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate");
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(this.IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            // After the commit, _ID is re-read from row 0, so the ID property reflects the row as
            // saved.
            _ID = int.Parse(DiaryDataTable.Rows[0][IDFieldName].ToString());

            return true;

        }

        /// <summary>
        /// Same order as Update: copy fields, check permission, begin transaction, save, then roll
        /// back or commit. "Date" is passed where Update passes "Task".
        /// </summary>
        public bool Update_DiaryDedicatedDays()
        {
            SetProperties_DiaryDedicatedDays();

            if (!ActiveDatabase.IsActionEnable(UpdateAction, DiaryDedicatedDays_ViewName, DiaryDedicatedDays_TableName, DiaryDedicatedDaysDataTable)) { return false; }

            MyDORVOTRO_Tools.DB_BeginTransaction(ref this.IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), DiaryDedicatedDays_MySaveDataToDatabase);
            bool Result = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _IDDiaryDedicatedDays, -1, "Date", DiaryDedicatedDays_MySaveDataToDatabase, DiaryDedicatedDays_WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!Result)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(this.IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "Update_DiaryDedicatedDays", "DORVOTRO_Accounting");
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(this.IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            // Re-read after the commit, as in Update.
            _IDDiaryDedicatedDays = int.Parse(DiaryDedicatedDaysDataTable.Rows[0][DiaryDedicatedDays_IDFieldName].ToString());

            return true;

        }



        /// <summary>
        /// Deletes Diary by ID!
        /// </summary>
        /// <param name="pID"></param>
        /// <param name="pActiveDataBase"></param>
        /// <returns></returns>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            // The row is loaded with the Delete action first; RealDelete runs only if that load
            // returns true, which includes the case where no row matched.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete)) { return false; }
            return RealDelete();
        }

        public bool Delete_DiaryDedicatedDays(int pID, DataBase pActiveDataBase)
        {
            _IDDiaryDedicatedDays = pID;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties_DiaryDedicatedDays(ActionTypeENUM.ActionType_Delete)) { return false; }
            return RealDelete_DiaryDedicatedDays();
        }

        /// <summary>
        /// Sets the Delete action itself instead of relying on the caller, then follows the same
        /// transaction pattern as Update, with an empty field name.
        /// </summary>
        private bool RealDelete()
        {
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DiaryDataTable)) { return false; }

            MyDORVOTRO_Tools.DB_BeginTransaction(ref this.IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            bool Result = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!Result)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(this.IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate");
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(this.IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            return true;
        }

        /// <summary>
        /// Builds "name=value" plus a newline for error text; for example, _ID 7 gives
        /// "OA_DiaryID=7\n".
        /// </summary>
        private string RecordVisualizer()
        {
            string Result = IDFieldName + "=" + this._ID.ToString() + "\n";
            return Result;
        }


        /// <summary>
        /// Dedicated-days counterpart of RealDelete; it goes from the permission check straight to
        /// the transaction and save.
        /// </summary>
        private bool RealDelete_DiaryDedicatedDays()
        {
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, DiaryDedicatedDays_ViewName, DiaryDedicatedDays_TableName, DiaryDedicatedDaysDataTable)) { return false; }
            MyDORVOTRO_Tools.DB_BeginTransaction(ref this.IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            bool Result = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _IDDiaryDedicatedDays, -1, "", DiaryDedicatedDays_MySaveDataToDatabase, DiaryDedicatedDays_WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!Result)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(this.IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate");
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(this.IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }



        #region Properties

        /// <summary>
        /// Read-only; changed through Get, Delete, the AddNew reset and the re-read after Update.
        /// </summary>
        public int ID
        {
            get { return _ID; }
        }
        public int IDDiaryDedicatedDays
        {
            get { return _IDDiaryDedicatedDays; }
        }

        #endregion

        //--------------------------------------------- Base functions ---------------------------

        #region Base functions


        DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        /// <summary>
        /// Created lazily by GetProperties_DiaryDedicatedDays and reused by its Update and delete
        /// paths.
        /// </summary>
        DORVOTRO_Tools.SaveDataToDatabasestruct[] DiaryDedicatedDays_MySaveDataToDatabase;

        /// <summary>
        /// Working tables filled by the helper; element 0 becomes DiaryDataTable or
        /// DiaryDedicatedDaysDataTable.
        /// </summary>
        DataTable[] WorkingDataTable;
        DataTable[] DiaryDedicatedDays_WorkingDataTable;


         /// <summary>
         /// Filled by DB_BeginTransaction and read back by the matching commit or rollback.
         /// </summary>
         bool IsExternalDBTransaction;


        #endregion
    }
}
