/*
 * Reads, creates, changes and deletes rows of OA_TrialBalanceAccountsRelations, one record at a
 * time, for COM and .NET callers. Each row links a main account to a corresponding account and
 * carries a debit/credit flag. List reads go through the view. Single-record reads and writes go
 * through the table. All reads and saves go through DORVOTRO_Tools, using one-element arrays of
 * SaveDataToDatabasestruct and DataTable. Get, GetByID, Delete and DeleteByID load a row into
 * DataTable_ and the public fields, and AddNew prepares a blank table. Update needs one of those
 * calls first, because it writes the fields into DataTable_.Rows[0] and saves through the
 * structures they build.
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
    /// ComVisible(true) exposes the class and its public members to COM clients. Every public entry
    /// method takes the DataBase to work on and stores it for the later Update or delete.
    /// </summary>
    [ComVisible(true)]
    public class TrialBalanceAccountsRelations
    {
        /// <summary>
        /// Supplies the connections, the open transactions, the permission checks and the error
        /// list. It is set by ListFillData, Get, GetByID, AddNew, Delete and DeleteByID.
        /// </summary>
        private DataBase ActiveDatabase;

        /// <summary>
        /// Set by the last Get, AddNew or delete call. It tells Update whether to insert or update
        /// the row, and tells ClearPublicVariables whether to reset _ID.
        /// </summary>
        public ActionTypeENUM UpdateAction = ActionTypeENUM.ActionType_Addnew;

        /// <summary>
        /// One helper instance per object. Its ErrorNumber, ErrorDescription and ErrorCommand from
        /// the last failed call are copied into the database's error list.
        /// </summary>
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

        /// <summary>
        /// Holds the single loaded record. GetProperties reads Rows[0] and SetProperties writes
        /// Rows[0].
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();

        /// <summary>
        /// Record key. It is set from the caller's ID, then replaced by the value read from the
        /// row, and after a successful Update by the saved row's ID.
        /// </summary>
        private int _ID;
        /// <summary>
        /// List reads use the view, while single-record reads and saves use TableName. ViewName is
        /// also the view against which permissions are checked.
        /// </summary>
        public string ViewName = "ViewOA_TrialBalanceAccountsRelations";
        public string TableName = "OA_TrialBalanceAccountsRelations";
        public string IDFieldName = "OA_TrialBalanceAccountsRelationsID";

        #region Public properties

        /// <summary>
        /// Read-only from outside, so the key changes only through the load, add, update and delete
        /// methods.
        /// </summary>
        public int ID
        {
            get { return _ID; }
        }

        /// <summary>
        /// The two account IDs are parsed from the row with Int32.Parse and written back unchanged
        /// by SetProperties.
        /// </summary>
        public int MainAccountID;
        public int CorrAccountID;
        /// <summary>
        /// Holds 0 when the stored column reads as "False", and 1 otherwise.
        /// </summary>
        public byte DebitCredit;

        #endregion
        #region Class functions

        /// <summary>
        /// The list read uses its own struct, tables and adapters, so a ListRefresh does not
        /// overwrite MySaveDataToDatabase or WorkingDataTable of a record being edited.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Passed by ref to the list read, so the adapters are kept between ListRefresh calls.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;

        /// <summary>
        /// One-call wrapper over ListFillData. The success flag is dropped, so a failed read shows
        /// only through ActiveDatabase's error list.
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
            // Rebuilds the list struct on every call. TableName is set to the view name, so list
            // rows come from the view rather than from the table.
            ActiveDatabase = pActiveDataBase;
			MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
			WorkingDataTableForList = new DataTable[1];

			MySaveDataToDatabaseForList[0].TableName = ViewName;
			MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
			MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            // ListRefresh overwrites this value before reading, so the filter takes effect only
            // through GetViewPermission.
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            // Fills the table right away. ListRefresh can then be called again alone, with the
            // same struct, to re-read with another filter or sort.
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
		}
        ///<summary>
        ///Get data from database
        ///</summary>	
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
		{
            // Sort text is applied on every refresh, so ordering can change without rebuilding the
            // struct.
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                // A condition no row meets. A view the user may not read therefore yields an empty
                // result rather than an error.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // The WHERE text is whatever GetViewPermission builds from the view and the
                // caller's filter.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
            }

			// -1 is passed as the action type for plain list reads. The adapters go by ref so the
			// helper can create or reuse them.
			if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
			{
				// The error is logged first, because the retry below may overwrite the helper's
				// error fields.
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);

				// Retries with a condition matching no rows and no ordering, so filter or sort
				// text that broke the first read is not reused. The retry's own result is not
				// checked.
				MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
				MySaveDataToDatabaseForList[0].ORDERBY_String = "";

				MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
				// Any exception from this assignment is swallowed, and the method still reports
				// failure.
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
            // Works on the DataBase and list table passed in, not on the stored ActiveDatabase.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }
        /**********************************************************************************
        * 
        * GET FUNCTIONS 
        * 
        **********************************************************************************/

        public bool Get(int pID, DataBase pActiveDataBase)
        {
            // Get and GetByID behave the same. Both load the row in update mode, so a later Update
            // changes it in place.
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
            // UpdateAction must be set before ClearPublicVariables. In update or delete mode _ID
            // is kept, so the WHERE below uses the requested ID.
            UpdateAction = pUpdateAction;

            ClearPublicVariables();

            // With false the fields are cleared and nothing is read.
            if (!GetValueByID) return false;
            // A table the user may not read returns false without adding an error.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName)) return false;

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // For example, _ID 42 gives "WHERE OA_TrialBalanceAccountsRelationsID = 42".
            if (GetValueByID) MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            // The Update action code is passed even when a delete is being prepared.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Update, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            DataTable_ = WorkingDataTable[0];
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew)
            {
                // Callers pass only Update or Delete, so an ID with no row always ends here, with
                // false and no logged error.
                if (DataTable_.Rows.Count == 0)
                {
                    //ID not found
                    return false;
                }
            }

            if (DataTable_.Rows.Count >= 0)
            {
                // _ID is replaced by the stored key. A DBNull account column turns into an empty
                // string, and Int32.Parse throws on it.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                MainAccountID = Int32.Parse(DataTable_.Rows[0]["MainAccountID"].ToString().Trim());
                CorrAccountID = Int32.Parse(DataTable_.Rows[0]["CorrAccountID"].ToString().Trim());
                // Any text other than "False", including "True" or an empty value, gives 1.
                if (DataTable_.Rows[0]["DebitCredit"].ToString().Trim() == "False") DebitCredit = 0; else DebitCredit = 1;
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
            // Loads an empty table for the new row. The caller then sets the public fields and
            // calls Update.
            return PrepareNewProperties(true);
        }

        private void ClearPublicVariables()
        {
            // Only add mode resets _ID to 0. In update or delete mode _ID keeps the ID that is
            // about to be read.
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                _ID = 0;
            }
            MainAccountID = 0;
            CorrAccountID = 0;
            DebitCredit = 0;
        }
        /// <summary>
        /// Prepare new data
        /// </summary>
        /// <param name="GetByID">By Get=true or Insert=false; Used for some verifications</param>
        /// <returns>true if success</returns>
        private bool PrepareNewProperties(bool GetByID)
        {
            // Add mode is set before clearing, so _ID becomes 0 and Update later inserts the row.
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables();

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // Reads with ID 0 and the Addnew action code. The resulting table is the one
            // SetProperties fills at Rows[0].
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Addnew, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            // After this, DataTable_ and WorkingDataTable[0] refer to the table Update will save.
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
			// Writes into the first row, so the table loaded by AddNew or Get must hold a row.
			// Otherwise indexing Rows[0] throws.
			DataTable_.Rows[0]["MainAccountID"] = MainAccountID;
			DataTable_.Rows[0]["CorrAccountID"] = CorrAccountID;
			DataTable_.Rows[0]["DebitCredit"] = DebitCredit;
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

            // GetHashCode of the enum yields its integer code, the same number the reads pass with
            // an int cast.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            // _ID goes by ref so the save can hand back a key. -1 and the column name are passed
            // straight to the helper.
            bool Success = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(),
																			ref _ID,
																			-1,
																			"DebitCredit",//Return if error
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
			// The rollback runs before the error is logged. The public fields keep the values that
			// failed to save.
			if(!Success)
			{
                //If there is some problem, make rollback
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction,
													ActiveDatabase.isDBCompactEdition,
													ref ActiveDatabase.oCeTrans, 
													ref ActiveDatabase.oTrans);
				// The error text starts with the record key from RecordVisualizer, followed by the
				// helper's description.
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
			// Re-reads the key from the saved row after commit. An inserted record therefore takes
			// its new ID, and an update keeps its own.
			return true;
		}

        /**********************************************************************************
        * 
        * DELETE FUNCTIONS 
        * 
        **********************************************************************************/

        public bool DeleteByID(int pID, DataBase pActiveDataBase)
        {
            // Delete and DeleteByID behave the same. The row must load in delete mode before
            // RealDelete runs, so a missing or unreadable ID returns false.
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
            // Relies on DataTable_ and MySaveDataToDatabase as left by GetProperties for the same
            // ID.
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

            // The permission is set on the struct after the transaction starts, in the same order
            // as Update.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            // Saves the row in delete mode inside the transaction. "Type" is passed here as the
            // column name.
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
            // On failure the transaction is rolled back and the error logged. _ID and the fields
            // keep the loaded values.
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
            // _ID and the public fields still hold the deleted record's values.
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
            // For example, _ID 42 gives "OA_TrialBalanceAccountsRelationsID=42" followed by a
            // newline.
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
            // Returns true for every action, so Update goes on to save whenever IsActionEnable
            // allows it.
            return true;
        }

        #endregion
    }
}
