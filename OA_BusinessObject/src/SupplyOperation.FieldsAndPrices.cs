/*
 * Holds the header state, item tables and price and VAT helpers of a supply document. The buyer
 * and cost-centre setters check each ID against the database and log error 51190 for an unknown
 * nonzero ID. A date change refreshes the currency rate unless it is fixed. ResetPrices first lets
 * a subscriber cancel, then switches the sale price type, reassigns item columns on every live row
 * and recomputes totals. SetVAT, SetWaybill and SetTaxDocument update a stored transaction only
 * after confirming it exists, and RecalculateVATRate rebuilds each row's VATRate from the owner,
 * item and buyer VAT types.
 */
using GalmeBex;
using System;
using System.Data;

namespace OA_BusinessObject
{
    public partial class SupplyOperation
    {
        /// <summary>
        /// Signature of TotalsChangedEvent, carrying the document's amount, VAT and excise totals
        /// in that order.
        /// </summary>
        public delegate void TotalsChange(double _Amount, double _VAT, double _Excise);
        private string GUID = "51FB3A8D-1B84-4668-B7F9-1F69D269E9B6";
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();
        public DataTable ItemsView = new DataTable();
        public DataTable ItemsDataTable = new DataTable();
        private AccountBalances MyAccountBalances = new AccountBalances();
        private DPCCstruct MyDPCCstruct = new DPCCstruct();
        private DataTable AccountDatatable = new DataTable();
        private Account MyAccount = new Account();
        private Currency MyCurrency = new Currency();
        private FixedAssets MyFixedAssets = new FixedAssets();
        public string ViewName = "ViewOA_SupplyOperations";
        public string TableName = "OA_Transactions";
        public string IDFieldName = "OA_TransactionsID";
        public Transaction BOTransaction = new Transaction();
        private DebitorCreditor MyDebitorCreditor = new DebitorCreditor();
        /// <summary>
        /// Header columns of OA_Transactions with no WHERE clause, so the full table is selected
        /// unless a filter is appended to this text.
        /// </summary>
        private string SQLSelectForUpdate = "SELECT [OA_TransactionsID],[OA_TransactionTypesID],[DocumentDate],[TransactionDate],[IsStartBalance],[SupplierID],[Supplier],[DocumentComment],[NumericDocumentNumber],[SupplierAddress],[ReceiverAddress],[ReceiverID],[BuyerID],[OA_CostCentreID],[OA_ParentForBuyerAccountsID],[OA_IncomesAccountForSupplyID],[OA_IncomeAccountForZeroVATID],[OA_IncomeAccountForUntaxedID],[OA_ExpenseAccountForFreeSupplyID],[Rate],[OA_ExpenseForWriteOffAccountsID],[IsRateFixed],[OA_PayableVATAccountsID],[OA_PayableExciseAccountsID],[OA_ExpenseAccountForFixedAssetWriteOffID],[OA_CurrenciesID],[Amount],[ReceiverAddressID],[SupplierAddressID],[VAT],[Excise],[RS_Waybill_ID],[RS_Waybill_Number],[RS_VAT_ID],[RS_VAT_Number],[RS_TaxDocument_ID],[RS_TaxDocument_Number],[DebitorCreditorVATType],[OwnerVATType],[OA_SalePriceTypesID],[DueDate] FROM OA_Transactions";
        /// <summary>
        /// Both arrays have six slots; the DataTable slots stay null until they are assigned.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[6];
        private DataTable[] WorkingDataTable = new DataTable[6];
        private Owner MyOwner = new Owner();
        private Tools MyTools = new Tools();

