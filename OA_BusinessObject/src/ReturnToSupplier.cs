using System;
using System.Data.SqlClient;
using System.Data;
using System.Data.SqlServerCe;
using GalmeBex;
using System.Runtime.InteropServices;
using GalmeBex.InventarisationStructures;
using System.Collections.Generic;
using System.Linq;


namespace OA_BusinessObject
{
    /// <summary>
    /// One instance holds one document at a time. The loaded rows, the cached totals and the
    /// ResetingFlag re-entrancy guard are all per-instance state shared by the properties, the
    /// DataTable event handlers and the save methods.
    /// </summary>
    [ComVisible(true)]
    public class ReturnToSupplier
    {
        //---------------------------------------------------------------------------------------------
        string GUID = "BC1B5A6E-07AE-4933-A34C-9ED7F923C5B8";
        //---------------------------------------------------------------------------------------------
        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Header row of OA_Transactions, read with SQLSelectForUpdate into WorkingDataTable slot
        /// 0. SetProperties writes every header field into Rows[0] of this table before it is
        /// saved.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();
        //---------------------------------------------------------------------------------------------
        private DebitorCreditor MyDebitorCreditor = new DebitorCreditor();
        //---------------------------------------------------------------------------------------------
        public DataTable ItemsView = new DataTable();
        /// <summary>
        /// Rows of OA_ManagerialEntries that belong to this document (slot 2). This is the table
        /// that is actually saved. ItemsView (slot 1) is the read-only view the user edits, and
        /// Fill_ItemsDataTable copies it into this table just before the save.
        /// </summary>
        public DataTable ItemsDataTable = new DataTable();
        //---------------------------------------------------------------------------------------------
        public string ViewName = "ViewOA_ReturnToSupplierOperations";
        /// <summary>
        /// Used together with ViewName for the read-permission and action-permission checks, and as
        /// the updatable table in slot 0.
        /// </summary>
        public string TableName = "OA_Transactions";
        public string IDFieldName = "OA_TransactionsID";
        /// <summary>
        /// Accounting transaction paired with this document. Update takes its ID as this document's
        /// _ID, and RealDelete deletes it by the same ID, so both records share one
        /// OA_TransactionsID.
        /// </summary>
        public Transaction BOTransaction = new Transaction();
        private Account MyAccount = new Account();
        /// <summary>
        /// Reused for every fixed-asset row when close dates are set or cleared. Each call to
        /// GetByID reloads it.
        /// </summary>
        private FixedAssets MyFixedAssets = new FixedAssets();
        /// <summary>
        /// VAT percentage used by GenerateVATRate and GeneratePriceWithoutVAT. For example, a price
        /// of 118 becomes 118 / (1 + 18 / 100) = 100. RecalculateVATRateAndPrice(bool) uses the
        /// same factor written as 1.18.
        /// </summary>
        private const int VATRate = 18;
        //---------------------------------------------------------------------------------------------
        private string SQLSelectForUpdate = "SELECT [OA_TransactionsID],[OA_TransactionTypesID],[DocumentDate],[TransactionDate],[IsStartBalance],[SellerID],[SupplierID],[DocumentComment],[NumericDocumentNumber],[SupplierAddress],[Receiver],[ReceiverAddress],[OA_CostCentreID],[Amount],[OA_ParentAccountOfSupplierID],[OA_PurchasedItemReturnAccountID],[OA_ExpenseForWriteOffAccountsID],[OA_ExpenseAccountForFixedAssetWriteOffID],[OA_PayedVATAccountID],[OA_PayedExciseAccountsID],[OA_CurrenciesID],[Rate],[IsRateFixed],[ReceiverAddressID],[SupplierAddressID],[VAT],[Excise],[RS_Waybill_ID],[RS_Waybill_Number],[RS_VAT_ID],[RS_VAT_Number],[RS_TaxDocument_ID],[RS_TaxDocument_Number],[DebitorCreditorVATType],[OwnerVATType],[DueDate] FROM OA_Transactions";
        /// <summary>
        /// Five read and save descriptors: 0 is the header table, 1 the item view (read-only), 2
        /// the OA_ManagerialEntries table, 3 the document view row (or the parameters row for a new
        /// document), and 4 the system options of this operation type. WorkingDataTable uses the
        /// same indexes.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[5];
        /// <summary>
        /// Filled by ReadDataFromDatabase in the same order as MySaveDataToDatabase, so
        /// WorkingDataTable[i] always holds the result of descriptor i.
        /// </summary>
        private DataTable[] WorkingDataTable = new DataTable[5];
        //---------------------------------------------------------------------------------------------
        public DataSet ListDataSet;
        /// <summary>
        /// Sized by ListFillData to one slot, or two when related item rows are requested.
        /// ListRefresh indexes into these arrays, so ListFillData must run before ListRefresh.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        //---------------------------------------------------------------------------------------------
        System.Data.SqlClient.SqlDataAdapter DBSqlDataAdapter;
        /// <summary>
        /// Kept as fields because ReadDataFromDatabase takes them by ref, so the same adapters
        /// carry over between list refreshes.
        /// </summary>
        System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;
        //---------------------------------------------------------------------------------------------
        private DataBase ActiveDatabase;
        //---------------------------------------------------------------------------------------------
        private bool IsExternalDBTransaction;
        //---------------------------------------------------------------------------------------------
        public delegate void TotalsChange(double _Amount, double _VAT, double _Excise);
        /// <summary>
        /// Backing delegate of TotalsChangedEvent. It stays null while nobody subscribes, and
        /// RiseTotalsEvent then skips both AcceptChanges and the recalculation.
        /// </summary>
        private TotalsChange TotalsChangedHandler;
        //---------------------------------------------------------------------------------------------
        private int _SellerID;
        private string _SellerCode;
        private string _SellerName;
        //---------------------------------------------------------------------------------------------
        private int _SupplierID;
        private string _SupplierCode;
        private string _SupplierName;
        //---------------------------------------------------------------------------------------------
        private int _OA_CostCentreID;
        private string _CostCentreName;
        //---------------------------------------------------------------------------------------------
        private int _OA_CurrenciesID;
        private string _Currency;
        //---------------------------------------------------------------------------------------------
        public ActionTypeENUM UpdateAction;
        //---------------------------------------------------------------------------------------------
        bool _DocumentalConfirm;
        int _ID;
        DateTime _DocumentDate;
        /// <summary>
        /// Document date as loaded. The DocumentDate setter compares years against it to decide
        /// whether the original number can be restored.
        /// </summary>
        DateTime InitDocumentDate;

        /// <summary>
        /// Number as loaded. It is restored when an existing document's date returns to its
        /// original year.
        /// </summary>
        int InitDocumentNumber = 0;
        /// <summary>
        /// Filled from the system option that asks whether information is always reflected in
        /// accounting entries, read in FillAccountsProps for both new and loaded documents.
        /// </summary>
        public bool ReflectInformationInEntries;

        //----------------------
        DateTime _DueDate;
        /// <summary>
        /// When true, SetProperties writes NULL to DueDate whatever the DueDate value is. Assigning
        /// DueDate clears the flag.
        /// </summary>
        public bool IsDueDateNULL;
        //----------------------

        bool ResetingFlag;

        /// <summary>
        /// Zero means no owner address record is linked, and SetProperties then stores NULL in
        /// ReceiverAddressID.
        /// </summary>
        int _ReceiverAddressesID;
        public string SupplierAddress;
        int _SupplierAddressesID;
        public string Receiver,ReceiverAddress;
        /// <summary>
        /// Exchange rate for one unit of the document currency. GetCurrencyRate divides the
        /// looked-up rate by the currency's NumberOfUnits, so a rate of 250 for 100 units is stored
        /// as 2.5.
        /// </summary>
        public double Rate;
        /// <summary>
        /// When true, a change of DocumentDate does not refetch Rate, and every entry built in
        /// CreateTransactionEntries carries this fixed rate.
        /// </summary>
        public bool IsRateFixed;
        /// <summary>
        /// Cached totals. They are refreshed by CalculateAmountAndExpenceSums through the Amount
        /// and VAT getters, Update, RiseTotalsEvent and ExpenseCostSharing, and are written to the
        /// header by SetProperties.
        /// </summary>
        double _Amount;
        double _VAT;
        double _Excise;

