/*
 * Reads, adds, updates and deletes rows of the comments table through a tools object and a
 * DataBase context that supplies connections, transactions, permission checks and error logging.
 * The list methods fill a DataTable from the view, using a filter that appends an OA_UsersID match
 * for the current user and passes it through the view permission call. The single-record methods
 * load one row into DataTable_ and expose its value in Comment, and Update writes Comment back
 * inside a transaction. Get, GetByID or AddNew must run before Update, because they set
 * ActiveDatabase, the request arrays and DataTable_; Delete loads the row itself.
 */
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using GalmeBex;

namespace OA_BusinessObject
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public class Comments
	{
		public Comments()
		{
		}

		/// <summary>
		/// Shared by every read and write; after a failed call its ErrorNumber, ErrorDescription
		/// and ErrorCommand are read for the log entry.
		/// </summary>
		private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

		/// <summary>
		/// Set by every public entry method; ListRefresh and Update use whatever an earlier call
		/// stored here.
		/// </summary>
		private DataBase ActiveDatabase;

		/// <summary>
		/// Holds the loaded single record; SetProperties and Update read and write Rows[0] of this
		/// table.
		/// </summary>
		private DataTable DataTable_ = new DataTable();
		private DataTable DataTableForCheckProps = new DataTable();

		/// <summary>
		/// The view is used for listing and permission checks, and the table for single-record
		/// reads and writes.
		/// </summary>
		public string ViewName = "ViewOA_Comments";
		public string TableName = "OA_Comments";
		public string IDFieldName = "OA_CommentsID";

		/// <summary>
		/// Returns the new table as ListFillData left it; the success flag is not passed on, so
		/// after a failed read the caller gets the fallback table from ListRefresh.
		/// </summary>
		public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
		{
			DataTable pListDataTable = new DataTable();
			ListFillData(pActiveDataBase, ref pListDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
			return pListDataTable;
		}

		/// <summary>
		/// Rebuilds the one-entry list request against the view, so ListRefresh can only be called
		/// after this method has run at least once.
		/// </summary>
		public bool ListFillData(DataBase pActiveDatabase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
		{
			ActiveDatabase = pActiveDatabase;

			MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
			WorkingDataTableForList = new DataTable[1];

			MySaveDataToDatabaseForList[0].TableName = ViewName;
			MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;

			MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

			return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
		}

		/// <summary>
		/// Kept apart from the single-record arrays so that refreshing a list does not replace a
		/// record loaded for editing.
		/// </summary>
		private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
		private DataTable[] WorkingDataTableForList;

		/// <summary>
		/// Passed by ref to the list read and held in fields, so what the read leaves here carries
		/// over to the next ListRefresh.
		/// </summary>
		private SqlDataAdapter DBSqlDataAdapter;
		private SqlCeDataAdapter DBCeSqlCeDataAdapter = null;

		public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
		{
			MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

			if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
			{
				// "1=2" is never true, so the query returns the columns with no rows when the
				// table is not readable.
				MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
			}
			else
			{
				// Example: filter " Closed=0 " with user 5 gives "Closed=0 AND [OA_UsersID] = 5",
				// and an empty filter gives "[OA_UsersID] = 5"; the permission call's result
				// becomes the WHERE text.
				MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, ((Filter_String.Trim() == "") ? "" : Filter_String.Trim() + " AND ") + "[OA_UsersID]" + " = " + ActiveDatabase.OA_UsersID);
			}
			
			if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
			{
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");

				// After logging, the read is repeated with a false condition and no sort so the
				// caller can still get a table; the result of this second read is not checked.
				MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
				MySaveDataToDatabaseForList[0].ORDERBY_String = "";
				MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
				// Any exception from reading the result is swallowed, and ListDataTable then keeps
				// the table the caller passed in.
				try
				{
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
				return true;
			}
		}

		/// <summary>
		/// The ActiveDatabase and ViewName parameters hide the fields of the same names; the ID
		/// field passed on is the class field IDFieldName.
		/// </summary>
		public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
		{
			MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
		}

		/// <summary>
		/// Set from the caller's ID before a read, then replaced by the ID read from the row and
		/// again after a successful save.
		/// </summary>
		private int _ID;
		public int ID
		{
			get { return _ID; }
		}
		public string Comment = "";

		/// <summary>
		/// Decides whether ClearPublicVariables resets _ID and which action Update sends to the
		/// permission check and the save.
		/// </summary>
		public ActionTypeENUM UpdateAction = ActionTypeENUM.ActionType_Addnew;

		/// <summary>
		/// Loads an existing record for editing; returns false when the table is unreadable, the
		/// read fails or no row matches.
		/// </summary>
		public bool Get(int pID, DataBase pActiveDataBase)
		{
			_ID = pID;
			ActiveDatabase = pActiveDataBase;
			return GetProperties(ActionTypeENUM.ActionType_Update);
		}

		/// <summary>
		/// Runs the same steps as Get.
		/// </summary>
		public bool GetByID(int pID, DataBase pActiveDataBase)
		{
			_ID = pID;
			ActiveDatabase = pActiveDataBase;
			return GetProperties(ActionTypeENUM.ActionType_Update);
		}

		private bool GetProperties(ActionTypeENUM pUpdateAction)
		{
			UpdateAction = pUpdateAction;

			// UpdateAction is already set here, so _ID keeps the requested ID for Update and
			// Delete.
			ClearPublicVariables();

			// Returns false without logging an error when the table is not readable.
			if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
			{ return false; }

			MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
			WorkingDataTable = new DataTable[1];

			MySaveDataToDatabase[0].TableName = TableName;
			MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
			// Unlike the list filter, this text carries the WHERE keyword; for _ID 42 it is "WHERE
			// OA_CommentsID = 42".
			MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
			MySaveDataToDatabase[0].ViewForPermission = ViewName;

			if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
			{
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
				
				return false;
			}

			DataTable_ = WorkingDataTable[0];

			// For Update and Delete, an ID that matches no row ends the load with false.
			if ((UpdateAction != ActionTypeENUM.ActionType_Addnew) && (DataTable_.Rows.Count == 0))
			{ return false; }

			// The ID comes back from the row as text, is trimmed, and is converted by GetIntValue.
			_ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());

			Comment = DataTable_.Rows[0]["Comment"].ToString().Trim();

			return true;
		}

		public bool AddNew(DataBase pActiveDataBase)
		{
			ActiveDatabase = pActiveDataBase;
			return PrepareNewProperties();
		}

		/// <summary>
		/// Reads with ID 0 instead of _ID and stores the result in DataTable_, which SetProperties
		/// later fills through Rows[0].
		/// </summary>
		private bool PrepareNewProperties(bool GetAccountInfoByID = true)
		{
			UpdateAction = ActionTypeENUM.ActionType_Addnew;

			ClearPublicVariables();

			MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
			WorkingDataTable = new DataTable[1];

			MySaveDataToDatabase[0].TableName = TableName;
			MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
			MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + 0;
			MySaveDataToDatabase[0].ViewForPermission = ViewName;

			if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
			{
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");

				return false;
			}

			DataTable_ = WorkingDataTable[0];

			return true;
		}

		private void ClearPublicVariables()
		{
			// Only a new record clears _ID; Comment is always cleared.
			if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
			{ _ID = 0; }

			Comment = "";
		}

		/// <summary>
		/// Values are copied into the row before the permission check, because IsActionEnable
		/// receives DataTable_.
		/// </summary>
		public bool Update()
		{
			SetProperties();
			if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_)) { return false; }
			if (!CheckProperties(UpdateAction)) { return false; }

			// The flag filled here is passed to the rollback and commit calls below.
			MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
			// GetHashCode on this enum yields its underlying integer, which is passed as the
			// action code.
			ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
			if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Comment", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name))
			{
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

				// The record's ID, from RecordVisualizer, is put in front of the error description
				// to show which row failed.
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate");
				return false;
			}
			MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

			// Reads the ID back from the saved row, so after an add the caller gets the ID stored
			// in the row.
			_ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());

			return true;
		}

		private string RecordVisualizer()
		{
			// For ID 42 this gives "OA_CommentsID=42" plus a newline.
			return IDFieldName + "=" + _ID + "\n";
		}

		private void SetProperties()
		{
			DataTable_.Rows[0]["Comment"] = Comment;
			// Every save stamps the row with the current user's ID, whatever user it had before.
			DataTable_.Rows[0]["OA_UsersID"] = ActiveDatabase.OA_UsersID;
		}

		/// <summary>
		/// Loads the row with the Delete action so _ID is kept, then saves the row as loaded,
		/// without SetProperties.
		/// </summary>
		public bool Delete(int pID, DataBase pActiveDataBase)
		{
			_ID = pID;
			ActiveDatabase = pActiveDataBase;
			if (!GetProperties(ActionTypeENUM.ActionType_Delete)) { return false; }
			UpdateAction = ActionTypeENUM.ActionType_Delete;

			if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_)) { return false; }

			MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
			if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Comment", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name))
			{
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RealDelete", "DORVOTRO_Administrate");
				return false;
			}
			
			MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

			return true;
		}

		private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
		private DataTable[] WorkingDataTable;

		private bool IsExternalDBTransaction;

		/// <summary>
		/// Returns true for every action, so Update is not blocked at this step.
		/// </summary>
		private bool CheckProperties(ActionTypeENUM UpdateAction)
		{
			return true;
		}

	}
}
