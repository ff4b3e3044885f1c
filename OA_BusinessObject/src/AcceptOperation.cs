/*
 * Loads, edits, checks and saves a document that receives items from a seller. The document has
 * one header row in OA_Transactions, its lines in OA_ManagerialEntries and its invoice-expense
 * sharing rows in OA_InvoiceExpensesItems, and the code also builds the matching accounting
 * entries in a Transaction object. Get, AddNew, Duplicate or Delete must run first: they set
 * ActiveDatabase, read every related table in one pass and attach the line handlers, and after
 * that each property setter resolves IDs, codes and names against the database. While callers edit
 * ItemsView, OnColumnChanging keeps quantity, price, amount, excise and VAT consistent and reports
 * totals through TotalsChangedEvent. CreateTransaction builds the entries, and Update then saves
 * header, lines, entries and fixed-asset cards inside one database transaction.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using GalmeBex;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using OA_BusinessObject;

namespace OA_BusinessObject
{
	/// <summary>
	/// Every piece of state lives in the instance, so one object holds one document at a time. Each
	/// loader (Get, GetByID, AddNew, Duplicate, Delete) replaces ActiveDatabase, the working tables
	/// and all fields of the previous document. ListFillData only replaces ActiveDatabase and the
	/// list arrays.
	/// </summary>
	[ComVisible(true)]
	public class AcceptOperation
	{
		/// <summary>
		/// Percentage given to new and recalculated lines when the owner, item and debitor/creditor
		/// VAT types are all 0; any non-zero type gives a rate of 0. The code takes VAT out of a
		/// gross amount as Amount/(1+100/VATRate), so an amount of 118 at 18 gives 118/(1+5.5556) =
		/// 18.00.
		/// </summary>
		private const int VATRate=18;
		/// <summary>
		/// Signature of TotalsChangedEvent. It carries the amount, redistributable invoice expense,
		/// VAT and excise in that order, all summed over the lines of ItemsView that are not
		/// deleted.
		/// </summary>
		public delegate void TotalsChange(double _Amount, double _RedistributableInvoiceExpense, double _VAT, double _Excise);
		/// <summary>
		/// Raised by ResetPrices before any line is touched, and only when ItemsView has rows. A
		/// handler that sets Cancel on the arguments stops the reset, so neither
		/// SalePriceChangingLastReason nor any excise rate changes.
		/// </summary>
		public event BeforeAcceptResetPricesEventHandler BeforeAcceptResetPrices;
		protected virtual void OnBeforeAcceptResetPrices(BeforeAcceptResetPricesEventArgs e)
		{
			if (BeforeAcceptResetPrices != null) BeforeAcceptResetPrices(this, e);
		}
		/// <summary>
		/// Reason given to the last ResetPrices call that was not cancelled; a change of Rate
		/// records the currency-rate reason here.
		/// </summary>
		public GalmeBex.SalePriceChangingReasonENUM SalePriceChangingLastReason;
		/// <summary>
		/// Identifies this document's transaction type in OA_TransactionTypes.
		/// GetTransactionTypeForAcceptOperation looks the type up by it, CreateTransactionEntries
		/// passes it to BOTransaction, and ForceGetProperties searches for it inside the stored
		/// view text.
		/// </summary>
		private string GUID="DBE6D069-453E-4DB5-A010-D528DD66227D";

		/// <summary>
		/// Set by every public entry point. Every setter and lookup dereferences it, so using a
		/// property before a loader has run throws a NullReferenceException.
		/// </summary>
		private DataBase ActiveDatabase;
		private DORVOTRO_Tools MyDORVOTRO_Tools=new DORVOTRO_Tools();
		/// <summary>
		/// Main OA_Transactions row of the loaded document (slot 0 of WorkingDataTable).
		/// SetProperties writes the fields into its first row and Update saves it.
		/// </summary>
		private DataTable DataTable_=new DataTable();
		private DataTable DataTableForCheckProps=new DataTable();
		private DebitorCreditor MyDebitorCreditor=new DebitorCreditor();
		private int _SellerID;
		private string _SellerCode;
		private string _SellerName;
		private int _SupplierID;
		private string _SupplierCode;
		private string _SupplierName;
		private int _OA_CostCentreID;
		private string _CostCentreName;
		private int _OA_CurrenciesID;
		private string _Currency;

		/// <summary>
		/// Editable line view read from ViewOA_AcceptOperationItems. Each load replaces it with a
		/// new table and attaches the row handlers again. Before saving, Fill_ItemsDataTable copies
		/// it into ItemsDataTable, the writable OA_ManagerialEntries table.
		/// </summary>
		public DataTable ItemsView=new DataTable();
		public DataTable ItemsDataTable=new DataTable();
		/// <summary>
		/// Writable OA_InvoiceExpensesItems rows. Fill_InvoiceExpensesItemsDataTable rebuilds them
		/// from InvoiceExpensesItemsView, which is the table that callers edit.
		/// </summary>
		public DataTable InvoiceExpensesItemsDataTable=new DataTable();
		public DataTable InvoiceExpensesItemsView=new DataTable();
		/// <summary>
		/// The view name is used for read permissions, for the list query and for the display names
		/// loaded into slot 5. TableName is the table that is actually written.
		/// </summary>
		public string ViewName="ViewOA_AcceptOperations";
		public string TableName="OA_Transactions";
		public string IDFieldName="OA_TransactionsID";
		/// <summary>
		/// Add-new, update or delete mode of the loaded document. It decides how DocumentDate
		/// renumbers, which permission IsActionEnable checks and which evaluation limit
		/// CheckProperties applies.
		/// </summary>
		public ActionTypeENUM UpdateAction;
		private bool _DocumentalConfirm;
		private int _ID;
		private DateTime _DocumentDate;
		/// <summary>
		/// Date and number as loaded. The DocumentDate setter keeps them so it can give back the
		/// original number when an edited date returns to the loaded year.
		/// </summary>
		private DateTime InitDocumentDate;
		private int InitDocumentNumber;
		public DateTime DocumentDate
		{
			get { return _DocumentDate; }
			// For a new document, a change of year takes the next free number of the new year, and
			// a date in the same year keeps the current number. For a loaded document the number
			// is always decided against the loaded year. A date in the loaded year restores
			// InitDocumentNumber; any other year takes a new number. Example: a document loaded as
			// number 7 and moved to another year gets that year's maximum plus 1, and moved back
			// it gets 7 again.
			set 
			{ 
				DateTime _InitDocumentDate=_DocumentDate;
				if(UpdateAction==ActionTypeENUM.ActionType_Addnew)
				{
					if(_DocumentDate.Year!=value.Year)
					{
                        DocumentNumber = GetNewNumericDocumentNumber(value);
					}
				}
				else
				{
					if (InitDocumentDate.Year==value.Year)
					{
						DocumentNumber=InitDocumentNumber;
					}
					else
					{
                        DocumentNumber = GetNewNumericDocumentNumber(value);
					}
				}
				// The field is assigned before GetCurrencyRate because that method reads
				// _DocumentDate; a rate fetched first would belong to the old date. A fixed rate
				// is left alone, and setting the same date again triggers no lookup.
				_DocumentDate=value;
				if(_InitDocumentDate!=_DocumentDate && !IsRateFixed)
				{
					GetCurrencyRate(_Currency);
				}
			}
		}
		private DateTime _DueDate;
		public bool IsDueDateNULL;
		/// <summary>
		/// Assigning any value marks the due date as present. Only ClearPublicVariables and a NULL
		/// column at load leave IsDueDateNULL true, and SetProperties turns that state into a
		/// DBNull DueDate.
		/// </summary>
		public DateTime DueDate
		{
			get { return _DueDate; }
			set 
			{ 
				_DueDate=value;
				IsDueDateNULL=false;
			}
		}

        public string Receiver;
        public string ReceiverAddress;

        private int _ReceiverAddressesID;
        public string SupplierAddress;
        public int ReceiverAddressesID
        {
            get { return _ReceiverAddressesID; }
            // Both the address text and the ID are cleared first, so a failed lookup never keeps
            // the previous address. A known OA_OwnerAddresses row gives its text and its ID. Any
            // other value, 0 included, leaves the ID at 0 and takes OwnerAddress from the single
            // OA_Parameters row with ID 1.
            set
            {
                ReceiverAddress = "";
                _ReceiverAddressesID = 0;
                DataTable SupplierDT = new DataTable();
                string
                    SQLString =
                            "SELECT [Address] FROM [OA_OwnerAddresses] WHERE [OA_OwnerAddressesID]=" + value.ToString();
                MyDORVOTRO_Tools.FillDataTableFromDatabase(SQLString, SupplierDT, ActiveDatabase.DBCeConnection,
                    ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans,
                    ActiveDatabase.oTrans);
                if (SupplierDT.Rows.Count > 0)
                {
                    ReceiverAddress = SupplierDT.Rows[0]["Address"].ToString();
                    _ReceiverAddressesID = value;
                    return;
                }
                else
                    ReceiverAddress = MyDORVOTRO_Tools.GetValue("[OwnerAddress]", "[OA_Parameters]",
                        "[OA_ParametersID]=1", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                        ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }
		private int _SupplierAddressesID;

		public int SellerID
		{
			get { return _SellerID; }
			// Clears seller ID, code and name before the lookup, so an unknown ID leaves the
			// seller empty. A found row also sets the debitor/creditor VAT type. When no supplier
			// is set yet, the supplier becomes the same party with its main address. An unknown
			// non-zero ID is logged as error 51190; 0 clears without an error.
			set 
			{
				_SellerID=0;
				_SellerCode="";
				_SellerName="";
                DataTable SupplierDT = new DataTable();
				string
					SQLString=
						"SELECT [Code],[Name],[Address],[VATType] FROM [OA_DebitorCreditor] WHERE [OA_DebitorCreditorID]="+value.ToString();
				MyDORVOTRO_Tools.FillDataTableFromDatabase(SQLString,SupplierDT,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
				if(SupplierDT.Rows.Count>0)
				{
					_SellerID=value;
					_SellerCode=SupplierDT.Rows[0]["Code"].ToString();
					_SellerName=SupplierDT.Rows[0]["Name"].ToString();
					_DebitorCreditorVATType=MyDORVOTRO_Tools.GetIntValue(SupplierDT.Rows[0]["VATType"].ToString());
					if(_SupplierID==0)
					{
						_SupplierID=value;
						_SupplierCode=_SellerCode;
						_SupplierName=_SellerName;
						SupplierAddress=SupplierDT.Rows[0]["Address"].ToString();
						_SupplierAddressesID=0;
					}
				}
				else
				{
					if (value!=0)
					{
						ActiveDatabase.ErrorAdd(51190,"",RecordVisualizer()+"[SellerID]="+value.ToString(),MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error
							,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
							,"set property","DORVOTRO_Accounting",0);
					}
				}
			}
		}
		public string SellerCode
		{
			get { return _SellerCode; }
			// Code-keyed counterpart of SellerID. Single quotes are doubled, so a code such as O'B
			// stays one literal inside the N'...' string. On a miss the seller is cleared, and
			// only a code that is not blank after trimming is logged.
			set 
			{ 
                DataTable SupplierDT = new DataTable();
				string 
					SQLString=
						"SELECT [OA_DebitorCreditorID],[Name],[Address],[VATType] FROM [OA_DebitorCreditor] WHERE [Code]=N'"
								+value.Replace("'","''")+"'";
				MyDORVOTRO_Tools.FillDataTableFromDatabase(SQLString,SupplierDT,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
				if(SupplierDT.Rows.Count>0)
				{
					_SellerID=MyDORVOTRO_Tools.GetIntValue(SupplierDT.Rows[0]["OA_DebitorCreditorID"].ToString());
					_SellerCode=value;
					_SellerName=SupplierDT.Rows[0]["Name"].ToString();
					_DebitorCreditorVATType=MyDORVOTRO_Tools.GetIntValue(SupplierDT.Rows[0]["VATType"].ToString());
					if(_SupplierID==0)
					{
						_SupplierID=_SellerID;
						_SupplierCode=value;
						_SupplierName=_SellerName;
						SupplierAddress=SupplierDT.Rows[0]["Address"].ToString();
						_SupplierAddressesID=0;
					}
				}
				else
				{
					_SellerID=0;
					_SellerCode="";
					_SellerName="";
					if (value.Trim()!="")
					{
						ActiveDatabase.ErrorAdd(51190,"",RecordVisualizer()+"[SellerCode]="+value,MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error
							,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
							,"set property","DORVOTRO_Accounting",0);
					}
				}
			}
		}
		public string SellerName
		{
			get { return _SellerName; }
		}

		public int SupplierID
		{
			get { return _SupplierID; }
			// Clears the supplier fields, the chosen address ID included, then loads code, name
			// and main address. An empty seller is filled from the supplier. The debitor/creditor
			// VAT type is not read here, so it keeps whatever a seller setter or the load gave it.
			set
			{
				_SupplierID=0;
				_SupplierCode="";
				_SupplierName="";
				_SupplierAddressesID=0;
                DataTable SupplierDT = new DataTable();
				string 
					SQLString=
							"SELECT [Code],[Name],[Address] FROM [OA_DebitorCreditor] WHERE [OA_DebitorCreditorID]="+value.ToString();
				MyDORVOTRO_Tools.FillDataTableFromDatabase(SQLString,SupplierDT,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
				if(SupplierDT.Rows.Count>0)
				{
					_SupplierID=value;
					_SupplierCode=SupplierDT.Rows[0]["Code"].ToString();
					_SupplierName=SupplierDT.Rows[0]["Name"].ToString();
					SupplierAddress=SupplierDT.Rows[0]["Address"].ToString();
					if(_SellerID==0)
					{
						_SellerID=_SupplierID;
						_SellerCode=_SupplierCode;
						_SellerName=_SupplierName;
					}
				}
				else
				{
					if (value!=0)
					{
						ActiveDatabase.ErrorAdd(51190,"",RecordVisualizer()+"[SupplierID]="+value.ToString(),MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error
							,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
							,"set property","DORVOTRO_Accounting",0);
					}
				}
			}
		}
		public string SupplierCode
		{
			get { return _SupplierCode; }
			// Code-keyed counterpart of SupplierID. A miss clears the supplier and its address ID,
			// and only a non-blank code is logged.
			set
			{
                DataTable SupplierDT = new DataTable();
				string 
					SQLString=
							"SELECT [OA_DebitorCreditorID],[Name],[Address] FROM [OA_DebitorCreditor] WHERE [Code]=N'"
								+value.Replace("'","''")+"'";
				MyDORVOTRO_Tools.FillDataTableFromDatabase(SQLString,SupplierDT,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
				if(SupplierDT.Rows.Count>0)
				{
					_SupplierID=MyDORVOTRO_Tools.GetIntValue(SupplierDT.Rows[0]["OA_DebitorCreditorID"].ToString());
					_SupplierCode=value;
					_SupplierName=SupplierDT.Rows[0]["Name"].ToString();
					SupplierAddress=SupplierDT.Rows[0]["Address"].ToString();
					_SupplierAddressesID=0;
					if(_SellerID==0)
					{
						_SellerID=_SupplierID;
						_SellerCode=_SupplierCode;
						_SellerName=_SupplierName;
					}
				}
				else
				{
					_SupplierID=0;
					_SupplierCode="";
					_SupplierName="";
					_SupplierAddressesID=0;
					if (value.Trim()!="")
					{
						ActiveDatabase.ErrorAdd(51190,"",RecordVisualizer()+"[SupplierCode]=N'"+value.Replace("'","''")+"'",MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error
							,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
							,"set property","DORVOTRO_Accounting",0);
					}
				}
			}
		}
		public string SupplierName
		{
			get { return _SupplierName; }
		}
		
        public int SupplierAddressID
        {
            get { return _SupplierAddressesID; }
            // Accepts only an address that belongs to the current supplier; an address owned by
            // another debitor/creditor leaves the text empty and the ID 0. When no address row
            // exists, 0 included, the text falls back to the supplier's main Address while the ID
            // stays 0. Set SupplierID or SupplierCode first, because both reset this ID.
            set
            {
                SupplierAddress = "";
                _SupplierAddressesID = 0;
                DataTable DT = new DataTable();
                string
                    SQLString =
                            "SELECT [OA_DebitorCreditorID],[Address] FROM [OA_DebitorCreditorAddresses] WHERE [OA_DebitorCreditorAddressesID]=" + value.ToString();
                MyDORVOTRO_Tools.FillDataTableFromDatabase(SQLString, DT, ActiveDatabase.DBCeConnection,
                    ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans,
                    ActiveDatabase.oTrans);
                if (DT.Rows.Count > 0)
                {
                    if (_SupplierID == MyDORVOTRO_Tools.GetIntValue(DT.Rows[0]["OA_DebitorCreditorID"].ToString()))
                    {
                        SupplierAddress = DT.Rows[0]["Address"].ToString();
                        _SupplierAddressesID = value;
                    }
                }
                else
                    SupplierAddress = MyDORVOTRO_Tools.GetValue("[Address]", "[OA_DebitorCreditor]",
                        "[OA_DebitorCreditorID]=" + _SupplierID, ActiveDatabase.DBCeConnection,
                        ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans,
                        ActiveDatabase.oTrans);
            }
        }

		public int OA_CostCentreID
		{
			get { return _OA_CostCentreID; }
			// Values below 1 clear the cost centre without a query, so the error branch further
			// down is reached only by positive IDs that do not exist.
			set 
			{
                if (value < 1)
                {
                    _OA_CostCentreID = 0;
                    _CostCentreName = "";
                    return;
                }
                DataTable CostCentreDT = new DataTable();
                string
					SQLString=
						"SELECT [Name] FROM [OA_CostCentre] WHERE [OA_CostCentreID]="+value.ToString();
				MyDORVOTRO_Tools.FillDataTableFromDatabase(SQLString,CostCentreDT,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
				if(CostCentreDT.Rows.Count>0)
				{
					_OA_CostCentreID=value;
					_CostCentreName=CostCentreDT.Rows[0]["Name"].ToString();
				}
				else
				{
					_OA_CostCentreID=0;
					_CostCentreName="";
					if (value!=0)
					{
						ActiveDatabase.ErrorAdd(51190,"",RecordVisualizer()+"[OA_CostCentreID]="+value.ToString(),MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error
							,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
							,"set property","DORVOTRO_Accounting",0);
					}
				}
			}
		}
		public string CostCentreName
		{
			get { return _CostCentreName; }
			// Looks the centre up by exact name. On a miss it clears through the OA_CostCentreID
			// property, whose below-1 branch empties both fields.
			set 
			{
                DataTable CostCentreDT = new DataTable();
                string
                                SQLString =
						"SELECT [OA_CostCentreID] FROM [OA_CostCentre] WHERE [Name]=N'"
								+value.Replace("'","''")+"'";
				MyDORVOTRO_Tools.FillDataTableFromDatabase(SQLString,CostCentreDT,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
				if(CostCentreDT.Rows.Count>0)
				{
					_OA_CostCentreID=MyDORVOTRO_Tools.GetIntValue(CostCentreDT.Rows[0]["OA_CostCentreID"].ToString());
					_CostCentreName=value;
				}
				else
				{
					OA_CostCentreID=0;
					_CostCentreName="";
					if (value.Trim()!="")
					{
						ActiveDatabase.ErrorAdd(51190,"",RecordVisualizer()+"[CostCentreName]="+value,MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error
							,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
							,"set property","DORVOTRO_Accounting",0);
					}
				}
			}
		}

		public int OA_CurrenciesID
		{
			get { return _OA_CurrenciesID; }
			// Values below 1 clear the currency without touching the rate. A known ID stores the
			// ID and then fetches the rate for DocumentDate through GetCurrencyRate. That call may
			// run ResetPrices and its event while _Currency still holds the old name, and only
			// afterwards is the new name stored. An unknown ID changes nothing and logs error
			// 51190.
			set 
			{
                if (value < 1)
                {
                    _OA_CurrenciesID = 0;
                    _Currency = "";
                    return;
                }
                DataTable CurrenciesDT = new DataTable();
                string
					SQLString=
						"SELECT [Currency] FROM [OA_Currencies] WHERE [OA_CurrenciesID]="+value.ToString();
				MyDORVOTRO_Tools.FillDataTableFromDatabase(SQLString,CurrenciesDT,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
				if(CurrenciesDT.Rows.Count>0)
				{
					_OA_CurrenciesID=value;
					GetCurrencyRate(CurrenciesDT.Rows[0]["Currency"].ToString());
					_Currency=CurrenciesDT.Rows[0]["Currency"].ToString();
				}
				else
				{
					if (value!=0)
					{
						ActiveDatabase.ErrorAdd(51190,"",RecordVisualizer()+"[OA_CurrenciesID]="+value.ToString(),MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error
							,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
							,"set property","DORVOTRO_Accounting",0);
					}
				}
			}
		}

		private void CorrectPrices(int FromCurrencyID, int ToCurrencyID)
		{
			foreach(DataRow iRow in ItemsView.Rows)
			{
				iRow["Price"]=Math.Round(MyDORVOTRO_Tools.GetDoubleValue(iRow["Price"].ToString(),8)*PriceCorrector(FromCurrencyID,ToCurrencyID),8);
			}
		}
		private double PriceCorrector(int FromCurrencyID,int ToCurrencyID)
		{
			double _Rate=0;  
            int RegisterCurrenciesID = 0;
            Currency MyCurrency = new Currency();
			RegisterCurrenciesID=MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("[RegisterCurrenciesID]","[OA_Parameters]","[OA_ParametersID]=1"
								,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans));

			if (ToCurrencyID==0) ToCurrencyID=RegisterCurrenciesID;
			if (FromCurrencyID==0) FromCurrencyID=RegisterCurrenciesID;

			if (FromCurrencyID==ToCurrencyID)
				_Rate=1;
			else
			{
				if (FromCurrencyID==RegisterCurrenciesID)
				{
					if(IsRateFixed)
						_Rate=this._Rate;
					else
					{
						double HelpRate=MyCurrency.GetRate(ToCurrencyID,DocumentDate,ActiveDatabase);
						if (HelpRate!=0)
							_Rate=1/HelpRate;

						if (MyCurrency.NumberOfUnits!=0)
							_Rate*=MyCurrency.NumberOfUnits;
					}
				}
				else
					if (ToCurrencyID==RegisterCurrenciesID)
							{
								_Rate=MyCurrency.GetRate(FromCurrencyID,DocumentDate,ActiveDatabase);
								if (MyCurrency.NumberOfUnits!=0)
									_Rate/=MyCurrency.NumberOfUnits;
							}
					else
						if(IsRateFixed)
						{
							if (this._Rate!=0)
								_Rate=MyCurrency.GetRate(FromCurrencyID,DocumentDate,ActiveDatabase)/this._Rate;
							if (MyCurrency.NumberOfUnits!=0)
								_Rate/=MyCurrency.NumberOfUnits;
						}
						else
						{
							double HelpRate=MyCurrency.GetRate(ToCurrencyID,DocumentDate,ActiveDatabase);
							if (HelpRate!=0)
								_Rate=MyCurrency.GetRate(FromCurrencyID,DocumentDate,ActiveDatabase)/HelpRate;

							if (MyCurrency.NumberOfUnits!=0)
								_Rate/=MyCurrency.NumberOfUnits;
						}
			}  
			return _Rate;
		}

		public string Currency
		{
			get { return _Currency; }
			// Name-keyed twin of OA_CurrenciesID, with the same order of ID, rate and name. An
			// unknown name keeps the current currency and rate.
			set 
			{
                DataTable CurrenciesDT = new DataTable();
                string
                                SQLString =
						"SELECT [OA_CurrenciesID] FROM [OA_Currencies] WHERE [Currency]=N'"
								+value.Replace("'","''")+"'";
				MyDORVOTRO_Tools.FillDataTableFromDatabase(SQLString,CurrenciesDT,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
				if(CurrenciesDT.Rows.Count>0)
				{
					int _OA_CurrenciesIDValue=MyDORVOTRO_Tools.GetIntValue(CurrenciesDT.Rows[0]["OA_CurrenciesID"].ToString());
					_OA_CurrenciesID=_OA_CurrenciesIDValue;
					GetCurrencyRate(value);  
					_Currency=value;
				}
				else
				{
					if (value.Trim()!="")
					{
						ActiveDatabase.ErrorAdd(51190,"",RecordVisualizer()+"[Currency]="+value.ToString(),MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error
							,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
							,"set property","DORVOTRO_Accounting",0);
					}
				}
			}
		}



		private string _ParentAccountForSeller;
		/// <summary>
		/// Exchange rate of the document currency: Currency.GetRate divided by the currency's
		/// NumberOfUnits. GetProperties sets it to 0 for register-currency documents and
		/// SetProperties sets it to 1. SetAssetInfo treats 0 as 1.
		/// </summary>
		private double _Rate;
		/// <summary>
		/// When true, a change of DocumentDate does not fetch the rate again, and
		/// CreateTransactionEntries writes _Rate with the fixed flag into the entries. Load and
		/// save force it to false for register-currency documents.
		/// </summary>
		public bool IsRateFixed;
		public double Rate
		{
			get{ return _Rate;}
			// Only a real change resets prices. ResetPrices makes each line that has an excise
			// rate run its unit handler again, so ExciseRate, which is divided by _Rate, follows
			// the new rate.
			set
			{
				if (_Rate!=value)
				{
					_Rate=value;
					ResetPrices(0,GalmeBex.SalePriceChangingReasonENUM.ResetSalePriceReason_CurrrencyRate);
               }
			}
		}
		public double Amount
		{
			// Recomputes all four totals from ItemsView on every read, so the value follows
			// unsaved line edits; RedistributableInvoiceExpense and VAT do the same.
			get 
			{
				CalculateAmountAndExpenceSums(ref _Amount,ref _RedistributableInvoiceExpense,ref _VAT,ref _Excise);
				return _Amount;
			}
		}
		public double RedistributableInvoiceExpense
		{
			get 
			{
				CalculateAmountAndExpenceSums(ref _Amount,ref _RedistributableInvoiceExpense,ref _VAT,ref _Excise);
				return _RedistributableInvoiceExpense;
			}
		}
		public double VAT
		{
			get
			{
				CalculateAmountAndExpenceSums(ref _Amount,ref _RedistributableInvoiceExpense,ref _VAT,ref _Excise);
				return _VAT;
			}
		}
		public double Excise
		{
			// Returns the value cached by the last totals computation instead of summing again.
			// That computation runs in Update, RiseTotalsEvent, ExpenseCostSharing,
			// CheckInputsForTransaction and the three getters above.
			get {return _Excise;}
		}

		private double _Amount;
		private double _RedistributableInvoiceExpense;
		private double _VAT;
		private double _Excise;
		/// <summary>
		/// Overwritten by GetTransactionTypeForAcceptOperation, which runs inside
		/// GetNewNumericDocumentNumber, AlreadyExistsNumericDocumentNumber and SetProperties. A
		/// record loaded with another type is therefore saved with the accept type.
		/// </summary>
		public int OA_TransactionTypesID;
		public string DocumentComment;
		/// <summary>
		/// Plain field: a direct assignment skips any uniqueness check.
		/// AlreadyExistsNumericDocumentNumber can test a number against its year before saving.
		/// </summary>
		public int DocumentNumber;
		private int _OA_ParentAccountForSellerID;
        private int _OA_PayedVATAccountID;
		/// <summary>
		/// FillAccountsProps reads it from the system option about reflecting managerial operations
		/// in accounting entries; this class only stores it for callers.
		/// </summary>
		public bool ReflectInformationInEntries;
		private string _PayedVATAccount;
        private int _OA_IncomesAccountForFreeAcceptID;
        private string _IncomesAccountForFreeAccept;
		private int _OA_PayedExciseAccountID;
		private string _PayedExciseAccount;

		/// <summary>
		/// Owner VAT type, taken from Owner when fields are cleared and from the stored row at
		/// load. Together with the debitor/creditor type and the item type it decides VATRate
		/// through GenerateVATRate.
		/// </summary>
		private int _OwnerVATType;
		private int _DebitorCreditorVATType;

		/// <summary>
		/// External document IDs and numbers stored with the row. SetProperties writes 0 and empty
		/// strings as DBNull, and Duplicate clears all six.
		/// </summary>
		public int RS_Waybill_ID;
		public string RS_Waybill_Number;
		public int RS_VAT_ID;
		public string RS_VAT_Number;
		public int RS_TaxDocument_ID;
		public string RS_TaxDocument_Number;

		public int OA_ParentAccountForSellerID
		{
			get{return _OA_ParentAccountForSellerID;}
			// Resolves the account text for the ID. An empty result means no such account: the ID
			// stays 0 and the text takes the empty result. Only a non-zero miss is logged as error
			// 51190.
			set 
            { 
                _OA_ParentAccountForSellerID=0;
				_ParentAccountForSeller=MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("Account","OA_Accounts","[OA_AccountsID]="+value.ToString(),ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans));
				if (_ParentAccountForSeller!="")
				{
					_OA_ParentAccountForSellerID=value;
				}
				else
				{
					if (value!=0)
					{
						ActiveDatabase.ErrorAdd(51190,"",RecordVisualizer()+"[OA_ParentAccountForSellerID]="+value.ToString(),MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error
							,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
							,"set property","DORVOTRO_Accounting",0);
					}
				}
			}
		}
		public string ParentAccountForSeller
		{
			get{return _ParentAccountForSeller;}
			// Resolves the ID from the trimmed code. On a miss the ID becomes 0 while the stored
			// text keeps its previous value. Only a non-blank code is logged.
			set 
			{
                _OA_ParentAccountForSellerID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts",
                        "[Account]=N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                        ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
				if (_OA_ParentAccountForSellerID!=0)
				{
					_ParentAccountForSeller=value.Trim();
				}
				else
				{
					if (value.Trim()!="")
					{
						ActiveDatabase.ErrorAdd(51190,"",RecordVisualizer()+"[ParentAccountForSeller]="+value.Trim(),MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error
							,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
							,"set property","DORVOTRO_Accounting",0);
					}
				}
			}
		}
		public int OA_PayedVATAccountID
		{
			get{return _OA_PayedVATAccountID;}
			// Same ID-to-text resolution as OA_ParentAccountForSellerID, for the account that
			// CreateTransactionEntries debits with the total VAT.
			set 
            { 
                _OA_PayedVATAccountID=0;
				_PayedVATAccount=MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("Account","OA_Accounts","[OA_AccountsID]="+value.ToString(),ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans));
				if (_PayedVATAccount!="")
				{
					_OA_PayedVATAccountID=value;
				}
				else
				{
					if (value!=0)
					{
						ActiveDatabase.ErrorAdd(51190,"",RecordVisualizer()+"[OA_PayedVATAccountID]="+value.ToString(),MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error
							,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
							,"set property","DORVOTRO_Accounting",0);
					}
				}
			}
		}
		public string PayedVATAccount
		{
			get{return _PayedVATAccount;}
			// Resolves the ID from the trimmed code. A found account stores the trimmed text;
			// otherwise the ID is 0, the text keeps its old value and a non-blank code is logged.
			set 
			{
				_OA_PayedVATAccountID=MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID","OA_Accounts","[Account]=N'"
																+value.Trim().Replace("'","''")+"'",ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans));
				if (_OA_PayedVATAccountID!=0)
				{
					_PayedVATAccount=value.Trim();
				}
				else
				{
					if (value.Trim()!="")
					{
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[PayedVATAccount]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error
                            , System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name
                                           , "set property", "DORVOTRO_Accounting", 0);
					}
				}
			}
		}

        public int OA_IncomesAccountForFreeAcceptID
        {
            get { return _OA_IncomesAccountForFreeAcceptID; }
            // Resolves the text for the ID and keeps the ID only when the text is non-empty. This
            // setter logs nothing for an unknown ID.
            set
            {
                _OA_IncomesAccountForFreeAcceptID = 0;
                _IncomesAccountForFreeAccept = MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_IncomesAccountForFreeAccept != "")
                {
                    _OA_IncomesAccountForFreeAcceptID = value;
                }
            }
        }
        public string IncomesAccountForFreeAccept
        {
            get { return _IncomesAccountForFreeAccept; }
            // Goes through the ID property, so an unknown code leaves the ID at 0, and then stores
            // the trimmed text in every case. CheckInputsForTransaction later rejects free-accept
            // lines while the ID is below 1.
            set
            {
                OA_IncomesAccountForFreeAcceptID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                 _IncomesAccountForFreeAccept = value.Trim();
            }
        }

		public int OA_PayedExciseAccountID
		{
			get{return _OA_PayedExciseAccountID;}
			// Account debited with the total excise in CreateTransactionEntries. Resolution and
			// logging follow OA_PayedVATAccountID.
			set 
			{
				_OA_PayedExciseAccountID=0;
				_PayedExciseAccount=MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("Account","OA_Accounts","[OA_AccountsID]="+value.ToString(),ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans));
				if (_PayedExciseAccount!="")
				{
					_OA_PayedExciseAccountID=value;
				}
				else
				{
					if (value!=0)
					{
						ActiveDatabase.ErrorAdd(51190,"",RecordVisualizer()+"[OA_PayedExciseAccountID]="+value.ToString(),MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error
							,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
							,"set property","DORVOTRO_Accounting",0);
					}
				}
			}
		}
		public string PayedExciseAccount
		{
			get{return _PayedExciseAccount;}
			set 
			{
				_OA_PayedExciseAccountID=MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID","OA_Accounts","[Account]=N'"
					+value.Trim().Replace("'","''")+"'",ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans));
				if (_OA_PayedExciseAccountID!=0)
				{
					_PayedExciseAccount=value.Trim();
				}
				else
				{
					if (value.Trim()!="")
					{
						ActiveDatabase.ErrorAdd(51190,"",RecordVisualizer()+"[PayedExciseAccount]="+value.ToString(),MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error
							,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
							,"set property","DORVOTRO_Accounting",0);
					}
				}
			}
		}


		/// <summary>
		/// Assigning OwnerVATType changes no existing line; RecalculateVATRate applies the new type
		/// to all of them. New and edited lines pick it up through GenerateVATRate.
		/// </summary>
		public int OwnerVATType{get{return _OwnerVATType;} set{_OwnerVATType=value;}}
		/// <summary>
		/// Read-only. SellerID and SellerCode set it from the seller's VATType, and the load sets
		/// it from the stored row.
		/// </summary>
		public int DebitorCreditorVATType{get{return _DebitorCreditorVATType;}}
		
		/// <summary>
		/// Raised through RiseTotalsEvent after line edits, deletions and price resets. The totals
		/// are recomputed only while at least one handler is attached.
		/// </summary>
		public event TotalsChange TotalsChangedEvent;

		//-----------------------------------------------------------------------------------
        public DataTable GetDataTable(  DataBase pActiveDataBase
                                       ,int SELECT_TOP_RecordsCount = 0
                                       ,string Filter_String = ""
                                       ,string SORT_String = "")
		{
			DataTable IO_DataTable=new DataTable();
			ListFillData(pActiveDataBase,ref IO_DataTable,SELECT_TOP_RecordsCount,Filter_String,SORT_String);
			return IO_DataTable;
		}

		/// <summary>
		/// Filled only when ListFillData asks for related tables. It holds copies of the list, the
		/// item lines and the invoice-expense lines, named AcceptOperations, AcceptOperationsItems
		/// and InvoiceExpensesItems.
		/// </summary>
		public DataSet ListDataSet;
		private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
		private DataTable[] WorkingDataTableForList;

		private System.Data.SqlClient.SqlDataAdapter DBSqlDataAdapter;
		private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;
		private DataTable SellerItemDT;
		/// <summary>
		/// Set by DB_BeginTransaction and handed back to the commit and rollback calls, so a
		/// transaction already open on ActiveDatabase is left to its owner.
		/// </summary>
		private bool IsExternalDBTransaction;
		/// <summary>
		/// Re-entry guard for the row handlers. A handler's writes to the same row fire
		/// ColumnChanging again, and while this flag is true those nested calls return at once.
		/// Each handler sets the flag before such writes and clears it on exit.
		/// </summary>
		private bool ResetingFlag;
		/// <summary>
		/// Must run before ListRefresh because it sizes MySaveDataToDatabaseForList. ListRefresh
		/// may ask for related tables only when this call did too, since slots 1 and 2 exist only
		/// then.
		/// </summary>
		public bool ListFillData( DataBase pActiveDataBase, 
									ref DataTable ListDataTable,
									int SELECT_TOP_RecordsCount=0, 
									string Filter_String="",
									string SORT_String="",
									bool GetRelatedTableInfo=false)
		{
			// Slot 0 is the list view itself. With GetRelatedTableInfo the arrays have three
			// slots, so the item view and the expense view are read read-only for the same
			// documents.
			ActiveDatabase=pActiveDataBase;
			if(GetRelatedTableInfo)
			{//[0]-основна, [1]-строки, [2]-разноски
				MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[3];
				WorkingDataTableForList = new DataTable[3];
			}
			else
			{
				MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
				WorkingDataTableForList = new DataTable[1];
			}

			MySaveDataToDatabaseForList[0].TableName=ViewName ;
			MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
			MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
			MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount=SELECT_TOP_RecordsCount;
			if(GetRelatedTableInfo)
			{ //[1]- списък със строки , [2]- списък с разноски
				MySaveDataToDatabaseForList[1].TableName = "ViewOA_AcceptOperationItems";
				MySaveDataToDatabaseForList[1].ID_FieldName = "OA_ManagerialEntriesID";
                MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;
				MySaveDataToDatabaseForList[2].TableName = "ViewOA_InvoiceExpensesItems";
				MySaveDataToDatabaseForList[2].ID_FieldName ="OA_InvoiceExpensesItemsID";
                MySaveDataToDatabaseForList[2].TableIsNotForUpdate = true;
			}
			return ListRefresh(ref ListDataTable,Filter_String,SORT_String,GetRelatedTableInfo);
		}
		
		public bool ListRefresh(ref DataTable ListDataTable,string Filter_String,string SORT_String,bool GetRelatedTableInfo=false)
		{
			MySaveDataToDatabaseForList[0].ORDERBY_String =SORT_String;
			// A user without read rights gets WHERE 1=2, which returns no rows but keeps the
			// columns. Otherwise GetViewPermission merges the caller's filter with the user's row
			// restrictions, replacing the filter stored by ListFillData. The sort order is stored
			// before either branch.
			if (!ActiveDatabase.IsTableReadable(TableName,ViewName))
			{
				MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
			}
			else
				MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName,Filter_String,-1);

            if(GetRelatedTableInfo)
            {
                // SQL Server Compact has no views, so the view's stored SELECT text from OA_Views
                // is inlined as a derived table. In both branches the item and expense reads keep
                // only rows whose OA_TransactionsID also passes the list's WHERE, through an IN
                // subquery.
                if (ActiveDatabase.isDBCompactEdition)
                {
                    string Table_ViewDeclaration = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'"
                                                             , ActiveDatabase.DBCeConnection
                                                             , ActiveDatabase.CommandTimeout
                                                             , ActiveDatabase.oCeTrans
                                                                       );
		
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM (" + Table_ViewDeclaration + ") AS " +  ViewName + " "
                                        + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String)
                                        + ")";
                    MySaveDataToDatabaseForList[2].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM (" + Table_ViewDeclaration + ") AS " + ViewName + " "
                                        + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String)
                                        + ")";
                }
                else
                {            
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + ViewName + " "
                                        + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String)
                                        + ")";
                    MySaveDataToDatabaseForList[2].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + ViewName + " "
                                        + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String)
                                        + ")";
                }
				// Related rows come back ordered by document ID, grouped under their documents.
				MySaveDataToDatabaseForList[1].ORDERBY_String = MyDORVOTRO_Tools.GlueORDERBY(IDFieldName);
				MySaveDataToDatabaseForList[2].ORDERBY_String = MyDORVOTRO_Tools.GlueORDERBY(IDFieldName);
            }

			if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1,MySaveDataToDatabaseForList,
											WorkingDataTableForList,
											ActiveDatabase.DBCeConnection,
											ref DBCeSqlCeDataAdapter,
											ActiveDatabase.oCeTrans,
											ActiveDatabase.DBConnection,
											ref DBSqlDataAdapter,
											ActiveDatabase.oTrans,
											ActiveDatabase.CommandTimeout))
			{
				// After logging, a second read with WHERE 1=2 and no ORDER BY gives the caller an
				// empty table with the view's columns. Its result is not checked. The try keeps a
				// missing table from throwing and then leaves ListDataTable as it was.
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,"Can not get data!",MyDORVOTRO_Tools.ErrorDescription
					,MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error
					,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
					,"ListRefresh","DORVOTRO_Accounting",0);
				MySaveDataToDatabaseForList[0].WHERE_String = "1=2"; 
				MySaveDataToDatabaseForList[0].ORDERBY_String ="";
				MyDORVOTRO_Tools.ReadDataFromDatabase(-1,MySaveDataToDatabaseForList,
											WorkingDataTableForList,
											ActiveDatabase.DBCeConnection,
											ref DBCeSqlCeDataAdapter,
											ActiveDatabase.oCeTrans,
											ActiveDatabase.DBConnection,
											ref DBSqlDataAdapter,
											ActiveDatabase.oTrans,
											ActiveDatabase.CommandTimeout);
				try
				{
					ListDataTable = WorkingDataTableForList[0];
				}
				catch{}
				return false;
			}
			
            // Related tables reach ListDataSet only after a successful read.
            ListDataTable = WorkingDataTableForList[0];  
            if (GetRelatedTableInfo)
                fillAdditionalFields(ref ListDataTable);
			return true;
		}
		private void fillAdditionalFields(ref DataTable ListDataTable)
		{
			// A new DataSet replaces the previous one on every refresh. Copies are added because a
			// DataTable can belong to only one DataSet. The working tables are renamed first so
			// that the copies carry those names.
			ListDataSet = new DataSet();
			
			WorkingDataTableForList[0].TableName ="AcceptOperations";
			WorkingDataTableForList[1].TableName ="AcceptOperationsItems";
			WorkingDataTableForList[2].TableName ="InvoiceExpensesItems";

			ListDataSet.Tables.Add(WorkingDataTableForList[0].Copy());
			ListDataSet.Tables.Add(WorkingDataTableForList[1].Copy());
			ListDataSet.Tables.Add(WorkingDataTableForList[2].Copy());
		}

		/// <summary>
		/// Refreshes one row, chosen by ID, in a list table that was filled earlier, using the
		/// given database's connections and transactions.
		/// </summary>
		public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
		{
			MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans,ActiveDatabase.CommandTimeout);
		}

		/// <summary>
		/// Get and GetByID do the same thing: they load an existing document for editing together
		/// with its BOTransaction. They return false if either part cannot be read or the record
		/// does not exist.
		/// </summary>
		public	bool Get(int pID,DataBase pActiveDataBase)
		{
			_ID=pID;
			ActiveDatabase =pActiveDataBase;
			return GetProperties(ActionTypeENUM.ActionType_Update);			
		}
		public	bool GetByID(int pID,DataBase pActiveDataBase)
		{
			_ID=pID;
			ActiveDatabase =pActiveDataBase;
			return GetProperties(ActionTypeENUM.ActionType_Update);			
		}
		/// <summary>
		/// Looks up the accept transaction type ID by GUID and stores it in OA_TransactionTypesID
		/// as a side effect. A missing type is logged, and then numbering and saving fail.
		/// </summary>
		private bool GetTransactionTypeForAcceptOperation()
		{
			OA_TransactionTypesID=MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_TransactionTypesID","OA_TransactionTypes"
								,"[GUID]=N'"+GUID+"'"
								,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans)
									.ToString());
			if (OA_TransactionTypesID==0)
			{
				ActiveDatabase.ErrorAdd(0,"Can not get data!"
					,"Unable to define transaction type for Accept operations ([GUID]='"+GUID+"') !" 
					,MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error
					,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
					,"GetProperties","DORVOTRO_Accounting",0);
				return false;
			}
			return true;
		}

		public Transaction BOTransaction=new Transaction();
		private Account MyAccount=new Account();
		private string SQLSelectForUpdate="SELECT [OA_TransactionsID],[OA_TransactionTypesID],[TransactionDate],[DocumentDate],[IsStartBalance],[SellerID],[SupplierID],[DocumentComment],[NumericDocumentNumber],[SupplierAddress],[Receiver],[ReceiverAddress],[OA_CostCentreID],[Amount],[RedistributableInvoiceExpense],[OA_ParentAccountForSellerID],[OA_PayedVATAccountID],[OA_PayedExciseAccountID],[OA_IncomeAccountForFreeSupplyID],[OA_CurrenciesID],[Rate],[IsRateFixed],[ReceiverAddressID],[SupplierAddressID],[VAT],[Excise],[RS_Waybill_ID],[RS_Waybill_Number],[RS_VAT_ID],[RS_VAT_Number],[RS_TaxDocument_ID],[RS_TaxDocument_Number],[DebitorCreditorVATType],[OwnerVATType],[DueDate] FROM OA_Transactions";
		private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase=new DORVOTRO_Tools.SaveDataToDatabasestruct[7];
		private DataTable[] WorkingDataTable=new DataTable[7];
		private Owner MyOwner=new Owner();
		private Tools MyTools=new Tools();
		private Transaction MyTransaction=new Transaction();
		private Item MyItem=new Item();
		private FixedAssets MyFixedAssets=new FixedAssets();
		private StockUnits MyStockUnit=new StockUnits();
		private Currency MyCurrency=new Currency();
		/// <summary>
		/// Loads one document by _ID. Order matters: BOTransaction is read first, except for
		/// Duplicate, which builds a new one. UpdateAction is set before ClearPublicVariables, so
		/// an add-new load zeroes _ID while other modes keep the ID being loaded. All seven slots
		/// are then read in a single ReadDataFromDatabase call.
		/// </summary>
		private bool GetProperties(ActionTypeENUM pUpdateAction,bool GetBOTransaction=true)
		{		
			if (GetBOTransaction)
			{
				if (!BOTransaction.Get(_ID,ActiveDatabase))
				{
					return false;
				}
			}
			UpdateAction=pUpdateAction;
			ClearPublicVariables();

			if (!ActiveDatabase.IsTableReadable(TableName,ViewName))
			{
				return false;
			}

			// The same struct array is reused by every load, save and delete, so it is cleared
			// before the slots are filled again.
			MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);

			// Slot 0 reads the stored row with the explicit column list of SQLSelectForUpdate and
			// checks permissions against the view.
			MySaveDataToDatabase[0].TableName= TableName;
			MySaveDataToDatabase[0].ID_FieldName= IDFieldName;
			MySaveDataToDatabase[0].SQL_SELECT_String= SQLSelectForUpdate;
			MySaveDataToDatabase[0].WHERE_String = "WHERE "+IDFieldName +" = "+_ID;
			MySaveDataToDatabase[0].ViewForPermission=ViewName;


			// Slots 1 and 2 hold the same lines twice. The view with display columns is what
			// callers edit; the plain OA_ManagerialEntries table is what Update saves after
			// Fill_ItemsDataTable copies the view into it. Slots 3 and 4 repeat this pattern for
			// invoice-expense lines.
			MySaveDataToDatabase[1].TableName= "ViewOA_AcceptOperationItems";
			MySaveDataToDatabase[1].ID_FieldName ="OA_ManagerialEntriesID";
			MySaveDataToDatabase[1].WHERE_String = "WHERE OA_TransactionsID = "+_ID;
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;

			MySaveDataToDatabase[2].TableName= "OA_ManagerialEntries";
			MySaveDataToDatabase[2].ID_FieldName="OA_ManagerialEntriesID";
			MySaveDataToDatabase[2].WHERE_String = "WHERE OA_TransactionsID = "+_ID;
			MySaveDataToDatabase[2].ViewForPermission= "ViewOA_ManagerialEntries";
  
			MySaveDataToDatabase[3].TableName= "OA_InvoiceExpensesItems";
			MySaveDataToDatabase[3].ID_FieldName="OA_InvoiceExpensesItemsID";
			MySaveDataToDatabase[3].WHERE_String = "WHERE OA_TransactionsID = "+_ID;
			MySaveDataToDatabase[3].ViewForPermission= "ViewOA_InvoiceExpensesItems";

			MySaveDataToDatabase[4].TableName= "ViewOA_InvoiceExpensesItems";
			MySaveDataToDatabase[4].ID_FieldName="OA_InvoiceExpensesItemsID";
			MySaveDataToDatabase[4].WHERE_String = "WHERE OA_TransactionsID = "+_ID;
            MySaveDataToDatabase[4].TableIsNotForUpdate = true;

			// Slot 5 reads the document's own list-view row, used only for display names and the
			// documental confirm flag.
			MySaveDataToDatabase[5].TableName= ViewName;//for documental confirm
            MySaveDataToDatabase[5].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[5].TableIsNotForUpdate = true;

            // Slot 6 reads the key and value pairs under the "Accept operations" options section,
            // for FillAccountsProps.
            MySaveDataToDatabase[6].SQL_SELECT_String = "SELECT [A].[KeyName],[A].[ValueString] FROM [OA_SystemOptions] AS [A] RIGHT JOIN [OA_SystemOptions] AS [B] ON [A].[ParentID] = [B].[OA_SystemOptionsID] WHERE [B].[SectionName]='Accept operations'";
            MySaveDataToDatabase[6].TableIsNotForUpdate = true;

			if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1,MySaveDataToDatabase,WorkingDataTable
					,ActiveDatabase.DBCeConnection,ActiveDatabase.oCeTrans
					,ActiveDatabase.DBConnection,ActiveDatabase.oTrans
					,ActiveDatabase.CommandTimeout))
			{
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,"Can not get data!",MyDORVOTRO_Tools.ErrorDescription
							,MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error
							,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
							,"GetProperties","DORVOTRO_Accounting",0);
				return false;
			}

			DataTable_=WorkingDataTable[0];
			ItemsView=WorkingDataTable[1];
			ItemsDataTable=WorkingDataTable[2];
			InvoiceExpensesItemsDataTable=WorkingDataTable[3];
			InvoiceExpensesItemsView=WorkingDataTable[4];
			// Every read returns new tables, so the handlers are attached to the new ItemsView and
			// InvoiceExpensesItemsView. They are attached before the row-count check, so even a
			// load that returns false leaves the working tables wired.
			ItemsView.TableNewRow+=new DataTableNewRowEventHandler(OnTableNewRow);
			ItemsView.ColumnChanging+=new DataColumnChangeEventHandler(OnColumnChanging);
			ItemsView.RowDeleted+=new DataRowChangeEventHandler(OnRowDelete);
			InvoiceExpensesItemsView.ColumnChanging+=new DataColumnChangeEventHandler(OnInvoiceExpensesColumnChanging);
		
			// No main row means the ID does not exist or the permission filter hides it.
			if (DataTable_.Rows.Count==0)
			{
				return false;
			}

            // A NULL DocumentDate keeps the server date set by ClearPublicVariables, and a NULL
            // DueDate keeps IsDueDateNULL true.
            if (!System.DBNull.Value.Equals(DataTable_.Rows[0]["DocumentDate"]))
            {
                _DocumentDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataTable_.Rows[0]["DocumentDate"], true);
                InitDocumentDate = _DocumentDate;
            }

            if (!System.DBNull.Value.Equals(DataTable_.Rows[0]["DueDate"]))
            {
                IsDueDateNULL = false;

                _DueDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataTable_.Rows[0]["DueDate"], true);
            }
            SupplierAddress = DataTable_.Rows[0]["SupplierAddress"].ToString().Trim();
            Receiver = DataTable_.Rows[0]["Receiver"].ToString().Trim();
            ReceiverAddress = DataTable_.Rows[0]["ReceiverAddress"].ToString().Trim();

            // Stored totals load as they were saved. The Amount, VAT and
            // RedistributableInvoiceExpense getters recompute them from the lines on their next
            // read.
            _Rate = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Rate"].ToString().Trim(), 8);
            IsRateFixed = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["IsRateFixed"].ToString().Trim());
            _Amount = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Amount"].ToString().Trim(), 8);
            _VAT = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["VAT"].ToString().Trim(), 8);
            _Excise = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Excise"].ToString().Trim(), 8);
            _RedistributableInvoiceExpense = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["RedistributableInvoiceExpense"].ToString().Trim(), 8);
            OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_TransactionTypesID"].ToString().Trim());
            DocumentComment = DataTable_.Rows[0]["DocumentComment"].ToString().Trim();
            DocumentNumber = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["NumericDocumentNumber"].ToString().Trim());
            // Kept for the DocumentDate setter, which gives this number back while the date stays
            // in the loaded year.
            InitDocumentNumber = DocumentNumber;
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());

            //Идентификатори извън базата    
            //-------------------------------
			_SellerID=MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["SellerID"].ToString().Trim());
			_SupplierID=MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["SupplierID"].ToString().Trim());
			_OA_CostCentreID=MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CostCentreID"].ToString().Trim());
			_OA_CurrenciesID=MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CurrenciesID"].ToString().Trim());
			//ако не е попълнена, документът е във валутата на регистъра
			if (_OA_CurrenciesID==0)
			{
				_OA_CurrenciesID=ActiveDatabase.RegisterCurrenciesID;
                _Currency = ActiveDatabase.RegisterCurrency;
            }
			//корекция ако документа е във валутата на регистъра
			if (_OA_CurrenciesID==ActiveDatabase.RegisterCurrenciesID)
			{
				// A register-currency document has no exchange rate here: the rate is 0 and not
				// fixed, whatever was stored. SetProperties writes 1 back on save.
				IsRateFixed=false;
				_Rate=0;
            }
			//-------------------------------
			_OA_ParentAccountForSellerID=MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_ParentAccountForSellerID"].ToString().Trim());
			_OA_PayedVATAccountID=MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_PayedVATAccountID"].ToString().Trim());
			_SupplierAddressesID=MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["SupplierAddressID"].ToString().Trim());
            _OA_IncomesAccountForFreeAcceptID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_IncomeAccountForFreeSupplyID"].ToString());
            
            _OA_PayedExciseAccountID=MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_PayedExciseAccountID"].ToString().Trim());
            
            Receiver = DataTable_.Rows[0]["Receiver"].ToString().Trim();
            ReceiverAddress = DataTable_.Rows[0]["ReceiverAddress"].ToString().Trim();
            _ReceiverAddressesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ReceiverAddressID"].ToString().Trim());

            RS_Waybill_ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["RS_Waybill_ID"].ToString());
            RS_Waybill_Number = MyDORVOTRO_Tools.GetStringValue(DataTable_.Rows[0]["RS_Waybill_Number"].ToString());
            RS_VAT_ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["RS_VAT_ID"].ToString());
            RS_VAT_Number = MyDORVOTRO_Tools.GetStringValue(DataTable_.Rows[0]["RS_VAT_Number"].ToString());
            RS_TaxDocument_ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["RS_TaxDocument_ID"].ToString());
            RS_TaxDocument_Number = MyDORVOTRO_Tools.GetStringValue(DataTable_.Rows[0]["RS_TaxDocument_Number"].ToString());

			// The VAT types are taken as stored, so lines keep the VAT logic the document was
			// saved with even if the owner's or partner's type has changed since.
			_OwnerVATType=MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OwnerVATType"].ToString().Trim());
			_DebitorCreditorVATType=MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["DebitorCreditorVATType"].ToString().Trim());
			
			// Slot 5 comes back empty when the view's filter does not admit this record. The
			// fallback reads it again so that the display names still load.
			ForceGetProperties(GUID, OA_TransactionTypesID, WorkingDataTable[5], _ID);

			if(WorkingDataTable[5].Rows.Count>0)
			{
				_DocumentalConfirm=MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable[5].Rows[0]["Documental confirm"].ToString().Trim());
				_SellerCode=WorkingDataTable[5].Rows[0]["Seller code"].ToString().Trim();
				_SellerName=WorkingDataTable[5].Rows[0]["Seller"].ToString().Trim();
				_SupplierCode=WorkingDataTable[5].Rows[0]["Supplier code"].ToString().Trim();
				_SupplierName=WorkingDataTable[5].Rows[0]["Supplier"].ToString().Trim();
				_CostCentreName=MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[5].Rows[0]["Cost centre"].ToString().Trim());
				_Currency=MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[5].Rows[0]["Currency"].ToString().Trim());
				_ParentAccountForSeller=MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[5].Rows[0]["Parent account for seller"].ToString().Trim());
				_PayedVATAccount=MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[5].Rows[0]["Payed VAT account"].ToString().Trim());
                _IncomesAccountForFreeAccept = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[5].Rows[0]["Incomes account for free accept"].ToString());
				_PayedExciseAccount=MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[5].Rows[0]["Payed excise account"].ToString().Trim());
			}

            // Accounts stay as stored because OmmitAccount is true; only
            // ReflectInformationInEntries is read from the options. A missing options section
            // fails the load.
            if (!FillAccountsProps(WorkingDataTable[6], true))
            {
                return false;
            }
            return true;
		}

		private void ForceGetProperties(string OperationGUID, int OA_TransactionTypeID, DataTable ViewItemsDatatable, int TransactionsID)
		{
			// Runs only for an existing ID whose view row was not found. The view's stored SELECT
			// text comes from OA_Views. If the record's type has a GUID, every occurrence of this
			// class's GUID in that text is replaced by it; otherwise an OR clause admits rows with
			// a NULL type. The edited text is then queried as a derived table for this one ID,
			// into the same table.
			if ((ViewItemsDatatable.Rows.Count==0) && (TransactionsID != 0))//OperationGUID не е валиден
			{
				string Table_ViewDeclaration=MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'"
													, ActiveDatabase.DBCeConnection
													, ActiveDatabase.CommandTimeout
													, ActiveDatabase.oCeTrans
													);
				string NewGUID=MyDORVOTRO_Tools.GetValue("[GUID]","[OA_TransactionTypes]"," [OA_TransactionTypesID] ="+OA_TransactionTypeID
											,ActiveDatabase.DBCeConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans);
				if (NewGUID.Trim()=="")
				{//OA_TransactionTypesID не е валиден
					Table_ViewDeclaration=Table_ViewDeclaration+" OR [OA_Transactions].[OA_TransactionTypesID] IS NULL";
				}
				else
					Table_ViewDeclaration=Table_ViewDeclaration.Replace(OperationGUID,NewGUID);

				MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT * FROM (" + Table_ViewDeclaration + ") AS " + ViewName + " WHERE " + ViewName + ".OA_TransactionsID=" + TransactionsID
					,ViewItemsDatatable
					,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
			}
		}

		/// <summary>
		/// Starts a new, unsaved document with defaults; nothing is written until Update.
		/// </summary>
		public bool AddNew(DataBase pActiveDataBase)
		{
			ActiveDatabase =pActiveDataBase;
			return PrepareNewProperties(true);			
		}

		/// <summary>
		/// Loads the source document without its BOTransaction and starts a new one. It then turns
		/// the copy into an add-new document: ID 0, today's date, a fresh number for that year, and
		/// cleared confirm flag and external references.
		/// </summary>
		public bool Duplicate(DataBase pActiveDataBase, int pID)
		{
			ActiveDatabase =pActiveDataBase;
			_ID=pID;
			if (!GetProperties(ActionTypeENUM.ActionType_Update,false))
			{
				return false;
			}
			else
			{
				BOTransaction.AddNew(ActiveDatabase,false);
                // The date is replaced with today's date first, so the number is taken from
                // the copy's own year.
                _DocumentDate = MyTools.GetServerDateTime(ActiveDatabase).Date;
                DocumentNumber = GetNewNumericDocumentNumber(_DocumentDate);
				_DocumentalConfirm=false;
				RS_Waybill_ID = 0;
				RS_Waybill_Number = "";
				RS_VAT_ID = 0;
				RS_VAT_Number = "";
				RS_TaxDocument_ID = 0;
				RS_TaxDocument_Number = "";

				// ID 0 and add-new mode are what AddNew also produces, so Update checks add-new
				// permissions for the copy.
				_ID = 0;
				UpdateAction = ActionTypeENUM.ActionType_Addnew;
				return true;
			}			
		}
		/// <summary>
		/// Resets every document field to its empty default and reloads the owner, whose name,
		/// address and VAT type become the receiver and owner defaults. Fields are set directly
		/// rather than through the setters, so no lookup, renumbering or rate fetch runs. _ID is
		/// zeroed only in add-new mode, so GetProperties keeps the ID it is loading.
		/// </summary>
		private void ClearPublicVariables()
		{
			//Setting Owner: Default Values
			MyOwner.Get(ActiveDatabase);

			//Setting Public Variables: Default Values			
			if(UpdateAction==ActionTypeENUM.ActionType_Addnew)
			{
				_ID = 0;
			}
			_DocumentDate=MyTools.GetServerDateTime(ActiveDatabase).Date;
            InitDocumentDate= _DocumentDate;
			Receiver = MyOwner.Name;
			ReceiverAddress = MyOwner.Address;
            _ReceiverAddressesID = 0;
			_SellerID=0;
			_SellerCode="";
			_SellerName="";
			_SupplierID=0;
			_SupplierCode="";
			_SupplierName="";
			SupplierAddress="";
			_SupplierAddressesID=0;
			_OA_CostCentreID=0;
			_CostCentreName="";
			_OA_CurrenciesID=0;
			_Currency="";
			_OA_ParentAccountForSellerID=0;
			_ParentAccountForSeller="";
            _OA_PayedVATAccountID = 0;
			_PayedVATAccount="";
			_OA_PayedExciseAccountID = 0;
			_PayedExciseAccount = "";
            _OA_IncomesAccountForFreeAcceptID = 0;
            _IncomesAccountForFreeAccept = "";

			IsRateFixed = false;
			_Rate=0;
			_Amount=0;
			_VAT = 0;
			_Excise = 0;
			_RedistributableInvoiceExpense = 0;
			OA_TransactionTypesID = 0;
			DocumentComment="";
			DocumentNumber = 0;
			InitDocumentNumber = 0;
			// The due date starts equal to the document date but flagged NULL, so it is stored as
			// DBNull until DueDate is assigned.
			_DueDate = _DocumentDate; 
			IsDueDateNULL = true;

			RS_Waybill_ID = 0;
			RS_Waybill_Number = "";
			RS_VAT_ID = 0;
			RS_VAT_Number = "";
			RS_TaxDocument_ID = 0;
			RS_TaxDocument_Number = "";
			_DocumentalConfirm=false;
			_OwnerVATType=(int)MyOwner.VATType;
			_DebitorCreditorVATType=0;
		}
		/// <summary>
		/// Builds an empty add-new document: a new BOTransaction, defaults, and the next number for
		/// the year of today's date. The seven slots mirror GetProperties but are read with ID 0,
		/// so each table arrives empty with its columns. Slot 5 here is the parameters row with ID
		/// 1 instead of the list view, and it supplies the default cost centre, register currency
		/// and owner.
		/// </summary>
		private bool PrepareNewProperties(bool GetByID)
		{
			BOTransaction.AddNew(ActiveDatabase,false);
			UpdateAction=ActionTypeENUM.ActionType_Addnew;
			ClearPublicVariables();

			DocumentNumber=GetNewNumericDocumentNumber(_DocumentDate);
			MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);

			MySaveDataToDatabase[0].TableName= TableName;
			MySaveDataToDatabase[0].ID_FieldName= IDFieldName;
			MySaveDataToDatabase[0].SQL_SELECT_String= SQLSelectForUpdate;
			MySaveDataToDatabase[0].WHERE_String = "WHERE "+IDFieldName +" = 0";
			MySaveDataToDatabase[0].ViewForPermission=ViewName;

			
			MySaveDataToDatabase[1].TableName= "ViewOA_AcceptOperationItems";
			MySaveDataToDatabase[1].ID_FieldName ="OA_ManagerialEntriesID";
			MySaveDataToDatabase[1].WHERE_String = "WHERE OA_ManagerialEntriesID = 0";
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;

			MySaveDataToDatabase[2].TableName= "OA_ManagerialEntries";
			MySaveDataToDatabase[2].ID_FieldName="OA_ManagerialEntriesID";
			MySaveDataToDatabase[2].WHERE_String = "WHERE OA_ManagerialEntriesID = 0";
			MySaveDataToDatabase[2].ViewForPermission= "ViewOA_ManagerialEntries";
 
			MySaveDataToDatabase[3].TableName= "OA_InvoiceExpensesItems";
			MySaveDataToDatabase[3].ID_FieldName="OA_InvoiceExpensesItemsID";
			MySaveDataToDatabase[3].WHERE_String = "WHERE OA_TransactionsID = 0";
			MySaveDataToDatabase[3].ViewForPermission= "ViewOA_InvoiceExpensesItems";

			MySaveDataToDatabase[4].TableName= "ViewOA_InvoiceExpensesItems";
			MySaveDataToDatabase[4].ID_FieldName="OA_InvoiceExpensesItemsID";
			MySaveDataToDatabase[4].WHERE_String = "WHERE OA_TransactionsID = 0";
            MySaveDataToDatabase[4].TableIsNotForUpdate = true;

			MySaveDataToDatabase[5].TableName= "ViewOA_ParametersBrief";
			MySaveDataToDatabase[5].ID_FieldName="OA_ParametersID";
			MySaveDataToDatabase[5].WHERE_String = "WHERE OA_ParametersID = 1";
			MySaveDataToDatabase[5].TableIsNotForUpdate= true;

            MySaveDataToDatabase[6].SQL_SELECT_String = "SELECT [A].[KeyName],[A].[ValueString] FROM [OA_SystemOptions] AS [A] RIGHT JOIN [OA_SystemOptions] AS [B] ON [A].[ParentID] = [B].[OA_SystemOptionsID] WHERE [B].[SectionName]='Accept operations'";
            MySaveDataToDatabase[6].TableIsNotForUpdate = true;

			if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0,MySaveDataToDatabase,WorkingDataTable
				,ActiveDatabase.DBCeConnection,ActiveDatabase.oCeTrans
				,ActiveDatabase.DBConnection,ActiveDatabase.oTrans
				,ActiveDatabase.CommandTimeout))
			{
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,"Can not get data!",MyDORVOTRO_Tools.ErrorDescription
									,MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error
									,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
									,"PrepareNewProperties","DORVOTRO_Accounting",0);
				return false;
			}
			
			DataTable_=WorkingDataTable[0];
			ItemsView=WorkingDataTable[1];
			ItemsDataTable=WorkingDataTable[2];
			InvoiceExpensesItemsDataTable=WorkingDataTable[3];
			InvoiceExpensesItemsView=WorkingDataTable[4];
			ItemsView.TableNewRow+=new DataTableNewRowEventHandler(OnTableNewRow);
			ItemsView.ColumnChanging+=new DataColumnChangeEventHandler(OnColumnChanging);
			ItemsView.RowDeleted+=new DataRowChangeEventHandler(OnRowDelete);
			InvoiceExpensesItemsView.ColumnChanging+=new DataColumnChangeEventHandler(OnInvoiceExpensesColumnChanging);
			
			if (WorkingDataTable[5].Rows.Count>0)
			{

				_OA_CostCentreID=MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[5].Rows[0]["OA_CostCentreID"].ToString());
				_CostCentreName=WorkingDataTable[5].Rows[0]["Cost centre name"].ToString();
				_OA_CurrenciesID=MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[5].Rows[0]["RegisterCurrenciesID"].ToString());
				_Currency=WorkingDataTable[5].Rows[0]["Register currency"].ToString();
                // Register currency, so the rate is 1. The setters are bypassed, so no rate lookup
                // or price reset runs.
                _Rate = 1;
                Receiver = WorkingDataTable[5].Rows[0]["Owner name"].ToString().Trim();
                ReceiverAddress = WorkingDataTable[5].Rows[0]["Owner Address"].ToString().Trim();
            }
            // Unlike a load, a new document takes its default account codes from the options and
            // resolves them to IDs.
            if (!FillAccountsProps(WorkingDataTable[6], false))
            {
                return false;
            }
			return true;
		}
        /// <summary>
        /// Reads the key and value options. With OmmitAccount false, the four default account codes
        /// are copied from their keys and one IN query resolves them to IDs. A code missing from
        /// OA_Accounts leaves its ID at 0 as cleared earlier, and CheckInputsForTransaction reports
        /// it later. An empty options table is error 51208 and returns false. Example: if the paid
        /// VAT key holds 4531 and OA_Accounts has that code with ID 57, _OA_PayedVATAccountID
        /// becomes 57.
        /// </summary>
        private bool FillAccountsProps(DataTable ParDT, bool OmmitAccount = false)
        {
            if (ParDT.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51208, "", "", MySaveDataToDatabase[6].SQL_SELECT_String, ErrorTypeENUM.ErrorType_Error
                                          , System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                          GetType().Name
                                          , "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            foreach (DataRow iRow in ParDT.Rows)
            {
                if (!OmmitAccount)
                {
                    if (iRow["KeyName"].ToString() == "Parent account for seller")
                    {
                        _ParentAccountForSeller = iRow["ValueString"].ToString();
                    }

                    if (iRow["KeyName"].ToString() == "Payed VAT account")
                    {
                        _PayedVATAccount = iRow["ValueString"].ToString();
                    }

                    if (iRow["KeyName"].ToString() == "Incomes account for free accept")
                    {
                        _IncomesAccountForFreeAccept = iRow["ValueString"].ToString();
                    }

                    if (iRow["KeyName"].ToString() == "Payed excise account")
                    {
                        _PayedExciseAccount = iRow["ValueString"].ToString();
                    }
                }

                if (iRow["KeyName"].ToString() == "Always reflect information in accounting entries after performing a managerial operation")
                {
                    ReflectInformationInEntries = MyDORVOTRO_Tools.GetBooleanValue(iRow["ValueString"].ToString());
                }
            }

            if (OmmitAccount)
            {
                return true;
            }
            {
                DataTable DT = new DataTable();
                string
                    SQLString =
                        "SELECT [OA_AccountsID],[Account] FROM [OA_Accounts] WHERE [Account] IN (N'" + _ParentAccountForSeller.Trim().Replace("'", "''") +
                        "',N'" + _PayedVATAccount.Trim().Replace("'", "''") + "',N'" + _IncomesAccountForFreeAccept.Trim().Replace("'", "''") + "',N'" + _PayedExciseAccount.Trim().Replace("'", "''") + "')";

                if (!MyDORVOTRO_Tools.FillDataTableFromDatabase(SQLString, DT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                    ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans))
                {
                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription
                        , MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error
                        , System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name
                        , "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
                foreach (DataRow iRow in DT.Rows)
                {
                    // Each result row is compared by exact text with all four codes, so two keys
                    // that hold the same code both receive its ID.
                    if (iRow["Account"].ToString() == _ParentAccountForSeller)
                    {
                        _OA_ParentAccountForSellerID = MyDORVOTRO_Tools.GetIntValue(iRow["OA_AccountsID"].ToString());
                    }

                    if (iRow["Account"].ToString() == _PayedVATAccount)
                    {
                        _OA_PayedVATAccountID = MyDORVOTRO_Tools.GetIntValue(iRow["OA_AccountsID"].ToString());
                    }

                    if (iRow["Account"].ToString() == _IncomesAccountForFreeAccept)
                    {
                        _OA_IncomesAccountForFreeAcceptID = MyDORVOTRO_Tools.GetIntValue(iRow["OA_AccountsID"].ToString());
                    }

                    if (iRow["Account"].ToString() == _PayedExciseAccount)
                    {
                        _OA_PayedExciseAccountID = MyDORVOTRO_Tools.GetIntValue(iRow["OA_AccountsID"].ToString());
                    }
                }
            }
            return true;
        }

		/// <summary>
		/// Numbers restart every calendar year for each transaction type. The result is the largest
		/// stored number for the type in the year of DocumentDate, plus 1. For a date in year Y the
		/// range runs from Y-1-1 inclusive to (Y+1)-1-1 exclusive; if that year's largest number is
		/// 41, the result is 42. It returns 0 when the transaction type cannot be found.
		/// </summary>
		public int GetNewNumericDocumentNumber(DateTime DocumentDate)
		{
			int Year=DocumentDate.Year;
			if (!GetTransactionTypeForAcceptOperation())
				return 0;
			//за следващ номер се взима максималния в дадената година за типа операция
			string SELECTstring="SELECT MAX(NumericDocumentNumber) FROM [OA_Transactions]"
                                + " WHERE [OA_TransactionTypesID]=" + OA_TransactionTypesID.ToString()
                                + " AND [DocumentDate]>='" + Year.ToString() + "-1-1' AND [DocumentDate]<'"
                                + (Year + 1).ToString() + "-1-1'";			
			return MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(SELECTstring,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection
																	,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans)
																	.ToString())+1;
		}

		/// <summary>
		/// Counts records of the accept type in the same calendar year that carry this number. A
		/// non-zero ExcludeOA_TransactionsID leaves that record out, so checking a saved document
		/// against itself gives false. A missing transaction type also gives false.
		/// </summary>
		public bool AlreadyExistsNumericDocumentNumber(int ExcludeOA_TransactionsID,DateTime DocumentDate, int NumericDocumentNumber)
		{
			int Year=DocumentDate.Year;
			if (!GetTransactionTypeForAcceptOperation())
				return false;
			string SELECTstring="SELECT COUNT(*) AS CNT FROM [OA_Transactions]"
								+" WHERE [NumericDocumentNumber]="+NumericDocumentNumber.ToString()
								+" AND [OA_TransactionTypesID]="+OA_TransactionTypesID.ToString()
                                + " AND [DocumentDate]>='" + Year.ToString() + "-1-1' AND [DocumentDate]<'"
                                + (Year + 1).ToString() + "-1-1'"
								+(ExcludeOA_TransactionsID!=0?"  AND [OA_TransactionsID]<>"+ExcludeOA_TransactionsID.ToString():"");
			int _Res= MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(SELECTstring,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection
																	,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans)
																	.ToString());
			if (_Res>0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Copies the fields into the main row before saving. Every ID of 0 and every empty
		/// external number becomes DBNull, so foreign-key columns never hold 0. It fails with error
		/// 51146 when there is no main row, and it also fails when the transaction type cannot be
		/// found.
		/// </summary>
		private bool SetProperties()
		{
			if (DataTable_.Rows.Count==0)
			{
				ActiveDatabase.ErrorAdd(51146,"",RecordVisualizer(),"",ErrorTypeENUM.ErrorType_Error
						,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
						,"GetProperties","DORVOTRO_Accounting",0);
				return false;
			}
			if (!GetTransactionTypeForAcceptOperation())
				return false;


			// Documents saved here are never opening balances, and TransactionDate follows the
			// document date.
			DataTable_.Rows[0]["IsStartBalance"] = 0;
            DataTable_.Rows[0]["DocumentDate"]=_DocumentDate;
            DataTable_.Rows[0]["TransactionDate"] = _DocumentDate;
            // The transaction's date is set here only while it has no entries;
            // CreateTransactionEntries sets it together with the entries.
            if (BOTransaction.EntriesListView.Rows.Count == 0)
            {
                BOTransaction.TransactionDate = _DocumentDate;
            }

			if (_SellerID==0)
				DataTable_.Rows[0]["SellerID"]=DBNull.Value;
			else
				DataTable_.Rows[0]["SellerID"]=_SellerID;

			if (_SupplierID==0)
				DataTable_.Rows[0]["SupplierID"]=DBNull.Value;
			else
				DataTable_.Rows[0]["SupplierID"]=_SupplierID;

			DataTable_.Rows[0]["SupplierAddress"] = SupplierAddress;
			DataTable_.Rows[0]["Receiver"] = Receiver;
			DataTable_.Rows[0]["ReceiverAddress"] = ReceiverAddress;
			DataTable_.Rows[0]["DocumentComment"] = DocumentComment;
			DataTable_.Rows[0]["NumericDocumentNumber"] = DocumentNumber;
			if (_OA_CostCentreID==0)
				DataTable_.Rows[0]["OA_CostCentreID"]=DBNull.Value;
            else
                DataTable_.Rows[0]["OA_CostCentreID"] = _OA_CostCentreID;

			if (_OA_CurrenciesID==0)
				DataTable_.Rows[0]["OA_CurrenciesID"]=DBNull.Value;
			else
				DataTable_.Rows[0]["OA_CurrenciesID"]=_OA_CurrenciesID;
			// Register-currency documents are stored with rate 1 and not fixed. The fields are
			// changed too, so the object matches what is written.
			if (_OA_CurrenciesID==ActiveDatabase.RegisterCurrenciesID)
			{
				IsRateFixed=false;
				_Rate=1;
			}
			if (_ReceiverAddressesID == 0)
				DataTable_.Rows[0]["ReceiverAddressID"] = System.DBNull.Value;
			else
				DataTable_.Rows[0]["ReceiverAddressID"] = _ReceiverAddressesID;

			if (_SupplierAddressesID==0)
				DataTable_.Rows[0]["SupplierAddressID"]=DBNull.Value;
			else
				DataTable_.Rows[0]["SupplierAddressID"]=_SupplierAddressesID;

			DataTable_.Rows[0]["Rate"] = _Rate;			
			DataTable_.Rows[0]["IsRateFixed"] = IsRateFixed;			
			DataTable_.Rows[0]["Amount"] = _Amount;
			DataTable_.Rows[0]["VAT"] = _VAT;
			DataTable_.Rows[0]["Excise"] = _Excise;
			DataTable_.Rows[0]["RedistributableInvoiceExpense"] = _RedistributableInvoiceExpense;
			DataTable_.Rows[0]["OA_TransactionTypesID"] = OA_TransactionTypesID;

			if (_OA_ParentAccountForSellerID==0)
				DataTable_.Rows[0]["OA_ParentAccountForSellerID"]=DBNull.Value;
			else
				DataTable_.Rows[0]["OA_ParentAccountForSellerID"]=_OA_ParentAccountForSellerID;

			if (_OA_PayedVATAccountID==0)
                DataTable_.Rows[0]["OA_PayedVATAccountID"]=DBNull.Value;
            else
                DataTable_.Rows[0]["OA_PayedVATAccountID"] = _OA_PayedVATAccountID;

			if (_OA_PayedExciseAccountID==0)
				DataTable_.Rows[0]["OA_PayedExciseAccountID"]=DBNull.Value;
			else
				DataTable_.Rows[0]["OA_PayedExciseAccountID"]=_OA_PayedExciseAccountID;
			if (_OA_IncomesAccountForFreeAcceptID == 0)
                DataTable_.Rows[0]["OA_IncomeAccountForFreeSupplyID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_IncomeAccountForFreeSupplyID"] = _OA_IncomesAccountForFreeAcceptID;

			if (RS_Waybill_ID==0)
                DataTable_.Rows[0]["RS_Waybill_ID"]=DBNull.Value;
            else
                DataTable_.Rows[0]["RS_Waybill_ID"] = RS_Waybill_ID;

			if (RS_Waybill_Number=="")
                DataTable_.Rows[0]["RS_Waybill_Number"]=DBNull.Value;
            else
                DataTable_.Rows[0]["RS_Waybill_Number"] = RS_Waybill_Number;

			if (RS_VAT_ID==0)
                DataTable_.Rows[0]["RS_VAT_ID"]=DBNull.Value;
            else
                DataTable_.Rows[0]["RS_VAT_ID"] = RS_VAT_ID;

			if (RS_VAT_Number=="")
                DataTable_.Rows[0]["RS_VAT_Number"]=DBNull.Value;
            else
                DataTable_.Rows[0]["RS_VAT_Number"] = RS_VAT_Number;
			
			if (RS_TaxDocument_ID==0)
                DataTable_.Rows[0]["RS_TaxDocument_ID"]=DBNull.Value;
            else
                DataTable_.Rows[0]["RS_TaxDocument_ID"] = RS_TaxDocument_ID;

			if (RS_TaxDocument_Number=="")
                DataTable_.Rows[0]["RS_TaxDocument_Number"]=DBNull.Value;
            else
                DataTable_.Rows[0]["RS_TaxDocument_Number"] = RS_TaxDocument_Number;

			DataTable_.Rows[0]["DebitorCreditorVATType"]=_DebitorCreditorVATType;
			DataTable_.Rows[0]["OwnerVATType"]=_OwnerVATType;
			// IsDueDateNULL alone decides between NULL and the date, whatever _DueDate holds.
			if (IsDueDateNULL)
			{
				DataTable_.Rows[0]["DueDate"]=DBNull.Value;
			}
			else
				DataTable_.Rows[0]["DueDate"]=_DueDate;			
			return true;
		}
		/// <summary>
		/// Saves in this order: totals from the lines, fields into the main row, permission and
		/// validation checks, and then, inside one database transaction, the accounting
		/// transaction, the header and lines, and the fixed-asset cards. Any failure after the
		/// transaction has begun rolls it back and returns false. BOTransaction is saved first
		/// because its ID becomes the document's ID.
		/// </summary>
		public bool Update()
		{
			CalculateAmountAndExpenceSums(ref _Amount, ref _RedistributableInvoiceExpense, ref _VAT, ref _Excise);
			if (!SetProperties()) return false;
			if (!ActiveDatabase.IsActionEnable(UpdateAction,ViewName,TableName,DataTable_)) return false;
			if (!CheckProperties(UpdateAction)) return false;

			MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction,ActiveDatabase.isDBCompactEdition,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ref ActiveDatabase.oCeTrans,ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
			
			BOTransaction.ActionSource=GetType().Name;
			if (!BOTransaction.Update(true,false))
			{
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,ref ActiveDatabase.oCeTrans,ref ActiveDatabase.oTrans);
				return false;
			}
			_ID=BOTransaction.ID;
			// The ID is written into the header row, so the header and the lines are saved under
			// the transaction's ID.
			WorkingDataTable[0].Rows[0][IDFieldName]=_ID;


			int i;
            if (BOTransaction.EntriesListView.Columns.Contains("ManagerialSequenceNumber"))
            {
                for (i = 0; i < ItemsView.Rows.Count; i++)
                {
                    //нулиране за подхващане при слепване
                    ItemsView.Rows[i]["OA_EntriesID"] = DBNull.Value;
                }
                for (int k = 0; k < BOTransaction.EntriesListView.Rows.Count; k++)
                {
                    int ManagerialSequenceNumber = MyDORVOTRO_Tools.GetIntValue(BOTransaction.EntriesListView.Rows[k]["ManagerialSequenceNumber"].ToString());
                    if (ManagerialSequenceNumber > 0)
                    {
                        DataRow[] Rows = ItemsView.Select("[SequenceNumber]=" + ManagerialSequenceNumber.ToString());
                        if (Rows.Length > 0)
                        {
                            Rows[0]["OA_EntriesID"] = BOTransaction.EntriesListView.Rows[k]["OA_EntriesID"];
                        }
                    }
                }
                // The line view is not written by the save, so its edits are accepted locally; the
                // values reach the database through Fill_ItemsDataTable below.
                ItemsView.AcceptChanges();
            }
			// Lines are matched by OA_ManagerialEntriesID, the key that the view and the table
			// share.
			Fill_ItemsDataTable("OA_ManagerialEntriesID");
			Fill_InvoiceExpensesItemsDataTable();
			// Permissions for the current action are written into the slots before the save call.
			ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(),MySaveDataToDatabase);
			bool Result=MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(1,ref _ID,-1,"",MySaveDataToDatabase,WorkingDataTable,
						ActiveDatabase.DBCeConnection,ActiveDatabase.oCeTrans,
						ActiveDatabase.DBConnection,ActiveDatabase.oTrans,
						ActiveDatabase.CommandTimeout,
						ActiveDatabase.MakeActionLog,ActiveDatabase.OA_UsersID,
						GetType().Name);

			if (!Result)
			{
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,ref ActiveDatabase.oCeTrans,ref ActiveDatabase.oTrans);
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,"Error!",RecordVisualizer()+MyDORVOTRO_Tools.ErrorDescription
					,MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error
					,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
					,"Update","DORVOTRO_Accounting",0);
				return false;
			}

			//Корекция на записите за включените в операцията ДМА
			if (!Fill_AssetsInformation())
			{
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,ref ActiveDatabase.oCeTrans,ref ActiveDatabase.oTrans);
				return false;
			}
			MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction,ActiveDatabase.isDBCompactEdition,ref ActiveDatabase.oCeTrans,ref ActiveDatabase.oTrans);
			return true;
		}

		/// <summary>
		/// Loads the document in delete mode, which also reads its BOTransaction, and then removes
		/// it. Nothing is removed if the load fails.
		/// </summary>
		public bool Delete(int pID,DataBase pActiveDataBase)
		{
			_ID=pID;
			ActiveDatabase=pActiveDataBase;
			if (!GetProperties(ActionTypeENUM.ActionType_Delete))
			{
				return false;
			}
			return RealDelete();			
		}
		
		/// <summary>
		/// The one-to-many save call runs first and BOTransaction.Delete runs second. Both share
		/// the transaction begun here, so a failure in either rolls back both. Slot 0 is flagged
		/// OnlyCheckPermissions before the save call.
		/// </summary>
		private bool RealDelete()
		{
			UpdateAction = ActionTypeENUM.ActionType_Delete;	
			
			if(!ActiveDatabase.IsActionEnable(UpdateAction,ViewName,TableName,DataTable_)) return false;

			MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction,ActiveDatabase.isDBCompactEdition,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ref ActiveDatabase.oCeTrans,ref ActiveDatabase.oTrans,ActiveDatabase.CommandTimeout);

			MySaveDataToDatabase[0].OnlyCheckPermissions=true;
					
			ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(),MySaveDataToDatabase);
			bool Result=MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(2,ref _ID,-1,"Code",MySaveDataToDatabase,WorkingDataTable
									,ActiveDatabase.DBCeConnection,ActiveDatabase.oCeTrans,ActiveDatabase.DBConnection,ActiveDatabase.oTrans,ActiveDatabase.CommandTimeout
									,ActiveDatabase.MakeActionLog,ActiveDatabase.OA_UsersID
									,GetType().Name);
			if (!Result)
			{
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,ref ActiveDatabase.oCeTrans,ref ActiveDatabase.oTrans);
				ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,"Error!",RecordVisualizer()+MyDORVOTRO_Tools.ErrorDescription
					,MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error
					,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
					,"RealDelete","DORVOTRO_Administrate",0);
				return false;
			}

			BOTransaction.ActionSource=GetType().Name;
			if (!BOTransaction.Delete(_ID,ActiveDatabase))
			{
				MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,ref ActiveDatabase.oCeTrans,ref ActiveDatabase.oTrans);
				return false;
			}

			// The commit is called with IsExternalDBTransaction, so a transaction opened outside
			// this method is left for its owner to commit.
			MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction,ActiveDatabase.isDBCompactEdition,ref ActiveDatabase.oCeTrans,ref ActiveDatabase.oTrans);
			return true;
		}

		/// <summary>
		/// Returns the live line table, not a copy, so a caller's edits go through the column
		/// handlers.
		/// </summary>
		public DataTable GetDataTableItems()
		{
			return ItemsView;				
		}


		/// <summary>
		/// Returns the live expense table that ExpenseCostSharing and the copy methods fill.
		/// </summary>
		public DataTable GetDataTableInvoiceExpensesSharingItems()
		{
			return InvoiceExpensesItemsView;				
		}

		/// <summary>
		/// Prefix for error texts: with _ID 15 and DocumentNumber 42 it gives OA_TransactionsID=15
		/// [42] followed by a newline.
		/// </summary>
		private string RecordVisualizer()
		{
			return IDFieldName+"="+_ID.ToString()+" ["+DocumentNumber+"]\n";
		}

		/// <summary>
		/// Evaluation copies cap documents that are not opening balances at 200. Adding is refused
		/// once 200 exist, while updating is refused only above 200, since the edited document is
		/// already counted. A due date that is present must not fall before the document date;
		/// times of day are ignored, so a due date on the same day passes.
		/// </summary>
		private bool CheckProperties(ActionTypeENUM UpdateAction)
		{
			if (ActiveDatabase.EvaluationCopy && UpdateAction!=ActionTypeENUM.ActionType_Delete)
			{
				string _HelpStr=MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_Transactions WHERE IsStartBalance=0"
								,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.ConnectionTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
				if ((UpdateAction==ActionTypeENUM.ActionType_Addnew && MyDORVOTRO_Tools.GetIntValue(_HelpStr) >= 200)
					||(UpdateAction==ActionTypeENUM.ActionType_Update && MyDORVOTRO_Tools.GetIntValue(_HelpStr) >  200))
				{
					ActiveDatabase.ErrorAdd(51205,"","<T>You have reached the maximum number of transactions allowed.</T>"+" (200)"
						,"",ErrorTypeENUM.ErrorType_Permission
						,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
						,"CheckProperties","DORVOTRO_Accounting",0);
					return false;
				}
			}

			if (!IsDueDateNULL)
			{
				DateTime _HelpDate = this.DueDate;
				if (_HelpDate.Date < this.DocumentDate.Date)
				{
					ActiveDatabase.ErrorAdd(51234,"","<T>Due date</T> [" + DueDate.ToString("dd.MM.yyyy") + "] < <T>Document date</T> [" + DocumentDate.ToString("dd.MM.yyyy")
						,"",ErrorTypeENUM.ErrorType_Permission
						,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
						,"CheckProperties","DORVOTRO_Accounting",0);
					return false;
				}

			}

			return true;
		}


		/// <summary>
		/// Recomputes the cached totals and raises TotalsChangedEvent with them, but only when at
		/// least one handler is attached.
		/// </summary>
		private void RiseTotalsEvent()
		{
			if (TotalsChangedEvent!=null)
			{
				CalculateAmountAndExpenceSums(ref _Amount, ref _RedistributableInvoiceExpense, ref _VAT, ref _Excise);
				TotalsChangedEvent(_Amount,_RedistributableInvoiceExpense,_VAT,_Excise);
			}
		}
		/// <summary>
		/// Sums Amount, VAT and Excise over lines that are not deleted. The redistributable expense
		/// counts only services (Item type 2) marked as invoice expense, each as its amount without
		/// VAT rounded to cents, so a line of 120 with VAT 20 adds 100. The parameters shadow the
		/// fields of the same names, so a caller that passes locals leaves the cached totals
		/// untouched.
		/// </summary>
		public void CalculateAmountAndExpenceSums(ref double Amount,ref double _RedistributableInvoiceExpense,ref double _VAT, ref double _Excise)
		{
			Amount=0;
			_RedistributableInvoiceExpense=0;
			_VAT=0;
			_Excise=0;
			foreach (DataRow iRow in ItemsView.Rows)
			{
				if (iRow.RowState!=DataRowState.Deleted)
				{
					Amount+=MyDORVOTRO_Tools.GetDoubleValue(iRow["Amount"].ToString().Trim(),8);
					_VAT+=MyDORVOTRO_Tools.GetDoubleValue(iRow["VAT"].ToString().Trim(),8);
					_Excise+=MyDORVOTRO_Tools.GetDoubleValue(iRow["Excise"].ToString().Trim(),8);
					if (MyDORVOTRO_Tools.GetIntValue(iRow["Item type"].ToString())==2 && MyDORVOTRO_Tools.GetBooleanValue(iRow["Is invoice expense"].ToString()))
					{
						_RedistributableInvoiceExpense+=Math.Round(MyDORVOTRO_Tools.GetDoubleValue(iRow["Amount"].ToString().Trim(),8)-MyDORVOTRO_Tools.GetDoubleValue(iRow["VAT"].ToString().Trim(),8),2);
					}
				}
			}
		}

		/// <summary>
		/// A removed line changes totals and numbering, so both are refreshed.
		/// </summary>
		private void OnRowDelete(object sender, DataRowChangeEventArgs args)
		{
			RiseTotalsEvent();
			ReasignSequenceNumberSequenceNumber();
		}
		private void ReasignSequenceNumberSequenceNumber()
		{
			int n=0;
			for(int i=0;i<ItemsView.Rows.Count;i++)
			{
				if (ItemsView.Rows[i].RowState!=DataRowState.Deleted)
					ItemsView.Rows[i]["SequenceNumber"]=++n;
			}
			ItemsView.AcceptChanges();
		}
		/// <summary>
		/// Fires on NewRow before the row is added, so Count+1 is the next number: with four lines
		/// the new one gets 5. The flag keeps these two writes out of OnColumnChanging.
		/// </summary>
		private void OnTableNewRow(object sender,  DataTableNewRowEventArgs args)
		{
			ResetingFlag=true;
			int NewSequenceNumber=ItemsView.Rows.Count+1;
			args.Row["SequenceNumber"]=NewSequenceNumber;
			args.Row["VATRate"]=GenerateVATRate(_OwnerVATType,MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()),_DebitorCreditorVATType);
			ResetingFlag=false;
		}

		/// <summary>
		/// Handles only a change of item on an invoice-expense row; exceptions are swallowed and
		/// the flag is always cleared at the end.
		/// </summary>
		private void OnInvoiceExpensesColumnChanging(object sender,  DataColumnChangeEventArgs args)
		{
			if (ResetingFlag) return;
			try
			{
				switch (args.Column.ColumnName)
				{
					case "OA_ItemsID":
						if (!SetInvoiceExpensesOA_ItemsID(args.ProposedValue.ToString(),args.Row))
						{
							// On failure the proposed value is replaced with the row's current
							// value, which SetInvoiceExpensesOA_ItemsID has just reset to 0, so
							// the row ends with no item.
							args.ProposedValue = args.Row[args.Column.ColumnName];
							ResetingFlag=true;
						}
						break;
				}
			}
			catch {}
			ResetingFlag=false;
		}

		/// <summary>
		/// Gives VATRate only when all three VAT types are 0, and 0 when any type is set.
		/// </summary>
		private int GenerateVATRate(int OwnerVATType, int ItemVATType, int DebitorCreditorVATType)
		{
			if(OwnerVATType!=0 || ItemVATType!=0 || DebitorCreditorVATType!=0)
				return 0;
			else
				return VATRate;
		}
		/// <summary>
		/// Keeps each line consistent while it is edited. Each case sets ResetingFlag before
		/// writing other columns, so the nested ColumnChanging calls from those writes return at
		/// once; exceptions are swallowed and the flag is cleared on exit. Where a case writes the
		/// column that is changing, it writes it first: during ColumnChanging the row still holds
		/// the old value, and the formulas that follow read the row.
		/// </summary>
		private void OnColumnChanging(object sender, DataColumnChangeEventArgs args)
		{
			double ddd1=1;
			double ddd2=1;
			
			if (ResetingFlag)
				return;
            
			try
			{			
				switch(args.Column.ColumnName)
                {
					case "OA_ItemsID":
						// On failure SetOA_ItemsID has reset the row's OA_ItemsID to 0, and that
						// becomes the stored value. In both outcomes the line is then recomputed:
						// excise and amount from the quantity when it is non-zero, VATRate from
						// the item's VAT type, and VAT from the amount.
						if (!SetOA_ItemsID(args.ProposedValue.ToString(),args.Row))
						{
							args.ProposedValue = args.Row[args.Column.ColumnName];
							ResetingFlag=true;
						}
						//Изчисляване на новите стойности - Количество,Акциз,Сума,ДДС
						ResetingFlag=true;
						if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(),8)!=0)
						{
							args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(),8)
								*MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString(),8),2);
							args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(),8)
								*MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(),8),2);
						}
						args.Row["VAT"] = 0;
						args.Row["VATRate"]=GenerateVATRate(_OwnerVATType,MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()),_DebitorCreditorVATType);
						if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(),8) != 0)
						{
							// VAT contained in a gross amount: Amount/(1+100/VATRate), which
							// equals Amount*VATRate/(100+VATRate). With amount 37.50 at rate 18
							// this gives 37.50*18/118 = 5.72.
							args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(),8)/
								(1+100/MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(),8)),2);
						}
						RiseTotalsEvent();

						break;
					case "Code":
						// A false result from SetItem makes the proposed value become the row's
						// Code, which SetOA_ItemsID has just set to the item's own code. A code
						// found by GetIDAndWeightByCode is therefore shown as the item's code
						// rather than as the typed text.
						if (!SetItem(args.ProposedValue.ToString(),args.Row))
						{
							args.ProposedValue = args.Row[args.Column.ColumnName];
							ResetingFlag=true;
						}
						//Изчисляване на новите стойности - Количество,Акциз,Сума,ДДС
						ResetingFlag=true;
						if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(),8)!=0)
						{
							args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(),8)
								*MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString(),8),2);
							args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(),8)
								*MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(),8),2);
						}
						args.Row["VAT"] = 0;
						args.Row["VATRate"]=GenerateVATRate(_OwnerVATType,MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()),_DebitorCreditorVATType);
						if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(),8) != 0)
						{
							args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(),8)/
								(1+100/MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(),8)),2);
						}
						RiseTotalsEvent();
						break;
					case "Unit":
						// A failed unit change puts back the row's current Unit. For items with
						// two registration units, RealSetStockUnit has set that to the sale unit.
						if (!SetUnit(args.ProposedValue.ToString(),args.Row,ref ddd1,ref ddd2))
						{
							args.ProposedValue = args.Row[args.Column.ColumnName];
							ResetingFlag=true;
						}
						ResetingFlag=true;
						RiseTotalsEvent();
						break;
					case "OA_StockUnitsID":
						if (!SetOA_StockUnitsID(args.ProposedValue.ToString(),args.Row,ref ddd1,ref ddd2))
						{
							args.ProposedValue = args.Row[args.Column.ColumnName];
							ResetingFlag=true;
						}
						ResetingFlag=true;
						RiseTotalsEvent();
						break;
					case "Quantity":
						// Amount is Quantity*Price rounded to cents, so 3*12.50 gives 37.50. A
						// zero quantity keeps the amount, except for services (type 2), whose
						// amount becomes the price, so a service line can be priced without a
						// quantity. Excise is always Quantity*ExciseRate, which is 0 for a zero
						// quantity.
						ResetingFlag=true;
						args.Row["Quantity"]=MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(),8);
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(),8)!=0)
						{
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8), 2);
						}
						else
						{
                            if (MyDORVOTRO_Tools.GetIntValue(args.Row["Item type"].ToString()) == 2)
                            {
                                args.Row["Amount"] = MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8);
                            }
						}
						args.Row["Excise"]=Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(),8)*MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString(),8),2);
						args.Row["VAT"] = 0;
						if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(),8) != 0)
						{
							args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(),8)/
								(1+100/MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(),8)),2);
						}
						RiseTotalsEvent();
						break;
					case "Price":
						// With a quantity, Amount is Quantity*Price. With quantity 0 and a
						// non-zero price, Amount takes the price and lines that are not services
						// get quantity 1, so entering 50 on an empty goods line gives quantity 1
						// and amount 50. That quantity write happens with the flag set, so it
						// triggers no further recalculation.
						ResetingFlag=true;
						args.Row["Price"]=MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(),8);
						if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(),8)!=0)
						{
							args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(),8)*MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(),8),2);
						}
						else 
						{
							if (MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(),8)!=0)
							{
								args.Row["Amount"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(),8);
                                if (MyDORVOTRO_Tools.GetIntValue(args.Row["Item type"].ToString()) != 2)
                                {
                                    args.Row["Quantity"] = 1;
                                }
							}
						}
						args.Row["VAT"] = 0;
						if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(),8) != 0)
						{
							args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(),8)/
								(1+100/MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(),8)),2);
						}
						RiseTotalsEvent();
						break;
					case "Amount":
						// The amount is rounded to cents and the unit price derived from it: 100
						// over quantity 8 gives 12.5. Without a quantity the price becomes 0.
						ResetingFlag=true;
						args.Row["Amount"]= Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(),8),2);
						args.Row["Price"]=0;
						if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(),8)!=0)
						{
							args.Row["Price"]=MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(),8)
								/MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(),8);
						}
						args.Row["VAT"] = 0;
						if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(),8) != 0)
						{
							args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(),8)/
								(1+100/MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(),8)),2);
						}
						RiseTotalsEvent();
						break;
					case "ExciseRate":
						// Excise follows the new rate only when there is a quantity; with quantity
						// 0 the old excise stays.
						ResetingFlag=true;
						args.Row["ExciseRate"]=MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(),8);
						if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(),8)!=0)
						{
							args.Row["Excise"]=Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(),8)*MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString(),8),2);
						}
						RiseTotalsEvent();
						break;
					case "Excise":
						// Entered excise drives the rate: 1.20 over quantity 3 gives 0.4, and the
						// rate is 0 when there is no quantity. This case raises no totals event.
						ResetingFlag=true;
						args.Row["Excise"]=Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(),8),2);
						args.Row["ExciseRate"]=0;
						if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(),8)!=0)
						{
							args.Row["ExciseRate"]=MyDORVOTRO_Tools.GetDoubleValue(args.Row["Excise"].ToString(),8)
								/MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(),8);
						}
						ResetingFlag=false;
						break;
					case "VATRate":
						// A manually entered rate recomputes VAT from the current amount; a rate
						// of 0 leaves VAT at 0.
						ResetingFlag=true;
						args.Row["VATRate"]=MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(),8);
						args.Row["VAT"] = 0;
						if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(),8) != 0)
						{
							args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(),8)/
								(1+100/MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(),8)),2);
						}
						RiseTotalsEvent();
						break;
					case "VAT":
						// Manual VAT is kept as entered, rounded to cents. Nothing else is
						// recomputed, so it can differ from what the rate would give.
						ResetingFlag=true;
						args.Row["VAT"]=Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(),8),2);
						RiseTotalsEvent();
						break;
					case "Supplier item code":
                        // Only a real change is handled. Clearing the code clears the supplier's
                        // item name and unit. A code on a line without an item fills the line from
                        // the latest line of this supplier with that code in another transaction,
                        // copying item, units, price, rates, types and register account. A line
                        // that already has an item keeps everything.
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
                                    DataTable DT = GetDataTableBySupplierIDAndItemCode(SupplierID, args.ProposedValue.ToString(), ActiveDatabase);
                                    if (DT.Rows.Count > 0)
                                    {
                                        args.Row["OA_ItemsID"] = DT.Rows[0]["OA_ItemsID"];
                                        args.Row["OA_StockUnitsID"] = DT.Rows[0]["OA_StockUnitsID"];
                                        args.Row["Supplier item name"] = DT.Rows[0]["Seller item"];
                                        args.Row["Supplier item unit"] = DT.Rows[0]["Seller unit"];
                                        args.Row["Supplier item VAT type"] = DT.Rows[0]["SupplierItemVATType"];

                                        args.Row["Code"] = DT.Rows[0]["Item code"];
                                        args.Row["Item"] = DT.Rows[0]["Item name"];
                                        args.Row["Unit"] = DT.Rows[0]["Stock unit"];
                                        args.Row["Price"] = DT.Rows[0]["Price"];
                                        args.Row["VATRate"] = DT.Rows[0]["VATRate"];
                                        args.Row["ExciseRate"] = DT.Rows[0]["ExciseRate"];
                                        args.Row["Item type"] = DT.Rows[0]["Item type"];
                                        args.Row["Item VAT type"] = DT.Rows[0]["VAT type"];
                                        args.Row["OA_AccountsID"] = DT.Rows[0]["OA_AccountsID"];
                                        args.Row["Register parent account"] = DT.Rows[0]["Account"];
                                    }
                                }
                            }
                        }
						break;
					case "Register parent account":
						// The account is found only by exact code. The ID is written first, and
						// the text is then kept or emptied according to that ID.
						ResetingFlag=true;
						//OA_AccountsID се открива само при пълно съвпадение на сметката.
						args.Row["OA_AccountsID"]=MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [Account] = N'"+MyDORVOTRO_Tools.CorrectForTSQLLike(args.ProposedValue.ToString())+"'"
							,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans));
						//при не открита сметка очистване на името
						if (MyDORVOTRO_Tools.GetIntValue(args.Row["OA_AccountsID"].ToString()) == 0)
						{
							args.Row["Register parent account"]="";
						}
						else
						{
							args.Row["Register parent account"]=args.ProposedValue.ToString();
						}
						break;
					case "OA_AccountsID":
						// Reverse of the previous case: the account text is looked up from the new
						// ID, and an unknown ID gives an empty text.
						ResetingFlag=true;
						args.Row["Register parent account"]=MyDORVOTRO_Tools.GetValue("SELECT [Account] FROM [OA_Accounts] WHERE [OA_AccountsID] = "+MyDORVOTRO_Tools.GetIntValue(args.ProposedValue.ToString()).ToString()
							,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
						args.Row["OA_AccountsID"]=MyDORVOTRO_Tools.GetIntValue(args.ProposedValue.ToString());
						break;
					case "Is invoice expense":
						//При ръчна промяна:
						ResetingFlag=true;
						// The flag changes the redistributable expense, so the totals are raised
						// again.
						args.Row["Is invoice expense"]=args.ProposedValue;
						RiseTotalsEvent();
						break;
					case "Item type":
						//Ръчна промяна само при OA_ItemsID=NULL
						if (MyDORVOTRO_Tools.GetIntValue(args.Row["OA_ItemsID"].ToString())==0)
						{
							// With an item selected the case writes nothing and raises no totals
							// event; the proposed value is still applied to the column after the
							// handler returns.
							ResetingFlag=true;
							args.Row["Item type"]=args.ProposedValue;
							RiseTotalsEvent();
						}
						break;
					case "Supplier item VAT type":
						//При ръчна промяна:
						ResetingFlag=true;
						// Lines without an item take VATRate from the supplier's item VAT type,
						// and lines with an item from the item's own VAT type; VAT is then
						// recomputed. No totals event is raised.
						args.Row["Supplier item VAT type"]=args.ProposedValue;
						if (MyDORVOTRO_Tools.GetIntValue(args.Row["OA_ItemsID"].ToString())==0)
						{
							args.Row["VATRate"]=GenerateVATRate(_OwnerVATType,MyDORVOTRO_Tools.GetIntValue(args.Row["Supplier item VAT type"].ToString()),_DebitorCreditorVATType);
						}
						else
						{
							args.Row["VATRate"]=GenerateVATRate(_OwnerVATType,MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()),_DebitorCreditorVATType);
						}
						args.Row["VAT"] = 0;
						if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(),8) != 0)
						{
							args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(),8)/
								(1+100/MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(),8)),2);
						}
						
						break;
                }
			}
			catch { }
			ResetingFlag=false;
		}

		/// <summary>
		/// Fills item code and name of an invoice-expense row from OA_Items. 0 or an empty value
		/// clears them and counts as success, while an unknown ID clears them and returns false.
		/// ResetingFlag is left set for the caller to clear.
		/// </summary>
		private bool SetInvoiceExpensesOA_ItemsID(string NewValue,DataRow CurrentRow)
		{
			DataTable MyDataTable=new DataTable();
			ResetingFlag=true;
			if (NewValue=="0" || NewValue=="")
			{
				CurrentRow["OA_ItemsID"]=0;
				CurrentRow["Code"]="";
				CurrentRow["Item"]="";
			}
			else
			{
				string SQLString="SELECT [OA_ItemsID], [Code], [Name] FROM [OA_Items] WHERE OA_ItemsID = '"+NewValue.Replace("'","''")+"'";
				MyDORVOTRO_Tools.FillDataTableFromDatabase(SQLString, MyDataTable,
					ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
				if (MyDataTable.Rows.Count!=0)
				{
					CurrentRow["OA_ItemsID"]=MyDataTable.Rows[0]["OA_ItemsID"];
					CurrentRow["Code"]=MyDataTable.Rows[0]["Code"];
					CurrentRow["Item"]=MyDataTable.Rows[0]["Name"];
				}
				else
				{
					CurrentRow["OA_ItemsID"]=0;
					CurrentRow["Code"]="";
					CurrentRow["Item"]="";
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 0 or an empty value clears every item-derived column and succeeds. Otherwise Int32.Parse
		/// converts the text; non-numeric text throws before anything is written and ends in the
		/// caller's empty catch. A loaded item fills code, name, unit, account, type and VAT type.
		/// An unknown ID clears code and name and returns false.
		/// </summary>
		private bool SetOA_ItemsID(string NewValue,DataRow CurrentRow)
		{
			Item MyItem = new Item();
			ResetingFlag=true;
			if (NewValue=="0" || NewValue == "")
			{
				CurrentRow["OA_ItemsID"]=0;
				CurrentRow["Code"]="";
				CurrentRow["Item"]="";
				CurrentRow["OA_StockUnitsID"]=0;
				CurrentRow["Unit"]="";
				CurrentRow["Item VAT type"]=0;
				CurrentRow["ExciseRate"]=0;
				CurrentRow["Has a double registration unit"]=DBNull.Value;
				CurrentRow["Register unit"]="";	
				CurrentRow["OA_StockUnitsIDRegisterUnit"]=DBNull.Value;
				CurrentRow["Quantity in register unit"]=DBNull.Value;
			}
			else if (MyItem.GetByID(Int32.Parse(NewValue),ActiveDatabase))
				{
					CurrentRow["OA_ItemsID"]=MyItem.ID;
					CurrentRow["Code"]=MyItem.Code;
					CurrentRow["Item"]=MyItem.Name;
					CurrentRow["OA_StockUnitsID"]=MyItem.OA_StockUnitsID;
					CurrentRow["Unit"]=MyItem.Unit;
					CurrentRow["OA_AccountsID"]=MyItem.OA_AccountsID;
					CurrentRow["Item type"]=MyItem.ItemType;
                    CurrentRow["Register parent account"]=MyItem.RegisterParentAccount;
					CurrentRow["Item VAT type"]=MyItem.VATType;
					// The item's excise rate is per excise unit. It is divided by that unit's
					// register rate and then by _Rate: 10 per excise unit with register rate 2 and
					// _Rate 1 gives 5. With _Rate 0 the previous ExciseRate stays.
					if (_Rate!=0)
					{
						CurrentRow["ExciseRate"]=MyItem.ExciseRate/MyItem.StockRegisterRate(MyItem.OA_StockUnitsID_ExciseUnit)/_Rate;
					}
					// Items with two registration units are entered in their sale unit, and the
					// register unit is kept alongside. CheckInputsForTransaction then requires
					// Quantity in register unit whenever a quantity is given.
					if (MyItem.HasDoubleRegisterUnit)
					{
						CurrentRow["Unit"]=MyItem.SaleUnit;
						CurrentRow["OA_StockUnitsID"]=MyItem.OA_StockUnitsID_SaleUnit;
						CurrentRow["Has a double registration unit"]=MyItem.HasDoubleRegisterUnit;
						CurrentRow["Register unit"]=MyItem.Unit;
						CurrentRow["OA_StockUnitsIDRegisterUnit"]= MyItem.OA_StockUnitsID;
					}
					else
					{
						CurrentRow["Has a double registration unit"]=DBNull.Value;
						CurrentRow["Register unit"]="";	
						CurrentRow["OA_StockUnitsIDRegisterUnit"]=DBNull.Value;
						CurrentRow["Quantity in register unit"]=DBNull.Value;
					}
					if (MyItem.ItemType!=ItemTypeENUM.Service)
					{//сигурност за показателя Разноска - Услуга
						CurrentRow["Is invoice expense"] = false;
					}
				}
			else
			{
				CurrentRow["OA_ItemsID"]=0;
				CurrentRow["Code"]="";
				CurrentRow["Item"]="";
				return false;
			}
			return true;
		}

		/// <summary>
		/// Tries GetIDAndWeightByCode first, which also returns a quantity. When it succeeds, the
		/// quantity is written with the flag cleared, so the Quantity case runs and recomputes the
		/// line. Otherwise the text is looked up as an exact item Code, and an unknown code is
		/// logged as error 51111 with the line position. Empty text is accepted without any change.
		/// </summary>
		private bool SetItem(string NewValue, DataRow CurrentRow)
		{ //Използва се при подбор по код
			Item MyItem = new Item();
			string Change_OA_ItemsID="";
			double Change_Quantity=0;
			ResetingFlag=true;
			if (NewValue =="")
			{return true;}
			
			Change_OA_ItemsID = MyItem.GetIDAndWeightByCode(NewValue, ref Change_Quantity, ActiveDatabase);
			if (Change_OA_ItemsID !="" && SetOA_ItemsID(Change_OA_ItemsID,CurrentRow))
			{
				ResetingFlag=false;
				CurrentRow["Quantity"]=Change_Quantity;
				ResetingFlag=true;
				// The item is already set; the false result tells OnColumnChanging to replace the
				// typed text with the item's code.
				return false;
			}
			Change_OA_ItemsID = MyDORVOTRO_Tools.GetValue("OA_ItemsID", "OA_Items", "Code =N'"+NewValue.Replace("'","''")+"'"
													, ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
			if (Change_OA_ItemsID == "")
			{
				ActiveDatabase.ErrorAdd(51111,"","["+NewValue+"] "+"<T>Record is not in table or user have no permissions to read this record.</T>"+TransactionsID_AndEntryIndexMessage(CurrentRow)
					,"",ErrorTypeENUM.ErrorType_Error
					,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
					,"SetItem","DORVOTRO_Accounting",0);
				return false;
			}
			return SetOA_ItemsID(Change_OA_ItemsID,CurrentRow);
		}

		private bool SetCode(string NewValue, DataRow CurrentRow)
		{
			string Change_OA_ItemsID="";
			ResetingFlag=true;
			if (NewValue =="")
			{return true;}
			
			Change_OA_ItemsID = MyDORVOTRO_Tools.GetValue("OA_ItemsID", "OA_Items", "Code =N'"+NewValue.Replace("'","''")+"'"
													, ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
			if (Change_OA_ItemsID == "")
			{
				ActiveDatabase.ErrorAdd(51111,"","["+NewValue+"] "+"<T>Record is not in table or user have no permissions to read this record.</T>"+TransactionsID_AndEntryIndexMessage(CurrentRow)
					,"",ErrorTypeENUM.ErrorType_Error
					,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
					,"SetCode","DORVOTRO_Accounting",0);
				return false;
			}
			return SetOA_ItemsID(Change_OA_ItemsID,CurrentRow);
		}
		
		//Актуализиране на мярката по избор на единица
		private bool SetUnit(string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
		{
			PrevRate=1;NewRate=1;
			ResetingFlag=true;
			int ItemID=MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString());
			if (NewValue =="")
			{
				return true;
			}
			if (ItemID==0)
			{
				return true;
			}
			
			string NewOA_StockUnitsID="";
			NewOA_StockUnitsID = MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits", "Unit =N'"+NewValue.Replace("'","''")+"'"
				, ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
			if (NewOA_StockUnitsID =="")
			{
				ActiveDatabase.ErrorAdd(51159,"","["+NewValue+"] "+"<T>Record is not in table or user have no permissions to read this record.</T>"+TransactionsID_AndEntryIndexMessage(CurrentRow)
					,"",ErrorTypeENUM.ErrorType_Error
					,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
					,"SetUnit","DORVOTRO_Accounting",0);
				return false;
			}
			int PrevOA_StockUnitsID=MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_StockUnitsID"].ToString());
			CurrentRow["OA_StockUnitsID"] = NewOA_StockUnitsID;
			if (RealSetStockUnit(ItemID,NewOA_StockUnitsID,CurrentRow,ref PrevRate,ref NewRate))
				return true;

			CurrentRow["OA_StockUnitsID"] = PrevOA_StockUnitsID;
			return false;
		}

		/// <summary>
		/// ID counterpart of SetUnit: it writes the unit's name for the new ID and applies it
		/// through RealSetStockUnit. ResetPrices and RecalculateExcise assign this column to itself
		/// to reach this path.
		/// </summary>
		private bool SetOA_StockUnitsID(string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
		{
			PrevRate=1;NewRate=1;
			ResetingFlag=true;
			int ItemID=MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString());
			if (ItemID==0)
			{
				return true;
			}
			if (NewValue =="")
			{
				return true;
			}
			string NewUnit="";
			NewUnit = MyDORVOTRO_Tools.GetValue("Unit", "OA_StockUnits", "OA_StockUnitsID =" + MyDORVOTRO_Tools.GetIntValue(NewValue).ToString()
				, ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
			CurrentRow["Unit"]=NewUnit;
			return RealSetStockUnit(ItemID,NewValue,CurrentRow,ref PrevRate,ref NewRate);
		}

		/// <summary>
		/// For an item with two registration units the line is forced back to its sale unit and
		/// false is returned. Otherwise the unit name is written and the excise rate is rescaled to
		/// the new unit: item rate / register rate of the excise unit * register rate of the new
		/// unit / _Rate. Rate 0.5 with register rates 1 and 12 at _Rate 1 gives 6, and quantity 2
		/// then gives excise 12.00.
		/// </summary>
		private bool RealSetStockUnit(int OA_ItemsID	//Item.ID
										, string NewValue	//ID на мярката
										, DataRow CurrentRow
										, ref double PrevRate
										, ref double NewRate
										)
		{
			Item MyItem = new Item();
			if (!MyItem.GetByID(OA_ItemsID,ActiveDatabase))
				return false;
			if (MyItem.HasDoubleRegisterUnit)
			{
				CurrentRow["Unit"]=MyItem.SaleUnit;
				CurrentRow["OA_StockUnitsID"]=MyItem.OA_StockUnitsID_SaleUnit;
				return false;
			}
			int  MyiOA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(NewValue);
			if (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_StockUnitsID"].ToString()) != MyItem.OA_StockUnitsID)
			{
				DataRow[] MyRows=MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '"+CurrentRow["OA_StockUnitsID"].ToString()+"'");
				if (MyRows.Length!=0)
					PrevRate = MyDORVOTRO_Tools.GetDoubleValue(MyRows[0]["Measure"].ToString(),8);
			}
			if (MyiOA_StockUnitsID != MyItem.OA_StockUnitsID)
			{
				DataRow[] MyRows=MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '"+MyiOA_StockUnitsID.ToString()+"'");
				if (MyRows.Length!=0)
					NewRate = MyDORVOTRO_Tools.GetDoubleValue(MyRows[0]["Measure"].ToString(),8);
			}
			
			CurrentRow["Unit"]=MyDORVOTRO_Tools.GetValue("[Unit]", "[OA_StockUnits]", "OA_StockUnitsID = " + MyiOA_StockUnitsID.ToString()
				, ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.ConnectionTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
			if (_Rate!=0)
				{
					CurrentRow["ExciseRate"]=MyItem.ExciseRate/
						MyItem.StockRegisterRate(MyItem.OA_StockUnitsID_ExciseUnit)*
						MyItem.StockRegisterRate(MyiOA_StockUnitsID)/_Rate;
				}
			CurrentRow["Excise"]=Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Quantity"].ToString(),8)
				*MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["ExciseRate"].ToString(),8),2);
			return true;
		}

        /// <summary>
        /// Appends the document and line position to error texts. The entry number is the row's
        /// index plus 1, not its SequenceNumber: with _ID 15 and the third row, the text names
        /// transaction 15 and entry number 3, plus the line's OA_ManagerialEntriesID once it is
        /// saved. Without a row, only the prefix and the transaction ID are added.
        /// </summary>
        private string TransactionsID_AndEntryIndexMessage(DataRow CurrentRow = null, string PrefixString = "")
        {
			if(CurrentRow != null)
			{
				int _SequenceNumber=CurrentRow.Table.Rows.IndexOf(CurrentRow)+1;
				return (PrefixString == "" ? "\n" : PrefixString + "\n") + MyDORVOTRO_Tools.GetStringValue((this._ID == 0 ? "" : "OA_TransactionsID [" + this._ID.ToString() + "] "))
               + " " + (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ManagerialEntriesID"].ToString()) == 0 ? "" : "OA_ManagerialEntriesID [" + CurrentRow["OA_ManagerialEntriesID"].ToString() + "]")
				+ " <T>Entry number</T> [" + _SequenceNumber.ToString()+"]";
			}
			else
			{
				return (PrefixString == "" ? "\n" : PrefixString + "\n") + MyDORVOTRO_Tools.GetStringValue((this._ID == 0 ? "" : "OA_TransactionsID [" + this._ID.ToString() + "] "));
			}
		}

		public int ID{get{return _ID;}}
        public bool DocumentalConfirm { get { return _DocumentalConfirm; } }
		/// <summary>
		/// Mirrors ItemsView into the writable OA_ManagerialEntries table, matching rows by
		/// RelTableIdFieldName. Table rows with no key, or whose key is no longer in the view, are
		/// deleted first. Each view row then updates its matching table row, or becomes a new row
		/// when it has no positive key or no match. Zero IDs and empty supplier texts become
		/// DBNull, and view columns map to table columns, for example Supplier item code to
		/// ItemCode.
		/// </summary>
		public void Fill_ItemsDataTable(string RelTableIdFieldName)
		{
			DataRow MyDataRow;
			int i;
			for (i=0;i<ItemsDataTable.Rows.Count;i++)
			{
				if (MyDORVOTRO_Tools.GetIntValue(ItemsDataTable.Rows[i][RelTableIdFieldName].ToString())==0)
				{
					ItemsDataTable.Rows[i].Delete();
				}
				else if(MyDORVOTRO_Tools.FindInDataTable(this.ItemsView,RelTableIdFieldName,ItemsDataTable.Rows[i][RelTableIdFieldName].ToString(),0,false)==-1)
				{
					ItemsDataTable.Rows[i].Delete();
				}
			}
			bool AddNewItem;
			int FoundRowIndex;
			for(i=0; i<ItemsView.Rows.Count; i++)
			{
				AddNewItem = false;
				FoundRowIndex=-1;
				if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i][RelTableIdFieldName].ToString())>0)
				{
					FoundRowIndex = MyDORVOTRO_Tools.FindInDataTable(this.ItemsDataTable,RelTableIdFieldName,ItemsView.Rows[i][RelTableIdFieldName].ToString(),0,false);
				}
				if (FoundRowIndex == -1) 
				{
					AddNewItem=true;
				}
				if (AddNewItem)
					MyDataRow = ItemsDataTable.NewRow();
				else
					MyDataRow = ItemsDataTable.Rows[FoundRowIndex];

				if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_TransactionsID"].ToString()) == 0)
				{
					MyDataRow["OA_TransactionsID"]=DBNull.Value;
				}
				else
				{
					MyDataRow["OA_TransactionsID"] = ItemsView.Rows[i]["OA_TransactionsID"];
				}

				if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_ItemsID"].ToString()) == 0)
				{
					MyDataRow["OA_ItemsID"]=DBNull.Value;
				}
				else
				{
					MyDataRow["OA_ItemsID"] = ItemsView.Rows[i]["OA_ItemsID"];
				}

				if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_StockUnitsID"].ToString()) == 0)
				{
					MyDataRow["OA_StockUnitsID"]=DBNull.Value;
				}
				else
				{
					MyDataRow["OA_StockUnitsID"] = ItemsView.Rows[i]["OA_StockUnitsID"];
				}
				MyDataRow["Amount"] = ItemsView.Rows[i]["Amount"];
				MyDataRow["Price"] = ItemsView.Rows[i]["Price"];
				MyDataRow["Excise"] = ItemsView.Rows[i]["Excise"];
				MyDataRow["ExciseRate"] = ItemsView.Rows[i]["ExciseRate"];
				MyDataRow["Quantity"] = ItemsView.Rows[i]["Quantity"];
				MyDataRow["VAT"] = ItemsView.Rows[i]["VAT"];
				MyDataRow["VATRate"] = ItemsView.Rows[i]["VATRate"];
				MyDataRow["OA_EntriesID"] = ItemsView.Rows[i]["OA_EntriesID"];
				MyDataRow["SequenceNumber"] = ItemsView.Rows[i]["SequenceNumber"];
				MyDataRow["IsInvoiceExpense"] = ItemsView.Rows[i]["Is invoice expense"];

				if (ItemsView.Rows[i]["Supplier item code"].ToString() == "")
				{
					MyDataRow["ItemCode"] = System.DBNull.Value;
				}
				else
				{
					MyDataRow["ItemCode"] = ItemsView.Rows[i]["Supplier item code"];
				}

				if (ItemsView.Rows[i]["Supplier item name"].ToString() == "")
				{
					MyDataRow["Item"] = System.DBNull.Value;
				}
				else
				{
					MyDataRow["Item"] = ItemsView.Rows[i]["Supplier item name"];
				}

				if (ItemsView.Rows[i]["Supplier item unit"].ToString() == "")
				{
					MyDataRow["Unit"] = System.DBNull.Value;
				}
				else
				{
					MyDataRow["Unit"] = ItemsView.Rows[i]["Supplier item unit"];
				}

				if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_AccountsID"].ToString()) == 0)
				{
					MyDataRow["OA_AccountsID"] = System.DBNull.Value;
				}
				else
				{
					MyDataRow["OA_AccountsID"] = ItemsView.Rows[i]["OA_AccountsID"];
				}

				MyDataRow["ItemType"] = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["Item type"].ToString());
				MyDataRow["ItemVATType"] =MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["Item VAT type"].ToString());
				MyDataRow["SupplierItemVATType"] = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["Supplier item VAT type"].ToString());
				// Free accept is stored only as true or NULL, never as false.
				if (!MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[i]["Free accept"].ToString()))
				{
					MyDataRow["FreeSupply"] = System.DBNull.Value;
				}
				else
				{
                    MyDataRow["FreeSupply"] = MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[i]["Free accept"].ToString());
				}
                // The register-unit quantity is kept only for items with two registration units.
                if (MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[i]["Has a double registration unit"].ToString()))
				{
					MyDataRow["QuantityInRegisterUnit"] = MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Quantity in register unit"].ToString(),8);
				}
				else
				{
					MyDataRow["QuantityInRegisterUnit"] = System.DBNull.Value;
				}

				if (AddNewItem)
					ItemsDataTable.Rows.Add(MyDataRow);
			}
		}

		/// <summary>
		/// The same mirroring as Fill_ItemsDataTable for invoice-expense lines, keyed by
		/// OA_InvoiceExpensesItemsID. Rows added with negative temporary IDs never match and are
		/// always added. A line without a related transaction is pointed at this document.
		/// </summary>
		public void Fill_InvoiceExpensesItemsDataTable()
		{
			DataRow MyDataRow;
			int i;
			for (i=0;i<InvoiceExpensesItemsDataTable.Rows.Count;i++)
			{
				if (MyDORVOTRO_Tools.GetIntValue(InvoiceExpensesItemsDataTable.Rows[i]["OA_InvoiceExpensesItemsID"].ToString())==0)
				{
					InvoiceExpensesItemsDataTable.Rows[i].Delete();
				}
				else if(MyDORVOTRO_Tools.FindInDataTable(this.InvoiceExpensesItemsView,"OA_InvoiceExpensesItemsID",InvoiceExpensesItemsDataTable.Rows[i]["OA_InvoiceExpensesItemsID"].ToString(),0,false)==-1)
				{
					InvoiceExpensesItemsDataTable.Rows[i].Delete();
				}
			}
			bool AddNewItem;
			int FoundRowIndex;
			for(i=0; i<InvoiceExpensesItemsView.Rows.Count; i++)
			{
				AddNewItem = false;
				FoundRowIndex=-1;
				if (MyDORVOTRO_Tools.GetIntValue(InvoiceExpensesItemsView.Rows[i]["OA_InvoiceExpensesItemsID"].ToString())>0)
				{
					FoundRowIndex = MyDORVOTRO_Tools.FindInDataTable(this.InvoiceExpensesItemsDataTable,"OA_InvoiceExpensesItemsID",InvoiceExpensesItemsView.Rows[i]["OA_InvoiceExpensesItemsID"].ToString(),0,false);
				}
				if (FoundRowIndex == -1) 
				{
					AddNewItem=true;
				}
				if (AddNewItem)
					MyDataRow = InvoiceExpensesItemsDataTable.NewRow();
				else
					MyDataRow =InvoiceExpensesItemsDataTable.Rows[FoundRowIndex];
				
				MyDataRow["OA_TransactionsID"] = InvoiceExpensesItemsView.Rows[i]["OA_TransactionsID"];
				MyDataRow["Related_OA_TransactionsID"] = InvoiceExpensesItemsView.Rows[i]["Related_OA_TransactionsID"];
				if (MyDORVOTRO_Tools.GetIntValue(MyDataRow["Related_OA_TransactionsID"].ToString())==0)
				{
					MyDataRow["Related_OA_TransactionsID"] = this._ID;
				}
				MyDataRow["OA_EntriesID"] = InvoiceExpensesItemsView.Rows[i]["OA_EntriesID"];
				if ((MyDORVOTRO_Tools.GetIntValue(InvoiceExpensesItemsView.Rows[i]["OA_AccountsID"].ToString()) == 0)//Няма сметка и
					&& (MyDORVOTRO_Tools.GetIntValue(InvoiceExpensesItemsView.Rows[i]["OA_ParentAccountsID"].ToString()) > 0) // Има избрана сметка за аналитичната и 
					&& (MyDORVOTRO_Tools.GetIntValue(InvoiceExpensesItemsView.Rows[i]["OA_ItemsID"].ToString()) > 0))// Има избрана номенклатура.
				{
					// A line with no account of its own, but with a parent account and an item,
					// gets the item's account under that parent from GetAccountByParent. Otherwise
					// the view's account is copied as it is.
					MyDataRow["OA_AccountsID"]=MyAccount.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(InvoiceExpensesItemsView.Rows[i]["OA_ParentAccountsID"].ToString())
																	,AccountCategoryENUM.Item,MyDORVOTRO_Tools.GetIntValue(InvoiceExpensesItemsView.Rows[i]["OA_ItemsID"].ToString()),ActiveDatabase,true,false);
				}
				else
				{
					MyDataRow["OA_AccountsID"] = InvoiceExpensesItemsView.Rows[i]["OA_AccountsID"];
				}
				MyDataRow["OA_StockUnitsID"] = InvoiceExpensesItemsView.Rows[i]["OA_StockUnitsID"];
				MyDataRow["ExpenseAmount"] = InvoiceExpensesItemsView.Rows[i]["Expense amount"];
				MyDataRow["InvoiceNo"] = InvoiceExpensesItemsView.Rows[i]["Invoice number"];
				MyDataRow["InvoiceDate"] = InvoiceExpensesItemsView.Rows[i]["Invoice date"];
				MyDataRow["InvoiceQuantity"] = InvoiceExpensesItemsView.Rows[i]["Invoice quantity"];
				MyDataRow["InvoiceAmount"] = InvoiceExpensesItemsView.Rows[i]["Invoice amount"];
				MyDataRow["OA_InvoiceCurrenciesID"] = InvoiceExpensesItemsView.Rows[i]["OA_InvoiceCurrenciesID"];
				MyDataRow["InvoiceEquivalent"] = InvoiceExpensesItemsView.Rows[i]["Invoice equivalent"];
				MyDataRow["InvoiceEquivalent2"] = InvoiceExpensesItemsView.Rows[i]["Invoice equivalent2"];
				MyDataRow["InvoiceStock"] = InvoiceExpensesItemsView.Rows[i]["Invoice stock"];
				MyDataRow["OA_InvoiceStockUnitsID"] = InvoiceExpensesItemsView.Rows[i]["OA_InvoiceStockUnitsID"];
				MyDataRow["ManagerialEntrySequenceNumber"] = InvoiceExpensesItemsView.Rows[i]["ManagerialEntrySequenceNumber"];
				if (AddNewItem)
					InvoiceExpensesItemsDataTable.Rows.Add(MyDataRow);
			}
			InvoiceExpensesItemsDataTable.AcceptChanges();
		}

		/// <summary>
		/// Updates the fixed-asset card of every line whose Item type is 1, compared as text. The
		/// first failure stops the loop and makes Update roll back.
		/// </summary>
		private bool Fill_AssetsInformation()
		{
			for(int i=0;i<ItemsView.Rows.Count;i++)
			{
				if(ItemsView.Rows[i]["Item type"].ToString() == "1")
				{
					if (!SetAssetInfo(i))
						return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Fills only empty card fields, so repeated saves do not overwrite values already on the
		/// card. Amounts are converted with _Rate, where 0 counts as 1: a line of 1180 with VAT 180
		/// at rate 2 gives VAT 360 and balance cost 2360-360 = 2000. Depreciation cost starts equal
		/// to the balance cost. Lines without an item are skipped.
		/// </summary>
		private bool SetAssetInfo(int Index)
		{
            int ItemID = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[Index]["OA_ItemsID"].ToString());
			if (ItemID == 0)
				return true;
			int OA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[Index]["OA_StockUnitsID"].ToString());
			double Quantity = MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[Index]["Quantity"].ToString(),8);
			double VAT = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[Index]["VAT"].ToString(),8)*(_Rate==0?1:_Rate),8);
			double BalanceCost = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[Index]["Amount"].ToString(),8)*(_Rate==0?1:_Rate)-VAT,8);
			if (!MyFixedAssets.Get(ItemID,ActiveDatabase))
				return false;
			if (MyFixedAssets.IsIncomeDateNULL) 
			{
				MyFixedAssets.IsIncomeDateNULL=false;
				MyFixedAssets.IncomeDate=_DocumentDate;
			}
			if (MyFixedAssets.Quantity == 0)
			{
				MyFixedAssets.Quantity = Quantity;
				MyFixedAssets.OA_StockUnitsID = OA_StockUnitsID;
			}
			if (MyFixedAssets.BalanceCost == 0)
			{
				MyFixedAssets.BalanceCost = BalanceCost;
				if (MyFixedAssets.VAT == 0)
					MyFixedAssets.VAT=VAT;
				if (MyFixedAssets.DepreciationCost==0)
					MyFixedAssets.DepreciationCost=BalanceCost;
			}
			if (!MyFixedAssets.Update())
				return false;
            return true;
		}
		/// <summary>
		/// Rebuilds BOTransaction's entries from the lines. The first entry credits the seller with
		/// the gross total of all lines, and each other line debits its account with amount minus
		/// VAT minus excise. Invoice-expense services are debited through their shared expense
		/// rows, total VAT and excise debit their accounts, and free accept adds a debit to the
		/// seller and a credit to the incomes account. Goods of 118 with VAT 18 plus an expense
		/// service of 59 with VAT 9, shared as 50, give a credit of 177 and debits of 100, 50 and
		/// 27.
		/// </summary>
		public bool CreateTransactionEntries()
		{
			// Errors logged by the account lookups below do not stop the build; comparing the
			// error count at the end turns them into a false result.
			int ErrorsCount=ActiveDatabase.ErrorsCount();
			double _HelpAmount=0;
			double _HelpVAT=0;
			double _Excise=0;
			double _FreeAcceptAmount=0;
			DataRow MyDataRow;
			int NewSequenceNumber=0;
			
			bool ItemsView_ItemType_Invoice_Expense_DetectedFlag=false;

			if (!CheckInputsForTransaction()) return false;
			if (BOTransaction.EntriesListView.Rows.Count > 0)
			{
				BOTransaction.EntriesListView.Clear();
			}
            // The extra column ties entries back to lines. Update uses it to link lines to their
            // saved entries, and entries that are not lines get -1.
            if (!BOTransaction.EntriesListView.Columns.Contains("ManagerialSequenceNumber"))
            {
                BOTransaction.EntriesListView.Columns.Add("ManagerialSequenceNumber", typeof(int));
            }
			BOTransaction.TransactionDate = _DocumentDate;
			BOTransaction.TransactionComment=DocumentComment.Trim();
			BOTransaction.TransactionDocumentNumber=DocumentNumber.ToString();
			BOTransaction.TransactionTypeGUID=GUID;
			BOTransaction.TransactionDelay=false;

			//begin -> Изчисление на сумите в ItemsView
			for(int i=0; i<ItemsView.Rows.Count; i++)
			{
					// The credited total covers every line, invoice-expense services included;
					// their net amounts come back as debits through the expense rows.
					_HelpAmount+=MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Amount"].ToString(),8);
					_HelpVAT+=MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["VAT"].ToString(),8);
					_Excise+=MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Excise"].ToString(),8);
			}
			MyDataRow=BOTransaction.EntriesListView.NewRow();
			BOTransaction.EntriesListView.Rows.Add(MyDataRow);
            BOTransaction.EntriesListView.Rows[0]["ManagerialSequenceNumber"] = -1;

			// The seller entry uses the seller's analytic account under the parent account for
			// seller, as returned by GetAccountByParent.
			BOTransaction.EntriesListView.Rows[0]["OA_AccountsID"]= MyAccount.GetAccountByParent(_OA_ParentAccountForSellerID
				,AccountCategoryENUM.DebitorCreditor,_SellerID,ActiveDatabase,true,false);
			BOTransaction.EntriesListView.Rows[0]["Credit amount"]=_HelpAmount;
			BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_CurrenciesID"]=_OA_CurrenciesID;
			if (IsRateFixed)
			{
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Is rate fixed"]=true;
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Rate"]=_Rate;
			}
			BOTransaction.EntriesListView.Rows[0]["OA_CostCentreID"] = _OA_CostCentreID;//the same as first
			BOTransaction.EntriesListView.Rows[0]["Main entry"] = true;

			for(int i=0; i<ItemsView.Rows.Count; i++)
			{
				if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["Item type"].ToString())==2//е Услуга 
					&& MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[i]["Is invoice expense"].ToString()))//разноска от услуга
				{
					ItemsView_ItemType_Invoice_Expense_DetectedFlag=true;
				}
				else
				{
					MyDataRow=BOTransaction.EntriesListView.NewRow();
					BOTransaction.EntriesListView.Rows.Add(MyDataRow);
					NewSequenceNumber=i+1;
					ItemsView.Rows[i]["SequenceNumber"]=NewSequenceNumber;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialSequenceNumber"] = NewSequenceNumber;

					// Goods and assets are debited on the item's analytic account under the line's
					// register account, with quantity and unit. Services are debited directly on
					// the account chosen on the line.
					if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["Item type"].ToString())!=2)
					{
						BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_AccountsID"] = 
							MyAccount.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_AccountsID"].ToString())
							,AccountCategoryENUM.Item,MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_ItemsID"].ToString()),ActiveDatabase,true,false);
						BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Debit quantity"] 
							= MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Quantity"].ToString(),8);
						BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_StockUnitsID"]= MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_StockUnitsID"].ToString());
						if (MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[i]["Has a double registration unit"].ToString()))
						{
							BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Debit stock"] 
								= MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Quantity in register unit"].ToString(),8);
						}
					}
					else
					{
						BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_AccountsID"]= MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_AccountsID"].ToString());
					}
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Debit amount"] = MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Amount"].ToString(),8)
													-MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["VAT"].ToString(),8)
                                                    -MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Excise"].ToString(),8);

					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_CurrenciesID"]=_OA_CurrenciesID;
					//На локална валута няма курс
					if (IsRateFixed && _OA_CurrenciesID!=ActiveDatabase.RegisterCurrenciesID)
					{
						BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Rate"]=_Rate;
						BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Is rate fixed"]=true;
                    }
				}
				
				// The free-accept total sums the gross amounts of every flagged line,
				// invoice-expense services included.
				if (MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[i]["Free accept"].ToString()))
				{
					_FreeAcceptAmount+=MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Amount"].ToString(),8);
				}
			}
			if (ItemsView_ItemType_Invoice_Expense_DetectedFlag)
			{
				for(int i=0;i<InvoiceExpensesItemsView.Rows.Count;i++)
				{
					// Only rows with a positive share become entries. Each one is linked to the
					// entry it adds cost to: a saved entry through Related OA_EntriesID, or, for a
					// line not yet saved, the new entry's Sequence Number found through
					// ManagerialSequenceNumber.
					if (MyDORVOTRO_Tools.GetDoubleValue(InvoiceExpensesItemsView.Rows[i]["Expense amount"].ToString(),8)>0)
					{//по дефиниция Разноски винаги от услуги.
						MyDataRow=BOTransaction.EntriesListView.NewRow();
						BOTransaction.EntriesListView.Rows.Add(MyDataRow);
						//Вариант при ръчно избрана сметка.
						if (MyDORVOTRO_Tools.GetIntValue(InvoiceExpensesItemsView.Rows[i]["OA_AccountsID"].ToString()) > 0)
						{
							BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_AccountsID"]=
								MyDORVOTRO_Tools.GetIntValue(InvoiceExpensesItemsView.Rows[i]["OA_AccountsID"].ToString());
						}
						else
						{
							BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_AccountsID"]=MyAccount.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(InvoiceExpensesItemsView.Rows[i]["OA_ParentAccountsID"].ToString())
									,AccountCategoryENUM.Item,MyDORVOTRO_Tools.GetIntValue(InvoiceExpensesItemsView.Rows[i]["OA_ItemsID"].ToString()),ActiveDatabase,true,false);
						}						
						BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Debit amount"]
															=MyDORVOTRO_Tools.GetDoubleValue(InvoiceExpensesItemsView.Rows[i]["Expense amount"].ToString(),8);
						BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_CurrenciesID"]=_OA_CurrenciesID;

						BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_CostCentreID"] = _OA_CostCentreID;//the same as first
						if(IsRateFixed && _OA_CurrenciesID!=ActiveDatabase.RegisterCurrenciesID)
						{
							BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Is rate fixed"] = true;
							BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Rate"]=_Rate;
						}

						if (MyDORVOTRO_Tools.GetIntValue(InvoiceExpensesItemsView.Rows[i]["OA_EntriesID"].ToString()) > 0)
						{
							BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Related OA_EntriesID"]=InvoiceExpensesItemsView.Rows[i]["OA_EntriesID"];
						}
						else
						{
							string SequenceNumber=MyDORVOTRO_Tools.GetValueFromDataTable(BOTransaction.EntriesListView,"Sequence Number","ManagerialSequenceNumber",InvoiceExpensesItemsView.Rows[i]["ManagerialEntrySequenceNumber"].ToString());
							if (SequenceNumber!="")
							{
								BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Related sequence number"] = SequenceNumber;
							}
						}
					}
				}
			}
			//end -> Изчисление на сумите в ItemsView
			
			//begin -> Запис на редове в BOTransaction.EntriesListView 
			if (_HelpVAT>0)
			{				
				// A VAT entry is added only for a positive total, on the paid VAT account with the
				// same currency, cost centre and fixed-rate rules as the lines.
				MyDataRow=BOTransaction.EntriesListView.NewRow();
				BOTransaction.EntriesListView.Rows.Add(MyDataRow);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialSequenceNumber"] = -1;
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_AccountsID"]=_OA_PayedVATAccountID;
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Debit amount"]=_HelpVAT;
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_CurrenciesID"]=_OA_CurrenciesID;
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_CostCentreID"] = _OA_CostCentreID;//the same as first
				if (IsRateFixed && _OA_CurrenciesID!=ActiveDatabase.RegisterCurrenciesID)
				{
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Is rate fixed"]=true;
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Rate"]=_Rate;
				}
			}
			if (_Excise>0)
			{				
				MyDataRow=BOTransaction.EntriesListView.NewRow();
				BOTransaction.EntriesListView.Rows.Add(MyDataRow);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialSequenceNumber"] = -1;
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_AccountsID"]=_OA_PayedExciseAccountID;
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Debit amount"]=_Excise;
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_CurrenciesID"]=_OA_CurrenciesID;
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_CostCentreID"] = _OA_CostCentreID;//the same as first
				if (IsRateFixed && _OA_CurrenciesID!=ActiveDatabase.RegisterCurrenciesID)
				{
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Is rate fixed"]=true;
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Rate"]=_Rate;
				}
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Main entry"] = false;
			}
			if (_FreeAcceptAmount>0)
			{
			// Free accept is posted as a pair of equal amounts: a debit on the seller's account
			// and a credit on the incomes account for free accept. This lowers the seller's credit
			// by the free part.
			MyDataRow=BOTransaction.EntriesListView.NewRow();
			BOTransaction.EntriesListView.Rows.Add(MyDataRow);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialSequenceNumber"] = -1;
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_AccountsID"]=MyAccount.GetAccountByParent(_OA_ParentAccountForSellerID
					,AccountCategoryENUM.DebitorCreditor,_SellerID,ActiveDatabase,true,false);
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Debit amount"]=_FreeAcceptAmount;
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_CurrenciesID"]=_OA_CurrenciesID;
				if (IsRateFixed)
				{
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Is rate fixed"]=true;
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Rate"]=_Rate;
				}
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_CostCentreID"] = _OA_CostCentreID;//the same as first
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Main entry"] = true;

				MyDataRow=BOTransaction.EntriesListView.NewRow();
				BOTransaction.EntriesListView.Rows.Add(MyDataRow);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialSequenceNumber"] = -1;
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_AccountsID"]=_OA_IncomesAccountForFreeAcceptID;
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Credit amount"]=_FreeAcceptAmount;
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_CurrenciesID"]=_OA_CurrenciesID;
				if (IsRateFixed)
				{
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Is rate fixed"]=true;
					BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Rate"]=_Rate;
				}
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["OA_CostCentreID"] = _OA_CostCentreID;//the same as first
				BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count-1]["Main entry"] = false;
			}

			if (ActiveDatabase.ErrorsCount() > ErrorsCount) return false;
			//end -> Запис на редове в BOTransaction.EntriesListView 

			BOTransaction.CorrectDisbalanceAndCheckProperties(true);
			return true;
		}
		
		/// <summary>
		/// Adds one invoice-expense row for each goods or asset line (type below 2) of this
		/// document, so the expense can be shared over them. Every such line needs a register
		/// account; all missing ones are reported and nothing is added. It returns true only if at
		/// least one row was added.
		/// </summary>
		public bool CopyOperationItemsToInvoiceExpensesItemsTable()
		{
			bool AddRow=false;
			int i;
			DataRow MyDataRow;

			if (ItemsView.Rows.Count==0)  return false;

			bool FoundErrorFlag=false;
			for(i=0; i<ItemsView.Rows.Count; i++)
			{
				if (
						(MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["Item type"].ToString()) < 2) && (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_AccountsID"].ToString()) == 0)
				   )
				{
					FoundErrorFlag=true;
					ActiveDatabase.ErrorAdd(0,"Missing data !","<T>Register parent account not specified in Items table row:</T> "+(i+1).ToString()+" !",MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error
						,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
						,"CopyOperationItemsToInvoiceExpensesItemsTable","DORVOTRO_Accounting",0);
				}
			}
			if (FoundErrorFlag)
				return false;

            double LocalCurrencyRate=1;
            double LocalCurrency2Rate=1;
            
            // Equivalents use the fixed _Rate, with the second equivalent also multiplied by the
            // register currency's Rate2. Otherwise they use the document currency's Rate and Rate2
            // for the document date.
            if (IsRateFixed)
			{
				MyCurrency.GetByID(ActiveDatabase.RegisterCurrenciesID,_DocumentDate,ActiveDatabase);
				LocalCurrencyRate=_Rate;
				LocalCurrency2Rate=_Rate*MyCurrency.Rate2;}
			else
			{
				MyCurrency.GetByID(_OA_CurrenciesID,_DocumentDate,ActiveDatabase);
				LocalCurrencyRate=MyCurrency.Rate;
				LocalCurrency2Rate=MyCurrency.Rate2;
			}


			// New rows get negative IDs below the lowest one present, so they never collide with
			// stored positive keys or with earlier temporary ones: with -2 as the lowest, the next
			// rows get -3 and -4.
			int NewInvoiceExpensesItemsID=0;
			foreach(DataRow iRow in InvoiceExpensesItemsView.Rows)
			{  //запаметяване на най-ниско ID в InvoiceExpensesItemsView
				if (MyDORVOTRO_Tools.GetIntValue(iRow["OA_InvoiceExpensesItemsID"].ToString())<NewInvoiceExpensesItemsID)
				{  //OA_InvoiceExpensesItemsID е ПРИМАРЕН КЛЮЧ !!! 
					NewInvoiceExpensesItemsID=MyDORVOTRO_Tools.GetIntValue(iRow["OA_InvoiceExpensesItemsID"].ToString());
				}
			}
			for(i=0; i<ItemsView.Rows.Count; i++)
			{  
				//Попълване само за МФА и СТОКИ
				if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["Item type"].ToString()) < 2)
				{
					AddRow=true;

					MyDataRow=InvoiceExpensesItemsView.NewRow();
					NewInvoiceExpensesItemsID--;//-1 за първия ред, -2 за следващия и тн.
					MyDataRow["OA_InvoiceExpensesItemsID"]=NewInvoiceExpensesItemsID;
					MyDataRow["OA_TransactionsID"]=this._ID;
					MyDataRow["Related_OA_TransactionsID"]=this._ID;
					MyDataRow["OA_EntriesID"]=DBNull.Value;
					MyDataRow["OA_AccountsID"]=0;
					MyDataRow["OA_ParentAccountsID"]=ItemsView.Rows[i]["OA_AccountsID"];
					MyDataRow["OA_StockUnitsID"]=ItemsView.Rows[i]["OA_StockUnitsID"];
					MyDataRow["OA_ItemsID"]=ItemsView.Rows[i]["OA_ItemsID"];
					MyDataRow["ManagerialEntrySequenceNumber"]=ItemsView.Rows[i]["SequenceNumber"];
					MyDataRow["Code"]=ItemsView.Rows[i]["Code"];
					MyDataRow["Item"]=ItemsView.Rows[i]["Item"];
					MyDataRow["Invoice number"]=this.DocumentNumber;
					MyDataRow["Invoice date"]=this._DocumentDate;
					MyDataRow["Invoice quantity"]=ItemsView.Rows[i]["Quantity"];
					MyDataRow["Invoice unit"]=ItemsView.Rows[i]["Unit"];
					MyDataRow["OA_InvoiceStockUnitsID"]=ItemsView.Rows[i]["OA_StockUnitsID"];
					MyDataRow["Invoice amount"]=ItemsView.Rows[i]["Amount"];
					MyDataRow["OA_InvoiceCurrenciesID"]=this._OA_CurrenciesID;
					MyDataRow["Invoice currency"]=this._Currency;
					MyDataRow["Invoice equivalent"]=Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Amount"].ToString(),8)*LocalCurrencyRate,8);
					MyDataRow["Invoice equivalent2"]=Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Amount"].ToString(),8)*LocalCurrency2Rate,8);
					// Invoice stock is the quantity converted with the item's register rate for
					// the line's unit: quantity 5 at register rate 12 gives 60.
					MyDataRow["Invoice stock"]=MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Quantity"].ToString(),8)*
						MyItem.StockRegisterRate(MyDORVOTRO_Tools.GetIntValue(MyDataRow["OA_ItemsID"].ToString()),
						MyDORVOTRO_Tools.GetIntValue(MyDataRow["OA_StockUnitsID"].ToString()),ActiveDatabase);
					MyDataRow["Unit"]= MyDORVOTRO_Tools.GetValue("SELECT [Unit] FROM [OA_StockUnits] WHERE [OA_StockUnitsID] IN (SELECT [OA_StockUnitsID] " +
						"FROM [OA_Items] WHERE [OA_ItemsID]= "+MyDataRow["OA_ItemsID"].ToString()+" )"
						,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.ConnectionTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);

					InvoiceExpensesItemsView.Rows.Add(MyDataRow);
				}
			}
			if (AddRow)
			{
				InvoiceExpensesItemsView.AcceptChanges();
			}
			return AddRow;
		}

		/// <summary>
		/// Returns true when at least one service line is marked as invoice expense; otherwise it
		/// logs an information message and returns false.
		/// </summary>
		private bool CheckIsInvoiceExpense()
		{
			//Проверява дали поне една услуга е отметната като разноска
			bool _TempBool=true;
			if (ItemsView.Rows.Count==0)
			{
				 _TempBool=false;
			}
			else
			{
				DataRow[] MyRows=ItemsView.Select("[Item type]=2 AND [Is invoice expense]=1");
				if (MyRows.Length==0)
				{
					_TempBool=false;
				}
			}
			if (!_TempBool)
			{
				ActiveDatabase.ErrorAdd(0,"Attention!","<T>Service record with checked: [Is invoice expense] not found in items list.</T>",MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Information
					,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
					,"CheckIsInvoiceExpense","DORVOTRO_Accounting",0);
			}
			
			return _TempBool;
		}

		/// <summary>
		/// Checks the lines before entries are built and logs every problem found instead of
		/// stopping at the first. Line problems (missing item, account, register quantity or
		/// incomes account) end the check before the header checks. Header and invoice-expense
		/// problems are collected together, and the expense total must then match the
		/// redistributable amount. The check also refreshes the cached VAT and excise totals.
		/// </summary>
		private bool CheckInputsForTransaction()
		{//Проверка на данните и на сумата на разпределените разходи.
			bool FoundErrorFlag =false;
			bool FoundErrorFlagItems =false;
			bool VAT_Flag=false;
			double AmountValueSum=0;
			double RedistributableInvoiceExpenseDifference=0;
			double VATValueSum=0;
			
			if (ItemsView.Rows.Count==0)
			{
				ActiveDatabase.ErrorAdd(51158,"",TransactionsID_AndEntryIndexMessage()
					,"",ErrorTypeENUM.ErrorType_Error
					,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
					,"CheckInputsForTransaction","DORVOTRO_Accounting",0);
				return false;//Няма редове за операцията														
			}
			for(int i=0; i<ItemsView.Rows.Count; i++)
			{
				DataRow CurrentDataRow=ItemsView.Rows[i];
				if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_ItemsID"].ToString()) == 0 
					&& MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["Item type"].ToString())!=2)//разноски
				{
					// A missing item is reported once, for the first line that has none.
					if(!FoundErrorFlag)
					{
						FoundErrorFlag=true;
						ActiveDatabase.ErrorAdd(51156,"",TransactionsID_AndEntryIndexMessage(CurrentDataRow),"",ErrorTypeENUM.ErrorType_Error
							,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
							,"CheckInputsForTransaction","DORVOTRO_Accounting",0);
						FoundErrorFlagItems=true;
					}
				}
				else
                {
                    // Goods, assets and ordinary services need a register account. Invoice-expense
                    // services are posted through their expense rows and may have none.
                    if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_AccountsID"].ToString()) == 0)
                    {
                        if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["Item type"].ToString()) < 2
                            ||
                            (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["Item type"].ToString()) == 2 &&
                             !MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[i]["Is invoice expense"].ToString()))
                            )
                        {
                            ActiveDatabase.ErrorAdd(51163, "",
                                "<T>Item</T> [" + (ItemsView.Rows[i]["Code"].ToString()) + "]" +
                                ItemsView.Rows[i]["Item"].ToString() + TransactionsID_AndEntryIndexMessage(CurrentDataRow),
                                "", ErrorTypeENUM.ErrorType_Error
                                , System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name
                                , "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                            FoundErrorFlagItems = true;
                        }
                    }
                    if (MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["VAT"].ToString(), 8) > 0)
                    {
                        VAT_Flag = true;
                    }
                    if (MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[i]["Has a double registration unit"].ToString())
                        &&
                        MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Quantity"].ToString(), 8) != 0
                        &&
                        MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Quantity in register unit"].ToString(), 8) == 0)
                    {
                        ActiveDatabase.ErrorAdd(51246, "",
                            "<T>Item has a double registration unit.</T>"
                            + "\n<T>Item</T> [" + (ItemsView.Rows[i]["Code"].ToString()) + "]" +
                            ItemsView.Rows[i]["Item"].ToString() + TransactionsID_AndEntryIndexMessage(CurrentDataRow),
                            "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                            GetType().Name
                            ,"CheckInputsForTransaction","DORVOTRO_Accounting",0);
                        
                        FoundErrorFlagItems = true;
                    }
                }
				if(MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[i]["Free accept"].ToString()))
				{
					if (_OA_IncomesAccountForFreeAcceptID<1)
					{
						ActiveDatabase.ErrorAdd(51155,"",TransactionsID_AndEntryIndexMessage(null,"<T>Incomes account for free accept</T>\n _OA_IncomesAccountForFreeAcceptID =0."),"",ErrorTypeENUM.ErrorType_Error
							,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
							,"CheckInputsForTransaction","DORVOTRO_Accounting",0);
						FoundErrorFlagItems=true;
					}
				}
			}

			// Locals receive the amount and the redistributable expense, while VAT and excise go
			// into the fields.
			CalculateAmountAndExpenceSums(ref AmountValueSum, ref RedistributableInvoiceExpenseDifference, ref _VAT, ref _Excise);
			if(FoundErrorFlagItems)
				return false;
			if (_SellerID<1)
			{
				ActiveDatabase.ErrorAdd(51164,"",TransactionsID_AndEntryIndexMessage(),"",ErrorTypeENUM.ErrorType_Error
					,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
					,"CheckInputsForTransaction","DORVOTRO_Accounting",0);
				FoundErrorFlag=true;
			}
			if (_OA_ParentAccountForSellerID<1)
			{
				ActiveDatabase.ErrorAdd(51165,"",TransactionsID_AndEntryIndexMessage(),"",ErrorTypeENUM.ErrorType_Error
					,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
					,"CheckInputsForTransaction","DORVOTRO_Accounting",0);
				FoundErrorFlag=true;
			}
			if (VAT_Flag)
			{
				if(_OA_PayedVATAccountID<1)
				{
					ActiveDatabase.ErrorAdd(51166,"",TransactionsID_AndEntryIndexMessage(),"",ErrorTypeENUM.ErrorType_Error
						,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
						,"CheckInputsForTransaction","DORVOTRO_Accounting",0);
					FoundErrorFlag=true;
				}
			}

			//begin -> Проверка за коректност в сумите в InvoiceExpensesItemsView  и ItemsView
			if (InvoiceExpensesItemsView.Rows.Count>0)
			{
				// Each expense row that names a line by ManagerialEntrySequenceNumber must point
				// to an existing line that carries the same item; 0 means no link is checked.
				for(int i=0; i<InvoiceExpensesItemsView.Rows.Count; i++)
				{	
					VATValueSum+=MyDORVOTRO_Tools.GetDoubleValue(InvoiceExpensesItemsView.Rows[i]["Expense amount"].ToString().Trim(),8);
					int _HelpSequenceNumber=MyDORVOTRO_Tools.GetIntValue(InvoiceExpensesItemsView.Rows[i]["ManagerialEntrySequenceNumber"].ToString());
					if(_HelpSequenceNumber != 0)
					{
						if (_HelpSequenceNumber > ItemsView.Rows.Count)
						{
							ActiveDatabase.ErrorAdd(51168,"","[<T>Invoice expenses items</T>] <T>Row number</T>[" +(i+1).ToString()+ "]\n<T>Field</T>[ManagerialEntrySequenceNumber]=["
								+ _HelpSequenceNumber.ToString()+ "]\n<T>Items list rows count</T> ["+ItemsView.Rows.Count+"]"
								+TransactionsID_AndEntryIndexMessage(),"",ErrorTypeENUM.ErrorType_Error
								,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
								,"CheckInputsForTransaction","DORVOTRO_Accounting",0);
							FoundErrorFlag=true;
						}
						else//OA_ItemsID
						{
							int HelpOA_ItemsIDInvoiceExpensesItems=MyDORVOTRO_Tools.GetIntValue(InvoiceExpensesItemsView.Rows[i]["OA_ItemsID"].ToString());
							int HelpOA_ItemsIDManagerialEntry=MyDORVOTRO_Tools.FindInDataTable(ItemsView,"SequenceNumber",_HelpSequenceNumber.ToString(),0,false);
							if (HelpOA_ItemsIDManagerialEntry==-1)
							{
								ActiveDatabase.ErrorAdd(51168,"","[<T>Invoice expenses items</T>] <T>Row number</T>[" +(i+1).ToString()+ "]\n<T>Field</T>[ManagerialEntrySequenceNumber]=["
									+ _HelpSequenceNumber.ToString()+ "]\n"
									+TransactionsID_AndEntryIndexMessage(),"",ErrorTypeENUM.ErrorType_Error
									,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
									,"CheckInputsForTransaction","DORVOTRO_Accounting",0);
								FoundErrorFlag=true;
							}
							else
							{//Проверка на артикулите по ред
								int HelpOA_ItemsIDManagerialEntries=MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[HelpOA_ItemsIDManagerialEntry]["OA_ItemsID"].ToString());

								if (HelpOA_ItemsIDInvoiceExpensesItems != HelpOA_ItemsIDManagerialEntries)
								{
									ActiveDatabase.ErrorAdd(51169,"","[<T>Invoice expenses items</T>] <T>Row number</T>[" +(i+1).ToString()+ "]\n"
																+ "<T>Item ID in invoice expenses items list</T> [" + HelpOA_ItemsIDInvoiceExpensesItems.ToString() 
																+ "] <T>Item</T>["+InvoiceExpensesItemsView.Rows[i]["Code"].ToString()+"] "+InvoiceExpensesItemsView.Rows[i]["Item"].ToString()
																+ "\n<T>Item ID in items list</T> [" + HelpOA_ItemsIDManagerialEntries.ToString() 
																+ "] <T>Item</T>["+ItemsView.Rows[HelpOA_ItemsIDManagerialEntry]["Code"].ToString()+"] "+ItemsView.Rows[HelpOA_ItemsIDManagerialEntry]["Item"].ToString()
																+TransactionsID_AndEntryIndexMessage(),
																"",ErrorTypeENUM.ErrorType_Error
																,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
																,"CheckInputsForTransaction","DORVOTRO_Accounting",0);
									FoundErrorFlag=true;
								}
							}
						}
					}
				}
			}
			if (FoundErrorFlag)
				return false;

			// A redistributable expense of 50.00 passes with shares of 20.00 and 30.00, but shares
			// of 20.00 and 29.99 give error 51167. ExpenseCostSharing produces shares that match.
			if (Math.Round(RedistributableInvoiceExpenseDifference,8)!=Math.Round(VATValueSum,8))
			{
					ActiveDatabase.ErrorAdd(51167,"","<T>Redistributable invoice expense</T> ["+Math.Round(RedistributableInvoiceExpenseDifference,8).ToString()+"]"
						+"\n<T>Total expense amount in [invoice expenses items] list</T>["+Math.Round(VATValueSum,8).ToString()+"]"
						+TransactionsID_AndEntryIndexMessage(),"",ErrorTypeENUM.ErrorType_Error
						,System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name
						,"CheckInputsForTransaction","DORVOTRO_Accounting",0);
					FoundErrorFlag=true;
			}

			//end -> Проверка за коректност в сумите в InvoiceExpensesItemsView  и ItemsView
			if (FoundErrorFlag) 
				return false;
			else 
				return true;
		}

		/// <summary>
		/// Deletes from the end so that the indexes not yet visited stay valid while added rows
		/// leave the collection.
		/// </summary>
		public bool ClearTransactionEntries()
		{
			for (int i=BOTransaction.EntriesListView.Rows.Count-1;i>=0;i--)
			{
				BOTransaction.EntriesListView.Rows[i].Delete();
			}
			BOTransaction.EntriesListView.AcceptChanges();
			BOTransaction.TransactionComment="";
			return true;
		}

		/// <summary>
		/// Checks the inputs, sets date and comment, and builds the entries; on failure it clears
		/// any partly built entries.
		/// </summary>
		public bool CreateTransaction()
		{
			if (!CheckInputsForTransaction())
				return false;
			BOTransaction.TransactionDate=_DocumentDate;
			BOTransaction.TransactionComment=DocumentComment;
			if (!CreateTransactionEntries())
			{
				ClearTransactionEntries();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Shares the redistributable expense over the invoice-expense rows in proportion to
		/// Invoice equivalent, rounding each share to cents. The last row takes the remainder, so
		/// the shares add up exactly: 100.00 over three equal equivalents gives 33.33, 33.33 and
		/// 33.34. With a zero total, every row except the last gets 0 and the last takes
		/// everything.
		/// </summary>
		public void ExpenseCostSharing()
		{
			CalculateAmountAndExpenceSums(ref _Amount, ref _RedistributableInvoiceExpense, ref _VAT, ref _Excise);
			double TotalInvoiceEquivalent=0;
			int i;
			for (i=0;i<InvoiceExpensesItemsView.Rows.Count;i++)
			{
				TotalInvoiceEquivalent+=MyDORVOTRO_Tools.GetDoubleValue(InvoiceExpensesItemsView.Rows[i]["Invoice equivalent"].ToString(),8);
			}
			double RestExpense=_RedistributableInvoiceExpense;
			for (i=0;i<InvoiceExpensesItemsView.Rows.Count;i++)
			{
				if (i<InvoiceExpensesItemsView.Rows.Count-1)
				{
					if (TotalInvoiceEquivalent==0)
					{
						InvoiceExpensesItemsView.Rows[i]["Expense amount"]=0;
					}
					else
					{
						InvoiceExpensesItemsView.Rows[i]["Expense amount"]=Math.Round(MyDORVOTRO_Tools.GetDoubleValue(InvoiceExpensesItemsView.Rows[i]["Invoice equivalent"].ToString(),8)
							*_RedistributableInvoiceExpense/TotalInvoiceEquivalent,2);
					}
					RestExpense-=MyDORVOTRO_Tools.GetDoubleValue(InvoiceExpensesItemsView.Rows[i]["Expense amount"].ToString(),8);
					RestExpense=Math.Round(RestExpense,8);
				}
				else
				{//последният ред поема остатъка
					InvoiceExpensesItemsView.Rows[i]["Expense amount"]=RestExpense;
				}
			}
			InvoiceExpensesItemsView.AcceptChanges();
		}

        /// <summary>
        /// Adds expense rows from another saved transaction's entries so this document's expense
        /// can be shared over goods received there. Only entries whose item has a type below 2 and
        /// that have a positive debit quantity are taken, with the other transaction's number,
        /// date, amounts and equivalents. Nothing is added unless this document has a service line
        /// marked as invoice expense. New rows get negative temporary IDs below the lowest one
        /// present.
        /// </summary>
        public bool AddNewInvoiceExpensesFromTransaction(int ChoosedTransactionID)
		{
			int NewInvoiceExpensesItemsID=0;
			foreach(DataRow iRow in InvoiceExpensesItemsView.Rows)
			{  //запаметяване на най-ниско ID в InvoiceExpensesItemsView
				if (MyDORVOTRO_Tools.GetIntValue(iRow["OA_InvoiceExpensesItemsID"].ToString())<NewInvoiceExpensesItemsID)
				{
					NewInvoiceExpensesItemsID=MyDORVOTRO_Tools.GetIntValue(iRow["OA_InvoiceExpensesItemsID"].ToString());
				}
			}
			bool FoundFlag=false;
			if (!CheckIsInvoiceExpense())
				return FoundFlag;
			if (MyTransaction.Get(ChoosedTransactionID,ActiveDatabase))
			{
				DataTable MyDataTable=new DataTable();
				DataRow[] MyRows=MyTransaction.EntriesListView.Select("[OA_ItemsID]>0");
				if (MyRows.Length>0)
				{
					for (int i=0;i<MyRows.Length;i++)
					{
						MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_Items].[Code],[OA_Items].[Name],[OA_Items].[OA_StockUnitsID],[OA_Items].[ItemType],[OA_StockUnits].[Unit]"
							+" FROM [OA_StockUnits] RIGHT JOIN [OA_Items] ON [OA_StockUnits].[OA_StockUnitsID]=[OA_Items].[OA_StockUnitsID] WHERE "
							+"[OA_ItemsID]="+MyRows[i]["OA_ItemsID"].ToString()
							,MyDataTable,ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.ConnectionTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
						//само за МФА и СТОКИ с дебитно количество
						if (MyDataTable.Rows.Count>0
							&& MyDORVOTRO_Tools.GetIntValue(MyDataTable.Rows[0]["ItemType"].ToString()) < 2
							&& MyDORVOTRO_Tools.GetDoubleValue(MyRows[i]["Debit quantity"].ToString(),8) > 0)
						{
							DataRow MyDataRow=InvoiceExpensesItemsView.NewRow();
							MyDataRow["Code"]=MyDataTable.Rows[0]["Code"];
							MyDataRow["Item"]=MyDataTable.Rows[0]["Name"];
							MyDataRow["Unit"]=MyDataTable.Rows[0]["Unit"];
							MyDataRow["OA_StockUnitsID"] = MyDataTable.Rows[0]["OA_StockUnitsID"];

							NewInvoiceExpensesItemsID--;
							MyDataRow["OA_InvoiceExpensesItemsID"]=NewInvoiceExpensesItemsID;
							MyDataRow["OA_TransactionsID"]= this._ID ;
							MyDataRow["Related_OA_TransactionsID"] = ChoosedTransactionID;
							MyDataRow["OA_EntriesID"] = MyRows[i]["OA_EntriesID"];
							MyDataRow["OA_AccountsID"] = MyRows[i]["OA_AccountsID"];
							MyDataRow["OA_ItemsID"] = MyRows[i]["OA_ItemsID"];
							MyDataRow["Invoice number"] = MyTransaction.TransactionDocumentNumber;
							MyDataRow["Invoice date"] =MyTransaction.TransactionDate;
							MyDataRow["Invoice quantity"] = MyRows[i]["Debit quantity"];
							MyDataRow["Invoice unit"] =MyRows[i]["Unit"];
							MyDataRow["OA_InvoiceStockUnitsID"] = MyRows[i]["OA_StockUnitsID"];
							MyDataRow["OA_InvoiceCurrenciesID"] = MyRows[i]["OA_CurrenciesID"];
							MyDataRow["Invoice currency"] = MyRows[i]["Currency"];
							MyDataRow["Invoice stock"] = MyRows[i]["Debit stock"];
							MyDataRow["Invoice amount"] = MyRows[i]["Debit amount"];
							MyDataRow["Invoice equivalent"] = MyRows[i]["Debit equivalent"];
							MyDataRow["Invoice equivalent2"] = MyRows[i]["Debit equivalent2"];
														
							InvoiceExpensesItemsView.Rows.Add(MyDataRow);
							FoundFlag=true;
						}
					}
					InvoiceExpensesItemsView.AcceptChanges();
				}
			}
			return FoundFlag;
		}

		/// <summary>
		/// Finds the latest line, ordered by transaction date and then ID, in another transaction
		/// where this supplier's item code was used; the result is also kept in SellerItemDT. It
		/// returns at most one row, and none for a new code.
		/// </summary>
		public DataTable GetDataTableBySupplierIDAndItemCode(int SupplierID, string SupplierItemCode, DataBase pActiveDatabase)
		{
            SellerItemDT = new DataTable();
            MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT TOP(1) [OA_ManagerialEntries].[OA_ItemsID],[OA_ManagerialEntries].[OA_StockUnitsID]," +
                "[OA_ManagerialEntries].[Item] AS [Seller item],[OA_ManagerialEntries].[Unit] AS [Seller unit]," +
                "[OA_ManagerialEntries].[Amount],[OA_ManagerialEntries].[Price],[OA_ManagerialEntries].[Excise],[OA_ManagerialEntries].[ExciseRate]," +
                "[OA_ManagerialEntries].[Quantity],[OA_ManagerialEntries].[VAT],[OA_ManagerialEntries].[VATRate],[OA_ManagerialEntries].[FreeSupply] AS [Free supply],[OA_ManagerialEntries].[SupplierItemVATType],[OA_Items].[Code] AS [Item code],[OA_Items].[Name] AS [Item name],[OA_Items].[ItemType] AS [Item type],"
                + "[OA_Items].[VATType] AS [VAT type],[OA_StockUnits].[Unit] AS [Stock unit],[OA_Accounts].[OA_AccountsID],[OA_Accounts].[Account]"
                +	"FROM [OA_Transactions] RIGHT JOIN ([OA_Accounts] RIGHT JOIN ([OA_Items] RIGHT JOIN ([OA_StockUnits] RIGHT JOIN [OA_ManagerialEntries]"
                + " ON [OA_StockUnits].[OA_StockUnitsID]=[OA_ManagerialEntries].[OA_StockUnitsID])"
                + "ON [OA_Items].[OA_ItemsID]=[OA_ManagerialEntries].[OA_ItemsID])"
                + "ON [OA_Accounts].[OA_AccountsID]=[OA_Items].[OA_AccountsID])"
                + "ON [OA_Transactions].[OA_TransactionsID]=[OA_ManagerialEntries].[OA_TransactionsID]"
                + "WHERE [OA_ManagerialEntries].[OA_ItemsID]>0 AND [OA_ManagerialEntries].[OA_ItemsID] IS NOT NULL "
                + "AND [OA_ManagerialEntries].[OA_TransactionsID]<>" + ID.ToString()
                + "AND [OA_ManagerialEntries].[ItemCode]=N'"
                + SupplierItemCode.Replace("'", "''")
                + "' AND [OA_Transactions].[SupplierID]=" + SupplierID.ToString()
                + " ORDER BY [OA_Transactions].[TransactionDate] DESC,[OA_Transactions].[OA_TransactionsID] DESC"
				,SellerItemDT,pActiveDatabase.DBCeConnection,pActiveDatabase.DBConnection,pActiveDatabase.ConnectionTimeout,pActiveDatabase.oCeTrans,pActiveDatabase.oTrans);
			return SellerItemDT;
		}

		/// <summary>
		/// Rate per single unit: GetRate 25 with NumberOfUnits 10 gives 2.5. The value goes through
		/// the Rate property, so a changed rate resets prices.
		/// </summary>
		private void GetCurrencyRate(string NewValue)
		{
			Currency MyCurrency = new Currency();
            double _Rate = MyCurrency.GetRate(NewValue, _DocumentDate, ActiveDatabase);
			if (MyCurrency.NumberOfUnits != 0)
				_Rate/=MyCurrency.NumberOfUnits;
			Rate = _Rate;
		}
		/// <summary>
		/// Recomputes excise for the current rate rather than changing prices. Assigning each
		/// excise-bearing line's OA_StockUnitsID to itself fires OnColumnChanging, which runs
		/// SetOA_StockUnitsID and RealSetStockUnit again. Lines without a unit are left alone.
		/// </summary>
		public void ResetPrices(int NewOA_SalePriceTypesID, SalePriceChangingReasonENUM pSalePriceChangingReason)
		{
			BeforeAcceptResetPricesEventArgs e;
			if (BeforeAcceptResetPrices!=null && ItemsView.Rows.Count!=0)
			{
				bool HandlingNeeda=false;
				e = new BeforeAcceptResetPricesEventArgs(HandlingNeeda,pSalePriceChangingReason);
				OnBeforeAcceptResetPrices(e);
				if (e.Cancel) return;
			}
			SalePriceChangingLastReason=pSalePriceChangingReason;
			int IntHelp=0;
			foreach(DataRow iRow in ItemsView.Rows)
			{
				// Only lines with a positive excise rate are touched, since rescaling a zero rate
				// would give zero again.
				if (MyDORVOTRO_Tools.GetDoubleValue(iRow["ExciseRate"].ToString(),8)>0)
				{
					IntHelp=MyDORVOTRO_Tools.GetIntValue(iRow["OA_StockUnitsID"].ToString());
					if (IntHelp!=0)
					{
						iRow["OA_StockUnitsID"]=IntHelp;
					}
				}
			}
			RiseTotalsEvent();
		}
        /// <summary>
        /// Writes external reference fields straight into an existing OA_Transactions row, outside
        /// Update and without touching a loaded document. It returns false when the row is not
        /// found. SetWaybill and SetTaxDocument do the same for their own fields.
        /// </summary>
        public bool SetVAT(DataBase pActiveDatabase, int OA_TransactionsID, int RS_VAT_ID, string RS_VAT_Number)
        {
            string HelpStr="";
            HelpStr=MyDORVOTRO_Tools.GetValue("[OA_TransactionsID]","[OA_Transactions]"
                                        ," WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString()
                        ,pActiveDatabase.DBCeConnection,pActiveDatabase.DBConnection,pActiveDatabase.ConnectionTimeout,pActiveDatabase.oCeTrans,pActiveDatabase.oTrans);
            if (HelpStr == "")
                return false;
            else
                return MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Transactions] SET [RS_VAT_ID]=" + RS_VAT_ID.ToString() + ",[RS_VAT_Number]=N'" + RS_VAT_Number.Replace("'", "''") + "' WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString()
                                    , pActiveDatabase.DBCeConnection,pActiveDatabase.DBConnection,pActiveDatabase.ConnectionTimeout,true,pActiveDatabase.oCeTrans,pActiveDatabase.oTrans);
        }
        public bool SetWaybill(DataBase pActiveDatabase, int OA_TransactionsID, int RS_Waybill_ID, string RS_Waybill_Number)
        {
            string HelpStr = "";
            HelpStr = MyDORVOTRO_Tools.GetValue("[OA_TransactionsID]","[OA_Transactions]"
                            , " WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString()
                        , pActiveDatabase.DBCeConnection,pActiveDatabase.DBConnection,pActiveDatabase.ConnectionTimeout,pActiveDatabase.oCeTrans,pActiveDatabase.oTrans);
            if (HelpStr == "")
                return false;
            else
                return MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Transactions] SET [RS_Waybill_ID]=" + RS_Waybill_ID.ToString() + ",[RS_Waybill_Number]=N'" + RS_Waybill_Number.Replace("'", "''") + "' WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString()
                                                    , pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, true, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
        }
        public bool SetTaxDocument(DataBase pActiveDatabase, int OA_TransactionsID, int RS_TaxDocument_ID, string RS_TaxDocument_Number)
        {
            string HelpStr = "";
            HelpStr = MyDORVOTRO_Tools.GetValue("[OA_TransactionsID]", "[OA_Transactions]"
                            , " WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString()
                        , pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            if (HelpStr == "")
                return false;
            else
                return MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Transactions] SET [RS_TaxDocument_ID]=" + RS_TaxDocument_ID.ToString() + ",[RS_TaxDocument_Number]=N'" + RS_TaxDocument_Number.Replace("'", "''") + "' WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString()
                                                    , pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, true, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
        }
		/// <summary>
		/// Applies the current owner and debitor/creditor VAT types to every line. The VATRate
		/// assignment passes through the VATRate case of OnColumnChanging, so each line's VAT is
		/// recomputed and totals are raised. Lines without an item use the supplier's item VAT
		/// type.
		/// </summary>
		public void RecalculateVATRate()
		{
			foreach(DataRow iRow in ItemsView.Rows)
			{
				if(MyDORVOTRO_Tools.GetIntValue(iRow["OA_ItemsID"].ToString())!=0)
				{
					iRow["VATRate"]=(OwnerVATType==0 && MyDORVOTRO_Tools.GetIntValue(iRow["Item VAT type"].ToString())==0 && DebitorCreditorVATType==0? VATRate : 0);
				}
				else
				{
					iRow["VATRate"]=(OwnerVATType==0 && MyDORVOTRO_Tools.GetIntValue(iRow["Supplier item VAT type"].ToString())==0 && DebitorCreditorVATType==0? VATRate : 0);
				}
			}
		}
        /// <summary>
        /// Same self-assignment as ResetPrices, but without its event: lines with an excise rate
        /// run the unit handler again, so excise follows the current _Rate.
        /// </summary>
        public void RecalculateExcise()
        {
            foreach (DataRow iRow in ItemsView.Rows)
            {
				//Само ако е със стойност
				if (MyDORVOTRO_Tools.GetDoubleValue(iRow["ExciseRate"].ToString(), 8) != 0)
				{
                    iRow["OA_StockUnitsID"] = iRow["OA_StockUnitsID"];
                }
            }
		}
	}
}
