/*
 * Builds a detailed statement for one account: the entries in a period, bracketed by an
 * opening-balance row and a closing row, with a running balance on every row. GetDataTable calls
 * ListFillData, which stores the database and sets up a one-element query descriptor in fields,
 * then calls ListRefresh. ListRefresh reads the opening balance through Balances, builds the
 * filter with ConstrucesEntriesWHERE and GetIDList, runs the query, and recomputes the balances in
 * memory. ListRefresh indexes the descriptor array that ListFillData creates, so ListFillData must
 * run first. The AccountType and AccountCategory fields are set as a side effect and choose the
 * sign rule and the stock view.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM. Callers read the AccountType and AccountCategory fields after a refresh to
    /// learn how the statement was signed.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class AccountStatementDetailed
    {
        #region Public members

        /// <summary>
        /// Default entries view. ListRefresh resets it on every call with a non-empty account and
        /// switches it to the stock view for item accounts. ConstrucesEntriesWHERE and the
        /// permission calls read whatever value it holds at that moment.
        /// </summary>
        public string ViewName = "ViewOA_AccountStatementDetailed";
        /// <summary>
        /// Base table checked together with the view by IsTableReadable before any entries are
        /// queried.
        /// </summary>
        public string TableName = "OA_Entries";
        /// <summary>
        /// Key column written into the query descriptor, and the column used by
        /// ListSynchronizeOneRecord.
        /// </summary>
        public string IDFieldName = "OA_EntriesID";
        /// <summary>
        /// Reset to Active at the start of each ListRefresh, then taken from the balance row's Type
        /// column. Active computes balances as debit minus credit; every other value computes
        /// credit minus debit.
        /// </summary>
        public AccountTypeENUM AccountType;
        /// <summary>
        /// Read from the balance row's Category column. Unlike AccountType it is not reset per
        /// call, so a missing row or a failed parse keeps the previous call's value. Item selects
        /// the stock view and stock tracking.
        /// </summary>
        public AccountCategoryENUM AccountCategory;

        #endregion Public members

        #region Private members

        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Replaced by ListFillData with the caller's database. MoveTransactionUp and
        /// MoveTransactionDown use whatever is stored here, so they depend on an earlier fill.
        /// </summary>
        private DataBase ActiveDatabase = new DataBase();
        private Balances MyBalances = new Balances();
        private Tools MyTools = new Tools();

        /// <summary>
        /// One-element query descriptor created by ListFillData and reused by every ListRefresh.
        /// ListRefresh only edits element 0, so calling it before ListFillData fails on a null
        /// array.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        /// <summary>
        /// Receives the result of ReadDataFromDatabase. Element 0 becomes the statement table.
        /// </summary>
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Passed by ref to ReadDataFromDatabase, so the helper can set it, and it is held across
        /// refreshes.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;
        private DataTable ListDataTable;
        /// <summary>
        /// Row limit copied into the query descriptor by ListFillData.
        /// </summary>
        private int SELECT_TOP_RecordsCount;

        #endregion Private members



        #region Methods

        /// <summary>
        /// Returns a statement table for the given period and account. The bool from ListFillData
        /// is discarded, so on failure the caller receives either the empty table created here or
        /// the empty fallback result, and learns of the error only through ActiveDatabase's error
        /// list.
        /// </summary>
        public DataTable GetDataTable(
            DataBase pActiveDataBase,
            DPCC pDPCC,
            string Account = "",
            int pExcludeOA_TransactionsID = 0,
            bool IncludeBalanceDateTransactions = false)
        {
            ListDataTable = new DataTable();
            // The field is passed by ref, so the query result and the sorted copy that ListRefresh
            // assigns end up in the field that is returned.
            ListFillData(
                pActiveDataBase,
                ref ListDataTable,
                pDPCC.Structure,
                Account,
                pExcludeOA_TransactionsID,
                IncludeBalanceDateTransactions);
            return ListDataTable;
        }

        /// <summary>
        /// Stores the database and rebuilds the query descriptor with empty WHERE and ORDER BY,
        /// then delegates to ListRefresh. This is the entry point that makes ListRefresh and the
        /// move methods usable.
        /// </summary>
        public bool ListFillData(
            DataBase pActiveDataBase,
            ref DataTable ListDataTable,
            DPCCstruct pDPCCstruct,
            string Account = "",
            int pExcludeOA_TransactionsID = 0,
            bool IncludeBalanceDateTransactions = false)
        {
            // Later calls to ListRefresh and the move methods use this database until the next
            // fill.
            ActiveDatabase = pActiveDataBase;
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];

            // Uses the current ViewName, which may still be the stock view from an earlier call.
            // ListRefresh sets the final view name when an account is given.
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].ORDERBY_String = "";
            MySaveDataToDatabaseForList[0].WHERE_String = "";
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            return ListRefresh(
                ref ListDataTable,
                Account,
                pDPCCstruct,
                pExcludeOA_TransactionsID,
                IncludeBalanceDateTransactions);
        }

        /// <summary>
        /// Fills ListDataTable in these steps: read the opening balance, choose the view and
        /// filter, query, zero the balance columns, add a Start row, sort, recompute running
        /// balances, and append a Final row. It returns false only when the balance read or the
        /// main query fails.
        /// </summary>
        public bool ListRefresh(
            ref DataTable ListDataTable,
            string Account,
            DPCCstruct pDPCCstruct,
            int pExcludeOA_TransactionsID = 0,
            bool IncludeBalanceDateTransactions = false)
        {
            DataTable AccountDataTable = new DataTable();

            // Derives the balance request from the period: a single date one day before the period
            // start, with zero results shown. For a period starting on the 1st of a month, the
            // opening balance is as of the previous month's last day.
            DPCCstruct EndDPCCstruct = pDPCCstruct;
            EndDPCCstruct.Date = EndDPCCstruct.DiapazonStartDate.AddDays(-1);
            EndDPCCstruct.ShowDiapazon = false;
            EndDPCCstruct.ShowDate = true;
            EndDPCCstruct.ShowZeroResults = true;

            // The opening balance is read only when an account is given. If that read fails, the
            // method returns false before any query runs and leaves ListDataTable unchanged.
            if (MyDORVOTRO_Tools.GetStringValue(Account) != "")
            {
                // Single quotes in the account are doubled inside the N'' literal. For example,
                // A'B becomes N'A''B'.
                if (!MyBalances.ListFillData(
                    ActiveDatabase,
                    ref AccountDataTable,
                    EndDPCCstruct,
                    0,
                    "WHERE [ViewBalances].[Account]=N'" + Account.Replace("'", "''") + "'",
                    "",
                    true))
                {
                    return false;
                }
            }

            // Default sign rule for the case where no balance row arrives or its Type does not
            // parse.
            AccountType = AccountTypeENUM.Active;
            if (MyDORVOTRO_Tools.GetStringValue(Account) == "")
            {
                // Without an account, this always-false condition makes the query return no rows.
                // The later balance block also requires an account, so the result is an empty
                // table with no Start or Final row.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                if (AccountDataTable.Rows.Count > 0)
                {
                    // A Type or Category value that fails to parse is ignored. The field keeps the
                    // Active default or its prior value.
                    try
                    { AccountType = (AccountTypeENUM)MyDORVOTRO_Tools.GetIntValue(AccountDataTable.Rows[0]["Type"].ToString()); }
                    catch
                    { }
                    try
                    { AccountCategory = (AccountCategoryENUM)MyDORVOTRO_Tools.GetIntValue(AccountDataTable.Rows[0]["Category"].ToString()); }
                    catch
                    { }
                }
                // Resets the view first, because ViewName is a field that may still hold the stock
                // view from an earlier call.
                ViewName = "ViewOA_AccountStatementDetailed";
                MySaveDataToDatabaseForList[0].TableName = ViewName;

                if (AccountCategory == AccountCategoryENUM.Item)
                {
                    ViewName = "ViewOA_AccountStatementDetailedStock";
                    MySaveDataToDatabaseForList[0].TableName = ViewName;
                }
                // Default filter: entries of exactly this account, with the quote doubling shown
                // above.
                string CurretWHERE = "WHERE [" + ViewName + "].[Account]=N'" + Account.Replace("'", "''") + "'";

                // When the balance row lists parent IDs, this filter replaces the single-account
                // filter. It selects entries of every account whose ParentID is in that
                // comma-separated list, so the statement covers child accounts.
                if (AccountDataTable.Rows.Count > 0 && AccountDataTable.Rows[0]["ParentIDs"].ToString().Trim() != "")
                {
                    CurretWHERE = "WHERE [" + ViewName + "].[OA_AccountsID] IN (SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [ParentID] IN(" + AccountDataTable.Rows[0]["ParentIDs"].ToString() + "))";
                }

                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                // If the table and view are not readable, the query still runs but with an
                // always-false filter, so the caller gets an empty result rather than an error.
                if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                {
                    MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                }
                else
                {
                    Tools MyTools = new Tools();
                    // A period that starts before the allowed start date logs error 51123 with
                    // both dates and then queries with an always-false filter. The method then
                    // continues to the Start and Final rows and returns true.
                    if (!MyTools.CheckStartDate(ActiveDatabase, pDPCCstruct.DiapazonStartDate))
                    {
                        ActiveDatabase.ErrorAdd(51123
                            , ""
                            , "<T>Period start date</T> <d>" + pDPCCstruct.DiapazonStartDate + "</d>\n<T>Start date</T> <d>" + MyTools.GetStartDate(ActiveDatabase) + "</d>"
                            , MyDORVOTRO_Tools.ErrorCommand
                            , ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");

                        MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                    }
                    else
                    {

                        // Both strings are cleared so that the branches below decide alone whether
                        // a full SELECT or a WHERE clause drives the query.
                        MySaveDataToDatabaseForList[0].SQL_SELECT_String = "";
                        MySaveDataToDatabaseForList[0].WHERE_String = "";

                        // On the compact edition with parent IDs, a full SELECT is built from the
                        // view description text and the permission-filtered WHERE. It is joined to
                        // the child accounts, and the join does the parent filtering. CurretWHERE
                        // is cleared so the account filter is not applied a second time.
                        if (ActiveDatabase.isDBCompactEdition)
                        {
                            if (AccountDataTable.Rows.Count != 0 && AccountDataTable.Rows[0]["ParentIDs"].ToString().Trim() != "")
                            {
                                CurretWHERE = "";
                                MySaveDataToDatabaseForList[0].SQL_SELECT_String = "SELECT * FROM (" +
                                    MyDORVOTRO_Tools.GetViewDescription(ViewName, 0, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout) +
                                    ActiveDatabase.GetViewPermission(ViewName, ConstrucesEntriesWHERE(pDPCCstruct, CurretWHERE, pExcludeOA_TransactionsID, IncludeBalanceDateTransactions), -1) +
                                    ") AS [E1]  JOIN (SELECT [OA_AccountsID] AS [OA_AccountsID2] FROM [OA_Accounts] WHERE [ParentID] IN(" + AccountDataTable.Rows[0]["ParentIDs"].ToString() + ")) AS [E2] ON [E1].[OA_AccountsID]=[E2].[OA_AccountsID2]";
                            }
                        }

                        // Every other path (the server database, or no parent IDs) uses a WHERE
                        // string. It combines the period, currency, cost and account conditions,
                        // and GetViewPermission wraps the result.
                        if (MySaveDataToDatabaseForList[0].SQL_SELECT_String == "")
                        {
                            MySaveDataToDatabaseForList[0].WHERE_String =
                            ConstrucesEntriesWHERE(pDPCCstruct, CurretWHERE, pExcludeOA_TransactionsID, IncludeBalanceDateTransactions);

                            MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, MySaveDataToDatabaseForList[0].WHERE_String, -1);
                        }
                    }
                }
            }

            // If the main query fails, the error is logged and the query is retried with an
            // always-false filter. The retry returns the view's empty shape, and the method
            // returns false. ListDataTable is replaced only if the retry succeeds.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(
                -1,
                MySaveDataToDatabaseForList,
                WorkingDataTableForList,
                ActiveDatabase.DBCeConnection,
                ref DBCeSqlCeDataAdapter,
                ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection,
                ref DBSqlDataAdapter,
                ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!",
                    MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand
                    , ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                if ((MyDORVOTRO_Tools.ReadDataFromDatabase(
                    -1,
                    MySaveDataToDatabaseForList,
                    WorkingDataTableForList,
                    ActiveDatabase.DBCeConnection,
                    ref DBCeSqlCeDataAdapter,
                    ActiveDatabase.oCeTrans,
                    ActiveDatabase.DBConnection,
                    ref DBSqlDataAdapter,
                    ActiveDatabase.oTrans,
                    ActiveDatabase.CommandTimeout)))
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                return false;
            }

            // Everything below relies on the view supplying the balance, amount, stock, Delay and
            // SortType columns used by name.
            ListDataTable = WorkingDataTableForList[0];

            // Fetched balances are discarded and recomputed below. SortType orders the rows: 0 for
            // the Start row, 1 for entries and 2 for the Final row.
            for (int i = 0; i < ListDataTable.Rows.Count; i++)
            {
                ListDataTable.Rows[i]["Debit balance"] = 0;
                ListDataTable.Rows[i]["Credit balance"] = 0;
                ListDataTable.Rows[i]["Debit equivalent balance"] = 0;
                ListDataTable.Rows[i]["Credit equivalent balance"] = 0;
                ListDataTable.Rows[i]["Debit equivalent2 balance"] = 0;
                ListDataTable.Rows[i]["Credit equivalent2 balance"] = 0;
                ListDataTable.Rows[i]["Stock balance"] = 0;
                ListDataTable.Rows[i]["SortType"] = 1;
            }
            // The Start row copies the opening balances. The balance row's Debit equivalent column
            // maps to Debit equivalent balance, and so on. The row is added last here; the sort
            // below moves it to the top.
            if (AccountDataTable.Rows.Count > 0)
            {
                DataRow NewRow = ListDataTable.NewRow();
                NewRow["Debit balance"] = AccountDataTable.Rows[0]["Debit balance"];
                NewRow["Credit balance"] = AccountDataTable.Rows[0]["Credit balance"];
                NewRow["Debit equivalent balance"] = AccountDataTable.Rows[0]["Debit equivalent"];
                NewRow["Credit equivalent balance"] = AccountDataTable.Rows[0]["Credit equivalent"];
                NewRow["Debit equivalent2 balance"] = AccountDataTable.Rows[0]["Debit equivalent2"];
                NewRow["Credit equivalent2 balance"] = AccountDataTable.Rows[0]["Credit equivalent2"];
                NewRow["Stock balance"] = AccountDataTable.Rows[0]["Stock balance"];
                NewRow["Correspondent account"] = "Start";
                NewRow["SortType"] = 0;
                NewRow["Main entry"] = false;
                NewRow["Delay"] = false;
                NewRow["Documental confirm"] = false;
                ListDataTable.Rows.Add(NewRow);
            }
            // Если выбран счет или кроме шапки есть еще строки, добавляем строку с остатком.

            if (!String.IsNullOrEmpty(Account) && ListDataTable.Rows.Count > 0)
            {
                // Per-row differences between the debit and credit sides for the amount, both
                // equivalents and stock.
                double ts_DebitDifference = 0;
                double ts_DebitDifferenceEquivalent = 0;
                double ts_DebitDifferenceEquivalent2 = 0;
                double ts_DebitStockDifference = 0;
                // Рсчет остатка
                double ts_CurrentEntriesBalance = 0;
                // Running balances, seeded from the first row after sorting.
                double ts_CurrentDebitEquivalentEntries = 0;
                double ts_CurrentDebitEquivalent2Entries = 0;
                double ts_CurrentDebitStock = 0;
                // Расчет обобщенных оборотов

                double ts_Debit = 0;
                // Turnover totals written to the Final row.
                double ts_DebitEquivalent = 0;
                double ts_DebitEquivalent2 = 0;
                double ts_DebitStock = 0;
                double ts_Credit = 0;
                double ts_CreditEquivalent = 0;
                double ts_CreditEquivalent2 = 0;
                double ts_CreditStock = 0;

                // Sorts by SortType, then date, then transaction ID. ToTable returns a new ordered
                // table, so Rows[0] is the Start row whenever one was added above, and the loops
                // begin at index 1.
                DataView dw = ListDataTable.DefaultView;
                dw.Sort = "SortType,[Transaction date],[OA_TransactionsID]";
                ListDataTable = dw.ToTable();
                DataRow NewRow;
                // Active sign rule: the balance is debit minus credit. A positive result goes to
                // the debit column, and anything else goes to the credit column with its sign
                // flipped. For example, opening 100 debit and 30 credit gives 70; an entry
                // crediting 100 then gives -30, shown as Credit balance 30.
                if (AccountType == AccountTypeENUM.Active)
                {
                    ts_CurrentEntriesBalance = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Debit balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Credit balance"].ToString(), 8), 8);
                    ts_CurrentDebitEquivalentEntries = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Debit equivalent balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Credit equivalent balance"].ToString(), 8), 8);
                    ts_CurrentDebitEquivalent2Entries = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Debit equivalent2 balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Credit equivalent2 balance"].ToString(), 8), 8);
                    if (AccountCategory == AccountCategoryENUM.Item)
                    {
                        // Stock is tracked only for item accounts and is kept as a signed
                        // quantity, never split into sides.
                        ts_CurrentDebitStock = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Stock balance"].ToString(), 8), 8);
                    }

                    for (int i = 1; i < ListDataTable.Rows.Count; i++)
                    {
                        DataRow CurrentRow = ListDataTable.Rows[i];
                        ts_DebitDifference = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit amount"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit amount"].ToString(), 8), 8);
                        ts_DebitDifferenceEquivalent = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit equivalent"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit equivalent"].ToString(), 8), 8);
                        ts_DebitDifferenceEquivalent2 = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit equivalent2"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit equivalent2"].ToString(), 8), 8);
                        ts_DebitStockDifference = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit stock"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit stock"].ToString(), 8), 8);
                        // Delayed entries ("True" in Delay) do not move the running balance, but
                        // they still show the current balance on their row. For example, with a
                        // balance of 70, a delayed debit of 50 still shows 70.
                        if (CurrentRow["Delay"].ToString() != "True")
                        {
                            ts_CurrentEntriesBalance += ts_DebitDifference;
                            ts_CurrentDebitEquivalentEntries += ts_DebitDifferenceEquivalent;
                            ts_CurrentDebitEquivalent2Entries += ts_DebitDifferenceEquivalent2;
                            if (AccountCategory == AccountCategoryENUM.Item)
                            {
                                ts_CurrentDebitStock += ts_DebitStockDifference;
                            }
                        }

                        // Only one side is written per row. The other side keeps the 0 written
                        // above, so a zero balance shows as 0 on both sides.
                        if (ts_CurrentEntriesBalance > 0)
                        {
                            CurrentRow["Debit balance"] = ts_CurrentEntriesBalance;
                        }
                        else
                        {
                            CurrentRow["Credit balance"] = -ts_CurrentEntriesBalance;
                        }
                        if (ts_CurrentDebitEquivalentEntries > 0)
                        {
                            CurrentRow["Debit equivalent balance"] = ts_CurrentDebitEquivalentEntries;
                        }
                        else
                        {
                            CurrentRow["Credit equivalent balance"] = -ts_CurrentDebitEquivalentEntries;
                        }
                        if (ts_CurrentDebitEquivalent2Entries > 0)
                        {
                            CurrentRow["Debit equivalent2 balance"] = ts_CurrentDebitEquivalent2Entries;
                        }
                        else
                        {
                            CurrentRow["Credit equivalent2 balance"] = -ts_CurrentDebitEquivalent2Entries;
                        }
                        if (AccountCategory == AccountCategoryENUM.Item)
                        {
                            CurrentRow["Stock balance"] = ts_CurrentDebitStock;
                        }

                        // Unit cost is the amount change divided by the stock change of this row
                        // alone, including delayed rows. With a debit of 500 and a debit stock of
                        // 10 it is 50. A zero stock change writes 0 instead of the infinity or NaN
                        // that double division would give.
                        if (ts_DebitStockDifference == 0)
                        {
                            CurrentRow["Unit cost"] = 0;
                            CurrentRow["Unit cost by equivalent"] = 0;
                            CurrentRow["Unit cost by equivalent2"] = 0;
                        }
                        else
                        {
                            CurrentRow["Unit cost"] = ts_DebitDifference / ts_DebitStockDifference;
                            CurrentRow["Unit cost by equivalent"] = ts_DebitDifferenceEquivalent / ts_DebitStockDifference;
                            CurrentRow["Unit cost by equivalent2"] = ts_DebitDifferenceEquivalent2 / ts_DebitStockDifference;
                        }

                        // Turnover totals skip delayed entries, the same as the running balance
                        // does.
                        if (CurrentRow["Delay"].ToString() != "True")
                        {
                            ts_Debit += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit amount"].ToString(), 8), 8);
                            ts_DebitEquivalent += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit equivalent"].ToString(), 8), 8);
                            ts_DebitEquivalent2 += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit equivalent2"].ToString(), 8), 8);
                            ts_DebitStock += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit stock"].ToString(), 8), 8);
                            ts_Credit += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit amount"].ToString(), 8), 8);
                            ts_CreditEquivalent += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit equivalent"].ToString(), 8), 8);
                            ts_CreditEquivalent2 += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit equivalent2"].ToString(), 8), 8);
                            ts_CreditStock += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit stock"].ToString(), 8), 8);
                        }
                    }

                    // The Final row carries the closing running balances and the turnovers. Sides
                    // that are not written stay unset, because the row is new.
                    NewRow = ListDataTable.NewRow();
                    if (ts_CurrentEntriesBalance > 0)
                    {
                        NewRow["Debit balance"] = ts_CurrentEntriesBalance;
                    }
                    else
                    {
                        NewRow["Credit balance"] = -ts_CurrentEntriesBalance;
                    }
                    if (ts_CurrentDebitEquivalentEntries > 0)
                    {
                        NewRow["Debit equivalent balance"] = ts_CurrentDebitEquivalentEntries;
                    }
                    else
                    {
                        NewRow["Credit equivalent balance"] = -ts_CurrentDebitEquivalentEntries;
                    }
                    if (ts_CurrentDebitEquivalent2Entries > 0)
                    {
                        NewRow["Debit equivalent2 balance"] = ts_CurrentDebitEquivalent2Entries;
                    }
                    else
                    {
                        NewRow["Credit equivalent2 balance"] = -ts_CurrentDebitEquivalent2Entries;
                    }
                    if (AccountCategory == AccountCategoryENUM.Item)
                    {
                        NewRow["Stock balance"] = ts_CurrentDebitStock;
                    }
                    NewRow["Debit amount"] = ts_Debit;
                    NewRow["Debit equivalent"] = ts_DebitEquivalent;
                    NewRow["Debit equivalent2"] = ts_DebitEquivalent2;
                    NewRow["Debit stock"] = ts_DebitStock;
                    NewRow["Credit amount"] = ts_Credit;
                    NewRow["Credit equivalent"] = ts_CreditEquivalent;
                    NewRow["Credit equivalent2"] = ts_CreditEquivalent2;
                    NewRow["Credit stock"] = ts_CreditStock;
                }
                else
                {
                    // Credit-minus-debit rule for non-Active types: a positive balance goes to the
                    // credit column. Opening 30 debit and 100 credit gives 70 credit; an entry
                    // debiting 100 then gives -30, shown as Debit balance 30. This branch tracks
                    // neither stock balance nor unit cost.
                    ts_CurrentEntriesBalance = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Credit balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Debit balance"].ToString(), 8), 8);
                    ts_CurrentDebitEquivalentEntries = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Credit equivalent balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Debit equivalent balance"].ToString(), 8), 8);
                    ts_CurrentDebitEquivalent2Entries = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Credit equivalent2 balance"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(ListDataTable.Rows[0]["Debit equivalent2 balance"].ToString(), 8), 8);

                    // Same walk as the Active branch with the sides swapped. Delayed entries again
                    // show the current balance without changing it.
                    for (int i = 1; i < ListDataTable.Rows.Count; i++)
                    {
                        DataRow CurrentRow = ListDataTable.Rows[i];
                        if (CurrentRow["Delay"].ToString() != "True")
                        {
                            ts_CurrentEntriesBalance += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit amount"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit amount"].ToString(), 8), 8);
                            ts_CurrentDebitEquivalentEntries += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit equivalent"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit equivalent"].ToString(), 8), 8);
                            ts_CurrentDebitEquivalent2Entries += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit equivalent2"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit equivalent2"].ToString(), 8), 8);
                        }

                        if (ts_CurrentEntriesBalance > 0)
                        {
                            CurrentRow["Credit balance"] = ts_CurrentEntriesBalance;
                        }
                        else
                        {
                            CurrentRow["Debit balance"] = -ts_CurrentEntriesBalance;
                        }
                        if (ts_CurrentDebitEquivalentEntries > 0)
                        {
                            CurrentRow["Credit equivalent balance"] = ts_CurrentDebitEquivalentEntries;
                        }
                        else
                        {
                            CurrentRow["Debit equivalent balance"] = -ts_CurrentDebitEquivalentEntries;
                        }
                        if (ts_CurrentDebitEquivalent2Entries > 0)
                        {
                            CurrentRow["Credit equivalent2 balance"] = ts_CurrentDebitEquivalent2Entries;
                        }
                        else
                        {
                            CurrentRow["Debit equivalent2 balance"] = -ts_CurrentDebitEquivalent2Entries;
                        }

                        // Turnovers, including stock quantities, summed over the non-delayed
                        // entries.
                        if (CurrentRow["Delay"].ToString() != "True")
                        {
                            ts_Debit += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit amount"].ToString(), 8), 8);
                            ts_DebitEquivalent += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit equivalent"].ToString(), 8), 8);
                            ts_DebitEquivalent2 += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit equivalent2"].ToString(), 8), 8);
                            ts_DebitStock += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit stock"].ToString(), 8), 8);
                            ts_Credit += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit amount"].ToString(), 8), 8);
                            ts_CreditEquivalent += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit equivalent"].ToString(), 8), 8);
                            ts_CreditEquivalent2 += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit equivalent2"].ToString(), 8), 8);
                            ts_CreditStock += Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit stock"].ToString(), 8), 8);
                        }
                    }
                    // Closing row for the credit-minus-debit rule; only the side that holds the
                    // balance is filled.
                    NewRow = ListDataTable.NewRow();
                    if (ts_CurrentEntriesBalance > 0)
                    {
                        NewRow["Credit balance"] = ts_CurrentEntriesBalance;
                    }
                    else
                    {
                        NewRow["Debit balance"] = -ts_CurrentEntriesBalance;
                    }
                    if (ts_CurrentDebitEquivalentEntries > 0)
                    {
                        NewRow["Credit equivalent balance"] = ts_CurrentDebitEquivalentEntries;
                    }
                    else
                    {
                        NewRow["Debit equivalent balance"] = -ts_CurrentDebitEquivalentEntries;
                    }
                    if (ts_CurrentDebitEquivalent2Entries > 0)
                    {
                        NewRow["Credit equivalent2 balance"] = ts_CurrentDebitEquivalent2Entries;
                    }
                    else
                    {
                        NewRow["Debit equivalent2 balance"] = -ts_CurrentDebitEquivalent2Entries;
                    }
                    NewRow["Debit amount"] = ts_Debit;
                    NewRow["Debit equivalent"] = ts_DebitEquivalent;
                    NewRow["Debit equivalent2"] = ts_DebitEquivalent2;
                    NewRow["Debit stock"] = ts_DebitStock;
                    NewRow["Credit amount"] = ts_Credit;
                    NewRow["Credit equivalent"] = ts_CreditEquivalent;
                    NewRow["Credit equivalent2"] = ts_CreditEquivalent2;
                    NewRow["Credit stock"] = ts_CreditStock;
                }
                // Fields shared by both rules. The Final row gets SortType 2 and is appended after
                // sorting, so it stays last without another sort.
                NewRow["Main entry"] = false;
                NewRow["Correspondent account"] = "Final";
                NewRow["Delay"] = false;
                NewRow["Documental confirm"] = false;
                NewRow["SortType"] = 2;
                ListDataTable.Rows.Add(NewRow);
            }

            // True also covers the start-date and empty-account cases, where the table holds only
            // placeholder rows or no rows.
            return true;
        }

        /// <summary>
        /// Refreshes the one row whose key equals ID_Values from the given view. The key column
        /// comes from this object's IDFieldName.
        /// </summary>
        public void ListSynchronizeOneRecord(
            DataBase ActiveDatabase,
            DataTable ListDataTable,
            string ViewName,
            string ID_FieldName,
            int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(
                            ListDataTable,
                            ViewName,
                            this.IDFieldName,
                            ID_Values,
                            ActiveDatabase.DBCeConnection,
                            ActiveDatabase.DBConnection,
                            ActiveDatabase.oCeTrans,
                            ActiveDatabase.oTrans,
                            ActiveDatabase.CommandTimeout);
        }

        /// <summary>
        /// With ShowDiapazon set, builds a date-range condition and adds optional currency, cost
        /// centre and cost unit IN filters, then adds the account filter. Without it, CurretWHERE
        /// is returned unchanged, with no date or ID filters.
        /// </summary>
        private string ConstrucesEntriesWHERE(
            DPCCstruct pDPCCstruct,
            string CurretWHERE = "",
            int pExcludeOA_TransactionsID = 0,
            bool IncludeBalanceDateTransactions = false)
        {
            string tGeneralWHERE;
            if (pDPCCstruct.ShowDiapazon)
            {
                if (IncludeBalanceDateTransactions)
                {
                    // The end date is cut to midnight and moved forward one day, so the whole end
                    // day is included. An end of 15:30 on day D becomes less than D+1 at 00:00.
                    DateTime ExtendedDiapazonEndDate = new DateTime(
                        pDPCCstruct.DiapazonEndDate.Year,
                        pDPCCstruct.DiapazonEndDate.Month,
                        pDPCCstruct.DiapazonEndDate.Day);
                    ExtendedDiapazonEndDate = ExtendedDiapazonEndDate.AddDays(1);
                    tGeneralWHERE = "WHERE [" + ViewName + "].[Transaction date]>="
                        + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition)
                        + " AND [" + ViewName + "].[Transaction date]<" +
                        MyDORVOTRO_Tools.SQLDateTime(ExtendedDiapazonEndDate, ActiveDatabase.isDBCompactEdition);
                }
                else
                {
                    // The range is [start, end), plus rows dated exactly at the end whose
                    // transaction ID is below the given one. With ID 500, same-date rows 1 to 499
                    // are kept, and 500 and above are left out.
                    if (pExcludeOA_TransactionsID != 0)
                    {
                        tGeneralWHERE = "WHERE (([" + ViewName + "].[Transaction date]>="
                            + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition)
                        + " AND [" + ViewName + "].[Transaction date]<" +
                        MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition) + ") OR (" +
                        "[" + ViewName + "].[Transaction date]=" +
                        MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition) +
                        " AND [" + ViewName + "].[OA_TransactionsID]<" + pExcludeOA_TransactionsID + "))";
                    }
                    else
                    {
                        // Half-open range: entries dated exactly at the end moment are excluded.
                        tGeneralWHERE = "WHERE [" + ViewName + "].[Transaction date]>="
                            + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition)
                            + " AND [" + ViewName + "].[Transaction date]<" +
                            MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition);
                    }
                }

                // Values of "", "0" and "-1" for the currency mean that no currency filter is
                // applied. The currency, like the other IDs, is matched with IN.
                tGeneralWHERE +=
                (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "" && MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "0" && MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "-1" ? " AND [" + ViewName + "].[OA_CurrenciesID] IN (" + GetIDList(MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs)) + ")" : "") +
                (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs) != "" ?
                " AND [" + ViewName + "].[OA_CostCentreID] IN (" + GetIDList(MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs)) + ")" : "")
                + (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs) != "" ?
                " AND [" + ViewName + "].[OA_CostUnitID] IN (" + GetIDList(MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs)) + ")" : "");
                // The account filter is appended with AND, dropping a leading "WHERE "
                // (case-insensitive). "WHERE [V].[Account]=N'X'" becomes " AND
                // [V].[Account]=N'X'". The length check keeps a bare "WHERE" from being cut to
                // nothing.
                if (CurretWHERE.Trim() != "")
                {
                    bool CurretWHEREhasWHERE = false;
                    if (CurretWHERE.Trim().Length > 6 && CurretWHERE.Trim().Substring(0, 6).ToUpper() == "WHERE ")
                    {
                        CurretWHEREhasWHERE = true;
                    }
                    if (CurretWHEREhasWHERE)
                    {
                        tGeneralWHERE += " AND " + CurretWHERE.Trim().Substring(6);
                    }
                    else
                    {
                        tGeneralWHERE += " AND " + CurretWHERE.Trim();
                    }
                }
            }
            else
            {
                // Without a range, the caller's filter passes through as is, including its own
                // WHERE keyword.
                tGeneralWHERE = CurretWHERE;
            }
            return tGeneralWHERE;
        }

        /// <summary>
        /// Normalizes a comma-separated ID list by parsing each trimmed item as a signed 64-bit
        /// integer and printing it back in invariant form. " +3, -1,7" becomes "3,-1,7". An empty
        /// or non-numeric item, such as one after a trailing comma, throws FormatException, and an
        /// out-of-range value throws OverflowException.
        /// </summary>
        private static string GetIDList(string IDs)
        {
            string[] Parts = IDs.Split(',');
            for (int i = 0; i < Parts.Length; i++)
            {
                Parts[i] = long.Parse(Parts[i].Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            }
            return string.Join(",", Parts);
        }

        /// <summary>
        /// Delegates to Tools with the database stored by ListFillData. CurrenctIndex is a row
        /// index into the given table.
        /// </summary>
        public bool MoveTransactionUp(DataTable ListDataTable, int CurrenctIndex, ref string WarningText)
        {
            return MyTools.MoveTransactionUp(ActiveDatabase, ListDataTable, CurrenctIndex, ref WarningText);
        }

        /// <summary>
        /// Mirror of MoveTransactionUp: it uses the same stored database and the same row-index
        /// convention.
        /// </summary>
        public bool MoveTransactionDown(DataTable ListDataTable, int CurrenctIndex, ref string WarningText)
        {
            return MyTools.MoveTransactionDown(ActiveDatabase, ListDataTable, CurrenctIndex, ref WarningText);
        }

        #endregion Methods
    }
}
