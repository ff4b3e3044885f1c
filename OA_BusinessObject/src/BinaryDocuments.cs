/*
 * Reads, inserts, updates and deletes rows of OA_BinaryDocuments, each holding a comment, a type
 * string, three link IDs and an optional image byte array, and fills list tables from
 * ViewOA_BinaryDocuments. A record is loaded by Get or GetByID, or prepared by AddNew; the caller
 * edits its public fields, and Update copies them into the cached row and saves it in a
 * transaction. Delete reloads the record and removes it. The record methods share ActiveDatabase,
 * _ID, the one-element save descriptor and the working table, so Update depends on an earlier load
 * or AddNew. The list methods keep separate state, and ListRefresh needs ListFillData to have run
 * first.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.IO;
using GalmeBex;
using System.Runtime.InteropServices;
using System.Reflection;

namespace OA_BusinessObject
{
	[ComVisible(true)]
	public class BinaryDocuments
	{
		/// <summary>
		/// Set by ListFillData, Get, GetByID, AddNew or Delete; Update and ListRefresh read it
		/// without setting it.
		/// </summary>
		DataBase ActiveDatabase;

		/// <summary>
		/// Get and GetByID set it to Update, AddNew to Addnew and Delete to Delete; Update passes
		/// it to the permission check and the save.
		/// </summary>
		public ActionTypeENUM UpdateAction;
		DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
		/// <summary>
		/// Cached record; the public fields are copied from and written back to Rows[0].
		/// </summary>
		private DataTable DataTable_ = new DataTable();
		private DataTable DataTableForCheckProps = new DataTable();

		/// <summary>
		/// Lists and permission checks use the view, while single-record reads and saves use
		/// TableName.
		/// </summary>
		public string ViewName = "ViewOA_BinaryDocuments";
		public string TableName = "OA_BinaryDocuments";
		public string IDFieldName = "OA_BinaryDocumentsID";

		/// <summary>
		/// Current key; it is sent by reference into the save and read back from the row after
		/// Update.
		/// </summary>
		private Int32 _ID;

		public string Comment;
		private string _Type;
		/// <summary>
		/// Every assignment, including those in GetProperties and ClearPublicVariables, strips
		/// Environment.NewLine; on Windows "pdf\r\n" becomes "pdf". Assigning null throws, because
		/// Replace is called on the value.
		/// </summary>
		public string Type
		{
			get { return _Type; }
			set { _Type = value.Replace(Environment.NewLine, ""); }
		}
		/// <summary>
		/// Link IDs are parsed with GetIntValue on load and reset to 0 by ClearPublicVariables.
		/// </summary>
		public Int32 OA_DebitorCreditorID;
		public Int32 OA_ItemsID;
		public Int32 OA_TransactionsID;
		/// <summary>
		/// Stays null when the stored column is DBNull; SetProperties writes it back unchanged.
		/// </summary>
		public byte[] Image;
		//-----------------------------------------------------------

		private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
		/// <summary>
		/// List state kept apart from the record descriptor, so a list refresh does not disturb a
		/// record being edited.
		/// </summary>
		private DataTable[] WorkingDataTableForList;
		private SqlDataAdapter DBSqlDataAdapter;
		/// <summary>
		/// Passed by reference into every list read and kept on the object between refreshes.
		/// </summary>
		private SqlCeDataAdapter DBCeSqlCeDataAdapter;

		//-----------------------------------------------------------
		//-----------------------------------------------------------

		private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
		private DataTable[] WorkingDataTable;
		/// <summary>
		/// Set by DB_BeginTransaction and passed to commit or rollback so they know whether the
		/// transaction was opened here.
		/// </summary>
		private bool IsExternalDBTransaction;

		//-----------------------------------------------------------
		//===========================================================
		//===========================================================
		public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0,
			String Filter_String = "", String SORT_String = "")
		{
			DataTable MyRetDataTable = new DataTable();
			// The boolean result is dropped; on failure the caller receives whatever ListRefresh
			// left in the table.
			ListFillData(pActiveDataBase, ref MyRetDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);

			return MyRetDataTable;
		}
		//-----------------------------------------------------------
		public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0,
			String Filter_String = "", String SORT_String = "")
		{
			// Cached because ListRefresh takes no database argument.
			ActiveDatabase = pActiveDataBase;

			MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
			WorkingDataTableForList = new DataTable[1];

			MySaveDataToDatabaseForList[0].TableName = ViewName;
			MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
			MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
			// ListRefresh always overwrites this with the permission-checked clause.
			MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
			MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

			return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
		}
		//-----------------------------------------------------------
		public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
		{
			MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

			// Without read rights, 1=2 matches no row, so the read returns columns only; otherwise
			// the caller's filter goes through GetViewPermission for the view.
			if (ActiveDatabase.IsTableReadable(TableName, ViewName))
				MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
			else
				MySaveDataToDatabaseForList[0].WHERE_String = "1=2";

			if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
				ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
				ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
			{
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
					MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name,
					MethodInfo.GetCurrentMethod().Name, "DORVOTRO_Accounting", 0);

				// After logging, the read is repeated with 1=2 and no ordering so the caller can
				// still get the view's columns.
				MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
				MySaveDataToDatabaseForList[0].ORDERBY_String = "";
				MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
					ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
					ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

				// The fallback read's result is not checked; ListDataTable takes whatever slot 0
				// holds afterwards, and false is still returned.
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
		//-----------------------------------------------------------
		public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName,
			int ID_Values)
		{
			// Re-reads one row of an existing list table from the view, keyed by this object's
			// IDFieldName.
			MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, this.IDFieldName, ID_Values, ActiveDatabase.DBCeConnection,
				ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
		}
		//===========================================================
		//===========================================================
		//===========================================================
		public bool Get(Int32 pID, DataBase pActiveDataBase)
		{
			//Get record by ID.
			_ID = pID;
			ActiveDatabase = pActiveDataBase;

			// Get and GetByID are the same: both load by key pID for update.
			return GetProperties(ActionTypeENUM.ActionType_Update, true);
		}
		//===========================================================
		public bool GetByID(Int32 pID, DataBase pActiveDataBase)
		{
			//GetbyID.
			_ID = pID;
			ActiveDatabase = pActiveDataBase;

			return GetProperties(ActionTypeENUM.ActionType_Update, true);
		}

		//===========================================================
		private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID)
		{
			UpdateAction = pUpdateAction;
			// ClearPublicVariables leaves _ID alone, so the key set by the caller is still there
			// for the WHERE clause.
			ClearPublicVariables(GetValueByID);
			if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
				return false;

			MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
			WorkingDataTable = new DataTable[1];

			MySaveDataToDatabase[0].TableName = TableName;
			MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
			// Every caller in this class passes true; with false, no WHERE clause is set here.
			// Example: _ID 5 gives WHERE OA_BinaryDocumentsID = 5.
			if (GetValueByID)
				MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
			MySaveDataToDatabase[0].ViewForPermission = ViewName;

			if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable,
				ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
				ActiveDatabase.CommandTimeout))
			{
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
					MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
					GetType().Name, MethodInfo.GetCurrentMethod().Name, "DORVOTRO_Accounting", 0);
				return false;
			}

			DataTable_ = WorkingDataTable[0];
			// For Addnew an empty result still counts as success; for every other action, no row
			// means failure. Fields are filled only when a row exists, otherwise they keep their
			// cleared values.
			if (pUpdateAction == ActionTypeENUM.ActionType_Addnew)
			{
				//  no matter if records exist or not
			}
			else if (DataTable_.Rows.Count == 0)
				return false;

			if (DataTable_.Rows.Count > 0)
			{

				_ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
				Comment = DataTable_.Rows[0]["Comment"].ToString().Trim();
				Type = DataTable_.Rows[0]["Type"].ToString().Trim();
				OA_DebitorCreditorID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_DebitorCreditorID"].ToString().Trim());
				OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_ItemsID"].ToString().Trim());
				OA_TransactionsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_TransactionsID"].ToString().Trim());
				// A DBNull image is skipped rather than cast to byte[], a cast that would throw;
				// Image then stays null from ClearPublicVariables.
				if (!DBNull.Value.Equals(DataTable_.Rows[0]["Image"]))
					this.Image = (byte[]) DataTable_.Rows[0]["Image"];
			}
			return true;
		}
		//===========================================================
		public bool AddNew(DataBase pActiveDataBase)
		{
			//Prepare new record.
			ActiveDatabase = pActiveDataBase;
			// No read-permission check here; insert permission is checked in Update.
			return PrepareNewProperties(true);
		}
		//===========================================================
		private void ClearPublicVariables(bool GetValueByID)
		{
			// Resets every public field but never touches _ID.
			Comment = "";
			Type = "";
			OA_DebitorCreditorID = 0;
			OA_ItemsID = 0;
			OA_TransactionsID = 0;
			Image = null;
		}
		//===========================================================
		private bool PrepareNewProperties(bool GetByID)
		{
			//Prepare a new record.
			UpdateAction = ActionTypeENUM.ActionType_Addnew;
			// UpdateAction is already Addnew here, and _ID is not reset by ClearPublicVariables.
			ClearPublicVariables(GetByID);

			MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
			WorkingDataTable = new DataTable[1];

			MySaveDataToDatabase[0].TableName = TableName;
			MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
			// Reads with a key of 0; SetProperties later writes Rows[0] of the result, so this
			// read must leave a row there for Update.
			MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
			MySaveDataToDatabase[0].ViewForPermission = ViewName;

			if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable,
				ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
				ActiveDatabase.CommandTimeout))
			{
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
					MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name,
					MethodInfo.GetCurrentMethod().Name, "DORVOTRO_Accounting", 0);
				return false;
			}

			DataTable_ = WorkingDataTable[0];

			return true;
		}
		//===========================================================
		private void SetProperties()
		{
			// Runs first in Update so the permission check and the save both see the edited
			// values.
			DataTable_.Rows[0]["Comment"] = Comment;
			DataTable_.Rows[0]["Type"] = Type;
			DataTable_.Rows[0]["OA_DebitorCreditorID"] = OA_DebitorCreditorID;
			DataTable_.Rows[0]["OA_ItemsID"] = OA_ItemsID;
			DataTable_.Rows[0]["OA_TransactionsID"] = OA_TransactionsID;
			DataTable_.Rows[0]["Image"] = this.Image;
		}
		//===========================================================
		public bool Update()
		{
			SetProperties();

			// The only check before the transaction opens, so a refusal returns false with nothing
			// to roll back.
			if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
				return false;

			// From here a failed save rolls back and a successful one commits, using the flag this
			// call sets.
			MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection,
				ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

			ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
			//-----------------------------------------------------------

			if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Comment",
				MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
				ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog,
				ActiveDatabase.OA_UsersID, GetType().Name))
			{
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
				// The logged description is prefixed by RecordVisualizer, e.g.
				// OA_BinaryDocumentsID=5 [scan] followed by the helper's message.
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
					ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, MethodInfo.GetCurrentMethod().Name,
					"DORVOTRO_Administrate", 0);
				return false;
			}
			MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

			// Reads the key back after commit, so ID reports the key the save left in the row.
			_ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());

			return true;
		}
		//-----------------------------------------------------------
		//-----------------------------------------------------------
		public bool Delete(Int32 pID, DataBase pActiveDataBase)
		{
			//Prepare a Delete Transaction.
			_ID = pID;
			ActiveDatabase = pActiveDataBase;

			// Loading first fills DataTable_, the descriptor and WorkingDataTable for the row to
			// remove; a missing or unreadable record stops the delete.
			if (!GetProperties(ActionTypeENUM.ActionType_Delete, true))
				return false;

			return RealDelete();
		}
		//-----------------------------------------------------------
		private bool RealDelete()
		{
			UpdateAction = ActionTypeENUM.ActionType_Delete;
			// Same permission, transaction and logging steps as Update, without SetProperties.
			if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
				return false;

			MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection,
				ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

			ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
			//-----------------------------------------------------------

			if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name",
				MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
				ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog,
				ActiveDatabase.OA_UsersID, GetType().Name))
			{
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
					ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, MethodInfo.GetCurrentMethod().Name,
					"DORVOTRO_Administrate", 0);
				return false;
			}
			MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

			return true;
		}
		//-----------------------------------------------------------
		//-----------------------------------------------------------
		private string RecordVisualizer()
		{
			// Example: _ID 5 and Comment scan give OA_BinaryDocumentsID=5 [scan] followed by a
			// newline.
			return IDFieldName + "=" + _ID.ToString() + " [" + Comment + "]\n";
		}
		//-----------------------------------------------------------
		public Int32 ID { get { return _ID; } }
		//-----------------------------------------------------------
	}
}
