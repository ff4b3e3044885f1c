/*
 * Keeps one buyer-order document in memory as a header row plus item rows, loads it from and saves
 * it to OA_Transactions and OA_ManagerialEntries, and recomputes prices, VAT and excise while the
 * caller edits it. Get, GetByID, AddNew, Duplicate or Delete must run first: they set
 * ActiveDatabase and fill WorkingDataTable, whose slots 0 to 2 become DataTable_, ItemsView and
 * ItemsDataTable. Header setters look values up in the database, and when buyer, cost centre,
 * currency, rate, date or price type changes they call ResetPrices. ResetPrices rewrites each
 * row's item and unit cells so that OnColumnChanging prices the row again. Update copies the
 * fields back with SetProperties, validates them with CheckProperties, maps ItemsView onto
 * ItemsDataTable and saves everything inside one database transaction, while ListFillData and
 * ListRefresh serve separate list reads of the view.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Reflection;
using System.IO;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM, so one instance carries one document between calls. Every property setter
    /// queries through ActiveDatabase, so a loader has to run before any setter is used.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class OrdersFromByuers
    {
        #region Field

        /// <summary>
        /// Key of this document's transaction type. GetTransactionTypeForOrdersFromByuers looks up
        /// OA_TransactionTypes by this value before numbering or saving. ForceGetProperties
        /// replaces it inside the view text with the GUID stored on a loaded transaction's type.
        /// </summary>
        private string GUID = "7C1CFD45-8B15-4D7B-9752-4B11CE5CA7B3";

        /// <summary>
        /// Shared query helper for every lookup, read, save and transaction call. Each call passes
        /// both the compact-edition and the server connection and transaction, so the same code
        /// serves either database.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();

        /// <summary>
        /// Header row of OA_Transactions, taken from WorkingDataTable[0]. GetProperties reads the
        /// fields from its row 0, and SetProperties writes them back there before Update saves it.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();

        /// <summary>
        /// Links of this transaction to others. They are loaded with the document, saved in Update
        /// after the main save under the new ID, and removed by a SQL delete in RealDelete.
        /// </summary>
        public TransactionLinks TransactionLinks = new TransactionLinks();
        /// <summary>
        /// Editable item rows read from the items view (WorkingDataTable[1]). OnColumnChanging and
        /// OnRowDelete are attached after each load. Its descriptor is marked not for update, so
        /// its values reach the database only through ItemsDataTable.
        /// </summary>
        public DataTable ItemsView = new DataTable();
        /// <summary>
        /// OA_ManagerialEntries rows (WorkingDataTable[2]); these are the rows actually saved.
        /// Fill_ItemsDataTable brings them in step with ItemsView just before the save.
        /// </summary>
        public DataTable ItemsDataTable = new DataTable();


        /// <summary>
        /// Used only by SetOA_ItemsID, together with MyDPCCstruct and AccountDatatable, to read the
        /// stock balance of an item's account into the row's Quantity.
        /// </summary>
        private AccountBalances MyAccountBalances = new AccountBalances();
        private GalmeBex.DPCCstruct MyDPCCstruct = new GalmeBex.DPCCstruct();
        private DataTable AccountDatatable = new DataTable();

        /// <summary>
        /// Finds the item's child account under the row's account in SetOA_ItemsID.
        /// </summary>
        private Account MyAccount = new Account();

        /// <summary>
        /// Rate source for GetCurrencyRate and PriceCorrector. Its NumberOfUnits and CurrencyRate
        /// are read after a GetRate call, so they describe the currency of the most recent GetRate.
        /// </summary>
        private Currency MyCurrency = new Currency();
        private FixedAssets MyFixedAssets = new FixedAssets();

        /// <summary>
        /// View used for list reads, read-permission checks and the display names that slot 3
        /// supplies to GetProperties.
        /// </summary>
        public string ViewName = "ViewOA_OrdersFromByuers";
        public string TableName = "OA_Transactions";
        public string IDFieldName = "OA_TransactionsID";
        private DebitorCreditor MyDebitorCreditor = new DebitorCreditor();

        /// <summary>
        /// Column list of the header row. SetProperties writes into these columns by name, so a
        /// field added there must also be listed here, or the assignment to the row fails.
        /// </summary>
        private string SQLSelectForUpdate = "SELECT [OA_TransactionsID],[OA_TransactionTypesID],[DocumentDate],[TransactionDate],[IsStartBalance],[SupplierID],[Supplier],[DocumentComment],[NumericDocumentNumber],[SupplierAddress],[ReceiverAddress],[ReceiverID],[BuyerID],[OA_CostCentreID],[Rate],[IsRateFixed],[OA_CurrenciesID],[Amount],[ReceiverAddressID],[SupplierAddressID],[VAT],[Excise],[DebitorCreditorVATType],[OwnerVATType],[OA_SalePriceTypesID],[DueDate],[CreateDate],[LastUpdateDate],[OA_DepartmentsID],[OA_UsersID] FROM OA_Transactions";

        /// <summary>
        /// Signature of TotalsChangedEvent: the three sums that CalculateTotals gathers over the
        /// non-deleted item rows.
        /// </summary>
        public delegate void TotalsChange(double _Amount, double _VAT, double _Excise);

        /// <summary>
        /// Six read/save descriptors, paired index by index with WorkingDataTable. GetProperties
        /// and PrepareNewProperties fill them differently: slot 3 holds the header view row for a
        /// loaded document but the parameters row for a new one.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[6];		
        private DataTable[] WorkingDataTable = new DataTable[6];
        /// <summary>
        /// Loaded by ClearPublicVariables so that supplier name, address and owner VAT type default
        /// to the owner's data.
        /// </summary>
        private Owner MyOwner = new Owner();
        /// <summary>
        /// Supplies the server date for new documents and the RS item lookup behind
        /// GetDataTableByRSItemCode.
        /// </summary>
        private Tools MyTools = new Tools();

        /// <summary>
        /// Set by every loader and by ListFillData. All setters and saves use its connections,
        /// transactions, permissions and register currency.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// Mode of the current document. Addnew makes the DocumentDate setter renumber on a year
        /// change and makes SetProperties write user, department and create date. The mode also
        /// decides which permission and evaluation checks apply.
        /// </summary>
        public GalmeBex.ActionTypeENUM UpdateAction;
        /// <summary>
        /// Reason passed to the last ResetPrices that was not cancelled, so a caller can tell why
        /// prices changed.
        /// </summary>
        public GalmeBex.SalePriceChangingReasonENUM SalePriceChangingLastReason;
        /// <summary>
        /// Descriptors and tables for list reads, sized 1 or 2 by ListFillData. ListRefresh indexes
        /// them directly, so ListFillData has to run before it.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Adapters kept between list reads and handed by ref to ReadDataFromDatabase.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;
        /// <summary>
        /// One table reused by every GetDataTableByRSItemCode call. Each caller receives the same
        /// instance, refilled with the latest lookup.
        /// </summary>
        private DataTable ItemDT;
        /// <summary>
        /// Filled by DB_BeginTransaction and passed unchanged to the commit or rollback that ends
        /// the same save, so both ends of one save handle the transaction alike.
        /// </summary>
        private bool IsExternalDBTransaction;
        /// <summary>
        /// Re-entry guard for OnColumnChanging. While it is true, the writes that the handler and
        /// its Set helpers make to other cells of the same row still raise ColumnChanging, but the
        /// handler returns at once. OnColumnChanging clears it when it ends.
        /// </summary>
        private bool ResetingFlag;
        
        #endregion

        #region events

        /// <summary>
        /// Raised by RiseTotalsEvent after item edits and deletions. With no subscriber, totals are
        /// recomputed only by Update and ResetPrices.
        /// </summary>
        public event TotalsChange TotalsChangedEvent;

        #endregion
        /// <summary>
        /// Raised by ResetPrices before any repricing, and only when item rows exist. A handler
        /// that sets Cancel keeps both the old prices and the old price type.
        /// </summary>
        public event BeforeOrdersFromByuersResetPricesEventHandler BeforeOrdersFromByuersResetPrices;
        protected virtual void OnBeforeOrdersFromByuersResetPrices(BeforeOrdersFromByuersResetPricesEventArgs e)
        {
            if (BeforeOrdersFromByuersResetPrices != null)
            {
                BeforeOrdersFromByuersResetPrices(this, e);
            }
        }
        
        #region Propeties

        /// <summary>
        /// Zero for a new or duplicated document until Update runs. The save helper receives it by
        /// ref, and Update then re-reads it from the saved header row.
        /// </summary>
        private int _ID;

		private int _BuyerID;
		private int _ReceiverID;
		/// <summary>
		/// Group of the current buyer, taken from the debtor lookup or the loaded view row.
		/// SetProperties does not write it.
		/// </summary>
		private int _BuyerOA_DebitorCreditorGroupID;
		private string _BuyerCode;
        private string _BuyerName;
        private string _ReceiverCode;
        private string _ReceiverName;
        private int _OA_CostCentreID;
        private string _CostCentreName;
        private int _OA_CurrenciesID;
        private string _Currency;
        /// <summary>
        /// Both VAT types must be one of the four values CheckProperties accepts. Changing the
        /// owner type through its setter reprices all items.
        /// </summary>
        private int _OwnerVATType;
        private int _DebitorCreditorVATType;
        /// <summary>
        /// ClearPublicVariables assigns DueDate and then sets IsDueDateNULL back to true, because
        /// the DueDate setter clears the flag. SetProperties writes DBNull while the flag is true.
        /// </summary>
        private DateTime _DueDate;
        public bool IsDueDateNULL;

        public bool ReflectInformationInEntries;

        /// <summary>
        /// Percentage returned by GenerateVATRate. GeneratePriceWithoutVAT divides by 1.18, which
        /// matches this value and must change together with it.
        /// </summary>
        private const int VATRate = 18;
                
        private DateTime _DocumentDate;
        /// <summary>
        /// Date and number as loaded. The DocumentDate setter restores InitDocumentNumber when an
        /// existing document's date returns to its loaded year.
        /// </summary>
        private DateTime InitDocumentDate;
        private int InitDocumentNumber;
        /// <summary>
        /// The supplier side defaults to the owner in ClearPublicVariables and PrepareNewProperties
        /// and is saved as text. A SupplierID of 0 is written as DBNull.
        /// </summary>
        public int SupplierID;
        public String Supplier;
		public String SupplierAddress;
		private int _SupplierAddressesID;
        /// <summary>
        /// Header rate against the register currency. PriceCorrector uses it for foreign
        /// conversions only while _IsRateFixed is true; otherwise it asks MyCurrency for the
        /// document date's rate.
        /// </summary>
        private double _Rate;
        private bool _IsRateFixed;
        private int _ReceiverAddressesID;
        public String ReceiverAddress;
        private double _Amount;
        private double _VAT;
        private double _Excise;
		/// <summary>
		/// Overwritten by the GUID lookup during numbering, duplicate checks and SetProperties. The
		/// saved value is therefore the one found by GUID, not the one read from the row.
		/// </summary>
		public int OA_TransactionTypesID;
        /// <summary>
        /// Current price type. Apart from load and clear, only ResetPrices assigns it, so a
        /// cancelled reset leaves it unchanged.
        /// </summary>
        private int _OA_SalePriceTypesID;
        private string _SalePriceType;
        public String DocumentComment;
        /// <summary>
        /// Numbered per transaction type within one calendar year of DocumentDate; see
        /// GetNewNumericDocumentNumber.
        /// </summary>
        public int DocumentNumber;

        /// <summary>
        /// Rebuilt by fillAdditionalFields on list reads that ask for related rows. It holds copies
        /// of the header and item list tables.
        /// </summary>
        public DataSet ListDataSet;

        #endregion


        public int OwnerVATType
        {
            get
            {
                return _OwnerVATType;
            }
            set
            {
                // Only an actual change reprices. The price type stays the same and the seller VAT
                // type is reported as the reason.
                if (_OwnerVATType != value)
                {
                    _OwnerVATType = value;
                    ResetPrices(_OA_SalePriceTypesID, GalmeBex.SalePriceChangingReasonENUM.ResetSalePriceReason_SellerVATType);
                }
            }
        }

        /// <summary>
        /// Read-only here: it is set by loading and by the buyer and receiver lookups, which also
        /// report whether it changed.
        /// </summary>
        public int DebitorCreditorVATType
        {
            get
            {
                return _DebitorCreditorVATType;
            }
        }

        public DateTime DueDate
        {
            get
            {
                return _DueDate;
            }
            set
            {
                // Any assignment marks the due date as present. Only setting IsDueDateNULL to true
                // makes it null again.
                _DueDate = value;
                IsDueDateNULL = false;
            }
        }

        public DateTime DocumentDate
        {
            get 
            {
                return _DocumentDate; 
            }
            set
            {
                // The previous date is kept to decide below whether the rate must be refreshed.
                DateTime PrevDocumentDate = _DocumentDate;

                // For a new document the number changes only when the year changes. Moving within
                // the same year keeps the number; moving into another year takes that year's
                // MAX+1.
                if (UpdateAction == GalmeBex.ActionTypeENUM.ActionType_Addnew)
                {
                    if (_DocumentDate.Year != value.Year)
                    {
                        DocumentNumber = GetNewNumericDocumentNumber(value);
                    }
                }
                else
                {
                    // For a loaded document, returning to the loaded year restores the original
                    // number, so moving the date away and back does not use up a new number.
                    if (InitDocumentDate.Year == value.Year)
                    {
                        DocumentNumber = InitDocumentNumber;
                    }
                    else
                    {
                        DocumentNumber = GetNewNumericDocumentNumber(value);
                    }
                }

                // Stored before the rate lookup, because GetCurrencyRate reads _DocumentDate.
                _DocumentDate = value;

                // A fixed rate is left alone. Otherwise the rate for the new date is loaded, and
                // prices are reset when it changed or when any item is priced in another currency,
                // because PriceCorrector converts such items at the date's rates.
                if ((PrevDocumentDate != _DocumentDate) && (!_IsRateFixed))
                {
                    double PrevRate = _Rate;
                    GetCurrencyRate(_Currency);
                    if ((PrevRate != _Rate) || (ExistsItemInDiffCurrency()))
                    {
                        ResetPrices(_OA_SalePriceTypesID, GalmeBex.SalePriceChangingReasonENUM.ResetSalePriceReason_CurrrencyRate);
                    }
                }
            }
        }

        /// <summary>
        /// DataTable.Select skips deleted rows, so only current rows count. The result is true when
        /// any row's ItemSalePriceOA_CurrenciesID differs from the header currency: with header
        /// currency 1, a cleared row holding 0 already gives true.
        /// </summary>
        private bool ExistsItemInDiffCurrency()
        {
            System.Data.DataRow[] hRow = ItemsView.Select("[ItemSalePriceOA_CurrenciesID] <> " + _OA_CurrenciesID.ToString());

            if (hRow.Length == 0)
            {
                return false;
            }

            return true;
        }

        public int SupplierAddressesID
		{
			get
			{
                return _SupplierAddressesID;
			}
			set
			{
                // Cleared first, so an unknown ID never leaves the previous address behind.
                SupplierAddress = "";
                _SupplierAddressesID = 0;

                DataTable hDataTable = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Address] FROM [OA_OwnerAddresses] WHERE [OA_OwnerAddressesID]=" + value.ToString(),
                    hDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // A found owner address sets both the text and the ID. Otherwise the ID stays 0
                // and the text falls back to the owner address kept in OA_Parameters.
                if (hDataTable.Rows.Count > 0)
                {
                    SupplierAddress = hDataTable.Rows[0]["Address"].ToString();
                    _SupplierAddressesID = value;
                    return;
                }

                SupplierAddress = MyDORVOTRO_Tools.GetValue("[OwnerAddress]", "[OA_Parameters]", "[OA_ParametersID]=1", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

            }
		}

        public int OA_CurrenciesID
        {
            get
            {
                return _OA_CurrenciesID;
            }
            set
            {
                // The old currency and rate are kept to decide below whether prices must be reset.
                int PrevOA_CurrenciesID = _OA_CurrenciesID;
                double PrevRate = _Rate;

                DataTable hDataTable = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Currency] FROM [OA_Currencies] WHERE [OA_CurrenciesID]=" + value.ToString(), hDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (hDataTable.Rows.Count > 0)
                {
                    // The rate for the document date is loaded before the ID and name fields
                    // change.
                    GetCurrencyRate(hDataTable.Rows[0]["Currency"].ToString());

                    _OA_CurrenciesID = value;
                    _Currency = hDataTable.Rows[0]["Currency"].ToString();
                                      
                    // Repricing happens when the currency or rate changed, or when some item is
                    // priced in another currency. Re-selecting the same currency at the same rate
                    // still reprices if any row carries a different item currency.
                    if ((PrevOA_CurrenciesID != _OA_CurrenciesID) || (PrevRate != _Rate) || (ExistsItemInDiffCurrency()))
                    {
                        ResetPrices(_OA_SalePriceTypesID, GalmeBex.SalePriceChangingReasonENUM.ResetSalePriceReason_Currrency);
                    }
                }
                else if (value != 0)
                {
                    // An unknown nonzero ID logs error 51190 and leaves currency and rate as they
                    // were. An unknown 0 is ignored without a message.
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_CurrenciesID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                        System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }

        public string Currency
        {
            get
            {
                return _Currency;
            }
            set
            {
                string PrevCurrency = _Currency;
                double PrevRate = _Rate;

                DataTable hDataTable = new DataTable();
                // Looked up by name with single quotes doubled, so a name containing an apostrophe
                // still forms valid SQL and matches.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_CurrenciesID] FROM [OA_Currencies] WHERE [Currency]=N'" + value.Replace("'", "''") + "'", hDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (hDataTable.Rows.Count > 0)
                {
                    _OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["OA_CurrenciesID"].ToString());

                    GetCurrencyRate(value);

                    _Currency = value;
                                        
                    // Same repricing rule as OA_CurrenciesID, compared on the currency name.
                    if ((PrevCurrency != _Currency) || (PrevRate != _Rate) || (ExistsItemInDiffCurrency()))
                    {
                        ResetPrices(_OA_SalePriceTypesID, GalmeBex.SalePriceChangingReasonENUM.ResetSalePriceReason_Currrency);
                    }
                }
                else if (value.Trim() != "")
                {
                    // An unknown non-blank name logs error 51190; a blank name is ignored and
                    // nothing changes.
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[Currency]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                        System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }

        public double Rate
        {
            get
            {
                return _Rate;
            }
            set
            {
                // Only a change reprices. Assigning a rate does not set IsRateFixed, so a later
                // date or currency change can replace it.
                if (_Rate != value)
                {
                    _Rate = value;

                    ResetPrices(_OA_SalePriceTypesID, GalmeBex.SalePriceChangingReasonENUM.ResetSalePriceReason_CurrrencyRate);

                }
            }
        }

        public bool IsRateFixed
        {
            get
            {
                return _IsRateFixed;
            }
            set
            {
                // Setting true only stores the flag. Setting false reloads the table rate for the
                // document date and reprices if it differs: a fixed 2.7 over a table rate of 2.6
                // becomes 2.6 and prices are reset.
                _IsRateFixed = value;
                if (!value)
                {
                    double PrevRate = _Rate;
                    GetCurrencyRate(_Currency);
                    if (PrevRate != _Rate)
                    {
                        ResetPrices(_OA_SalePriceTypesID, GalmeBex.SalePriceChangingReasonENUM.ResetSalePriceReason_CurrrencyRate);
                    }
                }
            }
        }

        public int ReceiverID
        {
            get
            {
                return _ReceiverID;
            }
            set
            {
                // The receiver is cleared before the lookup, so an unknown ID leaves it empty
                // while the buyer is untouched.
                _ReceiverID = 0;
                _ReceiverCode = "";
                _ReceiverName = "";
                ReceiverAddress = "";
                _ReceiverAddressesID = 0;

                DataTable hDataTable = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Code],[Name],[Address],[VATType],[OA_DebitorCreditorGroupID],[OA_SalePriceTypesID] FROM [OA_DebitorCreditor] WHERE [OA_DebitorCreditorID]=" + value.ToString(), hDataTable,
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (hDataTable.Rows.Count > 0)
                {
                    _ReceiverID = value;
                    _ReceiverCode = hDataTable.Rows[0]["Code"].ToString();
                    _ReceiverName = hDataTable.Rows[0]["Name"].ToString();
                    ReceiverAddress = hDataTable.Rows[0]["Address"].ToString();

                    // With no buyer yet, the receiver also becomes the buyer and brings VAT type,
                    // group and price type through ResetPriceForBuyer. When a buyer is already
                    // set, only the receiver changes and nothing is repriced.
                    if (_BuyerID == 0)
                    {
                        _BuyerID = _ReceiverID;
                        _BuyerCode = _ReceiverCode;
                        _BuyerName = _ReceiverName;
                        // Compared before the overwrite, so ResetPriceForBuyer knows whether a VAT
                        // type change alone needs repricing.
                        bool VATTypeCganged = (_DebitorCreditorVATType != MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["VATType"].ToString()));
                        _DebitorCreditorVATType = MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["VATType"].ToString());

                        _BuyerOA_DebitorCreditorGroupID = MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["OA_DebitorCreditorGroupID"].ToString());
                        ResetPriceForBuyer(MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["OA_SalePriceTypesID"].ToString()), VATTypeCganged);
                    }

                }
            }
        }

        public string ReceiverCode
        {
            get
            {
                return _ReceiverCode;
            }
            set
            {
                // Looked up by code, with quotes doubled. On a miss, the receiver is cleared at
                // the end of the setter.
                DataTable hDataTable = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_DebitorCreditorID],[Name],[Address],[VATType],[OA_DebitorCreditorGroupID],[OA_SalePriceTypesID] FROM [OA_DebitorCreditor] WHERE [Code]=N'" + value.Replace("'", "''") + "'", hDataTable,
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (hDataTable.Rows.Count > 0)
                {
                    _ReceiverID = MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["OA_DebitorCreditorID"].ToString());
                    _ReceiverCode = value;
                    _ReceiverName = hDataTable.Rows[0]["Name"].ToString();
                    ReceiverAddress = hDataTable.Rows[0]["Address"].ToString();
                    // The address ID is reset because the address text now comes from the debtor
                    // row itself.
                    _ReceiverAddressesID = 0;

                    if (_BuyerID == 0)
                    {
                        _BuyerID = _ReceiverID;
                        _BuyerCode = _ReceiverCode;
                        _BuyerName = _ReceiverName;
                        bool VATTypeCganged = (_DebitorCreditorVATType != MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["VATType"].ToString()));
                        _DebitorCreditorVATType = MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["VATType"].ToString());
                        _BuyerOA_DebitorCreditorGroupID = MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["OA_DebitorCreditorGroupID"].ToString());
                        ResetPriceForBuyer(MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["OA_SalePriceTypesID"].ToString()), VATTypeCganged);
                    }
                    return;
                }

                _ReceiverID = 0;
                _ReceiverCode = "";
                _ReceiverName = "";
                ReceiverAddress = "";
                _ReceiverAddressesID = 0;

            }
        }

        public string ReceiverName
        {
            get
            {
                return _ReceiverName;
            }
        }

		public int ReceiverAddressesID
		{
			get
			{
                return _ReceiverAddressesID;
            }
			set
            {
                // Cleared first, so every path below starts from an empty address.
                ReceiverAddress = "";
                _ReceiverAddressesID = 0;

                DataTable hDataTable = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_DebitorCreditorID],[Address] FROM [OA_DebitorCreditorAddresses] WHERE [OA_DebitorCreditorAddressesID]=" + value.ToString(),
                    hDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // An address is accepted only if it belongs to the current receiver, so ReceiverID
                // must be set first. An address of another debtor leaves text and ID empty; an
                // unknown ID falls back to the receiver's main address with ID 0.
                if (hDataTable.Rows.Count > 0)
                {
                    if (_ReceiverID == MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["OA_DebitorCreditorID"].ToString()))
                    {
                        ReceiverAddress = hDataTable.Rows[0]["Address"].ToString();
                        _ReceiverAddressesID = value;
                        return;
                    }
                }
                else
                {
                    ReceiverAddress = MyDORVOTRO_Tools.GetValue("[Address]", "[OA_DebitorCreditor]", "[OA_DebitorCreditorID]=" + _ReceiverID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, 
                        ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                }
            }
		}

        public int BuyerID
        {
            get
            {
                return _BuyerID;
            }
            set
            {
                // The buyer is cleared first, so an unknown ID leaves no buyer, while the receiver
                // keeps its value.
                _BuyerID = 0;
                _BuyerCode = "";
                _BuyerName = "";
                _BuyerOA_DebitorCreditorGroupID = 0;

                DataTable hDataTable = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Code],[Name],[Address],[VATType],[OA_DebitorCreditorGroupID],[OA_SalePriceTypesID] FROM [OA_DebitorCreditor] WHERE [OA_DebitorCreditorID]=" + value.ToString(), hDataTable, 
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (hDataTable.Rows.Count > 0)
                {
                    _BuyerID = value;
                    _BuyerCode = hDataTable.Rows[0]["Code"].ToString();
                    _BuyerName = hDataTable.Rows[0]["Name"].ToString();
                    // Computed before the VAT type is overwritten, for ResetPriceForBuyer.
                    bool VATTypeCganged = (_DebitorCreditorVATType != MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["VATType"].ToString()));
                    _DebitorCreditorVATType = MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["VATType"].ToString());
                    
                    _BuyerOA_DebitorCreditorGroupID = MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["OA_DebitorCreditorGroupID"].ToString());

                    // The price type is settled for the new buyer before the receiver default is
                    // applied. An empty receiver then takes the buyer and the buyer's main
                    // address.
                    ResetPriceForBuyer(MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["OA_SalePriceTypesID"].ToString()), VATTypeCganged);
                    if (_ReceiverID == 0)
                    {
                        _ReceiverID = _BuyerID;
                        _ReceiverCode = _BuyerCode;
                        _ReceiverName = _BuyerName;
                        ReceiverAddress = hDataTable.Rows[0]["Address"].ToString();
                        _ReceiverAddressesID = 0;
                    }
                }
            }
        }


        /// <summary>
        /// Chooses the price type after a buyer change: the buyer's own open type wins, otherwise
        /// the cost centre's. For example, buyer type 0, cost-centre type 5 (open) and current type
        /// 3 give ResetPrices(5) with the no-buyer reason. Each branch that resets returns at once,
        /// so one change costs at most one repricing.
        /// </summary>
        private void ResetPriceForBuyer(int pOA_SalePriceTypesID, bool VATTypeCganged)
        {
            // A buyer without a price type, or with a closed one, falls back to the cost centre's
            // type.
            if ((pOA_SalePriceTypesID == 0) || (IsSalePriceTypeClosed(pOA_SalePriceTypesID)))
            {
                int OA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("[OA_SalePriceTypesID]", "OA_CostCentre", "WHERE [OA_CostCentreID]=" + _OA_CostCentreID, 
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if ((OA_SalePriceTypesID == 0) || (IsSalePriceTypeClosed(OA_SalePriceTypesID)))
                {
                    if (OA_SalePriceTypesID != _OA_SalePriceTypesID)
                    {
                        ResetPrices(OA_SalePriceTypesID, GalmeBex.SalePriceChangingReasonENUM.ResetSalePriceReason_NoBuyerGetCostCentrePrice);
                        return;
                    }
                }
                else if (OA_SalePriceTypesID != _OA_SalePriceTypesID)
                {
                    ResetPrices(OA_SalePriceTypesID, GalmeBex.SalePriceChangingReasonENUM.ResetSalePriceReason_NoBuyerGetCostCentrePrice);
                    return;
                }
            }
            else if (_OA_SalePriceTypesID != pOA_SalePriceTypesID)
            {
                ResetPrices(pOA_SalePriceTypesID, GalmeBex.SalePriceChangingReasonENUM.ResetSalePriceReason_BuyerOrReceiver);
                return;
            }

            // Reached only when the price type stays the same. A changed buyer VAT type still
            // reprices, because the VAT rate and the price without VAT depend on it.
            if (VATTypeCganged)
            {
                ResetPrices(_OA_SalePriceTypesID, GalmeBex.SalePriceChangingReasonENUM.ResetSalePriceReason_BuyerVATType);
            }
        }

        public string BuyerCode
        {
            get
            {
                return _BuyerCode;
            }
            set
            {
                // The same lookup as BuyerID, by code and with quotes doubled.
                DataTable hDataTable = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_DebitorCreditorID],[Name],[Address],[VATType],[OA_DebitorCreditorGroupID],[OA_SalePriceTypesID] FROM [OA_DebitorCreditor] WHERE [Code]=N'" + value.Replace("'", "''") + "'", hDataTable, 
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (hDataTable.Rows.Count > 0)
                {
                    _BuyerID = MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["OA_DebitorCreditorID"].ToString());
                    _BuyerCode = value;
                    _BuyerName = hDataTable.Rows[0]["Name"].ToString();

                    bool VATTypeCganged = (_DebitorCreditorVATType != MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["VATType"].ToString()));
                    _DebitorCreditorVATType = MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["VATType"].ToString());

                    _BuyerOA_DebitorCreditorGroupID = MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["OA_DebitorCreditorGroupID"].ToString());

                    // As in BuyerID, the price type is settled before an empty receiver is
                    // defaulted to the buyer.
                    ResetPriceForBuyer(MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["OA_SalePriceTypesID"].ToString()), VATTypeCganged);
                    if (_ReceiverID == 0)
                    {
                        _ReceiverID = _BuyerID;
                        _ReceiverCode = _BuyerCode;
                        _ReceiverName = _BuyerName;
                        ReceiverAddress = hDataTable.Rows[0]["Address"].ToString();
                    }
                    return;
                }

                // An unknown code clears the buyer but keeps the receiver and the current prices.
                _BuyerID = 0;
                _BuyerCode = "";
                _BuyerName = "";
                _BuyerOA_DebitorCreditorGroupID = 0;

            }
        }

        public string BuyerName
        {
            get
            {
                return _BuyerName;
            }
        }

        public int OA_CostCentreID
        {
            get
            {
                return _OA_CostCentreID;
            }
            set
            {
                // A found cost centre applies its price type unless the buyer has an open one; see
                // ResetPriceForCostCentre.
                DataTable hDataTable = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Name],[OA_SalePriceTypesID] FROM [OA_CostCentre] WHERE [OA_CostCentreID]=" + value.ToString(), hDataTable,
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (hDataTable.Rows.Count > 0)
                {
                    _OA_CostCentreID = value;
                    _CostCentreName = hDataTable.Rows[0]["Name"].ToString();

                    ResetPriceForCostCentre(MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["OA_SalePriceTypesID"].ToString()));
                    return;
                }
                // An unknown ID clears the cost centre, leaving only the buyer's price type, or
                // none.
                _OA_CostCentreID = 0;
                _CostCentreName = "";
                ResetPriceForCostCentre(0);
            }
        }

        public string CostCentreName
        {
            get
            {
                return _CostCentreName;
            }
            set
            {
                DataTable hDataTable = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_CostCentreID],[OA_SalePriceTypesID] FROM [OA_CostCentre] WHERE [Name]=N'" + value.Replace("'", "''") + "'", hDataTable,
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (hDataTable.Rows.Count > 0)
                {
                    _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["OA_CostCentreID"].ToString());
                    _CostCentreName = value;

                    ResetPriceForCostCentre(MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["OA_SalePriceTypesID"].ToString()));
                    return;
                }
                // Assigned through the property, so its own lookup for ID 0 and its reset also run
                // before the reset below.
                OA_CostCentreID = 0;
                _CostCentreName = "";
                ResetPriceForCostCentre(0);
            }
        }

        /// <summary>
        /// The buyer's open price type wins over the cost centre's. Buyer type 4 (open), current 4
        /// and cost centre 7 change nothing; a buyer without a type, cost centre 7 and current 4
        /// reset prices to 7 with the cost-centre reason.
        /// </summary>
        private void ResetPriceForCostCentre(int pOA_SalePriceTypesID)
        {
            // The buyer's price type is re-read from OA_DebitorCreditor rather than taken from a
            // field.
            if (BuyerID != 0)
            { 
                int OA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("[OA_SalePriceTypesID]", "OA_DebitorCreditor", "WHERE [OA_DebitorCreditorID]=" + BuyerID,
                    ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if ((OA_SalePriceTypesID != 0) && (!IsSalePriceTypeClosed(OA_SalePriceTypesID)))
                {
                    if (_OA_SalePriceTypesID != OA_SalePriceTypesID)
                    {
                        ResetPrices(OA_SalePriceTypesID, GalmeBex.SalePriceChangingReasonENUM.ResetSalePriceReason_BuyerOrReceiver);
                    }
                    return;
                }
            }

            if (_OA_SalePriceTypesID != pOA_SalePriceTypesID)
            {
                ResetPrices(pOA_SalePriceTypesID, GalmeBex.SalePriceChangingReasonENUM.ResetSalePriceReason_CostCentre);
            }
        }

        /// <summary>
        /// Header totals are refreshed only by CalculateTotals, which runs in Update, in
        /// ResetPrices and on item edits when TotalsChangedEvent has a subscriber.
        /// </summary>
        public double Amount
        {
            get
            {
                return _Amount;
            }
        }

        public double VAT
        {
            get
            {
                return _VAT;
            }
        }

        public double Excise
        {
            get
            {
                return _Excise;
            }
        }

        public int OA_SalePriceTypesID
        {
            get
            {
                return _OA_SalePriceTypesID;
            }
            set
            {
                DataTable hDataTable = new DataTable();
                // Validates the ID against OA_SalePriceTypes and reads its description.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_SalePriceTypesID],[Description] FROM [OA_SalePriceTypes] WHERE [OA_SalePriceTypesID]=" + value,
                    hDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                int NewOA_SalePriceTypesID;
                string NewSalePriceType;
                if (hDataTable.Rows.Count > 0)
                {
                    NewOA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["OA_SalePriceTypesID"].ToString());
                    NewSalePriceType = MyDORVOTRO_Tools.GetStringValue(hDataTable.Rows[0]["Description"].ToString());
                }
                else
                {
                    // An unknown ID means no price type at all.
                    NewOA_SalePriceTypesID = 0;
                    NewSalePriceType = "";
                }
                // ResetPrices runs even when the type equals the current one, so assigning the
                // same ID reprices every row again.
                ResetPrices(NewOA_SalePriceTypesID, GalmeBex.SalePriceChangingReasonENUM.ResetSalePriceReason_SalePriceType);
                // A cancelled reset leaves the price type as it was.
                if (_OA_SalePriceTypesID == NewOA_SalePriceTypesID)
                    _SalePriceType = NewSalePriceType;
            }
        }

        public string SalePriceType
        {
            get
            {
                return _SalePriceType;
            }
            set
            {
                DataTable hDataTable = new DataTable();
                // The same flow as OA_SalePriceTypesID, looked up by description with quotes
                // doubled.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_SalePriceTypesID],[Description] FROM [OA_SalePriceTypes] WHERE [Description]=N'" + value.Replace("'", "''") + "'",
                    hDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                int NewOA_SalePriceTypesID;
                string NewSalePriceType;
                if (hDataTable.Rows.Count > 0)
                {
                    NewOA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(hDataTable.Rows[0]["OA_SalePriceTypesID"].ToString());
                    NewSalePriceType = MyDORVOTRO_Tools.GetStringValue(hDataTable.Rows[0]["Description"].ToString());
                }
                else
                {
                    NewOA_SalePriceTypesID = 0;
                    NewSalePriceType = "";
                }
                ResetPrices(NewOA_SalePriceTypesID, GalmeBex.SalePriceChangingReasonENUM.ResetSalePriceReason_SalePriceType);
                // A cancelled reset leaves the price type as it was.
                if (_OA_SalePriceTypesID == NewOA_SalePriceTypesID)
                    _SalePriceType = NewSalePriceType;
            }
        }



        #region Methods

        /// <summary>
        /// Returns a new table filled by ListFillData, without related item rows.
        /// </summary>
        public System.Data.DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            System.Data.DataTable ListDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref ListDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return ListDataTable;
        }

        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "",
            string SORT_String = "", bool GetRelatedTableInfo = false)
        {
            ActiveDatabase = pActiveDataBase;

            // Two descriptors when item rows are wanted as well, one otherwise. ListRefresh
            // touches slot 1 only in the first case.
            if (GetRelatedTableInfo)
            {
                MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[2];
                WorkingDataTableForList = new DataTable[2];
            }
            else
            {
                MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
                WorkingDataTableForList = new DataTable[1];
            }

            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            // Slot 1 reads the items view keyed by entry ID and is never saved.
            if (GetRelatedTableInfo)
            {
                MySaveDataToDatabaseForList[1].TableName = "ViewOA_OrdersFromByuersItems";
                MySaveDataToDatabaseForList[1].ID_FieldName = "OA_ManagerialEntriesID";
                MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;
            }

            // Without the managerial accounting licence, error 51214 is logged and the filter
            // becomes 1=2, which matches no row. The call still returns the list's columns, with
            // no rows.
            if (ActiveDatabase.LicenseManagerialAccounting == 0)
            {
                ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                MySaveDataToDatabaseForList[0].WHERE_String = Filter_String = "1=2";
            }

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String, GetRelatedTableInfo);

        }



        public bool ListRefresh(ref System.Data.DataTable ListDataTable, string Filter_String, string SORT_String, bool GetRelatedTableInfo = false)
        {
            // Sorting is taken on every refresh, but the filter is rebuilt below from the
            // Filter_String argument.
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // Without read permission the query is forced empty. With permission, the filter
            // passes through GetViewPermission, and its result becomes the WHERE text.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            }

            // Item rows are limited to transactions that pass the same header filter, through an
            // IN subquery. On the compact edition the view's SQL is read from OA_Views and used as
            // a derived table; on the server the view is named directly.
            if (GetRelatedTableInfo)
            {
                if (ActiveDatabase.isDBCompactEdition)
                {
                    string ViewDeclaration = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM (" + ViewDeclaration + ") AS " + ViewName +
                        " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";

                }
                else
                {
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                }
                MySaveDataToDatabaseForList[1].ORDERBY_String = MyDORVOTRO_Tools.GlueORDERBY(IDFieldName);
            }

            // On failure the error is logged and the read is repeated with 1=2, so the caller
            // still gets an empty table with the right columns, and false is returned.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);

                //Repair the fault
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, 
                    ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans,
                    ActiveDatabase.CommandTimeout);

                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                {
                }

                return (false);
            }

            ListDataTable = WorkingDataTableForList[0];

            if (GetRelatedTableInfo)
            {
                // Only reads that include related rows rebuild ListDataSet.
                fillAdditionalFields(ref ListDataTable);
            }

            return (true);

        }

        private void fillAdditionalFields(ref System.Data.DataTable ListDataTable)
        {
            ListDataSet = new DataSet();
            // Each call builds a new DataSet holding copies of both list tables under fixed names,
            // so later reads do not alter a set already handed out.
            WorkingDataTableForList[0].TableName = "OrdersFromByuersOperations";
            WorkingDataTableForList[1].TableName = "OrdersFromByuersOperationsItems";

            ListDataSet.Tables.Add(WorkingDataTableForList[0].Copy());
            ListDataSet.Tables.Add(WorkingDataTableForList[1].Copy());
        }

        /// <summary>
        /// Re-reads one row of a list table by ID through the passed database, keeping a displayed
        /// list in step after a save.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, System.Data.DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }






        /// <summary>
        /// Get and GetByID do the same work: set _ID and ActiveDatabase, then load in update mode.
        /// False means the links failed, read permission is missing, the read failed, or no header
        /// row exists.
        /// </summary>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(GalmeBex.ActionTypeENUM.ActionType_Update);
        }

        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(GalmeBex.ActionTypeENUM.ActionType_Update);
        }

        /// <summary>
        /// Fills OA_TransactionTypesID from the GUID. A result of 0 means the type is not defined:
        /// it is logged, numbering then returns 0, the duplicate check returns false and
        /// SetProperties fails.
        /// </summary>
        private bool GetTransactionTypeForOrdersFromByuers()
        {
            OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_TransactionTypesID", "OA_TransactionTypes", "[GUID]=N'" + GUID + "'",
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            if (OA_TransactionTypesID == 0)
            {
                ActiveDatabase.ErrorAdd(00, "Can not get data!", "Unable to define transaction type for Orders from byueroperations ([GUID]='" + GUID + "') !",
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Loading runs in this order: links, mode, cleared fields, read permission, descriptors,
        /// one read of all slots, handler hookup, then field copies. ClearPublicVariables must
        /// follow the mode assignment because it reads UpdateAction.
        /// </summary>
        private bool GetProperties(GalmeBex.ActionTypeENUM pUpdateAction, bool GetTransactionLinks = true)
        {
            // Duplicate passes false, so links are read for ID 0 and the copy starts without the
            // source's links.
            if (!TransactionLinks.GetByID(GetTransactionLinks ? _ID : 0, ActiveDatabase))
            {
                return false;
            }

            UpdateAction = pUpdateAction;

            ClearPublicVariables();

            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            }

            // The descriptors are cleared, so slots left unset here, 4 and 5, carry nothing over
            // from an earlier load.
            MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);

            // Slot 0: the header row in OA_Transactions, checked against the view's permissions.
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            // Slot 1: item rows from the items view, for display and editing only.
            MySaveDataToDatabase[1].TableName = "ViewOA_OrdersFromByuersItems";
            MySaveDataToDatabase[1].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[1].WHERE_String = "WHERE OA_TransactionsID = " + _ID;
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;

            // Slot 2: the entry rows that are saved, checked against the entries view's
            // permissions.
            MySaveDataToDatabase[2].TableName = "OA_ManagerialEntries";
            MySaveDataToDatabase[2].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[2].WHERE_String = "WHERE OA_TransactionsID = " + _ID;
            MySaveDataToDatabase[2].ViewForPermission = "ViewOA_ManagerialEntries";

            // Slot 3: the header row as the view shows it, for the display names read at the end.
            MySaveDataToDatabase[3].TableName = ViewName;
            MySaveDataToDatabase[3].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[3].TableIsNotForUpdate = true;

            MySaveDataToDatabase[4].TableIsNotForUpdate = true;
            MySaveDataToDatabase[5].TableIsNotForUpdate = true;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            ItemsView = WorkingDataTable[1];
            ItemsDataTable = WorkingDataTable[2];

            // Each load attaches the handlers to the table just read, so editing ItemsView
            // immediately recalculates rows.
            ItemsView.ColumnChanging += new System.Data.DataColumnChangeEventHandler(OnColumnChanging);
            ItemsView.RowDeleted += new System.Data.DataRowChangeEventHandler(OnRowDelete);

            // No header row means the ID does not exist. The tables have already been replaced at
            // this point, but the method reports failure.
            if (DataTable_.Rows.Count == 0)
            {
                return false;
            }
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());

            // Fields are assigned directly rather than through setters, so loading does not
            // renumber, look anything up or reprice.
            if (!DBNull.Value.Equals(DataTable_.Rows[0]["DocumentDate"]))
            {
                _DocumentDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataTable_.Rows[0]["DocumentDate"], true);
                InitDocumentDate = _DocumentDate;
            }

            // Assigned through the property, which clears IsDueDateNULL. Without a stored due
            // date, the flag set by ClearPublicVariables stays true.
            if (!DBNull.Value.Equals(DataTable_.Rows[0]["DueDate"]))
            {
                IsDueDateNULL = false;
                DueDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataTable_.Rows[0]["DueDate"], true);
            }


            _BuyerID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["BuyerID"].ToString());
            _ReceiverID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ReceiverID"].ToString());
            _ReceiverAddressesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ReceiverAddressID"].ToString());
            _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CostCentreID"].ToString());
            _OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CurrenciesID"].ToString().Trim());
            // A missing currency is read as the register currency, which always goes with rate 1
            // and no fixed flag.
            if (_OA_CurrenciesID == 0)
            {
                _OA_CurrenciesID = ActiveDatabase.RegisterCurrenciesID;
                _Currency = ActiveDatabase.RegisterCurrency;
            }
            if (_OA_CurrenciesID == ActiveDatabase.RegisterCurrenciesID)
            {
                _IsRateFixed = false;
                _Rate = 1;
            }

            ReceiverAddress = DataTable_.Rows[0]["ReceiverAddress"].ToString();
            _Amount = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Amount"].ToString(), 8);
            _VAT = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["VAT"].ToString(), 8);
            _Excise = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Excise"].ToString(), 8);
            // The rate and the fixed flag are then taken from the stored row.
            _Rate = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Rate"].ToString().Trim(), 8);
            _IsRateFixed = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["IsRateFixed"].ToString().Trim());

            SupplierID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["SupplierID"].ToString());
            Supplier = DataTable_.Rows[0]["Supplier"].ToString();
            SupplierAddress = DataTable_.Rows[0]["SupplierAddress"].ToString();
            _SupplierAddressesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["SupplierAddressID"].ToString());

            OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_TransactionTypesID"].ToString());
            _OA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_SalePriceTypesID"].ToString());
            DocumentComment = DataTable_.Rows[0]["DocumentComment"].ToString();
            DocumentNumber = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["NumericDocumentNumber"].ToString());
            // Kept so the DocumentDate setter can restore this number when the date returns to the
            // loaded year.
            InitDocumentNumber = DocumentNumber;

            _OwnerVATType = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OwnerVATType"].ToString().Trim());
            _DebitorCreditorVATType = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["DebitorCreditorVATType"].ToString().Trim());

            // Fills slot 3 from adjusted view SQL when the view returned nothing for this ID.
            ForceGetProperties(GUID, OA_TransactionTypesID, WorkingDataTable[3], _ID);

            // Display names come from the view row. Without a row they stay empty, as
            // ClearPublicVariables left them.
            if (WorkingDataTable[3].Rows.Count > 0)
            {
                _BuyerCode = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Buyer code"].ToString());
                _BuyerName = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Buyer name"].ToString());
                _BuyerOA_DebitorCreditorGroupID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[3].Rows[0]["OA_DebitorCreditorGroupID"].ToString());
                _ReceiverCode = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Receiver code"].ToString());
                _ReceiverName = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Receiver name"].ToString());
                _CostCentreName = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Cost centre"].ToString());
                _Currency = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Currency"].ToString().Trim());
                _SalePriceType = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Price type"].ToString().Trim());
            }

            return true;

        }

        /// <summary>
        /// Covers a transaction the view does not list because it is stored under another type. The
        /// view SQL from OA_Views has this class's GUID replaced by the stored type's GUID, or gets
        /// an OR ... IS NULL clause when the stored type has none, and the row is read from that
        /// SQL.
        /// </summary>
        private void ForceGetProperties(string OperationGUID, int OA_TransactionTypeID, DataTable ViewItemsDatatable, int TransactionsID)
        {
            // Runs only for an empty result and a real ID.
            if ((ViewItemsDatatable.Rows.Count != 0) || (TransactionsID == 0))
            {
                return;
            }

            string ViewDeclaration = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            string OperationTypeGUID = MyDORVOTRO_Tools.GetValue("[GUID]", "[OA_TransactionTypes]", " [OA_TransactionTypesID] =" + OA_TransactionTypeID, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            if (OperationTypeGUID.Trim() == "")
            {
                ViewDeclaration = ViewDeclaration + " OR [OA_Transactions].[OA_TransactionTypesID] IS NULL";
            }
            else
            {
                ViewDeclaration = ViewDeclaration.Replace(OperationGUID, OperationTypeGUID);
            }

            MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT * FROM (" + ViewDeclaration + ") AS " + ViewName + " WHERE " + ViewName + ".OA_TransactionsID=" + TransactionsID,
                ViewItemsDatatable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
        }

        /// <summary>
        /// Starts a new, empty document in Addnew mode; see PrepareNewProperties.
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return (PrepareNewProperties());
        }

        /// <summary>
        /// Turns an existing document into a new one. It keeps header and items, drops links, takes
        /// today's server date without time and a fresh number for that year, and sets ID 0 with
        /// Addnew mode, so Update inserts it.
        /// </summary>
        public bool Duplicate(DataBase pActiveDataBase, int pID)
        {

            ActiveDatabase = pActiveDataBase;
            _ID = pID;

            if (!GetProperties(GalmeBex.ActionTypeENUM.ActionType_Update, GetTransactionLinks: false))
            {
                return false;
            }

            // Assigned to the field, so the setter's renumbering and rate refresh do not run; the
            // number is taken explicitly on the next line.
            _DocumentDate = MyTools.GetServerDateTime(ActiveDatabase).Date;
            DocumentNumber = GetNewNumericDocumentNumber(_DocumentDate);
            _ID = 0;
            //ID will be automatically set on successful Update
            UpdateAction = GalmeBex.ActionTypeENUM.ActionType_Addnew;

            return true;

        }


        private void ClearPublicVariables()
        {
            // The owner record supplies supplier name, address and VAT type below.
            MyOwner.Get(ActiveDatabase);

            // An update keeps _ID, so clearing the fields before a reload does not lose the record
            // being loaded.
            if (UpdateAction == GalmeBex.ActionTypeENUM.ActionType_Addnew)
            {
                _ID = 0;
            }
            // The server date keeps its time part here, unlike Duplicate, which keeps only the
            // date.
            _DocumentDate = MyTools.GetServerDateTime(ActiveDatabase);
            InitDocumentDate = _DocumentDate;
            SupplierID = 0;
            Supplier = MyOwner.Name;
            SupplierAddress = MyOwner.Address;
            _SupplierAddressesID = 0;

            _BuyerID = 0;
            _BuyerCode = "";
            _BuyerName = "";
            _BuyerOA_DebitorCreditorGroupID = 0;
            _ReceiverID = 0;
            _ReceiverCode = "";
            _ReceiverName = "";
            ReceiverAddress = "";
            _ReceiverAddressesID = 0;
            _OA_CostCentreID = 0;
            _CostCentreName = "";
            _IsRateFixed = false;
            _Rate = 0;
            // The DueDate setter clears the flag, so the flag is set back to true on the next
            // line; swapping these two lines would save a due date on every new document.
            DueDate = _DocumentDate;
            IsDueDateNULL = true;
            _OA_CurrenciesID = 0;
            _Currency = "";
            _Amount = 0;
            _VAT = 0;
            _Excise = 0;
            OA_TransactionTypesID = 0;
            _OA_SalePriceTypesID = 0;
            _SalePriceType = "";
            DocumentComment = "";
            DocumentNumber = 0;
            // The owner VAT type starts from the owner record; the debtor VAT type stays 0 until a
            // buyer or receiver is chosen.
            _OwnerVATType = (int)MyOwner.VATType;
            _DebitorCreditorVATType = 0;

             
        }

        /// <summary>
        /// Prepares an empty new document: fields are cleared, a number is taken for the current
        /// year, empty tables are read with ID 0 to get their columns, and the parameters row
        /// supplies defaults.
        /// </summary>
        private bool PrepareNewProperties(bool GetByID = true)
        {

            UpdateAction = GalmeBex.ActionTypeENUM.ActionType_Addnew;

            ClearPublicVariables();

            // Numbered after ClearPublicVariables set the date, so the year is the server's
            // current year.
            DocumentNumber = GetNewNumericDocumentNumber(_DocumentDate);


            MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
            // ID 0 matches no row, so these reads return column layouts only, giving ItemsView and
            // ItemsDataTable their columns with no rows.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            MySaveDataToDatabase[1].TableName = "ViewOA_OrdersFromByuersItems";
            MySaveDataToDatabase[1].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[1].WHERE_String = "WHERE OA_ManagerialEntriesID = 0";
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;

            MySaveDataToDatabase[2].TableName = "OA_ManagerialEntries";
            MySaveDataToDatabase[2].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[2].WHERE_String = "WHERE OA_ManagerialEntriesID = 0";
            MySaveDataToDatabase[2].ViewForPermission = "ViewOA_ManagerialEntries";

            // Slots 3 and 5 both read parameters row 1: slot 3 supplies cost centre and owner,
            // slot 5 the register currency.
            MySaveDataToDatabase[3].TableName = "ViewOA_ParametersBrief";
            MySaveDataToDatabase[3].ID_FieldName = "OA_ParametersID";
            MySaveDataToDatabase[3].WHERE_String = "WHERE OA_ParametersID = 1";
            MySaveDataToDatabase[3].TableIsNotForUpdate = true;

            MySaveDataToDatabase[4].TableIsNotForUpdate = true;

            MySaveDataToDatabase[5].TableName = "ViewOA_ParametersBrief";
            MySaveDataToDatabase[5].ID_FieldName = "OA_ParametersID";
            MySaveDataToDatabase[5].WHERE_String = "WHERE OA_ParametersID = 1";
            MySaveDataToDatabase[5].TableIsNotForUpdate = true;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            ItemsView = WorkingDataTable[1];
            ItemsDataTable = WorkingDataTable[2];

            ItemsView.ColumnChanging += new System.Data.DataColumnChangeEventHandler(OnColumnChanging);
            ItemsView.RowDeleted += new System.Data.DataRowChangeEventHandler(OnRowDelete);

            // Defaults go straight into the fields, so no lookup or ResetPrices runs on the empty
            // document. Rate 1 goes with the register currency.
            if (WorkingDataTable[3].Rows.Count > 0)
            {
                _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[3].Rows[0]["OA_CostCentreID"].ToString());
                _CostCentreName = WorkingDataTable[3].Rows[0]["Cost centre name"].ToString();

                _OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[5].Rows[0]["RegisterCurrenciesID"].ToString());
                _Currency = WorkingDataTable[5].Rows[0]["Register currency"].ToString();
                _Rate = 1;

                Supplier = WorkingDataTable[3].Rows[0]["Owner name"].ToString();
                SupplierAddress = WorkingDataTable[3].Rows[0]["Owner address"].ToString();
            }

            return (true);

        }

        /// <summary>
        /// The next number is the highest number of this type in DocumentDate's year plus one: a
        /// year whose highest number is 41 gives 42. The call also refreshes OA_TransactionTypesID
        /// and returns 0 when the type cannot be found.
        /// </summary>
        public int GetNewNumericDocumentNumber(DateTime DocumentDate)
        {
            int DocumentDateYear = DocumentDate.Year;

            if (!GetTransactionTypeForOrdersFromByuers()) return 0;

            // Year bounds are 'year-1-1' literals: the first day of the year inclusive up to the
            // first day of the next year exclusive, so every date and time within the year is
            // covered.
            string hCommand = "SELECT MAX(NumericDocumentNumber) FROM [OA_Transactions] WHERE [OA_TransactionTypesID]=" + OA_TransactionTypesID.ToString()
                                                                                        + " AND [DocumentDate]>='" + DocumentDateYear.ToString() + "-1-1'"
                                                                                        + " AND [DocumentDate]<'" + (DocumentDateYear + 1).ToString() + "-1-1'";

            return (MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(hCommand, 
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString()) + 1);
        }

        /// <summary>
        /// True when another transaction of this type already uses the number in the same year. An
        /// ExcludeOA_TransactionsID of 0 excludes nothing, so a new document is compared against
        /// all of them.
        /// </summary>
        public bool AlreadyExistsNumericDocumentNumber(int ExcludeOA_TransactionsID, DateTime DocumentDate, int NumericDocumentNumber)
        {
            int DocumentDateYear = DocumentDate.Year;

            if (!GetTransactionTypeForOrdersFromByuers()) return false;

            string hCommand = "SELECT COUNT(*) AS CNT FROM [OA_Transactions] WHERE [NumericDocumentNumber]=" + NumericDocumentNumber.ToString()
                                                                                + " AND [OA_TransactionTypesID]=" + OA_TransactionTypesID.ToString()
                                                                                + " AND [DocumentDate]>='" + DocumentDateYear.ToString() + "-1-1'"
                                                                                + " AND [DocumentDate]<'" + (DocumentDateYear + 1).ToString() + "-1-1'"
                                                                                + (ExcludeOA_TransactionsID != 0 ? "  AND [OA_TransactionsID]<>" + ExcludeOA_TransactionsID.ToString() : "");

            int hResInt = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(hCommand, 
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            if (hResInt > 0)
            {
                return true;
            }
            return false;
        }


        private bool SetProperties()
        {
            // Without a header row (a failed load), error 51146 is logged and nothing is written.
            if (DataTable_.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51146, "", RecordVisualizer(), "", ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            // The type is resolved here, so the saved type is the one found by GUID.
            if (!GetTransactionTypeForOrdersFromByuers()) return false;

            DataTable_.Rows[0]["IsStartBalance"] = 0;
            // The transaction date always equals the document date.
            DataTable_.Rows[0]["DocumentDate"] = _DocumentDate;
            DataTable_.Rows[0]["TransactionDate"] = _DocumentDate;
            if (SupplierID == 0)
            {
                DataTable_.Rows[0]["SupplierID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["SupplierID"] = SupplierID;
            }
            DataTable_.Rows[0]["Supplier"] = Supplier;
            DataTable_.Rows[0]["DocumentComment"] = DocumentComment;
            DataTable_.Rows[0]["NumericDocumentNumber"] = DocumentNumber;
            DataTable_.Rows[0]["SupplierAddress"] = SupplierAddress;
            if (_ReceiverID == 0)
            {
                DataTable_.Rows[0]["ReceiverID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["ReceiverID"] = _ReceiverID;
            }
            DataTable_.Rows[0]["ReceiverAddress"] = ReceiverAddress;
            if (_BuyerID == 0)
            {
                DataTable_.Rows[0]["BuyerID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["BuyerID"] = _BuyerID;
            }
            if (OA_CostCentreID == 0)
            {
                DataTable_.Rows[0]["OA_CostCentreID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_CostCentreID"] = OA_CostCentreID;
            }

            if (_OA_CurrenciesID == 0)
            {
                DataTable_.Rows[0]["OA_CurrenciesID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_CurrenciesID"] = _OA_CurrenciesID;
            }

            // A document in the register currency is always saved with rate 1 and not fixed,
            // whatever was entered.
            if (_OA_CurrenciesID == ActiveDatabase.RegisterCurrenciesID)
            {
                _IsRateFixed = false;
                _Rate = 1;
            }

            if (_ReceiverAddressesID == 0)
            {
                DataTable_.Rows[0]["ReceiverAddressID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["ReceiverAddressID"] = _ReceiverAddressesID;
            }
            if (_SupplierAddressesID == 0)
            {
                DataTable_.Rows[0]["SupplierAddressID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["SupplierAddressID"] = _SupplierAddressesID;
            }
            DataTable_.Rows[0]["Rate"] = _Rate;
            DataTable_.Rows[0]["IsRateFixed"] = _IsRateFixed;
            DataTable_.Rows[0]["Amount"] = _Amount;
            DataTable_.Rows[0]["VAT"] = _VAT;
            DataTable_.Rows[0]["Excise"] = _Excise;
            DataTable_.Rows[0]["OA_TransactionTypesID"] = OA_TransactionTypesID;


            if (_OA_SalePriceTypesID == 0)
            {
                DataTable_.Rows[0]["OA_SalePriceTypesID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_SalePriceTypesID"] = _OA_SalePriceTypesID;
            }

            DataTable_.Rows[0]["DebitorCreditorVATType"] = _DebitorCreditorVATType;
            DataTable_.Rows[0]["OwnerVATType"] = _OwnerVATType;

            // The flag decides between DBNull and the date, so a set DueDate is ignored while the
            // flag is true.
            if (IsDueDateNULL)
            {
                DataTable_.Rows[0]["DueDate"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["DueDate"] = DueDate;
            }

            // User and department are written only on insert, so later edits keep the creator.
            if (UpdateAction == GalmeBex.ActionTypeENUM.ActionType_Addnew)
            {
                DataTable_.Rows[0]["OA_UsersID"] = ActiveDatabase.OA_UsersID;
                DataTable_.Rows[0]["OA_DepartmentsID"] = ActiveDatabase.OA_DepartmentsID;
            }


            // On the server, the time comes from GETDATE and is parsed back. If parsing fails, and
            // always on the compact edition, the local clock is used. When the setting is off,
            // LastUpdateDate is emptied.
            if (ActiveDatabase.SetTransactionCreateAndLastUpdateDateTime)
            {
                if (ActiveDatabase.isDBCompactEdition)
                {
                    DataTable_.Rows[0]["LastUpdateDate"] = DateTime.Now;
                }
                else
                {
                    try
                    {
                        DataTable_.Rows[0]["LastUpdateDate"] = (MyDORVOTRO_Tools.GetDateTimeValue(DateTime.Parse(MyDORVOTRO_Tools.GetValue("SELECT GETDATE() AS DateTime ",
                            ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans)), true));
                    }
                    catch
                    {
                        DataTable_.Rows[0]["LastUpdateDate"] = DateTime.Now;
                    }
                }
            }
            else
            {
                DataTable_.Rows[0]["LastUpdateDate"] = DBNull.Value;
            }

            // On insert the create date copies the last-update value, so both are equal on a new
            // document.
            if (UpdateAction == GalmeBex.ActionTypeENUM.ActionType_Addnew)
            {
                if (ActiveDatabase.SetTransactionCreateAndLastUpdateDateTime)
                {
                    DataTable_.Rows[0]["CreateDate"] = DataTable_.Rows[0]["LastUpdateDate"];
                }
                else
                {
                    DataTable_.Rows[0]["CreateDate"] = DBNull.Value;
                }
            }

            return (true);

        }

        /// <summary>
        /// Save sequence: totals, header fields, permission, checks, then one transaction around
        /// entry mapping, header and entry save and link save. The transaction is rolled back on
        /// any failure after it opens.
        /// </summary>
        public bool Update()
        {
            // Totals go first, so the saved header Amount, VAT and Excise equal the item sums.
            CalculateTotals();
            if (!SetProperties())
            {
                return false;
            }

            // Permission and field checks run before the transaction opens, so their failures need
            // no rollback.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }

            if (!CheckProperties(UpdateAction))
            {
                return false;
            }

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Entry rows are matched to ItemsView by OA_ManagerialEntriesID inside the
            // transaction.
            Fill_ItemsDataTable("OA_ManagerialEntriesID");

            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);


            // One call saves the header and entry rows and returns the new ID through _ID. A
            // failure rolls everything back and logs the helper's error.
            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection,
                ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Accounting", 0);
                return false;
            }

            // Links are saved under the header's ID. A failure there also rolls back the header
            // and entries.
            TransactionLinks.ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            if (!TransactionLinks.Update())
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }


            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            // The ID is re-read from the saved row, so a new document now carries its database ID.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            return (true);
        }

        /// <summary>
        /// Deletes a document: licence check, load in delete mode (false when it does not exist),
        /// then RealDelete.
        /// </summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            if (ActiveDatabase.LicenseManagerialAccounting == 0)
            {
                ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                return false;
            }

            if (!GetProperties(GalmeBex.ActionTypeENUM.ActionType_Delete))
            {
                return false;
            }

            return (RealDelete());

        }


        private bool RealDelete()
        {
            UpdateAction = GalmeBex.ActionTypeENUM.ActionType_Delete;


            // Delete permission is checked on the loaded header row before any transaction opens.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);

            // One call deletes the header and its entry rows; a failure rolls back and logs the
            // helper's error.
            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)GalmeBex.ActionTypeENUM.ActionType_Delete, ref _ID, -1, "Code", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, 
                ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                return false;
            }

            // Links are removed in both directions within the same transaction; the result of this
            // statement is not checked before the commit.
            MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_TransactionLinks] WHERE [OA_TransactionsIDLink]=" + _ID + " OR [OA_TransactionsID]=" + _ID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                ActiveDatabase.ConnectionTimeout, false, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return (true);
        }

        /// <summary>
        /// Returns the live ItemsView, so a caller's edits go through OnColumnChanging.
        /// </summary>
        public DataTable GetDataTableItems()
        {
            return ItemsView;
        }

        /// <summary>
        /// Deleting a row only refreshes the totals.
        /// </summary>
        void OnRowDelete(Object sender, DataRowChangeEventArgs args)
        {
            RiseTotalsEvent();
        }

        /// <summary>
        /// Error prefix: ID 12 with number 42 gives OA_TransactionsID=12 [42] followed by a line
        /// break.
        /// </summary>
        private string RecordVisualizer()
        {
            return IDFieldName + "=" + _ID.ToString() + " [" + DocumentNumber + "]\n";
        }

        /// <summary>
        /// Validation before a save. Each failure logs its own error and returns false at once, so
        /// only the first problem is reported.
        /// </summary>
        private bool CheckProperties(GalmeBex.ActionTypeENUM UpdateAction)
        {
            if (ActiveDatabase.LicenseManagerialAccounting == 0)
            {
                ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                return false;
            }

            if ((_OA_SalePriceTypesID != 0) && (ActiveDatabase.LicenseManagerialAccounting == 0))
            {
                ActiveDatabase.ErrorAdd(51214, "", "<T>The action is allowed without specifying the type of selling price.</T>\n<T>Sale price type</T> [" + _SalePriceType + "]", "",
                    ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                return false;
            }

            // Evaluation copies are limited to 200 non-opening transactions. With 200 present, a
            // new one is refused but an edit is allowed; at 201 an edit is refused too. Deletion
            // is never limited.
            if (ActiveDatabase.EvaluationCopy && UpdateAction != GalmeBex.ActionTypeENUM.ActionType_Delete)
            {
                string TransactionsCount = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_Transactions WHERE IsStartBalance=0", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                    ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if ((UpdateAction == GalmeBex.ActionTypeENUM.ActionType_Addnew && MyDORVOTRO_Tools.GetIntValue(TransactionsCount) >= 200) ||
                    (UpdateAction == GalmeBex.ActionTypeENUM.ActionType_Update && MyDORVOTRO_Tools.GetIntValue(TransactionsCount) > 200))
                {
                    ActiveDatabase.ErrorAdd(51205, "", "<T>You have reached the maximum number of transactions allowed.</T> (200)", "",
                        ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);

                    return false;
                }
            }

            // Only the four listed VAT types are accepted, for the debtor here and for the owner
            // below.
            switch (_DebitorCreditorVATType)
            {
                case (int)VATTypeENUM.Undefined:
                case (int)VATTypeENUM.ZeroRate:
                case (int)VATTypeENUM.Untaxed:
                case (int)VATTypeENUM.Standard:
                    {
                        break;
                    }
                default:
                    {
                        ActiveDatabase.ErrorAdd(51056, "", "<T>Wrong Debitor-Creditor VAT Type.</T> DebitorCreditorVATType=" + _DebitorCreditorVATType, "", ErrorTypeENUM.ErrorType_Permission,
                            Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                        return false;
                    }
            }

            switch (_OwnerVATType)
            {
                case (int)VATTypeENUM.Undefined:
                case (int)VATTypeENUM.ZeroRate:
                case (int)VATTypeENUM.Untaxed:
                case (int)VATTypeENUM.Standard:
                    {
                        break;
                    }
                default:
                    {
                        ActiveDatabase.ErrorAdd(51056, "", "<T>Wrong Owner VAT Type.</T> OwnerVATType=" + _OwnerVATType, "", ErrorTypeENUM.ErrorType_Permission,
                            Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                        return false;
                    }
            }

            // A due date, when present, may not precede the document date. Times are ignored, so a
            // due date on the same day passes.
            if (!IsDueDateNULL)
            {
                if (_DueDate.Date < DocumentDate.Date)
                {
                    ActiveDatabase.ErrorAdd(51234, "", "<T>Due date</T> [" + _DueDate.ToString("dd.MM.yyyy") + "] < <T>Document date</T> [" + DocumentDate.ToString("dd.MM.yyyy"),
                        "", ErrorTypeENUM.ErrorType_Permission,
                        Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// Sums Amount, VAT and Excise of the non-deleted rows into the header fields. Rows
        /// 100/18/0 and 50/9/2 give 150, 27 and 2.
        /// </summary>
        public void CalculateTotals()
        {
            _Amount = 0;
            _VAT = 0;
            _Excise = 0;
            foreach (DataRow tRow in ItemsView.Rows)
            {
                if (tRow.RowState != DataRowState.Deleted)
                {
                    _Amount = _Amount + MyDORVOTRO_Tools.GetDoubleValue(tRow["Amount"].ToString().Trim(), 8);
                    _VAT = _VAT + MyDORVOTRO_Tools.GetDoubleValue(tRow["VAT"].ToString().Trim(), 8);
                    _Excise = _Excise + MyDORVOTRO_Tools.GetDoubleValue(tRow["Excise"].ToString().Trim(), 8);
                }
            }
        }

        /// <summary>
        /// Runs only with a subscriber. AcceptChanges first commits ItemsView's row states: deleted
        /// rows vanish and the others become unchanged. Fill_ItemsDataTable still works afterwards
        /// because it matches rows by OA_ManagerialEntriesID, not by row state.
        /// </summary>
        private void RiseTotalsEvent()
        {
            if (TotalsChangedEvent != null)
            {
                ItemsView.AcceptChanges();
                CalculateTotals();
                TotalsChangedEvent(_Amount, _VAT, _Excise);
            }
        }

        /// <summary>
        /// Returns 18 only when seller and item are Standard and the buyer is Standard or
        /// Undefined. Any other combination gives 0, so a ZeroRate buyer gets no VAT.
        /// </summary>
        private int GenerateVATRate(int OwnerVATType, int ItemVATType, int DebitorCreditorVATType)
        {
            if ((OwnerVATType != (int)VATTypeENUM.Standard) || (ItemVATType != (int)VATTypeENUM.Standard) ||
                (DebitorCreditorVATType != (int)VATTypeENUM.Undefined && DebitorCreditorVATType != (int)VATTypeENUM.Standard))
            {
                return 0;
            }

            return VATRate;
        }

        /// <summary>
        /// Strips VAT from a price only when a buyer exists and is ZeroRate or Untaxed while seller
        /// and item are Standard: 118 becomes 100. Without a buyer, or for any other combination,
        /// the price is kept.
        /// </summary>
        private double GeneratePriceWithoutVAT(int OwnerVATType, int ItemVATType, int DebitorCreditorVATType, double Price)
        {
            if (_BuyerID == 0)
            {
                return Price;
            }
 
            if ((OwnerVATType != (int)VATTypeENUM.Standard) || (ItemVATType != (int)VATTypeENUM.Standard) ||
                (DebitorCreditorVATType != (int)VATTypeENUM.ZeroRate && DebitorCreditorVATType != (int)VATTypeENUM.Untaxed))
            {
                return Price;
            }
            return Price / 1.18;
        }

        /// <summary>
        /// Handles each edit of an item cell before the value is stored: it validates the value,
        /// recomputes dependent cells of the same row and refreshes totals. The cells written here
        /// raise ColumnChanging again, so ResetingFlag is set before those writes and the nested
        /// calls return at once.
        /// </summary>
        private void OnColumnChanging(object sender, DataColumnChangeEventArgs args)
        {
            double PrevRate = 1;
            double NewRate = 1;

            if (ResetingFlag)
            {
                return;
            }

            // Any exception, such as a non-numeric item ID, is swallowed. Cells already written
            // stay as they are, and the flag is still cleared at the end.
            try
            {
                switch (args.Column.ColumnName)
                {
                    case "OA_ItemsID":
                        {
                            // A rejected value is replaced by the cell's current value, so the
                            // cell keeps what it had while the remaining steps still run.
                            if (!SetOA_ItemsID(args.ProposedValue.ToString(), args.Row))
                            {
                                args.ProposedValue = args.Row[args.Column.ColumnName];
                                ResetingFlag = true;
                            }

                            ResetingFlag = true;
                            // The price is adjusted for the buyer's VAT type, so an item price of
                            // 118 becomes 100 for an Untaxed buyer of a Standard seller.
                            args.Row["Price"] = GeneratePriceWithoutVAT(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType, 
                                MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8));

                            // With quantity 0, amount and excise keep their previous values.
                            // Quantity 3 at price 100 with excise rate 0.5 gives amount 300 and
                            // excise 1.5.
                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                            {
                                args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString(), 8), 2);
                                args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8), 2);
                            }

                            args.Row["VAT"] = 0;
                            // The VAT rate is re-derived from the three VAT types each time the
                            // item changes.
                            args.Row["VATRate"] = GenerateVATRate(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType);
                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                            {
                                // VAT is the share contained in the amount, Amount / (1 + 100 /
                                // rate): amount 236 at rate 18 gives 236 / 6.5556 = 36.
                                args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                            }

                            args.Row["ErrorPointer"] = 0;
                            RiseTotalsEvent();
                            break;
                        }
                    case "Code":
                        {
                            // Same steps as an item ID change, with the item found from the typed
                            // code by SetItem.
                            if (!SetItem(args.ProposedValue.ToString(), args.Row))
                            {
                                args.ProposedValue = args.Row[args.Column.ColumnName];
                                ResetingFlag = true;
                            }

                            ResetingFlag = true;
                            args.Row["Price"] = GeneratePriceWithoutVAT(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType, 
                                MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8));

                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                            {
                                args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString(), 8), 2);
                                args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8), 2);
                            }

                            args.Row["VAT"] = 0;
                            args.Row["VATRate"] = GenerateVATRate(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType );
                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                            {
                                args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                            }

                            args.Row["ErrorPointer"] = 0;
                            RiseTotalsEvent();
                            break;

                        }
                    case "Unit":
                        {
                            // SetUnit has already converted the price to the chosen unit. The
                            // price is copied as the sale price in currency and unit, amount and
                            // VAT follow, and excise is left unchanged.
                            if (!SetUnit(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
                            {
                                args.ProposedValue = args.Row[args.Column.ColumnName];
                                ResetingFlag = true;
                            }

                            ResetingFlag = true;
                            args.Row["Item sale price in sale currency and unit"] = args.Row["Price"];

                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                            {
                                args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8), 2);
                            }

                            args.Row["VAT"] = 0;
                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                            {
                                args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                            }

                            RiseTotalsEvent();
                            break;
                        }
                    case "OA_StockUnitsID":
                        {
                            // Same steps as a unit name change, with the unit given by its ID.
                            if (!SetOA_StockUnitsID(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
                            {
                                args.ProposedValue = args.Row[args.Column.ColumnName];
                                ResetingFlag = true;
                            }

                            ResetingFlag = true;
                            args.Row["Item sale price in sale currency and unit"] = args.Row["Price"];

                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                            {
                                args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8), 2);
                            }

                            args.Row["VAT"] = 0;
                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                            {
                                args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                            }

                            RiseTotalsEvent();
                            break;
                        }
                    case "Quantity":
                        {
                            // Rejected when the row has no item. Quantity is written into the row
                            // here so the lines below read the new number: quantity 4 at price 25
                            // with excise rate 0.5 gives amount 100 and excise 2.
                            if (!CheckOA_ItemsID(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
                            {
                                args.ProposedValue = args.Row[args.Column.ColumnName];
                                ResetingFlag = true;
                            }
                            ResetingFlag = true;
                            args.Row["Quantity"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);

                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                            {
                                args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString(), 8), 2);
                                args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8), 2);
                            }

                            args.Row["VAT"] = 0;
                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                            {
                                args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                            }

                            args.Row["ErrorPointer"] = 0;
                            RiseTotalsEvent();
                            break;
                        }
                    case "Price":
                        {
                            // A new price changes amount and VAT but not excise: price 12.5 with
                            // quantity 8 gives amount 100.
                            if (!CheckOA_ItemsID(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
                            {
                                args.ProposedValue = args.Row[args.Column.ColumnName];
                                ResetingFlag = true;
                            }
                            ResetingFlag = true;
                            args.Row["Price"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);

                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                            {
                                args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8), 2);
                            }

                            args.Row["VAT"] = 0;
                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                            {
                                args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                            }

                            RiseTotalsEvent();
                            break;
                        }
                    case "Amount":
                        {
                            // The price is derived back from the amount: amount 100 over quantity
                            // 8 gives price 12.5, and quantity 0 gives price 0.
                            if (!CheckOA_ItemsID(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
                            {
                                args.ProposedValue = args.Row[args.Column.ColumnName];
                                ResetingFlag = true;
                            }
                            ResetingFlag = true;
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8), 2);

                            args.Row["Price"] = 0;
                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                            {
                                args.Row["Price"] = MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8);
                            }

                            args.Row["VAT"] = 0;
                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                            {
                                args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                            }

                            RiseTotalsEvent();
                            break;
                        }
                    case "ExciseRate":
                        {
                            // A new excise rate recomputes excise only when quantity is nonzero;
                            // amount and VAT stay.
                            if (!CheckOA_ItemsID(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
                            {
                                args.ProposedValue = args.Row[args.Column.ColumnName];
                                ResetingFlag = true;
                            }
                            ResetingFlag = true;
                            args.Row["ExciseRate"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);

                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                            {
                                args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString(), 8), 2);
                            }

                            RiseTotalsEvent();
                            break;
                        }
                    case "Excise":
                        {
                            // The rate is derived back from the excise: excise 6 over quantity 4
                            // gives 1.5. This case clears the flag itself and raises no totals
                            // event.
                            if (!CheckOA_ItemsID(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
                            {
                                args.ProposedValue = args.Row[args.Column.ColumnName];
                                ResetingFlag = true;
                            }
                            ResetingFlag = true;
                            args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8), 2);

                            args.Row["ExciseRate"] = 0;
                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                            {
                                args.Row["ExciseRate"] = MyDORVOTRO_Tools.GetDoubleValue(args.Row["Excise"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8);
                            }
                            ResetingFlag = false;
                            break;
                        }
                    case "VATRate":
                        {
                            // A new VAT rate recomputes the VAT from the current amount.
                            if (!CheckOA_ItemsID(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
                            {
                                args.ProposedValue = args.Row[args.Column.ColumnName];
                                ResetingFlag = true;
                            }
                            ResetingFlag = true;
                            args.Row["VATRate"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                            args.Row["VAT"] = 0;
                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                            {
                                args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                            }

                            RiseTotalsEvent();
                            break;
                        }
                    case "VAT":
                        {
                            // An entered VAT is kept, rounded to two places, and is not checked
                            // against rate or amount.
                            if (!CheckOA_ItemsID(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
                            {
                                args.ProposedValue = args.Row[args.Column.ColumnName];
                                ResetingFlag = true;
                            }
                            ResetingFlag = true;
                            args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8), 2);
                            RiseTotalsEvent();
                            break;
                        }
                    // Acts only on a real change. A blank code clears the RS name and unit; any
                    // other code fills the row's item, unit and rates from the lookup. Because the
                    // flag is set, those writes do not reprice, so the looked-up price is kept as
                    // it is, and no totals event follows.
                    case "RS item code":
                        {
                            if (args.ProposedValue.ToString() != args.Row["RS item code"].ToString())
                            {
                                if (args.ProposedValue.ToString().Trim() == "")
                                {
                                    args.Row["RS item name"] = "";
                                    args.Row["RS item unit"] = "";
                                }
                                else
                                {
                                    ResetingFlag = true;

                                    DataTable hDataTable = GetDataTableByRSItemCode(args.ProposedValue.ToString(), ActiveDatabase);
                                    if (hDataTable.Rows.Count > 0)
                                    {
                                        args.Row["OA_ItemsID"] = hDataTable.Rows[0]["OA_ItemsID"];
                                        args.Row["OA_StockUnitsID"] = hDataTable.Rows[0]["OA_StockUnitsID"];
                                        args.Row["RS item name"] = hDataTable.Rows[0]["Seller item"];
                                        args.Row["RS item unit"] = hDataTable.Rows[0]["Seller unit"];
                                        args.Row["RS item VAT type"] = hDataTable.Rows[0]["RSItemVATType"];

                                        args.Row["Code"] = hDataTable.Rows[0]["Item code"];
                                        args.Row["Item"] = hDataTable.Rows[0]["Item name"];
                                        args.Row["Unit"] = hDataTable.Rows[0]["Stock unit"];
                                        args.Row["Price"] = hDataTable.Rows[0]["Price"];
                                        args.Row["VATRate"] = hDataTable.Rows[0]["VATRate"];
                                        args.Row["ExciseRate"] = hDataTable.Rows[0]["ExciseRate"];
                                        args.Row["Item type"] = hDataTable.Rows[0]["Item type"];
                                        args.Row["Item VAT type"] = hDataTable.Rows[0]["VAT type"];
                                    }
                                }
                            }
                            break;
                        }
                    // Stores the RS VAT type and refreshes totals, with no other cell changed.
                    case "RS item VAT type":
                        {
                            ResetingFlag = true;
                            args.Row["RS item VAT type"] = args.ProposedValue;

                            RiseTotalsEvent();
                            break;
                        }
                    default: { break; }
                }
            }
            catch
            {
            }

            // The guard is cleared on every path, including after a swallowed exception.
            ResetingFlag = false;
        }

        /// <summary>
        /// Refills the shared ItemDT for the given RS code, passing the current transaction ID
        /// along.
        /// </summary>
        public DataTable GetDataTableByRSItemCode(string RSItemCode, DataBase pActiveDataBase)
        {
            if (ItemDT == null)
                ItemDT = new DataTable();

            MyTools.GetDataTableByRSItemCode(RSItemCode, ItemDT, pActiveDataBase, _ID);

            return ItemDT;

        }

        /// <summary>
        /// Fills a row's item cells from the item record: the price in the header currency,
        /// replaced by the price-type price when one exists, plus the unit cells and, for item type
        /// 1 with an account, the stock balance as Quantity. Returns false when the item cannot be
        /// loaded or the balance read fails.
        /// </summary>
        private bool SetOA_ItemsID(string NewValue, System.Data.DataRow CurrentRow)
        {
            // Sets the guard for the cell writes below; the calling handler clears it afterwards.
            ResetingFlag = true;

            // "0" or an empty value clears every item, price and unit cell and counts as success.
            if ((NewValue == "0") || (NewValue == ""))
            {
                CurrentRow["OA_ItemsID"] = 0;
                CurrentRow["Code"] = "";
                CurrentRow["Item"] = "";
                CurrentRow["Price"] = 0;
                CurrentRow["OA_StockUnitsID"] = 0;
                CurrentRow["Unit"] = "";
                CurrentRow["Item type"] = 0;
                CurrentRow["Item VAT type"] = 0;

                CurrentRow["Item sale price"] = 0;
                CurrentRow["ItemSalePriceOA_CurrenciesID"] = 0;
                CurrentRow["Item sale price currency"] = "";
                CurrentRow["ItemSalePriceOA_StockUnitsID"] = 0;
                CurrentRow["Item sale price unit"] = "";
                CurrentRow["Item sale price in sale currency and unit"] = 0;

                CurrentRow["Has a double registration unit"] = DBNull.Value;
                CurrentRow["Register unit"] = "";
                CurrentRow["OA_StockUnitsIDRegisterUnit"] = DBNull.Value;
                CurrentRow["Quantity in register unit"] = DBNull.Value;

                
                return true;
            }

            Item oItem = new Item();
            oItem.SaleUnitIfIsNullGetUnit = true;
            // Int32.Parse throws on a non-numeric value; OnColumnChanging catches that.
            if (oItem.GetByID(Int32.Parse(NewValue), ActiveDatabase))
            {
                CurrentRow["OA_ItemsID"] = oItem.ID;
                CurrentRow["Code"] = oItem.Code;
                CurrentRow["Item"] = oItem.Name;
                // The base sale price is converted from the item's currency (the register currency
                // when none) into the header currency.
                CurrentRow["Price"] = oItem.SalePrice * PriceCorrector((oItem.OA_CurrenciesID != 0 ? oItem.OA_CurrenciesID : ActiveDatabase.RegisterCurrenciesID), _OA_CurrenciesID);

                CurrentRow["Item sale price"] = oItem.SalePrice;
                CurrentRow["ItemSalePriceOA_CurrenciesID"] = oItem.OA_CurrenciesID != 0 ? oItem.OA_CurrenciesID : ActiveDatabase.RegisterCurrenciesID;
                CurrentRow["Item sale price currency"] = oItem.Currencies;
                CurrentRow["ItemSalePriceOA_StockUnitsID"] = (oItem.OA_StockUnitsID_SaleUnit != 0 ?  oItem.OA_StockUnitsID_SaleUnit : oItem.OA_StockUnitsID);
                CurrentRow["Item sale price unit"] = oItem.SaleUnit;
                CurrentRow["Item sale price in sale currency and unit"] = CurrentRow["Price"];

                if (oItem.HasDoubleRegisterUnit)
                {
                    CurrentRow["Unit"] = oItem.SaleUnit;
                    CurrentRow["OA_StockUnitsID"] = oItem.OA_StockUnitsID_SaleUnit;
                    CurrentRow["Has a double registration unit"] = oItem.HasDoubleRegisterUnit;
                    CurrentRow["Register unit"] = oItem.Unit;
                    CurrentRow["OA_StockUnitsIDRegisterUnit"] = oItem.OA_StockUnitsID;
                }
                else
                {
                    CurrentRow["Has a double registration unit"] = DBNull.Value;
                    CurrentRow["Register unit"] = "";
                    CurrentRow["OA_StockUnitsIDRegisterUnit"] = DBNull.Value;
                    CurrentRow["Quantity in register unit"] = DBNull.Value;
                }


                // A price-type price replaces the base price when found, converted from its own
                // currency, or from the item currency when none is given.
                double SalePrice = 0;
                int SalePriceOA_CurrenciesID = 0;
                if (oItem.GetSalePriceBySalePriceTypes(ref SalePrice, ref SalePriceOA_CurrenciesID, _OA_SalePriceTypesID))
                {
                    CurrentRow["Price"] = SalePrice * PriceCorrector((SalePriceOA_CurrenciesID == 0 ? (oItem.OA_CurrenciesID != 0 ? oItem.OA_CurrenciesID : ActiveDatabase.RegisterCurrenciesID) : SalePriceOA_CurrenciesID), _OA_CurrenciesID);
                }

                // The row unit is always set to the item's sale unit, so ResetPrices writes the
                // row's own unit back afterwards.
                CurrentRow["Item VAT type"] = oItem.VATType;
                CurrentRow["OA_StockUnitsID"] = oItem.OA_StockUnitsID_SaleUnit;
                CurrentRow["Unit"] = oItem.SaleUnit;

                CurrentRow["Item type"] = oItem.ItemType;
            }
            else
            {
                CurrentRow["OA_ItemsID"] = 0;
                CurrentRow["Code"] = "";
                CurrentRow["Item"] = "";

                CurrentRow["Item sale price"] = 0;
                CurrentRow["ItemSalePriceOA_CurrenciesID"] = 0;
                CurrentRow["Item sale price currency"] = "";
                CurrentRow["ItemSalePriceOA_StockUnitsID"] = 0;
                CurrentRow["Item sale price unit"] = "";
                CurrentRow["Item sale price in sale currency and unit"] = 0;

                return false;
            }


            // For item type 1 with an account, the quantity becomes the stock balance of the
            // item's child account.
            if (CurrentRow["Item type"].ToString() == "1" && MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_AccountsID"].ToString())>0)
            {
                Parameters MyParameters = new Parameters();
                // The balance is read for the document date and cost centre, in the register
                // currency and cost unit from the parameters.
                MyDPCCstruct.Date = _DocumentDate;
                MyDPCCstruct.CostCentreIDs = _OA_CostCentreID.ToString();
                MyParameters.Get(ActiveDatabase);
                MyDPCCstruct.CurrenciesIDs = MyParameters.RegisterCurrenciesID.ToString();
                MyDPCCstruct.CostUnitIDs = MyParameters.RegisterCostUnitID.ToString();
                int OA_AccountsID = MyAccount.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_AccountsID"].ToString()),
                    AccountCategoryENUM.Item, MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()), ActiveDatabase, true, false);
                if (!MyAccountBalances.ListFillData(ActiveDatabase, ref AccountDatatable, MyDPCCstruct, 0, _ID, 0, "[OA_AccountsID]=" + OA_AccountsID.ToString(), "", false, false, false))
                {
                    return false;
                }
                if (AccountDatatable.Rows.Count > 0)
                {
                    // Without a balance row, the quantity stays as it was.
                    CurrentRow["Quantity"] = AccountDatatable.Rows[0]["Stock balance"];
                }
            }
 
            return (true);

        }



        /// <summary>
        /// Returns the factor that turns a price in the From currency into the To currency. A
        /// currency ID of 0 means the register currency, and equal currencies give 1.
        /// </summary>
        private double PriceCorrector(int FromCurrencyID, int ToCurrencyID)
        {
            double NewValue = 0;
            int RegisterCurrenciesID = 0;
            RegisterCurrenciesID = ActiveDatabase.RegisterCurrenciesID;
            // The register currency stands in for an unset target, so a document without a
            // currency prices in register terms.
            if (ToCurrencyID == 0)
            {
                ToCurrencyID = RegisterCurrenciesID;
            }
            if (FromCurrencyID == 0)
            {
                FromCurrencyID = RegisterCurrenciesID;
            }
            if (FromCurrencyID == ToCurrencyID)
            {
                NewValue = 1;
            }
            else if (FromCurrencyID == RegisterCurrenciesID)
            {
                // From register to foreign: with a fixed rate the factor is 1/_Rate, so 2.5 gives
                // 0.4; a fixed rate of 0 gives 1.
                if (_IsRateFixed)
                {
                    if (_Rate != 0)
                    {
                        NewValue = 1 / _Rate;
                    }
                    else
                    {
                        NewValue = 1;
                    }
                }
                else
                {
                    // Without a fixed rate, the factor is units / rate: 250 per 100 units gives
                    // 0.4. A table rate of 0 leaves the factor at 0, so the price becomes 0.
                    double hRate = MyCurrency.GetRate(ToCurrencyID, DocumentDate, ActiveDatabase);

                    if (hRate != 0)
                    {
                        NewValue = 1 / hRate; 
                    }
                    if (MyCurrency.NumberOfUnits != 0) NewValue = NewValue * MyCurrency.NumberOfUnits;
                }
            }
            else if (ToCurrencyID == RegisterCurrenciesID)
            {
                // Foreign to register: rate divided by units, so 250 per 100 units gives 2.5.
                NewValue = MyCurrency.GetRate(FromCurrencyID, DocumentDate, ActiveDatabase);
                if (MyCurrency.NumberOfUnits != 0) NewValue = NewValue / MyCurrency.NumberOfUnits;
            }
            else
            {
                // Between two foreign currencies with a fixed header rate: the From rate over the
                // fixed rate, divided by the From currency's units. A From rate of 3.0 over a
                // fixed 2.0 gives 1.5.
                if (_IsRateFixed)
                {
                    if (_Rate != 0)
                    {
                        NewValue = MyCurrency.GetRate(FromCurrencyID, DocumentDate, ActiveDatabase) / _Rate;
                    }
                    if (MyCurrency.NumberOfUnits != 0) NewValue = NewValue / MyCurrency.NumberOfUnits;
                }
                else
                {
                    // The To rate is fetched first and the From rate second, so NumberOfUnits
                    // belongs to the From currency when it is applied below.
                    double ToRate = MyCurrency.GetRate(ToCurrencyID, DocumentDate, ActiveDatabase);
                    if (ToRate != 0)
                    {
                        NewValue = MyCurrency.GetRate(FromCurrencyID, DocumentDate, ActiveDatabase) / ToRate;

                    }
                    if (MyCurrency.NumberOfUnits != 0) NewValue = NewValue / MyCurrency.NumberOfUnits;
                }
            }
            return NewValue;
            

        }

        /// <summary>
        /// Finds an item by typed code and fills the row. Blank clears the item cells; an unknown
        /// code logs error 51111 and returns false.
        /// </summary>
        private bool SetItem(string NewValue, System.Data.DataRow CurrentRow)
        {
            string NewItemsID;
            double NewQuantity = 0;
            
            ResetingFlag = true;
            
            if (NewValue == "")
            {
                CurrentRow["OA_ItemsID"] = 0;
                CurrentRow["Code"] = "";
                CurrentRow["Item"] = "";
                CurrentRow["Price"] = 0;
                CurrentRow["OA_StockUnitsID"] = 0;
                CurrentRow["Unit"] = "";
                CurrentRow["Item type"] = 0;
                CurrentRow["Item VAT type"] = 0;
                return true;
                
            }
            
            // First tries a code that also carries a quantity. On success, Quantity is written
            // with the guard off so that the quantity edit recalculates through OnColumnChanging.
            // False is then returned, so the caller puts back the row's current Code, which
            // SetOA_ItemsID has just set to the item's own code, in place of the typed text.
            Item hItem = new Item();
            NewItemsID = hItem.GetIDAndWeightByCode(NewValue, ref NewQuantity, ActiveDatabase);
            if ((NewItemsID != "") && (SetOA_ItemsID(NewItemsID, CurrentRow)))
            {
                ResetingFlag = false;
                CurrentRow["Quantity"] = NewQuantity;
                ResetingFlag = true;
                return false;  
            }


            // Otherwise the code must match OA_Items.Code exactly.
            NewItemsID = MyDORVOTRO_Tools.GetValue("OA_ItemsID", "OA_Items", "Code =N'" + NewValue.Replace("'", "''") + "'", 
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (NewItemsID == "")
            {
                ActiveDatabase.ErrorAdd(51111, "", "[" + NewValue + "] " + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetItem", "DORVOTRO_Accounting", 0);
                return false;
            }
            return (SetOA_ItemsID(NewItemsID, CurrentRow));
        }

        /// <summary>
        /// Validates a unit given by name and converts the row price to it. It needs an item, a
        /// non-blank name and a known unit; each failure logs its own error and returns false.
        /// </summary>
        private bool SetUnit(string NewValue, System.Data.DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            PrevRate = 1;
            NewRate = 1;

            ResetingFlag = true;

            int OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString());

            if (OA_ItemsID == 0)
            {
                ActiveDatabase.ErrorAdd(51162, "", "[" + NewValue + "] " + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                return false;
            }
            
            if (NewValue == "")
            {
                ActiveDatabase.ErrorAdd(51144, "", TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                return false;
            }

            
            string StockUnitsID = "";

            StockUnitsID = MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits", "Unit =N'" + NewValue.Replace("'", "''") + "'", 
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (StockUnitsID == "")
            {
                ActiveDatabase.ErrorAdd(51159, "", "[" + NewValue + "] " + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                return false;
            }
            
            // The unit ID is stored only after RealSetStockUnit accepted it and converted the
            // price.
            if (!RealSetStockUnit(OA_ItemsID, StockUnitsID, CurrentRow, ref PrevRate, ref NewRate))
            {
                return false;
            }

            CurrentRow["OA_StockUnitsID"] = StockUnitsID;
            return true;
        }


        /// <summary>
        /// Returns false only when the row has no item, which makes OnColumnChanging keep the old
        /// value of a numeric cell.
        /// </summary>
        private bool CheckOA_ItemsID(string NewValue, System.Data.DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            int OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString());

            if (OA_ItemsID == 0)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Same as SetUnit, but for a unit given by ID. The unit name is written before validation,
        /// so the name cell changes even when the ID is then rejected.
        /// </summary>
        private bool SetOA_StockUnitsID(string NewValue, System.Data.DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            PrevRate = 1;
            NewRate = 1;

            ResetingFlag = true;

            int OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString());

            if (OA_ItemsID == 0)
            {
                ActiveDatabase.ErrorAdd(51162, "", "[" + NewValue + "] <T>Item should be specified before specifying unit !</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                return false;
            }

            if (NewValue == "")
            {
                ActiveDatabase.ErrorAdd(51144, "", TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                return false;
            }
            
            string Unit = "";

            Unit = MyDORVOTRO_Tools.GetValue("Unit", "OA_StockUnits", "OA_StockUnitsID =" + MyDORVOTRO_Tools.GetIntValue(NewValue).ToString(), 
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            CurrentRow["Unit"] = Unit;

            return (RealSetStockUnit(OA_ItemsID, NewValue, CurrentRow, ref PrevRate, ref NewRate));
        }

        /// <summary>
        /// Checks that a unit belongs to the item and sets the row price for that unit in the
        /// header currency.
        /// </summary>
        private bool RealSetStockUnit(int OA_ItemsID, string NewValue, System.Data.DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            Item oItem = new Item();
            oItem.SaleUnitIfIsNullGetUnit = true;
            if (!oItem.GetByID(OA_ItemsID, ActiveDatabase))
            {
                return false;
            }

            // Items with a double registration unit keep their sale unit: the cells are reset to
            // it and false is returned, so the caller keeps the old value.
            if (oItem.HasDoubleRegisterUnit)
            {
                CurrentRow["Unit"] = oItem.SaleUnit;
                CurrentRow["OA_StockUnitsID"] = oItem.OA_StockUnitsID_SaleUnit;
                return false;
            }

            // Any unit other than the base unit must appear among the item's units.
            if (MyDORVOTRO_Tools.GetIntValue(NewValue) != oItem.OA_StockUnitsID)
            {
                if (oItem.ItemUnitsView.Rows.Count == 0)
                {
                    ActiveDatabase.ErrorAdd(51161, "", "[" + NewValue.ToString() + "] <T>Unit does not belong to item units !</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error,
                        Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                    return false;
                }
                
                System.Data.DataRow[] hDataRow = oItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + NewValue + "'");
                if (hDataRow.Length == 0)
                {
                    ActiveDatabase.ErrorAdd(51161, "", "[" + NewValue.ToString() + "] <T>Unit does not belong to item units !</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error,
                        Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }

            // The starting price is the item's sale price per sale unit, replaced by the
            // price-type price when one exists.
            double PrevValue = oItem.SalePrice;
            int PrevCurrencyID = _OA_CurrenciesID;
            oItem.GetSalePriceBySalePriceTypes(ref PrevValue, ref PrevCurrencyID, _OA_SalePriceTypesID);

            // Prices are converted through each unit's Stock register rate. With sale-unit rate 12
            // and a price of 60, the base unit costs 60 / 12 = 5, and a unit with rate 6 costs 5 ×
            // 6 = 30. When the sale unit is the base unit, only the multiplication applies.
            if (oItem.OA_StockUnitsID_SaleUnit != oItem.OA_StockUnitsID)
            {
                if (MyDORVOTRO_Tools.GetIntValue(NewValue) == oItem.OA_StockUnitsID)
                {
                    System.Data.DataRow[] hDataRow = oItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + oItem.OA_StockUnitsID_SaleUnit + "'");
                    if (hDataRow.Length != 0)
                    {
                        PrevValue = PrevValue / MyDORVOTRO_Tools.GetDoubleValue(hDataRow[0]["Stock register rate"].ToString(), 8);
                    }
                }
                else if (MyDORVOTRO_Tools.GetIntValue(NewValue) != oItem.OA_StockUnitsID_SaleUnit)
                {
                    System.Data.DataRow[] hDataRow = oItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + oItem.OA_StockUnitsID_SaleUnit + "'");
                    if (hDataRow.Length != 0)
                    {
                        PrevValue = PrevValue / MyDORVOTRO_Tools.GetDoubleValue(hDataRow[0]["Stock register rate"].ToString(), 8);
                    }
                    hDataRow = oItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + NewValue + "'");
                    if (hDataRow.Length != 0)
                    {
                        PrevValue = PrevValue * MyDORVOTRO_Tools.GetDoubleValue(hDataRow[0]["Stock register rate"].ToString(), 8);
                    }
                }
            }
            else
            {
                if (MyDORVOTRO_Tools.GetIntValue(NewValue) != oItem.OA_StockUnitsID_SaleUnit)
                {
                    System.Data.DataRow[] hDataRow = oItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + NewValue + "'");
                    if (hDataRow.Length != 0)
                    {
                        PrevValue = PrevValue * MyDORVOTRO_Tools.GetDoubleValue(hDataRow[0]["Stock register rate"].ToString(), 8);
                    }
                }
            }

            // Finally the price is converted from its currency (price-type, item, then register
            // currency) into the header currency.
            CurrentRow["Price"] = PrevValue * PriceCorrector((PrevCurrencyID == 0 ? (oItem.OA_CurrenciesID != 0 ? oItem.OA_CurrenciesID : ActiveDatabase.RegisterCurrenciesID ): PrevCurrencyID), _OA_CurrenciesID);

            return true;
        }


        private string TransactionsID_AndEntryIndexMessage(System.Data.DataRow CurrentRow)
        {
            // Builds a 1-based row position plus transaction and entry IDs for error texts; an ID
            // of 0 is left out.
            int hRowIndex = CurrentRow.Table.Rows.IndexOf(CurrentRow) + 1;
            return ("\n" + MyDORVOTRO_Tools.GetStringValue((_ID == 0 ? "" : "OA_TransactionsID " + "[" + _ID.ToString() + "] ")) + " " +
                (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ManagerialEntriesID"].ToString()) == 0 ? "" : "OA_ManagerialEntriesID " + "[" + CurrentRow["OA_ManagerialEntriesID"].ToString() + "]") +
                " <T>Entry number</T>" + " [" + hRowIndex.ToString() + "]");
        }

        #endregion

        #region Properties and methods, defined for OneToManyDataBind

        public int ID
        {
            get { return _ID; }
        }

        /// <summary>
        /// Brings the saved entry rows in step with ItemsView, matched by RelTableIdFieldName. The
        /// first pass marks entry rows for deletion; the second updates matched rows and adds new
        /// ones.
        /// </summary>
        public void Fill_ItemsDataTable(string RelTableIdFieldName)
        {

            for (int i = 0; i < ItemsDataTable.Rows.Count; i++)
            {
                // Entry rows without an ID, or whose ID no longer appears in ItemsView, are
                // deleted.
                if (MyDORVOTRO_Tools.GetIntValue(ItemsDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
                {
                    ItemsDataTable.Rows[i].Delete();

                }
                else
                {
                    if (MyDORVOTRO_Tools.FindInDataTable(ItemsView, RelTableIdFieldName, ItemsDataTable.Rows[i][RelTableIdFieldName].ToString(), 0, false) == -1)
                    {
                        ItemsDataTable.Rows[i].Delete();
                    }
                }
            }
            
            DataRow tRow;
            bool hfindinDB;
            // Deleted view rows are skipped; their entry rows were already removed by the first
            // pass.
            for (int i = 0; i < ItemsView.Rows.Count; i++)
            {
                if (ItemsView.Rows[i].RowState == DataRowState.Deleted)
                {
                    continue;
                }
                hfindinDB = false;
                int hRowIndex = -1;

                // Only a positive ID is searched for. A row with ID 0, or one that is not found,
                // becomes a new entry row.
                if(MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i][RelTableIdFieldName].ToString()) > 0)
                {
                    hRowIndex = MyDORVOTRO_Tools.FindInDataTable(ItemsDataTable, RelTableIdFieldName, ItemsView.Rows[i][RelTableIdFieldName].ToString(),
                        0, false);
                }
                
                if (hRowIndex == -1)
                {
                    hfindinDB = true;
                }

                if (hfindinDB)
                {
                    tRow = ItemsDataTable.NewRow();
                }
                else
                {
                    tRow = ItemsDataTable.Rows[hRowIndex];
                }

                tRow["OA_TransactionsID"] = ItemsView.Rows[i]["OA_TransactionsID"];
                tRow["OA_ItemsID"] = ItemsView.Rows[i]["OA_ItemsID"];
                // A unit of 0 is saved as DBNull, and the same 0-to-DBNull rule applies to the
                // sale-price fields below.
                if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_StockUnitsID"].ToString()) == 0)
                {
                    tRow["OA_StockUnitsID"] = DBNull.Value;
                }
                else
                {
                    tRow["OA_StockUnitsID"] = ItemsView.Rows[i]["OA_StockUnitsID"];
                }
                tRow["Amount"] = ItemsView.Rows[i]["Amount"];
                tRow["Price"] = ItemsView.Rows[i]["Price"];
                tRow["Excise"] = ItemsView.Rows[i]["Excise"];
                tRow["ExciseRate"] = ItemsView.Rows[i]["ExciseRate"];
                tRow["Quantity"] = ItemsView.Rows[i]["Quantity"];
                tRow["VAT"] = ItemsView.Rows[i]["VAT"];
                tRow["VATRate"] = ItemsView.Rows[i]["VATRate"];
             
                // Blank RS code, name and unit are stored as DBNull.
                if (ItemsView.Rows[i]["RS item code"].ToString() == "")
                {
                    tRow["ItemCode"] = DBNull.Value;
                }
                else
                {
                    tRow["ItemCode"] = ItemsView.Rows[i]["RS item code"];
                }
                if (ItemsView.Rows[i]["RS item name"].ToString() == "")
                {
                    tRow["Item"] = DBNull.Value;
                }
                else
                {
                    tRow["Item"] = ItemsView.Rows[i]["RS item name"];
                }
                if (ItemsView.Rows[i]["RS item unit"].ToString() == "")
                {
                    tRow["Unit"] = DBNull.Value;
                }
                else
                {
                    tRow["Unit"] = ItemsView.Rows[i]["RS item unit"];
                }
                tRow["ItemType"] = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["Item type"].ToString());
                tRow["ItemVATType"] = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["Item VAT type"].ToString());
                tRow["RSItemVATType"] = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["RS item VAT type"].ToString());

                if (MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Item sale price"].ToString(), 8) == 0)
                {
                    tRow["ItemSalePrice"] = DBNull.Value;
                }
                else
                {
                    tRow["ItemSalePrice"] = MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Item sale price"].ToString(), 8);
                }

                if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["ItemSalePriceOA_CurrenciesID"].ToString()) == 0)
                {
                    tRow["ItemSalePriceOA_CurrenciesID"] = DBNull.Value;
                }
                else
                {
                    tRow["ItemSalePriceOA_CurrenciesID"] = ItemsView.Rows[i]["ItemSalePriceOA_CurrenciesID"];
                }

                if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["ItemSalePriceOA_StockUnitsID"].ToString()) == 0)
                {
                    tRow["ItemSalePriceOA_StockUnitsID"] = DBNull.Value;
                }
                else
                {
                    tRow["ItemSalePriceOA_StockUnitsID"] = ItemsView.Rows[i]["ItemSalePriceOA_StockUnitsID"];
                }

                if (MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Item sale price in sale currency and unit"].ToString(), 8) == 0)
                {
                    tRow["ItemSalePriceInSaleCurrencyAndUnit"] = DBNull.Value;
                }
                else
                {
                    tRow["ItemSalePriceInSaleCurrencyAndUnit"] = MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Item sale price in sale currency and unit"].ToString(), 8);
                }

                // The quantity in the register unit is saved only for items with a double
                // registration unit.
                if (MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[i]["Has a double registration unit"].ToString()))
                {
                    tRow["QuantityInRegisterUnit"] = MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Quantity in register unit"].ToString(), 8);
                }
                else
                {
                    tRow["QuantityInRegisterUnit"] = DBNull.Value;
                }

                // New rows are added only after all cells are set.
                if (hfindinDB)
                {
                    ItemsDataTable.Rows.Add(tRow);
                }

            }

        }
       
        /// <summary>
        /// Checks the row's unit against the item's units, then reads the Measure of the sale unit
        /// into PrevRate and of the row's unit into NewRate. Each stays as passed in when its unit
        /// is the base unit.
        /// </summary>
        private bool CalculateUnitRate(System.Data.DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            Item oItem = new Item();
            oItem.SaleUnitIfIsNullGetUnit = true;
            if (!oItem.GetByID(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()), ActiveDatabase))
            {
                return (false);
            }

            string StockUnitsID = CurrentRow["OA_StockUnitsID"].ToString();
            if (MyDORVOTRO_Tools.GetIntValue(StockUnitsID) != oItem.OA_StockUnitsID)
            {
                if (oItem.ItemUnitsView.Rows.Count == 0)
                {
                    ActiveDatabase.ErrorAdd(51162, "", "[" + StockUnitsID + "] " + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error,
                        Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CalculateUnitRate", "DORVOTRO_Accounting", 0);
                    return false;
                }
                else
                {
                    System.Data.DataRow[] hDataRow = oItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + StockUnitsID + "'");
                    if (hDataRow.Length == 0)
                    {
                        ActiveDatabase.ErrorAdd(51162, "", "[" + StockUnitsID + "] " + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error,
                            Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CalculateUnitRate", "DORVOTRO_Accounting", 0);
                        return false;
                    }
                }
            }

            if (oItem.OA_StockUnitsID != oItem.OA_StockUnitsID_SaleUnit)
            {
                System.Data.DataRow[] hDataRow = oItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + oItem.OA_StockUnitsID_SaleUnit.ToString() + "'");
                if (hDataRow.Length != 0)
                {
                    PrevRate = MyDORVOTRO_Tools.GetDoubleValue(hDataRow[0]["Measure"].ToString(), 8);
                }
            }

            if (MyDORVOTRO_Tools.GetIntValue(StockUnitsID) != oItem.OA_StockUnitsID)
            {
                System.Data.DataRow[] hDataRow = oItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + StockUnitsID + "'");
                if (hDataRow.Length != 0)
                {
                    NewRate = MyDORVOTRO_Tools.GetDoubleValue(hDataRow[0]["Measure"].ToString(), 8);
                }
            }

            return (true);

        }

        private string TransactionsIDMessage(string PrefixString = "")
        {
            // With prefix "Save" and ID 12, gives Save, a line break, and OA_TransactionsID [12].
            // Both parts are empty for a blank prefix and ID 0.
            return ((PrefixString == "" ? "" : PrefixString + "\n") +
                (_ID == 0 ? "" : "OA_TransactionsID " + "[" + _ID.ToString() + "] "));
        }

        private string TransactionsID_AndManagerialEntryIndexMessage(System.Data.DataRow CurrentRow, string PrefixString = "")
        {
            // Same parts as TransactionsID_AndEntryIndexMessage, ordered row number, entry ID,
            // transaction ID, with an optional prefix line.
            int hRowIndex = CurrentRow.Table.Rows.IndexOf(CurrentRow) + 1;
            return ((PrefixString == "" ? "" : PrefixString + "\n") +
            "<T>Row number</T>" + " [" + hRowIndex.ToString() + "]\n" +
            (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ManagerialEntriesID"].ToString()) == 0 ? "" : "OA_ManagerialEntriesID " + "[" + CurrentRow["OA_ManagerialEntriesID"].ToString() + "]") +
            (_ID == 0 ? "" : " OA_TransactionsID " + "[" + _ID.ToString() + "] "));
        }


        #endregion


        /// <summary>
        /// Applies a new price type and reprices every row. The before-event runs only when a
        /// handler and rows exist, and a cancel returns before anything changes.
        /// </summary>
        public void ResetPrices(int NewOA_SalePriceTypesID, GalmeBex.SalePriceChangingReasonENUM pSalePriceChangingReason)
        {
            if(BeforeOrdersFromByuersResetPrices != null && ItemsView.Rows.Count != 0)
            {
                bool isCancelled = false;
                BeforeOrdersFromByuersResetPricesEventArgs eventArgs = new BeforeOrdersFromByuersResetPricesEventArgs(isCancelled, pSalePriceChangingReason);
                OnBeforeOrdersFromByuersResetPrices(eventArgs);
                if (eventArgs.Cancel) return;
            }
                

            SalePriceChangingLastReason = pSalePriceChangingReason;

            // The new type must be stored before the rows are touched, because SetOA_ItemsID reads
            // _OA_SalePriceTypesID.
            _OA_SalePriceTypesID = NewOA_SalePriceTypesID;

            foreach (DataRow hRow in ItemsView.Rows)
            {
                if (hRow.RowState == System.Data.DataRowState.Deleted)
                {
                    continue;
                }
                int hOA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(hRow["OA_StockUnitsID"].ToString());
                // Rows without a unit are skipped and keep their prices.
                if (hOA_StockUnitsID != 0)
                {
                    // Writing the item ID raises ColumnChanging, so SetOA_ItemsID prices the row
                    // again with the current type, currency and rate. It also resets the unit to
                    // the sale unit and may refresh the stock quantity.
                    hRow["OA_ItemsID"] = MyDORVOTRO_Tools.GetIntValue(hRow["OA_ItemsID"].ToString());
                    // Writing the row's own unit back raises ColumnChanging again, so
                    // RealSetStockUnit converts the new price to that unit.
                    hRow["OA_StockUnitsID"] = hOA_StockUnitsID;
                }
            }

            // Header totals follow the repriced rows even when no TotalsChangedEvent subscriber
            // exists.
            CalculateTotals();
        }

        private void GetCurrencyRate(string NewValue)
        {
            // The stored rate is CurrencyRate as read after GetRate for _DocumentDate, so the
            // document date must be set before this call.
            _Rate = MyCurrency.GetRate(NewValue, _DocumentDate, ActiveDatabase);
            _Rate = MyCurrency.CurrencyRate;
        }

        private bool IsSalePriceTypeClosed(int pOA_SalePriceTypesID)
        {
            // Reads the IsClosed flag of the price type. ResetPriceForBuyer and
            // ResetPriceForCostCentre skip a closed type as if none were set.
            return MyDORVOTRO_Tools.GetBooleanValue(MyDORVOTRO_Tools.GetValue("[IsClosed]", "OA_SalePriceTypes", "WHERE [OA_SalePriceTypesID]=" + pOA_SalePriceTypesID,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
        }
    }
}
