/*
 * Models one return-from-customer document: a master row in OA_Transactions, its item lines in
 * ItemsView, and the accounting entries held in BOTransaction. The entry points AddNew, Get,
 * GetByID, Duplicate and Delete set ActiveDatabase and load or prepare the working tables; the
 * property setters then look codes and IDs up and log misses through ActiveDatabase.ErrorAdd
 * instead of throwing. Edits to line cells go through OnColumnChanging, which recomputes amounts,
 * VAT, excise and prime cost and raises TotalsChangedEvent, with ResetingFlag keeping its own
 * writes from re-entering it. CreateTransaction builds the entries from the lines, and Update
 * saves the transaction, the lines and the master row inside one database transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM, so COM clients can create and drive the object; every public field and
    /// property below is part of that surface.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReturnFromCustomer
    {
        // =========================================================
        /// <summary>ID of view.</summary>
        private string GUID = "D535E216-9A2E-4049-AF77-70B03859F948";
        /// <summary>Table related tools class.</summary>
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>Parameters for Totals column function.</summary>
        private DPCCstruct MyDPCCstruct = new DPCCstruct();
        /// <summary>
        /// Balance lister that GetPrimeCost fills with MyDPCCstruct as parameters (date, cost
        /// centre, zero rows shown), to read stock balances and debit equivalents per item and
        /// account.
        /// </summary>
        private Balances MyItemsBalances = new Balances();
        /// <summary>Main data table. Result of the SELECT command.</summary>
        private System.Data.DataTable DataTable_ = new System.Data.DataTable();
        /// <summary>For CheckProperties function.</summary>
        private System.Data.DataTable DataTableForCheckProps = new System.Data.DataTable();
        /// <summary>Supplier object.</summary>
        private DebitorCreditor MyDebitorCreditor = new DebitorCreditor();

        /// <summary>Invoice items.</summary>
        public System.Data.DataTable ItemsView = new System.Data.DataTable();
        /// <summary>Items dataetail table.</summary>
        public System.Data.DataTable ItemsDataTable = new System.Data.DataTable();
        /// <summary>
        /// View used for reading, for list filtering and as the permission target; the master table
        /// named next is the one written.
        /// </summary>
        public string ViewName = "ViewOA_ReturnFromCustomerOperations";
        public string TableName = "OA_Transactions";
        /// <summary>
        /// Primary key of the master table. Update takes its value from BOTransaction.ID, so the
        /// document and its accounting transaction share one id.
        /// </summary>
        public string IDFieldName = "OA_TransactionsID";
        /// <summary>
        /// Accounting transaction behind the document. Get loads it by the same id, Update saves it
        /// first, and RealDelete removes it last.
        /// </summary>
        public Transaction BOTransaction = new Transaction();
        /// <summary>
        /// Used by CreateTransactionEntries to resolve the analytical sub-account of the buyer and
        /// of each item under their parent accounts.
        /// </summary>
        private Account MyAccount = new Account();

        /// <summary>
        /// Connection, transactions, permissions and error log for every query. It must be set by
        /// an entry point (AddNew, Get, GetByID, Duplicate, Delete, ListFillData) before any setter
        /// runs, because the setters query through it.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// Buyer and receiver each keep an id, code and name together. The setters update all three
        /// at once and fill whichever side is still 0 from the other side.
        /// </summary>
        private int _BuyerID;
        private string _BuyerCode;
        private string _BuyerName;
        private int _ReceiverID;
        private string _ReceiverCode;
        private string _ReceiverName;
        /// <summary>
        /// Cost centre id and name, kept in step by the OA_CostCentreID and CostCentreName setters;
        /// a change triggers a prime cost reset.
        /// </summary>
        private int _OA_CostCentreID;
        private string _CostCentreName;
        /// <summary>
        /// Currency id and code. Any change refetches _Rate, and the register currency forces the
        /// rate to 1 and unfixes it.
        /// </summary>
        private int _OA_CurrenciesID;
        private string _Currency;
        /// <summary>
        /// Add, update or delete mode. It steers numbering in the DocumentDate setter, whether
        /// ClearPublicVariables zeroes _ID, the permission checks, and the evaluation-copy limit in
        /// CheckProperties.
        /// </summary>
        public ActionTypeENUM UpdateAction;
        /// <summary>
        /// Loaded from the view row by GetProperties and reset by ClearPublicVariables and
        /// Duplicate; no setter exists.
        /// </summary>
        private bool _DocumentalConfirm;
        /// <summary>
        /// Master and transaction id. It is 0 for a new document until Update receives the id from
        /// BOTransaction.
        /// </summary>
        private int _ID;
        /// <summary>
        /// Set by the DocumentDate setter only when the value really differs from the stored date;
        /// that decides whether prime costs are reset.
        /// </summary>
        private bool DocumentDateHasBeenChanged;
        private System.DateTime _DueDate;
        /// <summary>
        /// True means the master row gets DBNull for DueDate. It is cleared by the DueDate setter,
        /// so it must be set again after any write to DueDate.
        /// </summary>
        public bool IsDueDateNULL;
        /// <summary>
        /// Read from the system option in FillAccountsProps on both the load and new paths; it is
        /// only exposed here, not used in this class.
        /// </summary>
        public bool ReflectInformationInEntries;
        private System.DateTime _DocumentDate;
        /// <summary>
        /// Date and number as loaded. The DocumentDate setter restores InitDocumentNumber when an
        /// edited saved document comes back to the loaded year.
        /// </summary>
        private System.DateTime InitDocumentDate;
        private int InitDocumentNumber;
        public int SupplierID;
        public string Supplier;
        public string SupplierAddress;
        /// <summary>
        /// Owner address id. In the master row it goes to the ReceiverAddressID column (see
        /// SetProperties and GetProperties).
        /// </summary>
        private int _SupplierAddressesID;
        /// <summary>
        /// VAT types that feed GenerateVATRate and the account split in CreateTransactionEntries: 0
        /// means the general procedure, any other value leads to a zero VAT rate.
        /// </summary>
        private int _OwnerVATType;
        private int _DebitorCreditorVATType;
        public string ReceiverAddress;
        private int _ReceiverAddressesID;
        /// <summary>
        /// Set by the cost centre setters, and read only in the same call to decide whether to
        /// reset prime costs.
        /// </summary>
        private bool CostCentreHasBeenChenged;
        private bool CurrencyHasbeenChanged;
        /// <summary>
        /// Document currency rate per unit of the document currency. When IsRateFixed is true,
        /// PriceCorrector uses _Rate instead of the market rate, and the entries carry it with "Is
        /// rate fixed".
        /// </summary>
        private double _Rate;
        public bool IsRateFixed;
        /// <summary>
        /// Cached totals. CalculateAmountAndExpenceSums overwrites all three from the lines; the
        /// Amount and VAT getters and Update refresh them.
        /// </summary>
        private double _Amount;
        private double _VAT;
        private double _Excise;
        /// <summary>
        /// Id of the transaction type found by GUID.
        /// GetTransactionTypeForReturnFromCustomerOperation fills it, and both numbering queries
        /// filter on it.
        /// </summary>
        public int OA_TransactionTypesID;
        public string DocumentComment;
        /// <summary>
        /// Numeric number, unique per transaction type and calendar year of DocumentDate. It is set
        /// by GetNewNumericDocumentNumber or restored from InitDocumentNumber.
        /// </summary>
        public int DocumentNumber;
        /// <summary>
        /// Each account comes as an id and its account text. The id setter looks up the text, the
        /// text setter looks up the id, and FillAccountsProps resolves all seven ids from texts in
        /// one query.
        /// </summary>
        private int _OA_ParentAccountForBuyerID;
        private string _ParentAccountForBuyer;
        private int _OA_IncomeAccountForEqualizeID;
        private string _IncomeAccountForEqualize;
        private int _OA_IncomeAccountForZeroVATID;
        private string _IncomeAccountForZeroVAT;
        private int _OA_IncomeAccountForUntaxedID;
        private string _IncomeAccountForUntaxed;
        private int _OA_ReturnedGoodLossAccountID;
        private string _ReturnedGoodLossAccount;
        private int _OA_PayedVATAccountID;
        private string _PayedVATAccount;
        private int _OA_PayedExciseAccountID;
        private string _PayedExciseAccount;
        /// <summary>
        /// External document links. They are copied to and from the master row with 0 or "" mapped
        /// to DBNull, and cleared by Duplicate so a copy links to nothing.
        /// </summary>
        public int RS_Waybill_ID;
        public string RS_Waybill_Number;
        public int RS_VAT_ID;
        public string RS_VAT_Number;
        public int RS_TaxDocument_ID;
        public string RS_TaxDocument_Number;
        /// <summary>List data with related items.</summary>
        public System.Data.DataSet ListDataSet;
        /// <summary>
        /// List-side load descriptors and result tables. They are separate from
        /// MySaveDataToDatabase, so loading a list does not disturb an open document.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private System.Data.DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Adapters passed by ref to ReadDataFromDatabase for the list read; one serves the server
        /// database and the other the compact edition.
        /// </summary>
        private System.Data.SqlClient.SqlDataAdapter DBSqlDataAdapter;
        private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;
        private System.Data.DataTable BuyerItemDT;
        /// <summary>
        /// Filled by DB_BeginTransaction and handed back to the matching commit or rollback in
        /// Update and RealDelete.
        /// </summary>
        private bool IsExternalDBTransaction;
        /// <summary>
        /// Re-entrancy guard for the ItemsView column handlers. While true, OnColumnChanging and
        /// OnInvoiceExpensesColumnChanging return at once, so cells written inside a handler do not
        /// start another round of recalculation.
        /// </summary>
        private bool ResetingFlag;
        private Transaction MyTransaction = new Transaction();
        private Item MyItem = new Item();
        private StockUnits MyStockUnit = new StockUnits();
        private Currency MyCurrency = new Currency();


        // =========================================================
        /// <summary>The SELECT query used for UPDATE. Must contain all fields of the master table.</summary>
        private string SQLSelectForUpdate = "SELECT [OA_TransactionsID],[OA_TransactionTypesID],[DocumentDate],[TransactionDate],[IsStartBalance],[BuyerID],[ReceiverID],[DocumentComment],[NumericDocumentNumber],[ReceiverAddress],[Supplier],[SupplierAddress],[OA_CostCentreID],[Amount],[OA_ParentAccountForBuyerID],[OA_IncomeAccountForEqualizeID],[OA_IncomeAccountForZeroVATID],[OA_IncomeAccountForUntaxedID],[OA_ReturnedGoodLossAccountID],[OA_PayedVATAccountID],[OA_PayedExciseAccountID],[OA_CurrenciesID],[Rate],[IsRateFixed],[ReceiverAddressID],[SupplierAddressID],[VAT],[Excise],[RS_Waybill_ID],[RS_Waybill_Number],[RS_VAT_ID],[RS_VAT_Number],[RS_TaxDocument_ID],[RS_TaxDocument_Number],[DebitorCreditorVATType],[OwnerVATType],[DueDate] FROM OA_Transactions";

        /// <summary>Array of structures needed for SaveToDatabase function.</summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[5];
        /// <summary>Array of datatables needed for SaveToDatabase function.</summary>
        private System.Data.DataTable[] WorkingDataTable = new System.Data.DataTable[5];
        /// <summary>Event called before the function ResetPrimeCosts returns result.</summary>
        public event BeforeReturnFromCustomerResetPricesEventHandler BeforeReturnFromCustomerResetPrices;
        /// <summary>Event function.</summary>
        protected virtual void OnBeforeReturnFromCustomerResetPrices(BeforeReturnFromCustomerResetPricesEventArgs e)
        {
            // Raised only when a handler is attached. A handler gets the args object and may set
            // Cancel, which SetNewPrimeCosts checks after this returns.
            if (BeforeReturnFromCustomerResetPrices != null)
                BeforeReturnFromCustomerResetPrices(this, e);
        }

        /// <summary>
        /// Owner data that ClearPublicVariables loads to fill the default supplier name, address
        /// and owner VAT type.
        /// </summary>
        private Owner MyOwner = new Owner();

        /// <summary>Document date.</summary>
        public System.DateTime DocumentDate
        {
            get { return _DocumentDate; }

            set
            {
                // The old date is kept so the currency rate is refetched only when the date
                // actually changes.
                System.DateTime PrevDate = _DocumentDate;

                // For a new document a fresh number is taken only when the year changes, because
                // numbering restarts each year. Example: moving a new document from one day to
                // another in the same year keeps its number; moving it into the next year takes
                // that year's maximum plus one.
                if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
                {
                    if (_DocumentDate.Year != value.Year) 
                    {
                        DocumentNumber = GetNewNumericDocumentNumber(value);
                    }
                }
                else
                {
                    // For a saved document, going back to the loaded year restores the loaded
                    // number, so moving the date out of the year and back does not use up a
                    // number; any other year takes a fresh one.
                    if (InitDocumentDate.Year == value.Year)
                    {
                        DocumentNumber = InitDocumentNumber;
                    }
                    else
                    {
                        DocumentNumber = GetNewNumericDocumentNumber(value);
                    }
                }

                // Reset on every assignment, so the flag only shows whether this assignment
                // changed the date.
                DocumentDateHasBeenChanged = false;
                if (_DocumentDate != value) 
                {
                    DocumentDateHasBeenChanged = true;
                }

                // Stored before GetCurrencyRate is called, because that method reads _DocumentDate
                // to pick the rate date.
                _DocumentDate = value;
                // A fixed rate is never refetched here. Note that GetCurrencyRate receives
                // _Currency, the code, not the id.
                if (PrevDate != _DocumentDate && !IsRateFixed)
                {
                    GetCurrencyRate(_Currency);
                }
                // Prime costs come from stock balances as of the document date, so a new date
                // recomputes them for every line unless a BeforeReturnFromCustomerResetPrices
                // handler cancels.
                if (DocumentDateHasBeenChanged) 
                {
                    SetNewPrimeCosts(PrimeCostChangingReasonENUM.ResetPrimeCostReason_DocumentDate);
                }
            }
        }
        /// <summary>Temp variable.</summary>
        private Tools MyTools = new Tools();        /// <summary>Transaction due date.</summary>
        public System.DateTime DueDate
        {
            get { return _DueDate; }
            // Any assignment marks the due date as present. ClearPublicVariables depends on this:
            // it assigns DueDate first and then sets IsDueDateNULL back to true.
            set { _DueDate = value; IsDueDateNULL = false; }
        }
        /// <summary>Owner address id.</summary>
        public int SupplierAddressesID
        {
            get { return _SupplierAddressesID; }

            set
            {
                // Both values are cleared first, so an unknown id ends with id 0 and the default
                // owner address, with no error logged.
                SupplierAddress = "";
                _SupplierAddressesID = 0;
                System.Data.DataTable dt = new System.Data.DataTable();
                // The id is an int, so building the SQL from value.ToString() adds only digits and
                // a possible minus sign.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Address] FROM [OA_OwnerAddresses] WHERE [OA_OwnerAddressesID]=" + value.ToString(), dt, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (dt.Rows.Count > 0)
                {
                    // The id is accepted only when the owner address row exists.
                    SupplierAddress = dt.Rows[0]["Address"].ToString();
                    _SupplierAddressesID = value;
                }
                else
                {
                    // Fallback to the owner address in parameter row 1 of OA_Parameters;
                    // _SupplierAddressesID stays 0, so SetProperties writes DBNull for it.
                    SupplierAddress = MyDORVOTRO_Tools.GetValue("[OwnerAddress]","[OA_Parameters]","[OA_ParametersID]=1",ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                }
            }
        }
        /// <summary>Owner VAT type. 0-Subject to general procedure ; 1-Fixed tax payer</summary>
        public int OwnerVATType
        {
            get { return _OwnerVATType; }
            set { _OwnerVATType = value; }
        }
        /// <summary>Debitor or creditor VAT type. 0-Subjec to general procedure ; 1-Fixed tax payer.;  2-VAT Refund not allowed</summary>
        public int DebitorCreditorVATType
        {
            get { return _DebitorCreditorVATType; }
        }
        /// <summary>Buyer code.</summary>
        public int BuyerID
        {
            get { return _BuyerID; }
            set
            {
                // Cleared before the lookup, so a missing debitor leaves the buyer empty. An error
                // is logged only when the requested id is not 0, which lets 0 clear the buyer
                // silently.
                _BuyerID = 0;
                _BuyerCode = "";
                _BuyerName = "";
                System.Data.DataTable dt = new System.Data.DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Code],[Name],[Address],[VATType] FROM [OA_DebitorCreditor] WHERE [OA_DebitorCreditorID]=" + value.ToString(), dt, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (dt.Rows.Count > 0)
                {
                    _BuyerID = value;
                    _BuyerCode = dt.Rows[0]["Code"].ToString();
                    _BuyerName = dt.Rows[0]["Name"].ToString();
                    // The buyer's VAT type drives GenerateVATRate for new line edits and the
                    // zero-VAT or untaxed split in CreateTransactionEntries; existing lines keep
                    // their VATRate until RecalculateVATRate runs.
                    _DebitorCreditorVATType = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["VATType"].ToString());
                    // A receiver not yet chosen defaults to the buyer, with address id 0, meaning
                    // the debitor's main address read in the same query.
                    if (_ReceiverID == 0)
                    {
                        _ReceiverID = value;
                        _ReceiverCode = _BuyerCode;
                        _ReceiverName = _BuyerName;
                        ReceiverAddress = dt.Rows[0]["Address"].ToString();
                        _ReceiverAddressesID = 0;
                    }
                }
                else
                {
                    // A value of 0 means "no buyer", so only nonzero misses are reported.
                    if (value != 0)
                    {
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[BuyerID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    }
                }
            }
        }
        /// <summary>Buyer code.</summary>
        public string BuyerCode
        {
            get { return _BuyerCode; }
            set
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                // Single quotes in the code are doubled before the value is embedded in the N'...'
                // literal.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_DebitorCreditorID],[Name],[Address],[VATType] FROM [OA_DebitorCreditor] WHERE [Code]=N'" + value.Replace("'", "''") + "'", dt, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (dt.Rows.Count > 0)
                {
                    // On a hit the id comes from the row and the code is kept exactly as given.
                    _BuyerID = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["OA_DebitorCreditorID"].ToString());
                    _BuyerCode = value;
                    _BuyerName = dt.Rows[0]["Name"].ToString();
                    _DebitorCreditorVATType = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["VATType"].ToString());
                    // Same default as in BuyerID: an empty receiver takes the buyer's id, code,
                    // name and main address.
                    if (_ReceiverID == 0)
                    {
                        _ReceiverID = _BuyerID;
                        _ReceiverCode = value;
                        _ReceiverName = _BuyerName;
                        ReceiverAddress = dt.Rows[0]["Address"].ToString();
                        _ReceiverAddressesID = 0;
                    }
                }
                else
                {
                    // Unlike BuyerID, the buyer is cleared only on a miss, after the lookup.
                    _BuyerID = 0;
                    _BuyerCode = "";
                    _BuyerName = "";
                    // A blank or whitespace-only code clears the buyer without logging an error.
                    if (value.Trim() != "")
                    {
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[BuyerCode]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    }
                }
            }
        }
        /// <summary>Buyer name.</summary>
        public string BuyerName
        {
            get { return _BuyerName; }
        }
        /// <summary>Receiver ID on which each rest of the cost shall be exercised.</summary>
        public int ReceiverID
        {
            get { return _ReceiverID; }
            set
            {
                // Cleared first, including the chosen address id, because an address of the old
                // receiver cannot belong to the new one.
                _ReceiverID = 0;
                _ReceiverCode = "";
                _ReceiverName = "";
                _ReceiverAddressesID = 0;
                System.Data.DataTable dt = new System.Data.DataTable();
                // The address from this row becomes ReceiverAddress, so a new receiver starts at
                // its main address.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Code],[Name],[Address] FROM [OA_DebitorCreditor] WHERE [OA_DebitorCreditorID]=" + value.ToString(), dt, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (dt.Rows.Count > 0)
                {
                    _ReceiverID = value;
                    _ReceiverCode = dt.Rows[0]["Code"].ToString();
                    _ReceiverName = dt.Rows[0]["Name"].ToString();
                    ReceiverAddress = dt.Rows[0]["Address"].ToString();
                    // An empty buyer takes over the receiver's id, code and name. Unlike the buyer
                    // setters, this branch leaves _DebitorCreditorVATType as it is.
                    if (_BuyerID == 0)
                    {
                        _BuyerID = _ReceiverID;
                        _BuyerCode = _ReceiverCode;
                        _BuyerName = _ReceiverName;
                    }
                }
                else
                {
                    // Only nonzero misses are logged; 0 clears the receiver quietly.
                    if (value != 0)
                    {
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[ReceiverID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    }
                }
            }
        }
        /// <summary>Receiver code.</summary>
        public string ReceiverCode
        {
            get { return _ReceiverCode; }
            set
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                // The lookup by code also returns the main address, which replaces any chosen
                // address (the id resets to 0 below).
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_DebitorCreditorID],[Name],[Address] FROM [OA_DebitorCreditor] WHERE [Code]=N'" + value.Replace("'", "''") + "'", dt, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (dt.Rows.Count > 0)
                {
                    _ReceiverID = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["OA_DebitorCreditorID"].ToString());
                    _ReceiverCode = value;
                    _ReceiverName = dt.Rows[0]["Name"].ToString();
                    ReceiverAddress = dt.Rows[0]["Address"].ToString();
                    _ReceiverAddressesID = 0;
                    // Mirrors ReceiverID: an empty buyer is filled from this receiver, but the VAT
                    // type is not read.
                    if (_BuyerID == 0)
                    {
                        _BuyerID = _ReceiverID;
                        _BuyerCode = _ReceiverCode;
                        _BuyerName = _ReceiverName;
                    }
                }
                else
                {
                    // On a miss the receiver and its address id are both cleared; blank input is
                    // not reported.
                    _ReceiverID = 0;
                    _ReceiverCode = "";
                    _ReceiverName = "";
                    _ReceiverAddressesID = 0;
                    if (value.Trim() != "")
                    {
                        // The logged text doubles quotes the same way as the query.
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[ReceiverCode]=N'" + value.Replace("'", "''") + "'", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    }
                }
            }
        }
        /// <summary>Receiver name.</summary>
        public string ReceiverName
        {
            get { return _ReceiverName; }
        }
        /// <summary>Receiver address id.</summary>
        public int ReceiverAddressID
        {
            get { return _ReceiverAddressesID; }

            set
            {
                // Cleared first, so a rejected id leaves ReceiverAddress empty and the id at 0.
                ReceiverAddress = "";
                _ReceiverAddressesID = 0;
                System.Data.DataTable dt = new System.Data.DataTable();
                // The query also returns the owning debitor id, so ownership can be checked
                // against the current receiver.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_DebitorCreditorID],[Address] FROM [OA_DebitorCreditorAddresses] WHERE [OA_DebitorCreditorAddressesID]=" + value.ToString(), dt, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (dt.Rows.Count > 0)
                {
                    // Only an address belonging to the current receiver is taken. Example: with
                    // _ReceiverID 7, an address row of debitor 9 is ignored and ReceiverAddress
                    // stays "". So set the receiver before its address.
                    if (_ReceiverID == MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["OA_DebitorCreditorID"].ToString()))
                    {
                        ReceiverAddress = dt.Rows[0]["Address"].ToString();
                        _ReceiverAddressesID = value;
                    }
                }
                else
                {
                    // With no such address row, the receiver's main address from
                    // OA_DebitorCreditor is used and the id stays 0.
                    ReceiverAddress = MyDORVOTRO_Tools.GetValue("[Address]", "[OA_DebitorCreditor]", "[OA_DebitorCreditorID]=" + _ReceiverID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
                }
            }
        }
        /// <summary>Cost centre.</summary>
        public int OA_CostCentreID
        {
            get { return _OA_CostCentreID; }
            set
            {
                // Ids below 1 clear the cost centre without a lookup, an error or a prime cost
                // reset.
                if (value < 1)
                {
                    _OA_CostCentreID = 0;
                    _CostCentreName = "";
                    return;
                }
                System.Data.DataTable dt = new System.Data.DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Name] FROM [OA_CostCentre] WHERE [OA_CostCentreID]=" + value.ToString(), dt, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (dt.Rows.Count > 0)
                {
                    // The reset is triggered only when the id differs from the stored one, so
                    // assigning the same id again costs no balance query.
                    CostCentreHasBeenChenged = false;
                    if (_OA_CostCentreID != value) 
                    {
                        CostCentreHasBeenChenged = true;
                    }
                    _OA_CostCentreID = value;
                    _CostCentreName = dt.Rows[0]["Name"].ToString();
                    if (CostCentreHasBeenChenged)
                    {
                        // Balances are read per cost centre, so unit prime costs of all lines are
                        // recomputed.
                        SetNewPrimeCosts(PrimeCostChangingReasonENUM.ResetPrimeCostReason_CostCentre);
                    }
                }
                else
                {
                    // An unknown positive id clears the cost centre and logs an error; prime costs
                    // are not reset in this branch.
                    _OA_CostCentreID = 0;
                    _CostCentreName = "";
                    if (value != 0)
                    {
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_CostCentreID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    }
                }
            }
        }
        /// <summary>Cost centre name.</summary>
        public string CostCentreName
        {
            get { return _CostCentreName; }
            set
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_CostCentreID] FROM [OA_CostCentre] WHERE [Name]=N'" + value.Replace("'", "''") + "'", dt, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (dt.Rows.Count > 0)
                {
                    CostCentreHasBeenChenged = false;
                    // The change test compares names here, while the OA_CostCentreID setter
                    // compares ids.
                    if (_CostCentreName != value) 
                    {
                        CostCentreHasBeenChenged = true;
                    }
                    _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["OA_CostCentreID"].ToString());
                    _CostCentreName = value;
                    if (CostCentreHasBeenChenged)
                    {
                        SetNewPrimeCosts(PrimeCostChangingReasonENUM.ResetPrimeCostReason_CostCentre);
                    }
                }
                else
                {
                    // This goes through the OA_CostCentreID property with 0, which takes its
                    // value<1 branch and clears both fields.
                    OA_CostCentreID = 0;
                    _CostCentreName = "";
                    // A blank name only clears; a non-blank unknown name is reported.
                    if (value.Trim() != "")
                    {
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[CostCentreName]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    }
                }
            }
        }
        /// <summary>Currency of the document.</summary>
        public int OA_CurrenciesID
        {
            get { return _OA_CurrenciesID; }

            set
            {
                // Ids below 1 mean no currency: the rate drops to 0 and is unfixed. With _Rate 0,
                // the unit prime cost and excise-rate conversions that divide by _Rate are
                // skipped.
                if (value < 1)
                {
                    _OA_CurrenciesID = 0;
                    _Currency = "";
                    IsRateFixed = false;
                    _Rate = 0;
                    return;
                }

                System.Data.DataTable dt = new System.Data.DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Currency] FROM [OA_Currencies] WHERE [OA_CurrenciesID]=" + value.ToString(), dt, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (dt.Rows.Count > 0)
                {
                    // Read before _OA_CurrenciesID is overwritten, so it reflects a real change of
                    // id.
                    CurrencyHasbeenChanged = false;
                    if (_OA_CurrenciesID != value) 
                    {
                        CurrencyHasbeenChanged = true;
                    }
                    _OA_CurrenciesID = value;
                    // GetCurrencyRate replaces _Rate with the rate of this currency as of
                    // _DocumentDate, even when IsRateFixed is true.
                    GetCurrencyRate(dt.Rows[0]["Currency"].ToString());
                    _Currency = dt.Rows[0]["Currency"].ToString();
                    // The register currency always has rate 1 and is never fixed, whatever
                    // GetCurrencyRate returned.
                    if (_OA_CurrenciesID == ActiveDatabase.RegisterCurrenciesID)
                    {
                        IsRateFixed = false;
                        _Rate = 1;
                    }
                    if (CurrencyHasbeenChanged)
                    {
                        // Prime costs are divided by _Rate, so a new currency recomputes them for
                        // every line.
                        SetNewPrimeCosts(PrimeCostChangingReasonENUM.ResetPrimeCostReason_Currrency);
                    }
                }
                else
                {
                    if (value != 0)
                    {
                        // A positive unknown id is reported and the stored currency is left
                        // unchanged.
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_CurrenciesID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    }
                }
            }
        }

        /// <summary>Calculates new prices if Currency has been changed.</summary>
        private void CorrectPrices(int FromCurrencyID, int ToCurrencyID)
        {
            // Each Price write goes through OnColumnChanging's Price case (ResetingFlag is false
            // outside handlers), so Amount and VAT of the line are recalculated too. Example:
            // price 10 with factor 0.4 becomes 4, and with quantity 3 the amount becomes 12.
            foreach (System.Data.DataRow dr in ItemsView.Rows)
            {
                dr["Price"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(dr["Price"].ToString(), 8) * PriceCorrector(FromCurrencyID, ToCurrencyID), 8);
            }
        }
        /// <summary>Document currency.</summary>
        public string Currency
        {
            get { return _Currency; }
            set
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_CurrenciesID] FROM [OA_Currencies] WHERE [Currency]=N'" + value.Replace("'", "''") + "'", dt, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (dt.Rows.Count > 0)
                {
                    // Holds the id found for the new code, and is stored as the document currency.
                    int OldCurrencyID = MyDORVOTRO_Tools.GetIntValue(dt.Rows[0]["OA_CurrenciesID"].ToString());
                    CurrencyHasbeenChanged = false;
                    // A change is detected by comparing codes, not ids.
                    if (_Currency != value)
                    {
                        CurrencyHasbeenChanged = true;
                    }
                    _OA_CurrenciesID = OldCurrencyID;
                    // The rate is fetched before _Currency changes, using the new code passed in.
                    GetCurrencyRate(value);
                    _Currency = value;
                    if (CurrencyHasbeenChanged)
                    {
                        SetNewPrimeCosts(PrimeCostChangingReasonENUM.ResetPrimeCostReason_Currrency);
                    }
                }
                else
                {
                    // A blank code leaves the currency as it is; only a non-blank unknown code is
                    // reported.
                    if (value.Trim() != "")
                    {
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[Currency]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    }
                }
            }
        }
        /// <summary>Rate corrector.</summary>
        private double PriceCorrector(int FromCurrencyID, int ToCurrencyID)
        {
            // The factor starts at 0 and stays 0 when a needed market rate is 0, so prices
            // converted with it become 0 instead of throwing.
            double d = 0;

            int RegisterCurrencyID = 0;
            Currency cur = new Currency();
            // The register currency is read from parameter row 1 in OA_Parameters, not from
            // ActiveDatabase.RegisterCurrenciesID.
            RegisterCurrencyID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("[RegisterCurrenciesID]", "[OA_Parameters]", "[OA_ParametersID]=1", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
            // An id of 0 on either side stands for the register currency.
            if (ToCurrencyID == 0)
            {
                ToCurrencyID = RegisterCurrencyID;
            }
            if (FromCurrencyID == 0)
            {
                FromCurrencyID = RegisterCurrencyID;
            }
            // Same currency: the factor is 1 and no rate is read.
            if (FromCurrencyID == ToCurrencyID)
            {
                d = 1;
            }
            else if (FromCurrencyID == RegisterCurrencyID)
            {
                // From the register currency into the document currency. A fixed rate is used as
                // it stands; otherwise the factor is units divided by the market rate. Example:
                // rate 250 for 100 units gives 1/250*100 = 0.4.
                if (IsRateFixed) 
                {
                    d = _Rate;
                }
                else
                {
                    double rate = cur.GetRate(ToCurrencyID, DocumentDate, ActiveDatabase);
                    if (rate != 0)
                    {
                        d = 1 / rate;
                    }
                    // NumberOfUnits is whatever the Currency object holds after its last GetRate
                    // call; a 0 leaves the factor unscaled.
                    if (cur.NumberOfUnits != 0) 
                    {
                        d *= cur.NumberOfUnits;
                    }
                }
            }
            else if (ToCurrencyID == RegisterCurrencyID) 
            {
                // From a foreign currency into the register currency the factor is the market rate
                // per unit. Example: 250 for 100 units gives 2.5.
                d = cur.GetRate(FromCurrencyID, DocumentDate, ActiveDatabase);
                if (cur.NumberOfUnits != 0) 
                {
                    d /= cur.NumberOfUnits;
                }
            }
            else if (IsRateFixed)
            {
                // Between two foreign currencies with a fixed document rate: the source market
                // rate divided by _Rate, then per unit of the source. With _Rate 0 the factor
                // stays 0.
                if (_Rate != 0) 
                {
                    d = cur.GetRate(FromCurrencyID, DocumentDate, ActiveDatabase) / _Rate;
                }
                if (cur.NumberOfUnits != 0)
                {
                    d /= cur.NumberOfUnits;
                }
            }
            else
            {
                // Between two foreign currencies at market rates: source rate over target rate.
                // The last GetRate call here is for the source, so NumberOfUnits is the source's.
                double rate1 = cur.GetRate(ToCurrencyID, DocumentDate, ActiveDatabase);
                if (rate1 != 0)
                {
                    d = cur.GetRate(FromCurrencyID, DocumentDate, ActiveDatabase) / rate1;
                }
                if (cur.NumberOfUnits != 0)
                {
                    d /= cur.NumberOfUnits;
                }
            }
            return d;
        }

        /// <summary>Currency rate. If the field Currency is blank or =RegisterCurrency then Rate = 1.</summary>
        public double Rate
        {
            get { return _Rate; }

            set
            {
                // Plain store. Unlike the currency setters, this neither fixes the rate nor
                // recomputes prime costs or excise rates.
                if (_Rate != value) 
                {
                    _Rate = value;
                }
            }
        }

        /// <summary>Amount including VAT and including Excise.</summary>
        public double Amount
        {
            // Each read recomputes all three totals from the live lines, so it stays current
            // without TotalsChangedEvent.
            get { CalculateAmountAndExpenceSums(ref _Amount, ref _VAT, ref _Excise); return _Amount; }
        }

        /// <summary>Invoice VAT.</summary>
        public double VAT
        {
            // Recomputes like Amount, refreshing _Excise as a side effect.
            get { CalculateAmountAndExpenceSums(ref _Amount, ref _VAT, ref _Excise); return _VAT;  }
        }

        /// <summary>Invoice Excise amount.</summary>
        public double Excise
        {
            // Returns the cached value without recomputing. It is current only after Amount, VAT,
            // Update, RiseTotalsEvent or ExpenseCostSharing has run.
            get { return _Excise; }
        }

        /// <summary>Buyer account in the register of analytical accounts.</summary>
        public int OA_ParentAccountForBuyerID
        {
            get { return _OA_ParentAccountForBuyerID; }
            set
            {
                // The id is cleared before the lookup. An unknown id leaves it at 0 while the
                // account text becomes whatever GetStringValue makes of the empty lookup.
                _OA_ParentAccountForBuyerID = 0;
                _ParentAccountForBuyer = MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                // A non-empty account text is taken as proof that the id exists.
                if (_ParentAccountForBuyer != "")
                {
                    _OA_ParentAccountForBuyerID = value;
                }
                else
                {
                    if (value != 0)
                    {
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_ParentAccountForBuyerID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    }
                }
            }
        }
        /// <summary>Buyer account in the register of analytical accounts.</summary>
        public string ParentAccountForBuyer
        {
            get { return _ParentAccountForBuyer; }
            set
            {
                // The id is looked up from the trimmed text, with quotes doubled for the N'...'
                // literal.
                _OA_ParentAccountForBuyerID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                // A 0 id means not found: the old text stays and a non-blank input is reported.
                if (_OA_ParentAccountForBuyerID != 0)
                {
                    _ParentAccountForBuyer = value.Trim();
                }
                else
                {
                    if (value.Trim() != "")
                    {
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[ParentAccountForBuyer]=" + value.Trim(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    }
                }
            }
        }
        /// <summary>Income account for equalized.</summary>
        public int OA_IncomeAccountForEqualizeID
        {
            get { return _OA_IncomeAccountForEqualizeID; }
            set
            {
                // Same pattern as OA_ParentAccountForBuyerID: the id is accepted only if
                // OA_Accounts returns a text for it.
                _OA_IncomeAccountForEqualizeID = 0;
                _IncomeAccountForEqualize = MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_IncomeAccountForEqualize != "")
                {
                    _OA_IncomeAccountForEqualizeID = value;
                }
                else
                {
                    if (value != 0)
                    {
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_IncomeAccountForEqualizeID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    }
                }
            }
        }
        /// <summary>Incomes account for equalized.</summary>
        public string IncomeAccountForEqualize
        {
            get { return _IncomeAccountForEqualize; }
            set
            {
                // The text-to-id lookup keeps the trimmed text on a hit; a blank input just leaves
                // the id at 0.
                _OA_IncomeAccountForEqualizeID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_OA_IncomeAccountForEqualizeID != 0)
                {
                    _IncomeAccountForEqualize = value.Trim();
                }
                else
                {
                    if (value.Trim() != "")
                    {
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[IncomeAccountForEqualize]=" + value.Trim(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    }
                }
            }
        }
        /// <summary>Income account for zero VAT transactions.</summary>
        public int OA_IncomeAccountForZeroVATID
        {
            get { return _OA_IncomeAccountForZeroVATID; }
            set
            {
                _OA_IncomeAccountForZeroVATID = 0;
                // Unlike the other account id setters, a miss here logs nothing.
                _IncomeAccountForZeroVAT = MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_IncomeAccountForZeroVAT != "")
                {
                    _OA_IncomeAccountForZeroVATID = value;
                }
            }
        }
        /// <summary>Incomes account for zero VAT supplies.</summary>
        public string IncomeAccountForZeroVAT
        {
            get { return _IncomeAccountForZeroVAT; }
            set
            {
                // Goes through the id property, so a miss sets the id to 0 silently; the next line
                // stores the trimmed text regardless.
                OA_IncomeAccountForZeroVATID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                _IncomeAccountForZeroVAT = value.Trim();
            }
        }
        /// <summary>Income account for untaxed transactions.</summary>
        public int OA_IncomeAccountForUntaxedID
        {
            get { return _OA_IncomeAccountForUntaxedID; }
            set
            {
                _OA_IncomeAccountForUntaxedID = 0;
                // Same silent pattern as the zero-VAT account: no error is logged for an unknown
                // id.
                _IncomeAccountForUntaxed = MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_IncomeAccountForUntaxed != "")
                {
                    _OA_IncomeAccountForUntaxedID = value;
                }
            }
        }
        /// <summary>Incomes account for untaxed supplies.</summary>
        public string IncomeAccountForUntaxed
        {
            get { return _IncomeAccountForUntaxed; }
            set
            {
                // The text is kept even when no id was found, so the text and the id can disagree
                // until CheckInputsForTransaction rejects the 0 id.
                OA_IncomeAccountForUntaxedID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                _IncomeAccountForUntaxed = value.Trim();
            }
        }
        /// <summary>Returned good loss account.</summary>
        public int OA_ReturnedGoodLossAccountID
        {
            get { return _OA_ReturnedGoodLossAccountID; }
            set
            {
                // Lookup by id with a logged error on a nonzero miss, as for the buyer parent
                // account.
                _OA_ReturnedGoodLossAccountID = 0;
                _ReturnedGoodLossAccount = MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_ReturnedGoodLossAccount != "")
                {
                    _OA_ReturnedGoodLossAccountID = value;
                }
                else
                {
                    if (value != 0)
                    {
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_ReturnedGoodLossAccountID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    }
                }
            }
        }
        /// <summary>Returned good loss account.</summary>
        public string ReturnedGoodLossAccount
        {
            get { return _ReturnedGoodLossAccount; }
            set
            {
                // Looked up by trimmed text; only a hit replaces the stored text.
                _OA_ReturnedGoodLossAccountID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_OA_ReturnedGoodLossAccountID != 0)
                {
                    _ReturnedGoodLossAccount = value.Trim();
                }
                else
                {
                    if (value.Trim() != "")
                    {
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[ReturnedGoodLossAccount]=" + value.Trim(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    }
                }
            }
        }
        /// <summary>Payed VAT account.</summary>
        public int OA_PayedVATAccountID
        {
            get { return _OA_PayedVATAccountID; }
            set
            {
                // The id is accepted only if OA_Accounts returns an account text for it.
                _OA_PayedVATAccountID = 0;
                _PayedVATAccount = MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_PayedVATAccount != "")
                {
                    _OA_PayedVATAccountID = value;
                }
                else
                {
                    if (value != 0)
                    {
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_PayedVATAccountID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    }
                }
            }
        }
        /// <summary>Payed VAT account.</summary>
        public string PayedVATAccount
        {
            get { return _PayedVATAccount; }
            set
            {
                // Looked up by trimmed text; CheckInputsForTransaction requires this id only when
                // some line has positive VAT.
                _OA_PayedVATAccountID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_OA_PayedVATAccountID != 0)
                {
                    _PayedVATAccount = value.Trim();
                }
                else
                {
                    if (value.Trim() != "")
                    {
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[PayedVATAccount]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    }
                }
            }
        }
        /// <summary>Payed excise account.</summary>
        public int OA_PayedExciseAccountID
        {
            get { return _OA_PayedExciseAccountID; }
            set
            {
                // Same lookup-and-confirm pattern as the VAT account.
                _OA_PayedExciseAccountID = 0;
                _PayedExciseAccount = MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_PayedExciseAccount != "")
                {
                    _OA_PayedExciseAccountID = value;
                }
                else
                {
                    if (value != 0)
                    {
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_PayedExciseAccountID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    }
                }
            }
        }
        /// <summary>Payed excise account.</summary>
        public string PayedExciseAccount
        {
            get { return _PayedExciseAccount; }
            set
            {
                // Required by CheckInputsForTransaction only when some line has positive excise.
                _OA_PayedExciseAccountID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_OA_PayedExciseAccountID != 0)
                {
                    _PayedExciseAccount = value.Trim();
                }
                else
                {
                    if (value.Trim() != "")
                    {
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[PayedExciseAccount]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    }
                }
            }
        }

        /// <summary>Event raised when the document totals change.</summary>
        public event TotalsChange TotalsChangedEvent;

        /// <summary>Takes DataTable for this info object Based on the master table and all returned records leaves an stock unit type.</summary>
        public System.Data.DataTable
               GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            // A fresh table is returned on each call, and no related-items read is requested.
            System.Data.DataTable ret = new System.Data.DataTable();
            // The bool result is dropped, so on a read failure the caller gets whatever table
            // ListRefresh managed to set.
            ListFillData(pActiveDataBase, ref ret, SELECT_TOP_RecordsCount, Filter_String, SORT_String, false);
            return ret;
        }

        /// <summary>Fills DataSet with data from the database.</summary>
        public bool
               ListFillData(DataBase pActiveDataBase, ref System.Data.DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "", bool GetRelatedTableInfo = false)
        {
            // Stored here because ListRefresh and later calls read ActiveDatabase rather than a
            // parameter.
            ActiveDatabase = pActiveDataBase;
            // Slot 0 holds the list itself; slot 1 is allocated only when the item lines of the
            // listed documents are wanted too.
            if (GetRelatedTableInfo)
            {
                MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
                WorkingDataTableForList = new System.Data.DataTable[2];
            }
            else
            {
                MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
                WorkingDataTableForList = new System.Data.DataTable[1];
            }
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            // The filter stored here is replaced in ListRefresh by the permission-wrapped version
            // built from the same filter.
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            if (GetRelatedTableInfo)
            {
                // The item-lines view is only read, never saved; its WHERE is built in ListRefresh
                // from the final list filter.
                MySaveDataToDatabaseForList[1].TableName = "ViewOA_ReturnFromCustomerOperationItems";
                MySaveDataToDatabaseForList[1].ID_FieldName = "OA_ManagerialEntriesID";
                MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;
            }

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String, GetRelatedTableInfo);
        }

        /// <summary>Reread data of the list from the database.</summary>
        public bool ListRefresh(ref System.Data.DataTable ListDataTable, string Filter_String, string SORT_String, bool GetRelatedTableInfo = false)
        {

            // The list is re-sorted and re-filtered on every refresh, so ListRefresh can be called
            // again with a new filter without a new ListFillData.
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                // Without read rights the filter "1=2" still returns the columns but no rows, so
                // callers get an empty table with the right schema.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // Combines the caller's filter with the user's view permissions, so a list never
                // shows more than the user may read.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            }

            if (GetRelatedTableInfo)
            {
                // SQL Server Compact has no stored views, so the view text kept in OA_Views is
                // inlined as a derived table under the view's name.
                if (ActiveDatabase.isDBCompactEdition)
                {
                    string ViewDeclaration = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                    // Lines are limited to documents that pass the same filter as the list, so the
                    // two tables match.
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM (" + ViewDeclaration + ") AS " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                }
                else
                {
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                }
                // Lines are ordered by document id, so the lines of each document are grouped
                // together.
                MySaveDataToDatabaseForList[1].ORDERBY_String = MyDORVOTRO_Tools.GlueORDERBY(IDFieldName);
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                // On failure the error is logged and the read is repeated with "1=2" and no sort,
                // to give the caller an empty table with the right columns.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try
                {
                    // The try guards the assignment in case the retry left nothing in slot 0; the
                    // method still reports false.
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch { }
                return false;
            }
            ListDataTable = WorkingDataTableForList[0];
            if (GetRelatedTableInfo)
            {
                // Only the two-table case builds ListDataSet; a plain list leaves it as it was.
                fillAdditionalFields(ref ListDataTable);
            }

            return true;
        }

        /// <summary>Returns new DataTable with specific columns and all related records in it.</summary>
        private void fillAdditionalFields(ref System.Data.DataTable ListDataTable)
        {
            // Create table list of the list.
            ListDataSet = new System.Data.DataSet();
            // A DataSet needs distinct table names, so both tables are renamed before being added.
            WorkingDataTableForList[0].TableName = "ReturnFromCustomerOperations";
            WorkingDataTableForList[1].TableName = "ReturnFromCustomerOperationsItems";
            // Copies are added, so later refreshes that replace the working tables do not change
            // ListDataSet.
            this.ListDataSet.Tables.Add(WorkingDataTableForList[0].Copy());
            this.ListDataSet.Tables.Add(WorkingDataTableForList[1].Copy());
        }

        /// <summary>Repaires or appends the record ID=ID_Values to co ListaDataset.</summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, System.Data.DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            // Re-reads one row by id from the given view into the list table. The class's
            // IDFieldName is passed as the key column.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        /// <summary>Public variables are filled with data from database. DORVOTRO_Tools.SaveDataToDatabase Return value.</summary>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            // Same as GetByID: loads the document with id pID in update mode, including its
            // accounting transaction.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        /// <summary>Public variables are filled with data from database. DORVOTRO_Tools.SaveDataToDatabase Return value.</summary>
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        /// <summary>Get ReturnFromCustomer Operation Transaction type ID.</summary>
        private bool GetTransactionTypeForReturnFromCustomerOperation()
        {
            // The transaction type is found by the GUID field, so it does not depend on
            // database-specific ids.
            OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_TransactionTypesID", "OA_TransactionTypes", "[GUID]=N'" + GUID + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            // Without a matching type, numbering and saving cannot proceed, so the error is logged
            // and callers get false or 0.
            if (OA_TransactionTypesID == 0)
            {
                ActiveDatabase.ErrorAdd(0, "Can not get data!", "Unable to define transaction type for ReturnFromCustomer operations ([GUID]='" + GUID + "') !", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            return true;
        }

        /// <summary>Public variables are filled with data from database. DORVOTRO_Tools.SaveDataToDatabase Return value.</summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction, Boolean GetBOTransaction = true)
        {
            // Duplicate skips this load so that BOTransaction can be reset to a new, empty
            // transaction afterwards.
            if (GetBOTransaction)
            {
                if (!BOTransaction.Get(_ID, ActiveDatabase))
                {
                    return false;
                }
            }

            // Set before ClearPublicVariables, which reads UpdateAction to decide whether to zero
            // _ID.
            UpdateAction = pUpdateAction;

            // Everything is reset to defaults first, so fields the loaded row leaves null end up
            // at their defaults instead of keeping values from a previous document.
            ClearPublicVariables();

            // Without read rights nothing is loaded and the method returns false with all fields
            // at their defaults.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            }

            // Slot layout used by both load paths and by Update: 0 master row (saved), 1
            // item-lines view (read only), 2 managerial entries (saved), 3 view row with display
            // names (read only), 4 system options for this operation (read only).
            MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
            // _ID is an int, so it is concatenated as digits only.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            MySaveDataToDatabase[1].TableName = "ViewOA_ReturnFromCustomerOperationItems";
            MySaveDataToDatabase[1].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[1].WHERE_String = "WHERE OA_TransactionsID = " + _ID;
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            MySaveDataToDatabase[2].TableName = "OA_ManagerialEntries";
            MySaveDataToDatabase[2].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[2].WHERE_String = "WHERE OA_TransactionsID = " + _ID;
            MySaveDataToDatabase[2].ViewForPermission = "ViewOA_ManagerialEntries";
            MySaveDataToDatabase[3].TableName = ViewName;
            MySaveDataToDatabase[3].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[3].TableIsNotForUpdate = true;
            // The RIGHT JOIN returns option rows under the section named 'Return from customer
            // operations'; FillAccountsProps fails when none come back.
            MySaveDataToDatabase[4].SQL_SELECT_String = "SELECT [A].[KeyName],[A].[ValueString] FROM [OA_SystemOptions] AS [A] RIGHT JOIN [OA_SystemOptions] AS [B] ON [A].[ParentID] = [B].[OA_SystemOptionsID] WHERE [B].[SectionName]='Return from customer operations'";
            MySaveDataToDatabase[4].TableIsNotForUpdate = true;

            // Reads all five slots in one call; any failure is logged and stops the load.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            ItemsView = WorkingDataTable[1];
            ItemsDataTable = WorkingDataTable[2];

            // The handlers are attached to the freshly loaded ItemsView, so every cell edit, new
            // row and deletion after this is recalculated and numbered.
            ItemsView.TableNewRow += new System.Data.DataTableNewRowEventHandler(OnTableNewRow);
            ItemsView.ColumnChanging += new System.Data.DataColumnChangeEventHandler(OnColumnChanging);
            ItemsView.RowDeleted += new System.Data.DataRowChangeEventHandler(OnRowDelete);

            // No master row means the id does not exist or cannot be seen; the tables stay
            // assigned, but the load fails.
            if (DataTable_.Rows.Count == 0)
            {
                return false;
            }

            // A null DocumentDate keeps the server date set by ClearPublicVariables, and
            // InitDocumentDate follows it.
            if (!DBNull.Value.Equals(DataTable_.Rows[0]["DocumentDate"]))
            {
                _DocumentDate = MyDORVOTRO_Tools.GetDateTimeValue((System.DateTime)DataTable_.Rows[0]["DocumentDate"], true);
                InitDocumentDate = _DocumentDate;
            }
            // Going through the DueDate property also clears IsDueDateNULL; a null column leaves
            // the flag true from ClearPublicVariables.
            if (!DBNull.Value.Equals(DataTable_.Rows[0]["DueDate"])) 
            {
                IsDueDateNULL = false;
                DueDate = MyDORVOTRO_Tools.GetDateTimeValue((System.DateTime)DataTable_.Rows[0]["DueDate"], true);
            }
            ReceiverAddress = DataTable_.Rows[0]["ReceiverAddress"].ToString().Trim();
            Supplier = DataTable_.Rows[0]["Supplier"].ToString().Trim();
            SupplierAddress = DataTable_.Rows[0]["SupplierAddress"].ToString().Trim();
            // Amounts and the rate are parsed to 8 decimals from the stored text.
            _Rate = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Rate"].ToString().Trim(), 8);
            IsRateFixed = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["IsRateFixed"].ToString().Trim());
            _Amount = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Amount"].ToString().Trim(), 8);
            _VAT = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["VAT"].ToString().Trim(), 8);
            _Excise = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Excise"].ToString().Trim(), 8);
            OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_TransactionTypesID"].ToString().Trim());
            DocumentComment = DataTable_.Rows[0]["DocumentComment"].ToString().Trim();
            DocumentNumber = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["NumericDocumentNumber"].ToString().Trim());
            // Remembered so the DocumentDate setter can restore this number when the date returns
            // to the loaded year.
            InitDocumentNumber = DocumentNumber;
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
            // Raw ids are copied into the fields without going through the setters, so no lookups
            // run and no prime cost or rate resets happen while loading.
            _BuyerID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["BuyerID"].ToString().Trim());
            _ReceiverID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ReceiverID"].ToString().Trim());
            _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CostCentreID"].ToString().Trim());
            _OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CurrenciesID"].ToString().Trim());
            // A null currency is read as the register currency.
            if (_OA_CurrenciesID == 0)
            {
                _OA_CurrenciesID = ActiveDatabase.RegisterCurrenciesID;
                _Currency = ActiveDatabase.RegisterCurrency;
            }
            // The register currency always loads with rate 1 and unfixed, whatever is stored.
            if (_OA_CurrenciesID == ActiveDatabase.RegisterCurrenciesID)
            {
                IsRateFixed = false;
                _Rate = 1;
            }
            // Account ids come from the master row; their texts come from the view row below, and
            // FillAccountsProps does not overwrite them on this path.
            _OA_ParentAccountForBuyerID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_ParentAccountForBuyerID"].ToString().Trim());
            _OA_IncomeAccountForEqualizeID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_IncomeAccountForEqualizeID"].ToString().Trim());
            _OA_IncomeAccountForZeroVATID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_IncomeAccountForZeroVATID"].ToString());
            _OA_IncomeAccountForUntaxedID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_IncomeAccountForUntaxedID"].ToString());
            _OA_ReturnedGoodLossAccountID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_ReturnedGoodLossAccountID"].ToString().Trim());
            _OA_PayedVATAccountID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_PayedVATAccountID"].ToString().Trim());
            _OA_PayedExciseAccountID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_PayedExciseAccountID"].ToString().Trim());
            // The address ids are read across the columns: the receiver's from SupplierAddressID
            // and the owner's from ReceiverAddressID. SetProperties writes them back the same way,
            // so a load and save keeps each value in its column.
            _ReceiverAddressesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["SupplierAddressID"].ToString().Trim());
            Supplier = DataTable_.Rows[0]["Supplier"].ToString().Trim();
            SupplierAddress = DataTable_.Rows[0]["SupplierAddress"].ToString().Trim();
            _SupplierAddressesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ReceiverAddressID"].ToString().Trim());
            RS_Waybill_ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["RS_Waybill_ID"].ToString());
            RS_Waybill_Number = MyDORVOTRO_Tools.GetStringValue(DataTable_.Rows[0]["RS_Waybill_Number"].ToString());
            RS_VAT_ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["RS_VAT_ID"].ToString());
            RS_VAT_Number = MyDORVOTRO_Tools.GetStringValue(DataTable_.Rows[0]["RS_VAT_Number"].ToString());
            RS_TaxDocument_ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["RS_TaxDocument_ID"].ToString());
            RS_TaxDocument_Number = MyDORVOTRO_Tools.GetStringValue(DataTable_.Rows[0]["RS_TaxDocument_Number"].ToString());
            _OwnerVATType = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OwnerVATType"].ToString().Trim());
            _DebitorCreditorVATType = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["DebitorCreditorVATType"].ToString().Trim());
            // Fills the view row through a rewritten view when the normal view returned nothing
            // for this id.
            ForceGetProperties(GUID, OA_TransactionTypesID, WorkingDataTable[3], _ID);
            // Display names, codes and account texts come from the view row; without it they stay
            // empty as set by ClearPublicVariables.
            if (WorkingDataTable[3].Rows.Count > 0)
            {
                _DocumentalConfirm = MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable[3].Rows[0]["Documental confirm"].ToString().Trim());
                _BuyerCode = WorkingDataTable[3].Rows[0]["Buyer code"].ToString().Trim();
                _BuyerName = WorkingDataTable[3].Rows[0]["Buyer name"].ToString().Trim();
                _ReceiverCode = WorkingDataTable[3].Rows[0]["Receiver code"].ToString().Trim();
                _ReceiverName = WorkingDataTable[3].Rows[0]["Receiver name"].ToString().Trim();
                _CostCentreName = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Cost centre"].ToString().Trim());
                _Currency = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Currency"].ToString().Trim());
                _ParentAccountForBuyer = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Parent account for a buyer"].ToString().Trim());
                _IncomeAccountForEqualize = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Income account for equalize"].ToString().Trim());
                _IncomeAccountForZeroVAT = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Incomes account for zero VAT return"].ToString());
                _IncomeAccountForUntaxed = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Incomes account for untaxed return"].ToString());
                _ReturnedGoodLossAccount = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Returned good loss account"].ToString().Trim());
                _PayedVATAccount = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Payed VAT account"].ToString().Trim());
                _PayedExciseAccount = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Payed excise account"].ToString().Trim());
            }
            // True means only ReflectInformationInEntries is read; the loaded account ids and
            // texts are kept.
            if (!FillAccountsProps(WorkingDataTable[4], true))
            {
                return false;
            }
            return true;
        }

        /// <summary>Public variables are filled with data from data use forced view.</summary>
        private void ForceGetProperties(string OperationGUID, int OA_TransactionTypeID, System.Data.DataTable ViewItemsDatatable, int TransactionsID)
        {
            // Runs only when the view row is missing for an existing id, which is the case when
            // the stored transaction type does not match this operation's type filter in the view.
            if (ViewItemsDatatable.Rows.Count == 0 && TransactionsID != 0)
            {
                string ForceViewDeclaration = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                string ForceGUID = MyDORVOTRO_Tools.GetValue("[GUID]", "[OA_TransactionTypes]", " [OA_TransactionTypesID] =" + OA_TransactionTypeID, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                // A type with no GUID cannot be substituted, so rows with a null type are added to
                // the view's condition instead.
                if (ForceGUID.Trim() == "")
                {
                    ForceViewDeclaration += " OR [OA_Transactions].[OA_TransactionTypesID] IS NULL";
                }
                else
                {
                    // Otherwise this operation's GUID in the view text is replaced by the stored
                    // type's GUID, so the view matches that record.
                    ForceViewDeclaration = ForceViewDeclaration.Replace(OperationGUID, ForceGUID);
                }
                // The rewritten view runs as a derived table under the view's own name, limited to
                // the one transaction id.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT * FROM (" + ForceViewDeclaration + ") AS " + ViewName + " WHERE " + ViewName + ".OA_TransactionsID=" + TransactionsID, ViewItemsDatatable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        /// <summary>Public variables filled with empty data.</summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            // New documents start empty with a fresh number, default cost centre, register
            // currency and configured accounts.
            return PrepareNewProperties(true);
        }

        /// <summary>Public variables are filled with data from database. DORVOTRO_Tools.SaveDataToDatabase Return value.</summary>
        public bool Duplicate(DataBase pActiveDataBase, int pID)
        {
            ActiveDatabase = pActiveDataBase;
            _ID = pID;
            // Loads the source without its transaction; on failure nothing is reset.
            if (!GetProperties(ActionTypeENUM.ActionType_Update, false))
            {
                return false;
            }

            // A new, empty accounting transaction replaces the source's; entries are rebuilt from
            // the lines when the copy is processed.
            BOTransaction.AddNew(ActiveDatabase, false);
            // The copy is dated on the server's current day with the time part dropped, and takes
            // the next number of that year.
            _DocumentDate = MyTools.GetServerDateTime(ActiveDatabase).Date;
            DocumentNumber = GetNewNumericDocumentNumber(_DocumentDate);
            // A copy is never documentally confirmed and keeps no external document links.
            _DocumentalConfirm = false;
            RS_Waybill_ID = 0;
            RS_Waybill_Number = "";
            RS_VAT_ID = 0;
            RS_VAT_Number = "";
            RS_TaxDocument_ID = 0;
            RS_TaxDocument_Number = "";
            // With id 0 and Addnew mode, Update stores the copy as a new record; the loaded lines
            // and master row are kept as the copy's content.
            _ID = 0;
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            return true;
        }

        /// <summary>Assigns initial values for the public variables.</summary>
        private void ClearPublicVariables()
        {
            //Owner object inicialization and geting owner information from the database.		   
            MyOwner.Get(ActiveDatabase);
            // Assigning initial values of public variables.
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                // Only a new document loses its id here; in update or delete mode the id to load
                // is kept.
                _ID = 0;
            }
            // Assigning initial values of public variables.
            _DocumentDate = MyTools.GetServerDateTime(ActiveDatabase);
            // New documents start at the server's current date and time, which also becomes the
            // initial date for numbering.
            InitDocumentDate = _DocumentDate;
            // The owner is the default supplier; PrepareNewProperties may replace these with the
            // values from ViewOA_ParametersBrief.
            Supplier = MyOwner.Name;
            SupplierAddress = MyOwner.Address;
            _SupplierAddressesID = 0;
            _BuyerID = 0;
            _BuyerCode = "";
            _BuyerName = "";
            _ReceiverID = 0;
            _ReceiverCode = "";
            _ReceiverName = "";
            ReceiverAddress = "";
            _ReceiverAddressesID = 0;
            _OA_CostCentreID = 0;
            _CostCentreName = "";
            _OA_CurrenciesID = 0;
            _Currency = "";
            _OA_ParentAccountForBuyerID = 0;
            _ParentAccountForBuyer = "";
            _OA_IncomeAccountForEqualizeID = 0;
            _IncomeAccountForEqualize = "";
            _OA_IncomeAccountForZeroVATID = 0;
            _IncomeAccountForZeroVAT = "";
            _OA_IncomeAccountForUntaxedID = 0;
            _IncomeAccountForUntaxed = "";
            _OA_ReturnedGoodLossAccountID = 0;
            _ReturnedGoodLossAccount = "";
            _OA_PayedVATAccountID = 0;
            _PayedVATAccount = "";
            _OA_PayedExciseAccountID = 0;
            _PayedExciseAccount = "";
            IsRateFixed = false;
            _Rate = 0;
            _Amount = 0;
            _VAT = 0;
            _Excise = 0;
            OA_TransactionTypesID = 0;
            DocumentComment = "";
            DocumentNumber = 0;
            // DueDate is assigned first and IsDueDateNULL set afterwards, because the DueDate
            // setter would otherwise leave the flag false.
            DueDate = _DocumentDate;
            IsDueDateNULL = true;
            RS_Waybill_ID = 0;
            RS_Waybill_Number = "";
            RS_VAT_ID = 0;
            RS_VAT_Number = "";
            RS_TaxDocument_ID = 0;
            RS_TaxDocument_Number = "";
            _DocumentalConfirm = false;
            // The owner's VAT type is taken from the owner record; the buyer's type waits for a
            // buyer to be chosen.
            _OwnerVATType = (int)MyOwner.VATType;
            _DebitorCreditorVATType = 0;
        }

        /// <summary>Public variables filled with empty data.</summary>
        private bool PrepareNewProperties(bool GetByID)
        {
            // A new, empty accounting transaction is prepared before anything else.
            BOTransaction.AddNew(ActiveDatabase, false);
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables();
            // The number is computed from the date ClearPublicVariables just set; this also fills
            // OA_TransactionTypesID.
            DocumentNumber = GetNewNumericDocumentNumber(_DocumentDate);

            // Assigning some parameters for the function SaveToDatabase
            MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
            // Filtering on id 0 returns the column layout of each table with no rows, ready for
            // new rows.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            MySaveDataToDatabase[1].TableName = "ViewOA_ReturnFromCustomerOperationItems";
            MySaveDataToDatabase[1].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[1].WHERE_String = "WHERE OA_ManagerialEntriesID = 0";
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            MySaveDataToDatabase[2].TableName = "OA_ManagerialEntries";
            MySaveDataToDatabase[2].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[2].WHERE_String = "WHERE OA_ManagerialEntriesID = 0";
            MySaveDataToDatabase[2].ViewForPermission = "ViewOA_ManagerialEntries";
            // Slot 3 reads the parameter summary row, not the document view, to get default cost
            // centre, register currency and owner data.
            MySaveDataToDatabase[3].TableName = "ViewOA_ParametersBrief";
            MySaveDataToDatabase[3].ID_FieldName = "OA_ParametersID";
            MySaveDataToDatabase[3].WHERE_String = "WHERE OA_ParametersID = 1";
            MySaveDataToDatabase[3].TableIsNotForUpdate = true;
            MySaveDataToDatabase[4].SQL_SELECT_String = "SELECT [A].[KeyName],[A].[ValueString] FROM [OA_SystemOptions] AS [A] RIGHT JOIN [OA_SystemOptions] AS [B] ON [A].[ParentID] = [B].[OA_SystemOptionsID] WHERE [B].[SectionName]='Return from customer operations'";
            MySaveDataToDatabase[4].TableIsNotForUpdate = true;

            // The first argument is 0 here and 1 in GetProperties.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            ItemsView = WorkingDataTable[1];
            ItemsDataTable = WorkingDataTable[2];

            ItemsView.TableNewRow += new System.Data.DataTableNewRowEventHandler(OnTableNewRow);
            ItemsView.ColumnChanging += new System.Data.DataColumnChangeEventHandler(OnColumnChanging);
            ItemsView.RowDeleted += new System.Data.DataRowChangeEventHandler(OnRowDelete);

            // Defaults are applied only when the parameter row exists; otherwise the cleared
            // values stay.
            if (WorkingDataTable[3].Rows.Count > 0)
            {
                _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[3].Rows[0]["OA_CostCentreID"].ToString());
                _CostCentreName = WorkingDataTable[3].Rows[0]["Cost centre name"].ToString();
                _OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[3].Rows[0]["RegisterCurrenciesID"].ToString());
                _Currency = WorkingDataTable[3].Rows[0]["Register currency"].ToString();
                // The default currency is the register currency, so the rate is 1.
                _Rate = 1;
                Supplier = WorkingDataTable[3].Rows[0]["Owner name"].ToString().Trim();
                SupplierAddress = WorkingDataTable[3].Rows[0]["Owner Address"].ToString().Trim();
            }
            // False means the account texts are read from the options and then resolved to ids.
            if (!FillAccountsProps(WorkingDataTable[4], false))
            {
                return false;
            }
            return true;
        }

        /// <summary>Fills in accounting parameters.</summary>
        private bool FillAccountsProps(System.Data.DataTable ParDT, bool OmmitAccount = false)
        {
            // No option rows means the operation is not configured, so the load fails with an
            // error naming the options query.
            if (ParDT.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51208, "", "", MySaveDataToDatabase[4].SQL_SELECT_String, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            // Each option row is matched by exact key text; keys not listed are ignored, and a
            // repeated key lets the last row win.
            foreach (System.Data.DataRow Row in ParDT.Rows)
            {
                // On the load path the accounts saved with the document are kept, and only the
                // general flag below is read.
                if (!OmmitAccount)
                {
                    if (Row["KeyName"].ToString() == "Parent account for buyer")
                    {
                        _ParentAccountForBuyer = Row["ValueString"].ToString();
                    }
                    if (Row["KeyName"].ToString() == "Income account for equalize")
                    {
                        _IncomeAccountForEqualize = Row["ValueString"].ToString();
                    }
                    if (Row["KeyName"].ToString() == "Incomes account for zero VAT return")
                    {
                        _IncomeAccountForZeroVAT = Row["ValueString"].ToString();
                    }
                    if (Row["KeyName"].ToString() == "Incomes account for untaxed return")
                    {
                        _IncomeAccountForUntaxed = Row["ValueString"].ToString();
                    }
                    if (Row["KeyName"].ToString() == "Returned good loss account")
                    {
                        _ReturnedGoodLossAccount = Row["ValueString"].ToString();
                    }
                    if (Row["KeyName"].ToString() == "Payed VAT account")
                    {
                        _PayedVATAccount = Row["ValueString"].ToString();
                    }
                    if (Row["KeyName"].ToString() == "Payed excise account")
                    {
                        _PayedExciseAccount = Row["ValueString"].ToString();
                    }
                }
                // This flag is read on both paths.
                if (Row["KeyName"].ToString() == "Always reflect information in accounting entries after performing a managerial operation")
                {
                    ReflectInformationInEntries = MyDORVOTRO_Tools.GetBooleanValue(Row["ValueString"].ToString());
                }
            }
            if (OmmitAccount)
            {
                return true;
            }

            // ===========================================================================
            // Set variables which have relations with the Account object.
            System.Data.DataTable dt = new System.Data.DataTable();
            // One query resolves all seven account texts. Texts are trimmed and quote-doubled; an
            // empty text simply matches no account.
            if (!MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_AccountsID],[Account] FROM [OA_Accounts] WHERE [Account] IN (N'" + _ParentAccountForBuyer.Trim().Replace("'", "''") +
                                                        "',N'" + _IncomeAccountForEqualize.Trim().Replace("'", "''") +
                                                        "',N'" + _IncomeAccountForZeroVAT.Trim().Replace("'", "''") +
                                                        "',N'" + _IncomeAccountForUntaxed.Trim().Replace("'", "''") +
                                                        "',N'" + _ReturnedGoodLossAccount.Trim().Replace("'", "''") +
                                                        "',N'" + _PayedVATAccount.Trim().Replace("'", "''") +
                                                        "',N'" + _PayedExciseAccount.Trim().Replace("'", "''") + "')", dt, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            // Each returned account is compared with every text, so one account named in several
            // options fills several ids. Texts without a match keep their id at 0, which
            // CheckInputsForTransaction rejects.
            foreach (System.Data.DataRow Row in dt.Rows)
            {
                if (Row["Account"].ToString() == _ParentAccountForBuyer)
                {
                    _OA_ParentAccountForBuyerID = MyDORVOTRO_Tools.GetIntValue(Row["OA_AccountsID"].ToString());
                }
                if (Row["Account"].ToString() == _IncomeAccountForEqualize)
                {
                    _OA_IncomeAccountForEqualizeID = MyDORVOTRO_Tools.GetIntValue(Row["OA_AccountsID"].ToString());
                }
                if (Row["Account"].ToString() == _IncomeAccountForZeroVAT)
                {
                    _OA_IncomeAccountForZeroVATID = MyDORVOTRO_Tools.GetIntValue(Row["OA_AccountsID"].ToString());
                }
                if (Row["Account"].ToString() == _IncomeAccountForUntaxed)
                {
                    _OA_IncomeAccountForUntaxedID = MyDORVOTRO_Tools.GetIntValue(Row["OA_AccountsID"].ToString());
                }
                if (Row["Account"].ToString() == _ReturnedGoodLossAccount)
                {
                    _OA_ReturnedGoodLossAccountID = MyDORVOTRO_Tools.GetIntValue(Row["OA_AccountsID"].ToString());
                }
                if (Row["Account"].ToString() == _PayedVATAccount)
                {
                    _OA_PayedVATAccountID = MyDORVOTRO_Tools.GetIntValue(Row["OA_AccountsID"].ToString());
                }
                if (Row["Account"].ToString() == _PayedExciseAccount)
                {
                    _OA_PayedExciseAccountID = MyDORVOTRO_Tools.GetIntValue(Row["OA_AccountsID"].ToString());
                }
            }
            return true;
        }

        /// <summary>Returns new numeric document number for DocumentDate.</summary>
        public int GetNewNumericDocumentNumber(System.DateTime DocumentDate)
        {
            // Numbering is per calendar year of the given date, not of the stored _DocumentDate.
            int TheYear = DocumentDate.Year;
            // Without the transaction type the number is 0.
            if (!GetTransactionTypeForReturnFromCustomerOperation())
            {
                return 0;
            }
            // The year range is written as 'Y-1-1' up to 'Y+1-1-1' (exclusive), so every date and
            // time in year Y is counted.
            string SQL = "SELECT MAX(NumericDocumentNumber) FROM [OA_Transactions] " +
            "WHERE [OA_TransactionTypesID]=" + OA_TransactionTypesID.ToString() +
            " AND [DocumentDate]>='" + TheYear.ToString() + "-1-1'" +
            " AND [DocumentDate]<'" + (TheYear + 1).ToString() + "-1-1'";
            // The result is the year's maximum plus one. Example: if this type's highest number in
            // that year is 41, the new number is 42. Two users taking a number at once can get the
            // same value; AlreadyExistsNumericDocumentNumber is available to check.
            return MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(SQL, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString()) + 1;
        }

        /// <summary>Excepts ExcudeOA_TransactionID. Returns true if changed ReturnFromCustomer.DocumentNumber already exists.</summary>
        public bool AlreadyExistsNumericDocumentNumber(int ExcludeOA_TransactionsID, System.DateTime DocumentDate, int NumericDocumentNumber)
        {
            // Uses the same year range and type filter as GetNewNumericDocumentNumber.
            int TheYear = DocumentDate.Year;
            if (!GetTransactionTypeForReturnFromCustomerOperation())
            {
                // When the transaction type is missing, the number is reported as free.
                return false;
            }
            // A nonzero exclude id leaves the document being edited out of the count, so its own
            // number does not count as a clash.
            string SQL = "SELECT COUNT(*) AS CNT FROM [OA_Transactions] " +
            "WHERE [NumericDocumentNumber]=" + NumericDocumentNumber.ToString() +
            " AND [OA_TransactionTypesID]=" + OA_TransactionTypesID.ToString() +
            " AND [DocumentDate]>='" + TheYear.ToString() + "-1-1'" +
            " AND [DocumentDate]<'" + (TheYear + 1).ToString() + "-1-1'" +
            (ExcludeOA_TransactionsID != 0 ? "  AND [OA_TransactionsID]<>" + ExcludeOA_TransactionsID.ToString() : "");
            // Any count above 0 means another document of this type already has that number in
            // that year.
            int count = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(SQL, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            if (count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>Takes all public variables values and assign to datatable.</summary>
        private bool SetProperties()
        {
            // A missing master row means no document was loaded or prepared, so there is nothing
            // to write into.
            if (DataTable_.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51146, "", RecordVisualizer(), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            // The type id is refreshed so the row always carries this operation's type.
            if (!GetTransactionTypeForReturnFromCustomerOperation())
            {
                return false;
            }
            DataTable_.Rows[0]["IsStartBalance"] = 0;
            DataTable_.Rows[0]["DocumentDate"] = _DocumentDate;
            // The document date is also the transaction date of the master row.
            DataTable_.Rows[0]["TransactionDate"] = _DocumentDate;
            // The accounting transaction is redated only while it has no entries; otherwise its
            // own date, set when the entries were built, stays.
            if (BOTransaction.EntriesListView.Rows.Count == 0)
            {
                BOTransaction.TransactionDate = _DocumentDate;
            }
            // Ids of 0 are written as DBNull, so foreign keys are left empty instead of pointing
            // at row 0.
            if (_BuyerID == 0)
            {
                DataTable_.Rows[0]["BuyerID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["BuyerID"] = _BuyerID;
            }
            if (_ReceiverID == 0)
            {
                DataTable_.Rows[0]["ReceiverID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["ReceiverID"] = _ReceiverID;
            }
            DataTable_.Rows[0]["ReceiverAddress"] = ReceiverAddress;
            DataTable_.Rows[0]["Supplier"] = Supplier;
            DataTable_.Rows[0]["SupplierAddress"] = SupplierAddress;
            DataTable_.Rows[0]["DocumentComment"] = DocumentComment;
            DataTable_.Rows[0]["NumericDocumentNumber"] = DocumentNumber;
            // Written across the columns, mirroring GetProperties: the receiver address id goes to
            // SupplierAddressID and the owner address id to ReceiverAddressID.
            if (_ReceiverAddressesID == 0)
            {
                DataTable_.Rows[0]["SupplierAddressID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["SupplierAddressID"] = _ReceiverAddressesID;
            }
            if (_SupplierAddressesID == 0)
            {
                DataTable_.Rows[0]["ReceiverAddressID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["ReceiverAddressID"] = _SupplierAddressesID;
            }
            if (_OA_CostCentreID == 0)
            {
                DataTable_.Rows[0]["OA_CostCentreID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_CostCentreID"] = _OA_CostCentreID;
            }
            if (_OA_CurrenciesID == 0)
            {
                DataTable_.Rows[0]["OA_CurrenciesID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_CurrenciesID"] = _OA_CurrenciesID;
            }
            // The register currency is saved with rate 1 and unfixed, whatever the fields held.
            if (_OA_CurrenciesID == ActiveDatabase.RegisterCurrenciesID)
            {
                IsRateFixed = false;
                _Rate = 1;
            }
            DataTable_.Rows[0]["Rate"] = _Rate;
            DataTable_.Rows[0]["IsRateFixed"] = IsRateFixed;
            // The totals written here are those Update recomputed just before calling this method.
            DataTable_.Rows[0]["Amount"] = _Amount;
            DataTable_.Rows[0]["VAT"] = _VAT;
            DataTable_.Rows[0]["Excise"] = _Excise;
            DataTable_.Rows[0]["OA_TransactionTypesID"] = OA_TransactionTypesID;
            // The account ids are read through their properties, whose getters return the stored
            // fields.
            if (OA_ParentAccountForBuyerID == 0)
            {
                DataTable_.Rows[0]["OA_ParentAccountForBuyerID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_ParentAccountForBuyerID"] = OA_ParentAccountForBuyerID;
            }
            if (OA_IncomeAccountForEqualizeID == 0)
            {
                DataTable_.Rows[0]["OA_IncomeAccountForEqualizeID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_IncomeAccountForEqualizeID"] = OA_IncomeAccountForEqualizeID;
            }
            if (_OA_IncomeAccountForZeroVATID == 0)
            {
                DataTable_.Rows[0]["OA_IncomeAccountForZeroVATID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_IncomeAccountForZeroVATID"] = _OA_IncomeAccountForZeroVATID;
            }
            if (_OA_IncomeAccountForUntaxedID == 0)
            {
                DataTable_.Rows[0]["OA_IncomeAccountForUntaxedID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_IncomeAccountForUntaxedID"] = _OA_IncomeAccountForUntaxedID;
            }
            if (OA_ReturnedGoodLossAccountID == 0)
            {
                DataTable_.Rows[0]["OA_ReturnedGoodLossAccountID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_ReturnedGoodLossAccountID"] = OA_ReturnedGoodLossAccountID;
            }
            if (OA_PayedVATAccountID == 0)
            {
                DataTable_.Rows[0]["OA_PayedVATAccountID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_PayedVATAccountID"] = OA_PayedVATAccountID;
            }
            if (OA_PayedExciseAccountID == 0)
            {
                DataTable_.Rows[0]["OA_PayedExciseAccountID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_PayedExciseAccountID"] = OA_PayedExciseAccountID;
            }
            if (RS_Waybill_ID == 0)
            {
                DataTable_.Rows[0]["RS_Waybill_ID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["RS_Waybill_ID"] = RS_Waybill_ID;
            }
            // Empty numbers are stored as DBNull, just as zero ids are.
            if (RS_Waybill_Number == "")
            {
                DataTable_.Rows[0]["RS_Waybill_Number"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["RS_Waybill_Number"] = RS_Waybill_Number;
            }
            if (RS_VAT_ID == 0)
            {
                DataTable_.Rows[0]["RS_VAT_ID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["RS_VAT_ID"] = RS_VAT_ID;
            }
            if (RS_VAT_Number == "")
            {
                DataTable_.Rows[0]["RS_VAT_Number"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["RS_VAT_Number"] = RS_VAT_Number;
            }
            if (RS_TaxDocument_ID == 0)
            {
                DataTable_.Rows[0]["RS_TaxDocument_ID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["RS_TaxDocument_ID"] = RS_TaxDocument_ID;
            }
            if (RS_TaxDocument_Number == "")
            {
                DataTable_.Rows[0]["RS_TaxDocument_Number"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["RS_TaxDocument_Number"] = RS_TaxDocument_Number;
            }
            DataTable_.Rows[0]["DebitorCreditorVATType"] = _DebitorCreditorVATType;
            DataTable_.Rows[0]["OwnerVATType"] = _OwnerVATType;
            // Without a due date the column is null; CheckProperties compares dates only when one
            // is set.
            if (IsDueDateNULL)
            {
                DataTable_.Rows[0]["DueDate"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["DueDate"] = DueDate;
            }
            return true;
        }

        /// <summary>This subrutine takes all public variables and save them to database. DORVOTRO_Tools.SaveDataToDatabase Return value.</summary>
        public bool Update()
        {
            // Totals are recomputed from the lines so the master row saves current sums.
            CalculateAmountAndExpenceSums(ref _Amount, ref  _VAT, ref _Excise);
            // Fields are copied into the master row before the permission check, which receives
            // that row.
            if (!SetProperties())
            {
                return false;
            }

            // The permission check sees the row as it is about to be saved, in the current mode.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }

            // Business rules (evaluation limit, due date not before document date) run before any
            // transaction opens.
            if (!CheckProperties(UpdateAction))
            {
                return false;
            }

            // Everything from here to commit runs in one database transaction; each failure below
            // rolls it back.
            MyDORVOTRO_Tools.DB_BeginTransaction
            (
            ref IsExternalDBTransaction,
            ActiveDatabase.isDBCompactEdition,
            ActiveDatabase.DBCeConnection,
            ActiveDatabase.DBConnection,
            ref ActiveDatabase.oCeTrans,
            ref ActiveDatabase.oTrans,
            ActiveDatabase.CommandTimeout
            );

            // Save data from Transaction to the database.
            BOTransaction.ActionSource = GetType().Name;
            // The accounting transaction is saved first, because its id becomes the document id.
            if (!BOTransaction.Update(true, false))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction
                (
                IsExternalDBTransaction,
                ActiveDatabase.isDBCompactEdition,
                ref ActiveDatabase.oCeTrans,
                ref ActiveDatabase.oTrans
                );
                return false;
            }
            // The master row takes the transaction's id, so both records share one key.
            _ID = BOTransaction.ID;
            WorkingDataTable[0].Rows[0][IDFieldName] = _ID;
            // Every line x is linked to the entry that CreateTransactionEntries tagged with
            // ManagerialSequenceNumber x. Summary entries carry -1 and so match no line. Example:
            // the second line (x = 1) takes OA_EntriesID from the entry tagged 1.
            if (BOTransaction.EntriesListView.Columns.Contains("ManagerialSequenceNumber") && ItemsView.Rows.Count > 0)
            {
                // Specify relation to a table OA_Entries.
                for (int x = 0; x < ItemsView.Rows.Count; x++)
                {
                    // The lookup relies on CreateTransactionEntries having numbered the line
                    // entries in ItemsView order; reordering or deleting lines after building
                    // entries breaks the match.
                    System.Data.DataRow[] currentr = BOTransaction.EntriesListView.Select("[ManagerialSequenceNumber] = '" + x.ToString() + "'");
                    if (currentr.Length > 0)
                    {
                        ItemsView.Rows[x]["OA_EntriesID"] = currentr[0]["OA_EntriesID"];
                    }
                }
            }
            // Copies the lines into the saved entries table, matching by OA_ManagerialEntriesID.
            Fill_ItemsDataTable("OA_ManagerialEntriesID");

            // Specify rules
            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);

            // Save data to the database.
            bool OK = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase
            (
            1,
            ref _ID,
            -1,
            "",
            MySaveDataToDatabase,
            WorkingDataTable,
            ActiveDatabase.DBCeConnection,
            ActiveDatabase.oCeTrans,
            ActiveDatabase.DBConnection,
            ActiveDatabase.oTrans,
            ActiveDatabase.CommandTimeout,
            ActiveDatabase.MakeActionLog,
            ActiveDatabase.OA_UsersID,
            GetType().Name
            );
            // On a save failure the transaction, including the accounting transaction saved above,
            // is rolled back and the error logged with the document's id and number.
            if (!OK)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction
                (
                IsExternalDBTransaction,
                ActiveDatabase.isDBCompactEdition,
                ref ActiveDatabase.oCeTrans,
                ref ActiveDatabase.oTrans
                );
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Accounting", 0);
                return false;
            }

            // Commit only after both the accounting transaction and the document tables were
            // saved.
            MyDORVOTRO_Tools.DB_CommitTransaction
            (
            IsExternalDBTransaction,
            ActiveDatabase.isDBCompactEdition,
            ref ActiveDatabase.oCeTrans,
            ref ActiveDatabase.oTrans
            );
            return true;
        }

        /// <summary>Delete record from the database.</summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            // The record is loaded first in delete mode, so the permission check and the save call
            // see its real rows.
            if (!GetProperties(ActionTypeENUM.ActionType_Delete))
            {
                return false;
            }
            // Returns RealDelete's result, or false if loading failed.
            return RealDelete();
        }

        /// <summary>Delete record from the database.</summary>
        private bool RealDelete()
        {
            // Set again, since RealDelete runs on whatever state is loaded.
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            // Delete permission is checked against the loaded master row before any transaction
            // opens.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }

            // Both deletions below run in one database transaction.
            MyDORVOTRO_Tools.DB_BeginTransaction
            (
            ref IsExternalDBTransaction,
            ActiveDatabase.isDBCompactEdition,
            ActiveDatabase.DBCeConnection,
            ActiveDatabase.DBConnection,
            ref ActiveDatabase.oCeTrans,
            ref ActiveDatabase.oTrans,
            ActiveDatabase.CommandTimeout
            );

            // Permissions for delete are applied to every slot, including the read-only ones.
            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);
            // Slot 0, the master row, is only permission-checked in this call; the document's own
            // record is removed by BOTransaction.Delete, which uses the same id.
            MySaveDataToDatabase[0].OnlyCheckPermissions = true;

            // The lines and other slots are handled in delete mode first.
            bool OK = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase
            (
            (int)UpdateAction,
            ref _ID,
            -1,
            "Code",
            MySaveDataToDatabase,
            WorkingDataTable,
            ActiveDatabase.DBCeConnection,
            ActiveDatabase.oCeTrans,
            ActiveDatabase.DBConnection,
            ActiveDatabase.oTrans,
            ActiveDatabase.CommandTimeout,
            ActiveDatabase.MakeActionLog,
            ActiveDatabase.OA_UsersID,
            GetType().Name
            );

            // A failure undoes everything and logs the error with the document's id and number.
            if (!OK)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction
                (
                IsExternalDBTransaction,
                ActiveDatabase.isDBCompactEdition,
                ref ActiveDatabase.oCeTrans,
                ref ActiveDatabase.oTrans
                );
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                return false;
            }

            // Delete data of transaction from the database.
            BOTransaction.ActionSource = GetType().Name;
            // The accounting transaction with the document's id is deleted last, inside the same
            // transaction.
            if (!BOTransaction.Delete(_ID, ActiveDatabase))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction
                (
                IsExternalDBTransaction,
                ActiveDatabase.isDBCompactEdition,
                ref ActiveDatabase.oCeTrans,
                ref ActiveDatabase.oTrans
                );
                return false;
            }

            // Committed only when both steps succeeded.
            MyDORVOTRO_Tools.DB_CommitTransaction
            (
            IsExternalDBTransaction,
            ActiveDatabase.isDBCompactEdition,
            ref ActiveDatabase.oCeTrans,
            ref ActiveDatabase.oTrans
            );
            return true;
        }

        /// <summary>Returns document items.</summary>
        public System.Data.DataTable GetDataTableItems()
        {
            // Returns the live table with the change handlers attached, so edits made by the
            // caller are recalculated as usual.
            return ItemsView;
        }

        /// <summary>Returns string that contains ID and DocumentNumber.</summary>
        private string RecordVisualizer()
        {
            // Prefix for error texts. Example: id 57 and number 12 give "OA_TransactionsID=57
            // [12]" and a newline.
            return IDFieldName + "=" + _ID.ToString() + " [" + DocumentNumber + "]\n";
        }

        /// <summary>Some business rule checks, if can continue with the save.</summary>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            // Test version only for DORVOTRO123.
            if (ActiveDatabase.EvaluationCopy && UpdateAction != ActionTypeENUM.ActionType_Delete)
            {
                // The evaluation limit counts every non-opening-balance transaction of all types.
                string IntCnt = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_Transactions WHERE IsStartBalance=0", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // Adding is blocked at 200 and above, editing only above 200. Example: with
                // exactly 200 transactions a new one is refused, but saving changes to an existing
                // one still works.
                if ((UpdateAction == ActionTypeENUM.ActionType_Addnew && MyDORVOTRO_Tools.GetIntValue(IntCnt) >= 200) || (UpdateAction == ActionTypeENUM.ActionType_Update && MyDORVOTRO_Tools.GetIntValue(IntCnt) > 200))
                {
                    ActiveDatabase.ErrorAdd(51205, "", "<T>You have reached the maximum number of transactions allowed.</T> (200)", "", ErrorTypeENUM.ErrorType_Permission, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }

            // Due date must not be earlier than the document date.
            if (!IsDueDateNULL)
            {
                // Only the date parts are compared, so a due date earlier the same day passes.
                var tempVar = DueDate;
                if (tempVar.Date < DocumentDate.Date)
                {
                    ActiveDatabase.ErrorAdd(51234, "", "<T>Due date</T> [" + DueDate.ToString("dd.MM.yyyy") + "] < <T>Document date</T> [" + DocumentDate.ToString("dd.MM.yyyy"), "", ErrorTypeENUM.ErrorType_Permission, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }
            return true;
        }

        /// <summary>Activates an event of change of the amount of the document.</summary>
        private void RiseTotalsEvent()
        {
            // Nothing is computed when no listener is attached.
            if (TotalsChangedEvent != null)
            {
                // Pending changes of all lines are accepted before totals are computed, so deleted
                // rows drop out and row states are reset.
                ItemsView.AcceptChanges();
                CalculateAmountAndExpenceSums(ref _Amount, ref _VAT, ref _Excise);
                TotalsChangedEvent(_Amount, _VAT, _Excise);
            }
        }

        /// <summary>Handles the event of change of the number totalses at the document.</summary>
        public delegate void TotalsChange(double _Amount, double _VAT, double _Excise);

        /// <summary>Calculates sum of Amount, sum of VAT, sum of Excise.</summary>
        public void CalculateAmountAndExpenceSums(ref double Amount, ref double _VAT, ref double _Excise)
        {
            // The three results are reset and summed from the lines; ref parameters let callers
            // pass either the cached fields or their own locals.
            Amount = 0;
            _VAT = 0;
            _Excise = 0;
            foreach (System.Data.DataRow dr in ItemsView.Rows)
            {
                // Lines marked deleted but not yet accepted are skipped, since their values can no
                // longer be read.
                if (dr.RowState != System.Data.DataRowState.Deleted)
                {
                    Amount += MyDORVOTRO_Tools.GetDoubleValue(dr["Amount"].ToString().Trim(), 8);
                    _VAT += MyDORVOTRO_Tools.GetDoubleValue(dr["VAT"].ToString().Trim(), 8);
                    _Excise += MyDORVOTRO_Tools.GetDoubleValue(dr["Excise"].ToString().Trim(), 8);
                }
            }
        }

        /// <summary>Sourse column changes. Sends event about totals.</summary>
        private void OnRowDelete(System.Object sender, System.Data.DataRowChangeEventArgs args)
        {
            // Totals are reported before renumbering; RiseTotalsEvent accepts changes only when a
            // listener is attached, hence the extra AcceptChanges below.
            RiseTotalsEvent();
            // Accepting removes the deleted row from Rows, so the loop numbers only the remaining
            // lines.
            ItemsView.AcceptChanges();
            // Rewrite SequenceNumber
            for (int x = 0; x < ItemsView.Rows.Count; x++)
            {
                int count = x + 1;
                ItemsView.Rows[x]["SequenceNumber"] = count;
            }
            // The renumbering is accepted so it does not count as a user change.
            ItemsView.AcceptChanges();
        }

        /// <summary>Event occures when creating new records.</summary>
        private void OnTableNewRow(System.Object sender, System.Data.DataTableNewRowEventArgs args)
        {
            // The flag stops the SequenceNumber write below from going through the column
            // handlers.
            ResetingFlag = true;
            // The new row is not yet in Rows, so it gets count + 1. Example: with 3 lines the new
            // one is numbered 4.
            int count = ItemsView.Rows.Count + 1;
            args.Row["SequenceNumber"] = count;
            ResetingFlag = false;
        }

        /// <summary>Invoice expenses column changes.</summary>
        private void OnInvoiceExpensesColumnChanging(System.Object sender, System.Data.DataColumnChangeEventArgs args)
        {
            // Writes made by this class's own handlers are ignored.
            if (ResetingFlag)
            {
                return;
            }

            try
            {
                switch (args.Column.ColumnName)
                {
                    case "OA_ItemsID":
                        // An unknown item makes the proposed value equal the row's current value,
                        // which SetInvoiceExpensesOA_ItemsID has just reset to 0.
                        if (!SetInvoiceExpensesOA_ItemsID(args.ProposedValue.ToString(), args.Row))
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        break;
                }
            }
            catch { }
            // The guard is always released here, including after a swallowed exception.
            ResetingFlag = false;
        }

        /// <summary>VAT.</summary>
        private const int VATRate = 18;

        /// <summary>Rate of VAT.</summary>
        private int GenerateVATRate(int OwnerVATType, int ItemVATType, int DebitorCreditorVATType)
        {
            // Only when owner, item and buyer VAT types are all 0 does a line get the standard
            // rate of 18; any other combination gives 0.
            if (OwnerVATType != 0 || ItemVATType != 0 || DebitorCreditorVATType != 0)
            {
                return 0;
            }
            else
            {
                return VATRate;
            }
        }

        /// <summary>Sourse column changes. Recalculates the document totals.</summary>
        private void OnColumnChanging(System.Object sender, System.Data.DataColumnChangeEventArgs args)
        {
            // Conversion factors filled by SetUnit and SetOA_StockUnitsID; they are not used
            // further in this handler.
            double PrevRate = 1;
            double NewRate = 1;
            // Cell writes made by the handler itself and its helpers arrive here with the flag set
            // and are ignored.
            if (ResetingFlag)
            {
                return;
            }

            // Any exception in the recalculation is swallowed, and the user's value is then stored
            // as proposed.
            try
            {
                switch (args.Column.ColumnName)
                {
                    case "OA_ItemsID":
                        // Picking an item fills code, name, units, account, VAT type and excise
                        // rate from the item record. On failure the proposed id becomes the 0 that
                        // SetOA_ItemsID wrote.
                        if (!SetOA_ItemsID(args.ProposedValue.ToString(), args.Row))
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        // The flag is set again because SetOA_ItemsID may leave it in either
                        // state, and the writes below must not re-enter.
                        ResetingFlag = true;
                        // Amount and excise are recomputed only for a nonzero quantity, from the
                        // price and the excise rate the item just provided.
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                        {
                            args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString(), 8), 2);
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8), 2);
                        }
                        // Prime cost is zeroed so that a line without balance data does not keep
                        // the previous item's cost.
                        args.Row["Unit prime cost"] = 0;
                        args.Row["Prime cost"] = 0;
                        // Reads the unit prime cost of the new item from balances and sets Prime
                        // cost for this line.
                        GetPrimeCost(args.ProposedValue.ToString(), args.Row);
                        args.Row["VAT"] = 0;
                        // The rate is recomputed from the owner, item and buyer VAT types.
                        args.Row["VATRate"] = GenerateVATRate(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType);
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                        {
                            // VAT is extracted from a VAT-inclusive amount: Amount / (1 + 100 /
                            // rate). Example: amount 118 at rate 18 gives 118 / 6.5556 = 18.00.
                            args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8) / (1 + (double)100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                        }
                        // Listeners get the new document totals after the line is complete.
                        RiseTotalsEvent();
                        break;
                    case "Code":
                        // Setting a code accepts a barcode (with a weight) or an item code and
                        // resolves it to the item.
                        if (!SetItem(args.ProposedValue.ToString(), args.Row))
                        {
                            // A false result makes the proposed code equal the row's current Code.
                            // After a barcode hit, that is the item's real code, so the barcode
                            // text is replaced by it.
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }

                        ResetingFlag = true;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                        {
                            args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString(), 8), 2);
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8), 2);
                        }
                        args.Row["Unit prime cost"] = 0;
                        args.Row["Prime cost"] = 0;
                        // Prime cost is looked up by the OA_ItemsID that SetItem just stored, not
                        // by the code text.
                        GetPrimeCost(MyDORVOTRO_Tools.GetIntValue(args.Row["OA_ItemsID"].ToString()).ToString(), args.Row);
                        args.Row["VAT"] = 0;
                        args.Row["VATRate"] = GenerateVATRate(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType);
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                        {
                            args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8) / (1 + (double)100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                        }
                        RiseTotalsEvent();
                        break;
                    case "Unit":
                        // A unit name is resolved to its id. On failure the proposed name is
                        // replaced by the row's current Unit, which for items with a double
                        // register unit is the sale unit written by RealSetStockUnit.
                        if (!SetUnit(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        ResetingFlag = true;
                        RiseTotalsEvent();
                        break;
                    case "OA_StockUnitsID":
                        // The id path of a unit change. A failure restores the proposed id to the
                        // row's current value.
                        if (!SetOA_StockUnitsID(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        ResetingFlag = true;
                        RiseTotalsEvent();
                        break;
                    case "Quantity":
                        // The quantity is parsed before use, so text input is stored as a number.
                        ResetingFlag = true;
                        args.Row["Quantity"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        // Amount and excise follow the quantity only when it is nonzero; a
                        // quantity of 0 keeps the old amount and excise.
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                        {
                            args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString(), 8), 2);
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8), 2);
                        }
                        // VAT is recomputed from the new amount at the line's current rate.
                        args.Row["VAT"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                        {
                            args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8) / (1 + (double)100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                        }
                        // Prime cost follows quantity times unit prime cost; 0 quantity gives 0.
                        args.Row["Prime cost"] =
                            MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) *
                            MyDORVOTRO_Tools.GetDoubleValue(args.Row["Unit prime cost"].ToString(), 8);
                        RiseTotalsEvent();
                        break;
                    case "Price":
                        ResetingFlag = true;
                        // Price is parsed to 8 decimals; the amount is rounded to 2.
                        args.Row["Price"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                        {
                            // Example: quantity 3 at price 10.005 gives amount 30.02 (30.015
                            // rounded to 2 places by Math.Round's default banker's rounding).
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8), 2);
                        }
                        args.Row["VAT"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                        {
                            args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8) / (1 + (double)100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                        }
                        RiseTotalsEvent();
                        break;
                    case "Unit prime cost":
                        ResetingFlag = true;
                        // The total prime cost follows only for a nonzero quantity; with 0
                        // quantity it keeps its previous value.
                        args.Row["Unit prime cost"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                        {
                            args.Row["Prime cost"] =
                            MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) *
                            MyDORVOTRO_Tools.GetDoubleValue(args.Row["Unit prime cost"].ToString(), 8);
                        }
                        RiseTotalsEvent();
                        break;
                    case "Amount":
                        ResetingFlag = true;
                        // Entering an amount derives the price back from it. Example: amount 30
                        // for quantity 4 gives price 7.5; for 0 quantity the price becomes 0.
                        args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8),2);
                        args.Row["Price"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                        {
                            args.Row["Price"] = MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8);
                        }
                        args.Row["VAT"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                        {
                            args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8) / (1 + (double)100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)),2);
                        }
                        RiseTotalsEvent();
                        break;
                    case "Prime cost":
                        ResetingFlag = true;
                        // Entering a total prime cost derives the unit prime cost. Example: 100
                        // over quantity 8 gives 12.5; with 0 quantity the unit cost is 0.
                        args.Row["Prime cost"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        args.Row["Unit prime cost"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                        {
                            args.Row["Unit prime cost"] =
                            MyDORVOTRO_Tools.GetDoubleValue(args.Row["Prime cost"].ToString(), 8) /
                            MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8);
                        }
                        RiseTotalsEvent();
                        break;
                    case "ExciseRate":
                        ResetingFlag = true;
                        // The excise amount follows quantity times the new rate, rounded to 2
                        // places.
                        args.Row["ExciseRate"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                        {
                            args.Row["Excise"] = Math.Round(
                            MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) *
                            MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString(), 8)
                            , 2);
                        }
                        RiseTotalsEvent();
                        break;
                    case "Excise":
                        ResetingFlag = true;
                        // Entering an excise amount derives the rate per unit; for 0 quantity the
                        // rate is 0.
                        args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8), 2);
                        args.Row["ExciseRate"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                        {
                            args.Row["ExciseRate"] =
                            MyDORVOTRO_Tools.GetDoubleValue(args.Row["Excise"].ToString(), 8) /
                            MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8);
                        }
                        // This case clears the guard itself and raises no totals event, so
                        // listeners are not told of the excise change until another edit triggers
                        // RiseTotalsEvent.
                        ResetingFlag = false;
                        break;
                    case "VATRate":
                        ResetingFlag = true;
                        // A changed rate recomputes VAT from the line's current amount; a rate of
                        // 0 leaves VAT 0.
                        args.Row["VATRate"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        args.Row["VAT"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                        {
                            args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8) / (1 + (double)100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                        }
                        RiseTotalsEvent();
                        break;
                    case "VAT":
                        ResetingFlag = true;
                        // A VAT amount typed directly is kept, rounded to 2 places, and is not
                        // checked against the rate.
                        args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8), 2);
                        RiseTotalsEvent();
                        break;
                    case "Register parent account":
                        ResetingFlag = true;
                        // An account typed by text is resolved to its id; an unknown text clears
                        // both the id and the text.
                        args.Row["OA_AccountsID"] = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [Account] = N'" + MyDORVOTRO_Tools.CorrectForTSQLLike(args.ProposedValue.ToString()) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                        if (MyDORVOTRO_Tools.GetIntValue(args.Row["OA_AccountsID"].ToString()) == 0)
                        {
                            args.Row["Register parent account"] = "";
                        }
                        break;
                    case "OA_AccountsID":
                        ResetingFlag = true;
                        // An id chosen directly fills the account text, empty when no account has
                        // that id.
                        args.Row["Register parent account"] = MyDORVOTRO_Tools.GetValue("SELECT [Account] FROM [OA_Accounts] WHERE [OA_AccountsID] = " + MyDORVOTRO_Tools.GetIntValue(args.ProposedValue.ToString()).ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                        break;
                    case "Item type":
                        ResetingFlag = true;
                        // Item type and RS VAT type are stored as proposed; the assignment is
                        // written inside the guard, and totals are reported.
                        args.Row["Item type"] = args.ProposedValue;
                        RiseTotalsEvent();
                        break;
                    case "RS item VAT type":
                        ResetingFlag = true;
                        args.Row["RS item VAT type"] = args.ProposedValue;
                        RiseTotalsEvent();
                        break;

                }
            }
            catch { }
            // The guard is released whatever happened in the switch.
            ResetingFlag = false;
        }

        // =========================================================
        /// <summary>Datatable.</summary>
        private System.Data.DataTable ItemDT;
        /// <summary>Records the values specified ItemDT based on Adress,DocumentDate,TransactionTypeGUID.</summary>
        public System.Data.DataTable GetDataTableByRSItemCode(string RSItemCode, DataBase pActiveDataBase)
        {
            // One table is created on first use and refilled by every later call, so callers
            // holding an earlier result see it change.
            if (ItemDT == null)
            {
                ItemDT = new System.Data.DataTable();
            }
            // The current document id is passed so the lookup can relate to this document; it is 0
            // for an unsaved one.
            MyTools.GetDataTableByRSItemCode(RSItemCode, ItemDT, pActiveDataBase, this._ID);
            return ItemDT;
        }

        /// <summary>Sets OA_ItemsID ItemsDatatable with invoice expenses.</summary>
        private bool SetInvoiceExpensesOA_ItemsID(string NewValue, System.Data.DataRow CurrentRow)
        {
            // Writes to the row must not re-enter the handlers.
            ResetingFlag = true;
            //==================================================== >
            if (NewValue == "0" || NewValue == "")
            {
                // 0 or an empty value clears the item of the line and counts as success.
                CurrentRow["OA_ItemsID"] = 0;
                CurrentRow["Code"] = "";
                CurrentRow["Item"] = "";
                return true;
            }

            System.Data.DataTable dt = new System.Data.DataTable();
            // The id text is quote-doubled and embedded as a literal.
            MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_ItemsID], [Code], [Name] FROM [OA_Items] WHERE OA_ItemsID = '" + NewValue.Replace("'", "''") + "'", dt, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (dt.Rows.Count != 0)
            {
                CurrentRow["OA_ItemsID"] = dt.Rows[0]["OA_ItemsID"];
                CurrentRow["Code"] = dt.Rows[0]["Code"];
                CurrentRow["Item"] = dt.Rows[0]["Name"];
            }
            else
            {
                // An unknown id clears the line's item and reports failure, so the caller resets
                // the proposed value to 0.
                CurrentRow["OA_ItemsID"] = 0;
                CurrentRow["Code"] = "";
                CurrentRow["Item"] = "";
                return false;
            }
            return true;
        }

        /// <summary>Sets Items.</summary>
        private bool SetItem(string NewValue, System.Data.DataRow CurrentRow)
        {
            // Writes to the row must not re-enter the handlers, except for the quantity below.
            ResetingFlag = true;
            //====================================================
            if (NewValue == "")
            {
                // An empty code leaves the line as it is.
                return true;
            }

            // Try to explode a bar code and get Item.ID with weigth
            string ret;
            double FirstWeight = 0;
            Item _MyItem = new Item();
            // First the value is tried as a barcode that may carry a weight; FirstWeight receives
            // that weight.
            ret = _MyItem.GetIDAndWeightByCode(NewValue, ref FirstWeight, ActiveDatabase);

            // On a barcode hit the guard is lowered for the quantity write, so the Quantity case
            // of OnColumnChanging recalculates amount, VAT and prime cost from the weight.
            // Returning false then makes the handler replace the barcode text with the item's
            // code.
            if (ret != "" && SetOA_ItemsID(ret, CurrentRow))
            {
                ResetingFlag = false;
                CurrentRow["Quantity"] = FirstWeight;
                ResetingFlag = true;
                return false;
            }
            // Otherwise the value is looked up as a plain item code.
            ret = MyDORVOTRO_Tools.GetValue("OA_ItemsID", "OA_Items", "Code =N'" + NewValue.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (ret == "")
            {
                // An unknown code is logged with the document and line position, and the line
                // keeps its old item.
                ActiveDatabase.ErrorAdd(51111, "", "[" + NewValue + "] <T>Record is not in table or user have no permissions to read this record.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "SetItem", "DORVOTRO_Accounting", 0);
                return false;
            }

            // A plain code hit loads the item data into the line.
            return this.SetOA_ItemsID(ret, CurrentRow);
        }

        /// <summary>Sets OA_ItemsID.</summary>
        private bool SetOA_ItemsID(string NewValue, System.Data.DataRow CurrentRow)
        {
            // Writes to the row must not re-enter the handlers.
            ResetingFlag = true;
            //====================================================
            if (NewValue == "0" || NewValue == "")
            {
                // An empty or 0 id clears every item-derived field, including the double-unit
                // fields, and counts as success.
                CurrentRow["OA_ItemsID"] = 0;
                CurrentRow["Code"] = "";
                CurrentRow["Item"] = "";
                CurrentRow["OA_StockUnitsID"] = 0;
                CurrentRow["Unit"] = "";
                CurrentRow["Item VAT type"] = 0;
                CurrentRow["ExciseRate"] = 0;
                // For double registration unit
                CurrentRow["Has a double registration unit"] = DBNull.Value;
                CurrentRow["Register unit"] = "";
                CurrentRow["OA_StockUnitsIDRegisterUnit"] = DBNull.Value;
                CurrentRow["Quantity in register unit"] = DBNull.Value;
                return true;
            }
            Item _MyItem = new Item();
            // int.Parse throws on non-numeric text; in the column handler that exception is
            // swallowed by its try.
            if (_MyItem.GetByID(int.Parse(NewValue), ActiveDatabase))
            {
                CurrentRow["OA_ItemsID"] = _MyItem.ID;
                CurrentRow["Code"] = _MyItem.Code;
                CurrentRow["Item"] = _MyItem.Name;
                CurrentRow["OA_StockUnitsID"] = _MyItem.OA_StockUnitsID;
                CurrentRow["Unit"] = _MyItem.Unit;
                CurrentRow["OA_AccountsID"] = _MyItem.OA_AccountsID;
                CurrentRow["Item type"] = _MyItem.ItemType;
                CurrentRow["Register parent account"] = _MyItem.RegisterParentAccount;
                CurrentRow["Item VAT type"] = _MyItem.VATType;

                // The item's excise rate is converted from its excise unit to its register unit
                // and then into the document currency. Example: 5 per excise unit, 10 register
                // units per excise unit, and _Rate 2.5 give 5 / 10 / 2.5 = 0.2. With _Rate 0 the
                // old excise rate stays.
                if (_Rate != 0)
                {
                    CurrentRow["ExciseRate"] = _MyItem.ExciseRate / _MyItem.StockRegisterRate(_MyItem.OA_StockUnitsID_ExciseUnit) / _Rate;
                }

                // Items with a double register unit are entered in their sale unit; the register
                // unit and its id are kept alongside for the stock quantity.
                if (_MyItem.HasDoubleRegisterUnit)
                {
                    CurrentRow["Unit"] = _MyItem.SaleUnit;
                    CurrentRow["OA_StockUnitsID"] = _MyItem.OA_StockUnitsID_SaleUnit;
                    // For double registration unit
                    CurrentRow["Has a double registration unit"] = _MyItem.HasDoubleRegisterUnit;
                    CurrentRow["Register unit"] = _MyItem.Unit;
                    CurrentRow["OA_StockUnitsIDRegisterUnit"] = _MyItem.OA_StockUnitsID;
                }
                else
                {
                    // Single-unit items clear the double-unit fields, so leftovers from a previous
                    // item do not reach the entries.
                    CurrentRow["Has a double registration unit"] = DBNull.Value;
                    CurrentRow["Register unit"] = "";
                    CurrentRow["OA_StockUnitsIDRegisterUnit"] = DBNull.Value;
                    CurrentRow["Quantity in register unit"] = DBNull.Value;
                }
            }
            else
            {
                // An item the user cannot load clears the line's item and reports failure.
                CurrentRow["OA_ItemsID"] = 0;
                CurrentRow["Code"] = "";
                CurrentRow["Item"] = "";
                return false;
            }
            return true;
        }

        /// <summary>Sets any of Items(Code, Name, Barcode) to the Detail row.</summary>
        private bool SetCode(string NewValue, System.Data.DataRow CurrentRow)
        {
            // Same code-only lookup as the fallback in SetItem, without the barcode step.
            ResetingFlag = true;
            //====================================================
            if (NewValue == "")
            {
                return true;
            }
            string ret = "";
            // Quotes in the code are doubled for the N'...' literal.
            ret = MyDORVOTRO_Tools.GetValue("OA_ItemsID", "OA_Items", "Code =N'" + NewValue.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (ret == "")
            {
                ActiveDatabase.ErrorAdd(51111, "", "[" + NewValue + "] <T>Record is not in table or user have no permissions to read this record.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "SetCode", "DORVOTRO_Accounting", 0);
                return false;
            }
            return this.SetOA_ItemsID(ret, CurrentRow);
        }

        /// <summary>Sets Unit value.</summary>
        private bool SetUnit(string NewValue, System.Data.DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            // Both factors default to 1, meaning no conversion.
            PrevRate = 1;
            NewRate = 1;
            ResetingFlag = true;
            //====================================================
            int ItemID = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString());
            // An empty unit or a line without an item is accepted without change.
            if (NewValue == "")
            {
                return true;
            }
            if (ItemID == 0)
            {
                return true;
            }
            string ret = "";
            // The unit name is resolved to its id; an unknown name is logged and refused.
            ret = MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits", "Unit =N'" + NewValue.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (ret == "")
            {
                ActiveDatabase.ErrorAdd(51159, "", "[" + NewValue + "] <T>Record is not in table or user have no permissions to read this record.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                return false;
            }

            // Remember current unit
            int OldOA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_StockUnitsID"].ToString());
            // The new id is stored before RealSetStockUnit, which reads it from the row to find
            // the previous conversion factor.
            CurrentRow["OA_StockUnitsID"] = ret;
            if (RealSetStockUnit(ItemID, ret, CurrentRow, ref PrevRate, ref NewRate))
            {
                return true;
            }
            else
            {
                // Restore old unit
                CurrentRow["OA_StockUnitsID"] = OldOA_StockUnitsID;
                // On refusal the previous unit id is put back, so the row stays consistent with
                // its Unit text.
                return false;
            }
        }

        /// <summary>Sets StockID.</summary>
        private bool SetOA_StockUnitsID(string NewValue, System.Data.DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            PrevRate = 1;
            NewRate = 1;
            ResetingFlag = true;
            //====================================================
            int ItemID = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString());
            // A line without an item or an empty id is accepted without change.
            if (ItemID == 0)
            {
                return true;
            }
            if (NewValue == "")
            {
                return true;
            }

            string ret = "";
            // The unit text is filled from the id before the item's rules are applied.
            ret = MyDORVOTRO_Tools.GetValue("Unit", "OA_StockUnits", "OA_StockUnitsID =" + MyDORVOTRO_Tools.GetIntValue(NewValue).ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            CurrentRow["Unit"] = ret;

            // RealSetStockUnit may refuse the unit and restore the item's sale unit.
            return RealSetStockUnit(ItemID, NewValue, CurrentRow, ref PrevRate, ref NewRate);
        }

        /// <summary>Actual set OA_StockID.</summary>
        private bool RealSetStockUnit(int OA_ItemsID, string NewValue, System.Data.DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            // The item is reloaded to know its base unit, its alternative units and its excise
            // data.
            Item Item_ = new Item();
            // Depending on ItemID, we define the available units.
            if (!Item_.GetByID(OA_ItemsID, ActiveDatabase))
            {
                return false;
            }
            // Items with a double register unit always stay in their sale unit; any other choice
            // is overwritten and refused.
            if (Item_.HasDoubleRegisterUnit)
            {
                CurrentRow["Unit"] = Item_.SaleUnit;
                CurrentRow["OA_StockUnitsID"] = Item_.OA_StockUnitsID_SaleUnit;
                return false;
            }
            // Getting PrevChangeRate and RateChange. Converison formula: Quantity2 = Quantity1 / RateChange * PrevChangeRate.
            if (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_StockUnitsID"].ToString()) != Item_.OA_StockUnitsID)
            {
                // PrevRate is the measure of the row's current unit relative to the item's base
                // unit, found among the item's related units; the base unit keeps factor 1.
                // Conversion: Quantity2 = Quantity1 / NewRate * PrevRate.
                System.Data.DataRow[] curr = Item_.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + CurrentRow["OA_StockUnitsID"].ToString() + "'");
                if (curr.Length != 0)
                {
                    PrevRate = MyDORVOTRO_Tools.GetDoubleValue(curr[0]["Measure"].ToString(), 8);
                }
            }
            if (MyDORVOTRO_Tools.GetIntValue(NewValue) != Item_.OA_StockUnitsID)
            {
                // NewRate is the measure of the target unit, found the same way.
                System.Data.DataRow[] curr = Item_.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + MyDORVOTRO_Tools.GetIntValue(NewValue).ToString() + "'");
                if (curr.Length != 0)
                {
                    NewRate = MyDORVOTRO_Tools.GetDoubleValue(curr[0]["Measure"].ToString(), 8);
                }
            }

            // The unit text is refreshed from the chosen id.
            CurrentRow["Unit"] = MyDORVOTRO_Tools.GetValue("[Unit]", "[OA_StockUnits]", "OA_StockUnitsID = " + MyDORVOTRO_Tools.GetIntValue(NewValue).ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

            if (_Rate != 0)
            {
                // The excise rate is converted from the item's excise unit into the chosen unit
                // and the document currency. Example: 5 per excise unit, factors 10 for the excise
                // unit and 2 for the chosen unit, _Rate 1, give 5 / 10 * 2 = 1.
                CurrentRow["ExciseRate"] = Item_.ExciseRate / Item_.StockRegisterRate(Item_.OA_StockUnitsID_ExciseUnit) * Item_.StockRegisterRate(MyDORVOTRO_Tools.GetIntValue(NewValue)) / _Rate;
            }
            // The excise amount is recomputed from the quantity and the new rate, rounded to 2
            // places.
            CurrentRow["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["ExciseRate"].ToString(), 8), 2);
            return true;
        }

        /// <summary>Returns text message with transactionsID and EntryIndex.</summary>
        private string TransactionsID_AndEntryIndexMessage(System.Data.DataRow CurrentRow = null)
        {
            // With a row, the message names the document id, the saved line id if any, and the
            // line's 1-based position.
            if (CurrentRow != null)
            {
                // IndexOf is 0-based, so the third line is reported as entry 3.
                int ind = CurrentRow.Table.Rows.IndexOf(CurrentRow) + 1;
                // Example: id 57, a new line and index 2 give a newline, "OA_TransactionsID [57] "
                // and " <T>Entry number</T> [3]". Unsaved documents and lines leave their parts
                // empty.
                return "\n" + MyDORVOTRO_Tools.GetStringValue(_ID == 0 ? "" : "OA_TransactionsID [" + _ID.ToString() + "] ") + " " + (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ManagerialEntriesID"].ToString()) == 0 ? "" : "OA_ManagerialEntriesID [" + CurrentRow["OA_ManagerialEntriesID"].ToString() + "]") + " <T>Entry number</T> [" + ind.ToString() + "]";
            }
            else
            {
                // Without a row, only the document id part is returned, empty for an unsaved
                // document.
                return "\n" + MyDORVOTRO_Tools.GetStringValue(_ID == 0 ? "" : "OA_TransactionsID [" + _ID.ToString() + "] ");
            }
        }

        /// <summary>ID of document.</summary>
        public int ID
        {
            get { return _ID; }
        }

        /// <summary>Транзакция отмечена флажком в документальное подтверждение.</summary>
        public bool DocumentalConfirm
        {
            get { return _DocumentalConfirm; }
        }

        /// <summary>Берёт данные из Itemov и добавляет ItemsDetail в соответствии с ними.</summary>
        public void Fill_ItemsDataTable(string RelTableIdFieldName)
        {
            System.Data.DataRow RelRow;
            // First pass: saved lines with an empty link id, or with no matching line left in
            // ItemsView, are marked deleted so the save removes them.
            for (int x = 0; x < ItemsDataTable.Rows.Count; x++)
            {
                if (MyDORVOTRO_Tools.GetIntValue(ItemsDataTable.Rows[x][RelTableIdFieldName].ToString()) == 0)
                {
                    ItemsDataTable.Rows[x].Delete();
                    continue;
                }
                // FindInDataTable returns -1 when no line in ItemsView has that id.
                if (MyDORVOTRO_Tools.FindInDataTable(ItemsView, RelTableIdFieldName, ItemsDataTable.Rows[x][RelTableIdFieldName].ToString(), 0, false) == -1)
                {
                    ItemsDataTable.Rows[x].Delete();
                    continue;
                }
            }
            // Second pass: every line of ItemsView updates its saved row, or adds one when it has
            // no id yet or its id is not found.
            bool NewRow = false;
            for (int x = 0; x < ItemsView.Rows.Count; x++)
            {
                NewRow = false;
                int n = -1;
                // Lines without a positive id are new and skip the search.
                if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[x][RelTableIdFieldName].ToString()) > 0)
                {
                    // Look for a position in a table
                    n = MyDORVOTRO_Tools.FindInDataTable(ItemsDataTable, RelTableIdFieldName, ItemsView.Rows[x][RelTableIdFieldName].ToString(), 0, false);
                }
                if (n == -1)
                {
                    // Not found - You need to add a new line
                    NewRow = true;
                }
                if (NewRow == true)
                {
                    RelRow = this.ItemsDataTable.NewRow();
                }
                else
                {
                    RelRow = this.ItemsDataTable.Rows[n];
                }
                // Zero ids are stored as DBNull so foreign keys stay empty.
                if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[x]["OA_TransactionsID"].ToString()) == 0)
                {
                    RelRow["OA_TransactionsID"] = DBNull.Value;
                }
                else
                {
                    RelRow["OA_TransactionsID"] = ItemsView.Rows[x]["OA_TransactionsID"];
                }
                if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[x]["OA_ItemsID"].ToString()) == 0)
                {
                    RelRow["OA_ItemsID"] = DBNull.Value;
                }
                else
                {
                    RelRow["OA_ItemsID"] = ItemsView.Rows[x]["OA_ItemsID"];
                }
                if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[x]["OA_StockUnitsID"].ToString()) == 0)
                {
                    RelRow["OA_StockUnitsID"] = DBNull.Value;
                }
                else
                {
                    RelRow["OA_StockUnitsID"] = ItemsView.Rows[x]["OA_StockUnitsID"];
                }
                // Amounts, rates and quantities are copied as they stand, together with the
                // OA_EntriesID link that Update set just before.
                RelRow["Amount"] = ItemsView.Rows[x]["Amount"];
                RelRow["Price"] = ItemsView.Rows[x]["Price"];
                RelRow["Excise"] = ItemsView.Rows[x]["Excise"];
                RelRow["ExciseRate"] = ItemsView.Rows[x]["ExciseRate"];
                RelRow["Quantity"] = ItemsView.Rows[x]["Quantity"];
                RelRow["VAT"] = ItemsView.Rows[x]["VAT"];
                RelRow["VATRate"] = ItemsView.Rows[x]["VATRate"];
                RelRow["OA_EntriesID"] = ItemsView.Rows[x]["OA_EntriesID"];
                RelRow["SequenceNumber"] = ItemsView.Rows[x]["SequenceNumber"];
                // The view's spaced column names map to the table's compact names.
                RelRow["UnitPrimeCost"] = ItemsView.Rows[x]["Unit prime cost"];
                RelRow["PrimeCost"] = ItemsView.Rows[x]["Prime cost"];
                if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[x]["OA_AccountsID"].ToString()) == 0)
                {
                    RelRow["OA_AccountsID"] = DBNull.Value;
                }
                else
                {
                    RelRow["OA_AccountsID"] = ItemsView.Rows[x]["OA_AccountsID"];
                }
                // Item type and VAT types are stored as integers parsed from the view cells.
                RelRow["ItemType"] = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[x]["Item type"].ToString());
                // Empty RS item fields are stored as DBNull.
                if (ItemsView.Rows[x]["RS item code"].ToString() == "")
                {
                    RelRow["ItemCode"] = DBNull.Value;
                }
                else
                {
                    RelRow["ItemCode"] = ItemsView.Rows[x]["RS item code"];
                }
                if (ItemsView.Rows[x]["RS item name"].ToString() == "")
                {
                    RelRow["Item"] = DBNull.Value;
                }
                else
                {
                    RelRow["Item"] = ItemsView.Rows[x]["RS item name"];
                }
                if (ItemsView.Rows[x]["RS item unit"].ToString() == "")
                {
                    RelRow["Unit"] = DBNull.Value;
                }
                else
                {
                    RelRow["Unit"] = ItemsView.Rows[x]["RS item unit"];
                }
                RelRow["ItemVATType"] = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[x]["Item VAT type"].ToString());
                RelRow["RSItemVATType"] = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[x]["RS item VAT type"].ToString());
                //TransactionBO для Items с двойной регистрацией
                if (MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[x]["Has a double registration unit"].ToString()))
                {
                    // The register-unit quantity is saved only for items with a double register
                    // unit; other items get DBNull.
                    RelRow["QuantityInRegisterUnit"] = MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[x]["Quantity in register unit"].ToString(), 8);
                }
                else
                {
                    RelRow["QuantityInRegisterUnit"] = DBNull.Value;
                }
                // New rows are added only after all their fields are set.
                if (NewRow == true)
                {
                    ItemsDataTable.Rows.Add(RelRow);
                }
            }
        }

        /// <summary>Based on the data of the loaded object creates an operation. You are entered in the operation of TransactionBO.</summary>
        public bool CreateTransactionEntries()
        {
            // Document totals over all lines, used for the buyer, VAT and excise entries.
            double TotalAmountWithVAT = 0;
            double TotalVAT = 0;
            double TotalExcise = 0;
            double InvoiceExpenceSum;

            System.Data.DataRow NewRow;
            // Net amounts split by VAT treatment; each non-empty group gets its own income entry.
            double AmountForOrdinaryVAT = 0;
            double AmountForZeroVAT = 0;
            double AmountForUntaxed = 0;
            int tempVATType;
            double TotalEntryPrimeCost = 0;
            // Counts only the per-line entries, 0..n-1 in line order, which Update uses to link
            // lines to entries.
            int ManagerialSequenceNumber = 0;
            // Nothing is built unless items, amounts, buyer and accounts pass the checks.
            if (!CheckInputsForTransaction())
            {
                return false;
            }
            // Any previous entries are dropped, so repeated calls rebuild the list from scratch.
            if (BOTransaction.EntriesListView.Rows.Count > 0)
            {
                BOTransaction.EntriesListView.Clear();
            }
            // The tag column is added to the entries table on first use; Update checks for it
            // before linking.
            if (!BOTransaction.EntriesListView.Columns.Contains("ManagerialSequenceNumber"))
            {
                BOTransaction.EntriesListView.Columns.Add("ManagerialSequenceNumber", typeof(int));
            }
            // The transaction takes its date, comment, number and type from the document.
            BOTransaction.TransactionDate = _DocumentDate;
            BOTransaction.TransactionComment = DocumentComment.Trim();
            BOTransaction.TransactionDocumentNumber = DocumentNumber.ToString();
            BOTransaction.TransactionTypeGUID = GUID;
            BOTransaction.TransactionDelay = false;

            // Totals are summed over all lines, VAT-inclusive for the amount.
            for (int x = 0; x < ItemsView.Rows.Count; x++)
            {
                TotalAmountWithVAT += MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[x]["Amount"].ToString(), 8);
                TotalVAT += MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[x]["VAT"].ToString(), 8);
                TotalExcise += MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[x]["Excise"].ToString(), 8);
                TotalEntryPrimeCost += MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[x]["Prime cost"].ToString(), 8);
            }

            for (int x = 0; x < ItemsView.Rows.Count; x++)
            {
                // Net amount of a line: amount minus VAT minus excise. Example: 118 with VAT 18
                // and excise 0 gives 100.
                InvoiceExpenceSum = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[x]["Amount"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[x]["VAT"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[x]["Excise"].ToString(), 8), 8);
                tempVATType = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[x]["Item VAT type"].ToString());
                // Any line carrying VAT counts as ordinary, whatever the VAT types say.
                if (MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[x]["VAT"].ToString(), 8) != 0)
                {
                    AmountForOrdinaryVAT += InvoiceExpenceSum;
                }
                else
                {
                    // For a general-procedure owner, a VAT-free line is classed by the buyer's VAT
                    // type first, then by the item's.
                    if (_OwnerVATType == 0)
                    {
                        // Buyer type 1 puts the line into the zero-VAT group and type 2 into the
                        // untaxed group, regardless of the item.
                        switch (_DebitorCreditorVATType)
                        {
                            case 1:
                                AmountForZeroVAT += InvoiceExpenceSum;
                                break;
                            case 2:
                                AmountForUntaxed += InvoiceExpenceSum;
                                break;
                            default:
                                // A general-procedure buyer uses the item's VAT type: 0 ordinary,
                                // 1 zero VAT, 2 untaxed. Other item values add the line to no
                                // group, so its net amount appears in no income entry.
                                switch (tempVATType)
                                {
                                    case 0:
                                        AmountForOrdinaryVAT += InvoiceExpenceSum;
                                        break;
                                    case 1:
                                        AmountForZeroVAT += InvoiceExpenceSum;
                                        break;
                                    case 2:
                                        AmountForUntaxed += InvoiceExpenceSum;
                                        break;
                                }
                                break;
                        }
                    }
                    else
                    {
                        // A non-general owner puts every VAT-free line into the ordinary group.
                        AmountForOrdinaryVAT += InvoiceExpenceSum;
                    }
                }
            }

            // Entry 1
            NewRow = BOTransaction.EntriesListView.NewRow();
            // First entry: credit of the buyer's sub-account under its parent account with the
            // full VAT-inclusive total. It is a main entry and tagged -1 so no line links to it.
            BOTransaction.EntriesListView.Rows.Add(NewRow);
            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialSequenceNumber"] = -1;
            // GetAccountByParent finds, or with the flags passed here possibly creates, the
            // buyer's account under the parent account.
            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = MyAccount.GetAccountByParent(OA_ParentAccountForBuyerID, AccountCategoryENUM.DebitorCreditor, _BuyerID, ActiveDatabase, true, false);
            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit amount"] = TotalAmountWithVAT;
            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CurrenciesID"] = _OA_CurrenciesID;
            // Entries in a foreign currency carry a fixed rate only when the document rate is
            // fixed; otherwise the transaction applies its own rate.
            if (IsRateFixed && _OA_CurrenciesID != ActiveDatabase.RegisterCurrenciesID)
            {
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Rate"] = _Rate;
            }
            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = _OA_CostCentreID;
            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Main entry"] = true;
            // Debit of the equalize income account with the ordinary net amount, if any.
            if (AmountForOrdinaryVAT != 0)
            {
                NewRow = BOTransaction.EntriesListView.NewRow();
                BOTransaction.EntriesListView.Rows.Add(NewRow);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialSequenceNumber"] = -1;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = OA_IncomeAccountForEqualizeID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Debit amount"] = AmountForOrdinaryVAT;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CurrenciesID"] = _OA_CurrenciesID;
                if (IsRateFixed && _OA_CurrenciesID != ActiveDatabase.RegisterCurrenciesID)
                {
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Rate"] = _Rate;
                }
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = _OA_CostCentreID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Main entry"] = false;
            }
            // Debit of the zero-VAT income account with that group's net amount, if any.
            if (AmountForZeroVAT != 0)
            {
                NewRow = BOTransaction.EntriesListView.NewRow();
                BOTransaction.EntriesListView.Rows.Add(NewRow);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialSequenceNumber"] = -1;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = OA_IncomeAccountForZeroVATID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Debit amount"] = AmountForZeroVAT;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CurrenciesID"] = _OA_CurrenciesID;
                if (IsRateFixed && _OA_CurrenciesID != ActiveDatabase.RegisterCurrenciesID)
                {
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Rate"] = _Rate;
                }
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = _OA_CostCentreID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Main entry"] = false;
            }
            // Debit of the untaxed income account with that group's net amount, if any.
            if (AmountForUntaxed != 0)
            {
                NewRow = BOTransaction.EntriesListView.NewRow();
                BOTransaction.EntriesListView.Rows.Add(NewRow);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialSequenceNumber"] = -1;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = OA_IncomeAccountForUntaxedID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Debit amount"] = AmountForUntaxed;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CurrenciesID"] = _OA_CurrenciesID;
                if (IsRateFixed && _OA_CurrenciesID != ActiveDatabase.RegisterCurrenciesID)
                {
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Rate"] = _Rate;
                }
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = _OA_CostCentreID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Main entry"] = false;
            }
            // Debit of the paid VAT account with total VAT when positive. This entry carries no
            // cost centre, unlike the income entries.
            if (TotalVAT > 0)
            {
                // Entry 2
                NewRow = BOTransaction.EntriesListView.NewRow();
                BOTransaction.EntriesListView.Rows.Add(NewRow);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialSequenceNumber"] = -1;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = OA_PayedVATAccountID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Debit amount"] = TotalVAT;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CurrenciesID"] = _OA_CurrenciesID;
                if (IsRateFixed && _OA_CurrenciesID != ActiveDatabase.RegisterCurrenciesID)
                {
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Rate"] = _Rate;
                }
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Main entry"] = false;
            }
            // Debit of the paid excise account with total excise when positive, also without cost
            // centre.
            if (TotalExcise > 0)
            {
                //// Entry 2.2
                NewRow = BOTransaction.EntriesListView.NewRow();
                BOTransaction.EntriesListView.Rows.Add(NewRow);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialSequenceNumber"] = -1;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = OA_PayedExciseAccountID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Debit amount"] = TotalExcise;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CurrenciesID"] = _OA_CurrenciesID;
                if (IsRateFixed && _OA_CurrenciesID != ActiveDatabase.RegisterCurrenciesID)
                {
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Rate"] = _Rate;
                }
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Main entry"] = false;
            }
            // A main entry on the returned-goods loss account in the register currency, with no
            // amount and no sequence tag; the item entries that follow are debits in the same
            // transaction.
            NewRow = BOTransaction.EntriesListView.NewRow();
            BOTransaction.EntriesListView.Rows.Add(NewRow);
            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = OA_ReturnedGoodLossAccountID;
            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CurrenciesID"] = this.ActiveDatabase.RegisterCurrenciesID;
            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Main entry"] = true;
            // One debit entry per line, tagged 0, 1, 2... in ItemsView order; Update matches these
            // tags back to the lines.
            for (int x = 0; x < ItemsView.Rows.Count; x++)
            {
                NewRow = BOTransaction.EntriesListView.NewRow();
                BOTransaction.EntriesListView.Rows.Add(NewRow);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialSequenceNumber"] = ManagerialSequenceNumber++;
                // Each line debits the item's sub-account under the line's account, in the stock
                // unit of the line.
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = MyAccount.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[x]["OA_AccountsID"].ToString()), AccountCategoryENUM.Item, MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[x]["OA_ItemsID"].ToString()), ActiveDatabase, true, false);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_StockUnitsID"] = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[x]["OA_StockUnitsID"].ToString());
                // A known prime cost becomes the debit amount. Example: quantity 4 at unit cost
                // 12.5 gives 50.
                if (MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[x]["Prime cost"].ToString(), 8) != 0)
                {
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Debit amount"] = MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[x]["Prime cost"].ToString(), 8);
                }
                else
                {
                    // Without a prime cost, item type 0 lines are marked with calculation type 1
                    // and leave the amount open.
                    if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[x]["Item type"].ToString()) == 0)
                    {
                        BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Amount calculation type"] = 1; // notCalc
                    }
                }
                // The debit quantity is in the line's own unit; items with a double register unit
                // also debit their register-unit quantity as stock.
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Debit quantity"] = MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[x]["Quantity"].ToString(), 8);

                //TransactionBO для Items с двойной регистрацией
                if (MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[x]["Has a double registration unit"].ToString()))
                {
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Debit stock"] = MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[x]["Quantity in register unit"].ToString(), 8);
                }

            }
            // Corecting disbalance and check properties of the transaction.
            BOTransaction.CorrectDisbalanceAndCheckProperties(true);
            return true;
        }

        /// <summary>Checking input variables before creating a document transaction.</summary>
        private bool CheckInputsForTransaction()
        {
            // Item errors are reported once; other checks stop at the first failing group.
            bool ErrorInItems = false;
            bool ePayedVATAccountID = false;
            bool ePayedExciseAccountID = false;
            bool Error = false;
            double Amount = 0;

            // A document without lines cannot produce entries.
            if (ItemsView.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51158, "", TransactionsID_AndEntryIndexMessage(null), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                return false;
            }
            for (int x = 0; x < ItemsView.Rows.Count; x++)
            {
                System.Data.DataRow curRow = ItemsView.Rows[x];
                // Only the first line without an item is reported, so one message covers them all.
                if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[x]["OA_ItemsID"].ToString()) == 0)
                {
                    if (!ErrorInItems)
                    {
                        ErrorInItems = true;
                        ActiveDatabase.ErrorAdd(51156, "", TransactionsID_AndEntryIndexMessage(curRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                        Error = true;
                    }
                }
                else
                {
                    // A paid VAT or excise account is required only when some valid line has
                    // positive VAT or excise.
                    if (MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[x]["VAT"].ToString(), 8) > 0)
                    {
                        ePayedVATAccountID = true;
                    }
                    if (MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[x]["Excise"].ToString(), 8) > 0)
                    {
                        ePayedExciseAccountID = true;
                    }
                }
                if (MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[x]["Has a double registration unit"].ToString()))
                {
                    // A double-unit item with a quantity must also have a quantity in its register
                    // unit, otherwise its stock posting would be empty.
                    if (MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[x]["Quantity"].ToString(), 8) != 0 && MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[x]["Quantity in register unit"].ToString(), 8) == 0)
                    {
                        ActiveDatabase.ErrorAdd(51246, "", "<T>Item has a double registration unit.</T>\n" + "<T>Item</T> [" + ItemsView.Rows[x]["Code"].ToString() + "]" + ItemsView.Rows[x]["Item"].ToString() + TransactionsID_AndEntryIndexMessage(curRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                        Error = true;
                    }
                }
            }
            // The document total must be positive; this call also refreshes the cached _VAT and
            // _Excise fields.
            CalculateAmountAndExpenceSums(ref Amount, ref _VAT, ref _Excise);
            if (Amount <= 0)
            {
                ActiveDatabase.ErrorAdd(51157, "", TransactionsID_AndEntryIndexMessage(null), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                Error = true;
            }
            // Item and amount errors stop the check before the buyer is examined.
            if (Error)
            {
                return false;
            }
            // Buyer is empty or does not exist in the database.
            if (_BuyerID < 1)
            {
                // A missing buyer stops the check before accounts are examined.
                ActiveDatabase.ErrorAdd(51164, "", TransactionsID_AndEntryIndexMessage(null), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                Error = true;
            }
            if (Error)
            {
                return false;
            }
            // Incorrect analytical account buyer.
            if (OA_ParentAccountForBuyerID < 1)
            {
                // Without a parent account, no buyer sub-account can be found for the first entry.
                ActiveDatabase.ErrorAdd(51165, "", TransactionsID_AndEntryIndexMessage(null), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                Error = true;
            }
            if (Error)
            {
                return false;
            }
            // All three income accounts are required whether or not their groups end up with
            // amounts.
            if (OA_IncomeAccountForEqualizeID < 1)
            {
                ActiveDatabase.ErrorAdd(51155, "", TransactionsIDMessage("<T>Income account for equalize</T>\n" + " OA_IncomeAccountForEqualizeID =0."), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                Error = true;
            }
            if (_OA_IncomeAccountForZeroVATID < 1)
            {
                ActiveDatabase.ErrorAdd(51155, "", TransactionsIDMessage("<T>Incomes account for zero VAT supply</T>\n" + " _OA_IncomesAccountForZeroVATID =0."), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                Error = true;
            }
            if (_OA_IncomeAccountForUntaxedID < 1)
            {
                ActiveDatabase.ErrorAdd(51155, "", TransactionsIDMessage("<T>Incomes account for untaxed supply</T>\n" + " _OA_IncomesAccountForUntaxedID =0."), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                Error = true;
            }
            if (Error)
            {
                return false;
            }
            // A paid VAT account is required only when some line carries positive VAT.
            if (ePayedVATAccountID && (this.OA_PayedVATAccountID < 1))
            {
                ActiveDatabase.ErrorAdd(51166, "", TransactionsID_AndEntryIndexMessage(null), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                Error = true;
            }
            if (Error)
            {
                return false;
            }
            // The excise case logs the same error number as the VAT case.
            if (ePayedExciseAccountID && (this.OA_PayedExciseAccountID < 1))
            {
                ActiveDatabase.ErrorAdd(51166, "", TransactionsID_AndEntryIndexMessage(null), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                Error = true;
            }
            if (Error)
            {
                return false;
            }
            return true;
        }

        /// <summary>Returns text message with transactionsID.</summary>
        private string TransactionsIDMessage(string PrefixString = "")
        {
            // Example: prefix "X" and id 57 give "X", a newline and "OA_TransactionsID [57] "; an
            // unsaved document adds only the prefix part.
            return (PrefixString == "" ? "" : PrefixString + "\n") + (_ID == 0 ? "" : "OA_TransactionsID [" + _ID.ToString() + "] ");
        }

        /// <summary>Cleans-up purchase transaction entries.</summary>
        public bool ClearTransactionEntries()
        {
            // Rows are deleted from the last to the first so the indexes still to visit stay
            // valid.
            for (int x = BOTransaction.EntriesListView.Rows.Count - 1; x >= 0; x--)
            {
                BOTransaction.EntriesListView.Rows[x].Delete();
            }
            // Accepting removes the deleted rows at once, leaving an empty list.
            BOTransaction.EntriesListView.AcceptChanges();
            BOTransaction.TransactionComment = "";
            return true;
        }

        /// <summary>Event called before the function ResetPrimeCosts returns result.</summary>
        public void SetNewPrimeCosts(PrimeCostChangingReasonENUM pResetPrimeCostReason)
        {
            // Listeners are asked first and can cancel the reset, for example to keep manually
            // entered costs.
            bool Cancel = false;
            BeforeReturnFromCustomerResetPricesEventArgs BeforeReturnFromCustomerResetPricesEventArgs = new BeforeReturnFromCustomerResetPricesEventArgs(Cancel, pResetPrimeCostReason);
            OnBeforeReturnFromCustomerResetPrices(BeforeReturnFromCustomerResetPricesEventArgs);
            if (BeforeReturnFromCustomerResetPricesEventArgs.Cancel)
            {
                return;
            }

            string CommaSeparatedItemsIDs = "";
            // Nothing to recompute without lines.
            if (ItemsView.Rows.Count == 0)
            {
                return;
            }
            // Every line's item id joins the list, in line order, duplicates included.
            foreach (System.Data.DataRow r in ItemsView.Rows)
            {
                CommaSeparatedItemsIDs += (CommaSeparatedItemsIDs == "" ? "" : ",") + r["OA_ItemsID"].ToString();
            }
            if (CommaSeparatedItemsIDs == "")
            {
                return;
            }
            // With no single row given, every line is recomputed.
            GetPrimeCost(CommaSeparatedItemsIDs);
        }

        /// <summary>Получает себестоимость для всех записей Items.</summary>
        private void GetPrimeCost(string CommaSeparatedItemsIDs, System.Data.DataRow CurrentRow = null)
        {
            // Unit prime costs are zeroed first, so items without balance data end at 0. These
            // writes run through OnColumnChanging when the guard is down, zeroing Prime cost too.
            if (CurrentRow != null)
            {
                CurrentRow["Unit prime cost"] = 0;
            }
            else
            {
                foreach (System.Data.DataRow rr in ItemsView.Rows)
                {
                    rr["Unit prime cost"] = 0;
                }
            }
            // The transaction type id passed to GetUnitPrimeCostFromLastSupply is looked up by a
            // fixed GUID.
            string SupplyIDs = MyDORVOTRO_Tools.GetValue("[OA_TransactionTypesID]", "[OA_TransactionTypes]", " [GUID]=N'51FB3A8D-1B84-4668-B7F9-1F69D269E9B6'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            //CachedItemBalances по ItemsView всех Items.
            System.Data.DataTable TableOfCachedItemsBalances = new System.Data.DataTable();
            // Balances are taken at the document date and the document's cost centre, with zero
            // balances included, so items with stock 0 still return a row.
            MyDPCCstruct.Date = _DocumentDate; // Date.
            MyDPCCstruct.CostCentreIDs = _OA_CostCentreID.ToString(); // Cost centre.
            MyDPCCstruct.ShowZeroResults = true; // Yes.
            // Only the lines' items are requested. The result has one row per item and parent
            // account, with stock balance and debit equivalent.
            MyItemsBalances.ListFillData(ActiveDatabase, ref TableOfCachedItemsBalances, MyDPCCstruct, 0, "[OA_ItemsID] IN (" + CommaSeparatedItemsIDs + ")", "", false);
            if (TableOfCachedItemsBalances.Rows.Count != 0)
            {
                foreach (System.Data.DataRow r in TableOfCachedItemsBalances.Rows)
                {
                    // If CurrentRow = null, then, obviously, you need a refill of all rows.
                    if (CurrentRow == null)
                    {
                        // Each balance row is applied to the lines with the same item and the same
                        // account as its parent account.
                        System.Data.DataRow[] rr = ItemsView.Select("[OA_ItemsID]=" + r["OA_ItemsID"].ToString() + " AND [OA_AccountsID]=" + r["ParentID"].ToString());
                        for (int z = 0; z < rr.Length; z++)
                        {
                            // Unit cost is the equivalent over the stock, divided by the document
                            // rate. Example: equivalent 500, stock 20, rate 2 give 500 / 20 / 2 =
                            // 12.5. With _Rate 0 nothing is set.
                            if (MyDORVOTRO_Tools.GetDoubleValue(r["Stock balance"].ToString(), 8) != 0 && _Rate != 0)
                            {
                                rr[z]["Unit prime cost"] = MyDORVOTRO_Tools.GetDoubleValue(r["Debit Equivalent"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(r["Stock balance"].ToString(), 8) / _Rate;
                            }
                            // 2011-04-21 If StockBallance=0 or no data about	Items, then the cost shall be determined in according to the last incomig transaction.
                            if (MyDORVOTRO_Tools.GetDoubleValue(r["Stock balance"].ToString(), 8) == 0 && _Rate != 0)
                            {
                                // With zero stock, the unit cost of the last supply on or before
                                // the document date is used, converted by the rate.
                                rr[z]["Unit prime cost"] = GetUnitPrimeCostFromLastSupply(SupplyIDs, r["OA_ItemsID"].ToString()) / _Rate;
                            }
                        }
                    }
                    else
                    {
                        // For a single row only the balance of its item and account applies.
                        if (CurrentRow["OA_ItemsID"].ToString() == r["OA_ItemsID"].ToString() && CurrentRow["OA_AccountsID"].ToString() == r["ParentID"].ToString())
                        {
                            if (MyDORVOTRO_Tools.GetDoubleValue(r["Stock balance"].ToString(), 8) != 0 && _Rate != 0)
                            {
                                CurrentRow["Unit prime cost"] = MyDORVOTRO_Tools.GetDoubleValue(r["Debit Equivalent"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(r["Stock balance"].ToString(), 8) / _Rate;
                            }
                            // 2011-04-21 If StockBallance=0 or no data about Items, then the cost shall be determined according to the last incomig transaction.
                            if (MyDORVOTRO_Tools.GetDoubleValue(r["Stock balance"].ToString(), 8) == 0 && _Rate != 0)
                            {
                                CurrentRow["Unit prime cost"] = GetUnitPrimeCostFromLastSupply(SupplyIDs, r["OA_ItemsID"].ToString()) / _Rate;
                            }
                            // For a single row the total is set here, because the guard is up
                            // inside the column handler and the Unit prime cost write above did
                            // not recalculate it.
                            CurrentRow["Prime cost"] = MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Unit prime cost"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Quantity"].ToString(), 8);
                        }
                    }
                }
            }
            // The recomputed costs are accepted, so they are not treated as user edits.
            ItemsView.AcceptChanges();

        }

        /// <summary>Pobiera jednostkową cenę зakupu Items У dacie dokumentu Z ostatniej dostawy.</summary>
        private double GetUnitPrimeCostFromLastSupply(string SupplyID, string pOA_ItemsID)
        {
            // Returns 0 when no supply exists or the query throws.
            double ret = 0;
            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                // Takes the newest entry on the item's accounts from a transaction of the given
                // type dated on or before the document date.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT TOP (1) [E].[Equivalent],[E].[Equivalent2],[E].[Stock] FROM [OA_Transactions] AS [T] RIGHT JOIN([OA_Accounts] AS [A] RIGHT JOIN [OA_Entries] AS [E] ON [A].[OA_AccountsID]=[E].[OA_AccountsID])ON [T].[OA_TransactionsID]=[E].[OA_TransactionsID]WHERE [T].[TransactionDate]<= " + MyDORVOTRO_Tools.SQLDate(DocumentDate) + " AND[T].[OA_TransactionTypesID]=" + SupplyID + " AND[A].[OA_ItemsID]=" + pOA_ItemsID + " ORDER BY [TransactionDate] DESC", dt, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (dt.Rows.Count != 0)
                {
                    // Unit cost is that entry's equivalent over its stock. Example: 300 for 12
                    // units gives 25.
                    ret = MyDORVOTRO_Tools.GetDoubleValue(dt.Rows[0]["Equivalent"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(dt.Rows[0]["Stock"].ToString(), 8);
                }
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>Actual creation of the transaction.</summary>
        public bool CreateTransaction()
        {
            // Inputs are checked before the transaction header is touched.
            if (!CheckInputsForTransaction())
            {
                return false;
            }
            BOTransaction.TransactionDate = _DocumentDate;
            BOTransaction.TransactionComment = DocumentComment;
            // On failure the partly built entries are cleared so no stale list is left behind.
            if (!CreateTransactionEntries())
            {
                ClearTransactionEntries();
                return false;
            }
            return true;
        }

        /// <summary>Recalculates the document totals.</summary>
        public void ExpenseCostSharing()
        {
            // Only refreshes the cached totals from the lines.
            CalculateAmountAndExpenceSums(ref _Amount, ref _VAT, ref _Excise);
        }

        /// <summary>Receives the rate of currency on this date.</summary>
        private void GetCurrencyRate(string NewValue)
        {
            Currency NewCurrency = new Currency();
            // GetRate's result is replaced on the next line by the CurrencyRate that the Currency
            // object holds after the call.
            _Rate = NewCurrency.GetRate(NewValue, _DocumentDate, ActiveDatabase);
            _Rate = NewCurrency.CurrencyRate;
        }

        /// <summary>VAT draft invoice.</summary>
        public bool SetVAT(DataBase pActiveDatabase, int OA_TransactionsID, int RS_VAT_ID, string RS_VAT_Number)
        {
            // Writes the external link straight into the master table by id, outside the Update
            // path and its transaction handling.
            string id = MyDORVOTRO_Tools.GetValue("[OA_TransactionsID]", "[OA_Transactions]", " WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString(), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            if (id == "")
            {
                return false;
            }
            // The number is quote-doubled for the N'...' literal; the id values are ints.
            return MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Transactions] SET [RS_VAT_ID]=" + RS_VAT_ID.ToString() + ",[RS_VAT_Number]=N'" + RS_VAT_Number.Replace("'", "''") + "' WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString(), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, true, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans, 0, "", "", 0);
        }

        /// <summary>View a waybill.</summary>
        public bool SetWaybill(DataBase pActiveDatabase, int OA_TransactionsID, int RS_Waybill_ID, string RS_Waybill_Number)
        {
            // Same direct write as SetVAT, for the waybill columns.
            string id = MyDORVOTRO_Tools.GetValue("[OA_TransactionsID]", "[OA_Transactions]", " WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString(), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            if (id == "")
            {
                return false;
            }
            // The existence check above returns false for an unknown id before any UPDATE runs.
            return MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Transactions] SET [RS_Waybill_ID]=" + RS_Waybill_ID.ToString() + ",[RS_Waybill_Number]=N'" + RS_Waybill_Number.Replace("'", "''") + "' WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString(), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, true, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans, 0, "", "", 0);
        }

        /// <summary>Shows a tax document.</summary>
        public bool SetTaxDocument(DataBase pActiveDatabase, int OA_TransactionsID, int RS_TaxDocument_ID, string RS_TaxDocument_Number)
        {
            // Same direct write as SetVAT, for the tax document columns.
            string id = MyDORVOTRO_Tools.GetValue("[OA_TransactionsID]", "[OA_Transactions]", " WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString(), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            if (id == "")
            {
                return false;
            }
            // The number is quote-doubled for the N'...' literal.
            return MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Transactions] SET [RS_TaxDocument_ID]=" + RS_TaxDocument_ID.ToString() + ",[RS_TaxDocument_Number]=N'" + RS_TaxDocument_Number.Replace("'", "''") + "' WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString(), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, true, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans, 0, "", "", 0);
        }

        /// <summary>Пересчитывает ставку НДС для каждого
        /// ItemsDetail по формулам:
        /// Rules:
        /// Тип НДС       Тип НДС         Тип НДС,          Ставка НДС
        /// предприятия   покупателя      товара
        /// ------------------------------------------------------------
        ///     0             0             0            Каждый Item
        ///                                              облагаются
        ///                                              по своей ставке
        ///     0             0             not 0              0%
        ///     0             1             xxx              0% 
        ///     0             2             xxx              Без НДС  
        ///     not 0         xxx           xxx              Без НДС
        /// ------------------------------------------------------------
        ///  xxx - так же как и подлежит НДС (0,1 или любое значение)
        /// </summary>
        public void RecalculateVATRate()
        {
            // Applies the same rule as GenerateVATRate to every line, using the current owner and
            // buyer VAT types.
            foreach (System.Data.DataRow r in ItemsView.Rows)
            {
                // Each write goes through OnColumnChanging's VATRate case, so every line's VAT is
                // recomputed from its amount and the totals are reported. Example: amount 118
                // moves from VAT 18 to 0 when the rate drops to 0.
                r["VATRate"] = _OwnerVATType == 0 && MyDORVOTRO_Tools.GetIntValue(r["Item VAT type"].ToString()) == 0 && _DebitorCreditorVATType == 0 ? VATRate : 0;
            }
        }
    }
}
