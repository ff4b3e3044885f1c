/*
 * Loads, edits, saves and deletes a write-off operation. The operation is a header row in
 * OA_Transactions plus item lines in OA_ManagerialEntries, edited through the ItemsView table,
 * whose column-change handler fills item, unit, account and quantity fields from the database. A
 * caller first runs Get, GetByID, AddNew or Duplicate, which bind ActiveDatabase and fill the five
 * WorkingDataTable slots. It then sets properties, may call CreateTransactionEntries to build
 * accounting entries in BOTransaction, and finally calls Update. Update saves BOTransaction,
 * copies its entry ids onto the item lines, mirrors ItemsView into ItemsDataTable, saves
 * everything in one database transaction and sets or clears fixed asset close dates.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.IO.Compression;
using GalmeBex;

namespace OA_BusinessObject
{
	/// <summary>
	/// Marked ComVisible so COM clients can create it; all state lives in instance fields, so one
	/// instance handles one operation at a time and each load call overwrites what the previous one
	/// read.
	/// </summary>
	[ComVisible(true)]
	public class WriteOffOperation
	{
		/// <summary>
		/// Connection, transaction and permission context set by the public entry points (Get,
		/// GetByID, AddNew, Duplicate, Delete, ListFillData); the property setters that query the
		/// database use it, so they must not run before one of those calls.
		/// </summary>
		private DataBase ActiveDatabase;
		/// <summary>
		/// Current mode: Addnew by default, Update after a load, Delete during deletion. The
		/// DocumentDate setter, ClearPublicVariables, the permission checks and CheckProperties all
		/// branch on it.
		/// </summary>
		public ActionTypeENUM UpdateAction=ActionTypeENUM.ActionType_Addnew;

//==========variables=====================================//

		private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools=new GalmeBex.DORVOTRO_Tools();
		/// <summary>
		/// Header table, taken from WorkingDataTable slot 0: the single OA_Transactions row read
		/// with SQLSelectForUpdate; SetProperties writes the property values into its first row
		/// before each save.
		/// </summary>
		private System.Data.DataTable DataTable_=new System.Data.DataTable();
		private System.Data.DataTable DataTableForCheckProps=new System.Data.DataTable();
		/// <summary>
		/// Identifies this operation's row in OA_TransactionTypes through its GUID column;
		/// GetTransactionTypeForWriteOffOperation resolves it to OA_TransactionTypesID,
		/// ForceGetProperties searches the view text for it, and CreateTransactionEntries hands it
		/// to BOTransaction.
		/// </summary>
		private string GUID="D8EBEA85-FF7A-4459-8293-6F280D17A818";
		/// <summary>
		/// Item lines as the user edits them (slot 1, read from ViewOA_WriteOffOperationItems and
		/// never saved directly); OnColumnChanging and OnRowDelete are attached to it after each
		/// load so every edit fills dependent columns.
		/// </summary>
		public System.Data.DataTable ItemsView=new System.Data.DataTable();
		/// <summary>
		/// Physical OA_ManagerialEntries rows (slot 2). Fill_ItemsDataTable copies ItemsView into
		/// it just before saving, and Release_AssetsInformation reads it to find the fixed assets
		/// that were on the document before the edit.
		/// </summary>
		public System.Data.DataTable ItemsDataTable=new System.Data.DataTable();
		/// <summary>
		/// Reads current balances of an item's sub-account for the date, cost centre, currency and
		/// cost unit held in MyDPCCstruct.
		/// </summary>
		private AccountBalances MyAccountBalances=new AccountBalances();
		/// <summary>
		/// Balance query parameters: the document date, the cost centre, and the registered
		/// currency and cost unit ids, refilled before each group of balance reads.
		/// </summary>
		private GalmeBex.DPCCstruct MyDPCCstruct=new GalmeBex.DPCCstruct();
		/// <summary>
		/// Shared result table for balance reads; each ListFillData call on MyAccountBalances
		/// refills it, so its rows only belong to the most recent query.
		/// </summary>
		System.Data.DataTable AccountDatatable=new System.Data.DataTable();
		private Account MyAccount=new Account();
		private FixedAssets MyFixedAssets=new FixedAssets();
		/// <summary>
		/// Filled by DB_BeginTransaction and handed back to every commit or rollback in the same
		/// call, so each end of the database transaction is paired with the begin that set it.
		/// </summary>
		private bool IsExternalDBTransaction;
		/// <summary>
		/// Raised while OnColumnChanging or its helpers write columns of an ItemsView row; those
		/// writes raise ColumnChanging again, and the flag makes the nested call return at once
		/// instead of recursing through the same handler.
		/// </summary>
		private bool ResetingFlag;

//-----trasact-----------------------------------------------------------
		public string ViewName="ViewOA_WriteOffOperations";
		/// <summary>
		/// TableName, IDFieldName and ViewName name the header table, its key column and the view
		/// used for listing, permission checks and display names.
		/// </summary>
		public string TableName="OA_Transactions";
		public string IDFieldName="OA_TransactionsID";
		/// <summary>
		/// Accounting transaction behind the operation. Its ID becomes this operation's ID on save,
		/// and its EntriesListView holds the entries built by CreateTransactionEntries.
		/// </summary>
		public Transaction BOTransaction=new Transaction();
		private DebitorCreditor MyDebitorCreditor=new DebitorCreditor();

//-----сохранение данных-----------------------------------------------------------
		private string SQLSelectForUpdate="SELECT [OA_TransactionsID],[OA_TransactionTypesID],[DocumentDate],[TransactionDate],[IsStartBalance],[DocumentComment],[NumericDocumentNumber],[OA_CostCentreID],[OA_ExpenseForWriteOffAccountsID],[OA_ExpenseAccountForFixedAssetWriteOffID]  FROM OA_Transactions";
		/// <summary>
		/// Five query slots that are read or saved together, paired by index with WorkingDataTable:
		/// 0 is the header, 1 the item view (read only), 2 OA_ManagerialEntries, 3 the header view
		/// or the default parameters, and 4 the write-off system options.
		/// </summary>
		private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase=new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[5];
		/// <summary>
		/// Result tables for the five slots; index n holds the rows read for
		/// MySaveDataToDatabase[n] and is what the save pass writes back.
		/// </summary>
		private System.Data.DataTable[] WorkingDataTable=new System.Data.DataTable[5];

//--------------------------------------------------------------			
		private Owner MyOwner=new Owner();
		/// <summary>
		/// Supplies the server date used for new, reset and duplicated documents.
		/// </summary>
		private Tools MyTools=new Tools();

//========Properties============================================//
//-----------------------------------------------------------------------			
		private System.DateTime _DocumentDate;
		/// <summary>
		/// Keeps the document number in step with the year. For a new document the number is
		/// recalculated only when the year changes. For a loaded document, going back to the loaded
		/// year restores the loaded number, and any other year takes the next free number of that
		/// year. Example: a document loaded as number 7 in year Y gets the maximum of year Y+1 plus
		/// one when moved there, and gets 7 back when moved to Y again. The number is computed
		/// before _DocumentDate changes.
		/// </summary>
		public System.DateTime DocumentDate
		{
			get {return _DocumentDate;}
			set
			{
				if (UpdateAction==ActionTypeENUM.ActionType_Addnew) 
				{
					// Only the year is compared, so moving the date inside the same year keeps the
					// current number.
					if (_DocumentDate.Year!=value.Year)
					{ DocumentNumber=GetNewNumericDocumentNumber(value);}
				}
				else 
				{ 
					if (InitDocumentDate.Year==value.Year) 
						DocumentNumber=InitDocumentNumber;
					else
						DocumentNumber=GetNewNumericDocumentNumber(value);
				}
				_DocumentDate=value;
			}
		}
		/// <summary>
		/// Read-only from outside. It is set by the loads and by Update from BOTransaction.ID, and
		/// is 0 for a new or duplicated document.
		/// </summary>
		private int _ID=0;
		public int ID
		{
			get {return _ID;}
		}
		private bool _DocumentalConfirm=false;
		/// <summary>
		/// Read from the header view on load and reset to false for new and duplicated documents;
		/// nothing in this class writes it back to the database.
		/// </summary>
		public bool DocumentalConfirm
		{
			get {return _DocumentalConfirm;}
		}

		
//-----Cost centre-----------------------------------------------------------
		private int _OA_CostCentreID=0;
        /// <summary>
        /// Setting an id looks its name up in OA_CostCentre and keeps both only when a row exists.
        /// Values below 1 and unknown ids clear the field to 0 and the name to empty, so after this
        /// setter id and name agree.
        /// </summary>
        public int OA_CostCentreID
        {
            get { return _OA_CostCentreID; }
            set
            {
				if (value<1)
				{
                    _OA_CostCentreID = 0;
                    _CostCentre = "";
					return;
				}

				System.Data.DataTable OA_CostCentreTable=new System.Data.DataTable();
				MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Name] FROM [OA_CostCentre] WHERE [OA_CostCentreID]="+value.ToString(), OA_CostCentreTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans , ActiveDatabase.oTrans);
				if (OA_CostCentreTable.Rows.Count>0)
				{
                    _OA_CostCentreID = value;
                    _CostCentre=OA_CostCentreTable.Rows[0]["Name"].ToString();
				}
				else
				{
                    _OA_CostCentreID = 0;
                    _CostCentre = "";
				}
            }
        }
        private string _CostCentre = "";
        /// <summary>
        /// Reverse lookup by name. Single quotes are doubled for the N'...' literal, so A'B is sent
        /// as A''B. An unknown name goes through the OA_CostCentreID setter with 0, which clears
        /// both fields.
        /// </summary>
        public string CostCentre
        {
            get { return _CostCentre; }
            set
            {
				System.Data.DataTable OA_CostCentreTable=new System.Data.DataTable();
				MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_CostCentreID] FROM [OA_CostCentre] WHERE [Name]=N'"+value.Replace("'","''")+"'", OA_CostCentreTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans , ActiveDatabase.oTrans);
				if (OA_CostCentreTable.Rows.Count>0)
				{
                    _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(OA_CostCentreTable.Rows[0]["OA_CostCentreID"].ToString());
                    _CostCentre = value;
				}
				else
				{
                    OA_CostCentreID = 0;
                    _CostCentre = "";
				}
            }
        }
		//-----Документ-----------------------------------------------------------
		private DateTime InitDocumentDate;
		/// <summary>
		/// InitDocumentDate and InitDocumentNumber are snapshots of the loaded values, so the
		/// DocumentDate setter can give back the original number when the date returns to the
		/// original year.
		/// </summary>
		private Int32 InitDocumentNumber;
		public int DocumentNumber=0;
		public string DocumentComment="";
		/// <summary>
		/// Read from the write-off system options by FillAccountsProps; this class only stores it
		/// for callers.
		/// </summary>
		public bool ReflectInformationInEntries=false;

//-----Expense account for item write off-----------------------------------------------------------
		private int _OA_ExpenseForWriteOffAccountsID=0;
        /// <summary>
        /// The id is reset to 0 first and kept only if the account name read for it is non-empty,
        /// so an id that yields no account name is stored as 0.
        /// </summary>
        public int OA_ExpenseForWriteOffAccountsID
        {
            get { return _OA_ExpenseForWriteOffAccountsID; }
            set
            {
                _OA_ExpenseForWriteOffAccountsID = 0;
				_ExpenseForWriteOffAccount=MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("Account","OA_Accounts","[OA_AccountsID]="+value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans , ActiveDatabase.oTrans));
				if (_ExpenseForWriteOffAccount!="")
				{
					_OA_ExpenseForWriteOffAccountsID = value;
				}
            }
        }
		private string _ExpenseForWriteOffAccount="";
        /// <summary>
        /// Resolves the trimmed name to an id through the id setter, which also rewrites the name
        /// field; the trimmed input is then stored as the name whether or not an account matched.
        /// </summary>
        public string ExpenseForWriteOffAccount
        {
            get { return _ExpenseForWriteOffAccount; }
            set
            {
                OA_ExpenseForWriteOffAccountsID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + value.Trim().Replace("'","''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
				_ExpenseForWriteOffAccount=value.Trim();
            }
        }

//-----Expense account for fixed asset write off-----------------------------------------------------------
		private int _OA_ExpenseAccountForFixedAssetWriteOffID=0;
        /// <summary>
        /// Same rules as the item write-off account pair, here for the account that
        /// CreateTransactionEntries debits with a fixed asset's remaining value.
        /// </summary>
        public int OA_ExpenseAccountForFixedAssetWriteOffID
        {
            get { return _OA_ExpenseAccountForFixedAssetWriteOffID; }
            set
            {
                _OA_ExpenseAccountForFixedAssetWriteOffID = 0;
				_ExpenseAccountForFixedAssetWriteOff=MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("Account","OA_Accounts","[OA_AccountsID]="+value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans , ActiveDatabase.oTrans));
				if (_ExpenseAccountForFixedAssetWriteOff!="")
				{
					_OA_ExpenseAccountForFixedAssetWriteOffID = value;
				}
            }
        }
		private string _ExpenseAccountForFixedAssetWriteOff="";
        /// <summary>
        /// Name side of the pair: resolves the trimmed name through the id setter, then keeps the
        /// trimmed text as the name.
        /// </summary>
        public string ExpenseAccountForFixedAssetWriteOff
        {
            get { return _ExpenseAccountForFixedAssetWriteOff; }
            set
            {
                OA_ExpenseAccountForFixedAssetWriteOffID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + value.Trim().Replace("'","''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
				_ExpenseAccountForFixedAssetWriteOff=value.Trim();
            }
        }

//-----Вид операции-----------------------------------------------------------
		public int OA_TransactionTypesID=0;

//-----доп свойства-----------------------------------------------------------
		public System.Data.DataSet ListDataSet;

//========Methods===============================================//
//-----------------------------------------------------------------------			
		public System.Data.DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount=0, string Filter_String="", string SORT_String="")
		{
			// Wrapper that runs ListFillData without related item lines and returns the table it
			// filled.
			System.Data.DataTable ListDataTable=new System.Data.DataTable();
			ListFillData(pActiveDataBase, ref ListDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
			return ListDataTable;
		}
//-----------------------------------------------------------------------
		private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        /// <summary>
        /// List-mode slots and adapters, kept apart from the edit slots so that listing does not
        /// replace a loaded document's tables; the adapters are passed by ref so
        /// ReadDataFromDatabase can set them.
        /// </summary>
        private System.Data.DataTable[] WorkingDataTableForList;
        private System.Data.SqlClient.SqlDataAdapter DBSqlDataAdapter;
        private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;
		/// <summary>
		/// Prepares one list slot for the header view, or two when GetRelatedTableInfo is true, the
		/// second reading item lines for every listed operation. ListRefresh then runs the slots;
		/// callers can call ListRefresh again later with a new filter or sort, without rebuilding
		/// the slots.
		/// </summary>
		public bool ListFillData(DataBase pActiveDataBase, ref System.Data.DataTable ListDataTable, int SELECT_TOP_RecordsCount=0, string Filter_String="" , string SORT_String="", bool GetRelatedTableInfo=false)
		{
            ActiveDatabase = pActiveDataBase;
			if (GetRelatedTableInfo)
			{
				MySaveDataToDatabaseForList= new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[2];
				WorkingDataTableForList= new System.Data.DataTable[2];
			}
			else
			{
				MySaveDataToDatabaseForList= new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
				WorkingDataTableForList= new System.Data.DataTable[1];
			}

			MySaveDataToDatabaseForList[0].TableName=ViewName;
			MySaveDataToDatabaseForList[0].ID_FieldName=IDFieldName;
			MySaveDataToDatabaseForList[0].WHERE_String=Filter_String;
			MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount=SELECT_TOP_RecordsCount;
			if (GetRelatedTableInfo)
			{
				MySaveDataToDatabaseForList[1].TableName="ViewOA_WriteOffOperationItems";
				MySaveDataToDatabaseForList[1].ID_FieldName="OA_ManagerialEntriesID";
				// TableIsNotForUpdate marks the item slot as read-only; it is only used to build
				// ListDataSet.
				MySaveDataToDatabaseForList[1].TableIsNotForUpdate=true;
			}

			return ListRefresh(ref ListDataTable, Filter_String, SORT_String, GetRelatedTableInfo);
		}

		//-----------------------------------------------------------------------------
		public bool ListRefresh(ref System.Data.DataTable ListDataTable, string Filter_String , string SORT_String, bool GetRelatedTableInfo=false)
		{
			// If the table is not readable, WHERE 1=2 returns the view's columns with no rows;
			// otherwise GetViewPermission combines Filter_String with the user's row permissions
			// on the view.
			MySaveDataToDatabaseForList[0].ORDERBY_String=SORT_String;
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            else
            {
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            }
			// The item slot is filtered by the same header conditions through an IN subquery on
			// the view, so it returns only lines whose operation is in the list. On the compact
			// edition the view text is read from OA_Views and inlined as a derived table aliased
			// with the view name, so the header WHERE still finds the same column names. Item rows
			// are ordered by operation id.
			if (GetRelatedTableInfo)
			{
				if (ActiveDatabase.isDBCompactEdition)
				{
					string ViewDeclaration=MyDORVOTRO_Tools.GetValue("[ViewDeclaration]","[OA_Views]"," [ViewName] =N'"+ViewName+"'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
					MySaveDataToDatabaseForList[1].WHERE_String="WHERE "+IDFieldName+" IN (SELECT "+IDFieldName+" FROM ("+ViewDeclaration+") AS "+ViewName+" "+MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String)+")";
				}
				else
				{
					MySaveDataToDatabaseForList[1].WHERE_String="WHERE "+IDFieldName+" IN (SELECT "+IDFieldName+" FROM "+ViewName+" "+MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String)+")";
				}
				MySaveDataToDatabaseForList[1].ORDERBY_String=MyDORVOTRO_Tools.GlueORDERBY(IDFieldName);
			}

			// On a read failure the error is logged and the read is repeated with 1=2 and no ORDER
			// BY, so the caller gets back a table that at least carries the columns; the method
			// still returns false.
			if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans , ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
			{
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);

				MySaveDataToDatabaseForList[0].WHERE_String="1=2";
				MySaveDataToDatabaseForList[0].ORDERBY_String="";
				MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans , ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
				// An exception while handing back the fallback table is ignored, so the false
				// result still reaches the caller.
				try
				{
					ListDataTable=WorkingDataTableForList[0];
				}
				catch (Exception){}
				return false;
			}

			ListDataTable=WorkingDataTableForList[0];
			if (GetRelatedTableInfo)
			{
				// ListDataSet is built only after both slots were read without error.
				fillAdditionalFields(ref ListDataTable);
			}
			return true;
		}
		//-----fillAdditionalFields-----------------------------------------------------------------------		
		private void fillAdditionalFields(ref System.Data.DataTable ListDataTable)
		{
				// Publishes both list tables in a fresh ListDataSet under fixed names. Copy gives
				// the DataSet its own tables, so later refreshes that replace the working tables
				// leave it as it was.
				ListDataSet= new System.Data.DataSet();
				WorkingDataTableForList[0].TableName="WriteOffOperations";
				WorkingDataTableForList[1].TableName="WriteOffOperationsItems";

				ListDataSet.Tables .Add (WorkingDataTableForList[0].Copy());
				ListDataSet.Tables .Add (WorkingDataTableForList[1].Copy());
		}

//-----------------------------------------------------------------------
		public void ListSynchronizeOneRecord(DataBase ActiveDatabase, System.Data.DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
		{
			// Refreshes one row of a list table in place from ViewName, keyed by this class's
			// IDFieldName and the given id, instead of reloading the whole list.
			MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
		}

//-----------------------------------------------------------------------		
		public bool Get(int pID, DataBase pActiveDataBase)
		{
			// Get and GetByID both load an existing operation in Update mode, including its
			// BOTransaction.
			_ID=pID;
            ActiveDatabase = pActiveDataBase;
			return GetProperties(ActionTypeENUM.ActionType_Update);
		}

//-----------------------------------------------------------------------		
		public bool GetByID(int pID, DataBase pActiveDataBase)
		{
			_ID=pID;
            ActiveDatabase = pActiveDataBase;
			return GetProperties(ActionTypeENUM.ActionType_Update);
		}

//-----------------------------------------------------------------------		
        private bool GetTransactionTypeForWriteOffOperation()
        {
            // Looks the type id up by GUID on every call and stores it in OA_TransactionTypesID,
            // overwriting any value read from the record. A result of 0 is logged and returned as
            // false; numbering, the duplicate check and SetProperties stop on it.
            OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_TransactionTypesID","OA_TransactionTypes","[GUID]=N'"+GUID+"'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            if (OA_TransactionTypesID==0)
            {
                ActiveDatabase.ErrorAdd(0, "Can not get data!", "Unable to define transaction type for Transfer operations ([GUID]='"+GUID+"') !", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            return true;
        }

//-----------------------------------------------------------------------		
		private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetBOTransaction=true)
		{
			// BOTransaction is loaded first unless the caller skips it, as Duplicate does before
			// replacing it with a new one; a failure here ends the load before any state is
			// cleared.
			if (GetBOTransaction)
			{
				if (!BOTransaction.Get(_ID, ActiveDatabase))
				{
					return false;
				}
			}
			UpdateAction=pUpdateAction;
			// Every property is reset to its default and to the server date before reading, so
			// values missing from the record stay at defaults rather than at the previous
			// document's values.
			ClearPublicVariables();
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                return false;

			// Slot layout for an existing record: 0 the header row, 1 the item view, 2 the
			// editable OA_ManagerialEntries rows of this operation, 3 the header view row with
			// display names, 4 the write-off options. Slots 0 and 2 carry a permission view; slots
			// 1, 3 and 4 are read-only.
			MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);
			MySaveDataToDatabase[0].TableName=TableName;
			MySaveDataToDatabase[0].ID_FieldName=IDFieldName;
			MySaveDataToDatabase[0].SQL_SELECT_String=SQLSelectForUpdate;
			MySaveDataToDatabase[0].WHERE_String="WHERE "+IDFieldName+" = "+_ID;
			MySaveDataToDatabase[0].ViewForPermission=ViewName;
			MySaveDataToDatabase[1].TableName="ViewOA_WriteOffOperationItems";
			MySaveDataToDatabase[1].ID_FieldName="OA_ManagerialEntriesID";
			MySaveDataToDatabase[1].WHERE_String="WHERE OA_TransactionsID = "+_ID;
			MySaveDataToDatabase[1].TableIsNotForUpdate=true;
			MySaveDataToDatabase[2].TableName="OA_ManagerialEntries";
			MySaveDataToDatabase[2].ID_FieldName="OA_ManagerialEntriesID";
			MySaveDataToDatabase[2].WHERE_String="WHERE OA_TransactionsID = "+_ID;
			MySaveDataToDatabase[2].ViewForPermission="ViewOA_ManagerialEntries";
			MySaveDataToDatabase[3].TableName=ViewName;
			MySaveDataToDatabase[3].WHERE_String="WHERE "+IDFieldName+" = "+_ID;
			MySaveDataToDatabase[3].TableIsNotForUpdate=true;
			// The self join lists the KeyName/ValueString children of the options section. With
			// the RIGHT JOIN an existing section with no children still returns one row with null
			// keys, so an empty result means the section itself was not found.
			MySaveDataToDatabase[4].SQL_SELECT_String="SELECT [A].[KeyName],[A].[ValueString] FROM [OA_SystemOptions] AS [A] RIGHT JOIN [OA_SystemOptions] AS [B] ON [A].[ParentID] = [B].[OA_SystemOptionsID] WHERE [B].[SectionName]='Write off operations'";
			MySaveDataToDatabase[4].TableIsNotForUpdate=true;

			if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
			{
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
				return false;
			}
			DataTable_=WorkingDataTable[0];
			ItemsView=WorkingDataTable[1];
			ItemsDataTable=WorkingDataTable[2];

			// The handlers are attached to the item view just read, so user edits to it are routed
			// through OnColumnChanging and OnRowDelete.
			ItemsView.ColumnChanging+=new DataColumnChangeEventHandler(OnColumnChanging);
			ItemsView.RowDeleted+=new DataRowChangeEventHandler(OnRowDelete);

			// A missing header row for the id ends the load with false, after the tables have
			// already been taken over.
			if (DataTable_.Rows.Count==0)
			{
				return false;
			}
			
			_ID=MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
			// A NULL DocumentDate keeps the server date set by ClearPublicVariables.
			if (!DBNull.Value.Equals(DataTable_.Rows[0]["DocumentDate"]))
			{
				_DocumentDate=MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataTable_.Rows[0]["DocumentDate"]);
				InitDocumentDate=_DocumentDate;
			}

			// Ids go straight to the backing fields, skipping the setters' lookups; the matching
			// names come from the view row below.
			_OA_CostCentreID=MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CostCentreID"].ToString());
			_OA_ExpenseForWriteOffAccountsID=MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_ExpenseForWriteOffAccountsID"].ToString());
			_OA_ExpenseAccountForFixedAssetWriteOffID=MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_ExpenseAccountForFixedAssetWriteOffID"].ToString());
			OA_TransactionTypesID=MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_TransactionTypesID"].ToString());
			DocumentComment=DataTable_.Rows[0]["DocumentComment"].ToString();
			DocumentNumber=MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["NumericDocumentNumber"].ToString());
			InitDocumentNumber=DocumentNumber;

			// Slot 3 can come back empty when the view does not return the record;
			// ForceGetProperties then re-reads it into the same table.
			ForceGetProperties(GUID, OA_TransactionTypesID, WorkingDataTable[3],_ID);

			if (WorkingDataTable[3].Rows.Count>0)
			{
				_DocumentalConfirm=MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable[3].Rows[0]["Documental confirm"].ToString());
				_CostCentre=MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Cost centre"].ToString());
				_ExpenseForWriteOffAccount=MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Expense account for item write off"].ToString());
				_ExpenseAccountForFixedAssetWriteOff=MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Expense account for fixed asset write off"].ToString());
			}
			
			// OmmitAccount is true, so only ReflectInformationInEntries is read and the account
			// names stay as the record's view gave them.
			if (!FillAccountsProps(WorkingDataTable[4], true))
			{
				return false;
			}

			return true;
		}

//-----------------------------------------------------------------------		
		private void ForceGetProperties(string OperationGUID, int OA_TransactionTypeID, System.Data.DataTable ViewItemsDatatable, int TransactionsID)
		{
			// Runs only when the view row is missing for a real id. It takes the view's stored
			// declaration and replaces this operation's GUID with the GUID of the record's own
			// transaction type. When that type has no GUID, it appends OR ... IS NULL instead. It
			// then selects the record from the rewritten query into the view table.
			if ( !(ViewItemsDatatable.Rows.Count==0 && TransactionsID!=0) )
			{
				return;
			}

			string SQLCommandText=MyDORVOTRO_Tools.GetValue("[ViewDeclaration]","[OA_Views]"," [ViewName] =N'"+ViewName+"'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
			string OA_TransactionTypeGUID=MyDORVOTRO_Tools.GetValue("[GUID]","[OA_TransactionTypes]"," [OA_TransactionTypesID] ="+OA_TransactionTypeID, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
			if (OA_TransactionTypeGUID.Trim()=="")
			{
				//transaction type not found, so also read transactions without a transaction type
				SQLCommandText+=" OR [OA_Transactions].[OA_TransactionTypesID] IS NULL";
			}
			else
			{
				SQLCommandText=SQLCommandText.Replace(OperationGUID, OA_TransactionTypeGUID);
			}
			MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT * FROM ("+SQLCommandText+") AS "+ViewName+" WHERE "+ViewName+".OA_TransactionsID="+TransactionsID, ViewItemsDatatable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
		}
		
//-----------------------------------------------------------------------		
		public bool AddNew(DataBase pActiveDataBase)
		{
 			// Binds the database and prepares an empty new operation with the default cost centre,
 			// the default accounts and the next document number.
 			ActiveDatabase=pActiveDataBase;
			return PrepareNewProperties(true);
		}

//-----------------------------------------------------------------------		
		public bool Duplicate(DataBase pActiveDataBase, int pID)
		{
			// Loads the source without its transaction, then turns the copy in memory into a new
			// document: a fresh BOTransaction, the server date, the next number for that year, id
			// 0 and Addnew mode. Header fields, accounts and item lines remain as loaded.
			ActiveDatabase=pActiveDataBase;
			_ID=pID;
			if (!GetProperties(ActionTypeENUM.ActionType_Update, false))
			{
				return false;
			}
			BOTransaction.AddNew(ActiveDatabase);
			// _DocumentDate is set directly, bypassing the DocumentDate setter, so the number is
			// taken explicitly on the next line.
			_DocumentDate=MyTools.GetServerDateTime(ActiveDatabase);
			DocumentNumber=GetNewNumericDocumentNumber(_DocumentDate);

			_ID=0;
			_DocumentalConfirm=false;
			UpdateAction=ActionTypeENUM.ActionType_Addnew;
			return true;
		}

//-----------------------------------------------------------------------		
        private void ClearPublicVariables()
        {
            MyOwner.Get(ActiveDatabase);
            // The id is kept when an existing record is being loaded (Update or Delete mode) and
            // zeroed only for a new one; GetProperties sets the mode before calling here.
            if (UpdateAction==ActionTypeENUM.ActionType_Addnew)
            {
                _ID = 0;
            }
            // Reset and new documents start on the server's date, and InitDocumentDate follows it.
            _DocumentDate=MyTools.GetServerDateTime(ActiveDatabase);
            InitDocumentDate=_DocumentDate;
			_OA_CostCentreID=0;
            _CostCentre = "";
	        _OA_ExpenseForWriteOffAccountsID=0;
	        _ExpenseForWriteOffAccount="";
	        _OA_ExpenseAccountForFixedAssetWriteOffID=0;
	        _ExpenseAccountForFixedAssetWriteOff="";
			OA_TransactionTypesID=0;
            DocumentComment="";
            DocumentNumber=0;
			_DocumentalConfirm=false;
        }

//-----------------------------------------------------------------------		
        private bool PrepareNewProperties(bool GetByID)
        {
			// The number is computed after ClearPublicVariables has set the server date, so it is
			// the next number for the server's current year.
			BOTransaction.AddNew(ActiveDatabase);
			UpdateAction=ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables();
			DocumentNumber=GetNewNumericDocumentNumber(_DocumentDate);

			// Key filters on id 0 ask for empty tables that still carry each slot's columns for
			// new rows. Here slot 3 reads ViewOA_ParametersBrief row 1 for the default cost centre
			// instead of a header view.
			MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);
			MySaveDataToDatabase[0].TableName=TableName;
			MySaveDataToDatabase[0].ID_FieldName=IDFieldName;
			MySaveDataToDatabase[0].SQL_SELECT_String=SQLSelectForUpdate;
			MySaveDataToDatabase[0].WHERE_String="WHERE "+IDFieldName+" = 0";
			MySaveDataToDatabase[0].ViewForPermission="ViewOA_WriteOffOperations";
			MySaveDataToDatabase[1].TableName="ViewOA_WriteOffOperationItems";
			MySaveDataToDatabase[1].ID_FieldName="OA_ManagerialEntriesID";
			MySaveDataToDatabase[1].WHERE_String="WHERE OA_ManagerialEntriesID = 0";
			MySaveDataToDatabase[1].TableIsNotForUpdate=true;
			MySaveDataToDatabase[2].TableName="OA_ManagerialEntries";
			MySaveDataToDatabase[2].ID_FieldName="OA_ManagerialEntriesID";
			MySaveDataToDatabase[2].WHERE_String="WHERE OA_ManagerialEntriesID = 0";
			MySaveDataToDatabase[2].ViewForPermission="ViewOA_ManagerialEntries";
			MySaveDataToDatabase[3].TableName="ViewOA_ParametersBrief";
			MySaveDataToDatabase[3].ID_FieldName="OA_ParametersID";
			MySaveDataToDatabase[3].WHERE_String="WHERE OA_ParametersID = 1";
			MySaveDataToDatabase[3].TableIsNotForUpdate=true;
			MySaveDataToDatabase[4].SQL_SELECT_String="SELECT [A].[KeyName],[A].[ValueString] FROM [OA_SystemOptions] AS [A] RIGHT JOIN [OA_SystemOptions] AS [B] ON [A].[ParentID] = [B].[OA_SystemOptionsID] WHERE [B].[SectionName]='Write off operations'";
			MySaveDataToDatabase[4].TableIsNotForUpdate=true;

			if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
			{
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
				return false;
			}
			DataTable_=WorkingDataTable[0];
			ItemsView=WorkingDataTable[1];
			ItemsDataTable=WorkingDataTable[2];

			ItemsView.ColumnChanging+=new DataColumnChangeEventHandler(OnColumnChanging);
			ItemsView.RowDeleted+=new DataRowChangeEventHandler(OnRowDelete);
			
			// The default cost centre id and name go straight into the backing fields without
			// being checked against OA_CostCentre.
			if (WorkingDataTable[3].Rows.Count>0)
			{
				_OA_CostCentreID=MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[3].Rows[0]["OA_CostCentreID"].ToString());
				_CostCentre=WorkingDataTable[3].Rows[0]["Cost centre name"].ToString();
			}

			// OmmitAccount is false: the default account names come from the options and are
			// resolved to ids.
			if (!FillAccountsProps(WorkingDataTable[4], false))
			{
				return false;
			}

			return true;
		}

//----------------------------------------------------------------------------//
        private bool FillAccountsProps(System.Data.DataTable ParDT, bool OmmitAccount=false)
        {
            // Reads the write-off options as KeyName/ValueString pairs. An empty table means the
            // options section is missing, because the RIGHT JOIN returns at least one row for an
            // existing section; this is logged as error 51208.
            if (ParDT.Rows.Count==0)
            {
			    ActiveDatabase.ErrorAdd(51208, "", "", MySaveDataToDatabase[4].SQL_SELECT_String, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
				return false;
            }
			foreach (DataRow ParRow in ParDT.Rows)
			{
				// Account names are taken from the options only for new documents; loaded
				// documents keep their own accounts.
				if (!OmmitAccount)
				{
					if (ParRow["KeyName"].ToString()=="Expense account for item write off")
					{
						_ExpenseForWriteOffAccount=ParRow["ValueString"].ToString();
					}
					if (ParRow["KeyName"].ToString()=="Expense account for fixed asset write off")
					{
						_ExpenseAccountForFixedAssetWriteOff=ParRow["ValueString"].ToString();
					}
				}
				if (ParRow["KeyName"].ToString()=="Always reflect information in accounting entries after performing a managerial operation")
				{
					ReflectInformationInEntries=MyDORVOTRO_Tools.GetBooleanValue(ParRow["ValueString"].ToString());
				}
			}
			if (OmmitAccount)
			{
				return true;
			}

			// One query fetches ids for both names, and rows are matched back by name. If both
			// options name the same account, both ids get it. Names that are not in OA_Accounts
			// leave their ids at the 0 set by ClearPublicVariables.
			System.Data.DataTable OA_AccountsIDTable=new System.Data.DataTable();
			if (!MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_AccountsID],[Account] FROM [OA_Accounts] WHERE [Account] IN (N'"+_ExpenseForWriteOffAccount.Trim().Replace("'","''")+"',N'"+_ExpenseAccountForFixedAssetWriteOff.Trim().Replace("'","''")+"')", OA_AccountsIDTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans , ActiveDatabase.oTrans))
			{
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
				return false;
			}
			foreach (System.Data.DataRow rw in OA_AccountsIDTable.Rows)
			{
				if (rw["Account"].ToString()==_ExpenseForWriteOffAccount)
				{
					_OA_ExpenseForWriteOffAccountsID=MyDORVOTRO_Tools.GetIntValue(rw["OA_AccountsID"].ToString());
				}
				if (rw["Account"].ToString()==_ExpenseAccountForFixedAssetWriteOff)
				{
					_OA_ExpenseAccountForFixedAssetWriteOffID=MyDORVOTRO_Tools.GetIntValue(rw["OA_AccountsID"].ToString());
				}
			}
			return true;
		}

//-----------------------------------------------------------------------		
		public int GetNewNumericDocumentNumber(DateTime DocumentDate)
		{
			// The next number is the highest NumericDocumentNumber of this transaction type whose
			// DocumentDate falls in the same calendar year, plus one. The year runs from 1 January
			// inclusive to 1 January of the next year exclusive. Example: if the highest number
			// that year is 41, the result is 42. If the type cannot be resolved, 0 is returned.
			int ParYear=DocumentDate.Year;
			if (!GetTransactionTypeForWriteOffOperation()) {return 0;}
			string SQLCommandText="SELECT MAX(NumericDocumentNumber) FROM [OA_Transactions] WHERE [OA_TransactionTypesID]="+OA_TransactionTypesID.ToString()+" AND [DocumentDate]>='"+ParYear.ToString()+"-1-1' AND [DocumentDate]<'"+(ParYear+1).ToString()+"-1-1'";
			return MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(SQLCommandText, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans , ActiveDatabase.oTrans).ToString())+1;
		}

//-----------------------------------------------------------------------		
		public bool AlreadyExistsNumericDocumentNumber(int ExcludeOA_TransactionsID, DateTime DocumentDate, int NumericDocumentNumber)
		{
			// Counts documents of this type in the same year that carry the number. A non-zero
			// ExcludeOA_TransactionsID leaves that record out, so a document does not collide with
			// itself when saved again. Also returns false when the type cannot be resolved.
			int ParYear=DocumentDate.Year;
			if (!GetTransactionTypeForWriteOffOperation()) {return false;}
			string SQLCommandText="SELECT COUNT(*) AS CNT FROM [OA_Transactions] WHERE [NumericDocumentNumber]="+NumericDocumentNumber.ToString()+" AND [OA_TransactionTypesID]="+OA_TransactionTypesID.ToString()+" AND [DocumentDate]>='"+ParYear.ToString()+"-1-1' AND [DocumentDate]<'"+(ParYear+1).ToString()+"-1-1'"+(ExcludeOA_TransactionsID!=0?"  AND [OA_TransactionsID]<>"+ExcludeOA_TransactionsID.ToString():"");
			int CountStrings=MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(SQLCommandText, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans , ActiveDatabase.oTrans).ToString());
			if (CountStrings>0) {return true;}
			return false;
		}

//----------------------------------
		private bool SetProperties()
		{
			// Copies the properties into the header row before saving. It needs a header row and a
			// resolvable transaction type; the type id found from the GUID is the one saved.
			if (DataTable_.Rows.Count==0)
			{
                ActiveDatabase.ErrorAdd(51146, "", RecordVisualizer(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
				return false;
			}
			if (!GetTransactionTypeForWriteOffOperation()) {return false;}

			// Both dates take the document date, and IsStartBalance is always 0 for this
			// operation.
			DataTable_.Rows[0]["IsStartBalance"]=0;
			DataTable_.Rows[0]["DocumentDate"]=_DocumentDate;
			DataTable_.Rows[0]["TransactionDate"]=_DocumentDate;
			// BOTransaction's date is set here only when it has no entries; when entries exist,
			// its date is left as it is.
			if (BOTransaction.EntriesListView.Rows.Count==0)
			{
				BOTransaction.TransactionDate=_DocumentDate;
			}
			DataTable_.Rows[0]["DocumentComment"]=DocumentComment;
			DataTable_.Rows[0]["NumericDocumentNumber"]=DocumentNumber;
			// Zero ids are written as NULL, so these columns hold NULL rather than 0.
			if (OA_CostCentreID==0)
			{
				DataTable_.Rows[0]["OA_CostCentreID"]=DBNull.Value;
			}
			else
			{
				DataTable_.Rows[0]["OA_CostCentreID"]=OA_CostCentreID;
			}
			if (OA_ExpenseForWriteOffAccountsID==0)
			{
				DataTable_.Rows[0]["OA_ExpenseForWriteOffAccountsID"]=DBNull.Value;
			}
			else
			{
				DataTable_.Rows[0]["OA_ExpenseForWriteOffAccountsID"]=OA_ExpenseForWriteOffAccountsID;
			}
			if (_OA_ExpenseAccountForFixedAssetWriteOffID==0)
			{
				DataTable_.Rows[0]["OA_ExpenseAccountForFixedAssetWriteOffID"]=DBNull.Value;
			}
			else
			{
				DataTable_.Rows[0]["OA_ExpenseAccountForFixedAssetWriteOffID"]=_OA_ExpenseAccountForFixedAssetWriteOffID;
			}
			DataTable_.Rows[0]["OA_TransactionTypesID"]=OA_TransactionTypesID;
			return true;
		}

//----------------------------------
		public bool Update()
		{
			// Runs its steps in a fixed order inside one database transaction, and any failure
			// after the begin rolls everything back. First the close dates of the previously saved
			// fixed asset lines are cleared and the accounting transaction is saved. Its entry ids
			// are then copied to the item lines and ItemsView is mirrored into ItemsDataTable.
			// Finally the header and lines are saved and close dates are set for the current fixed
			// asset lines. The checks before the begin return false without touching the database.
			int NumOfCreatedEntries=0;
			if (!SetProperties()) {return false;}
			// The permission check looks at the header row as SetProperties just filled it.
			if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_)) {return false;}
			if (!CheckProperties(UpdateAction))
			{
				return false;
			}
			MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ref ActiveDatabase.oCeTrans , ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

			// Release runs before anything is saved, so fixed assets removed from the document
			// lose their close date; Fill_AssetsInformation sets it again for the lines that
			// remain.
			if (!Release_AssetsInformation())
			{
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
				return false;
			}

			BOTransaction.ActionSource=this.GetType().Name;
			if (!BOTransaction.Update(true))
			{
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
				return false;
			}
			// The header row is keyed by the transaction's id, so the operation and BOTransaction
			// share one OA_TransactionsID.
			_ID=BOTransaction.ID;
			WorkingDataTable[0].Rows[0][IDFieldName]=_ID;
			// Entries built by CreateTransactionEntries carry ManagerialEntriesIndex. Stock lines
			// (Item type 0) took 0..n-1 in ItemsView order and fixed asset lines (type 1) took n
			// onward; balancing entries carry -1 and match no line. Example: with 2 stock lines
			// and 3 fixed assets, fixed asset rows j=0..2 look up indices 2, 3 and 4.
			if (BOTransaction.EntriesListView.Columns.Contains("ManagerialEntriesIndex"))
			{
				DataRow[] FindRowCR = ItemsView.Select("[Item type]=0"); 
				if (FindRowCR.Length>0)
				{
					for (int j=0; j<FindRowCR.Length; j++)
					{
						DataRow[] FindRowEntries = BOTransaction.EntriesListView.Select("[ManagerialEntriesIndex] = '"+j.ToString()+"'"); 
						if (FindRowEntries.Length>0)
						{
							FindRowCR[j]["OA_EntriesID"]=FindRowEntries[0]["OA_EntriesID"];
						}
					}
					NumOfCreatedEntries=FindRowCR.Length;
				}
				FindRowCR = ItemsView.Select("[Item type]=1"); 
				if (FindRowCR.Length>0)
				{
					for (int j=0; j<FindRowCR.Length; j++)
					{
						DataRow[] FindRowEntries = BOTransaction.EntriesListView.Select("[ManagerialEntriesIndex] = '"+(NumOfCreatedEntries+j).ToString()+"'"); 
						if (FindRowEntries.Length>0)
						{
							FindRowCR[j]["OA_EntriesID"]=FindRowEntries[0]["OA_EntriesID"];
						}
					}
					NumOfCreatedEntries=FindRowCR.Length;
				}
			}
			// Mirrors the user's edits into the physical rows, using OA_ManagerialEntriesID as the
			// key that matches them.
			Fill_ItemsDataTable("OA_ManagerialEntriesID");

			// Per-slot permissions for the current action are set just before the save pass.
			ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
			if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(1, ref _ID, -1, "", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name))
			{
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer()+MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Accounting", 0);
				return false;
			}

			// Close dates are set only after the lines are saved, and a failure still rolls back
			// the whole save.
			if (!Fill_AssetsInformation())
			{
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
				return false;
			}

			MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
			return true;
		}

//----------------------------------
		private bool Fill_AssetsInformation()
		{
			// Does nothing when there are no accounting entries. Otherwise each fixed asset line
			// (Item type 1) in ItemsView gets its CloseDate set to the document date. The first
			// asset that fails to load or save stops the loop with false, and the caller rolls
			// back.
			if (BOTransaction.EntriesListView.Rows.Count==0)
			{
				return true;
			}

			for (int i=0;i<ItemsView.Rows.Count;i++)
			{
				if (ItemsView.Rows[i]["Item type"].ToString()=="1")
				{
					if (!MyFixedAssets.GetByID(MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_ItemsID"].ToString()), ActiveDatabase))
					{
						return false;
					}
					MyFixedAssets.IsCloseDateNULL=false;
					MyFixedAssets.CloseDate=_DocumentDate;
                    if (!MyFixedAssets.Update())
					{
						return false;
					}
				}
			}
			return true;
		}

//----------------------------------
		private bool Release_AssetsInformation()
		{
			// Reads ItemsDataTable, which still holds the lines as they were loaded, so it clears
			// the close date of each fixed asset that was on the document before the edit. It uses
			// the physical column ItemType rather than the view's Item type, and is skipped when
			// BOTransaction reports no entries.
			if (BOTransaction.HasEntries==false)
			{
				return true;
			}
		
			for (int i=0;i<ItemsDataTable.Rows.Count;i++)
			{
				if (ItemsDataTable.Rows[i]["ItemType"].ToString()=="1")
				{
					if (!MyFixedAssets.GetByID(MyDORVOTRO_Tools.GetIntValue(ItemsDataTable.Rows[i]["OA_ItemsID"].ToString()), ActiveDatabase))
					{
						return false;
					}
					MyFixedAssets.IsCloseDateNULL=true;
					if (!MyFixedAssets.Update())
					{
						return false;
					}
				}
			}
			return true;
		}

//----------------------------------
		public bool Delete(int pID, DataBase pActiveDataBase)
		{
			// Loads the record in Delete mode first, so the permission check and the asset release
			// work on its saved lines, then deletes it.
			_ID=pID;
			ActiveDatabase=pActiveDataBase;
			if (!GetProperties(ActionTypeENUM.ActionType_Delete))
			{
				return false;
			}
			return RealDelete();
		}

//----------------------------------
		private bool RealDelete()
		{
			// Inside one transaction it releases the close dates of the fixed assets on the saved
			// lines, runs the save pass in delete mode over the slots, then hands the transaction
			// to BOTransaction.Delete; a failure at any step rolls all of them back.
			UpdateAction=ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_)) { return false; }
			MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans , ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);


            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
			if (!Release_AssetsInformation())
			{
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
				return false;
			}

			// The header slot is marked OnlyCheckPermissions for this pass; the transaction itself
			// goes to BOTransaction.Delete afterwards.
			MySaveDataToDatabase[0].OnlyCheckPermissions=true;
			if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(2, ref _ID, -1, "Code", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name))
			{
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer()+MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
				return false;
			}

			BOTransaction.ActionSource=this.GetType().Name;
			if (!BOTransaction.Delete(_ID, ActiveDatabase))
			{
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
				return false;
			}

			MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
			return true;
		}

//-----------------------------------------------------------------------
		public System.Data.DataTable GetDataTableItems()
		{
			// Returns the live ItemsView, not a copy, so edits made through it still pass through
			// the column handlers.
			return ItemsView;
		}

//----------------------------------
		private string RecordVisualizer()
		{
			// Prefix for error texts: for id 15 and number 7 it gives OA_TransactionsID=15 [7]
			// followed by a newline.
			return IDFieldName+"="+_ID.ToString()+" ["+DocumentNumber+"]\n";
		}

//----------------------------------
		private bool CheckProperties(ActionTypeENUM UpdateAction)
		{
			// In an evaluation copy, the number of transactions that are not opening balances is
			// capped at 200. Adding is refused from 200 on, since the new record would be the
			// 201st, while updating is refused only above 200. Deletion is not limited here. A
			// cost centre is required for any action except delete (error 51174).
			if (ActiveDatabase.EvaluationCopy && UpdateAction!=ActionTypeENUM.ActionType_Delete)
			{
				string TransactionsCount=MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_Transactions WHERE IsStartBalance=0", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans , ActiveDatabase.oTrans);
				if ((UpdateAction==ActionTypeENUM.ActionType_Addnew && MyDORVOTRO_Tools.GetIntValue(TransactionsCount)>=200) || (UpdateAction==ActionTypeENUM.ActionType_Update && MyDORVOTRO_Tools.GetIntValue(TransactionsCount)>200))
				{
					ActiveDatabase.ErrorAdd(51205, "", "<T>You have reached the maximum number of transactions allowed.</T> (200)", "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
					return false;
				}
			}
			if (UpdateAction!=ActionTypeENUM.ActionType_Delete && _OA_CostCentreID<1)
			{
				ActiveDatabase.ErrorAdd(51174, "", "["+_OA_CostCentreID.ToString()+"] "+TransactionsID_AndMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
				return false;
			}
			return true;
		}

//-----------------------------------------------------------------------------
		public void Fill_ItemsDataTable(string RelTableIdFieldName)
		{	
			//find rows for deleted records
			DataRow MyRow;
			int j;
			// The first pass marks physical rows for deletion when they have no id or their id no
			// longer appears in ItemsView; this is how removed lines reach the database.
			for (j=0; j<ItemsDataTable.Rows.Count; j++)
			{
				if (MyDORVOTRO_Tools.GetIntValue(ItemsDataTable.Rows[j][RelTableIdFieldName].ToString())==0)
				{
					ItemsDataTable.Rows[j].Delete();
				}
				else
				{
					if (MyDORVOTRO_Tools.FindInDataTable(ItemsView, RelTableIdFieldName, ItemsDataTable.Rows[j][RelTableIdFieldName].ToString())==-1)
					{
						ItemsDataTable.Rows[j].Delete();
					}
				}
			}
			//find new rows  
			bool IsNewRow=false;
			// The second pass updates the physical row with the same id, or adds a new one for
			// view rows whose id is 0 or not found. The view's display column names map to
			// physical ones, e.g. Item type to ItemType.
			for (int i=0;i<ItemsView.Rows.Count;i++)
			{
				IsNewRow=false; 
				int FoundRowIndex=-1;
				if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i][RelTableIdFieldName].ToString())>0)
				{
					FoundRowIndex=MyDORVOTRO_Tools.FindInDataTable(ItemsDataTable, RelTableIdFieldName, ItemsView.Rows[i][RelTableIdFieldName].ToString());
				}
				if (FoundRowIndex==-1)
				{
					IsNewRow=true;
				}

				if (IsNewRow)
				{
					MyRow=ItemsDataTable.NewRow();
				}
				else
				{
					MyRow=ItemsDataTable.Rows[FoundRowIndex];
				}
				MyRow["OA_TransactionsID"]=ItemsView.Rows[i]["OA_TransactionsID"];
				MyRow["OA_ItemsID"]=ItemsView.Rows[i]["OA_ItemsID"];
				MyRow["ItemType"]=MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["Item type"].ToString());
				MyRow["OA_StockUnitsID"]=ItemsView.Rows[i]["OA_StockUnitsID"];
				MyRow["Quantity"]=ItemsView.Rows[i]["Quantity"];
				MyRow["OA_EntriesID"]=ItemsView.Rows[i]["OA_EntriesID"];
				// A zero account id is stored as NULL.
				if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_AccountsID"].ToString())==0)
				{
					MyRow["OA_AccountsID"]=DBNull.Value;
				}
				else
				{
					MyRow["OA_AccountsID"]=ItemsView.Rows[i]["OA_AccountsID"];
				}
				// The register-unit quantity is kept only for items with a double registration
				// unit; other items store NULL.
				if (MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[i]["Has a double registration unit"].ToString()))
				{
					MyRow["QuantityInRegisterUnit"]=MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Quantity in register unit"].ToString(), 8);
				}
				else
				{
					MyRow["QuantityInRegisterUnit"]=DBNull.Value;
				}
				if (IsNewRow)
				{
					ItemsDataTable.Rows.Add(MyRow);
				}
			}
		}

//=========Events==============================================//
        private void OnRowDelete(object sender, System.Data.DataRowChangeEventArgs args)
        {
			// AcceptChanges removes the deleted row from ItemsView at once, so Fill_ItemsDataTable
			// no longer finds its id and marks the physical row for deletion.
			ItemsView.AcceptChanges();
        }

//----------------------------------------------------------------------		
        private void OnColumnChanging(object sender, DataColumnChangeEventArgs args)
        {
			// Handles edits to item lines. Each case fills dependent columns of the same row, and
			// ResetingFlag is raised so the ColumnChanging events those writes cause return at
			// once. When a setter rejects the value, ProposedValue is replaced with the row's
			// current value. Any exception, such as a non-numeric item id, is swallowed, and the
			// flag is lowered at the end in every case.
			double PrevRate=1, NewRate=1;
			if (ResetingFlag) {return;}
			try	
			{
				switch(args.Column.ColumnName)
				{
					case "OA_ItemsID":
						if (!SetOA_ItemsID(args.ProposedValue.ToString(), args.Row))
						{
							args.ProposedValue=args.Row[args.Column.ColumnName];
							ResetingFlag=true;
						}
						// AcceptChanges keeps the ItemsView row states unchanged; the physical
						// changes are worked out later by comparing ids in Fill_ItemsDataTable.
						ItemsView.AcceptChanges();
						ResetingFlag=true;
						break;
					case "Code":
						if (!SetItem(args.ProposedValue.ToString(), args.Row))
						{
							args.ProposedValue=args.Row[args.Column.ColumnName];
							ResetingFlag=true;
						}
						ItemsView.AcceptChanges();
						ResetingFlag=true;
						break;
					case "Unit":
						if (!SetUnit(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
						{
							args.ProposedValue=args.Row[args.Column.ColumnName];
							ResetingFlag=true;
						}
						ItemsView.AcceptChanges();
						ResetingFlag=true;
						break;
					case "OA_StockUnitsID":
						if (!SetOA_StockUnitsID(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
						{
							args.ProposedValue=args.Row[args.Column.ColumnName];
							ResetingFlag=true;
						}
						ItemsView.AcceptChanges();
						ResetingFlag=true;
						break;
					case "Quantity":
						ResetingFlag=true;
						// Quantity is passed through GetDoubleValue, and the register-unit
						// quantity is recalculated for the new value.
						args.Row["Quantity"]=MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
						CalculateStock(args.ProposedValue.ToString(), args.Row);
						ItemsView.AcceptChanges();
						break;
					case "Register parent account":
						ResetingFlag=true;
						// Account name to id; when the id comes out as 0, the name column is
						// cleared as well.
						args.Row["OA_AccountsID"]=MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [Account] = N'"+MyDORVOTRO_Tools.CorrectForTSQLLike(args.ProposedValue.ToString())+"'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans , ActiveDatabase.oTrans));
						if (MyDORVOTRO_Tools.GetIntValue(args.Row["OA_AccountsID"].ToString())==0)
						{
							args.Row["Register parent account"]="";
						}
						break;
					case "OA_AccountsID":
						ResetingFlag=true;
						// Id to account name, keeping the two columns paired.
						args.Row["Register parent account"]=MyDORVOTRO_Tools.GetValue("SELECT [Account] FROM [OA_Accounts] WHERE [OA_AccountsID] = "+MyDORVOTRO_Tools.GetIntValue(args.ProposedValue.ToString()).ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans , ActiveDatabase.oTrans);
						break;
				}
			}
			catch
			{
			}
			ResetingFlag=false;
        }

//----------------------------------------------------------------------
		private void CalculateStock(string NewValue, DataRow CurrentRow)
		{
			// Items without a double registration unit get a register quantity of 0. Otherwise the
			// register quantity is the proportional share of the earlier stock on the item's
			// sub-account, for the document's cost centre or for its whole cost-centre group.
			if (!MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Has a double registration unit"].ToString()))
			{
				CurrentRow["Quantity in register unit"]=0;
				return;
			}

			double Stock=0;
			CalculateAvarageStockByQuantity(MyAccount.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_AccountsID"].ToString()), AccountCategoryENUM.Item, MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()), ActiveDatabase),
				_OA_CostCentreID,
				MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_CostCentreGroupID","OA_CostCentre","WHERE OA_CostCentreID="+_OA_CostCentreID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans , ActiveDatabase.oTrans)),
				MyDORVOTRO_Tools.GetDoubleValue(NewValue, 8),
				ref Stock);
			CurrentRow["Quantity in register unit"]=Stock;
		}
//-----------------------------------------------------------------------		
		private bool CalculateAvarageStockByQuantity(int OA_AccountsID, int OA_CostCentreID, int OA_CostCentreGroupID, double Quantity, ref double Stock)
		{
			// Stock = Quantity × SUM(Stock) / SUM(Quantity) over earlier entries, rounded to 8
			// decimals. If either sum is 0 or no row comes back, the result is 0. Example: earlier
			// entries total Stock 30 and Quantity 10, so writing off 4 gives 4 × 30 / 10 = 12. It
			// always returns true.
			Stock=0;
            System.Data.DataTable MyDT=new System.Data.DataTable();
            {
				MyDORVOTRO_Tools.FillDataTableFromDatabase(AvarageStockSQL_Command_FromPrevTrnsaction(OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID), MyDT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans , ActiveDatabase.oTrans);
                if (MyDT.Rows.Count!=0)
				{
					if (MyDORVOTRO_Tools.GetDoubleValue(MyDT.Rows[0]["Stock"].ToString(), 8)!=0 && MyDORVOTRO_Tools.GetDoubleValue(MyDT.Rows[0]["Quantity"].ToString(), 8) != 0)
					{
						Stock=Math.Round(Quantity*MyDORVOTRO_Tools.GetDoubleValue(MyDT.Rows[0]["Stock"].ToString(), 8)/MyDORVOTRO_Tools.GetDoubleValue(MyDT.Rows[0]["Quantity"].ToString(), 8),8);
					}
				}
				Stock=Math.Round(Stock,8);
            }
			return true;
		}
//-----------------------------------------------------------------------		
		private string AvarageStockSQL_Command_FromPrevTrnsaction(int OA_AccountsID, int OA_CostCentreID, int OA_CostCentreGroupID)
		{
			// With a cost-centre group, the sums cover every cost centre in the group and skip
			// entries flagged TransferWithinCostCentreGroup; without one, they cover only the
			// given cost centre.
			if (OA_CostCentreGroupID>0)
			{
				return "SELECT SUM([E].[Stock]) as [Stock],SUM([E].[Quantity]) as [Quantity] FROM [OA_CostCentre] AS [W] INNER JOIN ([OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] "+GetTransactionJoin()+")ON [W].[OA_CostCentreID]=[E].[OA_CostCentreID] AND [W].[OA_CostCentreGroupID]="+OA_CostCentreGroupID+" WHERE ([E].[TransferWithinCostCentreGroup]=0 OR [E].[TransferWithinCostCentreGroup] IS NULL) AND [E].[OA_AccountsID]="+OA_AccountsID.ToString();
			}
			else
			{
				return "SELECT SUM([E].[Stock]) as [Stock],SUM([E].[Quantity]) as [Quantity] FROM [OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] "+GetTransactionJoin()+"WHERE [E].[OA_AccountsID]="+OA_AccountsID.ToString()+" AND [E].[OA_CostCentreID]="+OA_CostCentreID;
			}
		}
//----------------------------------------------------------------------		
		private string GetTransactionJoin()
		{
			// Joins entries only to transactions that are not delayed and come before this
			// document. A saved document (ID > 0) counts transactions with an earlier date other
			// than itself, or with the same date and a smaller id. A new document counts
			// everything up to and including its date. Example: for document 50 on date D,
			// document 49 on D counts and document 51 on D does not.
			return " ON [T].[OA_TransactionsID]=[E].[OA_TransactionsID] AND [T].[Delay]=0 "+(ID>0?" AND (([T].[TransactionDate]<"+MyDORVOTRO_Tools.SQLDateTime(DocumentDate, ActiveDatabase.isDBCompactEdition)+" AND [T].[OA_TransactionsID]<>"+_ID.ToString()+") OR ([T].[TransactionDate]="+MyDORVOTRO_Tools.SQLDateTime(DocumentDate, ActiveDatabase.isDBCompactEdition)+" AND [T].[OA_TransactionsID]<"+_ID.ToString()+" )) ":" AND [T].[TransactionDate]<="+MyDORVOTRO_Tools.SQLDateTime(DocumentDate, ActiveDatabase.isDBCompactEdition));
		}
//----------------------------------------------------------------------		
		private bool SetOA_ItemsID(string NewValue, DataRow CurrentRow)
		{
			// An empty or 0 id clears every item-dependent column of the row and counts as
			// success.
			ResetingFlag=true;
			if (NewValue=="0" || NewValue=="")
			{
				CurrentRow["OA_ItemsID"]=0;
				CurrentRow["Code"]="";
				CurrentRow["Item"]="";
				CurrentRow["OA_StockUnitsID"]=0;
				CurrentRow["Unit"]="";
				CurrentRow["OA_AccountsID"]=0;
				CurrentRow["Item type"]=0;
				CurrentRow["Register parent account"]="";
				CurrentRow["Has a double registration unit"]=DBNull.Value;
				CurrentRow["Register unit"]="";
				CurrentRow["OA_StockUnitsIDRegisterUnit"]=DBNull.Value;
				CurrentRow["Quantity in register unit"]=DBNull.Value;
				return true;
			}
			Item MyItem=new Item();
			// Int32.Parse throws on a non-numeric value; the exception is caught in
			// OnColumnChanging.
			if (MyItem.GetByID(Int32.Parse(NewValue), ActiveDatabase)) 
			{
				CurrentRow["OA_ItemsID"]=MyItem.ID; 
				CurrentRow["Code"]=MyItem.Code; 
				CurrentRow["Item"]=MyItem.Name;
				CurrentRow["OA_StockUnitsID"]=MyItem.OA_StockUnitsID; 
				CurrentRow["Unit"]=MyItem.Unit;
				CurrentRow["OA_AccountsID"]=MyItem.OA_AccountsID;
				CurrentRow["Item type"]=MyItem.ItemType; 
				CurrentRow["Register parent account"]=MyItem.RegisterParentAccount;
				// For double-unit items the line is kept in the sale unit and the item's base unit
				// becomes the register unit; for other items the register columns are cleared.
				if (MyItem.HasDoubleRegisterUnit)
				{
					CurrentRow["Unit"]=MyItem.SaleUnit;
					CurrentRow["OA_StockUnitsID"]=MyItem.OA_StockUnitsID_SaleUnit;
					CurrentRow["Has a double registration unit"]=MyItem.HasDoubleRegisterUnit;
					CurrentRow["Register unit"]=MyItem.Unit;
					CurrentRow["OA_StockUnitsIDRegisterUnit"]=MyItem.OA_StockUnitsID;
				}
				else
				{
					CurrentRow["Has a double registration unit"]=DBNull.Value;
					CurrentRow["Register unit"]="";
					CurrentRow["OA_StockUnitsIDRegisterUnit"]=DBNull.Value;
					CurrentRow["Quantity in register unit"]=DBNull.Value;
				}
			}
			else
			{
				CurrentRow["OA_ItemsID"]=0;
				CurrentRow["Code"]="";
				CurrentRow["Item"]="";
				return false;
			}
			// Fixed asset lines with an account take the entire current stock balance of their
			// sub-account, at the document date and cost centre, as the quantity.
			if (CurrentRow["Item type"].ToString()=="1" && MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_AccountsID"].ToString())>0)
			{
				Parameters MyParameters=new Parameters();
				MyDPCCstruct.Date=_DocumentDate;
				MyDPCCstruct.CostCentreIDs=OA_CostCentreID.ToString();
				MyParameters.Get(ActiveDatabase);
				MyDPCCstruct.CurrenciesIDs=MyParameters.RegisterCurrenciesID.ToString();
				MyDPCCstruct.CostUnitIDs=MyParameters.RegisterCostUnitID.ToString();

				int OA_AccountsID=MyAccount.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_AccountsID"].ToString()), AccountCategoryENUM.Item, MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()), ActiveDatabase);
				if (!MyAccountBalances.ListFillData(ActiveDatabase, ref AccountDatatable, MyDPCCstruct, 0, _ID, 0, "[OA_AccountsID]="+OA_AccountsID, ""))
				{
					return false;
				}
				if (AccountDatatable.Rows.Count>0)
				{
					CurrentRow["Quantity"]=AccountDatatable.Rows[0]["Stock balance"];
				}
			}
			return true;
		}

//-----------------------------------------------------------------------		
		private bool SetItem(string NewValue, DataRow CurrentRow)
		{
			// An empty code is accepted without change. For a code that GetIDAndWeightByCode
			// resolves, the item is loaded and the returned weight is then written to Quantity
			// with ResetingFlag lowered, so the Quantity case runs and recalculates the register
			// quantity.
			ResetingFlag=true;
			if (NewValue=="")
			{
				return true;
			}
			
			string OA_ItemsID=""; double Weight=0;
			Item MyItem=new Item();
			OA_ItemsID=MyItem.GetIDAndWeightByCode(NewValue, ref Weight, ActiveDatabase);
			if (OA_ItemsID!="" && SetOA_ItemsID(OA_ItemsID, CurrentRow))
			{
				ResetingFlag=false;
				CurrentRow["Quantity"]=Weight;
				ResetingFlag=true;
				return false;
			}

			// Falls back to an exact code match in OA_Items; an unknown code is logged as error
			// 51159.
			OA_ItemsID=MyDORVOTRO_Tools.GetValue("OA_ItemsID", "OA_Items", "Code =N'"+NewValue.Replace("'","''")+"'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans , ActiveDatabase.oTrans);
			if (OA_ItemsID=="")
			{
				ActiveDatabase.ErrorAdd(51159, "", "["+NewValue+"] "+TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetItem", "DORVOTRO_Accounting", 0);
				return false;
			}
			return SetOA_ItemsID(OA_ItemsID, CurrentRow);
		}

//-----------------------------------------------------------------------		
		private bool SetCode(string NewValue, DataRow CurrentRow)
		{
			ResetingFlag=true;
			if (NewValue=="")
			{
				return true;
			}
			string OA_ItemsID="";
			OA_ItemsID=MyDORVOTRO_Tools.GetValue("OA_ItemsID", "OA_Items", "Code =N'"+NewValue.Replace("'","''")+"'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans , ActiveDatabase.oTrans);
			if (OA_ItemsID=="")
			{
				ActiveDatabase.ErrorAdd(51159, "", "["+NewValue+"] "+TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetCode", "DORVOTRO_Accounting", 0);
				return false;
			}
			return SetOA_ItemsID(OA_ItemsID, CurrentRow);
		}

//-----------------------------------------------------------------------		
		private bool SetUnit(string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
		{
			// Changing the unit by name needs an item on the line and a non-empty name that exists
			// in OA_StockUnits. Each failure is logged and returns false, so the old unit stays.
			// The resolved id then goes to RealSetStockUnit.
			PrevRate=1; NewRate=1;
			ResetingFlag=true;
			int OA_ItemsID=MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString());
			if (OA_ItemsID==0)
			{
				ActiveDatabase.ErrorAdd(51162, "", "["+NewValue+"] "+TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
				return false;
			}
			if (NewValue=="")
			{
				ActiveDatabase.ErrorAdd(51144, "", TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
				return false;
			}
			string OA_StockUnitsID="";
			OA_StockUnitsID=MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits", "Unit =N'"+NewValue.Replace("'","''")+"'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans , ActiveDatabase.oTrans);
			if (OA_StockUnitsID=="")
			{
				ActiveDatabase.ErrorAdd(51159, "", "["+NewValue+"] "+TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
				return false;
			}
			return RealSetStockUnit(OA_ItemsID, OA_StockUnitsID, CurrentRow, ref PrevRate, ref NewRate);
		}

//-----------------------------------------------------------------------		
		private bool SetOA_StockUnitsID(string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
		{
			// Same checks as SetUnit but for an id; the Unit column is filled from the id's name
			// before RealSetStockUnit checks it.
			PrevRate=1; NewRate=1;
			ResetingFlag=true;
			int OA_ItemsID=MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString());
			if (OA_ItemsID==0)
			{
				ActiveDatabase.ErrorAdd(51162, "", "["+NewValue+"] "+"<T>Item should be specified before specifying unit !</T>"+TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
				return false;
			}
			if (NewValue=="")
			{
				ActiveDatabase.ErrorAdd(51144, "", TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
				return false;
			}
			string Unit="";
			Unit=MyDORVOTRO_Tools.GetValue("Unit", "OA_StockUnits", "OA_StockUnitsID ="+MyDORVOTRO_Tools.GetIntValue(NewValue).ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans , ActiveDatabase.oTrans);
			CurrentRow["Unit"]=Unit;
			return RealSetStockUnit(OA_ItemsID, NewValue, CurrentRow, ref PrevRate, ref NewRate);
		}

//-----------------------------------------------------------------------		
		private bool RealSetStockUnit(int OA_ItemsID, string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
		{
			// Double-unit items are locked to their sale unit: the row is reset to it and false is
			// returned. Other items accept their base unit or any unit listed in ItemUnitsView
			// under RelatedOA_StockUnitsID; anything else is error 51161.
			Item MyItem=new Item();
			if (!MyItem.GetByID(OA_ItemsID, ActiveDatabase))
			{
				return false;
			}
			if (MyItem.HasDoubleRegisterUnit)
			{
				CurrentRow["Unit"]=MyItem.SaleUnit;
				CurrentRow["OA_StockUnitsID"]=MyItem.OA_StockUnitsID_SaleUnit;
				return false;
			}
			if (MyDORVOTRO_Tools.GetIntValue(NewValue)!=MyItem.OA_StockUnitsID)
			{
				if (MyItem.ItemUnitsView.Rows.Count==0)
				{
					ActiveDatabase.ErrorAdd(51161, "", "["+NewValue+"] "+"<T>Unit does not belong to item units !</T>"+TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
					return false;
				}
				DataRow[] FindRows = MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '"+NewValue+"'"); 
				if (FindRows.Length==0)
				{
					ActiveDatabase.ErrorAdd(51161, "", "["+NewValue+"] "+"<T>Unit does not belong to item units !</T>"+TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
					return false;
				}
			}
			// PrevRate and NewRate take the Measure of the old and the new unit from
			// ItemUnitsView, and stay 1 for the base unit or an unlisted unit.
			if (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_StockUnitsID"].ToString())!=MyItem.OA_StockUnitsID) 
			{
				DataRow[] FindRows = MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '"+CurrentRow["OA_StockUnitsID"].ToString()+"'"); 
				if (FindRows.Length!=0)
				{
					PrevRate=MyDORVOTRO_Tools.GetDoubleValue(FindRows[0]["Measure"].ToString(), 8); 
				}
			}
			if (MyDORVOTRO_Tools.GetIntValue(NewValue)!=MyItem.OA_StockUnitsID)
			{
				DataRow[] FindRows = MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '"+NewValue+"'"); 
				if (FindRows.Length!=0)
				{
					NewRate=MyDORVOTRO_Tools.GetDoubleValue(FindRows[0]["Measure"].ToString(), 8);
				}
			}
			return true;
		}

//----------------------------------
		private string TransactionsID_AndEntryIndexMessage(System.Data.DataRow CurrentRow)
		{
			// The entry number is 1-based: the row at index 2 prints [3]. Transaction and line ids
			// are printed only when they are non-zero.
			int EntryIndex=CurrentRow.Table.Rows.IndexOf(CurrentRow)+1;
			return "\n"+(MyDORVOTRO_Tools.GetStringValue(_ID==0?"":"OA_TransactionsID ["+_ID.ToString()+"] "))+" "+(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ManagerialEntriesID"].ToString())==0?"":"OA_ManagerialEntriesID ["+CurrentRow["OA_ManagerialEntriesID"].ToString()+"]")+" <T>Entry number</T> ["+EntryIndex.ToString()+"]";
		}
//----------------------------------
		private string TransactionsID_AndMessage()
		{
			// A newline plus the transaction id, or only the newline for an unsaved document.
			return "\n"+(MyDORVOTRO_Tools.GetStringValue(_ID==0?"":"OA_TransactionsID ["+_ID.ToString()+"] "));
		}

//-----------------------------------------------------------------------
		public bool ClearTransactionEntries()
		{
			// Rows are deleted from last to first, because Delete on a newly added row removes it
			// from the collection and would shift later indices. AcceptChanges then drops the rows
			// marked as deleted. Always returns true.
			for (int i=BOTransaction.EntriesListView.Rows.Count-1; i>=0; i--)
			{
				BOTransaction.EntriesListView.Rows[i].Delete();
			}
			BOTransaction.EntriesListView.AcceptChanges();
            BOTransaction.TransactionComment = "";

            return true;
		}

//-----------------------------------------------------------------------
		public bool CreateTransactionEntries()
		{
			// Rebuilds BOTransaction's entries from ItemsView once CheckInputsForTransaction
			// passes. Stock lines yield one debit on the item write-off expense account plus one
			// credit per line. Each fixed asset line yields a credit of the asset's balance, an
			// optional debit to its wear account, and a debit of the rest to the fixed asset
			// expense account. CorrectDisbalanceAndCheckProperties is called last.
			if (!CheckInputsForTransaction())
			{
				return false;
			}
			int OA_AccountsID=0;
			int i=0;
			System.Data.DataRow MyRow;
			int OA_TotalWearOA_AccountsID=0;
			double Quantity=0;
			int OA_StockUnitsID=0;
			double DebitAmount=0, DebitEquivalent2=0, CreditEquivalent=0, CreditEquivalent2=0;
			Parameters MyParameters=new Parameters();

			// Points the balance query at the document date, the cost centre, and the registered
			// currency and cost unit.
			MyDPCCstruct.Date=_DocumentDate;
			MyDPCCstruct.CostCentreIDs=OA_CostCentreID.ToString();
			MyParameters.Get(ActiveDatabase);
			MyDPCCstruct.CurrenciesIDs=MyParameters.RegisterCurrenciesID.ToString();
			MyDPCCstruct.CostUnitIDs=MyParameters.RegisterCostUnitID.ToString();

			if (BOTransaction.EntriesListView.Rows.Count>0)
			{
				BOTransaction.EntriesListView.Clear();
			}
			// ManagerialEntriesIndex ties each item credit entry to its ItemsView line for Update;
			// the column is added once and kept across rebuilds.
			if (!BOTransaction.EntriesListView.Columns.Contains("ManagerialEntriesIndex"))
			{
				BOTransaction.EntriesListView.Columns.Add("ManagerialEntriesIndex",typeof(int));
			}
			BOTransaction.TransactionDate=_DocumentDate;
			BOTransaction.TransactionComment=DocumentComment.Trim();
			BOTransaction.TransactionDocumentNumber=DocumentNumber.ToString();
			BOTransaction.TransactionTypeGUID=GUID;
			BOTransaction.TransactionDelay=false;

			//positions
			DataRow[] FindRowsCR=ItemsView.Select("[Item type]=0");
			// This expense debit entry carries only the account, cost centre and Main entry flag,
			// with no amount, and index -1, so Update never links it to a line.
			if (FindRowsCR.Length>0)
			{
// добавить концевые проводки на убытки от списания
				MyRow=BOTransaction.EntriesListView.NewRow();
				BOTransaction.EntriesListView.Rows.Add(MyRow);
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["ManagerialEntriesIndex"]=-1;
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_AccountsID"]=OA_ExpenseForWriteOffAccountsID;
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_CostCentreID"]=OA_CostCentreID;
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Main entry"]=true;
				for (int j=0; j<FindRowsCR.Length; j++)
				{
					MyRow=BOTransaction.EntriesListView.NewRow();
					BOTransaction.EntriesListView.Rows.Add(MyRow);

					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["ManagerialEntriesIndex"]=i++;
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_AccountsID"]=MyAccount.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(FindRowsCR[j]["OA_AccountsID"].ToString()), AccountCategoryENUM.Item, MyDORVOTRO_Tools.GetIntValue(FindRowsCR[j]["OA_ItemsID"].ToString()), ActiveDatabase);
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_CostCentreID"]=OA_CostCentreID;
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_StockUnitsID"]=MyDORVOTRO_Tools.GetDoubleValue(FindRowsCR[j]["OA_StockUnitsID"].ToString(), 8);
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Credit quantity"]=MyDORVOTRO_Tools.GetDoubleValue(FindRowsCR[j]["Quantity"].ToString(), 8);
					// Credit stock is set only for double-unit items, from the register quantity
					// computed on the line.
					if (MyDORVOTRO_Tools.GetBooleanValue(FindRowsCR[j]["Has a double registration unit"].ToString()))
					{
						BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Credit stock"]=MyDORVOTRO_Tools.GetDoubleValue(FindRowsCR[j]["Quantity in register unit"].ToString(), 8);
					}
				}
			}
			// The balance parameters are filled again here with the same values as above.
			FindRowsCR=ItemsView.Select("[Item type]=1");
			if (FindRowsCR.Length>0)
			{
				MyDPCCstruct.Date=_DocumentDate;
				MyDPCCstruct.CostCentreIDs=OA_CostCentreID.ToString();
				MyParameters.Get(ActiveDatabase);
				MyDPCCstruct.CurrenciesIDs=MyParameters.RegisterCurrenciesID.ToString();
				MyDPCCstruct.CostUnitIDs=MyParameters.RegisterCostUnitID.ToString();

				OA_TotalWearOA_AccountsID=0; DebitAmount=0; CreditEquivalent=0; Quantity=0; OA_StockUnitsID=0;
				for (int j=0; j<FindRowsCR.Length; j++)
				{
					// Amounts are reset for each asset, so a line without a wear account does not
					// reuse the previous asset's wear amounts.
					OA_TotalWearOA_AccountsID=0; DebitAmount=0; DebitEquivalent2=0; CreditEquivalent=0; CreditEquivalent2=0;
					MyRow=BOTransaction.EntriesListView.NewRow();
					BOTransaction.EntriesListView.Rows.Add(MyRow);
					OA_AccountsID=MyAccount.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(FindRowsCR[j]["OA_AccountsID"].ToString()), AccountCategoryENUM.Item, MyDORVOTRO_Tools.GetIntValue(FindRowsCR[j]["OA_ItemsID"].ToString()), ActiveDatabase);
					Quantity=MyDORVOTRO_Tools.GetDoubleValue(FindRowsCR[j]["Quantity"].ToString(), 8);
					OA_StockUnitsID=MyDORVOTRO_Tools.GetIntValue(FindRowsCR[j]["OA_StockUnitsID"].ToString());
					// The asset sub-account's balance gives the amounts to credit: its Debit
					// equivalent and Debit equivalent2 become this entry's credit amounts, with
					// the rate fixed.
					if (!MyAccountBalances.ListFillData(ActiveDatabase, ref AccountDatatable, MyDPCCstruct, 0, _ID, 0, "[OA_AccountsID]="+OA_AccountsID, ""))
					{
						return false;
					}
					if (AccountDatatable.Rows.Count>0)
					{
						DebitAmount=MyDORVOTRO_Tools.GetDoubleValue(AccountDatatable.Rows[0]["Debit equivalent"].ToString(), 8);
						DebitEquivalent2=MyDORVOTRO_Tools.GetDoubleValue(AccountDatatable.Rows[0]["Debit equivalent2"].ToString(), 8);
					}


					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["ManagerialEntriesIndex"]=i++;
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_AccountsID"]=OA_AccountsID;
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Main entry"]=true;
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Credit amount"]=DebitAmount;
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Credit equivalent2"]=DebitEquivalent2;
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Is rate fixed"]=true;
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Credit quantity"]=Quantity;
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_StockUnitsID"]=OA_StockUnitsID;
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_CostCentreID"]=OA_CostCentreID;

					// The item's TotalWearOA_AccountsID, when set, is the parent of a wear
					// sub-account whose credit balance is debited with the same amounts; when both
					// amounts are zero, no wear entry is added.
					OA_TotalWearOA_AccountsID=MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("TotalWearOA_AccountsID","OA_Items","OA_ItemsID="+FindRowsCR[j]["OA_ItemsID"].ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans , ActiveDatabase.oTrans));
					if (OA_TotalWearOA_AccountsID>0)
					{
						OA_AccountsID=MyAccount.GetAccountByParent(OA_TotalWearOA_AccountsID, AccountCategoryENUM.Item, MyDORVOTRO_Tools.GetIntValue(FindRowsCR[j]["OA_ItemsID"].ToString()), ActiveDatabase);

						if (!MyAccountBalances.ListFillData(ActiveDatabase, ref AccountDatatable, MyDPCCstruct, 0, _ID, 0, "[OA_AccountsID]="+OA_AccountsID, ""))
						{
							return false;
						}
						if (AccountDatatable.Rows.Count>0)
						{
							CreditEquivalent=MyDORVOTRO_Tools.GetDoubleValue(AccountDatatable.Rows[0]["Credit equivalent"].ToString(), 8);
							CreditEquivalent2=MyDORVOTRO_Tools.GetDoubleValue(AccountDatatable.Rows[0]["Credit equivalent2"].ToString(), 8);
						}
						if (CreditEquivalent!=0 || CreditEquivalent2!=0)
						{
							MyRow=BOTransaction.EntriesListView.NewRow();
							BOTransaction.EntriesListView.Rows.Add(MyRow);
							BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["ManagerialEntriesIndex"]=-1;
							BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_AccountsID"]=OA_AccountsID;
							BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_CostCentreID"]=OA_CostCentreID;
							BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Debit amount"]=CreditEquivalent;
							BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Debit equivalent2"]=CreditEquivalent2;
							BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Is rate fixed"]=true;
						}

					}
					// The expense entry takes the remainder. Example: an asset balance of 1000 and
					// a wear balance of 300 give a credit of 1000 to the asset, a debit of 300 to
					// wear and a debit of 700 to expense, so the three balance. Without a wear
					// account, the expense debit is the whole 1000.
					MyRow=BOTransaction.EntriesListView.NewRow();
					BOTransaction.EntriesListView.Rows.Add(MyRow);

					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["ManagerialEntriesIndex"]=-1;
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_AccountsID"]=_OA_ExpenseAccountForFixedAssetWriteOffID;
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_CostCentreID"]=OA_CostCentreID;
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Main entry"]=false;
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Debit amount"]=DebitAmount-CreditEquivalent;
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Debit equivalent2"]=DebitEquivalent2-CreditEquivalent2;
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Is rate fixed"]=true;
				}
			}
			BOTransaction.CorrectDisbalanceAndCheckProperties(true);
			return true;
		}

//----------------------------------
		private bool CheckInputsForTransaction()
		{
			// Collects all problems before returning, so several errors are logged in one pass.
			// Lines without an item are reported only once (HasMistake). Each stock or fixed asset
			// line needs an account, and a double-unit line with a quantity needs a non-zero
			// register quantity.
			bool HasMistake=false;
			bool HasError=false;
			bool HasStock=false;
			bool HasFixedAssets=false;
			foreach (System.Data.DataRow rw in ItemsView.Rows)
			{
				if (MyDORVOTRO_Tools.GetIntValue(rw["OA_ItemsID"].ToString())==0)
				{
					if (!HasMistake)
					{
							HasMistake=true;
							ActiveDatabase.ErrorAdd(51156, "", TransactionsID_AndManagerialEntryIndexMessage(rw), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
							HasError=true;
					}
				}
				else
				{
					if (MyDORVOTRO_Tools.GetIntValue(rw["Item type"].ToString())==0)
					{
						if (MyDORVOTRO_Tools.GetIntValue(rw["OA_AccountsID"].ToString())==0)
						{
							ActiveDatabase.ErrorAdd(51163, "", "<T>Item</T> ["+rw["Code"].ToString()+"]"+rw["Item"].ToString()+TransactionsID_AndManagerialEntryIndexMessage(rw), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
							HasError=true;
						}
						HasStock=true;
					}
					if (MyDORVOTRO_Tools.GetIntValue(rw["Item type"].ToString())==1)
					{
						if (MyDORVOTRO_Tools.GetIntValue(rw["OA_AccountsID"].ToString())==0)
						{
							ActiveDatabase.ErrorAdd(51155, "", TransactionsID_AndManagerialEntryIndexMessage(rw, "<T>Balance cost parent account</T>"), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
							HasError=true;
						}
						HasStock=true;
						HasFixedAssets=true;
					}
				}
				if (MyDORVOTRO_Tools.GetBooleanValue(rw["Has a double registration unit"].ToString()) && MyDORVOTRO_Tools.GetDoubleValue(rw["Quantity"].ToString(), 8) != 0 && MyDORVOTRO_Tools.GetDoubleValue(rw["Quantity in register unit"].ToString(), 8) == 0)
				{
					ActiveDatabase.ErrorAdd(51246, "", "<T>Item has a double registration unit.</T>"+"\n"+"<T>Item</T> ["+rw["Code"].ToString()+"]"+rw["Item"].ToString()+TransactionsID_AndEntryIndexMessage(rw), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
					HasError=true;
				}
			}
			// Any item line, stock or fixed asset, requires the item write-off expense account;
			// fixed asset lines also require the fixed asset expense account.
			if (HasStock && OA_ExpenseForWriteOffAccountsID<1) 
			{
				ActiveDatabase.ErrorAdd(51155, "", TransactionsIDMessage("<T>Expense account for item write off</T>\n OA_ExpenseForWriteOffAccountsID=0."), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
				HasError=true;
			}
			if (HasFixedAssets && _OA_ExpenseAccountForFixedAssetWriteOffID<1) 
			{
				ActiveDatabase.ErrorAdd(51155, "", TransactionsIDMessage("<T>Expense account for fixed asster write off</T>\n OA_ExpenseAccountForFixedAssetWriteOffID=0."), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
				HasError=true;
			}
			if (HasError)
			{
				return false;
			}
//---------------
			if (_OA_CostCentreID < 1)
			{
				// The cost centre is checked only after the line and account checks have passed,
				// so it is reported on its own.
				ActiveDatabase.ErrorAdd(51155, "", TransactionsIDMessage("<T>Cost centre from</T>\n OA_CostCentreID=0."), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
				HasError=true;
			}
			if (HasError)
			{
				return false;
			}
			return true;
		}

//----------------------------------
		private string TransactionsIDMessage(string PrefixString="")
		{
			// The prefix on its own line, then the transaction id only when the document has been
			// saved.
			return (PrefixString==""?"":PrefixString+"\n")+(_ID==0?"":"OA_TransactionsID ["+_ID.ToString()+"] ");
		}
//----------------------------------
		private string TransactionsID_AndManagerialEntryIndexMessage(System.Data.DataRow CurrentRow, string PrefixString="")
		{
			// The row number is 1-based, as in TransactionsID_AndEntryIndexMessage, but here it
			// comes first, followed by the line and transaction ids when they are non-zero.
			int EntryIndex=CurrentRow.Table.Rows.IndexOf(CurrentRow)+1;
			return "\n"+"<T>Row number</T> ["+EntryIndex.ToString()+"]"+(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ManagerialEntriesID"].ToString())==0?"":" OA_ManagerialEntriesID ["+CurrentRow["OA_ManagerialEntriesID"].ToString()+"]")+(_ID==0?"":" OA_TransactionsID ["+_ID.ToString()+"] ");
		}

//----------------------------------

	}
}