        // Document state read by the other SupplyOperation files, in the shape of OrdersFromByuers and AcceptOperation.
        private const int VATRate = 18;
        /// <summary>
        /// Every lookup in this file goes through this database, so it must be set before BuyerID,
        /// OA_CostCentreID or DocumentDate are assigned.
        /// </summary>
        private DataBase ActiveDatabase;
        private int _ID;
        private bool _DocumentalConfirm;
        private bool IsExternalDBTransaction;
        private bool ResetingFlag;
        private DataTable ItemDT;
        private DateTime _DocumentDate;
        public DateTime DocumentDate
        {
            get { return _DocumentDate; }
            // A rate that is not fixed is read again for the new date.
            set
            {
                // The new date is stored before the currency refresh, so the rate is read for the
                // new date; assigning the same date again triggers no refresh.
                DateTime PrevDate = _DocumentDate;
                _DocumentDate = value;
                if (PrevDate != _DocumentDate && !_IsRateFixed) OA_CurrenciesID = _OA_CurrenciesID;
            }
        }
        public string DocumentComment;
        public int DocumentNumber;
        private DateTime _DueDate;
        public bool IsDueDateNULL;
        /// <summary>
        /// Any assignment, even DateTime.MinValue, clears IsDueDateNULL; to store a NULL due date,
        /// set IsDueDateNULL to true after the assignment.
        /// </summary>
        public DateTime DueDate
        {
            get { return _DueDate; }
            set { _DueDate = value; IsDueDateNULL = false; }
        }
        private double _Rate;
        private bool _IsRateFixed;
        private int _OA_CurrenciesID;
        private int _OA_SalePriceTypesID;
        private string _SalePriceType;
        public SalePriceChangingReasonENUM SalePriceChangingLastReason;
        private int _OwnerVATType;
        private int _DebitorCreditorVATType;
        public int OwnerVATType { get { return _OwnerVATType; } }
        public int DebitorCreditorVATType { get { return _DebitorCreditorVATType; } }
        private int _BuyerID;
        public int BuyerID
        {
            get { return _BuyerID; }
            // The buyer's VAT type decides the VAT rate and the net price of the rows set after it.
            set
            {
                // Clearing first means a failed lookup leaves no buyer: BuyerID = 999 with no such
                // record gives 0 and logs an error, BuyerID = 0 gives 0 silently, and in both
                // cases _DebitorCreditorVATType keeps its previous value.
                _BuyerID = 0;
                if (MyDebitorCreditor.GetByID(value, ActiveDatabase))
                {
                    _BuyerID = value;
                    _DebitorCreditorVATType = (int)MyDebitorCreditor.VATType;
                }
                else if (value != 0)
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[BuyerID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }
        private int _OA_CostCentreID;
        public int OA_CostCentreID
        {
            get { return _OA_CostCentreID; }
            set
            {
                // Same pattern as BuyerID: an unknown ID leaves 0, and only a nonzero unknown ID
                // is logged.
                _OA_CostCentreID = 0;
                if (new CostCentre().GetByID(value, ActiveDatabase))
                {
                    _OA_CostCentreID = value;
                }
                else if (value != 0)
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_CostCentreID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting", 0);
                }
            }
        }
        private double _Amount;
        private double _VAT;
        private double _Excise;
        private int _OA_ParentForBuyerAccountsID;
        private int _OA_IncomesAccountForSupplyID;
        private int _OA_IncomesAccountForZeroVATID;
        private int _OA_IncomesAccountForUntaxedID;
        private int _OA_ExpenseAccountForFreeSupplyID;
        private int _OA_ExpenseAccountForFixedAssetWriteOffID;
        public int OA_ExpenseForWriteOffAccountsID;
        public int OA_PayableVATAccountsID;
        public int OA_PayableExciseAccountsID;
        /// <summary>
        /// Subscribers receive the amount, VAT and excise totals through the TotalsChange
        /// signature.
        /// </summary>
        public event TotalsChange TotalsChangedEvent;
        public event BeforeSupplyResetPricesEventHandler BeforeSupplyResetPrices;
        protected virtual void OnBeforeSupplyResetPrices(BeforeSupplyResetPricesEventArgs e)
        {
            if (BeforeSupplyResetPrices != null) BeforeSupplyResetPrices(this, e);
        }

        /// <summary>
        /// Builds a row locator for error messages with a 1-based row number; for the third row,
        /// managerial entry 42 and transaction 7 it gives "&lt;T&gt;Row number&lt;/T&gt;
        /// [3]\nOA_ManagerialEntriesID [42] OA_TransactionsID [7] ", and a zero entry or
        /// transaction ID drops that part.
        /// </summary>
        private string TransactionsID_AndManagerialEntryIndexMessage(DataRow CurrentRow, string PrefixString = "")
        {
            var i = CurrentRow.Table.Rows.IndexOf(CurrentRow) + 1;

            return (PrefixString == "" ? "" : PrefixString + "\n")

            + "<T>Row number</T> [" + i.ToString() + "]\n"

            + (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ManagerialEntriesID"].ToString()) == 0 ? "" : "OA_ManagerialEntriesID [" + CurrentRow["OA_ManagerialEntriesID"].ToString() + "]")
            +
            (this._ID == 0 ? "" : " OA_TransactionsID [" + this._ID.ToString() + "] ");
        }

        public void ResetPrices(int NewOA_SalePriceTypesID, SalePriceChangingReasonENUM pSalePriceChangingReason)
        {
            int intValue;
            // The cancel event is raised only when BeforeSupplyResetPrices is set and there are item rows; with no rows,
            // the price type changes without asking.
            if (BeforeSupplyResetPrices != null && ItemsView.Rows.Count != 0)
            {
                var args = new BeforeSupplyResetPricesEventArgs(false, pSalePriceChangingReason);
                OnBeforeSupplyResetPrices(args);
                if (args.Cancel)
                    return; // Abort the operation.
            }
            // The new price type is stored before the rows are touched, so any price logic driven
            // by the column changes below sees the new type.
            SalePriceChangingLastReason = pSalePriceChangingReason;
            this._OA_SalePriceTypesID = NewOA_SalePriceTypesID;
            foreach (DataRow Row in ItemsView.Rows)
            {
                // Reading columns of a deleted DataRow throws DeletedRowInaccessibleException, so
                // those rows are passed over.
                if (Row.RowState == System.Data.DataRowState.Deleted)
                {
                    continue;
                }
                intValue = MyDORVOTRO_Tools.GetIntValue(Row["OA_StockUnitsID"].ToString());
                // Rows with no stock unit are left as they are; for the others the item and
                // stock-unit values are written back, which raises the table's column change
                // events even when the value is unchanged.
                if (intValue != 0)
                {
                    Row["OA_ItemsID"] = MyDORVOTRO_Tools.GetIntValue(Row["OA_ItemsID"].ToString());
                    Row["OA_StockUnitsID"] = intValue;
                }
            }

            // Totals are recomputed once after all rows, not per row.
            CalculateTotals();
        }

        public bool SetVAT(DataBase pActiveDatabase, int OA_TransactionsID, int RS_VAT_ID, string RS_VAT_Number)
        {
            // The existence check uses the same transaction and connection as the update, so it
            // sees uncommitted rows of the current transaction.
            var V = MyDORVOTRO_Tools.GetValue("[OA_TransactionsID]", "[OA_Transactions]", " WHERE [OA_TransactionsID]=" + (OA_TransactionsID.ToString()), (pActiveDatabase.DBCeConnection), pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            if (V == "")
            {
                return false;
            }

            else
            {
                {
                    // Single quotes in the number are doubled so the N'' literal stays intact; the
                    // return value is the command's success flag.
                    return MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Transactions] SET [RS_VAT_ID]=" + (RS_VAT_ID.ToString()) + ",[RS_VAT_Number]=N'" + (RS_VAT_Number.Replace("'", "''")) + "' WHERE [OA_TransactionsID]=" + (OA_TransactionsID.ToString()), (pActiveDatabase.DBCeConnection), pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, true, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans, 0, "", "", 0);
                }
            }
        }

        public bool SetWaybill(DataBase pActiveDatabase, int OA_TransactionsID, int RS_Waybill_ID, string RS_Waybill_Number)
        {
            // Same pattern as SetVAT, writing the waybill ID and number instead.
            var V = MyDORVOTRO_Tools.GetValue("[OA_TransactionsID]", "[OA_Transactions]", " WHERE [OA_TransactionsID]=" + (OA_TransactionsID.ToString()), (pActiveDatabase.DBCeConnection), pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            if (V == "")
            {
                return false;
            }

            else
            {
                {
                    return MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Transactions] SET [RS_Waybill_ID]=" + (RS_Waybill_ID.ToString()) + ",[RS_Waybill_Number]=N'" + (RS_Waybill_Number.Replace("'", "''")) + "' WHERE [OA_TransactionsID]=" + (OA_TransactionsID.ToString()), (pActiveDatabase.DBCeConnection), pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, true, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans, 0, "", "", 0);
                }
            }
        }

        public bool SetTaxDocument(DataBase pActiveDatabase, int OA_TransactionsID, int RS_TaxDocument_ID, string RS_TaxDocument_Number)
        {
            string V;
            // Same existence check and update pattern as SetVAT, for the tax document ID and
            // number.
            V = MyDORVOTRO_Tools.GetValue("[OA_TransactionsID]", "[OA_Transactions]", " WHERE [OA_TransactionsID]=" + (OA_TransactionsID.ToString()), (pActiveDatabase.DBCeConnection), pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            if (V == "")
            {
                return false;
            }
            else
            {
                return MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Transactions] SET [RS_TaxDocument_ID]=" + (RS_TaxDocument_ID.ToString()) + ",[RS_TaxDocument_Number]=N'" + (RS_TaxDocument_Number.Replace("'", "''")) + "' WHERE [OA_TransactionsID]=" + (OA_TransactionsID.ToString()), (pActiveDatabase.DBCeConnection), pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, true, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans, 0, "", "", 0);
            }
        }

        private void GetCurrencyRate(string NewValue)
        {
            // The value returned by GetRate is replaced by the next line, so _Rate ends up as
            // MyCurrency.CurrencyRate after the lookup for the document date.
            this._Rate = MyCurrency.GetRate(NewValue, this._DocumentDate, ActiveDatabase);
            this._Rate = MyCurrency.CurrencyRate;
        }

        // Release_AssetsInformation as ReturnToSupplier and WriteOffOperation hold it; RealDelete calls it.
        private bool Release_AssetsInformation()
        {
            // A document without entries has no assets to release, which counts as success.
            if (!BOTransaction.HasEntries)
            {
                return true;
            }
            for (int i = 0; i < ItemsDataTable.Rows.Count; i++)
            {
                // Only rows with ItemType 1 are handled as fixed assets; the first failed lookup
                // or update returns false, and assets updated before it keep their cleared close
                // date.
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

        private bool IsSalePriceTypeClosed(int pOA_SalePriceTypesID)
        {
            // Reads the IsClosed flag of the given sale price type and converts it with
            // GetBooleanValue.
            string A = MyDORVOTRO_Tools.GetValue("[IsClosed]", "OA_SalePriceTypes", "WHERE [OA_SalePriceTypesID]=" + pOA_SalePriceTypesID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            return MyDORVOTRO_Tools.GetBooleanValue(A);
        }

        public void RecalculateVATRate()
        {
            foreach (DataRow Row in ItemsView.Rows)
            {
                // Rows with an item ID take their rate from GenerateVATRate; other rows take 18
                // only when the owner, RS item and buyer VAT types are all 0, so owner 0, RS item
                // 0 and buyer 1 gives 0.
                if (MyDORVOTRO_Tools.GetIntValue(Row["OA_ItemsID"].ToString()) != 0)
                {
                    // Item
                    Row["VATRate"] = GenerateVATRate(this._OwnerVATType, MyDORVOTRO_Tools.GetIntValue(Row["Item VAT type"].ToString()), this._DebitorCreditorVATType);
                }
                else
                {
                    // RS or other
                    Row["VATRate"] = (OwnerVATType == 0 && MyDORVOTRO_Tools.GetIntValue(Row["RS item VAT type"].ToString()) == 0 && DebitorCreditorVATType == 0 ? VATRate : 0);
                }
            }
        }
    }

    /// <summary>
    /// Passed to BeforeSupplyResetPrices; a handler sets Cancel to true to stop ResetPrices before
    /// anything changes, and the reason is fixed at construction.
    /// </summary>
    public class BeforeSupplyResetPricesEventArgs : EventArgs
    {
        private SalePriceChangingReasonENUM _ResetSalePriceReason;
        private bool _Cancel;
        public BeforeSupplyResetPricesEventArgs(bool Cancel, SalePriceChangingReasonENUM ResetSalePriceReason)
        {
            this._Cancel = Cancel;
            this._ResetSalePriceReason = ResetSalePriceReason;
        }

        public bool Cancel
        {
            get { return (this._Cancel); }
            set { this._Cancel = value; }
        }

        public SalePriceChangingReasonENUM ResetSalePriceReason
        {
            get { return (this._ResetSalePriceReason); }
        }
    }
     
}
