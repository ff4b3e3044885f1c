#region

using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Data.SqlServerCe;
using System.Reflection;
using GalmeBex;

#endregion

namespace OA_BusinessObject
{
    /// <summary>
    /// Carries the reason for a price reset to subscribers of BeforeOrdersOfTransferResetPrices. A
    /// handler sets Cancel to true to keep the current prices and price type.
    /// </summary>
    public class BeforeOrdersOfTransferResetPricesEventArgs : EventArgs
    {
        public bool Cancel;
        public SalePriceChangingReasonENUM SalePriceChangingReason;

        public BeforeOrdersOfTransferResetPricesEventArgs(bool cancel, SalePriceChangingReasonENUM pSalePriceChangingReasonennum)
        {
            this.Cancel = cancel;
            this.SalePriceChangingReason = pSalePriceChangingReasonennum;
        }

    }

#if DUPLICATE_OF_BeforeOrdersOfTransferResetPricesEvent
    /// <summary>
    /// Raised by ResetPrices before the item prices are recalculated. It is raised only when there
    /// is a subscriber and the document has at least one item line.
    /// </summary>
    public delegate void BeforeOrdersOfTransferResetPricesEventHandler(Object sender, BeforeOrdersOfTransferResetPricesEventArgs e);
#endif
 
    /// <summary>
    /// Business object for one transfer document between cost centres. The header lives in
    /// DataTable_, the editable item lines in ItemsView, and the rows actually saved in
    /// ItemsDataTable. Get, AddNew or Duplicate must run first, because they set ActiveDatabase and
    /// the working tables that every other member relies on.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class OrdersOfTransfers
    {
        /// <summary>
        /// Fixed identifier of the transfer transaction type. The type key is looked up by this
        /// value in OA_TransactionTypes, and ForceGetProperties also searches for it inside the
        /// view declaration text.
        /// </summary>
        private string GUID = "C996BECD-7441-4D07-988D-4A1C2190383D";

        private void OnRowDelete(object sender, DataRowChangeEventArgs args)
        {
            ItemsView.AcceptChanges();
        }

        /// <summary>
        /// Keeps each item line consistent while it is being edited. A changed key or code refills
        /// the dependent columns, and a changed quantity, price or amount recalculates the others.
        /// Writes made here to the same row raise ColumnChanging again, so ResetingFlag is raised
        /// before every such write to stop re-entry. It is cleared once at the end, even when an
        /// exception was swallowed.
        /// </summary>
        private void OnColumnChanging(Object sender, DataColumnChangeEventArgs args)
        {
            // Unit multipliers reported back by SetUnit and SetOA_StockUnitsID. They stay 1 for
            // the item's base unit.
            double PrevRate = 1; //множитель единицы измерения позиции
            double NewRate = 1; //множитель единицы измерения позиции, она же целевая

            // Set while this handler, ResetPrices or a Set* helper is writing to the row. Those
            // nested writes must pass through without being recalculated again.
            if (ResetingFlag)
            {
                return;
            }

            try
            {
                switch (args.Column.ColumnName)
                {
                    case "OA_ItemsID":
                        // код позиции в таблице - меняем ключ
                        if (!SetOA_ItemsID(args.ProposedValue.ToString(), args.Row))
                        {
                            // The lookup failed, so the proposed value is replaced with the
                            // current cell value and the cell keeps its old key.
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        ResetingFlag = true;
                        // Amount is derived as Quantity × Price rounded to 2 places, for example 3
                        // × 1.333 = 3.999 → 4.00. With a zero quantity the old Amount is kept.
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) != 0)
                        {
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) *
                                                   MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()), 2);
                        }

