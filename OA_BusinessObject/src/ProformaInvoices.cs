/*
 * Holds one proforma invoice in memory, a header row in OA_Transactions plus item lines, and
 * loads, edits, prices and saves it. Get, AddNew and Duplicate fill the state through
 * GetProperties or PrepareNewProperties, which also hook the item table's change events. Update
 * writes the state back with SetProperties and saves header, lines and transaction links in one
 * database transaction, and Delete removes them. The setters for currency, rate, date, receiver,
 * cost centre, sale price type and VAT type share the private fields and call ResetPrices.
 * ResetPrices reassigns each line's item and unit, so OnColumnChanging recomputes its price, VAT
 * and excise and raises the totals event. ActiveDatabase must be assigned by a loading method
 * before any setter runs, because every setter queries through it.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Reflection;
using System.Runtime.InteropServices;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM through ComVisible. An instance holds one document at a time: every load
    /// method replaces the header fields, the item tables and the save slots. The item-table
    /// handlers are hooked to whichever tables the latest load produced.
    /// </summary>
    [ComVisible(true)]
    public class ProformaInvoices
    {
        /// <summary>
        /// Standard VAT percentage used by GenerateVATRate and GeneratePriceWithoutVAT. With 18, a
        /// gross price of 118 splits into 100 net and 18 VAT.
        /// </summary>
        private const int VATRate = 18;




        #region Public events
        /// <summary>
        /// Raised by ResetPrices before any line is repriced, carrying the reason. A handler that
        /// sets Cancel stops the repricing and leaves the lines and SalePriceChangingLastReason as
        /// they were. Setters that stored their new value before calling ResetPrices keep that
        /// value even when the event is cancelled.
        /// </summary>
        public event BeforeProformaResetPricesEventHandler BeforeProformaResetPrices;
        /// <summary>
        /// Calls the handlers only when at least one is attached. Being protected virtual, it lets
        /// a derived class add behaviour around the raise.
        /// </summary>
        protected virtual void OnBeforeProformaResetPrices(BeforeProformaResetPricesEventArgs e)
        {
            if (BeforeProformaResetPrices != null)
                BeforeProformaResetPrices(this, e);
        }
        public int OwnerVATType
        {
            get
            {
                return _OwnerVATType;
            }
            set
            {
                // Only a real change reprices. The new type is stored first because
                // OnColumnChanging passes _OwnerVATType to GenerateVATRate and
                // GeneratePriceWithoutVAT while ResetPrices re-runs each line.
                if (_OwnerVATType != value)
                {
                    _OwnerVATType = value;
                    ResetPrices(_OA_SalePriceTypesID, SalePriceChangingReasonENUM.ResetSalePriceReason_SellerVATType);
                }
            }
        }
        /// <summary>
        /// Read-only to callers. It changes only when the ReceiverCode or ReceiverID setters copy
        /// the receiver's VATType column, or when a record is loaded.
        /// </summary>
        public int DebitorCreditorVATType
        {
            get
            {
                return _DebitorCreditorVATType;
            }
        }
        public int OA_CostCentreID
        {
            get
            {
                return _OA_CostCentreID;
            }
            // Reads the cost centre's name and default sale price type together by ID. A match
            // stores the ID and name and hands the cost centre's type to ResetPriceForCostCentre.
            // An ID with no row clears both and passes 0, which leaves only the receiver's type,
            // if any, to choose from.
            set
            {
                DataTable CurrenciesDataTable = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Name],[OA_SalePriceTypesID] FROM [OA_CostCentre] WHERE [OA_CostCentreID]=" + value.ToString(), CurrenciesDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (CurrenciesDataTable.Rows.Count > 0)
                {
                    _OA_CostCentreID = value;
                    _CostCentreName = CurrenciesDataTable.Rows[0]["Name"].ToString();
                    ResetPriceForCostCentre(MyDORVOTRO_Tools.GetIntValue(CurrenciesDataTable.Rows[0]["OA_SalePriceTypesID"].ToString()));
                }
                else
                {
                    _OA_CostCentreID = 0;
                    _CostCentreName = "";
                    ResetPriceForCostCentre(0);
                }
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
                DataTable CurrenciesDataTable = new DataTable();
                // The name is matched exactly, with apostrophes doubled so that it stays one SQL
                // string literal.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_CostCentreID],[OA_SalePriceTypesID] FROM [OA_CostCentre] WHERE [Name]=N'" + value.Replace("'", "''") + "'", CurrenciesDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (CurrenciesDataTable.Rows.Count > 0)
                {
                    _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(CurrenciesDataTable.Rows[0]["OA_CostCentreID"].ToString());
                    _CostCentreName = value;
                    ResetPriceForCostCentre(MyDORVOTRO_Tools.GetIntValue(CurrenciesDataTable.Rows[0]["OA_SalePriceTypesID"].ToString()));
                }
                else
                {
                    // This branch assigns through the OA_CostCentreID setter, so that setter's
                    // lookup for ID 0 and its ResetPriceForCostCentre(0) call run before the lines
                    // below.
                    OA_CostCentreID = 0;
                    _CostCentreName = "";
                    ResetPriceForCostCentre(0);
                }
            }
        }
        /// <summary>
        /// Chooses the sale price type after a cost centre change. A receiver with an open price
        /// type of its own takes precedence over the cost centre's type passed in.
        /// </summary>
        void ResetPriceForCostCentre(int pOA_SalePriceTypesID)
        {
            if (this.ReceiverID != 0)
            {
                int RecieverOA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("[OA_SalePriceTypesID]", "OA_DebitorCreditor", "WHERE [OA_DebitorCreditorID]=" + this.ReceiverID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                // Example: receiver type 4 (open) and cost centre type 7 keep or set type 4. A
                // receiver type of 0, or a closed type 4, falls through to the code below, and
                // type 7 is used.
                if (RecieverOA_SalePriceTypesID != 0 && !IsSalePriceTypeClosed(RecieverOA_SalePriceTypesID))
                {
                    if (this.OA_SalePriceTypesID != RecieverOA_SalePriceTypesID)
                    {
                        ResetPrices(RecieverOA_SalePriceTypesID, SalePriceChangingReasonENUM.ResetSalePriceReason_SalePriceType);
                    }
                    // The method ends here even when type 4 was already in use, so the cost
                    // centre's type cannot replace an open receiver type.
                    return;
                }
            }
            // Repricing runs only when the type actually changes. This also covers passing 0 when
            // the document already has no type.
            if (this.OA_SalePriceTypesID != pOA_SalePriceTypesID)
            {
                ResetPrices(pOA_SalePriceTypesID, SalePriceChangingReasonENUM.ResetSalePriceReason_CostCentre);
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
                // The old date is kept so the end of the setter can tell whether the date really
                // changed and the rate must be refetched.
                DateTime InitValue = _DocumentDate;
                // A new document's number follows the year of its date. Moving to another year
                // asks GetNewNumericDocumentNumber for the next number in that year, while a
                // change within the same year keeps the number.
                if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
                {
                    if (_DocumentDate.Year != value.Year)
                    {
                        this.DocumentNumber = GetNewNumericDocumentNumber(value);
                    }
                }
                else
                {
                    // A saved document compares against the date it was loaded with. Example:
                    // loaded as number 42; moving into another year takes the next number there,
                    // and moving back to the original year restores 42 instead of using up another
                    // number.
                    if (InitDocumentDate.Year != value.Year)
                    {
                        this.DocumentNumber = GetNewNumericDocumentNumber(value);
                    }
                    else
                    {
                        this.DocumentNumber = InitDocumentNumber;
                    }
                }
                _DocumentDate = value;
                // Skipped when the rate is fixed, so a rate entered by hand survives date edits.
                if (InitValue != _DocumentDate && !_IsRateFixed)
                {
                    double Rate = _Rate;
                    GetCurrencyRate(_Currency);
                    // Reprices when the refetched rate differs. It also reprices when any line's
                    // item price is in another currency, because PriceCorrector reads those rates
                    // for the document date even if the document's own rate stayed the same.
                    if (Rate != _Rate || ExistsItemInDiffCurrency())
                    {
                        ResetPrices(_OA_SalePriceTypesID, SalePriceChangingReasonENUM.ResetSalePriceReason_CurrrencyRate);
                    }
                }
            }
        }


        /// <summary>
        /// DataTable.Select without a row-state argument looks at current rows, so deleted lines
        /// are not counted. Example: document currency 3 and one line with
        /// ItemSalePriceOA_CurrenciesID 5 gives true; all lines at 3 give false.
        /// </summary>
        private bool ExistsItemInDiffCurrency()
        {
            DataRow[] DRs = this.ItemsView.Select("[ItemSalePriceOA_CurrenciesID] <> " + _OA_CurrenciesID);
            if (DRs.Length == 0)
            {
                return false;
            }
            return true;
        }
        public int OA_SalePriceTypesID
        {
            get
            {
                return _OA_SalePriceTypesID;
            }
            set
            {
                // The ID stored is taken from the matching row, so an unknown ID leaves the
                // document with type 0 and an empty description.
                DataTable SalePriceTypesDataTable = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_SalePriceTypesID],[Description] FROM [OA_SalePriceTypes] WHERE [OA_SalePriceTypesID]=" + value, SalePriceTypesDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (SalePriceTypesDataTable.Rows.Count > 0)
                {
                    _OA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(SalePriceTypesDataTable.Rows[0]["OA_SalePriceTypesID"].ToString());
                    _SalePriceType = MyDORVOTRO_Tools.GetStringValue(SalePriceTypesDataTable.Rows[0]["Description"].ToString());
                }
                else
                {
                    _OA_SalePriceTypesID = 0;
                    _SalePriceType = "";
                }
                // Repricing runs on every assignment, even of the current type, because
                // ResetPrices is called without comparing the old and new values.
                ResetPrices(_OA_SalePriceTypesID, SalePriceChangingReasonENUM.ResetSalePriceReason_SalePriceType);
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
                DataTable SalePriceTypesDataTable = new DataTable();
                // A null description is treated as empty. A description with no match clears the
                // type, just as an unknown ID does in OA_SalePriceTypesID.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_SalePriceTypesID],[Description] FROM [OA_SalePriceTypes] WHERE [Description]=N'" + (value ?? "").Replace("'", "''") + "'", SalePriceTypesDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (SalePriceTypesDataTable.Rows.Count > 0)
                {
                    _OA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(SalePriceTypesDataTable.Rows[0]["OA_SalePriceTypesID"].ToString());
                    _SalePriceType = MyDORVOTRO_Tools.GetStringValue(SalePriceTypesDataTable.Rows[0]["Description"].ToString());
                }
                else
                {
                    _OA_SalePriceTypesID = 0;
                    _SalePriceType = "";
                }
                ResetPrices(_OA_SalePriceTypesID, SalePriceChangingReasonENUM.ResetSalePriceReason_SalePriceType);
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
                // A different rate is stored and all lines are repriced with the current sale
                // price type. A later date change refetches the rate unless IsRateFixed is true.
                if (_Rate != value)
                {
                    _Rate = value;
                    ResetPrices(_OA_SalePriceTypesID, SalePriceChangingReasonENUM.ResetSalePriceReason_CurrrencyRate);
                }
            }
        }
        #endregion



        #region Public variables
        /// <summary>
        /// Set to Addnew by PrepareNewProperties and Duplicate, to Update by Get, and to Delete by
        /// Delete and RealDelete. The DocumentDate numbering, ClearPublicVariables, SetProperties,
        /// the permission check and the save call all branch on it.
        /// </summary>
        public ActionTypeENUM UpdateAction;
        /// <summary>
        /// Holds the reason passed to the last ResetPrices call that was not cancelled by a
        /// BeforeProformaResetPrices handler.
        /// </summary>
        public SalePriceChangingReasonENUM SalePriceChangingLastReason;
        #endregion



        #region Public propeties
        /// <summary>
        /// 0 for a new or duplicated document until Update saves it and reads the key back from the
        /// header row.
        /// </summary>
        public int ID
        {
            get
            {
                return _ID;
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
                // The receiver fields are cleared before the lookup. An unknown code therefore
                // leaves the document with no receiver and runs no repricing.
                _ReceiverCode = "";
                _ReceiverID = 0;
                _ReceiverName = "";
                DataTable DebitorCreditorDataTable = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_DebitorCreditorID],[Name],[VATType],[OA_SalePriceTypesID] FROM [OA_DebitorCreditor] WHERE [Code]=N'" + (value ?? "").Replace("'", "''") + "'", DebitorCreditorDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (DebitorCreditorDataTable.Rows.Count > 0)
                {
                    _ReceiverCode = value;
                    _ReceiverID = MyDORVOTRO_Tools.GetIntValue(DebitorCreditorDataTable.Rows[0]["OA_DebitorCreditorID"].ToString());
                    _ReceiverName = DebitorCreditorDataTable.Rows[0]["Name"].ToString();
                    // Compared before _DebitorCreditorVATType is overwritten. The flag lets
                    // ResetPriceForReceiver reprice even when the price type stays the same,
                    // because line VAT rates and net prices depend on the receiver's VAT type.
                    bool ContractorVATTypeChanged = (_DebitorCreditorVATType != MyDORVOTRO_Tools.GetIntValue(DebitorCreditorDataTable.Rows[0]["VATType"].ToString())) ? true : false;
                    _DebitorCreditorVATType = MyDORVOTRO_Tools.GetIntValue(DebitorCreditorDataTable.Rows[0]["VATType"].ToString());
                    ResetPriceForReceiver(MyDORVOTRO_Tools.GetIntValue(DebitorCreditorDataTable.Rows[0]["OA_SalePriceTypesID"].ToString()), ContractorVATTypeChanged);
                }
            }
        }
        public string SupplierCode
        {
            get
            {
                return _SupplierCode;
            }
            set
            {
                // The code is stored as given. The owner's name and address come from the
                // OA_Parameters row whose OwnerCode matches, through two separate lookups.
                _SupplierCode = value;
                _Supplier = MyDORVOTRO_Tools.GetValue("OwnerName", "OA_Parameters", "[OwnerCode]=N'" + (value ?? "").Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                this.SupplierAddress = MyDORVOTRO_Tools.GetValue("OwnerAddress", "OA_Parameters", "[OwnerCode]=N'" + (value ?? "").Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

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
                // Same flow as ReceiverCode, but keyed by ID. Because it clears first, an ID with
                // no row, such as the 0 that ClearPublicVariables assigns, leaves the receiver
                // empty and the prices untouched.
                _ReceiverID = 0;
                _ReceiverCode = "";
                _ReceiverName = "";
                DataTable DebitorCreditorDataTable = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Code],[Name],[VATType],[OA_SalePriceTypesID] FROM [OA_DebitorCreditor] WHERE [OA_DebitorCreditorID]=" + value.ToString(), DebitorCreditorDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (DebitorCreditorDataTable.Rows.Count > 0)
                {
                    _ReceiverID = value;
                    _ReceiverCode = DebitorCreditorDataTable.Rows[0]["Code"].ToString();
                    _ReceiverName = DebitorCreditorDataTable.Rows[0]["Name"].ToString();
                    bool ContractorVATTypeChanged = (_DebitorCreditorVATType != MyDORVOTRO_Tools.GetIntValue(DebitorCreditorDataTable.Rows[0]["VATType"].ToString())) ? true : false;
                    _DebitorCreditorVATType = MyDORVOTRO_Tools.GetIntValue(DebitorCreditorDataTable.Rows[0]["VATType"].ToString());
                    ResetPriceForReceiver(MyDORVOTRO_Tools.GetIntValue(DebitorCreditorDataTable.Rows[0]["OA_SalePriceTypesID"].ToString()), ContractorVATTypeChanged);
                }
            }
        }
        /// <summary>
        /// Chooses the sale price type after a receiver change: the receiver's own type when it is
        /// set and open, otherwise the cost centre's. Example: receiver type 0, cost centre type 5
        /// and invoice type 2 give ResetPrices(5, NoBuyerGetCostCentrePrice). When the chosen type
        /// already matches the current one, only a changed VAT type reprices.
        /// </summary>
        private void ResetPriceForReceiver(int pOA_SalePriceTypesID, bool VATTypeCganged)
        {
            if (pOA_SalePriceTypesID == 0 || IsSalePriceTypeClosed(pOA_SalePriceTypesID))
            {
                // Reads the default type of the document's current cost centre. It is used when
                // the receiver has no type or its type is closed.
                int CostCentreOA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("[OA_SalePriceTypesID]", "OA_CostCentre", "WHERE [OA_CostCentreID]=" + _OA_CostCentreID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (CostCentreOA_SalePriceTypesID == 0 || IsSalePriceTypeClosed(CostCentreOA_SalePriceTypesID))
                {
                    if (this.OA_SalePriceTypesID != CostCentreOA_SalePriceTypesID)
                    {
                        ResetPrices(CostCentreOA_SalePriceTypesID, SalePriceChangingReasonENUM.ResetSalePriceReason_NoBuyerGetCostCentrePrice);
                        // Each type reset returns at once. The receiver's VAT type was stored
                        // before this method ran, so ResetPrices has already recomputed every line
                        // with it and no second pass is needed.
                        return;
                    }
                }
                else if (this.OA_SalePriceTypesID != CostCentreOA_SalePriceTypesID)
                {
                    ResetPrices(CostCentreOA_SalePriceTypesID, SalePriceChangingReasonENUM.ResetSalePriceReason_NoBuyerGetCostCentrePrice);
                    return;
                }
            }
            else if (this.OA_SalePriceTypesID != pOA_SalePriceTypesID)
            {
                ResetPrices(pOA_SalePriceTypesID, SalePriceChangingReasonENUM.ResetSalePriceReason_SalePriceType);
                return;
            }
            // Reached only when the price type did not change. A changed receiver VAT type alone
            // then reprices every line with the same type and the BuyerVATType reason.
            if (VATTypeCganged)
            {
                ResetPrices(this._OA_SalePriceTypesID, SalePriceChangingReasonENUM.ResetSalePriceReason_BuyerVATType);
            }
        }
        public string ReceiverName
        {
            get
            {
                return _ReceiverName;
            }
        }
        public string ReceiverBankCode
        {
            get
            {
                return _ReceiverBankCode;
            }
            set
            {
                // The code is stored even if no bank matches. ReceiverBankID and ReceiverBankName
                // are filled from OA_Banks by code through two lookups.
                _ReceiverBankCode = value;
                this.ReceiverBankID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_BanksID", "OA_Banks", "[Code]=N'" + (value ?? "").Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                this.ReceiverBankName = MyDORVOTRO_Tools.GetValue("Name", "OA_Banks", "[Code]=N'" + (value ?? "").Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }

        public string Supplier
        {
            get
            {
                return _Supplier;
            }
            set
            {
                // Storing a name directly also refreshes SupplierAddress from the OA_Parameters
                // row whose OwnerName matches. SupplierCode is left as it was.
                _Supplier = value;
                this.SupplierAddress = MyDORVOTRO_Tools.GetValue("OwnerAddress", "OA_Parameters", "[OwnerName]=N'" + (value ?? "").Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }
        public string SupplierBankCode
        {
            get
            {
                return _SupplierBankCode;
            }
            set
            {
                // Bank ID and name come from OA_Banks by code through two lookups. The code itself
                // is stored even when no bank matches.
                _SupplierBankCode = value;
                this._SupplierBankID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_BanksID", "OA_Banks", "[Code]=N'" + (value ?? "").Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
                this.SupplierBankName = MyDORVOTRO_Tools.GetValue("Name", "OA_Banks", "[Code]=N'" + (value ?? "").Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }
        /// <summary>
        /// Looks up the rate for the currency name at _DocumentDate. _Rate is then taken from
        /// MyCurrency.CurrencyRate, the value the GetRate call leaves behind. Callers compare _Rate
        /// before and after this call to decide on repricing.
        /// </summary>
        private void GetCurrencyRate(string NewValue)
        {
            _Rate = MyCurrency.GetRate(NewValue, this._DocumentDate, ActiveDatabase);
            _Rate = MyCurrency.CurrencyRate;
        }
        public int SupplierBankID
        {
            get
            {
                return _SupplierBankID;
            }
            set
            {
                // Reverse of SupplierBankCode: the code and the name are read from OA_Banks by ID.
                _SupplierBankID = value;
                _SupplierBankCode = MyDORVOTRO_Tools.GetValue("Code", "OA_Banks", "[OA_BanksID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                this.SupplierBankName = MyDORVOTRO_Tools.GetValue("Name", "OA_Banks", "[OA_BanksID]=N'" + value + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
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
                // The old currency and rate are kept so the change test below can decide whether
                // the lines must be repriced.
                int initValue = _OA_CurrenciesID;
                double initRate = _Rate;
                DataTable CurrenciesDataTable = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Currency] FROM [OA_Currencies] WHERE [OA_CurrenciesID]=" + value.ToString(), CurrenciesDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (CurrenciesDataTable.Rows.Count > 0)
                {
                    _OA_CurrenciesID = value;
                    this.GetCurrencyRate(CurrenciesDataTable.Rows[0]["Currency"].ToString());
                    _Currency = CurrenciesDataTable.Rows[0]["Currency"].ToString();
                    // Reprices when the currency or its rate changed, or when some line's item
                    // price is in a currency other than the new one. Example: reassigning the same
                    // currency at the same rate, with all lines in it, does nothing.
                    if (initValue != _OA_CurrenciesID || initRate != _Rate || ExistsItemInDiffCurrency())
                    {
                        ResetPrices(_OA_SalePriceTypesID, SalePriceChangingReasonENUM.ResetSalePriceReason_Currrency); ;
                    }
                }
                else
                {
                    // An unknown nonzero ID is reported as error 51190, with the record reference
                    // from RecordVisualizer, and leaves currency, rate and prices as they were. An
                    // unknown 0 is ignored without an error.
                    if (value != 0)
                    {
                        this.ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_CurrenciesID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    }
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
                // Same flow as OA_CurrenciesID, but keyed by the currency name. The name is stored
                // as given, and a blank unknown name is ignored without an error.
                string initValue = _Currency;
                double initRate = _Rate;
                DataTable CurrenciesDataTable = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_CurrenciesID] FROM [OA_Currencies] WHERE [Currency]=N'" + value.Replace("'", "''") + "'", CurrenciesDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (CurrenciesDataTable.Rows.Count > 0)
                {
                    _OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(CurrenciesDataTable.Rows[0]["OA_CurrenciesID"].ToString());
                    this.GetCurrencyRate(value);
                    _Currency = value;
                    if (initValue != _Currency || initRate != _Rate || ExistsItemInDiffCurrency())
                    {
                        ResetPrices(_OA_SalePriceTypesID, SalePriceChangingReasonENUM.ResetSalePriceReason_Currrency); ;
                    }
                }
                else
                {
                    if (value.Trim() != "")
                    {
                        this.ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[Currency]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                    }
                }
            }
        }
        /// <summary>
        /// Applies a sale price type and re-derives every line's price from its item. The type is
        /// passed in explicitly because callers choose it from the receiver, the cost centre or the
        /// current value.
        /// </summary>
        public void ResetPrices(int NewOA_SalePriceTypesID, SalePriceChangingReasonENUM pSalePriceChangingReason)
        {
            // The cancel event is offered only when a handler exists and there are item rows. With
            // no handler or no rows, the reason and type are recorded and the loop has nothing to
            // do.
            if (BeforeProformaResetPrices != null && this.ItemsView.Rows.Count != 0)
            {
                bool Cancel = false;
                BeforeProformaResetPricesEventArgs e = new BeforeProformaResetPricesEventArgs(Cancel, pSalePriceChangingReason);
                OnBeforeProformaResetPrices(e);
                if (e.Cancel)
                    return;
            }

            // The type is stored before the loop because SetOA_ItemsID and RealSetStockUnit read
            // _OA_SalePriceTypesID to pick the type-specific price.
            this.SalePriceChangingLastReason = pSalePriceChangingReason;
            _OA_SalePriceTypesID = NewOA_SalePriceTypesID;
            foreach (DataRow Row in this.ItemsView.Rows)
            {
                // Reading a deleted row's values throws DeletedRowInaccessibleException, so
                // deleted lines are skipped.
                if (Row.RowState == System.Data.DataRowState.Deleted)
                {
                    continue;
                }
                // The unit is saved before the item is reassigned. Both assignments go through
                // OnColumnChanging. The item assignment reloads price, VAT rate and excise and
                // resets the row's unit to the item's sale unit. The unit assignment then restores
                // the row's own unit and converts the price to it.
                int CurrentOA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(Row["OA_StockUnitsID"].ToString());
                Row["OA_ItemsID"] = MyDORVOTRO_Tools.GetIntValue(Row["OA_ItemsID"].ToString());
                Row["OA_StockUnitsID"] = CurrentOA_StockUnitsID;
            }
            // Totals are summed once at the end. The per-row handlers have already sent
            // TotalsChangedEvent when a subscriber exists.
            CalculateTotals();
        }
        private bool IsSalePriceTypeClosed(int pOA_SalePriceTypesID)
        {
            // Reads a sale price type's IsClosed flag. A closed receiver type makes both
            // ResetPriceForReceiver and ResetPriceForCostCentre fall back to the cost centre's
            // type.
            return MyDORVOTRO_Tools.GetBooleanValue(MyDORVOTRO_Tools.GetValue("[IsClosed]", "OA_SalePriceTypes", "WHERE [OA_SalePriceTypesID]=" + pOA_SalePriceTypesID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
        }
        /// <summary>
        /// Plain fields: assigning them runs no lookup and no repricing, unlike the property
        /// setters above.
        /// </summary>
        public int SupplierID;
        public string SupplierBankName;
        public string SupplierBankAccount;
        public string SupplierAddress;
        public int ReceiverBankID;
        public string ReceiverBankName;
        public string ReceiverBankAccount;
        public string ReceiverAddress;
        /// <summary>
        /// Amount, VAT and Excise are sums over the item lines made by CalculateTotals. Update
        /// recalculates them before writing, so values assigned directly are replaced.
        /// </summary>
        public double Amount;
        public double VAT;
        public double Excise;
        public int OA_TransactionTypesID;
        public string DocumentComment;
        /// <summary>
        /// Yearly sequence number, written to NumericDocumentNumber. DocumentDate,
        /// PrepareNewProperties and Duplicate set it, and AlreadyExistsNumericDocumentNumber can
        /// test a number against the same type and year.
        /// </summary>
        public int DocumentNumber;

        public bool IsRateFixed
        {
            get
            {
                return _IsRateFixed;
            }
            set
            {
                // Clearing the flag refetches the rate for the document date and currency, and
                // reprices only if the rate changed. Setting the flag keeps whatever rate is
                // current.
                _IsRateFixed = value;
                if (!value)
                {
                    double Rate = _Rate;
                    GetCurrencyRate(_Currency);
                    if (Rate != _Rate)
                    {
                        ResetPrices(_OA_SalePriceTypesID, SalePriceChangingReasonENUM.ResetSalePriceReason_CurrrencyRate);
                    }
                }
            }
        }
        #endregion



        #region Private variables
        /// <summary>
        /// Key of this document kind's row in OA_TransactionTypes.
        /// GetTransactionTypeForBanktransfer resolves it to OA_TransactionTypesID, and
        /// ForceGetProperties replaces its text inside the view SQL.
        /// </summary>
        string GUID = "34B0FE1C-94A0-4F47-8266-29FF87F10EE6";
        DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Connection, transaction and permission context. Get, AddNew, Duplicate, Delete and
        /// ListFillData assign it, and every lookup in the class reads through it.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// Holds the single header row read by GetProperties or PrepareNewProperties. SetProperties
        /// writes into row 0, and the save treats it as slot 0.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        DataTable DataTableForCheckProps = new DataTable();
        /// <summary>
        /// Shared rate helper. GetCurrencyRate and PriceCorrector read CurrencyRate and
        /// NumberOfUnits from it after each GetRate call, so those values always describe the most
        /// recent lookup.
        /// </summary>
        Currency MyCurrency = new Currency();
        Tools MyTools = new Tools();
        int _ID;
        string _ReceiverCode;
        int _ReceiverID;
        string _ReceiverName;
        string _ReceiverBankCode;

        string _SupplierCode;
        string _Supplier;
        string _SupplierBankCode;
        int _SupplierBankID;
        int _OA_CurrenciesID;
        string _Currency;
        int _OA_CostCentreID;
        string _CostCentreName;
        int _OwnerVATType;
        int _DebitorCreditorVATType;
        int _OA_SalePriceTypesID;
        string _SalePriceType;
        DateTime _DocumentDate;
        private double _Rate;
        private bool _IsRateFixed;


        /// <summary>
        /// Date and number as loaded. The DocumentDate setter uses them to restore the original
        /// number when an edited date returns to the original year.
        /// </summary>
        DateTime InitDocumentDate;
        int InitDocumentNumber;

        /// <summary>
        /// Explicit column list for the header table, used by both GetProperties and
        /// PrepareNewProperties. SetProperties assigns columns by name, so each column it writes
        /// must appear in this list.
        /// </summary>
        private string SQLSelectForUpdate = "SELECT [OA_TransactionsID],[OA_TransactionTypesID],[IsStartBalance],[DocumentDate],[TransactionDate],[SupplierID],[Supplier],[IsRateFixed],[SupplierBankID],[DocumentComment],[Rate],[OA_CurrenciesID],[NumericDocumentNumber],[OA_CostCentreID],[SupplierBankCode],[SupplierBankName],[SupplierBankAccount],[SupplierAddress],[ReceiverID],[ReceiverCode],[ReceiverName],[ReceiverBankID],[ReceiverBankCode],[ReceiverBankName],[ReceiverBankAccount],[ReceiverAddress],[Amount],[VAT],[Excise],[DocumentalConfirm],[Delay],[Comment],[OA_UsersID],[OA_DepartmentsID],[CreateDate],[LastUpdateDate],[DebitorCreditorVATType],[OwnerVATType],[SupplierCode],[OA_SalePriceTypesID] FROM [OA_Transactions]";
        /// <summary>
        /// Editable item lines read from ViewOA_ProformaInvoicesItems. Edits here run
        /// OnColumnChanging, and Fill_ItemUnitsDataTable copies the lines into ItemsDataTable for
        /// saving.
        /// </summary>
        public DataTable ItemsView = new DataTable();
        /// <summary>
        /// OA_ManagerialEntries rows for this transaction; these are the item rows the save writes.
        /// </summary>
        public DataTable ItemsDataTable = new DataTable();
        public string ViewName = "ViewOA_ProformaInvoices";
        public string TableName = "OA_Transactions";
        public string IDFieldName = "OA_TransactionsID";
        /// <summary>
        /// Five read and save slots shared by GetProperties, PrepareNewProperties, Update and
        /// RealDelete. In order they hold the header table, the item view (read only), the entries
        /// table, the parameters row (read only) and the header view (read only). WorkingDataTable
        /// holds the matching tables at the same indexes.
        /// </summary>
        DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase = new  DORVOTRO_Tools.SaveDataToDatabasestruct[5];
        DataTable[] WorkingDataTable = new DataTable[5];
        Owner MyOwner = new Owner();
        #endregion



        #region Public objects
        /// <summary>
        /// Filled only by ListRefresh when GetRelatedTableInfo is true. It holds copies of the list
        /// table and its item table.
        /// </summary>
        public DataSet ListDataSet;
        DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        DataTable[] WorkingDataTableForList;
        /// <summary>
        /// The adapters and the list slots persist between ListFillData and ListRefresh and are
        /// passed by ref to ReadDataFromDatabase. ListRefresh can therefore rerun the list with a
        /// new sort or filter without rebuilding the slots.
        /// </summary>
        SqlDataAdapter DBSqlDataAdapter;
        SqlCeDataAdapter DBCeSqlCeDataAdapter;
        /// <summary>
        /// Links of this transaction to others. They are loaded with the document and saved inside
        /// Update's database transaction.
        /// </summary>
        public TransactionLinks TransactionLinks = new TransactionLinks();
        #endregion



        #region Transaction variables
        /// <summary>
        /// Written by DB_BeginTransaction and read back by the rollback or commit call of the same
        /// Update or RealDelete run.
        /// </summary>
        private bool IsExternalDBTransaction = false;
        #endregion



        #region Public methods
        /// <summary>
        /// Wraps ListFillData and returns its table without the success flag. Callers that need to
        /// detect a failed read should call ListFillData directly.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable ListDataTable = new DataTable();
            this.ListFillData(pActiveDataBase, ref ListDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return ListDataTable;
        }

        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "", bool GetRelatedTableInfo = false)
        {
            this.ActiveDatabase = pActiveDataBase;
            if (GetRelatedTableInfo)
            {
                // With GetRelatedTableInfo, a second slot is added for the item view, so
                // ListRefresh can read the lines of every listed invoice in the same call.
                MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
                WorkingDataTableForList = new DataTable[2];
            }
            else
            {
                MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
                WorkingDataTableForList = new DataTable[1];
            }
            // Slot 0 is the list itself. ListRefresh overwrites WHERE_String with the
            // permission-filtered form of Filter_String before reading.
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            if (GetRelatedTableInfo)
            {
                // The item view is read-only here and uses the entry ID as its key. Its WHERE is
                // built in ListRefresh from the list's final filter.
                MySaveDataToDatabaseForList[1].TableName = "ViewOA_ProformaInvoicesItems";
                MySaveDataToDatabaseForList[1].ID_FieldName = "OA_ManagerialEntriesID";
                MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;
            }
 
            return this.ListRefresh(ref ListDataTable, Filter_String, SORT_String, GetRelatedTableInfo);
        }

        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String, bool GetRelatedTableInfo =false)
        {
            // Called directly, this method needs a previous ListFillData call, because the slots
            // and ActiveDatabase are set there.
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // Without read permission, the list is read with WHERE 1=2, so it comes back with no
            // rows instead of failing.
            if (!ActiveDatabase.IsTableReadable(TableName,ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String ="1=2";
            }
            else
            {
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
            }
            if (GetRelatedTableInfo)
            {
                // On the compact edition, the view's SQL is read from OA_Views and inlined as a
                // derived table. Otherwise, the view is queried by name.
                if (ActiveDatabase.isDBCompactEdition)
                {
                    string ViewDeclaration = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);

                    // The items are limited to transactions that pass the same permission filter
                    // as the list. Example: if the slot-0 filter admits transactions 5 and 9, item
                    // rows come back only for those two IDs, ordered by OA_TransactionsID.
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM (" + ViewDeclaration + ") AS " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";

                }
                else
                {
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                }
                MySaveDataToDatabaseForList[1].ORDERBY_String = MyDORVOTRO_Tools.GlueORDERBY(IDFieldName);
            }
            // On failure, the error is logged and the list is read again with WHERE 1=2 and no
            // ordering, so ListDataTable can still receive a table with no rows. The empty catch
            // covers the case where no table was produced, and the method returns false either
            // way.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                {
                }
                return false;
            }

            // On success, the caller's reference points at the working table itself, not a copy,
            // so the next ListRefresh call replaces it.
            ListDataTable = WorkingDataTableForList[0];

            if (GetRelatedTableInfo)
            {
                // Only in this mode are the header and item tables packed into ListDataSet.
                fillAdditionalFields(ref ListDataTable);
            }
            return true;
        }

        private void fillAdditionalFields(ref DataTable ListDataTable)
        {
            
            // The tables are renamed and copied into a new ListDataSet, so later edits to the list
            // table do not show in the data set. ListDataTable itself is left unchanged.
            ListDataSet = new DataSet();

            WorkingDataTableForList[0].TableName = "ProformaInvoices";
            WorkingDataTableForList[1].TableName = "ProformaInvoicesItems";

            ListDataSet.Tables.Add(WorkingDataTableForList[0].Copy());
            ListDataSet.Tables.Add(WorkingDataTableForList[1].Copy());
            
        }




        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            // Rereads one row of ListDataTable from the view by ID, using the class's IDFieldName
            // as the key column.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, this.IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            // The ID is stored first because GetProperties builds its WHERE strings from _ID.
            _ID = pID;
            this.ActiveDatabase = pActiveDataBase;
            return this.GetProperties(ActionTypeENUM.ActionType_Update);
        }
        private bool GetTransactionTypeForBanktransfer()
        {
            // Resolves GUID to OA_TransactionTypesID and overwrites the public field, including a
            // value loaded from the record. A missing type logs an error and returns false.
            // Numbering then returns 0, the duplicate check returns false, and SetProperties
            // fails.
            OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_TransactionTypesID", "OA_TransactionTypes", "[GUID]=N'" + GUID + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            if (OA_TransactionTypesID == 0)
            {
                ActiveDatabase.ErrorAdd(0, "Can not get data!", "Unable to define transaction type for Proforma Invoices ([GUID]='" + GUID + "') !", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            return true;
        }
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetTransactionLinks = true)
        {
            // Links are loaded for the current ID unless GetTransactionLinks is false. Then ID 0
            // is used, as PrepareNewProperties does for a new document; Duplicate relies on this.
            if (!TransactionLinks.GetByID(GetTransactionLinks ? this._ID : 0, ActiveDatabase))
            {
                return false;
            }
            // UpdateAction must be set before ClearPublicVariables, which resets _ID only for
            // Addnew. With Update or Delete, the requested ID survives and feeds the WHERE strings
            // below.
            UpdateAction = pUpdateAction;
            ClearPublicVariables();
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            }
            MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            MySaveDataToDatabase[1].TableName = "ViewOA_ProformaInvoicesItems";
            MySaveDataToDatabase[1].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[1].WHERE_String = "WHERE OA_TransactionsID = " + _ID;
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;
            // Slot 2 holds the saveable entry rows for the same transaction.
            // Fill_ItemUnitsDataTable later brings this table in line with the item view.
            MySaveDataToDatabase[2].TableName = "OA_ManagerialEntries";
            MySaveDataToDatabase[2].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[2].WHERE_String = "WHERE OA_TransactionsID = " + _ID;
            MySaveDataToDatabase[2].ViewForPermission = "ViewOA_ParametersBrief";

            MySaveDataToDatabase[3].TableName = "ViewOA_ParametersBrief";
            MySaveDataToDatabase[3].ID_FieldName = "OA_ParametersID";
            MySaveDataToDatabase[3].WHERE_String = "WHERE OA_ParametersID = 1" ;
            MySaveDataToDatabase[3].TableIsNotForUpdate = true;
            // Slot 4 reads the header view row, which carries display names for currency, cost
            // centre and price type. ForceGetProperties refills it when the view returns nothing.
            MySaveDataToDatabase[4].TableName = this.ViewName;
            MySaveDataToDatabase[4].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[4].TableIsNotForUpdate = true;
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            // Tables are taken by slot index. These indexes must match the slot order above and
            // the save in Update.
            DataTable_ = WorkingDataTable[0];
            ItemsView = WorkingDataTable[1];
            ItemsDataTable = WorkingDataTable[2];
            // Handlers are hooked on the newly read item table. A failed read returns earlier,
            // before any hooking.
            ItemsView.ColumnChanging += new DataColumnChangeEventHandler(this.OnColumnChanging);
            ItemsView.RowDeleted += new System.Data.DataRowChangeEventHandler(this.OnRowDelete);

            // A missing header row returns false. By then the item tables have already been
            // replaced and hooked.
            if (DataTable_.Rows.Count == 0)
            {
                return false;
            }
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][this.IDFieldName].ToString().Trim());
            // The stored date is used only when it is not null. Otherwise, the server date set by
            // ClearPublicVariables stays.
            if (!System.DBNull.Value.Equals(DataTable_.Rows[0]["DocumentDate"]))
            {
                _DocumentDate = MyDORVOTRO_Tools.GetDateTimeValue(((DateTime)DataTable_.Rows[0]["DocumentDate"]), true);
                this.InitDocumentDate = _DocumentDate;
            }
            // Private fields are assigned directly here, not through the setters, so loading runs
            // no lookups and no repricing.
            _ReceiverID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ReceiverID"].ToString().Trim());
            _ReceiverCode = DataTable_.Rows[0]["ReceiverCode"].ToString().Trim();
            _ReceiverName = DataTable_.Rows[0]["ReceiverName"].ToString().Trim();
            ReceiverBankID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ReceiverBankID"].ToString().Trim());
            ReceiverBankAccount = DataTable_.Rows[0]["ReceiverBankAccount"].ToString().Trim();
            _ReceiverBankCode = DataTable_.Rows[0]["ReceiverBankCode"].ToString().Trim();
            ReceiverBankName = DataTable_.Rows[0]["ReceiverBankName"].ToString().Trim();
            ReceiverAddress = DataTable_.Rows[0]["ReceiverAddress"].ToString().Trim();

            Amount = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Amount"].ToString().Trim());
            VAT = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["VAT"].ToString().Trim());
            Excise = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Excise"].ToString().Trim());


            SupplierID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["SupplierID"].ToString().Trim());
            _Supplier = DataTable_.Rows[0]["Supplier"].ToString().Trim();
            _SupplierCode = DataTable_.Rows[0]["SupplierCode"].ToString().Trim();
            _SupplierBankID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["SupplierBankID"].ToString().Trim());
            _SupplierBankCode = DataTable_.Rows[0]["SupplierBankCode"].ToString().Trim();
            SupplierBankName = DataTable_.Rows[0]["SupplierBankName"].ToString().Trim();
            SupplierBankAccount = DataTable_.Rows[0]["SupplierBankAccount"].ToString().Trim();
            SupplierAddress = DataTable_.Rows[0]["SupplierAddress"].ToString().Trim();
            OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_TransactionTypesID"].ToString().Trim());

            _OA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_SalePriceTypesID"].ToString());

            DocumentComment = DataTable_.Rows[0]["DocumentComment"].ToString().Trim();
            
            DocumentNumber = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["NumericDocumentNumber"].ToString().Trim());
            // The loaded number is kept so the DocumentDate setter can restore it when the year is
            // changed back.
            this.InitDocumentNumber = DocumentNumber;
            _OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CurrenciesID"].ToString().Trim());
            this._Rate = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Rate"].ToString().Trim());
            this._IsRateFixed = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["IsRateFixed"].ToString().Trim());
            this._OwnerVATType = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OwnerVATType"].ToString().Trim());
            this._DebitorCreditorVATType = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["DebitorCreditorVATType"].ToString().Trim());
            _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CostCentreID"].ToString());

            // The header view supplies the display names. When its row is missing,
            // ForceGetProperties first tries to read it again with the transaction's real type.
            ForceGetProperties(GUID, OA_TransactionTypesID, WorkingDataTable[4], _ID);
            if (WorkingDataTable[4].Rows.Count > 0)
            {
                this._Currency = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[4].Rows[0]["Currency"].ToString().Trim());
                this._CostCentreName = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[4].Rows[0]["Cost centre"].ToString().Trim());
                this._SalePriceType = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[4].Rows[0]["Price type"].ToString().Trim());
            }
            // A document without a currency takes the register currency. In the register currency,
            // the rate is forced to 1 and unfixed.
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

            return true;
        }
        private void ForceGetProperties(string OperationGUID, int OA_TransactionTypeID, DataTable ViewItemsDatatable, int TransactionsID)
        {
            // Runs only when the view gave no row for an existing transaction. If the
            // transaction's type has a GUID, each occurrence of this class's GUID in the view SQL
            // is replaced with it. Otherwise, an OR condition for a NULL type is appended. The
            // adjusted SQL is run as a derived table, filtered by the transaction ID, into the
            // same table.
            if (ViewItemsDatatable.Rows.Count == 0 && TransactionsID != 0)
            {
                string ViewDeclaration = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                string OperationGUID_ = MyDORVOTRO_Tools.GetValue("[GUID]", "[OA_TransactionTypes]", " [OA_TransactionTypesID] =" + OA_TransactionTypeID, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                if (OperationGUID_.Trim() == "")
                {
                    ViewDeclaration += " OR [OA_Transactions].[OA_TransactionTypesID] IS NULL";
                }
                else
                {
                    ViewDeclaration = ViewDeclaration.Replace(OperationGUID, OperationGUID_);
                }
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT * FROM (" + ViewDeclaration + ") AS " + ViewName + " WHERE " + ViewName + ".OA_TransactionsID=" + TransactionsID, ViewItemsDatatable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }
        public bool AddNew(DataBase pActiveDataBase)
        {
            // Prepares a new document in memory; nothing is written until Update.
            this.ActiveDatabase = pActiveDataBase;
            return this.PrepareNewProperties(true);
        }
        public bool Duplicate(DataBase pActiveDataBase, int pID)
        {
            this.ActiveDatabase = pActiveDataBase;
            _ID = pID;
            // Loads the source as an Update without its links. It then turns the in-memory copy
            // into a new document: ID 0, Amount 0, today's server date and the next number for
            // that year. Lines and the other header fields are kept as loaded.
            if (!this.GetProperties(ActionTypeENUM.ActionType_Update, false))
            {
                return false;
            }
            this._ID = 0;
            this.Amount= 0;
            this._DocumentDate = MyTools.GetServerDateTime(this.ActiveDatabase).Date;
            this.DocumentNumber = this.GetNewNumericDocumentNumber(this._DocumentDate);
            this.UpdateAction = ActionTypeENUM.ActionType_Addnew;
            return true;
        }
        private void ClearPublicVariables()
        {
            // Resets all header state to defaults. The owner read through MyOwner supplies the
            // supplier name, code, address and VAT type.
            MyOwner.Get(ActiveDatabase);

            // _ID is cleared only for Addnew. For Update and Delete, the ID set by the caller is
            // still needed by GetProperties.
            if (this.UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                this._ID = 0;
            }
            // Server date without time. InitDocumentDate is reset with it, and GetProperties later
            // replaces both with the stored date when the record has one.
            this._DocumentDate = MyTools.GetServerDateTime(this.ActiveDatabase).Date;
            this.InitDocumentDate = this._DocumentDate;
            this._Supplier = MyOwner.Name;
            this._SupplierCode = MyOwner.Code;
            this.SupplierID = 0;
            this._SupplierBankID = 0;
            this._SupplierBankCode = "";
            this.SupplierBankName = "";
            this.SupplierBankAccount = "";
            this.SupplierAddress = MyOwner.Address;

            // The owner's first bank account, if any, becomes the default supplier bank. With
            // none, the supplier bank fields stay empty.
            if(MyOwner.OwnerBankAccountsView.Rows.Count>0)
            {
                _SupplierBankID = MyDORVOTRO_Tools.GetIntValue(MyOwner.OwnerBankAccountsView.Rows[0]["OA_BanksID"].ToString());
                _SupplierBankCode = MyOwner.OwnerBankAccountsView.Rows[0]["Bank code"].ToString();
                SupplierBankName = MyOwner.OwnerBankAccountsView.Rows[0]["Bank name"].ToString();
                SupplierBankAccount = MyOwner.OwnerBankAccountsView.Rows[0]["Account"].ToString();
            }

            // Goes through the ReceiverID setter, which clears the receiver code and name and
            // looks up ID 0.
            this.ReceiverID = 0;
            this.ReceiverBankID = 0;
            this._ReceiverBankCode = "";
            this.ReceiverBankName = "";
            this.ReceiverBankAccount = "";
            this.ReceiverAddress = "";




            this.Amount = 0;
            this.VAT = 0;
            this.Excise = 0;
            this.OA_TransactionTypesID = 0;

            // Price type, currency, rate and cost centre start empty. PrepareNewProperties fills
            // the currency and cost centre from the parameters row, and GetProperties fills all of
            // them from the record.
            this._OA_SalePriceTypesID = 0;
            this._SalePriceType = "";
            this.DocumentComment = "";
            this.DocumentNumber = 0;
            this._IsRateFixed = false;
            this._Rate = 0;
            this._OA_CurrenciesID = 0;
            this._Currency = "";
            this._OA_CostCentreID = 0;
            this._CostCentreName = "";
            this._OwnerVATType = (int)MyOwner.VATType;
            this._DebitorCreditorVATType = 0;
        }
        private bool PrepareNewProperties(bool GetByID)
        {
            // Sets up a new document: no links, Addnew state and cleared fields. It then takes the
            // next number for today's year, reads each slot keyed on ID 0, and fills defaults from
            // the parameters row.
            if (!TransactionLinks.GetByID(0, ActiveDatabase))
            {
                return false;
            }
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables();

            // Numbered from the date ClearPublicVariables just set, which is the server's current
            // date.
            this.DocumentNumber = this.GetNewNumericDocumentNumber(this._DocumentDate);

            MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
            // Each read is keyed on ID 0, the ID a new document carries until Update saves it.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0"; ;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            MySaveDataToDatabase[1].TableName = "ViewOA_ProformaInvoicesItems";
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
            MySaveDataToDatabase[4].TableName = this.ViewName;
            MySaveDataToDatabase[4].WHERE_String = "WHERE " + IDFieldName + " = 0 ";
            MySaveDataToDatabase[4].TableIsNotForUpdate = true;
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            DataTable_ = WorkingDataTable[0];
            ItemsView = WorkingDataTable[1];
            ItemsDataTable = WorkingDataTable[2];
            // Defaults come from parameters row 1: the register currency at rate 1, and the
            // default cost centre. When the row is missing, currency and cost centre stay empty.
            if (WorkingDataTable[3].Rows.Count > 0)
            {
                _OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[3].Rows[0]["RegisterCurrenciesID"].ToString());
                _Currency = WorkingDataTable[3].Rows[0]["Register currency"].ToString();
                _Rate = 1;
                _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[3].Rows[0]["OA_CostCentreID"].ToString());
                _CostCentreName = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Cost centre name"].ToString());
            }
            // No repricing runs here. Lines added later are priced by OnColumnChanging as their
            // item is set.
            ItemsView.ColumnChanging += new DataColumnChangeEventHandler(this.OnColumnChanging);
            ItemsView.RowDeleted += new System.Data.DataRowChangeEventHandler(this.OnRowDelete);
            return true;
        }

        public int GetNewNumericDocumentNumber(DateTime DocumentDate)
        {
            // Returns the highest NumericDocumentNumber of this type within the date's year, plus
            // one. Example: a highest number of 41 gives 42. It returns 0 when the type cannot be
            // resolved.
            int year = DocumentDate.Year;
            if (!GetTransactionTypeForBanktransfer())
            {
                return 0;
            }
            // The year range runs from January 1 of the year up to, but not including, January 1
            // of the next year.
            string CommandText = "SELECT MAX(NumericDocumentNumber) FROM [OA_Transactions] WHERE [OA_TransactionTypesID]=" + OA_TransactionTypesID + " AND [DocumentDate]>=" + "'" + year.ToString() + "-1-1' AND [DocumentDate]<'" + (year + 1).ToString() + "-1-1'";
            return MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(CommandText, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString()) + 1;
        }
        public bool AlreadyExistsNumericDocumentNumber(int ExcludeOA_TransactionsID, DateTime DocumentDate, int NumericDocumentNumber)
        {
            int year = DocumentDate.Year;
            if (!GetTransactionTypeForBanktransfer())
            {
                return false;
            }
            string CommandText;
            // A positive ID excludes that document, so a saved document does not match its own
            // number. Example: checking number 42 for saved document 15 ignores row 15, and counts
            // other documents of the type with number 42 in that year.
            if (ExcludeOA_TransactionsID > 0)
            {
                CommandText = "SELECT COUNT(*) AS CNT FROM [OA_Transactions] WHERE [NumericDocumentNumber]=" + NumericDocumentNumber + " AND [OA_TransactionTypesID]=" + OA_TransactionTypesID + " AND [DocumentDate]>=" + "'" + year.ToString() + "-1-1' AND [DocumentDate]<'" + (year + 1).ToString() + "-1-1'" + " AND [OA_TransactionsID]<>" + ExcludeOA_TransactionsID;
            }
            else
            {
                CommandText = "SELECT COUNT(*) AS CNT FROM [OA_Transactions] WHERE [NumericDocumentNumber]=" + NumericDocumentNumber + " AND [OA_TransactionTypesID]=" + OA_TransactionTypesID + " AND [DocumentDate]>=" + "'" + year.ToString() + "-1-1' AND [DocumentDate]<'" + (year + 1).ToString() + "-1-1'";
            }

            int cnt = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(CommandText, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            if (cnt > 0)
            {
                return true;
            }
            return false;
        }
        private bool SetProperties()
        {
            // Fails with error 51146 when no header row was read. Update then stops before any
            // permission check or save.
            if (DataTable_.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51146, "", RecordVisualizer(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            // Refreshes OA_TransactionTypesID from GUID. The field is written to the row below, so
            // a saved document always carries this class's type.
            if (!GetTransactionTypeForBanktransfer())
            {
                return false;
            }
            this.DataTable_.Rows[0]["IsStartBalance"] = 0;
            // The document date is also written as the transaction date.
            this.DataTable_.Rows[0]["DocumentDate"] = this._DocumentDate;
            this.DataTable_.Rows[0]["TransactionDate"] = this._DocumentDate;

            // References left at 0 are stored as NULL rather than 0; the same pattern follows for
            // bank, receiver, cost centre, currency and price type.
            if (this.SupplierID == 0)
            {
                this.DataTable_.Rows[0]["SupplierID"] = System.DBNull.Value;
            }
            else
            {
                this.DataTable_.Rows[0]["SupplierID"] = this.SupplierID;
            }
            this.DataTable_.Rows[0]["Supplier"] = this._Supplier;
            this.DataTable_.Rows[0]["SupplierCode"] = this._SupplierCode;
            if (_SupplierBankID == 0)
            {
                this.DataTable_.Rows[0]["SupplierBankID"] = System.DBNull.Value;
            }
            else
            {
                this.DataTable_.Rows[0]["SupplierBankID"] = this._SupplierBankID;
            }
            this.DataTable_.Rows[0]["DocumentComment"] = this.DocumentComment;
            this.DataTable_.Rows[0]["NumericDocumentNumber"] = this.DocumentNumber;

            this.DataTable_.Rows[0]["SupplierBankCode"] = this._SupplierBankCode;
            this.DataTable_.Rows[0]["SupplierBankName"] = this.SupplierBankName;
            this.DataTable_.Rows[0]["SupplierBankAccount"] = this.SupplierBankAccount;
            this.DataTable_.Rows[0]["SupplierAddress"] = this.SupplierAddress;

            if (this._ReceiverID == 0)
            {
                this.DataTable_.Rows[0]["ReceiverID"] = System.DBNull.Value;
            }
            else
            {
                this.DataTable_.Rows[0]["ReceiverID"] = this._ReceiverID;
            }
            this.DataTable_.Rows[0]["ReceiverCode"] = this._ReceiverCode;
            this.DataTable_.Rows[0]["ReceiverName"] = this._ReceiverName;
            if (this.ReceiverBankID == 0)
            {
                this.DataTable_.Rows[0]["ReceiverBankID"] = System.DBNull.Value;
            }
            else
            {
                this.DataTable_.Rows[0]["ReceiverBankID"] = this.ReceiverBankID;
            }
            // Reads through the public OA_CostCentreID getter, which returns _OA_CostCentreID.
            if (OA_CostCentreID == 0)
            {
                this.DataTable_.Rows[0]["OA_CostCentreID"] = System.DBNull.Value;

            }
            else
            {
                this.DataTable_.Rows[0]["OA_CostCentreID"] = OA_CostCentreID;
            }
            this.DataTable_.Rows[0]["ReceiverBankCode"] = this._ReceiverBankCode;
            this.DataTable_.Rows[0]["ReceiverBankName"] = this.ReceiverBankName;
            this.DataTable_.Rows[0]["ReceiverBankAccount"] = this.ReceiverBankAccount;
            this.DataTable_.Rows[0]["ReceiverAddress"] = this.ReceiverAddress;

            this.DataTable_.Rows[0]["Amount"] = this.Amount;
            this.DataTable_.Rows[0]["VAT"] = this.VAT;
            this.DataTable_.Rows[0]["Excise"] = this.Excise;

            this.DataTable_.Rows[0]["OA_TransactionTypesID"] = this.OA_TransactionTypesID;


            // Fixed values for columns this document kind does not edit.
            this.DataTable_.Rows[0]["DocumentalConfirm"] = false;
            this.DataTable_.Rows[0]["Delay"] = 0;
            this.DataTable_.Rows[0]["Comment"] = "";

            if (this._OA_CurrenciesID == 0)
            {
                this.DataTable_.Rows[0]["OA_CurrenciesID"] = System.DBNull.Value;
            }
            else
            {
                this.DataTable_.Rows[0]["OA_CurrenciesID"] = this._OA_CurrenciesID;
            }
            // The register currency forces rate 1 and unfixed before the rate columns are written,
            // as GetProperties does on load.
            if (_OA_CurrenciesID == ActiveDatabase.RegisterCurrenciesID)
            {
                _IsRateFixed = false;
                _Rate = 1;
            }

            if (_OA_SalePriceTypesID == 0)
            {
                this.DataTable_.Rows[0]["OA_SalePriceTypesID"] = System.DBNull.Value;
            }
            else
            {
                this.DataTable_.Rows[0]["OA_SalePriceTypesID"] = _OA_SalePriceTypesID;
            }

            this.DataTable_.Rows[0]["Rate"] = this._Rate;
            this.DataTable_.Rows[0]["IsRateFixed"] = this._IsRateFixed;


            // Owner, department and creation stamp are set only for a new document. LastUpdateDate
            // is set on every save.
            if (this.UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                this.DataTable_.Rows[0]["OA_UsersID"] = ActiveDatabase.OA_UsersID;
                this.DataTable_.Rows[0]["OA_DepartmentsID"] = ActiveDatabase.OA_DepartmentsID;
                // The compact edition uses the local clock. Otherwise, the time comes from the
                // server's GETDATE, so the stamps follow the server clock.
                if (ActiveDatabase.isDBCompactEdition)
                {
                    this.DataTable_.Rows[0]["CreateDate"] = DateTime.Now;
                }
                else
                {
                    DataTable_.Rows[0]["CreateDate"] = MyDORVOTRO_Tools.GetDateTimeValue(DateTime.Parse(MyDORVOTRO_Tools.GetValue("SELECT GETDATE() AS DateTime ", ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans)), true);
                }

            }
            if (ActiveDatabase.isDBCompactEdition)
            {
                this.DataTable_.Rows[0]["LastUpdateDate"] = DateTime.Now;
            }
            else
            {
                DataTable_.Rows[0]["LastUpdateDate"] = MyDORVOTRO_Tools.GetDateTimeValue(DateTime.Parse(MyDORVOTRO_Tools.GetValue("SELECT GETDATE() AS DateTime ", ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans)), true);
            }

            this.DataTable_.Rows[0]["DebitorCreditorVATType"] = this._DebitorCreditorVATType;
            this.DataTable_.Rows[0]["OwnerVATType"] = this._OwnerVATType;

            return true;
        }
        public bool Update()
        {
            // Totals are recomputed from the lines first, so the Amount, VAT and Excise written by
            // SetProperties match the item rows.
            this.CalculateTotals();
            if (!SetProperties())
            {
                return false;
            }
            // The permission check and the license and evaluation checks run on the filled header
            // row before any write. A failure returns with no transaction opened.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }
            if (!CheckProperties(UpdateAction))
            {
                return false;
            }
            // The lines are copied into the entries table before the transaction starts; this step
            // changes in-memory tables only.
            Fill_ItemUnitsDataTable("OA_ManagerialEntriesID");
            // From here on, each failure path rolls back before returning.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            bool ReturnValue = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Comment,TransactionDate,HasEntries", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);
            if (!ReturnValue)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                return false;
            }
            // The links take the header key from row 0 after the save.
            TransactionLinks.ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            // If the link update fails, the transaction is rolled back.
            if (!TransactionLinks.Update())
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            // _ID is refreshed from the saved row, so ID reports the key even for a new document.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            return true;
        }
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            // Loads the document with its links as a Delete, so the permission check and the save
            // see the current row. A failed load returns false without deleting.
            _ID = pID;
            this.ActiveDatabase = pActiveDataBase;
            if (!this.GetProperties(ActionTypeENUM.ActionType_Delete, true))
            {
                return false;
            }

            return this.RealDelete();
        }
        public DataTable GetDataTableItems()
        {
            // Returns the live ItemsView, not a copy, so edits through it run the same
            // column-change logic.
            return ItemsView;
        }
        private bool RealDelete()
        {
            // Set again because RealDelete uses it both for the permission check and as the save
            // action.
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            bool ReturnValue = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Code", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);
            if (!ReturnValue)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                return false;
            }
            // Link rows pointing to or from this transaction are removed in the same database
            // transaction, before the commit.
            MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_TransactionLinks] WHERE [OA_TransactionsIDLink]=" + _ID + " OR [OA_TransactionsID]=" + _ID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, false, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, 0);
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            return true;
        }
        #endregion
        private string RecordVisualizer()
        {
            // Builds the record reference used in error texts. Example: ID 15 with number 42 gives
            // "OA_TransactionsID=15 [42]" followed by a newline.
            return this.IDFieldName + "=" + _ID.ToString() + " [" + this.DocumentNumber + "]\n";
        }
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            // A document with a sale price type can only be saved with a nonzero
            // LicenseManagerialAccounting. Otherwise, error 51214 is logged with the type's
            // description.
            if (_OA_SalePriceTypesID != 0)
            {
                if (this.ActiveDatabase.LicenseManagerialAccounting == 0)
                {
                    this.ActiveDatabase.ErrorAdd(51214, "", "<T>The action is allowed without specifying the type of selling price.</T>\n<T>Sale price type</T> [" + _SalePriceType + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }
            if (this.ActiveDatabase.EvaluationCopy && UpdateAction != ActionTypeENUM.ActionType_Delete)
            {
                string Count = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_Transactions WHERE IsStartBalance=0", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // In an evaluation copy, non-start-balance transactions are counted. A new
                // document is refused at 200 or more, and an update only above 200. Example: at a
                // count of 200, adding fails while editing an existing one passes. Deletes are not
                // checked.
                if ((UpdateAction == ActionTypeENUM.ActionType_Addnew && MyDORVOTRO_Tools.GetIntValue(Count) >= 200) || (UpdateAction == ActionTypeENUM.ActionType_Update && MyDORVOTRO_Tools.GetIntValue(Count) > 200))
                {
                    this.ActiveDatabase.ErrorAdd(51205, "", "<T>You have reached the maximum number of transactions allowed.</T> (200)", "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Receives the new totals after a line edit or deletion.
        /// </summary>
        public delegate void TotalsChange(double Amount, double VAT, double Excise);

        /// <summary>
        /// Raised by RiseTotalsEvent. Having a subscriber also makes each line edit call
        /// AcceptChanges on ItemsView.
        /// </summary>
        public event TotalsChange TotalsChangedEvent;
        public void CalculateTotals()
        {
            // Sums Amount, VAT and Excise over the lines. Deleted rows are skipped because reading
            // their values throws. Example: lines of 100 and 50.5 plus one deleted line give
            // Amount 150.5.
            this.Amount = 0;
            this.VAT = 0;
            this.Excise = 0;
            foreach (DataRow Row in ItemsView.Rows)
            {
                if (Row.RowState != System.Data.DataRowState.Deleted)
                {
                    this.Amount += MyDORVOTRO_Tools.GetDoubleValue(Row["Amount"].ToString().Trim());
                    this.VAT += MyDORVOTRO_Tools.GetDoubleValue(Row["VAT"].ToString().Trim());
                    this.Excise += MyDORVOTRO_Tools.GetDoubleValue(Row["Excise"].ToString().Trim());
                }
            }
        }
        private void RiseTotalsEvent()
        {
            if (TotalsChangedEvent != null)
            {
                // Nothing happens without a subscriber. With one, AcceptChanges commits the
                // pending row states first: deleted rows leave the table and the other rows become
                // unchanged. The totals are then summed and sent.
                ItemsView.AcceptChanges();
                this.CalculateTotals();
                TotalsChangedEvent(Amount, VAT, Excise);
            }
        }
        private void OnRowDelete(object sender, DataRowChangeEventArgs args)
        {
            // Hooked to RowDeleted on ItemsView, so removing a line updates the totals
            // subscribers.
            RiseTotalsEvent();
        }
        private int GenerateVATRate(int OwnerVATType, int ItemVATType, int DebitorCreditorVATType)
        {
            // Returns 18 only when owner VAT type is 0, item VAT type is 0 and the receiver VAT
            // type is 0 or -1; any other combination gives rate 0. Example: owner 0, item 0 and
            // receiver 1 give 0.
            if ((OwnerVATType != 0 || ItemVATType != 0 || (DebitorCreditorVATType != -1 && DebitorCreditorVATType != 0)))
            {
                return 0;
            }
            else
            {
                return VATRate;
            }
        }
        private double GeneratePriceWithoutVAT(int OwnerVATType, int ItemVATType, int DebitorCreditorVATType, double Price)
        {
            // With no receiver, the price is returned as is. VAT is removed only when owner and
            // item VAT types are 0 and the receiver VAT type is 1 or 2. Example: 236 becomes 236 /
            // 1.18 = 200. For those same receivers, GenerateVATRate returns 0.
            if (ReceiverID == 0)
            {
                return Price;
            }
            if (OwnerVATType != 0 || ItemVATType != 0 || (DebitorCreditorVATType != 1 && DebitorCreditorVATType != 2))
            {
                return Price;
            }
            return Price / (1 + (double)VATRate / 100);
        }

        /// <summary>
        /// Guards OnColumnChanging against its own writes. While it is true, nested ColumnChanging
        /// events return at once. The helpers set it to true, and OnColumnChanging clears it when
        /// it finishes.
        /// </summary>
        private bool ResetingFlag = false;
        private void OnColumnChanging(object sender, DataColumnChangeEventArgs args)
        {
            // Unit-conversion outputs of SetUnit and SetOA_StockUnitsID, reset to 1 for each
            // event.
            double PrevRate = 1;
            double NewRate = 1;
            // Writes made by this handler or its helpers raise ColumnChanging again; they end
            // here, so each user edit is processed once.
            if (ResetingFlag)
            {
                return;
            }
            try
            {
                // The column name selects the recalculation. Other columns change with no side
                // effects. Any exception inside, such as Int32.Parse on a non-numeric item ID in
                // SetOA_ItemsID, is caught, and the flag is still cleared below.
                switch (args.Column.ColumnName)
                {
                    case "OA_ItemsID":
                        {
                            // When the item cannot be set, the proposed value becomes the cell's
                            // current value, so the cell keeps its old item. The recalculation
                            // below still runs on the row.
                            if (!SetOA_ItemsID(args.ProposedValue.ToString(), args.Row))
                            {
                                args.ProposedValue = args.Row[args.Column.ColumnName];
                                ResetingFlag = true;
                            }

                            ResetingFlag = true;
                            // Price is made net of VAT before Amount, because Amount is quantity
                            // times price. Excise is quantity times ExciseRate, rounded to 2
                            // places.
                            args.Row["Price"] = GeneratePriceWithoutVAT(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType, MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()));
                            args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString()), 2);
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()), 2);
                            args.Row["VAT"] = 0;
                            // The VAT rate is chosen from the owner, item and receiver VAT types,
                            // and VAT is then taken out of the gross amount.
                            args.Row["VATRate"] = GenerateVATRate(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType);
                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString()) != 0)
                            {
                                // VAT contained in a gross amount. Example: Amount 118 at rate 18
                                // gives 118 / (1 + 100/18) = 18.00.
                                args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())), 2);
                            }
                            RiseTotalsEvent();
                            break;
                        }
                    case "Code":
                        {
                            // SetItem also returns false after a successful lookup by weight code.
                            // The cell then takes the item's own code, which SetOA_ItemsID has
                            // already written to the row.
                            if (!SetItem(args.ProposedValue.ToString(), args.Row))
                            {
                                args.ProposedValue = args.Row[args.Column.ColumnName];
                                ResetingFlag = true;
                            }
                            ResetingFlag = true;
                            args.Row["Price"] = GeneratePriceWithoutVAT(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType, MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()));
                            args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString()), 2);
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()), 2);
                            args.Row["VAT"] = 0;
                            args.Row["VATRate"] = GenerateVATRate(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType);
                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString()) != 0)
                            {
                                args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())), 2);
                            }
                            RiseTotalsEvent();
                            break;
                        }
                    case "Unit":
                        {
                            // After a unit change, the price converted by RealSetStockUnit is
                            // already in the row. A failed change keeps the old unit, but the
                            // recalculation still runs.
                            if (!SetUnit(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
                            {
                                args.ProposedValue = args.Row[args.Column.ColumnName];
                                ResetingFlag = true;
                            }
                            ResetingFlag = true;
                            // The converted price is also kept as the sale price in sale currency
                            // and unit, which Fill_ItemUnitsDataTable saves.
                            args.Row["Item sale price in sale currency and unit"] = args.Row["Price"];
                            // Amount is left unchanged while the quantity is 0.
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
                        }
                    case "OA_StockUnitsID":
                        {
                            // Same as the Unit case, keyed by unit ID instead of unit name.
                            if (!SetOA_StockUnitsID(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
                            {
                                args.ProposedValue = args.Row[args.Column.ColumnName];
                                ResetingFlag = true;
                            }
                            ResetingFlag = true;
                            args.Row["Item sale price in sale currency and unit"] = args.Row["Price"];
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
                        }
                    case "Quantity":
                        {
                            ResetingFlag = true;
                            // The converted value is written through first, so the formulas below
                            // read the new quantity rather than the old cell value. Example:
                            // quantity 3 at price 12.5 gives Amount 37.5, and ExciseRate 0.4 gives
                            // Excise 1.2.
                            args.Row["Quantity"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString());
                            args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString()), 2);
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()), 2);
                            args.Row["VAT"] = 0;
                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString()) != 0)
                            {
                                args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())), 2);
                            }
                            RiseTotalsEvent();
                            break;
                        }
                    case "Price":
                        {
                            ResetingFlag = true;
                            // A typed price is taken as is. Amount follows as quantity times
                            // price, rounded to 2 places, and VAT is derived again from the new
                            // Amount.
                            args.Row["Price"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString());
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()), 2);
                            args.Row["VAT"] = 0;

                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString()) != 0)
                            {
                                args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())), 2);
                            }
                            RiseTotalsEvent();
                            break;
                        }
                    case "Amount":
                        {
                            ResetingFlag = true;
                            // A typed amount sets the unit price. Example: 250 over quantity 4
                            // gives price 62.5; with quantity 0, the price becomes 0.
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString()), 2);
                            args.Row["Price"] = 0;
                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) != 0)
                            {
                                args.Row["Price"] = MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString());
                            }
                            args.Row["VAT"] = 0;
                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString()) != 0)
                            {
                                args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())), 2);
                            }
                            RiseTotalsEvent();
                            break;
                        }
                    case "ExciseRate":
                        {
                            ResetingFlag = true;
                            // Excise follows the new rate. Example: rate 0.4 on quantity 3 gives
                            // 1.2.
                            args.Row["ExciseRate"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString());
                            args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString()), 2);
                            RiseTotalsEvent();
                            break;
                        }
                    case "Excise":
                        {
                            ResetingFlag = true;
                            // A typed excise sets the rate per unit. Example: 12.5 over quantity 5
                            // gives rate 2.5; with quantity 0, the rate becomes 0.
                            args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString()), 2);
                            args.Row["ExciseRate"] = 0;
                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) != 0)
                            {
                                args.Row["ExciseRate"] = MyDORVOTRO_Tools.GetDoubleValue(args.Row["Excise"].ToString()) / MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString());
                            }
                            ResetingFlag = false;
                            break;
                        }
                    case "VATRate":
                        {
                            ResetingFlag = true;
                            // A changed VAT rate re-derives VAT from the current Amount. A rate of
                            // 0 leaves VAT at 0.
                            args.Row["VATRate"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString());
                            args.Row["VAT"] = 0;
                            if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString()) != 0)
                            {
                                args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString())), 2);
                            }
                            RiseTotalsEvent();
                            break;
                        }
                    case "VAT":
                        {
                            ResetingFlag = true;
                            // A VAT typed directly is only rounded; amount and rate stay as they
                            // are.
                            args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString()), 2);
                            RiseTotalsEvent();
                            break;
                        }
                }
            }
            catch
            {
            }
            ResetingFlag = false;
        }

        private bool SetItem(string NewValue, DataRow CurrentRow)
        {
            // Resolves a typed code to an item. A blank code returns true and changes nothing.
            ResetingFlag = true;
            if (NewValue == "")
            {
                return true;
            }
            string OA_ItemsID_ = "";
            double eWeigth = 0;
            Item item = new Item();
            // The code is first tried through GetIDAndWeightByCode, which also yields a weight.
            OA_ItemsID_ = item.GetIDAndWeightByCode(NewValue, ref eWeigth, ActiveDatabase);
            // On that path, the flag is lowered while Quantity is assigned, so the Quantity case
            // recomputes excise, amount and VAT for the weight. The method then returns false, so
            // the caller replaces the typed code with the item's own code.
            if (OA_ItemsID_ != "" && SetOA_ItemsID(OA_ItemsID_, CurrentRow))
            {
                ResetingFlag = false;
                CurrentRow["Quantity"] = eWeigth;
                ResetingFlag = true;
                return false;
            }
            // Falls back to an exact match on OA_Items.Code. No match logs error 51111 with the
            // row's position.
            OA_ItemsID_ = MyDORVOTRO_Tools.GetValue("OA_ItemsID", "OA_Items", "Code =N'" + NewValue.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (OA_ItemsID_ == "")
            {
                ActiveDatabase.ErrorAdd(51111, "", "[" + NewValue + "] <T>Record is not in table or user have no permissions to read this record.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetItem", "DORVOTRO_Accounting", 0);
                return false;
            }
            return SetOA_ItemsID(OA_ItemsID_, CurrentRow);
        }

        private bool SetOA_ItemsID(string NewValue, DataRow CurrentRow)
        {
            ResetingFlag = true;
            // "0" or an empty value clears every item-derived column of the line and counts as
            // success, so the line stays in the table without an item.
            if (NewValue == "0" || NewValue == "")
            {
                CurrentRow["OA_ItemsID"] = 0;
                CurrentRow["Code"] = "";
                CurrentRow["Item"] = "";
                CurrentRow["Price"] = 0;
                CurrentRow["OA_StockUnitsID"] = 0;
                CurrentRow["Unit"] = "";
                CurrentRow["Item VAT type"] = 0;
                CurrentRow["Item sale price"] = 0;
                CurrentRow["ItemSalePriceOA_CurrenciesID"] = 0;
                CurrentRow["Item sale price currency"] = "";
                CurrentRow["ItemSalePriceOA_StockUnitsID"] = 0;
                CurrentRow["Item sale price unit"] = "";
                CurrentRow["Item sale price in sale currency and unit"] = 0;
                CurrentRow["ExciseRate"] = 0;



                CurrentRow["Has a double registration unit"] = System.DBNull.Value;
                CurrentRow["Register unit"] = "";
                CurrentRow["OA_StockUnitsIDRegisterUnit"] = System.DBNull.Value;
                CurrentRow["Quantity in register unit"] = System.DBNull.Value;


                return true;
            }
            Item item = new Item();
            item.SaleUnitIfIsNullGetUnit = true;
            // Int32.Parse throws on a non-numeric value. The exception is caught in
            // OnColumnChanging, and the row keeps whatever this method had already written.
            if (item.GetByID(Int32.Parse(NewValue), ActiveDatabase))
            {
                CurrentRow["OA_ItemsID"] = item.ID;
                CurrentRow["Code"] = item.Code;
                CurrentRow["Item"] = item.Name;
                CurrentRow["Item type"] = item.ItemType;
                // First price: the item's sale price converted from its currency (the register
                // currency when it has none) into the document currency. Example: 50 in the
                // register currency, with a fixed document rate of 2.5, gives 50 × 0.4 = 20.
                CurrentRow["Price"] = item.SalePrice * PriceCorrector((item.OA_CurrenciesID != 0 ? item.OA_CurrenciesID : ActiveDatabase.RegisterCurrenciesID), _OA_CurrenciesID);
                CurrentRow["Item sale price"] = item.SalePrice;
                CurrentRow["ItemSalePriceOA_CurrenciesID"] = item.OA_CurrenciesID != 0 ? item.OA_CurrenciesID : ActiveDatabase.RegisterCurrenciesID;
                CurrentRow["Item sale price currency"] = item.Currencies;
                CurrentRow["ItemSalePriceOA_StockUnitsID"] = item.OA_StockUnitsID_SaleUnit != 0 ? item.OA_StockUnitsID_SaleUnit : item.OA_StockUnitsID;
                CurrentRow["Item sale price unit"] = item.SaleUnit;
                CurrentRow["Item sale price in sale currency and unit"] = CurrentRow["Price"];
                // Items with a double registration unit use the sale unit on the line and keep the
                // register unit in separate columns. Other items have those columns cleared.
                if (item.HasDoubleRegisterUnit)
                {
                    CurrentRow["Unit"] = item.SaleUnit;
                    CurrentRow["OA_StockUnitsID"] = item.OA_StockUnitsID_SaleUnit;
                    CurrentRow["Has a double registration unit"] = item.HasDoubleRegisterUnit;
                    CurrentRow["Register unit"] = item.Unit;
                    CurrentRow["OA_StockUnitsIDRegisterUnit"] = item.OA_StockUnitsID;
                }
                else
                {
                    CurrentRow["Has a double registration unit"] = System.DBNull.Value;
                    CurrentRow["Register unit"] = "";
                    CurrentRow["OA_StockUnitsIDRegisterUnit"] = System.DBNull.Value;
                    CurrentRow["Quantity in register unit"] = System.DBNull.Value;
                }
                double SalePrice = 0;
                int OA_CurrenciesID = 0;
                // A price defined for the document's sale price type replaces the first price.
                // When that price has no currency, the item's currency, or failing that the
                // register currency, is used.
                if (item.GetSalePriceBySalePriceTypes(ref SalePrice, ref OA_CurrenciesID, this._OA_SalePriceTypesID))
                {
                    CurrentRow["Price"] = SalePrice * PriceCorrector((OA_CurrenciesID == 0 ? (item.OA_CurrenciesID != 0 ? item.OA_CurrenciesID : ActiveDatabase.RegisterCurrenciesID) : OA_CurrenciesID), _OA_CurrenciesID);

                }
                CurrentRow["Item VAT type"] = item.VATType;
                // Excise per sale unit in document currency: the item's excise rate over the
                // excise unit's register rate, divided by the document rate. Example: 10 / 2 / 2.5
                // = 2. It is skipped while the rate is 0.
                if (_Rate != 0)
                {
                    CurrentRow["ExciseRate"] = item.ExciseRate / item.StockRegisterRate(item.OA_StockUnitsID_ExciseUnit) / _Rate;
                }

                //don't copy. need for update prices
                CurrentRow["OA_StockUnitsID"] = item.OA_StockUnitsID_SaleUnit;
                CurrentRow["Unit"] = item.SaleUnit;
                CurrentRow["Item sale price"] = item.SalePrice;
                CurrentRow["ItemSalePriceOA_CurrenciesID"] = item.OA_CurrenciesID;
                CurrentRow["Item sale price currency"] = item.Currencies;
                CurrentRow["ItemSalePriceOA_StockUnitsID"] = item.OA_StockUnitsID_SaleUnit;
                CurrentRow["Item sale price unit"] = item.SaleUnit;
                CurrentRow["Item sale price in sale currency and unit"] = CurrentRow["Price"];

            }
            else
            {
                // An unknown item clears the item columns and returns false. The caller then
                // restores the old cell value.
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
            return true;
        }
        /// <summary>
        /// Returns the factor that converts a price from one currency into another. An ID of 0
        /// means the register currency, and equal currencies give 1.
        /// </summary>
        private double PriceCorrector(int FromCurrencyID, int ToCurrencyID)
        {
            double PriceRate = 0;
            int RegisterCurrenciesID = 0;
            RegisterCurrenciesID = this.ActiveDatabase.RegisterCurrenciesID;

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
                PriceRate = 1;
            }
            else if (FromCurrencyID == RegisterCurrenciesID)
            {
                // From the register currency into the document currency. With a fixed rate of 2.5,
                // the factor is 1/2.5 = 0.4, and a rate of 0 gives 1. NumberOfUnits is not applied
                // on this path.
                if (this._IsRateFixed)
                {
                    if (this._Rate != 0)
                    {
                        PriceRate = 1 / this._Rate;
                    }
                    else
                    {
                        PriceRate = 1;
                    }
                }
                else
                {
                    // Without a fixed rate, the target's rate for the document date is inverted
                    // and scaled by NumberOfUnits. Example: rate 3.2 with NumberOfUnits 1 gives
                    // 0.3125, so 100 becomes 31.25.
                    double Rate = MyCurrency.GetRate(ToCurrencyID, this.DocumentDate, ActiveDatabase);
                    if (Rate != 0)
                    {
                        PriceRate = 1 / Rate;
                    }
                    // The factor is multiplied by the currency's NumberOfUnits, the value left by the
                    // last GetRate call, when that value is not 0.
                    if (MyCurrency.NumberOfUnits != 0)
                    {
                        PriceRate *= MyCurrency.NumberOfUnits;
                    }
                }
            }
            else if (ToCurrencyID == RegisterCurrenciesID)
            {
                // Into the register currency, the factor is the source's rate per unit. Example:
                // rate 3.2 with NumberOfUnits 1 gives 3.2.
                PriceRate = MyCurrency.GetRate(FromCurrencyID, this.DocumentDate, ActiveDatabase);
                if (MyCurrency.NumberOfUnits != 0)
                {
                    PriceRate /= MyCurrency.NumberOfUnits;
                }
            }
            else
            {
                // Between two foreign currencies, the factor is the source rate over the target
                // rate: the fixed document rate, or the target's rate for the date. Example: 3.2 /
                // 2.5 = 1.28. NumberOfUnits then comes from the last GetRate call, which was for
                // the source currency.
                if (this._IsRateFixed)
                {
                    if (this.Rate != 0)
                    {
                        PriceRate = MyCurrency.GetRate(FromCurrencyID, this.DocumentDate, ActiveDatabase) / this.Rate;
                    }
                    if (MyCurrency.NumberOfUnits != 0)
                    {
                        PriceRate /= MyCurrency.NumberOfUnits;
                    }
                }
                else
                {
                    double Rate = MyCurrency.GetRate(ToCurrencyID, this.DocumentDate, ActiveDatabase);
                    if (Rate != 0)
                    {
                        PriceRate = MyCurrency.GetRate(FromCurrencyID, this.DocumentDate, ActiveDatabase) / Rate;
                    }
                    if (MyCurrency.NumberOfUnits != 0)
                    {
                        PriceRate /= MyCurrency.NumberOfUnits;
                    }
                }


            }

            return PriceRate;
        }
        private bool SetUnit(string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            // Resolves a unit name to its ID for the row's item. The row needs an item (error
            // 51162) and a non-empty name (error 51144), and the name must exist in OA_StockUnits
            // (error 51159).
            PrevRate = 1;
            NewRate = 1;
            ResetingFlag = true;
            int OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString());
            if (OA_ItemsID == 0)
            {
                ActiveDatabase.ErrorAdd(51162, "", "[" + NewValue + "] " + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                return false;
            }
            if (NewValue == "")
            {
                ActiveDatabase.ErrorAdd(51144, "", TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                return false;
            }
            string OA_StockUnitsID_ = "";
            OA_StockUnitsID_ = MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits", "Unit =N'" + NewValue.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (OA_StockUnitsID_ == "")
            {
                ActiveDatabase.ErrorAdd(51159, "", "[" + NewValue + "] <T>Record is not in table or user have no permissions to read this record.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                return false;
            }
            // The unit ID is written only after RealSetStockUnit accepted it and repriced the row.
            if (!RealSetStockUnit(OA_ItemsID, OA_StockUnitsID_, CurrentRow, ref PrevRate, ref NewRate))
            {
                return false;
            }
            CurrentRow["OA_StockUnitsID"] = OA_StockUnitsID_;
            return true;
        }
        private bool SetOA_StockUnitsID(string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            PrevRate = 1;
            NewRate = 1;
            ResetingFlag = true;
            int OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString());
            if (OA_ItemsID == 0)
            {
                ActiveDatabase.ErrorAdd(51162, "", "[" + NewValue + "] <T>Item should be specified before specifying unit !</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                return false;
            }
            if (NewValue == "")
            {
                ActiveDatabase.ErrorAdd(51144, "", TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                return false;
            }
            string OA_StockUnitsID_ = "";
            // Looks up the unit's name by ID and writes it to Unit, then lets RealSetStockUnit
            // validate the unit and reprice.
            OA_StockUnitsID_ = MyDORVOTRO_Tools.GetValue("Unit", "OA_StockUnits", "OA_StockUnitsID =" + NewValue.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            CurrentRow["Unit"] = OA_StockUnitsID_;
            return this.RealSetStockUnit(OA_ItemsID, NewValue, CurrentRow, ref PrevRate, ref NewRate);

        }
        private bool RealSetStockUnit(int OA_ItemsID, string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            Item item = new Item();
            item.SaleUnitIfIsNullGetUnit = true;
            if (!item.GetByID(OA_ItemsID, ActiveDatabase))
            {
                return false;
            }

            // Items with a double registration unit are held to their sale unit. The row is reset
            // to it, and false makes the caller restore the old cell value.
            if (item.HasDoubleRegisterUnit)
            {
                CurrentRow["Unit"] = item.SaleUnit;
                CurrentRow["OA_StockUnitsID"] = item.OA_StockUnitsID_SaleUnit;
                return false;
            }
            DataRow[] Rows;
            // Any unit other than the item's base unit must be listed in the item's ItemUnitsView.
            // Otherwise, error 51162 is logged.
            if (MyDORVOTRO_Tools.GetIntValue(NewValue) != item.OA_StockUnitsID)
            {
                if (item.ItemUnitsView.Rows.Count == 0)
                {
                    ActiveDatabase.ErrorAdd(51162, "", "[" + NewValue + "] " + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                    return false;
                }
                Rows = item.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + NewValue + "'");
                if (Rows.Length == 0)
                {
                    ActiveDatabase.ErrorAdd(51162, "", "[" + NewValue + "] " + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }
            // The price starts from the item's sale price and is then replaced by the price of the
            // document's sale price type, when the item has one.
            double SalePrice = item.SalePrice;
            int OA_CurrenciesID = _OA_CurrenciesID;
            item.GetSalePriceBySalePriceTypes(ref SalePrice, ref OA_CurrenciesID, this._OA_SalePriceTypesID);


            // Converts the price using the units' stock register rates. Example: base unit piece,
            // sale unit box at rate 12, price 120 per box. Choosing piece gives 120 / 12 = 10.
            // Choosing a pack at rate 6 gives 120 / 12 × 6 = 60.
            if (item.OA_StockUnitsID_SaleUnit != item.OA_StockUnitsID)
            {
                if (MyDORVOTRO_Tools.GetIntValue(NewValue) == item.OA_StockUnitsID)
                {
                    Rows = item.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + item.OA_StockUnitsID_SaleUnit + "'");
                    if (Rows.Length != 0)
                    {
                        SalePrice = SalePrice / MyDORVOTRO_Tools.GetDoubleValue(Rows[0]["Stock register rate"].ToString());
                    }
                }
                else if (MyDORVOTRO_Tools.GetIntValue(NewValue) != item.OA_StockUnitsID_SaleUnit)
                {
                    Rows = item.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + item.OA_StockUnitsID_SaleUnit + "'");
                    if (Rows.Length != 0)
                    {
                        SalePrice = SalePrice / MyDORVOTRO_Tools.GetDoubleValue(Rows[0]["Stock register rate"].ToString());
                    }
                    Rows = item.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + NewValue + "'");
                    if (Rows.Length != 0)
                    {
                        SalePrice = SalePrice * MyDORVOTRO_Tools.GetDoubleValue(Rows[0]["Stock register rate"].ToString());
                    }
                }
            }
            else
            {
                // When the sale unit is the base unit, only the chosen unit's rate applies.
                // Example: 10 per piece gives 10 × 12 = 120 for a box.
                if (MyDORVOTRO_Tools.GetIntValue(NewValue) != item.OA_StockUnitsID_SaleUnit)
                {
                    Rows = item.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + NewValue + "'");
                    if (Rows.Length != 0)
                    {
                        SalePrice = SalePrice * MyDORVOTRO_Tools.GetDoubleValue(Rows[0]["Stock register rate"].ToString());
                    }
                }
            }
            // The unit price is converted into the document currency with the same rules as in
            // SetOA_ItemsID.
            CurrentRow["Price"] = SalePrice * PriceCorrector((OA_CurrenciesID == 0 ? (item.OA_CurrenciesID != 0 ? item.OA_CurrenciesID : ActiveDatabase.RegisterCurrenciesID) : OA_CurrenciesID), _OA_CurrenciesID);
            if (_Rate != 0)
            {
                // Excise per chosen unit in document currency. Example: item rate 24 with
                // excise-unit rate 12, chosen unit rate 6 and document rate 2 gives 24 / 12 × 6 /
                // 2 = 6. Excise is then quantity times that rate, rounded to 2 places.
                CurrentRow["ExciseRate"] = item.ExciseRate / item.StockRegisterRate(item.OA_StockUnitsID_ExciseUnit) * item.StockRegisterRate(MyDORVOTRO_Tools.GetIntValue(NewValue)) / _Rate;
            }
            CurrentRow["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Quantity"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["ExciseRate"].ToString()), 2);

            return true;
        }
        private string TransactionsID_AndEntryIndexMessage(DataRow CurrentRow)
        {
            // Builds the suffix that locates a line in error texts, with a 1-based entry number.
            // The transaction and entry IDs are added only when they are nonzero. Example:
            // "OA_TransactionsID [15]  OA_ManagerialEntriesID [88] <T>Entry number</T> [3]".
            int EntryIndex = CurrentRow.Table.Rows.IndexOf(CurrentRow)+1;
            return "\n" + MyDORVOTRO_Tools.GetStringValue(_ID == 0 ? "" : "OA_TransactionsID [" + _ID.ToString() + "] ") + " " + (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ManagerialEntriesID"].ToString()) == 0 ? "" : "OA_ManagerialEntriesID [" + CurrentRow["OA_ManagerialEntriesID"].ToString() + "]") + " <T>Entry number</T> [" + EntryIndex.ToString() + "]";
        }
        public void Fill_ItemUnitsDataTable(string RelTableIdFieldName)
        {
            DataRow row;
            int i;
            // First pass: entry rows with ID 0, or whose ID no longer appears in ItemsView, are
            // marked deleted, so lines removed from the view are removed on save.
            for (i = 0; i < ItemsDataTable.Rows.Count; i++)
            {
                if (MyDORVOTRO_Tools.GetIntValue(ItemsDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
                {
                    ItemsDataTable.Rows[i].Delete();
                }
                else
                {
                    if (MyDORVOTRO_Tools.FindInDataTable(ItemsView, RelTableIdFieldName, ItemsDataTable.Rows[i][RelTableIdFieldName].ToString(), 0) == -1)
                    {
                        ItemsDataTable.Rows[i].Delete();
                    }
                }
            }
            bool IsNew = false;
            // Second pass: each view line updates its entry row when its ID is found. Otherwise,
            // including when the line has no positive ID, a new row is created and added at the
            // end.
            for (int j = 0; j < ItemsView.Rows.Count; j++)
            {
                IsNew = false;
                int k = -1;
                if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[j][RelTableIdFieldName].ToString()) > 0)
                {
                    k = MyDORVOTRO_Tools.FindInDataTable(ItemsDataTable, RelTableIdFieldName, ItemsView.Rows[j][RelTableIdFieldName].ToString(), 0);
                }
                if (k == -1)
                {
                    IsNew = true;
                }
                if (IsNew)
                {
                    row = ItemsDataTable.NewRow();
                }
                else
                {
                    row = ItemsDataTable.Rows[k];
                }
                row["OA_TransactionsID"] = ItemsView.Rows[j]["OA_TransactionsID"];
                row["OA_ItemsID"] = ItemsView.Rows[j]["OA_ItemsID"];
                row["OA_StockUnitsID"] = ItemsView.Rows[j]["OA_StockUnitsID"];
                row["Amount"] = ItemsView.Rows[j]["Amount"];
                row["Item"] = ItemsView.Rows[j]["Item"];
                row["Unit"] = ItemsView.Rows[j]["Unit"];
                row["Price"] = ItemsView.Rows[j]["Price"];
                row["Excise"] = ItemsView.Rows[j]["Excise"];
                row["ExciseRate"] = ItemsView.Rows[j]["ExciseRate"];
                row["Quantity"] = ItemsView.Rows[j]["Quantity"];
                row["VAT"] = ItemsView.Rows[j]["VAT"];
                row["VATRate"] = ItemsView.Rows[j]["VATRate"];
                row["ItemCode"] = ItemsView.Rows[j]["Code"];
                row["ItemType"] = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[j]["Item type"].ToString());
                row["ItemVATType"] = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[j]["Item VAT type"].ToString());
                // Optional sale-price columns store NULL instead of 0, so an empty value is saved
                // as missing rather than as zero.
                if (MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[j]["Item sale price"].ToString()) == 0)
                {
                    row["ItemSalePrice"] = System.DBNull.Value;

                }
                else
                {
                    row["ItemSalePrice"] = MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[j]["Item sale price"].ToString());
                }
                
                if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[j]["ItemSalePriceOA_CurrenciesID"].ToString()) == 0)
                {
                    row["ItemSalePriceOA_CurrenciesID"] = System.DBNull.Value;

                }
                else
                {
                    row["ItemSalePriceOA_CurrenciesID"] = ItemsView.Rows[j]["ItemSalePriceOA_CurrenciesID"];

                }
                if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[j]["ItemSalePriceOA_StockUnitsID"].ToString()) == 0)
                {
                    row["ItemSalePriceOA_StockUnitsID"] = System.DBNull.Value;

                }
                else
                {
                    row["ItemSalePriceOA_StockUnitsID"] = ItemsView.Rows[j]["ItemSalePriceOA_StockUnitsID"];

                }



                if (MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[j]["Item sale price in sale currency and unit"].ToString()) == 0)
                {
                    row["ItemSalePriceInSaleCurrencyAndUnit"] = System.DBNull.Value;

                }
                else
                {
                    row["ItemSalePriceInSaleCurrencyAndUnit"] = MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[j]["Item sale price in sale currency and unit"].ToString());

                }

                // The quantity in the register unit is saved only for items with a double
                // registration unit; for others it is NULL.
                if (MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[j]["Has a double registration unit"].ToString()))
                {
                    row["QuantityInRegisterUnit"] = MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[j]["Quantity in register unit"].ToString());
                }
                else
                {
                    row["QuantityInRegisterUnit"] = System.DBNull.Value;
                }




                if (IsNew)
                {
                    ItemsDataTable.Rows.Add(row);
                }
            }
        }
        private bool CalculateUnitRate(DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            // Fills PrevRate with the Measure of the item's sale unit, when it differs from the
            // base unit. It fills NewRate with the Measure of the row's current unit, when that is
            // not the base unit. Each stays as the caller set it otherwise, and a unit missing
            // from ItemUnitsView logs error 51162 and returns false.
            Item item = new Item();
            item.SaleUnitIfIsNullGetUnit = true;

            if (!item.GetByID(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()), ActiveDatabase))
            {
                return false;
            }
            string NewValue = CurrentRow["OA_StockUnitsID"].ToString();

            DataRow[] Rows;
            if (MyDORVOTRO_Tools.GetIntValue(NewValue) != item.OA_StockUnitsID)
            {
                if (item.ItemUnitsView.Rows.Count == 0)
                {
                    ActiveDatabase.ErrorAdd(51162, "", "[" + NewValue + "] " + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CalculateUnitRate", "DORVOTRO_Accounting", 0);
                    return false;
                }
                Rows = item.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + NewValue + "'");
                if (Rows.Length == 0)
                {
                    ActiveDatabase.ErrorAdd(51162, "", "[" + NewValue + "] " + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CalculateUnitRate", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }


            if (item.OA_StockUnitsID != item.OA_StockUnitsID_SaleUnit)
            {
                Rows = item.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + item.OA_StockUnitsID_SaleUnit.ToString() + "'");
                if (Rows.Length != 0)
                {
                    PrevRate = MyDORVOTRO_Tools.GetDoubleValue(Rows[0]["Measure"].ToString());

                }
            }
            if (MyDORVOTRO_Tools.GetIntValue(NewValue) != item.OA_StockUnitsID)
            {
                Rows = item.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + NewValue + "'");
                if (Rows.Length != 0)
                {
                    NewRate = MyDORVOTRO_Tools.GetDoubleValue(Rows[0]["Measure"].ToString());

                }
            }
            return true;
        }
    }
}
