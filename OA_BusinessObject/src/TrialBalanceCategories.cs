/*
 * Reads, creates, changes and deletes rows of OA_TrialBalanceCategories, one record at a time.
 * Each row holds two account IDs and a note. The class is usable from COM and .NET. Lists are read
 * from ViewOA_TrialBalanceCategories. Single records are read and saved through the table with
 * DORVOTRO_Tools, using one-element arrays of SaveDataToDatabasestruct and DataTable. Get,
 * GetByID, Delete and DeleteByID first load a row into DataTable_ and the public fields, and
 * AddNew prepares a blank table. Update then copies the fields into Rows[0] and saves inside a
 * transaction that the helper begins and then commits or rolls back.
 */
using System;
using System.Linq;
using GalmeBex;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using static GalmeBex.DORVOTRO_Tools;

namespace OA_BusinessObject
{
    /// <summary>
    /// ComVisible(true) lets COM clients create the class and call its public members. Each entry
    /// point takes the DataBase to use and keeps it for the later save or delete.
    /// </summary>
    [ComVisible(true)]
    public class TrialBalanceCategories
    {
        /// <summary>
        /// Source of the connections, the transactions, the permission checks and the error list.
        /// Every public entry method overwrites it.
        /// </summary>
        private DataBase ActiveDatabase;

        /// <summary>
        /// Set by the last load, add or delete call. Update passes it on to decide between insert
        /// and update, and ClearPublicVariables checks it before resetting _ID.
        /// </summary>
        public ActionTypeENUM UpdateAction = ActionTypeENUM.ActionType_Addnew;

        /// <summary>
        /// Its error fields from the last failed call are copied into ActiveDatabase's error list.
        /// </summary>
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

        /// <summary>
        /// The single record being edited. Rows[0] is read by GetProperties and written by
        /// SetProperties.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();

        /// <summary>
        /// Key of the current record. It starts as the caller's ID, is then replaced by the stored
        /// value, and after Update by the saved row's key.
        /// </summary>
        private int _ID;
        /// <summary>
        /// List reads and permission checks use the view. Single-record reads and saves use
        /// TableName.
        /// </summary>
        public string ViewName = "ViewOA_TrialBalanceCategories";
        public string TableName = "OA_TrialBalanceCategories";
        public string IDFieldName = "OA_TrialBalanceCategoriesID";

        #region Public properties

        /// <summary>
        /// No setter, so callers change the key only through the load, add, update and delete
        /// methods.
        /// </summary>
        public int ID
        {
            get { return _ID; }
        }

        /// <summary>
        /// Parsed with Int32.Parse on load and written back unchanged by SetProperties.
        /// </summary>
        public int AccountsID1;
        public int AccountsID2;
        /// <summary>
        /// Read with ToString, so a DBNull note loads as an empty string.
        /// </summary>
        public string Note;

        #endregion
        #region Class functions

        /// <summary>
        /// Kept apart from the single-record struct and tables, so refreshing a list does not
        /// disturb a record being edited.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Passed by ref to the list read and reused by later ListRefresh calls.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;

        /// <summary>
        /// Returns the table filled by ListFillData and drops its success flag. Failures are seen
        /// only in ActiveDatabase's error list.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase,
            Int32 SELECT_TOP_RecordsCount = 0,
            string Filter_String = "",
            string SORT_String = "")
        {
            DataTable tmpDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref tmpDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return tmpDataTable;
        }

        ///<summary>
        ///Prepare structure for read and write values in database
        ///Call ListRefresh to get data!
        ///</summary>	
        public bool ListFillData(DataBase pActiveDataBase,
			ref DataTable ListDataTable, 
			Int32 SELECT_TOP_RecordsCount = 0, 
            string Filter_String = "",
            string SORT_String = "")
		{
            // Builds a fresh list struct whose TableName is the view, so list rows come from the
            // view.
            ActiveDatabase = pActiveDataBase;
			MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
			WorkingDataTableForList = new DataTable[1];

			MySaveDataToDatabaseForList[0].TableName = ViewName;
			MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
			MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            // ListRefresh replaces this with the result of GetViewPermission before the read.
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            // The first fill happens here. Later calls to ListRefresh reuse the same struct with
            // new filter or sort text.
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
		}
        ///<summary>
        ///Get data from database
        ///</summary>	
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
		{
            // Sort text is set on each refresh, so ordering can change between calls.
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                // A condition that matches nothing. A view the user may not read therefore gives
                // no rows instead of an error.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // The caller's filter reaches the query only through GetViewPermission, which
                // builds the WHERE text for the view.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
            }

			// -1 marks a plain list read. The adapters go by ref so the helper can create or reuse
			// them.
			if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
			{
				// Logs before the retry, because the retry can overwrite the helper's error
				// fields.
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);

				// Retries with a condition matching no rows and no ordering, so filter or sort
				// text that broke the first read is dropped. The retry's result is not checked.
				MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
				MySaveDataToDatabaseForList[0].ORDERBY_String = "";

				MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
				// An exception from this assignment is swallowed, and false is still returned.
				try{ListDataTable = WorkingDataTableForList[0];}catch{}
				return false;
			}

			ListDataTable = WorkingDataTableForList[0];
			return true;
		}

        ///<summary>
        ///Synchronize one record
        ///</summary>	
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            // Uses the DataBase and table given as arguments instead of the stored ActiveDatabase.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }
        /**********************************************************************************
        * 
        * GET FUNCTIONS 
        * 
        **********************************************************************************/

        public bool Get(int pID, DataBase pActiveDataBase)
        {
            // Get and GetByID do the same thing: load the row in update mode so Update changes it
            // in place.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        /// <summary>
        /// Get data from database
        /// </summary>
        /// <param name="GetValueByID">if true, data is get by ID</param>
        /// <returns>true if success</returns>
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID)
        {
            // Must come before ClearPublicVariables. Outside add mode _ID is left alone, so the
            // query uses the requested ID.
            UpdateAction = pUpdateAction;

            ClearPublicVariables();

            // With false, only the fields are cleared and false is returned.
            if (!GetValueByID) return false;
            // Returns false without logging when the table may not be read.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName)) return false;

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // For example, _ID 7 gives "WHERE OA_TrialBalanceCategoriesID = 7".
            if (GetValueByID) MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            // The Update action code is passed here even for a delete load.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Update, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            DataTable_ = WorkingDataTable[0];
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew)
            {
                // Only update or delete mode reaches this method, so an ID with no row returns
                // false and logs nothing.
                if (DataTable_.Rows.Count == 0)
                {
                    //ID not found
                    return false;
                }
            }

            if (DataTable_.Rows.Count >= 0)
            {
                // Takes the key as stored. Int32.Parse throws if an account column is DBNull or is
                // not an integer.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                AccountsID1 = Int32.Parse(DataTable_.Rows[0]["AccountsID1"].ToString().Trim());
                AccountsID2 = Int32.Parse(DataTable_.Rows[0]["AccountsID2"].ToString().Trim());
                // The note is copied without Trim, unlike the numeric columns.
                Note = DataTable_.Rows[0]["Note"].ToString();
            }

            return true;
        }
        /**********************************************************************************
         * 
         * INSERT FUNCTIONS 
         * 
         **********************************************************************************/

        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            // Loads an empty table for a new record. The caller sets AccountsID1, AccountsID2 and
            // Note, then calls Update.
            return PrepareNewProperties(true);
        }

        private void ClearPublicVariables()
        {
            // _ID goes to 0 only in add mode. A load or delete keeps the ID it is about to query.
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                _ID = 0;
            }
            AccountsID1 = 0;
            AccountsID2 = 0;
            // The note is reset to an empty string, not null, so SetProperties writes an empty
            // string unless the caller sets it.
            Note = "";
        }
        /// <summary>
        /// Prepare new data
        /// </summary>
        /// <param name="GetByID">By Get=true or Insert=false; Used for some verifications</param>
        /// <returns>true if success</returns>
        private bool PrepareNewProperties(bool GetByID)
        {
            // Add mode is set first so ClearPublicVariables zeroes _ID and Update later inserts.
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables();

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // Reads with ID 0 and the Addnew action code. The resulting table is the one
            // SetProperties fills.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Addnew, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Administrate", 0);
                return false;
            }
            // DataTable_ and WorkingDataTable[0] now hold the table that Update saves.
            DataTable_ = WorkingDataTable[0];
            return true;
        }

        /**********************************************************************************
        * 
        * SET FUNCTIONS 
        * 
        **********************************************************************************/
        /// <summary>
        /// Save all class properties to the data table newr row
        /// </summary>
		private void SetProperties()
		{	
			// Writes into the first row. The table from AddNew or Get must therefore contain a
			// row, or Rows[0] throws.
			DataTable_.Rows[0]["AccountsID1"] = AccountsID1;
			DataTable_.Rows[0]["AccountsID2"] = AccountsID2;
			DataTable_.Rows[0]["Note"] = Note;
		}

        /**********************************************************************************
        * 
        * UPDATE FUNCTIONS 
        * 
        **********************************************************************************/
        private bool IsExternalDBTransaction = false;

        /// <summary>
		/// Save database data updated by SetProperties
		/// </summary>
		/// <returns>true if success</returns>
		public bool Update()
		{
			//Save data to data table from variables
			SetProperties();

			//Check preparation if action is enabled on database
			if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_)) return false;

			//Actions for insert and update
			if (!CheckProperties(UpdateAction)) return false;

			//Deklare database transaction if not external database transaction
			MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction,
											ActiveDatabase.isDBCompactEdition,
											ActiveDatabase.DBCeConnection, 
											ActiveDatabase.DBConnection, 
											ref ActiveDatabase.oCeTrans, 
											ref ActiveDatabase.oTrans, 
											ActiveDatabase.CommandTimeout);

            // The enum's GetHashCode gives its integer code, matching the int-cast action codes
            // used by the reads.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            // _ID goes by ref so the helper can return the key. "Note" is the column name passed
            // to the helper.
            bool Success = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(),
																			ref _ID,
																			-1,
																			"Note",    //Return if error
																			MySaveDataToDatabase,
																			WorkingDataTable,
																			ActiveDatabase.DBCeConnection,
																			ActiveDatabase.oCeTrans,
                                                                            ActiveDatabase.DBConnection,
																			ActiveDatabase.oTrans,
																			ActiveDatabase.CommandTimeout,
																			ActiveDatabase.MakeActionLog,
																			ActiveDatabase.OA_UsersID,
																			GetType().Name);
			// Rolls back and then logs. The public fields still hold the values that were not
			// saved.
			if(!Success)
			{
                //If there is some problem, make rollback
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction,
													ActiveDatabase.isDBCompactEdition,
													ref ActiveDatabase.oCeTrans, 
													ref ActiveDatabase.oTrans);
				// The description starts with RecordVisualizer's key text, then the helper's own
				// description.
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate", 0);
				return false;
			}
            //If there is all ok, commit transaction
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, 
											ActiveDatabase.isDBCompactEdition,
											ref ActiveDatabase.oCeTrans, 
											ref ActiveDatabase.oTrans);

			//Save new ID to class variable if has new values
			_ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
			// Re-reads the key from the saved row after commit, so an insert leaves the new ID in
			// _ID.
			return true;
		}

        /**********************************************************************************
        * 
        * DELETE FUNCTIONS 
        * 
        **********************************************************************************/

        public bool DeleteByID(int pID, DataBase pActiveDataBase)
        {
            // Delete and DeleteByID behave the same. The record must load in delete mode before
            // RealDelete runs, otherwise false is returned.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            if (!GetProperties(ActionTypeENUM.ActionType_Delete, true)) return false;

            return RealDelete();
        }

        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            if (!GetProperties(ActionTypeENUM.ActionType_Delete, true)) return false;

            return RealDelete();
        }

        /// <summary>
        /// Real delete - make SaveOneToManyDataToDatabase with action type ActionType_Delete
        /// </summary>
        /// <returns>true if success</returns>
        private bool RealDelete()
        {
            // Depends on DataTable_ and MySaveDataToDatabase built by GetProperties for this ID.
            UpdateAction = ActionTypeENUM.ActionType_Delete;

            //Check preparation if action is enabled on database
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_)) return false;

            //Deklare database transaction if not external database transaction
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction,
                                            ActiveDatabase.isDBCompactEdition,
                                            ActiveDatabase.DBCeConnection,
                                            ActiveDatabase.DBConnection,
                                            ref ActiveDatabase.oCeTrans,
                                            ref ActiveDatabase.oTrans,
                                            ActiveDatabase.CommandTimeout);

            // Permission is applied after the transaction begins, as in Update.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            // Saves in delete mode within the transaction, passing "Type" as the column name.
            bool Success = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(),
                                                                            ref _ID,
                                                                            -1,
                                                                            "Type",    //Return if error
                                                                            MySaveDataToDatabase,
                                                                            WorkingDataTable,
                                                                            ActiveDatabase.DBCeConnection,
                                                                            ActiveDatabase.oCeTrans,
                                                                            ActiveDatabase.DBConnection,
                                                                            ActiveDatabase.oTrans,
                                                                            ActiveDatabase.CommandTimeout,
                                                                            ActiveDatabase.MakeActionLog,
                                                                            ActiveDatabase.OA_UsersID,
                                                                            GetType().Name);
            // On failure the transaction is rolled back and the error logged with the record key.
            if (!Success)
            {
                //If there is some problem, make rollback
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction,
                                                    ActiveDatabase.isDBCompactEdition,
                                                    ref ActiveDatabase.oCeTrans,
                                                    ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                return false;
            }
            //If there is all ok, commit transaction
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction,
                                            ActiveDatabase.isDBCompactEdition,
                                            ref ActiveDatabase.oCeTrans,
                                            ref ActiveDatabase.oTrans);
            // The fields and _ID still describe the deleted record after success.
            return true;
        }
        /**********************************************************************************
        * 
        * OTHER FUNCTIONS
        * 
        **********************************************************************************/

        /// <summary>
        /// Collect class data to one string
        /// </summary>
        /// <returns>ID stored in string</returns>
        private string RecordVisualizer()
        {
            // For example, _ID 7 gives "OA_TrialBalanceCategoriesID=7" followed by a newline.
            string VisualizationData = IDFieldName + "=" + _ID.ToString() + "\n";

            return VisualizationData;
        }
        /// <summary>
        /// Some checks with database
        /// </summary>
        /// <param name="UpdateAction">Action type</param>
        /// <returns>true if checks successfully</returns>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            // Always true, so Update's check never stops a save that IsActionEnable allows.
            return true;
        }

        #endregion
    }
}