                        // Totals are pushed only to a TotalsChangedEvent subscriber (see
                        // RiseTotalsEvent).
                        RiseTotalsEvent();
                        break;
                    case "Code": // код позиции - меняем значение
                        // SetItem resolves the code to an item key and fills the row. On failure
                        // the cell keeps its previous code.
                        if (!SetItem(args.ProposedValue.ToString(), args.Row))
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        ResetingFlag = true;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) != 0)
                        {
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) *
                                                   MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()), 2);
                        }
                        RiseTotalsEvent();
                        break;
                    case "Unit": // единица измерения - меняем значение
                        // The unit name must belong to the item. SetUnit also replaces Price with
                        // the price for the new unit before Amount is recalculated below.
                        if (!SetUnit(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        ResetingFlag = true;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) != 0)
                        {
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) *
                                                   MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()), 2);
                        }
                        RiseTotalsEvent();
                        break;
                    case "OA_StockUnitsID": // единица измерения - меняем ключ
                        if (!SetOA_StockUnitsID(args.ProposedValue.ToString(), args.Row, ref PrevRate, ref NewRate))
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        ResetingFlag = true;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) != 0)
                        {
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) *
                                                   MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()), 2);
                        }
                        RiseTotalsEvent();
                        break;
                    case "Quantity": // количество - меняем значение
                        ResetingFlag = true;
                        // The proposed text is parsed to a double, so a non-numeric entry ends up
                        // as whatever GetDoubleValue returns for it.
                        args.Row["Quantity"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString());
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) != 0)
                        {
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) *
                                                   MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()), 2);
                        }
                        RiseTotalsEvent();
                        break;

                    case "Register parent account": // счет учета - меняем значение
                        ResetingFlag = true;
                        // The account is looked up by its exact text. When it is not found, the
                        // key becomes 0 and the name is cleared below, so the key column and the
                        // name column never disagree.
                        args.Row["OA_AccountsID"] =
                            MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [Account] = N'" + MyDORVOTRO_Tools.CorrectForTSQLLike(args.ProposedValue.ToString()) + "'",
                                                               ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                                               ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans,
                                                               ActiveDatabase.oTrans));
                        if (MyDORVOTRO_Tools.GetIntValue(args.Row["OA_AccountsID"].ToString()) == 0)
                        {
                            args.Row["Register parent account"] = "";
                        }
                        break;
                    case "OA_AccountsID": // ключ счета учета - меняем значение
                        ResetingFlag = true;
                        // This is the reverse of the case above: the key sets the displayed
                        // account text.
                        args.Row["Register parent account"] =
                            MyDORVOTRO_Tools.GetValue("SELECT [Account] FROM [OA_Accounts] WHERE [OA_AccountsID] = " + MyDORVOTRO_Tools.GetIntValue(args.ProposedValue.ToString()),
                                      ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                      ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                        break;
                    case "Parent account for destination item": // счет учета - меняем значение
                        ResetingFlag = true;
                        args.Row["OA_AccountsIDTo"] =
                            MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [Account] = N'" + MyDORVOTRO_Tools.CorrectForTSQLLike(args.ProposedValue.ToString()) + "'",
                                                               ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                                               ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans,
                                                               ActiveDatabase.oTrans));
                        if (MyDORVOTRO_Tools.GetIntValue(args.Row["OA_AccountsIDTo"].ToString()) == 0)
                        {
                            args.Row["Parent account for destination item"] = "";
                        }
                        break;
                    case "OA_AccountsIDTo": // ключ счета учета - меняем значение
                        ResetingFlag = true;
                        args.Row["Parent account for destination item"] =
                            MyDORVOTRO_Tools.GetValue("SELECT [Account] FROM [OA_Accounts] WHERE [OA_AccountsID] = " + MyDORVOTRO_Tools.GetIntValue(args.ProposedValue.ToString()),
                                      ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                      ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                        break;
                    case "Price": // цена - меняем значение
                        ResetingFlag = true;
                        args.Row["Price"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString());
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) != 0)
                        {
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) *
                                                   MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString()), 2);
                        }
                        RiseTotalsEvent();
                        break;
                    case "Amount": // сумма - меняем значение
                        ResetingFlag = true;
                        // Editing Amount rounds it to 2 places and derives an unrounded Price from
                        // it. For example, 100 / 3 gives 33.333…. With a zero quantity Price
                        // becomes 0.
                        args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString()), 2);
                        args.Row["Price"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString()) != 0)
                        {
                            args.Row["Price"] = MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString()) / MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString());
                        }
                        RiseTotalsEvent();
                        break;
                }
            }
            catch
            {
            }
            // The flag is cleared on every path, including when a lookup threw. A new top-level
            // edit is therefore always processed.
            ResetingFlag = false;
        }

        /// <summary>
        /// Recalculates and publishes the document total, but only when someone has subscribed.
        /// AcceptChanges marks every row as Unchanged and drops rows marked Deleted, so later code
        /// cannot tell which rows are new or edited.
        /// </summary>
        private void RiseTotalsEvent()
        {
            if (EventTotalsChange != null)
            {
                ItemsView.AcceptChanges();
                CalculateTotals();
                EventTotalsChange(_Amount);
            }
        }

        ///<summary>
        /// Рассчитывает итоговые значения по DataTable
        ///</summary>
        public void CalculateTotals()
        {
            // The total is the sum of Amount over the rows that are not marked Deleted. With no
            // rows it is 0.
            _Amount = 0;
            foreach (DataRow CurrentRow in ItemsView.Rows)
            {
                if (CurrentRow.RowState != DataRowState.Deleted)
                {
                    _Amount += MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Amount"].ToString().Trim());
                }
            }
        }

        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();
        public TransactionLinks TransactionLinks = new TransactionLinks();
        public DataTable ItemsView = new DataTable();
        public DataTable ItemsDataTable = new DataTable();
        private DataBase ActiveDatabase;
        public ActionTypeENUM UpdateAction = new ActionTypeENUM();
        private AccountBalances MyAccountBalances = new AccountBalances();
        private DPCCstruct MyDPCCstruct = new DPCCstruct();
        private DataTable AccountDatatable = new DataTable();
        private Account MyAccount = new Account();
        private Currency MyCurrency = new Currency();
        public string ViewName = "ViewOA_OrdersOfTransfers";
        public string TableName = "OA_Transactions";
        public string IDFieldName = "OA_TransactionsID";
        private DebitorCreditor MyDebitorCreditor = new DebitorCreditor();
        /// <summary>
        /// Column list used to read and write the header row. SetProperties writes only to columns
        /// named here.
        /// </summary>
        private string SQLSelectForUpdate = "SELECT [OA_TransactionsID],[OA_TransactionTypesID],[DocumentDate],[IsStartBalance],[DocumentComment],[NumericDocumentNumber],[OA_CostCentreID],[ToOA_CostCentreID],[Amount],[OA_SalePriceTypesID],[CreateDate],[LastUpdateDate],[OA_DepartmentsID],[OA_UsersID] FROM OA_Transactions";
        private Owner MyOwner = new Owner();
        private Tools MyTools = new Tools();

        /// <summary>
        /// Subscribers receive the recalculated document total.
        /// </summary>
        public delegate void TotalsChange(double _Amount);
        private TotalsChange EventTotalsChange;
        public event TotalsChange TotalsChangedEvent
        {
            add
            {
                EventTotalsChange += value;
            }
            remove
            {
                EventTotalsChange -= value;
            }
        }


        public event BeforeOrdersOfTransferResetPricesEventHandler BeforeOrdersOfTransferResetPrices;

        protected virtual void OnBeforeOrdersOfTransferResetPrices(BeforeOrdersOfTransferResetPricesEventArgs e)
        {
            if (BeforeOrdersOfTransferResetPrices != null)
                BeforeOrdersOfTransferResetPrices(this, e);
        }


        private double _Amount;
        private DataTable ItemDT;

        public double Amount
        {
            get { return _Amount; }
        }
        
        private int _ID;
        private int _OA_CostCentreID;
        private string _CostCentreFrom;
        private int _ToOA_CostCentreID;
        private string _CostCentreTo;
        private DateTime _DocumentDate;
        /// <summary>
        /// The date and number the document had when it was loaded. The DocumentDate setter uses
        /// them to give back the original number when the year is changed back.
        /// </summary>
        private DateTime InitDocumentDate;
        private int InitDocumentNumber;

        public DateTime DocumentDate
        {
            get { return _DocumentDate; }
            // Document numbers are unique per year and transaction type, so a change of year
            // forces a new number. A new document is renumbered whenever the year differs from the
            // current date. A loaded document gets max+1 for any other year, and gets back its
            // loaded number when the year matches the loaded one. For example, No. 15 moved to the
            // next year gets the next free number, and moved back it is No. 15 again.
            set
            {
                if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
                {
                    if (_DocumentDate.Year != value.Year)
                    {
                        DocumentNumber = GetNewNumericDocumentNumber(value);
                    }
                }
                else
                {
                    if (InitDocumentDate.Year != value.Year)
                    {
                        DocumentNumber = GetNewNumericDocumentNumber(value);
                    }
                    else
                    {
                        DocumentNumber = InitDocumentNumber;
                    }
                }
                // The field is assigned last, because the new-document branch above compares
                // against the old year.
                _DocumentDate = value;
            }
        }

        public int OA_CostCentreID
        {
            get { return _OA_CostCentreID; }
            set
            {
                // Values below 1 mean no source cost centre. They clear the name without querying
                // the database.
                if (value < 1)
                {
                    _OA_CostCentreID = 0;
                    _CostCentreFrom = "";
                    return;
                }
                // An id that is not found also clears both the id and the name, so they always
                // belong to the same cost centre.
                DataTable DT = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Name] FROM [OA_CostCentre] WHERE [OA_CostCentreID]=" + Convert.ToString(value), DT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (DT.Rows.Count > 0)
                {
                    _OA_CostCentreID = value;
                    _CostCentreFrom = DT.Rows[0]["Name"].ToString();
                }
                else
                {
                    _OA_CostCentreID = 0;
                    _CostCentreFrom = "";
                }
            }
        }
        public string CostCentreFrom
        {
            get { return _CostCentreFrom; }
            set
            {
                DataTable DT = new DataTable();
                // Looks up the cost centre by its exact name. The price type column is read but
                // not used for the source centre.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_CostCentreID],[OA_SalePriceTypesID] FROM [OA_CostCentre] WHERE [Name]=N'" + value.Replace("'", "''") + "'", DT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (DT.Rows.Count > 0)
                {
                    _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(DT.Rows[0]["OA_CostCentreID"].ToString());
                    _CostCentreFrom = value;
                }
                else
                {
                    // Goes through the property rather than the field. Because 0 is below 1, that
                    // clears both the id and the name.
                    OA_CostCentreID = 0;
                    _CostCentreFrom = "";
                }
            }
        }

        public int ToOA_CostCentreID
        {
            get { return _ToOA_CostCentreID; }
            // Choosing the destination centre can change the price type. The destination centre's
            // price type is passed to ResetPriceForCostCentre, which reprices the lines only when
            // it differs from the current one.
            set
            {
                DataTable DT = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [Name],[OA_SalePriceTypesID] FROM [OA_CostCentre] WHERE [OA_CostCentreID]=" + Convert.ToString(value), DT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (DT.Rows.Count > 0)
                {
                    _ToOA_CostCentreID = value;
                    _CostCentreTo = DT.Rows[0]["Name"].ToString();
                    ResetPriceForCostCentre(MyDORVOTRO_Tools.GetIntValue(DT.Rows[0]["OA_SalePriceTypesID"].ToString()));
                }
                else
                {
                    _ToOA_CostCentreID = 0;
                    _CostCentreTo = "";
                }
            }
        }
        public string CostCentreTo
        {
            get { return _CostCentreTo; }
            set
            {
                DataTable DT = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_CostCentreID],[OA_SalePriceTypesID] FROM [OA_CostCentre] WHERE [Name]=N'" + value.Replace("'", "''") + "'", DT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (DT.Rows.Count > 0)
                {
                    _ToOA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(DT.Rows[0]["OA_CostCentreID"].ToString());
                    _CostCentreTo = value;
                    ResetPriceForCostCentre(MyDORVOTRO_Tools.GetIntValue(DT.Rows[0]["OA_SalePriceTypesID"].ToString()));
                }
                else
                {
                    // Assigning 0 through the property runs the lookup for id 0. When that finds
                    // no row it clears both values and does not reset prices.
                    ToOA_CostCentreID = 0;
                    _CostCentreTo = "";
                }
            }
        }

        /// <summary>
        /// Reprices the lines only on an actual change of price type, so selecting a centre with
        /// the same type leaves edited prices alone.
        /// </summary>
        private void ResetPriceForCostCentre(int pOA_SalePriceTypesID)
        {
            if (_OA_SalePriceTypesID != pOA_SalePriceTypesID)
            {
                ResetPrices(pOA_SalePriceTypesID, SalePriceChangingReasonENUM.ResetSalePriceReason_CostCentre);
            }
        }

        private int _OA_SalePriceTypesID;
        public int OA_TransactionTypesID;
        public SalePriceChangingReasonENUM SalePriceChangingLastReason = new SalePriceChangingReasonENUM();
        private string _SalePriceType;

        public int OA_SalePriceTypesID
        {
            get { return _OA_SalePriceTypesID; }
            // An unknown id falls back to 0. Prices are reset every time, even when the value is
            // unchanged, and the BeforeOrdersOfTransferResetPrices handler may cancel the reset.
            set
            {
                DataTable DT = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_SalePriceTypesID],[Description] FROM [OA_SalePriceTypes] WHERE [OA_SalePriceTypesID]=" + value, DT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                int NewOA_SalePriceTypesID;
                string NewSalePriceType;
                if (DT.Rows.Count > 0)
                {
                    NewOA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(DT.Rows[0]["OA_SalePriceTypesID"].ToString());
                    NewSalePriceType = MyDORVOTRO_Tools.GetStringValue(DT.Rows[0]["Description"].ToString());
                }
                else
                {
                    NewOA_SalePriceTypesID = 0;
                    NewSalePriceType = "";
                }
                ResetPrices(NewOA_SalePriceTypesID, SalePriceChangingReasonENUM.ResetSalePriceReason_SalePriceType);
                // A cancelled reset leaves the price type as it was.
                if (_OA_SalePriceTypesID == NewOA_SalePriceTypesID)
                    _SalePriceType = NewSalePriceType;
            }
        }
        public string SalePriceType
        {
            get { return _SalePriceType; }
            set
            {
                DataTable DT = new DataTable();
                // A null description is treated as an empty one. When no match is found, the price
                // type becomes 0 and prices are still reset.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_SalePriceTypesID],[Description] FROM [OA_SalePriceTypes] WHERE [Description]=N'" + (value ?? "").Replace("'", "''") + "'", DT, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                int NewOA_SalePriceTypesID;
                string NewSalePriceType;
                if (DT.Rows.Count > 0)
                {
                    NewOA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(DT.Rows[0]["OA_SalePriceTypesID"].ToString());
                    NewSalePriceType = MyDORVOTRO_Tools.GetStringValue(DT.Rows[0]["Description"].ToString());
                }
                else
                {
                    NewOA_SalePriceTypesID = 0;
                    NewSalePriceType = "";
                }
                ResetPrices(NewOA_SalePriceTypesID, SalePriceChangingReasonENUM.ResetSalePriceReason_SalePriceType);
                // A cancelled reset leaves the price type as it was.
                if (_OA_SalePriceTypesID == NewOA_SalePriceTypesID)
                    _SalePriceType = NewSalePriceType;
            }
        }

        public string DocumentComment;
        public int DocumentNumber;
        public DataSet ListDataSet;
        public bool ReflectInformationInEntries;

        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;

        ///<summary>
        /// Возвращает DataTable
        ///</summary>
        ///<param name="pActiveDataBase">Активная база данных</param>
        ///<param name="SELECT_TOP_RecordsCount">Количество записей для выбора 0-все; n, для выбора первых n строк; -n, для выбора последних n строк</param>
        ///<param name="Filter_String">Строка условий с префиксом WHERE</param>
        ///<param name="SORT_String">Строка порядка сортировки с префиксом ORDER BY</param>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable MyDataTable = new DataTable();

            ListFillData(pActiveDataBase, ref MyDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String, false);
            return MyDataTable;
        }

        ///<summary>
        /// Заполнение датасета
        ///</summary>
        ///<param name="pActiveDataBase">Активная база данных</param>
        ///<param name="ListDataTable">DataTable - ссылка</param>
        ///<param name="SELECT_TOP_RecordsCount">Количество записей для выбора 0-все; n, для выбора первых n строк; -n, для выбора последних n строк</param>
        ///<param name="Filter_String">Строка условий с префиксом WHERE</param>
        ///<param name="SORT_String">Строка порядка сортировки с префиксом ORDER BY</param>
        ///<param name="GetRelatedTableInfo">Нужна информация содержащаяся во вложенной таблице или нет.</param>
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "", bool GetRelatedTableInfo = false)
        {

            // Prepares the read description used by ListRefresh. With GetRelatedTableInfo a second
            // slot reads the item view, marked read-only. This must run before ListRefresh, which
            // reuses these arrays.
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
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
            if (GetRelatedTableInfo)
            {
                MySaveDataToDatabaseForList[1].TableName = "ViewOA_OrdersOfTransfersItems";
                MySaveDataToDatabaseForList[1].ID_FieldName = "OA_ManagerialEntriesID";
                MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;
            }
            // Filter_String is passed on here. ListRefresh overwrites the WHERE string set above
            // with its permission-adjusted version.
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String, GetRelatedTableInfo);
        }

        /// <summary>
        /// Re-reads the list with the structures built by ListFillData. Returns false when the read
        /// fails. In that case ListDataTable gets an empty table with the list's columns where
        /// possible.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String, bool GetRelatedTableInfo = false)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                // "1=2" returns no rows but still returns the columns, so callers get an empty
                // list of the right shape when the view is not readable.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
            }
            if (GetRelatedTableInfo)
            {
                // On SQL Server Compact the view is built from its text stored in OA_Views and
                // used as a subquery. On SQL Server the view is queried by name.
                if (ActiveDatabase.isDBCompactEdition)
                {
                    string _SQLSelectForList = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] ='" + ViewName + "'",
                                                                    ActiveDatabase.DBCeConnection,
                                                                    ActiveDatabase.CommandTimeout,
                                                                    ActiveDatabase.oCeTrans);
                    // Item lines are restricted to the transactions matching the same filter as
                    // the header list and ordered by transaction key. This lets the two tables be
                    // read side by side.
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName +
                                                                  " FROM (" + _SQLSelectForList + ") AS " + ViewName + " " +
                                                                  MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                }
                else
                {
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName +
                                                                " FROM " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) +
                                                                ")";
                }
                MySaveDataToDatabaseForList[1].ORDERBY_String = MyDORVOTRO_Tools.GlueORDERBY(IDFieldName);
            }
            // Without the managerial accounting licence an error is logged and the read still
            // runs, but it returns no rows.
            if (ActiveDatabase.LicenseManagerialAccounting == 0)
            {
                ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                // On failure the read is retried with no rows and no ordering, so the caller still
                // receives the columns. The try below guards the case where even that produced no
                // table.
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
            ListDataTable = WorkingDataTableForList[0];
            if (GetRelatedTableInfo)
            {
                fillAdditionalFields(ref ListDataTable);
            }
            return true;
        }

        /// <summary>
        /// Puts copies of both result tables into ListDataSet under fixed names. Later reads
        /// through WorkingDataTableForList do not change the DataSet.
        /// </summary>
        private void fillAdditionalFields(ref DataTable ListDataTable)
        {
            ListDataSet = new DataSet();

            WorkingDataTableForList[0].TableName = "OrdersOfTransfersOperations";
            WorkingDataTableForList[1].TableName = "OrdersOfTransfersOperationsItems";
            ListDataSet.Tables.Add(WorkingDataTableForList[0].Copy());
            ListDataSet.Tables.Add(WorkingDataTableForList[1].Copy());
        }

        ///<summary>
        /// Обновление одной строки в DataTable
        ///</summary>
        ///<param name="pActiveDatabase">Активная база данных</param>
        ///<param name="ListDataTable">DataTable - ссылка</param>
        ///<param name="ViewName">Имя представления</param>
        ///<param name="ID_FieldName">Имя ключевого поля</param>
        ///<param name="ID_Values">Значение ключевого поля обновляемой строки</param>
        public void ListSynchronizeOneRecord(DataBase pActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            // Refreshes one list row from ViewName by key, so the whole list does not have to be
            // re-read after a save.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans, pActiveDatabase.CommandTimeout);
        }

        ///<summary>
        /// Получение объекта по ключу
        ///</summary>
        ///<param name="pID">Ключ записи</param>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        ///<summary>
        /// Получение объекта по ключу
        ///</summary>
        ///<param name="pID">Ключ записи</param>
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;

        /// <summary>
        /// Resolves the transfer type key from GUID and stores it in OA_TransactionTypesID. Returns
        /// false and logs an error when the type is not defined, so numbering and saving stop.
        /// </summary>
        private bool GetTransactionTypeForTransferOperation()
        {
            OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_TransactionTypesID", "OA_TransactionTypes", "[GUID]=N'" + GUID + "'",
                                                     ActiveDatabase.DBCeConnection,
                                                     ActiveDatabase.DBConnection,
                                                     ActiveDatabase.CommandTimeout,
                                                     ActiveDatabase.oCeTrans,
                                                     ActiveDatabase.oTrans).ToString());
            if (OA_TransactionTypesID == 0)
            {
                ActiveDatabase.ErrorAdd(0, "Can not get data!", "Unable to define transaction type for Orders of transfers operations ([GUID]='" + GUID + "') !", MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            return true;
        }

        private DataTable[] WorkingDataTable;
        private bool IsExternalDBTransaction;
        /// <summary>
        /// Reads the header, item view, saved entries and view row for _ID, and refreshes all
        /// fields. GetTransactionLinks=false loads the links for key 0, so a duplicate does not
        /// carry over the source document's links. Returns false when there is no header row.
        /// </summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetTransactionLinks = true)
        {
            if (!TransactionLinks.GetByID(GetTransactionLinks ? _ID : 0, ActiveDatabase)) return false;
            UpdateAction = pUpdateAction;

            // Resets the fields before reading. The values below are then only those of the loaded
            // record, and the date defaults to the server time when the stored one is null.
            ClearPublicVariables();
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            }
            // The read descriptions are built once and reused on later loads. Only their WHERE
            // parts change with _ID.
            if (MySaveDataToDatabase == null)
            {
                MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[4];
                WorkingDataTable = new DataTable[4];
            }

            // Slot 0 is the header row that gets saved, slot 1 the display view of the item lines
            // (read-only), slot 2 the stored entries that Update writes from slot 1, and slot 3
            // the list view row that supplies the cost centre names.
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            MySaveDataToDatabase[1].TableName = "ViewOA_OrdersOfTransfersItems";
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

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            DataTable_ = WorkingDataTable[0];
            ItemsView = WorkingDataTable[1];
            ItemsDataTable = WorkingDataTable[2];
            // The edit handlers must be attached to each newly read item table. Without them,
            // editing a line would not fill item data or recalculate amounts.
            ItemsView.ColumnChanging += OnColumnChanging;
            ItemsView.RowDeleted += OnRowDelete;
            if (DataTable_.Rows.Count == 0)
            {
                return false;
            }
            // Специфические структуры данных
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
            //Дата документа и дата изначального документа это одно и то же.
            if (!Convert.IsDBNull(DataTable_.Rows[0]["DocumentDate"]))
            {
                _DocumentDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataTable_.Rows[0]["DocumentDate"]);
                InitDocumentDate = _DocumentDate;
            }
            _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CostCentreID"].ToString().Trim());
            _ToOA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ToOA_CostCentreID"].ToString().Trim());
            OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_TransactionTypesID"].ToString().Trim());
            _OA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_SalePriceTypesID"].ToString());

            DocumentComment = DataTable_.Rows[0]["DocumentComment"].ToString().Trim();
            DocumentNumber = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["NumericDocumentNumber"].ToString().Trim());
            _Amount = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Amount"].ToString());

            // The loaded number is remembered so the DocumentDate setter can give it back when the
            // year is changed back.
            InitDocumentNumber = DocumentNumber;

            // Fallback for when the list view did not return this document, so that the cost
            // centre names can still be read.
            ForceGetProperties(GUID, OA_TransactionTypesID, WorkingDataTable[3], _ID);
            if (WorkingDataTable[3].Rows.Count > 0)
            {
                _CostCentreFrom = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Cost centre from"].ToString().Trim());
                _CostCentreTo = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[3].Rows[0]["Cost centre to"].ToString().Trim());
            }

            return true;
        }

        /// <summary>
        /// Reads the view row through the stored view declaration when the normal read found
        /// nothing. The transfer type GUID in the declaration is replaced with the document's own
        /// type GUID. When that type has no GUID, rows whose type is null are also admitted.
        /// Nothing is done when the row was already found or the key is 0.
        /// </summary>
        private void ForceGetProperties(string OperationGUID, int OA_TransactionTypeID, DataTable ViewItemsDatatable, int TransactionsID)
        {
            if (ViewItemsDatatable.Rows.Count != 0 || TransactionsID == 0)
            {
                return;
            }
            string _SQLSelectForView = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'",
                                                             ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout,
                                                             ActiveDatabase.oCeTrans);
            string OperationTypeGUID = MyDORVOTRO_Tools.GetValue("[GUID]", "[OA_TransactionTypes]", " [OA_TransactionTypesID] =" + OA_TransactionTypeID, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
            if (OperationTypeGUID.Trim() == "")
            {
                _SQLSelectForView += " OR [OA_Transactions].[OA_TransactionTypesID] IS NULL";
            }
            else
            {
                _SQLSelectForView = _SQLSelectForView.Replace(OperationGUID, OperationTypeGUID);
            }
            MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT * FROM (" + _SQLSelectForView + ") AS " + ViewName + " WHERE " + ViewName + ".OA_TransactionsID=" + TransactionsID
                                                   , ViewItemsDatatable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
        }

        ///<summary>
        /// Подготовка нового объекта OrdersOfTransfers
        ///</summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(true);
        }

        ///<summary>
        /// Подготовка объекта OrdersOfTransfers с копированием свойств
        ///</summary>
        public bool Duplicate(DataBase pActiveDataBase, int pID)
        {
            ActiveDatabase = pActiveDataBase;
            _ID = pID;
            if (!GetProperties(ActionTypeENUM.ActionType_Update, false))
            {
                return false;
            }
            _DocumentDate = MyTools.GetServerDateTime(ActiveDatabase);
            DocumentNumber = GetNewNumericDocumentNumber(_DocumentDate);
            _ID = 0;
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            return true;
        }

        /// <summary>
        /// Resets the header fields to the values of a new document. _ID is cleared only when
        /// UpdateAction is already AddNew, so callers set UpdateAction first. The date comes from
        /// the server, not the local clock.
        /// </summary>
        private void ClearPublicVariables()
        {
            MyOwner.Get(ActiveDatabase);
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                _ID = 0;
            }
            _DocumentDate = MyTools.GetServerDateTime(ActiveDatabase);
            InitDocumentDate = _DocumentDate;
            _OA_CostCentreID = 0;
            _CostCentreFrom = "";
            _ToOA_CostCentreID = 0;
            _CostCentreTo = "";
            OA_TransactionTypesID = 0;
            DocumentComment = "";
            DocumentNumber = 0;
            _Amount = 0;
        }

        /// <summary>
        /// Reads empty tables (key = 0) to get the columns for a new header and new lines. Slot 3
        /// reads parameter row 1, which supplies the default source cost centre.
        /// </summary>
        private bool PrepareNewProperties(bool GetByID)
        {
            UpdateAction = ActionTypeENUM.ActionType_Addnew;

            ClearPublicVariables();
            // The number is taken for the server date just read, before the tables are loaded.
            DocumentNumber = GetNewNumericDocumentNumber(_DocumentDate);

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[4];
            WorkingDataTable = new DataTable[4];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[0].SQL_SELECT_String = SQLSelectForUpdate;
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            MySaveDataToDatabase[1].TableName = "ViewOA_OrdersOfTransfersItems";
            MySaveDataToDatabase[1].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[1].WHERE_String = "WHERE OA_ManagerialEntriesID = 0";
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;

            MySaveDataToDatabase[2].TableName = "OA_ManagerialEntries";
            MySaveDataToDatabase[2].ID_FieldName = "OA_ManagerialEntriesID";
            MySaveDataToDatabase[2].WHERE_String = "WHERE OA_ManagerialEntriesID = 0";
            MySaveDataToDatabase[2].ViewForPermission = "OA_ManagerialEntries";

            MySaveDataToDatabase[3].TableName = "ViewOA_ParametersBrief";
            MySaveDataToDatabase[3].ID_FieldName = "OA_ParametersID";
            MySaveDataToDatabase[3].WHERE_String = "WHERE OA_ParametersID = 1";
            MySaveDataToDatabase[3].TableIsNotForUpdate = true;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting", 0);
                return false;
            }

            DataTable_ = WorkingDataTable[0];
            ItemsView = WorkingDataTable[1];
            ItemsDataTable = WorkingDataTable[2];
            ItemsView.ColumnChanging += OnColumnChanging;
            ItemsView.RowDeleted += OnRowDelete;
            if (WorkingDataTable[3].Rows.Count > 0)
            {
                _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[3].Rows[0]["OA_CostCentreID"].ToString());
                _CostCentreFrom = WorkingDataTable[3].Rows[0]["Cost centre name"].ToString();
            }
            return true;
        }

        /// <summary>
        /// Возвращает новый порядковый номер для таб. номера
        /// </summary>
        /// <param name="DocumentDate">Дата документа для которого ищем номер</param>
        /// <returns></returns>
        public int GetNewNumericDocumentNumber(DateTime DocumentDate)
        {
            int DocumentDateYear = DocumentDate.Year;
            if (!GetTransactionTypeForTransferOperation()) { return 0; }
            string SQL_String = "SELECT MAX(NumericDocumentNumber) FROM [OA_Transactions] WHERE [OA_TransactionTypesID]=" + OA_TransactionTypesID + " AND [DocumentDate]>='" + DocumentDateYear.ToString() + "-1-1' AND [DocumentDate]<'" + (DocumentDateYear + 1).ToString() + "-1-1'";
            return MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(SQL_String, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString()) + 1;
        }

        /// <summary>
        /// Проверка нового числового идентификатора документа на уникальность в разрезе: год - вид операции
        /// </summary>
        /// <param name="ExcludeOA_TransactionsID">Записи с каким ключом не надо проверять</param>
        /// <param name="DocumentDate">Дата на которую проверяется документ</param>
        /// <param name="NumericDocumentNumber">Новый checking нумератор</param>
        public bool AlreadyExistsNumericDocumentNumber(int ExcludeOA_TransactionsID, DateTime DocumentDate, int NumericDocumentNumber)
        {
            int DocumentDateYear = DocumentDate.Year;
            if (!GetTransactionTypeForTransferOperation()) { return false; }
            string SQL_String = "SELECT COUNT(*) AS CNT FROM [OA_Transactions] WHERE [NumericDocumentNumber]=" + NumericDocumentNumber + " AND [OA_TransactionTypesID]=" + OA_TransactionTypesID + " AND [DocumentDate]>='" + DocumentDateYear.ToString() + "-1-1' AND [DocumentDate]<'" + (DocumentDateYear + 1).ToString() + "-1-1'" + (ExcludeOA_TransactionsID == 0 ? "" : "  AND [OA_TransactionsID]<>" + ExcludeOA_TransactionsID);
            int CNT = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(SQL_String, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans).ToString());
            if (CNT > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the fields into the header row before saving. Keys equal to 0 are stored as NULL.
        /// The user and department are set only on insert, and CreateDate is set only on insert and
        /// equals LastUpdateDate.
        /// </summary>
        private bool SetProperties()
        {
            if (DataTable_.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51146, "", RecordVisualizer(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
                return false;
            }
            
            if (!GetTransactionTypeForTransferOperation()) { return false; }

            DataTable_.Rows[0]["IsStartBalance"] = 0;
            DataTable_.Rows[0]["DocumentDate"] = _DocumentDate;
            DataTable_.Rows[0]["DocumentComment"] = DocumentComment;
            DataTable_.Rows[0]["NumericDocumentNumber"] = DocumentNumber;
            // This reads the properties, which only return the stored fields, so no lookup or
            // price reset happens here.
            if (OA_CostCentreID == 0)
            {
                DataTable_.Rows[0]["OA_CostCentreID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_CostCentreID"] = OA_CostCentreID;
            }
            if (ToOA_CostCentreID == 0)
            {
                DataTable_.Rows[0]["ToOA_CostCentreID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["ToOA_CostCentreID"] = ToOA_CostCentreID;
            }
            DataTable_.Rows[0]["OA_TransactionTypesID"] = OA_TransactionTypesID;
            DataTable_.Rows[0]["Amount"] = _Amount;
            if (_OA_SalePriceTypesID == 0)
            {
                DataTable_.Rows[0]["OA_SalePriceTypesID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_SalePriceTypesID"] = _OA_SalePriceTypesID;
            }

            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                DataTable_.Rows[0]["OA_UsersID"] = ActiveDatabase.OA_UsersID;
                DataTable_.Rows[0]["OA_DepartmentsID"] = ActiveDatabase.OA_DepartmentsID;
            }
            if (ActiveDatabase.SetTransactionCreateAndLastUpdateDateTime)
            {
                // SQL Server Compact uses the local clock. SQL Server uses the server time and
                // falls back to the local clock if that query fails.
                if (ActiveDatabase.isDBCompactEdition)
                {
                    DataTable_.Rows[0]["LastUpdateDate"] = DateTime.Now;
                }
                else
                {
                    try
                    {
                        DataTable_.Rows[0]["LastUpdateDate"] =
                            MyDORVOTRO_Tools.GetDateTimeValue(
                                DateTime.Parse(MyDORVOTRO_Tools.GetValue("SELECT GETDATE() AS DateTime ",
                                                             ActiveDatabase.DBConnection,
                                                             ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans)));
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

            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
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
            return true;
        }

        /// <summary>
        /// Saves the document. The order matters: the total is recalculated first so the header
        /// Amount matches the lines, and the header is filled before the permission check because
        /// that check receives DataTable_. Validation happens before the transaction is opened. The
        /// item lines are copied into the stored entries inside the transaction, and a failed save
        /// is rolled back.
        /// </summary>
        public bool Update()
        {
            CalculateTotals();

            if (!SetProperties())
            {
                return false;
            }

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }

            if (!CheckProperties(UpdateAction))
            {
                return false;
            }

            // An outer transaction that is already open is used as it is. IsExternalDBTransaction
            // records this so commit and rollback leave that transaction to its owner.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            Fill_ItemsDataTable("OA_ManagerialEntriesID");
            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);
            bool flg = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!flg)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Accounting", 0);
                return false;
            }

            // After an insert the header row holds the new key, which the links are saved under.
            TransactionLinks.ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            if (!TransactionLinks.Update())
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            return true;
        }

        /// <summary>
        /// Deletes a document by key. The licence is checked before anything is loaded.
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
            if (!GetProperties(ActionTypeENUM.ActionType_Delete)) return false;
            return RealDelete();
        }

        /// <summary>
        /// Deletes the header and entries, then removes links in both directions, inside one
        /// transaction.
        /// </summary>
        private bool RealDelete()
        {
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_)) { return false; }

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);
            bool flg = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)ActionTypeENUM.ActionType_Delete, ref _ID, -1, "Code", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!flg)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate", 0);
                return false;
            }

            // The links are removed only after the document delete succeeded. Links pointing to
            // this document from other documents are removed as well.
            MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_TransactionLinks] WHERE [OA_TransactionsIDLink]=" + _ID + " OR [OA_TransactionsID]=" + _ID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, false, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }

        public DataTable GetDataTableItems()
        {
            return ItemsView;
        }

        private string RecordVisualizer()
        {
            return IDFieldName + "=" + _ID + " [" + DocumentNumber + "]\n";
        }

        /// <summary>
        /// Licence, evaluation limit and required fields. Delete only needs the licence.
        /// </summary>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            if (ActiveDatabase.LicenseManagerialAccounting == 0)
            {
                ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                return false;
            }
            // Evaluation copies allow 200 non-opening transactions. An insert is refused at 200
            // because it would make 201, while an edit is still allowed at 200.
            if (ActiveDatabase.EvaluationCopy && UpdateAction != ActionTypeENUM.ActionType_Delete)
            {
                string NumberOfTransaction = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_Transactions WHERE IsStartBalance=0", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (((UpdateAction == ActionTypeENUM.ActionType_Addnew) && (MyDORVOTRO_Tools.GetIntValue(NumberOfTransaction) >= 200)) ||
                    ((UpdateAction == ActionTypeENUM.ActionType_Update) && (MyDORVOTRO_Tools.GetIntValue(NumberOfTransaction) > 200)))
                {
                    ActiveDatabase.ErrorAdd(51205, "",
                                            "<T>You have reached the maximum number of transactions allowed.</T> (200)",
                                            "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }
            if (UpdateAction != ActionTypeENUM.ActionType_Delete)
            {
                // The source cost centre is required. The destination cost centre may stay empty.
                if (_OA_CostCentreID < 1)
                {
                    ActiveDatabase.ErrorAdd(51174, "", "[" + _OA_CostCentreID + "] " + TransactionsID_AndMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting", 0);
                    return false; 
                }
            }
            return true;
        }

        /// <summary>
        /// Заполняет DataTable с товарами в соответствии с изменениями в общем DataTable для позиций
        /// </summary>
        /// <param name="RelTableIdFieldName">Имя поля с ID связанной таблицы в DataTable для обновления</param>
        public void Fill_ItemsDataTable(string RelTableIdFieldName)
        {
            // Сначала удаляем строки в ItemsDataTable для которых в ItemsView не находится соответвующего ключа
            int i;
            for (i = 0; i < ItemsDataTable.Rows.Count; i++)
            {
                if (MyDORVOTRO_Tools.GetIntValue(ItemsDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
                {
                    ItemsDataTable.Rows[i].Delete();
                    continue;
                }
                if (MyDORVOTRO_Tools.FindInDataTable(ItemsView, RelTableIdFieldName, ItemsDataTable.Rows[i][RelTableIdFieldName].ToString()) == -1)
                {
                    ItemsDataTable.Rows[i].Delete();
                }
            }

            // Теперь в ItemsDataTable осталась информация только по позициям, которые встречаются в ItemsView
            // Теперь оставшиеся и вновь добавленные восстанавливаем в ItemsDataTable
            DataRow MyDataRow;
            bool AddNew_Flag;
            int j;
            int Index = -1;
            for (j = 0; j < ItemsView.Rows.Count; j++)
            {
                AddNew_Flag = false;
                if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[j][RelTableIdFieldName].ToString()) > 0)
                {
                    Index = MyDORVOTRO_Tools.FindInDataTable(ItemsDataTable, RelTableIdFieldName, ItemsView.Rows[j][RelTableIdFieldName].ToString());
                }
                else
                {
                    Index = -1;
                }
                //Если позиция в результирующей таблице не найдена, то добавляем её
                if (Index == -1)
                {
                    AddNew_Flag = true;
                }
                if (AddNew_Flag)
                {
                    MyDataRow = ItemsDataTable.NewRow();
                }
                else
                {
                    MyDataRow = ItemsDataTable.Rows[Index];
                }
                MyDataRow["OA_TransactionsID"] = ItemsView.Rows[j]["OA_TransactionsID"];
                MyDataRow["OA_ItemsID"] = ItemsView.Rows[j]["OA_ItemsID"];
                MyDataRow["OA_StockUnitsID"] = ItemsView.Rows[j]["OA_StockUnitsID"];
                MyDataRow["Amount"] = ItemsView.Rows[j]["Amount"];
                MyDataRow["Price"] = ItemsView.Rows[j]["Price"];
                MyDataRow["Quantity"] = ItemsView.Rows[j]["Quantity"];
                // The quantity in the register unit is stored only for items that have a double
                // registration unit. Otherwise it is null.
                if (MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[j]["Has a double registration unit"].ToString()))
                {
                    MyDataRow["QuantityInRegisterUnit"] = MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[j]["Quantity in register unit"].ToString());
                }
                else
                {
                    MyDataRow["QuantityInRegisterUnit"] = DBNull.Value;
                }

                if (AddNew_Flag)
                {
                    ItemsDataTable.Rows.Add(MyDataRow);
                }
            }
        }

        /// <summary>
        /// Поиск товаров по части кода для вывода в TextBox
        /// </summary>
        /// <param name="RSItemCode">Часть кода</param>
        public DataTable GetDataTableByRSItemCode(string RSItemCode, DataBase pActiveDataBase)
        {
            if (ItemDT == null)
            {
                ItemDT = new DataTable();
            }
            MyTools.GetDataTableByRSItemCode(RSItemCode, ItemDT, pActiveDataBase, _ID);
            return ItemDT;
        }
        /// <summary>
        /// Установка значения для обращения по ключу на позицию 
        /// (вызывается из OnColumnChanging!)
        /// </summary>
        /// <param name="NewValue">Новое значение</param>
        /// <param name="CurrentRow">Текущая строка</param>
        private bool SetOA_ItemsID(string NewValue, DataRow CurrentRow)
        {
            ResetingFlag = true;
            if ((NewValue == "0") || (NewValue == ""))
            {
                CurrentRow["OA_ItemsID"] = 0;
                CurrentRow["Code"] = "";
                CurrentRow["Item"] = "";
                CurrentRow["OA_StockUnitsID"] = 0;
                CurrentRow["Unit"] = "";
                CurrentRow["OA_AccountsID"] = 0;
                CurrentRow["Item type"] = 0;
                CurrentRow["Register parent account"] = "";
                CurrentRow["Item VAT type"] = 0;
                CurrentRow["Has a double registration unit"] = DBNull.Value;
                CurrentRow["Register unit"] = "";
                CurrentRow["OA_StockUnitsIDRegisterUnit"] = DBNull.Value;
                CurrentRow["Quantity in register unit"] = DBNull.Value;
                return true;
            }
            Item MyItem = new Item();
            if (MyItem.GetByID(int.Parse(NewValue), ActiveDatabase))
            {
                if (MyItem.ItemType == ItemTypeENUM.Service)
                {
                    CurrentRow["OA_ItemsID"] = 0;
                    CurrentRow["Code"] = "";
                    CurrentRow["Item"] = "";
                    CurrentRow["Price"] = 0;
                    ActiveDatabase.ErrorAdd(51209, "", "[" + MyItem.Code + "] " + MyItem.Name + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetItem", "DORVOTRO_Accounting", 0);
                    return false;
                }
                CurrentRow["OA_ItemsID"] = MyItem.ID;
                CurrentRow["Code"] = MyItem.Code;
                CurrentRow["Item"] = MyItem.Name;
                // The starting price is the item's sale price converted to the register currency.
                // The price type price below replaces it when one exists.
                CurrentRow["Price"] = MyItem.SalePrice * PriceCorrector(MyItem.OA_CurrenciesID != 0 ? MyItem.OA_CurrenciesID : ActiveDatabase.RegisterCurrenciesID, ActiveDatabase.RegisterCurrenciesID);
                CurrentRow["OA_StockUnitsID"] = MyItem.OA_StockUnitsID;
                CurrentRow["Unit"] = MyItem.Unit;
                CurrentRow["OA_AccountsID"] = MyItem.OA_AccountsID;
                CurrentRow["Item type"] = MyItem.ItemType;
                CurrentRow["Register parent account"] = MyItem.RegisterParentAccount;
                // For a double-unit item the line is entered in the sale unit. The register unit
                // is kept in its own columns.
                if (MyItem.HasDoubleRegisterUnit)
                {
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

                double SalePrice = 0;
                int OA_CurrenciesID = 0;
                // A price type price without a currency is taken to be in the item's currency, or
                // in the register currency when the item has none.
                if (MyItem.GetSalePriceBySalePriceTypes(ref SalePrice, ref OA_CurrenciesID, _OA_SalePriceTypesID))
                {
                    CurrentRow["Price"] = SalePrice * PriceCorrector(OA_CurrenciesID == 0 ? (MyItem.OA_CurrenciesID != 0 ? MyItem.OA_CurrenciesID : ActiveDatabase.RegisterCurrenciesID) : OA_CurrenciesID, ActiveDatabase.RegisterCurrenciesID);
                }
            }
            else
            {
                CurrentRow["OA_ItemsID"] = 0;
                CurrentRow["Code"] = "";
                CurrentRow["Item"] = "";
                return false;
            }
            // For item type 1 with an account, the quantity is prefilled with the stock balance of
            // the item's sub-account for the source cost centre and the document date, excluding
            // this document. This replaces any quantity that was entered.
            if ((CurrentRow["Item type"].ToString() == "1") && (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_AccountsID"].ToString()) > 0))
            {
                Parameters MyParameters = new Parameters();
                MyDPCCstruct.Date = _DocumentDate;
                MyDPCCstruct.CostCentreIDs = OA_CostCentreID.ToString();
                MyParameters.Get(ActiveDatabase);
                MyDPCCstruct.CurrenciesIDs = MyParameters.RegisterCurrenciesID.ToString();
                MyDPCCstruct.CostUnitIDs = MyParameters.RegisterCostUnitID.ToString();
                int Key = MyAccount.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_AccountsID"].ToString()), AccountCategoryENUM.Item, MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()), ActiveDatabase, true);
                if (!MyAccountBalances.ListFillData(ActiveDatabase, ref AccountDatatable, MyDPCCstruct, 0, _ID, 0, "[OA_AccountsID]=" + Key, "", false, false, false)) return false;
                if (AccountDatatable.Rows.Count > 0)
                {
                    CurrentRow["Quantity"] = AccountDatatable.Rows[0]["Stock balance"];
                }
            }
            return true;
        }
        
        /// <summary>
        /// Корректирует курс в зависимости от выбранной валюты.
        /// </summary>
        /// <param name="FromCurrencyID">Валюта, из которой нужно перевести цену</param>
        /// <param name="ToCurrencyID">Валюта, в которой нужно перевести цену</param>
        private double PriceCorrector(int FromCurrencyID, int ToCurrencyID)
        {
            double Corrector = 0;
            int RegisterCurrenciesID = 0;
            RegisterCurrenciesID = ActiveDatabase.RegisterCurrenciesID;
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
                Corrector = 1;
            }
            else if (FromCurrencyID == RegisterCurrenciesID)
            {
                double ToCurrencyRate = MyCurrency.GetRate(ToCurrencyID, DocumentDate, ActiveDatabase);
                if (ToCurrencyRate != 0)
                {
                    Corrector = 1 / ToCurrencyRate;
                }
                if (MyCurrency.NumberOfUnits != 0)
                {
                    Corrector = Corrector * MyCurrency.NumberOfUnits;
                }
            }
            else if (ToCurrencyID == RegisterCurrenciesID)
            {
                Corrector = MyCurrency.GetRate(FromCurrencyID, DocumentDate, ActiveDatabase);
                if (MyCurrency.NumberOfUnits != 0)
                {
                    Corrector = Corrector / MyCurrency.NumberOfUnits;
                }
            }
            else
            {
                double ToCurrencyRate = MyCurrency.GetRate(ToCurrencyID, DocumentDate, ActiveDatabase);
                if (ToCurrencyRate != 0)
                {
                    Corrector = MyCurrency.GetRate(FromCurrencyID, DocumentDate, ActiveDatabase) / ToCurrencyRate;
                }
                if (MyCurrency.NumberOfUnits != 0)
                {
                    Corrector = Corrector / MyCurrency.NumberOfUnits;
                }
            }
            return Corrector;
        }
        /// <summary>
        /// Установка кода и найденного для него ключа позиции
        /// (вызывается из OnColumnChanging!)
        /// </summary>
        /// <param name="NewValue">Код позиции</param>
        /// <param name="CurrentRow">Текущая строка</param>
        private bool SetItem(string NewValue, DataRow CurrentRow)
        {
            ResetingFlag = true;
            if (NewValue == "") { return true; }
            string Returned_VarString = "";
            double weight = 0;
            Item MyItem = new Item();
            Returned_VarString = MyItem.GetIDAndWeightByCode(NewValue, ref weight, ActiveDatabase);
            if (Returned_VarString != "")
            {
                
                if (SetOA_ItemsID(Returned_VarString, CurrentRow))
                {
                    // The flag is lowered so the Quantity assignment goes through OnColumnChanging
                    // and recalculates Amount. It is then raised again.
                    ResetingFlag = false;
                    CurrentRow["Quantity"] = weight;
                    ResetingFlag = true;
                    return false;
                }
            }

        
            Returned_VarString = MyDORVOTRO_Tools.GetValue("OA_ItemsID", "OA_Items", "Code =N'" + NewValue.Replace("'", "''") + "'",
                                                         ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                                         ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);     
            
            // An unknown code logs an error, and the cell keeps its previous value.
            if (Returned_VarString == "")
            {
                ActiveDatabase.ErrorAdd(51111, "", "[" + NewValue + "] " + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetItem", "DORVOTRO_Accounting", 0);
                return false;
            }
            return SetOA_ItemsID(Returned_VarString, CurrentRow);
        }
        /// <summary>
        /// Установка кода и найденного для него ключа позиции
        /// (вызывается из OnColumnChanging!)
        /// </summary>
        /// <param name="NewValue">Код позиции</param>
        /// <param name="CurrentRow">Текущая строка</param>
        private bool SetCode(string NewValue, DataRow CurrentRow)
        {
            ResetingFlag = true;
            if (NewValue == "") { return true; }
            string Returned_VarString = "";
            
            Returned_VarString = MyDORVOTRO_Tools.GetValue("OA_ItemsID", "OA_Items", "Code =N'" + NewValue.Replace("'", "''") + "'",
                                             ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                             ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (Returned_VarString == "")
            {
                ActiveDatabase.ErrorAdd(51159, "", "[" + NewValue + "] " + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetCode", "DORVOTRO_Accounting", 0);
                return false;
            }
            return SetOA_ItemsID(Returned_VarString, CurrentRow);
        }
        /// <summary>
        /// Установка названия единицы измерения позиции и получения ключа единицы измерения
        /// (вызывается из OnColumnChanging!)
        /// </summary>
        /// <param name="NewValue">Название единицы измерения позиции</param>
        /// <param name="CurrentRow">Текущая строка</param>
        /// <param name="PrevRate">Множитель предыдущей единицы измерения позиции</param>
        /// <param name="NewRate">Множитель новой целевой единицы измерения позиции</param>
        private bool SetUnit(string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            PrevRate = 1;
            NewRate = 1;
            ResetingFlag = true;
            int _OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString());
            if (_OA_ItemsID == 0)
            {
                ActiveDatabase.ErrorAdd(51162, "", "[" + NewValue + "] " + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                return false;
            }
            if (NewValue == "")
            {
                ActiveDatabase.ErrorAdd(51144, "", TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                return false;
            }
            string Returned_VarString = "";
            
            Returned_VarString = MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits", "Unit =N'" + NewValue.Replace("'", "''") + "'",
                                                         ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                                         ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

            if (Returned_VarString == "")
            {
                ActiveDatabase.ErrorAdd(51159, "", "[" + NewValue + "] " + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                return false;
            }
            int oldOA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_StockUnitsID"].ToString());
            CurrentRow["OA_StockUnitsID"] = Returned_VarString;
            if (!RealSetStockUnit(_OA_ItemsID, Returned_VarString, CurrentRow, ref PrevRate, ref NewRate))
            {
                CurrentRow["OA_StockUnitsID"] = oldOA_StockUnitsID;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Установка ключа единицы измерения позиции и поиск для него названия
        /// (вызывается из OnColumnChanging!)
        /// </summary>
        /// <param name="NewValue">Ключ единицы измерения позиции</param>
        /// <param name="CurrentRow">Текущая строка</param>
        /// <param name="PrevRate">Множитель предыдущей единицы измерения позиции</param>
        /// <param name="NewRate">Множитель новой целевой единицы измерения позиции</param>
        private bool SetOA_StockUnitsID(string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            PrevRate = 1;
            NewRate = 1;
            ResetingFlag = true;
            int _OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString());
            if (_OA_ItemsID == 0)
            {
                ActiveDatabase.ErrorAdd(51162, "", "[" + NewValue + "] <T>Item should be specified before specifying unit !</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                return false;
            }
            if (NewValue == "")
            {
                ActiveDatabase.ErrorAdd(51144, "", TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                return false;
            }
            string Returned_VarString = "";
            
            Returned_VarString = MyDORVOTRO_Tools.GetValue("Unit", "OA_StockUnits", "OA_StockUnitsID =" + MyDORVOTRO_Tools.GetIntValue(NewValue),
                                                         ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                                         ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

            CurrentRow["Unit"] = Returned_VarString;
            return RealSetStockUnit(_OA_ItemsID, NewValue, CurrentRow, ref PrevRate, ref NewRate);
        }

        /// <summary>
        /// Checks that the unit belongs to the item and recalculates Price in that unit. PrevRate
        /// and NewRate receive the Measure of the old and new unit, and stay 1 for the base unit.
        /// </summary>
        private bool RealSetStockUnit(int OA_ItemsID, string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            Item MyItem = new Item();
            if (!MyItem.GetByID(OA_ItemsID, ActiveDatabase)) { return false; }
            // Double-unit items always use their sale unit. The row is forced back to it and false
            // is returned.
            if (MyItem.HasDoubleRegisterUnit)
            {
                CurrentRow["Unit"] = MyItem.SaleUnit;
                CurrentRow["OA_StockUnitsID"] = MyItem.OA_StockUnitsID_SaleUnit;
                return false;
            }
            if (MyDORVOTRO_Tools.GetIntValue(NewValue) != MyItem.OA_StockUnitsID)
            {
                // Any unit other than the base unit must be listed in the item's units.
                if (MyItem.ItemUnitsView.Rows.Count == 0)
                {
                    ActiveDatabase.ErrorAdd(51161, "", "[" + NewValue + "] <T>Unit does not belong to item units !</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                    return false;
                }
                DataRow[] Rows;
                Rows = MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + NewValue + "'");
                if (Rows.Length == 0)
                {
                    ActiveDatabase.ErrorAdd(51161, "", "[" + NewValue + "] <T>Unit does not belong to item units !</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetUnit", "DORVOTRO_Accounting", 0);
                    return false;
                }
            }
            if (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_StockUnitsID"].ToString()) != MyItem.OA_StockUnitsID)
            {
                DataRow[] Rows;
                Rows = MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + CurrentRow["OA_StockUnitsID"].ToString() + "'");
                if (Rows.Length != 0)
                {
                    PrevRate = MyDORVOTRO_Tools.GetDoubleValue(Rows[0]["Measure"].ToString());
                }
            }
            if (MyDORVOTRO_Tools.GetIntValue(NewValue) != MyItem.OA_StockUnitsID)
            {
                DataRow[] Rows;
                Rows = MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + NewValue + "'");
                if (Rows.Length != 0)
                {
                    NewRate = MyDORVOTRO_Tools.GetDoubleValue(Rows[0]["Measure"].ToString());
                }
            }
            double SalePrice = MyItem.SalePrice;
            int OA_CurrenciesID = ActiveDatabase.RegisterCurrenciesID;
            MyItem.GetSalePriceBySalePriceTypes(ref SalePrice, ref OA_CurrenciesID, _OA_SalePriceTypesID);
            // The sale price is per sale unit. It is divided by the sale unit's rate to get the
            // base unit price, then multiplied by the target unit's rate. For example, 12 per box
            // with a box rate of 12 gives 1 per piece, and a pack rate of 6 then gives 6 per pack.
            if (MyItem.OA_StockUnitsID_SaleUnit != MyItem.OA_StockUnitsID)
            {//позиция имеет разные учёрные единицы измерения
                if (MyDORVOTRO_Tools.GetIntValue(NewValue) == MyItem.OA_StockUnitsID)
                {
                    DataRow[] Rows;
                    Rows = MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + MyItem.OA_StockUnitsID_SaleUnit + "'");
                    if (Rows.Length != 0)
                    {
                        SalePrice = SalePrice / MyDORVOTRO_Tools.GetDoubleValue(Rows[0]["Stock register rate"].ToString());
                    }
                }
                else if (MyDORVOTRO_Tools.GetIntValue(NewValue) != MyItem.OA_StockUnitsID_SaleUnit)
                {
                    DataRow[] Rows;
                    Rows = MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + MyItem.OA_StockUnitsID_SaleUnit + "'");
                    if (Rows.Length != 0)
                    {
                        SalePrice = SalePrice / MyDORVOTRO_Tools.GetDoubleValue(Rows[0]["Stock register rate"].ToString());
                    }
                    Rows = MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + NewValue + "'");
                    if (Rows.Length != 0)
                    {
                        SalePrice = SalePrice * MyDORVOTRO_Tools.GetDoubleValue(Rows[0]["Stock register rate"].ToString());
                    }
                }
            }
            else
            {
                if (MyDORVOTRO_Tools.GetIntValue(NewValue) != MyItem.OA_StockUnitsID_SaleUnit)
                {
                    DataRow[] Rows;
                    Rows = MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + NewValue + "'");
                    if (Rows.Length != 0)
                    {
                        SalePrice = SalePrice * MyDORVOTRO_Tools.GetDoubleValue(Rows[0]["Stock register rate"].ToString());
                    }
                }
            }
            CurrentRow["Price"] = SalePrice * PriceCorrector(OA_CurrenciesID == 0 ? (MyItem.OA_CurrenciesID != 0 ? MyItem.OA_CurrenciesID : ActiveDatabase.RegisterCurrenciesID) : OA_CurrenciesID, ActiveDatabase.RegisterCurrenciesID);
            return true;
        }

        private string TransactionsID_AndEntryIndexMessage(DataRow CurrentRow)
        {
            // Row numbers in messages start at 1.
            int EntryIndex = CurrentRow.Table.Rows.IndexOf(CurrentRow) + 1; 
            return "\n" + MyDORVOTRO_Tools.GetStringValue(_ID == 0 ? "" : "OA_TransactionsID [" + _ID + "] ") + " " + (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ManagerialEntriesID"].ToString()) == 0 ? "" : "OA_ManagerialEntriesID [" + CurrentRow["OA_ManagerialEntriesID"] + "]") + " <T>Entry number</T> [" + EntryIndex + "]";
        }

        private string TransactionsID_AndMessage()
        {
            return "\n" + MyDORVOTRO_Tools.GetStringValue(_ID == 0 ? "" : "OA_TransactionsID [" + _ID + "] ");
        }

        public int ID
        {
            get { return _ID; }
        }

        private string TransactionsIDMessage(string PrefixString = "")
        {
            return (PrefixString == "" ? "" : PrefixString + "\n") + (_ID == 0 ? "" : "OA_TransactionsID [" + _ID + "] ");
        }

        private string TransactionsID_AndManagerialEntryIndexMessage(DataRow CurrentRow, string PrefixString = "")
        {
            int EntryIndex = CurrentRow.Table.Rows.IndexOf(CurrentRow) + 1;
            return "\n<T>Row number</T> [" + EntryIndex + "]" + (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ManagerialEntriesID"].ToString()) == 0 ? "" : " OA_ManagerialEntriesID [" + CurrentRow["OA_ManagerialEntriesID"] + "]") + (_ID == 0 ? "" : " OA_TransactionsID [" + _ID + "] ");
        }

        private bool ResetingFlag = false;
        /// <summary>
        /// Switches the price type and reprices every line. Once the
        /// BeforeOrdersOfTransferResetPrices handler has run, a cancel leaves both the type and the
        /// prices unchanged. Assigning the item key and unit again makes OnColumnChanging reload
        /// the item price for the new type and then convert it to the line's unit. For stock items
        /// this also prefills the quantity with the stock balance again.
        /// </summary>
        public void ResetPrices(int NewOA_SalePriceTypesID, SalePriceChangingReasonENUM pSalePriceChangingReason)
        {
            if (BeforeOrdersOfTransferResetPrices != null)
            {
                if (ItemsView.Rows.Count != 0)
                {
                    bool cancel = false;
                    BeforeOrdersOfTransferResetPricesEventArgs e = new BeforeOrdersOfTransferResetPricesEventArgs(cancel, pSalePriceChangingReason);
                    OnBeforeOrdersOfTransferResetPrices(e);
                    if (e.Cancel)
                    {
                        return;
                    }
                }
            }
            SalePriceChangingLastReason = pSalePriceChangingReason;
            _OA_SalePriceTypesID = NewOA_SalePriceTypesID;
            // Повторная установка позиции и единицы измерения пересчитывает цену через OnColumnChanging
            int _OA_StockUnitsID;
            foreach (DataRow curRow in ItemsView.Rows)
            {
                if (curRow.RowState == System.Data.DataRowState.Deleted)
                {
                    continue;
                }
                // The unit is read before the item is reassigned, because SetOA_ItemsID resets the
                // unit to the item's default.
                _OA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(curRow["OA_StockUnitsID"].ToString());
                curRow["OA_ItemsID"] = MyDORVOTRO_Tools.GetIntValue(curRow["OA_ItemsID"].ToString());
                curRow["OA_StockUnitsID"] = _OA_StockUnitsID;
            }
            CalculateTotals();
        }

    }
}
