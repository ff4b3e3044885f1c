/*
 * Loads, creates, checks and saves rows of the OA_TransactionTypes table through one DataBase
 * object and the DORVOTRO_Tools helper. Lists are read from the ViewOA_TransactionTypes view and
 * single records from the table itself. List work runs ListFillData and then ListRefresh, which
 * share the list struct array and the data adapters. Single-record work starts with Get, GetByGUID
 * or AddNew, which set ActiveDatabase and fill DataTable_ and the public fields, and ends with
 * Update, which writes the fields back into the row, checks permission and duplicates, and saves
 * inside a transaction. Delete reloads the record and then refuses the deletion.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Reflection;
using System.IO; 
using GalmeBex;

namespace OA_BusinessObject
{
	/// <summary>
	/// Exposed to COM so that non-.NET callers can create it and use the same load, add and update
	/// sequence.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TransactionTypes
	{
		//inicializácia na triedu DORVOTRO_Tools
		DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

		//inicializácia na triedu DataBatabase || Slúži na získanie aktívnej (pripojenej) databáze
		private DataBase ActiveDatabase;

		//Kópu (Public premene)
		System.Data.DataTable DataTable_ = new System.Data.DataTable();
		/// <summary>
		/// Holds the single record loaded by GetProperties or prepared by PrepareNewProperties;
		/// SetProperties and Update work on its row 0.
		/// </summary>
		System.Data.DataTable DataTableForCheckProps = new System.Data.DataTable();

		//pohlad z ktorého sa budú vykonávať operácie
		public string ViewName = "ViewOA_TransactionTypes";

		//Nazov Tabuľky, cez ktorú sa budú vykonávať operácie
		public string TableName = "OA_TransactionTypes";	

		//IDčko záznamu z ktorým chceme pracovať
		public string IDFieldName = "OA_TransactionTypesID";

		//Akcia - čo budeme robiť
		public ActionTypeENUM UpdateAction;

		//IDčko vytvoreného novo pripraveného(vloženého) záznamu
		private int _ID;

		//názov druhu transakcie
		private string _Name;
		public string Name 
		{
			get {return _Name;}
			// Only the Environment.NewLine sequence is removed, so on Windows "Cash\r\nIn" becomes
			// "CashIn". A null value throws here, so callers must assign a string.
			set {_Name = value.Replace(System.Environment.NewLine, "");}
		}

		//Voliteľné informácie o druhu transakcí
		public string Comment;
        public string GUID;
        public bool ContainsManagerialInformation;
        //Ikona typu transakcie
		public byte[] Image;
		//////////// end OF Dáta 

		//získanie záznamov v tabuľke cez triedy DORVOTRO_Tools.cs
		public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
		{
			// A new table is created on each call, so callers get a separate DataTable rather than
			// a shared one.
			System.Data.DataTable ListDataTable = new System.Data.DataTable();
			ListFillData(pActiveDataBase, ref ListDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
			return ListDataTable;
		}

		/// <summary>
		/// The list struct and table arrays are kept apart from the single-record ones, so browsing
		/// a list does not disturb a record being edited for Update.
		/// </summary>
		private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
		private System.Data.DataTable[] WorkingDataTableForList;

		private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
		private System.Data.DataTable[] WorkingDataTable;
		/// <summary>
		/// Set by DB_BeginTransaction through ref and handed back unchanged to the matching commit
		/// or rollback call.
		/// </summary>
		private bool IsExternalDBTransaction;
		
		//získanie záznamov v tabuľke cez triedy DORVOTRO_Tools.cs 
		public bool ListFillData(DataBase pActiveDataBase, ref System.Data.DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
		{
			// Stores the database for later ListRefresh calls, which read ActiveDatabase and the
			// struct built here. ListFillData must therefore run before ListRefresh.
			ActiveDatabase = pActiveDataBase;

			MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
			WorkingDataTableForList = new System.Data.DataTable[1];

			MySaveDataToDatabaseForList[0].TableName =ViewName;
			MySaveDataToDatabaseForList[0].ID_FieldName =IDFieldName;
			// ListRefresh replaces this WHERE value in both of its branches. The value set here
			// only fills the struct until then.
			MySaveDataToDatabaseForList[0].WHERE_String =Filter_String;
			MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount =SELECT_TOP_RecordsCount;
			
			return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
		}
		
		/// <summary>
		/// Both adapters are passed by ref into ReadDataFromDatabase, so whatever that call assigns
		/// is kept in these fields across later ListRefresh calls.
		/// </summary>
		System.Data.SqlClient.SqlDataAdapter DBSqlDataAdapter;
		System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;

		//aktualizácia dat v tejto triede cez public OR_Tools - v DORVOTROTools.cs
		public bool ListRefresh(ref System.Data.DataTable  ListDataTable, string Filter_String, string SORT_String)
		{
			MySaveDataToDatabaseForList[0].ORDERBY_String =SORT_String;
			// A user without read rights on the table or view gets "1=2", a condition no row
			// meets. The result is an empty table that still has the view's columns.
			if(ActiveDatabase.IsTableReadable(TableName, ViewName) == false)
			{
				MySaveDataToDatabaseForList[0].WHERE_String ="1=2";
			}
			else
			{
				//Ak existuje nastavenie prav pre Tabuľku/View s podmienkami záznamom, ktore chce aktualny pouzivatel vidiet 
				//POZOR - polčko tabuľky/ pohlada PRAVA MUSI byť vyplnené a YES
				//POZOR - musí byt zvoleny pristup typu BROWSE (ROZSIUJICA INF)
				MySaveDataToDatabaseForList[0].WHERE_String =ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
			}
			
			if(MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList,WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
			{
				// The read failure is logged on the database's error list before the fallback read
				// below.
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,"Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
				
				// Retries with an empty result and no sort, so the caller can still get a table
				// with the right columns. The method returns false whether or not this second read
				// succeeds.
				MySaveDataToDatabaseForList[0].WHERE_String ="1=2";
				MySaveDataToDatabaseForList[0].ORDERBY_String ="";
				if(MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList,WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == true)
				{
					ListDataTable =WorkingDataTableForList[0];
				}
				return false;
			}
			ListDataTable =WorkingDataTableForList[0];
			return true;
		}
		
		//aktualizuje 1 záznam v dátovej tabuľke
		public void ListSynchronizeOneRecord(DataBase ActiveDatabase, System.Data.DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
		{
			// Refreshes just the row with the given ID value inside the caller's table, using the
			// class's IDFieldName and the connections and transactions of the given database.
			MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
		}

		public bool Get(int pID, DataBase pActiveDataBase)
		{
			_ID = pID;
			ActiveDatabase = pActiveDataBase;
			
			// Loads by numeric ID. The Update action means the record is loaded for editing, so
			// Update later saves it as a change.
			return GetProperties(ActionTypeENUM.ActionType_Update, true);
		}
		
		public bool Get(string pGUID, DataBase pActiveDataBase)
		{
			GUID = pGUID;
			ActiveDatabase = pActiveDataBase;
			
			// Loads by GUID with the same result as GetByGUID.
			return GetProperties(ActionTypeENUM.ActionType_Update, false);
		}
		
        public bool GetByGUID(string pGUID, DataBase pActiveDataBase)
        {
            GUID = pGUID;
			ActiveDatabase = pActiveDataBase;
			
			return GetProperties(ActionTypeENUM.ActionType_Update, false);
        }
		
		private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetValueByID)
		{
			UpdateAction = pUpdateAction;
			// Clears the optional fields first, because Image is only assigned below when the
			// column is not DBNull; otherwise an old image would survive. _ID is kept here,
			// because Get(int) set it and the WHERE clause below needs it.
			ClearPublicVariables();

			//Ak neexistuje nastavenie prav pre Tabuľku/View s podmienkami záznamom, ktore chce aktualny pouzivatel vidiet 
			//POZOR - polčko tabuľky/ pohlada PRAVA MUSI byť vyplnené YES
			//POZOR - musí byt zvoleny pristup typu BROWSE (ROZSIUJICA INF)
			if(ActiveDatabase.IsTableReadable(TableName, ViewName) == false)
			{
				return false;
			}
			MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
			WorkingDataTable = new System.Data.DataTable[1];

			MySaveDataToDatabase[0].TableName =TableName;
			MySaveDataToDatabase[0].ID_FieldName =IDFieldName;
			if(GetValueByID == true)
			{
				// For ID 5 this builds "WHERE OA_TransactionTypesID = 5". The value comes from an
				// int, so it is always a plain number.
				MySaveDataToDatabase[0].WHERE_String ="WHERE " + IDFieldName + " = " + _ID;
			}
			else
			{
				MySaveDataToDatabase[0].WHERE_String ="WHERE [GUID]=N'" + MyDORVOTRO_Tools.GetStringValue(GUID) + "'";
			}
			// The view is passed so the read can apply the same permission rules as the list.
			MySaveDataToDatabase[0].ViewForPermission =ViewName;
			
			// Enum GetHashCode returns the underlying integer, so this passes the Update action's
			// numeric value.
			if(MyDORVOTRO_Tools.ReadDataFromDatabase(ActionTypeENUM.ActionType_Update.GetHashCode(), MySaveDataToDatabase,WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
			{
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
				return false;
			}
			
			DataTable_ = WorkingDataTable[0];

		    // With Update or Delete, which are the only actions passed here, a missing record ends
		    // the method, so row 0 below always exists.
		    if(UpdateAction != ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0) 
			{
				return false;
			}
				
			//zoznam našich - triedou kopirujucich premennych SetProperties()
			if(DataTable_.Rows.Count >= 0) 
			{
				// Copies row 0 into the public fields that SetProperties later writes back. Name
				// goes through its setter, so newlines are stripped here too.
				_ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
				Name = DataTable_.Rows[0]["Name"].ToString().Trim();
				Comment = DataTable_.Rows[0]["Comment"].ToString().Trim();
                GUID = DataTable_.Rows[0]["GUID"].ToString().Trim();
                ContainsManagerialInformation = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["ContainsManagerialInformation"].ToString());
              
				// A NULL image in the database leaves Image as the null set by
				// ClearPublicVariables.
				if(System.DBNull.Value.Equals(DataTable_.Rows[0]["Image"]) == false)
				{
					Image = (byte[]) DataTable_.Rows[0]["Image"];
				}
			}
			
			return true;
		}
		
		//pripraví (vloží do databáze prazdny zaznam a aktualizuje dátovú tabuľku s novo vytvoreným záznamom) nový záznam v databáze
		public bool AddNew(DataBase pActiveDataBase)
		{
			ActiveDatabase = pActiveDataBase;
			
			//Ak neexistuje nastavenie prav pre Tabulku/View s podmienkami z ktoreho slúži objekt
			//POZOR - polčko Table_name PRAVA MUSI byť vyplnené
			//POZOR - musí byt zvoleny pristup typu INSERT
			return PrepareNewProperties (true);
		}
		
		//vymaže aktuálne nastavene hodnoty
		private void ClearPublicVariables()
		{
			// Only a new record gets ID 0; for Update and Delete the ID chosen by the caller stays
			// set.
			if(UpdateAction == ActionTypeENUM.ActionType_Addnew )
			{
				_ID = 0;
			}
			ContainsManagerialInformation = false;
			Comment = "";
			Image =null;
		}
		
		//Pripravý 
		private bool PrepareNewProperties(bool GetAccountInfoByID)
		{
			UpdateAction = ActionTypeENUM.ActionType_Addnew;
			ClearPublicVariables();
			// Each new record gets a fresh upper-case GUID, which CheckProperties later tests for
			// uniqueness.
			GUID = System.Guid.NewGuid().ToString().ToUpper();
			
			MyDORVOTRO_Tools.SetTableIdentityZero(TableName, IDFieldName, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
			// Success is judged by the helper's ErrorNumber, so any non-zero value stops the
			// preparation before the read.
			if(MyDORVOTRO_Tools.ErrorNumber != 0)
			{
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can set identity as 0!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
				return false;
			}
			
			//Dátové typy
			MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
			WorkingDataTable = new System.Data.DataTable[1];

			MySaveDataToDatabase[0].TableName =TableName;
			MySaveDataToDatabase[0].ID_FieldName =IDFieldName;
			// Reads the record whose ID is 0, which per the comment above AddNew is the empty
			// record prepared for the new entry. DataTable_ then holds it for SetProperties.
			MySaveDataToDatabase[0].WHERE_String ="WHERE " + IDFieldName + " = 0";
			MySaveDataToDatabase[0].ViewForPermission =ViewName;
		
			// The action argument is 0 here, while GetProperties passes the Update action's value.
			if(MyDORVOTRO_Tools.ReadDataFromDatabase(0,MySaveDataToDatabase,WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
			{
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,"Can not get data!",MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
				return false;
			}
			DataTable_ = WorkingDataTable[0];
			return true;
		}
		
		//Zdroj pre kopirovanie public premenných s DataTable_
		private void SetProperties()
		{
			//ak sa performujeme nejaką akciu - nastavme aj ostatné premene 
			DataTable_.Rows[0]["Name"] = Name;
			// Writes every editable field into row 0, so Get or AddNew must have filled DataTable_
			// with a row before Update calls this.
			DataTable_.Rows[0]["Comment"] = Comment;
			DataTable_.Rows[0]["GUID"] = GUID;
			DataTable_.Rows[0]["ContainsManagerialInformation"] = ContainsManagerialInformation;
			
			DataTable_.Rows[0]["Image"] = Image;
		}
		
		//zapíše záznam do DataTableID_   (DataTable_.Rows[0]["_field_"] = _value_;)
		//získa DataTableID_   nastavene hodnoty a aktualizuje databázu
		//vytáhnem dáta z DataTable_  - uloží ich do premenných/objektov(DataTable_.Rows[0][IDFieldName].ToString());
		public bool Update()
		{
			// Runs before the permission and duplicate checks so that IsActionEnable sees the row
			// with the caller's current values.
			SetProperties();
			//zistí či je  daná akcia a dátová tabuľka povolená
			if(ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_) == false)
			{
				return false;
			}
			
			//vykona kontrolu zaznamu prezentovaneho dátovou tabuľkou
			if(CheckProperties(UpdateAction) == false)
			{
				return false;
			}
			
			//Uloží dáta do databazy
			MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
			// The view permission for the current action is attached to the struct before the save
			// uses it.
			ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
			bool Success;
			// The ID is passed by ref, so the save can hand back the key of a newly inserted
			// record.
			Success = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);
			if(Success == false)
			{
				// On failure the transaction is rolled back and the error text is prefixed with
				// RecordVisualizer, such as "OA_TransactionTypesID=5 [Cash]".
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate", 0);
				return false;
			}
			MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
			// The ID is read again from the saved row, so after an insert ID holds the stored key
			// rather than 0.
			_ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
			return true;
		}
		
		//metóda slúži na získavanie záznamu podľa poľa GUID kt. sa potom vymaže
		public bool Delete(string pGUID, DataBase pActiveDataBase)
		{
			GUID = pGUID;
			ActiveDatabase = pActiveDataBase;
			// Loads the record by GUID first; a missing or unreadable record returns false before
			// RealDelete.
			if(GetProperties(ActionTypeENUM.ActionType_Delete, false) == false)
			{
				return false;
			}
			return RealDelete();
		}

		//metóda slúži na získavanie záznamu podľa poľa ID, kt. sa potom vymaže
		public bool Delete(int pID, DataBase pActiveDataBase)
		{
			_ID = pID;
			ActiveDatabase = pActiveDataBase;
			// Loads the record by ID first; a missing or unreadable record returns false before
			// RealDelete.
			if(GetProperties(ActionTypeENUM.ActionType_Delete, true) == false)
			{
				return false;
			}
			return RealDelete();
		}
		
		private bool RealDelete()
		{
			UpdateAction = ActionTypeENUM.ActionType_Delete;
			//mazanie záznamov z tejto dátovej tabuľky nie je povolené
			if(UpdateAction == ActionTypeENUM.ActionType_Delete)
			{
			// UpdateAction was set to Delete just above, so this branch always runs. It logs error
			// 51114 with the table name and returns false, so deletion of transaction types is
			// always refused.
			ActiveDatabase.ErrorAdd(51114, "", "<T>Table</T> [<T>" + TableName + "</T>]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "DeleteAction", "DorvotroAccountingDemo", 0);
			return false;
			}
			
			//zistí či je  daná akcia a dátová tabuľka povolená
			if(ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_) == false)
			{
				return false;
			}
			
			MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
			ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
			bool Success;
			Success = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);
			if(Success == false)
			{
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
				return false;
			}
			MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
			return true;
		}
		
		private string RecordVisualizer()
		{
			// Builds a short label for error messages, such as "OA_TransactionTypesID=7 [Cash]"
			// followed by a newline.
			return IDFieldName + "=" + _ID.ToString() + " [" + Name + "]" + "\n";
		}
		
		private bool CheckProperties(ActionTypeENUM UpdateAction)
		{

			//Kontrola duplikovaných záznamov v tabuľke
			if(UpdateAction != ActionTypeENUM.ActionType_Delete)
			{
				// Single quotes are doubled before the GUID is put into the SQL text. The current
				// ID is excluded, so a record does not count as its own duplicate. A new record
				// has ID 0, so it is compared with every stored row.
				String UpdateDuplicities = MyDORVOTRO_Tools.GetValue("SELECT [OA_TransactionTypesID] FROM [OA_TransactionTypes] WHERE [GUID]=N'" + (GUID ?? "").Replace("'", "''") + "' AND " + IDFieldName + "<>" + ID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
				// An empty result is treated as no other row having this GUID. Otherwise error
				// 51138 names the GUID and the ID that already holds it.
				if(UpdateDuplicities != "")
				{
					ActiveDatabase.ErrorAdd(51138, "", "<T>GUID</T> [" + GUID + "]" + "\n" + "OA_TransactionTypesID [" + UpdateDuplicities + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
					return false;
				}
				
				// For the name O'Neil with ID 5 this queries [Name]=N'O''Neil' AND
				// OA_TransactionTypesID<>5; any ID returned means another row already uses that
				// name.
				UpdateDuplicities = MyDORVOTRO_Tools.GetValue("SELECT [OA_TransactionTypesID] FROM [OA_TransactionTypes] WHERE [Name]=N'" + Name.Replace("'", "''") + "' AND " + IDFieldName + "<>" + ID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
				if(UpdateDuplicities != "")
				{
					ActiveDatabase.ErrorAdd(51138, "", "<T>Name</T> [" + Name + "]" + "\n" + "OA_TransactionTypesID [" + UpdateDuplicities + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
					return false;
				}
			}
		
			return true;
		}

		/// <summary>
		/// Read-only from outside; it is set by Get(int), Delete(int), the record loads and Update.
		/// </summary>
		public int ID
		{
			get 
            {
                return _ID;
            }
		}

        public void SetImage(object IconImage)
        {
            // A value that is not a byte array is ignored and Image keeps its earlier value; a
            // null argument sets Image to null.
            try{Image = (byte[]) IconImage;}catch{}
        }

	}
}
