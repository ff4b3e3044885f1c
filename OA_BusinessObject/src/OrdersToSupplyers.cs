/*
 * Holds one supplier-order transaction and its item lines in DataTables, lets callers edit it, and
 * writes the header row and its entries back to the database in one transaction. Get, GetByID,
 * Duplicate and Delete load a record through GetProperties, and AddNew prepares a blank one
 * through PrepareNewProperties; both fill the WorkingDataTable slots and attach change handlers to
 * ItemsView. Header setters look up related rows, and the handlers recalculate amount, excise and
 * VAT on each line and raise TotalsChangedEvent. Update copies the fields into the header row with
 * SetProperties, mirrors ItemsView into ItemsDataTable, saves both and then updates
 * TransactionLinks. ListFillData followed by ListRefresh serves list screens through their own
 * slot arrays, and every path queries through ActiveDatabase, which an entry method must set
 * before any property setter is used.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// One instance holds one order at a time: loading another record through Get, AddNew or
    /// Duplicate resets the header fields and replaces the item tables and their handlers.
    /// </summary>
    [ComVisible(true)]
    public class OrdersToSupplyers
    {
        /// <summary>
        /// GenerateVATRate and RecalculateVATRate give each line this percentage when the owner,
        /// item and counterparty VAT types are all 0, and give 0 when any of them is nonzero.
        /// </summary>
        const Int32 VATRate = 18;
    /// <summary>
    /// Matched against OA_TransactionTypes.GUID to find this operation's transaction type ID.
    /// ForceGetProperties also searches for it as plain text inside a stored view declaration.
    /// </summary>
    private string GUID = "BCF7EFDB-4A3A-44AC-8387-738F9C3A86F9";

		/// <summary>
		/// Every read, lookup and save in this class goes through this helper, and its ErrorNumber,
		/// ErrorDescription and ErrorCommand are read after a failed call to build the logged
		/// error.
		/// </summary>
		DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();
		/// <summary>
		/// Supplies the connections, open transactions, permission checks, license flags and error
		/// list. It is set only by the public entry methods (Get, GetByID, AddNew, Duplicate,
		/// Delete, ListFillData), so property setters used before one of them have no database to
		/// query.
		/// </summary>
		DataBase ActiveDatabase;
		/// <summary>
		/// The single header row from OA_Transactions, taken from WorkingDataTable slot 0.
		/// SetProperties writes into Rows[0] and the save routine persists it.
		/// </summary>
		DataTable DataTable_ = new DataTable();
		DataTable DataTableForCheckProps = new DataTable();
		/// <summary>
		/// Loaded in GetProperties before the header is read, then given this record's ID and
		/// updated inside the same database transaction as the order in Update.
		/// </summary>
		public TransactionLinks TransactionLinks = new TransactionLinks();
		DebitorCreditor MyDebitorCreditor = new DebitorCreditor();
		/// <summary>
		/// Editable item grid read from ViewOA_OrdersToSupplyersItems (slot 1, never saved
		/// directly). Totals are summed from it, and OnTableNewRow, OnColumnChanging and
		/// OnRowDelete are attached to it after every load.
		/// </summary>
		public DataTable ItemsView = new DataTable();
		/// <summary>
		/// Updatable OA_ManagerialEntries rows (slot 2) that are actually saved;
		/// Fill_ItemsDataTable rebuilds them from ItemsView just before Update saves.
		/// </summary>
		public DataTable ItemsDataTable = new DataTable();
		public DataTable InvoiceExpensesItemsDataTable = new DataTable();
		public DataTable InvoiceExpensesItemsView = new DataTable();

		/// <summary>
		/// Seller, supplier, cost centre and currency are each held as an ID plus display text. The
		/// setters keep each pair consistent, and 0 with an empty string means not set.
		/// </summary>
		int _SellerID;
		string _SellerCode;
		string _SellerName;
		int _SupplierID;
		string _SupplierCode;
		string _SupplierName;
		int _OA_CostCentreID;
		string _CostCentreName;
		int _OA_CurrenciesID;
		string _Currency;

		/// <summary>
		/// Decides how DocumentDate renumbers, whether ClearPublicVariables zeroes _ID, whether
		/// SetProperties stamps user, department and CreateDate, and which action the save routine
		/// performs.
		/// </summary>
		public ActionTypeENUM UpdateAction;
		/// <summary>
		/// ViewName is read for lists and permissions, TableName is the table written, and
		/// IDFieldName is its key column; all three are also used to build WHERE clauses.
		/// </summary>
		public string ViewName = "ViewOA_OrdersToSupplyers";
		public string TableName = "OA_Transactions";
		public string IDFieldName = "OA_TransactionsID";

		/// <summary>
		/// 0 for an unsaved record; Update refreshes it from the saved header row so a new record
		/// gets its database key.
		/// </summary>
		int _ID;

		DateTime _DocumentDate;
		/// <summary>
		/// InitDocumentDate and InitDocumentNumber keep the values the record was loaded with, so
		/// the DocumentDate setter can give back the original number when the year is changed back.
		/// </summary>
		DateTime InitDocumentDate;
		int InitDocumentNumber;
		DateTime _DueDate;
		/// <summary>
		/// When true, SetProperties writes DBNull to DueDate; the DueDate setter clears it, so any
		/// assignment to DueDate makes the due date real.
		/// </summary>
		public Boolean IsDueDateNULL;
		int _ReceiverAddressesID;
		public string SupplierAddress;
		int _SupplierAddressesID;
		public string Receiver;
		public string ReceiverAddress;

		/// <summary>
		/// Exchange rate written to the header. When IsRateFixed is true, PriceCorrector uses this
		/// value instead of looking up a rate for the document date.
		/// </summary>
		public double Rate;
		public bool IsRateFixed;
		/// <summary>
		/// Cached totals. The Amount and VAT getters recompute all three from ItemsView, while the
		/// Excise getter only returns what the last computation left here.
		/// </summary>
		double _Amount;
		double _VAT;
		double _Excise;

		public int OA_TransactionTypesID;
		public string DocumentComment;
		public int DocumentNumber;
		/// <summary>
		/// Both VAT types feed GenerateVATRate and RecalculateVATRate; the counterparty type is set
		/// only by the seller setters or when a record is loaded.
		/// </summary>
		int _OwnerVATType;
		int _DebitorCreditorVATType;

		/// <summary>
		/// Column list for header slot 0, used with a WHERE on the real ID by GetProperties and
		/// with ID 0 by PrepareNewProperties.
		/// </summary>
		string SQLSelectForUpdate = "SELECT [OA_TransactionsID],[OA_TransactionTypesID],[TransactionDate],[DocumentDate],[IsStartBalance],[SellerID],[SupplierID],[DocumentComment],[NumericDocumentNumber],[SupplierAddress],[Receiver],[ReceiverAddress],[OA_CostCentreID],[Amount],[OA_CurrenciesID],[Rate],[IsRateFixed],[ReceiverAddressID],[SupplierAddressID],[VAT],[Excise],[DebitorCreditorVATType],[OwnerVATType],[DueDate],[CreateDate],[LastUpdateDate],[OA_DepartmentsID],[OA_UsersID] FROM OA_Transactions";
		/// <summary>
		/// Four slots shared by load and save: 0 is the header, 1 the read-only item view, 2 the
		/// updatable entry table, and 3 a read-only row (the order's view row for an existing
		/// record, or parameters row 1 for a new one).
		/// </summary>
		DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[4];
		DataTable[] WorkingDataTable = new DataTable[4];
		/// <summary>
		/// ListDataSet is built only when items are requested. The two list arrays are sized to one
		/// or two slots by ListFillData and reused by ListRefresh.
		/// </summary>
		public DataSet ListDataSet;
		DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
		DataTable[] WorkingDataTableForList;

		/// <summary>
		/// Adapters passed by reference to the list reads so the helper can create and keep them
		/// between refreshes.
		/// </summary>
		SqlDataAdapter DBSqlDataAdapter;
		SqlCeDataAdapter DBCeSqlCeDataAdapter;

		/// <summary>
		/// MyOwner provides the receiver name, address and VAT type defaults, and MyTools the
		/// server date used for new and duplicated documents.
		/// </summary>
		Owner MyOwner = new Owner();
		Tools MyTools = new Tools();
		Transaction MyTransaction = new Transaction();
		Item MyItem = new Item();
		FixedAssets MyFixedAssets = new FixedAssets();
		StockUnits MyStockUnit = new StockUnits();
		Currency MyCurrency = new Currency();

		/// <summary>
		/// Changing the date can change DocumentNumber, because numbers count up within a calendar
		/// year. For example, a new order in year N with number 12, moved into year N+1, gets the
		/// highest number for year N+1 plus one; moved back, it is numbered again for year N,
		/// because in Addnew mode only a change of year from the current value triggers
		/// renumbering.
		/// </summary>
		public DateTime DocumentDate
		{
			get { return _DocumentDate; }
			// In edit mode the year is compared with InitDocumentDate, not the current value, so
			// leaving the original year and coming back restores InitDocumentNumber instead of
			// taking a fresh number.
			set
			{
				// Only if Document date year is different than initial year
				if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
				{
					// (_DocumentDate.Year != value.Year) - If we select a different year in date, we should calculate the new document number
					if (_DocumentDate.Year != value.Year)
						DocumentNumber = GetNewNumericDocumentNumber(value);
				}
				else
				{
					// If we undo the editing year (We return to the initial year), we should return to initial document number
					if (InitDocumentDate.Year == value.Year)
						DocumentNumber = InitDocumentNumber;
					else // If we change the year, we should calculate the new document number
						DocumentNumber = GetNewNumericDocumentNumber(value);
				}

				// The new date is stored after numbering; GetNewNumericDocumentNumber takes the
				// value directly, so it does not depend on this field.
				_DocumentDate = value;
			}
		}

		public DateTime DueDate
		{
			get { return _DueDate; }
			// Assigning any due date, even the same one, marks it as set; ClearPublicVariables
			// therefore sets IsDueDateNULL back to true after it assigns DueDate.
			set { _DueDate = value; IsDueDateNULL = false; }
		}

		/// <summary>
		/// Both address fields are cleared first, so an ID with no matching owner address keeps 0
		/// as the ID and falls back to the OwnerAddress of parameters row 1 as the receiver address
		/// text.
		/// </summary>
		public int ReceiverAddressesID
		{
			get { return _ReceiverAddressesID; }
			set
			{
				ReceiverAddress = "";
				_ReceiverAddressesID = 0;

				DataTable ReceiverAddressDataTable = new DataTable();

				MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Address] FROM [OA_OwnerAddresses] WHERE [OA_OwnerAddressesID]=" + value.ToString(), ReceiverAddressDataTable,
					ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
				if (ReceiverAddressDataTable.Rows.Count > 0)
				{
					ReceiverAddress = ReceiverAddressDataTable.Rows[0]["Address"].ToString();
					_ReceiverAddressesID = value;
					// An early return skips the fallback query when the chosen owner address
					// exists.
					return;
				}
				ReceiverAddress = MyDORVOTRO_Tools.GetValue("[OwnerAddress]", "[OA_Parameters]", "[OA_ParametersID]=1", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
			}
		}

		/// <summary>
		/// The fields are reset before the lookup so an unknown ID leaves the seller blank. When
		/// found, the counterparty VAT type is taken from the row, and if no supplier is chosen yet
		/// the seller also becomes the supplier, with the main address and no address ID. A nonzero
		/// unknown ID logs an error; 0 simply clears.
		/// </summary>
		public int SellerID
		{
			get { return _SellerID; }
			set
			{
				_SellerID = 0;
				_SellerCode = "";
				_SellerName = "";
				DataTable dt = new DataTable();

				MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Code],[Name],[Address],[VATType] FROM [OA_DebitorCreditor] WHERE [OA_DebitorCreditorID]=" + value.ToString(), dt,
					ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
					
				if (dt.Rows.Count > 0)
				{
					_SellerID = value;
					_SellerCode = dt.Rows[0]["Code"].ToString();
					_SellerName = dt.Rows[0]["Name"].ToString();

					// This is one of the few places the counterparty VAT type changes; lines added
					// afterwards use it through GenerateVATRate, while existing lines change only
					// when RecalculateVATRate is called.
					_DebitorCreditorVATType = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["VATType"].ToString());

					// Fill Supplier data
					if (_SupplierID == 0)
					{
						_SupplierID = value;
						_SupplierCode = _SellerCode;
						_SupplierName = _SellerName;
						SupplierAddress = dt.Rows[0]["Address"].ToString();
						_SupplierAddressesID = 0;
					}

				}
				else if (value != 0)
				{
					ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[SellerID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
						Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "set property", "DORVOTRO_Accounting");
				}
			}	
		}

		/// <summary>
		/// Lookup by code, with single quotes doubled and an N'' literal so Unicode codes match.
		/// Unlike SellerID, the current values stay until the lookup ends: a hit replaces them, and
		/// a miss clears them and logs an error only when the text was not blank.
		/// </summary>
		public string SellerCode
		{
			get { return _SellerCode; }
			set
			{
				DataTable dt = new DataTable();

				MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_DebitorCreditorID],[Name],[Address],[VATType] FROM [OA_DebitorCreditor] WHERE [Code]=N'" + value.Replace("'", "''") + "'", dt,
					ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
				if (dt.Rows.Count > 0)
				{
					_SellerID = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["OA_DebitorCreditorID"].ToString());
					_SellerCode = value;
					_SellerName = dt.Rows[0]["Name"].ToString();

					_DebitorCreditorVATType = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["VATType"].ToString());

					// Fill Supplier data
					if (_SupplierID == 0)
					{
						_SupplierID = _SellerID;
						_SupplierCode = value;
						_SupplierName = _SellerName;
						SupplierAddress = dt.Rows[0]["Address"].ToString();
						_SupplierAddressesID = 0;
					}

				}
				else
				{
					_SellerID = 0;
					_SellerCode = "";
					_SellerName = "";

					if (value.Trim() != "")
					{
						ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[SellerCode]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
							Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "set property", "DORVOTRO_Accounting");
					}
				}
			}
		}

		public string SellerName
		{
			get { return _SellerName; }
		}

		/// <summary>
		/// Same pattern as SellerID for the supplier side, also clearing the address ID. It does
		/// not touch the counterparty VAT type. An empty seller is filled from the supplier, so
		/// whichever party is set first fills both.
		/// </summary>
		public int SupplierID
		{
			get { return _SupplierID; }
			set
			{
				_SupplierID = 0;
				_SupplierCode = "";
				_SupplierName = "";
				_SupplierAddressesID = 0;
				DataTable dt = new DataTable();

				MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Code],[Name],[Address] FROM [OA_DebitorCreditor] WHERE [OA_DebitorCreditorID]=" + value.ToString(), dt,
					ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
				if (dt.Rows.Count > 0)
				{
					_SupplierID = value;
					_SupplierCode = dt.Rows[0]["Code"].ToString();
					_SupplierName = dt.Rows[0]["Name"].ToString();
					SupplierAddress = dt.Rows[0]["Address"].ToString();
					
					// Fill Seller data
					if (_SellerID == 0)
					{
						_SellerID = _SupplierID;
						_SellerCode = _SupplierCode;
						_SellerName = _SupplierName;
					}
				}
				else if (value != 0)
				{
					ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[SupplierID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
						Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "set property", "DORVOTRO_Accounting");
				}
			}
		}

		/// <summary>
		/// Lookup by supplier code. A miss clears the supplier and logs an error unless the text
		/// was blank; a hit also fills an empty seller.
		/// </summary>
		public string SupplierCode
		{
			get { return _SupplierCode; }
			set
			{
				DataTable dt = new DataTable();

				MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_DebitorCreditorID],[Name],[Address] FROM [OA_DebitorCreditor] WHERE [Code]=N'" + value.Replace("'", "''") + "'", dt,
					ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
				if (dt.Rows.Count > 0)
				{
					_SupplierID = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["OA_DebitorCreditorID"].ToString());
					_SupplierCode = value;
					_SupplierName = dt.Rows[0]["Name"].ToString();
					SupplierAddress = dt.Rows[0]["Address"].ToString();
					_SupplierAddressesID = 0;

					// Fill Seller data
					if (_SellerID == 0)
					{
						_SellerID = _SupplierID;
						_SellerCode = _SupplierCode;
						_SellerName = _SupplierName;
					}
				}
				else
				{
					_SupplierID = 0;
					_SupplierCode = "";
					_SupplierName = "";
					_SupplierAddressesID = 0;

					if (value.Trim() != "")
					{
						ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[SupplierCode]=N'" + value.Replace("'", "''") + "'", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
							Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "set property", "DORVOTRO_Accounting");
					}
				}
			}
		}

		public string SupplierName
		{
			get { return _SupplierName; }
		}

		/// <summary>
		/// Selects one of the supplier's extra addresses. The row must belong to the current
		/// _SupplierID, so set the supplier first. If it belongs to another counterparty, the
		/// address stays empty with ID 0. If no row exists, the supplier's main address is used and
		/// the ID stays 0.
		/// </summary>
		public int SupplierAddressID
		{
			get { return _SupplierAddressesID; }
			set
			{
				SupplierAddress = "";
				_SupplierAddressesID = 0;

				DataTable dt = new DataTable();

				MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_DebitorCreditorID],[Address] FROM [OA_DebitorCreditorAddresses] WHERE [OA_DebitorCreditorAddressesID]=" + value.ToString(), dt,
					ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
				if (dt.Rows.Count > 0)
				{
					if (_SupplierID == MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["OA_DebitorCreditorID"].ToString()))
					{
						SupplierAddress = dt.Rows[0]["Address"].ToString();
						_SupplierAddressesID = value;
						return;
					}
				}
				else
				{
					SupplierAddress = MyDORVOTRO_Tools.GetValue("[Address]", "[OA_DebitorCreditor]", "[OA_DebitorCreditorID]="+_SupplierID, ActiveDatabase.DBCeConnection,
						ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
				}
			}
		}

		/// <summary>
		/// Values below 1 clear the cost centre without a query. An ID with no row clears it and
		/// logs an error.
		/// </summary>
		public int OA_CostCentreID
		{
			get { return _OA_CostCentreID; }
			set
			{
				if (value < 1)
				{
					_OA_CostCentreID = 0;
					_CostCentreName = "";
					return;
				}

				DataTable dt = new DataTable();

				MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Name] FROM [OA_CostCentre] WHERE [OA_CostCentreID]=" + value.ToString(), dt,
					ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
				if (dt.Rows.Count > 0)
				{
					_OA_CostCentreID = value;
					_CostCentreName = dt.Rows[0]["Name"].ToString();
					
				}
				else
				{
					_OA_CostCentreID = 0;
					_CostCentreName = "";

					if (value != 0)
					{
						ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_CostCentreID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
							Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "set property", "DORVOTRO_Accounting");
					}
				}
			}
		}

		/// <summary>
		/// Lookup by name. On a miss it assigns 0 through the OA_CostCentreID property, which takes
		/// the value-below-1 path and clears without another query.
		/// </summary>
		public string CostCentreName
		{
			get { return _CostCentreName; }
			set
			{
				DataTable dt = new DataTable();

				MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_CostCentreID] FROM [OA_CostCentre] WHERE [Name]=N'" + value.Replace("'", "''") + "'", dt,
					ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
				if (dt.Rows.Count > 0)
				{
					_OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["OA_CostCentreID"].ToString());
					_CostCentreName = value;
				}
				else
				{
					OA_CostCentreID = 0;
					_CostCentreName = "";

					if (value.Trim() != "")
					{
						ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[CostCentreName]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
							Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "set property", "DORVOTRO_Accounting");
					}
				}
			}
		}

		/// <summary>
		/// A known ID also refreshes Rate through GetCurrencyRate for the current _DocumentDate, so
		/// set DocumentDate before the currency. An unknown nonzero ID logs an error and leaves the
		/// previous currency and rate in place.
		/// </summary>
		public int OA_CurrenciesID
		{
			get { return _OA_CurrenciesID; }
			set
			{
				if (value < 1)
				{
					_OA_CurrenciesID = 0;
					_Currency = "";
					return;
				}

				DataTable dt = new DataTable();

				MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Currency] FROM [OA_Currencies] WHERE [OA_CurrenciesID]=" + value.ToString(), dt,
					ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
				if (dt.Rows.Count > 0)
				{
					_OA_CurrenciesID = value;
					GetCurrencyRate(dt.Rows[0]["Currency"].ToString());
					_Currency = dt.Rows[0]["Currency"].ToString();

				}
				else
				{
					if (value != 0)
					{
						ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_CurrenciesID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
								Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "set property", "DORVOTRO_Accounting");
					}
				}
			}
		}

		/// <summary>
		/// Multiplies each item line's price by the conversion factor between two currencies,
		/// rounded to 8 decimals. PriceCorrector is called once for each row.
		/// </summary>
		private void CorrectPrices(int FromCurrencyID, int ToCurrencyID)
		{
			foreach (DataRow DR in ItemsView.Rows)
			{
				DR["Price"] = Math.Round((Double)MyDORVOTRO_Tools.GetDoubleValue(DR["Price"].ToString()) * PriceCorrector(FromCurrencyID, ToCurrencyID), 8);
			}
		}

		/// <summary>
		/// Returns the factor that converts a price from FromCurrencyID to ToCurrencyID, with the
		/// register currency as the base and 0 meaning the register currency. For example, going
		/// from the register currency to a foreign one whose rate is 2.0 (NumberOfUnits 1) gives
		/// 1/2.0 = 0.5. Going from a foreign currency quoted 2.0 per 100 units to the register
		/// currency gives 2.0/100 = 0.02. A zero rate leaves the factor at 0.
		/// </summary>
		private Double PriceCorrector(int FromCurrencyID, int ToCurrencyID)
		{
			double Result = 0;
			int RegisterCurrenciesID = 0;
			Currency MyCurrency = new Currency();

			// The register currency is read again from parameters row 1 on each call, not taken
			// from ActiveDatabase.
			RegisterCurrenciesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("[RegisterCurrenciesID]", "[OA_Parameters]", "[OA_ParametersID]=1", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
			if (ToCurrencyID == 0) ToCurrencyID = RegisterCurrenciesID;
			if (FromCurrencyID == 0) FromCurrencyID = RegisterCurrenciesID;

			// Same currency on both sides gives a factor of exactly 1 and no rate lookups.
			if (FromCurrencyID == ToCurrencyID)
			{
				Result = 1;
			}
			else if (FromCurrencyID == RegisterCurrenciesID)
			{
				// A fixed rate replaces the looked-up rate only in these two foreign-currency
				// cases; converting into the register currency always uses the date's rate.
				if (IsRateFixed == true)
				{
					Result = this.Rate;
				}
				else
				{
					Double oRate = MyCurrency.GetRate(ToCurrencyID, DocumentDate, ActiveDatabase);
					if (oRate != 0)
					{
						Result = 1/oRate;
					}
					if (MyCurrency.NumberOfUnits != 0)
					{
						Result = Result * MyCurrency.NumberOfUnits;
					}
				}
			}
			else if (ToCurrencyID == RegisterCurrenciesID)
			{
				Result = MyCurrency.GetRate(FromCurrencyID, DocumentDate, ActiveDatabase);
				if (MyCurrency.NumberOfUnits != 0)
				{
					Result = Result / MyCurrency.NumberOfUnits;
				}
			}
			else
			{
				if (IsRateFixed == true)
				{
					if (this.Rate != 0)
					{
						Result = MyCurrency.GetRate(FromCurrencyID, DocumentDate, ActiveDatabase) / this.Rate;
					}
					if (MyCurrency.NumberOfUnits != 0)
					{
						Result = Result / MyCurrency.NumberOfUnits;
					}
				}
				else
				{
					Double oRate = MyCurrency.GetRate(ToCurrencyID, DocumentDate, ActiveDatabase);
					if (oRate != 0)
					{
						Result = MyCurrency.GetRate(FromCurrencyID, DocumentDate, ActiveDatabase) / oRate;
					}
					if (MyCurrency.NumberOfUnits != 0)
					{
						Result = Result / MyCurrency.NumberOfUnits;
					}
				}
			}
			return Result;
		}

		/// <summary>
		/// Lookup by currency code. A hit sets the ID and then refreshes Rate for _DocumentDate. A
		/// miss keeps the previous currency and logs an error unless the text was blank.
		/// </summary>
		public string Currency
		{
			get { return _Currency; }
			set
			{
				DataTable dt = new DataTable();

				MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_CurrenciesID] FROM [OA_Currencies] WHERE [Currency]=N'" + value.Replace("'", "''") + "'", dt,
					ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

				if (dt.Rows.Count > 0)
				{
					int Old_OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["OA_CurrenciesID"].ToString());

					_OA_CurrenciesID = Old_OA_CurrenciesID;
					GetCurrencyRate(value);
					_Currency = value;
				}
				else
				{

					if (value.Trim() != "")
					{
						ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[Currency]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
							Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "set property", "DORVOTRO_Accounting");
					}
				}
			}
		}


		public double Amount
		{
			// Each read sums ItemsView again and also refreshes the cached VAT and excise, so
			// reading Amount makes Excise current.
			get
			{
				CalculateAmountAndExpenceSums(ref _Amount, ref _VAT, ref _Excise);
				return _Amount;
			}
		}

		public double VAT
		{
			get
			{
				CalculateAmountAndExpenceSums(ref _Amount, ref _VAT, ref _Excise);
				return _VAT;
			}
		}

		public double Excise
		{
			// Not recalculated here; it reflects the last sum made by the Amount or VAT getters,
			// Update, or a totals event.
			get { return _Excise; }
		}

		public int OwnerVATType
		{
			get { return _OwnerVATType; }
			set { _OwnerVATType = value; }
		}

		public int DebitorCreditorVATType
		{
			get { return _DebitorCreditorVATType; }
		}

		/// <summary>
		/// Raised by RiseTotalsEvent with fresh sums after most line edits, so a form can update
		/// its totals without polling.
		/// </summary>
		public delegate void TotalsChange(double _Amount, double _VAT, double _Excise);
		public event TotalsChange TotalsChangedEvent;

		/// <summary>
		/// Wrapper over ListFillData without item lines; a fresh table is filled and returned even
		/// when the read fails.
		/// </summary>
		public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "") 
		{
			DataTable dataTable = new DataTable();
			ListFillData(pActiveDataBase, ref dataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
			return dataTable;
		}


		/// <summary>
		/// Stores the database and sizes the list arrays: one slot for headers only, or two when
		/// GetRelatedTableInfo also asks for the item lines of the listed orders. ListRefresh needs
		/// both, so it must not be called before this method.
		/// </summary>
		public Boolean ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "", bool GetRelatedTableInfo = false)
		{
			ActiveDatabase = pActiveDataBase;
			if (GetRelatedTableInfo)
			{
				MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
				WorkingDataTableForList = new DataTable[2];
			}
			else
			{
				MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
				WorkingDataTableForList = new DataTable[1];
			}

			// The WHERE set here is overwritten by ListRefresh with the permission-filtered
			// version of Filter_String.
			MySaveDataToDatabaseForList[0].TableName = ViewName;
			MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
			MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
			MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
			if (GetRelatedTableInfo)
			{
				MySaveDataToDatabaseForList[1].TableName = "ViewOA_OrdersToSupplyersItems";
				MySaveDataToDatabaseForList[1].ID_FieldName = "OA_ManagerialEntriesID";
				MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;
			}
			return ListRefresh(ref ListDataTable, Filter_String, SORT_String, GetRelatedTableInfo);
		}

		/// <summary>
		/// Builds the final filters and reads the list. "1=2" matches no rows, so a record set
		/// without read rights, without a license or after a failed read still comes back as an
		/// empty table with the right columns.
		/// </summary>
		public Boolean ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String, bool GetRelatedTableInfo = false)
		{
			MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

			if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
			{
				MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
			}
			else
			{
				MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
			}

			// The item slot is limited to orders the header filter returns, through an IN subquery
			// on the key that repeats the header's WHERE.
			if (GetRelatedTableInfo)
			{
				if (ActiveDatabase.isDBCompactEdition)
				{
					// On the compact edition the view's SQL text stored in OA_Views is inlined as
					// a derived table aliased with the view name, instead of naming the view in
					// the query.
					string SQL_SELECT = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
					MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM (" + SQL_SELECT + ") AS " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
				}
				else
				{
					MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
				}
				MySaveDataToDatabaseForList[1].ORDERBY_String = MyDORVOTRO_Tools.GlueORDERBY(IDFieldName);
			}

			// Without the managerial-accounting license an error is logged and the header read is
			// forced empty, but the read still runs.
			if (ActiveDatabase.LicenseManagerialAccounting == 0)
			{
				ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
				MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
			}

			if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
				ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
			{
				ActiveDatabase.ErrorAdd(0, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
						Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
					
				// After a failed read, a second read with no rows and no ORDER BY is tried so the
				// caller still gets a table; the assignment is guarded in case that read failed
				// too, and false is returned in any case.
				MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
				MySaveDataToDatabaseForList[0].ORDERBY_String = "";
				MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList,
					ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
				
				try
				{
					ListDataTable = WorkingDataTableForList[0];
				}
				catch
				{ }

				return false;
			}

			ListDataTable = WorkingDataTableForList[0];
			if (GetRelatedTableInfo)
			{
				// With item lines requested, the header and item results are also copied into
				// ListDataSet under fixed table names.
				fillAdditionalFields(ref ListDataTable);
			}
			return true;
		}


		/// <summary>
		/// Renames the two list tables and adds copies of them to a new DataSet, so ListDataSet is
		/// separate from the working tables that later refreshes replace.
		/// </summary>
		private void fillAdditionalFields(ref DataTable ListDataTable)
		{
			ListDataSet = new DataSet();
			WorkingDataTableForList[0].TableName = "OrdersToSupplyersOperations";
			WorkingDataTableForList[1].TableName = "OrdersToSupplyersOperationsItems";
			ListDataSet.Tables.Add(WorkingDataTableForList[0].Copy());
			ListDataSet.Tables.Add(WorkingDataTableForList[1].Copy());
		}

		/// <summary>
		/// Reloads the single row whose key equals ID_Values in ListDataTable from the given view,
		/// using the passed database's connections and transactions.
		/// </summary>
		public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
		{
			MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
		}

		/// <summary>
		/// Loads an existing order for editing, including its transaction links; GetByID below does
		/// the same.
		/// </summary>
		public bool Get(int pID, DataBase pActiveDataBase)
		{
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
		/// Resolves this operation's transaction type ID from its GUID and stores it in
		/// OA_TransactionTypesID, overwriting any value loaded from the record. Numbering, the
		/// duplicate check and SetProperties all call it, so a saved header always carries this
		/// type. It logs an error and returns false when the resolved ID is 0.
		/// </summary>
		private bool GetTransactionTypeForOrdersToSupplyers()
		{
			// Get OrdersToSupplyers GUID
			OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_TransactionTypesID", "OA_TransactionTypes", "[GUID]=N'" + GUID + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
			if (OA_TransactionTypesID == 0)
			{
				ActiveDatabase.ErrorAdd(0, "Can not get data!", "Unable to define transaction type for Orders to supplyer operations ([GUID]='"+GUID+"') !", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
						Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Loads the record in _ID. Links are read first, and a 0 ID is passed when
		/// GetTransactionLinks is false, as Duplicate does. UpdateAction must be set before
		/// ClearPublicVariables, which zeroes _ID only in Addnew mode; with Update or Delete it
		/// keeps the ID the queries below need.
		/// </summary>
		private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetTransactionLinks = true)
		{
			if (!TransactionLinks.GetByID(GetTransactionLinks ? _ID : 0, ActiveDatabase))
			{
				return false;
			}

			UpdateAction = pUpdateAction;

			ClearPublicVariables();

			if (!ActiveDatabase.IsTableReadable(TableName, ViewName)) return false;

			// The shared struct array is reset before the slots are configured, because
			// PrepareNewProperties points slot 3 at a different table with other settings.
			MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);
			MySaveDataToDatabase[0].TableName = TableName;
			MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
			MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
			MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID.ToString();
			MySaveDataToDatabase[0].ViewForPermission = ViewName;

			// Slot 1 feeds the grid and is read-only; slot 2 is the same entries as a table the
			// save routine can write, checked against ViewOA_ManagerialEntries for permission.
			MySaveDataToDatabase[1].TableName = "ViewOA_OrdersToSupplyersItems";
			MySaveDataToDatabase[1].ID_FieldName = "OA_ManagerialEntriesID";
			MySaveDataToDatabase[1].WHERE_String = "WHERE OA_TransactionsID = " + _ID.ToString();
			MySaveDataToDatabase[1].TableIsNotForUpdate = true;

			MySaveDataToDatabase[2].TableName = "OA_ManagerialEntries";
			MySaveDataToDatabase[2].ID_FieldName = "OA_ManagerialEntriesID";
			MySaveDataToDatabase[2].WHERE_String = "WHERE OA_TransactionsID = " + _ID.ToString();
			MySaveDataToDatabase[2].ViewForPermission = "ViewOA_ManagerialEntries";

			// Slot 3 reads this order's row from the view to get display names such as seller code
			// and cost centre name.
			MySaveDataToDatabase[3].TableName = ViewName;
			MySaveDataToDatabase[3].WHERE_String = "WHERE " + IDFieldName + " = " + _ID.ToString();
			MySaveDataToDatabase[3].TableIsNotForUpdate = true;
			
			if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Update, MySaveDataToDatabase, WorkingDataTable,
				ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
			{
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
						Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
				return false;
			}

			DataTable_ = WorkingDataTable[0];
			ItemsView = WorkingDataTable[1];
			ItemsDataTable = WorkingDataTable[2];

			// Handlers are attached to the freshly read ItemsView; without them, line edits would
			// not recalculate amounts, renumber lines or raise totals events.
			ItemsView.TableNewRow += new DataTableNewRowEventHandler(OnTableNewRow);
			ItemsView.ColumnChanging += new DataColumnChangeEventHandler(OnColumnChanging);
			ItemsView.RowDeleted += new DataRowChangeEventHandler(OnRowDelete);


			// An ID with no header row returns false only after the tables and handlers are in
			// place.
			if (DataTable_.Rows.Count == 0) 
			{
				return false;
			}

			// Set values from data table
			if (!System.DBNull.Value.Equals(DataTable_.Rows[0]["DocumentDate"]))
			{
				// Backing fields are set directly so the DocumentDate setter's renumbering does
				// not run while loading.
				_DocumentDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataTable_.Rows[0]["DocumentDate"]);
				InitDocumentDate = _DocumentDate;
			}
			if (!System.DBNull.Value.Equals(DataTable_.Rows[0]["DueDate"]))
			{
				IsDueDateNULL = false;
				// The DueDate setter clears IsDueDateNULL, so a NULL column keeps the flag true as
				// ClearPublicVariables left it.
				DueDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataTable_.Rows[0]["DueDate"]);
			}
			SupplierAddress = DataTable_.Rows[0]["SupplierAddress"].ToString().Trim();
			Receiver = DataTable_.Rows[0]["Receiver"].ToString().Trim();
			ReceiverAddress = DataTable_.Rows[0]["ReceiverAddress"].ToString().Trim();
			Rate = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Rate"].ToString().Trim());
			IsRateFixed = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["IsRateFixed"].ToString().Trim());
			_Amount = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Amount"].ToString().Trim());
			_VAT = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["VAT"].ToString().Trim());
			_Excise = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Excise"].ToString().Trim());
			OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_TransactionTypesID"].ToString().Trim());
			DocumentComment = DataTable_.Rows[0]["DocumentComment"].ToString().Trim();
			DocumentNumber = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["NumericDocumentNumber"].ToString().Trim());
			// Remembered so the DocumentDate setter can restore this number when the original year
			// is chosen again.
			InitDocumentNumber = DocumentNumber;
			_ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["" + IDFieldName + ""].ToString().Trim());

			// IDs go into backing fields without the setters' lookups; their display texts come
			// from the view row (slot 3) further down.
			_SellerID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["SellerID"].ToString().Trim());
			_SupplierID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["SupplierID"].ToString().Trim());
			_OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CostCentreID"].ToString().Trim());
			_OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CurrenciesID"].ToString().Trim());

			// A record without a currency is treated as being in the register currency.
			if (_OA_CurrenciesID == 0)
			{
				_OA_CurrenciesID = ActiveDatabase.RegisterCurrenciesID;
				_Currency = ActiveDatabase.RegisterCurrency;
			};

			// For the register currency the rate is cleared to 0 here, while SetProperties writes
			// 1 for the same case on save.
			if (_OA_CurrenciesID == ActiveDatabase.RegisterCurrenciesID)
			{
				IsRateFixed = false;
				Rate = 0;
			}

			_SupplierAddressesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["SupplierAddressID"].ToString().Trim());
			Receiver = DataTable_.Rows[0]["Receiver"].ToString().Trim();
			ReceiverAddress = DataTable_.Rows[0]["ReceiverAddress"].ToString().Trim();
			_ReceiverAddressesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ReceiverAddressID"].ToString().Trim());

			_OwnerVATType = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OwnerVATType"].ToString().Trim());
			_DebitorCreditorVATType = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["DebitorCreditorVATType"].ToString().Trim());


			// Get View properties table
			ForceGetProperties(GUID, OA_TransactionTypesID, (DataTable)WorkingDataTable[3], _ID);

			// Once ForceGetProperties has filled slot 3 if it came back empty, the display names
			// come from its first row when there is one.
			if (WorkingDataTable[3].Rows.Count > 0)
			{
				_SellerCode = WorkingDataTable[3].Rows[0]["Seller code"].ToString().Trim();
				_SellerName = WorkingDataTable[3].Rows[0]["Seller"].ToString().Trim();

				_SupplierCode = WorkingDataTable[3].Rows[0]["Supplier code"].ToString().Trim();
				_SupplierName = WorkingDataTable[3].Rows[0]["Supplier"].ToString().Trim();

				_CostCentreName = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Cost centre"].ToString().Trim());
				_Currency = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Currency"].ToString().Trim());
			}

			return true;
		}

		/// <summary>
		/// Used when the order's view row was not found for an existing ID. It reads the view's
		/// stored declaration and swaps every occurrence of this class's GUID for the record's own
		/// type GUID, so a declaration that selects by this GUID selects the record's type instead.
		/// When that type has no GUID, "OR type IS NULL" is appended. The result, filtered to the
		/// ID, fills the given table.
		/// </summary>
		private void ForceGetProperties(string OperationGUID, int OA_TransactionTypeID, DataTable ViewItemsDatatable, int TransactionsID)
		{
			if (ViewItemsDatatable.Rows.Count == 0 && TransactionsID != 0)
			{
				string SQL_SELECT = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
				string OperationGUID_forAccountingOperations = MyDORVOTRO_Tools.GetValue("[GUID]", "[OA_TransactionTypes]", " [OA_TransactionTypesID] =" + OA_TransactionTypeID, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
				if (OperationGUID_forAccountingOperations.Trim() == "")
				{
					SQL_SELECT = SQL_SELECT + " OR [OA_Transactions].[OA_TransactionTypesID] IS NULL";
				}
				else
				{
					SQL_SELECT = SQL_SELECT.Replace(OperationGUID, OperationGUID_forAccountingOperations);
				}

				MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT * FROM (" + SQL_SELECT + ") AS " + ViewName + " WHERE " + ViewName + ".OA_TransactionsID=" + TransactionsID, ViewItemsDatatable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
			}
		}

		/// <summary>
		/// Starts a blank order in Addnew mode with the next number for the current year.
		/// </summary>
		public bool AddNew(DataBase pActiveDataBase)
		{
			ActiveDatabase = pActiveDataBase;
			return PrepareNewProperties(true);
		}

		/// <summary>
		/// Loads the source order without its links, then turns it into an unsaved copy dated on
		/// the server's current day with a new number for that year, ID 0 and Addnew mode, so the
		/// next Update inserts it. The date goes into the backing field, so the setter's edit-mode
		/// renumbering does not apply, and the number is taken explicitly.
		/// </summary>
		public bool Duplicate(DataBase pActiveDataBase, int pID)
		{
			ActiveDatabase = pActiveDataBase;
			_ID = pID;
			if (!GetProperties(ActionTypeENUM.ActionType_Update, false)) return false;
			_DocumentDate = MyTools.GetServerDateTime(ActiveDatabase).Date;
			DocumentNumber = GetNewNumericDocumentNumber(_DocumentDate);
			_ID = 0;
			UpdateAction = ActionTypeENUM.ActionType_Addnew;
			return true;
		}

		/// <summary>
		/// Resets every header field to defaults: server date (day part only), the owner as
		/// receiver, no parties, no cost centre or currency, zero totals and no due date. _ID is
		/// zeroed only in Addnew mode so GetProperties can still query by it.
		/// </summary>
		void ClearPublicVariables()
		{
			MyOwner.Get(ActiveDatabase);
			if (UpdateAction == ActionTypeENUM.ActionType_Addnew) _ID = 0;
			_DocumentDate = MyTools.GetServerDateTime(ActiveDatabase).Date;
			InitDocumentDate = _DocumentDate;
			Receiver = MyOwner.Name;
			ReceiverAddress = MyOwner.Address;
			_ReceiverAddressesID = 0;

			_SellerID = 0;
			_SellerCode = "";
			_SellerName = "";

			_SupplierID = 0;
			_SupplierCode = "";
			_SupplierName = "";

			SupplierAddress = "";
			_SupplierAddressesID = 0;

			_OA_CostCentreID = 0;
			_CostCentreName = "";

			_OA_CurrenciesID = 0;
			_Currency = "";

			IsRateFixed = false;
			Rate = 0;

			_Amount = 0;
			_VAT = 0;
			_Excise = 0;

			OA_TransactionTypesID = 0;
			DocumentComment = "";
			DocumentNumber = 0;

			InitDocumentNumber = 0;

			// DueDate is given the document date and the flag is then set back to true, because
			// the setter just cleared it.
			DueDate = _DocumentDate;
			IsDueDateNULL = true;

			_OwnerVATType = (int)MyOwner.VATType;
			_DebitorCreditorVATType = 0;
		}

		/// <summary>
		/// Sets up a new order: defaults, a number for the current year, and the same slot layout
		/// as GetProperties. The key filters use 0 to request the slots' columns for a record that
		/// does not exist yet, and slot 3 instead reads parameters row 1 for defaults. The GetByID
		/// argument is not read.
		/// </summary>
		bool PrepareNewProperties(Boolean GetByID)
		{
			UpdateAction = ActionTypeENUM.ActionType_Addnew;

			ClearPublicVariables();

			DocumentNumber = GetNewNumericDocumentNumber(_DocumentDate);

			MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);
			MySaveDataToDatabase[0].TableName = TableName;
			MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
			MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
			MySaveDataToDatabase[0].WHERE_String = "WHERE "+ IDFieldName + " = 0";
			MySaveDataToDatabase[0].ViewForPermission = ViewName;

			MySaveDataToDatabase[1].TableName = "ViewOA_OrdersToSupplyersItems";
			MySaveDataToDatabase[1].ID_FieldName = "OA_ManagerialEntriesID";
			MySaveDataToDatabase[1].WHERE_String = "WHERE OA_ManagerialEntriesID = 0";
			MySaveDataToDatabase[1].TableIsNotForUpdate = true;

			MySaveDataToDatabase[2].TableName = "OA_ManagerialEntries";
			MySaveDataToDatabase[2].ID_FieldName = "OA_ManagerialEntriesID";
			MySaveDataToDatabase[2].WHERE_String = "WHERE OA_ManagerialEntriesID = 0";
			MySaveDataToDatabase[2].ViewForPermission = "ViewOA_ManagerialEntries";

			MySaveDataToDatabase[3].TableName = "ViewOA_ParametersBrief";
			MySaveDataToDatabase[3].ID_FieldName = "OA_ParametersID";
			MySaveDataToDatabase[3].WHERE_String = "WHERE OA_ParametersID = 1";
			MySaveDataToDatabase[3].TableIsNotForUpdate = true;

			if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, 
				ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
			{
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
						Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
				return false;
			}

			DataTable_ = WorkingDataTable[0];
			ItemsView = WorkingDataTable[1];
			ItemsDataTable = WorkingDataTable[2];

			ItemsView.TableNewRow += new DataTableNewRowEventHandler(OnTableNewRow);
			ItemsView.ColumnChanging += new DataColumnChangeEventHandler(OnColumnChanging);
			ItemsView.RowDeleted += new DataRowChangeEventHandler(OnRowDelete);

			// Get View properties table
			if (WorkingDataTable[3].Rows.Count > 0)
			{
				// Defaults from the parameters row: cost centre, register currency with rate 1,
				// and the owner's name and address as receiver.
				_OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[3].Rows[0]["OA_CostCentreID"].ToString());
				_CostCentreName = WorkingDataTable[3].Rows[0]["Cost centre name"].ToString();
				_OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[3].Rows[0]["RegisterCurrenciesID"].ToString()); ;
				_Currency = WorkingDataTable[3].Rows[0]["Register currency"].ToString();
				Rate = 1;

				Receiver = WorkingDataTable[3].Rows[0]["Owner name"].ToString().Trim();
				ReceiverAddress = WorkingDataTable[3].Rows[0]["Owner Address"].ToString().Trim();
			}

			return true;
		}

		/// <summary>
		/// Returns the highest NumericDocumentNumber of this transaction type whose DocumentDate
		/// falls in that calendar year, plus 1. The range runs from 'Y-1-1' up to, but not
		/// including, '(Y+1)-1-1'. If the highest number in that year is 41, the result is 42. It
		/// returns 0 when the transaction type cannot be resolved.
		/// </summary>
		public int GetNewNumericDocumentNumber(DateTime DocumentDate)
		{
			int Year = DocumentDate.Year;

			if (!GetTransactionTypeForOrdersToSupplyers()) return 0;

			string sSQL = "SELECT MAX(NumericDocumentNumber) FROM [OA_Transactions] " +
				"WHERE [OA_TransactionTypesID]=" + OA_TransactionTypesID.ToString() +
				" AND [DocumentDate]>='" + Year.ToString() + "-1-1'" +
				" AND [DocumentDate]<'" + (Year + 1).ToString() + "-1-1'";

			return MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(sSQL,
				ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString()) + 1;
		}

		/// <summary>
		/// Counts orders of this type with the same number in the same calendar year, leaving out
		/// ExcludeOA_TransactionsID unless it is 0. It returns false both when there is no clash
		/// and when the type cannot be resolved.
		/// </summary>
		public bool AlreadyExistsNumericDocumentNumber(int ExcludeOA_TransactionsID, DateTime DocumentDate, int NumericDocumentNumber)
		{
			int Year = DocumentDate.Year;

			if (!GetTransactionTypeForOrdersToSupplyers()) return false;

			string sSQL = "SELECT COUNT(*) AS CNT FROM [OA_Transactions] WHERE [NumericDocumentNumber]=" + NumericDocumentNumber.ToString() +
				" AND [OA_TransactionTypesID]=" + OA_TransactionTypesID.ToString() +
				" AND [DocumentDate]>='" + Year.ToString() + "-1-1'" +
				" AND [DocumentDate]<'" + (Year + 1).ToString() + "-1-1'" +
				(ExcludeOA_TransactionsID != 0 ? "  AND [OA_TransactionsID]<>" + ExcludeOA_TransactionsID.ToString() : "");

			int rCount = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(sSQL,
				ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
			if (rCount > 0) return true;

			return false;
		}

		/// <summary>
		/// Copies the fields into the single header row before saving. Zero IDs become DBNull in
		/// every foreign-key column, TransactionDate always equals DocumentDate, and the
		/// transaction type is resolved again from the GUID. It fails with an error when no header
		/// row was loaded.
		/// </summary>
		bool SetProperties()
		{
			if (DataTable_.Rows.Count == 0)
			{
				ActiveDatabase.ErrorAdd(51146, "", RecordVisualizer(), "", ErrorTypeENUM.ErrorType_Error,
					Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
				return false;
			}

			if (!GetTransactionTypeForOrdersToSupplyers()) return false;

			// Set values to data table
			DataTable_.Rows[0]["IsStartBalance"] = 0;
			// Orders are never start-balance entries, and the transaction date follows the
			// document date.
			DataTable_.Rows[0]["DocumentDate"] = _DocumentDate;
			DataTable_.Rows[0]["TransactionDate"] = _DocumentDate;

			if (_SellerID == 0) DataTable_.Rows[0]["SellerID"] = DBNull.Value;
			else DataTable_.Rows[0]["SellerID"] = _SellerID;

			if (_SupplierID == 0) DataTable_.Rows[0]["SupplierID"] = DBNull.Value;
			else DataTable_.Rows[0]["SupplierID"] = _SupplierID;

			DataTable_.Rows[0]["SupplierAddress"] = SupplierAddress;
			DataTable_.Rows[0]["Receiver"] = Receiver;
			DataTable_.Rows[0]["ReceiverAddress"] = ReceiverAddress;
			DataTable_.Rows[0]["DocumentComment"] = DocumentComment;
			DataTable_.Rows[0]["NumericDocumentNumber"] = DocumentNumber;

			if (_OA_CostCentreID == 0) DataTable_.Rows[0]["OA_CostCentreID"] = DBNull.Value;
			else DataTable_.Rows[0]["OA_CostCentreID"] = _OA_CostCentreID;

			if (_OA_CurrenciesID == 0) DataTable_.Rows[0]["OA_CurrenciesID"] = DBNull.Value;
			else DataTable_.Rows[0]["OA_CurrenciesID"] = _OA_CurrenciesID;

			// For the register currency the stored rate is forced to 1 and unfixed; this runs
			// before the Rate column is written, so the 1 is what is saved.
			if (_OA_CurrenciesID == ActiveDatabase.RegisterCurrenciesID)
			{
				IsRateFixed = false;
				Rate = 1;
			}


			if (_ReceiverAddressesID == 0) DataTable_.Rows[0]["ReceiverAddressID"] = DBNull.Value;
			else DataTable_.Rows[0]["ReceiverAddressID"] = _ReceiverAddressesID;

			if (_SupplierAddressesID == 0) DataTable_.Rows[0]["SupplierAddressID"] = DBNull.Value;
			else DataTable_.Rows[0]["SupplierAddressID"] = _SupplierAddressesID;

			DataTable_.Rows[0]["Rate"] = Rate;
			DataTable_.Rows[0]["IsRateFixed"] = IsRateFixed;
			DataTable_.Rows[0]["Amount"] = _Amount;
			DataTable_.Rows[0]["VAT"] = _VAT;
			DataTable_.Rows[0]["Excise"] = _Excise;
			DataTable_.Rows[0]["OA_TransactionTypesID"] = OA_TransactionTypesID;
			DataTable_.Rows[0]["DebitorCreditorVATType"] = _DebitorCreditorVATType;
			DataTable_.Rows[0]["OwnerVATType"] = _OwnerVATType;

			if(IsDueDateNULL) DataTable_.Rows[0]["DueDate"] = DBNull.Value;
			else DataTable_.Rows[0]["DueDate"] = DueDate;
			

			if (UpdateAction == GalmeBex.ActionTypeENUM.ActionType_Addnew)
			{
				// User and department are stamped only on insert, so editing keeps the original
				// creator.
				DataTable_.Rows[0]["OA_UsersID"] = ActiveDatabase.OA_UsersID;

				DataTable_.Rows[0]["OA_DepartmentsID"] = ActiveDatabase.OA_DepartmentsID;
			}

			// Set Create and LastUpdate date and time
			if (ActiveDatabase.SetTransactionCreateAndLastUpdateDateTime)
			{
				// The compact edition uses the local clock. Otherwise the server's GETDATE() is
				// used, with the local clock as a fallback if that query or its parsing fails.
				if (ActiveDatabase.isDBCompactEdition)
				{
					DataTable_.Rows[0]["LastUpdateDate"] = DateTime.Now;
					// CreateDate will update on Add only
				}
				else
				{
					try
					{
						DataTable_.Rows[0]["LastUpdateDate"] = MyDORVOTRO_Tools.GetDateTimeValue(DateTime.Parse(MyDORVOTRO_Tools.GetValue("SELECT GETDATE() AS DateTime ", ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans)));
					}
					catch
					{
						DataTable_.Rows[0]["LastUpdateDate"] = DateTime.Now;
					}
				}
			}
			else
			{
				// With the timestamp option off, LastUpdateDate is saved as NULL.
				DataTable_.Rows[0]["LastUpdateDate"] = DBNull.Value;
			}


			if (UpdateAction == GalmeBex.ActionTypeENUM.ActionType_Addnew) // Insert SQL string section
			{
				// Set Create and LastUpdate date and time
				if (ActiveDatabase.SetTransactionCreateAndLastUpdateDateTime)
				{
					// On insert, CreateDate copies the LastUpdateDate just set, so both match
					// exactly; on update CreateDate is left unchanged.
					DataTable_.Rows[0]["CreateDate"] = DataTable_.Rows[0]["LastUpdateDate"];
				}
				else
				{
					DataTable_.Rows[0]["CreateDate"] = DBNull.Value;
				}
			}
			return true;
		}

		/// <summary>
		/// Saves the order. Totals are recomputed first so SetProperties writes current sums. Then
		/// permission and CheckProperties validation run before a database transaction is opened,
		/// so a rejected save leaves no transaction open. The header and entries are saved, links
		/// are updated, and everything is committed together.
		/// </summary>
		public bool Update()
		{
			CalculateAmountAndExpenceSums(ref _Amount, ref _VAT, ref _Excise);

			if (!SetProperties()) return false;

			if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_)) return false;

			if (!CheckProperties(UpdateAction)) return false;

			// Start database transaction
			MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

			// ItemsDataTable is rebuilt from ItemsView inside the transaction, just before the
			// one-to-many save writes slot 2.
			Fill_ItemsDataTable("OA_ManagerialEntriesID");
			ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
			// The save routine can change _ID through ref (an insert gets its new key).
			// IsExternalDBTransaction, filled by DB_BeginTransaction, is passed to the rollback
			// and commit calls.
			if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "", MySaveDataToDatabase, WorkingDataTable,
				ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name))
			{
				// Rollback database transaction for the external transaction
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
						Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Accounting");
				return false;
			}

			// Update TransactionLink
			TransactionLinks.ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["" + IDFieldName + ""].ToString());

			// A link failure rolls back the whole order save; no extra error is logged here.
			if (!TransactionLinks.Update())
			{
				// Rollback database transaction for the external transaction
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
				return false;
			}

			// Commit database transaction
			MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

			// The new key is copied back so ID reports the saved record.
			_ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["" + IDFieldName + ""].ToString());
			return true;
		}


		/// <summary>
		/// Deletes the order with the given ID after a license check and a full load in Delete
		/// mode, which also gives RealDelete the rows to remove.
		/// </summary>
		public bool Delete(int pID, DataBase pActiveDataBase)
		{
			_ID = pID;
			ActiveDatabase = pActiveDataBase;

			if (ActiveDatabase.LicenseManagerialAccounting == 0)
			{
				ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
				return false;
			}

			if (!GetProperties(ActionTypeENUM.ActionType_Delete)) return false;

			return RealDelete();
		}

		/// <summary>
		/// Removes the loaded order. After the permission check it deletes the header and entries
		/// through the one-to-many save in Delete mode, then removes every link row that references
		/// this ID on either side, all inside one database transaction.
		/// </summary>
		private bool RealDelete()
		{
			UpdateAction = ActionTypeENUM.ActionType_Delete;

			if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_)) return false;

			// Start database transaction
			MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

			ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
			if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Code", MySaveDataToDatabase, WorkingDataTable,
				ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name))
			{
				// Rollback database transaction for the external transaction
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
						Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RealDelete", "DORVOTRO_Administrate");
				return false;
			}
			// Links are removed after the order rows and before commit; the command's result is
			// not checked.
			MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_TransactionLinks] WHERE [OA_TransactionsIDLink]=" + _ID + " OR [OA_TransactionsID]=" + _ID,
				ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, false, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, 0, "", "", 0);

			// Commit database transaction
			MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
			return true;
		}


		/// <summary>
		/// Returns the live ItemsView itself, so edits a caller makes through it run the change
		/// handlers.
		/// </summary>
		public DataTable GetDataTableItems()
		{
			return ItemsView;
		}

		/// <summary>
		/// Prefix for logged errors: key and number, for example "OA_TransactionsID=15 [42]"
		/// followed by a newline.
		/// </summary>
		string RecordVisualizer()
		{
			return IDFieldName+"="+_ID.ToString()+" ["+DocumentNumber+"]\n";
		}

		/// <summary>
		/// Validation run by Update after permissions: license, the evaluation transaction limit,
		/// and the due date not falling before the document date.
		/// </summary>
		bool CheckProperties(ActionTypeENUM UpdateAction)
		{

			if (ActiveDatabase.LicenseManagerialAccounting == 0)
			{
				ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
				return false;
			}

			// Check license for 200 accounting entries only
			if (ActiveDatabase.EvaluationCopy && UpdateAction != ActionTypeENUM.ActionType_Delete)
			{
				// The count covers all non-start-balance transactions of every type. With exactly
				// 200, adding a new one is refused (>= 200) while editing is still allowed (>
				// 200).
				string DocumentCnt_string = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_Transactions WHERE IsStartBalance=0", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

				if ((UpdateAction == ActionTypeENUM.ActionType_Addnew && MyDORVOTRO_Tools.GetIntValue(DocumentCnt_string) >= 200) ||
				(UpdateAction == ActionTypeENUM.ActionType_Update && MyDORVOTRO_Tools.GetIntValue(DocumentCnt_string) > 200))
				{
					ActiveDatabase.ErrorAdd(51205, "", "<T>"+"You have reached the maximum number of transactions allowed."+"</T> (200)", "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
					return false;
				}
			}

			if (!IsDueDateNULL)
			{
				DateTime date = DueDate;
				// Only day parts are compared, so a due date on the document day passes.
				if (date.Date < DocumentDate.Date)
				{
					ActiveDatabase.ErrorAdd(51234, "", "<T>Due date</T> [" + DueDate.ToString("dd.MM.yyyy") + "] < <T>Document date</T> [" + DocumentDate.ToString("dd.MM.yyyy"), "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Totals are computed only when a handler is subscribed.
		/// </summary>
		private void RiseTotalsEvent()
		{
			if (TotalsChangedEvent != null)
			{
				CalculateAmountAndExpenceSums(ref _Amount, ref _VAT, ref _Excise);
				TotalsChangedEvent(_Amount, _VAT, _Excise);
			}
		}

		/// <summary>
		/// Sums Amount, VAT and Excise over the rows of ItemsView. Rows in Deleted state are
		/// skipped, since their current values cannot be read. Called with the backing fields, it
		/// also refreshes the cache the getters return.
		/// </summary>
		public void CalculateAmountAndExpenceSums(ref double Amount, ref double _VAT, ref double _Excise)
		{
			Amount = 0;
			_VAT = 0;
			_Excise = 0;

			foreach (DataRow DR in ItemsView.Rows)
			{
				if (DR.RowState != DataRowState.Deleted)
				{
					Amount = Amount + MyDORVOTRO_Tools.GetDoubleValue(DR["Amount"].ToString().Trim());
					_VAT = _VAT + MyDORVOTRO_Tools.GetDoubleValue(DR["VAT"].ToString().Trim());
					_Excise = _Excise + MyDORVOTRO_Tools.GetDoubleValue(DR["Excise"].ToString().Trim());
				}
			}
		}

		/// <summary>
		/// After a grid row is deleted, totals are sent out and the remaining lines are renumbered.
		/// </summary>
		void OnRowDelete(Object sender, DataRowChangeEventArgs args)
		{
			RiseTotalsEvent();
			ReasignSequenceNumberSequenceNumber();
		}

		private void ReasignSequenceNumberSequenceNumber()
		{
			int SequenceNumber = 0;
			for (int i = 0; i < ItemsView.Rows.Count; i++)
			{
				if (ItemsView.Rows[i].RowState == DataRowState.Deleted) continue;
				SequenceNumber++;
				ItemsView.Rows[i]["SequenceNumber"] = SequenceNumber;
			}
			ItemsView.AcceptChanges();
		}

		void OnTableNewRow(Object sender, DataTableNewRowEventArgs args)
		{
			ResetingFlag = true;

			// Generate and set SequenceNumber in accounting
			int NewSequenceNumber = ItemsView.Rows.Count + 1;
			// The new row is not yet in Rows, so it gets the current row count plus 1;
			// ResetingFlag keeps OnColumnChanging out of this assignment.
			args.Row["SequenceNumber"] = NewSequenceNumber;

			ResetingFlag = false;
		}

		Int32 GenerateVATRate(Int32 OwnerVATType, Int32 ItemVATType, Int32 DebitorCreditorVATType)
		{
			//Return 0 if any of types is not 0, else return VATRate
			if (OwnerVATType == 0 && ItemVATType == 0 && DebitorCreditorVATType == 0)
			{
				// For example, owner 0, item 0 and counterparty 0 give 18; a counterparty type of
				// 1 with the others 0 gives 0.
				return VATRate;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Re-entry guard. The handler writes other columns of the same row, which raise
		/// ColumnChanging again; while the flag is true those nested events return at once. Each
		/// handled change sets it back to false at the end.
		/// </summary>
		Boolean ResetingFlag = false;
		/// <summary>
		/// Runs before a proposed cell value is stored and recalculates dependent columns of that
		/// row. Lookup columns (item ID, code, unit) cancel a failed change by setting
		/// ProposedValue back to the cell's current value. Numeric columns store the converted
		/// value themselves first, so the formulas read it.
		/// </summary>
		void OnColumnChanging(Object sender, DataColumnChangeEventArgs args)
		{
			double PrevRate=1;
			double NewRate=1;
			if (ResetingFlag == true) return;

			try
			{
				switch (args.Column.ColumnName)
				{
					case "OA_ItemsID":
						// On a failed item lookup the proposed ID is replaced by the current cell
						// value, so the cell keeps the value it had, while SetOA_ItemsID has
						// already cleared the code and name.
						if (!SetOA_ItemsID(args.ProposedValue.ToString(), args.Row))
						{
							args.ProposedValue = args.Row[args.Column.ColumnName];
							ResetingFlag = true;
						}
						ResetingFlag = true;

						// With quantity 0, the previous Amount and Excise are kept; only the VAT
						// rate and VAT are recalculated.
						if ((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString())) != 0)
						{
							args.Row["Excise"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString())), 2);
							args.Row["Amount"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString())), 2);
						}

						args.Row["VAT"] = 0;
						args.Row["VATRate"] = GenerateVATRate(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType);

						if ((MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())) != 0)
						{
							// VAT is taken out of a VAT-inclusive amount as Amount / (1 +
							// 100/VATRate). For example, Amount 118 at 18%: 100/18 ≈ 5.5556, the
							// divisor is ≈ 6.5556, and the VAT is 18.00.
							args.Row["VAT"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / (1 + (100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())))), 2);
						}
						RiseTotalsEvent();
						break;

					case "Code":
						// When the text is found by GetIDAndWeightByCode, SetItem fills the row
						// and quantity but returns false, so the proposed text is replaced by the
						// Code the row now holds, which is the item's own code.
						if (!SetItem(args.ProposedValue.ToString(), args.Row))
						{
							args.ProposedValue = args.Row[args.Column.ColumnName];
							ResetingFlag = true;
						}
						ResetingFlag = true;
						if ((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString())) != 0)
						{
							args.Row["Excise"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString())), 2);
							args.Row["Amount"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString())), 2);
						}
						
						args.Row["VAT"] = 0;
						args.Row["VATRate"] = GenerateVATRate(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType);

						if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString()) != 0)
						{
							args.Row["VAT"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / (1 + ((double)100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())))), 2);
						}
						RiseTotalsEvent();
						break;

					case "Unit":
						// PrevRate and NewRate are filled by the unit setters; a rejected unit
						// puts the previous cell value back.
						if (!SetUnit(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
						{
							args.ProposedValue = args.Row[args.Column.ColumnName];
							ResetingFlag = true;
						}
						ResetingFlag = true;
						RiseTotalsEvent();
						break;

					case "OA_StockUnitsID":
						if (!SetOA_StockUnitsID(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
						{
							args.ProposedValue = args.Row[args.Column.ColumnName];
							ResetingFlag = true;
						}
						ResetingFlag = true;
						RiseTotalsEvent();
						break;

					case "Quantity":
						ResetingFlag = true;
						// The proposed quantity is written at once while the flag blocks re-entry,
						// so the formulas below use it. For example, quantity 3 at price 12.5
						// gives Amount 37.50, and an ExciseRate of 0.4 gives Excise 1.20.
						args.Row["Quantity"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString());
						if ((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString())) != 0)
						{
							args.Row["Amount"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString())), 2);
						}
						else
						{
							// A zero quantity on an item-type-2 line takes the price as the
							// amount; for other types with quantity 0, the amount is left as it
							// was.
							if (MyDORVOTRO_Tools.GetIntValue(args.Row["Item type"].ToString()) == 2)
							{
								args.Row["Amount"] = MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString());
							}
						}
						args.Row["Excise"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString())), 2);
						args.Row["VAT"] = 0;
						if ((MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())) != 0)
						{
							args.Row["VAT"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / (1 + ((double)100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())))), 2);
						}
						RiseTotalsEvent();
						break;

					case "Price":
						ResetingFlag = true;
						args.Row["Price"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString());
						if ((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString())) != 0)
						{
							args.Row["Amount"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString())), 2);
						}
						else
						{
							// With quantity 0, a nonzero price becomes the amount, and lines other
							// than item type 2 get quantity 1 so price × quantity still equals the
							// amount.
							if (MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString()) != 0)
							{
								args.Row["Amount"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString());
								if (MyDORVOTRO_Tools.GetIntValue(args.Row["Item type"].ToString()) != 2)
								{
									args.Row["Quantity"] = 1;
								}
							}
						}
						args.Row["VAT"] = 0;
						if ((MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())) != 0)
						{
							args.Row["VAT"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / (1 + ((double)100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())))), 2);
						}
						RiseTotalsEvent();
						break;

					case "Amount":
						ResetingFlag = true;
						// Editing the total works backwards: the amount is rounded to 2 decimals
						// and the price becomes Amount/Quantity without rounding (100 over
						// quantity 3 gives 33.333…). It stays 0 when the quantity is 0.
						args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString()), 2);
						args.Row["Price"] = 0;
						if ((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString())) != 0)
						{
							args.Row["Price"] = MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString());
						}
						args.Row["VAT"] = 0;
						if ((MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())) != 0)
						{
							args.Row["VAT"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / (1 + ((double)100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())))), 2);
						}
						RiseTotalsEvent();
						break;

					case "ExciseRate":
						ResetingFlag = true;
						// Excise follows the rate only when there is a quantity; with quantity 0
						// the previous Excise remains.
						args.Row["ExciseRate"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString());
						if ((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString())) != 0)
						{
							args.Row["Excise"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString())), 2);
						}
						RiseTotalsEvent();
						break;

					case "Excise":
						ResetingFlag = true;
						// Editing excise directly derives ExciseRate as Excise/Quantity (0 when
						// the quantity is 0). This case resets the flag itself and raises no
						// totals event.
						args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString()), 2);
						args.Row["ExciseRate"] = 0;
						if ((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString())) != 0)
						{
							args.Row["ExciseRate"] = MyDORVOTRO_Tools.GetDoubleValue(args.Row["Excise"].ToString()) / MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString());
						}
						ResetingFlag = false;
						break;

					case "VATRate":
						ResetingFlag = true;
						args.Row["VATRate"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString());
						args.Row["VAT"] = 0;
						if ((MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())) != 0)
						{
							args.Row["VAT"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / (1 + ((double)100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())))), 2);
						}
						RiseTotalsEvent();
						break;

					case "VAT":
						ResetingFlag = true;
						// A typed VAT amount is only rounded and is not checked against the rate.
						args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString()), 2);
						RiseTotalsEvent();
						break;


					// Clearing the supplier's code clears its name and unit. A new code on a line
					// without a stock item pulls the most recent earlier entry with that code from
					// the same supplier and copies its item, units, price, rates, types and
					// account. All copies happen under the flag, so none of these columns
					// recalculates anything.
					case "Supplier item code":
						if (args.ProposedValue.ToString() != args.Row["Supplier item code"].ToString())
						{
							if (args.ProposedValue.ToString().Trim() == "")
							{
								args.Row["Supplier item name"] = "";
								args.Row["Supplier item unit"] = "";
							}
							else
							{
								if (MyDORVOTRO_Tools.GetIntValue(args.Row["OA_ItemsID"].ToString()) == 0)
								{
									ResetingFlag = true;
									DataTable SupplyerItemsInfoDT = GetDataTableBySupplierIDAndItemCode(this.SupplierID, args.ProposedValue.ToString(), ActiveDatabase);
									if (SupplyerItemsInfoDT.Rows.Count > 0)
									{
										args.Row["OA_ItemsID"] = SupplyerItemsInfoDT.Rows[0]["OA_ItemsID"];
										args.Row["OA_StockUnitsID"] = SupplyerItemsInfoDT.Rows[0]["OA_StockUnitsID"];

										args.Row["Supplier item name"] = SupplyerItemsInfoDT.Rows[0]["Seller item"];
										args.Row["Supplier item unit"] = SupplyerItemsInfoDT.Rows[0]["Seller unit"];
										args.Row["Supplier item VAT type"] = SupplyerItemsInfoDT.Rows[0]["SupplierItemVATType"];

										args.Row["Code"] = SupplyerItemsInfoDT.Rows[0]["Item code"];
										args.Row["Item"] = SupplyerItemsInfoDT.Rows[0]["Item name"];
										args.Row["Unit"] = SupplyerItemsInfoDT.Rows[0]["Stock unit"];
										args.Row["Price"] = SupplyerItemsInfoDT.Rows[0]["Price"];
										args.Row["VATRate"] = SupplyerItemsInfoDT.Rows[0]["VATRate"];
										args.Row["ExciseRate"] = SupplyerItemsInfoDT.Rows[0]["ExciseRate"];

										args.Row["Item type"] = SupplyerItemsInfoDT.Rows[0]["Item type"];
										args.Row["Item VAT type"] = SupplyerItemsInfoDT.Rows[0]["VAT type"];

										args.Row["OA_AccountsID"] = SupplyerItemsInfoDT.Rows[0]["OA_AccountsID"];
										args.Row["Register parent account"] = SupplyerItemsInfoDT.Rows[0]["Account"];
									}
								}
							}
						}
						break;

					case "Register parent account":
						ResetingFlag = true;
						// Resolves the typed account text to OA_AccountsID; when no account
						// matches, the ID becomes 0 and the text is blanked.
						args.Row["OA_AccountsID"]=MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [Account] = N'" + MyDORVOTRO_Tools.CorrectForTSQLLike(args.ProposedValue.ToString()) + "'", 
							ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
						if (MyDORVOTRO_Tools.GetIntValue(args.Row["OA_AccountsID"].ToString()) == 0)
						{
							args.Row["Register parent account"]="";
						}
						else
						{
							args.Row["Register parent account"] = args.ProposedValue.ToString();
						}
						break;

					case "OA_AccountsID":
						ResetingFlag = true;
						// The reverse lookup: the account text is filled from the proposed ID.
						args.Row["Register parent account"]=MyDORVOTRO_Tools.GetValue("SELECT [Account] FROM [OA_Accounts] WHERE [OA_AccountsID] = " + MyDORVOTRO_Tools.GetIntValue(args.ProposedValue.ToString()).ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
						args.Row["OA_AccountsID"]=MyDORVOTRO_Tools.GetIntValue(args.ProposedValue.ToString());
						break;

					case "Item type":
						// The item type can be set by hand only on lines without a stock item;
						// lines with an item are not changed here.
						if (MyDORVOTRO_Tools.GetIntValue(args.Row["OA_ItemsID"].ToString()) == 0)
						{
							ResetingFlag = true;
							args.Row["Item type"] = args.ProposedValue;
							RiseTotalsEvent();
						}
						break;

					case "Supplier item VAT type":
						ResetingFlag = true;
						args.Row["Supplier item VAT type"] = args.ProposedValue;
						// The flag is dropped before VATRate is written, so that write goes
						// through the VATRate case, which recomputes VAT and raises the totals
						// event. Lines without an item use the supplier item's VAT type, and lines
						// with one use the item's.
						ResetingFlag = false;
						if (MyDORVOTRO_Tools.GetIntValue(args.Row["OA_ItemsID"].ToString()) == 0)
						{
							args.Row["VATRate"] = GenerateVATRate(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Supplier item VAT type"].ToString()), _DebitorCreditorVATType);
						}
						else
						{
							args.Row["VATRate"] = GenerateVATRate(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType);
						}
						RiseTotalsEvent();
						break;
				}
			}
			catch { }

			// Exceptions from lookups, parsing or row writes are caught and dropped, and the flag
			// is cleared whether or not the case finished.
			ResetingFlag = false;
		}

		/// <summary>
		/// Fills the row from the item with the given ID. "0" or an empty string clears all item
		/// columns and counts as success. An unknown ID clears the ID, code and name and returns
		/// false. A value that is not numeric makes int.Parse throw, which the caller's catch
		/// absorbs. ResetingFlag is left true.
		/// </summary>
		private bool SetOA_ItemsID(string NewValue, DataRow CurrentRow)
		{
			ResetingFlag = true;

			// Clear all picked values and set empty values to this row
			if (NewValue == "0" || NewValue == "")
			{
				CurrentRow["OA_ItemsID"] = 0;
				CurrentRow["Code"] = "";
				CurrentRow["Item"] = "";
				CurrentRow["OA_StockUnitsID"] = 0;
				CurrentRow["Unit"] = "";
				// No item - No VAT type for item
				CurrentRow["Item VAT type"] = 0;

				// Set Item Units
				CurrentRow["Has a double registration unit"] = DBNull.Value;
				CurrentRow["Register unit"] = "";
				CurrentRow["OA_StockUnitsIDRegisterUnit"] = DBNull.Value;
				CurrentRow["Quantity in register unit"] = DBNull.Value;

				return true;
			}

			Item MyItem = new Item();

			if (MyItem.GetByID((int.Parse(NewValue)), ActiveDatabase))
			{
				// Fill current row
				CurrentRow["OA_ItemsID"] = MyItem.ID;
				CurrentRow["Code"] = MyItem.Code;
				CurrentRow["Item"] = MyItem.Name;
				CurrentRow["OA_StockUnitsID"] = MyItem.OA_StockUnitsID;
				CurrentRow["Unit"] = MyItem.Unit;

				// Add Item Accounting data
				CurrentRow["OA_AccountsID"] = MyItem.OA_AccountsID;
				CurrentRow["Item type"] = MyItem.ItemType;
				CurrentRow["Register parent account"] = MyItem.RegisterParentAccount;
				CurrentRow["Item VAT type"] = MyItem.VATType;

				// Set Item Units
				if (MyItem.HasDoubleRegisterUnit == true)
				{
					// Items with a double registration unit show and store their sale unit on the
					// line, while the register unit and its ID go into separate columns for
					// QuantityInRegisterUnit.
					CurrentRow["Unit"] = MyItem.SaleUnit;
					CurrentRow["OA_StockUnitsID"] = MyItem.OA_StockUnitsID_SaleUnit;
					CurrentRow["Has a double registration unit"] = MyItem.HasDoubleRegisterUnit;
					CurrentRow["Register unit"] = MyItem.Unit;
					CurrentRow["OA_StockUnitsIDRegisterUnit"] = MyItem.OA_StockUnitsID;
				}
				else
				{
					CurrentRow["Has a double registration unit"] = DBNull.Value;
					CurrentRow["Register unit"] = "";
					CurrentRow["OA_StockUnitsIDRegisterUnit"] = DBNull.Value;
					CurrentRow["Quantity in register unit"] = DBNull.Value;
				}
			}
			else
			{
				CurrentRow["OA_ItemsID"] = 0;
				CurrentRow["Code"] = "";
				CurrentRow["Item"] = "";

				return false;
			}
            return true;
		}

		/// <summary>
		/// Resolves typed code text to an item. It first tries GetIDAndWeightByCode, whose hit also
		/// yields a quantity, then a plain lookup on OA_Items.Code. An empty string returns true
		/// without an error.
		/// </summary>
		private bool SetItem(string NewValue, DataRow CurrentRow)
		{
			ResetingFlag = true;
			if (NewValue == "") return true;				// Silent exit from function - Error messages are not desired

			string Codes_OA_ItemsID = "";
			double Codes_Weight = 0.0;
			Item MyItem = new Item();

			Codes_OA_ItemsID = MyItem.GetIDAndWeightByCode(NewValue, ref Codes_Weight, ActiveDatabase);
			if (Codes_OA_ItemsID != "" && SetOA_ItemsID(Codes_OA_ItemsID.ToString(), CurrentRow))
			{
				ResetingFlag = false;
				// The flag is lowered so this quantity write runs the Quantity case and recomputes
				// amount, excise and VAT; it is raised again before returning false, which makes
				// the caller keep the Code now in the row.
				CurrentRow["Quantity"] = Codes_Weight;

				ResetingFlag = true;
				return false;
			}

			Codes_OA_ItemsID = MyDORVOTRO_Tools.GetValue("OA_ItemsID", "OA_Items", "Code =N'" + NewValue.Replace("'", "''") + "'",ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
			if (Codes_OA_ItemsID == "")
			{
				// The error names the code and, through TransactionsID_AndEntryIndexMessage, the
				// order ID, entry ID and line number.
				ActiveDatabase.ErrorAdd(51111, "", "[" + NewValue + "] <T>Record is not in table or user have no permissions to read this record.</T>" +  TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error,
					Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetItem", "DORVOTRO_Accounting");
				return false;
			}
			return SetOA_ItemsID(Codes_OA_ItemsID, CurrentRow);
		}

		/// <summary>
		/// Plain code-to-item lookup without the weight step. An empty string returns true
		/// silently, and an unknown code logs an error and returns false.
		/// </summary>
		private bool SetCode(string NewValue, DataRow CurrentRow)
		{
			ResetingFlag = true;
			if (NewValue == "") return true;				// Silent exit from function - Error messages are not desired

			string Codes_OA_ItemsID = "";

			Codes_OA_ItemsID = MyDORVOTRO_Tools.GetValue("OA_ItemsID", "OA_Items", "Code =N'" + NewValue.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
			if (Codes_OA_ItemsID == "")
			{
				ActiveDatabase.ErrorAdd(51111, "", "[" + NewValue + "] <T>Record is not in table or user have no permissions to read this record.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error,
					Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetCode", "DORVOTRO_Accounting");
				return false;
			}
			return SetOA_ItemsID(Codes_OA_ItemsID, CurrentRow);
		}

		/// <summary>
		/// Resolves unit text to an OA_StockUnits ID and applies it through RealSetStockUnit. It
		/// returns true without changes when the text is empty or the line has no item. If
		/// RealSetStockUnit rejects the unit, the previous unit ID is restored.
		/// </summary>
		private bool SetUnit(string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
		{
			PrevRate = 1;
			NewRate = 1;
			ResetingFlag = true;

			int OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString());
			if(NewValue == "") return true;				// Silent exit from function - Error messages are not desired
			if(OA_ItemsID == 0) return true;			// Silent exit from function - Error messages are not desired

			string Units_OA_StockUnitsID = "";

			Units_OA_StockUnitsID = MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits", "Unit =N'" + NewValue.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
			if (Units_OA_StockUnitsID == "")
			{
				ActiveDatabase.ErrorAdd(51159, "", "[" + NewValue + "] <T>Record is not in table or user have no permissions to read this record.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error,
					Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting");
				return false;
			}

			int OldUnits_OA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_StockUnitsID"].ToString());

			CurrentRow["OA_StockUnitsID"] = Units_OA_StockUnitsID;
			if (RealSetStockUnit(OA_ItemsID, Units_OA_StockUnitsID, CurrentRow, ref PrevRate, ref NewRate))
			{
				return true;
			}
			else
			{
				CurrentRow["OA_StockUnitsID"] = OldUnits_OA_StockUnitsID;
				return false;
			}
		}

		/// <summary>
		/// Applies a unit ID. The Unit text is looked up first and the ID is then checked by
		/// RealSetStockUnit; the text is left as looked up when the check fails.
		/// </summary>
		private bool SetOA_StockUnitsID(string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
		{
			PrevRate = 1;
			NewRate = 1;
			ResetingFlag = true;
			
			int OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString());
			if (OA_ItemsID == 0) return true; //Silent exit from function - Error messages are not desired
			if (NewValue == "") return true;					  //Silent exit from function - Error messages are not desired

			string Unit_Value = "";

			Unit_Value = MyDORVOTRO_Tools.GetValue("Unit", "OA_StockUnits", "OA_StockUnitsID =" + MyDORVOTRO_Tools.GetIntValue(NewValue).ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
			CurrentRow["Unit"] = Unit_Value;

			return RealSetStockUnit(OA_ItemsID, NewValue, CurrentRow, ref PrevRate, ref NewRate);
		}

		/// <summary>
		/// Accepts a unit for the item. Items with a double registration unit always get their sale
		/// unit put back, and false is returned. Otherwise PrevRate and NewRate are taken from the
		/// item's unit table "Measure" for units other than the base unit (they stay 1 for the base
		/// unit), and the Unit text is refreshed from the ID.
		/// </summary>
		bool RealSetStockUnit(int OA_ItemsID, string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
		{
			Item MyItem = new Item();

			if (!MyItem.GetByID(OA_ItemsID, ActiveDatabase))return false;

			if (MyItem.HasDoubleRegisterUnit == true)	
			{
				CurrentRow["Unit"] = MyItem.SaleUnit;	
				CurrentRow["OA_StockUnitsID"] = MyItem.OA_StockUnitsID_SaleUnit;
				return false;
			}

			int NewOA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(NewValue);
			int OldOA_StockUnitsID = MyItem.OA_StockUnitsID;

			if (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_StockUnitsID"].ToString()) != MyItem.OA_StockUnitsID)
			{
				DataRow[] DataTemp = MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + CurrentRow["OA_StockUnitsID"].ToString() + "'");
				if (DataTemp.Length != 0)
				{
					PrevRate = MyDORVOTRO_Tools.GetDoubleValue(DataTemp[0]["Measure"].ToString());
				}
			}

			if (MyDORVOTRO_Tools.GetIntValue(NewValue) != MyItem.OA_StockUnitsID)
			{
				DataRow[] DataTemp = MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + NewValue + "'");
				if (DataTemp.Length != 0)
				{
					NewRate = MyDORVOTRO_Tools.GetDoubleValue(DataTemp[0]["Measure"].ToString());
				}
			}

			CurrentRow["Unit"] = MyDORVOTRO_Tools.GetValue("[Unit]", "[OA_StockUnits]", "OA_StockUnitsID = " + NewOA_StockUnitsID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
			return true;
		}

		/// <summary>
		/// Builds the location suffix for error messages, for example a newline, then
		/// "OA_TransactionsID [15]  OA_ManagerialEntriesID [7] &lt;T&gt;Entry number&lt;/T&gt;
		/// [3]". Parts whose ID is 0 are left out, and the entry number is the row's 1-based
		/// position in its table.
		/// </summary>
		private string TransactionsID_AndEntryIndexMessage(DataRow CurrentRow = null, string PrefixString ="")
		{
			if (CurrentRow != null)
			{
				int RowIndex = CurrentRow.Table.Rows.IndexOf(CurrentRow)+1;
				return (PrefixString == "" ? "\n" : PrefixString + "\n") + MyDORVOTRO_Tools.GetStringValue(_ID == 0 ? "" : ("OA_TransactionsID [" + _ID.ToString() + "] ")) + " " + (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ManagerialEntriesID"].ToString()) == 0 ? "" : ("OA_ManagerialEntriesID [" + (CurrentRow["OA_ManagerialEntriesID"]).ToString() + "]")) + " <T>Entry number</T> [" + RowIndex.ToString() + "]";
			}
			else
			{
				return (PrefixString == "" ? "\n" : PrefixString + "\n") + MyDORVOTRO_Tools.GetStringValue(_ID == 0 ? "" : ("OA_TransactionsID [" + _ID.ToString() + "] "));
			}
		}

		public int ID
		{
			get { return _ID; }
		}

		/// <summary>
		/// Makes ItemsDataTable match ItemsView before a save. The first pass deletes entries whose
		/// key is 0 or missing from the view. The second pass updates the entry with the same key,
		/// or appends a new row, with values from each view row.
		/// </summary>
		public void Fill_ItemsDataTable(string RelTableIdFieldName)
		{
			DataRow NewRow;
			Int32 i;

											//Delete rows in ItemsDataTable which are not in ItemsView
			for (i = 0; i < ItemsDataTable.Rows.Count; i++)
			{
				// Entries with key 0 are deleted in the first pass, so unsaved lines are always
				// added again from the view.
				if (MyDORVOTRO_Tools.GetIntValue(ItemsDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
				{
					ItemsDataTable.Rows[i].Delete();
				}
				else
				{
					// FindInTable
					if (MyDORVOTRO_Tools.FindInDataTable(ItemsView, RelTableIdFieldName, ItemsDataTable.Rows[i][RelTableIdFieldName].ToString()) == -1)
					{
						ItemsDataTable.Rows[i].Delete();
					}
				}
			}

		   Boolean IsNewRow=false;
		   Int32 Index;

								//============= Update and insert in ItemsDataTable ============
			for (Int32 j = 0; j < ItemsView.Rows.Count; j++)
			{
				// Only positive keys are searched, so a view row with key 0 always becomes a new
				// entry row.
				IsNewRow = false;
				Index = -1;
				if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[j][RelTableIdFieldName].ToString())>0 )
				{
					Index=MyDORVOTRO_Tools.FindInDataTable(ItemsDataTable, RelTableIdFieldName, ItemsView.Rows[j][RelTableIdFieldName].ToString());
				}

				if (Index == -1)
				{
					IsNewRow = true;
				  }

					   if (IsNewRow) NewRow = ItemsDataTable.NewRow();
				  else NewRow = ItemsDataTable.Rows[Index];

				// Zero foreign keys are stored as DBNull, like in the header.
				if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[j]["OA_TransactionsID"].ToString())==0)
				{
					NewRow["OA_TransactionsID"] = DBNull.Value;
				}
				else {NewRow["OA_TransactionsID"] = ItemsView.Rows[j]["OA_TransactionsID"];}



				if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[j]["OA_ItemsID"].ToString()) == 0)
				{
					NewRow["OA_ItemsID"] = DBNull.Value;
				}
				else { NewRow["OA_ItemsID"] = ItemsView.Rows[j]["OA_ItemsID"]; }





				if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[j]["OA_StockUnitsID"].ToString()) == 0)
				{
					NewRow["OA_StockUnitsID"] = DBNull.Value;
				}
				else { NewRow["OA_StockUnitsID"] = ItemsView.Rows[j]["OA_StockUnitsID"]; }



				NewRow["Amount"] = ItemsView.Rows[j]["Amount"];
				NewRow["Price"] = ItemsView.Rows[j]["Price"];
				NewRow["Excise"] = ItemsView.Rows[j]["Excise"];
				NewRow["ExciseRate"] = ItemsView.Rows[j]["ExciseRate"];
				NewRow["Quantity"] = ItemsView.Rows[j]["Quantity"];
				NewRow["VAT"] = ItemsView.Rows[j]["VAT"];
				NewRow["VATRate"] = ItemsView.Rows[j]["VATRate"];
				NewRow["SequenceNumber"] = ItemsView.Rows[j]["SequenceNumber"];




				// The view's supplier columns map onto the entry's ItemCode, Item and Unit, and
				// empty strings are saved as NULL.
				if (ItemsView.Rows[j]["Supplier item code"].ToString() == "")
				{
					NewRow["ItemCode"] = DBNull.Value;
				}
				else { NewRow["ItemCode"] = ItemsView.Rows[j]["Supplier item code"]; }



				if (ItemsView.Rows[j]["Supplier item name"].ToString() == "")
				{
					NewRow["Item"] = DBNull.Value;
				}
				else { NewRow["Item"] = ItemsView.Rows[j]["Supplier item name"]; }



				if (ItemsView.Rows[j]["Supplier item unit"].ToString() == "")
				{
					NewRow["Unit"] = DBNull.Value;
				}
				else { NewRow["Unit"] = ItemsView.Rows[j]["Supplier item unit"]; }




				if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[j]["OA_AccountsID"].ToString()) == 0)
				{
					NewRow["OA_AccountsID"] = DBNull.Value;
				}
				else { NewRow["OA_AccountsID"] = ItemsView.Rows[j]["OA_AccountsID"]; }


				NewRow["ItemType"] = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[j]["Item type"].ToString());
				NewRow["ItemVATType"] = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[j]["Item VAT type"].ToString());
				NewRow["SupplierItemVATType"] = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[j]["Supplier item VAT type"].ToString());

				// QuantityInRegisterUnit is kept only for lines flagged with a double registration
				// unit.
				if (MyDORVOTRO_Tools.GetBooleanValue((ItemsView.Rows[j]["Has a double registration unit"]).ToString()))
				{
					NewRow["QuantityInRegisterUnit"] = MyDORVOTRO_Tools.GetDoubleValue((ItemsView.Rows[j]["Quantity in register unit"]).ToString());
				}
				else
				{
					NewRow["QuantityInRegisterUnit"] = DBNull.Value;
				}

				if (IsNewRow) ItemsDataTable.Rows.Add(NewRow);
			}
		}

		/// <summary>
		/// Holds the result of the last supplier-code lookup; each call replaces it with a new
		/// table.
		/// </summary>
		public DataTable SellerItemDT = new DataTable();
		/// <summary>
		/// Returns the most recent entry (latest TransactionDate, then highest transaction ID) from
		/// another transaction of the given supplier with this supplier item code and a real stock
		/// item. The joins add the item's code, name, type and VAT type, the stock unit text and
		/// the account. The current order is left out through ID.
		/// </summary>
		public DataTable GetDataTableBySupplierIDAndItemCode(int SupplierID, string SupplierItemCode, DataBase pActiveDatabase)
		{

			SellerItemDT = new DataTable();
			MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT TOP(1) "

									+ "[OA_ManagerialEntries].[OA_ItemsID]"
									+ ",[OA_ManagerialEntries].[OA_StockUnitsID]"
									+ ",[OA_ManagerialEntries].[Item] AS [Seller item]"
									+ ",[OA_ManagerialEntries].[Unit] AS [Seller unit]"
									+ ",[OA_ManagerialEntries].[Amount]"
									+ ",[OA_ManagerialEntries].[Price]"
									+ ",[OA_ManagerialEntries].[Excise]"
									+ ",[OA_ManagerialEntries].[ExciseRate]"
									+ ",[OA_ManagerialEntries].[Quantity]"
									+ ",[OA_ManagerialEntries].[VAT]"
									+ ",[OA_ManagerialEntries].[VATRate]"
									+ ",[OA_ManagerialEntries].[FreeSupply] AS [Free supply]"
									+ ",[OA_ManagerialEntries].[SupplierItemVATType]"
									+ ",[OA_Items].[Code] AS [Item code]"
									+ ",[OA_Items].[Name] AS [Item name]"
									+ ",[OA_Items].[ItemType] AS [Item type]"
									+ ",[OA_Items].[VATType] AS [VAT type]"
									+ ",[OA_StockUnits].[Unit] AS [Stock unit]"
									+ ",[OA_Accounts].[OA_AccountsID]"
									+ ",[OA_Accounts].[Account]"

									+ "FROM [OA_Transactions] RIGHT JOIN ([OA_Accounts] RIGHT JOIN ([OA_Items] RIGHT JOIN ([OA_StockUnits] RIGHT JOIN [OA_ManagerialEntries] ON [OA_StockUnits].[OA_StockUnitsID]=[OA_ManagerialEntries].[OA_StockUnitsID])"
										+ "ON [OA_Items].[OA_ItemsID]=[OA_ManagerialEntries].[OA_ItemsID])"
									+ "ON [OA_Accounts].[OA_AccountsID]=[OA_Items].[OA_AccountsID])"
									+ "ON [OA_Transactions].[OA_TransactionsID]=[OA_ManagerialEntries].[OA_TransactionsID]"

									+ "WHERE [OA_ManagerialEntries].[OA_ItemsID]>0 "
										+ "AND [OA_ManagerialEntries].[OA_ItemsID] IS NOT NULL "
										+ "AND [OA_ManagerialEntries].[OA_TransactionsID]<> " + ID.ToString() + " "
										+ "AND [OA_ManagerialEntries].[ItemCode]=N'" + SupplierItemCode.Replace("'", "''") + "' "
										+ "AND [OA_Transactions].[SupplierID]=" + SupplierID.ToString() + " "

									+ "ORDER BY [OA_Transactions].[TransactionDate] DESC,[OA_Transactions].[OA_TransactionsID] DESC", SellerItemDT,
									pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
			return SellerItemDT;
		}
		/// <summary>
		/// Filled by DB_BeginTransaction in Update and RealDelete and passed back to their rollback
		/// and commit calls.
		/// </summary>
		bool IsExternalDBTransaction = false;

		/// <summary>
		/// Sets Rate to the currency's rate on _DocumentDate divided by NumberOfUnits when that is
		/// nonzero; for example, 25 per 100 units gives 0.25.
		/// </summary>
		void GetCurrencyRate(string NewValue)
		{
			Currency MyCurrency = new Currency();

			Rate = MyCurrency.GetRate(NewValue, _DocumentDate, ActiveDatabase);
			if (MyCurrency.NumberOfUnits != 0)
			{
				Rate = Rate / MyCurrency.NumberOfUnits;
			}
		}

		/// <summary>
		/// Re-derives every line's VAT rate after the owner or counterparty VAT type changes, using
		/// the item's VAT type for lines with an item and the supplier item's otherwise. Each write
		/// goes through the VATRate case of OnColumnChanging, so VAT is recomputed and totals are
		/// raised per line.
		/// </summary>
		public void RecalculateVATRate()
		{
			foreach (DataRow DR in ItemsView.Rows)
			{
				if (MyDORVOTRO_Tools.GetIntValue(DR["OA_ItemsID"].ToString()) != 0)
				{
					DR["VATRate"] = (OwnerVATType == 0 && MyDORVOTRO_Tools.GetIntValue(DR["Item VAT type"].ToString()) == 0 && DebitorCreditorVATType == 0) ? VATRate : 0;
				}
				else
				{
					DR["VATRate"] = (OwnerVATType == 0 && MyDORVOTRO_Tools.GetIntValue(DR["Supplier item VAT type"].ToString()) == 0 && DebitorCreditorVATType == 0) ? VATRate : 0;
				}
			}
		}
	}
}
