/*
 * Loads, edits, inserts and deletes rows of the OA_BankTransfersTreasuryCodes table through the
 * DORVOTRO_Tools helpers, and fills list tables from its view. For a single record, Get, GetByID
 * or AddNew prepares the object, the caller edits Code, Name and BackTaxation, and Update copies
 * them into the cached row and saves it inside a transaction; Delete loads the record and then
 * removes it. The record methods share ActiveDatabase, the one-element save descriptor, the
 * working table and _ID, so Update only works after Get, GetByID or AddNew has set them up. The
 * list methods keep their own descriptor and table array, and ListRefresh relies on ListFillData
 * having run first.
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
	public class BankTransferTreasuryCodes
	{
		/// <summary>
		/// Connection and transaction holder set by ListFillData, Get, GetByID, AddNew or Delete;
		/// Update and ListRefresh use it without setting it, so one of those must have run before.
		/// </summary>
		DataBase ActiveDatabase;

		/// <summary>
		/// Action handed to the permission check and the save: Get and GetByID set it to Update,
		/// AddNew to Addnew and Delete to Delete.
		/// </summary>
		public ActionTypeENUM UpdateAction;
		DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
		/// <summary>
		/// Holds the record loaded by GetProperties or PrepareNewProperties; the public fields are
		/// copied from, and written back into, Rows[0].
		/// </summary>
		private DataTable DataTable_ = new DataTable();
		private DataTable DataTableForCheckProps = new DataTable();

		/// <summary>
		/// List reads and permission checks go through the view, while single-record reads and
		/// saves go to TableName.
		/// </summary>
		public string ViewName = "ViewOA_BankTransfersTreasuryCodes";
		public string TableName = "OA_BankTransfersTreasuryCodes";
		public string IDFieldName = "OA_BankTransfersTreasuryCodesID";

		/// <summary>
		/// Key of the current record; it is passed by reference into the save call and read back
		/// from the row after a successful Update.
		/// </summary>
		private Int32 _ID;

		public string Code;
		public string Name;
		public bool BackTaxation;
		//-----------------------------------------------------------

		private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
		/// <summary>
		/// List state is kept apart from the single-record descriptor below, so refreshing a list
		/// does not overwrite a record being edited.
		/// </summary>
		private DataTable[] WorkingDataTableForList;
		/// <summary>
		/// Adapters are passed by reference into every list read and stay on the object between
		/// refreshes.
		/// </summary>
		private SqlDataAdapter DBSqlDataAdapter;
		private SqlCeDataAdapter DBCeSqlCeDataAdapter;

		//-----------------------------------------------------------
		//-----------------------------------------------------------

		private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
		private DataTable[] WorkingDataTable;
		/// <summary>
		/// Filled by DB_BeginTransaction and passed to commit or rollback, which use it to tell
		/// whether the transaction was opened here.
		/// </summary>
		private bool IsExternalDBTransaction;

		//-----------------------------------------------------------
		//===========================================================
		//===========================================================
		public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0,
			String Filter_String = "", String SORT_String = "")
		{
			// The fill result is dropped; on failure the caller gets either the empty new table or
			// the fallback table from ListRefresh.
			DataTable MyRetDataTable = new DataTable();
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

			// Lists are read from the view, not the base table, keyed by the table's ID column.
			MySaveDataToDatabaseForList[0].TableName = ViewName;
			MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
			MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
			// ListRefresh always replaces this with the permission-checked clause before reading.
			MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
			MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

			return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
		}
		//-----------------------------------------------------------
		public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
		{
			MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

			// Without read rights the clause becomes 1=2, which no row satisfies, so the read
			// yields columns but no rows; otherwise the caller's filter is run through
			// GetViewPermission for the view.
			if (ActiveDatabase.IsTableReadable(TableName, ViewName))
				MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
			else
				MySaveDataToDatabaseForList[0].WHERE_String = "1=2";

			if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
				ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
				ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
			{
				// After logging, the read is retried with 1=2 and no ordering so the caller can
				// still get a table with the view's columns; the method returns false either way.
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
					MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name,
					MethodInfo.GetCurrentMethod().Name, "DORVOTRO_Accounting", 0);

				MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
				MySaveDataToDatabaseForList[0].ORDERBY_String = "";
				if (MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
					ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
					ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
				{
					// ListDataTable is only replaced if the fallback read succeeds; otherwise it
					// keeps whatever the caller passed in.
					ListDataTable = WorkingDataTableForList[0];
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

			// Get and GetByID behave the same: they load the record with key pID and mark the
			// object for update.
			return GetProperties(ActionTypeENUM.ActionType_Update);
		}
		//===========================================================
		public bool GetByID(Int32 pID, DataBase pActiveDataBase)
		{
			//GetbyID.
			_ID = pID;
			ActiveDatabase = pActiveDataBase;

			return GetProperties(ActionTypeENUM.ActionType_Update);
		}

		//===========================================================
		private bool GetProperties(ActionTypeENUM pUpdateAction)
		{
			// UpdateAction must be set before ClearPublicVariables, which zeroes _ID only for
			// Addnew; for Update and Delete _ID survives to build the WHERE clause below.
			UpdateAction = pUpdateAction;
			ClearPublicVariables();
			// Returns false without logging when the table is unreadable; the fields are already
			// cleared by then.
			if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
				return false;

			MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
			WorkingDataTable = new DataTable[1];

			MySaveDataToDatabase[0].TableName = TableName;
			MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
			// Example: with _ID 7 this gives WHERE OA_BankTransfersTreasuryCodesID = 7.
			MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;

			MySaveDataToDatabase[0].ViewForPermission = ViewName;

			if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable,
				ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
				ActiveDatabase.CommandTimeout))
			{
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription,
					MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name,
					MethodInfo.GetCurrentMethod().Name, "DORVOTRO_Accounting", 0);
				return false;
			}

			DataTable_ = WorkingDataTable[0];
			if (DataTable_.Rows.Count == 0)
				return false;

			// Only the first row is used; strings are trimmed and BackTaxation is parsed from the
			// column's text by GetBooleanValue.
			_ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
			Name = DataTable_.Rows[0]["Name"].ToString().Trim();
			Code = DataTable_.Rows[0]["Code"].ToString().Trim();
			BackTaxation = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["BackTaxation"].ToString());

			return true;
		}
		//===========================================================
		public bool AddNew(DataBase pActiveDataBase)
		{
			//Prepare new record.
			ActiveDatabase = pActiveDataBase;
			// No read-permission check here; the insert permission is checked later, in Update.
			return PrepareNewProperties(true);
		}
		//===========================================================
		private void ClearPublicVariables()
		{
			// Only a new record resets the key, so reloading an existing record keeps the
			// requested ID even if the read then fails.
			if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
				_ID = 0;

			Code = "";
			Name = "";
			BackTaxation = false;
		}
		//===========================================================
		private bool PrepareNewProperties(bool GetByID)
		{
			//Prepare a new record.
			UpdateAction = ActionTypeENUM.ActionType_Addnew;
			// The order matters: UpdateAction is already Addnew, so ClearPublicVariables zeroes
			// _ID.
			ClearPublicVariables();

			MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
			WorkingDataTable = new DataTable[1];

			MySaveDataToDatabase[0].TableName = TableName;
			MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
			// Reads the base table with a key of 0; SetProperties later writes Rows[0] of the
			// result, so this read must leave a row there for Update.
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
			// Update calls this first, so both the permission check and the save see the current
			// field values.
			DataTable_.Rows[0]["Name"] = Name;
			DataTable_.Rows[0]["Code"] = Code;

			// BackTaxation is stored as 1 or 0, which GetProperties turns back into a bool.
			if (BackTaxation)
				DataTable_.Rows[0]["BackTaxation"] = 1;
			else
				DataTable_.Rows[0]["BackTaxation"] = 0;
		}
		//===========================================================
		public bool Update()
		{
			SetProperties();

			// Both checks run before a transaction opens, so a refusal returns false with nothing
			// to roll back.
			if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
				return false;
			if (!CheckProperties(UpdateAction))
				return false;

			// From here a failed save rolls back and a successful one commits, both using the
			// IsExternalDBTransaction flag set by this call.
			MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection,
				ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

			ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
			//-----------------------------------------------------------

			if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Code",
				MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
				ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog,
				ActiveDatabase.OA_UsersID, GetType().Name))
			{
				// The logged description starts with RecordVisualizer, e.g.
				// OA_BankTransfersTreasuryCodesID=7 [A1] followed by the helper's message.
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
					ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "DBUpdateAction",
					"DORVOTRO_Administrate", 0);
				return false;
			}
			MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

			// Reads the key back from the row after commit, so ID reports the key the save left
			// there.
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
			if (!GetProperties(ActionTypeENUM.ActionType_Delete))
				return false;

			return RealDelete();
		}
		//-----------------------------------------------------------
		private bool RealDelete()
		{
			UpdateAction = ActionTypeENUM.ActionType_Delete;
			// Same permission, transaction and logging steps as Update, but without SetProperties
			// or CheckProperties.
			if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
				return false;

			MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection,
				ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

			ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
			//-----------------------------------------------------------

			if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Code",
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
			// Example: _ID 12 and Code A1 give OA_BankTransfersTreasuryCodesID=12 [A1] followed by
			// a newline.
			return IDFieldName + "=" + _ID.ToString() + " [" + Code + "]\n";
		}
		//-----------------------------------------------------------
		private bool CheckProperties(ActionTypeENUM UpdateAction)
		{
			return true;
		}
		//-----------------------------------------------------------
		public Int32 ID { get { return _ID; } }
		//-----------------------------------------------------------
	}
}