        public int OA_TransactionTypesID;
        public string DocumentComment;
        /// <summary>
        /// Sequential within one transaction type and one calendar year.
        /// GetNewNumericDocumentNumber hands out the next free value.
        /// </summary>
        public int DocumentNumber;
        //---------------------
        private int _OA_ParentAccountOfSupplierID;
        private string _ParentAccountOfSupplier;
        private int _OA_PurchasedItemReturnAccountID;
        private string _PurchasedItemReturnAccount;
        private int _OA_ExpenseForWriteOffAccountsID;
        private string _ExpenseForWriteOffAccount;
        private int _OA_ExpenseAccountForFixedAssetWriteOffID;
        private string _ExpenseAccountForFixedAssetWriteOff;
        private int _OA_PayedVATAccountID;
        private string _PayedVATAccount;
        private int _OA_PayedExciseAccountsID;
        private string _PayedExciseAccount;
        //---------------------
        public int RS_Waybill_ID;
        public string RS_Waybill_Number;
        public int RS_VAT_ID;
        public string RS_VAT_Number;
        public int RS_TaxDocument_ID;
        public string RS_TaxDocument_Number;
        //---------------------
        private int _OwnerVATType;
        private int _DebitorCreditorVATType;
        //---------------------
        public DateTime DocumentDate
        {
            get
            {
              return _DocumentDate;                
            }
            // Keeps DocumentNumber consistent with the year of the new date. After the date is
            // stored, it refreshes the exchange rate if the date actually changed and the rate is
            // not fixed.
            set
            {
                DateTime PrevDocumentDate = _DocumentDate;
                // A new document only asks for a new number when the year changes, so moving the
                // date within the same year keeps the number already shown.
                if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
                {
                    if (_DocumentDate.Year != value.Year)
                    {
                        DocumentNumber = GetNewNumericDocumentNumber(value);
                    }
                }
                else
                {
                    // A saved document gets its original number back whenever the date returns to
                    // the loaded year. For example, moving to the next year assigns a fresh
                    // number, and moving back restores InitDocumentNumber.
                    if (InitDocumentDate.Year == value.Year)
                        DocumentNumber = InitDocumentNumber;
                    else
                        DocumentNumber = GetNewNumericDocumentNumber(value);
                }
                _DocumentDate = value;
                // This runs after _DocumentDate is assigned because GetCurrencyRate reads
                // _DocumentDate. Comparing with PrevDocumentDate avoids a rate query when the same
                // date is set again.
                if (PrevDocumentDate != _DocumentDate && !IsRateFixed)
                    GetCurrencyRate(_Currency);
            }
        }
        /// <summary>
        /// Holds a value even while IsDueDateNULL is true. ClearPublicVariables sets it to the
        /// document date and then forces the flag back to true.
        /// </summary>
        public DateTime DueDate
        {
            get
            {
                return _DueDate;
            }
            set
            {
                _DueDate = value;
                IsDueDateNULL = false;
            }
        }
        /// <summary>
        /// Resolves an owner address record by ID. On a match, both the text and the ID are taken.
        /// Otherwise the ID stays 0 and the text falls back to the owner address stored in
        /// parameters row 1.
        /// </summary>
        public int ReceiverAddressesID
        {
            get
            {
                return _ReceiverAddressesID;
            }
            set
            {
                ReceiverAddress = "";
                _ReceiverAddressesID = 0;
                DataTable OA_OwnerAddressesDT = new DataTable();
                // The ID is an int formatted into the query text, so only digits reach the SQL.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Address] FROM [OA_OwnerAddresses] WHERE [OA_OwnerAddressesID]=" + value.ToString(),
                                                       OA_OwnerAddressesDT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (OA_OwnerAddressesDT.Rows.Count>0)
                {
                    
                    ReceiverAddress = OA_OwnerAddressesDT.Rows[0]["Address"].ToString();
                    _ReceiverAddressesID = value;
                }
                else
                {
                    // Reached for ID 0 and for unknown IDs alike, and no error is logged here.
                    ReceiverAddress = MyDORVOTRO_Tools.GetValue("[OwnerAddress]","[OA_Parameters]","[OA_ParametersID]=1",ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                }
            }
        }
        /// <summary>
        /// Assigning a seller also sets the supplier when none is chosen yet, copying code, name
        /// and main address. The reverse happens in the SupplierID setter, so setting either one
        /// first fills both.
        /// </summary>
        public int SellerID
        {
            get
            {
                return _SellerID;
            }
            set
            {
                // Cleared first so that an unknown ID leaves no stale seller behind.
                _SellerID = 0;
                _SellerCode = "";
                _SellerName = "";
                DataTable OA_DebitorCreditorDT = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Code],[Name],[Address],[VATType] FROM [OA_DebitorCreditor] WHERE [OA_DebitorCreditorID]=" + value.ToString(),
                                                       OA_DebitorCreditorDT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (OA_DebitorCreditorDT.Rows.Count > 0)
                {
                    _SellerID = value;
                    _SellerCode = OA_DebitorCreditorDT.Rows[0]["Code"].ToString();
                    _SellerName = OA_DebitorCreditorDT.Rows[0]["Name"].ToString();
                    _DebitorCreditorVATType = MyDORVOTRO_Tools.GetIntValue(OA_DebitorCreditorDT.Rows[0]["VATType"].ToString());
                    // The supplier defaults only from the first seller assigned. Once a supplier
                    // exists, changing the seller leaves it alone.
                    if (_SupplierID == 0)
                    {
                        _SupplierID = value;
                        _SupplierCode = _SellerCode;
                        _SupplierName = _SellerName;
                        SupplierAddress = OA_DebitorCreditorDT.Rows[0]["Address"].ToString();
                        _SupplierAddressesID = 0;
                    }
                }
                else
                {
                    // Zero means "no seller" and clears silently. Any other unknown ID is logged
                    // as error 51190 with the record description.
                    if (value != 0)
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[SellerID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }
        /// <summary>
        /// Same lookup as SellerID but keyed by code. Single quotes are doubled so the code can be
        /// embedded in the N'' literal, and a code that is not found clears all three seller
        /// fields.
        /// </summary>
        public string SellerCode
        {
            get
            {
                return _SellerCode;
            }
            set
            {
                DataTable OA_DebitorCreditorDT = new DataTable();
                // Reads VATType as well, because the seller's VAT type drives GenerateVATRate and
                // GeneratePriceWithoutVAT for every item line.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_DebitorCreditorID],[Name],[Address],[VATType] FROM [OA_DebitorCreditor] WHERE [Code]=N'" + value.Replace("'", "''") + "'",
                                                       OA_DebitorCreditorDT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (OA_DebitorCreditorDT.Rows.Count > 0)
                {
                    _SellerID = MyDORVOTRO_Tools.GetIntValue(OA_DebitorCreditorDT.Rows[0]["OA_DebitorCreditorID"].ToString());
                    _SellerCode = value;
                    _SellerName = OA_DebitorCreditorDT.Rows[0]["Name"].ToString();
                    _DebitorCreditorVATType = MyDORVOTRO_Tools.GetIntValue(OA_DebitorCreditorDT.Rows[0]["VATType"].ToString());
                    if (_SupplierID == 0)
                    {
                        _SupplierID = _SellerID;
                        _SupplierCode = value;
                        _SupplierName = _SellerName;
                        SupplierAddress = OA_DebitorCreditorDT.Rows[0]["Address"].ToString();
                        _SupplierAddressesID = 0;
                    }
                }
                else
                {
                    _SellerID = 0;
                    _SellerCode = "";
                    _SellerName = "";
                    // A blank or whitespace-only code is treated as a deliberate clear and is not
                    // logged.
                    if (value.Trim() != "")
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[SellerCode]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }
        public string SellerName
        {
            get
            {
                return _SellerName;
            }
        }
        //---------------------------------------------------------------------------------------------
        public int SupplierID
        {
            get
            {
                return _SupplierID;
            }
            // Unlike the seller setters, this does not read VATType, so the VAT type stays tied to
            // the seller. If no seller is set yet, the supplier is copied into the seller fields
            // without updating _DebitorCreditorVATType.
            set
            {
                _SupplierID = 0;
                _SupplierCode = "";
                _SupplierName = "";
                _SupplierAddressesID = 0;
                DataTable OA_DebitorCreditorDT = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Code],[Name],[Address] FROM [OA_DebitorCreditor] WHERE [OA_DebitorCreditorID]=" + value.ToString(),
                                                       OA_DebitorCreditorDT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (OA_DebitorCreditorDT.Rows.Count > 0)
                {
                    _SupplierID = value;
                    _SupplierCode = OA_DebitorCreditorDT.Rows[0]["Code"].ToString();
                    _SupplierName = OA_DebitorCreditorDT.Rows[0]["Name"].ToString();
                    SupplierAddress = OA_DebitorCreditorDT.Rows[0]["Address"].ToString();
                    // Mirror of the rule in the SellerID setter: the seller defaults from the
                    // supplier only while it is still empty.
                    if (_SellerID == 0)
                    {
                        _SellerID = _SupplierID;
                        _SellerCode = _SupplierCode;
                        _SellerName = _SupplierName;
                    }
                }
                else
                {
                    if (value != 0)
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[SupplierID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }
        public string SupplierCode
        {
            get
            {
                return _SupplierCode;
            }
            // Looks the supplier up by code, takes its ID, name and main address, and drops any
            // previously chosen address record.
            set
            {
                DataTable OA_DebitorCreditorDT = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_DebitorCreditorID],[Name],[Address] FROM [OA_DebitorCreditor] WHERE [Code]=N'" + value.Replace("'", "''") + "'",
                                                       OA_DebitorCreditorDT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (OA_DebitorCreditorDT.Rows.Count > 0)
                {
                    _SupplierID = MyDORVOTRO_Tools.GetIntValue(OA_DebitorCreditorDT.Rows[0]["OA_DebitorCreditorID"].ToString());
                    _SupplierCode = value;
                    _SupplierName = OA_DebitorCreditorDT.Rows[0]["Name"].ToString();
                    SupplierAddress = OA_DebitorCreditorDT.Rows[0]["Address"].ToString();
                    _SupplierAddressesID = 0;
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
                    if(value.Trim()!="")
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[SupplierCode]=N'" + value.Replace("'", "''") + "'", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }
        public string SupplierName
        {
            get
            {
                return _SupplierName;
            }
        }
        /// <summary>
        /// Accepts an address record only if it belongs to the current supplier, so SupplierID or
        /// SupplierCode must be set first.
        /// </summary>
        public int SupplierAddressID
        {
            get
            {
                return _SupplierAddressesID;
            }
            set
            {
                SupplierAddress = "";
                _SupplierAddressesID = 0;
                DataTable OA_DebitorCreditorAddressesDT = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_DebitorCreditorID],[Address] FROM [OA_DebitorCreditorAddresses] WHERE [OA_DebitorCreditorAddressesID]=" + value.ToString(),
                                                                  OA_DebitorCreditorAddressesDT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (OA_DebitorCreditorAddressesDT.Rows.Count > 0)
                {
                    // If the row exists but belongs to another supplier, both SupplierAddress and
                    // the ID stay empty and nothing is logged.
                    if (_SupplierID == MyDORVOTRO_Tools.GetIntValue(OA_DebitorCreditorAddressesDT.Rows[0]["OA_DebitorCreditorID"].ToString()))
                    {
                        SupplierAddress = OA_DebitorCreditorAddressesDT.Rows[0]["Address"].ToString();
                        _SupplierAddressesID = value;
                    }
                }
                else
                {
                    // With no address row, the supplier's main address from OA_DebitorCreditor is
                    // used and the ID remains 0.
                    SupplierAddress = MyDORVOTRO_Tools.GetValue("[Address]", "[OA_DebitorCreditor]", "[OA_DebitorCreditorID]=" + _SupplierID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                }

            }
        }
        //---------------------------------------------------------------------------------------------
        public int OA_CostCentreID
        {
            get
            {
                return _OA_CostCentreID;
            }
            // Values below 1 clear the cost centre without a query, so 0 is the normal way to
            // unset it.
            set
            {
                if (value < 1)
                {
                    _OA_CostCentreID = 0;
                    _CostCentreName = "";
                    return;
                }
                DataTable OA_CostCentreDT = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Name] FROM [OA_CostCentre] WHERE [OA_CostCentreID]=" + value.ToString(),
                                                       OA_CostCentreDT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (OA_CostCentreDT.Rows.Count > 0)
                {
                    _OA_CostCentreID = value;
                    _CostCentreName = OA_CostCentreDT.Rows[0]["Name"].ToString();
                }
                else
                {
                    _OA_CostCentreID = 0;
                    _CostCentreName = "";
                    if (value != 0)
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_CostCentreID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }
        public string CostCentreName
        {
            get
            {
                return _CostCentreName;
            }
            // Lookup by name. A name that is not found goes through the OA_CostCentreID property
            // with 0, which takes its early-return branch and clears both fields.
            set
            {
                DataTable OA_CostCentreDT = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_CostCentreID] FROM [OA_CostCentre] WHERE [Name]=N'" + value.Replace("'", "''") + "'",
                                                       OA_CostCentreDT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (OA_CostCentreDT.Rows.Count > 0)
                {
                    _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(OA_CostCentreDT.Rows[0]["OA_CostCentreID"].ToString());
                    _CostCentreName = value;
                }
                else
                {
                    // Assigns the property rather than the field, but with 0 the outcome is the
                    // same as a direct clear.
                    OA_CostCentreID = 0;
                    _CostCentreName = "";
                    if(value.Trim()!="")
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[CostCentreName]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }
        public int OA_CurrenciesID
        {
            get
            {
                return _OA_CurrenciesID;
            }
            // Values below 1 clear the currency. An unknown positive ID is logged and leaves the
            // previous currency and rate in place.
            set
            {
                if (value < 1)
                {
                    _OA_CurrenciesID = 0;
                    _Currency = "";
                    return;
                }
                DataTable OA_CurrenciesDT = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Currency] FROM [OA_Currencies] WHERE [OA_CurrenciesID]=" + value.ToString(),
                                                       OA_CurrenciesDT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (OA_CurrenciesDT.Rows.Count > 0)
                {
                    _OA_CurrenciesID = value;
                    // The rate is fetched by currency name and document date before _Currency is
                    // updated. Rate is replaced here even when IsRateFixed is true.
                    GetCurrencyRate(OA_CurrenciesDT.Rows[0]["Currency"].ToString());
                    _Currency = OA_CurrenciesDT.Rows[0]["Currency"].ToString();
                }
                else
                {
                    // Only non-zero IDs reach this branch, because values below 1 have already
                    // returned.
                    if (value != 0)
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_CurrenciesID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }
        /// <summary>
        /// Multiplies each item price by the factor from PriceCorrector. PriceCorrector reads the
        /// register currency and the rates again for every row, so one call makes several queries
        /// per line.
        /// </summary>
        private void CorrectPrices(int FromCurrencyID, int ToCurrencyID)
        {
            foreach (DataRow Row in ItemsView.Rows)
            {
                Row["Price"] = MyDORVOTRO_Tools.GetDoubleValue(Row["Price"].ToString()) * PriceCorrector(FromCurrencyID, ToCurrencyID);
            }
        }

        public string Currency
        {
            get
            {
                return _Currency;
            }
            // Resolves the currency by its name and then refreshes Rate for that name and the
            // current document date.
            set
            {
                DataTable OA_CurrenciesDT = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_CurrenciesID] FROM [OA_Currencies] WHERE [Currency]=N'" + value.Replace("'", "''") + "'",
                                                       OA_CurrenciesDT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (OA_CurrenciesDT.Rows.Count > 0)
                {
                    // Despite its name, PrevID holds the newly found currency ID.
                    int PrevID = MyDORVOTRO_Tools.GetIntValue(OA_CurrenciesDT.Rows[0]["OA_CurrenciesID"].ToString());
                    _OA_CurrenciesID = PrevID;
                    GetCurrencyRate(value);
                    _Currency = value;
                }
                else
                {
                    if(value.Trim()!="")
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[Currency]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }
        /// <summary>
        /// Returns the factor that converts a price in FromCurrencyID into ToCurrencyID. An ID of 0
        /// on either side means the register currency. The result is 0 when a needed rate is 0,
        /// which would zero the prices it is applied to.
        /// </summary>
        private double PriceCorrector(int FromCurrencyID, int ToCurrencyID)
        {
            double Corrector = 0;
            int RegisterCurrenciesID = 0;
            Currency MyCurrency = new Currency();
            // Register currency read from parameters row 1. It decides which of the branches below
            // applies.
            RegisterCurrenciesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("[RegisterCurrenciesID]", "[OA_Parameters]", "[OA_ParametersID]=1", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
            if (ToCurrencyID == 0)
                ToCurrencyID = RegisterCurrenciesID;
            if (FromCurrencyID == 0)
                FromCurrencyID = RegisterCurrenciesID;

            // Same currency on both sides needs no conversion.
            if (FromCurrencyID == ToCurrencyID)
                Corrector = 1;
            else
                if (FromCurrencyID == RegisterCurrenciesID)
                {
                    // From the register currency to another currency. With a fixed rate, Rate is
                    // the factor itself. Otherwise the factor is units divided by rate; for
                    // example, a GetRate result of 250 for 100 units gives 1 / 250 * 100 = 0.4.
                    if (IsRateFixed)
                        Corrector = Rate;
                    else
                    {
                        // MyCurrency.NumberOfUnits refers to the currency of the most recent
                        // GetRate call, so it is read right after that call.
                        double RateToBase = MyCurrency.GetRate(ToCurrencyID, DocumentDate, ActiveDatabase);
                        if (RateToBase != 0)
                            Corrector = 1 / RateToBase;
                        if (MyCurrency.NumberOfUnits != 0)
                            Corrector = Corrector * MyCurrency.NumberOfUnits;
                    }
                }
                else
                    if (ToCurrencyID == RegisterCurrenciesID)
                    {
                        // From a foreign currency to the register currency, the factor is the rate
                        // per single unit; for example, 250 for 100 units gives 2.5.
                        Corrector = MyCurrency.GetRate(FromCurrencyID, DocumentDate, ActiveDatabase);
                        if (MyCurrency.NumberOfUnits != 0)
                            Corrector = Corrector / MyCurrency.NumberOfUnits;
                    }
                    else
                        if (IsRateFixed)
                        {
                            // Cross-currency case with a fixed document rate: the source rate is
                            // divided by Rate and then by the source currency's unit count. If
                            // Rate is 0, the factor stays 0.
                            if (Rate != 0)
                                Corrector = MyCurrency.GetRate(FromCurrencyID, DocumentDate, ActiveDatabase) / Rate;
                            if (MyCurrency.NumberOfUnits != 0)
                                Corrector = Corrector / MyCurrency.NumberOfUnits;
                        }
                        else
                        {
                            // Cross-currency case with looked-up rates. GetRate is called for
                            // ToCurrencyID first and for FromCurrencyID second, so NumberOfUnits
                            // afterwards is that of the source currency, unless RateToBase was 0
                            // and the second call was skipped.
                            double RateToBase = MyCurrency.GetRate(ToCurrencyID, DocumentDate, ActiveDatabase);
                            if (RateToBase != 0)
                                Corrector = MyCurrency.GetRate(FromCurrencyID, DocumentDate, ActiveDatabase) / RateToBase;
                            if (MyCurrency.NumberOfUnits != 0)
                                Corrector = Corrector / MyCurrency.NumberOfUnits;
                        }


            return Corrector;
        }
        //---------------------------------------------------------------------------------------------
        public double Amount
        {
            // Recomputes all three totals from ItemsView on every read, skipping deleted rows, so
            // reading Amount or VAT also refreshes the cached _Excise.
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
        /// <summary>
        /// Returns the cached value without recomputing. It reflects the last call that
        /// recalculated the sums, such as reading Amount or VAT, Update or RiseTotalsEvent.
        /// </summary>
        public double Excise
        {
            get
            {
                return _Excise;
            }
        }
        //---------------------------------------------------------------------------------------------
        public int OA_ParentAccountOfSupplierID
        {
            get
            {
                return _OA_ParentAccountOfSupplierID;
            }
            // Resolves the account text for the ID. An empty result means the ID is unknown: the
            // ID stays 0, the text becomes empty, and only non-zero IDs are logged as errors.
            set
            {
                _OA_ParentAccountOfSupplierID = 0;
                _ParentAccountOfSupplier = MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_ParentAccountOfSupplier != "")
                    _OA_ParentAccountOfSupplierID = value;
                else
                {
                    if (value != 0)
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_ParentAccountOfSupplierID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }
        public string ParentAccountOfSupplier
        {
            get
            {
                return _ParentAccountOfSupplier;
            }
            // Looks up the ID by the trimmed account text and assigns it straight to the ID field.
            // When the lookup gives 0, the ID is 0 but the stored account text keeps its previous
            // value.
            set
            {
                _OA_ParentAccountOfSupplierID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_OA_ParentAccountOfSupplierID != 0)
                    _ParentAccountOfSupplier = value.Trim();
                else
                {
                    if (value.Trim() != "")
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[ParentAccountOfSupplier]=" + value.Trim(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }
        public int OA_PurchasedItemReturnAccountID
        {
            get
            {
                return _OA_PurchasedItemReturnAccountID;
            }
            set
            {
                _OA_PurchasedItemReturnAccountID = 0;
                _PurchasedItemReturnAccount = MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_PurchasedItemReturnAccount != "")
                    _OA_PurchasedItemReturnAccountID = value;
                else
                {
                    if (value != 0)
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_PurchasedItemReturnAccountID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }
        public string PurchasedItemReturnAccount
        {
            get
            {
                return _PurchasedItemReturnAccount;
            }
            set
            {
                _OA_PurchasedItemReturnAccountID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_OA_PurchasedItemReturnAccountID != 0)
                    _PurchasedItemReturnAccount = value.Trim();
                else
                {
                    if (value.Trim() != "")
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[PurchasedItemReturnAccount]=" + value.Trim(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }
        public int OA_ExpenseForWriteOffAccountsID
        {
            get
            {
                return _OA_ExpenseForWriteOffAccountsID;
            }
            // Same resolution as OA_ParentAccountOfSupplierID, but an unknown ID is not logged.
            // The text is simply empty and the ID 0.
            set
            {
                _OA_ExpenseForWriteOffAccountsID = 0;
                _ExpenseForWriteOffAccount = MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_ExpenseForWriteOffAccount != "")
                    _OA_ExpenseForWriteOffAccountsID = value;
            }
        }
        public string ExpenseForWriteOffAccount
        {
            get
            {
                return _ExpenseForWriteOffAccount;
            }
            // Goes through the ID property, which also stores the looked-up account text. That
            // text is then overwritten with the trimmed input, so the text is kept even when no
            // account matched and the ID is 0.
            set
            {
                OA_ExpenseForWriteOffAccountsID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                _ExpenseForWriteOffAccount = value.Trim();
            }
        }

        public int OA_ExpenseAccountForFixedAssetWriteOffID
        {
            get
            {
                return _OA_ExpenseAccountForFixedAssetWriteOffID;
            }
            set
            {
                _OA_ExpenseAccountForFixedAssetWriteOffID = 0;
                _ExpenseAccountForFixedAssetWriteOff = MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_ExpenseAccountForFixedAssetWriteOff != "")
                    _OA_ExpenseAccountForFixedAssetWriteOffID = value;
            }
        }
        public string ExpenseAccountForFixedAssetWriteOff
        {
            get
            {
                return _ExpenseAccountForFixedAssetWriteOff;
            }
            // Same pattern as ExpenseForWriteOffAccount: the ID comes from the lookup through the
            // property, and the trimmed text is stored regardless of whether it was found.
            set
            {
                OA_ExpenseAccountForFixedAssetWriteOffID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                _ExpenseAccountForFixedAssetWriteOff = value.Trim();
            }
        }

        public int OA_PayedVATAccountID
        {
            get
            {
                return _OA_PayedVATAccountID;
            }
            set
            {
                _OA_PayedVATAccountID = 0;
                _PayedVATAccount = MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_PayedVATAccount != "")
                    _OA_PayedVATAccountID = value;
                else
                {
                    if (value != 0)
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_PayedVATAccountID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }
        public string PayedVATAccount
        {
            get
            {
                return _PayedVATAccount;
            }
            // Found accounts set both ID and text. A non-blank unknown text is logged and the old
            // text is left in place.
            set
            {
                _OA_PayedVATAccountID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_OA_PayedVATAccountID != 0)
                    _PayedVATAccount = value.Trim();
                else
                {
                    if (value.Trim() != "")
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[PayedVATAccount]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }
        public int OA_PayedExciseAccountsID
        {
            get
            {
                return _OA_PayedExciseAccountsID;
            }
            // Resolves the excise account by ID without logging unknown IDs.
            // CheckInputsForTransaction later requires it only if some line carries excise.
            set
            {
                _OA_PayedExciseAccountsID = 0;
                _PayedExciseAccount = MyDORVOTRO_Tools.GetStringValue(MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_PayedExciseAccount != "")
                    _OA_PayedExciseAccountsID = value;
            }
        }
        public string PayedExciseAccount
        {
            get
            {
                return _PayedExciseAccount;
            }
            // Sets the ID through the lookup property and then keeps the trimmed input text as the
            // account name.
            set
            {
                OA_PayedExciseAccountsID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts", "[Account]=N'" + value.Trim().Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                _PayedExciseAccount = value.Trim();
            }
        }
        public int OwnerVATType
        {
            get
            {
                return _OwnerVATType;
            }
            set
            {
                _OwnerVATType = value;
            }
        }
        /// <summary>
        /// Read-only here. It is set from the seller's VATType by SellerID and SellerCode, or
        /// loaded from the header row by GetProperties.
        /// </summary>
        public int DebitorCreditorVATType
        {
            get
            {
                return _DebitorCreditorVATType;
            }
        }
        //---------------------------------------------------------------------------------------------
        public event TotalsChange TotalsChangedEvent
        {
            // Adds the handler without a lock: it combines delegates from a snapshot and swaps
            // with CompareExchange, retrying if another thread changed the handler between the
            // read and the swap. Removal below follows the same loop.
            add
            {
                TotalsChange InitialHandler = this.TotalsChangedHandler;
                TotalsChange PrevHandler;
                do
                {
                    PrevHandler = InitialHandler;
                    TotalsChange NewHandler = (TotalsChange)Delegate.Combine(PrevHandler, value);
                    InitialHandler = System.Threading.Interlocked.CompareExchange<TotalsChange>(ref this.TotalsChangedHandler, NewHandler, PrevHandler);
                }
                while ((object)InitialHandler != (object)PrevHandler);

            }
            remove
            {
                TotalsChange InitialHandler = this.TotalsChangedHandler;
                TotalsChange PrevHandler;
                do
                {
                    PrevHandler = InitialHandler;
                    TotalsChange NewHandler = (TotalsChange)Delegate.Remove(PrevHandler, value);
                    InitialHandler = System.Threading.Interlocked.CompareExchange<TotalsChange>(ref this.TotalsChangedHandler, NewHandler, PrevHandler);
                }
                while ((object)InitialHandler != (object)PrevHandler);
            }
        }

        /// <summary>
        /// Returns a fresh list table for the operations view, without the related item rows. The
        /// local DataTable_ is a new table and does not touch the document's header field.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable DataTable_ = new DataTable();

            ListFillData(pActiveDataBase, ref DataTable_, SELECT_TOP_RecordsCount, Filter_String, SORT_String, false);

            return DataTable_;
        }
        /// <summary>
        /// Stores the database for later calls and builds one list descriptor, or two when item
        /// rows are wanted, then delegates the reading to ListRefresh.
        /// </summary>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "", bool GetRelatedTableInfo = false)
        {
            ActiveDatabase = pActiveDataBase;

            if (GetRelatedTableInfo)
            {
                // The second slot reads the item view rows of all listed documents, so a report
                // can hold headers and lines together.
                MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
                WorkingDataTableForList = new DataTable[2];
            }
            else
            {
                MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
                WorkingDataTableForList = new DataTable[1];
            }

            // The WHERE set here is replaced in ListRefresh by the permission-filtered version of
            // Filter_String.
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            if (GetRelatedTableInfo)
            {
                MySaveDataToDatabaseForList[1].TableName = "ViewOA_ReturnToSupplierOperationItems";
                MySaveDataToDatabaseForList[1].ID_FieldName = "OA_ManagerialEntriesID";
                MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;
            }

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String, GetRelatedTableInfo);
        }
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String, bool GetRelatedTableInfo = false)
        {
            // The sort is reapplied on every refresh, so a later call with a different SORT_String
            // reorders the list.
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // With no read permission, "1=2" yields an empty table that still has the view's
            // columns, instead of an error.
            if (!ActiveDatabase.IsTableReadable(TableName,ViewName))
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            else
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            if (GetRelatedTableInfo)
            {
                // The compact edition path inlines the view's stored declaration from OA_Views as
                // a derived table. The other path queries the view by name. Both limit item rows
                // to the documents selected by slot 0's WHERE.
                if (ActiveDatabase.isDBCompactEdition)
                {
                    string ViewDescription = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM (" + ViewDescription + ") AS " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                }
                else
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                // Items are ordered by OA_TransactionsID so the lines of one document come
                // together.
                MySaveDataToDatabaseForList[1].ORDERBY_String = MyDORVOTRO_Tools.GlueORDERBY(IDFieldName);
            }


            // A -1 as the first argument is passed on both list reads, while the document loads
            // pass 1 or 0.
            bool ReadResult = MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans,ActiveDatabase.CommandTimeout);
            // On failure the error is logged and the read is retried with "1=2", so the caller
            // still gets the column layout. The function returns false either way.
            if (!ReadResult)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                // The retry can fail too, leaving slot 0 unset. The catch keeps the caller's
                // existing table in that case.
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
                fillAdditionalFields(ref ListDataTable);

            return true;
        }

        /// <summary>
        /// Names the two result tables and puts copies of them into a new ListDataSet. The
        /// ListDataTable argument is left as it is.
        /// </summary>
        private void fillAdditionalFields(ref DataTable ListDataTable)
        {
            ListDataSet = new DataSet();

            WorkingDataTableForList[0].TableName = "ReturnToSupplierOperations";
            WorkingDataTableForList[1].TableName = "ReturnToSupplierOperationsItems";

            ListDataSet.Tables.Add(WorkingDataTableForList[0].Copy());
            ListDataSet.Tables.Add(WorkingDataTableForList[1].Copy());
        }

        /// <summary>
        /// Refreshes a single row of a list already shown. It uses the class's IDFieldName rather
        /// than the ID_FieldName argument, and the ActiveDatabase parameter here hides the field of
        /// the same name.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }
        //---------------------------------------------------------------------------------------------
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            // Loads an existing document, together with its BOTransaction, in update mode. GetByID
            // below does exactly the same.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }
        //---------------------------------------------------------------------------------------------
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            // Same steps as Get. Both entry points exist side by side.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }
        //---------------------------------------------------------------------------------------------
        private bool GetTransactionTypeForReturnToSupplierOperation()
        {
            // The operation type is found by this class's fixed GUID in OA_TransactionTypes. The
            // public OA_TransactionTypesID is overwritten with the result each time this runs.
            OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_TransactionTypesID", "OA_TransactionTypes", "[GUID]=N'" + GUID + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            if (OA_TransactionTypesID == 0)
            {
                ActiveDatabase.ErrorAdd(0, "Can not get data!", "Unable to define transaction type for ReturnToSupplier operations ([GUID]='" + GUID + "') !", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            return true;
        }
        //---------------------------------------------------------------------------------------------
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetBOTransaction = true)
        {
            // Loads the paired accounting transaction first. Duplicate passes false here because
            // it creates a new transaction afterwards instead.
            if (GetBOTransaction)
                if (!BOTransaction.Get(_ID, ActiveDatabase))
                {
                    return false;
                }
            // UpdateAction must be set before ClearPublicVariables, which zeroes _ID only in
            // add-new mode.
            UpdateAction = pUpdateAction;
            ClearPublicVariables();
            // Returns false without logging when the user may not read the table or view.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                return false;
            // Resets all five descriptors so nothing from an earlier load or list call leaks into
            // this read.
            MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
            // _ID is an int, so the WHERE clause is built from digits only.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            //---------------------------------Items--------
            MySaveDataToDatabase[1].TableName = "ViewOA_ReturnToSupplierOperationItems";
            // Item view rows carry display columns such as codes, names and units. They are marked
            // not for update because the editable copy is saved through slot 2.
            MySaveDataToDatabase[1].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[1].WHERE_String = "WHERE OA_TransactionsID = " + _ID;
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            //---------------------------------ItemsDataTable--------
            MySaveDataToDatabase[2].TableName = "OA_ManagerialEntries";
            // Actual OA_ManagerialEntries rows of this document, saved by Update after
            // Fill_ItemsDataTable syncs them from ItemsView.
            MySaveDataToDatabase[2].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[2].WHERE_String = "WHERE OA_TransactionsID = " + _ID;
            MySaveDataToDatabase[2].ViewForPermission = "ViewOA_ManagerialEntries";
            //--------------------------------- 3 -------
            MySaveDataToDatabase[3].TableName = ViewName;
            // The document's own row in the operations view supplies the display names of seller,
            // supplier, cost centre, currency and accounts.
            MySaveDataToDatabase[3].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[3].TableIsNotForUpdate = true;
            //---------------------------------4 -------
            MySaveDataToDatabase[4].SQL_SELECT_String = "SELECT [A].[KeyName],[A].[ValueString] FROM [OA_SystemOptions] AS [A] " +
                                                        "RIGHT JOIN [OA_SystemOptions] AS [B] " +
                                                        "ON [A].[ParentID] = [B].[OA_SystemOptionsID] " +
                                                        "WHERE [B].[SectionName]='Return to supplier operations'";
            // Slot 4 returns the KeyName and ValueString pairs of the "Return to supplier
            // operations" options section, read by FillAccountsProps.
            MySaveDataToDatabase[4].TableIsNotForUpdate = true;

            // The first argument is 1 here and 0 in PrepareNewProperties.
            bool ReadResult = MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            if (!ReadResult)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            //-------------------------------------------------
            DataTable_ = WorkingDataTable[0];
            ItemsView = WorkingDataTable[1];
            ItemsDataTable = WorkingDataTable[2];

            // Handlers are attached to the ItemsView instance just loaded. Each load supplies a
            // new table, so the handlers do not stack up on one table.
            ItemsView.TableNewRow+= new DataTableNewRowEventHandler(OnTableNewRow);
            ItemsView.ColumnChanging += new DataColumnChangeEventHandler(OnColumnChanging);
            ItemsView.RowDeleted+= new DataRowChangeEventHandler(OnRowDelete);

            // A missing header row means the ID does not exist. The handlers are already attached,
            // but the method reports failure.
            if (DataTable_.Rows.Count == 0)
                return false;
            //-------------------------
            if(!System.DBNull.Value.Equals( DataTable_.Rows[0]["DocumentDate"]))
                _DocumentDate = MyDORVOTRO_Tools.GetDateTimeValue((System.DateTime)DataTable_.Rows[0]["DocumentDate"]);
            // Snapshot used by the DocumentDate setter. If the stored date was NULL, this is the
            // server time set by ClearPublicVariables.
            InitDocumentDate = _DocumentDate;

            // DueDate is assigned through the property, which also clears IsDueDateNULL. A NULL
            // column leaves the flag true from ClearPublicVariables.
            if (!System.DBNull.Value.Equals(DataTable_.Rows[0]["DueDate"]))
            {
                IsDueDateNULL = false;
                DueDate = MyDORVOTRO_Tools.GetDateTimeValue((System.DateTime)DataTable_.Rows[0]["DueDate"]);
            }

            // Fields are copied into backing fields directly, bypassing the lookup setters, so
            // loading does no per-field queries and logs no errors for stale references.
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
            InitDocumentNumber = DocumentNumber;
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
            _SellerID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["SellerID"].ToString().Trim());
            _SupplierID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["SupplierID"].ToString().Trim());
            _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CostCentreID"].ToString().Trim());
            _OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CurrenciesID"].ToString().Trim());
            // A document saved without a currency is treated as being in the register currency.
            if (_OA_CurrenciesID == 0)
            {
                _OA_CurrenciesID = ActiveDatabase.RegisterCurrenciesID;
                _Currency = ActiveDatabase.RegisterCurrency;
            }

            _OA_ParentAccountOfSupplierID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_ParentAccountOfSupplierID"].ToString().Trim());
            _OA_PurchasedItemReturnAccountID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_PurchasedItemReturnAccountID"].ToString().Trim());
            _OA_ExpenseForWriteOffAccountsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_ExpenseForWriteOffAccountsID"].ToString().Trim());
            _OA_ExpenseAccountForFixedAssetWriteOffID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_ExpenseAccountForFixedAssetWriteOffID"].ToString().Trim());
            _OA_PayedVATAccountID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_PayedVATAccountID"].ToString().Trim());
            _OA_PayedExciseAccountsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_PayedExciseAccountsID"].ToString().Trim());
            _SupplierAddressesID= MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["SupplierAddressID"].ToString().Trim());
            //--------------------------------------------------
            Receiver=DataTable_.Rows[0]["Receiver"].ToString().Trim();
            ReceiverAddress=DataTable_.Rows[0]["ReceiverAddress"].ToString().Trim();
            _ReceiverAddressesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ReceiverAddressID"].ToString().Trim());

            RS_Waybill_ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["RS_Waybill_ID"].ToString());
            RS_Waybill_Number = MyDORVOTRO_Tools.GetStringValue(DataTable_.Rows[0]["RS_Waybill_Number"].ToString());
            RS_VAT_ID= MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["RS_VAT_ID"].ToString());
            RS_VAT_Number= MyDORVOTRO_Tools.GetStringValue(DataTable_.Rows[0]["RS_VAT_Number"].ToString());
            RS_TaxDocument_ID= MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["RS_TaxDocument_ID"].ToString());
            RS_TaxDocument_Number= MyDORVOTRO_Tools.GetStringValue(DataTable_.Rows[0]["RS_TaxDocument_Number"].ToString());
            //--------------------------------------------------
            _OwnerVATType = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OwnerVATType"].ToString().Trim());
            _DebitorCreditorVATType = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["DebitorCreditorVATType"].ToString().Trim());
            //-------------------------------------------------
            ForceGetProperties(GUID, OA_TransactionTypesID, WorkingDataTable[3], _ID);

            // Display names come from the view row. If the view returned no row even after
            // ForceGetProperties, the names stay empty while the IDs stay loaded.
            if (WorkingDataTable[3].Rows.Count > 0)
            {
                // Read only from the view, so DocumentalConfirm is false for any document whose
                // view row is missing.
                _DocumentalConfirm = MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable[3].Rows[0]["Documental confirm"].ToString().Trim());
                
                _SellerCode = WorkingDataTable[3].Rows[0]["Seller code"].ToString().Trim();
                _SellerName = WorkingDataTable[3].Rows[0]["Seller"].ToString().Trim();

                _SupplierCode = WorkingDataTable[3].Rows[0]["Supplier code"].ToString().Trim();
                _SupplierName = WorkingDataTable[3].Rows[0]["Supplier"].ToString().Trim();

                _CostCentreName = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Cost centre"].ToString().Trim());
                _Currency = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Currency"].ToString().Trim());
                //---------------------
                _ParentAccountOfSupplier = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Parent account of supplier"].ToString().Trim());
                _PurchasedItemReturnAccount = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Purchased item return account"].ToString().Trim());
                _ExpenseForWriteOffAccount = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Expense account for item write off"].ToString().Trim());
                _ExpenseAccountForFixedAssetWriteOff = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Expense account for fixed asset write off"].ToString().Trim());
                _PayedVATAccount = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Payed VAT account"].ToString().Trim());
                _PayedExciseAccount = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Payed excise account"].ToString().Trim());
                //---------------------
            }
            //--------------------------------------------
            if (!FillAccountsProps(WorkingDataTable[4], true))
                return false;
            //-------------------------------------------------

            return true;
        }
        /// <summary>
        /// Refills the view row when the normal view returned nothing for an existing ID, which
        /// happens when the stored transaction type differs from this operation's type. It runs the
        /// view's stored declaration with this class's GUID replaced by the record's type GUID, or
        /// widened to also allow a NULL type.
        /// </summary>
        private void ForceGetProperties(string OperationGUID, int OA_TransactionTypeID, DataTable ViewItemsDatatable, int TransactionsID)
        {
            if (ViewItemsDatatable.Rows.Count == 0)
                if (TransactionsID != 0)
                {
                    // These two lookups use the overload that takes only the compact edition
                    // connection and transaction.
                    string ViewDescription = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                    string TransactionTypeGUID = MyDORVOTRO_Tools.GetValue("[GUID]", "[OA_TransactionTypes]", " [OA_TransactionTypesID] =" + OA_TransactionTypeID, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                    // A record with no transaction type cannot match by GUID, so the declaration
                    // is extended with an OR on a NULL type.
                    if (TransactionTypeGUID.Trim() == "")
                        ViewDescription += " OR [OA_Transactions].[OA_TransactionTypesID] IS NULL";
                    else
                        ViewDescription = ViewDescription.Replace(OperationGUID, TransactionTypeGUID);
                    // Wraps the adjusted declaration as a derived table named like the view and
                    // picks this one transaction.
                    MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT * FROM (" + ViewDescription + ") AS " + ViewName + " WHERE " + ViewName + ".OA_TransactionsID=" + TransactionsID, ViewItemsDatatable, ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                }

        }
        /// <summary>
        /// Starts a blank document ready for editing. Nothing is written until Update.
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(true);
        }
        /// <summary>
        /// Creates an unsaved copy of an existing document: it loads the source's header and lines,
        /// then gives the copy a new accounting transaction, today's server date, the next number,
        /// no confirmation and no external document references.
        /// </summary>
        public bool Duplicate(DataBase pActiveDataBase, int pID)
        {
            ActiveDatabase = pActiveDataBase;
            _ID = pID;
            // Loaded in update mode without BOTransaction, because the copy must not reuse the
            // source's transaction.
            if (!GetProperties(ActionTypeENUM.ActionType_Update,false))
                return false;

            // The new BOTransaction has no entries, so CreateTransaction must run again before the
            // copy has accounting entries.
            BOTransaction.AddNew(ActiveDatabase,false);
            _DocumentDate = MyTools.GetServerDateTime(ActiveDatabase);
            DocumentNumber = GetNewNumericDocumentNumber(_DocumentDate);
            _DocumentalConfirm = false;
            
            RS_Waybill_ID=0;
            RS_Waybill_Number="";
            RS_VAT_ID=0;
            RS_VAT_Number="";
            RS_TaxDocument_ID=0;
            RS_TaxDocument_Number="";


            // _ID 0 together with add-new mode makes Update insert a new record rather than
            // overwrite the source.
            _ID = 0;
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            return true;
        }
        /// <summary>
        /// Resets every header field to the defaults for the current owner and the server date.
        /// GetProperties then overwrites what it loads, and PrepareNewProperties overlays parameter
        /// defaults.
        /// </summary>
        private void ClearPublicVariables()
        {
            // The owner record supplies the default receiver name, address and owner VAT type.
            MyOwner.Get(ActiveDatabase);

            
            // In update and delete modes _ID is kept, because GetProperties still needs it for its
            // WHERE clauses.
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
                _ID = 0;
            _DocumentDate = MyTools.GetServerDateTime(ActiveDatabase);
            InitDocumentDate = _DocumentDate;
            Receiver = MyOwner.Name;
            ReceiverAddress = MyOwner.Address;
            _ReceiverAddressesID = 0;
            _SellerID = 0; _SellerCode = ""; _SellerName = "";
            _SupplierID = 0; _SupplierCode = ""; _SupplierName = "";
            SupplierAddress = ""; _SupplierAddressesID = 0;
            _OA_CostCentreID = 0; _CostCentreName = "";
            _OA_CurrenciesID = 0; _Currency = "";
            //--------------
            _OA_ParentAccountOfSupplierID = 0; _ParentAccountOfSupplier = "";
            _OA_PurchasedItemReturnAccountID = 0; _PurchasedItemReturnAccount = "";
            _OA_ExpenseForWriteOffAccountsID = 0; _ExpenseForWriteOffAccount = "";
            _OA_ExpenseAccountForFixedAssetWriteOffID = 0; _ExpenseAccountForFixedAssetWriteOff = "";
            _OA_PayedVATAccountID = 0; _PayedVATAccount = "";
            _OA_PayedExciseAccountsID = 0; _PayedExciseAccount = "";
            //--------------
            IsRateFixed = false;
            Rate = 0;
            _Amount = 0;
            _VAT = 0;
            _Excise = 0;

            OA_TransactionTypesID = 0;
            DocumentComment = "";
            DocumentNumber = 0;

            // Gives DueDate a sensible value through the property. The property clears
            // IsDueDateNULL, so the next line sets the flag back.
            DueDate = _DocumentDate;

            // A new document has no due date until DueDate is assigned.
            IsDueDateNULL = true;

            RS_Waybill_ID = 0;
            RS_Waybill_Number = "";
            RS_VAT_ID = 0;
            RS_VAT_Number = "";
            RS_TaxDocument_ID = 0;
            RS_TaxDocument_Number = "";

            _DocumentalConfirm = false;
            //---------------------

            _OwnerVATType = (int)MyOwner.VATType;
            // Stays 0 until a seller is set. GenerateVATRate treats 0 like -1.
            _DebitorCreditorVATType = 0;

        }
        /// <summary>
        /// Builds a new document: a fresh BOTransaction, cleared fields, the next number for the
        /// current year, and empty tables with the right columns read from the database.
        /// </summary>
        private bool PrepareNewProperties(bool GetByID)
        {
            BOTransaction.AddNew(ActiveDatabase,false);
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables();
            DocumentNumber = GetNewNumericDocumentNumber(_DocumentDate);
            MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
            // "= 0" matches no record, so the read returns the column layout with no rows.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            //---------------------------------Items--------
            MySaveDataToDatabase[1].TableName = "ViewOA_ReturnToSupplierOperationItems";
            MySaveDataToDatabase[1].ID_FieldName = "OA_ManagerialEntriesID";
            // Both item tables start empty with their column layouts, ready for grid input.
            MySaveDataToDatabase[1].WHERE_String = "WHERE OA_ManagerialEntriesID = 0";
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            //---------------------------------ItemsDataTable--------
            MySaveDataToDatabase[2].TableName = "OA_ManagerialEntries";
            MySaveDataToDatabase[2].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[2].WHERE_String = "WHERE OA_ManagerialEntriesID = 0";
            MySaveDataToDatabase[2].ViewForPermission = "OA_ManagerialEntries";
            //--------------------------------- 3 -------
            MySaveDataToDatabase[3].TableName = "ViewOA_ParametersBrief";
            // Parameters row 1 supplies the default cost centre, register currency, and owner name
            // and address.
            MySaveDataToDatabase[3].ID_FieldName = "OA_ParametersID";
            MySaveDataToDatabase[3].WHERE_String = "WHERE OA_ParametersID = 1";
            MySaveDataToDatabase[3].TableIsNotForUpdate = true;
            //---------------------------------4 -------
            MySaveDataToDatabase[4].SQL_SELECT_String = "SELECT [A].[KeyName],[A].[ValueString] FROM [OA_SystemOptions] AS [A] " +
                                                        "RIGHT JOIN [OA_SystemOptions] AS [B] " +
                                                        "ON [A].[ParentID] = [B].[OA_SystemOptionsID] " +
                                                        "WHERE [B].[SectionName]='Return to supplier operations'";
            MySaveDataToDatabase[4].TableIsNotForUpdate = true;

            // The first argument is 0 here for a new document, versus 1 in GetProperties.
            bool ReadResult = MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            if (!ReadResult)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            //-------------------------------------------------
            DataTable_ = WorkingDataTable[0];
            ItemsView = WorkingDataTable[1];
            ItemsDataTable = WorkingDataTable[2];
            ItemsView.TableNewRow += new DataTableNewRowEventHandler(OnTableNewRow);
            ItemsView.ColumnChanging += new DataColumnChangeEventHandler(OnColumnChanging);
            ItemsView.RowDeleted += new DataRowChangeEventHandler(OnRowDelete);

            // Without the parameters row, the fields keep ClearPublicVariables' defaults, which
            // include Rate 0.
            if (WorkingDataTable[3].Rows.Count > 0)
            {

                _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[3].Rows[0]["OA_CostCentreID"].ToString());
                _CostCentreName = WorkingDataTable[3].Rows[0]["Cost centre name"].ToString();
                _OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[3].Rows[0]["RegisterCurrenciesID"].ToString());
                _Currency = WorkingDataTable[3].Rows[0]["Register currency"].ToString();
                // The register currency converts at 1.
                Rate = 1;

                Receiver=WorkingDataTable[3].Rows[0]["Owner name"].ToString().Trim();
                ReceiverAddress=WorkingDataTable[3].Rows[0]["Owner Address"].ToString().Trim();
            }
            //--
            if (!FillAccountsProps(WorkingDataTable[4], false))
                return false;
            //----
            return true;
        }
        //---------------------------------------------------------------------------------------------
        private bool FillAccountsProps(DataTable ParDT, bool OmmitAccount = false)
        {
            // An empty options section is an error (51208) and aborts loading, even when the
            // accounts would not be used.
            if (ParDT.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51208, "", "", MySaveDataToDatabase[4].SQL_SELECT_String, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            foreach (DataRow oRow in ParDT.Rows)
            {



                // Default account codes are taken from the options only for new documents. A
                // loaded document keeps the accounts stored in its own row.
                if (!OmmitAccount)
                {
                    if (oRow["KeyName"].ToString() == "Parent account of supplier") _ParentAccountOfSupplier = oRow["ValueString"].ToString();
                    if (oRow["KeyName"].ToString() == "Purchased item return account") _PurchasedItemReturnAccount = oRow["ValueString"].ToString();
                    if (oRow["KeyName"].ToString() == "Expense account for item write off") _ExpenseForWriteOffAccount = oRow["ValueString"].ToString();
                    if (oRow["KeyName"].ToString() == "Expense account for fixed asset write off") _ExpenseAccountForFixedAssetWriteOff = oRow["ValueString"].ToString();
                    if (oRow["KeyName"].ToString() == "Payed VAT account") _PayedVATAccount = oRow["ValueString"].ToString();
                    if (oRow["KeyName"].ToString() == "Payed excise account") _PayedExciseAccount = oRow["ValueString"].ToString();
                }
                // Read in both modes, so this flag reflects the current option and not whatever
                // was set when the document was saved.
                if (oRow["KeyName"].ToString() == "Always reflect information in accounting entries after performing a managerial operation") ReflectInformationInEntries = MyDORVOTRO_Tools.GetBooleanValue(oRow["ValueString"].ToString());
            }

            // A loaded document already has its account IDs, so the lookup query below is skipped.
            if (OmmitAccount)
                return true;

            DataTable DTBuf = new DataTable();
            // A single query resolves all six default account codes to IDs. Codes are trimmed and
            // have their quotes doubled inside the N'' literals.
            if (!MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_AccountsID],[Account] FROM [OA_Accounts] WHERE [Account] IN (N'" + _ParentAccountOfSupplier.Trim().Replace("'", "''") + "',N'" + _PurchasedItemReturnAccount.Trim().Replace("'", "''") + "',N'" + _ExpenseForWriteOffAccount.Trim().Replace("'", "''") + "',N'" + _ExpenseAccountForFixedAssetWriteOff.Trim().Replace("'", "''") + "',N'" + _PayedVATAccount.Trim().Replace("'", "''") + "',N'" + _PayedExciseAccount.Trim().Replace("'", "''") + "')", DTBuf, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            // Matching compares the untrimmed stored text, so a code with surrounding spaces in
            // the options matches in SQL but not here and its ID stays 0. Two roles that share a
            // code both receive the same ID.
            foreach (DataRow oRow in DTBuf.Rows)
            {
                if (oRow["Account"].ToString() == _ParentAccountOfSupplier) _OA_ParentAccountOfSupplierID = MyDORVOTRO_Tools.GetIntValue(oRow["OA_AccountsID"].ToString());
                if (oRow["Account"].ToString() == _PurchasedItemReturnAccount) _OA_PurchasedItemReturnAccountID = MyDORVOTRO_Tools.GetIntValue(oRow["OA_AccountsID"].ToString());
                if (oRow["Account"].ToString() == _ExpenseForWriteOffAccount) _OA_ExpenseForWriteOffAccountsID = MyDORVOTRO_Tools.GetIntValue(oRow["OA_AccountsID"].ToString());
                if (oRow["Account"].ToString() == _ExpenseAccountForFixedAssetWriteOff) _OA_ExpenseAccountForFixedAssetWriteOffID = MyDORVOTRO_Tools.GetIntValue(oRow["OA_AccountsID"].ToString());
                if (oRow["Account"].ToString() == _PayedVATAccount) _OA_PayedVATAccountID = MyDORVOTRO_Tools.GetIntValue(oRow["OA_AccountsID"].ToString());
                if (oRow["Account"].ToString() == _PayedExciseAccount) _OA_PayedExciseAccountsID = MyDORVOTRO_Tools.GetIntValue(oRow["OA_AccountsID"].ToString());


            }

            return true;
        }

        /// <summary>
        /// Returns one more than the highest number used by this operation type in the date's
        /// calendar year, or 0 if the type cannot be resolved. For example, if numbers up to 41
        /// exist that year, it returns 42.
        /// </summary>
        public int GetNewNumericDocumentNumber(DateTime DocumentDate)
        {
            int year = DocumentDate.Year;
            // The number range is per transaction type, so the type ID must be known before the
            // query.
            if(!GetTransactionTypeForReturnToSupplierOperation())
                return 0;
            string CommandText = "SELECT MAX(NumericDocumentNumber) FROM [OA_Transactions] WHERE " +
                                                                    "[OA_TransactionTypesID]=" + OA_TransactionTypesID.ToString() +
                                                                    " AND [DocumentDate]>='" + year.ToString() + "-1-1'" +
                                                                    " AND [DocumentDate]<'" + (year + 1).ToString() + "-1-1'";
            // The year range is written as string literals of the form Y-1-1 to (Y+1)-1-1 and
            // compared to DocumentDate in SQL.
            return MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(CommandText, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString()) + 1;
        }
        /// <summary>
        /// Tells whether another document of this type in the same year already uses the number. An
        /// exclusion ID of 0 excludes nothing, which suits a document not yet saved.
        /// </summary>
        public bool AlreadyExistsNumericDocumentNumber(int ExcludeOA_TransactionsID, DateTime DocumentDate, int NumericDocumentNumber)
        {
            int year = DocumentDate.Year;
            if (!GetTransactionTypeForReturnToSupplierOperation())
                return false;
            // COUNT(*) over the same year range that GetNewNumericDocumentNumber uses. Any count
            // above 0 means taken.
            string CommandText = "SELECT COUNT(*) AS CNT FROM [OA_Transactions] WHERE " +
                                                                    "[NumericDocumentNumber]=" + NumericDocumentNumber.ToString() +
                                                                    " AND [OA_TransactionTypesID]=" + OA_TransactionTypesID.ToString() +
                                                                    " AND [DocumentDate]>='" + year.ToString() + "-1-1'" +
                                                                    " AND [DocumentDate]<'" + (year + 1).ToString() + "-1-1'" +
                                                                    (ExcludeOA_TransactionsID == 0 ? "" : "  AND [OA_TransactionsID]<>" + ExcludeOA_TransactionsID.ToString());     
            int CNT=MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(CommandText, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            if (CNT > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Copies all header fields into Rows[0] of DataTable_, turning 0 and empty values into
        /// NULL for the optional foreign keys and references. It fails if no header row is loaded
        /// or the operation type cannot be resolved.
        /// </summary>
        private bool SetProperties()
        {
            if (DataTable_.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51146, "", RecordVisualizer(), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            if (!GetTransactionTypeForReturnToSupplierOperation())
                return false;

            // Documents of this operation are never opening-balance entries.
            DataTable_.Rows[0]["IsStartBalance"] = 0;

            DataTable_.Rows[0]["DocumentDate"] = _DocumentDate;
            DataTable_.Rows[0]["TransactionDate"] = _DocumentDate;
            // BOTransaction's date follows the document date only while it has no entries. Once
            // entries exist, their transaction date is the one CreateTransactionEntries set.
            if (BOTransaction.EntriesListView.Rows.Count == 0)
                BOTransaction.TransactionDate = _DocumentDate;
            // Zero IDs become NULL, so foreign key columns never hold 0.
            if (_SellerID == 0)
                DataTable_.Rows[0]["SellerID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["SellerID"] = _SellerID;

            if (_SupplierID == 0)
                DataTable_.Rows[0]["SupplierID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["SupplierID"] = _SupplierID;

            DataTable_.Rows[0]["SupplierAddress"] = SupplierAddress;

            DataTable_.Rows[0]["Receiver"] = Receiver;
            DataTable_.Rows[0]["ReceiverAddress"] = ReceiverAddress;
            DataTable_.Rows[0]["DocumentComment"] = DocumentComment;
            DataTable_.Rows[0]["NumericDocumentNumber"] = DocumentNumber;
            //---------------------
            if (_ReceiverAddressesID == 0)
                DataTable_.Rows[0]["ReceiverAddressID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["ReceiverAddressID"] = _ReceiverAddressesID;
            if (_SupplierAddressesID == 0)
                DataTable_.Rows[0]["SupplierAddressID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["SupplierAddressID"] = _SupplierAddressesID;
            if (_OA_CostCentreID == 0)
                DataTable_.Rows[0]["OA_CostCentreID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_CostCentreID"] = _OA_CostCentreID;
            if (_OA_CurrenciesID == 0)
                DataTable_.Rows[0]["OA_CurrenciesID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_CurrenciesID"] = _OA_CurrenciesID;
            DataTable_.Rows[0]["Rate"] = Rate;
            DataTable_.Rows[0]["IsRateFixed"] = IsRateFixed;
            DataTable_.Rows[0]["Amount"] = _Amount;
            DataTable_.Rows[0]["VAT"] = _VAT;
            DataTable_.Rows[0]["Excise"] = _Excise;

            DataTable_.Rows[0]["OA_TransactionTypesID"] = OA_TransactionTypesID;

            // These read the public getters, which return the same backing fields used elsewhere.
            if (OA_ParentAccountOfSupplierID == 0)
                DataTable_.Rows[0]["OA_ParentAccountOfSupplierID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_ParentAccountOfSupplierID"] = OA_ParentAccountOfSupplierID;
            if (OA_PurchasedItemReturnAccountID == 0)
                DataTable_.Rows[0]["OA_PurchasedItemReturnAccountID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_PurchasedItemReturnAccountID"] = OA_PurchasedItemReturnAccountID;
            if (OA_ExpenseForWriteOffAccountsID == 0)
                DataTable_.Rows[0]["OA_ExpenseForWriteOffAccountsID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_ExpenseForWriteOffAccountsID"] = OA_ExpenseForWriteOffAccountsID;

            if (OA_ExpenseAccountForFixedAssetWriteOffID == 0)
                DataTable_.Rows[0]["OA_ExpenseAccountForFixedAssetWriteOffID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_ExpenseAccountForFixedAssetWriteOffID"] = OA_ExpenseAccountForFixedAssetWriteOffID;
            
            if (OA_PayedVATAccountID == 0)
                DataTable_.Rows[0]["OA_PayedVATAccountID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_PayedVATAccountID"] = OA_PayedVATAccountID;
            if (OA_PayedExciseAccountsID == 0)
                DataTable_.Rows[0]["OA_PayedExciseAccountsID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["OA_PayedExciseAccountsID"] = OA_PayedExciseAccountsID;
            //------------------
            if (RS_Waybill_ID == 0)
                DataTable_.Rows[0]["RS_Waybill_ID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["RS_Waybill_ID"] = RS_Waybill_ID;
            // An empty reference number is stored as NULL, matching how 0 IDs are treated above.
            if (RS_Waybill_Number == "")
                DataTable_.Rows[0]["RS_Waybill_Number"] = DBNull.Value;
            else
                DataTable_.Rows[0]["RS_Waybill_Number"] = RS_Waybill_Number;
            if (RS_VAT_ID == 0)
                DataTable_.Rows[0]["RS_VAT_ID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["RS_VAT_ID"] = RS_VAT_ID;
            if (RS_VAT_Number == "")
                DataTable_.Rows[0]["RS_VAT_Number"] = DBNull.Value;
            else
                DataTable_.Rows[0]["RS_VAT_Number"] = RS_VAT_Number;
            if (RS_TaxDocument_ID == 0)
                DataTable_.Rows[0]["RS_TaxDocument_ID"] = DBNull.Value;
            else
                DataTable_.Rows[0]["RS_TaxDocument_ID"] = RS_TaxDocument_ID;
            if (RS_TaxDocument_Number == "")
                DataTable_.Rows[0]["RS_TaxDocument_Number"] = DBNull.Value;
            else
                DataTable_.Rows[0]["RS_TaxDocument_Number"] = RS_TaxDocument_Number;
            //------------------
            DataTable_.Rows[0]["DebitorCreditorVATType"] = _DebitorCreditorVATType;
            DataTable_.Rows[0]["OwnerVATType"] = _OwnerVATType;
            //------------------
            if (IsDueDateNULL)
                DataTable_.Rows[0]["DueDate"] = DBNull.Value;
            else
                DataTable_.Rows[0]["DueDate"] = DueDate;
            //------------------

            return true;
        }
        /// <summary>
        /// Saves the document and its accounting transaction as one unit. The checks run before the
        /// database transaction is opened, and every failure after DB_BeginTransaction rolls it
        /// back before returning false.
        /// </summary>
        public bool Update()
        {
            // Totals are recomputed from the current lines first, so the header row gets Amount,
            // VAT and Excise that match ItemsView.
            CalculateAmountAndExpenceSums(ref _Amount, ref _VAT, ref _Excise);
            if (!SetProperties())
                return false;
            // The permission check sees the header row already filled by SetProperties.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;
            if (!CheckProperties(UpdateAction))
                return false;

            // If a transaction is already open on the connection, IsExternalDBTransaction records
            // this, and the rollback and commit calls receive the flag.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Runs while ItemsDataTable still holds the previously saved lines, so every fixed
            // asset that was on the document gets its close date cleared before the current lines
            // set it again.
            if (!Release_AssetsInformation())
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }

            //----------------------ITEMS BEGIN------------------------
            BOTransaction.ActionSource = GetType().Name;
            // Saves the accounting transaction first, because its ID becomes the document's ID and
            // the item rows need OA_EntriesID values from its entries.
            if (!BOTransaction.Update(true, false))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }
            // For a new document, this is the first point where the real OA_TransactionsID is
            // known.
            _ID = BOTransaction.ID;
            WorkingDataTable[0].Rows[0][IDFieldName] = _ID;
            
            // Links each item line to its accounting entry. CreateTransactionEntries stores the
            // line's row index in ManagerialSequenceNumber, so row i finds its entry with value i.
            // Summary entries carry -1 and match no line.
            if (BOTransaction.EntriesListView.Columns.Contains("ManagerialSequenceNumber") && ItemsView.Rows.Count>0)
                for (int i = 0; i < ItemsView.Rows.Count; i++)
                {
                    DataRow[] krRows= BOTransaction.EntriesListView.Select("[ManagerialSequenceNumber] = '" + i.ToString() + "'");
                    if (krRows.Length > 0)
                        ItemsView.Rows[i]["OA_EntriesID"] = krRows[0]["OA_EntriesID"];
                }
            
            
            // Syncs the editable lines into the OA_ManagerialEntries table, keyed by
            // OA_ManagerialEntriesID.
            Fill_ItemsDataTable("OA_ManagerialEntriesID");
            //----------------------ITEMS END------------------------
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            // Saves slot 0 and its related tables with the permissions set just above. The first
            // argument is 1 here and 2 in RealDelete.
            bool SaveResult = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(1, ref _ID, -1, "",
                                                                       MySaveDataToDatabase,
                                                                       WorkingDataTable,
                                                                       ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                                                                       ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
                                                                       ActiveDatabase.CommandTimeout,
                                                                       ActiveDatabase.MakeActionLog,
                                                                       ActiveDatabase.OA_UsersID,GetType().Name);
            if (!SaveResult)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Accounting", 0);
                return false;
            }
            // Close dates are set only after the lines are saved, from the current ItemsView rows.
            if (!Fill_AssetsInformation())
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }   
   
            // Committing is the last step, so a failed asset update leaves nothing half-written.
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }
        /// <summary>
        /// Marks every fixed asset line (Item type 1) as closed on the document date. Without
        /// accounting entries, nothing is changed.
        /// </summary>
        private bool Fill_AssetsInformation()
        {
            // Without accounting entries the return is not posted, so no asset is closed.
            if (BOTransaction.EntriesListView.Rows.Count == 0)
                return true;
            for (int i = 0; i < ItemsView.Rows.Count; i++)
            {
                // Item type is compared as text, so "1" selects fixed assets in ItemsView's "Item
                // type" column.
                if (ItemsView.Rows[i]["Item type"].ToString() == "1")
                {
                    if(!MyFixedAssets.GetByID(MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_ItemsID"].ToString()),ActiveDatabase))
                        return false;
                    MyFixedAssets.IsCloseDateNULL = false;
                    MyFixedAssets.CloseDate = _DocumentDate;

                    if(!MyFixedAssets.Update())
                        return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Reopens the fixed assets on the saved lines by making their close date NULL again.
        /// Update and RealDelete call it before anything else is written.
        /// </summary>
        private bool Release_AssetsInformation()
        {
            // HasEntries is asked here, while Fill_AssetsInformation counts EntriesListView rows.
            // Both skip the asset changes for a document that was never posted.
            if (!BOTransaction.HasEntries)
            {
                return true;
            }
            for (int i = 0; i < ItemsDataTable.Rows.Count; i++)
            {
                // ItemsDataTable uses the column name "ItemType", not the view's "Item type".
                if (ItemsDataTable.Rows[i]["ItemType"].ToString() == "1")
                {
                    if (!MyFixedAssets.GetByID(MyDORVOTRO_Tools.GetIntValue(ItemsDataTable.Rows[i]["OA_ItemsID"].ToString()), ActiveDatabase))
                        return false;
                    MyFixedAssets.IsCloseDateNULL = true;
                    if (!MyFixedAssets.Update())
                        return false;
                }
            }
            return true;
        }
        //---------------------------------------------------------------------------------------------
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            // The document and its transaction are loaded in delete mode first, so RealDelete has
            // the rows and related lines it needs.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            if (!GetProperties(ActionTypeENUM.ActionType_Delete))
                return false;
            return RealDelete();
        }
        /// <summary>
        /// Deletes the document and then its accounting transaction within one database
        /// transaction, after reopening the fixed assets the document had closed.
        /// </summary>
        private bool RealDelete()
        {
            UpdateAction = ActionTypeENUM.ActionType_Delete;

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;


            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Applies the delete permissions to the descriptors before the asset updates and the
            // save call.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            if (!Release_AssetsInformation())
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }

            // Slot 0 is flagged so the save only checks permissions on the header instead of
            // deleting it through the descriptor. The header row itself is removed by
            // BOTransaction.Delete with the same ID.
            MySaveDataToDatabase[0].OnlyCheckPermissions = true;

            //----------------------MAIN------------------------
            bool SaveResult = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(2, ref _ID, -1, "Code",
                                                                       MySaveDataToDatabase,
                                                                       WorkingDataTable,
                                                                       ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans,
                                                                       ActiveDatabase.DBConnection, ActiveDatabase.oTrans,
                                                                       ActiveDatabase.CommandTimeout,
                                                                       ActiveDatabase.MakeActionLog,
                                                                       ActiveDatabase.OA_UsersID, GetType().Name);
            if (!SaveResult)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                return false;
            }
            //----------------------ITEMS BEGIN------------------------
            BOTransaction.ActionSource = GetType().Name;
            // Deleting the transaction last means a failed document-side step never leaves a
            // document without its transaction.
            if (!BOTransaction.Delete(_ID, ActiveDatabase))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }

            //----------------------ITEMS END------------------------
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }

        //---------------------------------------------------------------------------------------------
        public DataTable GetDataTableItems()
        {
            // Returns the live ItemsView instance, so edits by the caller go through the attached
            // handlers.
            return ItemsView;
        }
        //---------------------------------------------------------------------------------------------
        private string RecordVisualizer()
        {
            // Prefix for error messages. For example, ID 57 with number 12 gives
            // "OA_TransactionsID=57 [12]" followed by a newline.
            return IDFieldName + "=" + _ID.ToString() + " [" + DocumentNumber + "]\n";
        }
        //---------------------------------------------------------------------------------------------
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            // Evaluation copies are limited to 200 non-opening-balance transactions. Adding is
            // refused once 200 exist, and updating only above 200, so the 200th document can still
            // be edited.
            if (ActiveDatabase.EvaluationCopy)
                if (UpdateAction != ActionTypeENUM.ActionType_Delete)
                {
                    string TransactionCount = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_Transactions WHERE IsStartBalance=0", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    // This query uses ConnectionTimeout, not CommandTimeout.
                    if ((UpdateAction == ActionTypeENUM.ActionType_Addnew && MyDORVOTRO_Tools.GetIntValue(TransactionCount) >= 200) || (UpdateAction == ActionTypeENUM.ActionType_Update && MyDORVOTRO_Tools.GetIntValue(TransactionCount) > 200))
                    {
                        ActiveDatabase.ErrorAdd(51205, "", "<T>You have reached the maximum number of transactions allowed.</T> (200)", "", ErrorTypeENUM.ErrorType_Permission, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                        return false;
                    }
                }
            if (!IsDueDateNULL)
            {
                // Only dates are compared, so a due date on the same day as the document is
                // accepted whatever the times are.
                DateTime AdjoindDate = DueDate;
                // For example, a due date one day before the document date is rejected with error
                // 51234 and stops the save.
                if (AdjoindDate.Date < DocumentDate.Date)
                {
                    ActiveDatabase.ErrorAdd(51234, "", "<T>Due date</T> [" + DueDate.ToString("dd.MM.yyyy") + "] < <T>Document date</T> [" + DocumentDate.ToString("dd.MM.yyyy"), "", ErrorTypeENUM.ErrorType_Permission, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }

            return true;
        }
        //---------------------------------------------------------------------------------------------
        private void RiseTotalsEvent()
        {
            // With no subscriber, nothing is done, including the AcceptChanges below.
            if (TotalsChangedHandler != null)
            {
                // Commits pending row changes in ItemsView before summing. Deleted rows are
                // removed, and all other rows become Unchanged as a side effect of raising the
                // event.
                ItemsView.AcceptChanges();
                CalculateAmountAndExpenceSums(ref _Amount, ref _VAT, ref _Excise);
                TotalsChangedHandler(_Amount,_VAT,_Excise);
            }
        }
        /// <summary>
        /// Sums Amount, VAT and Excise over all non-deleted ItemsView rows into the three ref
        /// arguments. Its parameter names hide the fields inside the method, but callers usually
        /// pass the fields themselves.
        /// </summary>
        public void CalculateAmountAndExpenceSums(ref double Amount, ref double _VAT, ref double _Excise)
        {
            Amount = 0;
            _VAT = 0;
            _Excise = 0;
            foreach (DataRow Row in ItemsView.Rows)
            {
                // A deleted row's current values cannot be read, so the check keeps both the sum
                // and the code safe.
                if (Row.RowState != DataRowState.Deleted)
                {
                    Amount = Amount + MyDORVOTRO_Tools.GetDoubleValue(Row["Amount"].ToString().Trim());
                    _VAT = _VAT + MyDORVOTRO_Tools.GetDoubleValue(Row["VAT"].ToString().Trim());
                    _Excise = _Excise + MyDORVOTRO_Tools.GetDoubleValue(Row["Excise"].ToString().Trim());
                }
            }
        }
        //---------------------------------------------------------------------------------------------
        private void OnRowDelete(object sender, DataRowChangeEventArgs args)
        {
            // Raised after the row is deleted, so the totals already exclude it when subscribers
            // are notified.
            RiseTotalsEvent();
            // AcceptChanges drops the deleted row from Rows, so the loop below renumbers only the
            // rows that remain.
            ItemsView.AcceptChanges();
            //recalculation of SequenceNumber
            for (int i = 0; i < ItemsView.Rows.Count; i++)
            {
                int j = i + 1;
                ItemsView.Rows[i]["SequenceNumber"] = j;
            }
            // For example, rows numbered 1, 2, 3 with row 2 deleted become 1 and 2. The second
            // AcceptChanges keeps this renumbering from showing up as pending edits.
            ItemsView.AcceptChanges();
        }
        //---------------------------------------------------------------------------------------------
        private void OnTableNewRow(object sender, DataTableNewRowEventArgs args)
        {
            // The flag makes OnColumnChanging ignore the SequenceNumber write.
            ResetingFlag = true;
            // The new row is not in Rows yet when TableNewRow fires, so with three existing rows
            // it gets 4.
            int j = ItemsView.Rows.Count + 1;
            args.Row["SequenceNumber"] = j;
            ResetingFlag = false;
        }
        //---------------------------------------------------------------------------------------------
        private int GenerateVATRate(int OwnerVATType, int ItemVATType, int DebitorCreditorVATType)
        {
            // Returns 18 only when the owner and the item both have VAT type 0 and the seller's
            // type is -1 or 0; otherwise it returns 0. The VAT amount is later taken out of the
            // line amount at this rate.
            if (OwnerVATType == 0 && ItemVATType == 0 && (DebitorCreditorVATType == -1 || DebitorCreditorVATType == 0))
                return VATRate;
            return 0;
        }
        /// <summary>
        /// Removes VAT from a price only when a seller is set, the owner and item types are 0, and
        /// the seller's type is 1 or 2. For example, 118 becomes 100. All other cases return the
        /// price unchanged.
        /// </summary>
        private double GeneratePriceWithoutVAT(int OwnerVATType, int ItemVATType, int DebitorCreditorVATType, double Price)
        {
            // Reads the SellerID getter, which has no side effects.
            if (SellerID == 0)
                return Price;
            // These seller types are the opposite of GenerateVATRate's -1 and 0. A row whose price
            // is reduced here gets rate 0, and a row that gets rate 18 keeps its price.
            if (!(OwnerVATType == 0 && ItemVATType == 0 && (DebitorCreditorVATType == 1 || DebitorCreditorVATType == 2)))
                return Price;
            return Price / (1 + (double)VATRate / 100);
        }
        //---------------------------------------------------------------------------------------------
        private void OnColumnChanging(object sender, DataColumnChangeEventArgs args)
        {
            // Filled by SetUnit or SetOA_StockUnitsID. They stay 1 for other columns, so the price
            // scaling below leaves prices unchanged unless a unit lookup set them.
            double PrevRate = 1;
            double NewRate = 1;
            // Writes made inside this handler raise ColumnChanging again. The flag makes those
            // nested calls return at once, so each edit is processed once.
            if (ResetingFlag) return;
            try
            {
                switch (args.Column.ColumnName)
                {
                    // Choosing an item fills the row from the item, adjusts the price for VAT,
                    // recomputes excise, amount, rate and VAT, and tells subscribers the totals
                    // changed.
                    case "OA_ItemsID":
                        // On failure the proposed value is replaced by the row's current value.
                        // SetOA_ItemsID has already written the cleared or new ID into that value.
                        if (!SetOA_ItemsID(args.ProposedValue.ToString(), args.Row))
                        {
                            // The flag is set again because a failed SetOA_ItemsID may not have
                            // left it set. The next line sets it regardless.
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        // Every write to the row below is a nested change that must be skipped.
                        ResetingFlag = true;
                        // The row price is converted to a net price when the VAT types call for
                        // it, as in GeneratePriceWithoutVAT.
                        args.Row["Price"] = GeneratePriceWithoutVAT(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType, MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()));
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) != 0)
                        {
                            // With no quantity, excise and amount keep their old values. For
                            // example, quantity 10 at excise rate 0.5 gives 5.00.
                            args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString()), 2);
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()), 2);
                        }
                        args.Row["VAT"] = 0;
                        // The VAT rate is re-derived from the owner, item and seller VAT types
                        // every time the item changes.
                        args.Row["VATRate"] = GenerateVATRate(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType);
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString()) != 0)
                        {
                            // VAT is taken out of an amount that already includes it: Amount / (1
                            // + 100 / rate). For example, 118 at 18 gives 118 / 6.5556 = 18.00.
                            args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())), 2);
                        }
                        
                        RiseTotalsEvent();
                        break;
                    // Same steps as the OA_ItemsID case, but the item is found from the typed
                    // code, which can also be a weighted code.
                    case "Code":
                        // SetItem returns false after a weighted-code match on purpose. The
                        // proposed text is then replaced by the row's value, which SetOA_ItemsID
                        // has set to the item's own code.
                        if (!SetItem(args.ProposedValue.ToString(), args.Row))
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        ResetingFlag = true;
                        args.Row["Price"] = GeneratePriceWithoutVAT(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType, MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()));
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) != 0)
                        {
                            args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString()), 2);
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()), 2);
                        }
                        args.Row["VAT"] = 0;
                        args.Row["VATRate"] = GenerateVATRate(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType);
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString()) != 0)
                        {
                            args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())), 2);
                        }
                        
                        RiseTotalsEvent();
                        break;
                    // Changing the unit rescales the price by the two unit measures and recomputes
                    // amount and VAT at the existing VAT rate.
                    case "Unit":
                        if (!SetUnit(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        ResetingFlag = true;
                        // The price is converted back to the standard unit and then into the new
                        // unit. For example, 10 per piece with piece as the standard unit
                        // (PrevRate 1) and a box of 12 (NewRate 12) becomes 120.
                        args.Row["Price"] = MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()) / PrevRate * NewRate;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) != 0)
                        {
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()), 2);
                        }
                        args.Row["VAT"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString()) != 0)
                        {
                            args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())), 2);
                        }
                        RiseTotalsEvent();
                        break;
                    // Same as the Unit case, but the new unit arrives as an ID. SetOA_StockUnitsID
                    // also writes the unit name into the row.
                    case "OA_StockUnitsID":
                        if (!SetOA_StockUnitsID(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        ResetingFlag = true;
                        args.Row["Price"] = MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()) / PrevRate * NewRate;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) != 0)
                        {
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()), 2);
                        }
                        args.Row["VAT"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString()) != 0)
                        {
                            args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())), 2);
                        }
                        RiseTotalsEvent();
                        break;
                    // A quantity change updates the register-unit quantity, then excise, amount
                    // and VAT.
                    case "Quantity":
                        ResetingFlag = true;
                        // The value is written here so that the calculations below read the new
                        // quantity while the event is still pending.
                        args.Row["Quantity"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString());
                        // Runs only for items with a double registration unit, and converts the
                        // new quantity with the average ratio of earlier entries.
                        CalculateStock(args.ProposedValue.ToString(), args.Row);
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) != 0)
                        {
                            args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString()), 2);
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()), 2);
                        }
                        args.Row["VAT"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString()) != 0)
                        {
                            args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())), 2);
                        }
                        RiseTotalsEvent();
                        break;
                    // Price edits keep quantity and recompute amount and VAT. With quantity 0 the
                    // amount is left unchanged.
                    case "Price":
                        ResetingFlag = true;
                        args.Row["Price"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString());
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) != 0)
                        {
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()), 2);
                        }
                        args.Row["VAT"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString()) != 0)
                        {
                            args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())), 2);
                        }
                        RiseTotalsEvent();
                        break;
                    // Amount edits derive the price as amount / quantity. For example, 100 over 4
                    // units gives 25, and with quantity 0 the price becomes 0.
                    case "Amount":
                        ResetingFlag = true;
                        args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString()), 2);
                        args.Row["Price"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) != 0)
                        {
                            // The price is not rounded here, while the amount is rounded to two
                            // decimals.
                            args.Row["Price"] = MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString());
                        }
                        args.Row["VAT"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString()) != 0)
                        {
                            args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())), 2);
                        }
                        RiseTotalsEvent();
                        break;
                    // Only excise follows an excise rate change. Amount and VAT are untouched.
                    case "ExciseRate":
                        ResetingFlag = true;
                        args.Row["ExciseRate"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString());
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) != 0)
                        {
                            args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString()), 2);
                        }
                        RiseTotalsEvent();
                        break;
                    // Editing excise directly derives its rate per unit. For example, 5 for 10
                    // units gives 0.5.
                    case "Excise":
                        ResetingFlag = true;
                        args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString()), 2);
                        args.Row["ExciseRate"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString())!=0)
                        {
                            args.Row["ExciseRate"] = MyDORVOTRO_Tools.GetDoubleValue(args.Row["Excise"].ToString())/ MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString());
                        }
                        // This branch clears the flag itself and does not raise the totals event,
                        // unlike the neighbouring cases.
                        ResetingFlag = false;
                        break;
                    // Only the VAT of this row is recomputed. The price and amount stay as they
                    // are.
                    case "VATRate":
                        ResetingFlag = true;
                        args.Row["VATRate"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString());
                        //recalculating amounts for current row
                        args.Row["VAT"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString()) != 0)
                        {
                            args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())), 2);
                        }
                        RiseTotalsEvent();
                        break;
                    // A manually typed VAT is kept as entered, rounded to two decimals, and is not
                    // checked against the rate.
                    case "VAT":
                        ResetingFlag = true;
                        args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString()), 2);
                        RiseTotalsEvent();
                        break;
                    // A supplier's own item code can fill an empty line from the most recent
                    // earlier document of the same supplier that used that code.
                    case "Supplier item code":
                        // Nothing is done when the code did not actually change.
                        if (args.ProposedValue.ToString() != args.Row["Supplier item code"].ToString())
                        {
                            if (args.ProposedValue.ToString().Trim() == "")
                            {
                                args.Row["Supplier item name"] = "";
                                args.Row["Supplier item unit"] = "";                    
                            }
                            else
                            {
                                // A line that already has an item keeps it. Only the code text
                                // changes.
                                int OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(args.Row["OA_ItemsID"].ToString());
                                if (OA_ItemsID == 0)
                                {
                                    ResetingFlag = true;
                                    // Copies item, unit, price, rates, type and account from the
                                    // previous document. These are nested writes, so the derived
                                    // recalculations of the other cases do not run.
                                    DataTable SellerItemDT = GetDataTableBySupplierIDAndItemCode(SupplierID, args.ProposedValue.ToString(), ActiveDatabase);
                                    if (SellerItemDT.Rows.Count > 0)
                                    {
                                        args.Row["OA_ItemsID"] = SellerItemDT.Rows[0]["OA_ItemsID"];
                                        args.Row["OA_StockUnitsID"] = SellerItemDT.Rows[0]["OA_StockUnitsID"];
                                        args.Row["Supplier item name"] = SellerItemDT.Rows[0]["Seller item"];
                                        args.Row["Supplier item unit"] = SellerItemDT.Rows[0]["Seller unit"];
                                        args.Row["Supplier item VAT type"] = SellerItemDT.Rows[0]["SupplierItemVATType"];
                                        args.Row["Code"] = SellerItemDT.Rows[0]["Item code"];
                                        args.Row["Item"] = SellerItemDT.Rows[0]["Item name"];
                                        args.Row["Unit"] = SellerItemDT.Rows[0]["Stock unit"];
                                        args.Row["Price"] = SellerItemDT.Rows[0]["Price"];
                                        args.Row["VATRate"] = SellerItemDT.Rows[0]["VATRate"];
                                        args.Row["ExciseRate"] = SellerItemDT.Rows[0]["ExciseRate"];
                                        args.Row["Item type"] = SellerItemDT.Rows[0]["Item type"];
                                        args.Row["Item VAT type"] = SellerItemDT.Rows[0]["VAT type"];
                                        args.Row["OA_AccountsID"] = SellerItemDT.Rows[0]["OA_AccountsID"];
                                        args.Row["Register parent account"] = SellerItemDT.Rows[0]["Account"];
                                        
                                    }
                                }
                            }
                        }
                        break;
                    // The typed account code is resolved to an ID. An unknown code blanks the
                    // text, and the ID from the failed lookup stays in the row.
                    case "Register parent account":
                        ResetingFlag = true;
                        // The text passes through CorrectForTSQLLike before being embedded,
                        // although the comparison is an equality test.
                        args.Row["OA_AccountsID"] = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [Account] = N'" + MyDORVOTRO_Tools.CorrectForTSQLLike(args.ProposedValue.ToString()) + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                        if (MyDORVOTRO_Tools.GetIntValue(args.Row["OA_AccountsID"].ToString()) == 0)
                            args.Row["Register parent account"] = "";
                        else
                            args.Row["Register parent account"] = args.ProposedValue.ToString();
                        break;
                    // Setting the account ID fills the account text from OA_Accounts. The ID
                    // itself is stored as parsed.
                    case "OA_AccountsID":
                        ResetingFlag = true;
                        args.Row["Register parent account"] = MyDORVOTRO_Tools.GetValue("SELECT [Account] FROM [OA_Accounts] WHERE [OA_AccountsID] = " + MyDORVOTRO_Tools.GetIntValue(args.ProposedValue.ToString()).ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                        args.Row["OA_AccountsID"] = MyDORVOTRO_Tools.GetIntValue(args.ProposedValue.ToString());
                        break;
                    // Item type and supplier VAT type only trigger a totals event. No amounts
                    // change.
                    case "Item type":
                        ResetingFlag = true;
                        args.Row["Item type"] = args.ProposedValue;
                        RiseTotalsEvent();
                        break;
                    case "Supplier item VAT type":
                        ResetingFlag = true;
                        args.Row["Supplier item VAT type"] = args.ProposedValue;
                        RiseTotalsEvent();
                        break;
                }
            }
            catch
            {
            }
            // Any exception in the switch is swallowed by the empty catch above, and the flag is
            // still cleared here so later edits are processed.
            ResetingFlag = false;
        }
        /// <summary>
        /// Converts a quantity into the register unit for items with a double registration unit.
        /// For other items it sets the register quantity to 0.
        /// </summary>
        private void CalculateStock(string NewValue, DataRow CurrentRow)
        {
            // Items without a second unit need no conversion.
            if (!MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Has a double registration unit"].ToString()))
            {
                CurrentRow["Quantity in register unit"] = 0;
                return;
            }
            double StockVal = 0;
            // The account of this particular item is derived from the row's parent account. The
            // cost centre group is read so that stock can be averaged across the whole group when
            // there is one.
            CalculateAvarageStockByQuantity(MyAccount.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_AccountsID"].ToString()), AccountCategoryENUM.Item,
                                                                         MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()), ActiveDatabase, true, false),
                                                                                _OA_CostCentreID,
                                                                                MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_CostCentreGroupID", "OA_CostCentre", "WHERE OA_CostCentreID=" + _OA_CostCentreID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans)),
                                                                                MyDORVOTRO_Tools.GetDoubleValue(NewValue),
                                                                                ref StockVal);
            CurrentRow["Quantity in register unit"] = StockVal;
        }
        /// <summary>
        /// Converts a quantity with the ratio of summed Stock to summed Quantity over earlier
        /// entries on the item's account. For example, 5 with sums of 30 and 10 gives 15. If either
        /// sum is 0, the result is 0, and the return value is always true.
        /// </summary>
        private bool CalculateAvarageStockByQuantity(int OA_AccountsID, int OA_CostCentreID, int OA_CostCentreGroupID, double Quantity, ref double Stock)
        {
            Stock = 0;
            DataTable StockDT = new DataTable();
            MyDORVOTRO_Tools.FillDataTableFromDatabase(AvarageStockSQL_Command_FromPrevTrnsaction(OA_AccountsID,OA_CostCentreID,OA_CostCentreGroupID), StockDT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (StockDT.Rows.Count != 0)
                if (MyDORVOTRO_Tools.GetDoubleValue(StockDT.Rows[0]["Stock"].ToString()) != 0 && MyDORVOTRO_Tools.GetDoubleValue(StockDT.Rows[0]["Quantity"].ToString()) != 0)
                {
                    // Rounded to eight decimals here, and the second rounding below leaves the
                    // value unchanged.
                    Stock = Math.Round(Quantity * MyDORVOTRO_Tools.GetDoubleValue(StockDT.Rows[0]["Stock"].ToString()) / MyDORVOTRO_Tools.GetDoubleValue(StockDT.Rows[0]["Quantity"].ToString()),8);
                }

            Stock = Math.Round(Stock, 8);
            return true;
        }
        /// <summary>
        /// Builds the sum query. With a cost centre group, it sums every cost centre in the group
        /// but leaves out transfers within the group. Without one, it uses only the given cost
        /// centre.
        /// </summary>
        private string AvarageStockSQL_Command_FromPrevTrnsaction(int OA_AccountsID, int OA_CostCentreID, int OA_CostCentreGroupID)
        {
            // Transfers within a group only move stock between its members, so counting them would
            // distort the group's averages.
            if (OA_CostCentreGroupID>0)
                return "SELECT SUM([E].[Stock]) as [Stock],SUM([E].[Quantity]) as [Quantity] FROM [OA_CostCentre] AS [W] INNER JOIN ([OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] " + GetTransactionJoin() + ")ON [W].[OA_CostCentreID]=[E].[OA_CostCentreID] AND [W].[OA_CostCentreGroupID]=" + OA_CostCentreGroupID + " WHERE ([E].[TransferWithinCostCentreGroup]=0 OR [E].[TransferWithinCostCentreGroup] IS NULL) AND [E].[OA_AccountsID]=" + OA_AccountsID;
            return "SELECT SUM([E].[Stock]) as [Stock],SUM([E].[Quantity]) as [Quantity] FROM [OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] " + GetTransactionJoin() + "WHERE [E].[OA_AccountsID]=" + OA_AccountsID + " AND [E].[OA_CostCentreID]=" + OA_CostCentreID;
        }
        /// <summary>
        /// Limits the sums to non-delayed transactions before this document. A saved document
        /// counts earlier dates other than itself, plus the same date with a lower ID. An unsaved
        /// one counts everything up to and including its date.
        /// </summary>
        private string GetTransactionJoin()
        {
            // The ID property decides between the two forms, and the date literal is formatted for
            // the current database edition.
            return " ON [T].[OA_TransactionsID]=[E].[OA_TransactionsID] AND [T].[Delay]=0 " + (ID > 0 ? " AND (([T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(DocumentDate, ActiveDatabase.isDBCompactEdition) + " AND [T].[OA_TransactionsID]<>" + _ID.ToString() + ") OR ([T].[TransactionDate]=" + MyDORVOTRO_Tools.SQLDateTime(DocumentDate, ActiveDatabase.isDBCompactEdition) + " AND [T].[OA_TransactionsID]<" + _ID.ToString() + " )) " : " AND [T].[TransactionDate]<=" + MyDORVOTRO_Tools.SQLDateTime(DocumentDate, ActiveDatabase.isDBCompactEdition));
        }
        /// <summary>
        /// Fills a row from an item ID: code, name, unit, account, type, VAT type and excise rate
        /// in document currency. For a fixed asset, it also sets the quantity to the asset's
        /// current stock balance. "0" or an empty value clears the row and counts as success.
        /// </summary>
        private bool SetOA_ItemsID(string NewValue, DataRow CurrentRow)
        {
            ResetingFlag = true;
            // A cleared item also resets unit, VAT type, excise rate and all double-unit columns,
            // so no values from the previous item remain.
            if (NewValue == "0" || NewValue == "")
            {
                CurrentRow["OA_ItemsID"] = 0;
                CurrentRow["Code"] = "";
                CurrentRow["Item"] = "";
                CurrentRow["OA_StockUnitsID"] = 0;
                CurrentRow["Unit"] = "";
                CurrentRow["Item VAT type"] = 0;
                CurrentRow["ExciseRate"] = 0;
                CurrentRow["Has a double registration unit"] = DBNull.Value;
                CurrentRow["Register unit"] = "";
                CurrentRow["OA_StockUnitsIDRegisterUnit"] = DBNull.Value;
                CurrentRow["Quantity in register unit"] = DBNull.Value;
                return true;
            }

            Item CurrItem = new Item();
            // int.Parse throws on non-numeric text. When called from OnColumnChanging, that
            // exception ends in the handler's empty catch.
            if (CurrItem.GetByID(int.Parse(NewValue), ActiveDatabase))
            {
                CurrentRow["OA_ItemsID"] = CurrItem.ID;
                CurrentRow["Code"] = CurrItem.Code;
                CurrentRow["Item"] = CurrItem.Name;
                CurrentRow["OA_StockUnitsID"] = CurrItem.OA_StockUnitsID;
                CurrentRow["Unit"] = CurrItem.Unit;
                CurrentRow["OA_AccountsID"] = CurrItem.OA_AccountsID;
                CurrentRow["Item type"] = CurrItem.ItemType;
                CurrentRow["Register parent account"] = CurrItem.RegisterParentAccount;
                CurrentRow["Item VAT type"] = CurrItem.VATType;
                // The excise rate is converted from the item's excise unit into the stock unit and
                // then into document currency. For example, with a stock register rate of 1 and
                // Rate 2.5, an item excise rate of 2 becomes 0.8. With Rate 0, the old excise rate
                // is kept.
                if (Rate != 0)
                    CurrentRow["ExciseRate"] = CurrItem.ExciseRate / CurrItem.StockRegisterRate(CurrItem.OA_StockUnitsID_ExciseUnit) / Rate;

                // Items with a second unit are shown in their sale unit, while the stock unit is
                // kept as the register unit for the conversion in CalculateStock.
                if (CurrItem.HasDoubleRegisterUnit)
                {
                    CurrentRow["Unit"] = CurrItem.SaleUnit;
                    CurrentRow["OA_StockUnitsID"] = CurrItem.OA_StockUnitsID_SaleUnit;
                    CurrentRow["Has a double registration unit"] = CurrItem.HasDoubleRegisterUnit;
                    CurrentRow["Register unit"] = CurrItem.Unit;
                    CurrentRow["OA_StockUnitsIDRegisterUnit"] = CurrItem.OA_StockUnitsID;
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
            // For fixed assets with an account, the quantity defaults to the asset's stock
            // balance, which CreateTransactionEntries then credits in full.
            if (CurrentRow["Item type"].ToString() == "1")
                if (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_AccountsID"].ToString()) > 0)
                {

                    Parameters MyParameters = new Parameters();
                    // The shared balance filter is set to the document date, the current cost
                    // centre, and the register currency and cost unit.
                    MyDPCCstruct.Date = _DocumentDate;
                    MyDPCCstruct.CostCentreIDs = OA_CostCentreID.ToString();
                    MyParameters.Get(ActiveDatabase);
                    MyDPCCstruct.CurrenciesIDs = MyParameters.RegisterCurrenciesID.ToString();
                    MyDPCCstruct.CostUnitIDs = MyParameters.RegisterCostUnitID.ToString();

                    // The per-item account is derived from the row's parent account, the same way
                    // CreateTransactionEntries derives it.
                    int CurrentOA_AccountsID = MyAccount.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_AccountsID"].ToString()), AccountCategoryENUM.Item, MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()), ActiveDatabase, true, false);
                    if (!MyAccountBalances.ListFillData(ActiveDatabase, ref AccountDatatable, MyDPCCstruct, 0, _ID, 0, "[OA_AccountsID]=" + CurrentOA_AccountsID, "", false, false, false))
                    {
                        return false;
                    }

                    if (AccountDatatable.Rows.Count > 0)
                    {
                        // Writes Quantity while ResetingFlag is still true, so the quantity
                        // handler does not run and amounts are not recomputed here.
                        CurrentRow["Quantity"] = AccountDatatable.Rows[0]["Stock balance"];
                    }
                }
            return true;
        }
        /// <summary>
        /// Resolves a typed code to an item. A code that carries a weight is tried first, then the
        /// code column of OA_Items. An empty text changes nothing and succeeds.
        /// </summary>
        private bool SetItem(string NewValue, DataRow CurrentRow)
        {
            ResetingFlag = true;
            if (NewValue == "")
                return true;
            string ItemID = "";
            double SmartCodeWeight = 0;
            Item CurrItem = new Item();
            // Returns the item ID and the weight encoded in the code, or an empty ID if the text
            // is not such a code.
            ItemID = CurrItem.GetIDAndWeightByCode(NewValue, ref SmartCodeWeight, ActiveDatabase);
            if (ItemID != "")
            {
                if (SetOA_ItemsID(ItemID, CurrentRow))
                {
                    // The flag is cleared so that this Quantity write goes through the Quantity
                    // case and recomputes excise, amount and VAT for the weight.
                    ResetingFlag = false;
                    CurrentRow["Quantity"] = SmartCodeWeight;
                    ResetingFlag = true;
                    // Returns false on success here. The caller then replaces the scanned text
                    // with the item code that SetOA_ItemsID wrote into the row.
                    return false;
                }
            }
            // Plain code lookup, with quotes doubled for the N'' literal.
            ItemID = MyDORVOTRO_Tools.GetValue("OA_ItemsID", "OA_Items", "Code =N'" + NewValue.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (ItemID == "")
            {
                ActiveDatabase.ErrorAdd(51111, "", "[" + NewValue + "] <T>Record is not in table or user have no permissions to read this record.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "SetItem", "DORVOTRO_Accounting", 0);
                return false;
            }

            return SetOA_ItemsID(ItemID, CurrentRow);
        }
        /// <summary>
        /// Same as the plain-code part of SetItem, without trying a weighted code first.
        /// </summary>
        private bool SetCode(string NewValue, DataRow CurrentRow)
        {
            ResetingFlag = true;
            if (NewValue == "")
                return true;
            string ItemID = "";
            ItemID = MyDORVOTRO_Tools.GetValue("OA_ItemsID", "OA_Items", "Code =N'" + NewValue.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (ItemID == "")


            {
                ActiveDatabase.ErrorAdd(51111, "", "[" + NewValue + "] <T>Record is not in table or user have no permissions to read this record.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "SetCode", "DORVOTRO_Accounting", 0);
                return false;
            }
            return SetOA_ItemsID(ItemID, CurrentRow);
        }
        /// <summary>
        /// Changes a row's unit given its name. Blank input or a row without an item succeeds
        /// without changes, and an unknown unit name is error 51159. PrevRate and NewRate come back
        /// as the old and new unit measures.
        /// </summary>
        private bool SetUnit(string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            PrevRate = 1;
            NewRate = 1;
            ResetingFlag = true;
            int OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString());
            // PrevRate and NewRate stay 1 on these early returns, so the caller's price scaling
            // has no effect.
            if (NewValue == "")
                return true;

            if (OA_ItemsID == 0)
                return true;

            string StockUnitID = "";
            StockUnitID = MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits", "Unit =N'" + NewValue.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (StockUnitID == "")
            {
                ActiveDatabase.ErrorAdd(51159, "", "[" + NewValue + "] <T>Record is not in table or user have no permissions to read this record.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                return false;
            }

            return RealSetStockUnit(OA_ItemsID, StockUnitID, CurrentRow, ref PrevRate, ref NewRate);

        }
        /// <summary>
        /// Variant of SetUnit that takes a stock unit ID and writes its name into the row before
        /// the shared logic runs.
        /// </summary>
        private bool SetOA_StockUnitsID(string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            PrevRate = 1;
            NewRate = 1;
            ResetingFlag = true;
            int OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString());
            if (OA_ItemsID == 0)
                return true;

            if (NewValue == "")
                return true;

            string StockUnitUnit = "";

            // The value is normalised through GetIntValue before it is formatted into the query.
            NewValue = MyDORVOTRO_Tools.GetIntValue(NewValue).ToString();
            StockUnitUnit = MyDORVOTRO_Tools.GetValue("Unit", "OA_StockUnits", "OA_StockUnitsID =" + NewValue, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            CurrentRow["Unit"] = StockUnitUnit;

            return RealSetStockUnit(OA_ItemsID, NewValue, CurrentRow, ref PrevRate, ref NewRate);

        }
        /// <summary>
        /// Applies a unit to a row and returns the conversion measures of the old and new units
        /// against the item's standard unit. For items with a double registration unit, the sale
        /// unit is forced back and the method returns false, so the caller restores the proposed
        /// value.
        /// </summary>
        private bool RealSetStockUnit(int OA_ItemsID, string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            Item SaleItem = new Item();
            if (!SaleItem.GetByID(OA_ItemsID, ActiveDatabase))
            {
                return false;
            }
            NewValue = MyDORVOTRO_Tools.GetIntValue(NewValue).ToString();
            // Double-unit items must stay in their sale unit, because CalculateStock converts from
            // it.
            if (SaleItem.HasDoubleRegisterUnit)
            {
                CurrentRow["Unit"] = SaleItem.SaleUnit;
                CurrentRow["OA_StockUnitsID"] = SaleItem.OA_StockUnitsID_SaleUnit;
                return false;
            }
            // The standard unit has measure 1. Other units take the Measure from the item's unit
            // list, and stay 1 when no list row exists.
            int StandardUnitID = SaleItem.OA_StockUnitsID;
            if (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_StockUnitsID"].ToString()) != StandardUnitID)
            {
                // The row still holds the old unit ID here, because the proposed value has not
                // been applied yet.
                DataRow[] PrevRow = SaleItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + CurrentRow["OA_StockUnitsID"].ToString() + "'");
                if (PrevRow.Length != 0)
                    PrevRate = MyDORVOTRO_Tools.GetDoubleValue(PrevRow[0]["Measure"].ToString());
            }
            if (MyDORVOTRO_Tools.GetIntValue(NewValue) != StandardUnitID)
            {
                DataRow[] NextRow = SaleItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + NewValue + "'");
                if (NextRow.Length != 0)
                    NewRate = MyDORVOTRO_Tools.GetDoubleValue(NextRow[0]["Measure"].ToString());
            }

            // This lookup uses ConnectionTimeout, like a few other calls in this class.
            CurrentRow["Unit"] = MyDORVOTRO_Tools.GetValue("[Unit]", "[OA_StockUnits]", "OA_StockUnitsID = " + NewValue, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            // The excise rate is recalculated for the new unit: item rate divided by the excise
            // unit's register rate, times the new unit's register rate, divided by Rate. Excise
            // then follows the existing quantity.
            if (Rate != 0)
                CurrentRow["ExciseRate"] = SaleItem.ExciseRate / SaleItem.StockRegisterRate(SaleItem.OA_StockUnitsID_ExciseUnit) * SaleItem.StockRegisterRate(MyDORVOTRO_Tools.GetIntValue(NewValue)) / Rate;
            CurrentRow["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["ExciseRate"].ToString()), 2);
            return true;
        }
        /// <summary>
        /// Builds the location suffix for error messages. For example, a saved document 57 with row
        /// 3 and no entry ID gives a new line, "OA_TransactionsID [57] ", a space, then
        /// "&lt;T&gt;Entry number&lt;/T&gt; [3]". Without a row, only the document part is
        /// returned.
        /// </summary>
        private string TransactionsID_AndEntryIndexMessage(DataRow CurrentRow = null)
        {
            if (CurrentRow != null)
            {
                // Entry numbers are 1-based positions in the row's table.
                int EntryIndex = CurrentRow.Table.Rows.IndexOf(CurrentRow) + 1;
                return "\n" + MyDORVOTRO_Tools.GetStringValue(_ID == 0 ? "" : "OA_TransactionsID [" + _ID.ToString() + "] ") + " " + (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ManagerialEntriesID"].ToString()) == 0 ? "" : "OA_ManagerialEntriesID [" + CurrentRow["OA_ManagerialEntriesID"].ToString() + "]") + " <T>Entry number</T> [" + EntryIndex + "]";
            }
            else
                return "\n" + MyDORVOTRO_Tools.GetStringValue(_ID == 0 ? "" : "OA_TransactionsID [" + _ID.ToString() + "] ");
        }
        /// <summary>
        /// Adjusts prices and VAT rates after the seller's VAT type changed. The price is read
        /// before the VAT rate is reset, so the conversion uses the rate the row had before.
        /// </summary>
        public void RecalculateVATRateAndPrice()
        {

            foreach (DataRow Row in ItemsView.Rows)
            {
                {
                    double BufPrice = MyDORVOTRO_Tools.GetDoubleValue(Row["Price"].ToString());
                    // A row with Item VAT type 0 and seller type 1 or 2 has VAT removed at its
                    // previous rate. For example, 118 at rate 18 becomes 100. Other rows keep
                    // their price.
                    if (MyDORVOTRO_Tools.GetIntValue(Row["Item VAT type"].ToString()) == 0)
                        Row["Price"] = (MyDORVOTRO_Tools.GetIntValue(Row["Item VAT type"].ToString()) == 0 && (DebitorCreditorVATType == 1 || DebitorCreditorVATType == 2)) ? BufPrice / (1 + 0.01 * MyDORVOTRO_Tools.GetIntValue(Row["VATRate"].ToString())) : BufPrice;
                    else
                        Row["Price"] = (MyDORVOTRO_Tools.GetIntValue(Row["Item VAT type"].ToString()) == 0 && (DebitorCreditorVATType == 1 || DebitorCreditorVATType == 2)) ? BufPrice + BufPrice * 0.01 * MyDORVOTRO_Tools.GetIntValue(Row["VATRate"].ToString()) : BufPrice;
                }

                // The rate is then re-derived with the same rule as GenerateVATRate, reading the
                // OwnerVATType and DebitorCreditorVATType properties.
                Row["VATRate"] = (OwnerVATType == 0 && MyDORVOTRO_Tools.GetIntValue(Row["Item VAT type"].ToString()) == 0 && (DebitorCreditorVATType == -1 || DebitorCreditorVATType == 0)) ? VATRate : 0;
            }
        }
        /// <summary>
        /// Zero until the document has been saved, and zero again after Duplicate.
        /// </summary>
        public int ID
        {
            get
            {
                return _ID;
            }
        }
        /// <summary>
        /// Read-only here. It comes from the view row when loading, and Duplicate and
        /// ClearPublicVariables set it to false.
        /// </summary>
        public bool DocumentalConfirm
        {
            get
            {
                return _DocumentalConfirm;
            }
        }
        /// <summary>
        /// Makes ItemsDataTable match ItemsView, using RelTableIdFieldName as the key. Rows missing
        /// from the view are deleted, matching rows are updated in place, and view rows without a
        /// key get new table rows.
        /// </summary>
        public void Fill_ItemsDataTable(string RelTableIdFieldName)
        {
            DataRow NewRow;

            //---------Remove from ItemsDataTable----------------
            for (int i = 0; i < ItemsDataTable.Rows.Count; i++)
            {
                // A row without a key, or one whose key is no longer in ItemsView, is deleted.
                if (MyDORVOTRO_Tools.GetIntValue(ItemsDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
                    ItemsDataTable.Rows[i].Delete();
                else
                    if (MyDORVOTRO_Tools.FindInDataTable(ItemsView, RelTableIdFieldName, ItemsDataTable.Rows[i][RelTableIdFieldName].ToString()) == -1)
                        ItemsDataTable.Rows[i].Delete();
            }
            //---------Add from ItemsView [CycleStart]----------------

            bool NewRowFlag = false;
            // Rows with key 0 never search the table, so they always become new rows.
            for (int i = 0; i < ItemsView.Rows.Count; i++)
            {
                NewRowFlag = false;
                int FindIndex = -1;
                // Only positive keys are looked up in the table.
                if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i][RelTableIdFieldName].ToString()) > 0)
                    FindIndex = MyDORVOTRO_Tools.FindInDataTable(ItemsDataTable, RelTableIdFieldName, ItemsView.Rows[i][RelTableIdFieldName].ToString());

                if (FindIndex == -1)
                    NewRowFlag = true;

                // Existing rows are edited in place, so the save sees them as modified rather than
                // deleted and re-added.
                if (NewRowFlag)
                    NewRow = ItemsDataTable.NewRow();
                else
                    NewRow = ItemsDataTable.Rows[FindIndex];

                {
                    if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_TransactionsID"].ToString()) == 0)
                        NewRow["OA_TransactionsID"] = DBNull.Value;
                    else
                        NewRow["OA_TransactionsID"] = ItemsView.Rows[i]["OA_TransactionsID"];

                    if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_ItemsID"].ToString()) == 0)
                        NewRow["OA_ItemsID"] = DBNull.Value;
                    else
                        NewRow["OA_ItemsID"] = ItemsView.Rows[i]["OA_ItemsID"];
                    if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_StockUnitsID"].ToString()) == 0)
                        NewRow["OA_StockUnitsID"] = DBNull.Value;
                    else
                        NewRow["OA_StockUnitsID"] = ItemsView.Rows[i]["OA_StockUnitsID"];
                    NewRow["Amount"] = ItemsView.Rows[i]["Amount"];
                    NewRow["Price"] = ItemsView.Rows[i]["Price"];
                    NewRow["Excise"] = ItemsView.Rows[i]["Excise"];
                    NewRow["ExciseRate"] = ItemsView.Rows[i]["ExciseRate"];
                    NewRow["Quantity"] = ItemsView.Rows[i]["Quantity"];
                    NewRow["VAT"] = ItemsView.Rows[i]["VAT"];
                    NewRow["VATRate"] = ItemsView.Rows[i]["VATRate"];
                    // Comes from the link that Update set up through ManagerialSequenceNumber just
                    // before this call.
                    NewRow["OA_EntriesID"] = ItemsView.Rows[i]["OA_EntriesID"];

                    NewRow["SequenceNumber"] = ItemsView.Rows[i]["SequenceNumber"];
                    //purvs piegadataja
                    if (ItemsView.Rows[i]["Supplier item code"].ToString() == "")
                        NewRow["ItemCode"] = DBNull.Value;
                    else
                        NewRow["ItemCode"] = ItemsView.Rows[i]["Supplier item code"];

                    if (ItemsView.Rows[i]["Supplier item name"].ToString() == "")
                        NewRow["Item"] = DBNull.Value;
                    else
                        NewRow["Item"] = ItemsView.Rows[i]["Supplier item name"];

                    if (ItemsView.Rows[i]["Supplier item unit"].ToString() == "")
                        NewRow["Unit"] = DBNull.Value;
                    else
                        NewRow["Unit"] = ItemsView.Rows[i]["Supplier item unit"];

                    if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_AccountsID"].ToString()) == 0)
                        NewRow["OA_AccountsID"] = DBNull.Value;
                    else
                        NewRow["OA_AccountsID"] = ItemsView.Rows[i]["OA_AccountsID"];

                    NewRow["ItemType"] = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["Item type"].ToString());
                    NewRow["ItemVATType"] = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["Item VAT type"].ToString());
                    NewRow["SupplierItemVATType"] = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["Supplier item VAT type"].ToString());
                    //-------------------------------------------
                    if (MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[i]["Has a double registration unit"].ToString()))
                        NewRow["QuantityInRegisterUnit"] = MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Quantity in register unit"].ToString());
                    else
                        NewRow["QuantityInRegisterUnit"] = DBNull.Value;

                    // Only new rows must be added. Found rows are already in the table.
                    if (NewRowFlag)
                        ItemsDataTable.Rows.Add(NewRow);
                }
            }
        }
        /// <summary>
        /// Re-derives each row's VAT rate. Unless OnlyVATRate is true, it also resets the price to
        /// the item's sale price converted into the row's unit and, when the VAT types call for it,
        /// net of VAT.
        /// </summary>
        public void RecalculateVATRateAndPrice(bool OnlyVATRate)
        {

            foreach (DataRow Row in ItemsView.Rows)
            {
                Row["VATRate"] = (OwnerVATType == 0 && MyDORVOTRO_Tools.GetDoubleValue(Row["Item VAT type"].ToString()) == 0 && (DebitorCreditorVATType == -1 || DebitorCreditorVATType == 0)) ? VATRate : 0;
                if (!OnlyVATRate)
                {
                    double PrevRate=1;
                    double NewRate = 1;                    
                    // Rows whose item has no sale price keep their current price.
                    double BufPrice = MyDORVOTRO_Tools.GetDoubleValue(MyDORVOTRO_Tools.GetValue("[SalePrice]", "[OA_Items]", "[OA_ItemsID]=" + Row["OA_ItemsID"].ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                    if (BufPrice == 0)
                        continue;
                    // If the row's unit cannot be related to the item's units, the row is skipped
                    // after CalculateUnitRate logs error 51162.
                    if (!CalculateUnitRate(Row, ref PrevRate, ref NewRate))
                        continue;
                    // The flag is cleared so that the Price write below goes through
                    // OnColumnChanging and recomputes amount and VAT.
                    ResetingFlag = false;
                    BufPrice = BufPrice / PrevRate *NewRate;
                    // For example, a converted price of 118 with owner and item type 0 and seller
                    // type 1 or 2 becomes 118 / 1.18 = 100.
                    Row["Price"] = (OwnerVATType == 0 && MyDORVOTRO_Tools.GetDoubleValue(Row["Item VAT type"].ToString()) == 0 && (DebitorCreditorVATType == 1 || DebitorCreditorVATType == 2)) ? BufPrice / 1.18 : BufPrice;
                }
            }
        }
        /// <summary>
        /// Gives the measure of the item's sale unit (PrevRate) and of the row's unit (NewRate), so
        /// the caller can turn a sale-unit price into a row-unit price. For example, 120 per box
        /// (measure 12) for a row in pieces (measure 1) gives 120 / 12 * 1 = 10.
        /// </summary>
        private bool CalculateUnitRate(DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            Item CurrItem = new Item();
            CurrItem.SaleUnitIfIsNullGetUnit = true;
            if (!CurrItem.GetByID(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()), ActiveDatabase))
            {
                return false;
            }
            string StockUnitID = CurrentRow["OA_StockUnitsID"].ToString();
            // A row unit other than the standard unit must exist in the item's unit list, or error
            // 51162 is logged.
            if (MyDORVOTRO_Tools.GetIntValue(StockUnitID) != CurrItem.OA_StockUnitsID)
            {
                if (CurrItem.ItemUnitsView.Rows.Count == 0)
                {
                    ActiveDatabase.ErrorAdd(51162, "", "[" + StockUnitID + "] " + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CalculateUnitRate", "DORVOTRO_Accounting", 0);
                    return false;
                }
                DataRow[] CurrExRows = CurrItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + StockUnitID + "'");
                if (CurrExRows.Length == 0)
                {
                    ActiveDatabase.ErrorAdd(51162, "", "[" + StockUnitID + "] " + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CalculateUnitRate", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }



            // When the sale unit is the standard unit, PrevRate stays 1.
            if (CurrItem.OA_StockUnitsID != CurrItem.OA_StockUnitsID_SaleUnit)
            {
                DataRow[] CurrSaleRows = CurrItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + CurrItem.OA_StockUnitsID_SaleUnit.ToString() + "'");
                if (CurrSaleRows.Length != 0)
                    PrevRate = MyDORVOTRO_Tools.GetDoubleValue(CurrSaleRows[0]["Measure"].ToString());
            }
            // When the row uses the standard unit, NewRate stays 1.
            if (MyDORVOTRO_Tools.GetIntValue(StockUnitID) != CurrItem.OA_StockUnitsID)
            {
                DataRow[] CurrRows = CurrItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + StockUnitID + "'");
                if (CurrRows.Length != 0)
                    NewRate = MyDORVOTRO_Tools.GetDoubleValue(CurrRows[0]["Measure"].ToString());
            }
            return true;

        }
        /// <summary>
        /// Rebuilds the accounting entries of BOTransaction from the item lines. The supplier's
        /// sub-account is debited with the full amount, and the return account, VAT and excise are
        /// credited. Goods get stock credits on their item accounts, and each fixed asset is
        /// written off against its accumulated wear and the asset write-off expense account.
        /// </summary>
        public bool CreateTransactionEntries()
        {
            //------Amounts------
            double _Amount = 0;
            double _VAT = 0;
            double _Excise = 0;
            //------Arrays-------
            DataRow NewRow;
            DataRow[] Rows;
            double TempDebitQuantity = 0;
            double TempCreditQuantity = 0;
            double TempCreditAmount = 0;
            double TempCreditAmount2 = 0;
            double TempCreditQuantityToStock = 0;

            // All required accounts, seller and lines are checked first, so no partial entry set
            // is built from bad input.
            if (!CheckInputsForTransaction())
                return false;

            // Any previous entries are discarded, so calling this again replaces the entries
            // instead of adding to them.
            if (BOTransaction.EntriesListView.Rows.Count > 0)
            {
                BOTransaction.EntriesListView.Clear();
            }
            // This column links entries to item lines. Update later reads it to store each entry's
            // ID on its line.
            if (!BOTransaction.EntriesListView.Columns.Contains("ManagerialSequenceNumber"))
                BOTransaction.EntriesListView.Columns.Add("ManagerialSequenceNumber", typeof(int));
            
            BOTransaction.TransactionDate = _DocumentDate;
            BOTransaction.TransactionComment = DocumentComment.Trim();
            BOTransaction.TransactionDocumentNumber = DocumentNumber.ToString();
            BOTransaction.TransactionTypeGUID = GUID;
            BOTransaction.TransactionDelay = false;

            int Index_I = 0;
            // These sums include every row in ItemsView, whatever its RowState.
            for (Index_I = 0; Index_I < ItemsView.Rows.Count; Index_I++)
            {
                //Sumu aprekins
                _Amount = _Amount + MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[Index_I]["Amount"].ToString());
                _VAT = _VAT + MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[Index_I]["VAT"].ToString());
                _Excise = _Excise + MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[Index_I]["Excise"].ToString());
            }
            //Uzreizejais kreditoris
            NewRow = BOTransaction.EntriesListView.NewRow();
            BOTransaction.EntriesListView.Rows.Add(NewRow);
            // -1 marks entries that belong to no single item line.
            BOTransaction.EntriesListView.Rows[0]["ManagerialSequenceNumber"] = -1;
            // The debit goes to the seller's own sub-account under the supplier parent account.
            // For example, a return of 118 with VAT 18 debits 118 here.
            BOTransaction.EntriesListView.Rows[0]["OA_AccountsID"] = MyAccount.GetAccountByParent(_OA_ParentAccountOfSupplierID, AccountCategoryENUM.DebitorCreditor, _SellerID, ActiveDatabase, true, false);
            BOTransaction.EntriesListView.Rows[0]["Debit amount"] = _Amount;
            
            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CurrenciesID"] = _OA_CurrenciesID;
            if (IsRateFixed)
            {
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Rate"] = Rate;
            }

            BOTransaction.EntriesListView.Rows[0]["OA_CostCentreID"] = _OA_CostCentreID;
            BOTransaction.EntriesListView.Rows[0]["Main entry"] = true;

            //Norakstamais produktam datinam
            NewRow = BOTransaction.EntriesListView.NewRow();
            BOTransaction.EntriesListView.Rows.Add(NewRow);
            BOTransaction.EntriesListView.Rows[1]["ManagerialSequenceNumber"] = -1;
            BOTransaction.EntriesListView.Rows[1]["OA_AccountsID"] = _OA_PurchasedItemReturnAccountID;
            // The return account gets the net value. With amount 118, VAT 18 and excise 0, it is
            // credited 100, and together with the VAT credit the debit of 118 is balanced.
            BOTransaction.EntriesListView.Rows[1]["Credit amount"] = _Amount - _VAT - _Excise;
            
            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CurrenciesID"] = _OA_CurrenciesID; 
            if (IsRateFixed)
            {
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Rate"] = Rate;
            }

            BOTransaction.EntriesListView.Rows[1]["OA_CostCentreID"] = _OA_CostCentreID;
            BOTransaction.EntriesListView.Rows[1]["Main entry"] = false;
            // sanak. parm + pv
            if (_VAT > 0)
            {
                // A VAT credit entry is added only when the total VAT is positive. Otherwise the
                // VAT account is not needed.
                NewRow = BOTransaction.EntriesListView.NewRow();
                BOTransaction.EntriesListView.Rows.Add(NewRow);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialSequenceNumber"] = -1;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = _OA_PayedVATAccountID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit amount"] = _VAT;
                
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CurrenciesID"] = _OA_CurrenciesID;
                if (IsRateFixed)
                {
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Rate"] = Rate;
                }
            }

            // sanak. parm + akc
            if (_Excise > 0)
            {
                // Same for excise: a credit to the paid excise account only when there is excise.
                NewRow = BOTransaction.EntriesListView.NewRow();
                BOTransaction.EntriesListView.Rows.Add(NewRow);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialSequenceNumber"] = -1;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = _OA_PayedExciseAccountsID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit amount"] = _Excise;
                
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CurrenciesID"] = _OA_CurrenciesID;
                if (IsRateFixed)
                {
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Rate"] = Rate;
                }
            }
            //------------------------------------------
            //Ja ir produkti. Pievieno norakstisanas kontu datkomunikaacijas
            Rows = ItemsView.Select("[Item type]=0");
            // Goods lines (Item type 0) get one expense entry marked as main and with no amount,
            // followed by one stock credit per line on the item's own account.
            if (Rows.Length > 0)
            {
                // This entry carries only the account and cost centre. Its amounts are left to
                // CorrectDisbalanceAndCheckProperties at the end.
                NewRow = BOTransaction.EntriesListView.NewRow();
                BOTransaction.EntriesListView.Rows.Add(NewRow);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialSequenceNumber"] = -1;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = _OA_ExpenseForWriteOffAccountsID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = _OA_CostCentreID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Main entry"] = true;

                int j = 0;
                for (j = 0; j < Rows.Length; j++)
                {
                    // Each goods entry stores the line index, so Update can link the line to this
                    // entry.
                    NewRow = BOTransaction.EntriesListView.NewRow();
                    BOTransaction.EntriesListView.Rows.Add(NewRow);
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialSequenceNumber"] = ItemsView.Rows.IndexOf(Rows[j]);
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = MyAccount.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(Rows[j]["OA_AccountsID"].ToString()), AccountCategoryENUM.Item,
                                                                                                                                                        MyDORVOTRO_Tools.GetIntValue(Rows[j]["OA_ItemsID"].ToString()), ActiveDatabase, true, false);
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = OA_CostCentreID;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit quantity"] = MyDORVOTRO_Tools.GetDoubleValue(Rows[j]["Quantity"].ToString());
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_StockUnitsID"] = MyDORVOTRO_Tools.GetIntValue(Rows[j]["OA_StockUnitsID"].ToString());
                    // For double-unit items, the register-unit quantity is credited as stock
                    // alongside the sale-unit quantity.
                    if (MyDORVOTRO_Tools.GetBooleanValue(Rows[j]["Has a double registration unit"].ToString()))
                        BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit stock"] = MyDORVOTRO_Tools.GetDoubleValue(Rows[j]["Quantity in register unit"].ToString());
                }
            }
            //------------------------------------------
            //Ja ir pamatlidzeklji. Pievieno norakstisanas kontu datkomunikaacijas
            Rows = ItemsView.Select("[Item type]=1");
            // Fixed asset lines (Item type 1) are written off at their balance as of the document
            // date.
            if (Rows.Length > 0)
            {
                // The balance filter uses the document date, the current cost centre, and the
                // register currency and cost unit.
                MyDPCCstruct.Date = _DocumentDate;
                MyDPCCstruct.CostCentreIDs = OA_CostCentreID.ToString();
                Parameters MyParameters = new Parameters();
                MyParameters.Get(ActiveDatabase);
                MyDPCCstruct.CurrenciesIDs = MyParameters.RegisterCurrenciesID.ToString();
                MyDPCCstruct.CostUnitIDs = MyParameters.RegisterCostUnitID.ToString();

                TempDebitQuantity = 0;
                TempCreditQuantity = 0;
                TempCreditAmount = 0;
                TempCreditAmount2 = 0;
                TempCreditQuantityToStock = 0;
                int TotalOA_AccountsID = 0;

                // For each asset, its account is credited with its debit balance, the wear account
                // is debited with its credit balance, and the write-off expense account gets the
                // difference.
                for (int j = 0; j < Rows.Length; j++)
                {
                    TotalOA_AccountsID = 0;
                    TempDebitQuantity = 0;
                    TempCreditAmount = 0;
                    NewRow = BOTransaction.EntriesListView.NewRow();
                    BOTransaction.EntriesListView.Rows.Add(NewRow);
                    int CurrentOA_AccountsID = MyAccount.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(Rows[j]["OA_AccountsID"].ToString()), AccountCategoryENUM.Item, MyDORVOTRO_Tools.GetIntValue(Rows[j]["OA_ItemsID"].ToString()), ActiveDatabase,true,false);
                    // The quantity credited is the line's quantity, which SetOA_ItemsID set to the
                    // asset's stock balance.
                    TempCreditQuantity = MyDORVOTRO_Tools.GetDoubleValue(Rows[j]["Quantity"].ToString());
                    int CurrentOA_StockUnitsID= MyDORVOTRO_Tools.GetIntValue(Rows[j]["OA_StockUnitsID"].ToString());
                    // A failed balance query stops the whole build and returns false, with the
                    // entries added so far still in place.
                    if (!MyAccountBalances.ListFillData(ActiveDatabase, ref AccountDatatable, MyDPCCstruct, 0, _ID, 0, "[OA_AccountsID]=" + CurrentOA_AccountsID, "", false, false, false))
                    {
                        return false;
                    }

                    if (AccountDatatable.Rows.Count > 0)
                    {
                        // The asset account's debit balance and its second equivalent become the
                        // amounts credited.
                        TempDebitQuantity = MyDORVOTRO_Tools.GetDoubleValue(AccountDatatable.Rows[0]["Debit equivalent"].ToString());
                        TempCreditQuantityToStock = MyDORVOTRO_Tools.GetDoubleValue(AccountDatatable.Rows[0]["Debit equivalent2"].ToString());
                    }
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialSequenceNumber"] = ItemsView.Rows.IndexOf(Rows[j]);
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = CurrentOA_AccountsID;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Main entry"] = true;
                    // The credit amount is the asset's book balance, not a value from the item
                    // line. The rate is marked fixed so the amounts are not converted again.
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit amount"] = TempDebitQuantity;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit equivalent2"] = TempCreditQuantityToStock;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit quantity"] = TempCreditQuantity;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_StockUnitsID"] = CurrentOA_StockUnitsID;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = OA_CostCentreID;
                    //------------------------------------TOTAL WEAR ACCOUNT-------------------------------------
                    TotalOA_AccountsID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("TotalWearOA_AccountsID", "OA_Items", "OA_ItemsID=" + Rows[j]["OA_ItemsID"].ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout,ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                    // Only items with a wear account get a wear entry, and only when that account
                    // has a non-zero balance.
                    if (TotalOA_AccountsID > 0)
                    {
                        int CurrentTotalOA_AccountsID = MyAccount.GetAccountByParent(TotalOA_AccountsID, AccountCategoryENUM.Item, MyDORVOTRO_Tools.GetIntValue(Rows[j]["OA_ItemsID"].ToString()), ActiveDatabase,true,false);
                        if (!MyAccountBalances.ListFillData(ActiveDatabase, ref AccountDatatable, MyDPCCstruct, 0, _ID, 0, "[OA_AccountsID]=" + CurrentTotalOA_AccountsID, "", false, false, false))
                        {
                            return false;
                        }
                        if (AccountDatatable.Rows.Count > 0)
                        {
                            // The wear account's credit balance is debited back to it.
                            TempCreditAmount = MyDORVOTRO_Tools.GetDoubleValue(AccountDatatable.Rows[0]["Credit equivalent"].ToString());
                            TempCreditAmount2 = MyDORVOTRO_Tools.GetDoubleValue(AccountDatatable.Rows[0]["Credit equivalent2"].ToString());

                        }
                        // A zero wear balance adds no entry.
                        if (TempCreditAmount != 0 || TempCreditAmount2 != 0)
                        {
                            NewRow = BOTransaction.EntriesListView.NewRow();
                            BOTransaction.EntriesListView.Rows.Add(NewRow);
                            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialSequenceNumber"] = -1;
                            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = CurrentTotalOA_AccountsID;
                            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = OA_CostCentreID;
                            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Debit amount"] = TempCreditAmount;
                            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Debit equivalent2"] = TempCreditAmount2;
                            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                        }
                    }
                    //----------------------------------------------------------------------------------------------------
                    //Atlikusha vertiiba

                    NewRow = BOTransaction.EntriesListView.NewRow();
                    BOTransaction.EntriesListView.Rows.Add(NewRow);
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialSequenceNumber"] = -1;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = _OA_ExpenseAccountForFixedAssetWriteOffID;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = OA_CostCentreID;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Main entry"] = false;
                    // The remaining value goes to expense. For example, an asset balance of 1000
                    // with wear of 600 debits 400. It is rounded to eight decimals to avoid
                    // floating-point residue.
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Debit amount"] = System.Math.Round(TempDebitQuantity - TempCreditAmount, 8);
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Debit equivalent2"] = System.Math.Round(TempCreditQuantityToStock - TempCreditAmount2, 8);
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                    //------------------------------------------
                }

            }
            // Lets the transaction balance its entries and check them. Its result is not checked,
            // and this method returns true.
            BOTransaction.CorrectDisbalanceAndCheckProperties(true);

            return true;
        }
        /// <summary>
        /// Checks that the lines and header are complete enough to build entries. All problems in a
        /// group are logged before it returns, so the user sees every error at once.
        /// </summary>
        private bool CheckInputsForTransaction()
        {
            bool HaveBadLines = false;
            bool HaveErrors = false;
            bool TransactionHasVAT = false;
            bool TransactionHasExcise = false;
            double _Amount = 0;

            // No lines is error 51158, and the method stops there.
            if (ItemsView.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51158, "", TransactionsID_AndEntryIndexMessage(null), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                return false;
            }
            for (int i = 0; i < ItemsView.Rows.Count; i++)
            {
                DataRow ErrorRow = ItemsView.Rows[i];
                //-----------------Check some fields-----------------------------------
                if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_ItemsID"].ToString()) == 0)
                {
                    // Lines without an item are reported once (51156), however many there are.
                    if (!HaveBadLines)
                    {
                        HaveBadLines = true;
                        ActiveDatabase.ErrorAdd(51156, "", TransactionsID_AndEntryIndexMessage(ErrorRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                        HaveErrors = true;
                    }
                }
                else
                {
                    // Goods and fixed assets (types below 2) need an account to derive their item
                    // account from.
                    if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_AccountsID"].ToString()) == 0 && MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["Item type"].ToString()) < 2)
                    {
                        ActiveDatabase.ErrorAdd(51163, "", "<T>Item</T> [" + ItemsView.Rows[i]["Code"].ToString() + "]" + ItemsView.Rows[i]["Item"].ToString() + TransactionsID_AndEntryIndexMessage(ErrorRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                        HaveErrors = true;
                    }

                    if (MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["VAT"].ToString()) > 0)
                        TransactionHasVAT = true;
                    if (MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Excise"].ToString()) > 0)
                        TransactionHasExcise = true;
                }
                if (MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[i]["Has a double registration unit"].ToString()))
                    if (MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Quantity"].ToString()) != 0 && MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Quantity in register unit"].ToString()) == 0)
                    {
                        ActiveDatabase.ErrorAdd(51246, "", "<T>Item has a double registration unit.</T>\n<T>Item</T> [" + ItemsView.Rows[i]["Code"].ToString() + "]" + ItemsView.Rows[i]["Item"].ToString() + TransactionsID_AndEntryIndexMessage(ErrorRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                        HaveErrors = true;
                    }
            }
            // The local _Amount hides the field, but _VAT and _Excise here are the fields, so this
            // check also refreshes the cached VAT and excise totals.
            CalculateAmountAndExpenceSums(ref _Amount, ref _VAT, ref _Excise);
            if (_Amount <= 0)
            {
                ActiveDatabase.ErrorAdd(51157, "", TransactionsID_AndEntryIndexMessage(null), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                HaveErrors = true;
            }
            if (HaveErrors)
                return false;
            //---------------------------------------------------------

            if (_SellerID < 1)
            {
                // Header problems are checked only once the lines are valid. Missing accounts
                // share error 51165.
                ActiveDatabase.ErrorAdd(51164, "", TransactionsID_AndEntryIndexMessage(null), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                HaveErrors = true;
            }
            if (_OA_ParentAccountOfSupplierID < 1)
            {
                ActiveDatabase.ErrorAdd(51165, "", TransactionsID_AndEntryIndexMessage(null), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                HaveErrors = true;
            }
            if (_OA_PurchasedItemReturnAccountID < 1)
            {
                ActiveDatabase.ErrorAdd(51165, "", TransactionsID_AndEntryIndexMessage(null), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                HaveErrors = true;
            }
            if (_OA_ExpenseForWriteOffAccountsID < 1)
            {
                ActiveDatabase.ErrorAdd(51165, "", TransactionsID_AndEntryIndexMessage(null), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                HaveErrors = true;
            }
            if (_OA_ExpenseAccountForFixedAssetWriteOffID < 1)
            {
                ActiveDatabase.ErrorAdd(51165, "", TransactionsID_AndEntryIndexMessage(null), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                HaveErrors = true;
            }
            // The VAT and excise accounts are required only when some line actually has VAT or
            // excise.
            if (TransactionHasVAT)
                if (_OA_PayedVATAccountID < 1)
                {
                    ActiveDatabase.ErrorAdd(51166, "", TransactionsID_AndEntryIndexMessage(null), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                    HaveErrors = true;
                }
            if (TransactionHasExcise)
                if (_OA_PayedExciseAccountsID < 1)
                {
                    ActiveDatabase.ErrorAdd(51166, "", TransactionsID_AndEntryIndexMessage(null), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                    HaveErrors = true;
                }
            //---------------------------------------------------------
            if (HaveErrors)
                return false;
            return true;
        }
        public bool ClearTransactionEntries()
        {
            // Deleting from the last row backwards keeps the indexes of the remaining rows valid.
            for (int i = (BOTransaction.EntriesListView.Rows.Count - 1); i >= 0; i--)
                BOTransaction.EntriesListView.Rows[i].Delete();
            // AcceptChanges removes the rows marked deleted from the table.
            BOTransaction.EntriesListView.AcceptChanges();
            BOTransaction.TransactionComment = "";
            return true;
        }
        /// <summary>
        /// Validates, sets the transaction date and comment, and builds the entries. If building
        /// fails, the entries are cleared so BOTransaction is not left half-filled.
        /// </summary>
        public bool CreateTransaction()
        {
            if (!CheckInputsForTransaction())
                return false;
            BOTransaction.TransactionDate = _DocumentDate;
            BOTransaction.TransactionComment = DocumentComment;
            if (!CreateTransactionEntries())
            {
                // The cleanup also resets the transaction comment set above.
                ClearTransactionEntries();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Only refreshes the cached Amount, VAT and Excise from the current lines.
        /// </summary>
        public void ExpenseCostSharing()
        {
            CalculateAmountAndExpenceSums(ref _Amount, ref _VAT, ref _Excise);
        }
        /// <summary>
        /// Finds the line of the most recent other transaction of this supplier that used the given
        /// supplier item code with a real item. The result is ordered by transaction date and then
        /// ID, newest first.
        /// </summary>
        public DataTable GetDataTableBySupplierIDAndItemCode(int SupplierID, string SupplierItemCode, DataBase pActiveDatabase)
        {
            // The document's own ID is excluded so an unsaved edit does not find itself. The
            // result fills the shared SellerItemDT field, which is returned.
            MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT TOP(1) [OA_ManagerialEntries].[OA_ItemsID],[OA_ManagerialEntries].[OA_StockUnitsID],[OA_ManagerialEntries].[Item] AS [Seller item],[OA_ManagerialEntries].[Unit] AS [Seller unit],[OA_ManagerialEntries].[Amount],[OA_ManagerialEntries].[Price],[OA_ManagerialEntries].[Excise],[OA_ManagerialEntries].[ExciseRate],[OA_ManagerialEntries].[Quantity],[OA_ManagerialEntries].[VAT],[OA_ManagerialEntries].[VATRate],[OA_ManagerialEntries].[FreeSupply] AS [Free supply],[OA_ManagerialEntries].[SupplierItemVATType],[OA_Items].[Code] AS [Item code],[OA_Items].[Name] AS [Item name],[OA_Items].[ItemType] AS [Item type],[OA_Items].[VATType] AS [VAT type],[OA_StockUnits].[Unit] AS [Stock unit],[OA_Accounts].[OA_AccountsID],[OA_Accounts].[Account]" +
                                    "FROM [OA_Transactions] RIGHT JOIN ([OA_Accounts] RIGHT JOIN ([OA_Items] RIGHT JOIN ([OA_StockUnits] RIGHT JOIN [OA_ManagerialEntries] ON [OA_StockUnits].[OA_StockUnitsID]=[OA_ManagerialEntries].[OA_StockUnitsID])ON [OA_Items].[OA_ItemsID]=[OA_ManagerialEntries].[OA_ItemsID])ON [OA_Accounts].[OA_AccountsID]=[OA_Items].[OA_AccountsID])ON [OA_Transactions].[OA_TransactionsID]=[OA_ManagerialEntries].[OA_TransactionsID]" +
                                    "WHERE [OA_ManagerialEntries].[OA_ItemsID]>0 AND [OA_ManagerialEntries].[OA_ItemsID] IS NOT NULL AND [OA_ManagerialEntries].[OA_TransactionsID]<>" + ID.ToString() + "AND [OA_ManagerialEntries].[ItemCode]=N'" + SupplierItemCode.Replace("'", "''") + "' AND [OA_Transactions].[SupplierID]=" + SupplierID.ToString() + " ORDER BY [OA_Transactions].[TransactionDate] DESC,[OA_Transactions].[OA_TransactionsID] DESC", SellerItemDT, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            return SellerItemDT;
        }
        /// <summary>
        /// Sets Rate from the named currency's rate on the document date, divided by its unit
        /// count, for example 250 for 100 units gives 2.5. It does not check IsRateFixed.
        /// </summary>
        private void GetCurrencyRate(string NewValue)
        {
            Currency MyCurrency = new Currency();
            // NumberOfUnits belongs to this same MyCurrency instance after GetRate.
            Rate = MyCurrency.GetRate(NewValue, _DocumentDate, ActiveDatabase);
            if (MyCurrency.NumberOfUnits != 0)
                Rate = Rate / MyCurrency.NumberOfUnits;
        }
        /// <summary>
        /// Writes the VAT document reference straight into the stored record, without loading this
        /// object or touching its fields. A missing document returns false.
        /// </summary>
        public bool SetVAT(DataBase pActiveDatabase, int OA_TransactionsID, int RS_VAT_ID, string RS_VAT_Number)
        {
            //check document existance
            string DocumentID = MyDORVOTRO_Tools.GetValue("[OA_TransactionsID]", "[OA_Transactions]", " WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString(), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            if (DocumentID == "")
                return false;
            // Quotes in the number are doubled for the N'' literal.
            return MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Transactions] SET [RS_VAT_ID]=" + RS_VAT_ID.ToString() + ",[RS_VAT_Number]=N'" + RS_VAT_Number.Replace("'", "''") + "' WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString(), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, true, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
        }
        /// <summary>
        /// Same direct update, for the waybill reference.
        /// </summary>
        public bool SetWaybill(DataBase pActiveDatabase, int OA_TransactionsID, int RS_Waybill_ID, string RS_Waybill_Number)
        {
            //check document existance
            string DocumentID = MyDORVOTRO_Tools.GetValue("[OA_TransactionsID]", "[OA_Transactions]", " WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString(), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            if (DocumentID == "")
                return false;
            return MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Transactions] SET [RS_Waybill_ID]=" + RS_Waybill_ID.ToString() + ",[RS_Waybill_Number]=N'" + RS_Waybill_Number.Replace("'", "''") + "' WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString(), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, true, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
        }
        /// <summary>
        /// Same direct update, for the tax document reference.
        /// </summary>
        public bool SetTaxDocument(DataBase pActiveDatabase, int OA_TransactionsID, int RS_TaxDocument_ID, string RS_TaxDocument_Number)
        {
            //check document existance
            string DocumentID = MyDORVOTRO_Tools.GetValue("[OA_TransactionsID]", "[OA_Transactions]", " WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString(), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            if (DocumentID == "")
                return false;
            return MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Transactions] SET [RS_TaxDocument_ID]=" + RS_TaxDocument_ID.ToString() + ",[RS_TaxDocument_Number]=N'" + RS_TaxDocument_Number.Replace("'", "''") + "' WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString(), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, true, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
        }


        //########################################################################################################
        private DataTable SellerItemDT = new DataTable();
        /// <summary>
        /// Balance filter shared by SetOA_ItemsID and CreateTransactionEntries. Each caller sets
        /// its date, cost centre, currency and cost unit before the query.
        /// </summary>
        private DPCCstruct MyDPCCstruct = new DPCCstruct();
        private AccountBalances MyAccountBalances = new AccountBalances();
        /// <summary>
        /// Output table of the balance queries, reused and overwritten by each ListFillData call on
        /// MyAccountBalances.
        /// </summary>
        private DataTable AccountDatatable = new DataTable();
        /// <summary>
        /// Owner record, reloaded by ClearPublicVariables each time a document is cleared.
        /// </summary>
        private Owner MyOwner = new Owner();
        private Tools MyTools = new Tools();
        private Transaction MyTransaction = new Transaction();
        private Item MyItem = new Item();
        private StockUnits MyStockUnit = new StockUnits();
        private Currency MyCurrency = new Currency();
    }
}
